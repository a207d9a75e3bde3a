using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CaldeVia
{
    /// <summary>
    /// A ListBox whose item containers are LazyListBoxItems owned by it. The items they read:
    /// the visible-items snapshot and its version, and the loaded and cached item templates.
    /// </summary>
    public class LazyListBox : ListBox
    {
        private readonly List<LazyListBoxItem> visibleItems = new List<LazyListBoxItem>();

        internal int VisibleSnapshotVersion { get; private set; }

        public DataTemplate LoadedItemTemplate { get; set; }

        public DataTemplate CachedItemTemplate { get; set; }

        internal List<LazyListBoxItem> GetVisibleItemsAsMutableList()
        {
            return visibleItems;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LazyListBoxItem { Owner = this };
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is LazyListBoxItem;
        }
    }
}
