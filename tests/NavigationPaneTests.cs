/*
 * Drives NavigationPane, NavigationPaneItem and LayoutPanel through a StandInHost, which lays out
 * a root visual and replays mouse input and clock time. The helpers build a 200 x 400 pane whose
 * items each hold a 40 px border, then locate template parts, visual states and root-coordinate
 * positions, so the tests can check expansion, events, animation and headers by what appears on
 * screen. The LayoutPanel tests place fixed-size borders and compare each child's arranged
 * rectangle with sizes derived from the offsets, alignments and room available. Every assertion
 * reads state only after the host has run layout, or advanced the clock when an animation is
 * involved.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RalleLio.Silverlight.Controls;
using Xunit;

namespace RalleLio.Silverlight.Controls.Tests
{
    /// <summary>
    /// The navigation pane and its items (expanding, collapsing, header, states) and the LayoutPanel.
    /// </summary>
    public class NavigationPaneTests
    {
        #region Helpers

        /// <summary>A pane 200 x 400 as the host's root visual, its items each holding a 40 px high content.</summary>
        private static NavigationPane Pane(out StandInHost host, AnimationType animation, params string[] names)
        {
            // The animation type is set before any item is added, so each item gets its first
            // template and layout pass with that animation already in force.
            var pane = new NavigationPane { AnimationType = animation };
            foreach (string name in names)
            {
                // The fixed 40 px content height is the basis of the expected sizes below: a full
                // expansion adds 40 px, and the animation tests compare fractions of 40.
                pane.Items.Add(new NavigationPaneItem(name) { Content = new Border { Height = 40 } });
            }
            // The host lays the pane out on construction, so templates are applied and containers
            // can be fetched as soon as this returns.
            host = new StandInHost(pane, 200, 400);
            return pane;
        }

        private static NavigationPaneItem Item(NavigationPane pane, int index)
        {
            // The container is looked up through the generator rather than taken from Items, so
            // the tests hold the element the pane actually shows.
            return (NavigationPaneItem)pane.ItemContainerGenerator.ContainerFromIndex(index);
        }

        /// <summary>The middle of an element, in root coordinates.</summary>
        private static Point Middle(FrameworkElement element)
        {
            // Passing null to TransformToVisual maps into root coordinates, which are the
            // coordinates the host's mouse methods take.
            return element.TransformToVisual(null).Transform(new Point(element.ActualWidth / 2, element.ActualHeight / 2));
        }

        private static void Click(StandInHost host, FrameworkElement element)
        {
            Point p = Middle(element);
            host.Click(p.X, p.Y);
        }

        private static FrameworkElement Part(Control control, string name)
        {
            // A template is named in its own namescope, so the search starts from the template
            // root, which is the control's first visual child; this only works after the template
            // has been applied.
            return (FrameworkElement)((FrameworkElement)VisualTreeHelper.GetChild(control, 0)).FindName(name);
        }

        private static string State(Control control, string groupName)
        {
            var root = (FrameworkElement)VisualTreeHelper.GetChild(control, 0);
            // The groups are attached to the template root rather than to the control, so that is
            // where they are read from.
            foreach (VisualStateGroup group in VisualStateManager.GetVisualStateGroups(root))
            {
                if (group.Name == groupName)
                {
                    // Null is returned both when no state in the group has been entered yet and,
                    // further down, when the group does not exist.
                    return group.CurrentState == null ? null : group.CurrentState.Name;
                }
            }
            return null;
        }

        private static double Top(UIElement element)
        {
            // The Y of the element's top-left corner in root coordinates, used to see later items
            // move when an earlier item grows or shrinks.
            return element.TransformToVisual(null).Transform(new Point()).Y;
        }

        #endregion

        #region Job 1: items expand and collapse

        [Fact]
        public void ClickingAHeaderExpandsTheItemTellsOfItAndGrowsItsContentOnTheClock()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.HeightInterpolation, "Mail", "Notes");
            NavigationPaneItem mail = Item(pane, 0);
            var told = new List<string>();
            // Each handler records its event and the item involved, so the list captures both
            // which events fire and the order they fire in.
            pane.ItemExpandedChanging += (s, e) => told.Add("changing " + e.Action + " " + e.Item.DisplayValue);
            mail.IsExpandedChanged += (s, e) => told.Add("item changed");
            pane.ItemExpandedChanged += (s, e) => told.Add("changed " + e.Action + " " + e.Item.DisplayValue);
            // Notes' top is read before the click, so its move can be measured against the 40 px
            // of Mail's content.
            double notesTop = Top(Item(pane, 1));

            Click(host, mail.HeaderElement);
            // After 100 ms the border is expected at 20, half of the 40 px content; the further
            // 200 ms ends the animation.
            host.Advance(TimeSpan.FromMilliseconds(100));
            double halfway = Part(mail, "ItemsBorder").ActualHeight;
            host.Advance(TimeSpan.FromMilliseconds(200));

            Assert.True(mail.IsExpanded);
            // The expected order puts the pane's changing event first, the item's own event second
            // and the pane's changed event last.
            Assert.Equal(new[] { "changing Expanded Mail", "item changed", "changed Expanded Mail" }, told);
            Assert.Equal(20, halfway, 3);
            Assert.Equal(40, Part(mail, "ItemsBorder").ActualHeight);
            // Notes sits below Mail in the pane, so once the animation ends it has moved down by
            // exactly Mail's 40 px content.
            Assert.Equal(notesTop + 40, Top(Item(pane, 1)));
        }

        [Fact]
        public void ACancelledChangeLeavesTheItemAsItWasAndTellsNothingMore()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail");
            NavigationPaneItem mail = Item(pane, 0);
            int changed = 0;
            // This handler cancels every change, whatever starts it, so both the click and the
            // direct Toggle call must be blocked.
            pane.ItemExpandedChanging += (s, e) => e.Cancel = true;
            pane.ItemExpandedChanged += (s, e) => changed++;
            mail.IsExpandedChanged += (s, e) => changed++;

            Click(host, mail.HeaderElement);
            mail.Toggle();

            Assert.False(mail.IsExpanded);
            // The one counter is shared by the pane's and the item's changed events, so zero shows
            // that neither fired for either attempt.
            Assert.Equal(0, changed);
            Assert.Equal(Visibility.Collapsed, Part(mail, "ItemsBorder").Visibility);
        }

        [Fact]
        public void WithSingleItemExpandOpeningOneItemClosesTheOtherAndAPressOnTheOpenOneDoesNothing()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail", "Notes");
            pane.EnableSingleItemExpand = true;
            NavigationPaneItem mail = Item(pane, 0), notes = Item(pane, 1);
            var actions = new List<string>();
            pane.ItemExpandedChanged += (s, e) => actions.Add(e.Action + " " + e.Item.DisplayValue);

            // The three clicks open Mail, then open Notes (which closes Mail), then press Notes
            // while it is already open.
            Click(host, mail.HeaderElement);
            Click(host, notes.HeaderElement);
            Click(host, notes.HeaderElement);

            Assert.False(mail.IsExpanded);
            Assert.True(notes.IsExpanded);
            // Collapsing Mail is reported after Notes has expanded, and the third press adds
            // nothing to the list.
            Assert.Equal(new[] { "Expanded Mail", "Expanded Notes", "Collapsed Mail" }, actions);
            Assert.Equal(Visibility.Collapsed, Part(mail, "ItemsBorder").Visibility);
        }

        [Fact]
        public void WithoutSingleItemExpandASecondPressCollapsesAndOtherItemsStayOpen()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail", "Notes");
            NavigationPaneItem mail = Item(pane, 0), notes = Item(pane, 1);

            // No ExpandType is set here, so this exercises the default, where a single click
            // toggles an item.
            Click(host, mail.HeaderElement);
            Click(host, notes.HeaderElement);
            Assert.True(mail.IsExpanded);
            Click(host, notes.HeaderElement);

            Assert.True(mail.IsExpanded);
            Assert.False(notes.IsExpanded);
        }

        [Fact]
        public void WithDoubleClickASinglePressDoesNothingAndADoubleClickToggles()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail", "Notes");
            pane.ExpandType = ItemExpandType.DoubleClick;
            NavigationPaneItem mail = Item(pane, 0), notes = Item(pane, 1);

            // A single click on Mail is expected to do nothing when ExpandType is DoubleClick;
            // only the double click on Notes opens an item.
            Click(host, mail.HeaderElement);
            Point p = Middle(notes.HeaderElement);
            host.DoubleClick(p.X, p.Y);

            Assert.False(mail.IsExpanded);
            Assert.True(notes.IsExpanded);
        }

        [Fact]
        public void WithAutoExpandHoveringTheHeaderExpandsAndLeavingItKeepsItOpen()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail");
            pane.ExpandType = ItemExpandType.AutoExpand;
            NavigationPaneItem mail = Item(pane, 0);
            Point p = Middle(mail.HeaderElement);

            // Hovering alone opens the item, so its state is recorded before the mouse moves away.
            host.MouseMove(p.X, p.Y);
            bool hovered = mail.IsExpanded;
            // Y 390 lies near the bottom of the 400 px pane, far below Mail's header, so this move
            // leaves the header.
            host.MouseMove(p.X, 390);

            Assert.True(hovered);
            Assert.True(mail.IsExpanded);
        }

        [Fact]
        public void HeightInterpolationCollapsesTheContentToNothingOnTheClock()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.HeightInterpolation, "Mail", "Notes");
            NavigationPaneItem mail = Item(pane, 0);
            // The first toggle expands Mail, and a full second is more than enough for the
            // expansion to finish before the collapse is timed.
            mail.Toggle();
            host.Advance(TimeSpan.FromSeconds(1));
            double notesTop = Top(Item(pane, 1));

            mail.Toggle();
            host.Advance(TimeSpan.FromMilliseconds(50));
            // 50 ms into the collapse the border is expected at 30, which is 40 px less a quarter
            // of 40 px.
            double early = Part(mail, "ItemsBorder").ActualHeight;
            host.Advance(TimeSpan.FromMilliseconds(250));

            Assert.False(mail.IsExpanded);
            Assert.Equal(30, early, 3);
            Assert.Equal(0, Part(mail, "ItemsBorder").ActualHeight);
            // Once collapsed, Notes is expected 40 px higher than it sat while Mail was open.
            Assert.Equal(notesTop - 40, Top(Item(pane, 1)));
        }

        [Fact]
        public void OpacityFadesTheContentInAndOutAndHidesItOnlyAtTheEnd()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.Opacity, "Mail");
            NavigationPaneItem mail = Item(pane, 0);
            FrameworkElement border = Part(mail, "ItemsBorder");

            mail.Toggle();
            host.Advance(TimeSpan.FromMilliseconds(100));
            // 100 ms into fading in, the opacity is expected at 0.5, and at full opacity after 200
            // ms.
            double fadingIn = border.Opacity;
            host.Advance(TimeSpan.FromMilliseconds(100));
            double shown = border.Opacity;
            mail.Toggle();
            host.Advance(TimeSpan.FromMilliseconds(100));
            // Halfway through fading out the border is still Visible; it is only Collapsed once
            // the fade has ended.
            Visibility whileFading = border.Visibility;
            host.Advance(TimeSpan.FromMilliseconds(100));

            Assert.Equal(0.5, fadingIn, 3);
            Assert.Equal(1, shown);
            Assert.Equal(Visibility.Visible, whileFading);
            Assert.Equal(Visibility.Collapsed, border.Visibility);
        }

        [Fact]
        public void WithoutAnimationTheContentShowsAndHidesAtOnce()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail");
            NavigationPaneItem mail = Item(pane, 0);
            FrameworkElement border = Part(mail, "ItemsBorder");

            mail.IsExpanded = true;
            // With no animation the change needs only a layout pass, which Update runs, before
            // ActualHeight reflects it.
            host.Update();
            Assert.Equal(40, border.ActualHeight);
            mail.IsExpanded = false;
            host.Update();

            Assert.Equal(Visibility.Collapsed, border.Visibility);
            Assert.Equal(0, border.ActualHeight);
        }

        [Fact]
        public void TheExpandAndCollapseElementsFollowTheStateAndTogglePressed()
        {
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail");
            NavigationPaneItem mail = Item(pane, 0);
            // While the item is collapsed the CollapseElement is the one shown and the
            // ExpandElement is hidden; clicking the shown element toggles the item.
            Assert.Equal(Visibility.Collapsed, mail.ExpandElement.Visibility);
            Assert.Equal(Visibility.Visible, mail.CollapseElement.Visibility);

            Click(host, mail.CollapseElement);
            Assert.True(mail.IsExpanded);
            Assert.Equal(Visibility.Visible, mail.ExpandElement.Visibility);
            Assert.Equal(Visibility.Collapsed, mail.CollapseElement.Visibility);

            Click(host, mail.ExpandElement);
            Assert.False(mail.IsExpanded);
        }

        [Fact]
        public void WhenThePaneHidesTheExpandAndCollapseElementsBothStayHidden()
        {
            // The flag is set on the pane before the item is added, so the item never shows either
            // element, even after it expands.
            var pane = new NavigationPane { AreExpandCollapseElementsVisible = false };
            pane.Items.Add(new NavigationPaneItem("Mail") { Content = new Border { Height = 40 } });
            var host = new StandInHost(pane, 200, 400);
            NavigationPaneItem mail = Item(pane, 0);

            // No Update call follows, since both elements are expected to remain Collapsed whether
            // layout runs or not.
            mail.IsExpanded = true;

            Assert.Equal(Visibility.Collapsed, mail.ExpandElement.Visibility);
            Assert.Equal(Visibility.Collapsed, mail.CollapseElement.Visibility);
        }

        #endregion

        #region Job 2: the default header, Click and the visual states

        [Fact]
        public void TheDefaultHeaderShowsTheValueAndImageClickComesOnReleaseAndStatesFollowTheMouse()
        {
            var image = new BitmapImage(new Uri("mail.png", UriKind.Relative));
            var pane = new NavigationPane();
            var mail = new NavigationPaneItem(image, "Mail") { Content = new Border { Height = 40 } };
            pane.Items.Add(mail);
            var host = new StandInHost(pane, 200, 400);
            int clicks = 0;
            mail.Click += (s, e) => clicks++;
            // The default header is a panel holding the image as its first child and the text as
            // its second; the test depends on that order.
            var text = (TextBlock)mail.DefaultHeader.Children[1];
            Point p = Middle(mail.HeaderElement);

            host.MouseMove(p.X, p.Y);
            string hovered = State(mail, "CommonStates");
            // The press alone must not raise Click, so the count is taken between the press and
            // the release.
            host.MouseDown(p.X, p.Y);
            int clicksWhilePressed = clicks;
            host.MouseUp(p.X, p.Y);
            // The mouse leaves after the release; because the click has expanded Mail,
            // CommonStates stays at Pressed, the state an expanded item shows.
            host.MouseMove(p.X, 390);

            Assert.Same(mail.DefaultHeader, mail.Header);
            Assert.Equal("Mail", text.Text);
            Assert.Same(image, ((Image)mail.DefaultHeader.Children[0]).Source);
            Assert.Equal("MouseOver", hovered);
            Assert.Equal(0, clicksWhilePressed);
            Assert.Equal(1, clicks);
            Assert.Equal("Pressed", State(mail, "CommonStates"));
        }

        [Fact]
        public void TheDefaultHeaderFollowsTheValueAndShowsTheStateImageWhileExpanded()
        {
            var image = new BitmapImage(new Uri("closed.png", UriKind.Relative));
            var open = new BitmapImage(new Uri("open.png", UriKind.Relative));
            var pane = new NavigationPane();
            // StateImageSource is the image shown while the item is expanded, and the
            // constructor's image is shown otherwise.
            var mail = new NavigationPaneItem(image, "Mail") { StateImageSource = open };
            pane.Items.Add(mail);
            var host = new StandInHost(pane, 200, 400);
            var picture = (Image)mail.DefaultHeader.Children[0];

            // Both changes come after the host has loaded the item, so the default header must
            // follow them live rather than only reading them when it is built.
            mail.DisplayValue = "Inbox";
            mail.IsExpanded = true;
            ImageSource whileExpanded = picture.Source;
            mail.IsExpanded = false;

            Assert.Equal("Inbox", ((TextBlock)mail.DefaultHeader.Children[1]).Text);
            Assert.Same(open, whileExpanded);
            Assert.Same(image, picture.Source);
        }

        [Fact]
        public void AGivenHeaderIsKeptAndNoDefaultHeaderIsMade()
        {
            var pane = new NavigationPane();
            var header = new TextBlock { Text = "Own" };
            // When a header is supplied, the item uses it as is and DefaultHeader stays null.
            var mail = new NavigationPaneItem("Mail") { Header = header };
            pane.Items.Add(mail);
            var host = new StandInHost(pane, 200, 400);

            Assert.Same(header, mail.Header);
            Assert.Null(mail.DefaultHeader);
        }

        [Fact]
        public void DisablingAnOpenItemCollapsesItAndShowsTheDisabledState()
        {
            var disabled = new SolidColorBrush(Colors.Gray);
            StandInHost host;
            NavigationPane pane = Pane(out host, AnimationType.None, "Mail");
            NavigationPaneItem mail = Item(pane, 0);
            mail.DisabledForeBrush = disabled;
            // The expanded item is expected in the Pressed state before it is disabled, so the
            // later change to Disabled can be seen.
            mail.IsExpanded = true;
            Assert.Equal("Pressed", State(mail, "CommonStates"));

            mail.IsEnabled = false;
            // Update runs layout so that the collapse and the state change caused by disabling
            // take effect before the assertions.
            host.Update();

            Assert.False(mail.IsExpanded);
            Assert.Equal("Disabled", State(mail, "CommonStates"));
            Assert.Same(disabled, mail.Foreground);
        }

        [Fact]
        public void AReenabledItemWithAButtonHeaderExpandsAgainWhenTheMouseEntersIt()
        {
            var pane = new NavigationPane { ExpandType = ItemExpandType.AutoExpand };
            var mail = new NavigationPaneItem("Mail") { Content = new Border { Height = 40 } };
            // This template replaces the default with a Button named Header, a Border named
            // ItemsBorder and an ExpandableContentControl named AnimationPresenter, so hovering
            // over a button header can be tested after the item is disabled and enabled again.
            mail.Template = (ControlTemplate)XamlReader.Load("<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'"
                + " xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:local='clr-namespace:RalleLio.Silverlight.Controls;assembly=RalleLio.Silverlight.Controls'"
                + " TargetType='local:NavigationPaneItem'><StackPanel><Button x:Name='Header' Content='{TemplateBinding Header}' />"
                + "<Border x:Name='ItemsBorder'><local:ExpandableContentControl x:Name='AnimationPresenter' Content='{TemplateBinding Content}' /></Border>"
                + "</StackPanel></ControlTemplate>");
            pane.Items.Add(mail);
            var host = new StandInHost(pane, 200, 400);
            Point p = Middle(mail.HeaderElement);

            mail.IsEnabled = false;
            // The item is disabled and enabled again before the mouse enters; AutoExpand must
            // still expand it afterwards.
            mail.IsEnabled = true;
            host.MouseMove(p.X, p.Y);

            Assert.True(mail.IsExpanded);
        }

        #endregion

        #region Job 3: LayoutPanel

        /// <summary>A panel with children of the given sizes (width, height, width, height...).</summary>
        private static LayoutPanel Panel(LayoutViewType view, params double[] sizes)
        {
            var panel = new LayoutPanel { View = view };
            // The sizes are read two at a time as width and height, so an odd count would index
            // beyond the array.
            for (int i = 0; i < sizes.Length; i += 2)
            {
                // MinWidth and MinHeight give each border a fixed desired size without pinning the
                // size it is arranged to.
                panel.Children.Add(new Border { MinWidth = sizes[i], MinHeight = sizes[i + 1] });
            }
            return panel;
        }

        /// <summary>Lays the panel out as the host's root visual of 300 x 200.</summary>
        private static StandInHost Show(LayoutPanel panel)
        {
            return new StandInHost(panel, 300, 200);
        }

        /// <summary>Where a child was arranged in the panel.</summary>
        private static Rect Slot(LayoutPanel panel, int index)
        {
            UIElement child = panel.Children[index];
            // The position is taken relative to the panel, and the size from RenderSize, which is
            // the size the child was arranged to.
            Point p = child.TransformToVisual(panel).Transform(new Point());
            return new Rect(p.X, p.Y, child.RenderSize.Width, child.RenderSize.Height);
        }

        [Fact]
        public void AHorizontalStackPlacesTheChildrenInARowAfterTheOffsetsAndScalesOne()
        {
            LayoutPanel panel = Panel(LayoutViewType.HorizontalStack, 50, 20, 60, 30);
            panel.InitialOffset = new Thickness(10, 5, 0, 0);
            panel.LayoutOffset = new Thickness(2, 0, 3, 0);
            // Scale is set on the second child only, and the expected x of 63 for that child
            // equals 10 + 50 + 3.
            LayoutPanel.SetScale(panel.Children[1], new Size(2, 3));
            Show(panel);

            // The first child starts at the InitialOffset left of 10 and top of 5 and spans the
            // row height of 30, the taller of the two children.
            Assert.Equal(new Rect(10, 5, 50, 30), Slot(panel, 0));
            Assert.Equal(new Rect(63, 2, 64, 36), Slot(panel, 1));
        }

        [Fact]
        public void AVerticalStackPlacesTheChildrenInAColumnOfTheWidestWidth()
        {
            LayoutPanel panel = Panel(LayoutViewType.VerticalStack, 50, 20, 60, 30);
            panel.InitialOffset = new Thickness(10, 5, 0, 0);
            panel.LayoutOffset = new Thickness(0, 4, 0, 0);
            Show(panel);

            // Both children take the widest width, 60, and the second starts at y 29 = 5 + 20 +
            // the LayoutOffset top of 4.
            Assert.Equal(new Rect(10, 5, 60, 20), Slot(panel, 0));
            Assert.Equal(new Rect(10, 29, 60, 30), Slot(panel, 1));
        }

        [Fact]
        public void StackAlignmentsPlaceTheFirstChildAndStretchSharesTheRoom()
        {
            LayoutPanel right = Panel(LayoutViewType.HorizontalStack, 50, 20, 50, 20);
            right.HorizontalContentAlignment = HorizontalAlignment.Right;
            right.VerticalContentAlignment = VerticalAlignment.Bottom;
            Show(right);
            LayoutPanel centre = Panel(LayoutViewType.HorizontalStack, 50, 20, 50, 20);
            centre.HorizontalContentAlignment = HorizontalAlignment.Center;
            centre.VerticalContentAlignment = VerticalAlignment.Center;
            Show(centre);
            LayoutPanel stretch = Panel(LayoutViewType.HorizontalStack, 50, 20, 50, 20);
            stretch.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            stretch.VerticalContentAlignment = VerticalAlignment.Stretch;
            Show(stretch);

            // The pair is 100 px wide and 20 px tall, so right and bottom alignment in 300 x 200
            // puts the first child at 300 - 100 = 200 and 200 - 20 = 180, and centring puts it at
            // (300 - 100) / 2 = 100 and (200 - 20) / 2 = 90.
            Assert.Equal(new Rect(200, 180, 50, 20), Slot(right, 0));
            Assert.Equal(new Rect(100, 90, 50, 20), Slot(centre, 0));
            // With Stretch the two children share the 300 px width, so the second starts at 150,
            // is 150 wide and takes the full 200 height.
            Assert.Equal(new Rect(150, 0, 150, 200), Slot(stretch, 1));
        }

        [Fact]
        public void AHorizontalWrapBreaksRowsWhereTheWidthRunsOut()
        {
            LayoutPanel panel = Panel(LayoutViewType.HorizontalWrap, 120, 20, 120, 30, 120, 10);
            panel.InitialOffset = new Thickness(0, 10, 0, 0);
            Show(panel);

            // Two 120 px children fit in 300 px but a third would need 360, so it wraps; the first
            // row is as tall as its tallest child, 30, so the second row starts at 10 + 30 = 40.
            Assert.Equal(new Rect(0, 10, 120, 30), Slot(panel, 0));
            Assert.Equal(new Rect(120, 10, 120, 30), Slot(panel, 1));
            Assert.Equal(new Rect(0, 40, 120, 10), Slot(panel, 2));
        }

        [Fact]
        public void AVerticalWrapBreaksColumnsWhereTheHeightRunsOutAndAlignsThem()
        {
            LayoutPanel panel = Panel(LayoutViewType.VerticalWrap, 40, 120, 50, 60, 30, 100);
            panel.HorizontalContentAlignment = HorizontalAlignment.Right;
            Show(panel);

            // 120 + 60 fits in the 200 px height and adding 100 does not, so the third child
            // starts a column; the columns are 50 and 30 wide, totalling 80, so right alignment
            // puts the first at 300 - 80 = 220 and the second at 270.
            Assert.Equal(new Rect(220, 0, 50, 120), Slot(panel, 0));
            Assert.Equal(new Rect(220, 120, 50, 60), Slot(panel, 1));
            Assert.Equal(new Rect(270, 0, 30, 100), Slot(panel, 2));
        }

        [Fact]
        public void AChildLongerThanTheLineHasALineOfItsOwnAndTheNextChildStartsTheNextLine()
        {
            // Beside an Auto cell a star cell is measured unbounded and arranged to its size, so a
            // child can be longer than the arranged line.
            LayoutPanel rows = Panel(LayoutViewType.HorizontalWrap, 350, 20, 100, 30, 100, 10, 150, 10);
            // The empty Auto column takes no width, and the panel sits in the star column.
            var rowsGrid = new Grid();
            rowsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            rowsGrid.ColumnDefinitions.Add(new ColumnDefinition());
            rows.SetValue(Grid.ColumnProperty, 1);
            rowsGrid.Children.Add(rows);
            new StandInHost(rowsGrid, 300, 200);
            LayoutPanel columns = Panel(LayoutViewType.VerticalWrap, 30, 250, 40, 100, 20, 50, 10, 80);
            var columnsGrid = new Grid();
            columnsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            columnsGrid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(columns, 1);
            columnsGrid.Children.Add(columns);
            new StandInHost(columnsGrid, 300, 200);

            // The 350 px child fills a row of its own that is 20 high; 100 + 100 then share the
            // next row at y 20, and the 150 px child would bring that row to 350, so it starts a
            // third row at 20 + 30 = 50.
            Assert.Equal(new Rect(0, 20, 100, 30), Slot(rows, 1));
            Assert.Equal(new Rect(100, 20, 100, 30), Slot(rows, 2));
            Assert.Equal(new Rect(0, 50, 150, 10), Slot(rows, 3));
            // The 250 px child takes a column of its own that is 30 wide; 100 + 50 fit in the next
            // column at x 30, and another 80 would reach 230, so the last child starts a column at
            // 30 + 40 = 70.
            Assert.Equal(new Rect(30, 0, 40, 100), Slot(columns, 1));
            Assert.Equal(new Rect(30, 100, 40, 50), Slot(columns, 2));
            Assert.Equal(new Rect(70, 0, 10, 80), Slot(columns, 3));
        }

        [Fact]
        public void AHorizontalWrapCentredVerticallyCentresTheRowsBetweenTheTopAndBottomOffsets()
        {
            LayoutPanel panel = Panel(LayoutViewType.HorizontalWrap, 120, 20, 120, 30, 120, 10);
            panel.InitialOffset = new Thickness(0, 10, 0, 30);
            panel.VerticalContentAlignment = VerticalAlignment.Center;
            Show(panel);

            // The room between the top offset of 10 and the bottom offset of 30 is 160, the rows
            // total 30 + 10 = 40, so centring starts them at 10 + (160 - 40) / 2 = 70, and the
            // second row at 70 + 30 = 100.
            Assert.Equal(new Rect(0, 70, 120, 30), Slot(panel, 0));
            Assert.Equal(new Rect(0, 100, 120, 10), Slot(panel, 2));
        }

        [Fact]
        public void MeasureCalculatingIsRaisedWhileMeasuringAndItsSizeIsThePanelsSize()
        {
            LayoutPanel panel = Panel(LayoutViewType.VerticalStack, 50, 20, 60, 30);
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Top;
            Size measured = new Size();
            // The handler records the size the panel computed and then replaces it, and the
            // replacement becomes the panel's DesiredSize.
            panel.MeasureCalculating += (s, e) => { measured = e.ElementSize; e.ElementSize = new Size(100, 80); };
            Show(panel);

            // A vertical stack of 50 x 20 and 60 x 30 measures 60 wide (the widest child) and 20 +
            // 30 = 50 tall.
            Assert.Equal(new Size(60, 50), measured);
            Assert.Equal(new Size(100, 80), panel.DesiredSize);
        }

        [Fact]
        public void AnElementLayoutChangingHandlerMayMoveAChildAndTheRowFollowsIt()
        {
            LayoutPanel panel = Panel(LayoutViewType.HorizontalStack, 50, 20, 60, 20);
            panel.ElementLayoutChanging += (s, e) =>
            {
                if (e.Element == panel.Children[0])
                {
                    // Only the first child's rectangle is replaced; the second is not touched by
                    // the handler.
                    e.ArrangeRectange = new Rect(30, 40, 50, 20);
                }
            };
            Show(panel);

            Assert.Equal(new Rect(30, 40, 50, 20), Slot(panel, 0));
            // The second child follows the moved first one, starting at 30 + 50 = 80 on the same y
            // of 40.
            Assert.Equal(new Rect(80, 40, 60, 20), Slot(panel, 1));
        }

        #endregion
    }
}
