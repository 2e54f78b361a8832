using System.ComponentModel; using System.Windows; using System.Windows.Controls.Primitives; using System.Windows.Input; using System.Windows.Media; using System.Windows.Media.Animation;
namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Defines the Pane's navigation button.
    /// </summary>    
    public class PaneIndicatorButton : ToggleButton
    {
        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        public PaneIndicatorButton()
        {
            // Uses the theme style keyed on this type. That template is expected to use ForeBrush
            // and StrokeBrush.
            this.DefaultStyleKey = typeof(PaneIndicatorButton);
        }
        #region MouseEnter
        /// <summary>
        /// Overridden. Attaches to mouse enter event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The highlight colours are copied into ForeColor and StrokeForeColor first, because
            // SetColors reads those two properties. The existing brushes are then recoloured in
            // place rather than replaced.
            ForeColor = this.HighlightForeColor;
            StrokeForeColor = this.HighlightStrokeForeColor;
            SetColors();
            base.OnMouseEnter(e);
            
        }
        /// <summary>
        /// Mutates the current brush objects, so anything painted with the same brush instance
        /// changes colour too. Only a SolidColorBrush is updated; a null brush or any other brush
        /// type is left as it is.
        /// </summary>
        private void SetColors()
        {
            SolidColorBrush scb = ForeBrush as SolidColorBrush;
            SolidColorBrush scbStroke = StrokeBrush as SolidColorBrush;
            if (scb != null)
            {
                scb.Color=ForeColor;
            }
            if (scbStroke != null)
            {
                scbStroke.Color = StrokeForeColor;
            }
        }
        #endregion MouseEnter
        #region MouseLeave
        /// <summary>
        /// Overridden. Attaches to mouse leave event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Mirrors mouse enter with the normal colours. This is the first point where
            // NormalForeColor and NormalStrokeForeColor reach the brushes.
            ForeColor = this.NormalForeColor;
            StrokeForeColor = this.NormalStrokeForeColor;
            SetColors();
            base.OnMouseLeave(e);
        }
        #endregion MouseLeave
        #region ForeBrush
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Brush ForeBrush
        {
            // The fill brush that SetColors recolours. OnApplyTemplate replaces it with a new
            // SolidColorBrush, so a brush assigned before the template applies is discarded.
            get { return (Brush)this.GetValue(ForeBrushProperty); }
            set { this.SetValue(ForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the ForeBrush dependecy property
        /// </summary>
        public static readonly DependencyProperty ForeBrushProperty =
            DependencyProperty.Register("ForeBrush", typeof(Brush), typeof(PaneIndicatorButton), null);
        #endregion ForeBrush
        #region StrokeBrush
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Brush StrokeBrush
        {
            // The stroke brush that SetColors recolours. Like ForeBrush, it is replaced when the
            // template is applied.
            get { return (Brush)this.GetValue(StrokeBrushProperty); }
            set { this.SetValue(StrokeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the StrokeBrush dependecy property
        /// </summary>
        public static readonly DependencyProperty StrokeBrushProperty =
            DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(PaneIndicatorButton), null);
        #endregion StrokeBrush
        #region HighlightForeColor
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color HighlightForeColor
        {
            // Copied into ForeColor on mouse enter. Changing it while the pointer is over the
            // button has no effect until the next enter.
            get { return (Color)this.GetValue(HighlightForeColorProperty); }
            set { this.SetValue(HighlightForeColorProperty, value); }
        }
        private static void OnRootNormalForeColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
        }
        /// <summary>
        /// Identifies the HighlightForeColor dependecy property
        /// </summary>
        public static readonly DependencyProperty HighlightForeColorProperty =
            DependencyProperty.Register("HighlightForeColor", typeof(Color), typeof(PaneIndicatorButton),
                new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        #endregion HighlightForeColor
        #region HighlightStrokeForeColor
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color HighlightStrokeForeColor
        {
            // Copied into StrokeForeColor on mouse enter.
            get { return (Color)this.GetValue(HighlightStrokeForeColorProperty); }
            set { this.SetValue(HighlightStrokeForeColorProperty, value); }
        }
        /// <summary>
        /// Identifies the HighlightStrokeForeColor dependecy property
        /// </summary>
        public static readonly DependencyProperty HighlightStrokeForeColorProperty =
            DependencyProperty.Register("HighlightStrokeForeColor", typeof(Color), typeof(PaneIndicatorButton),
                new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        #endregion HighlightStrokeForeColor
        #region StrokeForeColor
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color StrokeForeColor
        {
            // The current stroke colour. Setting it does not by itself recolour StrokeBrush. The
            // value reaches the brush only on mouse enter or leave, or when OnApplyTemplate builds
            // a new brush.
            get { return (Color)this.GetValue(StrokeForeColorProperty); }
            set { this.SetValue(StrokeForeColorProperty, value); }
        }
        /// <summary>
        /// Identifies the StrokeForeColor dependecy property
        /// </summary>
        public static readonly DependencyProperty StrokeForeColorProperty =
            DependencyProperty.Register("StrokeForeColor", typeof(Color), typeof(PaneIndicatorButton),
                new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        #endregion StrokeForeColor
        #region ForeColor
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color ForeColor
        {
            // The current fill colour. Setting it does not by itself recolour ForeBrush. The value
            // reaches the brush only on mouse enter or leave, or when OnApplyTemplate builds a new
            // brush.
            get { return (Color)this.GetValue(ForeColorProperty); }
            set { this.SetValue(ForeColorProperty, value); }
        }
        /// <summary>
        /// Identifies the ForeColor dependecy property
        /// </summary>
        public static readonly DependencyProperty ForeColorProperty =
            DependencyProperty.Register("ForeColor", typeof(Color), typeof(PaneIndicatorButton),
                new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        #endregion ForeColor
        #region NormalForeColor
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color NormalForeColor
        {
            // Copied into ForeColor on mouse leave. It is not used before the first leave, so the
            // initial fill comes from ForeColor.
            get { return (Color)this.GetValue(NormalForeColorProperty); }
            set { this.SetValue(NormalForeColorProperty, value); }
        }
        /// <summary>
        /// Identifies the NormalForeColor dependecy property
        /// </summary>
        public static readonly DependencyProperty NormalForeColorProperty =
            DependencyProperty.Register("NormalForeColor", typeof(Color), typeof(PaneIndicatorButton),
                new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        #endregion NormalForeColor
        #region NormalStrokeForeColor
        /// <summary>
        /// Sets or gets this value which represents the color when the element is highlighted
        /// </summary>
        [Description("Gets or sets the Color which is used when the item is highlighted.")]
        public Color NormalStrokeForeColor
        {
            // Copied into StrokeForeColor on mouse leave. The initial stroke comes from
            // StrokeForeColor.
            get { return (Color)this.GetValue(NormalStrokeForeColorProperty); }
            set { this.SetValue(NormalStrokeForeColorProperty, value); }
        }
        /// <summary>
        /// Identifies the NormalStrokeForeColor dependecy property
        /// </summary>
        public static readonly DependencyProperty NormalStrokeForeColorProperty =
            DependencyProperty.Register("NormalStrokeForeColor", typeof(Color), typeof(PaneIndicatorButton),
                new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeColorPropertyChanged)));
        #endregion NormalStrokeForeColor

        /// <summary>
        /// New brushes are built from ForeColor and StrokeForeColor as they stand at template time,
        /// so those two colours must be set beforehand for the first paint to be right. Each
        /// template application gives this button its own brush instances, and the hover handlers
        /// then mutate them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.ForeBrush = new SolidColorBrush(this.ForeColor);
            this.StrokeBrush = new SolidColorBrush(this.StrokeForeColor);
        }


        
    }
}
