/*
 * Event argument types for tree view events. One carries only the affected item, one carries the
 * item and the action that caused the event, and one adds a nullable checked state to the item and
 * action.
 */
using System;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    public class TreeViewEditEventArgs : EventArgs
    {
        private TreeViewItem item;

        /// <summary>
        /// Only the item is stored; the editor argument is not kept.
        /// </summary>
        public TreeViewEditEventArgs(TreeViewItem item, FrameworkElement editor)
        {
            this.item = item;
        }

        public TreeViewItem Item
        {
            get { return this.item; }
        }
    }

    public class TreeViewEventArgs : EventArgs
    {
        private TreeViewAction action;
        private TreeViewItem item;

        public TreeViewEventArgs(TreeViewItem item, TreeViewAction action)
        {
            this.item = item;
            this.action = action;
        }

        public TreeViewAction Action
        {
            get { return this.action; }
        }

        public TreeViewItem Item
        {
            get { return this.item; }
        }
    }

    public class TreeViewCheckEventArgs : TreeViewEventArgs
    {
        public TreeViewCheckEventArgs(TreeViewItem item, TreeViewAction action, bool? isChecked)
            : base(item, action)
        {
            this.IsChecked = isChecked;
        }

        /// <summary>
        /// Nullable, so it holds true, false or null; the internal setter lets code in this
        /// assembly change it after construction.
        /// </summary>
        public bool? IsChecked { get; internal set; }
    }
}
