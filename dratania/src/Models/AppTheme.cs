/*
 * Holds the active theme's colours and images and the current user's display and behaviour
 * preferences. InitalTheme writes default settings for a user and then builds the theme. The
 * constructor merges the theme's config.xaml into application resources, takes the tray colour
 * from a style and the app bar colour from a fixed slice of one line of that file, loads default
 * images, and then loads the preferences. PrivateSetting and SetLanguage read settings for
 * App.Accounts.CurrentUser and apply the stored language to the thread cultures and the resource
 * culture.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Resources;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Threading;

namespace dratania.Models
{
    public class AppTheme
    {
        /// <summary>
        /// These stay false when a stored value is missing or cannot be parsed, because
        /// Boolean.TryParse writes false on failure.
        /// </summary>
        private bool _showPic = false;
        private bool _playSound = false;
        private bool _locationAccess = false;

        public static void InitalTheme(string uid)
        {
            // Each key is the setting name followed by the uid; for uid 123 this gives
            // "ShowPic123", so every account keeps separate values.
            FileHelper.SaveDataToSetting("Theme" + uid, "DefaultTheme");
            FileHelper.SaveDataToSetting("ShowPic" + uid, Boolean.TrueString);
            FileHelper.SaveDataToSetting("PlaySound" + uid, Boolean.TrueString);
            FileHelper.SaveDataToSetting("LocationAccess" + uid, Boolean.FalseString);
            FileHelper.SaveDataToSetting("RefreshCount" + uid, "40");
            FileHelper.SaveDataToSetting("ImageQuality" + uid, "m");
            FileHelper.SaveDataToSetting("Language" + uid,  "zh-CN");

            // Built after the writes because PrivateSetting reads these keys back, using
            // App.Accounts.CurrentUser.Uid. The defaults are only found if uid is that user's id.
            App.MyTheme = new AppTheme("DefaultTheme");
        }
        public AppTheme(string themeName)
        {
            this.Name = themeName;
            ResourceDictionary resources = new ResourceDictionary();
            resources.Source = new Uri("/dratania;component/Theme/" + themeName + "/config.xaml", UriKind.Relative);
            // Each call appends a further merged dictionary, and none is removed here, so SetTheme
            // adds a new one on top of the earlier ones.
            Application.Current.Resources.MergedDictionaries.Add(resources);
            var trayStyle = resources["SystemTrayColor"] as Style;
            // Reads the colour from the first setter of the SystemTrayColor style, whose value
            // must be a SolidColorBrush.
            this.SystemTrayColor = ((trayStyle.Setters[0] as Setter).Value as SolidColorBrush).Color;
            String configLine = FileHelper.ReadLineString("/dratania;component/Theme/" + themeName + "/config.xaml");
            // Takes nine characters starting at index 24 as a #AARRGGBB colour, so the line
            // returned must hold the colour at exactly that position.
            String ColorString = configLine.Substring(24, 9);
            AppBarBrush = GetColorFromHexa(ColorString);

            PicComDefault = new BitmapImage(new Uri(@"\Theme\" + themeName + "/timeline_pic.png", UriKind.Relative));
            // None makes the bitmap decode immediately instead of on first use.
            PicComDefault.CreateOptions = BitmapCreateOptions.None;
            
            UserImageDefault = new BitmapImage(new Uri("/Images/avatar_default.png", UriKind.Relative));
            UserImageDefault.CreateOptions = BitmapCreateOptions.None;

            PrivateSetting();
        }
        public string Name { get; private set; }
        public Color AppBarBrush { get; private set; }
        public Color SystemTrayColor { get; private set; }

        public BitmapImage PicComDefault { get; private set; }
        public BitmapImage UserImageDefault { get; private set; }
        public void PrivateSetting()
        {
            Boolean.TryParse(FileHelper.LoadSetting("ShowPic" + App.Accounts.CurrentUser.Uid) as String, out _showPic);
            Boolean.TryParse(FileHelper.LoadSetting("PlaySound" + App.Accounts.CurrentUser.Uid) as String, out _playSound);
            Boolean.TryParse(FileHelper.LoadSetting("LocationAccess" + App.Accounts.CurrentUser.Uid) as String, out _locationAccess);
            this.RefreshCount = FileHelper.LoadSetting("RefreshCount" + App.Accounts.CurrentUser.Uid) as String;
            this.ImageQuality = FileHelper.LoadSetting("ImageQuality" + App.Accounts.CurrentUser.Uid) as String;
            this.Language = FileHelper.LoadSetting("Language" + App.Accounts.CurrentUser.Uid) as String;
            // The CultureInfo constructor throws when Language is null, which happens when no
            // language setting is stored for the current user.
            CultureInfo cultureInfo = new CultureInfo(Language);

            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            LanguageResource.Culture = cultureInfo;
        }

        /// <summary>
        /// Accepts "#AARRGGBB", or "#FFRRGGBB+opacity" where the opacity (0 to 1) replaces the FF
        /// alpha. For example, "#FF336699+0.5" gives 127.5, which Convert.ToByte rounds to 128
        /// ("80"), producing "#80336699". "#FF+0" returns null.
        /// </summary>
        public static SolidColorBrush GetColorBrushFromHexa(String hexaColor)
        {
            if (hexaColor.Length == 9)
            {
                return new SolidColorBrush(Color.FromArgb(
                            Convert.ToByte(hexaColor.Substring(1, 2), 16),
                            Convert.ToByte(hexaColor.Substring(3, 2), 16),
                            Convert.ToByte(hexaColor.Substring(5, 2), 16),
                            Convert.ToByte(hexaColor.Substring(7, 2), 16)));
            }
            else if (hexaColor == "#FF+0")
            {
                return null;
            }
            else
            {
                string[] parts = hexaColor.Split('+');
                // double.Parse uses the thread culture, which PrivateSetting sets from the stored
                // language, so the decimal separator follows that setting.
                double alpha = 255 * double.Parse(parts[1]);
                byte alphaByte = Convert.ToByte(alpha);
                string alphaHex = "#" + alphaByte.ToString("x2");
                hexaColor = parts[0].Replace("#FF", alphaHex);
                return new SolidColorBrush(Color.FromArgb(
                            Convert.ToByte(hexaColor.Substring(1, 2), 16),
                            Convert.ToByte(hexaColor.Substring(3, 2), 16),
                            Convert.ToByte(hexaColor.Substring(5, 2), 16),
                            Convert.ToByte(hexaColor.Substring(7, 2), 16)));
            }
        }

        /// <summary>
        /// Follows the same format rules as GetColorBrushFromHexa but returns a Color, with
        /// Colors.Transparent for "#FF+0".
        /// </summary>
        public static Color GetColorFromHexa(String hexaColor)
        {
            if (hexaColor.Length == 9)
            {
                return Color.FromArgb(
                            Convert.ToByte(hexaColor.Substring(1, 2), 16),
                            Convert.ToByte(hexaColor.Substring(3, 2), 16),
                            Convert.ToByte(hexaColor.Substring(5, 2), 16),
                            Convert.ToByte(hexaColor.Substring(7, 2), 16));
            }
            else if (hexaColor == "#FF+0")
            {
                return Colors.Transparent;
            }
            else
            {
                string[] parts = hexaColor.Split('+');
                double alpha = 255 * double.Parse(parts[1]);
                byte alphaByte = Convert.ToByte(alpha);
                // Two hex digits always, so an alpha under 16 keeps its leading zero.
                string alphaHex = "#" + alphaByte.ToString("x2");
                hexaColor = parts[0].Replace("#FF", alphaHex);
                return Color.FromArgb(
                            Convert.ToByte(hexaColor.Substring(1, 2), 16),
                            Convert.ToByte(hexaColor.Substring(3, 2), 16),
                            Convert.ToByte(hexaColor.Substring(5, 2), 16),
                            Convert.ToByte(hexaColor.Substring(7, 2), 16));
            }
        }
        /// <summary>
        /// The title is compared before the culture changes. If it equals the homepage title in the
        /// old language, it is read again afterwards so it appears in the new language.
        /// </summary>
        public void SetLanguage()
        {
            bool bFirstPage = false;
            if (App.ViewModel.Titel01 == LanguageResource.title01_homepage) 
            {
                bFirstPage = true;
            }

            this.Language = FileHelper.LoadSetting("Language" + App.Accounts.CurrentUser.Uid) as String;
            CultureInfo cultureInfo = new CultureInfo(Language);

            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            LanguageResource.Culture = cultureInfo;
            if (bFirstPage)
            {
                App.ViewModel.Titel01 = LanguageResource.title01_homepage;
            }
        }
        public void SetTheme(string themeName)
        {
            // The new name is saved first, so it is stored even if loading the theme files below
            // fails.
            FileHelper.SaveDataToSetting("Theme" + App.Accounts.CurrentUser.Uid, themeName);
            App.MyTheme.Name = themeName;
            ResourceDictionary resources = new ResourceDictionary();
            resources.Source = new Uri("/dratania;component/Theme/" + themeName + "/config.xaml", UriKind.Relative);
            Application.Current.Resources.MergedDictionaries.Add(resources);
            var trayStyle = resources["SystemTrayColor"] as Style;
            // Repeats the constructor's resource, tray, image and app bar steps for the new theme.
            // The default avatar and the preferences keep their current values.
            this.SystemTrayColor = ((trayStyle.Setters[0] as Setter).Value as SolidColorBrush).Color;
            PicComDefault = new BitmapImage(new Uri(@"\Theme\" + themeName + "/timeline_pic.png", UriKind.Relative));
            PicComDefault.CreateOptions = BitmapCreateOptions.None;
            String configLine = FileHelper.ReadLineString("/dratania;component/Theme/" + themeName + "/config.xaml");
            String ColorString = configLine.Substring(24, 9);
            AppBarBrush = GetColorFromHexa(ColorString);
        }

        public Boolean ShowPic 
        { 
            get
            {
                return _showPic;
            }
            set
            {
                _showPic = value;
            }
        }
        public Boolean PlaySound
        {
            get
            {
                return _playSound;
            }
            set
            {
                _playSound = value;
            }
        }
        public Boolean LocationAccess
        {
            get
            {
                return _locationAccess;
            }
            set
            {
                _locationAccess = value;
            }
        }
        /// <summary>
        /// These hold the raw stored strings and are null when a setting is missing or is not a
        /// string.
        /// </summary>
        public String RefreshCount { get; set; }
        public String ImageQuality { get; set; }
        public String Language { get; set; }
    }
}
