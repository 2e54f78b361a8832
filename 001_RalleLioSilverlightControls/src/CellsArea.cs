/*
 * Keeps the per-cell settings of a two-axis grid (value, data source, style, data context,
 * templates, editor flags, lock and span) in a property bag and dictionaries keyed by
 * DataGrid.ComputeHash(column, row), and draws the visible cells onto one canvas. Each getter
 * falls back from the cell to its column item, then to its row item, then to a grid-wide default.
 * Spans requested through SetCellSpan become child-to-anchor and anchor-to-children maps while the
 * cells are drawn, and selection, sizing and hit testing read those maps. DrawMatrixData is the
 * render pass. It sizes the canvas through Layout, does all element work between RenderStart and
 * RenderComplete on three rendering managers, and then places the selection border.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Browser;

namespace RalleLio.Silverlight.Controls
{
	/// <summary>
	/// Where a cell's value comes from. GetCellValue branches on it, and GetCellDataSource picks a
	/// value when nothing is set on the cell, column or row. NotSet and Static cells both read only
	/// the stored value.
	/// </summary>
	public enum GridCellDataSource
	{
		NotSet = 0,
		DataBound = 1,
		DataBoundPivot = 2,
		Static = 3,
		Virtual = 4
	}
	public class CellsArea
	{
		DataGrid gridHost;
		System.Windows.Rect bounds = new System.Windows.Rect();
		/// <summary>
		/// Three rendering managers share cellsAreaCanvas. This one holds cell elements keyed by
		/// cell hash; the other two hold group header rows and row details, keyed by row item.
		/// </summary>
		RenderingManager<long> rmGridCell;
		RenderingManager<HierarchyItem> rmRowGroupHeader;
		RenderingManager<HierarchyItem> rmRowDetails;
		System.Windows.Controls.Canvas cellsAreaCanvas = new Canvas();
		/// <summary>
		/// Selected cells, mapping cell hash to GridCell. SelectCellInternal and the merge helpers
		/// fill it, ClearSelection rebuilds it, and DrawMatrixData reads it to mark cells and to
		/// grow the selection border.
		/// </summary>
		System.Collections.Generic.Dictionary<long, object> hashSelectedCells = new System.Collections.Generic.Dictionary<long, object>();
		/// <summary>
		/// Maps an anchor cell hash to the CellSpan requested through SetCellSpan. Only the
		/// top-left cell of a span has an entry.
		/// </summary>
		Dictionary<long, object> hashCellSpan = new Dictionary<long, object>();
		/// <summary>
		/// Maps a child cell hash to the RowColItemPair of its span's anchor.
		/// CalculateVisibleMergedCells writes it during drawing.
		/// </summary>
		Dictionary<long, object> hashCellInSpan = new Dictionary<long, object>();
		/// <summary>
		/// Maps an anchor cell hash to the list of its child cells, the reverse of hashCellInSpan.
		/// </summary>
		Dictionary<long, object> hashCellChildInSpan = new Dictionary<long, object>();
		Dictionary<long, object> hashCellAutoSize = new Dictionary<long, object>();
		/// <summary>
		/// Named tables keyed by cell hash: CellValue (static and cached values), CellDataSource,
		/// CellStyle, CellDataContext, CellDataTemplate, CellEditTemplate, the two editor flag
		/// tables and CellLock.
		/// </summary>
		PropertyBagEx<long> cellProperties = new PropertyBagEx<long>();
		/// <summary>
		/// Row and column items of selected cells, appended in pairs. UnSelectCell removes one
		/// occurrence of each.
		/// </summary>
		internal List<HierarchyItem> focusedItems = new List<HierarchyItem>();
		/// <summary>
		/// Gates merge bookkeeping in selection and drawing. SetCellSpan checks the grid's own
		/// AllowCellMerge instead of this flag.
		/// </summary>
		bool allowCellMerge = true;
		Rect viewPort = new Rect();
		/// <summary>
		/// Hash of a cell whose element is forced to refresh on the next draw; -1 means none.
		/// DrawMatrixData resets it once that cell is drawn outside edit mode.
		/// </summary>
		internal long lastEditCellHash = -1;
		/// <summary>
		/// The single selection border. It is added to the canvas the first time it is shown and
		/// collapsed at the start of each border pass.
		/// </summary>
		System.Windows.Shapes.Rectangle borderRectangle = new System.Windows.Shapes.Rectangle();
		Dictionary<long, object> hashLockedCells = new Dictionary<long, object>();
		/// <summary>
		/// Row details are not recycled, so a row's details element stays tied to that row. The
		/// Contains check keeps the canvas from being added to the grid canvas twice.
		/// </summary>
		public CellsArea(DataGrid gridView)
		{
			gridHost = gridView;
			rmGridCell = new RenderingManager<long>();
			rmGridCell.ParentCanvas = cellsAreaCanvas;

			rmRowGroupHeader = new RenderingManager<HierarchyItem>();
			rmRowGroupHeader.ParentCanvas = cellsAreaCanvas;

			rmRowDetails = new RenderingManager<HierarchyItem>();
			rmRowDetails.ParentCanvas = cellsAreaCanvas;
			rmRowDetails.AllowRecycle = false;

			if (!gridHost.gridCanvas.Children.Contains(cellsAreaCanvas))
			{
				gridHost.gridCanvas.Children.Add(cellsAreaCanvas);
			}
		}
        public DataGrid GridControl
        {
            get
            {
                return gridHost;
            }
        }
		public void Clear()
		{
			Reset();
		}
		/// <summary>
		/// Clears the property bag (values, sources, styles, locks and the rest), the selection
		/// dictionary and the span, merge and auto-size maps.
		/// </summary>
		internal void Reset()
		{
			cellProperties.Clear();
			hashSelectedCells.Clear();
			hashCellAutoSize.Clear();
			hashCellChildInSpan.Clear();
			hashCellInSpan.Clear();
			hashCellSpan.Clear();
		}
		/// <summary>
		/// Nothing happens if either item is null. Only a DataBound cell whose row and column are
		/// both tied to a field writes back to the data source. A pivot cell throws. Every other
		/// case turns the cell Static and stores the value locally.
		/// </summary>
		public void SetCellValue(HierarchyItem rowItem, HierarchyItem columnItem, object value)
		{
			if (rowItem == null || columnItem == null)
				return;

			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			GridCellDataSource cellDataSource = GetCellDataSource(rowItem, columnItem);

            // BoundFieldIndex -1 marks an item with no field. A DataBound cell with such an item
            // takes the static branch below, so the value is not written back.
            bool browseable = rowItem.BoundFieldIndex != -1 && columnItem.BoundFieldIndex != -1;

            if (cellDataSource == GridCellDataSource.DataBound && browseable)
            {
                gridHost.SetCellValueFromDataSourceNonPivot(rowItem, columnItem, value);
                // Clearing the cached copy makes the next GetCellValue fetch the new value from
                // the source.
                cellProperties.SetPropertyValue("CellValue", hashKey, null);
            }
            else if (cellDataSource == GridCellDataSource.DataBoundPivot)
                throw new Exception("The cell's value is derived from the data source and aggregated. It is not editable in this mode. Use the SetCellDataSource method to change the cell's data source first");
            else
            {
                // Virtual, NotSet and unbrowseable DataBound cells all become Static. Later reads
                // then return only this stored value, and ClearCellsCache keeps it.
                cellDataSource = GridCellDataSource.Static;
                SetCellDataSource(rowItem, columnItem, cellDataSource);
                cellProperties.SetPropertyValue("CellValue", hashKey, value);
                OnPropertyChanged("CellValue");
            }
		}
        internal void ClearCellsCache()
        {
            // Static cells keep their own values in the same table as the cached ones: those stay.
            Dictionary<long, object> cache = cellProperties.GetPropertyTable("CellValue");
            if (cache == null)
                return;
            // The keys are copied into a list first, because removing from a Dictionary while
            // enumerating it throws.
            foreach (long hashKey in new List<long>(cache.Keys))
            {
                // A cell with no CellDataSource entry gives null, which is not equal to Static, so
                // its value is removed.
                if (!GridCellDataSource.Static.Equals(cellProperties.GetPropertyValue("CellDataSource", hashKey)))
                    cache.Remove(hashKey);
            }
        }
        /// <summary>
        /// Drops the stored value of one cell whatever its source, a Static value included.
        /// </summary>
        internal void ClearCachedCell(HierarchyItem rowItem, HierarchyItem columnItem)
        {
            long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
            if (cellProperties.ContainsPropertyValue("CellValue", hashKey))
                cellProperties.RemovePropertyValue("CellValue", hashKey);
        }
        /// <summary>
        /// Returns null for grouping columns. Otherwise it reads by data source: Virtual asks the
        /// grid, pivot and non-pivot bound cells read through the CellValue cache, and NotSet or
        /// Static return only the stored value.
        /// </summary>
        public object GetCellValue(HierarchyItem rowItem, HierarchyItem columnItem)
        {
            object rtrnValue = null;

            if (gridHost.ColumnsHierarchy.IsGroupingColumn(columnItem))
                return null;


            long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
            GridCellDataSource cellDataSource = GetCellDataSource(rowItem, columnItem);

            // Total rows and columns always go through the Virtual branch, whatever source is
            // stored for them.
            if (rowItem.IsTotal || columnItem.IsTotal)
            {
                cellDataSource = GridCellDataSource.Virtual;
            }

            switch (cellDataSource)
            {
                case GridCellDataSource.Virtual:
                    {
                        // OnCellValueNeeded is asked first. The aggregated value is taken from the
                        // data source only for a total cell of a pivot-bound grid that got null
                        // back.
                        gridHost.OnCellValueNeeded(rowItem, columnItem, out rtrnValue);
                        if (rtrnValue == null && gridHost.BindingState == GridBindingState.UnboundFieldsDefined)
                        {
                            if (rowItem.IsTotal || columnItem.IsTotal)
                            {
                                rtrnValue = gridHost.GetCellValueFromDataSource(rowItem, columnItem);
                            }
                        }
                    }
                    break;
                case GridCellDataSource.DataBoundPivot:
                    {
                        // A null cache entry and a null source value look the same, so a cell
                        // whose aggregate is null is fetched again on every read.
                        rtrnValue = cellProperties.GetPropertyValue("CellValue", hashKey);

                        if (rtrnValue == null)
                        {
                            rtrnValue = gridHost.GetCellValueFromDataSource(rowItem, columnItem);
                            // Caching stops once the CellValue table holds 4,000,000 entries;
                            // after that each read goes to the data source. Static values share
                            // this table and count toward the limit.
                            if (cellProperties.GetPropertyCount("CellValue") < 4000000)
                            {
                                cellProperties.SetPropertyValue("CellValue", hashKey, rtrnValue);
                            }
                        }
                    }
                    break;
                case GridCellDataSource.DataBound:
                    {
                        rtrnValue = cellProperties.GetPropertyValue("CellValue", hashKey);
                        if (rtrnValue == null)
                        {
                            try
                            {
                                // A failing non-pivot read returns null and caches nothing, so the
                                // next read tries again.
                                rtrnValue = gridHost.GetCellValueFromDataSourceNonPivot(rowItem, columnItem);
                            }
                            catch (Exception)
                            {
                                return null;
                            }
                            if (cellProperties.GetPropertyCount("CellValue") < 4000000)
                            {
                                cellProperties.SetPropertyValue("CellValue", hashKey, rtrnValue);
                            }
                        }
                    }
                    break;
                // Static falls into this default branch together with NotSet. Both return what
                // SetCellValue stored, or null.
                default:
                case GridCellDataSource.NotSet:
                    rtrnValue = cellProperties.GetPropertyValue("CellValue", hashKey);
                    break;
            }
            return rtrnValue;
        }
		/// <summary>
		/// Counts siblings in the rendered list from the item's own index, stopping at the first
		/// hidden one, and succeeds once span of them are counted. Example: ItemIndex 2 and span 3
		/// need rendered items 2, 3 and 4 to exist and be visible. A span of 0 or less never
		/// matches, so it returns false.
		/// </summary>
		bool IsSpanValid(HierarchyItem item, int span)
		{
			int index = item.ItemIndex;
			HierarchyItemsCollection collection = item.ParentItem == null ? item.Hierarchy.Items : item.parentItem.Items;
			int i = 0;
			for (int ii = index; ii < collection.ItemsRendered.Count; ii++)
			{
				if (collection.ItemsRendered[ii].Hidden)
					break;
				i++;
				if (i == span)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Walks the same span of siblings, counting Fixed ones. It succeeds if none or all of them
		/// are Fixed, and fails on a mix. Example: span 3 with one Fixed item gives 1 != 3, so
		/// false. Hidden items are not checked here.
		/// </summary>
		bool IsSpanValidWithFixedItems(HierarchyItem item, int span)
		{
			int index = item.ItemIndex;
			HierarchyItemsCollection collection = item.ParentItem == null ? item.Hierarchy.Items : item.parentItem.Items;
			int i = 0;
			int fixedItemsCount = 0;
			for (int ii = index; ii < collection.ItemsRendered.Count; ii++)
			{
				if (collection.ItemsRendered[ii].Fixed)
					fixedItemsCount++;
				i++;

				if (i == span)
				{
					if (fixedItemsCount > 0)
					{
						return i == fixedItemsCount;
					}
					else
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Does nothing unless the grid allows cell merging. The row span and then the column span
		/// are checked for enough visible siblings and for no mix of Fixed and non-Fixed items, and
		/// the first failure throws. The span is stored under the anchor cell's hash.
		/// </summary>
		public void SetCellSpan(HierarchyItem rowItem, HierarchyItem columnItem, Int32 rowsCount, Int32 columnsCount)
		{
			if (rowItem == null || columnItem == null)
				return;

			if (GridControl.AllowCellMerge)
			{
				if (!IsSpanValid(rowItem, rowsCount))
				{
					throw new Exception("The RowItem which you specified does not have enough syblings to apply the request vertical span");
				}
				if (!IsSpanValidWithFixedItems(rowItem, rowsCount))
				{
					throw new Exception("Invalid operation. The span cannot covers both Fixed and Non-Fixed Row items");
				}
				if (!IsSpanValid(columnItem, columnsCount))
				{
					throw new Exception("The ColumnItem which you specified does not have enough syblings to apply the request horizontal span");
				}
				if (!IsSpanValidWithFixedItems(columnItem, columnsCount))
				{
					throw new Exception("Invalid operation. The span cannot covers both Fixed and Non-Fixed Column items");
				}
				long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
				// A span of 1 by 1 or less removes any stored entry; this is how a span is
				// cleared.
				if (columnsCount <= 1 && rowsCount <= 1)
				{
					if (hashCellSpan.ContainsKey(hashKey))
						hashCellSpan.Remove(hashKey);
				}
				else
					hashCellSpan[hashKey] = new CellSpan(rowItem, columnItem, rowsCount, columnsCount);

				OnPropertyChanged("CellSpan");
			}

		}
		/// <summary>
		/// Looks up only the anchor cell. A cell covered by someone else's span still gets 1 by 1
		/// here; GetCellSpanGroup finds the covering span.
		/// </summary>
		public CellSpan GetCellSpan(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			if (hashCellSpan.ContainsKey(hashKey))
			{
				CellSpan cS = (CellSpan)hashCellSpan[hashKey];
				return cS;

			}
			else
				return new CellSpan(rowItem, columnItem, 1, 1);
		}

		/// <summary>
		/// Finds the stored span whose index rectangle holds this cell. The cell's items must be
		/// under the same parents as the span's anchor items. Without a match, returns a 1 by 1 span
		/// of the cell itself.
		/// </summary>
		internal CellSpan GetCellSpanGroup(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			IDictionaryEnumerator spansEnum = (IDictionaryEnumerator)hashCellSpan.GetEnumerator();
			while (spansEnum.MoveNext())
			{
				CellSpan cSOld = (CellSpan)spansEnum.Value;
				// Each axis needs equal parents and the cell index inside [anchor index, anchor
				// index + count). For example, an anchor at column index 2 with ColumnsCount 3
				// covers indices 2, 3 and 4. The first match in dictionary order wins.
				if (cSOld.ColumnItem.ParentItem == columnItem.ParentItem
					&& cSOld.RowItem.ParentItem == rowItem.ParentItem
					&& cSOld.ColumnItem.ItemIndex <= columnItem.ItemIndex
					&& cSOld.ColumnItem.ItemIndex + cSOld.ColumnsCount > columnItem.ItemIndex
					&& cSOld.RowItem.ItemIndex <= rowItem.ItemIndex
					&& cSOld.RowItem.ItemIndex + cSOld.RowsCount > rowItem.ItemIndex
					)
				{
					return cSOld;
				}
			}
			return new CellSpan(rowItem, columnItem, 1, 1);
		}
		/// <summary>
		/// DrawMatrixData skips the span search for every cell when this is zero.
		/// </summary>
		public int CellSpanGroupsCount
		{
			get
			{
				return hashCellSpan.Count;
			}
		}
		/// <summary>
		/// Builds a new list in dictionary enumeration order, so adding to or removing from it does
		/// not change the stored spans.
		/// </summary>
		public List<CellSpan> GetCellSpansList()
		{
			List<CellSpan> spans = new List<CellSpan>();
			IDictionaryEnumerator cEnum = (IDictionaryEnumerator)hashCellSpan.GetEnumerator();
			while (cEnum.MoveNext())
			{
				CellSpan cSOld = (CellSpan)cEnum.Value;
				spans.Add(cSOld);
			}
			return spans;
		}
		/// <summary>
		/// Like GetCellSpanGroup but on one axis: the item is matched against the span's column
		/// side when it is a column item, otherwise its row side. With no match it returns a 1 by 1
		/// span whose other item is null.
		/// </summary>
		internal CellSpan GetItemSpanGroup(HierarchyItem item)
		{
			IDictionaryEnumerator cEnum = (IDictionaryEnumerator)hashCellSpan.GetEnumerator();
			while (cEnum.MoveNext())
			{
				CellSpan cSOld = (CellSpan)cEnum.Value;

				HierarchyItem spannedItem = item.IsColumnsHierarchyItem ? cSOld.ColumnItem : cSOld.RowItem;
				int spanCount = item.IsColumnsHierarchyItem ? cSOld.ColumnsCount : cSOld.RowsCount;

				if (spannedItem.ParentItem == item.ParentItem)
				{
					if (item.ItemIndex >= spannedItem.ItemIndex
						&& item.ItemIndex < spannedItem.ItemIndex + spanCount
					   )
					{
						return cSOld;
					}
				}
			}
			if (item.IsColumnsHierarchyItem)
				return new CellSpan(null, item, 1, 1);
			else
				return new CellSpan(item, null, 1, 1);
		}
		/// <summary>
		/// Sums the heights of the rows and the widths of the columns the span covers. The first
		/// row and column always count; the others count only when registered as merge children.
		/// Example: a 3-row span with rows of 20, 20 and 25 that are all registered gives a height
		/// of 65. The anchor's absolute index plus the span must stay inside the visible leaf
		/// lists.
		/// </summary>
		internal Size GetSpannedCellSize(HierarchyItem rowItem, HierarchyItem colItem)
		{
			List<HierarchyItem> visibleRowItems = null;
			gridHost.RowsHierarchy.GetVisibleLeafLevelItems(ref visibleRowItems);

			List<HierarchyItem> visibleColumnItems = null;
			gridHost.ColumnsHierarchy.GetVisibleLeafLevelItems(ref visibleColumnItems);

			int hitRowItemIndex = rowItem.GetAbsoluteIndex();
			int hitColItemIndex = colItem.GetAbsoluteIndex();

			int colitemSpan = GetCellSpan(rowItem, colItem).ColumnsCount;
			int rowitemSpan = GetCellSpan(rowItem, colItem).RowsCount;
			double width = 0;
			double height = 0;
			for (int ii = 0; ii < rowitemSpan; ii++)
			{
				HierarchyItem trowitem = visibleRowItems[ii + hitRowItemIndex];
				RowColItemPair rowColItem = this.GetCellInMerge(trowitem, colItem);

				if (rowColItem != null || ii == 0)
					height += trowitem.Height;
			}
			for (int jj = 0; jj < colitemSpan; jj++)
			{
				HierarchyItem tcolitem = visibleColumnItems[jj + hitColItemIndex];
				RowColItemPair rowColItem = this.GetCellInMerge(rowItem, tcolitem);
				if (rowColItem != null || jj == 0)
					width += tcolitem.Width;
			}
			return new Size(width, height);

		}
		/// <summary>
		/// Same sum, using TotalHeight for rows, with Size.Empty when an item is not in the visible
		/// list. It also writes into offset how far the offset item lies from the anchor along the
		/// counted items.
		/// </summary>
		internal Size GetSpannedCellSize(HierarchyItem rowItem, HierarchyItem colItem, HierarchyItem offsetRowItem, HierarchyItem offsetColItem, ref Point offset)
		{
			List<HierarchyItem> visibleRowItems = new List<HierarchyItem>();
			gridHost.RowsHierarchy.GetVisibleLeafLevelItems(ref visibleRowItems);

			List<HierarchyItem> visibleColumnItems = new List<HierarchyItem>();
			gridHost.ColumnsHierarchy.GetVisibleLeafLevelItems(ref visibleColumnItems);

			int hitRowItemIndex = rowItem.GetAbsoluteIndex();
			int hitColItemIndex = colItem.GetAbsoluteIndex();
			if (hitRowItemIndex < 0 || hitColItemIndex < 0)
				return System.Windows.Size.Empty;

			int offsetRowItemIndex = offsetRowItem.GetAbsoluteIndex();
			int offsetColItemIndex = offsetColItem.GetAbsoluteIndex();

			int colitemSpan = GetCellSpan(rowItem, colItem).ColumnsCount;
			int rowitemSpan = GetCellSpan(rowItem, colItem).RowsCount;
			double width = 0;
			double height = 0;

			// Example: anchor row index 5, offset row index 7, counted rows 20 high.
			// difRowItemIndex starts at 2, so offset.Y becomes 20 and then 40, which is the
			// distance from the anchor's top to the offset row.
			double difColItemIndex = Math.Abs(hitColItemIndex - offsetColItemIndex) ;
			double difRowItemIndex = Math.Abs(hitRowItemIndex - offsetRowItemIndex) ;

			for (int ii = 0; ii < rowitemSpan; ii++)
			{
                HierarchyItem trowitem = visibleRowItems[ii + hitRowItemIndex];
				RowColItemPair rowColItem = this.GetCellInMerge(trowitem, colItem);

				if (rowColItem != null || ii == 0)
				{
					height += trowitem.TotalHeight;
					if (difRowItemIndex > 0)
					{
						difRowItemIndex--;
						offset.Y = height;
					}
				}
			}
			for (int jj = 0; jj < colitemSpan; jj++)
			{
                HierarchyItem tcolitem = visibleColumnItems[jj + hitColItemIndex];
                RowColItemPair rowColItem = this.GetCellInMerge(rowItem, tcolitem);
                if (rowColItem != null || jj == 0)
                {
                    width += tcolitem.Width;
                    if (difColItemIndex > 0)
                    {
                        difColItemIndex--;
                        offset.X = width;
                    }
                }
			}
			return new Size(width, height);
		}

		/// <summary>
		/// Records that this cell is a child of the span anchored at key. Null items are ignored.
		/// </summary>
		internal void SetCellInMerge(HierarchyItem rowItem, HierarchyItem columnItem, RowColItemPair key)
		{
			if (rowItem == null || columnItem == null)
				return;

			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			hashCellInSpan[hashKey] = key;

		}
		/// <summary>
		/// Null means the cell is not a span child; anchors and ordinary cells both give null.
		/// </summary>
		internal RowColItemPair GetCellInMerge(HierarchyItem rowItem, HierarchyItem colItem)
		{
			long hashKey = DataGrid.ComputeHash(colItem, rowItem);
			if (hashCellInSpan.ContainsKey(hashKey))
			{
				RowColItemPair rc = (RowColItemPair)hashCellInSpan[hashKey];
				return rc;

			}
			else
				return null;
		}

		/// <summary>
		/// Stores the full child list of an anchor, replacing any earlier list.
		/// </summary>
		internal void SetCellMergeChildren(HierarchyItem rowItem, HierarchyItem columnItem, List<RowColItemPair> key)
		{
			if (rowItem == null || columnItem == null)
				return;

			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			hashCellChildInSpan[hashKey] = key;

		}
		/// <summary>
		/// Null when the cell is not an anchor with recorded children.
		/// </summary>
		internal List<RowColItemPair> GetCellMergeChildren(HierarchyItem rowItem, HierarchyItem colItem)
		{
			long hashKey = DataGrid.ComputeHash(colItem, rowItem);
			if (hashCellChildInSpan.ContainsKey(hashKey))
			{
				List<RowColItemPair> rcOld = (List<RowColItemPair>)hashCellChildInSpan[hashKey];
				return rcOld;

			}
			else
				return null;
		}

		/// <summary>
		/// Bounds of one cell from the column's X and width and the row's Y and height, ignoring
		/// spans. Returns Rect.Empty when either item is null.
		/// </summary>
		internal Rect GetCellBounds(HierarchyItem rowItem, HierarchyItem colItem)
		{
			if (rowItem == null || colItem == null)
				return Rect.Empty;

			Rect rect = new Rect(colItem.X, rowItem.Y, colItem.Width, rowItem.Height);
			return rect;
		}
		/// <summary>
		/// The stored source overrides the column, row and grid defaults in GetCellDataSource.
		/// </summary>
		public void SetCellDataSource(HierarchyItem rowItem, HierarchyItem columnItem, GridCellDataSource cellDataSource)
		{
			if (rowItem == null || columnItem == null)
				return;

			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellDataSource", hashKey, cellDataSource);
		}
		/// <summary>
		/// Order: the cell's own entry, then the column item, then the row item. If none of them
		/// gives a value other than NotSet, the grid's defaults apply. Example: nothing set in a
		/// grid with unbound fields defined and no virtual default gives DataBoundPivot.
		/// </summary>
		public GridCellDataSource GetCellDataSource(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			object dataSource = cellProperties.GetPropertyValue("CellDataSource", hashKey);
			if (dataSource == null)
				dataSource = columnItem.CellDataSource;

			// A NotSet stored explicitly on the cell is not null, so the column is skipped and the
			// row decides.
			if (dataSource == null || (GridCellDataSource)dataSource == GridCellDataSource.NotSet)
				dataSource = rowItem.CellDataSource;

			if (dataSource != null && (GridCellDataSource)dataSource != GridCellDataSource.NotSet)
				return (GridCellDataSource)dataSource;
			else
			{
				// The virtual default wins over both binding states. Otherwise auto-bound grids
				// read fields directly, unbound-field grids aggregate, and anything else stays
				// NotSet.
				if (gridHost.useVirtualCellsByDefault)
				{
					return GridCellDataSource.Virtual;
				}
				else
				{
					if (gridHost.BindingState == GridBindingState.AutoBoundFieldsDefined)
						return GridCellDataSource.DataBound;
					if (gridHost.BindingState == GridBindingState.UnboundFieldsDefined)
						return GridCellDataSource.DataBoundPivot;
					return GridCellDataSource.NotSet;
				}

			}
		}
		/// <summary>
		/// Flags stored here are returned as they are by the getter, without PROGRAMMATIC added.
		/// </summary>
		public void SetCellEditorActivationFlags(HierarchyItem rowItem, HierarchyItem columnItem, EditorActivationFlags flags)
		{
			if (rowItem == null || columnItem == null)
				return;
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellEditorActivationFlags", hashKey, flags);
		}

		/// <summary>
		/// The cell's own flags are returned unchanged. Otherwise the column's flags are used, or
		/// the row's when the column has none or only PROGRAMMATIC, and the result is always ORed
		/// with PROGRAMMATIC. Example: column flags MOUSE_MOVE give MOUSE_MOVE | PROGRAMMATIC.
		/// </summary>
		public EditorActivationFlags GetCellEditorActivationFlags(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			object editorActivationFlags = null;
			if (columnItem != null && rowItem != null)
			{
				long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
				editorActivationFlags = cellProperties.GetPropertyValue("CellEditorActivationFlags", hashKey);
				if (editorActivationFlags != null)
					return (EditorActivationFlags)editorActivationFlags;
			}
			if (editorActivationFlags == null)
				editorActivationFlags = columnItem.CellEditorActivationFlags;

			// A column value of exactly PROGRAMMATIC counts as unset, so the row's flags are
			// tried.
			if (editorActivationFlags == null || (EditorActivationFlags)editorActivationFlags == EditorActivationFlags.PROGRAMMATIC)
				editorActivationFlags = rowItem.CellEditorActivationFlags;

			if (editorActivationFlags != null)
				return (EditorActivationFlags)editorActivationFlags | EditorActivationFlags.PROGRAMMATIC;
			return EditorActivationFlags.PROGRAMMATIC;
		}
		/// <summary>
		/// Stored in a separate table from the activation flags and read by
		/// GetCellEditorDeActivationFlags.
		/// </summary>
		public void SetCellEditorDeActivationFlags(HierarchyItem rowItem, HierarchyItem columnItem, EditorActivationFlags flags)
		{
			if (rowItem == null || columnItem == null)
				return;
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellEditorDeActivationFlags", hashKey, flags);
		}

		/// <summary>
		/// Same resolution as GetCellEditorActivationFlags, over the deactivation tables.
		/// </summary>
		public EditorActivationFlags GetCellEditorDeActivationFlags(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			object editorDeActivationFlags = null;
			if (columnItem != null && rowItem != null)
			{
				long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
				editorDeActivationFlags = cellProperties.GetPropertyValue("CellEditorDeActivationFlags", hashKey);
				if (editorDeActivationFlags != null)
					return (EditorActivationFlags)editorDeActivationFlags;
			}
			if (editorDeActivationFlags == null)
				editorDeActivationFlags = columnItem.CellEditorDeActivationFlags;
			if (editorDeActivationFlags == null || (EditorActivationFlags)editorDeActivationFlags == EditorActivationFlags.PROGRAMMATIC)
				editorDeActivationFlags = rowItem.CellEditorDeActivationFlags;

			if (editorDeActivationFlags != null)
				return (EditorActivationFlags)editorDeActivationFlags | EditorActivationFlags.PROGRAMMATIC;
			return EditorActivationFlags.PROGRAMMATIC;
		}
		public void SetCellStyle(HierarchyItem rowItem, HierarchyItem columnItem, System.Windows.Style style)
		{
			if (rowItem == null || columnItem == null)
				return;
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellStyle", hashKey, style);
		}

		/// <summary>
		/// Falls back from the cell to the column item, then the row item, then DefaultCellStyle;
		/// null if none is set.
		/// </summary>
		public System.Windows.Style GetCellStyle(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			object cellStyle = cellProperties.GetPropertyValue("CellStyle", hashKey);
			if (cellStyle == null)
				cellStyle = columnItem.CellStyle;

			if (cellStyle == null)
				cellStyle = rowItem.CellStyle;


			if (cellStyle == null)
				cellStyle = this.DefaultCellStyle;

			if (cellStyle != null)
				return (System.Windows.Style)cellStyle;
			return null;

		}
		public System.Windows.Style DefaultCellStyle { get; set; }

		/// <summary>
		/// The stored context wins over column and row contexts and over the bound data item in
		/// GetCellDataContext.
		/// </summary>
		public void SetCellDataContext(HierarchyItem rowItem, HierarchyItem columnItem, object dataContext)
		{
			if (rowItem == null || columnItem == null)
				return;

			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellDataContext", hashKey, dataContext);
		}
		/// <summary>
		/// Falls back from the cell to the column item, then the row item. For a DataBound cell
		/// whose row has a field it then uses the data item at the row's BoundFieldIndex. Otherwise
		/// the result is null.
		/// </summary>
		public object GetCellDataContext(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			object cellDataContext = cellProperties.GetPropertyValue("CellDataContext", hashKey);
			if (cellDataContext == null)
				cellDataContext = columnItem.CellDataContext;

			if (cellDataContext == null)
				cellDataContext = rowItem.CellDataContext;

			if (cellDataContext == null)
			{
				GridCellDataSource cDS = GetCellDataSource(rowItem, columnItem);
				if (cDS == GridCellDataSource.DataBound)
				{
					if (rowItem.BoundFieldIndex != -1)
						cellDataContext = gridHost.DataConnection.GetDataItem(rowItem.BoundFieldIndex);

				}
			}
			if (cellDataContext != null)
				return cellDataContext;
			return null;
		}


		public void SetCellDataTemplate(HierarchyItem rowItem, HierarchyItem columnItem, System.Windows.DataTemplate dataTemplate)
		{
			if (rowItem == null || columnItem == null)
				return;
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellDataTemplate", hashKey, dataTemplate);
		}
		/// <summary>
		/// Falls back from the cell to the column item, then the row item, then
		/// DefaultCellDataTemplate. DrawMatrixData and MeasureBestFitSize load it into the cell
		/// element.
		/// </summary>
		public System.Windows.DataTemplate GetCellDataTemplate(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			DataTemplate cellTemplate = (System.Windows.DataTemplate)cellProperties.GetPropertyValue("CellDataTemplate", hashKey);
			if (cellTemplate == null)
				cellTemplate = columnItem.CellDataTemplate;
			if (cellTemplate == null)
				cellTemplate = rowItem.CellDataTemplate;
			if (cellTemplate == null)
				cellTemplate = DefaultCellDataTemplate;
			return cellTemplate;
		}
		public System.Windows.DataTemplate DefaultCellDataTemplate { get; set; }

		public void SetCellEditTemplate(HierarchyItem rowItem, HierarchyItem columnItem, System.Windows.DataTemplate editTemplate)
		{
			if (rowItem == null || columnItem == null)
				return;
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellEditTemplate", hashKey, editTemplate);
		}
		/// <summary>
		/// Same fallback chain as the data template, ending at DefaultCellEditTemplate.
		/// </summary>
		public System.Windows.DataTemplate GetCellEditTemplate(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			DataTemplate cellEditTemplate = (System.Windows.DataTemplate)cellProperties.GetPropertyValue("CellEditTemplate", hashKey);
			if (cellEditTemplate == null)
				cellEditTemplate = columnItem.CellEditTemplate;
			if (cellEditTemplate == null)
				cellEditTemplate = rowItem.CellEditTemplate;
			if (cellEditTemplate == null)
				cellEditTemplate = this.DefaultCellEditTemplate;
			return cellEditTemplate;
		}
		public System.Windows.DataTemplate DefaultCellEditTemplate { get; set; }

		/// <summary>
		/// With Ctrl held and multiple selection enabled, the selection is rebuilt from the grid's
		/// parallel keysList and valuesList, which must hold GridCell values and distinct keys
		/// since Dictionary.Add throws on a duplicate. Without that, both lists are emptied and the
		/// selection ends up empty.
		/// </summary>
		public void ClearSelection()
		{

			bool ctrlKeyDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
			this.hashSelectedCells.Clear();
			focusedItems.Clear();
			if (ctrlKeyDown && this.gridHost.MultipleSelectionEnabled)
			{
				for (int ii = 0; ii < gridHost.keysList.Count; ii++)
				{
					this.focusedItems.Add(((GridCell)gridHost.valuesList[ii]).RowItem);
					this.focusedItems.Add(((GridCell)gridHost.valuesList[ii]).ColumnItem);
					this.hashSelectedCells.Add(gridHost.keysList[ii], gridHost.valuesList[ii]);
				}
			}
			else
			{
				gridHost.keysList.Clear();
				gridHost.valuesList.Clear();
			}
			
		}
		/// <summary>
		/// Empties only the selection dictionary; focusedItems and the grid's key and value lists
		/// are left as they are.
		/// </summary>
		internal void InvalidateHashes()
		{
			this.hashSelectedCells.Clear();
		}
		/// <summary>
		/// Returns the live dictionary, so changes made by the caller change the selection itself.
		/// </summary>
		internal Dictionary<long, object> GetSelectedCellsHash()
		{
			return this.hashSelectedCells;
		}
		public bool AllowCellMerge
		{
			get
			{
				return allowCellMerge;
			}
			set
			{
				allowCellMerge = value;
			}
		}
		/// <summary>
		/// Non-null only while the grid's active editor holds an editor element.
		/// </summary>
		public GridCell EditCell
		{
			get
			{
				if ((object)gridHost.activeEditor != null
					&& (object)gridHost.activeEditor.Editor != null
					)
				{
					return gridHost.activeEditor.Cell;
				}
				return null;
			}
		}
		/// <summary>
		/// Unlike the GridCell overload, this one also makes the cell both ends of the keyboard
		/// range selection.
		/// </summary>
		public void SelectCell(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			SelectCellInternal(rowItem, columnItem);

            GridCell cell = new GridCell(rowItem, columnItem, this);
            gridHost.cellKBRangeSelectionStart = cell;
            gridHost.cellKBRangeSelectionEnd = cell;
		}
		/// <summary>
		/// Grouping columns cannot be selected. After SelectMergedCells, hashKey points at the span
		/// anchor when the cell is a span child, and the anchor is already in the dictionary then.
		/// So focusedItems only grows for plain or anchor cells that were not yet selected.
		/// </summary>
		internal void SelectCellInternal(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			if (columnItem != null
				&& gridHost.ColumnsHierarchy.IsGroupingColumn(columnItem))
				return;

			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			GridCell cell = new GridCell(rowItem, columnItem, this);

			SelectMergedCells(rowItem, columnItem, ref hashKey, ref cell);
			if (!hashSelectedCells.ContainsKey(hashKey))
			{
				hashSelectedCells.Add(hashKey, cell);
				focusedItems.Add(rowItem);
				focusedItems.Add(columnItem);
			}

		}
		/// <summary>
		/// Mirror of SelectMergedCells. It removes every child of the cell's span, whether the cell
		/// is the anchor or a child, and then the anchor itself when the cell is a child. hashKey
		/// is left at the anchor's hash or the cell's own.
		/// </summary>
		void UnSelectMergedCells(HierarchyItem rowItem, HierarchyItem colItem, ref long hashKey, ref GridCell cell)
		{
			if (allowCellMerge)
			{
				List<RowColItemPair> rowsColsMerged = null;
				if (hashCellInSpan.ContainsKey(hashKey))
				{
					rowsColsMerged = this.GetCellMergeChildren(((RowColItemPair)hashCellInSpan[hashKey]).RowItem, ((RowColItemPair)hashCellInSpan[hashKey]).ColItem);
				}
				else
				{
					rowsColsMerged = this.GetCellMergeChildren(rowItem, colItem);
				}
				if (rowsColsMerged != null)
				{
					for (int i = 0; i < rowsColsMerged.Count; i++)
					{
						hashKey = DataGrid.ComputeHash(rowsColsMerged[i].ColItem, rowsColsMerged[i].RowItem);
						if (hashSelectedCells.ContainsKey(hashKey))
						{
							hashSelectedCells.Remove(hashKey);
						}
					}
				}
				hashKey = DataGrid.ComputeHash(colItem, rowItem);
				if (hashCellInSpan.ContainsKey(hashKey))
				{
					new GridCell(((RowColItemPair)hashCellInSpan[hashKey]).RowItem, ((RowColItemPair)hashCellInSpan[hashKey]).ColItem, this);
					hashKey = DataGrid.ComputeHash(((RowColItemPair)hashCellInSpan[hashKey]).ColItem, ((RowColItemPair)hashCellInSpan[hashKey]).RowItem);
					hashSelectedCells.Remove(hashKey);
				}
			}
		}
		/// <summary>
		/// Finds the span through the cell's anchor if it is a child, or the cell itself otherwise.
		/// It adds each child to the selection, then the anchor when the cell is a child. The
		/// caller adds the cell itself, since hashKey ends at the cell's own hash when it is not a
		/// child.
		/// </summary>
		void SelectMergedCells(HierarchyItem rowItem, HierarchyItem colItem, ref long hashKey, ref GridCell cell)
		{
			if (allowCellMerge)
			{
				List<RowColItemPair> rowsColsMerged = null;
				if (hashCellInSpan.ContainsKey(hashKey))
				{
					rowsColsMerged = this.GetCellMergeChildren(((RowColItemPair)hashCellInSpan[hashKey]).RowItem, ((RowColItemPair)hashCellInSpan[hashKey]).ColItem);
				}
				else
				{
					rowsColsMerged = this.GetCellMergeChildren(rowItem, colItem);
				}
				GridCell mergedCell = null;
				if (rowsColsMerged != null)
				{
					for (int i = 0; i < rowsColsMerged.Count; i++)
					{
						hashKey = DataGrid.ComputeHash(rowsColsMerged[i].ColItem, rowsColsMerged[i].RowItem);
						if (!hashSelectedCells.ContainsKey(hashKey))
						{
							mergedCell = new GridCell(rowsColsMerged[i].RowItem, rowsColsMerged[i].ColItem, this);
							if (!hashSelectedCells.ContainsKey(hashKey))
								hashSelectedCells.Add(hashKey, mergedCell);
						}
					}
				}
				hashKey = DataGrid.ComputeHash(colItem, rowItem);
				if (hashCellInSpan.ContainsKey(hashKey))
				{
					mergedCell = new GridCell(((RowColItemPair)hashCellInSpan[hashKey]).RowItem, ((RowColItemPair)hashCellInSpan[hashKey]).ColItem, this);
					hashKey = DataGrid.ComputeHash(((RowColItemPair)hashCellInSpan[hashKey]).ColItem, ((RowColItemPair)hashCellInSpan[hashKey]).RowItem);
					if (!hashSelectedCells.ContainsKey(hashKey))
					{
						hashSelectedCells.Add(hashKey, mergedCell);
					}
				}
			}

		}
		public void SelectCell(GridCell cell)
		{
			SelectCellInternal(cell.RowItem, cell.ColumnItem);
		}
		/// <summary>
		/// Removes the cell, then one occurrence each of its row and column from focusedItems, and
		/// then the rest of its span through UnSelectMergedCells.
		/// </summary>
		public void UnSelectCell(HierarchyItem rowItem, HierarchyItem columnItem)
		{

			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);

			GridCell cell = new GridCell(rowItem, columnItem, this);
			if (hashSelectedCells.ContainsKey(hashKey))
			{
				hashSelectedCells.Remove(hashKey);
			}
			focusedItems.Remove(rowItem);
			focusedItems.Remove(columnItem);
			UnSelectMergedCells(rowItem, columnItem, ref hashKey, ref cell);

		}
		public void UnSelectCell(GridCell cell)
		{
			UnSelectCell(cell.RowItem, cell.ColumnItem);
		}
		/// <summary>
		/// Checks only the cell's own hash. Span children count as selected because
		/// SelectMergedCells adds them under their own hashes.
		/// </summary>
		public bool IsCellSelected(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);

			if (hashSelectedCells.ContainsKey(hashKey))
			{
				return true;
			}
			return false;
		}
		public int SelectedCellsCount
		{
			get
			{

				return hashSelectedCells.Count;
			}
		}
		/// <summary>
		/// Each read builds a new array in dictionary enumeration order.
		/// </summary>
		public GridCell[] SelectedCells
		{
			get
			{
				GridCell[] cellsList = new GridCell[hashSelectedCells.Count];

				System.Collections.IDictionaryEnumerator tEnum = (System.Collections.IDictionaryEnumerator)hashSelectedCells.GetEnumerator();
				int i = 0;
				while (tEnum.MoveNext())
				{
					cellsList[i++] = ((GridCell)tEnum.Value);

				}
				return cellsList;
			}
		}

		/// <summary>
		/// Passes false, so only cells whose GetCellValue is not null are returned.
		/// </summary>
		public GridCell[] NonEmptyCells
		{
			get
			{
				List<GridCell> cellsList = new List<GridCell>();
				GetCells(ref cellsList, false);
				return cellsList.ToArray();
			}
		}
		/// <summary>
		/// Passes true, so every row and column pair is returned, empty cells included.
		/// </summary>
		public GridCell[] Cells
		{
			get
			{
				List<GridCell> cellsList = new List<GridCell>();
				GetCells(ref cellsList, true);
				return cellsList.ToArray();
			}
		}
		/// <summary>
		/// Pairs the item with every item of the other hierarchy, from GetChildItemsRecursive, and
		/// reads each cell's value to filter out empty ones unless retrieveNonEmpty is true.
		/// </summary>
		internal void GetCells(ref List<GridCell> cellsList, HierarchyItem item, bool retrieveNonEmpty)
		{

			List<HierarchyItem> cItemsChildren = item.IsColumnsHierarchyItem ?
				gridHost.RowsHierarchy.GetChildItemsRecursive()
				: gridHost.ColumnsHierarchy.GetChildItemsRecursive();

			foreach (HierarchyItem hItem in cItemsChildren)
			{
				HierarchyItem colItem;
				HierarchyItem rowItem;
				if (item.IsColumnsHierarchyItem)
				{
					colItem = item;
					rowItem = hItem;
				}
				else
				{
					colItem = hItem;
					rowItem = item;
				}
				object cVal = this.GetCellValue(rowItem, colItem);
				if (cVal != null || retrieveNonEmpty)
				{
					cellsList.Add(new GridCell(rowItem, colItem, this));
				}
			}
		}

		/// <summary>
		/// Full cross product of both hierarchies, column by column. Every cell's value is read
		/// even when retrieveNonEmpty is true.
		/// </summary>
		void GetCells(ref List<GridCell> cellsList, bool retrieveNonEmpty)
		{

			List<HierarchyItem> rowChildrenList = gridHost.RowsHierarchy.GetChildItemsRecursive();
			List<HierarchyItem> colChildrenList = gridHost.ColumnsHierarchy.GetChildItemsRecursive();

			foreach (HierarchyItem columnItem in colChildrenList)
			{
				foreach (HierarchyItem rowItem in rowChildrenList)
				{
					object cellVal = GetCellValue(rowItem, columnItem);
					if (cellVal != null || retrieveNonEmpty)
					{
						cellsList.Add(new GridCell(rowItem, columnItem, this));
					}
				}
			}
		}
		/// <summary>
		/// -1 when nothing is selected, otherwise the first key in dictionary enumeration order.
		/// </summary>
		internal long GetFirstSeletedCellHashKey()
		{
			if (SelectedCellsCount == 0)
			{
				return -1;
			}

			System.Collections.IDictionaryEnumerator tEnum = (System.Collections.IDictionaryEnumerator)hashSelectedCells.GetEnumerator();
			tEnum.MoveNext();
			return (long)tEnum.Key;

		}
		internal System.Windows.Rect Bounds
		{
			get
			{
				return bounds;
			}
			set
			{
				bounds = value;
			}
		}
		/// <summary>
		/// Returns the column with the smallest X among selected cells, keeping the first one on
		/// ties. Null when nothing is selected.
		/// </summary>
		internal HierarchyItem GetLeftMostSelectedColumn()
		{
			HierarchyItem leftMost = null;
			double lastX = int.MaxValue;
			for (int ii = 0; ii < this.SelectedCellsCount; ii++)
			{

				if (lastX > SelectedCells[ii].ColumnItem.X)
				{
					leftMost = SelectedCells[ii].ColumnItem;
					lastX = SelectedCells[ii].ColumnItem.X;
				}
			}
			return leftMost;
		}
		/// <summary>
		/// Same search as GetLeftMostSelectedColumn, over the given cells.
		/// </summary>
		internal HierarchyItem GetLeftMostColumn(GridCell[] cells)
		{
			HierarchyItem leftMost = null;
			double lastX = int.MaxValue;
			for (int ii = 0; ii < cells.Length; ii++)
			{

				if (lastX > cells[ii].ColumnItem.X)
				{
					leftMost = cells[ii].ColumnItem;
					lastX = cells[ii].ColumnItem.X;
				}
			}
			return leftMost;
		}
		/// <summary>
		/// Returns the row with the smallest Y among the cells, keeping the first one on ties; null
		/// for an empty array.
		/// </summary>
		internal HierarchyItem GetTopMostRow(GridCell[] cells)
		{
			HierarchyItem topMost = null;
			double lastY = int.MaxValue;
			for (int ii = 0; ii < cells.Length; ii++)
			{

				if (lastY > cells[ii].RowItem.Y)
				{
					topMost = cells[ii].RowItem;
					lastY = cells[ii].RowItem.Y;
				}
			}
			return topMost;
		}
		internal HierarchyItem GetTopMostSelectedRow()
		{
			HierarchyItem topMost = null;
			double lastY = int.MaxValue;
			for (int ii = 0; ii < this.SelectedCellsCount; ii++)
			{

				if (lastY > SelectedCells[ii].RowItem.Y)
				{
					topMost = SelectedCells[ii].RowItem;
					lastY = SelectedCells[ii].RowItem.Y;
				}
			}
			return topMost;
		}
		/// <summary>
		/// Counts distinct column X values to the right of the leftmost one, so it is the number of
		/// distinct columns minus one. Example: columns at X 0, 50 and 100 give 2. It needs a
		/// non-empty array, since it reads the leftmost column's X.
		/// </summary>
		int GetHCellsCount(GridCell[] cells)
		{
			HierarchyItem cItem = GetLeftMostColumn(cells);
			int count = 0;
			double lastX = cItem.X;
			List<double> xList = new List<double>();
			for (int ii = 0; ii < cells.Length; ii++)
			{
				if (!xList.Contains(cells[ii].ColumnItem.X) && lastX < cells[ii].ColumnItem.X)
				{
					count++;
					xList.Add(cells[ii].ColumnItem.X);
				}
			}
			return count;
		}
		/// <summary>
		/// Row counterpart of GetHCellsCount: distinct row Y values below the topmost, so distinct
		/// rows minus one.
		/// </summary>
		int GetVCellsCount(GridCell[] cells)
		{
			HierarchyItem cItem = GetTopMostRow(cells);
			int count = 0;
			double lastY = cItem.Y;
			List<double> yList = new List<double>();
			for (int ii = 0; ii < cells.Length; ii++)
			{
				if (!yList.Contains(cells[ii].RowItem.Y) && lastY < cells[ii].RowItem.Y)
				{
					count++;
					yList.Add(cells[ii].RowItem.Y);
				}
			}
			return count;
		}
		/// <summary>
		/// GetHCellsCount over the current selection; at least one cell must be selected.
		/// </summary>
		int GetHSelectedCellsCount()
		{
			HierarchyItem cItem = GetLeftMostSelectedColumn();
			int count = 0;
			double lastX = cItem.X;
			List<double> xList = new List<double>();
			for (int ii = 0; ii < this.SelectedCellsCount; ii++)
			{
				if (!xList.Contains(this.SelectedCells[ii].ColumnItem.X) && lastX < this.SelectedCells[ii].ColumnItem.X)
				{
					count++;
					xList.Add(this.SelectedCells[ii].ColumnItem.X);
				}
			}
			return count;
		}
		/// <summary>
		/// GetVCellsCount over the current selection; at least one cell must be selected.
		/// </summary>
		int GetVSelectedCellsCount()
		{
			HierarchyItem cItem = GetTopMostSelectedRow();
			int count = 0;
			double lastY = cItem.Y;
			List<double> yList = new List<double>();
			for (int ii = 0; ii < this.SelectedCellsCount; ii++)
			{
				if (!yList.Contains(this.SelectedCells[ii].RowItem.Y) && lastY < this.SelectedCells[ii].RowItem.Y)
				{
					count++;
					yList.Add(this.SelectedCells[ii].RowItem.Y);
				}
			}
			return count;
		}
		/// <summary>
		/// Visible region in draw coordinates. DrawMatrixData skips rows and columns outside it,
		/// and the neighbour lookups subtract its origin.
		/// </summary>
		internal Rect ViewPort
		{
			get
			{

				return viewPort;
			}
			set
			{
				viewPort = value;
			}
		}
		/// <summary>
		/// Draws details only for rows whose details are visible. A details element already on the
		/// canvas is moved and resized if its slot changed. A new one is built from the row's
		/// template, and a null or throwing template leaves the row without details. The element
		/// sits one unit below Y and is one unit wider than the grid's columns.
		/// </summary>
		void RenderRowDetails(HierarchyItem rowitem, double X, double Y)
		{
			Rect rect = new Rect(X, Y, gridHost.ColumnsHierarchy.Width, rowitem.RowDetailsHeight);
			FrameworkElement fe = null;
			if (rowitem.RowDetailsVisiblity == Visibility.Visible)
			{
				RenderedElement re = rmRowDetails.Query(rowitem);
				if (re != null)
				{
					fe = (FrameworkElement)re.Element;
					// The stored position includes the +1 offset, so it is compared against rect.Y
					// + 1.
					if (re.X != rect.X || re.Y != rect.Y + 1 || re.Width != rect.Width || re.Height != rect.Height)
					{
						re.X = rect.X;
						re.Y = rect.Y + 1;
						re.Width = rect.Width;
						re.Height = rect.Height;
						fe.Width = rect.Width + 1;
						fe.Height = rect.Height;

						fe.SetValue(Canvas.LeftProperty, rect.X);
						fe.SetValue(Canvas.TopProperty, rect.Y + 1);
					}
					rmRowDetails.Update(re, rowitem);

				}
				else
				{
					DataTemplate dTemplate = (DataTemplate)rowitem.RowDetailsDataTemplate;
					if (dTemplate != null)
					{
						fe = null;
						try
						{
							fe = (FrameworkElement)dTemplate.LoadContent();
							if (fe != null)
							{
								fe.DataContext = rowitem.RowDetailsDataContext;
							}
							else
								return;
						}
						catch (Exception)
						{
							return;
						}

						fe.Visibility = Visibility.Visible;
						fe.Width = rect.Width + 1;
						fe.Height = rect.Height;
						fe.SetValue(Canvas.LeftProperty, rect.X);
						fe.SetValue(Canvas.TopProperty, rect.Y + 1);
						rmRowDetails.AddNew(rowitem, rowitem, fe, rect.X, rect.Y + 1, rect.Width, rect.Height);
						// OnLoadRowDetails is raised only when an element is created, not when an
						// existing one is reused.
						gridHost.OnLoadRowDetails(new GridRowDetailsEventArgs(rowitem, fe));
					}
				}
			}
		}
		/// <summary>
		/// Reuses or creates the header element for a group row and spans it across the width of
		/// all columns. It refreshes selection, hover, the group label and item count, the indent
		/// and the expanded state.
		/// </summary>
		void RenderRowGroupHeaders(HierarchyItem rowitem, string groupName, double X, double Y)
		{
			RenderedElement re = rmRowGroupHeader.Query(rowitem);
			RowGroupHeaderElement rge = null;

			Rect rect = new Rect(X, Y, gridHost.ColumnsHierarchy.Width, rowitem.Height);
			if (re != null)
			{
				rge = (RowGroupHeaderElement)re.Element;
				// Handlers are removed before the element is updated, because
				// SubscribeControlEvents at the end adds them again on every draw. Without this a
				// reused header would fire the toggle once per past draw.
				UnsubscribeControlEvents(rge);
				if (re.X != rect.X + 1 || re.Y != rect.Y + 1 || re.Width != rect.Width || re.Height != rect.Height)
				{
					re.X = rect.X + 1;
					re.Y = rect.Y + 1;
					re.Width = rect.Width ;
					re.Height = rect.Height;
					rge.Width = rect.Width ;
					rge.Height = rect.Height;

					rge.SetValue(Canvas.LeftProperty, rect.X + 1);
					rge.SetValue(Canvas.TopProperty, rect.Y + 1);
				}
				rmRowGroupHeader.Update(re, rowitem);

			}
			else
			{
				rge = new RowGroupHeaderElement();
				rge.Visibility = Visibility.Visible;
				rge.Width = rect.Width;
				rge.Height = rect.Height;
				rge.SetValue(Canvas.LeftProperty, rect.X + 1);
				rge.SetValue(Canvas.TopProperty, rect.Y + 1);
				rmRowGroupHeader.AddNew(rowitem, rowitem, rge, rect.X, rect.Y, rect.Width, rect.Height);
			}


			// Hover is on when the mouse is over any cell of this row.
			rge.IsSelected = rowitem.IsItemCellSelected || rowitem.Selected;
			rge.IsHover = GridControl.gridCellMouseOver != null && GridControl.gridCellMouseOver.RowItem == rowitem;
			RowGroupDataContext rgdc = new RowGroupDataContext();
			rgdc.GroupName = groupName;
			rgdc.RowItem = rowitem;
            rgdc.DetailsText = rowitem.NonHiddenNonFilteredItemsCount.ToString();
			rge.DataContext = rgdc;
			// The indent grows with depth. Example: itemLevel 2 and an indent of 16 give a left
			// padding of 32.
			rge.Padding = new Thickness(rowitem.itemLevel * gridHost.RowsHierarchy.CompactStyleRenderingItemsIndent, 0, 0, 0);
			rge.IsExpanded = rowitem.Expanded;
			rge.ExpandButtonVerticalAlignment = VerticalAlignment.Center;
			rge.OwnerRow = rowitem;
			SubscribeControlEvents(rge);
		}
		/// <summary>
		/// Positions the canvas at bounds.X and bounds.Y and sizes it to the hierarchies' total
		/// size, capped at the grid's size.
		/// </summary>
		internal void Layout()
		{
			double X = bounds.X;
			double Y = bounds.Y;
			cellsAreaCanvas.SetValue(Canvas.LeftProperty, X);
			cellsAreaCanvas.SetValue(Canvas.TopProperty, Y);
			double maxWidth = gridHost.ColumnsHierarchy.Width;
			double maxHeight = gridHost.RowsHierarchy.Height;


			if (maxHeight > gridHost.GetHeight())
				maxHeight = gridHost.GetHeight();

			if (maxWidth > gridHost.GetWidth())
				maxWidth = gridHost.GetWidth();


			cellsAreaCanvas.Width = maxWidth;
			cellsAreaCanvas.Height = maxHeight;
			RectangleGeometry rg = new RectangleGeometry();
			// The clip is one unit larger than the canvas, so elements drawn one unit past the
			// edge still show.
			rg.Rect = new Rect(0, 0, maxWidth + 1, maxHeight + 1);
			cellsAreaCanvas.Clip = rg;
		}
		/// <summary>
		/// Walks the visible rows and columns inside the viewport. Group rows become headers. Other
		/// rows get a cell element per visible column, with spans merged, selection and hover set,
		/// and content refreshed only when something changed; their details follow below. It then
		/// decides whether the selection forms one rectangle and, if so, frames it.
		/// </summary>
		internal void DrawMatrixData()
		{
			Layout();
			double X = bounds.X;
			double Y = bounds.Y;
			double maxWidth = gridHost.ColumnsHierarchy.Width;
			double maxHeight = gridHost.RowsHierarchy.Height;

			if (maxHeight > gridHost.GetHeight())
				maxHeight = gridHost.GetHeight();

			if (maxWidth > gridHost.GetWidth())
				maxWidth = gridHost.GetWidth();

			cellsAreaCanvas.Background = gridHost.CellsAreaBackground;

			// Each manager gets the same bounds and scroll offset so it places and culls elements
			// in the same frame.
			rmGridCell.Bounds = bounds;
			rmGridCell.ScrollOffset = new Point(X, Y);

			rmRowGroupHeader.Bounds = bounds;
			rmRowGroupHeader.ScrollOffset = new Point(X, Y);

			rmRowDetails.Bounds = bounds;
			rmRowDetails.ScrollOffset = new Point(X, Y);


			List<HierarchyItem> visibleColItems = null;
			gridHost.ColumnsHierarchy.GetVisibleLeafLevelItems(ref visibleColItems);

			List<HierarchyItem> visibleRowItems = null;
			gridHost.RowsHierarchy.GetVisibleLeafLevelItems(ref visibleRowItems);

			int visibleColCount = visibleColItems.Count;
			int visibleRowCount = visibleRowItems.Count;

			if (visibleRowCount == 0 || visibleColCount == 0)
				return;


			bool rowItemSelected = false;
			bool colItemSelected = false;

			int firstSelectedRow = -1;
			int firstSelectedCol = -1;

			// Elements not touched between RenderStart and RenderComplete are handled by the
			// managers, so every element kept must be queried and updated or added in between.
			rmGridCell.RenderStart();
			rmRowGroupHeader.RenderStart();
			rmRowDetails.RenderStart();

			// Starts at the far corner with no size, so the first selected cell sets its origin.
			Rect boundingRect = new Rect(double.MaxValue, double.MaxValue, 0, 0);
			int offsetRow = visibleRowItems.Count - 1;
			int offsetCol = visibleColItems.Count - 1;
			int endRow = 0;
			int endCol = 0;
			bool allCellsSelected = false;

			// Only the scroll window of rows is walked, and the viewport checks below trim it
			// further.
			int indexBegin = gridHost.RowsHierarchy.ScrollViewStartRow;
			int indexEnd = gridHost.RowsHierarchy.ScrollViewEndRow;

			bool isGrouped = gridHost.GroupingEnabled && gridHost.GroupingColumns.Count > 0;
			for (int ii = indexBegin; ii <= indexEnd; ii++)
			{
				HierarchyItem rowitem = visibleRowItems[ii];
				Rect rowItemBounds = rowitem.DrawBounds;
                // Rows above the viewport are skipped, and the loop stops at the first row below
                // it, which needs rows in ascending Y order.
                if (rowItemBounds.Bottom < viewPort.Top)
                    continue;
                if (rowItemBounds.Top > viewPort.Bottom)
                    break;

				// The hierarchies' viewport origins shift draw bounds into the canvas coordinates
				// used for the elements.
				rowItemBounds.Y += gridHost.RowsHierarchy.ViewPort.Top;
				rowItemBounds.X += gridHost.RowsHierarchy.ViewPort.Left;
				double rowItemHeight = rowitem.TotalHeight;
				double rowDetailsHeight = rowitem.RowDetailsHeight;
				// With details visible, the cell covers only the row itself; the details are drawn
				// just below it.
				if (rowitem.RowDetailsVisiblity == Visibility.Visible)
				{
					rowItemHeight -= rowDetailsHeight;

				}
				// In a grouped grid a row with visible child items is a group row and gets a
				// header instead of cells.
				if (isGrouped
					&& rowitem.NonHiddenNonFilteredItemsCount > 0
					&& rowitem.ItemsCount > 0)
				{
					if (visibleColItems.Count > 0)
					{
						double xPos = visibleColItems[0].DrawBounds.X;
						xPos += gridHost.ColumnsHierarchy.ViewPort.Left;

						double yPos = rowItemBounds.Y;

						// The row's level picks its grouping column, so a level-0 group is
						// labelled with the first grouping column's text.
						string groupName = gridHost.GroupingColumns[rowitem.itemLevel].Text;

						RenderRowGroupHeaders(rowitem, groupName, xPos, yPos);
					}
				}
				else
				{
					indexBegin = ii;
					rowItemSelected = gridHost.RowsHierarchy.IsItemSelected(rowitem);


					for (int jj = 0; jj < visibleColCount; jj++)
					{
						HierarchyItem colitem = visibleColItems[jj];
						Rect colItemBounds = colitem.DrawBounds;
						// Columns left of the viewport are skipped, and the loop stops at the
						// first column past its right edge.
						if (colItemBounds.Right < viewPort.Left)
							continue;

						if (colItemBounds.Left > viewPort.Right)
							break;

						colItemBounds.Y += gridHost.ColumnsHierarchy.ViewPort.Top;
						colItemBounds.X += gridHost.ColumnsHierarchy.ViewPort.Left;

						double width = gridHost.ColumnsHierarchy.GetColumnWidth(jj);

						System.Windows.Rect r = new Rect(colItemBounds.X, rowItemBounds.Y,
							colItemBounds.Width,
							rowItemHeight);

						

						RowColItemPair rowColitemMerged = this.GetCellInMerge(rowitem, colitem);
						List<RowColItemPair> childsMerged = this.GetCellMergeChildren(rowitem, colitem);
						CellSpan span;
						// Cells inside a span other than its anchor are skipped, so only the
						// anchor's element is drawn and GetMergedArea stretches it over them.
						if (allowCellMerge && this.CellSpanGroupsCount > 0)
						{
							span = GetCellSpanGroup(rowitem, colitem);
							if (span.ColumnsCount > 1 && span.ColumnItem != colitem
								|| span.RowsCount > 1 && span.RowItem != rowitem)
								continue;
						}

						CellSpan cSOld = GetCellSpan(rowitem, colitem);

						colItemSelected = gridHost.ColumnsHierarchy.IsItemSelected(colitem);


						{
							// Merge maps are rebuilt on every draw for the cells drawn, and the
							// rectangle is widened to the merged size.
							if (allowCellMerge)
							{
								CalculateVisibleMergedCells(visibleColItems, visibleRowItems, ii, rowitem, jj, colitem, rowColitemMerged, childsMerged, cSOld.ColumnsCount, cSOld.RowsCount);
								GetMergedArea(rowitem, colitem, ref r);
							}
							bool SelectCell = false;
							bool selected = false;
							// With neither the row nor the column item selected, a cell is marked
							// by its own hash, or by its anchor's hash when it is a span child.
							if (!colItemSelected && !rowItemSelected)
							{
								long cellHashKey = DataGrid.ComputeHash(colitem, rowitem);
								if (rowColitemMerged != null)
								{
									cellHashKey = DataGrid.ComputeHash(rowColitemMerged.ColItem, rowColitemMerged.RowItem);
								}
								if (hashSelectedCells.ContainsKey(cellHashKey))
								{
									SelectCell = true;
									allCellsSelected = true;
									selected = true;
								}
							}
							else
							{
								// A whole row or column is selected. A plain cell is marked at
								// once. A spanned cell is marked only if every row item its span
								// covers is selected, or failing that every column item.
								SelectCell = true;
								allCellsSelected = true;
								if (rowColitemMerged == null)
									if (cSOld.ColumnsCount == 1 && cSOld.RowsCount == 1)
										selected = true;
								if (!selected)
								{
									CellSpan span2 = GetItemSpanGroup(rowitem);
									if (span2.RowsCount > 1 || span2.ColumnsCount > 1)
									{
										selected = true;
										int index = span2.RowItem.ItemIndex;
										HierarchyItemsCollection collection = span2.RowItem.parentItem == null ? span2.RowItem.Hierarchy.Items : span2.RowItem.parentItem.Items;
										for (int st = index; selected && st < index + span2.RowsCount; st++)
										{
											HierarchyItem citem = (HierarchyItem)collection[st];
											if (!citem.Selected)
											{
												selected = false;
											}
										}
										if (!selected)
										{
											selected = true;
											index = span2.ColumnItem.ItemIndex;
											collection = span2.ColumnItem.parentItem == null ? span2.ColumnItem.Hierarchy.Items : span2.ColumnItem.parentItem.Items;
											for (int st = index; selected && st < index + span2.ColumnsCount; st++)
											{
												HierarchyItem citem = (HierarchyItem)collection[st];
												if (!citem.Selected)
												{
													selected = false;
												}
											}
										}
									}

								}
								if (firstSelectedRow == -1 && firstSelectedCol == -1)
								{
									firstSelectedRow = ii;
									firstSelectedCol = jj;
								}

							}
							if (SelectCell)
							{
								// The rectangle grows to cover selected cells drawn in ascending
								// order. Example: r (10, 20, 50, 30) turns the empty start into
								// (10, 20, 50, 30); a next r (60, 20, 40, 30) has Right 100 > 60,
								// so the width becomes 90.
								boundingRect = new Rect(
									Math.Min(r.X, boundingRect.X),
									Math.Min(r.Y, boundingRect.Y),
									boundingRect.Width,
									 boundingRect.Height
									);

								if (r.Right > boundingRect.Right)
								{
									boundingRect.Width += r.Width;
								}
								if (r.Bottom > boundingRect.Bottom)
								{
									boundingRect.Height += r.Height;
								}


								// The visible-index range of selected cells, checked cell by cell
								// later to see if the selection is one rectangle.
								if (offsetCol > jj)
									offsetCol = jj;
								if (offsetRow > ii)
									offsetRow = ii;

								if (endCol < jj)
									endCol = jj;
								if (endRow < ii)
									endRow = ii;

							}

							object value = null;


							value = GetCellValue(rowitem, colitem);

                            // True only for the cell whose row and column the active editor is
                            // attached to.
                            bool cellInEdit = gridHost.activeEditor.Editor != null
                                && gridHost.activeEditor.ColumnItem != null
                                && gridHost.activeEditor.RowItem != null
                                && gridHost.activeEditor.RowItem == rowitem
                                && gridHost.activeEditor.ColumnItem == colitem;

							GridCellElement rge = null;
							long hashKey = DataGrid.ComputeHash(colitem, rowitem);

							RenderedElement re = rmGridCell.Query(hashKey);

							// Each element is one unit larger than its slot, so neighbouring
							// elements overlap by one unit.
							r.Width += 1;
							r.Height += 1;

							bool forceMeasureAndArrange = false;
							if (re != null)
							{
								rge = (GridCellElement)re.Element;
								// The element was last used for a different cell, so its applied
								// template is dropped and its content rebuilt.
								if ((long)re.Owner != hashKey)
								{
									re.AppliedTemplate = null;
									forceMeasureAndArrange = true;
								}
								// The cell just left edit mode, so its editor content must be
								// replaced even if nothing else changed.
								if (lastEditCellHash != -1 && hashKey == lastEditCellHash)
								{
									forceMeasureAndArrange = true;
								}
								if (re.X != r.X || re.Y != r.Y || re.Width != r.Width || re.Height != r.Height)
								{
									re.X = r.X;
									re.Y = r.Y;
									re.Width = r.Width;
									re.Height = r.Height;
									rge.Width = r.Width;
									rge.Height = r.Height;

									rge.SetValue(Canvas.LeftProperty, r.X);
									rge.SetValue(Canvas.TopProperty, r.Y);
									forceMeasureAndArrange = true;
								}
								rmGridCell.Update(re, hashKey);

							}
							else
							{
								rge = new GridCellElement();
								rge.Visibility = Visibility.Visible;
								rge.Width = r.Width;
								rge.Height = r.Height;
								rge.SetValue(Canvas.LeftProperty, r.X);
								rge.SetValue(Canvas.TopProperty, r.Y);
								forceMeasureAndArrange = true;
								re = rmGridCell.AddNew(hashKey, hashKey, rge, r.X, r.Y, r.Width, r.Height);
							}
							// Tag holds the last value shown. != on object compares references, so
							// a newly boxed number counts as changed even if equal; the type
							// checks further down catch that case.
							if (re.Tag != value)
							{
								re.Tag = value;
								forceMeasureAndArrange = true;
							}
							if (forceMeasureAndArrange)
							{
								// Borders are set only when the element is refreshed. The first
								// visible column indices up to the grouping column count get no
								// vertical border.
								bool rColIsGrouping = jj < gridHost.GroupingColumns.Count && gridHost.GroupingEnabled;

								if (this.gridHost.VerticalGridlinesBrush != null)
									rge.VerticalCellBordersBrush = this.gridHost.VerticalGridlinesBrush;
								if (this.gridHost.HorizontalGridlinesBrush != null)
									rge.HorizontalCellBordersBrush = this.gridHost.HorizontalGridlinesBrush;
								if (!rColIsGrouping)
								{
									if (GridLinesDisplayMode.Vertical == this.gridHost.GridLinesDisplayMode || GridLinesDisplayMode.Both == this.gridHost.GridLinesDisplayMode)
										rge.VerticalCellBordersVisibility = Visibility.Visible;
									else
										rge.VerticalCellBordersVisibility = Visibility.Collapsed;
								}
								else
									rge.VerticalCellBordersVisibility = Visibility.Collapsed;

								if (GridLinesDisplayMode.Horizontal == this.gridHost.GridLinesDisplayMode || GridLinesDisplayMode.Both == this.gridHost.GridLinesDisplayMode)
									rge.HorizontalCellBordersVisibility = Visibility.Visible;
								else
									rge.HorizontalCellBordersVisibility = Visibility.Collapsed;
							}
							try
							{
								System.Windows.Style newStyle = GetCellStyle(rowitem, colitem);
								if (rge.Style != newStyle)
								{
									rge.Style = newStyle;
								}
								// While editing, the element shows the editor, set one unit inside
								// the cell, and the template is dropped so it reloads after
								// editing.
								if (cellInEdit)
								{
									rge.Content = gridHost.activeEditor.Editor;
									UpdateEditorBounds(gridHost.activeEditor.Editor, r);
									re.AppliedTemplate = null;
								}
								else
								{
									if (lastEditCellHash != -1 && hashKey == lastEditCellHash)
									{
										lastEditCellHash = -1;
									}
									object newContext = GetCellDataContext(rowitem, colitem);
									if (rge.DataContext != newContext)
									{
										rge.DataContext = newContext;
									}

									DataTemplate dataTemplate = GetCellDataTemplate(rowitem, colitem);
									if (dataTemplate != null)
									{
										// The template is loaded again only when it differs from
										// the applied one or a refresh is forced. If loading
										// throws, the raw value is shown.
										if (re.AppliedTemplate != dataTemplate || forceMeasureAndArrange)
										{
											try
											{
												FrameworkElement fec = (FrameworkElement)dataTemplate.LoadContent();
												if (fec != null)
												{
													fec.Width = rge.Width;
													fec.Height = rge.Height;
													rge.Content = fec;
													re.AppliedTemplate = dataTemplate;
												}
											}
											catch (Exception)
											{
												rge.Content = value;
											}
										}
										// The template content binds to the cell's data context,
										// or to the raw value when there is none.
										newContext = rge.DataContext != null ? rge.DataContext : value;
										((FrameworkElement)rge.Content).DataContext = newContext;
									}
									else if (forceMeasureAndArrange)
									{
										// Without a template, equal strings, ints, doubles,
										// floats, bools or DateTimes leave the existing content in
										// place; any other type is replaced.
										bool skipRefresh = false;
										if (rge.Content != null && value != null)
										{
											if (rge.Content.GetType() == typeof(string) && value.GetType() == typeof(string))
											{
												string text1 = (string)value;
												string text2 = (string)rge.Content;
												if (text1.CompareTo(text2) == 0)
												{
													skipRefresh = true;
												}
											}
											else if (rge.Content.GetType() == typeof(int) && value.GetType() == typeof(int))
											{
												int text1 = (int)value;
												int text2 = (int)rge.Content;
												if (text1.CompareTo(text2) == 0)
												{
													skipRefresh = true;
												}
											}
											else if (rge.Content.GetType() == typeof(double) && value.GetType() == typeof(double))
											{
												double text1 = (double)value;
												double text2 = (double)rge.Content;
												if (text1.CompareTo(text2) == 0)
												{
													skipRefresh = true;
												}
											}
											else if (rge.Content.GetType() == typeof(float) && value.GetType() == typeof(float))
											{
												float text1 = (float)value;
												float text2 = (float)rge.Content;
												if (text1.CompareTo(text2) == 0)
												{
													skipRefresh = true;
												}
											}
											else if (rge.Content.GetType() == typeof(bool) && value.GetType() == typeof(bool))
											{
												bool text1 = (bool)value;
												bool text2 = (bool)rge.Content;
												if (text1.CompareTo(text2) == 0)
												{
													skipRefresh = true;
												}
											}
											else if (rge.Content.GetType() == typeof(DateTime) && value.GetType() == typeof(DateTime))
											{
												DateTime text1 = (DateTime)value;
												DateTime text2 = (DateTime)rge.Content;
												if (text1.CompareTo(text2) == 0)
												{
													skipRefresh = true;
												}
											}
										}
										if (!skipRefresh)
											rge.Content = value;
									}
								}
							}
							catch (Exception)
							{
							}
							bool GridCellMouseOver = false;


							GridCell cmouseOver = GridControl.gridCellMouseOver;
							// Hover follows the selection mode: the exact cell, the whole column
							// under the mouse, or the whole row.
							if (gridHost.SelectionMode == DataGrid.SELECTION_MODE.CELL_SELECT)
							{
								GridCellMouseOver = cmouseOver != null
									&& cmouseOver.RowItem == rowitem
									&& cmouseOver.ColumnItem == colitem
									;
							}
							else if (gridHost.SelectionMode == DataGrid.SELECTION_MODE.FULL_COLUMN_SELECT)
							{
								GridCellMouseOver = cmouseOver != null && cmouseOver.ColumnItem == colitem;
							}
							else if (gridHost.SelectionMode == DataGrid.SELECTION_MODE.FULL_ROW_SELECT)
							{
								GridCellMouseOver = cmouseOver != null && cmouseOver.RowItem == rowitem;
							}

							// Locked cells never show hover.
							bool lockedCell = IsLockedCell(rowitem, colitem);
							if (lockedCell)
								GridCellMouseOver = false;

							rge.IsSelected = selected;
							rge.IsHover = GridCellMouseOver;
						}
					}
					// Details go right below the row's cells, at X 0 in canvas coordinates.
					RenderRowDetails(rowitem, 0, rowItemBounds.Y + rowItemHeight);
				}


			}
			rmGridCell.RenderComplete();
			rmRowGroupHeader.RenderComplete();
			rmRowDetails.RenderComplete();

			// The border is hidden first, so every early return below leaves it hidden.
			borderRectangle.Visibility = Visibility.Collapsed;
			if (gridHost.SelectionBorderEnabled)
			{
                if (allCellsSelected)
                {
                    // While a cell is edited, the border is drawn only if that cell's editor
                    // activates on mouse move.
                    if (EditCell != null)
                    {
                        EditorActivationFlags editorActivationFlags = GetCellEditorActivationFlags(EditCell.RowItem, EditCell.ColumnItem);
                        if ((editorActivationFlags & EditorActivationFlags.MOUSE_MOVE) != EditorActivationFlags.MOUSE_MOVE)
                        {
                            return;
                        }
                    }

                    bool valid = true;
                    HierarchyItem rowItemToCheck = null;
                    // Every cell in the range must be selected by its row, column or itself. With
                    // details visible or grouping on, the range must also lie in a single row,
                    // because otherwise details or headers would fall inside the frame.
                    for (int ii = offsetRow; ii <= endRow && valid != false; ii++)
                    {
                        for (int jj = offsetCol; jj <= endCol && valid != false; jj++)
                        {
                            HierarchyItem checkRowItem = visibleRowItems[ii];
                            HierarchyItem checkColItem = visibleColItems[jj];
                            if (checkRowItem.RowDetailsVisiblity == Visibility.Visible
                                || (gridHost.GroupingColumns.Count > 0 && gridHost.GroupingEnabled)
                                )
                            {
                                if (rowItemToCheck == null)
                                    rowItemToCheck = checkRowItem;
                                else if (rowItemToCheck != checkRowItem)
                                    valid = false;
                            }
                            if (gridHost.RowsHierarchy.IsItemSelected(checkRowItem) || gridHost.ColumnsHierarchy.IsItemSelected(checkColItem) || IsCellSelected(checkRowItem, checkColItem))
                            {
                            }
                            else
                            {
                                valid = false;
                            }
                        }
                    }

                    if (valid)
                    {
                        Geometry cg = cellsAreaCanvas.Clip;
                        int width = this.gridHost.SelectionBorderWidth;
                        Rect cRect = boundingRect;
                        // At the canvas edge the frame is moved in one unit; elsewhere it grows
                        // one unit to cover the one-unit overlap between cells.
                        if (cRect.X == 0)
                            cRect.X += 1;
                        else
                            cRect.Width += 1;

                        if (cRect.Y == 0)
                            cRect.Y += 1;
                        else
                            cRect.Height += 1;
                        if (!this.cellsAreaCanvas.Children.Contains(borderRectangle))
                            cellsAreaCanvas.Children.Add(borderRectangle);

                        borderRectangle.Stroke = this.gridHost.SelectionBorderBrush;
                        borderRectangle.StrokeThickness = width;
                        borderRectangle.Width = (cRect.Width);
                        borderRectangle.Height = (cRect.Height);
                        borderRectangle.SetValue(Canvas.LeftProperty, cRect.X);
                        borderRectangle.SetValue(Canvas.TopProperty, cRect.Y);
                        borderRectangle.Visibility = Visibility.Visible;
                        // The high Z index keeps the frame above every cell element.
                        borderRectangle.SetValue(Canvas.ZIndexProperty, 10000);
                        cellsAreaCanvas.Clip = cg;
                    }
                }
            }
		}
		/// <summary>
		/// Places the editor one unit inside the cell on each side. Example: r (100, 40, 81, 26)
		/// puts it at (101, 41) with size 79 by 24. Each property is written only when it differs.
		/// </summary>
		void UpdateEditorBounds(FrameworkElement element, Rect rect)
		{
			if (element == null)
				return;
			if (element.Width != rect.Width - 2)
			{
				element.Width = rect.Width - 2;
			}
			if (element.Height != rect.Height - 2)
			{
				element.Height = rect.Height - 2;
			}
			if ((double)element.GetValue(Canvas.LeftProperty) != rect.X + 1)
			{
				element.SetValue(Canvas.LeftProperty, rect.X + 1);
			}
			if ((double)element.GetValue(Canvas.TopProperty) != rect.Y + 1)
			{
				element.SetValue(Canvas.TopProperty, rect.Y + 1);
			}
		}
		void UnsubscribeControlEvents(RowGroupHeaderElement control)
		{
			control.Expanding -= new EventHandler(control_Toggle);
			control.Collapsing -= new EventHandler(control_Toggle);
		}
		void SubscribeControlEvents(RowGroupHeaderElement control)
		{
			control.Expanding += new EventHandler(control_Toggle);
			control.Collapsing += new EventHandler(control_Toggle);
		}
		/// <summary>
		/// Expanding and collapsing both go to the grid's toggle handler for the header's row.
		/// </summary>
		void control_Toggle(object sender, EventArgs e)
		{
			RowGroupHeaderElement control = (RowGroupHeaderElement)sender;
			if (control != null && control.OwnerRow != null)
			{
				gridHost.HandleItemToggleClick(control.OwnerRow);
			}

		}

		/// <summary>
		/// Registers span children for an anchor cell that is not itself a child. It handles a
		/// horizontal, a vertical or a two-axis span, counting from the anchor's visible indices r
		/// and c. A child is kept only if it is visible, a leaf and under the same parent as the
		/// anchor. The anchor keeps its child list only when at least one child was found.
		/// </summary>
		private void CalculateVisibleMergedCells(List<HierarchyItem> visibleColItems, List<HierarchyItem> visibleRowItems, int r, HierarchyItem rowitem, int c, HierarchyItem colitem, RowColItemPair rowColItem, List<RowColItemPair> cellChildren, int colSpan, int rowSpan)
		{

			if (rowColItem == null)
			{
				if (colSpan > 1 && rowSpan == 1)
				{
					RowColItemPair r_c_pair = new RowColItemPair(rowitem, colitem);
					List<RowColItemPair> childrenCells = new List<RowColItemPair>();
					for (int ic = 1; ic < colSpan; ic++)
					{
						// Example: colSpan 3 at c = 4 tests visibleColItems[5] and [6]; an index
						// past the end of the list gives null and is left out.
						HierarchyItem visibleColItem = (visibleColItems.Count > c + ic) ? visibleColItems[c + ic] : null;
						if (visibleColItem != null
							&& visibleColItem.ItemsCount == 0
							&& rowitem.ItemsCount == 0
							&& visibleColItem.ParentItem == colitem.ParentItem
							)
						{
							this.SetCellInMerge(rowitem, visibleColItem, r_c_pair);
							childrenCells.Add(new RowColItemPair(rowitem, visibleColItem));
						}
					}
					if (childrenCells.Count > 0)
					{
						this.SetCellMergeChildren(rowitem, colitem, childrenCells);
					}
				}
				if (rowSpan > 1 && colSpan == 1)
				{
					RowColItemPair r_c_pair = new RowColItemPair(rowitem, colitem);
					List<RowColItemPair> childrenCells = new List<RowColItemPair>();
					for (int ir = 1; ir < rowSpan; ir++)
					{
						HierarchyItem visibleRowItem = (visibleRowItems.Count > r + ir) ? visibleRowItems[r + ir] : null;
						if (visibleRowItem != null
							&& visibleRowItem.ParentItem == rowitem.ParentItem
							&& visibleRowItem.ItemsCount == 0
							&& colitem.ItemsCount == 0
							)
						{
							this.SetCellInMerge(visibleRowItem, colitem, r_c_pair);
							childrenCells.Add(new RowColItemPair(visibleRowItem, colitem));
						}
					}
					if (childrenCells.Count > 0)
					{
						this.SetCellMergeChildren(rowitem, colitem, childrenCells);
					}

				}

				// The anchor itself (offset 0, 0) is skipped; every other pair in the rectangle is
				// tested.
				if (colSpan > 1 && rowSpan > 1)
				{
					RowColItemPair r_c_pair = new RowColItemPair(rowitem, colitem);
					List<RowColItemPair> childrenCells = new List<RowColItemPair>();
					for (int jj = 0; jj < colSpan; jj++)
					{
						for (int ii = 0; ii < rowSpan; ii++)
						{
							if (ii == 0 && jj == 0)
								continue;
							HierarchyItem visibleRowItem = (visibleRowItems.Count > r + ii) ? visibleRowItems[r + ii] : null;
							HierarchyItem visibleColItem = (visibleColItems.Count > c + jj) ? visibleColItems[c + jj] : null;
							if (visibleRowItem != null
								&& visibleColItem != null && visibleRowItem.ParentItem == rowitem.ParentItem
								&& visibleColItem.ParentItem == colitem.ParentItem
								&& visibleRowItem.ItemsCount == 0
								&& visibleColItem.ItemsCount == 0
								)
							{
								this.SetCellInMerge(visibleRowItem, visibleColItem, r_c_pair);
								childrenCells.Add(new RowColItemPair(visibleRowItem, visibleColItem));
							}
						}
					}
					if (childrenCells.Count > 0)
					{
						this.SetCellMergeChildren(rowitem, colitem, childrenCells);
					}
				}
			}
		}
		/// <summary>
		/// Only the size changes; X and Y stay at the anchor's position.
		/// </summary>
		private void GetMergedArea(HierarchyItem rowitem, HierarchyItem colitem, ref Rect rect)
		{
			System.Windows.Size size = GetSpannedCellSize(rowitem, colitem);
			rect.Width = size.Width;
			rect.Height = size.Height;
		}

		/// <summary>
		/// The locals arrive swapped from the ref call, so rowitem holds the column item. The
		/// constructor call swaps them back, so the GridCell receives the row first. Returns null
		/// when the point is outside the cells or on a grouping column.
		/// </summary>
		public GridCell HitTest(Point point)
		{
			HierarchyItem colitem = null;
			HierarchyItem rowitem = null;
			int hitRowItem = -1;
			int hitColItem = -1;


			if (!HitTest(point, ref rowitem, ref colitem, ref hitRowItem, ref hitColItem))
				return null;
			else
			{
				GridCell rtrnCell = new GridCell(colitem, rowitem, this);
				return rtrnCell;
			}


		}
		/// <summary>
		/// Finds the leaf item under the point in each hierarchy. The returned indices are
		/// ItemIndex values, meaning positions among siblings, and -1 when nothing was hit. A hit
		/// on a grouping column returns false.
		/// </summary>
		internal bool HitTest(Point point, ref HierarchyItem colHierarchyItem, ref HierarchyItem rowHierarchyItem, ref int refHitRow, ref int refHitCol)
		{

			int colItem = -1;
			int rowItem = -1;


			colHierarchyItem = gridHost.ColumnsHierarchy.PointToLeafItem(point, ref colItem);
			rowHierarchyItem = gridHost.RowsHierarchy.PointToLeafItem(point, ref rowItem);

			if (gridHost.ColumnsHierarchy.IsGroupingColumn(colHierarchyItem))
				return false;

			if (colHierarchyItem != null)
				refHitCol = colHierarchyItem.ItemIndex;
			else
				refHitCol = -1;
			if (rowHierarchyItem != null)
				refHitRow = rowHierarchyItem.ItemIndex;
			else
				refHitRow = -1;

			return colHierarchyItem != null && rowHierarchyItem != null;

		}
		public void UnlockAllCells()
		{
			// Empties only the CellLock table; other cell properties stay.
			cellProperties.Clear("CellLock");
		}
		public void LockCell(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			cellProperties.SetPropertyValue("CellLock", hashKey, true);
		}
		public void UnlockCell(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			// Storing null makes IsLockedCell read the cell as unlocked.
			cellProperties.SetPropertyValue("CellLock", hashKey, null);
		}
		public bool IsLockedCell(HierarchyItem rowItem, HierarchyItem columnItem)
		{
			long hashKey = DataGrid.ComputeHash(columnItem, rowItem);
			object lockedState = cellProperties.GetPropertyValue("CellLock", hashKey);
			if (lockedState == null)
				return false;
			else
				return (bool)lockedState;
		}
		protected internal virtual void OnPropertyChanged(string propertyName)
		{
			switch (propertyName)
			{
				default:
					break;
			}
		}

		/// <summary>
		/// Adds the cells area origin, turning a canvas point into a point in the grid's
		/// coordinates for HitTest.
		/// </summary>
		private Point PointToParent(Point p)
		{
			return new Point(p.X + bounds.X, p.Y + bounds.Y);
		}
		/// <summary>
		/// Subtracts the viewport origin, turning a draw-bounds point into viewport coordinates.
		/// </summary>
		private Point PointViewPortToAbsolute(Point p)
		{
			return new Point(p.X - this.viewPort.X, p.Y - this.viewPort.Y);
		}

		/// <summary>
		/// Hit-tests one unit above the cell's top edge, one unit in from its left. Example: Bounds
		/// at (50, 40) test (51, 39) after both conversions. Returns null past the top row.
		/// </summary>
		public GridCell GetCellAbove(GridCell cell)
		{
			System.Windows.Point p = PointToParent(PointViewPortToAbsolute(new Point(cell.Bounds.X + 1, cell.Bounds.Y - 1)));
			GridCell newCell = this.HitTest(p);
			return newCell;
		}
		/// <summary>
		/// Tests one unit below the cell's bottom edge; null past the last row.
		/// </summary>
		public GridCell GetCellBelow(GridCell cell)
		{
			System.Windows.Point p = PointToParent(PointViewPortToAbsolute(new Point(cell.Bounds.X + 1, cell.Bounds.Bottom + 1)));
			GridCell newCell = this.HitTest(p);
			return newCell;
		}
		/// <summary>
		/// Tests one unit left of the cell's left edge; null past the first column.
		/// </summary>
		public GridCell GetCellLeft(GridCell cell)
		{
			System.Windows.Point p = PointToParent(PointViewPortToAbsolute(
				new Point(cell.Bounds.X - 1, cell.Bounds.Y + 1)));
			GridCell newCell = this.HitTest(p);
			return newCell;
		}
		/// <summary>
		/// Tests one unit right of the cell's right edge; null past the last column.
		/// </summary>
		public GridCell GetCellRight(GridCell cell)
		{
			System.Windows.Point p = PointToParent(PointViewPortToAbsolute(new Point(cell.Bounds.Right + 1, cell.Bounds.Y + 1)));
			GridCell newCell = this.HitTest(p);
			return newCell;
		}
		/// <summary>
		/// Fills the grid's shared measuring element with the cell's style, context and template or
		/// value, as DrawMatrixData does. It measures with unlimited space and returns DesiredSize.
		/// A failing measure is ignored, and whatever DesiredSize then holds is returned.
		/// </summary>
		internal System.Windows.Size MeasureBestFitSize(HierarchyItem rowitem, HierarchyItem colitem)
		{
			GridCellElement gce = gridHost.MeasureGridCellElement;
			object value = GetCellValue(rowitem, colitem);
			System.Windows.Style newStyle = GetCellStyle(rowitem, colitem);
			if (gce.Style != newStyle)
				gce.Style = newStyle;

			object newContext = GetCellDataContext(rowitem, colitem);
			if (gce.DataContext != newContext)
			{
				gce.DataContext = newContext;
			}

			DataTemplate dataTemplate = GetCellDataTemplate(rowitem, colitem);
			if (dataTemplate != null)
			{
				try
				{
					FrameworkElement fec = (FrameworkElement)dataTemplate.LoadContent();
					if (fec != null)
					{
						fec.Width = gce.Width;
						fec.Height = gce.Height;
						gce.Content = fec;
					}
				}
				catch (Exception)
				{
					gce.Content = value;
				}
				newContext = gce.DataContext != null ? gce.DataContext : value;
				if (gce.Content is FrameworkElement)
					((FrameworkElement)gce.Content).DataContext = newContext;
			}
			else
			{
				gce.Content = value;
			}
			gridHost.MeasureGridCellElement.InvalidateMeasure();
			try
			{
				gridHost.MeasureGridCellElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			}
			catch (Exception)
			{
			}
			Size s = gridHost.MeasureGridCellElement.DesiredSize;
			return s;
		}

		/// <summary>
		/// Reads every non-empty cell along the item, skipping group-level rows in a grouped grid.
		/// It returns false on any value of another type or any exception. For DateTime it also
		/// tracks min and max. With no cells it returns true, leaving minValue at DateTime.MaxValue
		/// and maxValue at DateTime.MinValue.
		/// </summary>
		internal bool GetCellsMinMaxDate(HierarchyItem item, Type type, ref DateTime minValue, ref DateTime maxValue)
		{
			try
			{
				List<GridCell> cells = new List<GridCell>();
				GetCells(ref cells, item, false);
				if (type == typeof(DateTime))
				{
					minValue = DateTime.MaxValue;
					maxValue = DateTime.MinValue;
				}

				foreach (GridCell cell in cells)
				{
					// Rows shallower than the number of grouping columns are group rows, so their
					// values are left out.
					if (gridHost.GroupingEnabled && cell.RowItem.Depth < gridHost.GroupingColumns.Count)
						continue;
					object value = GetCellValue(cell.RowItem, cell.ColumnItem);
					if (value == null || value.GetType() != type)
						return false;
					if (type == typeof(DateTime))
					{
						if ((DateTime)value > maxValue)
						{
							maxValue = (DateTime)value;
						}
						if ((DateTime)value < minValue)
						{
							minValue = (DateTime)value;
						}
					}
				}


			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
