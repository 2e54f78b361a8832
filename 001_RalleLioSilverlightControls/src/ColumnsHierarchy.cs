using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the column headers of the DataGrid. The headers stand in levels from the top:
    /// a parent item spans its shown children, and an item that shows no children reaches down
    /// to the bottom of the headers. Each item has its own width.
    /// </summary>
    public class ColumnsHierarchy : Hierarchy
    {
        /// <summary>
        /// Initializes a new instance of the ColumnsHierarchy class and puts its canvas on the
        /// grid's canvas.
        /// </summary>
        /// <param name="gridControl">The grid the hierarchy belongs to.</param>
        public ColumnsHierarchy(DataGrid gridControl)
            : base(gridControl)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this is the columns hierarchy.
        /// </summary>
        internal override bool IsColumnsHierarchy
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the item is one of the narrow columns that hold the
        /// indent of the group rows while the grid groups its rows: the first top items, one per
        /// grouping column.
        /// </summary>
        /// <param name="item">The item; may be null.</param>
        internal bool IsGroupingColumn(HierarchyItem item)
        {
            if (item == null || item.ParentItem != null || item.Hierarchy != this || this.gridControl == null)
            {
                return false;
            }
            if (!this.gridControl.GroupingEnabled)
            {
                return false;
            }
            int count = Math.Min(this.gridControl.GroupingColumns.Count, this.Items.Count);
            for (int i = 0; i < count; i++)
            {
                if (this.Items[i] == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives every item its own index among the column widths, in the order of the items and
        /// their children.
        /// </summary>
        internal override void UpdateColumnsIndexes()
        {
            base.UpdateColumnsIndexes();
            int index = 0;
            foreach (HierarchyItem item in this.GetChildItemsRecursive())
            {
                item.column = index++;
            }
        }

        /// <summary>
        /// Applies the filters, rebuilds the visible leaf items and works out where each shown
        /// item stands.
        /// </summary>
        internal override void PreRender()
        {
            List<HierarchyItem> leaves = this.StartPreRender();
            if (leaves == null)
            {
                return;
            }
            foreach (HierarchyItem leaf in leaves)
            {
                for (HierarchyItem item = leaf; item != null && !item.displayed; item = item.parentItem)
                {
                    item.displayed = true;
                    item.drawWidth = 0;
                    item.position.X = double.NaN;
                    this.displayedItems.Add(item);
                }
            }

            double[] levelTops = this.GetLevelTops();
            double totalHeight = levelTops[levelTops.Length - 1];
            double x = 0;
            foreach (HierarchyItem leaf in leaves)
            {
                double width = leaf.Width;
                double top = levelTops[leaf.itemLevel];
                leaf.position = new Point(x, top);
                leaf.drawWidth = width;
                leaf.drawHeight = totalHeight - top;
                leaf.widthWithChildren = width;
                leaf.heightWithChildren = totalHeight - top;
                // A parent starts at its first shown leaf and spans all of them.
                for (HierarchyItem parent = leaf.parentItem; parent != null; parent = parent.parentItem)
                {
                    if (double.IsNaN(parent.position.X))
                    {
                        top = levelTops[parent.itemLevel];
                        parent.position = new Point(x, top);
                        parent.drawHeight = levelTops[parent.itemLevel + 1] - top;
                        parent.heightWithChildren = totalHeight - top;
                    }
                    parent.drawWidth += width;
                    parent.widthWithChildren = parent.drawWidth;
                }
                x += width;
            }
            this.bounds.Width = x;
            this.bounds.Height = totalHeight;
            this.PreRenderRequired = false;
        }

        /// <summary>
        /// Works out the top of each level of the shown items; the last entry is the height of
        /// all levels. A level is as high as its highest item.
        /// </summary>
        private double[] GetLevelTops()
        {
            int levels = 0;
            foreach (HierarchyItem item in this.displayedItems)
            {
                levels = Math.Max(levels, item.itemLevel + 1);
            }
            double[] heights = new double[levels];
            foreach (HierarchyItem item in this.displayedItems)
            {
                heights[item.itemLevel] = Math.Max(heights[item.itemLevel], item.Height);
            }
            double[] tops = new double[levels + 1];
            for (int i = 0; i < levels; i++)
            {
                tops[i + 1] = tops[i] + heights[i];
            }
            return tops;
        }

        /// <summary>
        /// Updates the size of the headers from the widths of the visible leaf items and the
        /// heights of the shown levels.
        /// </summary>
        internal override void UpdateBounds()
        {
            List<HierarchyItem> leaves = null;
            this.GetVisibleLeafLevelItems(ref leaves);
            double[] levelTops = this.GetLevelTops();
            this.bounds.Width = leaves.Sum(leaf => leaf.Width);
            this.bounds.Height = levelTops[levelTops.Length - 1];
        }

        /// <summary>
        /// Draws the header elements of the shown items that fall in the grid's view.
        /// </summary>
        internal override void RenderHierarchyContent()
        {
            Size view = this.StartRenderHierarchyContent();
            foreach (HierarchyItem item in this.displayedItems)
            {
                Rect rect = item.DrawBounds;
                rect.X += this.ViewPort.X;
                if (rect.Right < 0 || rect.X > view.Width)
                {
                    continue;
                }
                item.RenderElement(this.RenderingManager, rect, new Thickness(0));
            }
            this.RenderingManager.RenderComplete();
        }

        /// <summary>
        /// Resizes the visible leaf columns to fit their header content, their cells' content or
        /// both.
        /// </summary>
        /// <param name="autoResizeMode">The auto resize mode.</param>
        public override void AutoResize(AutoResizeMode autoResizeMode)
        {
            if (!this.StartAutoResize())
            {
                return;
            }
            List<HierarchyItem> columns = null;
            this.GetVisibleLeafLevelItems(ref columns);
            List<HierarchyItem> rows = null;
            this.gridControl.RowsHierarchy.GetVisibleLeafLevelItems(ref rows);
            foreach (HierarchyItem column in columns.ToArray())
            {
                double width = HierarchyItem.MinimumWidth;
                if (autoResizeMode != AutoResizeMode.FitCellContent)
                {
                    width = Math.Max(width, column.MeasureHeader().Width);
                }
                if (autoResizeMode != AutoResizeMode.FitItemContent)
                {
                    foreach (HierarchyItem row in rows.ToArray())
                    {
                        width = Math.Max(width, this.gridControl.CellsArea.MeasureBestFitSize(row, column).Width);
                    }
                }
                column.Width = width;
            }
            this.gridControl.RefreshInternal();
        }
    }
}
