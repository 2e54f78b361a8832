namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Specifies how to present the items, in the tree view control, during the
    /// incremental search operation.
    /// </summary>
    public enum IncrementalSearchMode
    {
        /// <summary>
        /// Show all items which has not been filtered, any of the child items can be filtered.
        /// </summary>
        ShowAllItems,
        /// <summary>
        /// Show only the filtered items.
        /// </summary>
        ShowOnlyFilteredItems
    }
}
