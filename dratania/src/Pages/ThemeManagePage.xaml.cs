/*
 * Theme picker: the constructor marks the current theme. Choosing a different theme clears the
 * back stack, applies and marks it, and opens MainPage. Choosing the current one just goes back.
 */
using System;
using Microsoft.Phone.Controls;

namespace dratania.Pages
{
    public partial class ThemeManagePage : PhoneApplicationPage
    {
        public ThemeManagePage()
        {
            InitializeComponent();
            setMark(App.MyTheme.Name);
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string themeName = (sender as System.Windows.Controls.Button).Tag as string;
            if (themeName != App.MyTheme.Name)
            {
                // Every back entry is removed, so Back from the new MainPage cannot return to
                // pages shown before the theme change.
                while (this.NavigationService.CanGoBack)
                    this.NavigationService.RemoveBackEntry();

                App.MyTheme.SetTheme(themeName);
                setMark(themeName);
                this.NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            }
            else
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// All four marks are hidden first, so exactly one is visible afterwards. The name is
        /// tested by substring, and any name without "Def", "cat" or "night" shows the pink mark.
        /// </summary>
        private void setMark(String themeName)
        {
            defaultmark.Visibility = System.Windows.Visibility.Collapsed;
            catmark.Visibility = System.Windows.Visibility.Collapsed;
            nightmark.Visibility = System.Windows.Visibility.Collapsed;
            pinkmark.Visibility = System.Windows.Visibility.Collapsed;

            if (themeName.Contains("Def"))
            {
                defaultmark.Visibility = System.Windows.Visibility.Visible;
            }
            else if (themeName.Contains("cat"))
            {
                catmark.Visibility = System.Windows.Visibility.Visible;
            }
            else if (themeName.Contains("night"))
            {
                nightmark.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                pinkmark.Visibility = System.Windows.Visibility.Visible;
            }
            // A name of "nightTheme" gives "\Theme\nightTheme/theme_pic.png" and shows the night
            // mark.
            App.ViewModel.CurrentThemePic = "\\Theme\\" + themeName + "/theme_pic.png";
        }
    }
}
