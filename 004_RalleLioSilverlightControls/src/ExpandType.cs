namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Specifies the type of mouse click that shows subnodes.
    /// </summary>
    public enum ExpandType
    {
        /// <summary>
        /// Mouse single click.
        /// </summary>
        SingleClick,
        /// <summary>
        /// Mouse double click.
        /// </summary>
        DoubleClick
    }
}
