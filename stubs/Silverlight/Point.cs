// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
namespace System.Windows
{
    /// <summary>An x and y pair of coordinates.</summary>
    public struct Point
    {
        public Point(double x, double y) { this.X = x; this.Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return this.X + "," + this.Y; }
    }
}
