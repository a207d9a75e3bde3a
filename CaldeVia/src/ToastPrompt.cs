/*
 * A control that shows a toast built from an icon and a message by switching its template between
 * the Display and Normal visual states. Setting isShowed to true is the trigger: the setter stores
 * the value and calls ChangeVisualState, which resets the flag to false and moves to Display. The
 * property therefore works as a one-shot pulse that can be set to true again later to show the
 * toast again. OnApplyTemplate runs the same check once the template exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

//使用方法
//1、windows合上手机，需要用toast提示，方法：toasttext1.isshowed=true;
//2、windows发别的东西，Icon和 text，方法：toasttext1.icon=；toasttext1.MessageContent=
namespace CaldeVia
{
    [TemplateVisualState(Name = "Display", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    public class ToastPrompt : Control
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ToastPrompt), null);

        public static readonly DependencyProperty MessageContentProperty =
            DependencyProperty.Register("MessageContent", typeof(string), typeof(ToastPrompt), null);
        
        public static readonly DependencyProperty isShowedProperty =
            DependencyProperty.Register("isShowed",typeof(bool),typeof(ToastPrompt),new PropertyMetadata(false));
        
        public ToastPrompt()
        {
            this.DefaultStyleKey = typeof(ToastPrompt);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ChangeVisualState(true);
        }
        // Properties
        public ImageSource Icon
        {
            get
            {
                return GetValue(IconProperty) as ImageSource;
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        public string MessageContent
        {
            get
            {
                return GetValue(MessageContentProperty) as string;
            }
            set
            {
                SetValue(MessageContentProperty, value);
            }
        }

        public bool isShowed
        {
            get 
            { 
                return (bool)GetValue(isShowedProperty); 
            }
            set
            {
                SetValue(isShowedProperty, value);
                ChangeVisualState(true);
            }
        }
        // Methods
        private void ChangeVisualState(bool useTransitions)
        {
            // Worked order for isShowed = true: the nested isShowed = false re-enters
            // ChangeVisualState and goes to Normal first, then this branch goes to Display, which
            // is the state left in place.
            if (isShowed)
            {
                isShowed = false;
                VisualStateManager.GoToState(this, "Display", false);
            }
            else
                VisualStateManager.GoToState(this, "Normal", false);
        }
    }
}
