/*
 * Static helper for the application's isolated storage and package resources. It holds the folder
 * paths, the settings-key prefixes and other constants, and it writes and reads text files, raw
 * bytes and images. Per-account settings keys are built by appending an account uid to a prefix
 * constant. DeleteAccount and CrashReset remove these keys by the same rule. Both ReadImage
 * overloads run under one shared lock and decode GIF files with ImageTools instead of BitmapImage.
 * The save methods create the target folder when it is missing, so callers need not create it
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using ImageTools.IO.Gif;
using ImageTools;
using Microsoft.Phone.Shell;

namespace dratania.Models
{
    public class FileHelper
    {
        /// <summary>
        /// Only the two ReadImage overloads take this lock; the save methods write without it.
        /// </summary>
        public static readonly object locker = new object();
        /// <summary>
        /// 主题文件夹在应用下的相对路径
        /// </summary>
        public const string THEME_RESOURCE_PATH = "/dratania;component/Theme/";

        /// <summary>
        /// 主题文件夹在IsolatedStorage下的相对路径
        /// </summary>
        public const string THEME_CONTENT_PATH = @"\Theme\";


        //client id and secret.
        public const string CLIENT_ID = "YOUR_CLIENT_ID";
        public const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// These folders are relative to the application's isolated store. CrashReset empties the
        /// two image cache folders.
        /// </summary>
        public const string IMAGE_OF_STATUS_CACHE_PATH = @"\Cache\StatusImage";
        public const string IMAGE_OF_USER_CACHE_PATH = @"\Cache\UserPic";

        /// <summary>
        /// Draft pictures are written here by the Draft constructor and read back by DraftItem.
        /// </summary>
        public const string FILE_OF_DRAFT_PATH = @"\Cache\Draft";

        // Draft setting.
        public const string MY_DRAFT_SETTING = "MyDraft";

        //My color theme settting.
        public const string MY_THEME_SETTING = "Theme";

        public const string MY_TIMELINE_CONTENT_ALL_SETTING = "MyTimeLineContent_All";
        public const string MY_TIMELINE_CONTENT_PIC_SETTING = "MyTimeLineContent_Pic";
        public const string MY_TIMELINE_CONTENT_ORIGINAL_SETTING = "MyTimeLineContent_Original";
        public const string MY_TIMELINE_CONTENT_MUSIC_SETTING = "MyTimeLineContent_Music";
        public const string MY_TIMELINE_CONTENT_VIDEO_SETTING = "MyTimeLineContent_Video";
        public const string MY_TIMELINE_CONTENT_GROUP_SETTING = "MyTimeLineContent_Group_";//need to add groupid behind
        public const string MY_MENTIONME_CONTENT_SETTING = "MentionmeContent";
        public const string MY_COMMENT_CONTENT_SETTING = "CommentmeContent";

        public const string MY_SEARCH_SETTING = "SearchKey";

        public const string ACCOUNT_USERINF_SETTING = "AccountUserInfo";

        public const string MY_FRIEDNS_SETTING = "MyFriends";

        public const string MY_MENTIONED_USER_SETTING = "MyMentionedUser";

        public const string CHANNEL_SETTING = "Channel";

        public const string MY_GROUP_SETTING = "MyGroup";

        public const string MY_SHOW_PIC_SETTING = "ShowPic";

        public const string MY_PLAY_SOUND_SETTING = "PlaySound";

        public const string MY_LOACATION_ACCESS_SETTING = "LocationAccess";

        public const string MY_REFRESH_COUNT_SETTING = "RefreshCount";

        public const string MY_IMAGE_QUALITY_SETTING = "ImageQuality";

        public const string MY_LANGUAGE_SETTING = "Language";

        //配置文件名
        public const string THEME_CONFIG_FILE = "config.xaml";

        //默认窗口配置名
        public const string THEME_DEFAULT_NAME = "DefaultTheme";

        /// <summary>
        /// A package resource path, meant for ReadAllString or ReadLineString rather than for
        /// isolated-storage reads.
        /// </summary>
        public const string ChannelFile = "/dratania;component/channel.txt";

        public const string ElnonixServiceParameter = "weicoversion=9&subversion=100";

        public const char SPLIT_CHAR = '%';

        public const string SPLIT_STRING = "^";

        public const string LanguageChinese = "zh-CN";

        public const string LanguageEnglish = "en-US";

        /// <summary>
        /// Does nothing when fileBytes is null. CreateFile replaces any existing file at the same
        /// path, and errors are not caught.
        /// </summary>
        public static void SaveFile(byte[] fileBytes, string fileFolder, string fileName)
        {
            if (fileBytes == null)
                return;


            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();

            if (!userStore.DirectoryExists(fileFolder))
                userStore.CreateDirectory(fileFolder);

            // Path.Combine with @"\Cache\Draft" and "a.jpg" yields @"\Cache\Draft\a.jpg".
            string path = System.IO.Path.Combine(fileFolder, fileName);

            using (var fs = userStore.CreateFile(path))
            {
                fs.Write(fileBytes, 0, fileBytes.Length);
            }
        }


        /// <summary>
        /// 保存文件。
        /// </summary>
        /// <param name="contentText">内容。</param>
        /// <param name="folder">存储的目录。</param>
        /// <param name="filename">文件名。</param>
        /// <param name="createMode">一个值。后面的表达式给出的文件，如果指定路径。</param>
        /// <returns>保存成功,返回TRUE，否则返回FALSE。</returns>
        public static bool SaveFile(string contentText, string folder, string filename, FileMode createMode)
        {
            // The caller's FileMode decides what happens to an existing file: Create replaces it
            // and Append adds to its end. Any exception, including opening a missing file with
            // Open, yields false instead of being thrown.
            try
            {
                IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication();

                if (!userStoreForApplication.DirectoryExists(folder))
                    userStoreForApplication.CreateDirectory(folder);

                string path = System.IO.Path.Combine(folder, filename); 
                using (StreamWriter sw = new StreamWriter(new IsolatedStorageFileStream(path, createMode, userStoreForApplication)))
                {
                    sw.Write(contentText);
                    sw.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 通过文件名获得文本
        /// </summary>
        /// <param name="path">文件名，路径带目录</param>
        /// <returns>获得的文本</returns>
        public static string GetText(string path)
        {
            // Returns an empty string both for a missing file and for any read error, so a caller
            // cannot tell an empty file from a failed read.
            try
            {
                IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();

                if (!isolatedStorageFile.FileExists(path))
                    return string.Empty;

                using (StreamReader sr = new StreamReader(new IsolatedStorageFileStream(path, FileMode.Open, isolatedStorageFile)))
                {
                    string text = sr.ReadToEnd();
                    sr.Close();
                    return text;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes into the device's picture library through the XNA MediaLibrary, not into isolated
        /// storage. Nothing is caught here.
        /// </summary>
        public static void SaveImage(byte[] imageBytes, string imageName)
        {
            Microsoft.Xna.Framework.Media.MediaLibrary library = new Microsoft.Xna.Framework.Media.MediaLibrary();
            library.SavePicture(imageName, imageBytes);
        }

        public static bool SaveImage(string folder, string filename, BitmapImage image)
        {
            IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication();

            string savePath = System.IO.Path.Combine(folder, filename);

            if (!userStoreForApplication.DirectoryExists(folder))
                userStoreForApplication.CreateDirectory(folder);

            // The BitmapImage is first converted to bytes through ImageCache, with 100 passed as
            // its second argument. FileMode.Create below then overwrites any file of the same
            // name.
            byte[] bitmapBytes = ImageCache.BitmapImageToBytes(image, 100);
            using (IsolatedStorageFileStream stream = userStoreForApplication.OpenFile(savePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(bitmapBytes, 0, bitmapBytes.Length);
                stream.Close();
                return true;
            }
        }

        /// <summary>
        /// Byte-array overload used by the Draft constructor. It overwrites an existing file of the
        /// same name and returns true once the bytes are written.
        /// </summary>
        public static bool SaveImage(string folder, string filename, byte[] image)
        {
            IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication();

            string savePath = System.IO.Path.Combine(folder, filename);

            if (!userStoreForApplication.DirectoryExists(folder))
                userStoreForApplication.CreateDirectory(folder);

            using (IsolatedStorageFileStream stream = userStoreForApplication.OpenFile(savePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(image, 0, image.Length);
                stream.Close();
                return true;
            }
        }

        /// <summary>
        /// 读取指定的文件名和文件夹的图片
        /// </summary>
        /// <param name="fileFolder">文件夹</param>
        /// <param name="filename">文件名</param>
        /// <returns>获取到的图片</returns>
        public static BitmapImage ReadImage(string fileFolder, string filename)
        {
            // Holding the shared lock means only one ReadImage call, of either overload, opens and
            // decodes a file at a time.
            lock (locker)
            {
                IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication();

                string path = System.IO.Path.Combine(fileFolder, filename);

                // A missing folder or file returns null without raising an exception.
                if (!userStoreForApplication.DirectoryExists(fileFolder) || !userStoreForApplication.FileExists(path))
                    return null;
                // Any decoding or stream error is caught, and the method returns null instead of
                // throwing.
                try
                {
                    BitmapImage image = new BitmapImage();
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(path, FileMode.Open, userStoreForApplication))
                    {
                        // The test is a case-sensitive substring match, so "a.gif.jpg" takes the
                        // GIF path while "a.GIF" goes through SetSource.
                        if (!filename.Contains(".gif"))
                        {
                            image.SetSource(stream);
                        }
                        else
                        {
                            // The GIF is decoded into an ImageTools ExtendedImage, turned into a
                            // WriteableBitmap and then converted to a BitmapImage by ImageCache.
                            // The BitmapImage created above is replaced.
                            var gifImage = new ExtendedImage();
                            var _decoder = new GifDecoder();
                            _decoder.Decode(gifImage, stream);
                            image = ImageCache.WriteableBitmap2BitmapImage(gifImage.ToBitmap());
                        }

                        stream.Close();
                        stream.Dispose();
                        return image;
                    }
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// 通过全路经读取图片
        /// </summary>
        /// <param name="fullpath">全路经</param>
        /// <returns>获取到的图片</returns>
        public static BitmapImage ReadImage(string fullpath)
        {
            // Same as the folder-and-name overload, but only checks that the file exists, since
            // the caller passes the whole path.
            lock (locker)
            {
                IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication();
                if (!userStoreForApplication.FileExists(fullpath))
                    return null;
                try
                {
                    BitmapImage image = new BitmapImage();
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fullpath, FileMode.Open, userStoreForApplication))
                    {
                        if (!fullpath.Contains(".gif"))
                        {
                            image.SetSource(stream);
                        }
                        else
                        {
                            var gifImage = new ExtendedImage();
                            var _decoder = new GifDecoder();
                            _decoder.Decode(gifImage, stream);
                            image = ImageCache.WriteableBitmap2BitmapImage(gifImage.ToBitmap());
                        }
                        stream.Close();
                        stream.Dispose();
                        return image;
                    }
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// Returns true only when both the folder and the file exist.
        /// </summary>
        public static bool FileExist(string folder, string filename)
        {
            string fullpath = System.IO.Path.Combine(folder, filename);

            IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication();
            if (!userStoreForApplication.DirectoryExists(folder) || !userStoreForApplication.FileExists(fullpath))
                return false;
            return true;
        }


        /// <summary>
        /// Overload resolution chooses the most specific method: a JArray comes here, other JTokens
        /// go to the JToken overload, strings to the string overload and anything else to the
        /// Object overload. The JSON overloads store a string, which callers read back with
        /// LoadSetting(...) as string.
        /// </summary>
        public static void SaveDataToSetting(string keySetting, JArray rawData)
        {
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;

            string data = JsonConvert.SerializeObject(rawData);

            if (setting.Contains(keySetting))
                setting[keySetting] = data;
            else
                setting.Add(keySetting, data);

            // Each call persists the settings at once, so every write costs a full settings save.
            setting.Save();
        }

        public static void SaveDataToSetting(string keySetting, JToken rawData)
        {
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;

            string data = JsonConvert.SerializeObject(rawData);

            if (setting.Contains(keySetting))
                setting[keySetting] = data;
            else
                setting.Add(keySetting, data);

            setting.Save();
        }


        public static void SaveDataToSetting(string keySetting, string data)
        {
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains(keySetting))
                setting[keySetting] = data;
            else
                setting.Add(keySetting, data);

            setting.Save();
        }

        /// <summary>
        /// store the setting to application settings.
        /// </summary>
        /// <param name="keySetting"></param>
        /// <param name="data"></param>
        public static void SaveDataToSetting(string keySetting, Object data)
        {
            // The object is stored unconverted, and IsolatedStorageSettings serializes it itself
            // when Save runs.
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains(keySetting))
                setting[keySetting] = data;
            else
                setting.Add(keySetting, data);

            setting.Save();
        }

        /// <summary>
        /// load the setting from application settings.
        /// </summary>
        /// <param name="keySetting"></param>
        /// <returns></returns>
        public static Object LoadSetting(string keySetting)
        {
            // Returns null both for a missing key and for a key that holds null. Callers cast the
            // result with "as", which also gives null when the stored type differs.
            if (IsolatedStorageSettings.ApplicationSettings.Contains(keySetting))
                return IsolatedStorageSettings.ApplicationSettings[keySetting];
            else
                return null;
        }

        /// <summary>
        /// remove the setting.
        /// </summary>
        /// <param name="keySetting"></param>
        public static void RemoveSetting(string keySetting)
        {
            // Save runs only when the key existed, so removing an absent key does not write
            // anything.
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains(keySetting))
            {
                setting.Remove(keySetting);
                setting.Save();
            }
        }

        /// <summary>
        /// check whether the setting exists and has a value.
        /// </summary>
        /// <param name="keySetting"></param>
        public static bool HasValueSetting(string keySetting)
        {
            // Only a missing key or a null value returns false; a stored empty string counts as
            // having a value.
            IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
            if (setting.Contains(keySetting))
            {
                if (setting[keySetting] == null)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 通过路径读取Text文件
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>获得的Text文件</returns>
        public static string ReadAllString(string path)
        {
            // Reads from the application package through Application.GetResourceStream, not from
            // isolated storage; ChannelFile is a path of this kind.
            string text;
            StreamResourceInfo si = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            using (var sr = new StreamReader(si.Stream))
            {
                text = sr.ReadToEnd();
                sr.Close();
            }
            return text;
        }

        /// <summary>
        /// 通过路径读取Text文件的第一行
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>获得的Text文件</returns>
        public static string ReadLineString(string path)
        {
            // Returns only the first line, or null when the resource is empty.
            string text;
            StreamResourceInfo si = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            using (var sr = new StreamReader(si.Stream))
            {
                text = sr.ReadLine();
                sr.Close();
            }
            return text;
        }


        /// <summary>
        /// 删除文件夹中的文件
        /// </summary>
        /// <param name="path">文件相关路径</param>
        public static void DeleteFolder(string path)
        {
            // Deletes only the files directly inside the folder. The folder itself and any
            // subfolders remain, and a missing folder is skipped.
            IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();

            if (userStore.DirectoryExists(path))
            {
                string[] filenames = userStore.GetFileNames(System.IO.Path.Combine(path, "*.*"));

                foreach (string filename in filenames)
                {
                    userStore.DeleteFile(System.IO.Path.Combine(path, filename));
                }
            }
            userStore.Dispose();
        }

        /// <summary>
        /// 删除指定的账户
        /// </summary>
        /// <param name="uid">用户uid</param>
        public static void DeleteAccount(string uid)
        {
            // Walks the registered accounts, parses each one's stored user info and compares its
            // id with uid. At the first match it removes that account's info key, drops the
            // account from App.Accounts and saves the list, then removes every per-account key
            // built from that account's Uid. The break ends the loop right after the list shrinks,
            // so the index never runs past the shortened list.
            int i = App.Accounts.AccountsList.Count;
            string _ruid=string.Empty;
            for (int j = 0; j < i; j++)
            {
                string userSetting = FileHelper.LoadSetting(FileHelper.ACCOUNT_USERINF_SETTING + App.Accounts.AccountsList[j].Uid)
                                    as string;

                JToken accTemp = JToken.Parse(userSetting);

                RawUser tempUser = new RawUser(accTemp);

                if (tempUser.id == uid)
                {
                    _ruid = App.Accounts.AccountsList[j].Uid;
                    RemoveSetting(ACCOUNT_USERINF_SETTING + App.Accounts.AccountsList[j].Uid);
                    App.Accounts.Remove(_ruid);
                    App.Accounts.Save();
                    RemoveSetting(MY_DRAFT_SETTING + _ruid);
                    RemoveSetting(MY_TIMELINE_CONTENT_ALL_SETTING + _ruid);
                    RemoveSetting(MY_TIMELINE_CONTENT_PIC_SETTING + _ruid);
                    RemoveSetting(MY_TIMELINE_CONTENT_ORIGINAL_SETTING + _ruid);
                    RemoveSetting(MY_TIMELINE_CONTENT_MUSIC_SETTING + _ruid);
                    RemoveSetting(MY_TIMELINE_CONTENT_VIDEO_SETTING + _ruid);
                    RemoveSetting(MY_TIMELINE_CONTENT_GROUP_SETTING + _ruid);
                    RemoveSetting(MY_MENTIONME_CONTENT_SETTING + _ruid);
                    RemoveSetting(MY_COMMENT_CONTENT_SETTING + _ruid);
                    RemoveSetting(MY_SEARCH_SETTING + _ruid);
                    RemoveSetting(MY_FRIEDNS_SETTING + _ruid);
                    RemoveSetting(MY_MENTIONED_USER_SETTING + _ruid);
                    RemoveSetting(MY_THEME_SETTING + _ruid);
                    RemoveSetting(MY_GROUP_SETTING + _ruid);
                    break;
                }
            }
        }

        /// <summary>
        /// 重置崩溃账户的资料
        /// </summary>
        /// <param name="rawid">用户uid</param>
        public static void CrashReset(string rawid)
        {
            // Clears the same per-account keys that DeleteAccount removes, except the theme and
            // the account info, so the account stays registered and keeps its theme. It then
            // empties both image cache folders, which are shared by all accounts rather than kept
            // per uid.
            RemoveSetting(MY_DRAFT_SETTING + rawid);
            RemoveSetting(MY_TIMELINE_CONTENT_ALL_SETTING + rawid);
            RemoveSetting(MY_TIMELINE_CONTENT_PIC_SETTING + rawid);
            RemoveSetting(MY_TIMELINE_CONTENT_ORIGINAL_SETTING + rawid);
            RemoveSetting(MY_TIMELINE_CONTENT_MUSIC_SETTING + rawid);
            RemoveSetting(MY_TIMELINE_CONTENT_VIDEO_SETTING + rawid);
            RemoveSetting(MY_TIMELINE_CONTENT_GROUP_SETTING + rawid);
            RemoveSetting(MY_MENTIONME_CONTENT_SETTING + rawid);
            RemoveSetting(MY_COMMENT_CONTENT_SETTING + rawid);
            RemoveSetting(MY_SEARCH_SETTING + rawid);
            RemoveSetting(MY_FRIEDNS_SETTING + rawid);
            RemoveSetting(MY_MENTIONED_USER_SETTING + rawid);
            RemoveSetting(MY_GROUP_SETTING + rawid);
            DeleteFolder(IMAGE_OF_STATUS_CACHE_PATH);
            DeleteFolder(IMAGE_OF_USER_CACHE_PATH);
        }
    }
}
