/*
 * Binds the grid to its ItemsSource and sorts one hierarchy, rows or columns, by the cell values
 * found under a single item of the other hierarchy. SortByValueInternal stores that item and the
 * direction in sortColumnItem or sortRowItem and a DESC flag, then hands the other hierarchy's
 * Items and SummaryItems to CollectionSortInternal with a DefaultValueComparer, which reads the
 * stored item back. CollectionSort reorders a list while keeping a trailing total item last, a
 * leading run of fixed items first and span-covered items directly after their span owner, then
 * renumbers the items. After any reorder or sort removal the owner hierarchy runs PreRender and
 * UpdateVisibleLeaves, and a columns hierarchy also runs UpdateBounds and a second PreRender.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Printing;
using System.Windows.Browser;
using System.IO.IsolatedStorage;
using System.Windows.Markup;

namespace RalleLio.Silverlight.Controls
{
    public partial class DataGrid : UserControl
    {
        /// <summary>
        /// Identifies the ItemsSource DependencyProperty.
        /// </summary>
        /// <value>The ItemsSource DependencyProperty</value>
        public static readonly DependencyProperty ItemsSourceProperty =
          DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGrid), new PropertyMetadata(OnItemsSourceChanged));

        /// <summary>
        /// Gets or sets the collection the grid takes its data from.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Binds the grid to the new source: the bound fields are generated again and the rows,
        /// columns and cells are read from the data, between BindingStart and BindingComplete.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback runs on each ItemsSource change, and BindingStart and BindingComplete
            // are raised only when handlers are attached.
            DataGrid grid = (DataGrid)d;
            if (grid.BindingStart != null)
                grid.BindingStart(grid, EventArgs.Empty);
            // Bound fields are regenerated before the refresh, so the data is read using the
            // fields built for the new source.
            grid.AutoGenerateBoundFields();
            grid.RefreshDataFromDataSource();
            if (grid.BindingComplete != null)
                grid.BindingComplete(grid, EventArgs.Empty);
        }



        /// <summary>
        /// Orders two items of one hierarchy by their cells under the current sort item, or through
        /// GridCellSortComparer when one is set.
        /// </summary>
        private class DefaultValueComparer : IComparer<HierarchyItem>
        {
            public int Compare(HierarchyItem item1, HierarchyItem item2)
            {
                DataGrid grid = item1.Hierarchy.GridControl;
                // A rows item is compared under sortColumnItem and a columns item under
                // sortRowItem, so the matching field must be set before sorting starts.
                HierarchyItem sortAgainst = item1.IsRowsHierarchyItem ? grid.sortColumnItem : grid.sortRowItem;

                object val1 = null, val2 = null;

                GridCell cell1 = null, cell2 = null;
                
                CellsArea cellsArea = item1.Hierarchy.GridControl.CellsArea;
                // GetCellValue and GridCell take the rows item first and the columns item second,
                // so the argument order follows which hierarchy sortAgainst belongs to.
                if (sortAgainst.IsColumnsHierarchyItem)
                {
                    if (grid.GridCellSortComparer != null)
                    {
                        cell1 = new GridCell(item1, sortAgainst, cellsArea);
                        cell2 = new GridCell(item2, sortAgainst, cellsArea);
                    }
                    else
                    {
                        val1 = cellsArea.GetCellValue(item1, sortAgainst);
                        val2 = cellsArea.GetCellValue(item2, sortAgainst);
                    }
                }
                else
                {
                    if (grid.GridCellSortComparer != null)
                    {
                        cell1 = new GridCell(sortAgainst, item1, cellsArea);
                        cell2 = new GridCell(sortAgainst, item2, cellsArea);
                    }
                    else
                    {
                        val1 = cellsArea.GetCellValue(sortAgainst, item1);
                        val2 = cellsArea.GetCellValue(sortAgainst, item2);
                    }
                }

                // When a custom comparer is set, it alone decides the order and the fallback below
                // is skipped.
                if (grid.GridCellSortComparer != null)
                {
                    return grid.GridCellSortComparer.Compare(cell1, cell2);
                }
                else
                {
                    // While both values are null or the same object, the comparison descends to
                    // the first child, or else the first summary item, of each item and compares
                    // those cells instead; it stops when levels differ or either side has nothing
                    // to descend into.
                    while ((val1 == null && val2 == null) || (val1 == val2))
                    {
                        if (item1.itemLevel == item2.itemLevel)
                        {
                            if (item1.Items.Count != 0 && item2.Items.Count != 0)
                            {
                                item1 = item1.Items[0];
                                item2 = item2.Items[0];
                            }
                            else if (item1.SummaryItems.Count != 0 && item2.SummaryItems.Count != 0)
                            {
                                item1 = item1.SummaryItems[0];
                                item2 = item2.SummaryItems[0];
                            }
                            else
                            {
                                break;
                            }

                            // After descending, the item's hierarchy picks the argument order
                            // again, as above.
                            if (item1.IsRowsHierarchyItem)
                            {
                                val1 = cellsArea.GetCellValue(item1, sortAgainst);
                                val2 = cellsArea.GetCellValue(item2, sortAgainst);
                            }
                            else
                            {
                                val1 = cellsArea.GetCellValue(sortAgainst, item1);
                                val2 = cellsArea.GetCellValue(sortAgainst, item2);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Nulls become empty strings so the ToString calls below cannot fail; an empty
                    // string does not parse as a number, so a null is compared as text.
                    FormatNullValues(ref val1);
                    FormatNullValues(ref val2);

                    double d1 = 0, d2 = 0;
                    // Both values must parse for a numeric comparison, for example 10 against 9
                    // gives a positive result; if either fails, "10" and "9" are compared as
                    // strings and "10" comes first.
                    if (double.TryParse(val1.ToString(), out d1) && double.TryParse(val2.ToString(), out d2))
                    {
                        return d1.CompareTo(d2);
                    }
                    else
                    {
                        return val1.ToString().CompareTo(val2.ToString());
                    }

                }

            }
        }

        /// <summary>
        /// Inverts the wrapped Comparer's result to give a descending order; Comparer must be set
        /// before use.
        /// </summary>
        private class ReverseComparer : IComparer<HierarchyItem>
        {
            public IComparer<HierarchyItem> Comparer { get; set; }
            public int Compare(HierarchyItem item1, HierarchyItem item2)
            {
                return -Comparer.Compare(item1, item2);
            }
        }

        /// <summary>
        /// Column resize states, from no resize, through ready, to resizing.
        /// </summary>
        private enum COL_RESIZE_STATES : int
        {
            NO_RESIZE,
            READY_RESIZE,
            RESIZING
        }

        private enum CURSOR_TYPE : int
        {
            ARROW,
            CROSS,
            COLUMN_RESIZE,
            ROW_RESIZE,
            HAND
        }

        /// <summary>
        /// NO_SELECT is -1, outside the 0 to 2 range of the other selection kinds.
        /// </summary>
        private enum INTERNAL_SELECT_MODE : int
        {
            NO_SELECT = -1,
            COL_SELECT = 0,
            ROW_SELECT = 1,
            CELLS_SELECT = 2
        }

        /// <summary>
        /// Public choice between selecting whole rows, whole columns or single cells.
        /// </summary>
        public enum SELECTION_MODE : int
        {
            FULL_ROW_SELECT,
            FULL_COLUMN_SELECT,
            CELL_SELECT
        }

        /// <summary>
        /// Delegate types for the grid's events; each receives the sender and an event-args object
        /// of the named kind.
        /// </summary>
        public delegate void GridBindField(object sender, BoundFieldEventArgs args);

        public delegate void GridCellCancelEventHandler(object sender, GridCellCancelEventArgs args);

        public delegate void GridCellEditorActivateEventHandler(object sender, EditorActivationCancelEventArgs args);

        public delegate void GridCellEventHandler(object sender, GridCellEventArgs args);

        public delegate void GridCellMouseEventHandler(object sender, GridCellMouseEventArgs args);

        public delegate void GridCellValueNeededEventHandler(object sender, CellValueNeededEventArgs args);

        public delegate void GridToolTipEventHandler(object sender, GridToolTipEventArgs args);

        public delegate void HierarchyItemCancelEventHandler(object sender, HierarchyItemCancelEventArgs args);

        public delegate void HierarchyItemDragCancelEventHandler(object sender, HierarchyItemDragCancelEventArgs args);

        public delegate void HierarchyItemDragEventHandler(object sender, HierarchyItemDragEventArgs args);

        public delegate void HierarchyItemEventHandler(object sender, HierarchyItemEventArgs args);

        /// <summary>
        /// Sorts list in place with comparer and then sets each item's index to its new position.
        /// Example: [F1, F2, A, B, Total] with fixedItemsCount above zero keeps F1 and F2 in front,
        /// sorted among themselves, sorts A and B, and appends Total, giving indices 0 to 4.
        /// </summary>
        private void CollectionSort(Hierarchy listOwnerHierarchy, HierarchyItem listOwnerItem,
             List<HierarchyItem> list, int fixedItemsCount, IComparer<HierarchyItem> comparer)
        {

            // A total item is taken off the end so it is not sorted and is added back last.
            HierarchyItem totalItem = list[list.Count - 1];
            if (totalItem.IsTotal)
                list.RemoveAt(list.Count - 1);

            Dictionary<HierarchyItem, List<HierarchyItem>> cellSpans = null;

            // Items covered by a cell span whose owner is a child of listOwnerItem are pulled out,
            // keyed by that owner, so they move with it instead of being sorted on their own.
            if (CellsArea.CellSpanGroupsCount > 0)
            {
                cellSpans = new Dictionary<HierarchyItem, List<HierarchyItem>>();
                List<CellSpan> cellSpansLocal = CellsArea.GetCellSpansList();
                foreach (CellSpan cellSpan in cellSpansLocal)
                {
                    HierarchyItem item = null;
                    int spanCount = -1;
                    // The span's owner and span length come from the side matching
                    // listOwnerHierarchy.
                    if (listOwnerHierarchy.IsColumnsHierarchy)
                    {
                        item = cellSpan.ColumnItem;
                        spanCount = cellSpan.ColumnsCount;
                    }
                    else
                    {
                        item = cellSpan.RowItem;
                        spanCount = cellSpan.RowsCount;
                    }
                    if (item.ParentItem == listOwnerItem)
                    {
                        List<HierarchyItem> managedCellSpans = new List<HierarchyItem>();
                        // Covered items are looked up by the owner's ItemIndex, which must still
                        // match its position in list; only the end of the list has changed so far.
                        // An owner at index 2 spanning 3 covers the items at 3 and 4.
                        for (int i = 1; i < spanCount; i++)
                        {
                            managedCellSpans.Add(list[item.ItemIndex + i]);
                        }
                        cellSpans.Add(item, managedCellSpans);
                    }
                }
                foreach (var cellSpan in cellSpans)
                {
                    List<HierarchyItem> managedCellsSpans = cellSpan.Value;
                    foreach (var managedCellSpan in managedCellsSpans)
                    {
                        list.Remove(managedCellSpan);
                    }
                }
            }


            // fixedItemsCount is only tested against zero; the fixed run is the leading items
            // whose Fixed flag is set, up to the first item without it.
            if (fixedItemsCount > 0)
            {
                List<HierarchyItem> fixedItems = new List<HierarchyItem>();
                for (int i = 0; i < list.Count; i++)
                {
                    if (!list[i].Fixed)
                        break;

                    fixedItems.Add(list[i]);
                }
                list.RemoveRange(0, fixedItems.Count);
                list.Sort(comparer);
                fixedItems.Sort(comparer);
                for (int i = 0; i < fixedItems.Count; i++)
                {
                    list.Insert(i, fixedItems[i]);
                }
            }
            else
            {
                list.Sort(comparer);
            }

            // Each owner's covered items are put back directly after the owner's new position.
            if (cellSpans != null && cellSpans.Count > 0)
            {
                var keysEnumerator = cellSpans.GetEnumerator();
                while (keysEnumerator.MoveNext())
                {
                    var key = keysEnumerator.Current.Key;
                    var managedItems = keysEnumerator.Current.Value;
                    int index = list.IndexOf(key);
                    list.InsertRange(index + 1, managedItems);
                }
            }

            if (totalItem.IsTotal)
                list.Add(totalItem);

            // Indices are reset only after all moves so each item's index equals its final
            // position.
            for (int i = 0; i < list.Count; i++)
            {
                list[i].SetItemIndex(i);
            }

        }

        /// <summary>
        /// Undoes a value sort on a collection: an empty collection is left untouched, otherwise
        /// the rendered items are rebuilt from the fixed state and the hierarchy is prepared for
        /// rendering again.
        /// </summary>
        private void CollectionRemoveSort(HierarchyItemsCollection collection)
        {

            if (collection.Count == 0)
                return;

            collection.RePopulateRenderedItemsBasedOnFixedState();

            collection.OwnerHierarchy.PreRender();
            collection.OwnerHierarchy.UpdateVisibleLeaves();

            if (collection.OwnerHierarchy.IsColumnsHierarchy)
            {
                collection.OwnerHierarchy.UpdateBounds();
                collection.OwnerHierarchy.PreRender();
            }

            // The collection is marked unsorted, with its order in sync.
            collection.isSorted = false;
            collection.isSortOrderInSync = true;


        }

        /// <summary>
        /// A columns item sorts the rows hierarchy and sets rowsSortingByValIsDESC; a rows item
        /// sorts the columns hierarchy and sets columnsSortingByValIsDESC. The sort item is stored
        /// first because DefaultValueComparer reads it during the sort.
        /// </summary>
        internal void SortByValueInternal(HierarchyItem item, bool isDESCSort)
        {
            Hierarchy localHierarchy = ColumnsHierarchy;
            if (item.IsColumnsHierarchyItem)
            {
                sortColumnItem = item;
                rowsSortingByValIsDESC = isDESCSort;
                localHierarchy = RowsHierarchy;
            }
            else
            {
                sortRowItem = item;
                columnsSortingByValIsDESC = isDESCSort;
            }

            // Items and SummaryItems are sorted separately, in the same direction.
            SortByValueInternal(localHierarchy.Items, isDESCSort);
            SortByValueInternal(localHierarchy.SummaryItems, isDESCSort);

        }

        private void SortByValueInternal(HierarchyItemsCollection collection, bool isDESCSort)
        {

            if (collection.Count == 0)
                return;

            // Each call gets a new DefaultValueComparer; it keeps no state and reads the sort item
            // from the grid.
            CollectionSortInternal(collection, isDESCSort, true, new DefaultValueComparer());

            collection.OwnerHierarchy.PreRender();
            collection.OwnerHierarchy.UpdateVisibleLeaves();

            if (collection.OwnerHierarchy.IsColumnsHierarchy)
            {
                collection.OwnerHierarchy.UpdateBounds();
                collection.OwnerHierarchy.PreRender();
            }

            collection.isSorted = true;
            collection.isSortOrderInSync = true;

        }

        /// <summary>
        /// Clears a value sort started from item: the other hierarchy's collections are reset and
        /// only the sort item field on item's own side is cleared.
        /// </summary>
        internal void RemoveValueSort(HierarchyItem item)
        {
            Hierarchy localHierarchy = null;
            if (item.IsRowsHierarchyItem)
            {
                localHierarchy = ColumnsHierarchy;
            }
            else
            {
                localHierarchy = RowsHierarchy;
            }

            CollectionRemoveSort(localHierarchy.Items);
            CollectionRemoveSort(localHierarchy.SummaryItems);

            if (item.IsColumnsHierarchyItem)
            {
                sortColumnItem = null;
            }
            else
            {
                sortRowItem = null;
            }
        }

        /// <summary>
        /// Resets all four collections of both hierarchies, clears both sort items and sets both
        /// directions back to ascending.
        /// </summary>
        public void RemoveSort()
        {
            CollectionRemoveSort(RowsHierarchy.Items);
            CollectionRemoveSort(RowsHierarchy.SummaryItems);
            CollectionRemoveSort(ColumnsHierarchy.Items);
            CollectionRemoveSort(ColumnsHierarchy.SummaryItems);

            sortRowItem = null;
            sortColumnItem = null;
            rowsSortingByValIsDESC = false;
            columnsSortingByValIsDESC = false;

        }

        /// <summary>
        /// Gives internal code access to the grid's measureItem element.
        /// </summary>
        internal HierarchyItemElement MeasureHierarchyItemElement
        {
            get
            {
                return measureItem;
            }
        }

        /// <summary>
        /// Gives internal code access to the grid's measureGridCell element.
        /// </summary>
        internal GridCellElement MeasureGridCellElement
        {
            get
            {
                return measureGridCell;
            }
        }

        private static void FormatNullValues(ref object val)
        {
            if (val == null)
                val = "";
        }

        
    }

}
