/*
 * Defines a templated control that shows a prompt while a touch rests on it. Its dependency
 * properties carry the prompt text, icon, size, margin and colour for the template. DisplayPrompt
 * is the flag the touch handlers toggle: manipulation start sets it true, and any movement or
 * release sets it false again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    public class PromptButton : Control
    {
        Popup popup;
        public PromptButton()
        {
            this.DefaultStyleKey = typeof(PromptButton);
        }

        public string PromptText
        {
            get { return GetValue(PromptTextProperty) as string; }
            set { SetValue(PromptTextProperty, value); }
        }

        public static DependencyProperty PromptTextProperty =
        DependencyProperty.Register(
        "PromptText",
        typeof(string),
        typeof(PromptButton),
        null);

        public bool ShowPrompt
        {
            get { return (bool)GetValue(ShowPromptProperty); }
            set { SetValue(ShowPromptProperty, value); }
        }
        public static DependencyProperty ShowPromptProperty = DependencyProperty.Register(
            "ShowPrompt",
            typeof(bool),
            typeof(PromptButton),
            new PropertyMetadata(true));

        public bool DisplayPrompt
        {
            get { return (bool)GetValue(DisplayPromptProperty); }
            set { SetValue(DisplayPromptProperty, value); }
        }
        /// <summary>
        /// Starts false, so the prompt is hidden until a manipulation begins.
        /// </summary>
        public static DependencyProperty DisplayPromptProperty =
        DependencyProperty.Register(
        "DisplayPrompt",
        typeof(bool),
        typeof(PromptButton),
        new PropertyMetadata(false));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon",
            typeof(ImageSource),
            typeof(PromptButton),
            null);

        public ImageSource Icon
        {
            get { return GetValue(IconProperty) as ImageSource; }
            set { SetValue(IconProperty, value); }
        }


        /// <summary>
        /// The default prompt size is 65 wide by 85 high, in device-independent units; both are
        /// plain doubles with no validation or coercion.
        /// </summary>
        public static readonly DependencyProperty PromptWidthProperty =
        DependencyProperty.Register(
        "PromptWidth",
        typeof(double),
        typeof(PromptButton),
        new PropertyMetadata(65.0));


        public static readonly DependencyProperty PromptHeightProperty =
        DependencyProperty.Register(
        "PromptHeight",
        typeof(double),
        typeof(PromptButton),
        new PropertyMetadata(85.0));

        public double PromptWidth
        {
            get { return (Double)GetValue(PromptWidthProperty); }
            set { SetValue(PromptWidthProperty, value); }
        }

        public double PromptHeight
        {
            get { return (Double)GetValue(PromptHeightProperty); }
            set { SetValue(PromptHeightProperty, value); }
        }

        public static readonly DependencyProperty PromptMarginProperty =
        DependencyProperty.Register(
        "PromptMargin",
        typeof(Thickness),
        typeof(PromptButton),
        new PropertyMetadata(new Thickness(0, 0, 0, 0)));

        public Thickness PromptMargin
        {
            get { return (Thickness)GetValue(PromptMarginProperty); }
            set { SetValue(PromptMarginProperty, value); }
        }

        /// <summary>
        /// The default is one opaque SolidColorBrush instance, created once at registration and
        /// handed out as the default to every PromptButton that does not set its own.
        /// </summary>
        public static readonly DependencyProperty PromptColorProperty =
        DependencyProperty.Register(
        "PromptColor",
        typeof(SolidColorBrush),
        typeof(PromptButton),
        new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 39, 137, 255))));

        public SolidColorBrush PromptColor
        {
            get { return (SolidColorBrush)GetValue(PromptColorProperty); }
            set { SetValue(PromptColorProperty, value); }
        }

        /// <summary>
        /// Takes the touched element as an Image, goes up to the visual parent of that image's
        /// Parent as a Grid, and maps the image's origin into the coordinate space of the grid's
        /// parent. If the container is not an Image, or that ancestor is not a Grid, a cast yields
        /// null and a NullReferenceException follows before the prompt is shown.
        /// </summary>
        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            Image referImage = e.ManipulationContainer as Image;
            Grid referGrid = VisualTreeHelper.GetParent(referImage.Parent) as Grid;
            GeneralTransform objGeneralTransform = referImage.TransformToVisual(referGrid.Parent as UIElement);
            Point objPoint = objGeneralTransform.Transform(new Point(0, 0));

            double left = objPoint.X;
            double top = objPoint.Y;

            // The flag is set after the position lookup, so a failed lookup leaves the prompt
            // hidden.
            DisplayPrompt = true;

            base.OnManipulationStarted(e);
        }

        /// <summary>
        /// Any movement hides the prompt, so it stays visible only while the finger holds still.
        /// </summary>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            DisplayPrompt = false;
            base.OnManipulationDelta(e);
        }

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            DisplayPrompt = false;
            base.OnManipulationCompleted(e);
        }
    }
}
