// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Buttons, toggles, ranges, scroll bars, thumbs, selectors, popups, scroll viewers and tooltips.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows
{
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { this.OldValue = oldValue; this.NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(ButtonBase), null);

        /// <summary>
        /// There is no ClickMode here: Click comes only on a release over the button, which matches
        /// Silverlight's default ClickMode.Release. The Hover and Press modes are not offered.
        /// </summary>
        public event RoutedEventHandler Click;

        public bool IsPressed { get { return (bool)this.GetValue(IsPressedProperty); } protected set { this.SetValue(IsPressedProperty, value); } }

        protected virtual void OnClick()
        {
            if (this.Click != null) this.Click(this, new RoutedEventArgs { OriginalSource = this });
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            this.Focus();
            this.CaptureMouse();
            this.IsPressed = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!this.IsPressed) return;
            e.Handled = true;
            this.IsPressed = false;
            this.ReleaseMouseCapture();
            if (this.AbsoluteBounds().Contains(e.GetPosition(null))) this.OnClick();
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked { get { return (bool?)this.GetValue(IsCheckedProperty); } set { this.SetValue(IsCheckedProperty, value); } }

        protected override void OnClick()
        {
            this.OnToggle();
            base.OnClick();
        }

        /// <summary>
        /// A null IsChecked turns true here. Silverlight's ToggleButton has IsThreeState, and while
        /// that is false its toggle turns null into false.
        /// </summary>
        protected virtual void OnToggle() { this.IsChecked = this.IsChecked != true; }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ToggleButton)d;
            // A change to null raises Unchecked here. Silverlight raises its Indeterminate event
            // in that case, and this class has no such event.
            RoutedEventHandler handler = (bool?)e.NewValue == true ? button.Checked : button.Unchecked;
            if (handler != null) handler(button, new RoutedEventArgs { OriginalSource = button });
        }
    }

    public class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0, OnRangeChanged));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, OnValueChanged));
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(RangeBase), new PropertyMetadata(0.1));
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum { get { return (double)this.GetValue(MinimumProperty); } set { this.SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)this.GetValue(MaximumProperty); } set { this.SetValue(MaximumProperty, value); } }
        public double Value { get { return (double)this.GetValue(ValueProperty); } set { this.SetValue(ValueProperty, value); } }
        public double SmallChange { get { return (double)this.GetValue(SmallChangeProperty); } set { this.SetValue(SmallChangeProperty, value); } }
        public double LargeChange { get { return (double)this.GetValue(LargeChangeProperty); } set { this.SetValue(LargeChangeProperty, value); } }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            if (this.ValueChanged != null) this.ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var range = (RangeBase)d;
            double v = Math.Max(range.Minimum, Math.Min(range.Maximum, (double)e.NewValue));
            if (v != (double)e.NewValue) { range.SetValue(ValueProperty, v); return; }
            range.OnValueChanged((double)e.OldValue, v);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var range = (RangeBase)d;
            if (range.Maximum < range.Minimum) range.Maximum = range.Minimum;
            double v = Math.Max(range.Minimum, Math.Min(range.Maximum, range.Value));
            if (v != range.Value) range.Value = v;
        }
    }

    public enum ScrollEventType { SmallDecrement, SmallIncrement, LargeDecrement, LargeIncrement, ThumbPosition, ThumbTrack, First, Last, EndScroll }

    public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);

    public class ScrollEventArgs : RoutedEventArgs
    {
        public ScrollEventArgs(ScrollEventType scrollEventType, double newValue) { this.ScrollEventType = scrollEventType; this.NewValue = newValue; }
        public ScrollEventType ScrollEventType { get; private set; }
        public double NewValue { get; private set; }
    }

    /// <summary>A scroll bar: a click before or after the thumb pages by LargeChange; the thumb drags.</summary>
    public class ScrollBar : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ScrollBar), null);
        public static readonly DependencyProperty ViewportSizeProperty = DependencyProperty.Register("ViewportSize", typeof(double), typeof(ScrollBar), null);

        public event ScrollEventHandler Scroll;

        public ScrollBar() { this.IsTabStop = false; }

        public Orientation Orientation { get { return (Orientation)this.GetValue(OrientationProperty); } set { this.SetValue(OrientationProperty, value); } }
        public double ViewportSize { get { return (double)this.GetValue(ViewportSizeProperty); } set { this.SetValue(ViewportSizeProperty, value); } }

        internal override bool HitTestSelf { get { return true; } }

        /// <summary>Moves to a value as the user would and raises Scroll.</summary>
        internal void ScrollTo(double value, ScrollEventType type)
        {
            this.Value = value;
            if (this.Scroll != null) this.Scroll(this, new ScrollEventArgs(type, this.Value));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled) return;
            e.Handled = true;
            Point p = e.GetPosition(this);
            double along = this.Orientation == Orientation.Horizontal ? p.X / Math.Max(1, this.ActualWidth) : p.Y / Math.Max(1, this.ActualHeight);
            double at = this.Minimum + along * (this.Maximum - this.Minimum);
            bool up = at < this.Value;
            // The bar moves one LargeChange step per press, starting from the current Value.
            // Silverlight's bar pages through repeat buttons in its template, which keep stepping
            // while the button is held.
            this.ScrollTo(this.Value + (up ? -this.LargeChange : this.LargeChange), up ? ScrollEventType.LargeDecrement : ScrollEventType.LargeIncrement);
        }

        /// <summary>Follows a dragged thumb: the offset in pixels is turned into a value.</summary>
        internal void OnThumbDrag(Thumb thumb, double pixels, bool done)
        {
            double track = this.Orientation == Orientation.Horizontal ? this.ActualWidth - thumb.ActualWidth : this.ActualHeight - thumb.ActualHeight;
            if (track > 0) this.Value += pixels * (this.Maximum - this.Minimum) / track;
            if (this.Scroll != null) this.Scroll(this, new ScrollEventArgs(done ? ScrollEventType.EndScroll : ScrollEventType.ThumbTrack, this.Value));
        }
    }

    /// <summary>A thumb the user drags; inside a ScrollBar's template it moves the bar's value.</summary>
    public class Thumb : Control
    {
        private Point last;

        /// <summary>
        /// IsDragging is the only drag state exposed. There are no DragStarted, DragDelta or
        /// DragCompleted events, unlike Silverlight's Thumb, and outside a ScrollBar's template a
        /// drag changes nothing.
        /// </summary>
        public bool IsDragging { get; private set; }

        internal override bool HitTestSelf { get { return true; } }

        /// <summary>
        /// The drag ends without raising any event. Silverlight's CancelDrag raises DragCompleted
        /// with Canceled set.
        /// </summary>
        public void CancelDrag()
        {
            if (!this.IsDragging) return;
            this.IsDragging = false;
            this.ReleaseMouseCapture();
        }

        private ScrollBar Bar { get { return this.TemplatedParent as ScrollBar; } }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            this.last = e.GetPosition(null);
            this.IsDragging = this.CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!this.IsDragging) return;
            Point p = e.GetPosition(null);
            if (this.Bar != null) this.Bar.OnThumbDrag(this, this.Bar.Orientation == Orientation.Horizontal ? p.X - this.last.X : p.Y - this.last.Y, false);
            this.last = p;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!this.IsDragging) return;
            this.IsDragging = false;
            this.ReleaseMouseCapture();
            if (this.Bar != null) this.Bar.OnThumbDrag(this, 0, true);
        }
    }

    public class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexChanged));

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// SelectedIndex is not shifted or cleared when Items change. Silverlight's Selector keeps
        /// the selection on the same item as the collection changes.
        /// </summary>
        public int SelectedIndex { get { return (int)this.GetValue(SelectedIndexProperty); } set { this.SetValue(SelectedIndexProperty, value); } }

        public object SelectedItem
        {
            get { return this.SelectedIndex >= 0 && this.SelectedIndex < this.Items.Count ? this.Items[this.SelectedIndex] : null; }
            set { this.SelectedIndex = this.Items.IndexOf(value); }
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            int oldIndex = (int)e.OldValue, newIndex = (int)e.NewValue;
            var removed = new List<object>();
            var added = new List<object>();
            if (oldIndex >= 0 && oldIndex < selector.Items.Count) removed.Add(selector.Items[oldIndex]);
            if (newIndex >= 0 && newIndex < selector.Items.Count) added.Add(selector.Items[newIndex]);
            if (selector.SelectionChanged != null) selector.SelectionChanged(selector, new SelectionChangedEventArgs(removed, added));
        }
    }

    /// <summary>Shows its Child above everything else, at its own place plus its offsets, while IsOpen.</summary>
    public class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(OnIsOpenChanged));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), new PropertyMetadata(OnOffsetChanged));
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), new PropertyMetadata(OnOffsetChanged));

        public event EventHandler Opened;
        public event EventHandler Closed;

        public UIElement Child { get { return (UIElement)this.GetValue(ChildProperty); } set { this.SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)this.GetValue(IsOpenProperty); } set { this.SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get { return (double)this.GetValue(HorizontalOffsetProperty); } set { this.SetValue(HorizontalOffsetProperty, value); } }
        public double VerticalOffset { get { return (double)this.GetValue(VerticalOffsetProperty); } set { this.SetValue(VerticalOffsetProperty, value); } }

        internal override bool HitTestSelf { get { return false; } }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            if (e.OldValue != null) Detach((UIElement)e.OldValue);
            var element = e.NewValue as FrameworkElement;
            if (element != null) element.Parent = popup;
            Attach(popup, (UIElement)e.NewValue);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            LayoutManager.OpenPopups.Remove(popup);
            if ((bool)e.NewValue) LayoutManager.OpenPopups.Add(popup);
            LayoutManager.Invalidate();
            EventHandler handler = (bool)e.NewValue ? popup.Opened : popup.Closed;
            if (handler != null) handler(popup, EventArgs.Empty);
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { LayoutManager.Invalidate(); }
    }
}

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(System.Collections.IList removedItems, System.Collections.IList addedItems) { this.RemovedItems = removedItems; this.AddedItems = addedItems; }
        public System.Collections.IList AddedItems { get; private set; }
        public System.Collections.IList RemovedItems { get; private set; }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), null);

        public RadioButton()
        {
            this.Checked += (s, e) => this.UncheckOthers();
        }

        public string GroupName { get { return (string)this.GetValue(GroupNameProperty); } set { this.SetValue(GroupNameProperty, value); } }

        protected override void OnToggle() { this.IsChecked = true; }

        /// <summary>Unchecks the buttons of the same group (or, with no group, of the same parent).</summary>
        private void UncheckOthers()
        {
            // Only sibling buttons in the same Panel are unchecked, even when GroupName is set. In
            // Silverlight, buttons that share a GroupName form one group across the whole visual
            // root, and grouping by parent applies only when GroupName is unset.
            var parent = this.Parent as Panel;
            if (parent == null) return;
            foreach (RadioButton other in parent.Children.OfType<RadioButton>())
                if (other != this && other.GroupName == this.GroupName) other.IsChecked = false;
        }
    }

    /// <summary>
    /// The ComboBox is empty here, with no drop-down, no IsDropDownOpen and no item containers,
    /// unlike Silverlight's ComboBox.
    /// </summary>
    public class ComboBox : Selector
    {
    }

    /// <summary>
    /// This ToolTip has no IsOpen, Placement or offsets, all of which Silverlight's ToolTip has.
    /// </summary>
    public class ToolTip : ContentControl
    {
    }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    /// <summary>Shows part of its content: the content takes the room it wants, from the top left.</summary>
    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)this.GetValue(VerticalScrollBarVisibilityProperty); } set { this.SetValue(VerticalScrollBarVisibilityProperty, value); } }

        internal override bool ClipsToBounds { get { return true; } }
        /// <summary>
        /// The extents are recorded, but there is no HorizontalOffset, VerticalOffset,
        /// ScrollToVerticalOffset or HorizontalScrollBarVisibility. The content is therefore never
        /// scrolled, and its width is always bounded, whereas Silverlight's ScrollViewer has all of
        /// these.
        /// </summary>
        public double ExtentHeight { get; private set; }
        public double ExtentWidth { get; private set; }

        public void InvalidateScrollInfo() { LayoutManager.Invalidate(); }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool v = this.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled;
            Size inner = new Size(availableSize.Width, v ? double.PositiveInfinity : availableSize.Height);
            Size size = new Size();
            foreach (UIElement child in this.VisualChildren) { child.Measure(inner); size = child.DesiredSize; }
            this.ExtentWidth = size.Width;
            this.ExtentHeight = size.Height;
            return new Size(Math.Min(size.Width, availableSize.Width), Math.Min(size.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.VisualChildren)
                child.Arrange(new Rect(0, 0, Math.Max(finalSize.Width, this.ExtentWidth), Math.Max(finalSize.Height, this.ExtentHeight)));
            return finalSize;
        }
    }
}
