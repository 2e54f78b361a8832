using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using RalleLio.Silverlight.Controls;
using Xunit;

namespace RalleLio.Silverlight.Controls.Tests
{
    /// <summary>
    /// DataGrid (part 001): a grid of static rows, columns and cells driven through the host.
    /// </summary>
    public class DataGridTests : DataGridTestBase
    {
        /// <summary>
        /// Items of the shared grid, set by StartGrid; tests that build their own grid leave these
        /// null and keep their items in locals.
        /// </summary>
        private HierarchyItem colA, colB, colC, rowP, rowP1, rowP2, rowQ;

        #region Helpers

        // A 600 x 300 grid: columns A, B, C; rows P (children P1, P2) and Q; cell values "row.column".
        private DataGrid StartGrid(Action<DataGrid> setup = null)
        {
            this.grid = new DataGrid { Width = 600, Height = 300 };
            this.root.Children.Add(this.grid);
            // The host spans 800 x 400 around the root, so the whole 600 x 300 grid lies inside it
            // and a click anywhere on the grid lands.
            this.host = new StandInHost(this.root, 800, 400);
            this.colA = this.grid.ColumnsHierarchy.Items.Add("A");
            this.colB = this.grid.ColumnsHierarchy.Items.Add("B");
            this.colC = this.grid.ColumnsHierarchy.Items.Add("C");
            this.rowP = this.grid.RowsHierarchy.Items.Add("P");
            this.rowP1 = this.rowP.Items.Add("P1");
            this.rowP2 = this.rowP.Items.Add("P2");
            this.rowQ = this.grid.RowsHierarchy.Items.Add("Q");
            // Only leaf rows get values: P is a parent header with no cells of its own, so 3 leaf
            // rows by 3 columns give the 9 cells that later tests count.
            foreach (HierarchyItem row in new[] { this.rowP1, this.rowP2, this.rowQ })
            {
                foreach (HierarchyItem col in new[] { this.colA, this.colB, this.colC })
                {
                    this.grid.CellsArea.SetCellValue(row, col, row.Text + "." + col.Text);
                }
            }
            // setup runs after the items exist but before the first Refresh, so the options and
            // handlers it sets (gridline mode, virtual cells, row details) apply to the very first
            // render.
            if (setup != null)
            {
                setup(this.grid);
            }
            // Refresh and then Render are both needed before headers or cells can be found; the
            // BeginUpdate test shows that changes stay unseen until a Refresh.
            this.grid.Refresh();
            this.Render();
            return this.grid;
        }

        private IEnumerable<T> Shown<T>() where T : FrameworkElement
        {
            // Only elements that are Visible themselves and also pass IsShown count, so elements
            // that are still in the tree but hidden are ignored.
            return Descendants(this.grid).OfType<T>().Where(e => e.Visibility == Visibility.Visible && IsShown(e));
        }

        private static bool IsShown(UIElement e)
        {
            // Walks from the element up through every ancestor; a single non-Visible UIElement
            // anywhere on that path hides the element, even when its own Visibility is Visible.
            for (DependencyObject d = e; d != null; d = VisualTreeHelper.GetParent(d))
            {
                if (d is UIElement && ((UIElement)d).Visibility != Visibility.Visible)
                {
                    return false;
                }
            }
            // Beyond visibility, an element whose Canvas.Left is at -1000 or further left counts
            // as not shown.
            return Canvas.GetLeft(e) > -1000;
        }

        private HierarchyItemElement Header(HierarchyItem item)
        {
            // Headers are matched by a Tag that holds the item. The result is null when the item
            // has no shown header, as with the children of a collapsed parent or a hidden item;
            // two shown headers for one item would throw.
            return this.Shown<HierarchyItemElement>().SingleOrDefault(e => e.Tag == item);
        }

        private Rect Bounds(FrameworkElement e)
        {
            // Offsets are measured against the root, the same space the host's mouse coordinates
            // use, so a Rect from here can be clicked directly.
            Point p = e.TransformToVisual(this.root).Transform(new Point(0, 0));
            return new Rect(p.X, p.Y, e.ActualWidth, e.ActualHeight);
        }

        private static Point Center(Rect r)
        {
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        private Point At(HierarchyItem item)
        {
            return Center(this.Bounds(this.Header(item)));
        }

        // The middle of a cell: below its column's header, beside its row's header.
        private Point At(HierarchyItem row, HierarchyItem col)
        {
            // x comes from the centre of the column header and y from the centre of the row
            // header; with StartGrid, row P2 and column B give (350, 50).
            return new Point(this.At(col).X, this.At(row).Y);
        }

        private GridCellElement Cell(HierarchyItem row, HierarchyItem col)
        {
            Point p = this.At(row, col);
            // Returns the shown cell whose bounds hold that point, so a spanned cell is returned
            // for every row and column it covers; returns null if no cell is there, and throws if
            // two cells overlap there.
            return this.Shown<GridCellElement>().SingleOrDefault(e => this.Bounds(e).Contains(p));
        }

        private string Selected()
        {
            // Lists selected cells in row-major order as "row.column" joined by spaces, or "" when
            // none is selected; with Q.B and P1.C selected it gives "P1.C Q.B". It reads
            // IsSelected from the shown cells, so all nine leaf cells must be on screen.
            return string.Join(" ", new[] { this.rowP1, this.rowP2, this.rowQ }.SelectMany(r => new[] { this.colA, this.colB, this.colC }
                .Where(c => this.Cell(r, c).IsSelected).Select(c => r.Text + "." + c.Text)));
        }

        private void Click(Point p, ModifierKeys modifiers = ModifierKeys.None)
        {
            // Renders after the click so the selection and layout the click causes are drawn
            // before the test reads them; tests that call host.Click directly skip this step.
            this.host.Click(p.X, p.Y, modifiers);
            this.Render();
        }

        #endregion

        #region Jobs

        [Fact]
        public void StaticGridShowsHeadersAndCellsAtTheItemsBounds()
        {
            this.StartGrid();
            // Header contents are sorted, so this check ignores tree order; the parent P counts as
            // well as its children.
            Assert.Equal(new[] { "A", "B", "C", "P", "P1", "P2", "Q" }, this.Shown<HierarchyItemElement>().Select(e => (string)e.Content).OrderBy(s => s));
            // DrawBounds is the item's slot within the column header area, (100, 0) for the second
            // 100-wide column. The header on screen, checked next, sits 200 px further right, past
            // two levels of row headers that are each 100 wide.
            Assert.Equal(new Rect(100, 0, 100, 20), this.colB.DrawBounds);
            Assert.Equal(new Rect(300, 0, 100, 20), this.Bounds(this.Header(this.colB)));
            // Row headers start under the 20 px column header row. P spans its two children, so it
            // is 40 high, and the children stand in the second level at x 100.
            Assert.Equal(new Rect(0, 20, 100, 40), this.Bounds(this.Header(this.rowP)));
            Assert.Equal(new Rect(100, 40, 100, 20), this.Bounds(this.Header(this.rowP2)));
            // Q has no children, so its header spans both row header levels: 200 wide at x 0.
            Assert.Equal(new Rect(0, 60, 200, 20), this.Bounds(this.Header(this.rowQ)));
            GridCellElement cell = this.Cell(this.rowP2, this.colB);
            Assert.Equal("P2.B", cell.Content);
            // The cell sits under B (x 300) beside P2 (y 40) and is one pixel wider and taller
            // than the header slots it lines up with.
            Assert.Equal(new Rect(300, 40, 101, 21), this.Bounds(cell));
            Assert.Equal(9, this.Shown<GridCellElement>().Count());
            // With the default gridline mode, every shown cell has its vertical borders collapsed.
            Assert.All(this.Shown<GridCellElement>(), c => Assert.Equal(Visibility.Collapsed, c.VerticalCellBordersVisibility));
        }

        [Fact]
        public void DoubleClickOnAHeaderCollapsesItsChildRowsAndExpandBringsThemBack()
        {
            this.StartGrid();
            this.grid.HierarchyItemCollapsing += (s, e) => this.events.Add("Collapsing " + e.HierarchyItem.Text);
            this.grid.HierarchyItemCollapsed += (s, e) => this.events.Add("Collapsed " + e.HierarchyItem.Text);
            this.grid.HierarchyItemExpanding += (s, e) => this.events.Add("Expanding " + e.HierarchyItem.Text);
            this.grid.HierarchyItemExpanded += (s, e) => this.events.Add("Expanded " + e.HierarchyItem.Text);
            Point p = this.At(this.rowP);
            // Waiting out the 400 ms window first means the double click starts clean, with no
            // earlier press counted with it.
            Pause();
            this.host.DoubleClick(p.X, p.Y);
            this.Render();
            // The collapse hides P1 and P2, shrinks P to a single 20 px row and moves Q up from y
            // 60 to y 40; only the two collapse events fire.
            Assert.False(this.rowP.Expanded);
            Assert.Null(this.Header(this.rowP1));
            Assert.Equal(new Rect(0, 20, 100, 20), this.Bounds(this.Header(this.rowP)));
            Assert.Equal(new Rect(0, 40, 100, 20), this.Bounds(this.Header(this.rowQ)));
            Assert.Equal(new[] { "Collapsing P", "Collapsed P" }, this.events);

            // Expanding from code puts P2 back in its old place. The event count staying at 2
            // shows that this call raised none of the four events.
            this.rowP.Expand();
            this.Render();
            Assert.Equal(new Rect(100, 40, 100, 20), this.Bounds(this.Header(this.rowP2)));
            Assert.Equal(2, this.events.Count);
        }

        [Fact]
        public void ClickingCellsSelectsThemCtrlAddsShiftExtendsAndDraggingSelectsARange()
        {
            this.StartGrid();
            // A single click selects the cell and marks its row and column headers selected, but
            // not the headers of other columns.
            this.Click(this.At(this.rowP1, this.colA));
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowP1, this.colA));
            Assert.True(this.Cell(this.rowP1, this.colA).IsSelected);
            Assert.True(this.Header(this.rowP1).IsSelected);
            Assert.True(this.Header(this.colA).IsSelected);
            Assert.False(this.Header(this.colB).IsSelected);

            // Ctrl adds Q.C while P1.A stays selected.
            this.Click(this.At(this.rowQ, this.colC), ModifierKeys.Control);
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowP1, this.colA));
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowQ, this.colC));
            Assert.False(this.grid.CellsArea.IsCellSelected(this.rowP2, this.colB));

            // Shift extends from the last clicked cell, Q.C, to P2.B, covering rows P2 to Q and
            // columns B to C. That selects P2.B, P2.C, Q.B and Q.C, and P1.A drops out.
            this.Click(this.At(this.rowP2, this.colB), ModifierKeys.Shift);
            Assert.False(this.grid.CellsArea.IsCellSelected(this.rowP1, this.colA));
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowP2, this.colB));
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowQ, this.colB));
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowP2, this.colC));

            Point from = this.At(this.rowP1, this.colA), to = this.At(this.rowP2, this.colB);
            // The drag from P1.A to P2.B must leave exactly 4 cells selected, with P2.B among
            // them.
            this.host.Drag(from.X, from.Y, to.X, to.Y);
            this.Render();
            Assert.Equal(4, new[] { this.rowP1, this.rowP2, this.rowQ }.Sum(r => new[] { this.colA, this.colB, this.colC }.Count(c => this.grid.CellsArea.IsCellSelected(r, c))));
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowP2, this.colB));
        }

        [Fact]
        public void DraggingAHeadersRightEdgeResizesTheColumn()
        {
            this.StartGrid();
            Rect a = this.Bounds(this.Header(this.colA));
            // The press starts one pixel inside A's right edge at the header's mid-height, and the
            // drag ends 40 px past that edge.
            this.host.Drag(a.Right - 1, a.Y + 10, a.Right + 40, a.Y + 10);
            this.Render();
            // The item width and the column width agree at 140, and B's header shifts 40 px to the
            // right, from 300 to 340.
            Assert.Equal(140, this.colA.Width);
            Assert.Equal(140, this.grid.ColumnsHierarchy.GetColumnWidth(0));
            Assert.Equal(new Rect(340, 0, 100, 20), this.Bounds(this.Header(this.colB)));
        }

        [Fact]
        public void TheWheelScrollsTheRowsAndEnsureVisibleBringsARowIntoView()
        {
            // A 300 x 200 grid cannot show 30 rows of 20 px, so the rows can scroll; the single
            // column keeps one level of row headers, 100 wide.
            this.grid = new DataGrid { Width = 300, Height = 200 };
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            HierarchyItem col = this.grid.ColumnsHierarchy.Items.Add("A");
            List<HierarchyItem> rows = Enumerable.Range(0, 30).Select(i => this.grid.RowsHierarchy.Items.Add("R" + i)).ToList();
            this.grid.Refresh();
            this.Render();
            int raised = 0;
            this.grid.ScrollPositionChanged += (s, e) => raised++;
            // Counting starts after the first render, so only the scroll changes below are
            // counted; row 0 sits just under the 20 px column header.
            Assert.Equal(20, this.Bounds(this.Header(rows[0])).Y);

            // A wheel delta of -40 scrolls down 40 px, or two 20 px rows, so rows[2] is now first
            // at y 20 and the event has fired once.
            this.host.MouseWheel(150, 100, -40);
            this.Render();
            Assert.Equal(40, this.grid.VerticalScroll);
            Assert.Equal(20, this.Bounds(this.Header(rows[2])).Y);
            Assert.Equal(1, raised);

            ScrollBar bar = Descendants(this.grid).OfType<ScrollBar>().Single(b => b.Orientation == Orientation.Vertical);
            Rect track = this.Bounds(bar);
            // Clicking the track 2 px above the bar's bottom pages down by LargeChange, on top of
            // the 40 px already scrolled.
            this.host.Click(track.X + track.Width / 2, track.Bottom - 2);
            this.Render();
            Assert.Equal(40 + bar.LargeChange, this.grid.VerticalScroll);
            Assert.Equal(2, raised);

            // EnsureVisible scrolls just far enough to put rows[25] at the bottom edge: its 20 px
            // header ends at the grid's 200 px height, so it starts at y 180.
            this.grid.EnsureVisible(rows[25]);
            this.Render();
            Assert.Equal(new Rect(0, 180, 100, 20), this.Bounds(this.Header(rows[25])));
            Assert.Equal(3, raised);
        }

        [Fact]
        public void ASpannedCellDrawsAndSelectsAsOne()
        {
            this.StartGrid();
            // A span of 2 rows by 2 columns from P1.A covers P1 to P2 by A to B; a span change
            // needs a Refresh to show.
            this.grid.CellsArea.SetCellSpan(this.rowP1, this.colA, 2, 2);
            this.grid.Refresh();
            this.Render();
            GridCellElement merged = this.Cell(this.rowP1, this.colA);
            // The merged cell spans x 200 to 400 and y 20 to 60, plus the extra pixel each way,
            // and shows the anchor's value.
            Assert.Equal(new Rect(200, 20, 201, 41), this.Bounds(merged));
            Assert.Equal("P1.A", merged.Content);
            // Both covered positions hit the same element, so Cell returns it for P2.B as well.
            Assert.Same(merged, this.Cell(this.rowP2, this.colB));

            // Clicking the covered P2.B position selects the anchor P1.A and marks the merged
            // element selected.
            this.Click(this.At(this.rowP2, this.colB));
            Assert.True(this.grid.CellsArea.IsCellSelected(this.rowP1, this.colA));
            Assert.True(merged.IsSelected);
        }

        [Fact]
        public void MouseEventsNameTheCellOrItemUnderTheMouse()
        {
            this.StartGrid();
            // Each handler records the kind of event and the row.column of the cell named in its
            // args.
            this.grid.CellMouseDown += (s, e) => this.events.Add("Down " + e.Cell.RowItem.Text + "." + e.Cell.ColumnItem.Text);
            this.grid.CellMouseUp += (s, e) => this.events.Add("Up " + e.Cell.RowItem.Text + "." + e.Cell.ColumnItem.Text);
            this.grid.CellMouseClick += (s, e) => this.events.Add("Click " + e.Cell.RowItem.Text + "." + e.Cell.ColumnItem.Text);
            this.grid.CellMouseDoubleClick += (s, e) => this.events.Add("DoubleClick " + e.Cell.RowItem.Text + "." + e.Cell.ColumnItem.Text);
            this.grid.HierarchyItemClick += (s, e) => this.events.Add("ItemClick " + e.HierarchyItem.Text);
            this.grid.HierarchyItemDoubleClick += (s, e) => this.events.Add("ItemDoubleClick " + e.HierarchyItem.Text);
            Point cell = this.At(this.rowQ, this.colB);
            Pause();
            // A double click on Q.B raises down, up and click for each press, then one DoubleClick
            // after the second click.
            this.host.DoubleClick(cell.X, cell.Y);
            // Waiting again keeps the next click from pairing with the double click. That click on
            // Q's header raises only an item click and no cell events, and it is recorded without
            // a Render.
            Pause();
            Point q = this.At(this.rowQ);
            this.host.Click(q.X, q.Y);
            Assert.Equal(new[] { "Down Q.B", "Up Q.B", "Click Q.B", "Down Q.B", "Up Q.B", "Click Q.B", "DoubleClick Q.B", "ItemClick Q" }, this.events);
        }

        [Fact]
        public void ChangesBetweenBeginUpdateAndEndUpdateShowAtTheNextRefresh()
        {
            this.StartGrid();
            // Between BeginUpdate and EndUpdate, a value change and a collapse leave the drawn
            // grid unchanged, even after a Render.
            this.grid.BeginUpdate();
            this.grid.CellsArea.SetCellValue(this.rowQ, this.colA, "new");
            this.rowP.Collapse();
            this.Render();
            Assert.Equal("Q.A", this.Cell(this.rowQ, this.colA).Content);
            Assert.NotNull(this.Header(this.rowP1));
            // EndUpdate alone still shows P1; only the next Refresh draws the new value and the
            // collapse.
            this.grid.EndUpdate();
            this.Render();
            Assert.NotNull(this.Header(this.rowP1));
            this.grid.Refresh();
            this.Render();
            Assert.Equal("new", this.Cell(this.rowQ, this.colA).Content);
            Assert.Null(this.Header(this.rowP1));
        }

        #endregion

        #region Rules

        [Fact]
        public void GridlinesShowOnlyInTheDirectionTheModeNames()
        {
            // Horizontal mode shows horizontal borders and collapses vertical ones on every shown
            // cell.
            this.StartGrid(g => g.GridLinesDisplayMode = GridLinesDisplayMode.Horizontal);
            Assert.All(this.Shown<GridCellElement>(), c => Assert.Equal(Visibility.Visible, c.HorizontalCellBordersVisibility));
            Assert.All(this.Shown<GridCellElement>(), c => Assert.Equal(Visibility.Collapsed, c.VerticalCellBordersVisibility));
        }

        [Fact]
        public void TheExpandButtonToggles_ACancelledExpandKeepsTheRowCollapsed_AndAllItemsExpandAndCollapse()
        {
            this.StartGrid();
            // The handler logs and cancels every expand request, so Expanded is never recorded.
            this.grid.HierarchyItemExpanding += (s, e) => { this.events.Add("Expanding " + e.HierarchyItem.Text); e.Cancel = true; };
            this.grid.HierarchyItemExpanded += (s, e) => this.events.Add("Expanded");
            // Collapsing from code does not pass through the cancelling Expanding handler, so P
            // collapses.
            this.rowP.Collapse();
            this.Render();
            Assert.Null(this.Header(this.rowP1));
            Pause();
            // Clicking the ExpandButton inside P's header asks for an expand. The cancel keeps P
            // collapsed and P1 absent, and only the one Expanding entry is logged.
            this.Click(Center(this.Bounds(Descendants(this.Header(this.rowP)).OfType<ToggleButton>().Single(b => b.Name == "ExpandButton"))));
            Assert.False(this.rowP.Expanded);
            Assert.Null(this.Header(this.rowP1));
            Assert.Equal(new[] { "Expanding P" }, this.events);

            // ExpandAllItems shows P2 even with the cancelling handler still attached.
            this.grid.RowsHierarchy.ExpandAllItems();
            this.Render();
            Assert.NotNull(this.Header(this.rowP2));
            this.grid.RowsHierarchy.CollapseAllItems();
            this.Render();
            // After CollapseAllItems only the top-level row headers P and Q are shown;
            // IsRowsHierarchyItem filters out the column headers.
            Assert.Equal(new[] { "P", "Q" }, this.Shown<HierarchyItemElement>().Where(e => ((HierarchyItem)e.Tag).IsRowsHierarchyItem).Select(e => (string)e.Content).OrderBy(t => t));
        }

        [Fact]
        public void FullRowAndFullColumnModesWidenAClickToTheWholeRowOrColumn()
        {
            this.StartGrid();
            // The selection mode changes between clicks without a Refresh, and each click uses the
            // mode current at that time.
            this.grid.SelectionMode = DataGrid.SELECTION_MODE.FULL_ROW_SELECT;
            this.Click(this.At(this.rowP2, this.colB));
            // FULL_ROW_SELECT widens the click on P2.B to all three cells of P2.
            Assert.Equal("P2.A P2.B P2.C", this.Selected());

            this.grid.SelectionMode = DataGrid.SELECTION_MODE.FULL_COLUMN_SELECT;
            this.Click(this.At(this.rowP2, this.colB));
            // FULL_COLUMN_SELECT widens the same click to column B in all three leaf rows and
            // replaces the row selection.
            Assert.Equal("P1.B P2.B Q.B", this.Selected());
            // In this mode, a click on row header Q leaves no cell selected.
            this.Click(this.At(this.rowQ));
            Assert.Equal("", this.Selected());
        }

        [Fact]
        public void SelectCellUnSelectCellAndClearSelectionShowOnTheCells()
        {
            this.StartGrid();
            // Selection set from code shows on the cells only after Refresh and Render.
            this.grid.CellsArea.SelectCell(this.rowQ, this.colB);
            this.grid.CellsArea.SelectCell(this.rowP1, this.colC);
            this.grid.Refresh();
            this.Render();
            Assert.True(this.Cell(this.rowQ, this.colB).IsSelected);
            Assert.Equal("P1.C Q.B", this.Selected());
            this.grid.CellsArea.UnSelectCell(this.rowQ, this.colB);
            this.grid.Refresh();
            this.Render();
            Assert.False(this.Cell(this.rowQ, this.colB).IsSelected);
            Assert.Equal("P1.C", this.Selected());
            this.grid.CellsArea.ClearSelection();
            this.grid.Refresh();
            this.Render();
            Assert.Equal("", this.Selected());
        }

        [Fact]
        public void WithoutMultipleSelectionCtrlClickReplacesTheSelection()
        {
            this.StartGrid();
            // With multiple selection off, Control no longer adds to the selection, so the
            // Ctrl-click leaves Q.C as the only selected cell.
            this.grid.MultipleSelectionEnabled = false;
            this.Click(this.At(this.rowP1, this.colA));
            this.Click(this.At(this.rowQ, this.colC), ModifierKeys.Control);
            Assert.Equal("Q.C", this.Selected());
        }

        [Fact]
        public void DraggingARowsBottomEdgeResizesTheRowAndSetColumnWidthMovesTheColumns()
        {
            this.StartGrid();
            Rect q = this.Bounds(this.Header(this.rowQ));
            // The press is 150 px into Q's 200-wide header and one pixel above its bottom edge,
            // and the drag goes down 17 px.
            this.host.Drag(q.X + 150, q.Bottom - 1, q.X + 150, q.Bottom + 16);
            this.Render();
            // Q grows from 20 to 36 high; its B cell still starts at y 60 and is now 37 high.
            Assert.Equal(36, this.rowQ.Height);
            Assert.Equal(new Rect(300, 60, 101, 37), this.Bounds(this.Cell(this.rowQ, this.colB)));

            // SetColumnWidth takes a column index. Asking for 3 px on B still returns true, but
            // the width is raised to HierarchyItem.MinimumWidth, so C's header starts that far to
            // the right of B's start at 300.
            Assert.True(this.grid.ColumnsHierarchy.SetColumnWidth(1, 3));
            this.grid.Refresh();
            this.Render();
            Assert.Equal(HierarchyItem.MinimumWidth, this.grid.ColumnsHierarchy.GetColumnWidth(1));
            Assert.Equal(300 + HierarchyItem.MinimumWidth, this.Bounds(this.Header(this.colC)).X);
        }

        [Fact]
        public void WithResizeNotAllowedDraggingAnEdgeLeavesTheWidth()
        {
            this.StartGrid();
            // With AllowResize off on the columns hierarchy, the same drag that resizes A in the
            // earlier test leaves it at 100 px.
            this.grid.ColumnsHierarchy.AllowResize = false;
            Rect a = this.Bounds(this.Header(this.colA));
            this.host.Drag(a.Right - 1, a.Y + 10, a.Right + 40, a.Y + 10);
            this.Render();
            Assert.Equal(100, this.colA.Width);
        }

        [Fact]
        public void EnsureVisibleOfACellScrollsBothWaysAndOfAShownItemDoesNothing()
        {
            this.grid = new DataGrid { Width = 300, Height = 200 };
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            // Eight columns of 100 px and twenty rows overflow the 300 x 200 grid in both
            // directions.
            List<HierarchyItem> cols = Enumerable.Range(0, 8).Select(i => this.grid.ColumnsHierarchy.Items.Add("C" + i)).ToList();
            List<HierarchyItem> rows = Enumerable.Range(0, 20).Select(i => this.grid.RowsHierarchy.Items.Add("R" + i)).ToList();
            this.grid.Refresh();
            this.Render();
            int raised = 0;
            this.grid.ScrollPositionChanged += (s, e) => raised++;
            // rows[1] is already shown, so EnsureVisible does not scroll and the event does not
            // fire; no Render is needed to check this.
            this.grid.EnsureVisible(rows[1]);
            Assert.Equal(0, raised);

            // The cell at row 15, column 6 lies outside the view in both directions; one
            // EnsureVisible call scrolls both axes yet raises the event only once.
            this.grid.EnsureVisible(new GridCell(rows[15], cols[6], this.grid.CellsArea));
            this.Render();
            Assert.Equal(1, raised);
            Assert.True(this.grid.HorizontalScroll > 0 && this.grid.VerticalScroll > 0);
            Rect c6 = this.Bounds(this.Header(cols[6])), r15 = this.Bounds(this.Header(rows[15]));
            // The column header must lie between the row header's right edge at 100 and the grid's
            // right edge at 300. The row header must lie between the 20 px column header row and
            // the grid's bottom at 200. If either fails, the message shows both rects.
            Assert.True(c6.X >= 100 && c6.Right <= 300 && r15.Y >= 20 && r15.Bottom <= 200, c6 + " " + r15);
        }

        [Fact]
        public void SpansNeedCellMergeMustStayInTheSiblingsAndOneByOneRemovesThem()
        {
            this.StartGrid();
            // With AllowCellMerge false, SetCellSpan is ignored without throwing, and the span
            // stays at 1 row.
            this.grid.AllowCellMerge = false;
            this.grid.CellsArea.SetCellSpan(this.rowP1, this.colA, 2, 2);
            Assert.Equal(1, this.grid.CellsArea.GetCellSpan(this.rowP1, this.colA).RowsCount);
            this.grid.AllowCellMerge = true;
            // The first count is rows and the second is columns. Two rows from P2 run past its
            // last sibling, and three columns from B run past C, so both calls throw.
            Assert.ThrowsAny<Exception>(() => this.grid.CellsArea.SetCellSpan(this.rowP2, this.colA, 2, 1));
            Assert.ThrowsAny<Exception>(() => this.grid.CellsArea.SetCellSpan(this.rowP1, this.colB, 1, 3));
            this.grid.CellsArea.SetCellSpan(this.rowP1, this.colA, 2, 2);
            // Setting a 1 x 1 span on the anchor removes the 2 x 2 span, and after a Refresh P2.B
            // is its own cell again.
            this.grid.CellsArea.SetCellSpan(this.rowP1, this.colA, 1, 1);
            Assert.Equal(1, this.grid.CellsArea.GetCellSpan(this.rowP1, this.colA).ColumnsCount);
            this.grid.Refresh();
            this.Render();
            Assert.Equal("P2.B", this.Cell(this.rowP2, this.colB).Content);
            Assert.NotSame(this.Cell(this.rowP1, this.colA), this.Cell(this.rowP2, this.colB));
        }

        [Fact]
        public void AHiddenRowLeavesWithItsCellsAndShowHiddenItemsBringsItBack()
        {
            this.StartGrid();
            // Hidden takes effect with a Render alone, without a Refresh.
            this.rowP1.Hidden = true;
            this.Render();
            Assert.Null(this.Header(this.rowP1));
            // P2 moves up into P1's place at y 20, and six cells remain: three each for P2 and Q.
            Assert.Equal(new Rect(100, 20, 100, 20), this.Bounds(this.Header(this.rowP2)));
            Assert.Equal("P2.A", this.Cell(this.rowP2, this.colA).Content);
            Assert.Equal(6, this.Shown<GridCellElement>().Count());
            // ShowHiddenItems needs a Refresh to draw, and P1 returns at y 20.
            this.grid.RowsHierarchy.ShowHiddenItems();
            this.grid.Refresh();
            this.Render();
            Assert.Equal(new Rect(100, 20, 100, 20), this.Bounds(this.Header(this.rowP1)));
        }

        [Fact]
        public void AFixedColumnStaysInPlaceWhileScrollingAndAClickThereNamesIt()
        {
            // A single row with no children keeps the row header area 100 wide, so the columns
            // start at x 100.
            this.grid = new DataGrid { Width = 300, Height = 200 };
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            List<HierarchyItem> cols = Enumerable.Range(0, 8).Select(i => this.grid.ColumnsHierarchy.Items.Add("C" + i)).ToList();
            HierarchyItem row = this.grid.RowsHierarchy.Items.Add("R");
            // Only C0 is fixed; every cell value comes from CellValueNeeded, which returns the
            // text of the cell's column.
            cols[0].Fixed = true;
            this.grid.CellValueNeeded += (s, e) => e.CellValue = e.ColumnItem.Text;
            this.grid.CellMouseClick += (s, e) => this.events.Add(e.Cell.ColumnItem.Text);
            this.grid.HierarchyItemClick += (s, e) => this.events.Add(e.HierarchyItem.Text);
            this.grid.Refresh();
            this.Render();
            // After a 150 px scroll, C0's header still sits at x 100, where it began.
            this.grid.HorizontalScroll = 150;
            this.Render();
            Assert.Equal(new Rect(100, 0, 100, 20), this.Bounds(this.Header(cols[0])));
            // (150, 30) lies in row R's cell band (y 20 to 40) under C0, and (150, 10) lies on
            // C0's header. Both clicks must name C0, cell click first, rather than the column
            // scrolled beneath it.
            this.Click(new Point(150, 30));
            this.Click(new Point(150, 10));
            Assert.Equal(new[] { "C0", "C0" }, this.events.Take(2));
        }

        [Fact]
        public void VirtualCellsShowWhatCellValueNeededAnswers()
        {
            this.StartGrid(g =>
            {
                // Only Q.C is marked virtual, so its value comes from the handler while its
                // neighbours keep the values set in StartGrid.
                g.CellsArea.SetCellDataSource(this.rowQ, this.colC, GridCellDataSource.Virtual);
                g.CellValueNeeded += (s, e) => e.CellValue = "v " + e.RowItem.Text + e.ColumnItem.Text;
            });
            Assert.Equal("v QC", this.Cell(this.rowQ, this.colC).Content);
            Assert.Equal("Q.B", this.Cell(this.rowQ, this.colB).Content);
        }

        [Fact]
        public void RowDetailsLoadOnceAndStayUnderTheirRow()
        {
            List<FrameworkElement> loaded = new List<FrameworkElement>();
            this.StartGrid(g =>
            {
                // The details template is a bare Border. Setting it in setup, with a 30 px height
                // and Visible, lets the first render load it.
                this.rowQ.RowDetailsDataTemplate = (DataTemplate)System.Windows.Markup.XamlReader.Load(
                    "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Border /></DataTemplate>");
                this.rowQ.RowDetailsHeight = 30;
                this.rowQ.RowDetailsVisiblity = Visibility.Visible;
                g.LoadRowDetails += (s, e) => { Assert.Same(this.rowQ, e.RowItem); loaded.Add(e.DetailsElement); };
            });
            // Q's header grows from 20 to 50 high: its 20 px row plus 30 px of details.
            Assert.Equal(new Rect(0, 60, 200, 50), this.Bounds(this.Header(this.rowQ)));
            // The details element lies under Q's cell row, starts at the cell area's x of 200 and
            // is 30 high, as set.
            Assert.Equal(new Rect(200, 81, 301, 30), this.Bounds(loaded.Single()));
            // A second Refresh does not raise LoadRowDetails again; the same element stays shown
            // in the same place.
            this.grid.Refresh();
            this.Render();
            Assert.Single(loaded);
            Assert.True(IsShown(loaded[0]));
            Assert.Equal(new Rect(200, 81, 301, 30), this.Bounds(loaded[0]));
        }

        [Fact]
        public void TheLicenceCheckSaysUnlicensedAfterARenderAndTheGridKeepsWorking()
        {
            // Console.Error is swapped for a StringWriter that captures what the grid writes
            // there, and the finally block restores it even when an assert fails.
            System.IO.TextWriter error = Console.Error;
            System.IO.StringWriter said = new System.IO.StringWriter();
            Console.SetError(said);
            try
            {
                this.grid = new LicensedLookingGrid { Width = 600, Height = 300 };
                this.root.Children.Add(this.grid);
                this.host = new StandInHost(this.root, 800, 400);
                // The message is already written once the subclassed grid is in the root and the
                // host exists, and it begins with the subclass's type name.
                Assert.Equal("LicensedLookingGrid is not licensed. No licence key was found.", said.ToString().Trim());
                HierarchyItem col = this.grid.ColumnsHierarchy.Items.Add("A");
                HierarchyItem row = this.grid.RowsHierarchy.Items.Add("R");
                this.grid.CellsArea.SetCellValue(row, col, 5);
                this.grid.Refresh();
                this.Render();
                // The grid still shows its value, which compares equal to the int 5, and the
                // message is still there only once after Refresh and Render.
                Assert.Equal(5, this.Cell(row, col).Content);
                Assert.Equal("LicensedLookingGrid is not licensed. No licence key was found.", said.ToString().Trim());
            }
            finally
            {
                Console.SetError(error);
            }
        }

        /// <summary>
        /// An empty subclass; the expected message begins with its type name.
        /// </summary>
        private class LicensedLookingGrid : DataGrid
        {
        }

        #endregion

        [Fact]
        public void ASpanAmongChildItemsCoversOnlyItsAnchorsSiblings()
        {
            this.grid = new DataGrid { Width = 600, Height = 300 };
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 800, 400);
            HierarchyItem year = this.grid.ColumnsHierarchy.Items.Add("Year");
            HierarchyItem north = this.grid.RowsHierarchy.Items.Add("North");
            HierarchyItem south = this.grid.RowsHierarchy.Items.Add("South");
            // Q1 and Q2 are children of Year while Total is top level, so the leaf columns are Q1,
            // Q2 and Total; the leaf rows are Oslo, Bergen, Tromso, Rome, Naples and East.
            HierarchyItem[] cols = { year.Items.Add("Q1"), year.Items.Add("Q2"), this.grid.ColumnsHierarchy.Items.Add("Total") };
            HierarchyItem[] rows = { north.Items.Add("Oslo"), north.Items.Add("Bergen"), north.Items.Add("Tromso"),
                south.Items.Add("Rome"), south.Items.Add("Naples"), this.grid.RowsHierarchy.Items.Add("East") };
            foreach (HierarchyItem row in rows)
            {
                foreach (HierarchyItem col in cols)
                {
                    this.grid.CellsArea.SetCellValue(row, col, row.Text + "." + col.Text);
                }
            }
            // A span of 3 rows by 2 columns from Oslo.Q1 covers all three North children under Q1
            // and Q2 and stays within their siblings.
            this.grid.CellsArea.SetCellSpan(rows[0], cols[0], 3, 2);
            this.grid.Refresh();
            this.Render();
            // Six leaf rows by three leaf columns give 18 cells; the span folds 6 of them into
            // one, so 18 - 6 + 1 = 13 are shown.
            Assert.Equal(13, this.Shown<GridCellElement>().Count());
            Assert.Equal("East.Q1", this.Cell(rows[5], cols[0]).Content);
        }

        [Fact]
        public void ACellSetToNullShowsNothingAndNonEmptyCellsLeavesItOut()
        {
            this.StartGrid();
            // Setting null keeps the cell in Cells but drops it from NonEmptyCells (9 - 1 = 8),
            // and the cell shows no content.
            this.grid.CellsArea.SetCellValue(this.rowQ, this.colA, null);
            this.grid.Refresh();
            this.Render();
            Assert.Null(this.Cell(this.rowQ, this.colA).Content);
            Assert.Equal(8, this.grid.CellsArea.NonEmptyCells.Length);
            Assert.DoesNotContain(this.grid.CellsArea.NonEmptyCells, c => c.RowItem == this.rowQ && c.ColumnItem == this.colA);
            Assert.Contains(this.grid.CellsArea.Cells, c => c.RowItem == this.rowQ && c.ColumnItem == this.colA);
        }

        [Fact]
        public void AutoResizeFitsACellWhoseTemplateFailsToItsValue()
        {
            // The template refers to a style resource that is not defined, yet the cell still
            // shows its value.
            this.StartGrid(g => this.colA.CellDataTemplate = (DataTemplate)System.Windows.Markup.XamlReader.Load(
                "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Border Style=\"{StaticResource NoSuchStyle}\" /></DataTemplate>"));
            Assert.Equal("Q.A", this.Cell(this.rowQ, this.colA).Content);
            // FitCellContent sizes column A to its values, which are all four characters long.
            this.grid.ColumnsHierarchy.AutoResize(AutoResizeMode.FitCellContent);
            Assert.Equal(4 * 7, this.colA.Width); // "P1.A" at 7 px a character
        }

        [Fact]
        public void DisablingAHeaderOrCellShowsItsDisabledStateAndEnablingItAgainRestoresIt()
        {
            this.StartGrid();
            foreach (Control element in new Control[] { this.Header(this.colB), this.Cell(this.rowP1, this.colB) })
            {
                // Reads the current state of the ViewStates group on the control's first visual
                // child.
                Func<string> state = () => VisualStateManager.GetVisualStateGroups((FrameworkElement)VisualTreeHelper.GetChild(element, 0))
                    .Cast<VisualStateGroup>().Single(g => g.Name == "ViewStates").CurrentState.Name;
                Assert.Equal("Normal", state());
                // Toggling IsEnabled moves the state to Disabled and back to Normal straight away,
                // with no Render in between.
                element.IsEnabled = false;
                Assert.Equal("Disabled", state());
                element.IsEnabled = true;
                Assert.Equal("Normal", state());
            }
        }

        [Fact]
        public void DraggingASelectionPastAnEdgeScrollsByTheOvershootAndKeepsScrollingWhileHeld()
        {
            this.grid = new DataGrid { Width = 300, Height = 200 };
            // The grid sits at x 100 in the root, so its left edge is at 100 and its right edge at
            // 400 in host coordinates.
            Canvas.SetLeft(this.grid, 100);
            this.root.Children.Add(this.grid);
            this.host = new StandInHost(this.root, 600, 400);
            List<HierarchyItem> cols = Enumerable.Range(0, 8).Select(i => this.grid.ColumnsHierarchy.Items.Add("C" + i)).ToList();
            List<HierarchyItem> rows = Enumerable.Range(0, 5).Select(i => this.grid.RowsHierarchy.Items.Add("R" + i)).ToList();
            this.grid.Refresh();
            this.Render();
            // Scrolling to 150 first leaves room to scroll back to the left.
            this.grid.HorizontalScroll = 150;
            this.Render();
            Point cell = this.At(rows[1], cols[3]);
            this.host.MouseDown(cell.X, cell.Y);
            // Moving the held mouse to x 90, 10 px past the grid's left edge, scrolls left by that
            // overshoot at once, from 150 to 140.
            this.host.MouseMove(90, cell.Y);
            Assert.Equal(140, this.grid.HorizontalScroll);
            // Advancing the host clock while the button is still held scrolls further left.
            this.host.Advance(TimeSpan.FromMilliseconds(30));
            Assert.True(this.grid.HorizontalScroll < 140, this.grid.HorizontalScroll.ToString());
            this.host.MouseUp(90, cell.Y);
            this.Render();

            double scroll = this.grid.HorizontalScroll;
            this.host.MouseDown(cell.X, cell.Y);
            // The same drag past the right edge to x 410, 10 px beyond 400, scrolls right by 10 at
            // once and keeps going as the clock advances.
            this.host.MouseMove(410, cell.Y);
            double moved = this.grid.HorizontalScroll;
            Assert.Equal(scroll + 10, moved);
            this.host.Advance(TimeSpan.FromMilliseconds(30));
            Assert.True(this.grid.HorizontalScroll > moved, this.grid.HorizontalScroll.ToString());
            this.host.MouseUp(410, cell.Y);
        }
    }
}
