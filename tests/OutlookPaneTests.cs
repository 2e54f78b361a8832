/*
 * Drives OutlookPane, its header, status strip, overflow menu and sections through a StandInHost,
 * with each test's own pane placed on a canvas. Start builds three sections with distinct header
 * texts, records the name of every pane event in order, and hosts the pane; the tests then click,
 * drag the splitter or press keys at positions mapped into root coordinates. The asserts follow
 * the section content as it moves between the section, the header and the fly-out, and the section
 * buttons as they move between the stack and the status strip. Most expected sizes are derived
 * from the 200 x 400 pane and the part heights its theme gives.
 */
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
    /// The Outlook pane driven through the stand-in host: a 200 x 400 pane with three sections
    /// on a canvas. Its theme gives each section button 32 px, the header bar 22 px, the
    /// splitter 6 px and the status strip 24 px.
    /// </summary>
    public class OutlookPaneTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so these fields start empty in every test
        /// and are filled by Start or by the test itself.
        /// </summary>
        private StandInHost host;
        private OutlookPane pane;
        private OutlookPaneItem[] items;
        /// <summary>
        /// The names of the pane events, in the order they were raised, for comparison with
        /// expected sequences.
        /// </summary>
        private readonly List<string> events = new List<string>();

        private void Start(int selected = -1)
        {
            // Width and DefaultWidth are both 200, and 200 is the width the pane returns to after
            // being expanded again.
            this.pane = new OutlookPane { Width = 200, DefaultWidth = 200, Height = 400 };
            this.items = new OutlookPaneItem[3];
            for (int i = 0; i < 3; i++)
            {
                // Each section has separate texts for its expanded header, collapsed header,
                // header bar title and menu entry, so each can be told apart in the assertions.
                this.items[i] = new OutlookPaneItem
                {
                    DefaultHeader = "Section " + i,
                    CollapsedDefaultHeader = "S" + i,
                    DisplayHeader = "Title " + i,
                    MenuItemHeader = "Section " + i,
                    Content = new TextBlock { Text = "Content " + i },
                    IsSelected = i == selected
                };
                this.pane.Items.Add(this.items[i]);
            }
            this.pane.SelectionChanging += (s, e) => this.events.Add("SelectionChanging");
            this.pane.SelectionChanged += (s, e) => this.events.Add("SelectionChanged");
            this.pane.ExpandedChanging += (s, e) => this.events.Add("ExpandedChanging");
            this.pane.ExpandedChanged += (s, e) => this.events.Add("ExpandedChanged");
            this.pane.ItemResizing += (s, e) => this.events.Add("ItemResizing");
            this.pane.ItemResized += (s, e) => this.events.Add("ItemResized");
            this.pane.MenuOpening += (s, e) => this.events.Add("MenuOpening");
            this.pane.MenuOpened += (s, e) => this.events.Add("MenuOpened");
            this.pane.MenuClosing += (s, e) => this.events.Add("MenuClosing");
            this.pane.MenuClosed += (s, e) => this.events.Add("MenuClosed");
            // On a Canvas the pane keeps its own 200 x 400 size instead of being stretched to the
            // 800 x 600 root.
            var root = new Canvas();
            root.Children.Add(this.pane);
            this.host = new StandInHost(root, 800, 600);
        }

        private Point Center(FrameworkElement element)
        {
            // Maps to the root visual, the coordinate space the host's mouse methods take.
            return element.TransformToVisual(this.host.Application.RootVisual).Transform(new Point(element.ActualWidth / 2, element.ActualHeight / 2));
        }

        private void Click(FrameworkElement element)
        {
            Point p = this.Center(element);
            this.host.Click(p.X, p.Y);
        }

        /// <summary>Presses on the splitter (the 6 px above the first shown section) and drags by dy.</summary>
        private void DragSplitter(double dy)
        {
            // The first visible section is used, so the splitter is found even after sections have
            // been hidden.
            OutlookPaneItem first = this.items.First(i => i.Visibility == Visibility.Visible);
            // 3 px above that section, in the middle of the 6 px splitter band; x 50 lies within
            // the 200 px width.
            Point p = first.TransformToVisual(this.host.Application.RootVisual).Transform(new Point(50, -3));
            this.host.Drag(p.X, p.Y, p.X, p.Y + dy, 6);
        }

        private MenuItem MenuEntry(string text)
        {
            // First throws when no entry has that text, which fails the test.
            return this.pane.ContextMenu.Items.OfType<MenuItem>().First(m => m.Text == text);
        }

        #region Jobs

        [Fact]
        public void ClickingASectionSelectsItAndShowsItsContentInTheHeader()
        {
            Start();
            // A plain string gets a container generated for it, fetched below at index 3 once
            // Update has run layout.
            this.pane.Items.Add("Plain");
            this.host.Update();
            var plain = (OutlookPaneItem)this.pane.ItemContainerGenerator.ContainerFromIndex(3);

            Click(this.items[1]);

            // Only the selection events are compared, since clicks may also raise other recorded
            // events.
            Assert.Equal(new[] { "SelectionChanging", "SelectionChanged" }, this.events.Where(e => e.StartsWith("Selection")));
            Assert.Same(this.items[1], this.pane.SelectedItem);
            Assert.Equal(1, this.pane.SelectedIndex);
            // The selected section's content is shown in the header item, and the header text is
            // the section's DisplayHeader.
            Assert.Same(this.items[1].ContentItem, this.pane.HeaderItem.Content);
            Assert.Equal("Title 1", this.pane.HeaderItem.Header);
            Assert.Equal(Visibility.Visible, this.items[1].ContentItem.Visibility);

            Click(plain);

            Assert.Same(plain, this.pane.SelectedItem);
            Assert.Equal("Plain", plain.ContentItem.Content);
            Assert.Same(plain.ContentItem, this.pane.HeaderItem.Content);
            Assert.False(this.items[1].IsSelected);
            // Content moved out of the header goes back into the section's own LayoutRoot and is
            // hidden there.
            Assert.Contains(this.items[1].ContentItem, this.items[1].LayoutRoot.Children);
            Assert.Equal(Visibility.Collapsed, this.items[1].ContentItem.Visibility);
        }

        [Fact]
        public void TheHeaderButtonsCollapseAndExpandThePane()
        {
            Start();

            Click(this.pane.HeaderItem.CollapseButton);

            Assert.Equal(new[] { "ExpandedChanging", "ExpandedChanged" }, this.events);
            Assert.False(this.pane.IsExpanded);
            Assert.False(this.pane.HeaderItem.IsExpanded);
            // Collapsed, the pane is 30 px wide and the sections switch to their collapsed
            // headers, S0 here.
            Assert.Equal(30, this.pane.ActualWidth);
            Assert.Equal("S0", this.items[0].Header);

            Click(this.pane.HeaderItem.ExpandButton);

            Assert.True(this.pane.IsExpanded);
            Assert.True(this.pane.HeaderItem.IsExpanded);
            Assert.Equal(200, this.pane.ActualWidth);
            Assert.Equal("Section 0", this.items[0].Header);
        }

        [Fact]
        public void WhileCollapsedThePopupButtonShowsTheSelectedContentInTheFlyOut()
        {
            Start();
            Click(this.items[2]);
            Click(this.pane.HeaderItem.CollapseButton);
            ToggleButton popupButton = this.pane.HeaderItem.PopupButton;

            // The popup can be used only while the pane is collapsed, so the collapse happens
            // first; section 2's content is selected to be shown.
            Click(popupButton);

            Assert.True(this.pane.HeaderItem.IsPopupOpened);
            // While the fly-out is open, the content is no longer the header's content, and it is
            // laid out 220 px wide.
            Assert.Null(this.pane.HeaderItem.Content);
            Assert.Equal(220, this.items[2].ContentItem.ActualWidth);

            Click(popupButton);

            Assert.False(this.pane.HeaderItem.IsPopupOpened);
            // Closing the fly-out returns the content to the header, where it stays hidden because
            // the pane is still collapsed.
            Assert.Same(this.items[2].ContentItem, this.pane.HeaderItem.Content);
            Assert.Equal(Visibility.Collapsed, this.items[2].ContentItem.Visibility);

            Click(popupButton);
            // Escape closes the fly-out and also unchecks the toggle button, so it does not stay
            // pressed.
            this.host.KeyPress(Key.Escape);

            Assert.False(this.pane.HeaderItem.IsPopupOpened);
            Assert.False(popupButton.IsChecked.Value);
            Assert.Same(this.items[2].ContentItem, this.pane.HeaderItem.Content);
        }

        [Fact]
        public void DraggingTheSplitterMovesAButtonIntoTheStatusStripAndBack()
        {
            Start();
            Click(this.items[0]);
            this.events.Clear();

            // Dragging the splitter down 30 px moves the top section button into the status strip.
            DragSplitter(30);

            Assert.Equal(new[] { "ItemResizing", "ItemResized" }, this.events);
            Assert.True(this.items[0].IsCollapsed);
            Assert.Equal(Visibility.Collapsed, this.items[0].Visibility);
            Assert.Single(this.pane.StatusItem.Items);

            DragSplitter(-30);

            Assert.False(this.items[0].IsCollapsed);
            Assert.Equal(Visibility.Visible, this.items[0].Visibility);
            Assert.Empty(this.pane.StatusItem.Items);

            // Down and Up do the same steps as the splitter: two Downs collapse sections 0 and 1,
            // and Up restores the last one collapsed, section 1.
            this.pane.Down();
            this.pane.Down();
            Assert.Equal(2, this.pane.StatusItem.Items.Count);
            this.pane.Up();
            Assert.True(this.items[0].IsCollapsed);
            Assert.False(this.items[1].IsCollapsed);
        }

        [Fact]
        public void AStatusStripButtonSelectsItsSection()
        {
            Start();
            // Down moves section 0 into the status strip, and Update lays the strip out so its
            // button can be clicked.
            this.pane.Down();
            this.host.Update();

            Click((ToggleButton)this.pane.StatusItem.Items[0]);

            Assert.Same(this.items[0], this.pane.SelectedItem);
            Assert.Same(this.items[0].ContentItem, this.pane.HeaderItem.Content);
        }

        [Fact]
        public void TheOverflowMenuMovesAndHidesSections()
        {
            Start();

            Click(this.pane.StatusItem.OverflowButton);

            Assert.Equal(new[] { "MenuOpening", "MenuOpened" }, this.events);
            Assert.True(this.pane.ContextMenu.IsOpened);
            // The menu holds three MenuItems, and the Add or Remove entry has one checked
            // sub-entry per section.
            Assert.Equal(new[] { "Show More buttons", "Show Less buttons", "Add or Remove buttons" }, this.pane.ContextMenu.Items.OfType<MenuItem>().Select(m => m.Text));
            MenuItem addOrRemove = MenuEntry("Add or Remove buttons");
            Assert.Equal(3, addOrRemove.Items.Count);
            Assert.All(addOrRemove.Items.OfType<MenuItem>(), m => Assert.True(m.IsChecked));
            Assert.NotNull(MenuEntry("Show More buttons").ImageSource);
            Assert.NotNull(MenuEntry("Show Less buttons").ImageSource);

            this.host.KeyPress(Key.Escape);

            // Distinct lets the sequence be compared without regard to how many times each event
            // was raised.
            Assert.Equal(new[] { "MenuOpening", "MenuOpened", "MenuClosing", "MenuClosed" }, this.events.Distinct());
            Assert.False(this.pane.ContextMenu.IsOpened);

            Click(this.pane.StatusItem.OverflowButton);
            // Show Less collapses the top section and closes the menu; Show More restores it.
            Click(MenuEntry("Show Less buttons"));

            Assert.True(this.items[0].IsCollapsed);
            Assert.False(this.pane.ContextMenu.IsOpened);

            Click(this.pane.StatusItem.OverflowButton);
            Click(MenuEntry("Show More buttons"));

            Assert.False(this.items[0].IsCollapsed);

            Click(this.pane.StatusItem.OverflowButton);
            Point p = Center(addOrRemove);
            // Hovering over Add or Remove opens its submenu so the entry for section 1 can be
            // clicked.
            this.host.MouseMove(p.X, p.Y);
            Click((MenuItem)addOrRemove.Items[1]);

            Assert.Equal(Visibility.Collapsed, this.items[1].Visibility);
            // With section 1 hidden, two Downs collapse sections 0 and 2 and leave section 1
            // untouched.
            this.pane.Down();
            this.pane.Down();
            Assert.True(this.items[2].IsCollapsed);
            Assert.False(this.items[1].IsCollapsed);
        }

        [Fact]
        public void AutoSizeGivesTheContentTheHeightLeftOver()
        {
            Start();

            Click(this.items[0]);

            // 400 - 24 - 6 - 96 - 22 - 5 leaves 247 for the content; with one button fewer, 279.
            Assert.Equal(400 - 24 - 6 - 3 * 32 - 22 - 5, this.pane.ContentHeight);
            Assert.Equal(this.pane.ContentHeight, this.items[0].ContentItem.ActualHeight);

            this.pane.Down();

            Assert.Equal(400 - 24 - 6 - 2 * 32 - 22 - 5, this.pane.ContentHeight);
        }

        [Fact]
        public void PaneIndicatorButtonRecoloursItsBrushesOnMouseEnterAndLeave()
        {
            var button = new PaneIndicatorButton
            {
                Width = 20,
                Height = 20,
                ForeColor = Colors.Gray,
                StrokeForeColor = Colors.Black,
                NormalForeColor = Colors.White,
                NormalStrokeForeColor = Colors.Gray,
                HighlightForeColor = Colors.Blue,
                HighlightStrokeForeColor = Colors.Red
            };
            var root = new Canvas();
            root.Children.Add(button);
            this.host = new StandInHost(root, 100, 100);
            // The brushes are read once and their colours checked later, so the button must
            // recolour these same objects rather than replace them.
            var fore = (SolidColorBrush)button.ForeBrush;
            var stroke = (SolidColorBrush)button.StrokeBrush;
            Assert.Equal(Colors.Gray, fore.Color);

            // 10, 10 lies inside the 20 x 20 button and 50, 50 lies outside it; leaving sets the
            // Normal colours, not the starting ForeColor.
            this.host.MouseMove(10, 10);

            Assert.Equal(Colors.Blue, fore.Color);
            Assert.Equal(Colors.Red, stroke.Color);

            this.host.MouseMove(50, 50);

            Assert.Equal(Colors.White, fore.Color);
            Assert.Equal(Colors.Gray, stroke.Color);
        }

        #endregion

        #region Rules

        [Fact]
        public void ASectionSelectedBeforeLoadingIsSelectedWhenThePaneLoads()
        {
            Start(selected: 1);

            // Selection set before the pane was loaded still raises SelectionChanging and
            // SelectionChanged once the pane loads.
            Assert.Same(this.items[1], this.pane.SelectedItem);
            Assert.Same(this.items[1].ContentItem, this.pane.HeaderItem.Content);
            Assert.Equal(new[] { "SelectionChanging", "SelectionChanged" }, this.events.Where(e => e.StartsWith("Selection")));
        }

        [Fact]
        public void CancelledSelectionKeepsTheSelectedSection()
        {
            Start();
            Click(this.items[0]);
            // Added after the first selection, so that selection succeeds and only later ones are
            // cancelled.
            this.pane.SelectionChanging += (s, e) => e.Cancel = true;

            Click(this.items[1]);

            Assert.Same(this.items[0], this.pane.SelectedItem);
            Assert.Same(this.items[0].ContentItem, this.pane.HeaderItem.Content);
        }

        [Fact]
        public void CancelledCollapseKeepsThePaneExpanded()
        {
            Start();
            // The handler cancels only while IsExpanded already reads false, so the pane's width
            // and headers must still stay expanded after the click.
            this.pane.ExpandedChanging += (s, e) => e.Cancel = !this.pane.IsExpanded;

            Click(this.pane.HeaderItem.CollapseButton);

            Assert.True(this.pane.IsExpanded);
            Assert.True(this.pane.HeaderItem.IsExpanded);
            Assert.Equal(200, this.pane.ActualWidth);
            Assert.Equal("Section 0", this.items[0].Header);
        }

        [Fact]
        public void WithCollapseModeOffTheHeaderButtonsHideAndTheWidthStays()
        {
            Start();

            // With collapse mode off, setting IsExpanded to false changes neither the buttons'
            // purpose nor the width, and no expansion event is recorded.
            this.pane.EnableCollapseMode = false;
            this.pane.IsExpanded = false;
            this.host.Update();

            Assert.Equal(Visibility.Collapsed, this.pane.HeaderItem.CollapseButton.Visibility);
            Assert.Equal(Visibility.Collapsed, this.pane.HeaderItem.ExpandButton.Visibility);
            Assert.Equal(200, this.pane.ActualWidth);
            Assert.Empty(this.events);
        }

        [Fact]
        public void CancelledResizeKeepsTheSectionButton()
        {
            Start();
            Click(this.items[0]);
            // A cancelled resize leaves the section in the stack and raises no ItemResized.
            this.pane.ItemResizing += (s, e) => e.Cancel = true;

            DragSplitter(30);

            Assert.DoesNotContain("ItemResized", this.events);
            Assert.False(this.items[0].IsCollapsed);
            Assert.Empty(this.pane.StatusItem.Items);
        }

        [Fact]
        public void MenuOpeningCanCancelOrReplaceTheMenu()
        {
            Start();
            var other = new ContextMenu();
            bool cancel = true;
            // The handler both sets Cancel and replaces the menu; on the cancelled opening the
            // menu is not opened, and on the next opening the replacement is used.
            this.pane.MenuOpening += (s, e) => { e.Cancel = cancel; e.ContextMenu = other; };

            Click(this.pane.StatusItem.OverflowButton);

            Assert.DoesNotContain("MenuOpened", this.events);
            Assert.False(this.pane.ContextMenu.IsOpened);

            cancel = false;
            Click(this.pane.StatusItem.OverflowButton);

            Assert.Same(other, this.pane.ContextMenu);
            Assert.Contains("MenuOpened", this.events);
        }

        [Fact]
        public void MenuClosingCanKeepTheMenuOpenAndASecondOverflowClickClosesIt()
        {
            Start();
            bool keep = true;
            // Escape closes nothing while keep is true; once it is false, a second click on the
            // overflow button closes the menu.
            this.pane.MenuClosing += (s, e) => e.Cancel = keep;
            Click(this.pane.StatusItem.OverflowButton);

            this.host.KeyPress(Key.Escape);

            Assert.True(this.pane.ContextMenu.IsOpened);

            keep = false;
            this.events.Clear();
            Click(this.pane.StatusItem.OverflowButton);

            Assert.False(this.pane.ContextMenu.IsOpened);
            Assert.Equal(new[] { "MenuClosing", "MenuClosed" }, this.events);
        }

        [Fact]
        public void WithoutAutoSizeTheContentKeepsTheHeightGiven()
        {
            Start();
            // With AutoSize off, the height set here is kept when a section is selected instead of
            // being recomputed from the pane's height.
            this.pane.AutoSize = false;
            this.pane.ContentHeight = 100;

            Click(this.items[0]);

            Assert.Equal(100, this.pane.ContentHeight);
            Assert.Equal(100, this.items[0].ContentItem.ActualHeight);
        }

        [Fact]
        public void SectionForegroundFollowsHoverSelectionAndEnabling()
        {
            Start();
            var normal = new SolidColorBrush(Colors.Black);
            var highlight = new SolidColorBrush(Colors.Blue);
            var selected = new SolidColorBrush(Colors.Red);
            var disabled = new SolidColorBrush(Colors.Gray);
            OutlookPaneItem item = this.items[1];
            item.NormalForeBrush = normal;
            item.HighlightForeBrush = highlight;
            item.SelectedForeBrush = selected;
            item.DisabledForeBrush = disabled;
            Point p = Center(item);

            this.host.MouseMove(p.X, p.Y);
            Assert.Same(highlight, item.Foreground);

            this.host.Click(p.X, p.Y);
            // y 5 lies above the second section, so the mouse leaves it and the foreground shows
            // the selected brush rather than the highlight.
            this.host.MouseMove(p.X, 5);
            Assert.Same(selected, item.Foreground);

            // No Update follows; disabling must change the foreground at once.
            item.IsEnabled = false;
            Assert.Same(disabled, item.Foreground);
        }

        [Fact]
        public void ACollapseThatEveryChangingHandlerCancelsKeepsThePaneExpanded()
        {
            Start();
            this.pane.ExpandedChanging += (s, e) => e.Cancel = true;

            Click(this.pane.HeaderItem.CollapseButton);

            Assert.True(this.pane.IsExpanded);
            Assert.Equal(200, this.pane.ActualWidth);
            // Only ExpandedChanging is recorded; a cancelled collapse raises no ExpandedChanged.
            Assert.Equal(new[] { "ExpandedChanging" }, this.events);
        }

        [Fact]
        public void APaneCollapsedBeforeLoadingShowsItsCollapsedHeaderAndExpands()
        {
            // Built without Start, so the pane has no sections and is collapsed from the start.
            this.pane = new OutlookPane { Width = 200, DefaultWidth = 200, Height = 400, IsExpanded = false };
            var root = new Canvas();
            root.Children.Add(this.pane);
            this.host = new StandInHost(root, 800, 600);

            Assert.False(this.pane.HeaderItem.IsExpanded);
            Assert.Equal(30, this.pane.ActualWidth);

            Click(this.pane.HeaderItem.ExpandButton);

            Assert.True(this.pane.HeaderItem.IsExpanded);
            Assert.Equal(200, this.pane.ActualWidth);
        }

        [Fact]
        public void SectionsOfPlainDataAreListedInTheOverflowMenu()
        {
            Start();
            this.pane.Items.Add("Plain");
            this.host.Update();

            Click(this.pane.StatusItem.OverflowButton);

            Assert.True(this.pane.ContextMenu.IsOpened);
            MenuItem addOrRemove = MenuEntry("Add or Remove buttons");
            Assert.Equal(4, addOrRemove.Items.Count);
            // The menu entry for a plain-data section keeps that section's generated container in
            // its Tag.
            Assert.Same(this.pane.ItemContainerGenerator.ContainerFromIndex(3), ((MenuItem)addOrRemove.Items[3]).Tag);
        }

        [Fact]
        public void TheOverflowButtonOpensTheMenuAfterThePaneIsShownAgain()
        {
            Start();
            var root = (Canvas)this.host.Application.RootVisual;
            // The pane is taken out of the tree and put back, with layout run each time, before
            // the overflow button is used again.
            root.Children.Remove(this.pane);
            this.host.Update();
            root.Children.Add(this.pane);
            this.host.Update();

            Click(this.pane.StatusItem.OverflowButton);

            Assert.True(this.pane.ContextMenu.IsOpened);
        }

        [Fact]
        public void SelectedIndexIsMinusOneUntilASectionIsSelected()
        {
            Start();

            Assert.Equal(-1, this.pane.SelectedIndex);

            Click(this.items[2]);

            Assert.Equal(2, this.pane.SelectedIndex);
        }

        [Fact]
        public void AHeaderOrSectionWithoutAPaneTakesItsPopupButtonAndSelection()
        {
            var header = new OutlookPaneHeaderItem { Width = 200 };
            var selected = new SolidColorBrush(Colors.Red);
            // The section and the header have no OutlookPane around them, so selection colour and
            // popup toggling are checked on their own.
            var item = new OutlookPaneItem { DefaultHeader = "Alone", SelectedForeBrush = selected, IsSelected = true };
            var root = new StackPanel();
            root.Children.Add(item);
            root.Children.Add(header);
            this.host = new StandInHost(root, 400, 400);

            Assert.Same(selected, item.Foreground);

            header.IsExpanded = false;
            this.host.Update();
            Click(header.PopupButton);
            Click(header.PopupButton);

            Assert.False(header.PopupButton.IsChecked.Value);
            Assert.False(header.IsPopupOpened);
        }

        [Fact]
        public void ThePopupButtonShowsTheFlyOutBesideThePaneASecondTimeAndClosesItAgain()
        {
            Start();
            Click(this.items[2]);
            Click(this.pane.HeaderItem.CollapseButton);
            ToggleButton popupButton = this.pane.HeaderItem.PopupButton;
            // The first open and close leave the fly-out closed; the second opening is the one
            // measured.
            Click(popupButton);
            Click(popupButton);

            Click(popupButton);
            Point shown = this.items[2].ContentItem.TransformToVisual(this.host.Application.RootVisual).Transform(new Point());
            Click(popupButton);

            // The fly-out's content starts at x 30, the right edge of the collapsed 30 px pane.
            Assert.Equal(30, shown.X);
            Assert.False(this.pane.HeaderItem.IsPopupOpened);
            Assert.False(popupButton.IsChecked.Value);
        }

        #endregion
    }
}
