/*
 * Tests a DataGrid's cell editing, tooltips, header drag and drop and keyboard navigation by
 * placing it in the host and feeding it simulated clicks, mouse moves, key presses and clock
 * advances. Most tests build their grid through StartGrid, which fills the cols and rows lists
 * that At uses to turn a row and column index into a point. The input helpers call Render after
 * each input so layout and header coordinates are current before assertions read them. Handlers
 * added by RecordEditing and RecordDragging append to the shared events list, so tests can assert
 * the exact order of the grid's events. EditCell, Selected and Order reduce grid state to short
 * strings such as "R1C1" or "none".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using RalleLio.Silverlight.Controls;
using Xunit;

namespace RalleLio.Silverlight.Controls.Tests
{
    /// <summary>
    /// DataGrid (part 001): cell editing, tooltips, header drag and drop and keyboard navigation,
    /// driven through the host.
    /// </summary>
    public class DataGridEditingTests : DataGridTestBase
    {
        /// <summary>
        /// Column headers in creation order, so cols[c] is the header "C" + c; only StartGrid fills
        /// this list and rows below, so tests that build their own grid must locate cells from the
        /// items instead of At(int, int).
        /// </summary>
        private readonly List<HierarchyItem> cols = new List<HierarchyItem>();
        private readonly List<HierarchyItem> rows = new List<HierarchyItem>();

        /// <summary>
        /// Data context for edit templates: EditTemplate binds the editor's Text two-way to Name,
        /// so a committed edit is written into Name.
        /// </summary>
        public class Record
        {
            public string Name { get; set; }
        }

        #region Helpers

        // A 500 wide grid of 100 x 20 headers: columns C0.., rows R0..; the cell values are row * 10 + column.
        private void StartGrid(int rowCount, int columnCount, double height)
        {
            // Only the height varies between tests; the keyboard scrolling test passes 100 so that
            // its eight rows need scrolling.
            this.grid = new DataGrid { Width = 500, Height = height };
            for (int c = 0; c < columnCount; c++)
            {
                this.cols.Add(this.grid.ColumnsHierarchy.Items.Add("C" + c));
            }
            for (int r = 0; r < rowCount; r++)
            {
                this.rows.Add(this.grid.RowsHierarchy.Items.Add("R" + r));
                for (int c = 0; c < columnCount; c++)
                {
                    // Values follow r * 10 + c, so R1C2 holds 12 and R1C0 holds 10; the tooltip
                    // and drag assertions rely on this.
                    this.grid.CellsArea.SetCellValue(this.rows[r], this.cols[c], r * 10 + c);
                }
            }
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            // Rendering here lays the headers out, so GridCoordinates are valid when At is first
            // called.
            this.Render();
        }

        // A point inside a cell, or inside a header item.
        private Point At(int row, int col)
        {
            // Adds 10 to the column header's X and the row header's Y to land inside the cell
            // where they cross; for example At(1, 1) uses cols[1].X + 10 and rows[1].Y + 10.
            return new Point(this.cols[col].GridCoordinates.X + 10, this.rows[row].GridCoordinates.Y + 10);
        }

        /// <summary>
        /// dx picks a spot along a header; the drag tests use 30 for the left half and 70 for the
        /// right half of a 100 wide header.
        /// </summary>
        private static Point At(HierarchyItem item, double dx)
        {
            return new Point(item.GridCoordinates.X + dx, item.GridCoordinates.Y + 10);
        }

        private void Click(Point p)
        {
            // Pause comes before every Click, as the tests also do before a double click or a
            // MouseDown.
            Pause();
            this.host.Click(p.X, p.Y);
            this.Render();
        }

        /// <summary>
        /// Moves without a button; tests use it both to trigger MOUSE_MOVE activation and to move
        /// onto an open editor before reading host.FocusedElement.
        /// </summary>
        private void Hover(Point p)
        {
            this.host.MouseMove(p.X, p.Y);
            this.Render();
        }

        private void Press(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            this.host.KeyPress(key, modifiers);
            this.Render();
        }

        private static DataTemplate EditTemplate(string tag)
        {
            // The Tag lets the template precedence test tell which template produced the editor;
            // the two-way binding on Name is what commits the edit to the cell's data context.
            return (DataTemplate)XamlReader.Load("<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>"
                + "<TextBox Tag='" + tag + "' Text='{Binding Name, Mode=TwoWay}' /></DataTemplate>");
        }

        private string EditCell()
        {
            GridCell cell = this.grid.CellsArea.EditCell;
            // "none" when no editor is open, otherwise row text followed by column text, such as
            // "R1C1".
            return cell == null ? "none" : cell.RowItem.Text + cell.ColumnItem.Text;
        }

        private string Selected()
        {
            // Sorted so the result does not depend on the order of SelectedCells; a two by two
            // range reads "R1C0 R1C1 R2C0 R2C1".
            return string.Join(" ", this.grid.CellsArea.SelectedCells.Select(c => c.RowItem.Text + c.ColumnItem.Text).OrderBy(s => s));
        }

        private void RecordEditing(Record record)
        {
            // The handlers close over record, so EndEdit and DeActivated show Name at the moment
            // each fires and reveal when the binding writes; with a null record they log bare
            // event names.
            this.grid.CellEditorActivate += (s, e) => this.events.Add("Activate " + e.ActivationFlags);
            this.grid.CellBeginEdit += (s, e) => this.events.Add("BeginEdit");
            this.grid.CellEditorActivated += (s, e) => this.events.Add("Activated " + e.Cell.RowItem.Text + e.Cell.ColumnItem.Text);
            this.grid.CellEditorDeActivate += (s, e) => this.events.Add("DeActivate");
            this.grid.CellValidating += (s, e) => this.events.Add("Validating");
            this.grid.CellValidated += (s, e) => this.events.Add("Validated");
            this.grid.CellEndEdit += (s, e) => this.events.Add("EndEdit" + (record == null ? "" : " " + record.Name));
            this.grid.CellEditorDeActivated += (s, e) => this.events.Add("DeActivated" + (record == null ? "" : " " + record.Name));
        }

        private void RecordDragging()
        {
            // Each entry pairs the event with the dragged header's text, such as "Started C1".
            this.grid.HierarchyItemDragStarting += (s, e) => this.events.Add("Starting " + e.HierarchyItem.Text);
            this.grid.HierarchyItemDragStarted += (s, e) => this.events.Add("Started " + e.HierarchyItem.Text);
            this.grid.HierarchyItemDragEnding += (s, e) => this.events.Add("Ending " + e.HierarchyItem.Text);
            this.grid.HierarchyItemDragEnded += (s, e) => this.events.Add("Ended " + e.HierarchyItem.Text);
        }

        // The cell element drawn under a point of the grid.
        private GridCellElement CellShownAt(Point p)
        {
            // Single throws unless exactly one visible cell element contains the point; each
            // rectangle is one pixel short on width and height so cells sharing an edge do not
            // both match.
            return Descendants(this.grid).OfType<GridCellElement>().Single(e =>
            {
                Point o = e.TransformToVisual(this.root).Transform(new Point(0, 0));
                return e.Visibility == Visibility.Visible && new Rect(o.X, o.Y, e.ActualWidth - 1, e.ActualHeight - 1).Contains(p);
            });
        }

        private FrameworkElement Part(string name)
        {
            // Returns named parts of the grid such as "dragElement" and "dragIndicator", which the
            // drag tests check for visibility and position.
            return (FrameworkElement)this.grid.FindName(name);
        }

        // The items ordered as they stand on the screen.
        private static string Order(IEnumerable<HierarchyItem> items, bool columns)
        {
            // Sorts by X for columns or Y for rows, so after a drop the string reflects screen
            // order, for example "C1 C2 C0".
            return string.Join(" ", items.OrderBy(i => columns ? i.GridCoordinates.X : i.GridCoordinates.Y).Select(i => i.Text));
        }

        #endregion

        #region Cell editing

        [Fact]
        public void ShowEditorOpensTheEditTemplateAndCloseEditorCommitsItWithTheEventsInOrder()
        {
            this.StartGrid(3, 3, 200);
            Record record = new Record { Name = "old" };
            this.grid.CellsArea.DefaultCellEditTemplate = EditTemplate("default");
            this.grid.CellsArea.SetCellDataContext(this.rows[1], this.cols[1], record);
            this.RecordEditing(record);

            // A call from code is reported with the PROGRAMMATIC activation flag.
            this.grid.ShowEditor(this.rows[1], this.cols[1]);
            this.Render();
            this.Hover(this.At(1, 1));
            TextBox editor = Assert.IsType<TextBox>(this.host.FocusedElement);
            Assert.Equal("R1C1", this.EditCell());
            Assert.Equal("old", editor.Text);
            // While editing, the cell element's Content is the editor itself rather than the cell
            // value.
            Assert.Same(editor, this.CellShownAt(this.At(1, 1)).Content);

            editor.Text = "new";
            // CloseEditor(false) commits through validation; CloseEditor(true) is used below to
            // cancel.
            this.grid.CloseEditor(false);
            this.Render();

            // EndEdit still sees "old" and DeActivated sees "new", so the two-way binding writes
            // the record between those two events.
            Assert.Equal(new[] { "Activate PROGRAMMATIC", "BeginEdit", "Activated R1C1", "DeActivate", "Validating", "Validated", "EndEdit old", "DeActivated new" }, this.events);
            Assert.Equal("new", record.Name);
            Assert.Equal("none", this.EditCell());
            // The cell's own value 11 comes back after closing; committing changed the record, not
            // the stored cell value.
            Assert.Equal(11, this.CellShownAt(this.At(1, 1)).Content);
            Assert.Equal(22, this.CellShownAt(this.At(2, 2)).Content);   // other cells keep their values
        }

        [Fact]
        public void TheMouseOpensAndClosesEditorsAsTheCellsActivationFlagsSay()
        {
            this.StartGrid(3, 4, 200);
            this.grid.CellsArea.DefaultCellEditTemplate = EditTemplate("default");
            // C0 both opens and closes its editor on a plain click.
            this.cols[0].CellEditorActivationFlags = EditorActivationFlags.MOUSE_CLICK;
            this.cols[0].CellEditorDeActivationFlags = EditorActivationFlags.MOUSE_CLICK;
            // C1 opens only when the clicked cell is already selected.
            this.cols[1].CellEditorActivationFlags = EditorActivationFlags.MOUSE_CLICK_SELECTED_CELL;
            this.cols[1].CellEditorDeActivationFlags = EditorActivationFlags.MOUSE_CLICK;
            // C2 opens on a double click and sets no deactivation flags, so it closes only from
            // code.
            this.cols[2].CellEditorActivationFlags = EditorActivationFlags.MOUSE_DBLCLICK;
            // Column C3 keeps PROGRAMMATIC, so its cells take the flags of their rows.
            this.rows[2].CellEditorActivationFlags = EditorActivationFlags.MOUSE_MOVE;
            // Row R2 opens on entering a cell and closes on leaving it; these flags apply to cells
            // in C3.
            this.rows[2].CellEditorDeActivationFlags = EditorActivationFlags.MOUSE_MOVE;
            List<EditorActivationFlags> opened = new List<EditorActivationFlags>();
            // Collects the flags each activation reports, to show which input opened each editor.
            this.grid.CellEditorActivate += (s, e) => opened.Add(e.ActivationFlags);

            this.Click(this.At(0, 0));
            Assert.Equal("R0C0", this.EditCell());
            this.Click(this.At(0, 1));
            Assert.Equal("none", this.EditCell());   // closed by the click; R0C1 was not selected yet
            // The second click lands on R0C1, which the first click selected, so this time it
            // opens.
            this.Click(this.At(0, 1));
            Assert.Equal("R0C1", this.EditCell());

            Pause();
            Point p = this.At(1, 2);
            this.host.DoubleClick(p.X, p.Y);
            this.Render();
            Assert.Equal("R1C2", this.EditCell());
            this.Click(this.At(0, 0));
            Assert.Equal("R1C2", this.EditCell());   // C2 closes from code only
            this.grid.CloseEditor(false);

            // R2C3 opens on mouse movement alone through the row's flags; moving to R1C3 then
            // closes it.
            this.Hover(this.At(2, 3));
            Assert.Equal("R2C3", this.EditCell());
            this.Hover(this.At(1, 3));
            Assert.Equal("none", this.EditCell());
            // The click that opened C1 reports both MOUSE_CLICK and MOUSE_CLICK_SELECTED_CELL,
            // since it was a click on a selected cell.
            Assert.Equal(new[]
            {
                EditorActivationFlags.MOUSE_CLICK,
                EditorActivationFlags.MOUSE_CLICK | EditorActivationFlags.MOUSE_CLICK_SELECTED_CELL,
                EditorActivationFlags.MOUSE_DBLCLICK,
                EditorActivationFlags.MOUSE_MOVE
            }, opened);
        }

        [Fact]
        public void TheEditTemplateComesFromTheCellThenColumnThenRowThenTheDefault()
        {
            this.StartGrid(3, 3, 200);
            // With no template at any level, ShowEditor leaves the cell without an editor.
            this.grid.ShowEditor(this.rows[0], this.cols[0]);
            Assert.Equal("none", this.EditCell());   // no template anywhere: no editor

            this.grid.CellsArea.DefaultCellEditTemplate = EditTemplate("default");
            this.rows[2].CellEditTemplate = EditTemplate("row");
            this.cols[1].CellEditTemplate = EditTemplate("column");
            this.grid.CellsArea.SetCellEditTemplate(this.rows[2], this.cols[1], EditTemplate("cell"));
            List<string> tags = new List<string>();
            // Each cell lacks one more level than the one before it: R2C1 has a cell template,
            // R0C1 only the column's, R2C0 only the row's, and R0C0 only the default.
            foreach (int[] cell in new[] { new[] { 2, 1 }, new[] { 0, 1 }, new[] { 2, 0 }, new[] { 0, 0 } })
            {
                this.grid.ShowEditor(this.rows[cell[0]], this.cols[cell[1]]);
                this.Render();
                this.Hover(this.At(cell[0], cell[1]));
                tags.Add((string)((TextBox)this.host.FocusedElement).Tag);
                // Each editor is closed before the next one is shown.
                this.grid.CloseEditor(false);
            }
            Assert.Equal(new[] { "cell", "column", "row", "default" }, tags);
        }

        [Fact]
        public void CancelsAndLocksKeepTheEditorClosedOrTheOldValue()
        {
            this.StartGrid(3, 3, 200);
            Record record = new Record { Name = "old" };
            this.grid.CellsArea.DefaultCellEditTemplate = EditTemplate("default");
            this.grid.CellsArea.SetCellDataContext(this.rows[1], this.cols[1], record);
            this.RecordEditing(record);
            // A locked cell raises no editing events at all when ShowEditor is called, as the next
            // assertion checks.
            this.grid.CellsArea.LockCell(this.rows[0], this.cols[0]);
            // Cancels activation for every cell in row R2.
            this.grid.CellEditorActivate += (s, e) => e.Cancel = e.Cell.RowItem == this.rows[2];

            this.grid.ShowEditor(this.rows[0], this.cols[0]);
            Assert.Empty(this.events);
            // A cancelled activation still raises Activate but nothing after it, and no editor
            // opens.
            this.grid.ShowEditor(this.rows[2], this.cols[2]);
            Assert.Equal(new[] { "Activate PROGRAMMATIC" }, this.events);
            Assert.Equal("none", this.EditCell());

            this.events.Clear();
            this.grid.ShowEditor(this.rows[1], this.cols[1]);
            this.Render();
            this.Hover(this.At(1, 1));
            ((TextBox)this.host.FocusedElement).Text = "new";
            // This handler cancels every validation, so the commit below fails: the editor stays
            // open, the record keeps "old" and the cell value stays 11.
            this.grid.CellValidating += (s, e) => e.Cancel = true;
            this.grid.CloseEditor(false);
            Assert.Equal("R1C1", this.EditCell());
            Assert.Equal("old", record.Name);
            Assert.Equal(11, this.grid.CellsArea.GetCellValue(this.rows[1], this.cols[1]));

            // Cancelling closes the editor despite the validating handler; the log gains a second
            // DeActivate and "EndEdit old" with no Validating, Validated or DeActivated.
            this.grid.CloseEditor(true);
            Assert.Equal("none", this.EditCell());
            Assert.Equal("old", record.Name);
            Assert.Equal(new[] { "Activate PROGRAMMATIC", "BeginEdit", "Activated R1C1", "DeActivate", "Validating", "DeActivate", "EndEdit old" }, this.events);
        }

        [Fact]
        public void ABoundCellsEditorWritesToItsRecordAndTheCellShowsTheNewValue()
        {
            // Built from ItemsSource without StartGrid, so the header items are read from the
            // hierarchies and points are computed from them directly.
            this.grid = new DataGrid { Width = 500, Height = 200 };
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            List<Record> records = new List<Record> { new Record { Name = "ann" }, new Record { Name = "bob" } };
            // Two records give two rows; the Name property supplies the first column.
            this.grid.ItemsSource = records;
            this.grid.CellsArea.DefaultCellEditTemplate = EditTemplate("default");
            this.Render();
            HierarchyItem name = this.grid.ColumnsHierarchy.Items[0];
            HierarchyItem bob = this.grid.RowsHierarchy.Items[1];

            this.grid.ShowEditor(bob, name);
            this.Render();
            this.host.MouseMove(name.GridCoordinates.X + 10, bob.GridCoordinates.Y + 10);
            TextBox editor = (TextBox)this.host.FocusedElement;
            Assert.Equal("bob", editor.Text);
            editor.Text = "bea";
            this.grid.CloseEditor(false);
            this.Render();

            Assert.Equal("bea", records[1].Name);
            // For a bound cell the displayed content follows the record, so it shows the edited
            // name.
            Assert.Equal("bea", this.CellShownAt(new Point(name.GridCoordinates.X + 10, bob.GridCoordinates.Y + 10)).Content);
        }

        #endregion

        #region Tooltips

        [Fact]
        public void ACellsTooltipShowsAfterTheDelayBelowTheMouseAndHidesAfterTheDuration()
        {
            this.StartGrid(3, 3, 200);
            // Delay and duration set how long the mouse must rest before the tip shows and how
            // long it stays.
            this.grid.ToolTipsEnabled = true;
            this.grid.ToolTipShowDelay = TimeSpan.FromMilliseconds(500);
            this.grid.ToolTipDuration = TimeSpan.FromSeconds(1);
            ToolTip tip = this.grid.ToolTip;

            Point p = this.At(1, 2);
            this.Hover(p);
            this.host.Advance(TimeSpan.FromMilliseconds(300));
            Assert.Equal(Visibility.Collapsed, tip.Visibility);
            this.host.Advance(TimeSpan.FromMilliseconds(100));
            Assert.Equal(Visibility.Visible, tip.Visibility);
            // The content names the row, the column and the cell value; R1C2 holds 1 * 10 + 2 =
            // 12.
            Assert.Equal("Row: R1\nColumn: C2\nValue: 12", tip.Content);
            Assert.Equal(p.X, Canvas.GetLeft(tip));
            // The tip is placed at the mouse's X and 25 below its Y.
            Assert.Equal(p.Y + 25, Canvas.GetTop(tip));

            // Once the duration has passed the tip hides again while the mouse stays put.
            this.host.Advance(TimeSpan.FromMilliseconds(1000));
            Assert.Equal(Visibility.Collapsed, tip.Visibility);
        }

        [Fact]
        public void HeadersShowTheirTooltipContentAndAToolTipShowHandlerSetsItsOwn()
        {
            this.StartGrid(3, 3, 200);
            this.grid.ToolTipShowDelay = TimeSpan.FromMilliseconds(100);
            this.cols[1].TooltipContent = "column one";
            this.rows[2].TooltipContent = "row two";
            ToolTip tip = this.grid.ToolTip;
            List<string> shown = new List<string>();
            // Hovers, waits the 100 ms show delay, then logs the tip's content or "-" when it is
            // hidden.
            Action<Point> rest = p =>
            {
                this.Hover(p);
                this.host.Advance(TimeSpan.FromMilliseconds(100));
                shown.Add(tip.Visibility == Visibility.Visible ? (string)tip.Content : "-");
            };

            rest(At(this.cols[1], 10));   // tooltips are off
            this.grid.ToolTipsEnabled = true;
            rest(At(this.cols[0], 10));   // no content
            rest(At(this.cols[1], 10));
            rest(At(this.rows[2], 10));
            // A handled ToolTipShow supplies its own content; for a cell, e.RowItem is the cell's
            // row.
            this.grid.ToolTipShow += (s, e) =>
            {
                e.ToolTipContent = "handler " + e.RowItem.Text;
                e.Handled = true;
            };
            rest(this.At(0, 0));
            // Moves without advancing the clock, to check that a shown tip hides on the move
            // itself.
            this.host.MouseMove(this.At(0, 1).X, this.At(0, 1).Y);
            Assert.Equal(Visibility.Collapsed, tip.Visibility);   // moving on hides it at once
            Assert.Equal(new[] { "-", "-", "column one", "row two", "handler R0" }, shown);
        }

        #endregion

        #region Header drag and drop

        [Fact]
        public void DraggingAColumnHeaderOntoAnotherMovesItThere()
        {
            this.StartGrid(2, 3, 200);
            this.grid.ColumnsHierarchy.AllowDragDrop = true;
            this.RecordDragging();
            FrameworkElement dragElement = this.Part("dragElement");
            FrameworkElement dropIndicator = this.Part("dragIndicator");

            Pause();
            Point from = At(this.cols[0], 30);
            // A button press followed by a two pixel move starts the drag, raising Starting and
            // Started and showing the header text in the drag element.
            this.host.MouseDown(from.X, from.Y);
            this.host.MouseMove(from.X + 2, from.Y);
            Assert.Equal(Visibility.Visible, dragElement.Visibility);
            Assert.Equal("C0", ((ContentControl)dragElement).Content);
            Assert.Equal(new[] { "Starting C0", "Started C0" }, this.events);

            // 70 pixels into C2 is its right half, so the indicator sits at C2's X + 50 and the
            // drop lands after C2.
            Point to = At(this.cols[2], 70);
            this.host.MouseMove(to.X, to.Y);
            Assert.Equal(Visibility.Visible, dropIndicator.Visibility);
            Assert.Equal(this.cols[2].GridCoordinates.X + 50, Canvas.GetLeft(dropIndicator));   // the right half
            this.host.MouseUp(to.X, to.Y);
            this.Render();

            Assert.Equal(Visibility.Collapsed, dragElement.Visibility);
            Assert.Equal(Visibility.Collapsed, dropIndicator.Visibility);
            Assert.Equal(new[] { "Starting C0", "Started C0", "Ending C0", "Ended C0" }, this.events);
            Assert.Equal("C1 C2 C0", Order(this.cols, true));
            // C0 now holds the third slot, X = 300, after C1 and C2.
            Assert.Equal(300, this.cols[0].GridCoordinates.X);
            // The cell at (310, 50) shows 10, row 1 and column 0 by r * 10 + c, so the cells moved
            // with their column.
            Assert.Equal(10, this.CellShownAt(new Point(310, 50)).Content);
        }

        [Fact]
        public void ADropLandsBeforeTheUpperHalfAndOnlyAmongSiblings()
        {
            this.grid = new DataGrid { Width = 500, Height = 200 };
            // Two column groups, A with A1 and A2 and B with B1, for dragging between different
            // parents.
            HierarchyItem a = this.grid.ColumnsHierarchy.Items.Add("A");
            HierarchyItem b = this.grid.ColumnsHierarchy.Items.Add("B");
            HierarchyItem a1 = a.Items.Add("A1");
            HierarchyItem a2 = a.Items.Add("A2");
            HierarchyItem b1 = b.Items.Add("B1");
            for (int r = 0; r < 3; r++)
            {
                this.rows.Add(this.grid.RowsHierarchy.Items.Add("R" + r));
            }
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            // Expanding the groups lays out the child headers so their coordinates can be used.
            this.grid.ColumnsHierarchy.ExpandAllItems();
            this.grid.ColumnsHierarchy.AllowDragDrop = true;
            this.grid.RowsHierarchy.AllowDragDrop = true;
            this.Render();

            Pause();
            Point from = At(this.rows[2], 10);
            // The target is 5 pixels into R0, its upper half, so R2 lands before R0; the drag is
            // given 8 steps.
            Point to = new Point(from.X, this.rows[0].GridCoordinates.Y + 5);
            this.host.Drag(from.X, from.Y, to.X, to.Y, 8);
            this.Render();
            Assert.Equal("R2 R0 R1", Order(this.rows, false));

            Pause();
            // A1 belongs to A and B1 to B: the drag element shows A1 but the indicator stays
            // hidden and the drop leaves the order as it was.
            from = At(a1, 10);
            to = At(b1, 70);
            this.host.MouseDown(from.X, from.Y);
            this.host.MouseMove(from.X + 2, from.Y);
            this.host.MouseMove(to.X, to.Y);
            Assert.Equal("A1", ((ContentControl)this.Part("dragElement")).Content);
            Assert.Equal(Visibility.Collapsed, this.Part("dragIndicator").Visibility);
            this.host.MouseUp(to.X, to.Y);
            this.Render();
            Assert.Equal("A1 A2 B1", Order(new[] { a1, a2, b1 }, true));
        }

        [Fact]
        public void CancelingTheDragOrTurningItOffKeepsTheOrder()
        {
            this.StartGrid(3, 3, 200);
            this.RecordDragging();
            // Drags from the left part of column c to the right part of column to, then renders.
            Action<int, int> drag = (c, to) =>
            {
                Point p = At(this.cols[c], 30);
                Point q = At(this.cols[to], 70);
                this.host.Drag(p.X, p.Y, q.X, q.Y);
                this.Render();
            };

            // With AllowDragDrop off a drag raises no events at all.
            drag(0, 2);   // AllowDragDrop is off
            Assert.Empty(this.events);
            this.grid.ColumnsHierarchy.AllowDragDrop = true;
            // Only C0's drag is cancelled at start; every drag is cancelled at its end.
            this.grid.HierarchyItemDragStarting += (s, e) => e.Cancel = e.HierarchyItem == this.cols[0];
            this.grid.HierarchyItemDragEnding += (s, e) => e.Cancel = true;
            // C0 logs only Starting and shows no drag element.
            drag(0, 2);
            Assert.Equal(Visibility.Collapsed, this.Part("dragElement").Visibility);
            // C1 starts, but its cancelled ending still raises Ended and the order stays C0 C1 C2.
            drag(1, 2);
            Assert.Equal(new[] { "Starting C0", "Starting C1", "Started C1", "Ending C1", "Ended C1" }, this.events);
            Assert.Equal("C0 C1 C2", Order(this.cols, true));
        }

        #endregion

        #region Keyboard

        [Fact]
        public void ArrowKeysMoveTheSelectedCellAndShiftExtendsTheRange()
        {
            this.StartGrid(3, 3, 200);
            this.Click(this.At(0, 0));
            Assert.Equal("R0C0", this.Selected());

            this.Press(Key.Right);
            this.Press(Key.Down);
            Assert.Equal("R1C1", this.Selected());
            // Shift+Down then Shift+Left extend the range from R1C1 to R2C0, covering four cells.
            this.Press(Key.Down, ModifierKeys.Shift);
            this.Press(Key.Left, ModifierKeys.Shift);
            Assert.Equal("R1C0 R1C1 R2C0 R2C1", this.Selected());
            // A plain Up collapses the range and moves from R1C1, where the range began, so R0C1
            // is selected.
            this.Press(Key.Up);
            Assert.Equal("R0C1", this.Selected());
        }

        [Fact]
        public void KeysStopAtTheEdgeScrollTheCellIntoViewAndLeaveAnOpenEditorAlone()
        {
            this.StartGrid(8, 2, 100);
            this.Click(this.At(0, 0));
            // At the top left corner Left and Up leave the selection where it is.
            this.Press(Key.Left);
            this.Press(Key.Up);
            Assert.Equal("R0C0", this.Selected());

            for (int i = 0; i < 5; i++)
            {
                this.Press(Key.Down);
            }
            Assert.Equal("R5C0", this.Selected());
            // The bottom of R5, its Y + 20, must lie within the view after the grid scrolls.
            Assert.InRange(this.rows[5].GridCoordinates.Y + 20, 40, 100);   // scrolled into the 100 high view

            // With multiple selection off, Shift+Down moves the single selected cell rather than
            // extending a range.
            this.grid.MultipleSelectionEnabled = false;
            this.Press(Key.Down, ModifierKeys.Shift);
            Assert.Equal("R6C0", this.Selected());

            this.grid.CellsArea.DefaultCellEditTemplate = EditTemplate("default");
            this.grid.ShowEditor(this.rows[6], this.cols[0]);
            this.Render();
            // With an editor open the arrow key neither moves the selection nor closes the editor.
            this.Press(Key.Down);
            Assert.Equal("R6C0", this.Selected());
            Assert.Equal("R6C0", this.EditCell());
        }

        #endregion

        [Fact]
        public void WithoutIndicationADropOnTheRightHalfLandsAfterTheItem()
        {
            this.StartGrid(2, 4, 200);
            this.grid.ColumnsHierarchy.AllowDragDrop = true;
            // Without the indicator, a drop on C2's right half still lands after C2, giving C1 C2
            // C0 C3.
            this.grid.AllowDragDropIndication = false;
            Point from = At(this.cols[0], 30);
            Point to = At(this.cols[2], 70);
            this.host.Drag(from.X, from.Y, to.X, to.Y);
            this.Render();
            Assert.Equal("C1 C2 C0 C3", Order(this.cols, true));
        }

        [Fact]
        public void DeleteClearsTheSelectedCells()
        {
            this.StartGrid(3, 3, 200);
            this.Click(this.At(0, 0));
            // Selects R0C0 and R0C1; Delete sets both to an empty string, while R0C2 keeps its 2.
            this.Press(Key.Right, ModifierKeys.Shift);
            this.Press(Key.Delete);
            Assert.Equal("", this.CellShownAt(this.At(0, 1)).Content);
            Assert.Equal("", this.grid.CellsArea.GetCellValue(this.rows[0], this.cols[0]));
            Assert.Equal(2, this.CellShownAt(this.At(0, 2)).Content);
        }

        #region A value that does not convert

        /// <summary>
        /// An int property, so the text "x9" typed into the bound editor cannot be converted back
        /// to it.
        /// </summary>
        public class Stock
        {
            public int Qty { get; set; }
        }

        [Fact]
        public void AnEditThatDoesNotConvertClosesTheEditorAndLeavesTheRecordAsItWas()
        {
            this.grid = new DataGrid { Width = 500, Height = 200 };
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            Stock stock = new Stock { Qty = 5 };
            this.grid.ItemsSource = new List<Stock> { stock };
            this.grid.CellsArea.DefaultCellEditTemplate = (DataTemplate)XamlReader.Load("<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>"
                + "<TextBox Text='{Binding Qty, Mode=TwoWay}' /></DataTemplate>");
            // A null record makes the log hold bare event names.
            this.RecordEditing(null);
            this.Render();

            HierarchyItem qty = this.grid.ColumnsHierarchy.Items[0], row = this.grid.RowsHierarchy.Items[0];
            this.grid.ShowEditor(row, qty);
            this.Render();
            this.host.MouseMove(qty.GridCoordinates.X + 10, row.GridCoordinates.Y + 10);
            ((TextBox)this.host.FocusedElement).Text = "x9";
            this.grid.CloseEditor(false);
            this.Render();

            // The editor still closes, ending with DeActivated, and Qty keeps its value of 5.
            Assert.Equal("DeActivated", this.events.Last());
            Assert.Equal(5, stock.Qty);
            Assert.Equal("none", this.EditCell());
        }

        #endregion
    }
}
