namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Defines enumeration with the possible actions for the popup items of the NavigationPane.
    /// </summary>
    public enum NavigationPaneAction
    {
        /// <summary>
        /// No action.
        /// </summary>
        None = 0,

        /// <summary>
        /// The associated, with that action, container is expanded.
        /// </summary>
        Expanded = 1,

        /// <summary>
        /// The associated, with that action, container is collapsed.
        /// </summary>
        Collapsed = 2,

        /// <summary>
        /// The item's container is put in edit mode.
        /// </summary>
        Edit = 3
    }
}
