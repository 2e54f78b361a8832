using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.Windows.Automation;
using System.Windows.Resources;

namespace RalleLio.Silverlight.Controls {
    // DataGrid ENUMS.

    /// <summary>
    /// <para>Specifies the state of the data binding operations for a DataGrid.</para>
    /// </summary>
    public enum GridBindingState {
        /// <summary>
        /// No bound fields are defined, so no data binding.
        /// </summary>
        NoDefinedBoundFields,
        /// <summary>
        /// Only auto bound fields are defined, normal binding.
        /// </summary>
        AutoBoundFieldsDefined,
        /// <summary>
        /// At least one unbound field is defined, bind only to the unbound fields.
        /// </summary>
        UnboundFieldsDefined
    }

    /// <summary>
    /// Specifies the grid lines display mode.
    /// </summary>
    public enum GridLinesDisplayMode {
        /// <summary>
        /// Default grid lines display mode
        /// </summary>
        Default,
        /// <summary>
        /// None, grid lines are not displayed
        /// </summary>
        None,
        /// <summary>
        /// Grid lines are displayed on both directions
        /// </summary>
        Both,
        /// <summary>
        /// Grid lines are displayed only on vertical direction
        /// </summary>
        Vertical,
        /// <summary>
        /// Grid lines are displayed only on horizontal direction
        /// </summary>
        Horizontal
    }

    /// <summary>
    /// <para>The DataGrid control allows you to easily create pivot grids
    /// or ad-hoc reports with OLAP-style display. The features of this control let you build a report that is
    /// clear and intuitive for viewing and browsing data.</para>
    /// </summary>
    /// <remarks>
    /// <para>The DataGrid displays data as an arrangement of cells in a grid or as a pivot
    /// table. The organization of data in this grid is typically based on the underlying data source,
    /// although the grid is flexible enough to accommodate user interaction that may slice, dice, filter,
    /// rearrange, re-order, and group or ungroup the data, without requiring a change in the data source.</para>
    /// </remarks>
    public partial class DataGrid : UserControl {
        private HierarchyItem colItemRangeSelectionBeg = null;
        private HierarchyItem rowItemRangeSelectionBeg = null;
        private HierarchyItem colItemRangeSelectionEnd = null;
        private HierarchyItem rowItemRangeSelectionEnd = null;
        internal GridCell cellKBRangeSelectionStart = null;
        internal GridCell cellKBRangeSelectionEnd = null;

        //-------------------------------------------------------------------
        #region Private Members and Constants Declarations
        //-------------------------------------------------------------------
        /// <summary>
        /// Determines the state of data binding operations for this grid.
        /// </summary>
        private GridBindingState bindingState = GridBindingState.NoDefinedBoundFields;

        //
        // determines if grouping is enabled (indirectly)
        //
        private bool isGroupingEnabled;
        internal bool bindingInProgress = false;

        private bool _pivotValuesOnRows = false;

        // keeps track of the index representation
        private Dictionary<HierarchyItem, List<int>> hashPivotItemsToTableRows = new Dictionary<HierarchyItem, List<int>>();

        private MenuItem menuItemSortAsc;
        private MenuItem menuItemSortDesc;
        private MenuItem menuItemSortClear;
        private MenuItem menuItemFilter;
        private MenuItem menuItemFilterClear;

        /// <summary>
        /// The item last clicked with the right mouse button.
        /// This is used as a reference point for the context menu
        /// </summary>
        private HierarchyItem itemContextMenuHit;

        internal RenderingManager<HierarchyItem> rmRowsHierarchy;

        private int refreshCnt = 0;
        private int refreshCallCnt = 0;

        private bool isForcedRefresh;

        //
        // updating means the control has been suspended with a BeginUpdate()
        //
        private bool isUpdating;

        // this is the rectangle set when we call Refresh() with parameters on the control
        private System.Windows.Rect rectNow;

        // by default each grid cell is an element, on small tiny grids that use the same data (the tooltip)
        // this flag secifies if we should use virtual cells with some restrictions instead.
        internal bool useVirtualCellsByDefault = false;
        private CURSOR_TYPE currentCursorType;
        private bool enableToolTips;

        private Point currentPosition;
        private Point selectStartPosition;

        private GridLinesDisplayMode gridLinesDisplayMode = GridLinesDisplayMode.Default;
        #endregion
        //-------------------------------------------------------------------
        #region Declaration Section
        //-------------------------------------------------------------------
        //
        // DataGrid DELEGATES
        //
        private GridToolTipEventHandler gridToolTipHandler;
        private HierarchyItemEventHandler hierarchyItemHandler1;
        private HierarchyItemEventHandler hierarchyItemHandler2;
        private HierarchyItemEventHandler hierarchyItemHandler3;
        private HierarchyItemEventHandler hierarchyItemHandler4;
        private HierarchyItemCancelEventHandler hierarchyItemCancelHandler1;
        private HierarchyItemCancelEventHandler hierarchyItemCancelHandler2;
        private HierarchyItemDragEventHandler hierarchyItemDragHandler1;
        private HierarchyItemDragEventHandler hierarchyItemDragHandler2;
        private HierarchyItemDragCancelEventHandler hierarchyItemDragCancelHandler1;
        private HierarchyItemDragCancelEventHandler hierarchyItemDragCancelHandler2;

        private GridCellEditorActivateEventHandler cellEditorActivateHandler1;

        private GridCellEventHandler cellHandler1;

        private GridCellEditorActivateEventHandler cellEditorActivateHandler2;
        private GridCellEventHandler cellHandler2;
        private GridCellCancelEventHandler cellCancelHandler1;

        private GridCellEventHandler cellHandler3;

        private GridCellCancelEventHandler cellCancelHandler2;
        private GridCellCancelEventHandler cellCancelHandler3;
        private GridCellMouseEventHandler cellMouseHandler1;
        private GridCellMouseEventHandler cellMouseHandler2;
        private GridCellMouseEventHandler cellMouseHandler3;
        private GridCellMouseEventHandler cellMouseHandler4;
        private GridCellMouseEventHandler cellMouseHandler5;
        private GridCellEventHandler cellHandler4;
        private GridCellEventHandler cellHandler5;
        private GridCellValueNeededEventHandler cellValueNeededHandler;

        private GridBindField bindFieldHandler;

        private EventHandler eventHandler1;

        private EventHandler eventHandler2;

        private EventHandler<GridRowDetailsEventArgs> rowDetailsHandler;
        #endregion 
        //-------------------------------------------------------------------
        #region Utilities
        //-------------------------------------------------------------------

        //
        // this is used by left, right and center buttons, for panning.
        //
        private int offsetX, offsetY;
        private COL_RESIZE_STATES colResizeState = COL_RESIZE_STATES.NO_RESIZE;
        internal HierarchyItem resizingItem;
        private INTERNAL_SELECT_MODE internalSelectMode;
        private RowsHierarchy rowsHierarchy;
        private ColumnsHierarchy columnsHierarchy;

        //
        // need to remember this, when a mouse cursor change is made in tooltip handling
        //
        private bool isTooltipCursorChange = false;
        private CellsArea cellsArea;
        private bool isPaintSuspended = false;

        private bool allowCopy = false;
        private bool allowPaste = false;

        private int selectedRowsCount = 0;
        private int selectedColumnsCount = 0;

        private bool cutOperation = false;

        internal HierarchyItem lastFocusedItem = null;
        private HierarchyItem focusedItem = null;

        private bool scrollTimerStarted;
        private bool canDrag;
        internal HierarchyItem draggingItem;
        private HierarchyItem lastDragItem;
        private ArrowDirection lastIndicatorDirection;
        private Point cursorPosition;
        private GridToolTipEventArgs toolTipEventArgs;
        internal GridCell gridCellMouseOver;
        private EventHandler eventHandler3;
        private Point lastScrollPosition;
        internal bool scrollOnSelection;
        private bool isMouseLeftButtonDown;
        private bool isActiveEditorFocused;
        private Rect mostRightItemBounds;
        internal bool rowsSortingByValIsDESC;
        internal bool columnsSortingByValIsDESC;
        internal HierarchyItem sortColumnItem;
        internal HierarchyItem sortRowItem;
        public IComparer<GridCell> GridCellSortComparer;

        internal Grid LayoutRoot;
        internal Canvas gridCanvas;
        internal HierarchyItemElement dragElement;
        internal Rectangle dragIndicator;
        internal ToolTip gridToolTip;
        internal System.Windows.Controls.Primitives.ScrollBar vScrollBar;
        internal System.Windows.Controls.Primitives.ScrollBar hScrollBar;
        internal HierarchyItemElement measureItem;
        internal GridCellElement measureGridCell;
        internal ContextMenu contextMenu;
        internal Window filteringWindow;
        internal TextBlock textBlockFilterBy;
        internal TextBlock textShowRowsWhere;
        internal TextBlock textValueFilter1;
        internal TextBlock textValueFilter2;
        internal TextBox textBoxValue1;
        internal TextBox textBoxValue2;
        internal DateTimeEditor dateTimeEditorValue1;
        internal DateTimeEditor dateTimeEditorValue2;
        internal ComboBox comboBoxFilters1;
        internal ComboBox comboBoxFilters2;
        internal RadioButton radioButtonFilterAND;
        internal RadioButton radioButtonFilterOR;
        internal Button btnFilterWindowOk;
        internal Button btnFilterWindowCancel;
        internal Line leftBorder;
        internal Line rightBorder;
        internal Line topBorder;
        internal Line bottomBorder;
        internal Rectangle disabledRect;

        /// <summary>
        /// Picks the data type used to build the filter dialog for an item's cells: double for any
        /// integer or floating type, DateTime for dates, string for everything else. A declared
        /// ContentType wins. Without one, the type is inferred from the cell values.
        /// </summary>
        private System.Type GetCellsDataType(HierarchyItem item) {
            Type dataType = typeof(string);
            bool hasContentType = item.ContentType != null;
            if (hasContentType) {
                if (item.ContentType == typeof(double) ||
                   item.ContentType == typeof(float) ||
                   item.ContentType == typeof(int) ||
                   item.ContentType == typeof(short) ||
                   item.ContentType == typeof(int) ||
                   item.ContentType == typeof(long) ||
                   item.ContentType == typeof(uint) ||
                   item.ContentType == typeof(ushort) ||
                   item.ContentType == typeof(uint) ||
                   item.ContentType == typeof(ulong)) {
                    dataType = typeof(double);
                } else if (item.ContentType == typeof(DateTime)) {
                    dataType = typeof(DateTime);
                }

                // This check runs after the non-nullable one, so a nullable content type such as
                // int? replaces the earlier result with double? or DateTime?.
                if (item.ContentType == typeof(double?) ||
                  item.ContentType == typeof(float?) ||
                  item.ContentType == typeof(int?) ||
                  item.ContentType == typeof(short?) ||
                  item.ContentType == typeof(int?) ||
                  item.ContentType == typeof(long?) ||
                  item.ContentType == typeof(uint?) ||
                  item.ContentType == typeof(ushort?) ||
                  item.ContentType == typeof(uint?) ||
                  item.ContentType == typeof(ulong?)) {
                    dataType = typeof(double?);
                } else if (item.ContentType == typeof(DateTime?)) {
                    dataType = typeof(DateTime?);
                }
            } else {
                bool isDate = false;
                bool isNumeric = false;
                bool isNullable = true;
                // The item's cells run along the opposite hierarchy. A column item is therefore
                // scanned across the visible leaf rows, and a row item across the visible leaf
                // columns.
                Hierarchy hierarchy = item.IsColumnsHierarchyItem ? item.GridHost.RowsHierarchy : item.GridHost.ColumnsHierarchy;
                List<HierarchyItem> leafItems = null;
                hierarchy.GetVisibleLeafLevelItems(ref leafItems);
                object cellValue = null;
                foreach (HierarchyItem li in leafItems) {
                    // Rows whose depth is below the grouping column count are group rows, not data
                    // rows. Their cells would distort the inferred type, so they are skipped.
                    if (li.GridHost != null && li.IsRowsHierarchyItem && li.GridHost.GroupingEnabled && li.Depth < li.GridHost.GroupingColumns.Count) {
                        continue;
                    }
                    cellValue = null;
                    if (item.IsColumnsHierarchyItem) {
                        cellValue = cellsArea.GetCellValue(item, li);
                    } else {
                        cellValue = cellsArea.GetCellValue(li, item);
                    }
                    // Null cells say nothing about the type. They are skipped and do not stop the
                    // scan.
                    if (cellValue == null) {
                        isNullable = true;
                        continue;
                    }
                    if (cellValue is DateTime) {
                        isDate = true;
                    } else {
                        // If a non-date value follows a date, the column is mixed. Both flags are
                        // cleared and the scan stops, so the result falls through to string.
                        if (isDate) {
                            isDate = false;
                            isNumeric = false;
                            break;
                        }
                    }

                    if (cellValue is double ||
                      cellValue is float ||
                      cellValue is int ||
                      cellValue is short ||
                      cellValue is int ||
                      cellValue is long ||
                      cellValue is uint ||
                      cellValue is ushort ||
                      cellValue is uint ||
                      cellValue is ulong) {
                        isNumeric = true;
                    } else {
                        // If a non-numeric value follows a number, the column is mixed. The scan
                        // ends the same way and yields string.
                        if (isNumeric) {
                            isDate = false;
                            isNumeric = false;
                            break;
                        }
                    }
                }
                if (isDate) {
                    dataType = isNullable ? typeof(DateTime?) : typeof(DateTime);
                } else if (isNumeric) {
                    dataType = isNullable ? typeof(double?) : typeof(double);
                } else {
                    dataType = typeof(string);
                }
            }
            return dataType;
        }

        /// <summary>
        /// Opens the filter dialog for one item and fills its controls. It uses the item's existing
        /// filter when there is one, and data-driven defaults otherwise. Filters for a column item
        /// are kept in the rows hierarchy, and the reverse for a row item.
        /// </summary>
        internal void ShowFilterForm(HierarchyItem filterItem) {           
            comboBoxFilters1.SelectionChanged += new SelectionChangedEventHandler(comboBoxFilters1_SelectionChanged);
            comboBoxFilters2.SelectionChanged += new SelectionChangedEventHandler(comboBoxFilters2_SelectionChanged);

            Hierarchy hierarchy = filterItem.IsColumnsHierarchyItem ? this.RowsHierarchy : this.ColumnsHierarchy;
            int idx = -1;
            HierarchyItemFilter hif;
            for (int i = 0; i < hierarchy.Filters.Count; i++) {
                hif = hierarchy.Filters[i];
                if (hif.Item == filterItem) {
                    idx = i;
                    break;
                }
            }

            // An existing filter fixes the type through the generic argument of its FilterGroup,
            // so the dialog matches how the filter was built rather than re-reading the current
            // cells.
            if (idx != -1) {
                HierarchyItemFilter iFilter = hierarchy.Filters[idx];
                IFilterBase filterBase = iFilter.Filter;
                if (filterBase is FilterGroup<DateTime?>) {
                    filterType = typeof(DateTime?);
                } else if (filterBase is FilterGroup<double?>) {
                    filterType = typeof(double?);
                } else {
                    filterType = typeof(string);
                }
            } else {
                filterType = GetCellsDataType(filterItem);
            }

            textBlockFilterBy.Text = "Filter by: " + filterItem.Text;
            textBlockFilterBy.Tag = filterItem;
            // The window's Tag carries the filter index and the type as "index;type". For example,
            // "-1;System.Double" means a new numeric filter and "2;System.String" means the third
            // filter in the list.
            filteringWindow.Tag = idx.ToString() + ";" + filterType.ToString();

            textBoxValue1.Visibility = Visibility.Collapsed;
            textBoxValue2.Visibility = Visibility.Collapsed;

            dateTimeEditorValue1.Visibility = Visibility.Collapsed;
            dateTimeEditorValue2.Visibility = Visibility.Collapsed;

            if (filterType == typeof(DateTime) || filterType == typeof(DateTime?)) {               
                // The seeds are reversed, MaxValue for the minimum and MinValue for the maximum,
                // so that the first cell date scanned replaces both of them.
                DateTime minDate = DateTime.MaxValue;
                DateTime maxDate = DateTime.MinValue;
                // min max dates.
                filterItem.GridHost.cellsArea.GetCellsMinMaxDate(filterItem, typeof(DateTime), ref minDate, ref maxDate);
                dateTimeEditorValue1.Value = minDate;
                dateTimeEditorValue2.Value = maxDate;


                // Index 0 is the "Select..." placeholder. The remaining entries follow the
                // comparison operator order, and that is why operators are mapped with +1 below.
                string[] items = new string[] { "Select...", "Equal", "Not Equal", "Less Than", "Less Than or Equal", "Greater Than", "Greater Than or Equal","Is Null","Is Not Null" };

                comboBoxFilters1.Items.Clear();
                comboBoxFilters2.Items.Clear();

                foreach (string s in items) {
                    comboBoxFilters1.Items.Add(s);
                    comboBoxFilters2.Items.Add(s);
                }

                radioButtonFilterAND.IsChecked = true;

                // By default the two date conditions, joined with AND, are "Greater Than or Equal"
                // the earliest date and "Less Than or Equal" the latest, which covers the whole
                // range of dates found in the cells.
                comboBoxFilters1.SelectedIndex = 6;
                comboBoxFilters2.SelectedIndex = 4;

                // we have existing filter settings
                if (idx != -1) {
                    HierarchyItemFilter iFilter = hierarchy.Filters[idx];
                    FilterGroup<DateTime?> fg = (FilterGroup<DateTime?>)iFilter.Filter;
                    if (fg.FiltersCount > 0) {
                        DateTimeFilter dtf0 = (DateTimeFilter)fg.GetFilterAt(0);
                        // The stored operator is shifted by one to skip the "Select..." entry. For
                        // example, operator 0 selects index 1, "Equal".
                        comboBoxFilters1.SelectedIndex = (int)dtf0.ComparisonOperator + 1;
                        if (dtf0.Value != null) {
                            dateTimeEditorValue1.Value = (DateTime)dtf0.Value;
                        }
                    }
                    if (fg.FiltersCount > 1) {
                        // The operator for a pair of conditions is stored on the second filter, at
                        // position 1, because it joins that filter to the first.
                        radioButtonFilterAND.IsChecked = fg.GetOperatorAt(1) == FilterOperator.AND;
                        DateTimeFilter dtf1 = (DateTimeFilter)fg.GetFilterAt(1);
                        comboBoxFilters2.SelectedIndex = (int)dtf1.ComparisonOperator + 1;
                        if (dtf1.Value != null) {
                            dateTimeEditorValue2.Value = (DateTime)dtf1.Value;
                        }
                    }

                }
            } else if (filterType == typeof(double) || filterType == typeof(double?)) {
                radioButtonFilterAND.IsChecked = true;
                textBoxValue1.Text = "0";
                textBoxValue2.Text = "0";

                // This has the same list and index order as the date conditions, so the +1 mapping
                // from operator to index also holds here.
                string[] items = new string[] { "Select...", "Equal", "Not Equal", "Less Than", "Less Than or Equal", "Greater Than", "Greater Than or Equal","Is Null","Is Not Null" };

                comboBoxFilters1.Items.Clear();
                comboBoxFilters2.Items.Clear();

                foreach (string s in items) {
                    comboBoxFilters1.Items.Add(s);
                    comboBoxFilters2.Items.Add(s);
                }

                comboBoxFilters1.SelectedIndex = 0;
                comboBoxFilters2.SelectedIndex = 0;

                if (idx != -1) {
                    HierarchyItemFilter iFilter = hierarchy.Filters[idx];
                    FilterGroup<double?> fg = (FilterGroup<double?>)iFilter.Filter;
                    if (fg.FiltersCount > 0) {
                        NumericFilter nf0 = (NumericFilter)fg.GetFilterAt(0);
                        comboBoxFilters1.SelectedIndex = (int)nf0.ComparisonOperator + 1;
                        if (nf0.Value != null) {
                            // The value is shown in full, so 0 is "0" and 3.14159 stays "3.14159".
                            textBoxValue1.Text = string.Format("{0}", nf0.Value);
                            textBoxValue1.Visibility = Visibility.Visible;
                        }
                    }
                    if (fg.FiltersCount > 1) {
                        radioButtonFilterAND.IsChecked = fg.GetOperatorAt(1) == FilterOperator.AND;
                        NumericFilter nf1 = (NumericFilter)fg.GetFilterAt(1);
                        comboBoxFilters2.SelectedIndex = (int)nf1.ComparisonOperator + 1;
                        if (nf1.Value != null) {
                            textBoxValue2.Text = string.Format("{0}", nf1.Value);
                        }
                    }
                }
            } else {
                radioButtonFilterAND.IsChecked = true;
                textBoxValue1.Text = "";
                textBoxValue2.Text = "";

                // Text conditions have their own operator order. Index 0 is still "Select...", so
                // StringFilter operators are also mapped with +1.
                string[] items = new string[] { "Select...", "Is Empty", "Is Not Empty", "Is NULL", "Is Not NULL", "Contains", "Does Not Contain", "Starts With", "Ends With", "Regular Expression" };

                comboBoxFilters1.Items.Clear();
                comboBoxFilters2.Items.Clear();

                foreach (string s in items) {
                    comboBoxFilters1.Items.Add(s);
                    comboBoxFilters2.Items.Add(s);
                }

                comboBoxFilters1.SelectedIndex = 0;
                comboBoxFilters2.SelectedIndex = 0;

                if (idx != -1) {
                    HierarchyItemFilter iFilter = hierarchy.Filters[idx];
                    FilterGroup<string> stringFilterGroup = (FilterGroup<string>)iFilter.Filter;
                    if (stringFilterGroup.FiltersCount > 0) {
                        StringFilter stringFilter = (StringFilter)stringFilterGroup.GetFilterAt(0);
                        comboBoxFilters1.SelectedIndex = (int)stringFilter.ComparisonOperator + 1;
                        // The stored string is put back exactly as it was saved, including an
                        // empty value.
                        textBoxValue1.Text = stringFilter.Value;
                    }
                    if (stringFilterGroup.FiltersCount > 1) {
                        radioButtonFilterAND.IsChecked = stringFilterGroup.GetOperatorAt(1) == FilterOperator.AND;
                        StringFilter stringFilter2 = (StringFilter)stringFilterGroup.GetFilterAt(1);
                        comboBoxFilters2.SelectedIndex = (int)stringFilter2.ComparisonOperator + 1;
                        textBoxValue2.Text = stringFilter2.Value;
                    }
                }
            }        
            // OR is always the opposite of AND, so exactly one of the two is checked whenever AND
            // has a value. An indeterminate AND is passed on as null.
            radioButtonFilterOR.IsChecked = radioButtonFilterAND.IsChecked == null ? (bool?)null : !((bool)radioButtonFilterAND.IsChecked);


            // This runs after the selections are set, so the value inputs match the chosen
            // operators and the type before the window appears.
            UpdateValueInputVisibility();

            filteringWindow.Show();
            RefreshInternal();
        }

        /// <summary>
        /// Builds the filter the dialog describes and puts it in place of the item's earlier filter
        /// (the index in the window's Tag), then closes the dialog and redraws the grid. A condition
        /// left at "Select..." is skipped, its operator is the entry index less one, and the AND/OR
        /// choice joins the second condition to the first. With no condition chosen the item's
        /// filter is removed.
        /// </summary>
        private void btnFilterWindowOk_Click(object sender, RoutedEventArgs e) {
            HierarchyItem filterItem = (HierarchyItem)textBlockFilterBy.Tag;
            string[] windowTag = filteringWindow.Tag.ToString().Split(';');
            int idx = int.Parse(windowTag[0]);
            Type dataType = Type.GetType(windowTag[1]);
            FilterOperator filterOperator = radioButtonFilterAND.IsChecked == true ? FilterOperator.AND : FilterOperator.OR;
            ComboBox[] comboBoxes = new ComboBox[] { comboBoxFilters1, comboBoxFilters2 };
            TextBox[] textBoxes = new TextBox[] { textBoxValue1, textBoxValue2 };
            DateTimeEditor[] dateTimeEditors = new DateTimeEditor[] { dateTimeEditorValue1, dateTimeEditorValue2 };

            IFilterBase filter;
            int filtersCount;
            if (dataType == typeof(DateTime) || dataType == typeof(DateTime?)) {
                FilterGroup<DateTime?> dateTimeFilterGroup = new FilterGroup<DateTime?>();
                for (int i = 0; i < 2; i++) {
                    if (comboBoxes[i].SelectedIndex > 0) {
                        DateTimeFilter dateTimeFilter = new DateTimeFilter();
                        dateTimeFilter.ComparisonOperator = (DateTimeComparisonOperator)(comboBoxes[i].SelectedIndex - 1);
                        dateTimeFilter.Value = dateTimeEditors[i].Value;
                        dateTimeFilterGroup.AddFilter(dateTimeFilter, filterOperator);
                    }
                }
                filter = dateTimeFilterGroup;
                filtersCount = dateTimeFilterGroup.FiltersCount;
            } else if (dataType == typeof(double) || dataType == typeof(double?)) {
                FilterGroup<double?> numericFilterGroup = new FilterGroup<double?>();
                for (int i = 0; i < 2; i++) {
                    if (comboBoxes[i].SelectedIndex > 0) {
                        NumericFilter numericFilter = new NumericFilter();
                        numericFilter.ComparisonOperator = (NumericComparisonOperator)(comboBoxes[i].SelectedIndex - 1);
                        double value;
                        if (double.TryParse(textBoxes[i].Text, out value)) {
                            numericFilter.Value = value;
                        }
                        numericFilterGroup.AddFilter(numericFilter, filterOperator);
                    }
                }
                filter = numericFilterGroup;
                filtersCount = numericFilterGroup.FiltersCount;
            } else {
                FilterGroup<string> stringFilterGroup = new FilterGroup<string>();
                for (int i = 0; i < 2; i++) {
                    if (comboBoxes[i].SelectedIndex > 0) {
                        StringFilter stringFilter = new StringFilter();
                        stringFilter.ComparisonOperator = (StringFilterComparisonOperator)(comboBoxes[i].SelectedIndex - 1);
                        stringFilter.Value = textBoxes[i].Text;
                        stringFilterGroup.AddFilter(stringFilter, filterOperator);
                    }
                }
                filter = stringFilterGroup;
                filtersCount = stringFilterGroup.FiltersCount;
            }

            // Filters for a column item are kept in the rows hierarchy, and the reverse for a row
            // item.
            Hierarchy hierarchy = filterItem.IsColumnsHierarchyItem ? this.RowsHierarchy : this.ColumnsHierarchy;
            HierarchyItemFilter hif = new HierarchyItemFilter();
            hif.Item = filterItem;
            hif.Filter = filter;
            if (filtersCount == 0) {
                if (idx != -1) {
                    hierarchy.Filters.RemoveAt(idx);
                }
            } else if (idx != -1) {
                hierarchy.Filters[idx] = hif;
            } else {
                hierarchy.Filters.Add(hif);
            }

            filteringWindow.Hide();
            RefreshInternal();
        }

        /// <summary>
        /// Closes the dialog without changing any filter, then redraws the grid.
        /// </summary>
        private void btnFilterWindowCancel_Click(object sender, RoutedEventArgs e) {
            filteringWindow.Hide();
            RefreshInternal();
        }
        void comboBoxFilters2_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdateValueInputVisibility();
        }
        void comboBoxFilters1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdateValueInputVisibility();
        }

        /// <summary>
        /// Shows a value input only when the chosen operator needs one. Any entry containing
        /// "null", such as "Is Null", "Is Not Null", "Is NULL" or "Is Not NULL", takes no value.
        /// The match ignores case.
        /// </summary>
        private void UpdateValueInputVisibility() {
            if (comboBoxFilters1.SelectedItem != null) {
                bool isNullFilter = comboBoxFilters1.SelectedItem.ToString().ToLower().Contains("null");
                textBoxValue1.Visibility = isNullFilter ? Visibility.Collapsed : Visibility.Visible;
                textValueFilter1.Visibility = isNullFilter ? Visibility.Collapsed : Visibility.Visible;
                dateTimeEditorValue1.Visibility = isNullFilter ? Visibility.Collapsed : Visibility.Visible;
            }
            if (comboBoxFilters2.SelectedItem != null) {
                bool isNullFilter = comboBoxFilters2.SelectedItem.ToString().ToLower().Contains("null");
                textBoxValue2.Visibility = isNullFilter ? Visibility.Collapsed : Visibility.Visible;
                textValueFilter2.Visibility = isNullFilter ? Visibility.Collapsed : Visibility.Visible;
                dateTimeEditorValue2.Visibility = isNullFilter ? Visibility.Collapsed : Visibility.Visible;
            }
            // Both kinds of input were made visible above. Here the type keeps only one kind: the
            // date editors for DateTime, and the text boxes for numbers and strings.
            if (filterType == typeof(DateTime?) || filterType == typeof(DateTime)) {
                if (textBoxValue1.Visibility == Visibility.Visible) {
                    textBoxValue1.Visibility = Visibility.Collapsed;
                }

                if (textBoxValue2.Visibility == Visibility.Visible) {
                    textBoxValue2.Visibility = Visibility.Collapsed;
                }
            } else {
                if (dateTimeEditorValue1.Visibility == Visibility.Visible) {
                    dateTimeEditorValue1.Visibility = Visibility.Collapsed;
                }
                if (dateTimeEditorValue2.Visibility == Visibility.Visible) {
                    dateTimeEditorValue2.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion Utilities
        //-------------------------------------------------------------------
        #region Data Binding Properties
        //-------------------------------------------------------------------
        /// <summary>
        /// Gets the state of the data binding operations for this grid.
        /// </summary>
        public GridBindingState BindingState {
            get { return this.bindingState; }
        }

        /// <summary>
        /// Gets or sets the connection through which the grid reads the records of its ItemsSource.
        /// </summary>
        internal GridDataConnection DataConnection {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the bound rows are grouped by the GroupingColumns.
        /// </summary>
        public bool GroupingEnabled {
            get { return this.isGroupingEnabled; }
            set {
                this.isGroupingEnabled = value;
                // Group rows are drawn one line each, as the compact style draws rows.
                this.RowsHierarchy.CompactStyleRenderingEnabled = value;
            }
        }

        /// <summary>
        /// Gets the fields the bound rows are grouped by, outermost first.
        /// </summary>
        public BoundItemsCollection<BoundField> GroupingColumns {
            get { return this.groupingColumns; }
        }

        /// <summary>
        /// Gets the fields bound to the grid's columns; AutoGenerateColumns fills it from the data.
        /// </summary>
        public BoundItemsCollection<BoundField> BoundFields {
            get { return this.boundFields; }
        }

        /// <summary>
        /// Gets the filters applied to the source records when the grid binds.
        /// </summary>
        public BoundItemsCollection<BoundFieldFilter> BoundFieldFilters {
            get { return this.boundFieldFilters; }
        }

        /// <summary>
        /// Gets the fields whose distinct values make the pivot rows, outermost first.
        /// </summary>
        public BoundItemsCollection<BoundField> BoundPivotRows {
            get { return this.pivotRows; }
        }

        /// <summary>
        /// Gets the fields whose distinct values make the pivot columns, outermost first.
        /// </summary>
        public BoundItemsCollection<BoundField> BoundPivotColumns {
            get { return this.pivotColumns; }
        }

        /// <summary>
        /// Gets the value fields aggregated in the pivot cells.
        /// </summary>
        public BoundItemsCollection<BoundValueField> BoundPivotValues {
            get { return this.pivotValueFields; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pivot value fields are placed on the rows
        /// instead of the columns.
        /// </summary>
        public bool PivotValuesOnRows {
            get { return this._pivotValuesOnRows; }
            set { this._pivotValuesOnRows = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pivot rows get total rows.
        /// </summary>
        public bool PivotRowsTotalsEnabled {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pivot columns get total columns.
        /// </summary>
        public bool PivotColumnsTotalsEnabled {
            get;
            set;
        }
        #endregion Data Binding Properties
    }
}
