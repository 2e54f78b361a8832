using System;
using System.ComponentModel;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Provides information about the TreeViewCancel event.
    /// </summary>
	public class TreeViewCancelEventArgs : CancelEventArgs
	{
		private TreeViewAction action;
		private TreeViewItem item;

		/// <summary>
		/// The cancel flag is passed to the CancelEventArgs base, so handlers read and set it
		/// through Cancel; action and item are fixed at construction and exposed read-only.
		/// </summary>
		public TreeViewCancelEventArgs(TreeViewItem item, bool cancel, TreeViewAction action)
			: base(cancel)
		{
			this.item = item;
			this.action = action;
		}


        /// <summary>
        /// Gets a value indicating the action performed in the TreeView control.
        /// </summary>
		public TreeViewAction Action
		{
			get 
			{
				return action;
			}
		}

        /// <summary>
        /// Gets the item of which is performed the action.
        /// </summary>
		public TreeViewItem Item
		{
			get 
			{
				return item; 
			}
		}
	}
}
