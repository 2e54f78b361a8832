using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the cell where a row item and a column item of the grid meet. A cell holds no
    /// data of its own: its value and settings live in the cells area.
    /// </summary>
    public class GridCell
    {
        private HierarchyItem rowItem;
        private HierarchyItem columnItem;
        private CellsArea cellsArea;

        /// <summary>
        /// Constructs new instance of the <see cref="GridCell"/> class
        /// </summary>
        /// <param name="rowItem">The row item of the cell</param>
        /// <param name="columnItem">The column item of the cell</param>
        /// <param name="cellsArea">The cells area that holds the cell's value</param>
        public GridCell(HierarchyItem rowItem, HierarchyItem columnItem, CellsArea cellsArea)
        {
            this.rowItem = rowItem;
            this.columnItem = columnItem;
            this.cellsArea = cellsArea;
        }

        /// <summary>
        /// Gets the row item of the cell
        /// </summary>
        public HierarchyItem RowItem
        {
            get { return this.rowItem; }
        }

        /// <summary>
        /// Gets the column item of the cell
        /// </summary>
        public HierarchyItem ColumnItem
        {
            get { return this.columnItem; }
        }

        /// <summary>
        /// Gets/Sets the value of the cell, read from and written to the cells area
        /// </summary>
        public object Value
        {
            get { return this.cellsArea.GetCellValue(this.rowItem, this.columnItem); }
            set { this.cellsArea.SetCellValue(this.rowItem, this.columnItem, value); }
        }

        /// <summary>
        /// Gets the bounds of the cell in the cells area, before scrolling: its column item's
        /// left and width, its row item's top and height.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                return new Rect(this.columnItem.position.X, this.rowItem.position.Y,
                    this.columnItem.Width, this.rowItem.Height);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the other cell is the same cell: the same row item and
        /// the same column item.
        /// </summary>
        /// <param name="cell">The cell to compare with; may be null.</param>
        public bool IsSameAs(GridCell cell)
        {
            if (cell == null)
            {
                return false;
            }
            return this.rowItem == cell.rowItem && this.columnItem == cell.columnItem;
        }
    }
}
