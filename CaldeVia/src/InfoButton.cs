/*
 * A button subclass that carries a background image, a title and an info text, each with its own
 * brush and font size, as dependency properties for its template to bind to. Each CLR property
 * only wraps GetValue and SetValue on its registered field, so bindings, styles and animations
 * that write the dependency property directly never pass through these wrappers. The constructor
 * points DefaultStyleKey at this type, so the look comes from a style keyed on InfoButton rather
 * than on Button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CaldeVia
{
    public class InfoButton : Button
    {
        public static DependencyProperty BackgroundImgProperty = DependencyProperty.Register("BackgroundImg",typeof(ImageSource),typeof(InfoButton),null);
        #region parameter
        public ImageSource BackgroundImg
        {
            get { return GetValue(BackgroundImgProperty) as ImageSource; }
            set
            {
                SetValue(BackgroundImgProperty, value);
            }
        }
        /// <summary>
        /// The default brush is one instance created at registration and shared by every InfoButton
        /// that does not set its own.
        /// </summary>
        public static DependencyProperty TitelTextForegroundProperty = DependencyProperty.Register("TitelTextForeground",typeof(Brush),typeof(InfoButton),new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public Brush TitelTextForeground
        {
            get { return GetValue(TitelTextForegroundProperty) as Brush; }
            set { SetValue(TitelTextForegroundProperty, value); }
        }
        public static DependencyProperty InfoTextForegroundProperty = DependencyProperty.Register("InfoTextForeground", typeof(Brush), typeof(InfoButton), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public Brush InfoTextForeground
        {
            get { return GetValue(InfoTextForegroundProperty) as Brush; }
            set { SetValue(InfoTextForegroundProperty, value); }
        }
        /// <summary>
        /// Registered under the name Titel, not TitelText, so templates and bindings must use
        /// Titel; the same holds for Info below.
        /// </summary>
        public static DependencyProperty TitelTextProperty = DependencyProperty.Register("Titel", typeof(string), typeof(InfoButton), null);
        public string Titel
        {
            get { return (string)GetValue(TitelTextProperty); }
            set { SetValue(TitelTextProperty, value); }
        }

        public static DependencyProperty InfoTextProperty = DependencyProperty.Register("Info", typeof(string), typeof(InfoButton), null);
        public string Info
        {
            get {return (string)GetValue(InfoTextProperty);}
            set {SetValue(InfoTextProperty,value);}
        }

        public static DependencyProperty TitelVisibilityProperty = DependencyProperty.Register("TitelVisibility",typeof(Visibility),typeof(InfoButton),new PropertyMetadata(Visibility.Visible));
        public Visibility TitelVisibility
        {
            get { return (Visibility)GetValue(TitelVisibilityProperty); }
            set { SetValue(TitelVisibilityProperty, value); }
        }

        /// <summary>
        /// The default must be a double literal such as 20.0 because the registered type is double;
        /// an integer default would fail the type check at registration.
        /// </summary>
        public static DependencyProperty TitelSizeProperty = DependencyProperty.Register("TitelSize", typeof(double), typeof(InfoButton),new PropertyMetadata(20.0));
        public double TitelSize
        {
            get { return (double)GetValue(TitelSizeProperty); }
            set { SetValue(TitelSizeProperty, value); }
        }

        public static DependencyProperty InfoSizeProperty = DependencyProperty.Register("InfoSize", typeof(double), typeof(InfoButton), new PropertyMetadata(28.0));
        public double InfoSize
        {
            get { return (double)GetValue(InfoSizeProperty); }
            set { SetValue(InfoSizeProperty, value); }
        }
        #endregion
        public InfoButton()
        {
            this.DefaultStyleKey = typeof(InfoButton);
        }
    }
}
