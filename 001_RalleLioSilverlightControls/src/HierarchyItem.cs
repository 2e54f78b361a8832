using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a row or column header item of the DataGrid. Items nest: an item's Items are
    /// shown under it while it is expanded, its SummaryItems (the totals and value fields) whether
    /// it is expanded or not. Items are created through <see cref="HierarchyItemsCollection.Add"/>.
    /// </summary>
    public class HierarchyItem
    {
        #region Static defaults

        /// <summary>
        /// The width a new column takes.
        /// </summary>
        public static double DefaultColumnWidth = 100;

        /// <summary>
        /// The height a new item takes.
        /// </summary>
        public static double DefaultItemHeight = 20;

        /// <summary>
        /// The height of the group rows made when the grid groups its rows.
        /// </summary>
        public static double DefaultGroupRowItemHeight = 25;

        /// <summary>
        /// The smallest width a column can take.
        /// </summary>
        public static double MinimumWidth = 10;

        #endregion

        #region Data members

        private string text;
        private Hierarchy hierarchy;
        private HierarchyItemsCollection items;
        private HierarchyItemsCollection summaryItems;

        /// <summary>
        /// The collection that holds the item, its parent's Items or SummaryItems or a hierarchy's.
        /// </summary>
        internal HierarchyItemsCollection ownerCollection;

        /// <summary>
        /// The parent item; null for a top item.
        /// </summary>
        internal HierarchyItem parentItem;

        /// <summary>
        /// The field the item is bound to.
        /// </summary>
        internal BoundField boundField;

        /// <summary>
        /// The top-left of the item's header in the hierarchy's content, before scrolling; worked
        /// out by the hierarchy's PreRender.
        /// </summary>
        internal Point position;

        /// <summary>
        /// The size of the item's header, and the extent of the item with its children shown.
        /// </summary>
        internal double drawWidth, drawHeight, widthWithChildren, heightWithChildren;

        /// <summary>
        /// True while the item is shown in the hierarchy's last layout.
        /// </summary>
        internal bool displayed;

        /// <summary>
        /// The index of the item's width among the hierarchy's column widths.
        /// </summary>
        internal int column;

        /// <summary>
        /// The depth of the item, 0 for a top item, as the hierarchy last counted it.
        /// </summary>
        internal int itemLevel;

        private int itemIndex = -1;
        private double height = HierarchyItem.DefaultItemHeight;
        private bool expanded = true;
        private bool expandCollapseEnabled = true;
        private bool hidden;
        private bool isFixed;
        private bool filtered;
        private bool isTotal;
        private bool allowFiltering;
        private GridItemSortMode sortMode = GridItemSortMode.Automatic;
        private int boundFieldIndex = -1;
        private Visibility rowDetailsVisibility = Visibility.Collapsed;
        private double rowDetailsHeight = 100;

        #endregion

        /// <summary>
        /// Constructs new instance of the <see cref="HierarchyItem"/> class
        /// </summary>
        /// <param name="text">The text of the item</param>
        /// <param name="parentItem">The parent item; null for a top item</param>
        /// <param name="hierarchy">The hierarchy the item belongs to</param>
        /// <param name="ownerCollection">The collection that holds the item</param>
        internal HierarchyItem(string text, HierarchyItem parentItem, Hierarchy hierarchy, HierarchyItemsCollection ownerCollection)
        {
            this.text = text;
            this.parentItem = parentItem;
            this.hierarchy = hierarchy;
            this.ownerCollection = ownerCollection;
            this.items = new HierarchyItemsCollection(this, hierarchy);
            this.summaryItems = new HierarchyItemsCollection(this, hierarchy);
            this.itemLevel = parentItem == null ? 0 : parentItem.itemLevel + 1;
        }

        #region Structure

        /// <summary>
        /// Gets the child items.
        /// </summary>
        public HierarchyItemsCollection Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Gets the summary child items: totals and value fields, shown also while the item is
        /// collapsed.
        /// </summary>
        public HierarchyItemsCollection SummaryItems
        {
            get { return this.summaryItems; }
        }

        /// <summary>
        /// Gets the count of the child items.
        /// </summary>
        public int ItemsCount
        {
            get { return this.items.Count; }
        }

        /// <summary>
        /// Gets the parent item; null for a top item.
        /// </summary>
        public HierarchyItem ParentItem
        {
            get { return this.parentItem; }
        }

        /// <summary>
        /// Gets the hierarchy the item belongs to.
        /// </summary>
        public Hierarchy Hierarchy
        {
            get { return this.hierarchy; }
        }

        /// <summary>
        /// Gets the grid the item belongs to.
        /// </summary>
        public DataGrid GridHost
        {
            get { return this.hierarchy == null ? null : this.hierarchy.GridControl; }
        }

        /// <summary>
        /// Gets a value indicating whether the item is a column header item.
        /// </summary>
        public bool IsColumnsHierarchyItem
        {
            get { return this.hierarchy != null && this.hierarchy.IsColumnsHierarchy; }
        }

        /// <summary>
        /// Gets a value indicating whether the item is a row header item.
        /// </summary>
        public bool IsRowsHierarchyItem
        {
            get { return this.hierarchy != null && !this.hierarchy.IsColumnsHierarchy; }
        }

        /// <summary>
        /// Gets the index of the item among its siblings, in the order they are rendered.
        /// </summary>
        public int ItemIndex
        {
            get { return this.itemIndex; }
        }

        /// <summary>
        /// Sets the index of the item among its siblings, in the order they are rendered.
        /// </summary>
        /// <param name="index">The index.</param>
        internal void SetItemIndex(int index)
        {
            this.itemIndex = index;
        }

        /// <summary>
        /// Gets the depth of the item: 0 for a top item, 1 for its children and so on.
        /// </summary>
        public int Depth
        {
            get
            {
                int depth = 0;
                for (HierarchyItem parent = this.parentItem; parent != null; parent = parent.parentItem)
                {
                    depth++;
                }
                return depth;
            }
        }

        /// <summary>
        /// Gets the count of the levels of the item and its descendants; 1 for an item without
        /// children.
        /// </summary>
        public int ChildItemsDepth
        {
            get
            {
                int max = 0;
                foreach (HierarchyItem item in this.items)
                {
                    max = Math.Max(max, item.ChildItemsDepth);
                }
                foreach (HierarchyItem item in this.summaryItems)
                {
                    max = Math.Max(max, item.ChildItemsDepth);
                }
                return max + 1;
            }
        }

        /// <summary>
        /// Gets the count of the item and all its descendants.
        /// </summary>
        public int TotalItemsCount
        {
            get
            {
                int count = 1;
                foreach (HierarchyItem item in this.items)
                {
                    count += item.TotalItemsCount;
                }
                foreach (HierarchyItem item in this.summaryItems)
                {
                    count += item.TotalItemsCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Gets the child items in the order they are rendered.
        /// </summary>
        internal List<HierarchyItem> RenderedItems
        {
            get { return this.items.ItemsRendered; }
        }

        /// <summary>
        /// Gets the summary child items in the order they are rendered.
        /// </summary>
        internal List<HierarchyItem> RenderedSummaryItems
        {
            get { return this.summaryItems.ItemsRendered; }
        }

        /// <summary>
        /// Adds all descendants to the list, each followed by its own descendants.
        /// </summary>
        /// <param name="list">The list to add to.</param>
        internal void GetChildItems(ref List<HierarchyItem> list)
        {
            foreach (HierarchyItem item in this.items)
            {
                list.Add(item);
                item.GetChildItems(ref list);
            }
            foreach (HierarchyItem item in this.summaryItems)
            {
                list.Add(item);
                item.GetChildItems(ref list);
            }
        }

        /// <summary>
        /// Gets the index of the item among the visible leaf items of its hierarchy; -1 when it
        /// is not one of them.
        /// </summary>
        internal int GetAbsoluteIndex()
        {
            if (this.hierarchy == null)
            {
                return -1;
            }
            List<HierarchyItem> leaves = null;
            this.hierarchy.GetVisibleLeafLevelItems(ref leaves);
            return leaves.IndexOf(this);
        }

        /// <summary>
        /// Gets the first visible leaf item under the specified item: the item itself when it
        /// shows no children.
        /// </summary>
        /// <param name="item">The item.</param>
        public static HierarchyItem GetFirstVisibleLeaf(HierarchyItem item)
        {
            List<HierarchyItem> leaves = null;
            item.hierarchy.GetVisibleLeafLevelItems(ref leaves);
            for (int i = 0; i < leaves.Count; i++)
            {
                if (leaves[i].IsSelfOrDescendantOf(item))
                {
                    return leaves[i];
                }
            }
            return item;
        }

        /// <summary>
        /// Gets the last visible leaf item under the specified item: the item itself when it
        /// shows no children.
        /// </summary>
        /// <param name="item">The item.</param>
        public static HierarchyItem GetLastVisibleLeaf(HierarchyItem item)
        {
            List<HierarchyItem> leaves = null;
            item.hierarchy.GetVisibleLeafLevelItems(ref leaves);
            for (int i = leaves.Count - 1; i >= 0; i--)
            {
                if (leaves[i].IsSelfOrDescendantOf(item))
                {
                    return leaves[i];
                }
            }
            return item;
        }

        /// <summary>
        /// Gets a value indicating whether this item is the specified item or one of its
        /// descendants.
        /// </summary>
        private bool IsSelfOrDescendantOf(HierarchyItem item)
        {
            for (HierarchyItem it = this; it != null; it = it.parentItem)
            {
                if (it == item)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Text and look

        /// <summary>
        /// Gets or sets the text of the item's header.
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// Gets or sets the style of the item's header element; when null the hierarchy's
        /// HierarchyItemDefaultStyle applies.
        /// </summary>
        public Style Style { get; set; }

        /// <summary>
        /// Gets or sets the template of the item's header content; when null the hierarchy's
        /// HierarchyItemDataTemplate applies, and without one the header shows the Text.
        /// </summary>
        public DataTemplate DataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the content of the tooltip shown over the item's header.
        /// </summary>
        public object TooltipContent { get; set; }

        #endregion

        #region Geometry

        /// <summary>
        /// Gets or sets the width of the item. A column item has its own width; row items of one
        /// level share theirs.
        /// </summary>
        public double Width
        {
            get
            {
                if (this.hierarchy == null)
                {
                    return HierarchyItem.DefaultColumnWidth;
                }
                double width = this.hierarchy.GetColumnWidth(this.WidthIndex);
                return width > 0 ? width : HierarchyItem.DefaultColumnWidth;
            }
            set
            {
                if (this.hierarchy != null)
                {
                    this.hierarchy.SetColumnWidth(this.WidthIndex, value);
                }
            }
        }

        /// <summary>
        /// Gets the index of the item's width among the hierarchy's column widths: the item's own
        /// index for a column item, its level for a row item.
        /// </summary>
        private int WidthIndex
        {
            get
            {
                if (!this.IsColumnsHierarchyItem)
                {
                    return this.Depth;
                }
                // Items added since the last count have no index yet.
                if (this.hierarchy.ColumnsCountRequresUpdate)
                {
                    this.hierarchy.UpdateColumnsCount();
                    this.hierarchy.UpdateColumnsIndexes();
                }
                return this.column;
            }
        }

        /// <summary>
        /// Gets or sets the height of the item's header.
        /// </summary>
        public double Height
        {
            get { return this.height; }
            set
            {
                this.height = value;
                if (this.hierarchy != null)
                {
                    this.hierarchy.PreRenderRequired = true;
                }
            }
        }

        /// <summary>
        /// Gets the height of the item with its row details, when they are shown.
        /// </summary>
        public double TotalHeight
        {
            get
            {
                return this.rowDetailsVisibility == Visibility.Visible ? this.height + this.rowDetailsHeight : this.height;
            }
        }

        /// <summary>
        /// Gets the width the item takes with its children shown.
        /// </summary>
        public double WidthWithChildren
        {
            get { return this.widthWithChildren; }
        }

        /// <summary>
        /// Gets the height the item takes with its children shown.
        /// </summary>
        public double HeightWithChildren
        {
            get { return this.heightWithChildren; }
        }

        /// <summary>
        /// Gets a value indicating whether the item stays in place when the grid scrolls: it or
        /// one of its parents is fixed.
        /// </summary>
        internal bool IsPinned
        {
            get
            {
                for (HierarchyItem it = this; it != null; it = it.parentItem)
                {
                    if (it.isFixed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the bounds of the item's header in the hierarchy's content, before scrolling. A
        /// fixed item's bounds move with the scroll offset, so that it is drawn in place.
        /// </summary>
        public Rect DrawBounds
        {
            get
            {
                Rect bounds = new Rect(this.position.X, this.position.Y, this.drawWidth, this.drawHeight);
                if (this.hierarchy != null && this.IsPinned)
                {
                    if (this.IsColumnsHierarchyItem)
                    {
                        bounds.X -= this.hierarchy.ViewPort.X;
                    }
                    else
                    {
                        bounds.Y -= this.hierarchy.ViewPort.Y;
                    }
                }
                return bounds;
            }
        }

        /// <summary>
        /// Gets the left of the item's header in its hierarchy, after scrolling.
        /// </summary>
        public double X
        {
            get { return this.hierarchy == null ? this.position.X : this.DrawBounds.X + this.hierarchy.ViewPort.X; }
        }

        /// <summary>
        /// Gets the top of the item's header in its hierarchy, after scrolling.
        /// </summary>
        public double Y
        {
            get { return this.hierarchy == null ? this.position.Y : this.DrawBounds.Y + this.hierarchy.ViewPort.Y; }
        }

        /// <summary>
        /// Gets the top-left of the item's header in the grid.
        /// </summary>
        public Point GridCoordinates
        {
            get
            {
                if (this.hierarchy == null)
                {
                    return this.position;
                }
                return new Point(this.X + this.hierarchy.X, this.Y + this.hierarchy.Y);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the item's header, with its children, is shown whole
        /// in the grid's view.
        /// </summary>
        public bool Visible
        {
            get
            {
                DataGrid grid = this.GridHost;
                if (grid == null || !this.displayed || !this.hierarchy.Visible)
                {
                    return false;
                }
                Point point = this.GridCoordinates;
                if (this.IsColumnsHierarchyItem)
                {
                    double right = grid.GetWidth() - (grid.vScrollBar.Visibility == Visibility.Visible ? grid.vScrollBar.Width : 0);
                    return point.X >= this.hierarchy.X && point.X + this.widthWithChildren <= right;
                }
                double bottom = grid.GetHeight() - (grid.hScrollBar.Visibility == Visibility.Visible ? grid.hScrollBar.Height : 0);
                return point.Y >= this.hierarchy.Y && point.Y + this.heightWithChildren <= bottom;
            }
        }

        /// <summary>
        /// Returns the item when the point, in the hierarchy's content before scrolling, is on its
        /// header; with searchChildren, also looks in the headers of its shown descendants.
        /// </summary>
        /// <param name="point">The point in the hierarchy's content.</param>
        /// <param name="searchChildren">Whether to look in the descendants' headers too.</param>
        /// <returns>The item hit, or null.</returns>
        public HierarchyItem HitTest(Point point, bool searchChildren)
        {
            if (this.displayed)
            {
                double headerHeight = this.drawHeight;
                // A compact row's header is its own line; its children follow below it.
                if (this.IsRowsHierarchyItem && ((RowsHierarchy)this.hierarchy).CompactStyleRenderingEnabled)
                {
                    headerHeight = this.TotalHeight;
                }
                Rect header = new Rect(this.position.X, this.position.Y, this.drawWidth, headerHeight);
                if (header.Contains(point))
                {
                    return this;
                }
            }
            if (searchChildren)
            {
                foreach (HierarchyItem item in this.items.ItemsRendered)
                {
                    HierarchyItem hit = item.HitTest(point, true);
                    if (hit != null) return hit;
                }
                foreach (HierarchyItem item in this.summaryItems.ItemsRendered)
                {
                    HierarchyItem hit = item.HitTest(point, true);
                    if (hit != null) return hit;
                }
            }
            return null;
        }

        #endregion

        #region Expand and collapse

        /// <summary>
        /// Gets a value indicating whether the item's children are shown.
        /// </summary>
        public bool Expanded
        {
            get { return this.expanded; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can expand and collapse the item.
        /// </summary>
        public bool ExpandCollapseEnabled
        {
            get { return this.expandCollapseEnabled; }
            set { this.expandCollapseEnabled = value; }
        }

        /// <summary>
        /// Shows the item's children and redraws the grid.
        /// </summary>
        public void Expand()
        {
            this.ExpandInternal(true, true, false);
        }

        /// <summary>
        /// Hides the item's children and redraws the grid.
        /// </summary>
        public void Collapse()
        {
            this.ExpandInternal(false, true, false);
        }

        /// <summary>
        /// Expands or collapses the item.
        /// </summary>
        /// <param name="expand">True to expand, false to collapse.</param>
        /// <param name="update">Whether to rebuild the hierarchy's visible items and redraw the grid.</param>
        /// <param name="recursive">Whether to expand or collapse the descendants too.</param>
        internal void ExpandInternal(bool expand, bool update, bool recursive)
        {
            this.expanded = expand;
            if (recursive)
            {
                foreach (HierarchyItem item in this.items)
                {
                    if (item.ExpandCollapseEnabled)
                        item.ExpandInternal(expand, false, true);
                }
                foreach (HierarchyItem item in this.summaryItems)
                {
                    if (item.ExpandCollapseEnabled)
                        item.ExpandInternal(expand, false, true);
                }
            }
            if (this.hierarchy == null)
            {
                return;
            }
            this.hierarchy.PreRenderRequired = true;
            if (update)
            {
                this.hierarchy.UpdateVisibleLeaves();
                if (this.hierarchy.GridControl != null)
                {
                    this.hierarchy.GridControl.RefreshInternal();
                }
            }
        }

        #endregion

        #region Hidden, fixed, filtered, selected

        /// <summary>
        /// Gets or sets a value indicating whether the item, with its children, is hidden.
        /// </summary>
        public bool Hidden
        {
            get { return this.hidden; }
            set { this.SetHidden(value, true); }
        }

        /// <summary>
        /// Hides or shows the item.
        /// </summary>
        /// <param name="hidden">True to hide the item.</param>
        /// <param name="update">Whether to rebuild the hierarchy's visible items and redraw the grid.</param>
        internal void SetHidden(bool hidden, bool update)
        {
            this.hidden = hidden;
            if (this.hierarchy == null)
            {
                return;
            }
            this.hierarchy.PreRenderRequired = true;
            if (update)
            {
                this.hierarchy.UpdateVisibleLeaves();
                if (this.hierarchy.GridControl != null)
                {
                    this.hierarchy.GridControl.RefreshInternal();
                }
            }
        }

        /// <summary>
        /// Adds the item, when hidden, and its hidden descendants to the list.
        /// </summary>
        /// <param name="list">The list to add to.</param>
        internal void GetHiddenItems(ref List<HierarchyItem> list)
        {
            if (this.hidden)
            {
                list.Add(this);
            }
            foreach (HierarchyItem item in this.items)
            {
                item.GetHiddenItems(ref list);
            }
            foreach (HierarchyItem item in this.summaryItems)
            {
                item.GetHiddenItems(ref list);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is fixed: it comes before its
        /// non-fixed siblings and stays in place when the grid scrolls.
        /// </summary>
        public bool Fixed
        {
            get { return this.isFixed; }
            set
            {
                if (this.isFixed == value)
                {
                    return;
                }
                this.isFixed = value;
                if (this.ownerCollection != null)
                {
                    this.ownerCollection.OnItemFixedChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the filters of the hierarchy hide the item.
        /// </summary>
        public bool Filtered
        {
            get { return this.filtered; }
            internal set { this.filtered = value; }
        }

        /// <summary>
        /// Gets the count of the child and summary child items that the filters hide.
        /// </summary>
        public int FilteredChildItemsCount
        {
            get
            {
                int count = 0;
                foreach (HierarchyItem item in this.items)
                {
                    if (item.filtered) count++;
                }
                foreach (HierarchyItem item in this.summaryItems)
                {
                    if (item.filtered) count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Gets the count of the child items that are neither hidden nor filtered.
        /// </summary>
        public int NonHiddenNonFilteredItemsCount
        {
            get
            {
                int count = 0;
                foreach (HierarchyItem item in this.items)
                {
                    if (!item.hidden && !item.filtered) count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a summary child item is neither hidden nor filtered.
        /// </summary>
        internal bool HasVisibleSummaryItems
        {
            get
            {
                foreach (HierarchyItem item in this.summaryItems)
                {
                    if (!item.hidden && !item.filtered) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can filter the hierarchy by the
        /// item's cells; the header then shows a filter button.
        /// </summary>
        public bool AllowFiltering
        {
            get { return this.allowFiltering; }
            set { this.allowFiltering = value; }
        }

        /// <summary>
        /// Gets a value indicating whether a filter on the item's cells is applied. Filters on a
        /// column item's cells are held by the rows hierarchy, and the other way round.
        /// </summary>
        public bool HasFilterRule
        {
            get
            {
                DataGrid grid = this.GridHost;
                if (grid == null)
                {
                    return false;
                }
                Hierarchy filtered = this.IsColumnsHierarchyItem ? (Hierarchy)grid.RowsHierarchy : grid.ColumnsHierarchy;
                foreach (HierarchyItemFilter filter in filtered.Filters)
                {
                    if (filter.Item == this) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is selected.
        /// </summary>
        public bool Selected
        {
            get
            {
                return this.hierarchy != null && this.hierarchy.ItemProperties.GetPropertyValue("IsSelected", this) != null;
            }
            set
            {
                if (this.hierarchy != null)
                {
                    this.hierarchy.ItemProperties.SetPropertyValue("IsSelected", this, value ? (object)true : null);
                }
            }
        }

        /// <summary>
        /// Gets the table of the per-item properties of the hierarchy, such as the selection.
        /// </summary>
        internal PropertyBagEx<HierarchyItem> ItemProperties
        {
            get { return this.hierarchy.ItemProperties; }
        }

        /// <summary>
        /// Gets a value indicating whether a selected cell lies in the item's row or column.
        /// </summary>
        internal bool IsItemCellSelected
        {
            get
            {
                DataGrid grid = this.GridHost;
                return grid != null && grid.CellsArea != null && grid.CellsArea.focusedItems.Contains(this);
            }
        }

        #endregion

        #region Sorting and binding

        /// <summary>
        /// Gets or sets how the item sorts the other hierarchy by its cells.
        /// </summary>
        public GridItemSortMode SortMode
        {
            get { return this.sortMode; }
            set { this.sortMode = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the other hierarchy is sorted by the item's cells.
        /// </summary>
        public bool IsSorted
        {
            get
            {
                DataGrid grid = this.GridHost;
                return grid != null && (grid.SortColumnItem == this || grid.SortRowItem == this);
            }
        }

        /// <summary>
        /// Gets or sets the field the item is bound to.
        /// </summary>
        public BoundField BoundField
        {
            get { return this.boundField; }
            set { this.boundField = value; }
        }

        /// <summary>
        /// Gets or sets the index of the bound record (row items) or record property (column
        /// items); -1 while the item is not bound.
        /// </summary>
        public int BoundFieldIndex
        {
            get { return this.boundFieldIndex; }
            set { this.boundFieldIndex = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is a total item.
        /// </summary>
        public bool IsTotal
        {
            get { return this.isTotal; }
            set { this.isTotal = value; }
        }

        /// <summary>
        /// Gets or sets the type of the values in the item's cells.
        /// </summary>
        public Type ContentType { get; set; }

        #endregion

        #region Cell defaults

        /// <summary>
        /// Gets or sets the template of the item's cells; a cell's own template wins.
        /// </summary>
        public DataTemplate CellDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the edit template of the item's cells; a cell's own template wins.
        /// </summary>
        public DataTemplate CellEditTemplate { get; set; }

        /// <summary>
        /// Gets or sets the style of the item's cells; a cell's own style wins.
        /// </summary>
        public Style CellStyle { get; set; }

        /// <summary>
        /// Gets or sets where the item's cells take their values from; NotSet leaves it to the
        /// other item and the grid.
        /// </summary>
        public GridCellDataSource CellDataSource { get; set; }

        /// <summary>
        /// Gets or sets the data context of the item's cells; a cell's own context wins.
        /// </summary>
        public object CellDataContext { get; set; }

        private EditorActivationFlags cellEditorActivationFlags = EditorActivationFlags.PROGRAMMATIC;
        private EditorActivationFlags cellEditorDeActivationFlags = EditorActivationFlags.PROGRAMMATIC;

        /// <summary>
        /// Gets or sets the gestures that open the editor of the item's cells; PROGRAMMATIC leaves
        /// it to the other item.
        /// </summary>
        public EditorActivationFlags CellEditorActivationFlags
        {
            get { return this.cellEditorActivationFlags; }
            set { this.cellEditorActivationFlags = value; }
        }

        /// <summary>
        /// Gets or sets the gestures that close the editor of the item's cells; PROGRAMMATIC
        /// leaves it to the other item.
        /// </summary>
        public EditorActivationFlags CellEditorDeActivationFlags
        {
            get { return this.cellEditorDeActivationFlags; }
            set { this.cellEditorDeActivationFlags = value; }
        }

        #endregion

        #region Row details

        /// <summary>
        /// Gets or sets a value indicating whether the row's details are shown below its cells.
        /// </summary>
        public Visibility RowDetailsVisiblity
        {
            get { return this.rowDetailsVisibility; }
            set
            {
                this.rowDetailsVisibility = value;
                if (this.hierarchy != null)
                {
                    this.hierarchy.PreRenderRequired = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the row's details.
        /// </summary>
        public double RowDetailsHeight
        {
            get { return this.rowDetailsHeight; }
            set
            {
                this.rowDetailsHeight = value;
                if (this.hierarchy != null)
                {
                    this.hierarchy.PreRenderRequired = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the template of the row's details.
        /// </summary>
        public DataTemplate RowDetailsDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the data context of the row's details.
        /// </summary>
        public object RowDetailsDataContext { get; set; }

        #endregion

        #region Rendering

        /// <summary>
        /// Places the item's header element on the hierarchy's canvas, creating it the first time,
        /// and brings its content and states up to date.
        /// </summary>
        /// <param name="renderingManager">The hierarchy's rendering manager.</param>
        /// <param name="rect">The bounds of the element on the canvas.</param>
        /// <param name="contentPadding">The padding of the element's content.</param>
        internal void RenderElement(RenderingManager<HierarchyItem> renderingManager, Rect rect, Thickness contentPadding)
        {
            DataGrid grid = this.GridHost;
            HierarchyItemElement element;
            RenderedElement re = renderingManager.Query(this);
            if (re != null)
            {
                element = (HierarchyItemElement)re.Element;
                // A recycled element still shows the content of the item it had before.
                if (re.Owner != this)
                {
                    re.AppliedTemplate = null;
                    element.Content = null;
                }
                if (re.X != rect.X || re.Y != rect.Y || re.Width != rect.Width || re.Height != rect.Height)
                {
                    re.X = rect.X;
                    re.Y = rect.Y;
                    re.Width = rect.Width;
                    re.Height = rect.Height;
                    HierarchyItem.PlaceElement(element, rect);
                }
                renderingManager.Update(re, this);
            }
            else
            {
                element = new HierarchyItemElement();
                element.Expanding += new EventHandler(HierarchyItem.element_Toggle);
                element.Collapsing += new EventHandler(HierarchyItem.element_Toggle);
                element.SortButtonClicked += new EventHandler(HierarchyItem.element_SortButtonClicked);
                element.FilterButtonClicked += new EventHandler(HierarchyItem.element_FilterButtonClicked);
                HierarchyItem.PlaceElement(element, rect);
                re = renderingManager.AddNew(this, this, element, rect.X, rect.Y, rect.Width, rect.Height);
            }
            element.Tag = this;
            // A fixed item's header stays above the headers that scroll under it.
            int zIndex = this.IsPinned ? 1 : 0;
            if ((int)element.GetValue(Canvas.ZIndexProperty) != zIndex)
            {
                element.SetValue(Canvas.ZIndexProperty, zIndex);
            }

            Style style = this.Style != null ? this.Style : this.hierarchy.HierarchyItemDefaultStyle;
            if (element.Style != style)
            {
                element.Style = style;
            }
            DataTemplate template = this.DataTemplate != null ? this.DataTemplate : this.hierarchy.HierarchyItemDataTemplate;
            if (template != null)
            {
                if (re.AppliedTemplate != template)
                {
                    FrameworkElement content = template.LoadContent() as FrameworkElement;
                    if (content != null)
                    {
                        content.DataContext = this;
                    }
                    element.Content = content;
                    re.AppliedTemplate = template;
                }
            }
            else if (!object.Equals(element.Content, this.text))
            {
                re.AppliedTemplate = null;
                element.Content = this.text;
            }
            if (element.ContentPadding != contentPadding)
            {
                element.ContentPadding = contentPadding;
            }

            Visibility toggleVisibility = this.RenderedItems.Count > 0 && this.expandCollapseEnabled && this.hierarchy.ShowExpandCollapseButtons
                ? Visibility.Visible : Visibility.Collapsed;
            if (element.ToggleButtonVisibility != toggleVisibility)
            {
                element.ToggleButtonVisibility = toggleVisibility;
            }
            if (element.IsExpanded != this.expanded)
            {
                element.IsExpanded = this.expanded;
            }
            bool selected = this.Selected || (grid.AllowHeaderItemHighlightOnCellSelection && this.IsItemCellSelected);
            if (element.IsSelected != selected)
            {
                element.IsSelected = selected;
            }
            bool hover = grid.FocusedItem == this;
            if (element.IsHover != hover)
            {
                element.IsHover = hover;
            }
            bool sorted = this.IsSorted;
            Visibility sortVisibility = sorted ? Visibility.Visible : Visibility.Collapsed;
            if (element.SortButtonVisibility != sortVisibility)
            {
                element.SortButtonVisibility = sortVisibility;
            }
            if (sorted)
            {
                bool ascending = this.IsColumnsHierarchyItem ? !grid.IsRowsSortOrderDESC : !grid.IsColumnsSortOrderDESC;
                if (element.IsSortOrderAscending != ascending)
                {
                    element.IsSortOrderAscending = ascending;
                }
            }
            Visibility filterVisibility = this.allowFiltering ? Visibility.Visible : Visibility.Collapsed;
            if (element.FilterButtonVisibility != filterVisibility)
            {
                element.FilterButtonVisibility = filterVisibility;
            }
        }

        /// <summary>
        /// Measures the item's header content on the grid's measuring element, with unlimited
        /// room.
        /// </summary>
        /// <returns>The size the header content needs.</returns>
        internal Size MeasureHeader()
        {
            HierarchyItemElement element = this.GridHost.MeasureHierarchyItemElement;
            Style style = this.Style != null ? this.Style : this.hierarchy.HierarchyItemDefaultStyle;
            if (element.Style != style)
            {
                element.Style = style;
            }
            element.Content = this.text;
            element.InvalidateMeasure();
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return element.DesiredSize;
        }

        /// <summary>
        /// Sets the position and size of a header element on its canvas.
        /// </summary>
        private static void PlaceElement(FrameworkElement element, Rect rect)
        {
            element.Width = rect.Width;
            element.Height = rect.Height;
            element.SetValue(Canvas.LeftProperty, rect.X);
            element.SetValue(Canvas.TopProperty, rect.Y);
        }

        /// <summary>
        /// The expand button of a header was clicked: the grid expands or collapses its item.
        /// </summary>
        private static void element_Toggle(object sender, EventArgs e)
        {
            HierarchyItem item = ((FrameworkElement)sender).Tag as HierarchyItem;
            if (item != null && item.GridHost != null)
            {
                item.GridHost.HandleItemToggleClick(item);
            }
        }

        /// <summary>
        /// The sort button of a sorted header was clicked: the sort order is reversed.
        /// </summary>
        private static void element_SortButtonClicked(object sender, EventArgs e)
        {
            HierarchyItem item = ((FrameworkElement)sender).Tag as HierarchyItem;
            if (item == null || item.GridHost == null)
            {
                return;
            }
            DataGrid grid = item.GridHost;
            bool descending = item.IsColumnsHierarchyItem ? grid.IsRowsSortOrderDESC : grid.IsColumnsSortOrderDESC;
            grid.SortBy(item, !descending);
            grid.Refresh();
        }

        /// <summary>
        /// The filter button of a header was clicked: the grid opens the filter dialog for its
        /// item.
        /// </summary>
        private static void element_FilterButtonClicked(object sender, EventArgs e)
        {
            HierarchyItem item = ((FrameworkElement)sender).Tag as HierarchyItem;
            if (item != null && item.GridHost != null)
            {
                item.GridHost.ShowFilterForm(item);
            }
        }

        #endregion
    }
}
