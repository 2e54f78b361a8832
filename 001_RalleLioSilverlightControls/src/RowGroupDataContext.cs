namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a context for an element that positions within the RowGroupHeader of the GridControl.
    /// </summary>
    public class RowGroupDataContext
    {
        /// <summary>
        /// Gets or sets the RowGroup's name.
        /// </summary>
        public string GroupName
        {
            // These are plain auto-properties with no change notification. A binding in the group
            // header does not see a value changed after the context is assigned.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the HierarchyItem the RowGroup refers to.
        /// </summary>
        public HierarchyItem RowItem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the RowGroup's details text.
        /// </summary>
        public string DetailsText
        {
            get;
            set;
        }
    }
}
