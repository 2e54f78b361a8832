// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
namespace System.Windows
{
    /// <summary>An x and y pair of coordinates.</summary>
    public struct Point
    {
        public Point(double x, double y) { this.X = x; this.Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point && this == (Point)o; }
        public override int GetHashCode() { return this.X.GetHashCode() ^ this.Y.GetHashCode(); }
        public override string ToString() { return this.X + "," + this.Y; }
    }
}
