/*
 * Holds the element used as the active cell editor along with the row and column items it edits,
 * and keeps a cell object for that row and column pair in step whenever either item is assigned.
 * The cell stays null until both items are set.
 */
using System.Windows;
using RalleLio.Silverlight.Controls;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the active editor information
    /// </summary>
    internal class ActiveEditor
    {
        private FrameworkElement editor;

        /// <summary>
        /// Gets/Sets the active editor
        /// </summary>
        public FrameworkElement Editor
        {
            get { return editor; }
            set { editor = value; }
        }

        /// <summary>
        /// Set only by the two item setters below, never directly; it is rebuilt on each assignment
        /// and dropped when either item is null.
        /// </summary>
        private GridCell cell;

        /// <summary>
        /// Gets the editor's owner cell
        /// </summary>
        public GridCell Cell
        {
            get { return cell; }
        }

        private HierarchyItem columnItem;

        /// <summary>
        /// Gets the editor's column
        /// </summary>
        public HierarchyItem ColumnItem
        {
            get
            {
                return columnItem;
            }
            set
            {
                columnItem = value;

                // Setting the column before the row leaves the cell null until the row arrives,
                // and the RowItem setter then builds it.
                if (rowItem != null && columnItem != null)
                {
                    // The cells area is always taken from the row item, not the column item.
                    cell = new GridCell(rowItem, columnItem, this.rowItem.GridHost.CellsArea);
                }
                else
                {
                    cell = null;
                }
            }
        }

        private HierarchyItem rowItem;

        /// <summary>
        /// Gets the editor's row
        /// </summary>
        public HierarchyItem RowItem
        {
            get
            {
                return rowItem;
            }
            set
            {
                rowItem = value;
                
                if (rowItem != null && columnItem != null)
                {
                    cell = new GridCell(rowItem, columnItem, this.rowItem.GridHost.CellsArea);
                }
                else
                {
                    cell = null;
                }
            }
        }
    }
}
