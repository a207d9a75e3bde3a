/*
 * Adds pull-to-load prompts to a ListBox. When the template's scroll viewer enters its top or
 * bottom vertical compression state, the control becomes "bouncy". It then fades in a named prompt
 * TextBlock as the finger moves away from where the manipulation began, and on a long enough
 * release it calls the ToTop or ToBottom action. LoadedOP must run first: it finds the
 * ScrollViewer part, the two prompt TextBlocks and the VerticalCompression group. The
 * compression-state handler, the manipulation overrides and OnMouseMove share _state, _isBouncy
 * and the two offsets, and both a qualifying release and a return to NoVerticalCompression reset
 * them.
 */
namespace CaldeVia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// 一个基于ListBox的长列表控件.
    /// 按照MVVM的设计模式,该控件只绑定一个ObservableCollection的数据对象集合(ItemsSource属性).
    /// 使用滚动条模式的逆推方法.
    /// 可以添加以ListBoxItem为基础控件的事件.
    /// </summary>
    public class SensoryListBox : ListBox
    {
        /// <summary>
        /// The top text property register.
        /// </summary>
        public static DependencyProperty TopTextProperty = DependencyProperty.Register(
                 "TopText", typeof(string), typeof(SensoryListBox), new PropertyMetadata("下拉加载更多..."));

        /// <summary>
        /// The bottom text property register.
        /// </summary>
        public static DependencyProperty BottomTextProperty = DependencyProperty.Register(
                 "BottomText", typeof(string), typeof(SensoryListBox), new PropertyMetadata("上拉加载更多..."));

        /// <summary>
        /// The prompt color property register.
        /// </summary>
        public static DependencyProperty PromptColorProperty = DependencyProperty.Register(
              "PromptColor", typeof(Brush), typeof(SensoryListBox), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// Whether is bounce prompting or not.
        /// </summary>
        private bool _isBouncy;

        /// <summary>
        /// The scroll state for drag.
        /// </summary>
        private string _state;

        /// <summary>
        /// The offset of the manipulation beginning.
        /// </summary>
        private double _originalOffset;

        /// <summary>
        /// The offset of the manipulation event.
        /// </summary>
        private double _deltaOffset;

        /// <summary>
        /// The top prompt text block.
        /// </summary>
        private TextBlock _promptTB_Top;

        /// <summary>
        /// The bottom prompt text block.
        /// </summary>
        private TextBlock _promptTB_Bottom;

        /// <summary>
        /// The scrollview to get the vertical compression information.
        /// </summary>
        private ScrollViewer _scrollviewer;

        /// <summary>
        /// Initializes a new instance of the SensoryListBox class.
        /// </summary>
        public SensoryListBox()
        {
            this.DefaultStyleKey = typeof(SensoryListBox);//设置默认XAML控件模板资源
            // Template children can only be looked up after the template is applied, so all part
            // lookups wait for Loaded instead of running in the constructor.
            this.Loaded += new RoutedEventHandler(LoadedOP);
            this.Hold += new EventHandler<GestureEventArgs>(SensoryListBox_Hold);
        }

        /// <summary>
        /// 属性, 在 Hold 时为当前 item
        /// </summary>
        public object HoldAtItem { get; set; }

        /// <summary>
        /// 触顶操作函数
        /// </summary>
        public Action ToTop { get; set; }

        /// <summary>
        /// 触底底操作函数
        /// </summary>
        public Action ToBottom { get; set; }

        /// <summary>
        /// The manipulation actions.
        /// </summary>
        private void LoadedOP(object sender, RoutedEventArgs e)
        {
            // Zeroing both offsets means a control that is loaded again starts with no movement
            // left over from an earlier drag.
            _originalOffset = _deltaOffset = 0;
            // The template must contain a ScrollViewer named "ScrollViewer" whose subtree holds
            // TextBlocks named refreshTop and refreshBottom; when the part is missing, nothing
            // below runs and the prompts stay inert.
            _scrollviewer = this.GetTemplateChild("ScrollViewer") as ScrollViewer;
            if (_scrollviewer != null)
            {
                _promptTB_Top = FindElementTextBlock(_scrollviewer, "refreshTop");
                _promptTB_Bottom = FindElementTextBlock(_scrollviewer, "refreshBottom");
                // Assigning each property to itself pushes the current value, default included,
                // through the setter into the TextBlocks just found, because the setters only
                // touch the TextBlocks when they are non-null.
                this.TopText = this.TopText;
                this.BottomText = this.BottomText;
                this.PromptColor = this.PromptColor;
                // The compression group is looked up on the scroll viewer's first visual child; if
                // that child has no such group, no handler is attached, so _isBouncy never becomes
                // true.
                var vGrid = VisualTreeHelper.GetChild(_scrollviewer, 0) as FrameworkElement;
                if (vGrid != null)
                {
                    VisualStateGroup vgroup = FindVisualState(vGrid, "VerticalCompression");
                    if (vgroup != null)
                    {
                        // This subscription is the only path that sets _isBouncy to true, so
                        // without it OnMouseMove and OnManipulationCompleted do nothing beyond the
                        // base behavior.
                        vgroup.CurrentStateChanging += vgroup_CurrentStateChanging;
                    }
                }
            }
        }

        /// <summary>
        /// Hold 事件，记录当前 item
        /// </summary>
        private void SensoryListBox_Hold(object sender, GestureEventArgs e)
        {
            // HoldAtItem takes the DataContext of the element under the finger and keeps that
            // value until the next Hold replaces it.
            FrameworkElement item = (FrameworkElement)e.OriginalSource;
            this.HoldAtItem = item.DataContext;
        }

        /// <summary>
        /// 卸载操作.
        /// 在control不再使用时确保图片被清理.
        /// </summary>
        public void UnloadedOP()
        {
            // ContainerFromIndex yields null for items with no generated container, and ClearImage
            // ignores null, so only realized items have their images cleared.
            for (int i = 0; i < this.Items.Count; i++)
            {
                FrameworkElement item = this.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                this.ClearImage(item);
            }

            // After these removals a later Loaded no longer repeats the part lookup, so call this
            // only when the control is no longer going to be used.
            this.Loaded -= new RoutedEventHandler(LoadedOP);
            this.Hold -= SensoryListBox_Hold;
        }

        /// <summary>
        /// The TopText dependency property.
        /// </summary>
        public string TopText
        {
            get
            {
                return this.GetValue(TopTextProperty) as string;
            }

            set
            {
                // The value is stored even before the template is found; LoadedOP later reapplies
                // it to the TextBlock.
                this.SetValue(TopTextProperty, value);
                if (_promptTB_Top != null)
                {
                    _promptTB_Top.Text = value;
                    // An empty or null prompt text collapses its TextBlock, and a text shows it again.
                    _promptTB_Top.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The BottomText dependency property.
        /// </summary>
        public string BottomText
        {
            get
            {
                return this.GetValue(BottomTextProperty) as string;
            }

            set
            {
                this.SetValue(BottomTextProperty, value);
                if (_promptTB_Bottom != null)
                {
                    _promptTB_Bottom.Text = value;
                    _promptTB_Bottom.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The PromptColor dependency property.
        /// </summary>
        public Brush PromptColor
        {
            get
            {
                return this.GetValue(PromptColorProperty) as Brush;
            }

            set
            {
                // One brush is shared by both prompts, so the top and bottom texts always get the
                // same foreground when it is set through this property.
                this.SetValue(PromptColorProperty, value);
                if (_promptTB_Bottom != null)
                {
                    _promptTB_Bottom.Foreground = value;
                }

                if (_promptTB_Top != null)
                {
                    _promptTB_Top.Foreground = value;
                }
            }
        }

        /// <summary>
        /// 寻找visualtree中需要的特定visual element.
        /// 使用本方法需要注意subtree的结构.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <returns>
        /// target UIELement object
        /// </returns>
        private UIElement FindElementRecursive(FrameworkElement parent, Type targetType)
        {
            // Searches depth-first and returns the first child whose runtime type equals
            // targetType; null means no match anywhere below parent.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            UIElement outObj = null;
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    // The comparison is on the exact type, so an element of a class derived from
                    // targetType does not match.
                    if (child.GetType() == targetType)
                    {
                        return child as UIElement;
                    }

                    // Recursing before trying the next sibling means a match deep inside child i
                    // wins over a direct match at child i+1.
                    outObj = this.FindElementRecursive(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetType);

                    if (outObj != null)
                    {
                        return outObj;
                    }
                }
            }

            return outObj;
        }

        /// <summary>
        /// The FindVisualState.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <param name="groupName">
        /// The group name.
        /// </param>
        /// <returns>
        /// The <see cref="VisualStateGroup"/>.
        /// </returns>
        private VisualStateGroup FindVisualState(FrameworkElement element, string groupName)
        {
            if (element == null)
            {
                return null;
            }

            // Returns the first group whose Name equals groupName, or null when the element has
            // none with that name.
            var groups = VisualStateManager.GetVisualStateGroups(element);
            foreach (VisualStateGroup item in groups)
            { 
                if (item.Name == groupName) 
                { 
                   return item; 
                }
            }

            return null;
        }

        /// <summary>
        /// 寻找visualtree中特定名称的TextBlock.
        /// 使用本方法需要注意subtree的结构.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The <see cref="TextBlock"/>.
        /// </returns>
        private TextBlock FindElementTextBlock(FrameworkElement parent, string name)
        {
            // Works like FindElementRecursive but also requires the Name to match, so only the
            // first TextBlock in depth-first order with that name is returned.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            UIElement outObj = null;
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);

                    if (child.GetType() == typeof(TextBlock) && ((TextBlock)child).Name == name)
                    {
                        return child as TextBlock;
                    }

                    // A child that is not a FrameworkElement becomes null here, and
                    // GetChildrenCount on null is what the recursive call then receives.
                    outObj = this.FindElementTextBlock(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, name);

                    if (outObj != null)
                    {
                        return outObj as TextBlock;
                    }
                }
            }

            return outObj as TextBlock;
        }

        /// <summary>
        /// Clear the image.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        private void ClearImage(FrameworkElement parent)
        {
            // The null check stops the recursion when a container was not generated or a child is
            // not a FrameworkElement.
            if (parent != null)
            {
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

                if (childrenCount > 0)
                {
                    for (int i = 0; i < childrenCount; i++)
                    {
                        var child = VisualTreeHelper.GetChild(parent, i);
                        // Only exact Image instances have their Source cleared, and the walk does
                        // not descend into them; every other child is searched recursively.
                        if (child.GetType() == typeof(Image))
                        {
                            (child as Image).Source = null;
                            child = null;
                        }
                        else
                        {
                            this.ClearImage(VisualTreeHelper.GetChild(parent, i) as FrameworkElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 重载 OnMouseMove
        /// 使用滚动条模式的逆推方法.
        /// 根据相对manipulation开始处的相对位移来判断什么时候设置bounce prompt text的不透明度.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // Opacity only changes while a compression state is active; otherwise the move passes
            // straight to the base class.
            if (_isBouncy)
            {
                // A positive delta means the pointer is below where the manipulation started,
                // which drives the top prompt; a negative delta drives the bottom prompt.
                this._deltaOffset = e.GetPosition(_scrollviewer).Y - this._originalOffset;
                if (this._deltaOffset > 0)
                {
                    // The opacity ramps linearly over 140 pixels; for example, a delta of 70 gives
                    // 70 / 140 = 0.5, and a delta of 200 is clamped to 1.
                    if (this._deltaOffset <= 140)
                    {
                        if (this._promptTB_Top != null)
                        {
                            this._promptTB_Top.Opacity = this._deltaOffset / 140f;
                        }
                    }
                    else
                    {
                        if (this._promptTB_Top != null)
                        {
                            this._promptTB_Top.Opacity = 1;
                        }
                    }
                }
                else
                {
                    // For example, a delta of -35 gives -35 / -140 = 0.25. A delta of exactly 0
                    // lands in this branch and sets the bottom prompt to 0.
                    if (this._deltaOffset >= -140)
                    {
                        if (this._promptTB_Bottom != null)
                        {
                            this._promptTB_Bottom.Opacity = this._deltaOffset / -140f;
                        }
                    }
                    else
                    {
                        if (this._promptTB_Bottom != null)
                        {
                            this._promptTB_Bottom.Opacity = 1;
                        }
                    }
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// 重载 OnManipulationStarted
        /// 记录操作原点
        /// </summary>
        /// <param name="e">the event infomation<see cref="ManipulationStartedEventArgs"/>.</param>
        protected override void OnManipulationStarted(System.Windows.Input.ManipulationStartedEventArgs e)
        {
            // The start Y stored here is the origin that OnMouseMove subtracts from each pointer
            // position.
            this._originalOffset = e.ManipulationOrigin.Y;
            base.OnManipulationStarted(e);
        }

        /// <summary>
        /// 重载 OnManipulationCompleted
        /// 如果满足一定的距离操作完成后相应设置.
        /// </summary>
        /// <param name="e">The ManipulationCompletedEventArgs.</param>
        protected override void OnManipulationCompleted(System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            // Taking the absolute value lets a drag in either direction qualify; _state, not the
            // sign, decides whether ToTop or ToBottom runs.
            double movementY = Math.Abs(e.TotalManipulation.Translation.Y);
            // The threshold is 160 pixels of total translation, so a 100-pixel release leaves the
            // prompts and _isBouncy unchanged until the state returns to NoVerticalCompression.
            if (this._isBouncy && movementY > 160)
            {
                // _state holds a single name, so at most one of the two actions runs per release,
                // and a missing action is simply skipped.
                if (this._state == "CompressionTop")
                {
                    if (this.ToTop != null)
                    {
                        this.ToTop();
                    }
                }

                if (this._state == "CompressionBottom")
                {
                    if (this.ToBottom != null)
                    {
                        this.ToBottom();
                    }
                }    

                // The reset runs after the action, so both prompts go back to transparent and
                // later moves are ignored until a new compression state sets _isBouncy again.
                this._originalOffset = this._deltaOffset = 0;
                if (this._promptTB_Top != null)
                {
                    this._promptTB_Top.Opacity = 0;
                }

                if (this._promptTB_Bottom != null)
                {
                    this._promptTB_Bottom.Opacity = 0;
                }

                this._isBouncy = false;
            }

            base.OnManipulationCompleted(e);
        }

        /// <summary>
        /// 垂直压缩状态改变时记录状态, 并设置或重置提示.
        /// </summary>
        /// <param name="sender">The sender.<see cref="object"/>.</param>
        /// <param name="e">The event <see cref="VisualStateChangedEventArgs"/>.</param>
        private void vgroup_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            // Every new state name is recorded, so OnManipulationCompleted sees whichever state
            // the group last entered.
            this._state = e.NewState.Name;
            if (e.NewState.Name == "CompressionTop")
            {
                this._isBouncy = true;
            }

            if (e.NewState.Name == "CompressionBottom")
            {
                this._isBouncy = true;
            }

            // Leaving compression clears the offsets and hides both prompts, which also covers
            // releases shorter than the 160-pixel threshold.
            if (e.NewState.Name == "NoVerticalCompression")
            {
                this._originalOffset = this._deltaOffset = 0;
                if (this._promptTB_Top != null)
                {
                    this._promptTB_Top.Opacity = 0;
                }

                if (this._promptTB_Bottom != null)
                {
                    this._promptTB_Bottom.Opacity = 0;
                }

                this._isBouncy = false;
            }
        }
    }
}
