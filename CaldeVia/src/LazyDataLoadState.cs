using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CaldeVia
{
    /// <summary>
    /// Indicates the load state of a lazy data item
    /// </summary>
    public enum LazyDataLoadState
    {
        /// <summary>
        /// The default state. Indicates that the lazy data item is unloaded.
        /// </summary>
        Unloaded,
        /// <summary>
        /// Indicates that the lazy data item can display the minimum data amount.
        /// </summary>
        Minimum,
        /// <summary>
        /// Indicates that the lazy data item can display the data that is retrieved through a network.
        /// </summary>
        Loading,
        /// <summary>
        /// Indicates that the lazy data item can display the non-default data that is retrieved through a network.
        /// </summary>
        Loaded,
        /// <summary>
        /// Indicates that the lazy data item can display the data that is cached in local.
        /// </summary>
        Cached,
        /// <summary>
        /// Indicates that the lazy data item can display the new data that is retrieved through a network.
        /// </summary>
        Reloading
    }

    /// <summary>
    /// Indicates the characteristics of a lazy data item
    /// </summary>
    [Flags]
    public enum LazyDataCharacteristics
    {
        None = 0,
        /// <summary>
        /// Single flags are distinct powers of two, so they combine with | without overlap.
        /// </summary>
        SmallAndFast = 1,
        SmallAndSlow = 2,
        LargeAndFast = 4,
        LargeAndSlow = 8,
        /// <summary>
        /// Combined masks: Small = 1 | 2 = 3, Large = 4 | 8 = 12, Fast = 1 | 4 = 5, Slow = 2 | 8 =
        /// 10.
        /// </summary>
        Small = SmallAndSlow | SmallAndFast,
        Large = LargeAndSlow | LargeAndFast,
        Fast = LargeAndFast | SmallAndFast,
        Slow = LargeAndSlow | SmallAndSlow,
        /// <summary>
        /// All = Small | Large = 3 | 12 = 15, which covers all four single flags.
        /// </summary>
        All = Small | Large
    }
}
