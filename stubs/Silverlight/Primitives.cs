// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Plain value types and enumerations of the layout system.
using System;

namespace System.Windows
{
    public struct Size
    {
        /// <summary>
        /// Negative width or height is stored as given in this stub, while Silverlight throws
        /// ArgumentException.
        /// </summary>
        public Size(double width, double height) { this.Width = width; this.Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty { get { return new Size(double.NegativeInfinity, double.NegativeInfinity); } }
        public bool IsEmpty { get { return this.Width < 0; } }
        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && this == (Size)o; }
        public override int GetHashCode() { return this.Width.GetHashCode() ^ this.Height.GetHashCode(); }
        public override string ToString() { return this.Width + "," + this.Height; }
    }

    public struct Rect
    {
        /// <summary>
        /// Negative width or height is stored as given here, while Silverlight throws
        /// ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height) { this.X = x; this.Y = y; this.Width = width; this.Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public Rect(Point point1, Point point2)
            : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point1.X - point2.X), Math.Abs(point1.Y - point2.Y)) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return this.X; } }
        public double Top { get { return this.Y; } }
        /// <summary>
        /// On Empty, Right and Bottom give NaN here (positive plus negative infinity), unlike
        /// Silverlight, which returns negative infinity.
        /// </summary>
        public double Right { get { return this.X + this.Width; } }
        public double Bottom { get { return this.Y + this.Height; } }
        public static Rect Empty { get { return new Rect(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity); } }
        public bool IsEmpty { get { return this.Width < 0; } }
        public bool Contains(Point point)
        {
            return point.X >= this.X && point.X <= this.X + this.Width && point.Y >= this.Y && point.Y <= this.Y + this.Height;
        }
        public static bool operator ==(Rect a, Rect b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object o) { return o is Rect && this == (Rect)o; }
        public override int GetHashCode() { return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Width.GetHashCode() ^ this.Height.GetHashCode(); }
        public override string ToString() { return this.X + "," + this.Y + "," + this.Width + "," + this.Height; }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { this.Left = left; this.Top = top; this.Right = right; this.Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static bool operator ==(Thickness a, Thickness b) { return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom; }
        public static bool operator !=(Thickness a, Thickness b) { return !(a == b); }
        public override bool Equals(object o) { return o is Thickness && this == (Thickness)o; }
        public override int GetHashCode() { return this.Left.GetHashCode() ^ this.Top.GetHashCode() ^ this.Right.GetHashCode() ^ this.Bottom.GetHashCode(); }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    /// <summary>
    /// This stub has no equality operators or Equals override, unlike Silverlight's GridLength.
    /// </summary>
    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { this.Value = value; this.GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return this.GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return this.GridUnitType == GridUnitType.Star; } }
        public bool IsAbsolute { get { return this.GridUnitType == GridUnitType.Pixel; } }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { this.TimeSpan = timeSpan; this.HasTimeSpan = true; }
        /// <summary>
        /// Without a time span this stub returns TimeSpan.Zero, where Silverlight throws
        /// InvalidOperationException.
        /// </summary>
        public TimeSpan TimeSpan { get; private set; }
        public bool HasTimeSpan { get; private set; }
        public static Duration Automatic { get { return new Duration(); } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    /// <summary>
    /// Yes and No take the values 3 and 4 here, while in Silverlight they are 6 and 7.
    /// </summary>
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    /// <summary>Marks a named part a control's template is expected to hold.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    /// <summary>Names the type of the style a control's style property takes.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StyleTypedPropertyAttribute : Attribute
    {
        public string Property { get; set; }
        public Type StyleTargetType { get; set; }
    }

    /// <summary>Marks a visual state a control's template is expected to hold.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }
}
