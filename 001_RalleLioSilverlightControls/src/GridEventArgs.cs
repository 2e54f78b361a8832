using System;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the cell mouse event arguments
    /// </summary>
    public class GridCellMouseEventArgs : GridCellEventArgs
    {
        /// <summary>
        /// Constructs new instance of the <see cref="GridCellMouseEventArgs"/> class
        /// </summary>
        /// <param name="cell">The grid cell under the mouse</param>
        public GridCellMouseEventArgs(GridCell cell)
            : base(cell)
        {
        }
    }

    /// <summary>
    /// Represents the hierarchy item event arguments
    /// </summary>
    public class HierarchyItemEventArgs : EventArgs
    {
        private HierarchyItem hierarchyItem;

        /// <summary>
        /// Gets the hierarchy item associated with the event
        /// </summary>
        public HierarchyItem HierarchyItem
        {
            get { return hierarchyItem; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="HierarchyItemEventArgs"/> class
        /// </summary>
        /// <param name="item">The hierarchy item associated with the event</param>
        public HierarchyItemEventArgs(HierarchyItem item)
        {
            this.hierarchyItem = item;
        }
    }

    /// <summary>
    /// Represents the cancelable hierarchy item event arguments
    /// </summary>
    public class HierarchyItemCancelEventArgs : HierarchyItemEventArgs
    {
        private bool cancel;

        /// <summary>
        /// Gets/Sets a value indicating whether the action is to be canceled
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="HierarchyItemCancelEventArgs"/> class
        /// </summary>
        /// <param name="item">The hierarchy item associated with the event</param>
        public HierarchyItemCancelEventArgs(HierarchyItem item)
            : base(item)
        {
        }
    }

    /// <summary>
    /// Represents the hierarchy item drag event arguments
    /// </summary>
    public class HierarchyItemDragEventArgs : HierarchyItemEventArgs
    {
        /// <summary>
        /// Constructs new instance of the <see cref="HierarchyItemDragEventArgs"/> class
        /// </summary>
        /// <param name="item">The dragged hierarchy item</param>
        public HierarchyItemDragEventArgs(HierarchyItem item)
            : base(item)
        {
        }
    }

    /// <summary>
    /// Represents the cancelable hierarchy item drag event arguments
    /// </summary>
    public class HierarchyItemDragCancelEventArgs : HierarchyItemDragEventArgs
    {
        private bool cancel;

        /// <summary>
        /// Gets/Sets a value indicating whether the drag action is to be canceled
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="HierarchyItemDragCancelEventArgs"/> class
        /// </summary>
        /// <param name="item">The dragged hierarchy item</param>
        public HierarchyItemDragCancelEventArgs(HierarchyItem item)
            : base(item)
        {
        }
    }

    /// <summary>
    /// Represents the row details event arguments
    /// </summary>
    public class GridRowDetailsEventArgs : EventArgs
    {
        private HierarchyItem rowItem;
        private FrameworkElement detailsElement;

        /// <summary>
        /// Gets the row item whose details are loaded
        /// </summary>
        public HierarchyItem RowItem
        {
            get { return rowItem; }
        }

        /// <summary>
        /// Gets the element loaded from the row details template
        /// </summary>
        public FrameworkElement DetailsElement
        {
            get { return detailsElement; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="GridRowDetailsEventArgs"/> class
        /// </summary>
        /// <param name="rowItem">The row item whose details are loaded</param>
        /// <param name="detailsElement">The element loaded from the row details template</param>
        public GridRowDetailsEventArgs(HierarchyItem rowItem, FrameworkElement detailsElement)
        {
            this.rowItem = rowItem;
            this.detailsElement = detailsElement;
        }
    }

    /// <summary>
    /// Represents the arguments of the event that asks for the value of a virtual cell
    /// </summary>
    public class CellValueNeededEventArgs : EventArgs
    {
        private HierarchyItem rowItem;
        private HierarchyItem columnItem;
        private object cellValue;

        /// <summary>
        /// Gets the row item of the cell
        /// </summary>
        public HierarchyItem RowItem
        {
            get { return rowItem; }
        }

        /// <summary>
        /// Gets the column item of the cell
        /// </summary>
        public HierarchyItem ColumnItem
        {
            get { return columnItem; }
        }

        /// <summary>
        /// Gets/Sets the value of the cell
        /// </summary>
        public object CellValue
        {
            get { return cellValue; }
            set { cellValue = value; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="CellValueNeededEventArgs"/> class
        /// </summary>
        /// <param name="rowItem">The row item of the cell</param>
        /// <param name="columnItem">The column item of the cell</param>
        public CellValueNeededEventArgs(HierarchyItem rowItem, HierarchyItem columnItem)
        {
            this.rowItem = rowItem;
            this.columnItem = columnItem;
        }
    }

    /// <summary>
    /// Represents the tooltip event arguments. The row item, the column item or both are set,
    /// for a row header, a column header or a cell.
    /// </summary>
    public class GridToolTipEventArgs : EventArgs
    {
        private HierarchyItem rowItem;
        private HierarchyItem columnItem;
        private bool handled;
        private object toolTipContent;

        /// <summary>
        /// Gets the row item under the mouse
        /// </summary>
        public HierarchyItem RowItem
        {
            get { return rowItem; }
        }

        /// <summary>
        /// Gets the column item under the mouse
        /// </summary>
        public HierarchyItem ColumnItem
        {
            get { return columnItem; }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether the handler supplied the tooltip content
        /// </summary>
        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }

        /// <summary>
        /// Gets/Sets the tooltip content shown when the event is handled
        /// </summary>
        public object ToolTipContent
        {
            get { return toolTipContent; }
            set { toolTipContent = value; }
        }

        /// <summary>
        /// Constructs new instance of the <see cref="GridToolTipEventArgs"/> class
        /// </summary>
        /// <param name="rowItem">The row item under the mouse</param>
        /// <param name="columnItem">The column item under the mouse</param>
        public GridToolTipEventArgs(HierarchyItem rowItem, HierarchyItem columnItem)
        {
            this.rowItem = rowItem;
            this.columnItem = columnItem;
        }
    }
}
