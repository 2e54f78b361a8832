using System.ComponentModel;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// The data of the cancelable event raised before a context menu opens.
    /// </summary>
    public class ContextMenuOpeningEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes the ContextMenuOpeningEventArgs instance.
        /// </summary>
        /// <param name="contextMenu">The context menu about to open.</param>
        public ContextMenuOpeningEventArgs(ContextMenu contextMenu)
        {
            this.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Gets or sets the context menu that opens. A handler may replace it with another menu.
        /// </summary>
        public ContextMenu ContextMenu
        {
            get;
            set;
        }
    }
}
