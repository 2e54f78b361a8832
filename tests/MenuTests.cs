/*
 * Exercises Menu, ContextMenu and MenuItem the way a user would, through a StandInHost built over
 * one shared white root canvas. Each test adds a single menu to the root and starts the host. It
 * then hovers, clicks, drags, presses keys or advances time at points worked out from the
 * elements' positions in the root. Record subscribes to the five popup and click events of the
 * menu and appends one line per event to a shared list, so tests can assert the exact order of
 * opening, opened, closing, closed and clicked. The helpers reach item containers by index and
 * named template parts by walking the visual tree, stepping into each Popup's child. xUnit creates
 * a new instance for each test, so root, events and host always start fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using RalleLio.Silverlight.Controls;
using Xunit;

namespace RalleLio.Silverlight.Controls.Tests
{
    /// <summary>
    /// Menus (part 002): menu bars, drop-downs and context menus driven through the host.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// A Silverlight canvas with no background takes no hits; the brush lets a click on empty
        /// space, such as 500,300 in the click-elsewhere test, land on the root.
        /// </summary>
        private readonly Canvas root = new Canvas { Background = new SolidColorBrush(Colors.White) };
        /// <summary>
        /// Holds one line per recorded event, in the order the events were raised, such as "Opening
        /// File" or "Clicked Two".
        /// </summary>
        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Assigned by Start and null before it, so Hover, Click and the other host calls need
        /// Start first.
        /// </summary>
        private StandInHost host;

        #region Helpers

        // A menu bar at the top left of a 600 x 400 root: File (Open, Recent > One, Two, Exit), Edit (Undo).
        private Menu StartMenuBar(out MenuItem file, out MenuItem recent, out MenuItem edit)
        {
            Menu menu = new Menu();
            file = new MenuItem("File");
            file.Items.Add(new MenuItem("Open"));
            recent = new MenuItem("Recent");
            recent.Items.Add(new MenuItem("One"));
            recent.Items.Add(new MenuItem("Two"));
            file.Items.Add(recent);
            file.Items.Add(new MenuItem("Exit"));
            edit = new MenuItem("Edit");
            edit.Items.Add(new MenuItem("Undo"));
            menu.Items.Add(file);
            menu.Items.Add(edit);
            // Start comes before Record, and both run before any input, so no event from the
            // test's own actions is missed.
            this.Start(menu, 600, 400);
            this.Record(menu);
            return menu;
        }

        private ContextMenu StartContextMenu(out MenuItem copy, out MenuItem more)
        {
            ContextMenu menu = new ContextMenu();
            copy = new MenuItem("Copy");
            more = new MenuItem("More");
            more.Items.Add(new MenuItem("Paste"));
            menu.Items.Add(copy);
            // A plain "-" string becomes a separator container, which the dash test reads at index
            // 1.
            menu.Items.Add("-");
            menu.Items.Add(more);
            this.Start(menu, 600, 400);
            this.Record(menu);
            return menu;
        }

        private void Start(UIElement element, double width, double height)
        {
            // The element goes into the root before the host is built, so the host lays it out
            // with the rest of the root; a second Start would add to the same root and replace the
            // host.
            this.root.Children.Add(element);
            this.host = new StandInHost(this.root, width, height);
        }

        private void Record(Menu menu)
        {
            // e.Item is null when the event concerns the menu itself, as when a context menu opens
            // or closes; Text turns that into "menu".
            menu.PopupOpening += (s, e) => this.events.Add("Opening " + Text(e.Item));
            menu.PopupOpened += (s, e) => this.events.Add("Opened " + Text(e.Item));
            menu.PopupClosing += (s, e) => this.events.Add("Closing " + Text(e.Item));
            menu.PopupClosed += (s, e) => this.events.Add("Closed " + Text(e.Item));
            menu.ItemClicked += (s, e) => this.events.Add("Clicked " + Text(e.Item));
        }

        private static string Text(MenuItem item)
        {
            return item == null ? "menu" : item.Text;
        }

        private Point TopLeft(UIElement element)
        {
            // Maps the element's origin into root coordinates, which are the coordinates the tests
            // pass to the host's mouse calls.
            return element.TransformToVisual(this.root).Transform(new Point(0, 0));
        }

        private Point Middle(FrameworkElement element)
        {
            Point p = this.TopLeft(element);
            // For example, an element at 10,20 that is 40 wide and 20 high gives 30,30.
            return new Point(p.X + element.ActualWidth / 2, p.Y + element.ActualHeight / 2);
        }

        private void Hover(FrameworkElement element)
        {
            Point p = this.Middle(element);
            this.host.MouseMove(p.X, p.Y);
        }

        private void Click(FrameworkElement element)
        {
            Point p = this.Middle(element);
            this.host.Click(p.X, p.Y);
        }

        private static MenuItem Child(MenuItem item, int index)
        {
            // ContainerFromIndex returns null until the parent's items have been generated, which
            // is why the tests open the parent first; for a string item the container is the
            // MenuItem generated around it.
            return (MenuItem)item.ItemContainerGenerator.ContainerFromIndex(index);
        }

        private static T Find<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            // The search is depth first: it checks each child's type and name and then searches
            // inside that child, so the first match in that order wins.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T element = child as T;
                if (element != null && element.Name == name)
                    return element;
                Popup popup = child as Popup;
                // For a Popup, the search continues in Popup.Child, because the popup's content is
                // not among its own visual children.
                T found = Find<T>(popup != null && popup.Child != null ? popup.Child : child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static string HeaderText(MenuItem item)
        {
            // Assumes the header is a Grid with exactly one TextBlock; Single throws when there
            // are none or several.
            return ((Grid)item.Header).Children.OfType<TextBlock>().Single().Text;
        }

        #endregion

        #region Job 1: build a menu

        [Fact]
        public void BuildMenu_ItemsFromTextImageAndDataShowTheirHeaders()
        {
            // An empty BitmapImage is enough, because the test compares Source by reference.
            ImageSource image = new BitmapImage();
            Menu menu = new Menu();
            MenuItem file = new MenuItem("File");
            file.Items.Add(new MenuItem(image, "Open"));
            file.Items.Add(new MenuItem { IsSeparator = true });
            file.Items.Add("Close");
            menu.Items.Add(file);
            menu.Items.Add("Help");
            this.Start(menu, 600, 400);
            // Hovering opens File's drop-down, which creates the containers that Child reads
            // below.
            this.Hover(file);

            // A top-level item shows its text alone, a drop-down item an image column and the text.
            Assert.Single(((Grid)file.Header).Children);
            Assert.Equal("File", HeaderText(file));
            Grid open = (Grid)Child(file, 0).Header;
            Assert.Same(image, open.Children.OfType<Image>().Single().Source);
            Assert.Equal("Open", HeaderText(Child(file, 0)));
            Assert.Equal(27, open.ColumnDefinitions[0].Width.Value);
            // A separator has no header and shows its line; a data item gets a MenuItem showing it.
            Assert.Null(Child(file, 1).Header);
            Assert.Equal(1, Find<Rectangle>(Child(file, 1), "SeparatorBackground").Opacity);
            // Help was added as a string, so its container is a generated MenuItem whose Header is
            // the string itself rather than a Grid.
            MenuItem help = (MenuItem)menu.ItemContainerGenerator.ContainerFromIndex(1);
            Assert.Equal("Help", help.Header);
            Assert.True(help.IsRootItem);
            Assert.Equal("Close", Child(file, 2).Header);
            Assert.Same(file, Child(file, 2).ParentItem);
            Assert.Equal(1, Child(file, 0).Level);
        }

        [Fact]
        public void BuildMenu_TextAndImageSetLaterUpdateTheDefaultHeader()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            // Hovering first builds the headers, so the asserts show that later changes to Text
            // and ImageSource rewrite headers that already exist.
            this.Hover(file);
            ImageSource image = new BitmapImage();

            file.Text = "Datei";
            recent.Text = "Zuletzt";
            recent.ImageSource = image;

            Assert.Equal("Datei", HeaderText(file));
            Assert.Equal("Zuletzt", HeaderText(recent));
            Assert.Same(image, ((Grid)recent.Header).Children.OfType<Image>().Single().Source);
        }

        #endregion

        #region Job 2: context menu

        [Fact]
        public void ContextMenu_OpensAtThePointAndClosesOnEscape()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);

            menu.Open(new Point(50, 40));

            Assert.True(menu.IsOpened);
            Assert.Equal(50, menu.Popup.HorizontalOffset);
            Assert.Equal(40, menu.Popup.VerticalOffset);
            // The first item sits one unit right of and below the popup offsets, so 50,40 puts
            // Copy at 51,41.
            Assert.Equal(new Point(51, 41), this.TopLeft(copy));
            // Escape goes through the host; the event list then covers the menu's full open and
            // close cycle, with no item involved.
            this.host.KeyPress(Key.Escape);
            Assert.False(menu.IsOpened);
            Assert.Equal(new[] { "Opening menu", "Opened menu", "Closing menu", "Closed menu" }, this.events);
        }

        [Fact]
        public void ContextMenu_HandlersCancelOpeningAndClosing()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            // One handler serves both events: setting Cancel in the args stops the opening or the
            // closing.
            MenuCancelEventHandler cancel = (s, e) => e.Cancel = true;

            menu.PopupOpening += cancel;
            menu.Open(new Point(50, 40));
            Assert.False(menu.IsOpened);
            // The handler is removed first, otherwise the second Open would be cancelled too.
            menu.PopupOpening -= cancel;
            menu.Open(new Point(50, 40));
            menu.PopupClosing += cancel;
            // With closing cancelled, Close leaves the menu open and Closed is never raised.
            menu.Close();
            Assert.True(menu.IsOpened);
            Assert.DoesNotContain("Closed menu", this.events);
        }

        [Fact]
        public void ContextMenu_OverflowIsMovedBackInsideTheParent()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);

            // From 590,390 there is less room than the menu's size, so both offsets are pulled
            // back until the menu's right and bottom edges meet the root's edges; for example, a
            // 100 by 60 menu ends at 500,340.
            menu.Open(new Point(590, 390));

            Size size = menu.Popup.Child.DesiredSize;
            Assert.Equal(600 - size.Width, menu.Popup.HorizontalOffset);
            Assert.Equal(400 - size.Height, menu.Popup.VerticalOffset);
        }

        [Fact]
        public void ContextMenu_WithApplicationBoundariesShiftsUpByTheOverflowOnly()
        {
            ContextMenu menu = new ContextMenu();
            menu.Items.Add(new MenuItem("Copy"));
            Canvas.SetTop(menu, 390);
            this.Start(menu, 600, 400);

            // The menu itself sits at y 390 and Open gets true as its second argument. The
            // vertical offset is then negative by exactly how far 390 plus the menu height passes
            // 400. For example, a height of 30 gives -(390 + 30 - 400) = -20, while the x offset
            // of 10 stays as requested.
            menu.Open(new Point(10, 20), true);

            Assert.Equal(-(390 + menu.Popup.Child.DesiredSize.Height - 400), menu.Popup.VerticalOffset);
            Assert.Equal(10, menu.Popup.HorizontalOffset);
        }

        [Fact]
        public void ContextMenu_WithApplicationBoundariesARequestedPlaceNearTheEdgesStaysInside()
        {
            ContextMenu menu = new ContextMenu();
            menu.Items.Add(new MenuItem("Copy"));
            this.Start(menu, 600, 400);

            // Here the menu is at 0,0 and the point 500,380 would overflow on both axes, so the
            // offsets become 600 minus width and 400 minus height.
            menu.Open(new Point(500, 380), true);

            Size size = menu.Popup.Child.DesiredSize;
            Assert.Equal(400 - size.Height, menu.Popup.VerticalOffset);
            Assert.Equal(600 - size.Width, menu.Popup.HorizontalOffset);
        }

        [Fact]
        public void ContextMenu_TextSetLaterUpdatesATopLevelItemsHeader()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            menu.Open(new Point(50, 40));

            copy.Text = "Kopieren";

            Assert.Equal("Kopieren", HeaderText(copy));
        }

        [Fact]
        public void ContextMenu_ClosesOnAClickOnATopLevelItem()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            int clicks = 0;
            copy.Click += (s, e) => clicks++;
            menu.Open(new Point(50, 40));

            // The click presses and releases at the middle of Copy, a top-level item that has no
            // drop-down of its own.
            this.Click(copy);

            Assert.Equal(1, clicks);
            Assert.False(menu.IsOpened);
            Assert.Contains("Clicked Copy", this.events);
        }

        [Fact]
        public void ContextMenu_ClosesOnAClickElsewhereOnTheRootVisual()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            menu.Open(new Point(50, 40));

            // The point 500,300 is well clear of the menu opened at 50,40 and lands on the root's
            // background.
            this.host.Click(500, 300);

            Assert.False(menu.IsOpened);
            Assert.Equal("Closed menu", this.events.Last());
        }

        [Fact]
        public void ContextMenu_ClosesWhenItLosesFocus()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            // Placed at x 500, away from the menu at 50,40, so clicking it never lands on the
            // menu.
            Button button = new Button { Width = 40, Height = 20 };
            Canvas.SetLeft(button, 500);
            this.root.Children.Add(button);
            menu.Open(new Point(50, 40));
            // Opening a drop-down focuses the menu.
            this.Hover(more);
            Assert.Same(menu, this.host.FocusedElement);

            // The button handles its press, so only the focus change can close the menu.
            this.Click(button);

            Assert.False(menu.IsOpened);
        }

        [Fact]
        public void ContextMenu_DashItemIsASeparatorThatTakesNoClick()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            menu.Open(new Point(50, 40));
            // Index 1 is the container generated for the "-" string.
            MenuItem separator = (MenuItem)menu.ItemContainerGenerator.ContainerFromIndex(1);

            this.Click(separator);

            Assert.True(separator.IsSeparator);
            // Joining the events lets a single check cover any "Clicked ..." entry.
            Assert.DoesNotContain("Clicked", string.Join(",", this.events));
        }

        #endregion

        #region Job 3: submenus

        [Fact]
        public void Submenus_HoverOpensBelowATopLevelItemAndClosesOtherBranches()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);

            this.Hover(file);
            Assert.True(file.Popup.IsOpen);
            // A top-level drop-down opens right under its item: the vertical offset equals the
            // item's height, and because the bar is at the root's origin, its content's top left
            // is at 0 and the item height.
            Assert.Equal(file.ActualHeight, file.Popup.VerticalOffset);
            Assert.Equal(new Point(0, file.ActualHeight), this.TopLeft(file.Popup.Child));

            // The event order shows File closed completely before Edit begins to open.
            this.Hover(edit);
            Assert.False(file.Popup.IsOpen);
            Assert.True(edit.Popup.IsOpen);
            Assert.Equal(new[] { "Opening File", "Opened File", "Closing File", "Closed File", "Opening Edit", "Opened Edit" }, this.events);
        }

        [Fact]
        public void Submenus_NestedItemOpensToTheRightAndSiblingCloses()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            this.Hover(file);

            this.Hover(recent);
            Assert.True(recent.Popup.IsOpen);
            // A nested drop-down is offset by its item's width, so its left edge meets the item's
            // right edge.
            Assert.Equal(recent.ActualWidth, recent.Popup.HorizontalOffset);
            Assert.Equal(this.TopLeft(recent).X + recent.ActualWidth, this.TopLeft(recent.Popup.Child).X);

            // Hovering the sibling Open closes Recent's branch but keeps File's drop-down, their
            // common parent, open.
            this.Hover(Child(file, 0));
            Assert.False(recent.Popup.IsOpen);
            Assert.True(file.Popup.IsOpen);
        }

        [Fact]
        public void Submenus_ContextMenuItemOpensToTheRight()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            menu.Open(new Point(50, 40));

            this.Hover(more);

            Assert.True(more.Popup.IsOpen);
            Assert.Equal(this.TopLeft(more).X + more.ActualWidth, this.TopLeft(more.Popup.Child).X);
            Assert.Equal(this.TopLeft(more).Y, this.TopLeft(more.Popup.Child).Y);
        }

        [Fact]
        public void Submenus_ClickToOpenOpensOnTheFirstClickThenHoverFollows()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            menu.EnableClickToOpen = true;

            // With click-to-open, hover alone opens nothing; once a click has opened one
            // drop-down, hovering another top-level item switches to it.
            this.Hover(file);
            Assert.False(file.Popup.IsOpen);
            this.Click(file);
            Assert.True(file.Popup.IsOpen);
            this.Hover(edit);
            Assert.True(edit.Popup.IsOpen);
            Assert.False(file.Popup.IsOpen);

            // A second click closes it, and hovering no longer opens.
            this.Click(edit);
            Assert.False(edit.Popup.IsOpen);
            this.Hover(file);
            Assert.False(file.Popup.IsOpen);
        }

        [Fact]
        public void Submenus_FadeRunsTheOpacityToItsEndOnTheClock()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            menu.AnimationType = AnimationType.Fade;

            this.Hover(file);
            // The fade starts from opacity 0 when the popup opens.
            Assert.Equal(0, file.Popup.Child.Opacity);
            // Nested drop-downs wait until the fade has ended.
            this.Hover(recent);
            Assert.False(recent.Popup.IsOpen);
            // Advancing the host's clock by a second runs the fade to its end.
            this.host.Advance(TimeSpan.FromSeconds(1));
            Assert.Equal(1, file.Popup.Child.Opacity);

            // Moving to Edit raises Closed File at once, yet the popup stays open while the
            // fade-out runs, and afterwards its opacity is back at 0.
            this.Hover(edit);
            Assert.True(file.Popup.IsOpen);
            Assert.Contains("Closed File", this.events);
            this.host.Advance(TimeSpan.FromSeconds(1));
            Assert.False(file.Popup.IsOpen);
            Assert.Equal(0, file.Popup.Child.Opacity);
        }

        [Fact]
        public void Submenus_RevealGrowsTheDropDownOnTheClock()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            menu.AnimationType = AnimationType.Reveal;

            this.Hover(file);
            Border border = (Border)file.Popup.Child;
            // DesiredSize is the full height the border wants, while Height is what the reveal
            // sets as it grows; after 100 ms it is half, for example 80 of 160.
            double height = border.DesiredSize.Height;
            this.host.Advance(TimeSpan.FromMilliseconds(100));
            Assert.Equal(height / 2, border.Height);
            // Nested items take no hover until the drop-down is revealed.
            this.Hover(recent);
            Assert.False(recent.Popup.IsOpen);
            this.host.Advance(TimeSpan.FromSeconds(1));
            Assert.Equal(height, border.Height);

            // A nested drop-down grows in width.
            this.Hover(Child(file, 0));
            this.Hover(recent);
            this.host.Advance(TimeSpan.FromMilliseconds(100));
            // At 100 ms the width of 76 is half the final 152, matching the half-way height above.
            Assert.Equal(76, ((Border)recent.Popup.Child).Width);
            this.host.Advance(TimeSpan.FromSeconds(1));
            Assert.Equal(152, ((Border)recent.Popup.Child).Width);

            this.Hover(edit);
            Assert.True(file.Popup.IsOpen);
            this.host.Advance(TimeSpan.FromSeconds(1));
            Assert.False(file.Popup.IsOpen);
            // After the closing run, the border's Height is NaN again, so the border sizes itself.
            Assert.True(double.IsNaN(border.Height));
        }

        [Fact]
        public void Submenus_OpeningCanBeCancelled()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            // Only File's opening is cancelled, because e.Item is compared to it by reference;
            // Edit still opens.
            menu.PopupOpening += (s, e) => e.Cancel = e.Item == file;

            this.Hover(file);
            Assert.False(file.Popup.IsOpen);
            this.Hover(edit);
            Assert.True(edit.Popup.IsOpen);
        }

        #endregion

        #region Job 4: click

        [Fact]
        public void Click_PressAndReleaseOnAnItemClicksAndClosesTheDropDowns()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            this.Hover(file);
            this.Hover(recent);
            // Two is Recent's second item, and it has a container only because Recent's drop-down
            // is open.
            MenuItem two = Child(recent, 1);
            int clicks = 0;
            two.Click += (s, e) => clicks++;

            this.Click(two);

            Assert.Equal(1, clicks);
            Assert.Equal("Clicked Two", this.events.Last());
            // A default click closes the whole open branch, not just the drop-down that holds the
            // item.
            Assert.False(file.Popup.IsOpen);
            Assert.False(recent.Popup.IsOpen);
        }

        [Fact]
        public void Click_AnItemOfAContextSubmenuClicksAndClosesTheContextMenu()
        {
            MenuItem copy, more;
            ContextMenu menu = this.StartContextMenu(out copy, out more);
            menu.Open(new Point(50, 40));
            this.Hover(more);

            this.Click(Child(more, 0));

            // Paste is the first item of More's drop-down, which lies inside the open context
            // menu.
            Assert.Equal("Clicked Paste", this.events.Last());
            Assert.False(more.Popup.IsOpen);
            Assert.False(menu.IsOpened);
        }

        [Fact]
        public void Click_ReleaseAfterAPressElsewhereIsNoClick()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            this.Hover(file);
            MenuItem open = Child(file, 0);
            // The press lands on Exit (index 2) and the release on Open, so neither item gets both
            // a press and a release.
            Point from = this.Middle(Child(file, 2));
            Point to = this.Middle(open);

            this.host.Drag(from.X, from.Y, to.X, to.Y);

            Assert.DoesNotContain("Clicked Open", this.events);
        }

        [Fact]
        public void Click_WithoutCloseOnClickTheDropDownStaysOpen()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            this.Hover(file);
            MenuItem open = Child(file, 0);
            // Disabled for Open only; the click is still recorded but leaves the drop-down in
            // place.
            open.CloseOnClick = false;

            this.Click(open);

            Assert.Equal("Clicked Open", this.events.Last());
            Assert.True(file.Popup.IsOpen);
        }

        [Fact]
        public void Click_PerformClickClosesByItsArgument()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            this.Hover(file);
            MenuItem open = Child(file, 0);

            // The argument alone decides whether the drop-downs close, and both calls raise
            // ItemClicked, so the list gets two entries.
            open.PerformClick(false);
            Assert.True(file.Popup.IsOpen);
            open.PerformClick(true);
            Assert.False(file.Popup.IsOpen);
            Assert.Equal(2, this.events.Count(e => e == "Clicked Open"));
        }

        #endregion

        #region Job 5: check marks

        [Fact]
        public void CheckMarks_ClickTogglesIsCheckedAndTheCheckIcon()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            this.Hover(file);
            MenuItem open = Child(file, 0);
            // The check state has to be allowed first; the icon is found by its template name.
            open.AllowCheckState = true;
            Path icon = Find<Path>(open, "CheckIcon");
            Assert.Equal(Visibility.Collapsed, icon.Visibility);

            this.Click(open);
            Assert.True(open.IsChecked);
            Assert.Equal(Visibility.Visible, icon.Visibility);
            // Unlike a plain click, which closes the drop-downs, a click that toggles the check
            // leaves File open.
            Assert.True(file.Popup.IsOpen);

            this.Click(open);
            Assert.False(open.IsChecked);
            Assert.Equal(Visibility.Collapsed, icon.Visibility);
        }

        #endregion

        #region Job 6: boundaries

        [Fact]
        public void Boundaries_NestedDropDownFlipsLeftAndMovesUpInsideTheRoot()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            Canvas.SetLeft(menu, 500);
            Canvas.SetTop(menu, 320);
            // Update lays the root out again, so the hover uses the menu's new position.
            this.host.Update();
            this.Hover(file);
            // The top-level drop-down would leave the bottom, so it opens above its item.
            Assert.Equal(-file.Popup.Child.DesiredSize.Height, file.Popup.VerticalOffset);

            // Recent's drop-down would pass x 600, so it opens to the left, its right edge at
            // Recent's left edge, and it is moved up until its bottom is at most 400.
            this.Hover(recent);

            Point p = this.TopLeft(recent.Popup.Child);
            Assert.Equal(this.TopLeft(recent).X - recent.Popup.Child.DesiredSize.Width, p.X);
            Assert.True(p.Y + recent.Popup.Child.DesiredSize.Height <= 400);
        }

        [Fact]
        public void Boundaries_TopLevelDropDownIsRightAlignedAtTheRightEdge()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            Canvas.SetLeft(menu, 550);
            this.host.Update();

            this.Hover(file);

            // At x 550 the drop-down would pass 600, so its right edge lines up with File's: the
            // offset is File's width minus the drop-down width, for example 40 - 120 = -80.
            Assert.Equal(file.DesiredSize.Width - file.Popup.Child.DesiredSize.Width, file.Popup.HorizontalOffset);
        }

        [Fact]
        public void Boundaries_ALocationHandlerDecidesThePlace()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            menu.PopupLocationChanging += (s, e) =>
            {
                // Setting Handled with a Location makes the popup take that point, 7 and 9, as its
                // offsets.
                e.Handled = true;
                e.Location = new Point(7, 9);
            };

            this.Hover(file);

            Assert.Equal(7, file.Popup.HorizontalOffset);
            Assert.Equal(9, file.Popup.VerticalOffset);
        }

        [Fact]
        public void Boundaries_WithoutDetectionTheDropDownMayLeaveTheRoot()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            Canvas.SetTop(menu, 380);
            // Turned off on File only; at y 380 its drop-down then still opens below, with an
            // offset equal to File's height.
            file.UseBoundaryDetection = false;
            this.host.Update();

            this.Hover(file);

            Assert.Equal(file.ActualHeight, file.Popup.VerticalOffset);
        }

        #endregion

        #region Job 7: looks

        [Fact]
        public void Looks_StatesAndForeBrushesFollowMouseOverDisabledAndLevel()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            // BackgroundHighlight is hidden at opacity 0 and shown at 1 while the item is hovered.
            Rectangle highlight = file.BackgroundHighlight;
            Assert.Equal(0, highlight.Opacity);
            // Top-level items use the Root brushes and drop-down items the plain ones.
            Assert.Same(file.RootNormalForeBrush, file.Foreground);

            this.Hover(file);
            Assert.Equal(1, highlight.Opacity);
            Assert.Same(file.RootHighlightForeBrush, file.Foreground);
            MenuItem open = Child(file, 0);
            Assert.Same(open.NormalForeBrush, open.Foreground);
            this.Hover(open);
            Assert.Same(open.HighlightForeBrush, open.Foreground);
            Assert.Equal(1, open.BackgroundHighlight.Opacity);

            this.Hover(Child(file, 2));
            Assert.Equal(0, open.BackgroundHighlight.Opacity);
            Assert.Same(open.NormalForeBrush, open.Foreground);
            // The disabled brush is checked after a further hover, once Open has been disabled.
            open.IsEnabled = false;
            this.Hover(recent);
            Assert.Same(open.DisabledForeBrush, open.Foreground);
        }

        [Fact]
        public void Looks_DropDownWidthSetsTheDropDownWidth()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            file.DropDownWidth = 220;

            this.Hover(file);

            // The drop-down content measures 2 more than DropDownWidth, 222 for 220, while each
            // item is exactly 220 wide.
            Assert.Equal(222, file.Popup.Child.DesiredSize.Width);
            Assert.Equal(220, Child(file, 0).ActualWidth);
        }

        #endregion

        #region Scrolling

        [Fact]
        public void Scrolling_TheDropDownClosesOpenChildDropDowns()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            // A 60-high drop-down is given a ScrollablePanel whose bottom scroll bar the test can
            // click.
            file.DropDownHeight = 60;
            this.Hover(file);
            this.Hover(recent);
            Assert.True(recent.Popup.IsOpen);
            ScrollablePanel panel = Find<ScrollablePanel>(file.Popup.Child, "ScrollablePanel");

            // A click on the bottom scroll bar closes Recent's open child drop-down but not
            // File's.
            this.Click(panel.ElementBottomVerticalScrollBar);

            Assert.False(recent.Popup.IsOpen);
            Assert.True(file.Popup.IsOpen);
        }

        #endregion

        [Fact]
        public void Submenus_RevealEndsWithTheScrollBarsHiddenAndTheLastItemReachable()
        {
            MenuItem file, recent, edit;
            Menu menu = this.StartMenuBar(out file, out recent, out edit);
            menu.AnimationType = AnimationType.Reveal;
            this.Hover(file);
            // Half way the content is taller than the drop-down, so the scroll bars show.
            this.host.Advance(TimeSpan.FromMilliseconds(100));
            // The 100 ms step stops half way through the reveal; the full second ends it, after
            // which the scroll bar is collapsed and Exit, the last item, can be clicked.
            this.host.Advance(TimeSpan.FromSeconds(1));

            Assert.Equal(Visibility.Collapsed, Find<ScrollablePanel>(file.Popup.Child, "ScrollablePanel").ElementBottomVerticalScrollBar.Visibility);
            this.Click(Child(file, 2));
            Assert.Equal("Clicked Exit", this.events.Last());
        }

        [Fact]
        public void Submenus_HorizontalMenuStacksItsItemsAndOpensToTheRight()
        {
            Menu menu = new Menu { Orientation = Orientation.Horizontal };
            MenuItem file = new MenuItem("File");
            file.Items.Add(new MenuItem("Open"));
            menu.Items.Add(file);
            menu.Items.Add(new MenuItem("Edit"));
            this.Start(menu, 600, 400);

            this.Hover(file);

            // Here Edit sits under File at 0 and File's height, and File's drop-down opens at
            // File's width, to its right.
            Assert.Equal(new Point(0, file.ActualHeight), this.TopLeft((MenuItem)menu.Items[1]));
            Assert.Equal(new Point(file.ActualWidth, 0), this.TopLeft(file.Popup.Child));
        }

        [Fact]
        public void ContextMenu_ClosesOnAClickOnAStringItem()
        {
            ContextMenu menu = new ContextMenu();
            menu.Items.Add("Copy");
            this.Start(menu, 600, 400);
            menu.Open(new Point(50, 40));

            // The string item's container is a generated MenuItem, and a click on it closes the
            // context menu like any item.
            this.Click((MenuItem)menu.ItemContainerGenerator.ContainerFromIndex(0));

            Assert.False(menu.IsOpened);
        }

        #region Disabled items

        [Fact]
        public void Disabled_AClickOnADisabledItemRaisesNothingAndKeepsTheDropDownOpen()
        {
            MenuItem file, recent, edit;
            this.StartMenuBar(out file, out recent, out edit);
            MenuItem redo = new MenuItem("Redo") { IsEnabled = false };
            edit.Items.Add(redo);
            int clicks = 0;
            redo.Click += (s, e) => clicks++;
            this.Hover(edit);
            // The events are cleared after the hover, so Opening Edit and Opened Edit don't count
            // and the click must add nothing.
            this.events.Clear();

            this.Click(redo);

            Assert.Equal(0, clicks);
            Assert.Empty(this.events);
            Assert.True(edit.Popup.IsOpen);
        }

        #endregion
    }
}
