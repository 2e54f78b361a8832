using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the panel of a drop-down that scrolls its content vertically with a scroll bar
    /// above and one below the content, shown only while the content is taller than the panel.
    /// </summary>
    public class ScrollablePanel : Grid
    {
        private const double ScrollBarHeight = 10;

        private double contentHeight;

        private double verticalOffset;

        /// <summary>
        /// Gets the scroll bar above the content; it exists once the panel is loaded.
        /// </summary>
        public ScrollBar ElementTopVerticalScrollBar { get; private set; }

        /// <summary>
        /// Gets the scroll bar below the content; it exists once the panel is loaded.
        /// </summary>
        public ScrollBar ElementBottomVerticalScrollBar { get; private set; }

        public ScrollablePanel()
        {
            Loaded += new RoutedEventHandler(ScrollablePanel_Loaded);
        }

        // The children given to the panel become the content in the middle row; the scroll bars
        // take the rows above and below it.
        private void ScrollablePanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (ElementTopVerticalScrollBar != null)
                return;
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            foreach (UIElement child in Children)
            {
                Grid.SetRow(child, 1);
            }
            ElementTopVerticalScrollBar = CreateScrollBar(0);
            ElementBottomVerticalScrollBar = CreateScrollBar(2);
        }

        private ScrollBar CreateScrollBar(int row)
        {
            ScrollBar scrollBar = new ScrollBar();
            scrollBar.Orientation = Orientation.Vertical;
            scrollBar.Height = ScrollBarHeight;
            scrollBar.Maximum = 0;
            scrollBar.SmallChange = 16;
            scrollBar.LargeChange = 16;
            scrollBar.Visibility = Visibility.Collapsed;
            Grid.SetRow(scrollBar, row);
            scrollBar.Scroll += new ScrollEventHandler(ScrollBar_Scroll);
            Children.Add(scrollBar);
            return scrollBar;
        }

        // Both scroll bars move the same offset, so they are kept in step.
        private void ScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            verticalOffset = e.NewValue;
            ElementTopVerticalScrollBar.Value = verticalOffset;
            ElementBottomVerticalScrollBar.Value = verticalOffset;
            foreach (UIElement child in Children)
            {
                FrameworkElement content = child as FrameworkElement;
                if (content != null && !(content is ScrollBar))
                    content.Margin = new Thickness(0, -verticalOffset, 0, 0);
            }
        }

        // The content's full height is measured without a limit before the rows share the
        // available height.
        protected override Size MeasureOverride(Size availableSize)
        {
            contentHeight = 0;
            foreach (UIElement child in Children)
            {
                if (child is ScrollBar)
                    continue;
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                contentHeight = Math.Max(contentHeight, child.DesiredSize.Height + verticalOffset);
            }
            return base.MeasureOverride(availableSize);
        }

        // The scroll bars show while the content is taller than the panel; only then do they
        // take their height off the viewport, and scroll over the part that does not fit.
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);
            if (ElementTopVerticalScrollBar != null)
            {
                double viewport = finalSize.Height;
                Visibility visibility = contentHeight > viewport ? Visibility.Visible : Visibility.Collapsed;
                if (visibility == Visibility.Visible)
                    viewport -= 2 * ScrollBarHeight;
                double overflow = Math.Max(0, contentHeight - viewport);
                foreach (ScrollBar scrollBar in new ScrollBar[] { ElementTopVerticalScrollBar, ElementBottomVerticalScrollBar })
                {
                    scrollBar.Maximum = overflow;
                    scrollBar.ViewportSize = viewport;
                    if (scrollBar.Visibility != visibility)
                        scrollBar.Visibility = visibility;
                }
            }
            return size;
        }
    }
}
