/*
 * Handles the grid's mouse input, the life of the in-cell editor, range selection and sort
 * toggling for the DataGrid partial class. A left press stores the press point, less offsetX and
 * offsetY, in currentPosition (and, without Shift, in selectStartPosition), picks a select mode
 * and may open an editor; the click, double-click and mouse-up handlers then hit-test at
 * currentPosition. All editor state sits in the shared activeEditor field. ShowEditor fills it
 * only after several cancelable checks, and HideEditor empties it only after the validation and
 * end-edit events pass and the editor's bindings are pushed to their sources. UpdateSelection
 * turns the anchor and the current point into begin and end range items, which either a cell loop
 * or ApplyItemsMultiSelect then selects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Graphics;
using System.Windows.Browser;

namespace RalleLio.Silverlight.Controls
{
    public partial class DataGrid : UserControl
    {
        #region Private Members

        #region Events Handling Implementation        
        
        /// <summary>
        /// Left-button press on the canvas. The event is marked handled and the mouse is captured
        /// so that moves and the release keep reaching the canvas even outside it. When a column or
        /// row resize is ready, the press only switches to RESIZING and returns, so focus,
        /// selection and editors are left alone; HandleMouseUp ends the resize. Otherwise the press
        /// snapshots the selection, picks a select mode, may open an editor and rebuilds the
        /// selection.
        /// </summary>
        private void gridCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            timeLastDown = DateTime.Now;
            e.Handled = true;
            gridCanvas.CaptureMouse();
            // Both modifiers are read once, at press time, and every later step in this handler
            // uses these values.
            bool isShift = ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift;
            bool isControl = ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control;
            cursorPosition = e.GetPosition(this);
            isMouseLeftButtonDown = true;
            if (colResizeState == COL_RESIZE_STATES.READY_RESIZE)
            {
                colResizeState = COL_RESIZE_STATES.RESIZING;                
                UpdateCursor(this.isHorizontalResize ? CURSOR_TYPE.COLUMN_RESIZE : CURSOR_TYPE.ROW_RESIZE);
                RefreshMouseCursor();                

                return;
            }
            // With an editor open, focus goes back to the editor instead of the grid, so the press
            // does not take keyboard focus away from the edit in progress.
            if (activeEditor.Editor != null)
            {
                EnsureEditorFocus();
            }
            else
            {            
                this.Focus();
            }
            // The two lists are emptied on every press. With Control held they get the keys and
            // values of the selected-cells hash as it stands before this press changes the
            // selection.
            keysList.Clear();
            valuesList.Clear();
            if (isControl)
            {
                keysList.InsertRange(0, this.CellsArea.GetSelectedCellsHash().Keys);
                valuesList.InsertRange(0, this.CellsArea.GetSelectedCellsHash().Values);

            }
            bool isOnToggle = false;
            // The press point is the cursorPosition just captured, less the offsets.
            currentPosition = cursorPosition;
            currentPosition.X -= offsetX;
            currentPosition.Y -= offsetY;

            // Hierarchy hit test at the press point. isOnToggle is set when the point lies on an
            // item's toggle, which selects the arrow cursor instead of the cross. A hit on any
            // item enables dragging, and HandleMouseUp clears canDrag again.
            HierarchyItem item = this.HitTest(currentPosition, ref isOnToggle);

            if (item != null)
            {
                this.canDrag = true;
                if (isOnToggle)
                {
                    UpdateCursor(CURSOR_TYPE.ARROW);
                }
                else
                {
                    UpdateCursor(CURSOR_TYPE.CROSS);
                }
                // A preliminary mode chosen from the hierarchy that was hit, with cells when
                // nothing was hit; UpdateSelection works the mode out again from
                // selectStartPosition.
                if (item.IsColumnsHierarchyItem)
                {
                    internalSelectMode = INTERNAL_SELECT_MODE.COL_SELECT;
                }
                else
                {
                    internalSelectMode = INTERNAL_SELECT_MODE.ROW_SELECT;
                }
            }
            else
            {
                internalSelectMode = INTERNAL_SELECT_MODE.CELLS_SELECT;
            }

            // Shift keeps the earlier anchor, so the new selection runs from the previous press to
            // this one; without Shift the anchor moves to this press.
            if (!isShift)
            {
                selectStartPosition = currentPosition;
            }

            HierarchyItem rowItem = null;
            HierarchyItem colItem = null;
            int rowIndex = -1;
            int colIndex = -1;

            if (this.CellsArea.HitTest(currentPosition, ref rowItem, ref colItem, ref rowIndex, ref colIndex))
            {
                this.OnCellMouseDown(new GridCellMouseEventArgs(new GridCell(colItem, rowItem, this.CellsArea)));
                KeyEventArgs keyArgs = null;
                // This runs before any clearing below, so it checks the selection from before the
                // press. A press on an already selected cell also passes
                // MOUSE_CLICK_SELECTED_CELL. ShowEditor opens when any passed flag is among the
                // cell's activation flags, so a cell set to MOUSE_CLICK_SELECTED_CELL alone opens
                // its editor only on a press over a cell that is already selected.
                if ( CellsArea.IsCellSelected(colItem, rowItem) )
                {
                    ShowEditor(colItem, rowItem, EditorActivationFlags.MOUSE_CLICK | EditorActivationFlags.MOUSE_CLICK_SELECTED_CELL, keyArgs);
                }
                else
                {
                    ShowEditor(colItem, rowItem, EditorActivationFlags.MOUSE_CLICK, keyArgs);
                }
            }

            // Without Control the old selection is cleared and drawn at once; with Control it
            // stays here, so the range built next is added to it.
            if (!isControl)
            {
                ClearSelection();
                RefreshInternal();
            }

            // The selection is rebuilt only when no editor is open after the steps above,
            // including one that this press has just opened.
            if (activeEditor.Editor == null)
            {
                UpdateSelection();                
            }
            Refresh();
            RefreshMouseCursor();
        }        

        /// <summary>
        /// Click handler working at currentPosition. It closes an open context menu first. With an
        /// editor open, a click on the editor's own cell only updates the selection. A click
        /// anywhere else tries to commit and close the editor, and when HideEditor refuses, the
        /// handler redraws and stops, leaving the editor open. After that a hierarchy item click
        /// raises the item event and may cycle sorting, and a cell click raises the cell click
        /// event.
        /// </summary>
        private void HandleMouseClick()
        {            
            if (this.contextMenu.Visibility == System.Windows.Visibility.Visible)
            {
                this.contextMenu.Close();
            }
            if (activeEditor.Editor != null)
            {
                HierarchyItem activeRowItem = null;
                HierarchyItem activeColItem = null;
                int rowIndex = -1;
                int colIndex = -1;
                this.CellsArea.HitTest(currentPosition, ref activeColItem, ref activeRowItem, ref rowIndex, ref colIndex);

                if (activeEditor.Cell.RowItem == activeRowItem && activeEditor.Cell.ColumnItem == activeColItem)
                {                    
                    UpdateSelection();
                }
                else
                {
                    KeyEventArgs keyArgs = null;
                    // Commit is requested (true). A false result means the deactivation flags, a
                    // handler or validation kept the editor open.
                    if (!HideEditor(EditorActivationFlags.MOUSE_CLICK, keyArgs, true))
                    {
                        RefreshInternal();
                        return;
                    }
                }
            }
            bool isOnToggle = false;

            HierarchyItem item = this.HitTest(currentPosition, ref isOnToggle);
            if (item != null)
            {
                this.OnHierarchyItemClick(new HierarchyItemEventArgs(item));
                // Sorting happens only for a real left-button click away from the toggle, on items
                // in Automatic sort mode that have no summary items.
                if (this.isMouseLeftButtonDown && !isOnToggle)
                {
                    if (item.SortMode == GridItemSortMode.Automatic && item.SummaryItems.Count == 0)
                    {
                        // A wait cursor is shown while sorting and the saved cursor is put back
                        // afterwards.
                        Cursor cursorSave = this.Cursor;
                        this.Cursor = System.Windows.Input.Cursors.Wait;
                        if (item.IsColumnsHierarchyItem)
                        {
                            // Each click on the same item moves it through three states: a new
                            // item sorts ascending, the current sort item sorts descending, and
                            // the current item already descending drops its value sort. For
                            // example, three clicks on one column header give ascending,
                            // descending, then none. A column item's state lives in sortColumnItem
                            // and rowsSortingByValIsDESC.
                            if (this.sortColumnItem != item)
                            {
                                this.SortByValueInternal(item, false);
                            }
                            else
                            {
                                if (!this.rowsSortingByValIsDESC)
                                {
                                    this.SortByValueInternal(item, true);
                                }
                                else
                                {
                                    RemoveValueSort(item);
                                }
                            }
                        }
                        else
                        {
                            // The same three-step cycle for row items, tracked in sortRowItem and
                            // columnsSortingByValIsDESC.
                            if (this.sortRowItem != item)
                            {
                                this.SortByValueInternal(item, false);
                            }
                            else
                            {
                                if (!this.columnsSortingByValIsDESC)
                                {
                                    this.SortByValueInternal(item, true);
                                }
                                else
                                {
                                    RemoveValueSort(item);
                                }
                            }
                        }
                        this.Cursor = cursorSave;                        
                    }
                }
            }
            else
            {
                HierarchyItem rowItem = null;
                HierarchyItem colItem = null;
                int rowIndex = -1;
                int colIndex = -1;
                // A click that hits neither a hierarchy item nor a cell returns before the
                // selection update and redraw below.
                if (!this.CellsArea.HitTest(currentPosition, ref rowItem, ref colItem, ref rowIndex, ref colIndex))
                {
                    return;
                }
                this.OnCellMouseClick(new GridCellMouseEventArgs( new GridCell( colItem, rowItem, this.CellsArea ) ) );
            }            
            this.UpdateSelection();
            this.Refresh();
            this.RefreshMouseCursor();
        }

        /// <summary>
        /// Double-click handler. An open editor is first committed and closed under the
        /// MOUSE_DBLCLICK flag; if that is refused the grid redraws and stops. On a hierarchy item
        /// it raises the item event, toggles the item's state and selects the item in its own
        /// hierarchy. On a cell it raises the cell event and tries to open an editor. A
        /// double-click on the cell being edited can therefore close the editor and open a new one,
        /// when the cell's flags allow MOUSE_DBLCLICK both ways.
        /// </summary>
        private void HandleMouseDoubleClick()
        {            
            if (activeEditor.Editor != null)
            {
                KeyEventArgs keyArgs = null;
                if (!HideEditor(EditorActivationFlags.MOUSE_DBLCLICK, keyArgs, true))
                {
                    RefreshInternal();
                    return;
                }                
            }
            bool isOnToggle = false;

            HierarchyItem item = this.HitTest(currentPosition, ref isOnToggle);
            if (item != null)
            {
                this.OnHierarchyItemDoubleClick(new HierarchyItemEventArgs(item));
                this.ToggleItemState(item);
                item.Hierarchy.SelectItem(item);
            }
            else
            {
                HierarchyItem rowItem = null;
                HierarchyItem colItem = null;
                int rowIndex = -1;
                int colIndex = -1;
                if (!this.CellsArea.HitTest(currentPosition, ref rowItem, ref colItem, ref rowIndex, ref colIndex))
                {
                    return;
                }
                this.OnCellMouseDoubleClick(new GridCellMouseEventArgs( new GridCell( colItem, rowItem, this.CellsArea ) ) );
                this.ShowEditor(colItem, rowItem, EditorActivationFlags.MOUSE_DBLCLICK);
            }                
            RefreshMouseCursor();
        }



        /// <summary>
        /// Programatically invoke an editor
        /// </summary>
        /// <param name="cell">The cell for which to invoke the editor</param>
        public void ShowEditor(GridCell cell)
        {
            // A null cell is ignored without raising any event.
            if (cell == null) { return; }

            ShowEditor(cell.RowItem, cell.ColumnItem);
        }

        /// <summary>
        /// Programatically invoke an editor
        /// </summary>
        /// <param name="rowItem">The row item of the cell for which to invoke the editor</param>
        /// <param name="colItem">The column item of the cell for which to invoke the editor</param>
        public void ShowEditor(HierarchyItem rowItem, HierarchyItem colItem)
        {
            if (rowItem == null || colItem == null) { return; }

            // The public overload returns early when there is no edit template; the private
            // overload checks the template again.
            DataTemplate editTemplate = this.CellsArea.GetCellEditTemplate(rowItem, colItem);
            if (editTemplate == null) { return; }

            // Opening by code uses PROGRAMMATIC, so the editor opens only when that flag is among
            // the cell's activation flags.
            ShowEditor(rowItem, colItem, EditorActivationFlags.PROGRAMMATIC);
        }
        private void ShowEditor(HierarchyItem rowItem, HierarchyItem colItem, EditorActivationFlags activationFlag)
        {
            ShowEditor(rowItem, colItem, activationFlag, null);
        }
        /// <summary>
        /// Opens the edit template's content as the editor for one cell. Checks run in order and
        /// each returns quietly: a locked cell, an editor already open (only one editor is open at
        /// a time, so the caller must close it first), no template, an activation flag the cell
        /// does not allow, a cancel from a CellEditorActivate handler, then a cancel from the
        /// begin-edit event. Only then is the template loaded and the shared activeEditor state
        /// filled.
        /// </summary>
        private void ShowEditor(HierarchyItem rowItem, HierarchyItem colItem, EditorActivationFlags activationFlag, KeyEventArgs keyArgs)
        {
            if (this.CellsArea.IsLockedCell(rowItem, colItem))
            {
                return;
            }

            if (this.activeEditor.Editor != null)
            {
                return;
            }
            DataTemplate editTemplate = this.CellsArea.GetCellEditTemplate(rowItem, colItem);
            if (editTemplate == null) { return; }

            if (this.activeEditor.Editor != null && rowItem == this.activeEditor.RowItem && colItem == this.activeEditor.ColumnItem)
            {
                return;
            }

            EditorActivationFlags editorActivationFlags = this.CellsArea.GetCellEditorActivationFlags(rowItem, colItem);

            // At least one bit of the request has to overlap the cell's flags. For example, a cell
            // allowing only MOUSE_DBLCLICK gives 0 for a MOUSE_CLICK request and returns, while
            // MOUSE_CLICK or MOUSE_CLICK_SELECTED_CELL passes if either is allowed.
            if ((editorActivationFlags & activationFlag) == 0)
            {
                return;
            }

            GridCell cell = new GridCell(rowItem, colItem, this.CellsArea);

            if (this.CellEditorActivate != null)
            {
                EditorActivationCancelEventArgs args = new EditorActivationCancelEventArgs(cell, activationFlag, keyArgs);
                this.CellEditorActivate(this, args);

                if (args.Cancel)
                {
                    return;
                }
            }
            GridCellCancelEventArgs ge = new GridCellCancelEventArgs(cell);
            this.OnCellBeginEdit(ge);
            if (ge.Cancel)
            {
                return;
            }

            // The flag is reset before the new editor's focus handlers are wired, so the
            // EnsureEditorFocus call below really focuses it.
            this.isActiveEditorFocused = false;
            // This local shadows the activeEditor field; this.activeEditor is the shared editor
            // state that the other handlers read.
            FrameworkElement activeEditor = null;

            // If the template content fails to load, no editor is opened. RefreshInternal still
            // runs; the post-activation event below is raised only for an opened editor.
            try
            {
                // Content that is not a FrameworkElement makes the cast throw, and that is caught
                // and handled like a failed load.
                activeEditor = (FrameworkElement)editTemplate.LoadContent();
            }
            catch (Exception)
            {
            }

            if (activeEditor != null)
            {
                // A null data context leaves the editor's DataContext as it is.
                object dataContext = this.cellsArea.GetCellDataContext(rowItem, colItem);
                if (dataContext != null)
                {
                    activeEditor.DataContext = dataContext;
                }
                this.activeEditor.Editor = activeEditor;
                this.activeEditor.RowItem = rowItem;
                this.activeEditor.ColumnItem = colItem;
                this.WireEditorFocusEvents();
                this.EnsureEditorFocus();
                // The edited cell's key is built column first, matching the argument order of
                // ComputeHash.
                this.cellsArea.lastEditCellHash = ComputeHash(colItem, rowItem);
            }
            this.RefreshInternal();
            if (this.CellEditorActivated != null && activeEditor != null)
            {
                this.CellEditorActivated(this, new GridCellEventArgs(cell));
            }
        }
        /// <summary>
        /// Only a Control can take focus here. The flag, kept by the GotFocus and LostFocus
        /// handlers, stops Focus being called again on an editor that already has it.
        /// </summary>
        private void EnsureEditorFocus()
        {
            if (activeEditor.Editor != null && activeEditor.Editor is Control && !isActiveEditorFocused)
            {                
                ((Control)activeEditor.Editor).Focus();
            }
        }
        /// <summary>
        /// Must run while Editor is set; the focus flag depends on these handlers.
        /// </summary>
        private void WireEditorFocusEvents()
        {
            if (this.activeEditor.Editor != null)
            {                
                this.activeEditor.Editor.GotFocus += new RoutedEventHandler(Editor_GotFocus);
                this.activeEditor.Editor.LostFocus += new RoutedEventHandler(Editor_LostFocus);
            }
        }
        /// <summary>
        /// HideEditor calls this before it sets Editor to null, because removal goes through the
        /// Editor reference. Removal with a new delegate works because delegates compare equal when
        /// target and method match.
        /// </summary>
        private void UnWireEditorFocusEvents()
        {
            if (this.activeEditor.Editor != null)
            {                
                this.activeEditor.Editor.GotFocus -= new RoutedEventHandler(Editor_GotFocus);
                this.activeEditor.Editor.LostFocus -= new RoutedEventHandler(Editor_LostFocus);
            }
        }        
        private void Editor_GotFocus(object sender, RoutedEventArgs e)
        {
            this.isActiveEditorFocused = true;
        }
        private void Editor_LostFocus(object sender, RoutedEventArgs e)
        {
            this.isActiveEditorFocused = false;
        }
        /// <summary>
        /// Closes the editor from code with the PROGRAMMATIC flag, and CancelChanges true means no
        /// commit. HideEditor's result is dropped, so the caller cannot tell whether the editor
        /// stayed open because the cell's deactivation flags lack PROGRAMMATIC or because a handler
        /// cancelled.
        /// </summary>
        public void CloseEditor(bool CancelChanges)
        {
            if (this.activeEditor.Editor != null)
            {
                if (this.activeEditor.Editor != null)
                {
                    KeyEventArgs keyArgs = null;

                    this.HideEditor(EditorActivationFlags.PROGRAMMATIC, keyArgs, !CancelChanges);
                }
            }
        }
        /// <summary>
        /// Closes the open editor and returns true only when it was really closed. Unlike
        /// activation, every bit of deactivationFlag must be among the cell's deactivation flags.
        /// Without commit, only the end-edit event can keep the editor. With commit, a cancel from
        /// validating or from end-edit puts the saved value back, redraws and keeps the editor
        /// open. The commit path ends by pushing the editor's bindings to their sources and raising
        /// CellEditorDeActivated.
        /// </summary>
        private bool HideEditor(EditorActivationFlags deactivationFlag, KeyEventArgs keyArgs, bool commitChanges)
        {
            if (activeEditor.Editor == null)
            {
                return false;
            }
            EditorActivationFlags cellEditorDeActivationFlags = this.cellsArea.GetCellEditorDeActivationFlags(activeEditor.RowItem, activeEditor.ColumnItem);
            // For example, cell flags MOUSE_CLICK and PROGRAMMATIC with a MOUSE_DBLCLICK request
            // give 0, which is not equal to MOUSE_DBLCLICK, so the editor stays open.
            if ((cellEditorDeActivationFlags & deactivationFlag) != deactivationFlag)
            {
                return false;
            }
            if (this.CellEditorDeActivate != null)
            {
                EditorActivationCancelEventArgs e = new EditorActivationCancelEventArgs(activeEditor.Cell, deactivationFlag, keyArgs);
                this.CellEditorDeActivate(this, e);
                if (e.Cancel)
                {
                    return false;
                }
            }
            // The cell value is read before the explicit UpdateSource calls below; the cancel
            // paths write it back to restore the cell.
            object cellValue = this.CellsArea.GetCellValue(activeEditor.RowItem, activeEditor.ColumnItem);
            if (!commitChanges)
            {
                GridCell cell = new GridCell(activeEditor.RowItem, activeEditor.ColumnItem, this.CellsArea);
                GridCellCancelEventArgs ge = new GridCellCancelEventArgs(cell);

                this.OnCellEndEdit(ge);

                if (ge.Cancel)
                {
                    return false;
                }

                // The non-commit path writes the saved value back and clears the editor state, but
                // it does not clear the cells cache, push bindings or raise CellEditorDeActivated.
                this.CellsArea.SetCellValue(activeEditor.RowItem, activeEditor.ColumnItem, cellValue);
                UnWireEditorFocusEvents();
                this.isActiveEditorFocused = false;
                this.activeEditor.Editor = null;
                this.activeEditor.ColumnItem = null;
                this.activeEditor.RowItem = null;
                this.Refresh();
                return true;
            }

            GridCell currentCell = new GridCell(activeEditor.RowItem, activeEditor.ColumnItem, this.CellsArea);
            GridCellCancelEventArgs gz = new GridCellCancelEventArgs(currentCell);

            this.OnCellValidating(gz);

            if (gz.Cancel)
            {
                this.CellsArea.SetCellValue(activeEditor.RowItem, activeEditor.ColumnItem, cellValue);
                this.RefreshInternal();
                return false;
            }

            GridCellEventArgs evValid = new GridCellEventArgs(currentCell);

            this.OnCellValidated(evValid);

            // The end-edit event reuses gz. Its Cancel is still false here because a validating
            // cancel has already returned.
            this.OnCellEndEdit(gz);

            if (gz.Cancel)
            {
                this.CellsArea.SetCellValue(activeEditor.RowItem, activeEditor.ColumnItem, cellValue);
                this.RefreshInternal();
                return false;
            }

            this.cellsArea.ClearCellsCache();
            FrameworkElement editor = activeEditor.Editor;            
            
            BindingExpression bindingE;
            // Every property returned by GetDependencyProperties that has a binding expression
            // gets UpdateSource, which writes the editor's current value back to the bound source.
            foreach (DependencyProperty prop in GetDependencyProperties(editor))
            {
                bindingE = editor.GetBindingExpression(prop);
                if (bindingE != null)
                {
                    bindingE.UpdateSource();
                }                
            }
            // Unwired while Editor still points at the editor; the fields are cleared only after
            // the deactivated event, so its handlers still see the edited row and column items.
            UnWireEditorFocusEvents();
            if (this.CellEditorDeActivated != null)
            {
                this.CellEditorDeActivated(this, new GridCellEventArgs(currentCell));
            }

            activeEditor.ColumnItem = null;
            activeEditor.RowItem = null;
            this.isActiveEditorFocused = false;
            activeEditor.Editor = null;
            this.Refresh();
            return true;
        }        
        private void maxGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Leaving the grid ends the hover on the last cell, forgets the hovered cell and focused
        /// item and redraws; with tooltips on it also stops the tooltip timer and hides the
        /// tooltip.
        /// </summary>
        private void maxGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.HandleCellMouseLeave(gridCellMouseOver);

            this.gridCellMouseOver = null;
            this.focusedItem = null;
            this.RefreshInternal();

            if (ToolTipsEnabled)
            {
                timerToolTip.Stop();
                this.gridToolTip.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This will clear the selection for both
        /// rows and columns hierarchies
        /// </summary>
        private void ClearSelection()
        {            
            bool isControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            // do not clear selection when Control is down
            // and selection of multiple items is enabled
            if ( !isControl || !this.multipleSelectionEnabled )
            {
                this.columnsHierarchy.ClearSelection();
                this.rowsHierarchy.ClearSelection();
            }            
            // The cells area is cleared every time, even while Control keeps the hierarchy
            // selections.
            this.CellsArea.ClearSelection();
        }

        /// <summary>
        /// Rebuilds the selection from the anchor selectStartPosition to currentPosition. It clears
        /// everything first, finds what the anchor hits and picks the mode from that and from
        /// selectionMode, finds the end item, then either selects a rectangle of cells or hands
        /// item ranges to ApplyItemsMultiSelect. Each early return leaves the selection cleared, or
        /// in the single-click cell case holding one cell.
        /// </summary>
        private void UpdateSelection()
        {
            this.colItemRangeSelectionBeg = null;
            this.rowItemRangeSelectionBeg = null;

            this.ClearSelection();

            int clickRowIndex = -1;
            int clickColIndex = -1;
            bool isOnToggle = false;

            // A scroll-adjusted copy of the anchor, used only against the equally shifted
            // endPoint; since both move by the same ScrollOffset, they differ exactly when the
            // pointer is away from the anchor.
            Point saveSelectStartPosition = this.selectStartPosition;
            
            saveSelectStartPosition.Y -= this.ScrollOffset.Y;
            saveSelectStartPosition.X -= this.ScrollOffset.X;

            /* find clicked item (can be column, row hierarchy item, or nothing */
            HierarchyItem item = this.HitTest(this.selectStartPosition, ref isOnToggle);

            if (item != null)
            {
                // For columns you need the first leaf item
                // For rows you need the first leaf item ONLY if compact
                // mode is enabled
                if (item.IsColumnsHierarchyItem ||
                    !this.RowsHierarchy.CompactStyleRenderingEnabled)
                {
                    // A parent item anchors at its first visible leaf and, further on, ends at its
                    // last, so pressing on a parent header over leaves C1 to C3 covers C1 to C3.
                    // In compact row style the row item is used as it is.
                    item = HierarchyItem.GetFirstVisibleLeaf(item);
                }

                if (item.IsColumnsHierarchyItem)
                {
                    /* not allowed to select columns */
                    if (this.selectionMode == SELECTION_MODE.FULL_ROW_SELECT)
                    {
                        internalSelectMode = INTERNAL_SELECT_MODE.NO_SELECT;
                        return;
                    }
                    internalSelectMode = INTERNAL_SELECT_MODE.COL_SELECT;
                    this.colItemRangeSelectionBeg = item;
                }
                else
                {
                    if (this.selectionMode == SELECTION_MODE.FULL_COLUMN_SELECT)
                    {
                        this.internalSelectMode = INTERNAL_SELECT_MODE.NO_SELECT;
                        return;
                    }
                    this.internalSelectMode = INTERNAL_SELECT_MODE.ROW_SELECT;
                    this.rowItemRangeSelectionBeg = item;
                }
            }
            else
            {
                // A cell anchor fills the begin items through ref. Missing every cell ends
                // selection.
                if (!this.CellsArea.HitTest(
                    this.selectStartPosition, 
                    ref this.colItemRangeSelectionBeg,
                    ref this.rowItemRangeSelectionBeg,
                    ref clickColIndex, 
                    ref clickRowIndex))
                {
                    this.internalSelectMode = INTERNAL_SELECT_MODE.NO_SELECT;
                    return;
                }
                this.internalSelectMode = INTERNAL_SELECT_MODE.CELLS_SELECT;
                // In full-row or full-column modes a cell anchor turns into an item range, with
                // its end taken further on from the cell under currentPosition.
                if (this.selectionMode == SELECTION_MODE.FULL_ROW_SELECT)
                {
                    this.internalSelectMode = INTERNAL_SELECT_MODE.ROW_SELECT;
                }
                else if (this.selectionMode == SELECTION_MODE.FULL_COLUMN_SELECT )
                {
                    this.internalSelectMode = INTERNAL_SELECT_MODE.COL_SELECT;
                }
            }

            // When the anchor is a hierarchy item, endPoint is moved back inside that hierarchy's
            // bounds, so the end hit test still lands on an item after the pointer leaves the
            // header strip. For example, with the columns hierarchy at Y 0 and height 40, a
            // pointer at Y 300 is moved to Y 39.
            Point endPoint = this.currentPosition;
            
            /* if we started point is on row/column item..... */
            if ( item != null )
            {
                if ( this.internalSelectMode == INTERNAL_SELECT_MODE.COL_SELECT )
                {
                    if ( endPoint.Y >= columnsHierarchy.Y + columnsHierarchy.Height )
                    {
                        endPoint.Y = columnsHierarchy.Y + columnsHierarchy.Height - 1;
                    }
                    if ( endPoint.Y <= columnsHierarchy.Y )
                    {
                        endPoint.Y = selectStartPosition.Y;
                    }
                    if ( endPoint.X <= columnsHierarchy.X )
                    {
                        endPoint.X = columnsHierarchy.X + 1;
                    }
                    if ( endPoint.X >= columnsHierarchy.X + columnsHierarchy.Width )
                    {
                        endPoint.X = columnsHierarchy.X + columnsHierarchy.Width - 1;
                    }
                }
                else if ( internalSelectMode == INTERNAL_SELECT_MODE.ROW_SELECT )
                {
                    if (endPoint.Y >= rowsHierarchy.Y + rowsHierarchy.Height)
                    {
                        endPoint.Y = rowsHierarchy.Y + rowsHierarchy.Height - 1;
                    }
                    if (endPoint.Y <= rowsHierarchy.Y)
                    {
                        endPoint.Y = rowsHierarchy.Y + 1;
                    }
                    if (endPoint.X <= rowsHierarchy.X)
                    {
                        endPoint.X = rowsHierarchy.X + rowsHierarchy.Width - 1;
                    }
                    if (endPoint.X >= rowsHierarchy.X + rowsHierarchy.Width)
                    {
                        endPoint.X = rowsHierarchy.X + rowsHierarchy.Width - 1;
                    }
                }
            }
            this.colItemRangeSelectionEnd = null;
            this.rowItemRangeSelectionEnd = null;
            int colIndex = -1;
            int rowIndex = -1;

            if (this.internalSelectMode == INTERNAL_SELECT_MODE.COL_SELECT || this.internalSelectMode == INTERNAL_SELECT_MODE.ROW_SELECT)
            {
                if (item != null)
                {
                    HierarchyItem endItem = this.HitTest(endPoint, ref isOnToggle);
                    // An end point that hits no item stops the method, leaving the cleared
                    // selection.
                    if (endItem == null)
                    {
                        
                        endItem = this.HitTest(endPoint, ref isOnToggle);
                        return;
                    }
                    // The end of a non-compact range widens to its last visible leaf, the
                    // counterpart of the first leaf taken for the anchor.
                    if (endItem.IsColumnsHierarchyItem || 
                        !this.RowsHierarchy.CompactStyleRenderingEnabled)
                    {
                        endItem = HierarchyItem.GetLastVisibleLeaf(endItem);
                    }
                    if (endItem.IsColumnsHierarchyItem)
                    {
                        this.colItemRangeSelectionEnd = endItem;
                    }
                    else
                    {
                        this.rowItemRangeSelectionEnd = endItem;
                    }
                }
                else
                {
                    // A cell anchor in full-row or full-column mode takes its end items from the
                    // cell under the unclamped currentPosition, or null when no cell is there.
                    GridCell cell = this.cellsArea.HitTest(this.currentPosition);
                    if (cell != null)
                    {
                        this.colItemRangeSelectionEnd = cell.ColumnItem;
                        this.rowItemRangeSelectionEnd = cell.RowItem;
                    }
                    else
                    {
                        this.colItemRangeSelectionEnd = null;
                        this.rowItemRangeSelectionEnd = null;
                    }
                }
            }

            endPoint.Y -= this.ScrollOffset.Y;
            endPoint.X -= this.ScrollOffset.X;
            
            // Cell mode hit-tests the anchor again to get its indices and stops when either is -1.
            // The end is hit-tested only when the pointer has moved. If it has not moved, or the
            // end misses, the indices stay -1 and only the anchor cell is selected, and it also
            // becomes both ends of the keyboard range. A plain click with no drag ends here.
            if (internalSelectMode == INTERNAL_SELECT_MODE.CELLS_SELECT)
            {
                this.CellsArea.HitTest(
                    this.selectStartPosition, 
                    ref colItemRangeSelectionBeg, 
                    ref rowItemRangeSelectionBeg,
                    ref clickColIndex,
                    ref clickRowIndex);
                if (clickColIndex == -1 || clickRowIndex == -1)
                {
                    return;
                }
                if (saveSelectStartPosition != endPoint)
                {
                    this.CellsArea.HitTest(
                        this.currentPosition,
                        ref colItemRangeSelectionEnd,
                        ref rowItemRangeSelectionEnd,
                        ref colIndex,
                        ref rowIndex);
                }
                if (colIndex == -1 || rowIndex == -1)
                {
                    this.internalSelectMode = INTERNAL_SELECT_MODE.CELLS_SELECT;
                    this.CellsArea.SelectCellInternal(rowItemRangeSelectionBeg, colItemRangeSelectionBeg);
                    this.cellKBRangeSelectionStart =
                     this.cellKBRangeSelectionEnd = new GridCell( rowItemRangeSelectionBeg, colItemRangeSelectionBeg, this.CellsArea );
                    return;                    
                }
            }

            // The raw begin and end items are saved, then ordered so that begin is left or top. In
            // item modes the saved raw values come back before ApplyItemsMultiSelect, which orders
            // them again itself. In cell mode the ordered items stay and become the keyboard
            // range.
            SaveSelectedItemsRangeOrder();
            AdjustSelectedItemsOrder();
            if (internalSelectMode == INTERNAL_SELECT_MODE.CELLS_SELECT )
            {                
                // The rectangle is taken from leaf indices of both points, swapped so that each
                // start is not above its end. For example, an anchor at row 5, column 2 dragged to
                // row 3, column 4 selects rows 3 to 5 and columns 2 to 4, nine cells. The loops
                // also stop at the list sizes and at the end items; with multiple selection off
                // these equal the begin items, so the loops stop once they reach them.
                List<HierarchyItem> rowList = new List<HierarchyItem>();
                rowsHierarchy.GetVisibleLeafLevelItems(ref rowList);                

                List<HierarchyItem> colList = new List<HierarchyItem>();                                
                columnsHierarchy.GetVisibleLeafLevelItems(ref colList);

                this.RowsHierarchy.PointToLeafItem(selectStartPosition, ref clickRowIndex);
                this.RowsHierarchy.PointToLeafItem(this.currentPosition, ref rowIndex);
                this.ColumnsHierarchy.PointToLeafItem(selectStartPosition, ref clickColIndex);
                this.ColumnsHierarchy.PointToLeafItem(this.currentPosition, ref colIndex);

                if (colIndex < clickColIndex)
                {
                    int tmp;
                    tmp = clickColIndex;
                    clickColIndex = colIndex;
                    colIndex = tmp;
                }
                if ( rowIndex < clickRowIndex )
                {
                    int tmp;
                    tmp = clickRowIndex;
                    clickRowIndex = rowIndex;
                    rowIndex = tmp;
                }
                for (int i = clickRowIndex; i <= rowIndex && i < rowList.Count; i++)
                {
                    HierarchyItem rowItem = rowList[i];
                    for (int j = clickColIndex; j <= colIndex && j < colList.Count; j++)
                    {
                        HierarchyItem colItem = colList[j];
                        this.CellsArea.SelectCellInternal(rowItem, colItem);
                        if (colItem == this.colItemRangeSelectionEnd)
                        {
                            break;
                        }
                    }
                    if (rowItem == this.rowItemRangeSelectionEnd)
                    {
                        break;
                    }
                }
                this.cellKBRangeSelectionStart = new GridCell( rowItemRangeSelectionBeg, colItemRangeSelectionBeg, this.CellsArea );
                this.cellKBRangeSelectionEnd = new GridCell(rowItemRangeSelectionEnd, colItemRangeSelectionEnd, this.CellsArea);
                RefreshInternal();
            }
            else
            {
                RestoreSelectedItemsRangeOrder();
                this.ApplyItemsMultiSelect();
            }            
        }

        /// <summary>
        /// Shared scratch slots: 0 column begin, 1 column end, 2 row begin, 3 row end. Each Save
        /// must be paired with RestoreSelectedItemsRangeOrder, and a second Save before the Restore
        /// overwrites the first.
        /// </summary>
        private void SaveSelectedItemsRangeOrder()
        {
            this.adjSelectedItemsSave[0] = this.colItemRangeSelectionBeg;
            this.adjSelectedItemsSave[1] = this.colItemRangeSelectionEnd;            
            this.adjSelectedItemsSave[2] = this.rowItemRangeSelectionBeg;
            this.adjSelectedItemsSave[3] = this.rowItemRangeSelectionEnd;
        }

        private void RestoreSelectedItemsRangeOrder()
        {
            this.colItemRangeSelectionBeg = this.adjSelectedItemsSave[0];
            this.colItemRangeSelectionEnd = this.adjSelectedItemsSave[1];
            this.rowItemRangeSelectionBeg = this.adjSelectedItemsSave[2];
            this.rowItemRangeSelectionEnd = this.adjSelectedItemsSave[3];
        }

        /// <summary>
        /// Only pairs with both ends set are reordered, by X for columns and by Y for rows; for
        /// example, a column begin at X 200 and end at X 50 are swapped. With multiple selection
        /// off the range shrinks to its begin item.
        /// </summary>
        private void AdjustSelectedItemsOrder()
        {
            if ( this.colItemRangeSelectionBeg != null && this.colItemRangeSelectionEnd != null &&
                this.colItemRangeSelectionBeg.X > this.colItemRangeSelectionEnd.X)
            {
                HierarchyItem tmp = this.colItemRangeSelectionBeg;
                this.colItemRangeSelectionBeg = this.colItemRangeSelectionEnd;
                this.colItemRangeSelectionEnd = tmp;
            }
            if (this.rowItemRangeSelectionBeg != null && this.rowItemRangeSelectionEnd != null &&
                this.rowItemRangeSelectionBeg.Y > this.rowItemRangeSelectionEnd.Y)
            {
                HierarchyItem tmp = this.rowItemRangeSelectionBeg;
                this.rowItemRangeSelectionBeg = this.rowItemRangeSelectionEnd;
                this.rowItemRangeSelectionEnd = tmp;
            }
            if (!this.multipleSelectionEnabled)
            {
                rowItemRangeSelectionEnd = rowItemRangeSelectionBeg;
                colItemRangeSelectionEnd = colItemRangeSelectionBeg;
            }            
        }

        /// <summary>
        /// Selects item ranges in the hierarchies. Pass 0 handles columns and pass 1 rows;
        /// COL_SELECT runs only pass 0, ROW_SELECT only pass 1, and other modes run both. Each pass
        /// walks the visible leaves in order, selecting from the begin item through the end item.
        /// When the begin item is absent nothing is selected, and when the end item is absent
        /// selection runs to the last leaf. The raw range saved on entry is restored on exit.
        /// </summary>
        private void ApplyItemsMultiSelect()
        {
            this.SaveSelectedItemsRangeOrder();
            this.AdjustSelectedItemsOrder();

            for (int i = 0; i < 2; i++)
            {
                if( this.internalSelectMode == INTERNAL_SELECT_MODE.COL_SELECT && i != 0 )
                {
                    continue;
                }
                if (this.internalSelectMode == INTERNAL_SELECT_MODE.ROW_SELECT && i != 1)
                {
                    continue;
                }

                HierarchyItem beginItem = (i == 0) ? this.colItemRangeSelectionBeg : this.rowItemRangeSelectionBeg;
                HierarchyItem endItem = (i == 0) ? this.colItemRangeSelectionEnd : this.rowItemRangeSelectionEnd;
                Hierarchy hierarchy = ((i == 0) ? ((Hierarchy)this.columnsHierarchy) : ((Hierarchy)this.rowsHierarchy));

                List<HierarchyItem> items = null;
                hierarchy.GetVisibleLeafLevelItems(ref items);

                // With no leaf list the method redraws, restores the range and returns, which also
                // skips the row pass when this is the column pass.
                if (items == null)
                {
                    this.RefreshInternal();
                    this.RestoreSelectedItemsRangeOrder();
                    return;
                }
                bool started = false;

                foreach (HierarchyItem item in items)
                {
                    if ( item == beginItem || started)
                    {
                        // mostRightItemBounds moves to the selected item whose right edge lies
                        // furthest right, and mostLeftItemBounds moves when an item's right edge
                        // lies left of its current right edge. For example, an item at X 100 with
                        // width 50 has its right edge at 150.
                        if (item.WidthWithChildren + item.X > this.mostRightItemBounds.Right)
                        {
                            this.mostRightItemBounds = new Rect(item.X, item.Y, item.WidthWithChildren, item.HeightWithChildren);
                        }
                        if (item.WidthWithChildren + item.X < this.mostLeftItemBounds.Right)
                        {
                            this.mostLeftItemBounds = new Rect(item.X, item.Y, item.WidthWithChildren, item.HeightWithChildren);
                        }
                        started = true;
                        hierarchy.SelectItem(item);
                        if (item == endItem)
                        {
                            break;
                        }
                    }
                }
                // Selection spreads to parent items for columns, and for rows only when compact
                // style is off, matching where the leaf widening was used.
                if (hierarchy.IsColumnsHierarchy ||
                    !((RowsHierarchy)hierarchy).CompactStyleRenderingEnabled)
                {                                    
                    hierarchy.ApplySelectionToParentItems();
                }
            }
            this.RestoreSelectedItemsRangeOrder();
        }        

        internal void HandleItemToggleClick(HierarchyItem item)
        {
            this.ToggleItemState(item);
        }

        /// <summary>
        /// Mouse release. Dragging and the selection auto-scroll timer stop first. currentPosition
        /// is recomputed from cursorPosition less the offsets, and the cell under it gets a
        /// mouse-up event. An active resize ends here: both hierarchies are marked for pre-render,
        /// the grid redraws and the method returns, so no drop is handled. Otherwise the release
        /// drops onto a droppable item, or ends a visible drag on the dragged item, or just redraws
        /// after a press.
        /// </summary>
        private void HandleMouseUp()
        {
            this.canDrag = false;
            this.scrollOnSelection = false;
            scrollOnSelectionTimer.Stop();

            HierarchyItem item = null;
            HierarchyItem colItem = null;
            int rowIndex = -1;
            int colIndex = -1;

            Point point = this.cursorPosition;

            point.X -= this.offsetX;
            point.Y -= this.offsetY;
            this.currentPosition = point;
            if (this.CellsArea.HitTest(currentPosition, ref colItem, ref item, ref rowIndex, ref colIndex))
            {
                this.OnCellMouseUp( new GridCellMouseEventArgs( new GridCell( item, colItem, this.CellsArea ) ) );
            }            
            if (colResizeState == COL_RESIZE_STATES.RESIZING)
            {
                colResizeState = COL_RESIZE_STATES.NO_RESIZE;
                UpdateCursor(CURSOR_TYPE.ARROW);
                this.columnsHierarchy.PreRenderRequired = true;
                this.rowsHierarchy.PreRenderRequired = true;
                this.resizingItem = null;
                this.RefreshInternal();                
                return;
            }
            bool isOnToggle = false;
            // item first held the row item from the cell hit test and now holds the hierarchy item
            // under the pointer.
            item = HitTest(this.currentPosition, ref isOnToggle);

            if ( CanDrop(item) )
            {                
                EndDrag(item);
                this.RefreshInternal();
            }
            else if (dragElement.Visibility == System.Windows.Visibility.Visible)
            {
                EndDrag(draggingItem);
                this.RefreshInternal();
            }
            else if (isMouseLeftButtonDown)
            {
                this.Refresh();
            }
        }
        /// <summary>
        /// Builds one long key from a cell's two items: the column hash is shifted into the upper
        /// 32 bits and the row hash is ORed in. For example, column hash 1 and row hash 2 give
        /// 0x0000000100000002. Swapping the arguments gives a different key, so callers keep the
        /// column-first order.
        /// </summary>
        internal static long ComputeHash(HierarchyItem colItem, HierarchyItem rowItem)
        {
            long lCol = colItem.GetHashCode();
            lCol <<= 32;
            long lRow = rowItem.GetHashCode();
            lCol |= lRow;
            return lCol;
        }
        /// <summary>
        /// Places the two headers from each other's size and the scroll offset, then pre-renders
        /// both with the new positions. For example, a visible rows hierarchy 120 wide, a visible
        /// columns hierarchy 40 high and scroll (-30, -10) put the columns at X 90, Y -10 and the
        /// rows at X -30, Y 30.
        /// </summary>
        internal void PositionsRecompute()
        {
            this.columnsHierarchy.X = this.rowsHierarchy.Visible ? this.rowsHierarchy.Width : 0;
            this.rowsHierarchy.Y = this.columnsHierarchy.Visible ? this.columnsHierarchy.Height : 0;
            this.columnsHierarchy.X += this.ScrollOffset.X;
            this.columnsHierarchy.Y = this.ScrollOffset.Y;
            this.rowsHierarchy.Y += this.ScrollOffset.Y;
            this.rowsHierarchy.X = this.ScrollOffset.X;

            this.columnsHierarchy.PreRender();
            this.rowsHierarchy.PreRender();            
        }       

        #endregion Events Handling Implementation

        #region Sorting

        public bool IsColumnsSortOrderDESC
        {
            get
            {
                return columnsSortingByValIsDESC;
            }
            internal set
            {
                columnsSortingByValIsDESC = value;
            }
        }

        public bool IsRowsSortOrderDESC
        {
            get
            {
                return rowsSortingByValIsDESC;
            }
            internal set
            {
                rowsSortingByValIsDESC = value;
            }
        }

        /// <summary>
        /// HandleMouseClick compares the clicked item with this value to decide the next step of
        /// the sort cycle.
        /// </summary>
        public HierarchyItem SortColumnItem
        {
            get
            {
                return sortColumnItem;
            }
            internal set
            {
                sortColumnItem = value;
            }
        }

        public HierarchyItem SortRowItem
        {
            get
            {
                return sortRowItem;
            }
            internal set
            {
                sortRowItem = value;
            }
        }

        /// <summary>
        /// Sorts by the item in the given direction straight away, without the click cycle.
        /// </summary>
        public void SortBy(HierarchyItem item, bool isDESCSort)
        {
            SortByValueInternal(item, isDESCSort);
        }

        /// <summary>
        /// Sorts a hierarchy collection depth first: every child's Items and SummaryItems are
        /// sorted before the collection itself. Descending order wraps comparer in the shared
        /// reverseComparer. The recursion receives the plain comparer, not comp; passing the
        /// wrapper down would reset the shared reverseComparer to wrap itself. An empty collection
        /// returns at once, which ends the recursion at the leaves.
        /// </summary>
        internal void CollectionSortInternal(HierarchyItemsCollection collection, 
            bool isDESCSort, 
            bool applySortToSummaryItems, IComparer<HierarchyItem> comparer)
        {
            if (collection.Count == 0)
            {
                return;
            }

            IComparer<HierarchyItem> comp = comparer;

            if (isDESCSort)
            {
                this.reverseComparer.Comparer = comparer;
                comp = this.reverseComparer;
            }

            foreach (HierarchyItem i in collection)
            {
                CollectionSortInternal(i.Items, isDESCSort, applySortToSummaryItems, comparer);
                CollectionSortInternal(i.SummaryItems, isDESCSort, applySortToSummaryItems, comparer);
            }

            this.CollectionSort(
                collection.OwnerHierarchy,
                collection.OwnerItem,
                collection.ItemsRendered,
                collection.FixedItemsCount,
                comp);
        }

        #endregion Sorting

        #endregion Private Members
    }
}
