using System;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Provides information about an action done on an item of the <see cref="NavigationPane"/>.
    /// </summary>
    public class NavigationPaneEventArgs : EventArgs
    {
        private NavigationPaneAction action;
        private NavigationPaneItem item;

        /// <summary>
        /// Initializes a new instance of the NavigationPaneEventArgs class.
        /// </summary>
        /// <param name="item">The item on which the action is done.</param>
        /// <param name="action">The action done.</param>
        public NavigationPaneEventArgs(NavigationPaneItem item, NavigationPaneAction action)
        {
            this.item = item;
            this.action = action;
        }

        /// <summary>
        /// Gets the action done on the item.
        /// </summary>
        public NavigationPaneAction Action
        {
            get { return this.action; }
        }

        /// <summary>
        /// Gets the item on which the action is done.
        /// </summary>
        public NavigationPaneItem Item
        {
            get { return this.item; }
        }
    }
}
