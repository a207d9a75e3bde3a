/*
 * Adds a pull-past-the-edge gesture to a ListBox and provides static depth-first searches of the
 * visual tree. The constructor finds the list's ScrollViewer and, on its template root, the
 * "VerticalCompression" state group, then listens for its state changes. Those changes set _state
 * and _isBouncy. When a manipulation ends with a long enough vertical drag while the list is
 * compressed at its top or bottom, the matching callback runs once. The ListBox template must
 * already be in the visual tree when the constructor runs. Otherwise no ScrollViewer is found and
 * the callbacks never fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace dratania.ViewModels.Behaviors.ListBoxSet
{
    public class ListBoxSet
    {
        /// <summary>
        /// Set by a compression state, cleared by NoVerticalCompression or after a callback fires.
        /// </summary>
        private bool _isBouncy;
        /// <summary>
        /// Name of the latest state of the VerticalCompression group.
        /// </summary>
        private string _state;
        private ScrollViewer _scrollViewer;
        private ListBox _listBox;

        public Action Top_CallBackVM { get; set; }
        public Action Bottom_CallBackVM { get; set; }
        /// <summary>
        /// True only when the VerticalCompression group was found and hooked.
        /// </summary>
        public bool isAlreadySet { get; set; }

        public ListBoxSet(ListBox listbox, Action topCallback, Action bottomCallback)
        {
            TargetListBox = listbox;
            Top_CallBackVM = topCallback;
            Bottom_CallBackVM = bottomCallback;
            // handledEventsToo is true, so the handler still runs when the ScrollViewer has
            // already marked the event handled.
            _listBox.AddHandler(UIElement.ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>(LB_ManipulationCompleted), true);

            _scrollViewer = FindElementRecursive(TargetListBox, typeof(ScrollViewer)) as ScrollViewer;
            if (_scrollViewer != null)
            {
                FrameworkElement root = VisualTreeHelper.GetChild(_scrollViewer, 0) as FrameworkElement;
                if (root != null)
                {
                    VisualStateGroup visualstates = FindVisualState(root, "ScrollStates");
                    VisualStateGroup vgroup = FindVisualState(root, "VerticalCompression");

                    if (vgroup != null)
                    {
                        vgroup.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(vgroup_CurrentStateChanging);
                        isAlreadySet = true;
                    }
                }
            }
        }

        public ListBox TargetListBox
        {
            private get
            {
                return _listBox;
            }
            set
            {
                _listBox = value;
            }
        }

        /// <summary>
        /// Searches depth-first, each child before its siblings, and returns the first element
        /// whose type matches exactly; subclasses do not count. It returns null when nothing
        /// matches.
        /// </summary>
        public UIElement FindElementRecursive(FrameworkElement parent, Type targetType)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            UIElement _returnElement = null;
            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    Object child = VisualTreeHelper.GetChild(parent, i);
                    if (child.GetType() == targetType)
                    {
                        return child as UIElement;
                    }
                    _returnElement = FindElementRecursive(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetType);
                    if (_returnElement != null)
                        return _returnElement;
                }
            }
            return _returnElement;
        }

        /// <summary>
        /// Same search, but a match also needs Name equal to the given name.
        /// </summary>
        public static UIElement FindElement(FrameworkElement parent, Type targetType, String name)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            UIElement _returnElement = null;
            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    Object child = VisualTreeHelper.GetChild(parent, i);
                    if (child.GetType() == targetType && (child as Control).Name == name)
                    {
                        return child as UIElement;
                    }
                    _returnElement = FindElement(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetType, name);
                    if (_returnElement != null)
                        return _returnElement;
                }
            }
            return _returnElement;
        }

        public static UIElement FindElement(FrameworkElement parent, Type targetType)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            UIElement _returnElement = null;
            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    Object child = VisualTreeHelper.GetChild(parent, i);
                    if (child.GetType() == targetType)
                    {
                        return child as UIElement;
                    }
                    _returnElement = FindElement(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetType);
                    if (_returnElement != null)
                        return _returnElement;
                }
            }
            return _returnElement;
        }

        /// <summary>
        /// Same search, typed to Image. The pages use it to find the "sPic" or "rPic" picture
        /// inside a list item.
        /// </summary>
        public static Image FindElementImage(FrameworkElement parent, Type targetType, String name)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            UIElement _returnElement = null;
            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    Object child = VisualTreeHelper.GetChild(parent, i);
                    if (child.GetType() == targetType && (child as Image).Name == name)
                    {
                        return child as Image;
                    }
                    _returnElement = FindElementImage(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetType, name);
                    if (_returnElement != null)
                        return _returnElement as Image;
                }
            }
            return _returnElement as Image;
        }

        /// <summary>
        /// Looks only at the groups declared on this element, not at its descendants. A null
        /// element or an unknown group name gives null.
        /// </summary>
        public VisualStateGroup FindVisualState(FrameworkElement element, string groupName)
        {
            if (element == null)
                return null;

            IList groups = VisualStateManager.GetVisualStateGroups(element);
            foreach (VisualStateGroup group in groups)
                if (group.Name == groupName)
                    return group;

            return null;
        }

        /// <summary>
        /// For example, a drag of -200 units along Y gives 200, which exceeds 160. If the state is
        /// CompressionBottom, the bottom callback runs. Clearing _isBouncy ensures one gesture
        /// fires at most once until the list is compressed again.
        /// </summary>
        void LB_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            var dragDistance = Math.Abs(e.TotalManipulation.Translation.Y);
            if (_isBouncy && dragDistance > 160)
            {
                if (_state == "CompressionTop" && Top_CallBackVM != null)
                {
                    Top_CallBackVM();
                }
                if (_state == "CompressionBottom" && Bottom_CallBackVM != null)
                {
                    Bottom_CallBackVM();
                }
                _isBouncy = false;
            }

        }

        /// <summary>
        /// _state always records the new name. Only the two compression states set _isBouncy and
        /// only NoVerticalCompression clears it; other names leave it unchanged.
        /// </summary>
        private void vgroup_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            _state = e.NewState.Name;
            if (e.NewState.Name == "CompressionTop")
            {
                _isBouncy = true;
            }
            if (e.NewState.Name == "CompressionBottom")
            {
                _isBouncy = true;
            }
            if (e.NewState.Name == "NoVerticalCompression")
            {
                _isBouncy = false;
            }
        }
    }
}
