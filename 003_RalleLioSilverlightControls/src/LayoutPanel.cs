using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Places children in one of four LayoutViewType modes: horizontal stack, vertical stack,
    /// horizontal wrap or vertical wrap. Measure and arrange must split wrapped lines the same way,
    /// so any change to the wrap constraint or the line-break test has to be made in both passes.
    /// </summary>
    public class LayoutPanel : Panel
    {
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(LayoutPanel), new PropertyMetadata(new PropertyChangedCallback(LayoutPanel.OnVerticalContentAlignmentPropertyChanged)));

        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(LayoutPanel), new PropertyMetadata(new PropertyChangedCallback(LayoutPanel.OnHorizontalContentAlignmentPropertyChanged)));

        public static readonly DependencyProperty LayoutOffsetProperty = DependencyProperty.Register("LayoutOffset", typeof(Thickness), typeof(LayoutPanel), new PropertyMetadata(new PropertyChangedCallback(LayoutPanel.OnLayoutOffsetPropertyChanged)));

        public static readonly DependencyProperty InitialOffsetProperty = DependencyProperty.Register("InitialOffset", typeof(Thickness), typeof(LayoutPanel), new PropertyMetadata(new PropertyChangedCallback(LayoutPanel.OnInitialOffsetPropertyChanged)));

        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(LayoutViewType), typeof(LayoutPanel), new PropertyMetadata(new PropertyChangedCallback(LayoutPanel.OnViewPropertyChanged)));

        /// <summary>
        /// NaN is the default and means "no override". When the value is NaN or negative, the wrap
        /// passes fall back to the size the layout system supplies.
        /// </summary>
        internal static readonly DependencyProperty WrapWidthProperty = DependencyProperty.Register("WrapWidth", typeof(double), typeof(LayoutPanel), new PropertyMetadata((object)double.NaN, new PropertyChangedCallback(LayoutPanel.OnWrapWidthPropertyChanged)));

        /// <summary>
        /// NaN is the default and means "no override". When the value is NaN or negative, the wrap
        /// passes fall back to the size the layout system supplies.
        /// </summary>
        internal static readonly DependencyProperty WrapHeightProperty = DependencyProperty.Register("WrapHeight", typeof(double), typeof(LayoutPanel), new PropertyMetadata((object)double.NaN, new PropertyChangedCallback(LayoutPanel.OnWrapHeightPropertyChanged)));
        
        /// <summary>
        /// Occurs when the arranged rectange of an element is beign confirmed. 
        /// End user coud use this event to modify the ArrangeRectange property of LayoutEventArgs class to change the position of arranged rectangle dimensions.
        /// </summary>
        public event EventHandler<LayoutEventArgs> ElementLayoutChanging;
        /// <summary>
        /// Occurs when the size of the content inside the <see cref="RalleLio.Silverlight.Controls.LayoutPanel"/> is measured.
        /// </summary>
        public event EventHandler<MeasureEventArgs> MeasureCalculating;

        /// <summary>
        /// Occurs when the arranged rectange of an element is beign confirmed.
        /// </summary>
        /// <param name="args"><see cref="LayoutEventArgs"/> object that contains the event data.</param>
        protected virtual void OnElementLayoutChanging(LayoutEventArgs args)
        {
            // Handlers receive the same LayoutEventArgs instance, so the stack arrange code can
            // read back a replaced ArrangeRectange after this call returns.
            if (ElementLayoutChanging != null)
            {
                ElementLayoutChanging(this, args);
            }
        }
        /// <summary>
        /// Occurs when the size of the content inside the <see cref="RalleLio.Silverlight.Controls.LayoutPanel"/> is measured.
        /// </summary>
        /// <param name="args"><see cref="MeasureEventArgs"/> object that contains the event data.</param>
        protected virtual void OnMeasureCalculating(MeasureEventArgs args)
        {
            // Handlers may replace ElementSize. MeasureOverride returns whatever value is left in
            // args after this call.
            if (MeasureCalculating != null)
            {
                MeasureCalculating(this, args);
            }
        }

        /// <summary>
        /// The View registration has no default value, so the constructor sets HorizontalStack
        /// explicitly. The mouse handlers are attached here once per instance.
        /// </summary>
        public LayoutPanel()
        {
            //Implements the constructor. 
            this.View = LayoutViewType.HorizontalStack;
            // Handlers are attached with instance methods and are never detached in the shown
            // code, so they live as long as the panel.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(LayoutPanel_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(LayoutPanel_MouseLeftButtonUp);
            this.MouseMove += new MouseEventHandler(LayoutPanel_MouseMove);

            
        }

        /// <summary>
        /// Gets the value which holds the scalling of the element.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.RegisterAttached("Scale", typeof(Size), typeof(LayoutPanel), null);

        /// <summary>
        /// Set the value which holds the scalling of the element.
        /// </summary>
        /// <param name="obj">The element to apply the scaling on.</param>
        /// <param name="scale">Thw scaling value.</param>
        public static void SetScale(DependencyObject obj, Size scale)
        {
            // Scale is an outward inflation in pixels, not a multiplier. Width is added on the
            // left and right, Height on the top and bottom. For example, a 50x20 slot at (10,10)
            // with Scale (2,3) is arranged as 54x26 at (8,7).
            obj.SetValue(ScaleProperty, scale);
        }
        /// <summary>
        /// Gets the value which holds the scalling of the element.
        /// </summary>
        /// <param name="obj">The element to get the scaling value on.</param>
        /// <returns>Returns the scallin value.</returns>
        public static Size GetScale(DependencyObject obj)
        {
            return (Size)obj.GetValue(ScaleProperty);
        }

        /// <summary>
        /// Gets or sets the type of the content layout viewing.
        /// </summary>
        public LayoutViewType View
        {
            get
            {
                return (LayoutViewType)this.GetValue(ViewProperty);
            }
            set
            {
                this.SetValue(ViewProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the initial offset of the content inside the <see cref="RalleLio.Silverlight.Controls.LayoutPanel"/>.
        /// </summary>
        public Thickness InitialOffset
        {
            get
            {
                return (Thickness)this.GetValue(InitialOffsetProperty);
            }
            set
            {
                this.SetValue(InitialOffsetProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the internal offset of the content inside the <see cref="RalleLio.Silverlight.Controls.LayoutPanel"/>.
        /// </summary>
        public Thickness LayoutOffset
        {
            get
            {
                return (Thickness)this.GetValue(LayoutOffsetProperty);
            }
            set
            {
                this.SetValue(LayoutOffsetProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the width of the wrap
        /// </summary>
        internal double WrapWidth
        {
            get
            {
                return (double)this.GetValue(WrapWidthProperty);
            }
            set
            {
                this.SetValue(WrapWidthProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the height of the wrap
        /// </summary>
        internal double WrapHeight
        {
            get
            {
                return (double)this.GetValue(WrapHeightProperty);
            }
            set
            {
                this.SetValue(WrapHeightProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the horizontal alignment of the content insade the <see cref="RalleLio.Silverlight.Controls.LayoutPanel"/>.
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get
            {
                return (HorizontalAlignment)this.GetValue(HorizontalContentAlignmentProperty);
            }
            set
            {
                this.SetValue(HorizontalContentAlignmentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the content insade the <see cref="RalleLio.Silverlight.Controls.LayoutPanel"/>.
        /// </summary>
        public VerticalAlignment VerticalContentAlignment
        {
            get
            {
                return (VerticalAlignment)this.GetValue(VerticalContentAlignmentProperty);
            }
            set
            {
                this.SetValue(VerticalContentAlignmentProperty, value);
            }
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for the Silverlight.Windows.Controls.Panel derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = 0;
            double height = 0;
            double x = 0;
            double y = 0;

            // arrangeSize is the size returned to the layout system. The stack helpers take it by
            // ref but never assign it, so the panel always reports this value.
            Size arrangeSize = base.ArrangeOverride(finalSize);
            
            //Layout the children.
            switch (this.View)
            {
                case LayoutViewType.HorizontalWrap:
                    // Same constraint rule as MeasureOverride: WrapHeight and WrapWidth replace
                    // the arranged size only when they are set and not negative. Keep the two in
                    // step or lines will break at different points in measure and arrange.
                    Size constraint = arrangeSize;
                    if (!double.IsNaN(this.WrapHeight) && this.WrapHeight >= 0)
                    {
                        constraint.Height = this.WrapHeight;
                    }
                    if (!double.IsNaN(this.WrapWidth) && this.WrapWidth >= 0)
                    {
                        constraint.Width = this.WrapWidth;
                    }
                    //Arrange the children in a HorizontalWrap manner.
                    this.ArrangeHorizontalWrap(constraint, arrangeSize);
                    break;
                case LayoutViewType.VerticalWrap:
                    // Same rule as the HorizontalWrap case: a non-negative WrapHeight or WrapWidth
                    // overrides the arranged size for line breaking only.
                    constraint = arrangeSize;
                    if (!double.IsNaN(this.WrapHeight) && this.WrapHeight >= 0)
                    {
                        constraint.Height = this.WrapHeight;
                    }
                    if (!double.IsNaN(this.WrapWidth) && this.WrapWidth >= 0)
                    {
                        constraint.Width = this.WrapWidth;
                    }
                    this.ArrangeVerticalWrap(constraint, arrangeSize);
                    break;
                // width, height, x and y are shared across the loop through ref. Each call leaves
                // the cursor where the next child starts, so the children must be processed in
                // index order.
                case LayoutViewType.HorizontalStack:
                    //Arrunge all the elements as an HorizontalStack.
                    for (int i = 0; i < this.Children.Count; i++)
                    {
                        //Process each element.
                        UIElement element = this.Children[i];
                        this.ArrangeElementsInHorizontalStack(ref width, ref height, ref x, ref y, ref arrangeSize, i, element);
                    }
                    break;
                case LayoutViewType.VerticalStack:
                    //Arrange all the elements as a VerticalStack.
                    for (int i = 0; i < this.Children.Count; i++)
                    {
                        //Process each element.
                        UIElement element = this.Children[i];
                        this.ArrangeElementsInVerticalStack(ref width, ref height, ref x, ref y, ref arrangeSize, i, element);
                    }
                    break;
            }
            return arrangeSize;
        }

        /// <summary>
        /// Places one child of a horizontal stack and advances the shared cursor. The row height is
        /// the tallest DesiredSize among all children, and it is computed once while height is
        /// still 0.
        /// </summary>
        private void ArrangeElementsInHorizontalStack(ref double width, ref double height, ref double x, ref double y, ref Size arrangeSize, int i, UIElement element)
        {
            double tmpWidth = 0;
            // This block runs on the first call, and again on any later call while every child
            // still has zero desired height. tmpWidth is only filled here and only read when i is
            // 0, so the alignment of the first child sees the full row width. That width includes
            // LayoutOffset.Left and Right for every child.
            if (height == 0)
            {
                for (int j = 0; j < this.Children.Count; j++)
                {
                    UIElement tmpElement = this.Children[j];
                    height = Math.Max(height, tmpElement.DesiredSize.Height);
                    tmpWidth += tmpElement.DesiredSize.Width + this.LayoutOffset.Left + this.LayoutOffset.Right;
                }
            }
            // Alignment is resolved only for the first child. Every later child continues from the
            // x that the previous call left behind.
            if (i == 0)
            {
                x = this.InitialOffset.Left;
                y = this.InitialOffset.Top;

                //Process the vertical layout.
                switch (this.VerticalContentAlignment)
                {
                    case VerticalAlignment.Top: y = this.InitialOffset.Top;
                        break;
                    case VerticalAlignment.Bottom: y = arrangeSize.Height - height - this.InitialOffset.Bottom;
                        break;
                    // Centres the row in the space left over and then adds half of each vertical
                    // InitialOffset. For example, a height of 100, a row of 40, Top 10 and Bottom
                    // 6 give 30 + 5 + 3 = 38.
                    case VerticalAlignment.Center: y = (arrangeSize.Height - height) / 2 + this.InitialOffset.Top / 2
                   + this.InitialOffset.Bottom / 2;
                        break;
                    case VerticalAlignment.Stretch: y = this.InitialOffset.Top;
                        break;
                }

                //Process the horizontal layout.
                switch (this.HorizontalContentAlignment)
                {
                    case HorizontalAlignment.Left: x = this.InitialOffset.Left;
                        break;
                    // tmpWidth already includes LayoutOffset for every child, so right alignment
                    // leaves room for the spacing as well.
                    case HorizontalAlignment.Right: x = arrangeSize.Width - tmpWidth - this.InitialOffset.Right;
                        break;
                    // No Stretch case is needed here. Stretch leaves x at InitialOffset.Left, and
                    // the width is handled further down.
                    case HorizontalAlignment.Center: x = (arrangeSize.Width - tmpWidth) / 2 +
                        this.InitialOffset.Left / 2 + this.InitialOffset.Right / 2;
                        break;
                }
            }

            width = element.DesiredSize.Width;
            Rect rect = new Rect(x, y, width, height);
            //Process layout of elements with vertical alignment set to Stretch;
            if (this.VerticalContentAlignment == VerticalAlignment.Stretch)
            {
                // With vertical Stretch every child gets the full inner height regardless of the
                // row height computed above.
                double stretchHeight = arrangeSize.Height - this.InitialOffset.Top - this.InitialOffset.Bottom;
                rect = new Rect(x, y, width, stretchHeight);
            }
            //Process layout of elements with horizontal alignment set to Stretch.
            if (this.HorizontalContentAlignment == HorizontalAlignment.Stretch)
            {
                // Horizontal Stretch gives each child an equal share of the inner width, ignoring
                // DesiredSize and LayoutOffset. For example, (300 - 10 - 10) / 4 children = 70
                // each. width is updated so the cursor advances by the share.
                double stretchWidth = (arrangeSize.Width - this.InitialOffset.Right - this.InitialOffset.Left)
                / this.Children.Count;

                rect = new Rect(rect.X, rect.Y, stretchWidth, rect.Height);
                width = stretchWidth;
            }

            Size scale = LayoutPanel.GetScale(element);
            // The scale inflation is applied after stretch, so a stretched child also grows past
            // its share by Scale on each side.
            rect = new Rect(rect.X - scale.Width, rect.Y - scale.Height, rect.Width + 2 * scale.Width, rect.Height + 2 * scale.Height);

            //Fire the ElementLayoutChanging event for the current element;
            LayoutEventArgs e = new LayoutEventArgs(rect, element);
            this.OnElementLayoutChanging(e);
            // If a handler replaced the rectangle, the cursor follows the new rectangle: y becomes
            // its Y, and x becomes rect.X + width, because the +x and -x cancel. LayoutOffset is
            // not added on this path.
            if (rect != e.ArrangeRectange)
            {
                rect = e.ArrangeRectange;
                y = rect.Y;
                x = x + width + -x + rect.X;
            }
            else
            {
                // Unchanged rectangle: advance past this child plus the horizontal spacing.
                x = x + width
                    + this.LayoutOffset.Left + this.LayoutOffset.Right;
            }
            // y grows by LayoutOffset.Top + Bottom after every child, so each later child in the
            // row sits that much lower than the one before.
            y = y + this.LayoutOffset.Top + this.LayoutOffset.Bottom;
            element.Arrange(rect);
        }
        /// <summary>
        /// Places one child of a vertical stack and advances the shared cursor. The column width is
        /// the widest DesiredSize among all children, computed once while width is still 0, and
        /// kept for every child.
        /// </summary>
        private void ArrangeElementsInVerticalStack(ref double width, ref double height, ref double x, ref double y, ref Size arrangeSize, int i, UIElement element)
        {
            
            double tmpWidth = 0;
            double tmpHeight = 0;
            // The height found here only serves as the non-zero marker for later calls. It is
            // overwritten below with this child's own height before it is used.
            if (height == 0)
            {
                for (int j = 0; j < this.Children.Count; j++)
                {
                    UIElement tmpElement = this.Children[j];
                    height = Math.Max(height, tmpElement.DesiredSize.Height);
                    tmpWidth += tmpElement.DesiredSize.Width;
                }
            }
            if (width == 0)
            {
                for (int j = 0; j < this.Children.Count; j++)
                {
                    UIElement tmpElement = this.Children[j];
                    width = Math.Max(width, tmpElement.DesiredSize.Width);
                    // tmpHeight sums child heights plus LayoutOffset.Top only, and it is valid
                    // only on the call where width was 0. Bottom and Center alignment of the first
                    // child rely on it.
                    tmpHeight += tmpElement.DesiredSize.Height + this.LayoutOffset.Top;
                }
            }
            if (i == 0)
            {
                x = this.InitialOffset.Left;
                y = this.InitialOffset.Top;

                //Process the vertical layout.
                switch (this.VerticalContentAlignment)
                {
                    case VerticalAlignment.Top: y = this.InitialOffset.Top;
                        break;
                    case VerticalAlignment.Bottom: y = arrangeSize.Height - tmpHeight - this.InitialOffset.Bottom;
                        break;
                    // For example, a height of 200, content of 120, Top 10 and Bottom 0 give 40 +
                    // 5 + 0 = 45.
                    case VerticalAlignment.Center: y = (arrangeSize.Height - tmpHeight) / 2 + this.InitialOffset.Top / 2
                   + this.InitialOffset.Bottom / 2;
                        break;
                    case VerticalAlignment.Stretch: y = this.InitialOffset.Top;
                        break;
                }

                //Process the horizontal layout.
                switch (this.HorizontalContentAlignment)
                {
                    case HorizontalAlignment.Left: x = this.InitialOffset.Left;
                        break;
                    case HorizontalAlignment.Right: x = arrangeSize.Width - width - this.InitialOffset.Right;
                        break;
                    case HorizontalAlignment.Center: x = (arrangeSize.Width - width) / 2 +
                        this.InitialOffset.Left / 2 + this.InitialOffset.Right / 2;
                        break;

                }
            }

            height = element.DesiredSize.Height;
            Rect rect = new Rect(x, y, width, height);

            //Process layout of elements with vertical alignment set to Stretch;
            if (this.VerticalContentAlignment == VerticalAlignment.Stretch)
            {
                // Vertical Stretch gives each child an equal share of the inner height. height is
                // updated so the cursor advances by that share.
                double stretchHeight = (arrangeSize.Height - this.InitialOffset.Top - this.InitialOffset.Bottom)
                / this.Children.Count;

                rect = new Rect(x, y, width, stretchHeight);
                height = stretchHeight;

            }
            //Process layout of elements with horizontal alignment set to Stretch;
            if (this.HorizontalContentAlignment == HorizontalAlignment.Stretch)
            {
                // Horizontal Stretch gives each child the full inner width, overriding the shared
                // column width for this rectangle only.
                double stretchWidth = arrangeSize.Width - this.InitialOffset.Right - this.InitialOffset.Left;

                rect = new Rect(rect.X, rect.Y, stretchWidth, rect.Height);

            }

            Size scale = LayoutPanel.GetScale(element);
            rect = new Rect(rect.X - scale.Width, rect.Y - scale.Height, rect.Width + 2 * scale.Width, rect.Height + 2 * scale.Height);            

            //Fire the ElementLayoutChanging event for the current element;
            LayoutEventArgs e = new LayoutEventArgs(rect, element);
            this.OnElementLayoutChanging(e);

            // Unlike the horizontal stack, the handler's rectangle is always used. The cursor,
            // however, advances from the pre-event y, so a moved rectangle does not shift later
            // children.
            rect = e.ArrangeRectange;
            element.Arrange(rect);
            y = y + height;
            // Each step down adds this child's height plus LayoutOffset.Top.
            y = y + this.LayoutOffset.Top;
            // x grows by LayoutOffset.Left after every child, so each later child sits that much
            // further right.
            x = x + this.LayoutOffset.Left;
        }

        /// <summary>
        /// First pass of the vertical wrap. It places columns left to right starting at
        /// InitialOffset.Left and sums their widths. If the width is a number, it then calls the
        /// three-argument overload to lay everything out again with an aligned start. The second
        /// pass's Arrange calls are the ones that take effect.
        /// </summary>
        private Size ArrangeVerticalWrap(Size finalSize, Size defaultSize)
        {
            Size curLineSize = new Size();
            Size panelSize = new Size(finalSize.Width, finalSize.Height);
            double tmpInitialOffset = this.InitialOffset.Left;
            double indirectOffset = 0;
            UIElementCollection children = this.Children;
            int index = children.Count;
            int lineStart = 0;
            for (int i = 0; i < index; i++)
            {
                UIElement child = children[i];
                Size childSize = child.DesiredSize;
                Size sz = new Size(childSize.Width, childSize.Height);
                // A column breaks when adding this child would exceed the available height. The
                // children collected so far, from lineStart to i-1, are arranged as one column
                // whose width is the widest of them.
                if ((curLineSize.Height + sz.Height) > panelSize.Height)
                {

                    //Now start arranging all the items from lineStart to i - 1;			
                    ArrangeWrapElements(lineStart, i, tmpInitialOffset, curLineSize.Width, finalSize);
                    indirectOffset += curLineSize.Width;
                    tmpInitialOffset += curLineSize.Width;
                    curLineSize = sz;
                    lineStart = i;

                    // A child taller than the whole column gets a column of its own, and the next
                    // column starts after it. curLineSize, which still holds this child's size,
                    // advances the offset by its width.
                    if (sz.Height > panelSize.Height)  // Element is wider then the line.
                    {
                        ArrangeWrapElements(i, i + 1, tmpInitialOffset, sz.Width, finalSize);
                        tmpInitialOffset += curLineSize.Width;
                        indirectOffset += curLineSize.Width;
                        curLineSize = new Size();
                        lineStart = i + 1;
                    }
                }
                else
                {
                    curLineSize.Height += sz.Height;
                    curLineSize.Width = Math.Max(curLineSize.Width, sz.Width);
                }

            }

            // Arranges whatever is left as the final column. This is skipped when the loop ended
            // right after an oversized child, because lineStart then equals the count.
            if (lineStart < index)   //Arrange the last lines
            {
                ArrangeWrapElements(lineStart, index, tmpInitialOffset, curLineSize.Width, finalSize);
                indirectOffset += curLineSize.Width;
            }
            if (!double.IsNaN(finalSize.Width))
            {
                double offset = this.InitialOffset.Left;
                switch (this.HorizontalContentAlignment)
                {
                    case HorizontalAlignment.Center:
                        // Centres the total column width and shifts by half the difference of the
                        // horizontal offsets. For example, a width of 300, a total of 200, Left 10
                        // and Right 20 give 150 - 100 + 5 - 10 = 45.
                        offset = finalSize.Width / 2 - indirectOffset / 2 +
                        this.InitialOffset.Left / 2 - this.InitialOffset.Right / 2;
                        break;
                    // Any other alignment keeps InitialOffset.Left as the start.
                    case HorizontalAlignment.Right: offset = finalSize.Width - indirectOffset - this.InitialOffset.Right;
                        break;
                }

                this.ArrangeVerticalWrap(finalSize, defaultSize, offset);
            }
            return finalSize;
        }
        /// <summary>
        /// Second pass of the vertical wrap. It uses the same column-breaking rules as the first
        /// pass, but starts at the aligned indirectOffset. It must break at exactly the same
        /// children as the first pass, or the aligned total will not match.
        /// </summary>
        private Size ArrangeVerticalWrap(Size finalSize, Size defaultSize, double indirectOffset)
        {
            Size curLineSize = new Size();
            Size panelSize = new Size(finalSize.Width, finalSize.Height);
            UIElementCollection children = this.Children;
            int index = children.Count;
            int lineStart = 0;

            for (int i = 0; i < index; i++)
            {
                UIElement child = children[i];
                Size childSize = child.DesiredSize;
                Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                // The break test must stay identical to the one in the first pass.
                if ((curLineSize.Height + sz.Height) > panelSize.Height)  //need to switch to another line
                {
                    //Now start arranging all the items from lineStart to i - 1;			
                    ArrangeWrapElements(lineStart, i, indirectOffset, curLineSize.Width, finalSize);
                    indirectOffset += curLineSize.Width;
                    curLineSize = sz;
                    lineStart = i;
                    if (sz.Height > panelSize.Height) // Element is wider then the line.
                    {
                        ArrangeWrapElements(i, i + 1, indirectOffset, sz.Width, finalSize);
                        indirectOffset += curLineSize.Width;
                        curLineSize = new Size();
                        lineStart = i + 1;
                    }
                }
                else
                {
                    curLineSize.Height += sz.Height;
                    curLineSize.Width = Math.Max(curLineSize.Width, sz.Width);
                }

            }
            if (lineStart < index)   //Arrange the last lines
            {
                ArrangeWrapElements(lineStart, index, indirectOffset, curLineSize.Width, finalSize);

            }
            return finalSize;
        }
        /// <summary>
        /// First pass of the horizontal wrap. It places rows top to bottom from InitialOffset.Top
        /// and sums their heights. If the height is a number, it then re-arranges everything from a
        /// vertically aligned start.
        /// </summary>
        private Size ArrangeHorizontalWrap(Size finalSize, Size defaultSize)
        {
            Size curLineSize = new Size();
            Size panelSize = new Size(finalSize.Width, finalSize.Height);
            double tmpInitialOffset = this.InitialOffset.Top;
            double indirectOffset = 0;
            UIElementCollection children = this.Children;
            int index = children.Count;
            int lineStart = 0;
            for (int i = 0; i < index; i++)
            {
                UIElement child = children[i];
                Size childSize = child.DesiredSize;
                Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                // A row breaks when adding this child would exceed the available width. The row
                // height is the tallest child in it.
                if ((curLineSize.Width + sz.Width) > panelSize.Width)  //need to switch to another line
                {
                    //Now start arranging all the items from lineStart to i - 1;			
                    ArrangeWrapElements(lineStart, i, tmpInitialOffset, curLineSize.Height, finalSize);
                    indirectOffset += curLineSize.Height;
                    tmpInitialOffset += curLineSize.Height;
                    curLineSize = sz;
                    lineStart = i;
                    // A child wider than the whole row gets a row of its own, and the next row
                    // starts after it.
                    if (sz.Width > panelSize.Width) // Element is wider then the line.
                    {
                        ArrangeWrapElements(i, i + 1, tmpInitialOffset, sz.Height, finalSize);
                        tmpInitialOffset += curLineSize.Height;
                        indirectOffset += curLineSize.Height;
                        curLineSize = new Size();
                        lineStart = i + 1;
                    }
                }
                else
                {
                    curLineSize.Width += sz.Width;
                    curLineSize.Height = Math.Max(curLineSize.Height, sz.Height);
                }

            }
            if (lineStart < index)   //Arrange the last lines
            {
                // The last row's height is added before the alignment below uses the total.
                indirectOffset += curLineSize.Height;
                ArrangeWrapElements(lineStart, index, tmpInitialOffset, curLineSize.Height, finalSize);

            }
            if (!double.IsNaN(finalSize.Height))
            {
                double offset = this.InitialOffset.Top;
                switch (this.VerticalContentAlignment)
                {
                    case VerticalAlignment.Center:
                        // For example, a height of 200, content of 120, Top 10 and Bottom 30 give
                        // 100 - 60 + 5 - 15 = 30.
                        offset = finalSize.Height / 2 - indirectOffset / 2 + this.InitialOffset.Top / 2 - this.InitialOffset.Bottom / 2;
                        break;
                    case VerticalAlignment.Bottom: offset = finalSize.Height - indirectOffset - this.InitialOffset.Bottom;
                        break;
                }
                this.ArrangeHorizontalWrap(finalSize, defaultSize, offset);
            }
            return finalSize;
        }
        /// <summary>
        /// Second pass of the horizontal wrap. It must break rows at the same children as the first
        /// pass. indirectOffset is the aligned top of the first row.
        /// </summary>
        private Size ArrangeHorizontalWrap(Size finalSize, Size defaultSize, double indirectOffset)
        {
            Size curLineSize = new Size();
            Size panelSize = new Size(finalSize.Width, finalSize.Height);
            UIElementCollection children = this.Children;
            int index = children.Count;
            int lineStart = 0;

            for (int i = 0; i < index; i++)
            {
                UIElement child = children[i];
                Size childSize = child.DesiredSize;
                Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                if ((curLineSize.Width + sz.Width) > panelSize.Width)  //need to switch to another line
                {
                    //Now start arranging all the items from lineStart to i - 1;			
                    ArrangeWrapElements(lineStart, i, indirectOffset, curLineSize.Height, finalSize);
                    indirectOffset += curLineSize.Height;
                    curLineSize = sz;
                    lineStart = i;
                    if (sz.Width > panelSize.Width) // Element is wider then the line.
                    {
                        ArrangeWrapElements(i, i + 1, indirectOffset, sz.Height, finalSize);
                        indirectOffset += curLineSize.Height;
                        curLineSize = new Size();
                        lineStart = i + 1;
                    }
                }
                else
                {
                    curLineSize.Width += sz.Width;
                    curLineSize.Height = Math.Max(curLineSize.Height, sz.Height);
                }
            }

            if (lineStart < index)   //Arrange the last lines
            {
                ArrangeWrapElements(lineStart, index, indirectOffset, curLineSize.Height, finalSize);
            }
            return finalSize;
        }
        /// <summary>
        /// Arranges children lineStart to lineEnd-1 as one line. indirectOffset is the line's
        /// position across the flow, and indirectGrowth is its thickness. Every child in the line
        /// is stretched to that thickness, while its length along the line stays at its
        /// DesiredSize.
        /// </summary>
        private void ArrangeWrapElements(int lineStart, int lineEnd, double indirectOffset, double indirectGrowth,
            Size finalSize)
        {
            double firstOffset = this.InitialOffset.Left;
            UIElementCollection children = this.Children;
            bool horizontal = this.View == LayoutViewType.HorizontalWrap;
            double lineTotal = 0;
            double width = 0;
            // For a vertical wrap the along-line axis is vertical, so VerticalContentAlignment
            // positions the children within each column. Stretch and Top both start at
            // InitialOffset.Top.
            if (!horizontal)
            {
                firstOffset = this.InitialOffset.Top;
                switch (this.VerticalContentAlignment)
                {
                    case VerticalAlignment.Top: firstOffset = this.InitialOffset.Top;
                        break;
                    case VerticalAlignment.Center:
                        for (int i = lineStart; i < lineEnd; i++)
                        {
                            UIElement child = children[i];
                            Size childSize = child.DesiredSize;
                            Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                            lineTotal += sz.Height;
                        }
                        // For example, Top 10, a height of 300 and children totalling 200 give a
                        // start of 10 + 50 = 60. InitialOffset.Bottom is not considered when
                        // centring.
                        firstOffset = this.InitialOffset.Top + (finalSize.Height - lineTotal) / 2;
                        break;
                    case VerticalAlignment.Bottom:
                        for (int i = lineStart; i < lineEnd; i++)
                        {
                            UIElement child = children[i];
                            Size childSize = child.DesiredSize;
                            Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                            lineTotal += sz.Height;
                        }
                        firstOffset = finalSize.Height - lineTotal - this.InitialOffset.Bottom;
                        break; 
                }
            }
            else
            {
                // For a horizontal wrap, HorizontalContentAlignment positions the children within
                // each row. Stretch and Left both start at InitialOffset.Left.
                firstOffset = this.InitialOffset.Left;
                switch (this.HorizontalContentAlignment)
                {
                    case HorizontalAlignment.Left:
                        firstOffset = this.InitialOffset.Left;
                        break;
                    case HorizontalAlignment.Center:
                        for (int i = lineStart; i < lineEnd; i++)
                        {
                            UIElement child = children[i];
                            Size childSize = child.DesiredSize;
                            Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                            width += sz.Width;
                        }    
                        // For example, Left 10, a width of 300 and children totalling 200 give a
                        // start of 10 + 50 = 60.
                        firstOffset = this.InitialOffset.Left + (finalSize.Width - width) / 2;
                        break;
                    case HorizontalAlignment.Right:
                        for (int i = lineStart; i < lineEnd; i++)
                        {
                            UIElement child = children[i];
                            Size childSize = child.DesiredSize;
                            Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                            width += sz.Width;
                        }
                        firstOffset = finalSize.Width - width - this.InitialOffset.Right;
                        break;
                }
            }
            //Wrap elements for the current subset.
            for (int i = lineStart; i < lineEnd; i++)
            {
                UIElement child = children[i];
                Size childSize = child.DesiredSize;
                Size sz = new Size(childSize.Width, child.DesiredSize.Height);
                if (this.View == LayoutViewType.HorizontalWrap)
                {
                    double countedWidth = sz.Width;
                    // The rectangle is the child's desired width by the row height. Scale then
                    // inflates it on every side without changing how far the cursor advances.
                    Rect rect = new Rect(firstOffset, indirectOffset, countedWidth, indirectGrowth);
                    Rect rect2 = rect;
                    Size scale = LayoutPanel.GetScale(child);
                    rect2 = new Rect(rect2.X - scale.Width, rect2.Y - scale.Height, rect2.Width + 2 * scale.Width, rect2.Height + 2 * scale.Height);
                    child.Arrange(rect2);
                    firstOffset += countedWidth;
                }
                else
                {
                    double countedWidth = sz.Height;
                    Rect rect = new Rect(indirectOffset, firstOffset, indirectGrowth, countedWidth);
                    Rect rect2 = rect;
                    Size scale = LayoutPanel.GetScale(child);
                    rect2 = new Rect(rect2.X - scale.Width, rect2.Y - scale.Height, rect2.Width + 2 * scale.Width, rect2.Height + 2 * scale.Height);
                    child.Arrange(rect2);
                    firstOffset += countedWidth;
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the 
        /// Silverlight.Windows.Controls.Panel derived class.
        /// </summary>
        /// <param name="availableSize">The available size that this element can give to child elements. Infinity could be specified 
        /// as a value to indicate that the element will size to whatever content is available.</param>
        /// <returns>The System.Windows.Size that represents the desired size of the element.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // For the stack views, width and height accumulate the content size across children.
            // InitialOffset is added once at the end.
            double width = 0;
            double height = 0;
            Size result = new Size();

            // The wrap views return directly, so MeasureCalculating is raised only for the two
            // stack views.
            if (this.View == LayoutViewType.HorizontalWrap || this.View == LayoutViewType.VerticalWrap)
            {
                switch (this.View)
                {
                    case LayoutViewType.HorizontalWrap:
                        Size constraint = availableSize;
                        if (!double.IsNaN(this.WrapHeight) && this.WrapHeight >= 0)
                        {
                            constraint.Height = this.WrapHeight;
                        }
                        if (!double.IsNaN(this.WrapWidth) && this.WrapWidth >= 0)
                        {
                            constraint.Width = this.WrapWidth;
                        }
                        result = this.CalculateHorizontalWrapSize(ref constraint);
                        break;
                    case LayoutViewType.VerticalWrap:
                        constraint = availableSize;
                        if (!double.IsNaN(this.WrapHeight) && this.WrapHeight >= 0)
                        {
                            constraint.Height = this.WrapHeight;
                        }
                        if (!double.IsNaN(this.WrapWidth) && this.WrapWidth >= 0)
                        {
                            constraint.Width = this.WrapWidth;
                        }
                        result = this.CalculateVerticalWrapSize(ref constraint);
                        break;
                }
                return result;
            }
            else
            {
                //Process each element.
                for (int i = 0; i < this.Children.Count; i++)
                {
                    UIElement element = this.Children[i];
                    // Every child is measured against the panel's full available size, not against
                    // the space left after earlier children.
                    element.Measure(availableSize);
                    switch (this.View)
                    {
                        case LayoutViewType.HorizontalStack:
                            this.CalculateHorizontalStackSize(ref availableSize, ref width, ref height, element);
                            break;
                        case LayoutViewType.VerticalStack:
                            this.CalculateVerticalStackSize(ref availableSize, ref width, ref height, element);
                            break;
                    }
                }
                // An infinite available size combined with a panel set to Stretch produces an
                // infinite result here.
                result = new Size(width + this.InitialOffset.Left + this.InitialOffset.Right, height + this.InitialOffset.Top + this.InitialOffset.Bottom);
            }
            //Fire the event to notify the user for the measured size; 
            MeasureEventArgs args = new MeasureEventArgs(result, this);
            this.OnMeasureCalculating(args);
            result = args.ElementSize;
            return result;
        }
        /// <summary>
        /// Measures the horizontal wrap with the same row-breaking rule used in arrange. For
        /// example, a width of 100 and children 60x20, 50x10 and 30x15 give rows (60,20) and
        /// (80,15), so the result is 80+L+R by 35+T+B.
        /// </summary>
        private Size CalculateHorizontalWrapSize(ref Size constraint)
        {
            Size curLineSize = new Size();
            Size result = new Size();
            Size panelSize = new Size(constraint.Width, constraint.Height);
            Size measureSize = new Size(constraint.Width, constraint.Height);
            foreach (UIElement element in this.Children)
            {
                // Children are measured against the whole constraint. Their DesiredSize is then
                // used unchanged by both arrange passes.
                element.Measure(measureSize);
                Size sz = new Size(element.DesiredSize.Width, element.DesiredSize.Height);
                if ((curLineSize.Width + sz.Width) > panelSize.Width)  //need to switch to another line
                {
                    result.Width = Math.Max(curLineSize.Width, result.Width);
                    result.Height += curLineSize.Height;
                    curLineSize = sz;
                    // A child wider than the row counts as a row of its own and then resets the
                    // current row.
                    if (sz.Width > panelSize.Width) // Element is wider then the line.
                    {
                        result.Width = Math.Max(sz.Width, result.Width);
                        result.Height += sz.Height;
                        curLineSize = new Size();
                    }
                }
                else
                {
                    curLineSize.Width += sz.Width;
                    curLineSize.Height = Math.Max(curLineSize.Height, sz.Height);
                }
            }

            double horizontalOffset = this.InitialOffset.Left + this.InitialOffset.Right;
            double verticalOffset = this.InitialOffset.Top + this.InitialOffset.Bottom;
            // InitialOffset is added once to the widest row and once to the summed height.
            result.Width = Math.Max(curLineSize.Width + horizontalOffset, result.Width + horizontalOffset);
            result.Height += curLineSize.Height + verticalOffset;
            return result;
        }
        /// <summary>
        /// Measures the vertical wrap, mirroring CalculateHorizontalWrapSize with the axes swapped.
        /// Column widths are summed and the tallest column sets the height.
        /// </summary>
        private Size CalculateVerticalWrapSize(ref Size constraint)
        {
            Size curLineSize = new Size();
            Size result = new Size();
            Size panelSize = new Size(constraint.Width, constraint.Height);
            Size measureSize = new Size(constraint.Width, constraint.Height);
            foreach (UIElement element in this.Children)
            {
                element.Measure(measureSize);
                Size sz = new Size(element.DesiredSize.Width, element.DesiredSize.Height);
                if ((curLineSize.Height + sz.Height) > panelSize.Height)  //need to switch to another line
                {
                    result.Height = Math.Max(curLineSize.Height, result.Height);
                    result.Width += curLineSize.Width;
                    curLineSize = sz;
                    if (sz.Height > panelSize.Height) // Element is wider then the line.
                    {
                        result.Height = Math.Max(sz.Height, result.Height);
                        result.Width += sz.Width;
                        curLineSize = new Size();
                    }
                }
                else
                {
                    curLineSize.Height += sz.Height;
                    curLineSize.Width = Math.Max(curLineSize.Width, sz.Width);
                }

            }

            double horizontalOffset = this.InitialOffset.Left + this.InitialOffset.Right;
            double verticalOffset = this.InitialOffset.Top + this.InitialOffset.Bottom;
            result.Height = Math.Max(curLineSize.Height + verticalOffset, verticalOffset + result.Height);
            result.Width += curLineSize.Width + horizontalOffset;
            return result;
        }

        /// <summary>
        /// Uses the panel's own HorizontalAlignment and VerticalAlignment, not the content
        /// alignment properties. When the panel is set to Stretch, the size is taken from the
        /// available space and not from the children.
        /// </summary>
        private void CalculateHorizontalStackSize(ref Size availableSize, ref double width, ref double height, UIElement element)
        {
            Size size = element.DesiredSize;
            // Each child's size includes LayoutOffset on both sides, so the measured width is the
            // sum of child widths plus (Left + Right) per child.
            size = new Size(size.Width + this.LayoutOffset.Left + this.LayoutOffset.Right, size.Height + this.LayoutOffset.Top + this.LayoutOffset.Bottom);
            if (this.HorizontalAlignment != HorizontalAlignment.Stretch)
            {
                width += size.Width;
            }
            if (this.VerticalAlignment != VerticalAlignment.Stretch)
            {
                height = Math.Max(height, size.Height);
            }
            if (this.HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                // This replaces the value on every child, so with Stretch the result is the
                // available width minus the horizontal InitialOffset. InitialOffset is then added
                // back in MeasureOverride.
                width = availableSize.Width - this.InitialOffset.Left - this.InitialOffset.Right;
            }
            if (this.VerticalAlignment == VerticalAlignment.Stretch)
            {
                height = availableSize.Height - this.InitialOffset.Top - this.InitialOffset.Bottom;
            }
        }
        /// <summary>
        /// Same rules as the horizontal stack with the axes swapped: the width is the widest child
        /// and the heights are summed, each including LayoutOffset on both sides.
        /// </summary>
        private void CalculateVerticalStackSize(ref Size availableSize, ref double width, ref double height, UIElement element)
        {
            Size size = element.DesiredSize;
            size = new Size(size.Width + this.LayoutOffset.Left + this.LayoutOffset.Right, size.Height + this.LayoutOffset.Top + this.LayoutOffset.Bottom);
            if (this.HorizontalAlignment != HorizontalAlignment.Stretch)
            {
                width = Math.Max(width, size.Width);
            }
            if (this.VerticalAlignment != VerticalAlignment.Stretch)
            {
                height += size.Height;
            }
            if (this.HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                width = availableSize.Width - this.InitialOffset.Left - this.InitialOffset.Right;
            }
            if (this.VerticalAlignment == VerticalAlignment.Stretch)
            {
                height = availableSize.Height - this.InitialOffset.Top - this.InitialOffset.Bottom;
            }
        }

        /// <summary>
        /// Process all the actions that take place when the LayoutOffset property is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that
        /// contains the old and new values for this property.</param>
        protected static void OnLayoutOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Process all the actions that take place when the InitialOffset property is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that
        /// contains the old and new values for this property.</param>
        protected static void OnInitialOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Process all the actions that take place when WrapHeight is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that
        /// contains the old and new values for this property.</param>
        protected static void OnWrapHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Process all the actions that take place when WrapWidth is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that
        /// contains the old and new values for this property.</param>
        protected static void OnWrapWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Process all the actions that take place when View is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that
        /// contains the old and new values for this property.</param>
        protected static void OnViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void RootVisual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void LayoutPanel_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void LayoutPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void LayoutPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private static void Drop(object data)
        {
        }

        /// <summary>
        /// Process all the actions that take place when the NumberOfColumns property is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that contains the old and new values for this property.</param>
        protected static void OnNumberOfColumnsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Process all the actions that take place when the NumberOfRows property is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that contains the old and new values for this property.</param>
        protected static void OnNumberOfRowsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Process all the actions that take place when the HorizontalContentAlignment property is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that contains the old and new values for this property.</param>
        protected static void OnHorizontalContentAlignmentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Process all the actions that take place when the VerticalContentAlignment property is changed.
        /// </summary>
        /// <param name="d">The System.Windows.DependencyObject on which the property has changed value.</param>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that contains the old and new values for this property.</param>
        protected static void OnVerticalContentAlignmentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
