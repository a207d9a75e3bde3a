/*
 * Shows one status and an optional reposted status, turning their plain text into rich inlines:
 * names after @, #topic# spans, http links and bracketed emoticon names become clickable
 * hyperlinks or inline images, and the rest stays as plain runs. Texts arrive through
 * InitStatusText and are parsed into the template's two paragraphs on Loaded, with _loaded_State
 * making sure a text is added only once. UnloadedClear, or InitStatusText on a loaded control,
 * empties the paragraphs and resets that flag. Parsing gathers every regex match, sorts them,
 * drops any that start inside an earlier one, then walks them in order and fills the gaps with
 * plain runs. Taps on the template images and clicks on links are passed out through events and
 * the AtClickToDo callback, while the dependency properties carry data and theme values into the
 * template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

namespace CaldeVia
{
    [TemplatePart(Name = "ParRetweetText", Type = typeof(Paragraph))]
    [TemplatePart(Name = "StatusTextRTB", Type = typeof(RichTextBox))]
    [TemplatePart(Name = "ParStatusText", Type = typeof(Paragraph))]
    [TemplatePart(Name = "RetweetTextRTB", Type = typeof(RichTextBox))]
    public class StatusDetailListBox : SensoryListBox
    {
        /// <summary>
        /// Matches "@" followed by one or more hyphens, underscores, digits, ASCII letters or CJK
        /// characters in the listed range, so a name stops at the first space or punctuation mark;
        /// Value keeps the "@" itself.
        /// </summary>
        private static Regex _rxAT = new Regex(@"@([\-_0-9a-zA-Z一-龥]+)");
        /// <summary>
        /// Lazy, so "#a# b #c#" gives the two matches "#a#" and "#c#", not one long span; at least
        /// one non-'#' character is needed between the marks.
        /// </summary>
        private static Regex _rxTopic = new Regex(@"#[^#]+?#");
        /// <summary>
        /// Matches a bracketed run such as "[x]"; whether it becomes an image or a link is decided
        /// later against emotionName.
        /// </summary>
        private static Regex _rxEmotion = new Regex(@"\[[^\]]+?\]");
        private static Regex _rxUrl = new Regex(@"http://([A-Za-z0-9./]*)");

        /// <summary>
        /// True once the current texts have been parsed into the paragraphs; the Loaded handler
        /// skips all work while it is set.
        /// </summary>
        private bool _loaded_State = false;

        private string _statusText;
        private string _retweetText;

        public Action<string> AtClickToDo { get; set; }
        public Action TopicClickToDo { get; set; }
        /// <summary>
        /// Known emoticon names. Each entry must have a matching PNG under
        /// /CaldeVia;component/Emotion/ with the same file name. A bracketed name not listed here is
        /// rendered as a hyperlink instead.
        /// </summary>
        private List<string> emotionName = new List<string> ()
            {
                "爱你","爱心传递","奥特曼","抱抱","鄙视","闭嘴","馋嘴","吃惊","打哈气","顶","风扇","鼓掌","哈哈","害羞","汗",
                "呵呵","哼","花心","火鸡","囧","可爱","可怜","困","酷","懒得理你","蜡烛","累","帽子","怒骂","怒","orz","钱","巧克力",
                "亲亲","哨子","生病","失望","手套","手纸","帅","衰","睡觉","思考","太开心","偷笑","吐","挖鼻屎","围脖","小章鱼","围观",
                "委屈","威武","温暖帽子","小丑","嘻嘻","雪","嘘","疑问","晕","织","抓狂"
            };
        #region Constructor

        /// <summary>
        /// Constructs a <see cref="StatusDetailListBox"/>.
        /// </summary>
        public StatusDetailListBox()
        {
            // Picks the default style keyed by this type, whose template supplies the named parts
            // that OnApplyTemplate looks up.
            this.DefaultStyleKey = typeof(StatusDetailListBox);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// The user or code invoked Applytemplate() on the control
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The `as` casts give null when a part is missing; parsing later writes into
            // StatusText_par and RetweetText_par without checking.
            this.StatusText_rtb = this.GetTemplateChild("StatusTextRTB") as RichTextBox;
            this.StatusText_par = this.GetTemplateChild("ParStatusText") as Paragraph;
            this.RetweetText_rtb = this.GetTemplateChild("RetweetTextRTB") as RichTextBox;
            this.RetweetText_par = this.GetTemplateChild("ParRetweetText") as Paragraph;
            Image profileImage = this.GetTemplateChild("profileImage") as Image;
            // The Tap handlers are attached at once, so the template must contain Image elements
            // named profileImage, statusImage and retweetImage.
            profileImage.Tap+=new EventHandler<GestureEventArgs>(UserProfileImage_Tap);
            Image statusImage = this.GetTemplateChild("statusImage") as Image;
            // The status image and the repost image share one handler and one outgoing event; the
            // sender tells them apart.
            statusImage.Tap+=new EventHandler<GestureEventArgs>(ContentImage_Tap);
            Image retweetImage = this.GetTemplateChild("retweetImage") as Image;
            retweetImage.Tap+=new EventHandler<GestureEventArgs>(ContentImage_Tap);
            // Parsing is tied to Loaded, so it runs only after the template parts have been found
            // here.
            this.Loaded += new RoutedEventHandler(StatusDetailListBox_Loaded);
        }

        /// <summary>
        /// Stores the texts. They are parsed on the next Loaded; once the control has loaded (a
        /// repost opened in place) they replace the shown texts at once.
        /// </summary>
        public void InitStatusText(string statusText, string retweetText)
        {
            _statusText = statusText;
            _retweetText = retweetText;
            // Before the first Loaded, the texts are only stored and the handler parses them when
            // it runs.
            if (_loaded_State)
            {
                // Both paragraphs are emptied, not just the one whose text changed, because the
                // handler below rebuilds both.
                StatusText_par.Inlines.Clear(); RetweetText_par.Inlines.Clear();
                // The flag has to be reset before the direct call, otherwise the handler's guard
                // would skip the parse; the null event args are never read there.
                _loaded_State = false; StatusDetailListBox_Loaded(this, null);
            }
        }

        private void parseText(string Rawtext, int start, Paragraph paragraph)
        {
            List<Match> dList = new List<Match>();
            MatchCollection atMatches = _rxAT.Matches(Rawtext);
            MatchCollection urlMatches = _rxUrl.Matches(Rawtext);
            MatchCollection topicMatches = _rxTopic.Matches(Rawtext);
            MatchCollection emotionMatches = _rxEmotion.Matches(Rawtext);
            #region 全部符合规则的元素放入一个List， 并排序
            // Matches are added by kind first (names, links, topics, emoticons), so they are out
            // of text order until the sort.
            putInList(dList, atMatches, urlMatches, topicMatches, emotionMatches);
            // The overlap check and the walk below compare each match only with its neighbour, so
            // they depend on this order putting matches in ascending Index.
            dList.Sort(new MatchComparer());
            // After this step no match starts before the end of the previous one, which keeps
            // every gap length computed below from being negative.
            DetectMatchInclude(dList);
            #endregion
            #region 解析转换富文本块
            int count = dList.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (i == 0)//第一个
                    {
                        if (dList[i].Index == 0)//@或者话题首字符第一个，则不检测话题结尾
                        {
                            addSpecialText(dList[i], paragraph);
                        }
                        else//第一个string之前有一个纯text段落
                        {
                            // Text before the first match, from position 0 up to its Index,
                            // becomes a plain run.
                            addCommonText(Rawtext, 0, dList[i].Index, paragraph);
                            addSpecialText(dList[i], paragraph);
                        }
                        // A lone match is both first and last, so its trailing text is handled
                        // here; with two or more matches the last-item branch adds it. Example:
                        // "hi @bob!" gives the runs "hi ", link "@bob", then "!" from Index 3 +
                        // Length 4 = 7 to the end.
                        if (count == 1 && !isMatchEndofTextPoint(dList[i], Rawtext.Length))//说明只有一个富文本块
                        {
                            addCommonText(Rawtext, dList[i].Index + dList[i].Value.Length, (Rawtext.Length - (dList[i].Index + dList[i].Value.Length)), paragraph);
                        }
                    }
                    else if (i == count - 1) //最后一个
                    {
                        // Example: "hi @bob see #t#" sorts to "@bob" (Index 3, Length 4) and "#t#"
                        // (Index 12); the gap from 7 to 12 gives the run " see ", and "#t#" ends
                        // at 15, the text length, so no trailing run follows.
                        if (hasCommonTextinMatchs(dList[i - 1],dList[i]))//前一个检查
                        {
                            addCommonText(Rawtext, dList[i - 1],dList[i], paragraph);
                        }
                        addSpecialText(dList[i], paragraph);
                        //添加检查来比较下文本是否到结尾
                        if (!isMatchEndofTextPoint(dList[i], Rawtext.Length))
                        {
                            addCommonText(Rawtext, dList[i].Index + dList[i].Value.Length, (Rawtext.Length - (dList[i].Index + dList[i].Value.Length)), paragraph);
                        }
                    }
                    else//中间
                    {
                        // Middle matches add only the gap before them; text after a match is added
                        // as the gap before the next one.
                        if (hasCommonTextinMatchs(dList[i - 1],dList[i]))//前一个检查
                        {
                            addCommonText(Rawtext, dList[i - 1],dList[i], paragraph);
                        }
                        addSpecialText(dList[i],paragraph);//无论有无前段，当前的match总要添加
                    }
                }
            }
            else
            {
                // With no matches the whole text becomes a single run.
                addCommonText(Rawtext, 0, Rawtext.Length, paragraph);
            }
        }
        #endregion
        #endregion
        #region 工具组
        /// <summary>
        /// Lets the next Loaded rebuild the text into emptied paragraphs.
        /// </summary>
        public void UnloadedClear()
        {
            // The next Loaded then parses the stored texts again into empty paragraphs instead of
            // adding to what is already shown.
            _loaded_State = false;
            // The null-conditional calls let this run before OnApplyTemplate has found the
            // paragraphs.
            StatusText_par?.Inlines.Clear(); RetweetText_par?.Inlines.Clear();
        }

        private void putInList(List<Match> dList, MatchCollection atMatches, MatchCollection urlMatches, MatchCollection topicMatches, MatchCollection emotionMatches)
        {
            if (atMatches.Count > 0)
            {
                foreach (Match m in atMatches)
                {
                    dList.Add(m);
                }
            }
            if (urlMatches.Count > 0)
            {
                foreach (Match m in urlMatches)
                {
                    dList.Add(m);
                }
            }
            if (topicMatches.Count > 0)
            {
                foreach (Match m in topicMatches)
                {
                    dList.Add(m);
                }
            }
            if (emotionMatches.Count > 0)
            {
                foreach (Match m in emotionMatches)
                {
                    dList.Add(m);
                }
            }
            // Only shrinks the list's spare capacity; the contents are unchanged.
            dList.TrimExcess();
        }

        /// <summary>
        /// Removing the next item shifts the list, so the new neighbour is checked against the same
        /// match again.
        /// </summary>
        private void DetectMatchInclude(List<Match> dList)
        {
            // For each match, any later neighbour that starts before the current match ends is
            // removed, so the match that sorts first wins. Example: "#@bob#" gives the topic at
            // Index 0, Length 6, and "@bob" at Index 1; since 1 < 6, "@bob" is dropped. The i--
            // brings the loop back to the same i after its increment.
            if (dList.Count > 0)
            {
                for (int i = 0; i < dList.Count; i++)
                {
                    if (i + 1 < dList.Count)
                    {
                        int myIndex = dList[i].Length + dList[i].Index;
                        if (dList[i + 1].Index < myIndex)
                        {
                            dList.RemoveAt(i+1);
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the plain text between the end of x and the start of y; an empty run is added if
        /// they touch, and callers avoid this with hasCommonTextinMatchs.
        /// </summary>
        private void addCommonText(string rawText, Match x, Match y, Paragraph paragraph)
        {
            int posStart = x.Index + x.Value.Length;
            int posLen = y.Index - posStart;
            string temp = rawText.Substring(posStart, posLen);
            Run run = new Run();
            run.Text = temp;
            paragraph.Inlines.Add(run);
        }

        /// <summary>
        /// Adds the span of len characters from start as a plain run; len must stay within the text
        /// or Substring throws.
        /// </summary>
        private void addCommonText(string rawText, int start, int len, Paragraph paragraph)
        {
            string temp = rawText.Substring(start, len);
            Run run = new Run();
            run.Text = temp;
            paragraph.Inlines.Add(run);
        }

        /// <summary>
        /// Turns one match into either an inline emoticon image or a clickable link; only an
        /// emoticon whose inner name is in emotionName becomes an image.
        /// </summary>
        private void addSpecialText(Match match, Paragraph paragraph)
        {
            string matchStr = match.Value;
            #region 特殊连接文本
            // Any match holding both brackets is tried as an emoticon, so a topic such as "#[x]#"
            // is tested with "[x]", which is not in the list and falls through to a link.
            if (matchStr.Contains("[") && matchStr.Contains("]"))//表情
            {
                // Drops the first and last characters, so "[abc]" becomes the name "abc" used both
                // for the lookup and for the image file name.
                string e_text = matchStr.Substring(1, matchStr.Length - 2);
                if (e_text != null && e_text != string.Empty &&
                    emotionName.Contains(e_text))
                {
                    // Relative component URI into this assembly's Emotion folder, so the image has
                    // to be built into the assembly under that exact name.
                    string imgLocatePath = "/CaldeVia;component/Emotion/" + e_text + ".png";
                    Image EmotionImage = new Image()
                    {
                        Width = 30,
                        Height = 30,
                        Source = new BitmapImage(new Uri(imgLocatePath,UriKind.Relative)),
                        Stretch = Stretch.UniformToFill
                    };
                    // The image sits inside an InlineUIContainer, because a paragraph's inline
                    // list holds only inline elements and not plain UI elements.
                    InlineUIContainer em = new InlineUIContainer()
                    {
                        Child = EmotionImage
                    };
                    paragraph.Inlines.Add(em);
                    // Returning here keeps a recognised emoticon from also being added as a link
                    // by the block below.
                    return;
                }
            }
            {
                // Reached by every match that is not a known emoticon: names, topics, URLs and
                // unknown bracketed names all become the same kind of link.
                Hyperlink hyper = new Hyperlink();
                hyper.Inlines.Add(matchStr);
                // The brush is read when the link is built, so changing SpecialTextForeground
                // later affects only text parsed afterwards.
                hyper.Foreground = SpecialTextForeground;
                // Every link, whatever its kind, is handled by AtTextClick, which sends the link's
                // text to AtClickToDo.
                hyper.Click += new RoutedEventHandler(AtTextClick);
                // Clears the default underline on the link.
                hyper.TextDecorations = null;
                paragraph.Inlines.Add(hyper);
            }
            #endregion
        }

        private bool isMatchEndofTextPoint(Match match, int rawTextLen)
        {
            // True when the match runs to the last character of the text, so no trailing run is
            // needed.
            return (match.Index + match.Value.Length == rawTextLen);
            //返回该富文本是否到结尾了
        }
        /// <summary>
        /// Returns false only when y starts exactly where x ends, meaning no plain text lies
        /// between them.
        /// </summary>
        private bool hasCommonTextinMatchs(Match x, Match y)
        {
            bool dflag = true;
            if (x.Index + x.Value.Length == y.Index)
                dflag = false;
            return dflag;
        }
        #endregion



        #region attached Events


        /// <summary>
        /// Raised when the profile image is tapped, passing on the tapped Image and the original
        /// gesture args.
        /// </summary>
        public event EventHandler<GestureEventArgs> UserProfileImage_Click;
        /// <summary>
        /// Raised for taps on either the status image or the repost image.
        /// </summary>
        public event EventHandler<GestureEventArgs> ContentImage_Click;

        private void UserProfileImage_Tap(object sender, GestureEventArgs e)
        {
            if (UserProfileImage_Click != null) UserProfileImage_Click(sender, e);
        }
        private void ContentImage_Tap(object sender, GestureEventArgs e)
        {
            if (ContentImage_Click != null) ContentImage_Click(sender, e);
        }

        private void AtTextClick(object sender, RoutedEventArgs e)
        {
            // Reads back the text that addSpecialText put into the link as its first inline, which
            // is the full matched text.
            Hyperlink ht = sender as Hyperlink;
            Run run = ht.Inlines[0] as Run;
            string sender_name = run.Text;
            if (AtClickToDo != null) AtClickToDo(sender_name);
        }


        private void StatusDetailListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Without this guard, each Loaded event would append a second copy of the inlines to
            // the paragraphs.
            if (!_loaded_State)
            {
                #region set content
                // An empty or null text is skipped and its paragraph is left as it is.
                if (_statusText != string.Empty && _statusText != null)
                {
                    parseText(_statusText, 0, StatusText_par);
                }

                if (_retweetText != string.Empty && _retweetText != null)
                {
                    parseText(_retweetText, 0, RetweetText_par);
                }
                #endregion
                // Set even when both texts were empty, so a later Loaded stays idle until
                // InitStatusText or UnloadedClear resets it.
                _loaded_State = true;
            }
        }
        #endregion


        #region Dependency Properties
        /// <summary>
        /// Most of the dependency properties below only carry values for the template to bind to;
        /// only VerifiedType has a change callback.
        /// </summary>
        public static DependencyProperty UserProfileImageProperty =
             DependencyProperty.Register("UserProfileImage", typeof(ImageSource), typeof(StatusDetailListBox), null);
        public ImageSource UserProfileImage
        {
            get { return GetValue(UserProfileImageProperty) as ImageSource; }
            set { SetValue(UserProfileImageProperty, value); }
        }
        public static DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(StatusDetailListBox), null);
        public string UserName
        {
            get { return GetValue(UserNameProperty) as string; }
            set { SetValue(UserNameProperty, value); }
        }
        public static DependencyProperty HasStatusImageProperty =
            DependencyProperty.Register("HasStatusImage", typeof(Visibility), typeof(StatusDetailListBox), new PropertyMetadata(Visibility.Collapsed));
        public Visibility HasStatusImage
        {
            get { return (Visibility)GetValue(HasStatusImageProperty); }
            set { SetValue(HasStatusImageProperty, value); }
        }
        public static DependencyProperty StatusImageProperty =
            DependencyProperty.Register("StatusImage", typeof(ImageSource), typeof(StatusDetailListBox), null);
        public ImageSource StatusImage
        {
            get { return GetValue(StatusImageProperty) as ImageSource; }
            set { SetValue(StatusImageProperty, value); }
        }
        public static DependencyProperty HasRetweetStatusProperty =
             DependencyProperty.Register("HasRetweetStatus", typeof(Visibility), typeof(StatusDetailListBox), new PropertyMetadata(Visibility.Collapsed));
        public Visibility HasRetweetStatus
        {
            get { return (Visibility)GetValue(HasRetweetStatusProperty); }
            set { SetValue(HasRetweetStatusProperty, value); }
        }
        public static DependencyProperty HasRetweetImageProperty =
             DependencyProperty.Register("HasRetweetImage", typeof(Visibility), typeof(StatusDetailListBox), new PropertyMetadata(Visibility.Collapsed));
        public Visibility HasRetweetImage
        {
            get { return (Visibility)GetValue(HasRetweetImageProperty); }
            set { SetValue(HasRetweetImageProperty, value); }
        }
        public static DependencyProperty RetweetImageProperty =
             DependencyProperty.Register("RetweetImage", typeof(ImageSource), typeof(StatusDetailListBox), null);
        public ImageSource RetweetImage
        {
            get { return GetValue(RetweetImageProperty) as ImageSource; }
            set { SetValue(RetweetImageProperty, value); }
        }
        public static DependencyProperty StatusSourceProperty =
             DependencyProperty.Register("StatusSource", typeof(string), typeof(StatusDetailListBox), null);
        public string StatusSource
        {
            get { return GetValue(StatusSourceProperty) as string; }
            set { SetValue(StatusSourceProperty, value); }
        }
        public static DependencyProperty RepostCommentProperty =
             DependencyProperty.Register("RepostComment", typeof(string), typeof(StatusDetailListBox), null);
        public string RepostComment
        {
            get { return GetValue(RepostCommentProperty) as string; }
            set { SetValue(RepostCommentProperty, value); }
        }
        public static DependencyProperty TopImageThemeProperty =
             DependencyProperty.Register("TopImageTheme", typeof(ImageSource), typeof(StatusDetailListBox), null);
        public ImageSource TopImageTheme
        {
            get { return GetValue(TopImageThemeProperty) as ImageSource; }
            set { SetValue(TopImageThemeProperty, value); }
        }
        public static DependencyProperty MidImageThemeProperty =
             DependencyProperty.Register("MidImageTheme", typeof(ImageSource), typeof(StatusDetailListBox), null);
        public ImageSource MidImageTheme
        {
            get { return GetValue(MidImageThemeProperty) as ImageSource; }
            set { SetValue(MidImageThemeProperty, value); }
        }
        public static DependencyProperty BottomImageThemeProperty =
             DependencyProperty.Register("BottomImageTheme", typeof(ImageSource), typeof(StatusDetailListBox), null);
        public ImageSource BottomImageTheme
        {
            get { return GetValue(BottomImageThemeProperty) as ImageSource; }
            set { SetValue(BottomImageThemeProperty, value); }
        }
        public static DependencyProperty BottomLineImageThemeProperty =
             DependencyProperty.Register("BottomLineImageTheme", typeof(ImageSource), typeof(StatusDetailListBox), null);
        public ImageSource BottomLineImageTheme
        {
            get { return GetValue(BottomLineImageThemeProperty) as ImageSource; }
            set { SetValue(BottomLineImageThemeProperty, value); }
        }
        public static DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double), typeof(StatusDetailListBox), new PropertyMetadata(0.0));
        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }
        public static DependencyProperty ProgressBarVisibilityProperty =
             DependencyProperty.Register("ProgressBarVisibility", typeof(Visibility), typeof(StatusDetailListBox), new PropertyMetadata(Visibility.Collapsed));
        public Visibility ProgressBarVisibility
        {
            get { return (Visibility)GetValue(ProgressBarVisibilityProperty); }
            set { SetValue(ProgressBarVisibilityProperty, value); }
        }
        public static DependencyProperty VipVisibilityProperty =
             DependencyProperty.Register("VipVisibility", typeof(Visibility), typeof(StatusDetailListBox), new PropertyMetadata(Visibility.Collapsed));
        public Visibility VipVisibility
        {
            get { return (Visibility)GetValue(VipVisibilityProperty); }
            set { SetValue(VipVisibilityProperty, value); }
        }
        /// <summary>
        /// The default brush in the metadata is one instance shared by every control that does not
        /// set its own value.
        /// </summary>
        public static DependencyProperty SpecialTextForegroundProperty =
             DependencyProperty.Register("SpecialTextForeground", typeof(SolidColorBrush),
             typeof(StatusDetailListBox), new PropertyMetadata(new SolidColorBrush(Colors.Red)));
        public SolidColorBrush SpecialTextForeground
        {
            get { return GetValue(SpecialTextForegroundProperty) as SolidColorBrush; }
            set { SetValue(SpecialTextForegroundProperty, value); }
        }

        public static DependencyProperty NameTextForegroundProperty =
             DependencyProperty.Register("NameTextForeground", typeof(Brush),
             typeof(StatusDetailListBox), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public Brush NameTextForeground
        {
            get { return GetValue(NameTextForegroundProperty) as Brush; }
            set { SetValue(NameTextForegroundProperty, value); }
        }

        public static DependencyProperty StatusTextForegroundProperty =
             DependencyProperty.Register("StatusTextForeground", typeof(Brush),
             typeof(StatusDetailListBox), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public Brush StatusTextForeground
        {
            get { return GetValue(StatusTextForegroundProperty) as Brush; }
            set { SetValue(StatusTextForegroundProperty, value); }
        }

        public static DependencyProperty RetweetTextForegroundProperty =
             DependencyProperty.Register("RetweetTextForeground", typeof(Brush),
             typeof(StatusDetailListBox), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public Brush RetweetTextForeground
        {
            get { return GetValue(RetweetTextForegroundProperty) as Brush; }
            set { SetValue(RetweetTextForegroundProperty, value); }
        }

        public static DependencyProperty BottomInfoTextForegroundProperty =
             DependencyProperty.Register("BottomInfoTextForeground", typeof(Brush),
             typeof(StatusDetailListBox), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public Brush BottomInfoTextForeground
        {
            get { return GetValue(BottomInfoTextForegroundProperty) as Brush; }
            set { SetValue(BottomInfoTextForegroundProperty, value); }
        }

        #region Verified
        /// <summary>
        /// The callback runs only when the value changes, so the default of -1 never triggers it;
        /// VipVisibility starts hidden through its own default instead.
        /// </summary>
        public static DependencyProperty VerifiedTypeProperty =
             DependencyProperty.Register("VerifiedType", typeof(int), typeof(StatusDetailListBox), new PropertyMetadata(-1,
                (d, e) => ((StatusDetailListBox)d).ShowVerifiedType((int)e.NewValue)));
        public int VerifiedType
        {
            get { return (int)GetValue(VerifiedTypeProperty); }
            set { SetValue(VerifiedTypeProperty, value); }
        }
        // Runs on every change, whether through the CLR setter, a binding, a style or SetValue on
        // VerifiedTypeProperty, and sets VipVisibility, VerifiedText and VerifiedColor.
        private void ShowVerifiedType(int value)
        {
            // Values not listed here, such as 8 or 219, leave VipVisibility, VerifiedText and
            // VerifiedColor unchanged. -1 hides the mark but keeps the last text and colour. 0
            // shows an orange " V", 1 to 7 show " V" in RGB 44,113,227, and 220 shows a star in
            // RGB 240,121,121.
            switch (value)
            {
                case -1:
                    VipVisibility=Visibility.Collapsed;
                    break;
                case 0:
                    VipVisibility = Visibility.Visible;
                    VerifiedText = " V";
                    VerifiedColor = new SolidColorBrush(Colors.Orange);
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    VipVisibility = Visibility.Visible;
                    VerifiedText = " V";
                    VerifiedColor = new SolidColorBrush(Color.FromArgb(255, 44, 113, 227));
                    break;
                case 220:
                    VipVisibility = Visibility.Visible;
                    VerifiedText = "☆";
                    VerifiedColor = new SolidColorBrush(Color.FromArgb(255, 240, 121, 121));
                    break;
            }
        }
        public static DependencyProperty VerifiedTextProperty =
             DependencyProperty.Register("VerifiedText", typeof(string), typeof(StatusDetailListBox), new PropertyMetadata(""));
        public string VerifiedText
        {
            get { return GetValue(VerifiedTextProperty) as string; }
            set { SetValue(VerifiedTextProperty, value); }
        }
        public static DependencyProperty VerifiedColorProperty =
             DependencyProperty.Register("VerifiedColor", typeof(SolidColorBrush), typeof(StatusDetailListBox), new PropertyMetadata(
                new SolidColorBrush(Colors.Black)));
        public SolidColorBrush VerifiedColor
        {
            get { return GetValue(VerifiedColorProperty) as SolidColorBrush; }
            set { SetValue(VerifiedColorProperty, value); }
        }
        #endregion
        #endregion Dependency Properties

        #region Properties
        #region Parts
        /// <summary>
        /// Template parts are assigned only in OnApplyTemplate through the private setters, and
        /// stay null until the template is applied.
        /// </summary>
        RichTextBox part_StatusText_rtb;
        public RichTextBox StatusText_rtb
        {
            get { return part_StatusText_rtb; }
            private set { part_StatusText_rtb = value; }
        }

        Paragraph part_parStatusText;
        public Paragraph StatusText_par
        {
            get { return part_parStatusText; }
            private set { part_parStatusText = value; }
        }

        RichTextBox part_RetweetText_rtb;
        public RichTextBox RetweetText_rtb
        {
            get { return part_RetweetText_rtb; }
            private set { part_RetweetText_rtb = value; }
        }

        Paragraph part_parRetweetText;
        public Paragraph RetweetText_par
        {
            get { return part_parRetweetText; }
            private set { part_parRetweetText = value; }
        }
        #endregion
    }
    #endregion Properties
    #region IconButton
    public class IconButton : Button
    {
        public IconButton()
        {
            this.DefaultStyleKey = typeof(IconButton);
        }

        /// <summary>
        /// Registered under the name "ImageBG", which must match the CLR property; template
        /// bindings use that name, not the field's name.
        /// </summary>
        public static DependencyProperty ImageProperty =
            DependencyProperty.Register("ImageBG", typeof(ImageSource), typeof(IconButton), null);
        public ImageSource ImageBG
        {
            get { return GetValue(ImageProperty) as ImageSource; }
            set { SetValue(ImageProperty, value); }
        }
    }
    #endregion
    #region ClickTextBlock
    /// <summary>
    /// A HyperlinkButton that gets its look from its own default style, keyed by this type.
    /// </summary>
    public class ClickTextBlock : HyperlinkButton
    {
        public ClickTextBlock()
        {
            this.DefaultStyleKey = typeof(ClickTextBlock);
        }
    }
    
    #endregion ClickTextBlock
}
