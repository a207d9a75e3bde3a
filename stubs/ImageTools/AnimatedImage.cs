// Small replacement of the ImageTools library: ImageTools.Controls.AnimatedImage, the control that
// shows an ExtendedImage (nothing is drawn in the phone stand-in; it only holds its Source).
using System.Windows;
using System.Windows.Controls;

namespace ImageTools.Controls
{
    public class AnimatedImage : Control
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ExtendedImage), typeof(AnimatedImage), new PropertyMetadata(null));

        public ExtendedImage Source
        {
            get { return (ExtendedImage)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
