// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Colours, brushes, images, geometry, transforms and the visual tree helper (nothing is drawn).
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        /// <summary>Reads #RGB, #ARGB, #RRGGBB, #AARRGGBB or a name of Colors.</summary>
        internal static Color Parse(string text)
        {
            text = text.Trim();
            if (!text.StartsWith("#"))
            {
                var property = typeof(Colors).GetProperty(text, Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.IgnoreCase);
                if (property == null) throw new FormatException("Unknown colour " + text);
                return (Color)property.GetValue(null);
            }
            string hex = text.Substring(1);
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", this.A, this.R, this.G, this.B); }
    }

    /// <summary>
    /// Only six colours are defined here, so Color.Parse knows only these names. Silverlight's
    /// Colors also has Brown, Cyan, DarkGray, Green, LightGray, Magenta, Orange, Purple and Yellow.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
    }

    /// <summary>
    /// Brush is empty here. Silverlight's Brush also has Opacity, Transform and RelativeTransform.
    /// </summary>
    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { this.Color = color; }

        public Color Color { get { return (Color)this.GetValue(ColorProperty); } set { this.SetValue(ColorProperty, value); } }

        public override string ToString() { return this.Color.ToString(); }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class Geometry : DependencyObject
    {
    }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public class TranslateTransform : Transform
    {
        /// <summary>
        /// X and Y are plain properties here, so setting them raises no change notice. In
        /// Silverlight they are backed by the XProperty and YProperty dependency properties.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }

        public override Point Transform(Point point) { return new Point(point.X + this.X, point.Y + this.Y); }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count();
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? null : element.VisualParent;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        /// <summary>Reads the image data (it is kept, never decoded: nothing is drawn here).</summary>
        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            this.Data = copy.ToArray();
        }

        internal byte[] Data { get; private set; }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { this.UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}
