/*
 * Keeps unsent status drafts: a text plus an optional picture. The picture is written to
 * FILE_OF_DRAFT_PATH under a name taken from the draft's Id. Each account's drafts are stored as
 * one JSON string in an application setting whose key is MY_DRAFT_SETTING followed by the account
 * uid, with the newest draft first. Load reads that list back for a given uid. DraftItem wraps a
 * loaded Draft for display, loading its picture and a matching Visibility.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using dratania.Models;
using dratania.Models.NetWorker;
using System.Windows.Media.Imaging;
using System.Windows;

namespace dratania.Models
{
    /// <summary>
    /// The class store the weibo input pending status.
    /// </summary>
    public class Draft
    {
        /// <summary>
        /// Json.NET uses this parameterless constructor when it deserializes the stored list and
        /// then sets the properties from the JSON, so any field missing from the JSON stays an
        /// empty string rather than null.
        /// </summary>
        public Draft()
        {
            this.Id = string.Empty;
            this.Text = string.Empty;
            this.FileName = string.Empty;
        }

        /// <summary>
        /// DraftItem uses this constructor to copy the three stored values out of a loaded Draft.
        /// </summary>
        public Draft(Draft draft)
        {
            this.Id = draft.Id;
            this.Text = draft.Text;
            this.FileName = draft.FileName;
        }

        /// <summary>
        /// This constructor is used to generate a draft and save to disk.
        /// </summary>
        /// <param name="textContent">The weibo status text.</param>
        /// <param name="fileData">Can be null if there's no file selected.</param>
        public Draft(string textContent, byte[] fileData)
        {
            // First the Id field.
            Id = HttpWorker.GetTimeStamp();

            // Then the Text field.
            Text = textContent;

            // FileName stays empty unless picture bytes are present, and DraftItem reads an empty
            // FileName as meaning there is no picture.
            FileName = string.Empty;

            // Handle the byte array grabbed from picker, where the length can be zero.
            if (fileData != null && fileData.Length > 0)
            {
                // Then the FileName field.
                FileHelper.SaveImage(FileHelper.FILE_OF_DRAFT_PATH, Id + ".jpg", fileData);
                // The picture is written before FileName is set, so if the write throws, the
                // exception leaves the constructor and no draft exists. If Id is "123", the file
                // becomes "123.jpg" in the draft folder.
                FileName = Id + ".jpg";
            }
        }

        /// <summary>
        /// Save the new draft to isolate storage, if the the setting doesn't exist or is empty,
        /// create a new one.
        /// </summary>
        public static void Save(Draft newDraft)
        {
            // Firstly, load the exist MY_DRAFT_SETTING.
            string settingValue = FileHelper.LoadSetting(FileHelper.MY_DRAFT_SETTING + App.Accounts.CurrentUser.Uid) as string;

            // Both branches save under the current user's uid, so one account's drafts never mix
            // with another's.
            List<Draft> allDrafts = null;
            // If there's already some drafts.
            if (settingValue != null && settingValue.Length > 0)
            {
                // Inserting at index 0 keeps the list newest first; a list holding [B, A] becomes
                // [C, B, A] after saving C.
                allDrafts = JsonConvert.DeserializeObject<List<Draft>>(settingValue);
                allDrafts.Insert(0, newDraft);
            }
            // If no drafts, the allDrafts var is null.
            else
            {
                // A missing key and a stored empty string both start a fresh one-item list.
                allDrafts = new List<Draft>();
                allDrafts.Add(newDraft);
            }

            // At last.
            string jsonDrafts = JsonConvert.SerializeObject(allDrafts);
            // The whole list is re-serialized and replaces the previous value, so each save
            // rewrites every draft of the account.
            FileHelper.SaveDataToSetting(FileHelper.MY_DRAFT_SETTING + App.Accounts.CurrentUser.Uid, jsonDrafts);
        }

        /// <summary>
        /// Save the drafts back after reading them from Storage.
        /// </summary>
        public static void Save(List<Draft> drafts)
        {
            // At last.
            string jsonDrafts = JsonConvert.SerializeObject(drafts);
            // Replaces the stored list with the given one, for example after drafts have been
            // removed from a loaded list. Like the other Save, it writes under the current user's
            // key.
            FileHelper.SaveDataToSetting(FileHelper.MY_DRAFT_SETTING + App.Accounts.CurrentUser.Uid, jsonDrafts);
        }

        /// <summary>
        /// Takes the uid as a parameter, whereas both Save methods use the current user. Returns
        /// null, not an empty list, when the key is absent or holds an empty string, so callers
        /// must check for null.
        /// </summary>
        public static List<Draft> Load(string uid)
        {
            List<Draft> allDrafts = null;
            string settingValue = FileHelper.LoadSetting(FileHelper.MY_DRAFT_SETTING + uid)
                                    as string;
            if (settingValue != null && settingValue.Length > 0)
            {
                allDrafts = JsonConvert.DeserializeObject<List<Draft>>(settingValue);
                return allDrafts;
            }
            return null;
        }

        public string Id { get; set; }

        public string Text { get; set; }

        public string FileName { get; set; }



    }

    /// <summary>
    /// Display form of a Draft: it copies the stored fields and adds the decoded picture together
    /// with a Visibility that a view can bind to show or hide it.
    /// </summary>
    public class DraftItem : Draft
    {
        public DraftItem(Draft rawData)
            : base(rawData)
        {
            // If the file is null, the picture will be null.
            if (this.FileName != null && this.FileName.Length > 0)
            {
                // ReadImage returns null when the file is missing or cannot be decoded, so Pic can
                // be null even while HasPic is Visible.
                Pic = FileHelper.ReadImage(FileHelper.FILE_OF_DRAFT_PATH, this.FileName);
                HasPic = Visibility.Visible;
            }
            else
            {
                Pic = null;
                HasPic = Visibility.Collapsed;
            }
        }

        public BitmapImage Pic { get; private set; }

        public Visibility HasPic { get; private set; }
    }
}
