/*
 * A toggle button that recolors its fill and stroke brushes when the mouse enters and leaves it.
 * OnApplyTemplate creates two SolidColorBrush instances from the current ForeColor and
 * StrokeForeColor. After that, each mouse event copies either the highlight pair or the normal
 * pair of colors into ForeColor and StrokeForeColor. SetColors then writes those two colors into
 * the existing brushes in place. The brushes exist only after the template is applied, so a mouse
 * event before that changes the color properties but repaints nothing.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;

namespace RalleLio.Silverlight.Controls
{
    public class IndicatorButton : ToggleButton
    {
        /// <summary>
        /// Both brushes default to null and are replaced with new solid brushes in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty ForeBrushProperty = DependencyProperty.Register("ForeBrush", typeof(Brush), typeof(IndicatorButton), null);
        public static readonly DependencyProperty StrokeBrushProperty = DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(IndicatorButton), null);

        /// <summary>
        /// All six color properties share one change callback whose body is empty, so setting a
        /// color repaints nothing by itself; only SetColors pushes colors into the brushes.
        /// </summary>
        public static readonly DependencyProperty HighlightForeColorProperty = DependencyProperty.Register("HighlightForeColor", typeof(Color), typeof(IndicatorButton), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        public static readonly DependencyProperty HighlightStrokeForeColorProperty = DependencyProperty.Register("HighlightStrokeForeColor", typeof(Color), typeof(IndicatorButton), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        public static readonly DependencyProperty StrokeForeColorProperty = DependencyProperty.Register("StrokeForeColor", typeof(Color), typeof(IndicatorButton), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        public static readonly DependencyProperty ForeColorProperty = DependencyProperty.Register("ForeColor", typeof(Color), typeof(IndicatorButton), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        public static readonly DependencyProperty NormalForeColorProperty = DependencyProperty.Register("NormalForeColor", typeof(Color), typeof(IndicatorButton), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        public static readonly DependencyProperty NormalStrokeForeColorProperty = DependencyProperty.Register("NormalStrokeForeColor", typeof(Color), typeof(IndicatorButton), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));

        public IndicatorButton()
        {
            // Makes the control use the default style keyed by IndicatorButton rather than the one
            // for ToggleButton.
            this.DefaultStyleKey = typeof(IndicatorButton);
        }

        /// <summary>
        /// For example, with HighlightForeColor red and NormalForeColor blue, entering turns
        /// ForeBrush red and leaving turns it back to blue.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.ForeColor = this.HighlightForeColor;
            this.StrokeForeColor = this.HighlightStrokeForeColor;
            this.SetColors();
            
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Changes the Color of the current brush objects instead of assigning new brushes, so
        /// anything already holding those instances shows the change. A brush that is null or not a
        /// SolidColorBrush is skipped without error.
        /// </summary>
        private void SetColors()
        {
            SolidColorBrush fore = this.ForeBrush as SolidColorBrush;
            SolidColorBrush stroke = this.StrokeBrush as SolidColorBrush;

            if (fore != null)
            {
                fore.Color = this.ForeColor;
            }
            if (stroke != null)
            {
                stroke.Color = this.StrokeForeColor;
            }
        }

        /// <summary>
        /// Restores the normal pair the same way OnMouseEnter applies the highlight pair.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.ForeColor = this.NormalForeColor;
            this.StrokeForeColor = this.NormalStrokeForeColor;
            this.SetColors();

            base.OnMouseLeave(e);
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Brush ForeBrush
        {
            get { return (Brush)this.GetValue(ForeBrushProperty); }
            set { this.SetValue(ForeBrushProperty, value); }
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Brush StrokeBrush
        {
            get { return (Brush)this.GetValue(StrokeBrushProperty); }
            set { this.SetValue(StrokeBrushProperty, value); }
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color HighlightForeColor
        {
            get { return (Color)this.GetValue(HighlightForeColorProperty); }
            set { this.SetValue(HighlightForeColorProperty, value); }
        }

        /// <summary>
        /// Registered for every color property; because it is empty, color changes take effect only
        /// on the next SetColors call.
        /// </summary>
        private static void OnRootNormalForeColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color HighlightStrokeForeColor
        {
            get { return (Color)this.GetValue(HighlightStrokeForeColorProperty); }
            set { this.SetValue(HighlightStrokeForeColorProperty, value); }
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color StrokeForeColor
        {
            get { return (Color)this.GetValue(StrokeForeColorProperty); }
            set { this.SetValue(StrokeForeColorProperty, value); }
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color ForeColor
        {
            get { return (Color)this.GetValue(ForeColorProperty); }
            set { this.SetValue(ForeColorProperty, value); }
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color NormalForeColor
        {
            get { return (Color)this.GetValue(NormalForeColorProperty); }
            set { this.SetValue(NormalForeColorProperty, value); }
        }

        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color NormalStrokeForeColor
        {
            get { return (Color)this.GetValue(NormalStrokeForeColorProperty); }
            set { this.SetValue(NormalStrokeForeColorProperty, value); }
        }

        /// <summary>
        /// Each time the template is applied, the brushes are replaced with new ones built from
        /// ForeColor and StrokeForeColor. Any earlier brush objects stop being updated by
        /// SetColors. Until the first mouse leave, the starting look comes from ForeColor and
        /// StrokeForeColor, not from the Normal colors.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ForeBrush = new SolidColorBrush(this.ForeColor);
            this.StrokeBrush = new SolidColorBrush(this.StrokeForeColor);
        }
    }
}
