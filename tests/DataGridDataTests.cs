using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using RalleLio.Silverlight.Controls;
using Xunit;

namespace RalleLio.Silverlight.Controls.Tests
{
    /// <summary>
    /// DataGrid (part 001) over data: binding from ItemsSource, pivot, row grouping, sorting,
    /// filtering and the header menu, driven through the host.
    /// </summary>
    public class DataGridDataTests
    {
        public class Sale
        {
            public string Name { get; set; }
            public string City { get; set; }
            public string Quarter { get; set; }
            public double Amount { get; set; }
        }

        /// <summary>
        /// xUnit makes a new instance per test, so this root is fresh for each test. Start clears
        /// it, so one test can call Start again and get a new grid.
        /// </summary>
        private readonly Canvas root = new Canvas();
        private StandInHost host;
        private DataGrid grid;

        #region Helpers

        // Four sales: Ann and Cid in Oslo, Bob and Dan in Rome; Ann and Bob in Q1.
        private static List<Sale> Sales()
        {
            // Ascending by Amount this order becomes Dan 5, Bob 9, Ann 10, Cid 100, which is what
            // the sort tests check against.
            return new List<Sale>
            {
                new Sale { Name = "Ann", City = "Oslo", Quarter = "Q1", Amount = 10 },
                new Sale { Name = "Bob", City = "Rome", Quarter = "Q1", Amount = 9 },
                new Sale { Name = "Cid", City = "Oslo", Quarter = "Q2", Amount = 100 },
                new Sale { Name = "Dan", City = "Rome", Quarter = "Q2", Amount = 5 },
            };
        }

        // The four sales and Eve's in Oslo, Q1: sales per city by quarter, with totals.
        private void StartPivot()
        {
            this.Start();
            this.grid.BoundPivotRows.Add(new BoundField("City", "City"));
            this.grid.BoundPivotColumns.Add(new BoundField("Quarter", "Quarter"));
            this.grid.BoundPivotValues.Add(new BoundValueField("Sum", "Amount", PivotFieldFunction.Sum));
            // With both totals on, a Total item ends each hierarchy: Oslo 10 + 4 + 100 = 114, Rome
            // 9 + 5 = 14, and the grand total is 128.
            this.grid.PivotRowsTotalsEnabled = true;
            this.grid.PivotColumnsTotalsEnabled = true;
            List<Sale> sales = Sales();
            // Eve puts a second record into Oslo Q1, so that cell sums 10 + 4 = 14 and
            // drill-through returns more than one index.
            sales.Add(new Sale { Name = "Eve", City = "Oslo", Quarter = "Q1", Amount = 4 });
            this.Bind(sales);
        }

        /// <summary>
        /// Under this user agent a header right click opens the menu; under the Firefox agent in
        /// the menu test it does not.
        /// </summary>
        private const string Msie = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)";

        // A 700 x 500 grid on an 800 x 600 root; with a user agent the page has the HTML bridge
        // on and runs windowless.
        private void Start(string userAgent = null)
        {
            // Clearing first removes any earlier grid from the tree before the new host and grid
            // are made, so helpers see only one grid.
            this.root.Children.Clear();
            this.host = new StandInHost(this.root, 800, 600);
            if (userAgent != null)
            {
                this.host.SetPage(true, userAgent, true);
            }
            this.grid = new DataGrid { Width = 700, Height = 500 };
            this.root.Children.Add(this.grid);
            this.host.Update();
        }

        private void Bind(IEnumerable source)
        {
            // Setting ItemsSource starts binding. Settle then lets the render catch up before a
            // test reads cells.
            this.grid.ItemsSource = source;
            this.Settle();
        }

        // Lets the throttled render run on the host's clock.
        private void Settle()
        {
            // This is 150 ms on the host's clock, not real time. Tests call this or Redraw after a
            // change and before reading cells.
            this.host.Advance(TimeSpan.FromMilliseconds(150));
        }

        private void Redraw()
        {
            // Tests call this after changing sort, filters or AllowFiltering in code. The Settle
            // afterward puts the redrawn cells in the tree before they are read.
            this.grid.Refresh();
            this.Settle();
        }

        /// <summary>
        /// Walks the visual tree depth first and yields each visible T before its descendants. The
        /// Visibility check applies to the element alone, so elements under a collapsed parent are
        /// still walked, and are yielded if their own Visibility is Visible.
        /// </summary>
        private IEnumerable<T> Elements<T>(DependencyObject parent) where T : UIElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T && ((T)child).Visibility == Visibility.Visible)
                {
                    yield return (T)child;
                }
                foreach (T t in this.Elements<T>(child))
                {
                    yield return t;
                }
            }
        }

        private Point Origin(FrameworkElement element)
        {
            // Maps the element's top-left corner into root coordinates. Shown orders cells by this
            // point and drops any point that is negative.
            return element.TransformToVisual(this.root).Transform(new Point(0, 0));
        }

        // The cells shown, one line per row from top to bottom, values joined with '|'; a group
        // header row shows the texts of its TextBlocks joined with spaces.
        private List<string> Shown()
        {
            // Cells and group headers are merged and keyed by their top-left point, and anything
            // left of or above the root origin is dropped. A line forms from exact Y equality, so
            // the cells of one row must share the same Y, and a line lists its values left to
            // right. A null content becomes an empty value that still takes its slot between
            // separators.
            return this.Elements<GridCellElement>(this.grid)
                .Select(c => new { At = this.Origin(c), Text = c.Content == null ? "" : c.Content.ToString() })
                .Concat(this.Elements<RowGroupHeaderElement>(this.grid).Select(g => new { At = this.Origin(g),
                    Text = string.Join(" ", this.Elements<TextBlock>(g).Select(t => t.Text)) }))
                .Where(c => c.At.X >= 0 && c.At.Y >= 0)
                .GroupBy(c => c.At.Y).OrderBy(g => g.Key)
                .Select(g => string.Join("|", g.OrderBy(c => c.At.X).Select(c => c.Text))).ToList();
        }

        // The first value of each row shown.
        private List<string> Names()
        {
            // Takes the text before the first '|'. For a group header line, which has no '|', that
            // is the whole header text.
            return this.Shown().Select(line => line.Split('|')[0]).ToList();
        }

        private HierarchyItemElement Header(HierarchyItem item)
        {
            // Finds the header element whose Tag is the hierarchy item. First throws when no
            // visible element carries that Tag.
            return this.Elements<HierarchyItemElement>(this.grid).First(e => e.Tag == item);
        }

        private static List<string> Texts(HierarchyItemsCollection items)
        {
            // Returns the labels in collection order, so assertions also check the order of rows
            // or columns.
            return items.Cast<HierarchyItem>().Select(i => i.Text).ToList();
        }

        private void RightClick(FrameworkElement element)
        {
            Point at = this.Origin(element);
            // Aims at the element's center in root coordinates, where the host delivers the right
            // click.
            this.host.RightClick(at.X + element.ActualWidth / 2, at.Y + element.ActualHeight / 2);
        }

        private ContextMenu Menu()
        {
            // The menu is a named part of the grid, looked up by name rather than through the
            // visual tree.
            return (ContextMenu)this.grid.FindName("contextMenu");
        }

        private MenuItem Entry(string text)
        {
            // Separators are not MenuItem and are skipped. First throws if no entry carries the
            // given text.
            return this.Menu().Items.OfType<MenuItem>().First(m => m.Text == text);
        }

        // A single click in the middle of an element. Buttons take the click themselves; elsewhere
        // the grid tells a click from a double click on real time, so a pause first keeps it single.
        private void Click(FrameworkElement element)
        {
            // ToggleButton and Button derive from ButtonBase, so header toggles and dialog buttons
            // skip the pause.
            if (!(element is ButtonBase))
            {
                Thread.Sleep(450);
            }
            Point at = this.Origin(element);
            this.host.Click(at.X + element.ActualWidth / 2, at.Y + element.ActualHeight / 2);
            // Settling after the click lets a sort, collapse or filter redraw before the next
            // read.
            this.Settle();
        }

        #endregion

        [Fact]
        public void ItemsSource_binds_a_column_per_property_and_a_row_per_record_between_start_and_complete()
        {
            this.Start();
            List<string> events = new List<string>();
            this.grid.BindingStart += (s, e) => events.Add("start");
            // A BindField event with no BoundField stands for a row item and is logged by its
            // text. Otherwise the event is logged by the column's data field.
            this.grid.BindField += (s, e) => events.Add(e.BoundField == null ? "row " + e.HierarchyItem.Text : e.BoundField.DataField);
            this.grid.BindingComplete += (s, e) => events.Add("complete");
            List<Sale> sales = Sales();

            this.Bind(sales);

            // Rows 1 to 4 are bound right after the first column and before the remaining three
            // columns, all between start and complete.
            Assert.Equal(new[] { "start", "Name", "row 1", "row 2", "row 3", "row 4", "City", "Quarter", "Amount", "complete" }, events);
            Assert.Equal(new[] { "Name", "City", "Quarter", "Amount" }, Texts(this.grid.ColumnsHierarchy.Items));
            Assert.Equal(new[] { "Ann|Oslo|Q1|10", "Bob|Rome|Q1|9", "Cid|Oslo|Q2|100", "Dan|Rome|Q2|5" }, this.Shown());

            // Row 1 is Bob and column 3 is Amount. The write reaches the source record, so
            // sales[1].Amount becomes 42 and the redrawn cell shows 42.
            this.grid.CellsArea.SetCellValue(this.grid.RowsHierarchy.Items[1], this.grid.ColumnsHierarchy.Items[3], 42.0);
            this.Redraw();
            Assert.Equal(42.0, sales[1].Amount);
            Assert.Equal("Bob|Rome|Q1|42", this.Shown()[1]);
        }

        [Fact]
        public void Plain_values_bind_as_one_column_and_a_new_source_rebinds()
        {
            this.Start();
            this.Bind(new List<int> { 3, 1, 2 });
            // A list of plain values gives one column named after the value type, Int32, and rows
            // in source order with no sorting.
            Assert.Equal(new[] { "Int32" }, Texts(this.grid.ColumnsHierarchy.Items));
            Assert.Equal(new[] { "3", "1", "2" }, this.Shown());

            // With AutoGenerateColumns off, only the listed bound field becomes a column: its
            // header is Who and its values come from Name.
            this.grid.AutoGenerateColumns = false;
            this.grid.BoundFields.Clear();
            this.grid.BoundFields.Add(new BoundField("Who", "Name"));
            this.Bind(Sales().Take(2).ToList());
            Assert.Equal(new[] { "Who" }, Texts(this.grid.ColumnsHierarchy.Items));
            Assert.Equal(new[] { "Ann", "Bob" }, this.Shown());

            // Binding null leaves both hierarchies empty, so the summed count is zero.
            this.Bind(null);
            Assert.Equal(0, this.grid.ColumnsHierarchy.Items.Count + this.grid.RowsHierarchy.Items.Count);
        }

        [Fact]
        public void Pivot_cells_hold_the_aggregates_of_their_records_and_totals_hold_the_sums()
        {
            this.StartPivot();

            Assert.Equal(new[] { "Oslo", "Rome", "Total" }, Texts(this.grid.RowsHierarchy.Items));
            Assert.Equal(new[] { "Q1", "Q2", "Total" }, Texts(this.grid.ColumnsHierarchy.Items));
            // Rows Oslo, Rome, Total by columns Q1, Q2, Total. Oslo reads 14 (Ann 10 + Eve 4), 100
            // and 114; Rome reads 9, 5 and 14; the totals row reads 23, 105 and 128.
            Assert.Equal(new[] { "14|100|114", "9|5|14", "23|105|128" }, this.Shown());
            // The Sum item under Q1 names the value column. A pivot cell is addressed by a row
            // item together with such a summary item.
            HierarchyItem q1Sum = this.grid.ColumnsHierarchy.Items[0].SummaryItems[0];
            // Drill-through returns source indexes: Oslo Q1 holds records 0 (Ann) and 4 (Eve), and
            // Rome Q1 holds only record 1 (Bob).
            Assert.Equal(new[] { 0, 4 }, this.grid.DrillThroughPivotCell(this.grid.RowsHierarchy.Items[0], q1Sum));
            Assert.Equal(new[] { 1 }, this.grid.DrillThroughPivotCell(this.grid.RowsHierarchy.Items[1], q1Sum));
        }

        [Fact]
        public void Pivot_functions_aggregate_per_column_with_the_value_fields_on_the_rows()
        {
            this.Start();
            // With value fields on the rows, each function becomes one row in
            // RowsHierarchy.SummaryItems, and the City pivot gives the columns Oslo and Rome. No
            // totals are switched on here.
            this.grid.PivotValuesOnRows = true;
            this.grid.BoundPivotColumns.Add(new BoundField("City", "City"));
            foreach (PivotFieldFunction function in new[] { PivotFieldFunction.Average, PivotFieldFunction.Product,
                PivotFieldFunction.Min, PivotFieldFunction.Max, PivotFieldFunction.Count })
            {
                this.grid.BoundPivotValues.Add(new BoundValueField(function.ToString(), "Amount", function));
            }
            List<Sale> sales = Sales();
            sales.Add(new Sale { Name = "Eve", City = "Oslo", Quarter = "Q1", Amount = 4 });
            this.Bind(sales);

            Assert.Equal(new[] { "Average", "Product", "Min", "Max", "Count" }, Texts(this.grid.RowsHierarchy.SummaryItems));
            // Oslo holds 10, 100 and 4; Rome holds 9 and 5. That gives averages 114 / 3 = 38 and
            // 14 / 2 = 7, products 4000 and 45, minimums 4 and 5, maximums 100 and 9, and counts 3
            // and 2.
            Assert.Equal(new[] { "38|7", "4000|45", "4|5", "100|9", "3|2" }, this.Shown());
        }

        [Fact]
        public void Grouped_rows_come_under_group_headers_that_collapse_and_expand()
        {
            this.Start();
            this.grid.GroupingEnabled = true;
            this.grid.GroupingColumns.Add(new BoundField("City", "City"));
            this.Bind(Sales());
            // Each group header reads label, key and record count. The rows beneath keep source
            // order within their group and begin with an empty value before Name.
            Assert.Equal(new[] { "City Oslo 2", "|Ann|Oslo|Q1|10", "|Cid|Oslo|Q2|100", "City Rome 2", "|Bob|Rome|Q1|9", "|Dan|Rome|Q2|5" }, this.Shown());

            RowGroupHeaderElement oslo = this.Elements<RowGroupHeaderElement>(this.grid).First();
            // The header's first ToggleButton collapses the group: Oslo's two rows go while its
            // header stays.
            this.Click(this.Elements<ToggleButton>(oslo).First());
            Assert.Equal(new[] { "City Oslo 2", "City Rome 2", "|Bob|Rome|Q1|9", "|Dan|Rome|Q2|5" }, this.Shown());

            this.Click(this.Elements<ToggleButton>(oslo).First());
            // Toggling again brings back both headers and all four rows.
            Assert.Equal(6, this.Shown().Count);
        }

        [Fact]
        public void Clicking_a_column_header_sorts_ascending_then_descending_then_not()
        {
            this.Start();
            this.Bind(Sales());
            HierarchyItemElement amount = this.Header(this.grid.ColumnsHierarchy.Items[3]);

            // The first click sorts ascending by Amount: 5, 9, 10, 100.
            this.Click(amount);
            Assert.Equal(new[] { "Dan", "Bob", "Ann", "Cid" }, this.Names());
            this.Click(amount);
            Assert.Equal(new[] { "Cid", "Ann", "Bob", "Dan" }, this.Names());
            // A third click drops the sort, and source order returns.
            this.Click(amount);
            Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dan" }, this.Names());
        }

        [Fact]
        public void SortBy_SortByLabel_and_RemoveSort_keep_totals_last()
        {
            this.StartPivot();
            HierarchyItem oslo = this.grid.RowsHierarchy.Items[0];

            // Reorders the columns by Oslo's row values, which puts Q2 (100) before Q1 (14) while
            // Total stays last. Rome's row follows the same column order.
            this.grid.SortBy(oslo, true);
            this.Redraw();
            Assert.Equal(new[] { "100|14|114", "5|9|14", "105|23|128" }, this.Shown());
            Assert.True(oslo.IsSorted);

            // Sorting rows by label puts Rome before Oslo with Total still last, and clears the
            // value sort flag on Oslo.
            this.grid.RowsHierarchy.SortByLabel(true);
            this.Redraw();
            Assert.Equal(new[] { "9|5|14", "14|100|114", "23|105|128" }, this.Shown());
            Assert.False(oslo.IsSorted);

            // RemoveSort restores the bound order of both rows and columns.
            this.grid.RemoveSort();
            this.Redraw();
            Assert.Equal(new[] { "14|100|114", "9|5|14", "23|105|128" }, this.Shown());
        }

        [Fact]
        public void Filters_hide_the_rows_and_columns_whose_cells_fail()
        {
            this.Start();
            this.Bind(Sales());
            HierarchyItem name = this.grid.ColumnsHierarchy.Items[0];
            FilterGroup<string> initials = new FilterGroup<string>();
            // The group starts with 'starts with A' and ORs in 'ends with n'. Ann passes both, Dan
            // passes the second, and Bob and Cid fail both.
            initials.AddFilter(new StringFilter { ComparisonOperator = StringFilterComparisonOperator.STARTS_WITH, Value = "A" }, FilterOperator.AND);
            initials.AddFilter(new StringFilter { ComparisonOperator = StringFilterComparisonOperator.ENDS_WITH, Value = "n" }, FilterOperator.OR);
            this.grid.RowsHierarchy.Filters.Add(new HierarchyItemFilter { Item = name, Filter = initials });
            this.Redraw();
            Assert.Equal(new[] { "Ann", "Dan" }, this.Names());

            FilterGroup<double?> big = new FilterGroup<double?>();
            big.AddFilter(new NumericFilter { ComparisonOperator = NumericComparisonOperator.GREATER_THAN, Value = 9 }, FilterOperator.AND);
            // A second filter in the same collection must hold as well. Amount > 9 keeps Ann's 10
            // and drops Dan's 5; Bob's 9 is not greater than 9.
            this.grid.RowsHierarchy.Filters.Add(new HierarchyItemFilter { Item = this.grid.ColumnsHierarchy.Items[3], Filter = big });
            this.Redraw();
            Assert.Equal(new[] { "Ann" }, this.Names());

            // Back on a pivot, a filter in the columns hierarchy tests each column by its cell in
            // the Oslo row.
            this.StartPivot();
            FilterGroup<double?> osloOver50 = new FilterGroup<double?>();
            osloOver50.AddFilter(new NumericFilter { ComparisonOperator = NumericComparisonOperator.GREATER_THAN, Value = 50 }, FilterOperator.AND);
            this.grid.ColumnsHierarchy.Filters.Add(new HierarchyItemFilter { Item = this.grid.RowsHierarchy.Items[0], Filter = osloOver50 });
            this.Redraw();
            // Q1 drops because Oslo has 14 there, while Q2 (100) and Total (114) pass. Total is
            // then summed over Q2 alone, so each row shows its Q2 value twice.
            Assert.Equal(new[] { "100|100", "5|5", "105|105" }, this.Shown());
        }

        [Fact]
        public void DateTime_filters_and_bound_field_filters_drop_what_fails()
        {
            this.Start();
            DateTime day = new DateTime(2020, 5, 1);
            FilterGroup<DateTime?> may = new FilterGroup<DateTime?>();
            may.AddFilter(new DateTimeFilter { ComparisonOperator = DateTimeComparisonOperator.GREATER_THAN_OR_EQUAL, Value = day }, FilterOperator.AND);
            // The two conditions are ANDed: from day up to, but not including, one month later.
            may.AddFilter(new DateTimeFilter { ComparisonOperator = DateTimeComparisonOperator.LESS_THAN, Value = day.AddMonths(1) }, FilterOperator.AND);
            this.Bind(new List<DateTime> { day.AddDays(-1), day, day.AddDays(30), day.AddDays(31) });
            this.grid.RowsHierarchy.Filters.Add(new HierarchyItemFilter { Item = this.grid.ColumnsHierarchy.Items[0], Filter = may });
            this.Redraw();
            // Only day and day + 30 fall inside the window. Cells show DateTime.ToString in the
            // current culture.
            Assert.Equal(new[] { day.ToString(), day.AddDays(30).ToString() }, this.Shown());

            this.Start();
            BoundFieldFilter rome = new BoundFieldFilter { DataField = "City" };
            // Contains 'Ro' matches Rome and not Oslo.
            rome.Filters.Add(new StringFilter { ComparisonOperator = StringFilterComparisonOperator.CONTAINS, Value = "Ro" });
            // A bound field filter set before binding drops records at bind time. The kept rows
            // are numbered 1 and 2 over Bob and Dan, not by their source positions.
            this.grid.BoundFieldFilters.Add(rome);
            this.Bind(Sales());
            Assert.Equal(new[] { "1", "2" }, Texts(this.grid.RowsHierarchy.Items));
            Assert.Equal(new[] { "Bob", "Dan" }, this.Names());
        }

        [Fact]
        public void Filters_added_or_removed_after_binding_reach_the_value_rows_of_a_pivot()
        {
            this.Start();
            this.grid.PivotValuesOnRows = true;
            this.grid.BoundPivotColumns.Add(new BoundField("City", "City"));
            this.grid.BoundPivotValues.Add(new BoundValueField("Min", "Amount", PivotFieldFunction.Min));
            this.grid.BoundPivotValues.Add(new BoundValueField("Max", "Amount", PivotFieldFunction.Max));
            this.Bind(Sales());
            // Min row: Oslo 10, Rome 5. Max row: Oslo 100, Rome 9.
            Assert.Equal(new[] { "10|5", "100|9" }, this.Shown());

            FilterGroup<double?> osloOver50 = new FilterGroup<double?>();
            osloOver50.AddFilter(new NumericFilter { ComparisonOperator = NumericComparisonOperator.GREATER_THAN, Value = 50 }, FilterOperator.AND);
            // Filtering rows by the Oslo column keeps only a value row whose Oslo cell exceeds 50.
            // Min (10) is hidden and Max (100) is kept.
            HierarchyItemFilter filter = new HierarchyItemFilter { Item = this.grid.ColumnsHierarchy.Items[0], Filter = osloOver50 };
            this.grid.RowsHierarchy.Filters.Add(filter);
            this.Redraw();
            Assert.Equal(new[] { "100|9" }, this.Shown());

            // Removing the same filter object and redrawing brings the Min row back.
            this.grid.RowsHierarchy.Filters.Remove(filter);
            this.Redraw();
            Assert.Equal(new[] { "10|5", "100|9" }, this.Shown());
        }

        [Fact]
        public void Filter_dialog_applies_the_chosen_condition_on_OK_and_leaves_it_on_Cancel()
        {
            this.Start();
            this.Bind(Sales());
            HierarchyItem amount = this.grid.ColumnsHierarchy.Items[3];
            // AllowFiltering is set and the grid is redrawn before the header's filter toggle is
            // clicked.
            amount.AllowFiltering = true;
            this.Redraw();
            Window dialog = (Window)this.grid.FindName("filteringWindow");
            ComboBox condition = (ComboBox)this.grid.FindName("comboBoxFilters1");
            TextBox value = (TextBox)this.grid.FindName("textBoxValue1");

            // The filter toggle is the header's last ToggleButton.
            this.Click(this.Elements<ToggleButton>(this.Header(amount)).Last());
            Assert.Equal(Visibility.Visible, dialog.Visibility);
            // For a numeric column, condition index 5 is Greater Than; with 9 it keeps Ann's 10
            // and Cid's 100.
            Assert.Equal("Greater Than", condition.Items[5]);
            condition.SelectedIndex = 5;
            value.Text = "9";
            this.Click((Button)this.grid.FindName("btnFilterWindowOk"));
            Assert.Equal(Visibility.Collapsed, dialog.Visibility);
            Assert.Equal(new[] { "Ann", "Cid" }, this.Names());

            this.Click(this.Elements<ToggleButton>(this.Header(amount)).Last());
            // Reopening the dialog shows the condition and value that were applied.
            Assert.Equal(5, condition.SelectedIndex);
            Assert.Equal("9", value.Text);
            // Cancel discards the changed condition, and the Greater Than 9 filter still holds.
            condition.SelectedIndex = 1;
            this.Click((Button)this.grid.FindName("btnFilterWindowCancel"));
            Assert.Equal(Visibility.Collapsed, dialog.Visibility);
            Assert.Equal(new[] { "Ann", "Cid" }, this.Names());
        }

        [Fact]
        public void Filter_dialog_shows_a_numeric_filters_value_in_full_and_OK_keeps_it()
        {
            this.Start();
            this.Bind(Sales());
            HierarchyItem amount = this.grid.ColumnsHierarchy.Items[3];
            amount.AllowFiltering = true;
            this.Redraw();
            ComboBox condition = (ComboBox)this.grid.FindName("comboBoxFilters1");
            TextBox value = (TextBox)this.grid.FindName("textBoxValue1");
            Button ok = (Button)this.grid.FindName("btnFilterWindowOk");

            // Greater Than 0 keeps every row, Less Than 9.001 keeps Bob's 9 and Dan's 5.
            foreach (var set in new[] { new { Index = 5, Number = 0.0, Names = new[] { "Ann", "Bob", "Cid", "Dan" } },
                new { Index = 3, Number = 9.001, Names = new[] { "Bob", "Dan" } } })
            {
                this.Click(this.Elements<ToggleButton>(this.Header(amount)).Last());
                condition.SelectedIndex = set.Index;
                // The value is typed with the current culture's ToString. Reopening must show the
                // same text, so 9.001 comes back unrounded.
                value.Text = set.Number.ToString();
                this.Click(ok);
                Assert.Equal(set.Names, this.Names());

                this.Click(this.Elements<ToggleButton>(this.Header(amount)).Last());
                Assert.Equal(set.Number.ToString(), value.Text);
                // OK on the unchanged dialog reapplies the same filter and gives the same rows.
                this.Click(ok);
                Assert.Equal(set.Names, this.Names());
            }
        }

        [Fact]
        public void Filter_dialog_offers_the_conditions_and_inputs_of_the_cells_type()
        {
            this.Start();
            this.Bind(Sales());
            HierarchyItem name = this.grid.ColumnsHierarchy.Items[0];
            HierarchyItem amount = this.grid.ColumnsHierarchy.Items[3];
            name.AllowFiltering = amount.AllowFiltering = true;
            this.Redraw();
            ComboBox condition = (ComboBox)this.grid.FindName("comboBoxFilters1");
            TextBox value = (TextBox)this.grid.FindName("textBoxValue1");
            Button ok = (Button)this.grid.FindName("btnFilterWindowOk");

            this.Click(this.Elements<ToggleButton>(this.Header(name)).Last());
            // For a text column index 5 is Contains. The match is case-sensitive here, since only
            // Dan has a lower-case a.
            Assert.Equal("Contains", condition.Items[5]);
            condition.SelectedIndex = 5;
            value.Text = "a";
            this.Click(ok);
            Assert.Equal(new[] { "Dan" }, this.Names());

            // A numeric dialog in between, then the text filter is shown again as it was set.
            this.Click(this.Elements<ToggleButton>(this.Header(amount)).Last());
            this.Click((Button)this.grid.FindName("btnFilterWindowCancel"));
            this.Click(this.Elements<ToggleButton>(this.Header(name)).Last());
            Assert.Equal(5, condition.SelectedIndex);
            Assert.Equal("a", value.Text);
            condition.SelectedIndex = 3;
            Assert.Equal(Visibility.Collapsed, value.Visibility);
            condition.SelectedIndex = 0;
            // With condition 0 and OK, all four rows are shown again.
            this.Click(ok);
            Assert.Equal(4, this.Names().Count);

            DateTime day = new DateTime(2020, 5, 1);
            // Rebinding to dates gives a DateTime column. Its dialog opens with Greater Than or
            // Equal and the smallest value, day, in the date editor, with the text box hidden.
            this.Bind(new List<DateTime> { day.AddDays(3), day, day.AddDays(9) });
            HierarchyItem days = this.grid.ColumnsHierarchy.Items[0];
            days.AllowFiltering = true;
            this.Redraw();
            this.Click(this.Elements<ToggleButton>(this.Header(days)).Last());
            DateTimeEditor from = (DateTimeEditor)this.grid.FindName("dateTimeEditorValue1");
            Assert.Equal("Greater Than or Equal", condition.SelectedItem);
            Assert.Equal(day, from.Value);
            Assert.Equal(Visibility.Visible, from.Visibility);
            Assert.Equal(Visibility.Collapsed, value.Visibility);
            // Moving the bound to day + 1 drops day itself; day + 3 and day + 9 stay, in source
            // order.
            from.Value = day.AddDays(1);
            this.Click(ok);
            Assert.Equal(new[] { day.AddDays(3).ToString(), day.AddDays(9).ToString() }, this.Shown());
        }

        [Fact]
        public void Right_click_on_a_header_in_an_MSIE_page_opens_the_menu_whose_entries_sort_and_filter()
        {
            this.Start(Msie);
            this.Bind(Sales());
            HierarchyItem amount = this.grid.ColumnsHierarchy.Items[3];
            amount.AllowFiltering = true;
            this.Redraw();

            this.RightClick(this.Header(amount));
            // Under the MSIE agent, a right click at the header's center opens the grid's menu.
            Assert.True(this.Menu().IsOpened);
            // The separator is not a MenuItem and shows by its ToString as '-'.
            Assert.Equal(new[] { "Sort Smallest to Largest", "Sort Largest to Smallest", "Remove Sort", "-", "Filter", "Clear Filter" },
                this.Menu().Items.Cast<object>().Select(i => i is MenuItem ? ((MenuItem)i).Text : i.ToString()));
            // Remove Sort is disabled while nothing is sorted.
            Assert.False(this.Entry("Remove Sort").IsEnabled);
            this.Click(this.Entry("Sort Largest to Smallest"));
            Assert.Equal(new[] { "Cid", "Ann", "Bob", "Dan" }, this.Names());

            this.RightClick(this.Header(amount));
            this.Click(this.Entry("Remove Sort"));
            Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dan" }, this.Names());

            this.RightClick(this.Header(amount));
            // The Filter entry opens the same dialog. Index 3 with 10 keeps amounts below 10,
            // which are Bob's 9 and Dan's 5.
            this.Click(this.Entry("Filter"));
            ((ComboBox)this.grid.FindName("comboBoxFilters1")).SelectedIndex = 3;
            ((TextBox)this.grid.FindName("textBoxValue1")).Text = "10";
            this.Click((Button)this.grid.FindName("btnFilterWindowOk"));
            Assert.Equal(new[] { "Bob", "Dan" }, this.Names());

            this.RightClick(this.Header(amount));
            // Clear Filter is enabled once the column has a filter, and clearing brings all four
            // rows back.
            Assert.True(this.Entry("Clear Filter").IsEnabled);
            this.Click(this.Entry("Clear Filter"));
            Assert.Equal(4, this.Names().Count);
        }

        [Fact]
        public void Header_menu_needs_an_MSIE_page_and_shows_only_the_allowed_entries()
        {
            // With a Firefox user agent, the right click opens no menu.
            this.Start("Mozilla/5.0 (X11; Linux x86_64) Firefox/120.0");
            this.Bind(Sales());
            this.RightClick(this.Header(this.grid.ColumnsHierarchy.Items[0]));
            Assert.False(this.Menu().IsOpened);

            this.Start(Msie);
            // With context-menu sorting off and filtering not allowed on the column, no entry is
            // left and the menu stays closed.
            this.grid.AllowContextMenuSorting = false;
            this.Bind(Sales());
            this.RightClick(this.Header(this.grid.ColumnsHierarchy.Items[0]));
            Assert.False(this.Menu().IsOpened);
            // Allowing filtering brings back just the two filter entries among the MenuItems.
            this.grid.ColumnsHierarchy.Items[0].AllowFiltering = true;
            this.RightClick(this.Header(this.grid.ColumnsHierarchy.Items[0]));
            Assert.Equal(new[] { "Filter", "Clear Filter" }, this.Menu().Items.OfType<MenuItem>().Select(m => m.Text));
        }

        [Fact]
        public void An_empty_or_null_source_clears_the_shown_headers_and_cells()
        {
            this.Start();
            // Runs once with an empty list and once with null, each right after a normal bind.
            foreach (IEnumerable empty in new IEnumerable[] { new List<Sale>(), null })
            {
                this.Bind(Sales());
                // The cells' parent canvas is captured while cells exist, so it can still be
                // checked after the empty bind.
                Canvas cells = (Canvas)VisualTreeHelper.GetParent(this.Elements<GridCellElement>(this.grid).Last());
                this.Bind(empty);
                // No header element may still point at an item, and the cell canvas width must
                // drop to zero.
                Assert.DoesNotContain(this.Elements<HierarchyItemElement>(this.grid), e => e.Tag != null);
                Assert.Equal(0, cells.Width);
            }
        }
    }
}
