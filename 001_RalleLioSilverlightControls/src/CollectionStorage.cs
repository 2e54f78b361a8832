using System.Collections.Generic;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents storage for the hierarchical collection's data
    /// </summary>
    internal class CollectionStorage
    {
        /// <summary>
        /// Gets/Sets the source items
        /// </summary>
        public List<HierarchyItem> items = new List<HierarchyItem>();
        /// <summary>
        /// Gets/Sets the rendered items
        /// </summary>
        public List<HierarchyItem> itemsRendered = new List<HierarchyItem>();

        /// <summary>
        /// Gets/Sets a value indicating whether the items are sorted
        /// </summary>
        public bool isSorted;

        /// <summary>
        /// Gets/Sets a value indicating whether the items are filtered
        /// </summary>
        public bool isFiltered;

        /// <summary>
        /// Gets/Sets a value indicating whether the sort order is synchronized
        /// </summary>
        public bool isSortOrderInSync = true;

        /// <summary>
        /// Gets/Sets a value indicating whether the filtering order is synchronized
        /// </summary>
        public bool isFilteringInSync = true;
    }
}
