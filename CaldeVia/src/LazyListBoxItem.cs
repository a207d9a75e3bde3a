using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    /// <summary>
    /// A list item that moves its bound ILazyDataItem between load states and swaps its template
    /// between the owner's loaded, cached and plain item templates.
    /// </summary>
    public class LazyListBoxItem : ListBoxItem
    {
        /// <summary>
        /// -1 makes the first IsVisible read measure, as long as the owner's version differs from
        /// it.
        /// </summary>
        int visibleSnapshotVersion = -1;
        bool cachedIsVisible;

        public LazyListBoxItem()
        {
            DefaultStyleKey = typeof(LazyListBoxItem);
        }

        internal LazyListBox Owner { get; set; }

        public bool IsVisible
        {
            get
            {
                // An item not attached to a list counts as hidden.
                if (Owner == null)
                    return false;

                // If the snapshot version has changed since the last time visibility was measured,
                // measure again
                if (visibleSnapshotVersion != Owner.VisibleSnapshotVersion)
                {
                    // Because the cost of using Contains on the VisibleContainers collection,
                    // we use a snapshot of the collection and measure visibility based on the 
                    // collection that doesn't change
                    if (Owner.GetVisibleItemsAsMutableList().Contains(this))
                        cachedIsVisible = true;
                    else
                        cachedIsVisible = false;

                    visibleSnapshotVersion = Owner.VisibleSnapshotVersion;
                }

                return cachedIsVisible;
            }
        }

        /// <summary>
        /// Owner must be set before this is called; both branches read it without a null check.
        /// </summary>
        internal void SetIsVisible(bool isVisible, int currentSnapshotVersion)
        {
            ILazyDataItem lazyItem = DataContext as ILazyDataItem;

            // Cache value for performance of IsVisible
            cachedIsVisible = isVisible;
            // Storing the version here lets IsVisible skip the list search until the owner's
            // version changes.
            visibleSnapshotVersion = currentSnapshotVersion;

            if (isVisible)
            {
                if (lazyItem != null)
                {
                    // If the item is Cached, set it to Reloading here
                    switch (lazyItem.CurrentState)
                    {
                        case LazyDataLoadState.Cached:
                            lazyItem.GoToState(LazyDataLoadState.Reloading);
                            break;

                        case LazyDataLoadState.Loading:
                        case LazyDataLoadState.Reloading:
                            // Unpause only in this case
                            if (lazyItem.IsPaused)
                                lazyItem.Unpause();
                            break;

                        case LazyDataLoadState.Loaded:
                            // Nothing to do
                            break;

                        // Covers Unloaded, Minimum and any other state, so loading starts from
                        // scratch.
                        default:
                            lazyItem.GoToState(LazyDataLoadState.Loading);
                            break;
                    }
                }

                if (Owner.LoadedItemTemplate != null)
                {
                    ContentTemplate = Owner.LoadedItemTemplate;
                }
            }
            else
            {
                bool cachedTemplateApplied = false;
                // Only fully loaded items drop to Cached; items still Loading or Reloading keep
                // their state and are left to Pause.
                if (lazyItem != null && lazyItem.CurrentState == LazyDataLoadState.Loaded)
                {
                    lazyItem.GoToState(LazyDataLoadState.Cached);

                    if (Owner.CachedItemTemplate != null)
                    {
                        ContentTemplate = Owner.CachedItemTemplate;
                        cachedTemplateApplied = true;
                    }
                }

                // Falls back to the plain item template when no cached template was applied.
                if (!cachedTemplateApplied && Owner.ItemTemplate != null)
                {
                    ContentTemplate = Owner.ItemTemplate;
                }
            }
        }

        /// <summary>
        /// Has no effect when the DataContext isn't an ILazyDataItem.
        /// </summary>
        internal void Pause()
        {
            if (DataContext is ILazyDataItem)
                (DataContext as ILazyDataItem).Pause();
        }
    }
}
