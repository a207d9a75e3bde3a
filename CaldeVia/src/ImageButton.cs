/*
 * Defines a Button whose default style key is its own type, so its template comes from that type's
 * style, and which carries an ImageSource in the ImageBG dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    public class ImageButton : Button
    {
        public ImageButton()
        {
            this.DefaultStyleKey = typeof(ImageButton); 
        }

        public ImageSource ImageBG
        {
            get { return GetValue(ImageProperty) as ImageSource; }
            set { SetValue(ImageProperty, value); }
        }

        public static DependencyProperty ImageProperty =
        DependencyProperty.Register(
        "ImageBG",
        typeof(ImageSource),
        typeof(ImageButton),
        null);

    }
}
