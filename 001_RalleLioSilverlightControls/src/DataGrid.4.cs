using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Browser;

namespace RalleLio.Silverlight.Controls
{
	public partial class DataGrid : UserControl
	{
		internal double GetHeight()
		{
			double result = 0;
			try
			{
				if (ActualHeight != Double.NaN && ActualHeight != 0)
					result = ActualHeight;
				else
					result = Height;
			}
			catch (System.Exception)
			{
				result = 0;
			}
			
			return result;
		}

		internal double GetWidth()
		{
			double result = 0;
			try
			{
				if (ActualWidth != Double.NaN && ActualWidth != 0)
					result = ActualWidth;
				else
					result = Width;
			}
			catch (System.Exception)
			{
				result = 0;
			}
			return result;
		}

		public event EventHandler<GridRowDetailsEventArgs> LoadRowDetails;
		protected internal virtual void OnLoadRowDetails(GridRowDetailsEventArgs e)
		{
			if (LoadRowDetails != null)
				LoadRowDetails(this, e);
		}
		protected internal virtual void OnHierarchyItemDragEnded(HierarchyItemDragEventArgs args)
		{
			if (HierarchyItemDragEnded != null)
				HierarchyItemDragEnded(this, args);
		}
		protected internal virtual void OnHierarchyItemDragStarted(HierarchyItemDragEventArgs args){
			if (HierarchyItemDragStarted != null)
				HierarchyItemDragStarted(this, args);
		}
		protected internal virtual void OnHierarchyItemDragStarting(HierarchyItemDragCancelEventArgs args)
		{	
			if (HierarchyItemDragStarting != null)
				HierarchyItemDragStarting(this, args);
		}
		protected internal virtual void OnHierarchyItemDragEnding(HierarchyItemDragCancelEventArgs args)
		{
			if (HierarchyItemDragEnding != null)
				HierarchyItemDragEnding(this, args);
		}
		protected internal virtual void OnHierarchyItemExpanding(HierarchyItemCancelEventArgs args)
		{
			if (HierarchyItemExpanding != null)
				HierarchyItemExpanding(this, args);
		}
		protected internal virtual void OnHierarchyItemCollapsing(HierarchyItemCancelEventArgs args)
		{
			if (HierarchyItemCollapsing != null)
				HierarchyItemCollapsing(this, args);
		}
		protected virtual void OnHierarchyItemExpanded(HierarchyItemEventArgs args)
		{
			if (HierarchyItemExpanded != null)
				HierarchyItemExpanded(this, args);
		}
		protected virtual void OnHierarchyItemCollapsed(HierarchyItemEventArgs args)
		{	
			if (HierarchyItemCollapsed != null)
				HierarchyItemCollapsed(this, args);
		}
		protected internal virtual void OnCellValueNeeded(HierarchyItem rowItem, HierarchyItem colItem, out object CellValue)
		{
			CellValue = null;
			if (this.CellValueNeeded != null)
			{
				CellValueNeededEventArgs args = new CellValueNeededEventArgs(rowItem, colItem);
				CellValueNeeded(this, args);
				CellValue = (args.CellValue != null ? args.CellValue : "");
			}
		}
		protected internal virtual void OnToolTipShown(GridToolTipEventArgs args)
		{
			if (!this.enableToolTips)
				return;
			if (args == null || (args.RowItem == null && args.ColumnItem == null))
				return;
			this.isTooltipCursorChange = true;
			if (this.ToolTipShow != null)
				ToolTipShow(this, args);
			this.gridToolTip.Visibility = Visibility.Collapsed;
			this.gridToolTip.Visibility = Visibility.Collapsed;
			Point localPosition = this.currentPosition;
			if (this.activeEditor.Editor != null)
				return;
			if (args.ColumnItem != null && args.RowItem != null){
				GridCell cell = this.CellsArea.HitTest(localPosition);
				if (cell == null || this.ItemToSpanItem(cell.RowItem) != args.RowItem || this.ItemToSpanItem(cell.ColumnItem) != args.ColumnItem)
					return;
			}
			if (args.RowItem != null && args.ColumnItem == null && this.ItemToSpanItem(this.RowsHierarchy.HitTest(localPosition)) != args.RowItem)
				return;
			if (args.ColumnItem != null && args.RowItem == null && this.ItemToSpanItem(this.ColumnsHierarchy.HitTest(localPosition)) != args.ColumnItem)
				return;
			localPosition.Y += 25;
			object toolTip = null;
			if (args.Handled)
				toolTip = args.ToolTipContent;
			else if (args.ColumnItem != null && args.RowItem != null)
			{
				object cellValue = this.CellsArea.GetCellValue(args.RowItem, args.ColumnItem);
				string cellValueString = (cellValue != null ? cellValue.ToString() : "");
				toolTip = string.Format("Row: {0}\nColumn: {1}\nValue: {2}", args.RowItem.Text, args.ColumnItem.Text, cellValueString);
			}
			else if (args.ColumnItem != null)
				toolTip = args.ColumnItem.TooltipContent;
			else if (args.RowItem != null)
				toolTip = args.RowItem.TooltipContent;
			
			if (toolTip != null)
			{
				this.gridToolTip.Content = toolTip;
				this.gridToolTip.Visibility = Visibility.Visible;
				this.gridToolTip.SetValue(Canvas.LeftProperty, currentPosition.X);
				this.gridToolTip.SetValue(Canvas.TopProperty, localPosition.Y);
				this.gridToolTip.SetValue(Canvas.ZIndexProperty, 1000000);
				this.timerToolTipHide.Interval = this.toolTipHideDelay;
				this.timerToolTipHide.Start();
			}
		}
		protected virtual void OnCellMouseClick(GridCellMouseEventArgs args)
		{
			if (CellMouseClick != null)
				CellMouseClick(this, args);
		}
		protected virtual void OnCellMouseDoubleClick(GridCellMouseEventArgs args)
		{
			if (CellMouseDoubleClick != null)
				CellMouseDoubleClick(this, args);
		}
		protected virtual void OnCellValidating(GridCellCancelEventArgs args)
		{
			if (CellValidating != null)
				CellValidating(this, args);
		}
		protected virtual void OnCellValidated(GridCellEventArgs args)
		{
			if (CellValidated != null)
				CellValidated(this, args);
		}
		protected virtual void OnHierarchyItemClick(HierarchyItemEventArgs args)
		{
			if (HierarchyItemClick != null)
				HierarchyItemClick(this, args);
		}
		protected virtual void OnHierarchyItemDoubleClick(HierarchyItemEventArgs args)
		{
			if (HierarchyItemDoubleClick != null)
				HierarchyItemDoubleClick(this, args);
		}
		protected virtual void OnCellBeginEdit(GridCellCancelEventArgs args)
		{
			if (CellBeginEdit != null)
				CellBeginEdit(this, args);
		}
		protected virtual void OnCellEndEdit(GridCellCancelEventArgs args)
		{
			if (CellEndEdit != null)
				CellEndEdit(this, args);
		}
		protected virtual void OnCellMouseEnter(GridCellEventArgs args)
		{	
			if (CellMouseEnter != null)
				CellMouseEnter(this, args);
		}
		protected virtual void OnCellMouseLeave(GridCellEventArgs args)
		{
			if (CellMouseLeave != null)
				CellMouseLeave(this, args);
		}
		protected virtual void OnCellMouseDown(GridCellMouseEventArgs args)
		{
			if (CellMouseDown != null)
				CellMouseDown(this, args);
		}
		protected virtual void OnCellMouseUp(GridCellMouseEventArgs args)
		{
			if (CellMouseUp != null)
				CellMouseUp(this, args);
		}
		protected virtual void OnCellMouseMove(GridCellMouseEventArgs args)
		{
			if (CellMouseMove != null)
				CellMouseMove(this, args);
		}

		private HierarchyItem ItemToSpanItem(HierarchyItem item)
		{	
			if (item == null)
				return null;
			
			CellSpan span = this.CellsArea.GetItemSpanGroup(item);
			if (item.IsColumnsHierarchyItem)
				return span.ColumnItem;
			else
				return span.RowItem;
		}
		private void OnCursorChanged(object sender, EventArgs e)
		{
			if (this.isTooltipCursorChange)
			{
				this.isTooltipCursorChange = false;
				this.UpdateCursor(this.currentCursorType);
			}
		}
		public CellsArea CellsArea{
			get{
				return this.cellsArea;
			}
		}
		public SELECTION_MODE SelectionMode
		{
			get {
				return selectionMode;
			}
			set {
				selectionMode = value;
				ClearSelection();
				RefreshInternal();
			}
		}
		public bool MultipleSelectionEnabled
		{
			get {
				return multipleSelectionEnabled;
			}
			set {
				multipleSelectionEnabled = value;
			}
		}
		public RowsHierarchy RowsHierarchy
		{
			get { 
				return rowsHierarchy; 
			}
		}
		public HierarchyItemsCollection RowsHierarchyItems
		{
			get { 
				return rowsHierarchy.Items; 
			}
		}
		public ColumnsHierarchy ColumnsHierarchy
		{
			get { 
				return columnsHierarchy; 
			}
		}
		public HierarchyItemsCollection ColumnsHierarchyItems
		{
			get { 
				return columnsHierarchy.Items; 
			}
		}
		internal HierarchyItem HitTest(Point point, ref bool isOnItemButton)
		{
			isOnItemButton = false;
			HierarchyItem item = null;
			
			if (this.RowsHierarchy.Visible)
				item = rowsHierarchy.HitTest(point);	
			
			if(item == null && this.ColumnsHierarchy.Visible)
				item = columnsHierarchy.HitTest(point);
			
			if (item != null && item.ItemsCount != 0 && item.ExpandCollapseEnabled && item.Hierarchy.ShowExpandCollapseButtons)
			{
				double itemX = item.X + (item.IsColumnsHierarchyItem? this.ColumnsHierarchy.X : this.RowsHierarchy.X);
				double itemY = item.Y + (item.IsColumnsHierarchyItem? this.ColumnsHierarchy.Y : this.RowsHierarchy.Y);
				if (point.X >= itemX + 1 && point.X <= itemX + 11 && point.Y >= itemY + 3 && point.Y <= itemY + 11)
					isOnItemButton = true;
			}
			return item;
		}

		
		internal bool PaintSuspended{
			get{
				return this.isPaintSuspended || this.isUpdating;
			}
			set{
				this.isPaintSuspended = value;
			}
		}

		private void RenderGridContent(){
			if (PaintSuspended)
				return;
			if (ColumnsHierarchy.ColumnsCountRequresUpdate)
			{
				this.ColumnsHierarchy.UpdateVisibleLeaves();
				ColumnsHierarchy.UpdateColumnsCount();
				ColumnsHierarchy.UpdateColumnsIndexes();
			}
			if (RowsHierarchy.ColumnsCountRequresUpdate)
			{
				RowsHierarchy.UpdateColumnsCount();
				RowsHierarchy.UpdateColumnsIndexes();
			}
			if (this.GetWidth() == 0 || this.GetHeight() == 0)
				return;
			this.PaintSuspended = true;
			disabledRect.Visibility = filteringWindow.Visibility;
			int zIndex = (int)this.filteringWindow.GetValue(Canvas.ZIndexProperty);
			this.filteringWindow.SetValue(Canvas.ZIndexProperty, zIndex + 1);
			if (this.filteringWindow.Visibility != Visibility.Collapsed)
			{
				this.Cursor = System.Windows.Input.Cursors.Arrow;
				this.PaintSuspended = false;
				return;
			}
			this.gridCanvas.Background = this.Background;
			
			if (this.GroupingEnabled && this.groupingColumns.Count > 0)
				this.rowsHierarchy.Visible = false;

			Rect rect = new Rect(0, 0, this.GetWidth(), this.GetHeight());
			Rect rect2 = rect;
			rect2.X += this.offsetX;
			rect2.Y += this.offsetY;
			this.rectNow = rect2;

			if (this.columnsHierarchy.PreRenderRequired)
				this.columnsHierarchy.PreRender();
			
			if (this.rowsHierarchy.PreRenderRequired)
				this.rowsHierarchy.PreRender();
			
			double colNameY = (this.ColumnsHierarchy.Visible ? this.columnsHierarchy.Height : 0);
			double rowNameX = (this.RowsHierarchy.Visible ? this.rowsHierarchy.Width : 0);
			Size size2 = new Size(offsetX + columnsHierarchy.Width + (rowsHierarchy.Visible ? this.rowsHierarchy.Width : 0), offsetY  + rowsHierarchy.Height + (columnsHierarchy.Visible ? this.columnsHierarchy.Height : 0));
			if (this.scrollableAreaSize != size2 || this.isSyncScrollRequired)
			{
				this.scrollableAreaSize = size2;
				this.SynchronizeScrollBars();
			}	
			AdjustBorderLines();
			
			this.RowsHierarchy.X = rect.Left;
			this.RowsHierarchy.Y = rect.Top + colNameY;
			this.RowsHierarchy.ViewPort = new Rect(this.RowsHierarchy.X, this.ScrollOffset.Y, RowsHierarchy.Width, this.GetHeight());
			this.ColumnsHierarchy.X = rect.Left + rowNameX;
			this.ColumnsHierarchy.Y = rect.Top;
			this.ColumnsHierarchy.ViewPort = new Rect(ScrollOffset.X, this.ColumnsHierarchy.Y, this.ColumnsHierarchy.Width, this.ColumnsHierarchy.Height);
			this.CellsArea.Bounds = new Rect(this.ColumnsHierarchy.X, this.RowsHierarchy.Y , this.rectNow.Width, this.rectNow.Height);
			this.CellsArea.ViewPort = new Rect(-ScrollOffset.X, -ScrollOffset.Y, this.GetWidth(), this.GetHeight());
			this.CellsArea.DrawMatrixData();

		
			if(this.RowsHierarchy.Visible)
				this.rowsHierarchy.RenderHierarchyContent();
			
			if(this.ColumnsHierarchy.Visible)
				this.columnsHierarchy.RenderHierarchyContent();

			if (this.draggingItem != null && this.dragElement.Visibility == Visibility.Visible)
				this.dragElement.SetValue(Canvas.ZIndexProperty, 10000);
			
			
			this.PaintSuspended = false;
			this.offsetLastRender = this.scrollOffset;
		}
		private void AdjustBorderLines()
		{

			this.leftBorder.Stroke = this.BorderBrush;
			this.rightBorder.Stroke = this.BorderBrush;
			this.topBorder.Stroke = this.BorderBrush;
			this.bottomBorder.Stroke = this.BorderBrush;
			this.topBorder.X1 = this.bottomBorder.X1 = 0;
			this.topBorder.X2 = this.bottomBorder.X2 = this.rightBorder.X1 = this.rightBorder.X2 = GetWidth();
			this.leftBorder.Y1 = this.rightBorder.Y1 = 0;
			this.leftBorder.Y2 = this.rightBorder.Y2 = this.bottomBorder.Y1 = this.bottomBorder.Y2 = GetHeight();
		
			
			if (this.hScrollBar.Visibility == Visibility.Visible)
				this.bottomBorder.Visibility = Visibility.Collapsed;
			else
				this.bottomBorder.Visibility = Visibility.Visible;
			

			if (this.vScrollBar.Visibility == Visibility.Visible)
				this.rightBorder.Visibility = Visibility.Collapsed;
			else
				this.rightBorder.Visibility = Visibility.Visible;

		}
		private void RefreshMouseCursor()
		{
			if (this.draggingItem != null)
			{	
				this.UpdateCursor(CURSOR_TYPE.HAND);
				return;
			}
			Point newPosition = currentPosition;
			newPosition.X -= this.offsetX; newPosition.Y -= this.offsetY;
			HierarchyItem item = this.RowsHierarchy.HitTest(newPosition);
			if (item == null)
				item = this.ColumnsHierarchy.HitTest(newPosition);
		
			if (item != null){
				this.ItemMouseMove(newPosition, item);
			}
			else if (this.resizingItem != null)
			{
				this.UpdateCursor(this.isHorizontalResize ? CURSOR_TYPE.COLUMN_RESIZE : CURSOR_TYPE.ROW_RESIZE);
			}
			else this.UpdateCursor(CURSOR_TYPE.ARROW);
		}
		public double HorizontalScroll
		{
			get { 
				return this.hScrollBar.Value;
			}
			set { 
				this.hScrollBar.Value = (int)value;
				isSyncScrollRequired = true;
				SynchronizeScrollBars();
				RefreshInternal();
			}
		}
		public double VerticalScroll
		{
			get {
				return this.vScrollBar.Value; 
			}
			set {
				if (scrollOffset.Y == -((int)value))
					return;
				this.vScrollBar.Value = (int)value;
				scrollOffset.Y = -((int)value);
				isSyncScrollRequired = true;
				SynchronizeScrollBars();
				RefreshInternal();
				OnScrollPositionChanged(EventArgs.Empty);
			}
		}
		public bool ScrollBarsEnabled
		{
			get {
				return this.scrollBarsEnabled;
			}
			set {
				this.scrollBarsEnabled = value;
			}
		}

		public System.Windows.Style VerticalScrollBarStyle
		{
			get {
				return this.vScrollBar.Style;
			}
			set {
				this.vScrollBar.Style = value;
			}
		}
		public System.Windows.Style HorizontalScrollBarStyle
		{
			get {
				return this.hScrollBar.Style;
			}
			set {
				this.hScrollBar.Style = value;
			}
		}
		internal void SynchronizeScrollBars()
		{
			bool isVScrollVisible = false;
			bool isHScrollVisible = false; 

			if (this.scrollableAreaSize.Height > this.GetHeight())
				isVScrollVisible = true;
			if (this.scrollableAreaSize.Width > this.GetWidth())
				isHScrollVisible = true;
			if (this.scrollableAreaSize.Height <= this.GetHeight() && this.scrollableAreaSize.Width <= this.GetWidth())
			{
				isVScrollVisible = false;
				isHScrollVisible = false;
			}
			if (isVScrollVisible)
				isHScrollVisible = isHScrollVisible || this.scrollableAreaSize.Width > this.GetWidth() - 17;
			if (isHScrollVisible)
				isVScrollVisible = isVScrollVisible || this.scrollableAreaSize.Height > this.GetHeight() - 17;

			if (isVScrollVisible){
				this.vScrollBar.Visibility = Visibility.Visible;
				this.vScrollBar.Height = this.GetHeight() - (isHScrollVisible ? 17 : 0);
				this.vScrollBar.Width = 17;
				this.vScrollBar.Minimum = 0;
				this.vScrollBar.Maximum = ScrollableAreaSize.Height - (this.GetHeight() - (isHScrollVisible ? 17 : 0)) + 1;
				this.vScrollBar.SmallChange = 1;
				this.vScrollBar.ViewportSize = this.GetHeight();
				this.vScrollBar.LargeChange = (int)((vScrollBar.Maximum - vScrollBar.Minimum)/100);
				if (this.vScrollBar.LargeChange < this.vScrollBar.SmallChange)
					this.vScrollBar.LargeChange = this.vScrollBar.SmallChange;

				LayoutRoot.ColumnDefinitions[1].Width =  new GridLength(17);
			}
			else {
				this.vScrollBar.Visibility = Visibility.Collapsed;
				this.vScrollBar.Minimum = this.vScrollBar.Maximum = 0;
				this.vScrollBar.Value = 0;
				LayoutRoot.ColumnDefinitions[1].Width = new GridLength(0);
			}

			if (isHScrollVisible)
			{
				this.hScrollBar.Visibility = Visibility.Visible;
				this.hScrollBar.Width = GetWidth() - (isVScrollVisible ? 17 : 0);
				this.hScrollBar.Height = 17;
				this.hScrollBar.Minimum = 0;
				this.hScrollBar.Maximum = ScrollableAreaSize.Width - (GetWidth() - (isVScrollVisible ? 17 : 0)) + 1;
				this.hScrollBar.ViewportSize = GetWidth();
				this.hScrollBar.SmallChange = 1;
				this.hScrollBar.LargeChange = (int)((hScrollBar.Maximum - hScrollBar.Minimum)/100);
				if (this.hScrollBar.LargeChange < this.hScrollBar.SmallChange)
					this.hScrollBar.LargeChange = this.hScrollBar.SmallChange;
				LayoutRoot.RowDefinitions[1].Height = new GridLength(17);
			}
			else{
				this.hScrollBar.Visibility = Visibility.Collapsed;
				this.hScrollBar.Minimum = this.hScrollBar.Maximum = 0;
				this.hScrollBar.Value = 0;
				LayoutRoot.RowDefinitions[1].Height = new GridLength(0);
			}

			isHScrollVisible = isHScrollVisible && this.scrollBarsEnabled;
			isVScrollVisible = isVScrollVisible && this.scrollBarsEnabled;

			if (isHScrollVisible != (this.hScrollBar.Visibility == Visibility.Visible))
				this.hScrollBar.Visibility = isHScrollVisible ? Visibility.Visible : Visibility.Collapsed;
			if (isVScrollVisible != (this.vScrollBar.Visibility == Visibility.Visible))
				this.vScrollBar.Visibility = isVScrollVisible ? Visibility.Visible : Visibility.Collapsed;

			if (this.hScrollBar.Visibility == Visibility.Visible)
				this.hScrollBar.UpdateLayout();
			if (this.vScrollBar.Visibility == Visibility.Visible)
				this.vScrollBar.UpdateLayout();

			this.isSyncScrollRequired = false;
		}
		private void RefreshScrollBars()
		{
			this.hScrollBar.UpdateLayout();
			this.vScrollBar.UpdateLayout();
		}

		private bool LoadCursors(){
			return false;
		}

		private void UpdateCursor(CURSOR_TYPE cursorType){
			switch(cursorType){
				case CURSOR_TYPE.ARROW:
					if (this.Cursor != System.Windows.Input.Cursors.Arrow)
						this.Cursor = System.Windows.Input.Cursors.Arrow;
					break;
				case CURSOR_TYPE.CROSS:
					this.Cursor = System.Windows.Input.Cursors.Hand;
					break;
				case CURSOR_TYPE.COLUMN_RESIZE:
					if (this.Cursor != System.Windows.Input.Cursors.SizeWE)
						this.Cursor = System.Windows.Input.Cursors.SizeWE;
					break;
				case CURSOR_TYPE.ROW_RESIZE:
					if (this.Cursor != System.Windows.Input.Cursors.SizeNS)
						this.Cursor = System.Windows.Input.Cursors.SizeNS;
					break;
				case CURSOR_TYPE.HAND:
					if (this.Cursor != System.Windows.Input.Cursors.Hand)
						this.Cursor = System.Windows.Input.Cursors.Hand;
					break;
				default:
					if (this.Cursor != System.Windows.Input.Cursors.Arrow)
						this.Cursor = System.Windows.Input.Cursors.Arrow;
					break;
			}
			this.currentCursorType = cursorType;
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			

			if (vScrollBar.Maximum < vScrollBar.Value - e.Delta)
				this.vScrollBar.Value = vScrollBar.Maximum;
			else if (vScrollBar.Minimum > vScrollBar.Value - e.Delta)
				this.vScrollBar.Value = vScrollBar.Minimum;
			else
				this.vScrollBar.Value -= e.Delta;
			
			e.Handled = true;
		}
		private HierarchyItem HitTest(Point pt, bool searchRow, bool previous, HierarchyItem column, HierarchyItem row){
			List<HierarchyItem> visRows = new List<HierarchyItem>();
			rowsHierarchy.GetVisibleLeafLevelItems(ref visRows);
			List<HierarchyItem> visCols = new List<HierarchyItem>();
			columnsHierarchy.GetVisibleLeafLevelItems(ref visCols);
			bool selectNext = false;
			HierarchyItem lastItem = null;
			selectNext = false;
			foreach (HierarchyItem item in visRows){
				if (searchRow){
					if (item != row && !selectNext)
						lastItem = item;
					else if (!selectNext)
						selectNext = true;
					else if (selectNext){
						if (!previous)
							return item;
						else
							return lastItem;
					}
					continue;
				}
				bool nextFound = false;
				foreach (HierarchyItem col in visCols){
					if (col != column && !nextFound)
						lastItem = col;
					else if (!nextFound)
						nextFound = true;
					else if (nextFound){
						if (!previous)
							return col;
						else
							return lastItem;
					}
				}
			}
			if (previous)
				return lastItem;
			return null;
		}
		private void GetSelectedShape()
		{
			List<HierarchyItem> rows = new List<HierarchyItem>();
			List<HierarchyItem> cols = new List<HierarchyItem>();
			foreach (GridCell cell in this.CellsArea.SelectedCells) {
				if (!rows.Contains(cell.RowItem))
					rows.Add(cell.RowItem);
				if (!cols.Contains(cell.ColumnItem))
					cols.Add(cell.ColumnItem);
			}
			this.selectedRowsCount = rows.Count;
			this.selectedColumnsCount = cols.Count;
		}

		public bool AllowCopy
		{
			get {
				return allowCopy;
			}
			set {
				allowCopy = value;
			}
		}
		public bool AllowPaste
		{
			get {
				return allowPaste;
			}
			set {
				allowPaste = value;
			}
		}
		

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			this.HandleKeyboardEvent(e);
			if (e.Handled)
			{
				RefreshInternal();
				if (this.activeEditor.Editor != null)
					EnsureEditorFocus();
				else
					this.Focus();
			}
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			
		}
		/// <summary>
		/// Handles the keys of the grid while no cell editor is open. An arrow key moves the selected
		/// cell from the keyboard range start; with Shift it moves the range end and the cells between
		/// the start and the end are selected. With AllowPaste, Ctrl+V pastes into the selected cells.
		/// Delete clears the selected cells. A handled key is marked Handled.
		/// </summary>
		private void HandleKeyboardEvent(KeyEventArgs e)
		{
			if (this.activeEditor.Editor != null)
				return;
			bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
			bool isControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
			if (isControl && e.Key == Key.V)
			{
				if (this.allowPaste)
				{
					this.PasteDataFromClipBoard(e);
					e.Handled = true;
				}
				return;
			}
			if (e.Key == Key.Delete)
			{
				this.DeleteSelectedData();
				e.Handled = true;
				return;
			}
			GridCell startCell = this.cellKBRangeSelectionStart;
			GridCell fromCell = (isShift && this.multipleSelectionEnabled) ? this.cellKBRangeSelectionEnd : startCell;
			if (fromCell == null)
				return;
			GridCell toCell;
			switch (e.Key)
			{
				case Key.Up:
					toCell = this.CellsArea.GetCellAbove(fromCell);
					break;
				case Key.Down:
					toCell = this.CellsArea.GetCellBelow(fromCell);
					break;
				case Key.Left:
					toCell = this.CellsArea.GetCellLeft(fromCell);
					break;
				case Key.Right:
					toCell = this.CellsArea.GetCellRight(fromCell);
					break;
				default:
					return;
			}
			e.Handled = true;
			if (toCell == null)
				return;
			this.ClearSelection();
			if (isShift && this.multipleSelectionEnabled)
			{
				this.SelectAllCellsInArea(startCell, toCell);
				this.cellKBRangeSelectionStart = startCell;
				this.cellKBRangeSelectionEnd = toCell;
			}
			else
			{
				this.CellsArea.SelectCell(toCell.RowItem, toCell.ColumnItem);
			}
			this.EnsureVisible(toCell);
		}
		private void PasteDataFromClipBoard(KeyEventArgs e)
		{
			if (this.CellsArea.SelectedCells.Length == 0)
				return;
			char[] lineSeparator = new char[] { '\r', '\n' };
			char[] cellSeparator = new char[] { '\t' };
			string data = "";
			if (string.IsNullOrEmpty(data))
				return;
			string[] lines = data.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries);
			int lastIndex = this.CellsArea.SelectedCells[0].RowItem.GetAbsoluteIndex();
			int lastIndexCols = this.CellsArea.SelectedCells[0].ColumnItem.GetAbsoluteIndex();
			this.ClearSelection();
			List<HierarchyItem> visRows = new List<HierarchyItem>();
			rowsHierarchy.GetVisibleLeafLevelItems(ref visRows);
			List<HierarchyItem> visCols = new List<HierarchyItem>();
			columnsHierarchy.GetVisibleLeafLevelItems(ref visCols);
			for (int i = 0; i < lines.Length; i++)
			{
				string[] cells = lines[i].Split(cellSeparator);

				for (int j = 0; j < cells.Length; j++)
				{
					if (visCols.Count - 1 >= lastIndexCols + j && visRows.Count - 1 >= i + lastIndex && visCols.Count - 1 > (-j + lastIndexCols))
					{
						GridCell cell = new GridCell(visRows[i + lastIndex], visCols[j + lastIndexCols], this.CellsArea);
						this.CellsArea.SelectCell(cell);
						cell.Value = cells[j];
					}
				}
			}
			if (cutOperation)
				cutOperation = false;
			RefreshInternal();
		}
		private void DeleteSelectedData()
		{
			foreach (GridCell cell in this.CellsArea.SelectedCells)
			{
				cell.Value = "";
			}
		}
	}
}
