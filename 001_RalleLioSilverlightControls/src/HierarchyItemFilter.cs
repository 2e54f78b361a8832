namespace RalleLio.Silverlight.Controls {
    /// <summary>
    /// Represents a hierarchy item the filter is applied to
    /// </summary>
    public struct HierarchyItemFilter {

        /// <summary>
        /// Specifies the HierarchyItem the filter is applied to.
        /// </summary>
        public HierarchyItem Item { get; set; }

        /// <summary>
        /// Specifies the IFilterBase object representing the filter.
        /// </summary>
        public IFilterBase Filter { get; set; }
    }
}
