namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the possible types of tree view item.
    /// </summary>
    public enum ListItemType
    {
        /// <summary>
        /// Nothing, just a regular item
        /// </summary>
        None,
        /// <summary>
        /// CheckBox item
        /// </summary>
        CheckBox,
        /// <summary>
        /// RadioButton item
        /// </summary>
        RadioButton
    }
}
