using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace RalleLio.Silverlight.Controls
{
	/// <summary>
	/// Represents the base class for all DataGrid hierarchies. DataGrid basically consists of two hierarchies - ColumnsHierarchy and RowsHierarchy instances. 
	/// Developers cannot create instances of the Hierarchy class.
	/// </summary>
	public abstract class Hierarchy : DependencyObject
    {
        #region Dependency properties

        /// <summary>
        /// Identifies the HierarchyItemDataTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty HierarchyItemDataTemplateProperty =
            DependencyProperty.Register("HierarchyItemDataTemplate", typeof(DataTemplate), typeof(Hierarchy),
            null);

        /// <summary>
        /// Identifies the HierarchyItemDefaultStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty HierarchyItemDefaultStyleProperty =
            DependencyProperty.Register("HierarchyItemDefaultStyle", typeof(Style), typeof(Hierarchy), null);

        #endregion

        #region Protected data members
                
        /// <summary>
        /// Fixed flag.
        /// </summary>
        bool isFixed = false;

        /// <summary>
        /// Contains the result for MaxVisibleLevelDepth.
        /// </summary>
        private int maxVisibleLevelDepth;

        /// <summary>
        /// Represents the graphics context of the hierarchy. It contain UI representation of the hierarchy.
        /// </summary>
        private Canvas graphicsContext = null;

        /// <summary>
        /// Represents the items contained in the hierarchy.
        /// </summary>
        protected HierarchyItemsCollection hierarchyItems = null;

        /// <summary>
        /// Represents the bounds of the hierarchy.
        /// </summary>
        protected Rect bounds = new Rect();

        /// <summary>
        /// Widths of the columns are not reset when SuspendWidthsReset is true.
        /// </summary>
        internal bool SuspendWidthsReset;
    
        /// <summary>
        /// If there are new columns created in runtime, the columns count requres update.
        /// </summary>
        internal bool ColumnsCountRequresUpdate;

        /// <summary>
        /// Contains the widths of the columns.
        /// </summary>
        protected ObservableCollection<double> columnWidths = new ObservableCollection<double>();

        /// <summary>
        /// Contains the heights for all rows. For performance reasons height for all rows are not recalculated, but are stored in this collection.
        /// </summary>
        protected List<double> rowHeights = new List<double>();

        /// <summary>
        /// Contains the summary items - Total rows.
        /// </summary>
        protected HierarchyItemsCollection hierarchySummaryItems = null;

        /// <summary>
        /// Represents the grid to which the hierarchy is assigned.
        /// </summary>
        internal DataGrid gridControl;

        /// <summary>
        /// Represents the container for the filters.
        /// </summary>
        private ObservableCollection<HierarchyItemFilter> listFilters = new ObservableCollection<HierarchyItemFilter>();

        /// <summary>
        /// Represents the canvas where items are drawn on.
        /// </summary>
        private Canvas itemsCanvas = new Canvas();

        /// <summary>
        /// The rendering manager responsible for rendering the item in the optimized way.
        /// </summary>
        private RenderingManager<HierarchyItem> renderingManager
            = new RenderingManager<HierarchyItem>();

		/// <summary>
		/// Viewport of the rendering area.
		/// </summary>
		private Rect viewPort = new Rect();

		/// <summary>
		/// A list of the visible leaf items.
		/// </summary>
		protected List<HierarchyItem> visibleLeafItems = new List<HierarchyItem>();

        /// <summary>
        /// The items shown in the last layout: the visible leaf items and their parents.
        /// </summary>
        protected List<HierarchyItem> displayedItems = new List<HierarchyItem>();

        /// <summary>
        /// A flag indicating whether the hierarchy is visible or not.
        /// </summary>
        private bool isVisible = true;

		/// <summary> 
		/// pre-Render
		/// </summary>
		private bool isPreRenderRequired = true;

        /// <summary>
        /// Specifies whether to show expand collapse buttons.
        /// </summary>
        private bool showExpandCollapseButtons = true;

        /// <summary>
        /// Specifies whether allow to resize the hierarchy.
        /// </summary>
        private bool allowResize = true;

        #endregion

        /// <summary>
		/// Initializes a new instance of the DataGrid.Hierarchy class.
		/// </summary>
        public Hierarchy()
        {
            gridControl = null;
            hierarchyItems = new HierarchyItemsCollection(null, this);
            hierarchySummaryItems = new HierarchyItemsCollection(null, this);
            listFilters.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(listFilters_CollectionChanged);
            renderingManager.ParentCanvas = itemsCanvas;
        }

        /// <summary>
        /// Initializes a new instance of the hierarchy of the given grid and puts its canvas on the
        /// grid's canvas.
        /// </summary>
        /// <param name="gridControl">The grid the hierarchy belongs to.</param>
        protected Hierarchy(DataGrid gridControl)
            : this()
        {
            this.gridControl = gridControl;
            gridControl.GridCanvas.Children.Add(this.ItemsCanvas);
        }

        #region Abstract members

        /// <summary>
        /// Gets a value indicating whether this is the columns hierarchy.
        /// </summary>
        internal abstract bool IsColumnsHierarchy { get; }

        /// <summary>
        /// Renders the content of the hierarchy.
        /// </summary>
        internal abstract void RenderHierarchyContent();

        /// <summary>
        /// Updates the bounds of the hierarchy.
        /// </summary>
        internal abstract void UpdateBounds();

        /// <summary>
        /// Resizes the items of the hierarchy automatically.
        /// </summary>
        /// <param name="autoResizeMode">The auto resize mode.</param>
        public abstract void AutoResize(AutoResizeMode autoResizeMode);

        /// <summary>
        /// Prepares the hierarchy for rendering.
        /// </summary>
        internal abstract void PreRender();

        #endregion

        #region Protected methods

        /// <summary>
        /// Starts PreRender: applies the filters, rebuilds the visible leaf items and forgets the
        /// items shown in the last layout.
        /// </summary>
        /// <returns>The visible leaf items, or null while pre-rendering is suppressed.</returns>
        protected List<HierarchyItem> StartPreRender()
        {
            if (this.PreRenderSuppressed)
            {
                return null;
            }
            if (this.ColumnsCountRequresUpdate)
            {
                this.UpdateColumnsCount();
            }
            this.ApplyFilters();
            this.UpdateVisibleLeaves();

            foreach (HierarchyItem item in this.displayedItems)
            {
                item.displayed = false;
            }
            this.displayedItems.Clear();
            List<HierarchyItem> leaves = null;
            this.GetVisibleLeafLevelItems(ref leaves);
            return leaves;
        }

        /// <summary>
        /// Starts RenderHierarchyContent: lays the items out if needed, places the items canvas
        /// and clips it to the part of the headers in the grid's view, and starts the rendering.
        /// </summary>
        /// <returns>The size of the part of the headers in the grid's view.</returns>
        protected Size StartRenderHierarchyContent()
        {
            if (this.PreRenderRequired)
            {
                this.PreRender();
            }
            Canvas canvas = this.ItemsCanvas;
            double viewWidth = Math.Max(0, Math.Min(this.Width, this.gridControl.GetWidth() - this.X));
            double viewHeight = Math.Max(0, Math.Min(this.Height, this.gridControl.GetHeight() - this.Y));
            canvas.SetValue(Canvas.LeftProperty, this.X);
            canvas.SetValue(Canvas.TopProperty, this.Y);
            canvas.Width = viewWidth;
            canvas.Height = viewHeight;
            RectangleGeometry clip = new RectangleGeometry();
            clip.Rect = new Rect(0, 0, viewWidth + 1, viewHeight + 1);
            canvas.Clip = clip;

            this.RenderingManager.RenderStart();
            return new Size(viewWidth, viewHeight);
        }

        /// <summary>
        /// Starts AutoResize: lays the items out if needed.
        /// </summary>
        /// <returns>False when the hierarchy belongs to no grid, so nothing is resized.</returns>
        protected bool StartAutoResize()
        {
            if (this.gridControl == null)
            {
                return false;
            }
            if (this.PreRenderRequired)
            {
                this.PreRender();
            }
            return true;
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the canvas where items are drawn on.
        /// </summary>
        internal Canvas ItemsCanvas
        {
            get { return itemsCanvas; }
        }

        /// <summary>
        /// Gets the rendering manager responsible for rendering the item.
        /// </summary>
        internal RenderingManager<HierarchyItem> RenderingManager
        {
            get { return renderingManager; }
        }

        /// <summary>
        /// Represents the viewport that produces scrolling.
        /// </summary>
        internal Rect ViewPort
        {
            get { return viewPort; }
            set { viewPort = value; }
        }
        
        /// <summary>
		/// Maximum visible depth for items. Used in optimal scrolling.
		/// </summary>
		internal int MaxVisibleLevelDepth
		{
			get
			{
				// -1 marks the cached depth as stale; PreRenderRequired resets it, and the next
				// read rescans the visible leaves.
				if (maxVisibleLevelDepth == -1) 
				{
					List<HierarchyItem> items = null;
					GetVisibleLeafLevelItems(ref items);
					maxVisibleLevelDepth = 0;
					foreach (HierarchyItem item in items)
					{
						if (item.itemLevel > maxVisibleLevelDepth) maxVisibleLevelDepth = item.itemLevel;
					}
				}
				return maxVisibleLevelDepth;
			}
		}

        /// <summary>
        /// Represents the offset for the scroller in the pixel domain. For RowsHierarchy it is value of the vertical scrollbar  
        /// of the SpreadSheet. 
        /// </summary>
        internal Point ScrollOffset = new Point(0.0, 0.0);
		
        /// <summary>
        /// pre-render status.
        /// </summary>
		internal bool PreRenderRequired
		{
			get { return isPreRenderRequired; }
			set
			{
				isPreRenderRequired = value;
				// Any change that needs a new pre-render can alter which leaves are visible, so
				// the cached depth is dropped with it.
				if(value) 
					maxVisibleLevelDepth = -1;
			}
		}

        /// <summary>
        /// Suppress pre-render.
        /// </summary>
        internal bool PreRenderSuppressed { get; set; }
        
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the width of the headers: for the columns the sum of the widths of the visible
        /// leaf items; for the rows the sum of the widths of the shown levels, or the width of the
        /// first level in the compact style.
        /// </summary>
        public double Width
        {
            get { return this.bounds.Width; }
        }

        /// <summary>
        /// Gets the height of the headers: for the columns the sum of the heights of the shown
        /// levels; for the rows the sum of the heights of the visible leaf items.
        /// </summary>
        public double Height
        {
            get { return this.bounds.Height; }
        }

        /// <summary>
		/// Determines whether the items in the hierarchy are fixed.
		/// </summary>
        internal bool Fixed
        {
            get
            {
                if (gridControl != null)
                {
                    // The hierarchy also counts as fixed when the other hierarchy has fixed items
                    // or fixed summary items, since those pin this one's position.
                    Hierarchy hierarchy = IsColumnsHierarchy ? gridControl.RowsHierarchy : gridControl.ColumnsHierarchy;
                    return isFixed || hierarchy.SummaryItems.FixedItemsCount > 0 || hierarchy.Items.FixedItemsCount > 0;
                }
                else return isFixed;
            }
            set
            {
                isFixed = value;
                PreRenderRequired = true;
            }
        }

        /// <summary>
        /// Gets or sets the HierarchyItem's data template.
        /// </summary>
        public DataTemplate HierarchyItemDataTemplate
        {
            get
            {
                return this.GetValue(HierarchyItemDataTemplateProperty) as DataTemplate;
            }
            set
            {
                this.SetValue(HierarchyItemDataTemplateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the HierarchyItem default style.
        /// </summary>
        public Style HierarchyItemDefaultStyle
        {
            get
            {
                return this.GetValue(HierarchyItemDefaultStyleProperty) as Style;
            }
            set
            {
                this.SetValue(HierarchyItemDefaultStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets a collection containing the filters applied.
        /// </summary>
        public ObservableCollection<HierarchyItemFilter> Filters
        {
            get
            {
                return this.listFilters;
            }
        }

        /// <summary>
        /// Marks the items as not filtered in sync when the filters change.
        /// </summary>
        private void listFilters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Filtering is only marked stale here; ApplyFilters reapplies it lazily for every
            // item.
            Items.isFiltered = true;
            Items.isFilteringInSync = false;
            SummaryItems.isFilteringInSync = false;
            PreRenderRequired = true;
        }

        /// <summary>
        /// Applies the filters on the specified item and its child items.
        /// </summary>
        /// <param name="item">The item to filter.</param>
        /// <returns>True if the item is filtered, false otherwise.</returns>
        private bool ApplyFiltersOnItem(HierarchyItem item)
        {
            // Total items are never filtered, so totals stay visible whatever the filters say.
            if (item.IsTotal)
            {
                item.Filtered = false;
                return false;
            }
            item.Filtered = false;
            // Row items that are grouping levels, with grouping enabled, are not tested directly;
            // they become filtered only when all their children are.
            if (!item.IsRowsHierarchyItem || item.Depth >= gridControl.GroupingColumns.Count || !gridControl.GroupingEnabled)
            {
                foreach (HierarchyItemFilter itemFilter in listFilters)
                {
                    // A filter must point at an item of the other hierarchy, because the cell
                    // value is read at the crossing of the filter item and the tested item.
                    if (itemFilter.Item.IsColumnsHierarchyItem == item.IsColumnsHierarchyItem)
                    {
                        throw new InvalidOperationException("Filters cannot be applied on items from the same hierarchy");
                    }
                    if (itemFilter.Item.IsColumnsHierarchyItem == IsColumnsHierarchy)
                    {
                        throw new InvalidOperationException("Filters cannot be applied on items from the same hierarchy");
                    }
                    object value = item.IsColumnsHierarchyItem ?
                        gridControl.CellsArea.GetCellValue(itemFilter.Item, item) :
                        gridControl.CellsArea.GetCellValue(item, itemFilter.Item);
                    // The first filter that rejects the value stops the loop, so filters combine
                    // with AND.
                    item.Filtered = !itemFilter.Filter.Evaluate(value);
                    if (item.Filtered) break;
                }
            }
            if (!item.Filtered || item.Items.Count + item.SummaryItems.Count > 0)
            {
                foreach (HierarchyItem child in item.Items)
                {
                    ApplyFiltersOnItem(child);
                }
                foreach (HierarchyItem child in item.SummaryItems)
                {
                    ApplyFiltersOnItem(child);
                }
                int childCount = item.Items.Count + item.SummaryItems.Count;
                // A parent with children is filtered only when every child is; a leaf keeps its
                // own filter result. For 3 children with 3 filtered the parent is hidden, with 2
                // filtered it stays.
                item.Filtered = childCount != 0 && item.FilteredChildItemsCount == childCount;
            }
            return item.Filtered;
        }

        /// <summary>
        /// Applies the filters on the items which are not filtered in sync.
        /// </summary>
        protected void ApplyFilters()
        {
            bool changed = false;
            if (!Items.isFilteringInSync)
            {
                foreach (HierarchyItem item in Items)
                {
                    ApplyFiltersOnItem(item);
                }
                Items.isFilteringInSync = true;
                changed = true;
            }
            if (!SummaryItems.isFilteringInSync)
            {
                foreach (HierarchyItem item in SummaryItems)
                {
                    ApplyFiltersOnItem(item);
                }
                SummaryItems.isFilteringInSync = true;
                changed = true;
            }
            // The leaf cache is rebuilt only when some collection was actually refiltered.
            if (changed)
            {
                UpdateVisibleLeaves();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the hierarchy is visible.
        /// </summary>
        [DefaultValue(true)]
        public bool Visible
        {
            get { return isVisible; }
            set 
            {
                isVisible = value;
                if (gridControl != null)
                {
                    gridControl.PositionsRecompute();
                    gridControl.SynchronizeScrollBars();
                    gridControl.RefreshInternal();
                }
                itemsCanvas.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed; 
            }
        }
        
        /// <summary>
        /// Gets the items in the hierarchy.
        /// </summary>
        public HierarchyItemsCollection Items
        {
            get { return this.hierarchyItems; }
        }

        /// <summary>
        /// Gets the summary items in the hierarchy.
        /// </summary>
        public HierarchyItemsCollection SummaryItems
        {
            get { return this.hierarchySummaryItems; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show expand collapse buttons.
        /// </summary>
        public bool ShowExpandCollapseButtons
        {
            get { return showExpandCollapseButtons; }
            set { showExpandCollapseButtons = value; }
        }

        /// <summary>
        /// Gets the depth level of hierarchy items.
        /// </summary>
        public int HierarchyDepth
        {
            get
            {
				int max = 0;
				int i;
				foreach (HierarchyItem item in hierarchyItems)
				{
					i = item.ChildItemsDepth;
					if (i > max)
						max = i;
				}
				foreach (HierarchyItem item in hierarchySummaryItems)
				{
					i = item.ChildItemsDepth;
					if (i > max)
						max = i;
				}

				return max;
            }
        }               

        /// <summary>
        /// Searches for an item by its unique id. If there is not item with the specified id null is returned.
        /// </summary>
        /// <param name="id">The unique id.</param>
        /// <returns></returns>
        public HierarchyItem GetItemByUniqueID(string id)
        {
            if (id == null || id == "") return null;
            // The id lists indexes from the innermost item outward, separated by '$'; the last
            // part indexes the top-level Items. For "2$0$1" the path is Items[1], then its
            // Items[0]; the first part is never read because the loop stops at i > 0.
            string[] ids = id.Split('$');
            if (ids.Length == 0) return null;
            int i = ids.Length - 1;
            // int.Parse throws on a part that is not a number, and an out-of-range index fails in
            // the collection indexer rather than returning null.
            HierarchyItem item = this.Items[int.Parse(ids[i--])];
            while (item != null && i > 0)
            {
                item = item.Items[int.Parse(ids[i--])];
            }
            return item;
        }
		
        /// <summary>
		/// Binary search in an items array.
		/// </summary>
		/// <param name="array">Items array for search.</param>
		/// <param name="pt">Search point.</param>
		/// <returns>The item found or null if nothing found.</returns>
		internal int BinSearchItems(List<HierarchyItem> array, Point pt) {
			return BinSearchItems(array, pt, 0, array.Count);
		}

		/// <summary>
		/// Internal helper function to BinSearchRow.
		/// </summary>
		private int BinSearchItems(List<HierarchyItem> array, Point pt, int arrStart, int arrEnd) 
		{
			int nMid,
				nStart = arrStart,
				nEnd = arrEnd;
			// An empty range returns -1 before array[0] is read, so an empty list never throws
			// here.
			if (nEnd == nStart) return -1;
			// All items in one leaf list come from the same hierarchy, so the first item decides
			// whether X or Y is compared.
			bool columnItems = array[0].IsColumnsHierarchyItem;
			// binary search
			while (nStart < nEnd) 
			{
				// Each item owns the span from its own start to the next item's start, so gaps
				// left by hidden children still map to the item before them. For starts 0, 50 and
				// 120 with a point at 60, the middle item (50) is found because the next start 120
				// is not below 60.
				nMid = (nStart + nEnd) / 2;
				HierarchyItem item = (HierarchyItem) array[nMid];
				if (columnItems) 
				{
					if (item.position.X > pt.X)
						nEnd = nMid;
					else if (((nMid+1) < nEnd ? ((HierarchyItem)array[nMid+1]).position.X : item.position.X + item.Width) < pt.X)
						nStart = nMid + 1;
					else
						return nMid;
				}
				else 
				{
					if (item.position.Y > pt.Y)
						nEnd = nMid;
					else if (((nMid+1) < nEnd ? ((HierarchyItem)array[nMid+1]).position.Y : item.position.Y + item.TotalHeight) < pt.Y)
						nStart = nMid + 1;
					else
						return nMid;
				}
			}
			return -1;
		}

        /// <summary>
        /// Retrievies the item that the specifed point in to.
        /// </summary>
        /// <param name="point">The point location.</param>
        /// <param name="itemIndex">The index of the item.</param>
        /// <returns></returns>
        internal HierarchyItem PointToLeafItem(Point point, ref int itemIndex)
        {
            if (PreRenderRequired)
            {
                PreRender();
            }
            Point leafPoint = point;
            // Translates the grid point into hierarchy content coordinates by removing the
            // hierarchy origin and the scroll viewport offset.
            leafPoint.X += -this.X - this.viewPort.X;
            leafPoint.Y += -this.Y - this.viewPort.Y;
            List<HierarchyItem> items = null;
            GetVisibleLeafLevelItems(ref items);
            itemIndex = -1;
            leafPoint = this.FixedItemPoint(items, leafPoint);
            int index = BinSearchItems(items, leafPoint);
            if (index == -1) return null;  
            if (index < 0) return null;
            if (index >= items.Count) return null;
            itemIndex = index;
            return (HierarchyItem)items[index];
        }

        /// <summary>
        /// A fixed item stays in place while the others scroll, so a point on it is not scrolled:
        /// gives the unscrolled point where it falls on a fixed item, else the point itself.
        /// </summary>
        /// <param name="items">The visible leaf items.</param>
        /// <param name="leafPoint">The point in scrolled hierarchy content coordinates.</param>
        private Point FixedItemPoint(List<HierarchyItem> items, Point leafPoint)
        {
            Point fixedPoint = this.IsColumnsHierarchy ? new Point(leafPoint.X + this.viewPort.X, leafPoint.Y) : new Point(leafPoint.X, leafPoint.Y + this.viewPort.Y);
            int fixedIndex = BinSearchItems(items, fixedPoint);
            return fixedIndex != -1 && items[fixedIndex].IsPinned ? fixedPoint : leafPoint;
        }

        /// <summary>
        /// Tests whether the specified point in located in the hierarchy.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public HierarchyItem HitTest(Point point)
        {
            if (PreRenderRequired)
            {
                PreRender();
            }
            Rect b = this.bounds;
            b.X = this.X;
            b.Y = this.Y;
            // Points outside the hierarchy bounds, or any point while it is hidden, hit nothing.
            if (!b.Contains(point) || !Visible)
            {
                return null;
            }

            Point leafPoint = point;
            leafPoint.X += -this.X - this.viewPort.X;
            leafPoint.Y += -this.Y - this.viewPort.Y;
            List<HierarchyItem> items = null;
            GetVisibleLeafLevelItems(ref items);
            leafPoint = this.FixedItemPoint(items, leafPoint);
            int index = BinSearchItems(items, leafPoint);
            if (index == -1) return null;            
            HierarchyItem item = (HierarchyItem)items[index];
            // The leaf under the point is tried first; if it rejects the point, ancestors are
            // tried upward, so header cells of parent items can be hit too.
            HierarchyItem result = item.HitTest(leafPoint, false);
            if (result != null) return result;
            while (item != null)
            {
                item = item.ParentItem;
                if (item != null)
                {
                    result = item.HitTest(leafPoint, false);
                    if (result != null) return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Represents the top-left position of the hierarchy. 
        /// </summary>
        public double X
        {
            get
            {
                // A fixed rows hierarchy is pinned at X 0 and a fixed columns hierarchy at Y 0,
                // regardless of the stored bounds.
                if (!IsColumnsHierarchy && this.Fixed) return 0;                
                return bounds.X;
            }
            internal set
            {
                this.bounds = new Rect(value, this.bounds.Y, this.bounds.Width, this.bounds.Height);
            }
        }

        /// <summary>
        /// Gets the next item according to the order in the hierarchy.
        /// </summary>
        /// <param name="item">The item that the next is searched for.</param>
        /// <returns></returns>
        public HierarchyItem GetNextItem(HierarchyItem item)
        {
            if (this is ColumnsHierarchy)
            {
                // Probes one pixel past the item's far edge, including its children, so the hit is
                // the neighbouring item; null when nothing is there.
                return this.HitTest(new Point(item.X + item.WidthWithChildren + 1, item.Y + 1));
            }
            else
            {
                return this.HitTest(new Point(item.X + 1, item.Y + item.HeightWithChildren + 1));
            }
        }

        /// <summary>
        /// Gets the previous item according to the order in the hierarchy.
        /// </summary>
        /// <param name="item">The item that the previous is searched for.</param>
        /// <returns></returns>
        public HierarchyItem GetPreviousItem(HierarchyItem item)
        {
            if (this is ColumnsHierarchy)
            {
                return this.HitTest(new Point(item.X - 1, item.Y + 1));
            }
            else return this.HitTest(new Point(item.X + 1, item.Y - 1));
        }

        /// <summary>
        /// Represents the top-left position of the hierarchy. 
        /// </summary>
        public double Y
        {
            get 
            {
                if (IsColumnsHierarchy && this.Fixed) return 0;
                return bounds.Y; 
            }
            internal set
            {
                this.bounds = new Rect(this.bounds.X, value, this.bounds.Width, this.bounds.Height);
            }
        }

        /// <summary>
        /// Gets the total amount of items in the hierarchy.
        /// </summary>
        public int TotalItemsCount
        {
            get
            {
                int count = 0; 
                int i;
                for (i = 0; i < this.hierarchyItems.Count; i++)
                {
                    count += this.hierarchyItems[i].TotalItemsCount;
                }
                for (i = 0; i < this.hierarchySummaryItems.Count; i++)
                {
                    count += this.hierarchySummaryItems[i].TotalItemsCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Expands all items in the hierarchy.
        /// </summary>
        public void ExpandAllItems()
        {
            foreach (HierarchyItem item in this.hierarchyItems)
            {
                if (item.ExpandCollapseEnabled)
                    item.ExpandInternal(true, false, true);
            }
            foreach (HierarchyItem item in this.hierarchySummaryItems)
            {
                if (item.ExpandCollapseEnabled)
                    item.ExpandInternal(true, false, true);
            }
            // The leaf cache must be rebuilt after the expand state changes, before the grid
            // refreshes. gridControl must be set here.
            UpdateVisibleLeaves();
            PreRenderRequired = true;
            gridControl.RefreshInternal();
        }

        /// <summary>
        /// Collapses all items in the hierarchy.
        /// </summary>
        public void CollapseAllItems()
        {
            foreach (HierarchyItem item in this.hierarchyItems)
            {
                if (item.ExpandCollapseEnabled)
                    item.ExpandInternal(false, false, true);
            }
            foreach (HierarchyItem item in this.hierarchySummaryItems)
            {
                if (item.ExpandCollapseEnabled)
                    item.ExpandInternal(false, false, true);
            }
            UpdateVisibleLeaves();
            PreRenderRequired = true;
            gridControl.RefreshInternal();
        }

        /// <summary>
        /// Represents the graphic context of the hierarchy.
        /// </summary>
        internal Canvas Graphics
        {
            get
            {
                return this.graphicsContext;
            }
            set
            {
                this.graphicsContext = value;
            }
        }
        
		/// <summary>
        /// Adds column to the hierarchy.
        /// </summary>
        /// <param name="nWidth">Width of the column to add.</param>
        /// <returns>Resulting column index.</returns>
        internal int AddColumn(double nWidth)
        {
            // Widths below the item minimum are raised to it, so no column is ever narrower than
            // HierarchyItem.MinimumWidth.
            if (nWidth < HierarchyItem.MinimumWidth) nWidth = HierarchyItem.MinimumWidth;
            this.columnWidths.Add(nWidth);          
            return this.columnWidths.Count - 1;            
        }

        /// <summary>
        /// Deletes column from the hierarchy.
        /// </summary>
        /// <param name="nIndex">Index of the column to delete.</param>
        internal void DeleteColumn(int nIndex)
        {
            this.columnWidths.RemoveAt(nIndex);
            PreRenderRequired = true;            
        }

        /// <summary>
        /// Sets the width of a column.
        /// </summary>
        /// <param name="columnIndex">The index of the column to set.</param>
        /// <param name="width">The desired width.</param>
        public virtual bool SetColumnWidth(int columnIndex, double width)
        {
            if (columnIndex >= columnWidths.Count)
            {
                // Writing past the end first grows the column list, capped at 1024 entries; beyond
                // that cap the width is silently dropped but true is still returned.
                UpdateColumnsCount(columnIndex + 1);
            }
            if (width < HierarchyItem.MinimumWidth) width = HierarchyItem.MinimumWidth;
            if (columnIndex < this.columnWidths.Count) { this.columnWidths[columnIndex] = width; }
            PreRenderRequired = true;
            return true;
        }

        /// <summary>
        /// Gets the width of a column at the specified index.
        /// </summary>
        /// <param name="columnIndex">The index of the column to return.</param>
        /// <returns>Column width.</returns>
        public virtual double GetColumnWidth(int columnIndex)
        {
            // An index past the known columns reports width 0 instead of throwing.
            if (columnIndex >= this.columnWidths.Count) return 0;
            return (double)this.columnWidths[columnIndex];
        }

        /// <summary>
        /// Removes all the rows from the hierarchy.
        /// </summary>
        internal void DeleteAllRows()
        {
            this.rowHeights.Clear();
            PreRenderRequired = true;
        }

		/// <summary>
		/// Deletes all the columns from the hierarchy.
		/// </summary>
		internal void DeleteAllColumns()
		{
            this.columnWidths.Clear();
            PreRenderRequired = true;
		}

		/// <summary>
		/// Resets the hierarchy. 
		/// </summary>
		internal virtual void Reset()
		{
			hierarchyItems.Clear();
            hierarchySummaryItems.Clear();
            // With SuspendWidthsReset set, user widths and heights survive a reset of the items.
            if (!this.SuspendWidthsReset)
            {
                this.columnWidths.Clear();
                this.rowHeights.Clear();
            }			
		}

		/// <summary>
		/// Gets a collection containing a reference to all the children and all children of the children.
		/// </summary>
		/// <returns></returns>
		public List<HierarchyItem> GetChildItemsRecursive()
		{
			List<HierarchyItem> list = new List<HierarchyItem>();
			GetChildItems(ref list);
			return list;
		}

        /// <summary>
        /// Gets all child items in the specified list.
        /// </summary>
        /// <param name="list">The list in which the items are added.</param>
        private void GetChildItems(ref List<HierarchyItem> list)
        {
            foreach (HierarchyItem item in this.Items)
            {
                list.Add(item);
                item.GetChildItems(ref list);
            }
            foreach (HierarchyItem item in this.SummaryItems)
            {
                list.Add(item);
                item.GetChildItems(ref list);
            }
        }

		/// <summary>
        /// Retrieves all visible leaf items.
        /// </summary>
        /// <param name="list">Target list to put to the result.</param>
        /// <param name="item">The item from which to get visible leaves.</param>
        /// <param name="isTreeStyle">Data mode for rows hierarchy.</param>
        /// <returns></returns>
		internal bool GetVisibleLeaves(ref List<HierarchyItem> list, HierarchyItem item, bool isTreeStyle)
		{
			// Hidden or filtered items add nothing, including their whole subtree.
			if (item.Hidden || item.Filtered) return true;
			if (item.RenderedItems.Count == 0 && item.RenderedSummaryItems.Count == 0)
			{
				list.Add(item);				
				return true;
			}
			// In compact rows style a parent appears in the leaf list as its own line before its
			// children.
			if(isTreeStyle)
                list.Add(item);
			if (item.Expanded)
			{
                foreach (HierarchyItem i in item.RenderedItems)
                {
                    if (!i.Hidden && !i.Filtered)
                    {
                        // A child recurses only when it is expanded or has visible summary items;
                        // otherwise it is listed as a leaf itself.
                        if ((item.RenderedItems.Count > 0 && i.Expanded) || i.HasVisibleSummaryItems)
                        {
                            this.GetVisibleLeaves(ref list, i, isTreeStyle);
                        }
                        else
                        {
                            list.Add(i);
                        }
                    }
                }
                
                foreach (HierarchyItem sitem in item.RenderedSummaryItems)
                {
                    if (!sitem.Hidden && !sitem.Filtered)
                    {
                        list.Add(sitem);
                    }
                }
			}
			else
            {
                // A collapsed item still shows its visible summary items, so totals stay on screen
                // when the group is closed.
                foreach (HierarchyItem sitem in item.RenderedSummaryItems)
                {
                    if (!sitem.Hidden && !sitem.Filtered)
                    {
                        list.Add(sitem);
                    }
                }
            }
			return true;			
		}

        /// <summary>
        /// Gets all visible leaves of the hierarchy.
        /// </summary>
        /// <param name="pv">Contains the items on function return.</param>
        internal void GetVisibleLeafLevelItems(ref List<HierarchyItem> pv)
        {
			// An empty cache is rebuilt on demand. A hierarchy with no visible items rebuilds on
			// every call; the returned list is the shared cache, not a copy.
			if (visibleLeafItems.Count == 0)
			{
				UpdateVisibleLeaves();
			}
			pv = visibleLeafItems;
        }
       
        /// <summary>
        /// Gets the items, that are curently stored in the hierarchy.
        /// </summary>
        /// <value>The rendered items.</value>
        internal List<HierarchyItem> RenderedItems
        {
            get
            {
                return this.hierarchyItems.ItemsRendered;
            }
        }

        /// <summary>
        /// Gets the rendered summary items, that are curently stored in the hierarchy.
        /// </summary>
        /// <value>The rendered items.</value>
        internal List<HierarchyItem> RenderedSummaryItems
        {
            get
            {
                return this.hierarchySummaryItems.ItemsRendered;
            }
        }

		/// <summary>
		/// Updates the visible leaves cache.
		/// </summary>
		internal void UpdateVisibleLeaves()
		{
			visibleLeafItems.Clear();
            // With no rendered items the cache stays empty and column indexes are left untouched.
            if (RenderedItems.Count + RenderedSummaryItems.Count == 0) return;
            bool isTreeStyle = !IsColumnsHierarchy ? ((RowsHierarchy)this).CompactStyleRenderingEnabled : false;
			
			for (int i = 0; i < RenderedItems.Count; i++)
			{
                HierarchyItem item = (HierarchyItem)RenderedItems[i];
				if (!item.Hidden && !item.Filtered)
				{
					if (item.Expanded || item.HasVisibleSummaryItems)
					{
						GetVisibleLeaves(ref visibleLeafItems, item, isTreeStyle);
					}
					else
					{
						visibleLeafItems.Add(item);
					}
				}
			}
            for (int i = 0; i < RenderedSummaryItems.Count; i++)
            {
                HierarchyItem item = (HierarchyItem)RenderedSummaryItems[i];
                if (!item.Hidden && !item.Filtered)
                {
                    if (item.Expanded || item.HasVisibleSummaryItems)
                    {
                        GetVisibleLeaves(ref visibleLeafItems, item, isTreeStyle);
                    }
                    else
                    {
                        visibleLeafItems.Add(item);
                    }
                }
            }
			// Levels are reassigned after each rebuild so itemLevel stays consistent with the tree
			// for MaxVisibleLevelDepth.
			this.UpdateColumnsIndexes();
		}
       
        /// <summary>
        /// This is helper method that is used to set the level and the column information of the item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="depth"></param>
        internal void SetItemLevelAndColumn(HierarchyItem item, int depth)
        {            
            item.column = depth;
            item.itemLevel = depth;
            foreach (HierarchyItem i in item.Items)
            {
                this.SetItemLevelAndColumn(i, depth + 1);
            }

            foreach (HierarchyItem i in item.SummaryItems)
            {
                this.SetItemLevelAndColumn(i, depth + 1);
            }
        }

		/// <summary>
		/// Updates the columns indexes and the count of all hierarchy items.
		/// </summary>
		internal virtual void UpdateColumnsIndexes()
		{
			foreach (HierarchyItem item in Items)
			{
				SetItemLevelAndColumn(item, 0);
			}
            foreach (HierarchyItem item in SummaryItems)
            {
                SetItemLevelAndColumn(item, 0);
            }            
		}

        /// <summary>
        /// Called when the column count may be changed, normally when the TotalItemsCount have changed.
        /// </summary>
        internal void UpdateColumnsCount()
        {
            UpdateColumnsCount(0);
        }

        /// <summary>
        /// Called when the column count may be changed, normally when the TotalItemsCount have changed.
        /// </summary>
        internal void UpdateColumnsCount(int desiredCount)
        {
            int currentCount = this.ColumnsCount;
            int totalItemsCount = this.TotalItemsCount;
            // The requested count is capped at 1024 columns.
            if (desiredCount > 1024)
            {
                desiredCount = 1024;                
            }

            if (this.IsColumnsHierarchy)
            {
                // The columns hierarchy needs one width per item; the rows hierarchy needs one per
                // depth level.
                totalItemsCount = Math.Max(desiredCount, this.TotalItemsCount);
            }
            else totalItemsCount = Math.Max(desiredCount, this.HierarchyDepth);
            for (int i = currentCount; i < totalItemsCount; i++)
            {
                AddColumn(HierarchyItem.DefaultColumnWidth);
            }
            ColumnsCountRequresUpdate = false;
        }

        /// <summary>
        /// Represents the grid to which the hierarchy is assigned.
        /// </summary>
        public DataGrid GridControl
        {
            get
            {
                if (gridControl == null) return null;
                return gridControl;
            }
        }

        /// <summary>
        /// Selects the specified item.
        /// </summary>
        /// <param name="item">The item that is selected.</param>
        public void SelectItem(HierarchyItem item)
        {
            if (item == null) return;
            if (item.IsColumnsHierarchyItem != this.IsColumnsHierarchy) { return; }
            // Grouping columns cannot be selected.
            if(this.IsColumnsHierarchy && ((ColumnsHierarchy)this).IsGroupingColumn(item)) return;
            item.ItemProperties.SetPropertyValue("IsSelected", item, true);
            // In compact rows style selection stays on the item itself and does not spread to
            // children.
            if (!IsColumnsHierarchy && ((RowsHierarchy)item.Hierarchy).CompactStyleRenderingEnabled)
            {
                return;
            }
            foreach (HierarchyItem itm in item.Items) { SelectItem(itm); }
            foreach (HierarchyItem itm in item.SummaryItems) { SelectItem(itm); }            
        }

        /// <summary>
        /// Unselects the specified item.
        /// </summary>
        /// <param name="item">The item that is unselected.</param>
        public void UnSelectItem(HierarchyItem item)
        {
            if (item == null) return;
            if (item.IsColumnsHierarchyItem != this.IsColumnsHierarchy) { return; }
            item.ItemProperties.SetPropertyValue("IsSelected", item, null);
            if (!this.IsColumnsHierarchy && ((RowsHierarchy)item.Hierarchy).CompactStyleRenderingEnabled) { return; }
            foreach (HierarchyItem itm in item.Items) { UnSelectItem(itm); }
            foreach (HierarchyItem itm in item.SummaryItems) { UnSelectItem(itm); }
        }

        /// <summary>
        /// Applies selection to parent items, if all children items are selected.
        /// </summary>
        /// <param name="item">The item which selection status should be applied to its parent.</param>
        private void ApplySelectionToParentItem(HierarchyItem item)
        {
            HierarchyItem parent = item.ParentItem;
            if (parent == null) return;
            Hierarchy thishierarchy = item.Hierarchy;
            bool allChildredSelected = true;
            // Children of a collapsed parent are not checked; only its summary items decide.
            // Hidden children never block parent selection.
            if (parent.Expanded)
            {
                foreach (HierarchyItem itm in parent.Items)
                {
                    if (!thishierarchy.IsItemSelected(itm) && !itm.Hidden)
                    {
                        allChildredSelected = false;
                        break;
                    }
                }
            }
            if (allChildredSelected)
            {
                foreach (HierarchyItem itm in parent.SummaryItems)
                {
                    if (!thishierarchy.IsItemSelected(itm) && !itm.Hidden)
                    {
                        allChildredSelected = false;
                        break;
                    }
                }
            }
            if (allChildredSelected)
            {
                if (!thishierarchy.IsItemSelected(parent)) parent.Selected = true;
                // Selection spreads upward level by level while every level is fully selected.
                this.ApplySelectionToParentItem(parent);
            }
        }

		/// <summary>
		/// Applies the selection to all parent items.
		/// </summary>
        internal void ApplySelectionToParentItems()
        {
            HierarchyItem[] selectedItems = this.SelectedItems;
            foreach (HierarchyItem item in selectedItems)
            {
                this.ApplySelectionToParentItem(item);
            }
        }
        
		/// <summary>
        /// Gets a value indicating wheter the specified item is selected.
        /// </summary>
        /// <param name="item">Item to check selection status.</param>
        /// <returns>True if the item is selected, false otherwise.</returns>
        public bool IsItemSelected(HierarchyItem item)
        {
            if (item == null) return false;
            return item.Selected;
        }       

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        public HierarchyItem[] SelectedItems
        {
            get
            {
                Dictionary<HierarchyItem, object> hash = ItemProperties.GetPropertyTable("IsSelected");
                // No selection table yet means no item was ever selected, so an empty array is
                // returned.
                if (hash == null) return new HierarchyItem[0];
                HierarchyItem[] ret = new HierarchyItem[hash.Count];
                Dictionary<HierarchyItem, object>.Enumerator enmr = hash.GetEnumerator();
                int i = 0;
                while (enmr.MoveNext()) { ret[i++] = enmr.Current.Key; }
                return ret;
            }
        }

        /// <summary>
        /// Gets the hidden items in the hierarchy.
        /// </summary>
        public HierarchyItem[] HiddenItems
        {
            get
            {
                List<HierarchyItem> ret = new List<HierarchyItem>();
                foreach (HierarchyItem item in this.Items)
                {
                    item.GetHiddenItems(ref ret);
                }
                foreach (HierarchyItem item in this.SummaryItems)
                {
                    item.GetHiddenItems(ref ret);
                }
                return ret.ToArray();
            }
        }

        /// <summary>
        /// Clears the selection.
        /// </summary>
        public void ClearSelection()
        {
            Dictionary<HierarchyItem, object> hash = ItemProperties.GetPropertyTable("IsSelected");
            if (hash != null) hash.Clear();
        }        

        /// <summary>
        /// Gets the count of the columns for the current hierarchy. 
        /// </summary>
        internal int ColumnsCount
        {
            get
            {
                return this.columnWidths.Count;
            }
        }

        /// <summary>
        /// Shows all hidden items.
        /// </summary>
        public void ShowHiddenItems()
        {
            HierarchyItem[] items = this.HiddenItems;
            foreach (HierarchyItem item in items)
            {
                item.SetHidden(false, false);
            }
            PreRenderRequired = true;
        }

        /// <summary>
        /// Gets a value indicating whether the item passed is a summary item.
        /// </summary>
        /// <param name="item">Is the item a summary item</param>
        /// <returns>True if the item is of type summary, false otherwise.</returns>
        public bool IsSummaryItem(HierarchyItem item)
        {
            foreach (HierarchyItem sitem in this.hierarchySummaryItems)
            {
                if (item == sitem)
                {
                    return true;
                }
            }
            return false;
        }
		
        /// <summary>
        /// Gets a value indicating whether the ResizeButton is enabled.
        /// </summary>
        public virtual bool AllowResize
        {
            get { return allowResize; }
            set { allowResize = value; }
        }

        /// <summary>
        /// A recursive function to remove the totals on each level.
        /// </summary>
        /// <param name="collection">The items collection.</param>
        private void ClearTotals(HierarchyItemsCollection collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i].IsTotal)
                {
                    // Index stepped back after removal so the item that moved into this slot is
                    // not skipped.
                    collection.RemoveAt(i);
                    i--;
                }
                else
                {
                    ClearTotals(collection[i].Items);
                }
            }
        }

        /// <summary>
        /// Used to add a total for the specified collection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        internal void AddTotals(HierarchyItemsCollection collection, Dictionary<HierarchyItem, List<HierarchyItem>> hashTotals)
        {
            // Old totals are removed first, so repeated calls do not add duplicate totals.
            ClearTotals(collection);
            if (collection.Count == 0) return;
            List<HierarchyItem> itemChildren = new List<HierarchyItem>();
            System.Collections.IEnumerator enmr = collection.GetEnumerator();
            while (enmr.MoveNext())
            {
                HierarchyItem item = (HierarchyItem)enmr.Current;
                if (item.Items.Count > 0)
                {
                    AddTotals(item.Items, hashTotals);
                }
                itemChildren.Add(item);
            }
            {
                // One total is appended per level after its siblings; hashTotals maps it to the
                // items it sums and throws if the same total is added twice.
                HierarchyItem item = (HierarchyItem)collection.Add("Total");
                hashTotals.Add(item, itemChildren);
                item.IsTotal = true;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether drag and drop operations are allowed on the hierarchy.
        /// </summary>
        public bool AllowDragDrop
        {
            get { return allowDragDrop; }
            set { allowDragDrop = value; }
        }

        bool allowDragDrop = false;

        internal PropertyBagEx<HierarchyItem> ItemProperties
        {
            get { return itemProperties; }
        }

        PropertyBagEx<HierarchyItem> itemProperties = new PropertyBagEx<HierarchyItem>();

        /// <summary>
        /// Sorts the items.
        /// </summary>
        public void SortByLabel()
        {
            SortByLabel(true);
        }

        /// <summary>
        /// Sorts the items.
        /// </summary>
        /// <param name="sortInDescendingOrder">Indicates whether te desc  order should be used.</param>
        public void SortByLabel(bool sortInDescendingOrder)
        {
            this.SortByLabel(sortInDescendingOrder, true);
        }

        /// <summary>
        /// Sorts the items.
        /// </summary>
        /// <param name="sortInDescendingOrder">Indicates whether the sort is in descending or ascending order.</param>
        /// <param name="applySortToSummaryItems">Indicates whether to apply sort on the summary items.</param>
        public void SortByLabel(bool sortInDescendingOrder, bool applySortToSummaryItems)
        {
            this.SortByLabel(sortInDescendingOrder, applySortToSummaryItems, null);
        }

        /// <summary>
        /// Sorts the items.
        /// </summary>
        /// <param name="sortInDescendingOrder">Indicates whether the sort is in descending or ascending order.</param>
        /// <param name="applySortToSummaryItems">Indicates whether to apply sort on the summary items.</param>
        /// <param name="Comparer">The comparer object to use.</param>
        public void SortByLabel(bool sortInDescendingOrder, bool applySortToSummaryItems, IComparer<HierarchyItem> Comparer)
        {
            // Any value sort on the grid is removed first, since label order replaces it.
            if (gridControl != null) gridControl.RemoveSort();
            if (Comparer == null) Comparer = new ItemLabelComparer();
            if (this.Items.Count > 0)
            {
                this.SortByLabelInternal(this.Items, sortInDescendingOrder, applySortToSummaryItems, Comparer);
                this.Items.isSorted = true;
                this.Items.isSortOrderInSync = true;
            }
            if (applySortToSummaryItems && this.SummaryItems.Count > 0)
            {
                this.SortByLabelInternal(this.SummaryItems, sortInDescendingOrder, applySortToSummaryItems, Comparer);
                this.SummaryItems.isSorted = true;
                this.SummaryItems.isSortOrderInSync = true;
            }
            // Pre-render precedes the leaf rebuild; the columns hierarchy also needs new bounds
            // and a second pre-render, because widths can shift positions.
            PreRender();
            UpdateVisibleLeaves();
            if (this.IsColumnsHierarchy)
            {
                this.UpdateBounds();
                this.PreRender();
            }
            // Requires a grid, unlike the null check at the start.
            gridControl.Refresh();
        }

        /// <summary>
        /// Sorts the items.
        /// </summary>
        /// <param name="collection">The items collection to sort.</param>
        /// <param name="isSortInDescendingOrder">Indicates whether te desc  order should be used.</param>
        /// <param name="applySortToSummaryItems">Indicates whether to apply sort on the summary items.</param>
        /// <param name="comparer">The comparer object to use.</param>
        private void SortByLabelInternal(HierarchyItemsCollection collection, bool isSortInDescendingOrder, 
            bool applySortToSummaryItems, IComparer<HierarchyItem> comparer)
        {
            if (collection.Count == 0) return;
            gridControl.CollectionSortInternal(collection, isSortInDescendingOrder, applySortToSummaryItems, comparer);         
        }

        /// <summary>
        /// Provides a comparer object for the labels of the items.
        /// </summary>
        private class ItemLabelComparer : IComparer<HierarchyItem>
        {
            public int Compare(HierarchyItem item1, HierarchyItem item2)
            {
                // Null texts compare before any string, using the current culture.
                return string.Compare(item1.Text, item2.Text);
            }
        }       

       
        #endregion
    }
}
