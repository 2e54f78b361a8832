/*
 * Tests that an IndicatorButton switches its fore and stroke brushes between the normal and
 * highlight colours as the mouse enters and leaves it. They also check that the Rectangle shown as
 * its first visual child paints with those same brushes. Each test builds the button through Start
 * and then moves the mouse through the host to a point inside the button and a point outside it. A
 * colour changed while the pointer is already over the button only shows after the next leave and
 * enter.
 */
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using RalleLio.Silverlight.Controls;
using Xunit;

namespace RalleLio.Silverlight.Controls.Tests
{
    public class IndicatorButtonTests
    {
        /// <summary>
        /// Four different opaque colours, so each assertion can tell which of the four colour
        /// properties a brush came from.
        /// </summary>
        private static readonly Color Normal = Color.FromArgb(255, 10, 20, 30);
        private static readonly Color NormalStroke = Color.FromArgb(255, 40, 50, 60);
        private static readonly Color Highlight = Color.FromArgb(255, 200, 100, 0);
        private static readonly Color HighlightStroke = Color.FromArgb(255, 0, 100, 200);

        /// <summary>A button at (10,10), 20 by 20, on a canvas under the host's root visual.</summary>
        private static IndicatorButton Start(out StandInHost host)
        {
            var button = new IndicatorButton
            {
                Width = 20,
                Height = 20,
                NormalForeColor = Normal,
                NormalStrokeForeColor = NormalStroke,
                HighlightForeColor = Highlight,
                HighlightStrokeForeColor = HighlightStroke
            };
            // The button covers 10..30 on both axes, so 15,15 is inside it and 100,100 is outside
            // it.
            Canvas.SetLeft(button, 10);
            Canvas.SetTop(button, 10);
            var root = new Canvas();
            root.Children.Add(button);
            host = new StandInHost(root, 200, 200);
            return button;
        }

        /// <summary>
        /// The cast is unchecked, so it throws if a brush is not a SolidColorBrush.
        /// </summary>
        private static Color ColorOf(Brush brush) { return ((SolidColorBrush)brush).Color; }

        [Fact]
        public void MouseOverHighlightsTheBrushesAndLeavingRestoresTheNormalColours()
        {
            StandInHost host;
            IndicatorButton button = Start(out host);
            // The cast throws if the first visual child of the button is not a Rectangle.
            var shape = (Rectangle)VisualTreeHelper.GetChild(button, 0);

            host.MouseMove(15, 15);
            Assert.Equal(Highlight, ColorOf(button.ForeBrush));
            Assert.Equal(HighlightStroke, ColorOf(button.StrokeBrush));
            Assert.Equal(Highlight, ColorOf(shape.Fill));
            Assert.Equal(HighlightStroke, ColorOf(shape.Stroke));

            // Leaving restores both brushes; only the shape's fill is checked here, and the stroke
            // follows the same brush.
            host.MouseMove(100, 100);
            Assert.Equal(Normal, ColorOf(button.ForeBrush));
            Assert.Equal(NormalStroke, ColorOf(button.StrokeBrush));
            Assert.Equal(Normal, ColorOf(shape.Fill));
        }

        [Fact]
        public void ChangingAColourRepaintsOnlyAtTheNextEnterOrLeave()
        {
            StandInHost host;
            IndicatorButton button = Start(out host);
            host.MouseMove(15, 15);
            Color other = Color.FromArgb(255, 1, 2, 3);

            // The button is already highlighted, so the new colour is stored but not yet used; the
            // leave and re-enter below apply it.
            button.HighlightForeColor = other;
            Assert.Equal(Highlight, ColorOf(button.ForeBrush));

            host.MouseMove(100, 100);
            host.MouseMove(15, 15);
            Assert.Equal(other, ColorOf(button.ForeBrush));
        }
    }
}
