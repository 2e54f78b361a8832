/*
 * Part of the DataGrid control: the context-menu handlers for filtering and sorting, the grid's
 * state fields, the constructor that wires scroll bars, mouse, focus, timers and the filtering
 * window, a few brush dependency properties, and the public properties and events. Almost every
 * handler and several property setters change state and then call RefreshInternal. RefreshInternal
 * throttles redraws by counting renders per one-second window and deferring bursts to
 * refreshTimer, whose tick forces the next render. The context-menu handlers all act on
 * itemContextMenuHit, so that field must already hold the item the menu was opened on. The
 * horizontal scroll bar feeds scrollOffset directly, while the vertical one goes through the
 * VerticalScroll property.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;
using RalleLio.Silverlight.Utilities;

namespace RalleLio.Silverlight.Controls
{
    public partial class DataGrid : UserControl
    {
        #region Context menu handlers

        /// <summary>
        /// Filters for a columns-hierarchy item are kept in the rows hierarchy's Filters list, and
        /// filters for a rows item in the columns hierarchy's list. Every filter whose Item is the
        /// clicked item is removed. The i-- re-tests the slot that the next filter shifted into.
        /// For example, with filters [A, X, X, B] and X clicked, i=1 removes X, drops back to 0,
        /// rises to 1, and removes the second X, leaving [A, B].
        /// </summary>
        private void menuItemFilterClear_Click(object sender, EventArgs e)
        {
            Hierarchy hierarchy = itemContextMenuHit.IsColumnsHierarchyItem ? this.RowsHierarchy : this.ColumnsHierarchy;
            for (int i = 0; i < hierarchy.Filters.Count; i++)
            {
                if (hierarchy.Filters[i].Item == itemContextMenuHit)
                {
                    hierarchy.Filters.RemoveAt(i);
                    i--;
                }
            }
            this.RefreshInternal();
        }

        /// <summary>
        /// Nothing is refreshed here. filteringWindow_Close, wired in the constructor, calls
        /// RefreshInternal when the filtering window closes.
        /// </summary>
        private void menuItemFilter_Click(object sender, EventArgs e)
        {
            ShowFilterForm(itemContextMenuHit);
        }

        private void menuItemSortClear_Click(object sender, EventArgs e)
        {
            // The wait cursor covers only the sort removal. The previous cursor is restored before
            // RefreshInternal, so rendering runs under the original cursor.
            Cursor previousCursor = this.Cursor;
            this.Cursor = Cursors.Wait;
            RemoveValueSort(itemContextMenuHit);
            this.Cursor = previousCursor;
            this.RefreshInternal();
        }

        private void menuItemSortDesc_Click(object sender, EventArgs e)
        {
            Cursor previousCursor = this.Cursor;
            this.Cursor = Cursors.Wait;
            // Passing true sorts descending. The ascending handler below passes false and is
            // otherwise identical.
            SortBy(itemContextMenuHit, true);
            this.Cursor = previousCursor;
            this.RefreshInternal();
        }

        private void menuItemSortAsc_Click(object sender, EventArgs e)
        {
            Cursor previousCursor = this.Cursor;
            this.Cursor = Cursors.Wait;
            SortBy(itemContextMenuHit, false);
            this.Cursor = previousCursor;
            this.RefreshInternal();
        }

        #endregion

        #region Fields

        private System.Type filterType = typeof(System.String);      // the default filter value type
        /// <summary>
        /// All of these collections are created at declaration, so they exist before the
        /// constructor body runs and are never null by default.
        /// </summary>
        private BoundItemsCollection<BoundFieldFilter> _boundFieldFilters = new BoundItemsCollection<BoundFieldFilter>();
        private BoundItemsCollection<BoundField> _boundFields = new BoundItemsCollection<BoundField>();
        private BoundItemsCollection<BoundField> _boundPivotRows = new BoundItemsCollection<BoundField>();
        private BoundItemsCollection<BoundField> _boundPivotColumns = new BoundItemsCollection<BoundField>();
        private BoundItemsCollection<BoundValueField> _boundPivotValues = new BoundItemsCollection<BoundValueField>();
        private BoundItemsCollection<BoundField> _groupingColumns = new BoundItemsCollection<BoundField>();
        private BoundItemsCollection<BoundField> boundFields = new BoundItemsCollection<BoundField>();              // the bounded fields collection
        private BoundItemsCollection<BoundFieldFilter> boundFieldFilters = new BoundItemsCollection<BoundFieldFilter>();    // the bounded field filters collection
        private BoundItemsCollection<BoundField> pivotRows = new BoundItemsCollection<BoundField>();                // the pivot rows collection
        private BoundItemsCollection<BoundField> pivotColumns = new BoundItemsCollection<BoundField>();             /// the pivot columns collection
        private BoundItemsCollection<BoundValueField> pivotValueFields = new BoundItemsCollection<BoundValueField>();        /// the pivot value fields collection
        private BoundItemsCollection<BoundField> groupingColumns = new BoundItemsCollection<BoundField>();
        private Dictionary<HierarchyItem, List<HierarchyItem>> hashRefItems = new Dictionary<HierarchyItem, List<HierarchyItem>>();    // hashed reference items to improve performance
        private bool allowContextMenuSorting = true;
        private bool allowContextMenuFiltering = true;
        /// <summary>
        /// The refresh timer has a 100 ms interval, set in the constructor. RefreshInternal starts
        /// it when it defers a render and stops it on every call. Its tick then forces the deferred
        /// render.
        /// </summary>
        private DispatcherTimer refreshTimer = new DispatcherTimer(); /// the refresh timer
        /// <summary>
        /// This is the start of the current one-second counting window used by RefreshInternal.
        /// DateTime.MinValue means no refresh has happened yet.
        /// </summary>
        private DateTime dtSecStart = DateTime.MinValue;
        /// <summary>
        /// This is when the last render finished. RefreshInternal defers a call that comes less
        /// than 50 ms after it.
        /// </summary>
        private DateTime dtLastRefresh = DateTime.MinValue;
        /// <summary>
        /// The constructor sets a 10 ms interval for this timer and wires its Tick to
        /// scrollOnSelectionTimer_Tick.
        /// </summary>
        private DispatcherTimer scrollOnSelectionTimer = new DispatcherTimer();
        private DispatcherTimer timerToolTip = new DispatcherTimer();
        private DispatcherTimer timerToolTipHide = new DispatcherTimer();
        private TimeSpan toolTipShowDelay = TimeSpan.FromSeconds(2);            // the default show delay after which the tool tip would appear
        private TimeSpan toolTipHideDelay = TimeSpan.FromSeconds(5);	        // the tool tip visibility duration after which it would disappear
        private Boolean allowHeaderItemHighlightOnCellSelection = true;
        private Boolean allowCellMerge = true;
        private Boolean allowDragDropIndication = true;
        private Boolean selectionBorderEnabled = true;
        /// <summary>
        /// The SelectionBorderWidth setter keeps this value in the range 0 to 2.
        /// </summary>
        private int selectionBorderWidth = 2;
        private DataGrid.SELECTION_MODE selectionMode = DataGrid.SELECTION_MODE.CELL_SELECT;
        private Boolean multipleSelectionEnabled = true;
        internal Boolean isSyncScrollRequired = true;
        /// <summary>
        /// Both coordinates start as NaN. NaN compares unequal to every value, including itself, so
        /// any equality test against a real offset fails.
        /// </summary>
        Point offsetLastRender = new Point(double.NaN, double.NaN);
        private Boolean scrollBarsEnabled = true;
        private Boolean isHorizontalResize = true;
        /// <summary>
        /// X holds the negated, truncated horizontal scroll bar value. A bar value of 120 gives X =
        /// -120.
        /// </summary>
        Point scrollOffset = new Point(0, 0);
        Size scrollableAreaSize = new Size(0, 0);
        internal List<long> keysList = new List<long>();
        internal List<object> valuesList = new List<object>();
        private DateTime timeLastUp = DateTime.Now;
        private DateTime timeLastDown = DateTime.Now;
        internal ActiveEditor activeEditor = new ActiveEditor();


        private HierarchyItem[] adjSelectedItemsSave = new HierarchyItem[4];
        private Rect mostLeftItemBounds = new Rect(Int32.MaxValue, Int32.MaxValue, Int32.MaxValue, Int32.MaxValue);
        ReverseComparer reverseComparer = new ReverseComparer();

        #endregion

        #region Constructor

        public DataGrid()
        {
            // This must come first, because it creates the named XAML elements, such as
            // vScrollBar, hScrollBar and gridCanvas, that the rest of the constructor uses.
            InitializeComponent();

            // Both scroll bars start with a 0 to 1000 range and take the officeBlackStyle resource
            // as their style.
            vScrollBar.Minimum = 0;
            vScrollBar.Maximum = 1000;
            vScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(vScrollBar_ValueChanged);

            hScrollBar.Minimum = 0;
            hScrollBar.Maximum = 1000;
            hScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(hScrollBar_ValueChanged);
            hScrollBar.Style = (Style)Resources["officeBlackStyle"];
            vScrollBar.Style = (Style)Resources["officeBlackStyle"];

            // Mouse, focus and size events are taken from gridCanvas, the drawing surface, rather
            // than from the whole control. Focus events are the exception and come from the
            // control itself.
            this.gridCanvas.MouseMove +=
                new MouseEventHandler(maxGrid_MouseMove);
            this.gridCanvas.MouseEnter +=
                new MouseEventHandler(maxGrid_MouseEnter);
            this.gridCanvas.MouseLeave +=
                new MouseEventHandler(maxGrid_MouseLeave);
            this.gridCanvas.MouseLeftButtonDown +=
                new MouseButtonEventHandler(gridCanvas_MouseLeftButtonDown);
            this.gridCanvas.MouseLeftButtonUp +=
                new MouseButtonEventHandler(gridCanvas_MouseLeftButtonUp);

            this.GotFocus +=
                new RoutedEventHandler(maxGrid_GotFocus);
            this.LostFocus +=
                new RoutedEventHandler(maxGrid_LostFocus);
            this.gridCanvas.SizeChanged +=
                new SizeChangedEventHandler(gridCanvas_SizeChanged);

            // These brushes get their defaults here. The gridline brush properties are left at
            // their registered default of null.
            this.SelectionBorderBrush = new SolidColorBrush(Colors.Black);
            this.CellsAreaBackground = new SolidColorBrush(Colors.White);

            this.DataConnection = new GridDataConnection(this);

            this.rectNow = new Rect(0, 0, 0, 0);
            this.resizingItem = null;
            this.internalSelectMode = DataGrid.INTERNAL_SELECT_MODE.NO_SELECT;
            this.colResizeState = DataGrid.COL_RESIZE_STATES.NO_RESIZE;
            this.currentCursorType = DataGrid.CURSOR_TYPE.ARROW;
            this.offsetX = 0;
            this.offsetY = 0;

            // The column and row hierarchies and the cells area all receive this grid. They are
            // created after DataConnection.
            this.columnsHierarchy = new ColumnsHierarchy(this);
            this.rowsHierarchy = new RowsHierarchy(this);
            this.cellsArea = new CellsArea(this);

            // Only the scroll and refresh timers get an interval here. The tooltip timers are only
            // wired to their Tick handlers.
            this.scrollOnSelectionTimer.Interval = TimeSpan.FromMilliseconds(10);
            this.scrollOnSelectionTimer.Tick += new EventHandler(scrollOnSelectionTimer_Tick);

            this.timerToolTip.Tick += new EventHandler(timerToolTip_Tick);
            this.timerToolTipHide.Tick += new EventHandler(timerToolTipHide_Tick);

            this.refreshTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.refreshTimer.Tick += new EventHandler(refreshTimer_Tick);

            // The page's oncontextmenu event is hooked through the HTML bridge to OnContextMenu
            // only when all three hold: the bridge is enabled, the plug-in runs windowless, and
            // the browser user agent contains "MSIE".
            if (HtmlPage.IsEnabled == true && Application.Current.Host.Settings.Windowless == true
                && HtmlPage.BrowserInformation.UserAgent.IndexOf("MSIE") > -1)
            {
                (HtmlPage.Document as HtmlObject).AttachEvent("oncontextmenu", new EventHandler<HtmlEventArgs>(OnContextMenu));
            }

            // While disabledRect is shown, these handlers stop mouse input from passing through
            // it.
            disabledRect.MouseWheel += new MouseWheelEventHandler(disabledRect_MouseWheel);
            disabledRect.MouseLeftButtonDown += new MouseButtonEventHandler(disabledRect_MouseLeftButtonDown);
            disabledRect.MouseLeftButtonUp += new MouseButtonEventHandler(disabledRect_MouseLeftButtonUp);
            filteringWindow.Close += new EventHandler(filteringWindow_Close);
            btnFilterWindowOk.Click += new RoutedEventHandler(btnFilterWindowOk_Click);
            btnFilterWindowCancel.Click += new RoutedEventHandler(btnFilterWindowCancel_Click);
            // Releasing the mouse over a scroll bar cancels any drag still in progress on its
            // thumb.
            hScrollBar.MouseLeftButtonUp += new MouseButtonEventHandler(hScrollBar_MouseLeftButtonUp);
            vScrollBar.MouseLeftButtonUp += new MouseButtonEventHandler(vScrollBar_MouseLeftButtonUp);
        }

        void vScrollBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CancelScrollBarDrag(vScrollBar, "VerticalThumb");
        }

        void hScrollBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CancelScrollBarDrag(hScrollBar, "HorizontalThumb");
        }

        /// <summary>
        /// Gets the scroll bar's first visual child, which is its template root, and looks up the
        /// thumb by name in that root's namescope. Any failure is swallowed and the call then does
        /// nothing. This covers no template yet, no child, or a name not found, where the null
        /// thumb throws on IsDragging. UpdateLayout runs only after an actual cancel.
        /// </summary>
        void CancelScrollBarDrag(ScrollBar scrollBar, string ElementName)
        {
            try
            {
                Thumb horizontalThumb = ((FrameworkElement)VisualTreeHelper.GetChild(scrollBar, 0)).FindName(ElementName) as Thumb;
                if (horizontalThumb.IsDragging == true)
                {
                    horizontalThumb.CancelDrag();
                    horizontalThumb.UpdateLayout();
                }
            } catch(Exception)
            {
            }
        }

        void filteringWindow_Close(object sender, EventArgs e)
        {
            // Redraws so that filter changes made in the window take effect.
            RefreshInternal();
        }

        void disabledRect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing further up the tree while the
            // overlay is visible.
            if (disabledRect.Visibility == Visibility.Visible)
                e.Handled = true;
        }

        void disabledRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (disabledRect.Visibility == Visibility.Visible)
                e.Handled = true;
        }

        void disabledRect_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (disabledRect.Visibility == Visibility.Visible)
                e.Handled = true;
        }
   
        void refreshTimer_Tick(object sender, EventArgs e)
        {
            // Setting the forced flag makes RefreshInternal skip its throttle test. That call also
            // stops this timer, so the deferred render happens once.
            this.isForcedRefresh = true;
            this.RefreshInternal();
        }

        #region Dependency Properties

        #region VerticalGridlinesBrush
        /// <summary>
        /// VerticalGridlinesBrush Dependency Property
        /// </summary>
        public static readonly DependencyProperty VerticalGridlinesBrushProperty =
            DependencyProperty.Register("VerticalGridlinesBrush", typeof(Brush), typeof(DataGrid),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the VerticalGridlinesBrush property. This dependency property 
        /// indicates the brush with which the vertical grid lines will be drawn.
        /// </summary>
        public Brush VerticalGridlinesBrush
        {
            // No property-changed callback is registered. Setting this brush does not by itself
            // request a refresh.
            get { return (Brush)GetValue(VerticalGridlinesBrushProperty); }
            set { SetValue(VerticalGridlinesBrushProperty, value); }
        }
        #endregion VerticalGridlinesBrush

        #region HorizontalGridlinesBrush
        /// <summary>
        /// HorizontalGridlinesBrush Dependency Property
        /// </summary>
        public static readonly DependencyProperty HorizontalGridlinesBrushProperty =
            DependencyProperty.Register("HorizontalGridlinesBrush", typeof(Brush), typeof(DataGrid),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the HorizontalGridlinesBrush property. This dependency property 
        /// indicates the brush with which the horizontal grid lines will be drawn.
        /// </summary>
        public Brush HorizontalGridlinesBrush
        {
            // As with the vertical brush, setting this value requests no refresh, and it stays
            // null unless assigned.
            get { return (Brush)GetValue(HorizontalGridlinesBrushProperty); }
            set { SetValue(HorizontalGridlinesBrushProperty, value); }
        }
        #endregion HorizontalGridlinesBrush

        #region SelectionBorderBrush
        /// <summary>
        /// SelectionBorderBrush Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectionBorderBrushProperty =
            DependencyProperty.Register("SelectionBorderBrush", typeof(Brush), typeof(DataGrid),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the SelectionBorderBrush property. This dependency property 
        /// indicates the brush that will be used to define the border of the selected items.
        /// </summary>
        public Brush SelectionBorderBrush
        {
            // The constructor sets this to a black SolidColorBrush.
            get { return (Brush)GetValue(SelectionBorderBrushProperty); }
            set { SetValue(SelectionBorderBrushProperty, value); }
        }
        #endregion SelectionBorderBrush

        #region CellsAreaBackground
        /// <summary>
        /// CellsAreaBackground Dependency Property
        /// </summary>
        public static readonly DependencyProperty CellsAreaBackgroundProperty =
            DependencyProperty.Register("CellsAreaBackground", typeof(Brush), typeof(DataGrid),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the CellsAreaBackground property. This dependency property 
        /// indicates the brush that will be used on the cells area background.
        /// </summary>
        public Brush CellsAreaBackground
        {
            // The constructor sets this to a white SolidColorBrush.
            get { return (Brush)GetValue(CellsAreaBackgroundProperty); }
            set { SetValue(CellsAreaBackgroundProperty, value); }
        }
        #endregion CellsAreaBackground

        #region AutoGenerateColumns

        /// <summary>
        /// AutoGenerateColumns Dependency Property
        /// </summary>
        public static readonly DependencyProperty AutoGenerateColumnsProperty =
            DependencyProperty.Register("AutoGenerateColumns", typeof(Boolean), 
                typeof(DataGrid),
                new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AutogenerateColumns. This dependency property 
        /// indicates whether the grid should automatically create columns based
        /// on the data bounded.
        /// </summary>
        public bool AutoGenerateColumns
        {
            // The registered default is true.
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }
        #endregion AutoGenerateColumns

        #endregion Dependency Properties

        internal Canvas GridCanvas
        {
            get
            {
                // Exposes the drawing canvas to other types in the assembly.
                return this.gridCanvas;
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Syncronize sub grids size as the grid element is resized
        /// </summary>
        /// <param name="sender">the element</param>
        /// <param name="e">the event info</param>
        private void gridCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {            
            // The clip rectangle holds fixed numbers, so it is rebuilt on every size change to
            // match the canvas's new actual size. Without it, content drawn past the canvas bounds
            // would show. A refresh follows so the content is laid out again for the new size.
            RectangleGeometry clipArea = new RectangleGeometry();
            clipArea.Rect = new Rect(0, 0, this.gridCanvas
                .ActualWidth, this.gridCanvas.ActualHeight);
            this.gridCanvas.Clip = clipArea;
            this.RefreshInternal();
        }

        /// <summary>
        /// Refresh as we scroll vertically
        /// </summary>
        /// <param name="sender">the vertical scroll bar</param>
        /// <param name="e">the event info</param>
        private void vScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The vertical value is handed to the VerticalScroll property. The horizontal handler
            // below updates the offset inline instead.
            this.VerticalScroll = this.vScrollBar.Value;
        }

        /// <summary>
        /// Refresh as we scroll horizontally
        /// </summary>
        /// <param name="sender">the horizontal scroll bar</param>
        /// <param name="e">the event info</param>
        private void hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // The cast truncates the bar value, so movement within the same whole pixel changes
            // nothing. Values of 120.7 and 120.9 both give -120, and no refresh happens. The steps
            // run in order: store the offset, flag a sync, sync the bars, render, and only then
            // raise ScrollPositionChanged.
            if (this.scrollOffset.X != -(int)this.hScrollBar.Value)
            {
                this.scrollOffset.X = -(int)this.hScrollBar.Value;
                this.isSyncScrollRequired = true;
                this.SynchronizeScrollBars();
                this.RefreshInternal();
                this.OnScrollPositionChanged(EventArgs.Empty);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Forces the grid not to refresh upon property value change
        /// </summary>
        public void BeginUpdate()
        {
            // This is a single flag, not a counter. One EndUpdate clears it no matter how many
            // BeginUpdate calls came before.
            this.isUpdating = true;
        }

        /// <summary>
        /// Forces the grid to refresh upon property value change
        /// </summary>
        public void EndUpdate()
        {
            // Clearing the flag does not render anything. The grid redraws on the next refresh
            // request.
            this.isUpdating = false;
        }

        /// <summary>
        /// Updates the grid paintings
        /// </summary>
        public void Refresh()
        {
            // Forcing the refresh bypasses RefreshInternal's throttle, so this call always renders
            // immediately.
            this.isForcedRefresh = true;
            this.RefreshInternal();
        }
        #endregion

        #region Internals
        /// <summary>
        /// Refresh the grid paintings
        /// </summary>
        internal void RefreshInternal()
        {
            // Renders at once unless calls are arriving too fast. In that case the render is
            // postponed by starting refreshTimer. Either way, a pending deferred refresh is
            // cancelled first.
            refreshCallCnt++;
            // Stopping the timer first means that at most one deferred render is ever pending, and
            // that a render happening now replaces it.
            refreshTimer.Stop();
            if (dtSecStart != DateTime.MinValue)
            {
                TimeSpan elapsed = DateTime.Now - dtSecStart;
                double elapsedSec = elapsed.TotalMilliseconds / 1000;
                TimeSpan elapsedLastRefresh = DateTime.Now - dtLastRefresh;
                // Defers only when all three hold: more renders in this window than five per
                // elapsed second, the last render under 50 ms ago, and no forced refresh. For
                // example, 0.4 s into the window with refreshCnt 3, 5 * 0.4 = 2 < 3. If the last
                // render was 30 ms ago, the timer starts and the render comes about 100 ms later.
                if (5 * elapsedSec < refreshCnt && elapsedLastRefresh.TotalMilliseconds < 50 && isForcedRefresh == false)
                {
                    refreshTimer.Start();
                    return;
                }
                else
                {                    
                    // Once the window is at least one second old, a new window starts and the
                    // counts go back to zero.
                    if (elapsed.TotalSeconds >= 1)
                    {
                        dtSecStart = DateTime.Now;
                        refreshCnt = 0;
                        refreshCallCnt = 0;
                    }
                }
            }
            else
                dtSecStart = DateTime.Now;
            // This render is counted before it runs, so the next call's rate test includes it.
            refreshCnt++;
            DateTime timeBefore = DateTime.Now;
            RenderGridContent();
            TimeSpan spent1 = DateTime.Now - timeBefore;            
            // These are recorded after rendering, so the 50 ms gap is measured from the end of the
            // last render. The forced flag is cleared so that later calls are throttled again.
            dtLastRefresh = DateTime.Now;
            this.isForcedRefresh = false;
            Licensing.LICheck(this);
        }

        private void gridToolTip_Disposed(object sender, EventArgs e)
        {
            // After the tooltip is disposed, ToolTipsEnabled reads false.
            this.enableToolTips = false;
        }

        #endregion

        #region Public Properties

        public virtual Boolean VirtualModeCellDefault
        {
            get
            {
                // Backed by useVirtualCellsByDefault.
                return this.useVirtualCellsByDefault;
            }
            set
            {
                this.useVirtualCellsByDefault = value;
            }
        }

        /// <summary>
        /// Like AllowDragDropIndication, AllowCellMerge and the tooltip properties, this setter
        /// only stores the value. SelectionBorderEnabled, SelectionBorderWidth and
        /// GridLinesDisplayMode are the setters that also call RefreshInternal.
        /// </summary>
        public virtual Boolean AllowHeaderItemHighlightOnCellSelection
        {
            get
            {
                return this.allowHeaderItemHighlightOnCellSelection;
            }
            set
            {
                this.allowHeaderItemHighlightOnCellSelection = value;
            }
        }

        public virtual Boolean AllowDragDropIndication
        {
            get { return this.allowDragDropIndication; }
            set
            {
                this.allowDragDropIndication = value;
            }
        }

        public Boolean SelectionBorderEnabled
        {
            get { return this.selectionBorderEnabled; }
            set
            {
                this.selectionBorderEnabled = value;
                // Redraws so the selection border appears or disappears at once.
                this.RefreshInternal();
            }
        }

        public int SelectionBorderWidth
        {
            get { return this.selectionBorderWidth; }
            set
            { 
                // Out-of-range values are clamped rather than rejected: 5 becomes 2 and -1 becomes
                // 0. The grid is redrawn even when the stored value did not change.
                if (value < 0)
                {
                    this.selectionBorderWidth = 0;
                }
                else if (value > 2)
                {
                    this.selectionBorderWidth = 2;
                }
                else
                {
                    this.selectionBorderWidth = value;
                }
                this.RefreshInternal();
            }
        }

        public GridLinesDisplayMode GridLinesDisplayMode
        {
            get
            {
                return this.gridLinesDisplayMode;
            }
            set
            {
                this.gridLinesDisplayMode = value;
                // Every assignment redraws, even one that sets the current mode again.
                this.RefreshInternal();
            }
        }

        public virtual Boolean AllowCellMerge
        {
            get
            {
                return this.allowCellMerge;
            }
            set
            {
                this.allowCellMerge = value;
            }
        }

        public virtual Boolean ToolTipsEnabled
        {
            get { return this.enableToolTips; }
            set { this.enableToolTips = value; }
        }

        /// <summary>
        /// The delay in seconds between the mouse-over of a cell and the appearance of the
        /// cell tooltip, if enabled
        /// </summary>
        public TimeSpan ToolTipShowDelay
        {
            get { return this.toolTipShowDelay; }
            // Defaults to two seconds. The setter only stores the TimeSpan and does not change
            // timerToolTip's interval here.
            set { this.toolTipShowDelay = value; }
        }
        /// <summary>
        /// The visibility duration in seconds of the cell tooltip, if tooltips are enabled
        /// </summary>
        public TimeSpan ToolTipDuration
        {
            get { return this.toolTipHideDelay; }
            // Defaults to five seconds and is stored in toolTipHideDelay, the field that
            // timerToolTipHide's naming pairs with.
            set { this.toolTipHideDelay = value; }
        }

        public ToolTip ToolTip
        {
            // The property is read-only, so callers can configure the existing gridToolTip but
            // cannot replace it.
            get { return this.gridToolTip; }
        }

        #endregion

        #region events

        
        public event GridToolTipEventHandler ToolTipShow;

        public event HierarchyItemEventHandler HierarchyItemExpanded;
        public event HierarchyItemEventHandler HierarchyItemClick;
        public event HierarchyItemEventHandler HierarchyItemDoubleClick;
        public event HierarchyItemEventHandler HierarchyItemCollapsed;

        /// <summary>
        /// The "-ing" events, such as Expanding, Collapsing, DragStarting and DragEnding, use
        /// cancel handler types. Their "-ed" or "Started/Ended" counterparts use plain handler
        /// types.
        /// </summary>
        public event HierarchyItemCancelEventHandler HierarchyItemExpanding;
        public event HierarchyItemCancelEventHandler HierarchyItemCollapsing;

        public event HierarchyItemDragEventHandler HierarchyItemDragStarted;
        public event HierarchyItemDragEventHandler HierarchyItemDragEnded;

        public event HierarchyItemDragCancelEventHandler HierarchyItemDragStarting;
        public event HierarchyItemDragCancelEventHandler HierarchyItemDragEnding;

        public event GridCellEditorActivateEventHandler CellEditorActivate;
        public event GridCellEventHandler CellEditorActivated;
        public event GridCellEditorActivateEventHandler CellEditorDeActivate;
        public event GridCellEventHandler CellEditorDeActivated;

        /// <summary>
        /// CellValidating uses a cancel handler type and CellValidated a plain one, following the
        /// same pairing as the hierarchy item events.
        /// </summary>
        public event GridCellCancelEventHandler CellValidating;
        public event GridCellEventHandler CellValidated;

        public event GridCellCancelEventHandler CellEndEdit;
        public event GridCellCancelEventHandler CellBeginEdit;

        public event GridCellMouseEventHandler CellMouseDown;
        public event GridCellMouseEventHandler CellMouseUp;
        public event GridCellMouseEventHandler CellMouseClick;
        public event GridCellMouseEventHandler CellMouseDoubleClick;
        public event GridCellMouseEventHandler CellMouseMove;

        public event GridCellEventHandler CellMouseEnter;
        public event GridCellEventHandler CellMouseLeave;

        public event GridCellValueNeededEventHandler CellValueNeeded;

        public event GridBindField BindField;

        public event EventHandler BindingComplete;

        public event EventHandler BindingStart;

        #endregion
    }
}
