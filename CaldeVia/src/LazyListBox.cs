using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using UIExtensionMethods;

namespace CaldeVia
{
    /// <summary>
    /// A ListBox whose item containers are LazyListBoxItems owned by it. The items they read:
    /// the visible-items snapshot and its version, and the loaded and cached item templates.
    /// Its template's ScrollViewer (part "ScrollViewer") tells which containers show: after each
    /// change of its vertical offset the containers that come into the viewport are set visible
    /// (their data items load) and those that leave it are set hidden (cached, or paused while loading).
    /// </summary>
    public class LazyListBox : ListBox, ISupportOffsetChanges
    {
        private readonly List<LazyListBoxItem> visibleItems = new List<LazyListBoxItem>();

        private ScrollViewer scrollViewer;

        private double lastOffset = double.NaN;

        public LazyListBox()
        {
            DefaultStyleKey = typeof(LazyListBox);
            Loaded += (s, e) => UpdateVisibleItems();
        }

        internal int VisibleSnapshotVersion { get; private set; }

        public DataTemplate LoadedItemTemplate { get; set; }

        public DataTemplate CachedItemTemplate { get; set; }

        internal List<LazyListBoxItem> GetVisibleItemsAsMutableList()
        {
            return visibleItems;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (scrollViewer != null)
                scrollViewer.LayoutUpdated -= ScrollViewer_LayoutUpdated;
            scrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
            if (scrollViewer != null)
                scrollViewer.LayoutUpdated += ScrollViewer_LayoutUpdated;
        }

        private void ScrollViewer_LayoutUpdated(object sender, EventArgs e)
        {
            if (scrollViewer.VerticalOffset != lastOffset)
                VerticalOffsetChanged(scrollViewer.VerticalOffset);
        }

        public void VerticalOffsetChanged(double offset)
        {
            lastOffset = offset;
            UpdateVisibleItems();
        }

        public void HorizontalOffsetChanged(double offset)
        {
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateVisibleItems();
        }

        /// <summary>
        /// Containers stacked from the top of the scrolled content; those overlapping the viewport
        /// [offset, offset + viewport height) are visible.
        /// </summary>
        private void UpdateVisibleItems()
        {
            if (scrollViewer == null)
                return;

            double from = scrollViewer.VerticalOffset;
            double to = from + scrollViewer.ViewportHeight;
            double top = 0;
            var nowVisible = new List<LazyListBoxItem>();
            for (int i = 0; i < Items.Count; i++)
            {
                var container = ItemContainerGenerator.ContainerFromIndex(i) as LazyListBoxItem;
                if (container == null)
                    continue;
                double height = container.DesiredSize.Height;
                if (top < to && top + height > from)
                    nowVisible.Add(container);
                top += height;
            }

            VisibleSnapshotVersion++;
            var left = visibleItems.FindAll(item => !nowVisible.Contains(item));
            var came = nowVisible.FindAll(item => !visibleItems.Contains(item));
            visibleItems.Clear();
            visibleItems.AddRange(nowVisible);
            foreach (var item in left)
            {
                item.SetIsVisible(false, VisibleSnapshotVersion);
                // Loaded items are cached now; those still loading keep their state and wait, paused.
                var lazyItem = item.DataContext as ILazyDataItem;
                if (lazyItem != null && (lazyItem.CurrentState == LazyDataLoadState.Loading || lazyItem.CurrentState == LazyDataLoadState.Reloading))
                    item.Pause();
            }
            foreach (var item in came)
                item.SetIsVisible(true, VisibleSnapshotVersion);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LazyListBoxItem { Owner = this };
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is LazyListBoxItem;
        }

        /// <summary>
        /// A data item that gets a container can show its minimum data.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var lazyItem = item as ILazyDataItem;
            if (lazyItem != null && lazyItem.CurrentState == LazyDataLoadState.Unloaded)
                lazyItem.GoToState(LazyDataLoadState.Minimum);
        }

        /// <summary>
        /// A data item whose container goes away is unloaded.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var container = element as LazyListBoxItem;
            var lazyItem = (item ?? (container != null ? container.DataContext : null)) as ILazyDataItem;
            if (container != null)
                visibleItems.Remove(container);
            if (lazyItem != null)
                lazyItem.GoToState(LazyDataLoadState.Unloaded);
            base.ClearContainerForItemOverride(element, item);
        }
    }
}
