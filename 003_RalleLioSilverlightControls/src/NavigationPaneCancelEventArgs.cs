using System;
using System.ComponentModel;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Provides information about an action about to be done on an item of the
    /// <see cref="NavigationPane"/>; setting Cancel stops the action.
    /// </summary>
    public class NavigationPaneCancelEventArgs : CancelEventArgs
    {
        private NavigationPaneAction action;
        private NavigationPaneItem item;

        /// <summary>
        /// Initializes a new instance of the NavigationPaneCancelEventArgs class.
        /// </summary>
        /// <param name="item">The item on which the action is to be done.</param>
        /// <param name="cancel">The initial value of Cancel.</param>
        /// <param name="action">The action to be done.</param>
        public NavigationPaneCancelEventArgs(NavigationPaneItem item, bool cancel, NavigationPaneAction action)
            : base(cancel)
        {
            this.item = item;
            this.action = action;
        }

        /// <summary>
        /// Gets the action to be done on the item.
        /// </summary>
        public NavigationPaneAction Action
        {
            get { return this.action; }
        }

        /// <summary>
        /// Gets the item on which the action is to be done.
        /// </summary>
        public NavigationPaneItem Item
        {
            get { return this.item; }
        }
    }
}
