// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Elements: the visual tree, a plain layout pass, routed input events and hit testing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);

        private bool isLoaded;
        internal Size unclippedDesiredSize;
        private int measuredPass = -1;
        private Size measuredRoom;

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseWheelEventHandler MouseWheel;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        public Visibility Visibility { get { return (Visibility)this.GetValue(VisibilityProperty); } set { this.SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)this.GetValue(OpacityProperty); } set { this.SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)this.GetValue(IsHitTestVisibleProperty); } set { this.SetValue(IsHitTestVisibleProperty, value); } }
        public Geometry Clip { get { return (Geometry)this.GetValue(ClipProperty); } set { this.SetValue(ClipProperty, value); } }

        public Size DesiredSize { get; private set; }
        public Size RenderSize { get; internal set; }

        /// <summary>The element's parent in the visual tree.</summary>
        internal UIElement VisualParent { get; set; }
        /// <summary>The element's offset from its visual parent, set by Arrange.</summary>
        internal Point VisualOffset { get; set; }
        internal bool IsLoadedInternal { get { return this.isLoaded; } }

        /// <summary>The element's children in the visual tree.</summary>
        internal virtual IEnumerable<UIElement> VisualChildren { get { return Enumerable.Empty<UIElement>(); } }

        /// <summary>Whether only the part of the children inside the element's bounds takes the mouse.</summary>
        internal virtual bool ClipsToBounds { get { return false; } }

        /// <summary>Whether the element itself takes the mouse where its bounds hold the point.</summary>
        internal virtual bool HitTestSelf { get { return true; } }

        internal static void Attach(UIElement parent, UIElement child)
        {
            if (child == null) return;
            child.VisualParent = parent;
            // A DataContext inherited from the new parent reaches the child's bindings.
            if (child is FrameworkElement && !child.HasLocalValue(FrameworkElement.DataContextProperty)) child.Changed(FrameworkElement.DataContextProperty, null);
            LayoutManager.Invalidate();
        }

        internal static void Detach(UIElement child)
        {
            if (child == null) return;
            child.VisualParent = null;
            child.Unload();
            LayoutManager.Invalidate();
        }

        /// <summary>An element that leaves the tree raises Loaded again when it enters the live tree anew.</summary>
        private void Unload()
        {
            if (!this.isLoaded) return;
            this.isLoaded = false;
            foreach (UIElement child in this.VisualChildren.ToList()) child.Unload();
        }

        public bool CaptureMouse() { return InputManager.Capture(this); }

        public void ReleaseMouseCapture() { InputManager.ReleaseCapture(this); }

        public void Measure(Size availableSize)
        {
            if (this.Visibility == Visibility.Collapsed)
            {
                this.DesiredSize = this.unclippedDesiredSize = new Size();
                return;
            }
            if (LayoutManager.Measuring && this.measuredPass == LayoutManager.Pass && this.measuredRoom == availableSize) return;
            this.measuredPass = LayoutManager.Pass;
            this.measuredRoom = availableSize;
            Size desired = this.MeasureCore(availableSize);
            this.unclippedDesiredSize = desired;
            this.DesiredSize = new Size(Math.Max(0, Math.Min(desired.Width, availableSize.Width)), Math.Max(0, Math.Min(desired.Height, availableSize.Height)));
        }

        public void Arrange(Rect finalRect)
        {
            Size old = this.RenderSize;
            if (this.Visibility == Visibility.Collapsed)
            {
                this.RenderSize = new Size();
            }
            else
            {
                this.ArrangeCore(finalRect);
            }
            if (old.Width != this.RenderSize.Width || old.Height != this.RenderSize.Height) LayoutManager.SizeChangedQueue.Add(Tuple.Create(this, old));
        }

        internal virtual Size MeasureCore(Size availableSize) { return new Size(); }

        internal virtual void ArrangeCore(Rect finalRect)
        {
            this.VisualOffset = new Point(finalRect.X, finalRect.Y);
            this.RenderSize = new Size(finalRect.Width, finalRect.Height);
        }

        internal virtual void RaiseSizeChanged(Size oldSize) { }

        public void UpdateLayout() { LayoutManager.UpdateLayout(); }

        public void InvalidateMeasure() { LayoutManager.Invalidate(); }

        public void InvalidateArrange() { LayoutManager.Invalidate(); }

        /// <summary>
        /// Only layout offsets and popup offsets are summed in this stub, while Silverlight also
        /// applies render transforms along the way.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point me = this.AbsolutePosition();
            Point other = visual == null ? new Point() : visual.AbsolutePosition();
            return new TranslateTransform { X = me.X - other.X, Y = me.Y - other.Y };
        }

        /// <summary>The element's top left corner in root visual coordinates.</summary>
        internal Point AbsolutePosition()
        {
            double x = 0, y = 0;
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                x += e.VisualOffset.X;
                y += e.VisualOffset.Y;
                var popup = e.VisualParent as Controls.Primitives.Popup;
                if (popup != null)
                {
                    x += popup.HorizontalOffset;
                    y += popup.VerticalOffset;
                }
            }
            return new Point(x, y);
        }

        internal Rect AbsoluteBounds()
        {
            Point p = this.AbsolutePosition();
            return new Rect(p.X, p.Y, this.RenderSize.Width, this.RenderSize.Height);
        }

        /// <summary>Finds the topmost visible, hit-test-visible element at a root point.</summary>
        internal UIElement HitTest(Point point)
        {
            if (this.Visibility == Visibility.Collapsed || !this.IsHitTestVisible) return null;
            Rect bounds = this.AbsoluteBounds();
            if (this.ClipsToBounds && !bounds.Contains(point)) return null;
            // Only a RectangleGeometry clip limits hit testing here, and any other Clip geometry
            // is ignored, while Silverlight clips to it.
            var clip = this.Clip as RectangleGeometry;
            if (clip != null)
            {
                Rect r = clip.Rect;
                if (!new Rect(bounds.X + r.X, bounds.Y + r.Y, r.Width, r.Height).Contains(point)) return null;
            }
            foreach (UIElement child in this.VisualChildren.Select((c, i) => new { c, i }).OrderByDescending(x => Canvas.GetZIndex(x.c)).ThenByDescending(x => x.i).Select(x => x.c))
            {
                UIElement hit = child.HitTest(point);
                if (hit != null) return hit;
            }
            return this.HitTestSelf && bounds.Contains(point) ? this : null;
        }

        internal bool IsLive()
        {
            UIElement e = this;
            while (e.VisualParent != null) e = e.VisualParent;
            if (Application.Current != null && e == Application.Current.RootVisual) return true;
            var popup = e as Controls.Primitives.Popup;
            return popup != null && popup.IsOpen;
        }

        /// <summary>Applies templates and raises Loaded once for this element and the live elements under it.</summary>
        internal void Load(List<FrameworkElement> loaded)
        {
            var control = this as Control;
            if (control != null) control.ApplyTemplate();
            if (!this.isLoaded)
            {
                this.isLoaded = true;
                var fe = this as FrameworkElement;
                if (fe != null) loaded.Add(fe);
            }
            foreach (UIElement child in this.VisualChildren.ToList()) child.Load(loaded);
        }

        internal void RaiseMouseButton(MouseButtonEventArgs e, bool down)
        {
            var control = this as Control;
            // A disabled control takes no mouse input (its On... methods and handlers); the event goes on to its parents.
            if (control != null && !control.IsEnabled) return;
            if (control != null) { if (down) control.OnMouseLeftButtonDownInternal(e); else control.OnMouseLeftButtonUpInternal(e); }
            if (e.Handled) return;
            MouseButtonEventHandler handler = down ? this.MouseLeftButtonDown : this.MouseLeftButtonUp;
            if (handler != null) handler(this, e);
        }

        internal void RaiseMouseMove(MouseEventArgs e)
        {
            var control = this as Control;
            if (control != null && !control.IsEnabled) return;
            if (control != null) control.OnMouseMoveInternal(e);
            if (!e.Handled && this.MouseMove != null) this.MouseMove(this, e);
        }

        internal void RaiseMouseEnterLeave(MouseEventArgs e, bool enter)
        {
            var control = this as Control;
            if (control != null && !control.IsEnabled) return;
            if (control != null) { if (enter) control.OnMouseEnterInternal(e); else control.OnMouseLeaveInternal(e); }
            MouseEventHandler handler = enter ? this.MouseEnter : this.MouseLeave;
            if (handler != null) handler(this, e);
        }

        internal void RaiseMouseWheel(MouseWheelEventArgs e)
        {
            var control = this as Control;
            if (control != null && !control.IsEnabled) return;
            if (control != null) control.OnMouseWheelInternal(e);
            if (!e.Handled && this.MouseWheel != null) this.MouseWheel(this, e);
        }

        internal void RaiseKey(KeyEventArgs e, bool down)
        {
            var control = this as Control;
            if (control != null) { if (down) control.OnKeyDownInternal(e); else control.OnKeyUpInternal(e); }
            if (e.Handled) return;
            KeyEventHandler handler = down ? this.KeyDown : this.KeyUp;
            if (handler != null) handler(this, e);
        }

        internal void RaiseFocus(RoutedEventArgs e, bool got)
        {
            var control = this as Control;
            if (control != null) { if (got) control.OnGotFocusInternal(e); else control.OnLostFocusInternal(e); }
            RoutedEventHandler handler = got ? this.GotFocus : this.LostFocus;
            if (handler != null) handler(this, e);
        }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize) { this.PreviousSize = previousSize; this.NewSize = newSize; }
        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(OnStyleChanged));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);

        private ResourceDictionary resources;
        private readonly Dictionary<DependencyProperty, BindingExpression> bindings = new Dictionary<DependencyProperty, BindingExpression>();

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;

        public double Width { get { return (double)this.GetValue(WidthProperty); } set { this.SetValue(WidthProperty, value); } }
        public double Height { get { return (double)this.GetValue(HeightProperty); } set { this.SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)this.GetValue(MinWidthProperty); } set { this.SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)this.GetValue(MinHeightProperty); } set { this.SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)this.GetValue(MaxWidthProperty); } set { this.SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)this.GetValue(MaxHeightProperty); } set { this.SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)this.GetValue(MarginProperty); } set { this.SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)this.GetValue(HorizontalAlignmentProperty); } set { this.SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)this.GetValue(VerticalAlignmentProperty); } set { this.SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)this.GetValue(NameProperty); } set { this.SetValue(NameProperty, value); } }
        public object Tag { get { return this.GetValue(TagProperty); } set { this.SetValue(TagProperty, value); } }
        public object DataContext { get { return this.GetValue(DataContextProperty); } set { this.SetValue(DataContextProperty, value); } }
        public Style Style { get { return (Style)this.GetValue(StyleProperty); } set { this.SetValue(StyleProperty, value); } }
        public Cursor Cursor { get { return (Cursor)this.GetValue(CursorProperty); } set { this.SetValue(CursorProperty, value); } }

        public double ActualWidth { get { return this.RenderSize.Width; } }
        public double ActualHeight { get { return this.RenderSize.Height; } }

        /// <summary>The logical parent: the element whose content, child or children this is.</summary>
        public DependencyObject Parent { get; internal set; }

        /// <summary>The control whose template built this element.</summary>
        internal DependencyObject TemplatedParent { get; set; }

        /// <summary>The names registered in this element's scope; set on scope roots only.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        public ResourceDictionary Resources
        {
            get { return this.resources ?? (this.resources = new ResourceDictionary()); }
            set { this.resources = value; }
        }

        internal bool HasResources { get { return this.resources != null; } }

        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found)) return found;
                if (fe != null && fe.NameScope != null && fe.TemplatedParent == null && e != this) break;
            }
            return null;
        }

        /// <summary>Looks a resource up through this element's ancestors, then the application.</summary>
        internal object FindResource(object key)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                if (fe != null && fe.HasResources && fe.Resources.Contains(key)) return fe.Resources[key];
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
            return null;
        }

        /// <summary>
        /// Returns nothing in this stub, unlike Silverlight, where SetBinding returns the
        /// BindingExpressionBase it creates.
        /// </summary>
        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(this, dp, binding);
            this.bindings[dp] = expression;
            expression.UpdateTarget();
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            BindingExpression expression;
            return this.bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        public virtual void OnApplyTemplate() { }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();
            foreach (UIElement child in this.VisualChildren)
            {
                child.Measure(availableSize);
                size.Width = Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = Math.Max(size.Height, child.DesiredSize.Height);
            }
            return size;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.VisualChildren) child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        internal override Size MeasureCore(Size availableSize)
        {
            Thickness m = this.Margin;
            double minW = this.MinWidth, maxW = this.MaxWidth, minH = this.MinHeight, maxH = this.MaxHeight;
            double w = Math.Max(0, availableSize.Width - m.Left - m.Right), h = Math.Max(0, availableSize.Height - m.Top - m.Bottom);
            if (!double.IsNaN(this.Width)) w = this.Width;
            if (!double.IsNaN(this.Height)) h = this.Height;
            w = Math.Max(minW, Math.Min(maxW, w));
            h = Math.Max(minH, Math.Min(maxH, h));
            Size desired = this.MeasureOverride(new Size(w, h));
            double dw = double.IsNaN(this.Width) ? desired.Width : this.Width;
            double dh = double.IsNaN(this.Height) ? desired.Height : this.Height;
            dw = Math.Max(minW, Math.Min(maxW, dw));
            dh = Math.Max(minH, Math.Min(maxH, dh));
            return new Size(dw + m.Left + m.Right, dh + m.Top + m.Bottom);
        }

        internal override void ArrangeCore(Rect finalRect)
        {
            Thickness m = this.Margin;
            double availW = Math.Max(0, finalRect.Width - m.Left - m.Right), availH = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double w = this.HorizontalAlignment == HorizontalAlignment.Stretch ? availW : Math.Min(availW, Math.Max(0, this.unclippedDesiredSize.Width - m.Left - m.Right));
            double h = this.VerticalAlignment == VerticalAlignment.Stretch ? availH : Math.Min(availH, Math.Max(0, this.unclippedDesiredSize.Height - m.Top - m.Bottom));
            if (!double.IsNaN(this.Width)) w = this.Width;
            if (!double.IsNaN(this.Height)) h = this.Height;
            w = Math.Max(this.MinWidth, Math.Min(this.MaxWidth, w));
            h = Math.Max(this.MinHeight, Math.Min(this.MaxHeight, h));
            Size size = this.ArrangeOverride(new Size(w, h));
            double x = finalRect.X + m.Left, y = finalRect.Y + m.Top;
            if (this.HorizontalAlignment == HorizontalAlignment.Center || this.HorizontalAlignment == HorizontalAlignment.Stretch) x += Math.Max(0, (availW - size.Width) / 2);
            else if (this.HorizontalAlignment == HorizontalAlignment.Right) x += Math.Max(0, availW - size.Width);
            if (this.VerticalAlignment == VerticalAlignment.Center || this.VerticalAlignment == VerticalAlignment.Stretch) y += Math.Max(0, (availH - size.Height) / 2);
            else if (this.VerticalAlignment == VerticalAlignment.Bottom) y += Math.Max(0, availH - size.Height);
            this.VisualOffset = new Point(x, y);
            this.RenderSize = size;
        }

        internal override void RaiseSizeChanged(Size oldSize)
        {
            if (this.SizeChanged != null) this.SizeChanged(this, new SizeChangedEventArgs(oldSize, this.RenderSize));
        }

        internal void RaiseLoaded()
        {
            if (this.Loaded != null) this.Loaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal override bool TryGetStyleValue(DependencyProperty dp, out object value)
        {
            value = null;
            if (dp == StyleProperty) return false;
            Style style = this.Style ?? this.ImplicitStyle;
            return style != null && style.TryGetValue(dp, out value);
        }

        /// <summary>The default style of a control, found by its DefaultStyleKey.</summary>
        internal virtual Style ImplicitStyle { get { return null; } }

        internal override bool TryGetInheritedValue(DependencyProperty dp, out object value)
        {
            value = null;
            // Only DataContext inherits in this stub, while Silverlight also passes inherited
            // properties such as a control's font settings down the tree.
            if (dp != DataContextProperty) return false;
            for (UIElement e = this.VisualParent; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                if (fe != null && fe.HasLocalValue(DataContextProperty)) { value = fe.GetValue(DataContextProperty); return true; }
            }
            return false;
        }

        /// <summary>A DataContext change reaches the elements below that inherit it (their bindings listen).</summary>
        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp != DataContextProperty) return;
            foreach (FrameworkElement child in this.VisualChildren.OfType<FrameworkElement>().ToList())
                if (!child.HasLocalValue(DataContextProperty)) child.Changed(DataContextProperty, oldValue);
        }

        private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FrameworkElement)d).StyleValuesChanged((Style)e.OldValue, (Style)e.NewValue);
        }

        /// <summary>Tells the properties a style change touched that their value may have changed.</summary>
        internal void StyleValuesChanged(Style oldStyle, Style newStyle)
        {
            var props = new HashSet<DependencyProperty>();
            if (oldStyle != null) props.UnionWith(oldStyle.Properties);
            if (newStyle != null) props.UnionWith(newStyle.Properties);
            foreach (DependencyProperty dp in props)
            {
                object old;
                if (this.HasLocalValue(dp)) old = this.ReadLocalValue(dp);
                else if (oldStyle == null || !oldStyle.TryGetValue(dp, out old)) old = dp.GetDefault();
                this.Changed(dp, old);
            }
        }
    }
}
