// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Shapes: they take the mouse where they have a fill or a stroke (nothing is drawn).
using System;
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Shape), new PropertyMetadata(1.0));

        public Brush Fill { get { return (Brush)this.GetValue(FillProperty); } set { this.SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)this.GetValue(StrokeProperty); } set { this.SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return (double)this.GetValue(StrokeThicknessProperty); } set { this.SetValue(StrokeThicknessProperty, value); } }

        /// <summary>
        /// Any fill or stroke makes the whole bounds take the mouse in this stub, while Silverlight
        /// tests only the painted geometry.
        /// </summary>
        internal override bool HitTestSelf { get { return this.Fill != null || this.Stroke != null; } }
    }

    public class Rectangle : Shape
    {
    }

    public class Line : Shape
    {
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(Line), null);
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(Line), null);
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(Line), null);
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(Line), null);

        public double X1 { get { return (double)this.GetValue(X1Property); } set { this.SetValue(X1Property, value); } }
        public double Y1 { get { return (double)this.GetValue(Y1Property); } set { this.SetValue(Y1Property, value); } }
        public double X2 { get { return (double)this.GetValue(X2Property); } set { this.SetValue(X2Property, value); } }
        public double Y2 { get { return (double)this.GetValue(Y2Property); } set { this.SetValue(Y2Property, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Math.Max(this.X1, this.X2), Math.Max(this.Y1, this.Y2));
        }
    }

    /// <summary>
    /// There is no MeasureOverride here, so a Path without Width or Height measures to zero, while
    /// Silverlight sizes it from its Data.
    /// </summary>
    public class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(Path), null);
        public Geometry Data { get { return (Geometry)this.GetValue(DataProperty); } set { this.SetValue(DataProperty, value); } }
    }
}
