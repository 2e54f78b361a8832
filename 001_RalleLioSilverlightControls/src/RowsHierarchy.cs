using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the row headers of the DataGrid. The headers stand in levels from the left:
    /// a parent item spans the height of its shown children, and an item that shows no children
    /// reaches to the right edge of the headers. The items of one level share their width. In
    /// the compact style every item takes a line of its own, indented by its level.
    /// </summary>
    public class RowsHierarchy : Hierarchy
    {
        private bool compactStyleRenderingEnabled;
        private double compactStyleRenderingItemsIndent = 15;

        /// <summary>
        /// Initializes a new instance of the RowsHierarchy class and puts its canvas on the grid's
        /// canvas.
        /// </summary>
        /// <param name="gridControl">The grid the hierarchy belongs to.</param>
        public RowsHierarchy(DataGrid gridControl)
            : base(gridControl)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this is the columns hierarchy.
        /// </summary>
        internal override bool IsColumnsHierarchy
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rows are drawn in the compact style: one
        /// line per item, parents included, indented by level.
        /// </summary>
        public bool CompactStyleRenderingEnabled
        {
            get { return this.compactStyleRenderingEnabled; }
            set
            {
                this.compactStyleRenderingEnabled = value;
                this.PreRenderRequired = true;
                this.UpdateVisibleLeaves();
            }
        }

        /// <summary>
        /// Gets or sets the indent of each level in the compact style.
        /// </summary>
        public double CompactStyleRenderingItemsIndent
        {
            get { return this.compactStyleRenderingItemsIndent; }
            set
            {
                this.compactStyleRenderingItemsIndent = value;
                this.PreRenderRequired = true;
            }
        }

        /// <summary>
        /// Gets the index, among the visible leaf items, of the first row in the grid's view.
        /// </summary>
        internal int ScrollViewStartRow
        {
            get
            {
                // Fixed rows stay in view whatever the scroll.
                if (this.Items.FixedItemsCount > 0)
                {
                    return 0;
                }
                List<HierarchyItem> leaves = null;
                this.GetVisibleLeafLevelItems(ref leaves);
                int index = this.BinSearchItems(leaves, new Point(0, -this.ViewPort.Y));
                return index == -1 ? 0 : index;
            }
        }

        /// <summary>
        /// Gets the index, among the visible leaf items, of the last row in the grid's view.
        /// </summary>
        internal int ScrollViewEndRow
        {
            get
            {
                List<HierarchyItem> leaves = null;
                this.GetVisibleLeafLevelItems(ref leaves);
                int index = this.BinSearchItems(leaves, new Point(0, -this.ViewPort.Y + this.ViewPort.Height));
                return index == -1 ? leaves.Count - 1 : index;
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
            double[] levelLefts = this.GetLevelLefts();
            double totalWidth = this.compactStyleRenderingEnabled ? this.GetColumnWidth(0) : levelLefts[levelLefts.Length - 1];
            double y = 0;
            foreach (HierarchyItem leaf in leaves)
            {
                double x = this.compactStyleRenderingEnabled ? 0 : levelLefts[leaf.itemLevel];
                double height = leaf.TotalHeight;
                leaf.position = new Point(x, y);
                leaf.drawWidth = totalWidth - x;
                leaf.drawHeight = height;
                leaf.widthWithChildren = totalWidth - x;
                leaf.heightWithChildren = height;
                leaf.displayed = true;
                this.displayedItems.Add(leaf);
                y += height;
                // A parent starts at its first shown row and spans all of them; in the compact
                // style it is a row itself, listed before its children.
                for (HierarchyItem parent = leaf.parentItem; parent != null; parent = parent.parentItem)
                {
                    if (!parent.displayed)
                    {
                        parent.displayed = true;
                        this.displayedItems.Add(parent);
                        x = this.compactStyleRenderingEnabled ? 0 : levelLefts[parent.itemLevel];
                        parent.position = new Point(x, leaf.position.Y);
                        parent.drawWidth = this.compactStyleRenderingEnabled ? totalWidth : levelLefts[parent.itemLevel + 1] - x;
                        parent.widthWithChildren = totalWidth - x;
                    }
                    parent.drawHeight = y - parent.position.Y;
                    parent.heightWithChildren = parent.drawHeight;
                }
            }
            this.bounds.Width = leaves.Count == 0 ? 0 : totalWidth;
            this.bounds.Height = y;
            this.PreRenderRequired = false;
        }

        /// <summary>
        /// Works out the left of each level of the visible items; the last entry is the width of
        /// all levels. The items of a level share the level's column width.
        /// </summary>
        private double[] GetLevelLefts()
        {
            int levels = this.MaxVisibleLevelDepth + 1;
            if (this.ColumnsCount < levels)
            {
                this.UpdateColumnsCount(levels);
            }
            double[] lefts = new double[levels + 1];
            for (int i = 0; i < levels; i++)
            {
                lefts[i + 1] = lefts[i] + this.GetColumnWidth(i);
            }
            return lefts;
        }

        /// <summary>
        /// Updates the size of the headers from the heights of the visible leaf items and the
        /// widths of the shown levels.
        /// </summary>
        internal override void UpdateBounds()
        {
            List<HierarchyItem> leaves = null;
            this.GetVisibleLeafLevelItems(ref leaves);
            double[] levelLefts = this.GetLevelLefts();
            double width = this.compactStyleRenderingEnabled ? this.GetColumnWidth(0) : levelLefts[levelLefts.Length - 1];
            this.bounds.Width = leaves.Count == 0 ? 0 : width;
            this.bounds.Height = leaves.Sum(leaf => leaf.TotalHeight);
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
                rect.Y += this.ViewPort.Y;
                Thickness padding = new Thickness(0);
                if (this.compactStyleRenderingEnabled)
                {
                    rect.Height = item.TotalHeight;
                    padding.Left = item.itemLevel * this.compactStyleRenderingItemsIndent;
                }
                if (rect.Bottom < 0 || rect.Y > view.Height)
                {
                    continue;
                }
                item.RenderElement(this.RenderingManager, rect, padding);
            }
            this.RenderingManager.RenderComplete();
        }

        /// <summary>
        /// Resizes the levels to fit their items' header content, and the rows to fit their
        /// cells' content, or both.
        /// </summary>
        /// <param name="autoResizeMode">The auto resize mode.</param>
        public override void AutoResize(AutoResizeMode autoResizeMode)
        {
            if (!this.StartAutoResize())
            {
                return;
            }
            if (autoResizeMode != AutoResizeMode.FitCellContent)
            {
                Dictionary<int, double> levelWidths = new Dictionary<int, double>();
                foreach (HierarchyItem item in this.displayedItems.ToArray())
                {
                    int level = this.compactStyleRenderingEnabled ? 0 : item.itemLevel;
                    double width = item.MeasureHeader().Width;
                    if (this.compactStyleRenderingEnabled)
                    {
                        width += item.itemLevel * this.compactStyleRenderingItemsIndent;
                    }
                    double current;
                    levelWidths.TryGetValue(level, out current);
                    levelWidths[level] = Math.Max(current, width);
                }
                foreach (KeyValuePair<int, double> levelWidth in levelWidths)
                {
                    this.SetColumnWidth(levelWidth.Key, levelWidth.Value);
                }
            }
            if (autoResizeMode != AutoResizeMode.FitItemContent)
            {
                List<HierarchyItem> rows = null;
                this.GetVisibleLeafLevelItems(ref rows);
                List<HierarchyItem> columns = null;
                this.gridControl.ColumnsHierarchy.GetVisibleLeafLevelItems(ref columns);
                foreach (HierarchyItem row in rows.ToArray())
                {
                    double height = 0;
                    foreach (HierarchyItem column in columns.ToArray())
                    {
                        height = Math.Max(height, this.gridControl.CellsArea.MeasureBestFitSize(row, column).Height);
                    }
                    if (autoResizeMode == AutoResizeMode.FitAll)
                    {
                        height = Math.Max(height, row.MeasureHeader().Height);
                    }
                    if (height > 0)
                    {
                        row.Height = height;
                    }
                }
            }
            this.PreRenderRequired = true;
            this.gridControl.RefreshInternal();
        }
    }
}
