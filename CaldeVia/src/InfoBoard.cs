using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    /// <summary>
    /// A content control that is shown only while InfoText is non-empty.
    /// </summary>
    public class InfoBoard : ContentControl
    {
        public InfoBoard()
        {
            this.DefaultStyleKey = typeof(InfoBoard);
            // Starts hidden because InfoText starts empty.
            this.Visibility = Visibility.Collapsed;
        }

        public ImageSource BackgroundImage
        { 
            get {return GetValue(BackgroundImageProperty) as ImageSource;}
            set { SetValue(BackgroundImageProperty, value); }
        }

        public static DependencyProperty BackgroundImageProperty =
        DependencyProperty.Register(
        "BackgroundImage",
        typeof(ImageSource),
        typeof(InfoBoard),
        null);

        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty)  ; }
            set 
            {
                // A binding or a direct SetValue on InfoTextProperty shows or hides the board
                // through OnInfoTextChanged.
                if (value != null && value != string.Empty)
                    this.Visibility = Visibility.Visible;
                else
                    this.Visibility = Visibility.Collapsed;

                SetValue(InfoTextProperty, value);
            }
        }

        public static DependencyProperty InfoTextProperty =
        DependencyProperty.Register(
        "InfoText",
        typeof(string),
        typeof(InfoBoard),
        new PropertyMetadata(string.Empty, OnInfoTextChanged));

        private static void OnInfoTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string value = e.NewValue as string;
            ((InfoBoard)d).Visibility = value != null && value != string.Empty ? Visibility.Visible : Visibility.Collapsed;
        }

    }


}
