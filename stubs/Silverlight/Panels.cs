// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Panels and the plain elements: Canvas, StackPanel, Grid, Border, TextBlock, Image, TextBox.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>A panel's children; adding sets the parent, removing clears it.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            this.Adopt(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            this.Release(this[index]);
            base.SetItem(index, item);
            this.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            this.Release(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this) this.Release(item);
            base.ClearItems();
        }

        private void Adopt(UIElement item)
        {
            var fe = item as FrameworkElement;
            // An element that already has a parent keeps that parent and is still added.
            // Silverlight throws an InvalidOperationException when an element that is already the
            // child of another element is added.
            if (fe != null && fe.Parent == null) fe.Parent = this.owner;
            UIElement.Attach(this.owner, item);
        }

        private void Release(UIElement item)
        {
            var fe = item as FrameworkElement;
            if (fe != null && fe.Parent == this.owner) fe.Parent = null;
            if (item.VisualParent == this.owner) UIElement.Detach(item);
        }
    }

    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        private readonly UIElementCollection children;

        public Panel() { this.children = new UIElementCollection(this); }

        public UIElementCollection Children { get { return this.children; } }
        public Brush Background { get { return (Brush)this.GetValue(BackgroundProperty); } set { this.SetValue(BackgroundProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren { get { return this.children; } }

        internal override bool HitTestSelf { get { return this.Background != null; } }

        /// <summary>A panel places its children itself: the base arranges none and takes the size it is given.</summary>
        protected override Size ArrangeOverride(Size finalSize) { return finalSize; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        /// <summary>
        /// Only a getter is defined here. Silverlight's Canvas also has SetZIndex.
        /// </summary>
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in this.Children) child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.Children)
                child.Arrange(new Rect(GetLeft(child), GetTop(child), child.DesiredSize.Width, child.DesiredSize.Height));
            return finalSize;
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { LayoutManager.Invalidate(); }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);

        public Orientation Orientation { get { return (Orientation)this.GetValue(OrientationProperty); } set { this.SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            Size constraint = horizontal ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity);
            double along = 0, across = 0;
            foreach (UIElement child in this.Children)
            {
                child.Measure(constraint);
                along += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            double offset = 0;
            foreach (UIElement child in this.Children)
            {
                if (horizontal) { child.Arrange(new Rect(offset, 0, child.DesiredSize.Width, finalSize.Height)); offset += child.DesiredSize.Width; }
                else { child.Arrange(new Rect(0, offset, finalSize.Width, child.DesiredSize.Height)); offset += child.DesiredSize.Height; }
            }
            return finalSize;
        }
    }

    public class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Height { get { return (GridLength)this.GetValue(HeightProperty); } set { this.SetValue(HeightProperty, value); } }
        public double ActualHeight { get; internal set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public GridLength Width { get { return (GridLength)this.GetValue(WidthProperty); } set { this.SetValue(WidthProperty, value); } }
        public double ActualWidth { get; internal set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        private readonly List<RowDefinition> rowDefinitions = new List<RowDefinition>();
        private readonly List<ColumnDefinition> columnDefinitions = new List<ColumnDefinition>();

        /// <summary>
        /// These are plain lists, not Silverlight's RowDefinitionCollection and
        /// ColumnDefinitionCollection. The definitions here also lack MinHeight, MaxHeight,
        /// MinWidth and MaxWidth, so no size limits enter Sizes.
        /// </summary>
        public List<RowDefinition> RowDefinitions { get { return this.rowDefinitions; } }
        public List<ColumnDefinition> ColumnDefinitions { get { return this.columnDefinitions; } }


        /// <summary>
        /// SetRow is the only attached-property accessor of Grid defined here. Silverlight also has
        /// GetRow, GetColumn, SetColumn, GetRowSpan, SetRowSpan, GetColumnSpan and SetColumnSpan,
        /// so the other cell values must be set through SetValue.
        /// </summary>
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }

        private static int Cell(UIElement child, DependencyProperty index, int count) { return Math.Max(0, Math.Min(count - 1, (int)child.GetValue(index))); }

        private static int Span(UIElement child, DependencyProperty span, int start, int count) { return Math.Max(1, Math.Min(count - start, (int)child.GetValue(span))); }

        /// <summary>Sizes the rows or columns: pixels, then Auto (and Star where the room is unbounded) from the children's desired sizes, then stars share what is left.</summary>
        private double[] Sizes(List<GridLength> defs, double available, bool columns)
        {
            var sizes = new double[defs.Count];
            double fixedSum = 0, stars = 0;
            for (int i = 0; i < defs.Count; i++)
            {
                if (defs[i].IsAbsolute) sizes[i] = defs[i].Value;
                else if (defs[i].IsStar && !double.IsInfinity(available)) { stars += defs[i].Value; continue; }
                else sizes[i] = this.Largest(i, defs.Count, columns);
                fixedSum += sizes[i];
            }
            for (int i = 0; i < defs.Count && stars > 0; i++)
                if (defs[i].IsStar) sizes[i] = Math.Max(0, available - fixedSum) * defs[i].Value / stars;
            return sizes;
        }

        /// <summary>The largest desired size of the children that sit in one row or column alone.</summary>
        private double Largest(int index, int count, bool columns)
        {
            double size = 0;
            foreach (UIElement child in this.Children)
            {
                int start = Cell(child, columns ? ColumnProperty : RowProperty, count);
                if (start == index && Span(child, columns ? ColumnSpanProperty : RowSpanProperty, start, count) == 1)
                    size = Math.Max(size, columns ? child.DesiredSize.Width : child.DesiredSize.Height);
            }
            return size;
        }

        private List<GridLength> Columns()
        {
            return this.columnDefinitions.Count == 0 ? new List<GridLength> { new GridLength(1, GridUnitType.Star) } : this.columnDefinitions.Select(c => c.Width).ToList();
        }

        private List<GridLength> Rows()
        {
            return this.rowDefinitions.Count == 0 ? new List<GridLength> { new GridLength(1, GridUnitType.Star) } : this.rowDefinitions.Select(r => r.Height).ToList();
        }

        private static double Sum(double[] sizes, int start, int span) { return sizes.Skip(start).Take(span).Sum(); }

        /// <summary>The room a child is measured in: known where its cells have pixel sizes (or shared stars), else unbounded.</summary>
        private static double Room(List<GridLength> defs, double available, int start, int span)
        {
            if (defs.Skip(start).Take(span).Any(d => d.IsAuto || (d.IsStar && double.IsInfinity(available)))) return double.PositiveInfinity;
            double pixels = defs.Where(d => d.IsAbsolute).Sum(d => d.Value), stars = defs.Where(d => d.IsStar).Sum(d => d.Value);
            if (defs.Any(d => d.IsAuto) && defs.Skip(start).Take(span).Any(d => d.IsStar)) return double.PositiveInfinity;
            return defs.Skip(start).Take(span).Sum(d => d.IsAbsolute ? d.Value : Math.Max(0, available - pixels) * d.Value / stars);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            List<GridLength> cols = this.Columns(), rows = this.Rows();
            foreach (UIElement child in this.Children)
            {
                int c = Cell(child, ColumnProperty, cols.Count), r = Cell(child, RowProperty, rows.Count);
                child.Measure(new Size(Room(cols, availableSize.Width, c, Span(child, ColumnSpanProperty, c, cols.Count)), Room(rows, availableSize.Height, r, Span(child, RowSpanProperty, r, rows.Count))));
            }
            return new Size(this.Sizes(cols, double.PositiveInfinity, true).Sum(), this.Sizes(rows, double.PositiveInfinity, false).Sum());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            List<GridLength> cols = this.Columns(), rows = this.Rows();
            double[] w = this.Sizes(cols, finalSize.Width, true);
            double[] h = this.Sizes(rows, finalSize.Height, false);
            for (int i = 0; i < this.columnDefinitions.Count; i++) this.columnDefinitions[i].ActualWidth = w[i];
            for (int i = 0; i < this.rowDefinitions.Count; i++) this.rowDefinitions[i].ActualHeight = h[i];
            foreach (UIElement child in this.Children)
            {
                int c = Cell(child, ColumnProperty, cols.Count), r = Cell(child, RowProperty, rows.Count);
                child.Arrange(new Rect(Sum(w, 0, c), Sum(h, 0, r), Sum(w, c, Span(child, ColumnSpanProperty, c, cols.Count)), Sum(h, r, Span(child, RowSpanProperty, r, rows.Count))));
            }
            return finalSize;
        }
    }

    /// <summary>
    /// Silverlight's Border also has CornerRadius, which is absent here.
    /// </summary>
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child { get { return (UIElement)this.GetValue(ChildProperty); } set { this.SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)this.GetValue(BackgroundProperty); } set { this.SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)this.GetValue(BorderBrushProperty); } set { this.SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)this.GetValue(BorderThicknessProperty); } set { this.SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)this.GetValue(PaddingProperty); } set { this.SetValue(PaddingProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren { get { if (this.Child != null) yield return this.Child; } }

        internal override bool HitTestSelf { get { return this.Background != null; } }

        private Thickness Inner()
        {
            Thickness b = this.BorderThickness, p = this.Padding;
            return new Thickness(b.Left + p.Left, b.Top + p.Top, b.Right + p.Right, b.Bottom + p.Bottom);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Thickness t = this.Inner();
            Size size = new Size();
            if (this.Child != null)
            {
                this.Child.Measure(new Size(Math.Max(0, availableSize.Width - t.Left - t.Right), Math.Max(0, availableSize.Height - t.Top - t.Bottom)));
                size = this.Child.DesiredSize;
            }
            return new Size(size.Width + t.Left + t.Right, size.Height + t.Top + t.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Thickness t = this.Inner();
            if (this.Child != null) this.Child.Arrange(new Rect(t.Left, t.Top, Math.Max(0, finalSize.Width - t.Left - t.Right), Math.Max(0, finalSize.Height - t.Top - t.Bottom)));
            return finalSize;
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = (Border)d;
            if (e.OldValue != null) Detach((UIElement)e.OldValue);
            var element = e.NewValue as FrameworkElement;
            // The new child's Parent is set even when it already has one. Silverlight throws an
            // InvalidOperationException for a child that already belongs to another element.
            if (element != null) element.Parent = border;
            Attach(border, (UIElement)e.NewValue);
        }
    }

    /// <summary>Text; with no fonts here its size follows one fixed rule (see TextRule).</summary>
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);

        public string Text { get { return (string)this.GetValue(TextProperty); } set { this.SetValue(TextProperty, value); } }
        public Brush Foreground { get { return (Brush)this.GetValue(ForegroundProperty); } set { this.SetValue(ForegroundProperty, value); } }

        /// <summary>
        /// availableSize is ignored, and there is no TextWrapping, FontSize or FontFamily here.
        /// Text therefore breaks only at a newline, and its size never depends on a font, unlike
        /// Silverlight's TextBlock.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) { return TextRule.Measure(this.Text); }
    }

    /// <summary>The one rule that sizes text here: 7 px a character, 16 px a line.</summary>
    internal static class TextRule
    {
        internal const double CharWidth = 7, LineHeight = 16;

        internal static Size Measure(string text)
        {
            if (string.IsNullOrEmpty(text)) return new Size(0, LineHeight);
            string[] lines = text.Split('\n');
            return new Size(lines.Max(l => l.TrimEnd('\r').Length) * CharWidth, lines.Length * LineHeight);
        }
    }

    /// <summary>
    /// There is no MeasureOverride or Stretch here, so the bitmap never sets the element's size.
    /// Silverlight's Image sizes itself from its Source as Stretch directs.
    /// </summary>
    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);
        public ImageSource Source { get { return (ImageSource)this.GetValue(SourceProperty); } set { this.SetValue(SourceProperty, value); } }
    }

    /// <summary>
    /// This TextBox has no typing, caret, selection or TextChanged event. Silverlight's TextBox is
    /// edited from the keyboard and raises TextChanged.
    /// </summary>
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty));
        public string Text { get { return (string)this.GetValue(TextProperty); } set { this.SetValue(TextProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size text = TextRule.Measure(this.Text);
            Thickness p = this.Padding;
            return new Size(text.Width + p.Left + p.Right, text.Height + p.Top + p.Bottom);
        }

        internal override bool HitTestSelf { get { return true; } }
    }
}
