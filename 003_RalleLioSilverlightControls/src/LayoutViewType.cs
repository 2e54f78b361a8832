namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Specifies the type of the Items arrangement done by the navigation panes.
    /// </summary>
    public enum LayoutViewType
    {
        /// <summary>
        /// Signals that the items of the navigation pane should be arranged horizontally.
        /// </summary>
        HorizontalStack = 0,

        /// <summary>
        /// Signals that the items of the navigation pane should be arranged vertically.
        /// </summary>
        VerticalStack = 1,

        /// <summary>
        /// Signals that the items of the navigation pane should be arranged horizontally with wrapping.
        /// </summary>
        HorizontalWrap = 2,

        /// <summary>
        /// Signals that the items of the navigation pane should be arranged vertically with wrapping.
        /// </summary>
        VerticalWrap = 3
    }
}
