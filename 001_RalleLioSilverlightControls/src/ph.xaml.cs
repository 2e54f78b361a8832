/*
 * Handles mouse interaction for the grid. Pointer moves go through HandleMouseMove, which works in
 * a fixed order: header drag and drop, auto-scroll while selecting, resizing of row and column
 * headers, header hover and focus, and finally cell enter and leave with tooltips and editor
 * activation. All scrolling goes through the ScrollOffset property, which clamps to the scroll bar
 * ranges, updates both bars and raises ScrollPositionChanged; EnsureVisible, drag scrolling and
 * selection scrolling all use it. Fields such as focusedItem, resizingItem, colResizeState,
 * draggingItem, gridCellMouseOver and scrollTimerStarted carry state from one move event to the
 * next. A timer replays the last cursor position so scrolling continues while the pointer is held
 * still.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RalleLio.Silverlight.Controls;
using System.Windows.Interop;
using System.Windows.Browser;

namespace RalleLio.Silverlight.Controls
{
	public partial class DataGrid : UserControl
	{
		/// <summary>
		/// Returns the visible rows and columns number in which the given cell resides
		/// </summary>
		/// <param name="visibleRowItems"></param>
		/// <param name="visibleColItems"></param>
		/// <param name="cell"></param>
		/// <param name="rowNum"></param>
		/// <param name="colNum"></param>
		private void GetCellDimension(List<HierarchyItem> visibleRowItems, List<HierarchyItem> visibleColItems, GridCell cell, out int rowNum, out int colNum)
		{
			// Both outputs stay -1 when the cell's row or column item is not among the given
			// visible items, so -1 means not visible on that axis.
			colNum = -1;
			rowNum = -1;

			for (int i = 0; i < visibleRowItems.Count; i++)
			{
				HierarchyItem rowItem = visibleRowItems[i];
				if (rowItem == cell.RowItem)
				{
					rowNum = i;
				}
				// The column scan is nested inside the row loop, so it repeats once per visible
				// row with the same result; with no visible rows it never runs and colNum stays
				// -1.
				for (int j = 0; j < visibleColItems.Count; j++)
				{
					HierarchyItem colItem = visibleColItems[j];
					if (colItem == cell.ColumnItem)
					{
						colNum = j;
					}
				}
				
			}
		}

		/// <summary>
		/// Selects the rectangular block of visible leaf cells between two corner cells, in either
		/// drag direction. It finds each corner's index among the visible leaf rows and columns and
		/// selects every row and column pair in between.
		/// </summary>
		private void SelectAllCellsInArea(GridCell startCell, GridCell endCell)
		{
			List<HierarchyItem> visibleRowItems = new List<HierarchyItem>();
			rowsHierarchy.GetVisibleLeafLevelItems(ref visibleRowItems);

			List<HierarchyItem> visibleColItems = new List<HierarchyItem>();
			columnsHierarchy.GetVisibleLeafLevelItems(ref visibleColItems);

			int startRow = -1;
			int endRow = -1;

			int startCol = -1;
			int endCol = -1;

			// Both corners are indexed in one pass; as in GetCellDimension, the column loop runs
			// inside the row loop.
			for (int i = 0; i < visibleRowItems.Count; i++)
			{
				HierarchyItem rowItem = visibleRowItems[i];
				if (rowItem == startCell.RowItem)
				{
					startRow = i;
				}
				if (rowItem == endCell.RowItem)
				{
					endRow = i;
				}
				for (int j = 0; j < visibleColItems.Count; j++)
				{
					HierarchyItem colItem = visibleColItems[j];
					if (colItem == startCell.ColumnItem)
					{
						startCol = j;
					}
					if (colItem == endCell.ColumnItem)
					{
						endCol = j;
					}
				}				
			}

			// Min and Max make the range independent of drag direction: start row 5 and end row 2
			// give rows 2 to 5 inclusive.
			int rowFrom = Math.Min(startRow, endRow);
			int rowTo = Math.Max(endRow, startRow);

			int colFrom = Math.Min(startCol, endCol);
			int colTo = Math.Max(endCol, startCol);

			for (int i = rowFrom; i <= rowTo; i++)
			{
				HierarchyItem rowItem = visibleRowItems[i];
				for (int j = colFrom; j <= colTo; j++)
				{
					HierarchyItem colItem = visibleColItems[j];
					// Each pair is selected once. For example, rows 2 to 5 and columns 1 to 3
					// select 4 × 3 = 12 cells.
					this.CellsArea.SelectCellInternal(rowItem, colItem);
				}
			}
		}



		/// <summary>
		/// HandleMouseMove sets this to the header item under the pointer and clears it when the
		/// pointer moves over cells; DoResize sets it to the item being resized.
		/// </summary>
		internal HierarchyItem FocusedItem
		{
			get { return focusedItem; }
		}


		/// <summary>
		/// Applies a live resize while a header border is dragged. The new width or height is the
		/// distance from the item's grid origin to the pointer, on the axis that ItemMouseMove
		/// chose through isHorizontalResize.
		/// </summary>
		private void DoResize(Point point)
		{
			// Nothing happens unless a resizingItem is armed and its hierarchy allows resizing;
			// grouping columns are never resized.
			if (resizingItem == null || !resizingItem.Hierarchy.AllowResize)
			{
				return;
			}

			if (columnsHierarchy.IsGroupingColumn(resizingItem))
			{
				return;
			}

			// fix the resizing cursor, if needed
			if (isHorizontalResize)
			{
				UpdateCursor(CURSOR_TYPE.COLUMN_RESIZE);
			}
			else
			{
				UpdateCursor(CURSOR_TYPE.ROW_RESIZE);
			}

			// While the drag lasts, the item being resized is treated as the focused item.
			this.focusedItem = resizingItem;

			double newItemX = resizingItem.GridCoordinates.X;
			double newItemY = resizingItem.GridCoordinates.Y;

			bool shouldRefresh = false;

			if (isHorizontalResize)
			{
				// Example: the item starts at X = 100 and the pointer is at 180, so the width
				// becomes 80, applied only if it is at least HierarchyItem.MinimumWidth. A pointer
				// left of the origin leaves the size unchanged.
				double newSize = Math.Abs(point.X - newItemX);
				if (point.X < newItemX)
				{
					return;
				}
				if (newSize >= HierarchyItem.MinimumWidth)
				{
					resizingItem.Width = newSize;
					shouldRefresh = true;
				}
			}
			else
			{
				// Heights use DefaultItemHeight as the floor, so a row cannot be dragged shorter
				// than that.
				double newSize = Math.Abs(point.Y - newItemY);
				if (point.Y < newItemY)
				{
					return;
				}
				if (newSize >= HierarchyItem.DefaultItemHeight)
				{
					resizingItem.Height = newSize;
					shouldRefresh = true;
				}
			}

			// Only the hierarchy that owns the item is flagged for pre-render and has its bounds
			// recomputed.
			if (shouldRefresh)
			{
				if (resizingItem.IsColumnsHierarchyItem)
				{
					columnsHierarchy.PreRenderRequired = true;
					columnsHierarchy.UpdateBounds();
				}
				else
				{
					rowsHierarchy.PreRenderRequired = true;
					rowsHierarchy.UpdateBounds();
				}
			}
		}

		
		

		/// <summary>
		/// Forwards the grid's focus events to the UserControl's own OnGotFocus and OnLostFocus.
		/// </summary>
		void maxGrid_GotFocus(object sender, RoutedEventArgs e)
		{
			base.OnGotFocus(e);
		}
		void maxGrid_LostFocus(object sender, RoutedEventArgs e)
		{
			base.OnLostFocus(e);
		}


		/// <summary>
		/// Fires repeatedly while auto-scrolling. Replaying the last cursor position keeps the grid
		/// scrolling and extending the selection even when the mouse does not move.
		/// </summary>
		private void scrollOnSelectionTimer_Tick(object sender, EventArgs e)
		{
			this.HandleMouseMove(cursorPosition);
		}
		private void maxGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// While disabledRect is visible, mouse moves are ignored entirely.
			if (disabledRect.Visibility == System.Windows.Visibility.Visible)
			{
				return;
			}
			base.OnMouseMove(e);
			
			// A move to the same position as the last one only refreshes the cursor, which skips
			// the hit tests and selection updates.
			if (cursorPosition == e.GetPosition(this))
			{
				this.RefreshMouseCursor();
				return;
			}
			cursorPosition = e.GetPosition(this);
			

			this.HandleMouseMove(cursorPosition);

			// After handling the move, focus goes to the active editor if one is open, otherwise
			// to the grid itself.
			if (this.activeEditor.Editor != null)
			{
				this.EnsureEditorFocus();
			}
			else
			{
				this.Focus();
			}
		}

		/// <summary>
		/// Shared by the real MouseMove handler and the scroll timer. The phases run in a fixed
		/// order and each returns as soon as it handles the move: header dragging, selection
		/// auto-scroll, resizing, header hover, then cell hover.
		/// </summary>
		private void HandleMouseMove(Point position)
		{
			this.gridToolTip.Visibility = Visibility.Collapsed;
			// position stays in control coordinates for the drag hit tests. point and
			// currentPosition are shifted by the offsets and are used for resizing, selection and
			// cell hit testing.
			Point point = position;
			//take origin into consideration
			point.X -= offsetX;
			point.Y -= -offsetY;

			this.currentPosition = point;
			this.dragIndicator.Visibility = Visibility.Collapsed;

			
			// When canDrag is set, the header under the pointer is looked up first in the columns
			// hierarchy, skipping grouping columns, and then in the rows hierarchy.
			if (canDrag)
			{
				HierarchyItem item = this.columnsHierarchy.HitTest(position);
				if (item != null && this.columnsHierarchy.IsGroupingColumn(item))
				{
					item = null;
				}
				if (item == null)
				{
					item = this.rowsHierarchy.HitTest(position);
				}
				// A visible drag element means a drag is under way: the element follows the
				// pointer, the view may auto-scroll, and the drop indicator is updated. Otherwise
				// this move tries to start the drag through BeginDrag.
				if (this.dragElement.Visibility == System.Windows.Visibility.Visible)
				{
					this.ScrollOnDragging(position);
					this.dragElement.SetValue(Canvas.LeftProperty, (double)(this.currentPosition.X));
					this.dragElement.SetValue(Canvas.TopProperty, (double)(this.currentPosition.Y));
					// A refresh is needed only when the pointer crosses onto a different header
					// item.
					if (this.lastDragItem != item)
					{
						this.RefreshInternal();
					}

					// An item covered by a cell span that has both a row and a column item counts
					// as a group column and never gets a drop indicator.
					bool isGroupCol = false;
					if (item != null)
					{
						CellSpan span = this.cellsArea.GetItemSpanGroup(item);
						isGroupCol = span.RowItem != null && span.ColumnItem != null;
					}

					// check if it is nice to move row here :)
					if (item != null && item != this.draggingItem && AllowDragDropIndication && !isGroupCol && !item.Fixed)
					{
						// For an invalid target the indicator stays hidden, since it was collapsed
						// at the start of this method, and the rest of the move handling is
						// skipped.
						if (!this.CanDrop(item))
						{
							this.RefreshInternal();
							return;
						}
						this.UpdateDragDropIndicators(item);
					}
					this.lastDragItem = item;
					this.RefreshMouseCursor();
					// While the drag element is visible the method always returns here, so
					// selection, resize and hover handling do not run.
					return;
				}
				else
				{
					this.BeginDrag(item);
				}
			}

			bool scrolled = false;
			bool shouldRefresh;
			
			// Selection auto-scroll runs only while the canvas holds mouse capture and no resize
			// is in progress. If it scrolled, the position is clamped to the cells area, the
			// selection is extended and the timer is started so scrolling continues without
			// further mouse moves.
			if (gridCanvas.CaptureMouse())
			{
				if (colResizeState != COL_RESIZE_STATES.RESIZING)
				{
					shouldRefresh = this.ScrollOnSelection(point, ref scrolled);

					if (shouldRefresh)
					{
						if (!scrollTimerStarted)
						{
							scrollOnSelectionTimer.Start();
							scrollTimerStarted = true;
						}

						currentPosition = AdjustCurrentPosition(currentPosition);

						this.UpdateSelection();
						this.RefreshInternal();
						this.RefreshMouseCursor();
						return;
					}
					else
					{
						// When nothing scrolled, the timer is stopped so it does not keep
						// replaying the position.
						scrollTimerStarted = false;
						scrollOnSelectionTimer.Stop();
					}
				}
			}
			else
			{
				scrollTimerStarted = false;
				scrollOnSelectionTimer.Stop();
			}

			// finally check coordinates to find element where the cursor is over
			if (colResizeState == COL_RESIZE_STATES.RESIZING)
			{
				DoResize(point);
				this.RefreshInternal();
				this.RefreshMouseCursor();
				return;
			}
			else
			{
				colResizeState = COL_RESIZE_STATES.NO_RESIZE;
			}

			HierarchyItem colItem = this.columnsHierarchy.HitTest(point);
			HierarchyItem rowItem = null;

			if (rowItem == null)
			{
				rowItem = this.rowsHierarchy.HitTest(point);
			}

			// Cleared before hit testing, so only the header under the pointer on this move can
			// arm a resize.
			this.resizingItem = null;

			// Over a column header: leave any hovered cell, check for a resize border, move focus
			// to this header (extending the selection when the left button is down) and restart
			// the tooltip timer.
			if (colItem != null)
			{
				//check current bounding cell
				HandleCellMouseLeave(this.gridCellMouseOver);
				this.gridCellMouseOver = null;
				this.ItemMouseMove(point, colItem);
				if (focusedItem != colItem)
				{
					focusedItem = colItem;
					if (this.isMouseLeftButtonDown)
					{
						this.UpdateSelection();
					}
					this.RefreshInternal();
				}
				if (enableToolTips)
				{
					this.StartTooltipTimer(rowItem, colItem);
				}
				this.RefreshMouseCursor();
				return;
			}
			// Over a row header the same steps run with the row item.
			if (rowItem != null)
			{
				//check current bounding cell
				HandleCellMouseLeave(this.gridCellMouseOver);
				this.gridCellMouseOver = null;
				this.ItemMouseMove(point, rowItem);
				if (focusedItem != rowItem)
				{
					focusedItem = rowItem;
					if (this.isMouseLeftButtonDown)
					{
						this.UpdateSelection();
					}
					this.RefreshInternal();
				}
				if (enableToolTips)
				{
					this.StartTooltipTimer(rowItem, colItem);
				}
				this.RefreshMouseCursor();
				return;
			}
			// The pointer is over neither header, so no resize is possible and the arrow cursor is
			// shown.
			this.resizingItem = null;
			colResizeState = COL_RESIZE_STATES.NO_RESIZE;
			
			this.UpdateCursor(CURSOR_TYPE.ARROW);

			//check if cell mouse enter
			GridCell oldCell = gridCellMouseOver;

			int row = -1;
			int col = -1;
			Point cmp = currentPosition;
			// HitTest fills in the row and column items under the pointer. A new GridCell is
			// created only when those items differ from the current hover cell, so the same object
			// is kept while the pointer moves inside one cell.
			if (cellsArea.HitTest(cmp, ref colItem, ref rowItem, ref row, ref col))
			{
				if (gridCellMouseOver == null || gridCellMouseOver.RowItem != rowItem || gridCellMouseOver.ColumnItem != colItem)
				{
					gridCellMouseOver = new GridCell(rowItem, colItem, cellsArea);
				}
			}
			else
			{
				gridCellMouseOver = null;
			}

			// Leaving a cell raises CellMouseLeave and hides the editor before any enter event for
			// the new cell.
			if (gridCellMouseOver != oldCell && oldCell != null)
			{
				HandleCellMouseLeave(oldCell);
			}

			//fire cell mouse enter
			if (gridCellMouseOver != null && (!gridCellMouseOver.IsSameAs(oldCell)))
			{
				OnCellMouseEnter(new GridCellEventArgs(gridCellMouseOver));
				if (this.enableToolTips)
				{
					this.StartTooltipTimer(rowItem, colItem);
				}
				
				if (this.activeEditor.Editor == null)
				{
					this.ShowEditor(rowItem, colItem, EditorActivationFlags.MOUSE_MOVE);
				}
			}
			if (gridCellMouseOver != null)
			{
				OnCellMouseMove(new GridCellMouseEventArgs(gridCellMouseOver));
			}
			
			// Dragging with the left button down extends the selection only when the pointer
			// reaches a new cell.
			if (this.isMouseLeftButtonDown)
			{
				if (gridCellMouseOver != null && !gridCellMouseOver.IsSameAs(oldCell))
				{
					UpdateSelection();
					this.RefreshInternal();
				}
			}
				
			if (focusedItem != null)
			{
				focusedItem = null; //requires render to clean up highlight paints	
				this.RefreshInternal();
			}

			this.RefreshMouseCursor();
			this.RefreshInternal();
		}

		/// <summary>
		/// A null cell is ignored, which happens when no cell was hovered. Otherwise CellMouseLeave
		/// is raised and any open editor is hidden with the MOUSE_MOVE flag.
		/// </summary>
		private void HandleCellMouseLeave(GridCell cell)
		{
			if (cell == null)
			{
				return;
			}
			OnCellMouseLeave(new GridCellEventArgs(cell));
			
			if (this.activeEditor.Editor != null)
			{
				KeyEventArgs args = null;
				this.HideEditor(EditorActivationFlags.MOUSE_MOVE, args, true);
			}
		}

		/// <summary>
		/// Each call stops and restarts the timer, so the tooltip appears only after the pointer
		/// rests for toolTipShowDelay. The items are first mapped through ItemToSpanItem and stored
		/// for the tick handler.
		/// </summary>
		private void StartTooltipTimer(HierarchyItem rowItem, HierarchyItem colItem)
		{
			rowItem = this.ItemToSpanItem(rowItem);
			colItem = this.ItemToSpanItem(colItem);
			toolTipEventArgs = new GridToolTipEventArgs(rowItem, colItem);
			timerToolTip.Stop();
			timerToolTip.Interval = this.toolTipShowDelay;
			timerToolTip.Start();
		}

		/// <summary>
		/// Once the show delay has passed, OnToolTipShown is raised with the items stored last. The
		/// hide timer is stopped so it cannot hide the tooltip just shown.
		/// </summary>
		private void timerToolTip_Tick(object sender, EventArgs e)
		{
			timerToolTip.Stop();
			timerToolTipHide.Stop();
			if (toolTipEventArgs != null)
			{
				this.OnToolTipShown(toolTipEventArgs);
			}
		}

		/// <summary>
		/// Collapses gridToolTip when the hide timer elapses, if it is still visible.
		/// </summary>
		private void timerToolTipHide_Tick(object sender, EventArgs e)
		{
			timerToolTipHide.Stop();
			if (gridToolTip.Visibility == Visibility.Visible)
			{
				gridToolTip.Visibility = Visibility.Collapsed;
			}

		}

		/// <summary>
		/// Places the drop indicator over half of the target header: the left or right half for a
		/// column, the top or bottom half for a row, whichever contains currentPosition.
		/// lastIndicatorDirection records the side, and EndDrag reads it to insert before or after
		/// the target.
		/// </summary>
		void UpdateDragDropIndicators(HierarchyItem dragItem)
		{
			Rect bounds = dragItem.DrawBounds;
			
			// With compact rendering, the indicator height is limited to the row item's own
			// Height.
			if (dragItem.IsRowsHierarchyItem && this.RowsHierarchy.CompactStyleRenderingEnabled)
			{
				bounds.Height = dragItem.Height;
			}
				
			// DrawBounds are relative to the hierarchy. Adding the hierarchy's position, plus its
			// viewport offset on the axis the items run along, gives grid coordinates.
			if (dragItem.IsColumnsHierarchyItem)
			{
				bounds.X += (this.ColumnsHierarchy.X + this.ColumnsHierarchy.ViewPort.X);
				bounds.Y += this.ColumnsHierarchy.Y;
			}
			else
			{
				bounds.X += this.RowsHierarchy.X;
				bounds.Y += (this.RowsHierarchy.Y + this.RowsHierarchy.ViewPort.Y);
			}

			Rect toDraw = bounds;

			if (dragItem.IsColumnsHierarchyItem)
			{
				// A header partly scrolled past the start of the hierarchy is clipped, so its
				// halves are split over the visible part. Example: X = -40 and width 100 with
				// hierarchy X = 0 become X = 0 and width 60, with halves of 30.
				if (bounds.X < ColumnsHierarchy.X)
				{
					bounds.Width -= (this.ColumnsHierarchy.X - bounds.X);
					bounds.X = this.ColumnsHierarchy.X;
				}


				Rect rectLeft = new Rect(bounds.X, bounds.Y, bounds.Width / 2, bounds.Height);
				Rect rectRight = new Rect(bounds.X + bounds.Width / 2, bounds.Y, bounds.Width / 2, bounds.Height);

				// If the pointer is in neither half, toDraw stays the full unclipped bounds and
				// lastIndicatorDirection keeps its previous value.
				if (rectLeft.Contains(this.currentPosition))
				{
					// A refresh happens only when the side changes.
					if (this.lastIndicatorDirection != ArrowDirection.Left)
					{
						this.RefreshInternal();
					}
					this.lastIndicatorDirection = ArrowDirection.Left;
					toDraw = rectLeft;
				}
				if (rectRight.Contains(this.currentPosition))
				{
					if (this.lastIndicatorDirection != ArrowDirection.Right)
					{
						this.RefreshInternal();
					}
					this.lastIndicatorDirection = ArrowDirection.Right;
					toDraw = rectRight;
				}
			}
			else
			{
				if (bounds.Y < this.RowsHierarchy.Y)
				{
					bounds.Height -= (this.RowsHierarchy.Y - bounds.Y);
					bounds.Y = this.RowsHierarchy.Y;
				}

				Rect rectTop = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2);
				Rect rectBottom = new Rect(bounds.X, bounds.Y + bounds.Height / 2, bounds.Width, bounds.Height / 2);

				if (rectTop.Contains(this.currentPosition))
				{
					if (this.lastIndicatorDirection != ArrowDirection.Up)
					{
						this.RefreshInternal();
					}
					this.lastIndicatorDirection = ArrowDirection.Up;
					toDraw = rectTop;
				}
				if (rectBottom.Contains(this.currentPosition))
				{
					if (this.lastIndicatorDirection != ArrowDirection.Down)
					{
						this.RefreshInternal();
					}
					this.lastIndicatorDirection = ArrowDirection.Down;
					toDraw = rectBottom;
				}
			}
			// The side is recorded even when indication is off; only the display is skipped.
			if (!allowDragDropIndication)
			{
				dragIndicator.Visibility = System.Windows.Visibility.Collapsed;
				return;
			}
			dragIndicator.SetValue(Canvas.LeftProperty, toDraw.X);
			dragIndicator.SetValue(Canvas.TopProperty, toDraw.Y);
			dragIndicator.Width = toDraw.Width;
			dragIndicator.Height = toDraw.Height;
			dragIndicator.Visibility = System.Windows.Visibility.Visible;
			// The large Z index places the indicator above the other canvas children.
			dragIndicator.SetValue(Canvas.ZIndexProperty, 10000);

		}

		/// <summary>
		/// Any location change of dragBtn redraws the grid.
		/// </summary>
		void dragBtn_LocationChanged(object sender, EventArgs e)
		{
			this.RefreshInternal();
		}

		/// <summary>
		/// Starts dragging the given header item when its hierarchy allows drag and drop and the
		/// item is neither fixed nor a grouping column; HierarchyItemDragStarting can cancel it. The
		/// drag element shows the item's text under the cursor until the drag ends.
		/// </summary>
		void BeginDrag(HierarchyItem item)
		{
			// Every rejection clears canDrag, so later moves do not try to begin a drag again
			// until canDrag is set.
			if (item == null || !item.Hierarchy.AllowDragDrop || item.Fixed || this.columnsHierarchy.IsGroupingColumn(item))
			{
				this.canDrag = false;
				return;
			}
			HierarchyItemDragCancelEventArgs args = new HierarchyItemDragCancelEventArgs(item);
			this.OnHierarchyItemDragStarting(args);
			if (args.Cancel)
			{
				this.canDrag = false;
				return;
			}
			this.draggingItem = item;
			// lastDragItem is reset so the first move over any header triggers a refresh.
			this.lastDragItem = null;
			this.dragElement.Content = item.Text;
			this.dragElement.Width = item.Width;
			this.dragElement.Height = item.Height;
			this.dragElement.SetValue(Canvas.LeftProperty, this.currentPosition.X);
			this.dragElement.SetValue(Canvas.TopProperty, this.currentPosition.Y);
			this.dragElement.Visibility = Visibility.Visible;
			this.OnHierarchyItemDragStarted(new HierarchyItemDragEventArgs(item));
		}

		/// <summary>
		/// Gets the rendered order of the collection the item belongs to: the items or the summary
		/// items of its parent item, or of its hierarchy for a top level item.
		/// </summary>
		List<HierarchyItem> GetSiblingItems(HierarchyItem item)
		{
			HierarchyItemsCollection items = item.ParentItem != null ? item.ParentItem.Items : item.Hierarchy.Items;
			HierarchyItemsCollection summaryItems = item.ParentItem != null ? item.ParentItem.SummaryItems : item.Hierarchy.SummaryItems;
			// The regular rendered list is checked first; if the item is not in it, the summary
			// list is returned. CanDrop compares these results with ==, which compares List
			// references.
			return items.ItemsRendered.Contains(item) ? items.ItemsRendered : summaryItems.ItemsRendered;
		}

		/// <summary>
		/// An item being dragged can be dropped only on another, not fixed, item among its siblings.
		/// </summary>
		bool CanDrop(HierarchyItem item)
		{
			if (this.draggingItem == null || item == null || item == this.draggingItem || item.Fixed)
			{
				return false;
			}
			// Items in another hierarchy or under another parent are rejected, so reordering never
			// changes an item's parent.
			if (item.Hierarchy != this.draggingItem.Hierarchy || item.ParentItem != this.draggingItem.ParentItem)
			{
				return false;
			}
			// A shared parent is not enough: both items must also resolve to the same rendered
			// list.
			return GetSiblingItems(item) == GetSiblingItems(this.draggingItem);
		}

		/// <summary>
		/// Ends the drag. Dropped on a sibling, the dragged item moves before it, or after it when
		/// dropped on its right or lower half, unless HierarchyItemDragEnding cancels; dropped
		/// anywhere else, it stays where it was.
		/// </summary>
		void EndDrag(HierarchyItem item)
		{
			if (this.draggingItem == null)
			{
				return;
			}
			// The item is kept in a local because draggingItem is cleared before DragEnded is
			// raised.
			HierarchyItem dragItem = this.draggingItem;
			HierarchyItemDragCancelEventArgs args = new HierarchyItemDragCancelEventArgs(dragItem);
			this.OnHierarchyItemDragEnding(args);
			if (!args.Cancel && this.CanDrop(item))
			{
				// The side is worked out at the drop point, whether indication is on or not.
				this.UpdateDragDropIndicators(item);
				// After the removal, IndexOf works on the shortened list. Example: in A, B, C, D,
				// dropping A on the lower half of C leaves B, C, D; C is at index 1, Down makes it
				// 2, and the result is B, C, A, D.
				List<HierarchyItem> list = GetSiblingItems(dragItem);
				list.Remove(dragItem);
				int index = list.IndexOf(item);
				if (this.lastIndicatorDirection == ArrowDirection.Right || this.lastIndicatorDirection == ArrowDirection.Down)
				{
					index++;
				}
				list.Insert(index, dragItem);
				// Every sibling's index is rewritten from 0 to Count - 1 to match the new order.
				for (int i = 0; i < list.Count; i++)
				{
					list[i].SetItemIndex(i);
				}
				// The owning hierarchy is pre-rendered and its visible leaves rebuilt; a columns
				// hierarchy also has its bounds recomputed and is pre-rendered again.
				Hierarchy hierarchy = dragItem.Hierarchy;
				hierarchy.PreRender();
				hierarchy.UpdateVisibleLeaves();
				if (hierarchy.IsColumnsHierarchy)
				{
					hierarchy.UpdateBounds();
					hierarchy.PreRender();
				}
			}
			// Drag state is cleared whether or not the drop happened, and DragEnded is raised in
			// both cases.
			this.draggingItem = null;
			this.lastDragItem = null;
			this.canDrag = false;
			this.dragElement.Visibility = Visibility.Collapsed;
			this.dragIndicator.Visibility = Visibility.Collapsed;
			this.OnHierarchyItemDragEnded(new HierarchyItemDragEventArgs(dragItem));
		}


		/// <summary>
		/// Auto-scrolls while a header is dragged, using the control-relative position. It triggers
		/// at or beyond the left or top edge, or within 20 units of the right or bottom edge; each
		/// edge that triggers assigns ScrollOffset again.
		/// </summary>
		void ScrollOnDragging(Point position)
		{
			bool shouldRefresh = false;
			
			if (position.X <= 0)
			{
				ScrollOffset = new Point(Math.Max(0,-ScrollOffset.X - Math.Abs(position.X)), -ScrollOffset.Y);
				shouldRefresh = true;
			}
			else if (position.X >= GetWidth() - 20)
			{
				ScrollOffset = new Point(-ScrollOffset.X + Math.Abs(position.X - GetWidth()), -ScrollOffset.Y);
				shouldRefresh = true;
			}
			if (position.Y <= 0)
			{
				ScrollOffset = new Point(-ScrollOffset.X , -ScrollOffset.Y - Math.Abs(position.Y ));
				shouldRefresh = true;
			}
			if (position.Y >= GetHeight() - 20)
			{
				ScrollOffset = new Point(-ScrollOffset.X, -ScrollOffset.Y + Math.Abs(position.Y - GetHeight()));
				shouldRefresh = true;
			}

			// As with selection scrolling, the timer replays the position so scrolling continues
			// while the pointer stays near an edge.
			if (shouldRefresh)
			{
				if (!this.scrollTimerStarted)
				{
					scrollOnSelectionTimer.Start();                    
					this.scrollTimerStarted = true;
				}
				RefreshInternal();
				RefreshScrollBars();
			}
			else
			{
				scrollTimerStarted = false;
				scrollOnSelectionTimer.Stop();
			}			
		}

		/// <summary>
		/// Clamps a point into the cells area after selection auto-scroll: not left of the row
		/// headers, not within 20 units of the right edge, not above the column headers and not
		/// below the last row. Example: with visible row headers 120 wide, ScrollOffset.X = 0 and
		/// width 800, X is clamped to the range 120 to 780.
		/// </summary>
		Point AdjustCurrentPosition(Point point)
		{
			if (rowsHierarchy.Visible)
			{
				double adjustedMin = rowsHierarchy.Width + ScrollOffset.X;
				if (point.X <= adjustedMin)
					point.X = adjustedMin;
			}
			else
			{
				if (point.X < 0)
					point.X = 0;
			}

			if (rowsHierarchy.Visible)
			{
				if (point.X > GetWidth() - 20)
					point.X = GetWidth() - 20;
			}
			else
			{
				if (point.X > GetWidth() - rowsHierarchy.Width - 20)
					point.X = GetWidth() - rowsHierarchy.Width - 20;
			}

			if (columnsHierarchy.Visible)
			{
				if (point.Y < columnsHierarchy.Height)
					point.Y = columnsHierarchy.Height;
			}
			else
			{
				if (point.Y < 0)
					point.Y = 0;
			}

			// The bottom limit is the end of the rows hierarchy, so the point cannot sit below the
			// last row even when the control is taller.
			if (point.Y > this.RowsHierarchy.Y + this.RowsHierarchy.Height)
			{
				point.Y = this.RowsHierarchy.Y + this.RowsHierarchy.Height;
			}

			return point;
		}

		/// <summary>
		/// Occurs when the horizontal or vertical scroll position is changed.
		/// </summary>
		public event EventHandler ScrollPositionChanged
		{
			// Handlers are stored in eventHandler3 and invoked by OnScrollPositionChanged.
			add { eventHandler3 += value; }
			remove { eventHandler3 -= value; }
		}

		/// <summary>
		/// Raises the <see cref="ScrollPositionChanged"/> event.
		/// <param name="args">An <see cref="EventArgs"/> object that contains no event data.</param>		
		/// </summary>
		protected virtual void OnScrollPositionChanged(EventArgs args)
		{
			if (eventHandler3 != null)
			{
				// The sender is always this grid and the arguments are always EventArgs.Empty,
				// whatever args is passed in.
				eventHandler3(this, EventArgs.Empty);
			}
		}

		internal Point ScrollOffset
		{
			get { return scrollOffset; }
			set
			{
				// ScrollOffset holds the negated scroll position, so a scroll bar value of 150 is
				// stored as -150. The setter negates each axis, clamps it to the bar's Minimum to
				// Maximum range and stores it negated again. Example: with a vertical range of 0
				// to 500, setting Y = -600 gives 600, which is clamped to 500 and stored as -500.
				scrollOffset = value;
				double y = -scrollOffset.Y; 
				if (y < vScrollBar.Minimum)
					y = vScrollBar.Minimum;
				if (y > vScrollBar.Maximum)
					y = vScrollBar.Maximum;
				
				double x = -scrollOffset.X;
				if (x < hScrollBar.Minimum)
					x = hScrollBar.Minimum;
				if (x > hScrollBar.Maximum)
					x = hScrollBar.Maximum;
				scrollOffset = new Point(-x, -y);
				
				// Each assignment, even with an unchanged value, updates both bars, refreshes and
				// raises ScrollPositionChanged, so callers that assign several times refresh
				// several times.
				hScrollBar.Value = x;
				vScrollBar.Value = y;
				RefreshInternal();
				OnScrollPositionChanged(EventArgs.Empty);
			}
		}

		internal Size ScrollableAreaSize
		{
			get { return scrollableAreaSize; }
			set { scrollableAreaSize = value; }
		}


		/// <summary>
		/// Ensures that the given item is visible. It scrolls to item's position if needed
		/// </summary>
		/// <param name="item"></param>
		public void EnsureVisible(HierarchyItem item)
		{
			// Null or already visible items are left alone. Otherwise the item's rectangle,
			// including its children, is compared with the visible area in grid coordinates.
			if (item == null)
			{
				return;
			}
			if (item.Visible)
			{
				return;
			}

			Point gridCoordTemp = item.GridCoordinates;
			Rect itemRect = new Rect( gridCoordTemp.X,
									  item.GridCoordinates.Y,
									  item.WidthWithChildren,
									  item.HeightWithChildren);
			
			double xCorrection = 0;
			
			// The X correction is negative when the item starts left of 0, and positive when its
			// right edge passes the width minus a visible vertical scroll bar. Example: right edge
			// 900, width 800, bar 17 gives a correction of 117.
			if (itemRect.X < 0)
			{
				xCorrection = itemRect.X;
			}
			else
			{
				if (itemRect.Right > (this.GetWidth() - ((this.vScrollBar.Visibility != Visibility.Visible ? 0 : this.vScrollBar.Width))))
				{
					xCorrection = itemRect.Right - this.GetWidth();
					if (this.vScrollBar.Visibility == Visibility.Visible)
					{
						xCorrection += this.vScrollBar.Width;
					}
				}
			}

			double yCorrection = 0;

			if (itemRect.Y < 0)
			{
				yCorrection = itemRect.Y;
			}
			else
			{
				if (itemRect.Bottom > (this.GetHeight() - (this.hScrollBar.Visibility == Visibility.Visible ? this.hScrollBar.Height : 0)))
				{
					yCorrection = itemRect.Bottom - this.GetHeight();
					if (this.hScrollBar.Visibility == Visibility.Visible)
					{
						yCorrection += this.hScrollBar.Height;
					}
				}
			}
			// Subtracting the correction from the negated offset moves the view toward the item;
			// the ScrollOffset setter then clamps the result to the scroll bar ranges.
			Point offset = ScrollOffset;
			Point newOffset = new Point(offset.X - xCorrection, ScrollOffset.Y - yCorrection);

			// item is frozen
			if (item.position.X == 0)
			{
				newOffset = new Point(0, newOffset.Y);
			}
			if (item.position.Y == 0)
			{
				newOffset = new Point(newOffset.X, 0);
			}
			this.ScrollOffset = new Point(newOffset.X, newOffset.Y);

		}

		/// <summary>
		/// Ensures that the given grid cell is visible. It scrolls to cell's position if needed
		/// </summary>
		/// <param name="cell"></param>
		public void EnsureVisible(GridCell cell)
		{
			// Scrolls only when the cell has both items and at least one of them is not visible.
			// The column item decides the horizontal correction and the row item the vertical one.
			if(cell == null || cell.RowItem == null || cell.ColumnItem == null)
			{
				return;
			}
			if (cell.RowItem.Visible && cell.ColumnItem.Visible)
			{
				return;
			}

			Point gridCoordTemp = cell.RowItem.GridCoordinates;
			Rect rowItemRect = new Rect(gridCoordTemp.X,
									  cell.RowItem.GridCoordinates.Y,
									  cell.RowItem.WidthWithChildren,
									  cell.RowItem.HeightWithChildren);

			gridCoordTemp = cell.ColumnItem.GridCoordinates; 
			Rect colItemRect = new Rect(gridCoordTemp.X,
									  cell.ColumnItem.GridCoordinates.Y,
									  cell.ColumnItem.WidthWithChildren,
									  cell.ColumnItem.HeightWithChildren);

			double xCorrection = 0;

			// The left and top limits here are the cells area origin, cellsArea.Bounds, rather
			// than 0.
			if (colItemRect.X < this.cellsArea.Bounds.X)
			{
				xCorrection = colItemRect.X - this.cellsArea.Bounds.X;
			}
			else
			{
				if (colItemRect.Right > (this.GetWidth() - ((this.vScrollBar.Visibility != Visibility.Visible ? 0 : this.vScrollBar.Width))))
				{
					xCorrection = colItemRect.Right - this.GetWidth();
					if (this.vScrollBar.Visibility == Visibility.Visible)
					{
						xCorrection += this.vScrollBar.Width;
					}
				}
			}

			double yCorrection = 0;

			if (rowItemRect.Y < this.cellsArea.Bounds.Y)
			{
				yCorrection = rowItemRect.Y - this.cellsArea.Bounds.Y;
			}
			else
			{
				if (rowItemRect.Bottom > (this.GetHeight() - (this.hScrollBar.Visibility == Visibility.Visible ? this.hScrollBar.Height : 0)))
				{
					yCorrection = rowItemRect.Bottom - this.GetHeight();
					if (this.hScrollBar.Visibility == Visibility.Visible)
					{
						yCorrection += this.hScrollBar.Height;
					}
				}
			}
			Point offset = ScrollOffset;
			Point newOffset = new Point(offset.X - xCorrection, ScrollOffset.Y - yCorrection);

			// item is frozen
			if (cell.ColumnItem.position.X == 0)
			{
				newOffset = new Point(0, newOffset.Y);
			}
			if (cell.RowItem.position.Y == 0)
			{
				newOffset = new Point(newOffset.X, 0);
			}
			this.ScrollOffset = new Point(newOffset.X, newOffset.Y);
		}

		/// <summary>
		/// Computes each axis as the negated point plus the control's width or height, minus any
		/// visible scroll bar, and assigns the result to ScrollOffset. Example: pt.X = -1000, width
		/// 800 and a vertical bar 17 wide give X = 1783.
		/// </summary>
		private void ScrollToOffset(Point pt)
		{
			double x = -pt.X + this.GetWidth();
			if (this.vScrollBar.Visibility == Visibility.Visible)
			{
				x -= this.vScrollBar.Width;
			}

			double y = -pt.Y + this.GetHeight();
			if (this.hScrollBar.Visibility == Visibility.Visible)
			{
				y -= this.hScrollBar.Height;
			}

			this.ScrollOffset = new Point(x, y);
		}
		
		/// <summary>
		/// Scrolls while a selection is dragged outside the control; each axis moves by how far the
		/// point lies beyond the edge. selectStartPosition is shifted by the scroll actually
		/// applied after clamping, so the selection start moves with the content.
		/// </summary>
		bool ScrollOnSelection(Point point, ref bool shouldRefresh)
		{
			// Example: with point.X = 850 and width 800, the offset X drops by 50. If the setter's
			// clamping leaves the offset unchanged, the method returns false, and the caller then
			// stops the timer.
			lastScrollPosition = this.ScrollOffset;

			if (point.X > GetWidth())
			{
				ScrollOffset = new Point(ScrollOffset.X - Math.Abs(point.X - GetWidth()), ScrollOffset.Y);
				shouldRefresh = true;
				selectStartPosition.X -= Math.Abs(lastScrollPosition.X - ScrollOffset.X);
			}
			if (point.X < 0)
			{
				ScrollOffset = new Point(Math.Min(0,ScrollOffset.X + Math.Abs(point.X)), ScrollOffset.Y);
				selectStartPosition.X += Math.Abs(lastScrollPosition.X - ScrollOffset.X);
				shouldRefresh = true;
			}

			if (point.Y > GetHeight())
			{
				ScrollOffset = new Point(ScrollOffset.X, ScrollOffset.Y - Math.Abs(point.Y - GetHeight()));
				shouldRefresh = true;
				selectStartPosition.Y -= Math.Abs(lastScrollPosition.Y - ScrollOffset.Y);
			}
			if (point.Y < 0)
			{
				ScrollOffset = new Point(ScrollOffset.X, ScrollOffset.Y + Math.Abs(point.Y));
				shouldRefresh = true;
				selectStartPosition.Y += Math.Abs(lastScrollPosition.Y - ScrollOffset.Y);
			}

			if(lastScrollPosition == ScrollOffset)
			{
				return false;
			}
			else
			{
				if(shouldRefresh)
				{
					this.scrollOnSelection = true;
					this.RefreshInternal();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Arms a resize when the pointer is within 3 units of a header's right edge (horizontal)
		/// or of a row header's bottom edge (vertical). Arming sets resizingItem and READY_RESIZE
		/// for HandleMouseMove; otherwise the cross cursor is shown.
		/// </summary>
		private void ItemMouseMove(Point point, HierarchyItem item)
		{
			// Once an item is armed, only the resize cursor is refreshed.
			if (resizingItem != null)
			{
				if (isHorizontalResize)
				{
					UpdateCursor(CURSOR_TYPE.COLUMN_RESIZE);
				}
				else
				{
					UpdateCursor(CURSOR_TYPE.ROW_RESIZE);
				}
				return;
			}

			UpdateCursor(CURSOR_TYPE.CROSS);

			Rect bounds = item.DrawBounds;

			bounds.X += (item.Hierarchy.X + item.Hierarchy.ViewPort.X);
			bounds.Y += (item.Hierarchy.Y + item.Hierarchy.ViewPort.Y);

			if (item.IsRowsHierarchyItem && this.rowsHierarchy.CompactStyleRenderingEnabled)
			{
				bounds.Height = item.Height;
			}
			double top = bounds.Y;
			double right = bounds.Right;
			double bottom = bounds.Bottom;
			// Example: a right edge at 200 arms for pointer X from 197 to 203, provided Y lies
			// within the header's top and bottom.
			if (Math.Abs(right - point.X) <= 3 && point.Y >= top && point.Y <= bottom)
			{
				isHorizontalResize = true;
				if (item.Hierarchy.AllowResize && !this.columnsHierarchy.IsGroupingColumn(item))
				{
					UpdateCursor(CURSOR_TYPE.COLUMN_RESIZE);
					// For a column header the last visible leaf under it is resized instead of the
					// header itself.
					resizingItem = (item.IsColumnsHierarchyItem) ? HierarchyItem.GetLastVisibleLeaf(item) : item;

					// For a collapsed row item, resizingItem is replaced by each visible leaf row
					// whose level is greater than the current choice's level, so the choice only
					// moves to deeper rows.
					if (!resizingItem.IsColumnsHierarchyItem && !resizingItem.Expanded)
					{
						List<HierarchyItem> children = new List<HierarchyItem>();
						this.RowsHierarchy.GetVisibleLeafLevelItems(ref children);
						foreach (HierarchyItem child in children)
						{
							if (child.itemLevel > resizingItem.itemLevel)
							{
								resizingItem = child;
							}
						}
					}
					this.colResizeState = COL_RESIZE_STATES.READY_RESIZE;
				}
				return;
			}

			// The bottom-edge resize applies only to items that are not column items.
			if (!item.IsColumnsHierarchyItem && Math.Abs(bottom - point.Y) <= 3)
			{
				this.isHorizontalResize = false;
				// if item is not group item get last visible leaf
				if (!item.IsRowsHierarchyItem || !this.RowsHierarchy.CompactStyleRenderingEnabled)
				{
					item = HierarchyItem.GetLastVisibleLeaf(item);
				}
				if (item.Hierarchy.AllowResize)
				{
					UpdateCursor(CURSOR_TYPE.ROW_RESIZE);
					resizingItem = item;
					this.colResizeState = COL_RESIZE_STATES.READY_RESIZE;
				}
				return;
			}

		}

		/// <summary>
		/// Items without children are ignored. Otherwise Expanding or Collapsing is raised first
		/// and a handler can cancel it; the item is then toggled, the grid refreshed, and Expanded
		/// or Collapsed raised.
		/// </summary>
		private void ToggleItemState(HierarchyItem item)
		{
			if (item.Items.Count == 0)
			{
				return;
			}
			HierarchyItemCancelEventArgs e = new HierarchyItemCancelEventArgs(item);
			HierarchyItemCancelEventArgs e2 = new HierarchyItemCancelEventArgs(item);
			if (!item.Expanded)
			{
				OnHierarchyItemExpanding(e);
				if (e.Cancel)
				{
					return;
				}
			}
			else
			{
				OnHierarchyItemCollapsing(e2);
				if (e2.Cancel)
				{
					return;
				}
			}

			if (item.Expanded)
			{
				item.Collapse();
			}
			else
			{
				item.Expand();
			}

			RefreshInternal();

			HierarchyItemEventArgs e3 = new HierarchyItemEventArgs(item);
			// The follow-up event is chosen from the new state, so it matches what Expand or
			// Collapse did.
			if (item.Expanded)
			{
				OnHierarchyItemExpanded(e3);
			}
			else
			{
				OnHierarchyItemCollapsed(e3);
			}
		}

		/// <summary>
		/// Ends any scroll bar thumb drag and finishes the press through HandleMouseUp. A release
		/// within 400 ms of the last press counts as a click; a release within 400 ms of the
		/// previous release counts as a double click.
		/// </summary>
		private void gridCanvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CancelScrollBarDrag(this.vScrollBar,"VerticalThumb");
			CancelScrollBarDrag(this.hScrollBar, "HorizontalThumb");
			e.Handled = true;
			
			HandleMouseUp();

			if ((DateTime.Now - timeLastDown).TotalMilliseconds < 400)
			{
				this.HandleMouseClick();
			}
			// Both can fire on the same release: a quick second click runs HandleMouseClick and
			// then HandleMouseDoubleClick.
			if ((DateTime.Now - timeLastUp).TotalMilliseconds < 400)
			{
				this.HandleMouseDoubleClick();
			}

			this.isMouseLeftButtonDown = false;
			// timeLastUp is updated last, so the double-click check above compares against the
			// previous release.
			timeLastUp = DateTime.Now;
		}
	}
}
