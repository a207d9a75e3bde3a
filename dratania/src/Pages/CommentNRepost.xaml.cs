namespace dratania.Pages
{
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using dratania.Models;
    using dratania.ViewModels;

    public partial class CommentNRepost : PhoneApplicationPage
    {
        // Fields
        private Stack<string> EmotionText;
        private CommentsNRepostViewModel _vm;

        public CommentNRepost()
        {
            this.InitializeComponent();
            this.EmotionText = new Stack<string>();
            // _vm has no initializer, so this always creates a new view model.
            if (this._vm == null)
            {
                this._vm = new CommentsNRepostViewModel();
            }
            base.DataContext = this._vm;
            base.ApplicationBar.BackgroundColor = App.MyTheme.AppBarBrush;
            (base.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri(@"\Theme\" + App.MyTheme.Name + @"\button_send.png", UriKind.Relative);
            base.Loaded += new RoutedEventHandler(this.Page_Loaded);
        }

        private void EmotionFunSel_Button_Click(object sender, RoutedEventArgs e)
        {
            // This switches on the button's x:Name: two names toggle between the image and text
            // emotion lists, and "backspace" deletes the last emotion.
            switch ((sender as Button).Name)
            {
                case "imgEmotion":
                    this.imgEmotionList.Visibility = Visibility.Visible;
                    this.strEmotionList.Visibility = Visibility.Collapsed;
                    return;

                case "strEmotion":
                    this.imgEmotionList.Visibility = Visibility.Collapsed;
                    this.strEmotionList.Visibility = Visibility.Visible;
                    return;

                case "backspace":
                    // The length check keeps the Substring start below from going negative.
                    if (EmotionText.Count > 0 && EmotionText.Peek().Length <= this.tbContent.Text.Length)
                    {
                        string emotionname = EmotionText.Peek();
                        string tail = this.tbContent.Text.Substring(this.tbContent.Text.Length - emotionname.Length, emotionname.Length);
                        // An emotion is removed only while the text still ends with it. For
                        // example, text "hi[smile]" with "[smile]" on top becomes "hi". If the
                        // user typed after the emotion, nothing is removed and the stack entry
                        // stays.
                        if (emotionname == tail)
                        {
                            this.tbContent.Text = this.tbContent.Text.Remove(this.tbContent.Text.Length - emotionname.Length, emotionname.Length);
                            EmotionText.Pop();
                            updateRemainCount();
                        }
                        return;
                    }
                    return;
            }
        }

        private void Emotion_Button_Click(object sender, RoutedEventArgs e)
        {
            string EM_name = (sender as Button).Tag as string;
            if (this.tbContent != null)
            {
                int TB_index = this.tbContent.SelectionStart;
                // The stack records insertion order, not position: an emotion inserted mid-text is
                // pushed too, but backspace matches it only while it sits at the end.
                EmotionText.Push(EM_name);
                this.tbContent.Text = this.tbContent.Text.Insert(TB_index, EM_name);
                // This moves the caret past the insertion; for example, index 3 plus a 4-character
                // name puts it at 7.
                this.tbContent.SelectionStart = TB_index + EM_name.Length;
                this.updateRemainCount();
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            switch (((sender as FrameworkElement).Tag).ToString())
            {
                // This hides the emotion panel and opens the search page in Mode=1. The selected
                // user is picked up in OnNavigatedTo through the "user" state key.
                case "metion":
                    emotionField.Visibility = Visibility.Collapsed;
                    NavigationService.Navigate(new Uri("/Pages/SearchPage.xaml?Mode=1", UriKind.Relative));
                    break;
                case "emotion":
                    if (emotionField.Visibility == Visibility.Collapsed)
                        emotionField.Visibility = Visibility.Visible;
                    else
                        emotionField.Visibility = Visibility.Collapsed;
                    break;
                case "layoutRoot":
                    return;
                default:
                    return;
            }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbContent.Focus();
            // For replies the caret goes to the end of the existing text instead of the start.
            if (_vm.Todo == "reply")
            {
                this.tbContent.SelectionStart = this.tbContent.Text.Length;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only a non-back navigation initializes the view model. Coming back keeps the draft
            // and only checks for a chosen user.
            if (e.NavigationMode != NavigationMode.Back)
            {
                // Both query keys and the "commentNrepost" state key must exist, because the
                // dictionary indexers throw when a key is missing. The as cast only turns a wrong
                // type into null.
                string original = base.NavigationContext.QueryString["original"];
                string todo = base.NavigationContext.QueryString["todo"];
                CommentNRepostTranslate translateConfigure = (PhoneApplicationService.Current.State)["commentNrepost"] as CommentNRepostTranslate;
                _vm.Init(original, todo, translateConfigure);
            }
            else if ((PhoneApplicationService.Current.State).ContainsKey("user"))
            {
                int tb_index = this.tbContent.SelectionStart;
                string username = (PhoneApplicationService.Current.State["user"] as SimpleUser).NameUI;
                // The mention is not pushed on EmotionText, so backspace never removes it as a
                // unit. The "user" key is then removed so a later back navigation does not insert
                // it again.
                this.tbContent.Text = this.tbContent.Text.Insert(tb_index, "@" + username);
                (PhoneApplicationService.Current.State).Remove("user");
            }

            updateRemainCount();
        }

        private void SendMessage_Click(object sender, EventArgs e)
        {
            // IsChecked.Value throws if a checkbox is indeterminate. The page navigates back as
            // soon as SendMSG returns.
            _vm.SendMSG(this.tbContent.Text,this.cbFirst.IsChecked.Value,this.cbCommentOriginal.IsChecked.Value);
            base.NavigationService.GoBack();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.updateRemainCount();
        }

        private void updateRemainCount()
        {
            // The result is TEXT_COUNT minus stringLength of the text, and it goes negative once
            // the length exceeds TEXT_COUNT.
            this.remainCount.Text = (StringHelper.TEXT_COUNT - StringHelper.stringLength(this.tbContent.Text)).ToString();
        }
    }
}
