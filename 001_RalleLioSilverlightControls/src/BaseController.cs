using System;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the cell event arguments
    /// </summary>
    public class GridCellEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction; there is no setter, so handlers can read the cell but cannot
        /// replace it.
        /// </summary>
        private GridCell cell;

        /// <summary>
        /// Gets the grid cell associated with the event
        /// </summary>
        public GridCell Cell
        {
            get { return cell; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="GridCellEventArgs"/> class
        /// </summary>
        /// <param name="cell">The grid cell associated with the event</param>
        public GridCellEventArgs(GridCell cell)
        {

            this.cell = cell;

        }
    }

    /// <summary>
    /// Represents the cancelable cell event arguments
    /// </summary>
    public class GridCellCancelEventArgs : GridCellEventArgs
    {
        /// <summary>
        /// Starts false, so the action proceeds unless a handler sets it. All handlers of one event
        /// share this instance, so the last handler to write the flag decides.
        /// </summary>
        private bool cancel;

        /// <summary>
        /// Gets/Sets a value indicating whether the cell event is to be canceled
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="GridCellCancelEventArgs"/> class
        /// </summary>
        /// <param name="cell">The grid cell associated with the event</param>
        public GridCellCancelEventArgs(GridCell cell)
            : base(cell)
        {
        }
    }
}
