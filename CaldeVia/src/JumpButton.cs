/*
 * Defines a Button that takes its template from its own default style and holds an image in
 * ImageBG, as ImageButton does, and adds ImageStretch to say how that image is scaled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    public class JumpButton : Button
    {
        public JumpButton()
        {
            this.DefaultStyleKey = typeof(JumpButton);
        }

        public ImageSource ImageBG
        {
            get { return GetValue(ImageProperty) as ImageSource; }
            set { SetValue(ImageProperty, value); }
        }
        public static DependencyProperty ImageProperty = DependencyProperty.Register("ImageBG", typeof(ImageSource), typeof(JumpButton), null);

        public Stretch ImageStretch
        {
            get { return (Stretch)GetValue(ImageStretchProperty); }
            set { SetValue(ImageStretchProperty, value); }
        }
        /// <summary>
        /// Defaults to Stretch.None, so unless set the image keeps its natural size.
        /// </summary>
        public static DependencyProperty ImageStretchProperty = DependencyProperty.Register("ImageStretch", typeof(Stretch), typeof(JumpButton), new PropertyMetadata(Stretch.None));

    }
}
