namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Specifies how items of the navigation panes could be expanded.
    /// </summary>
    public enum ItemExpandType
    {
        /// <summary>
        /// The items are expanded/collapsed automatically as soon as we move over them using the mouse.
        /// </summary>
        AutoExpand = 0,

        /// <summary>
        /// The items are expanded/collapsed as soon as we click them with single click.
        /// </summary>
        SingleClick = 1,

        /// <summary>
        /// The items are expanded/collapsed as soon as we click them with double click.
        /// </summary>
        DoubleClick = 2
    }
}
