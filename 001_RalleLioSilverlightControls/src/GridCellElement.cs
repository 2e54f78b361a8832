using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a DataGridCellElement.
    /// </summary>
    [TemplatePart(Name = "Content", Type = typeof(FrameworkElement))]
    [TemplateVisualState(Name = "Disabled", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Hover", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "SelectedHover", GroupName = "ViewStates")]
    public class GridCellElement : ContentControl
    {
        /// <summary>
        /// Identifies the IsHover dependency property.
        /// </summary>
        public static DependencyProperty IsHoverProperty =
            DependencyProperty.Register("IsHover", typeof(bool), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the IsSelected dependency property.
        /// </summary>
        public static DependencyProperty IsSelectedProperty =
               DependencyProperty.Register("IsSelected", typeof(bool), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the HorizontalCellBordersBrush dependency property.
        /// </summary>
        public static DependencyProperty HorizontalCellBordersBrushProperty =
               DependencyProperty.Register("HorizontalCellBordersBrush", typeof(Brush), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the VerticalCellBordersBrush dependency property.
        /// </summary>
        public static DependencyProperty VerticalCellBordersBrushProperty =
               DependencyProperty.Register("VerticalCellBordersBrush", typeof(Brush), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the VerticalCellBordersVisibility dependency property.
        /// </summary>
        public static DependencyProperty VerticalCellBordersVisibilityProperty =
               DependencyProperty.Register("VerticalCellBordersVisibility", typeof(Visibility), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the HorizontalCellBordersVisibility dependency property.
        /// </summary>
        public static DependencyProperty HorizontalCellBordersVisibilityProperty =
               DependencyProperty.Register("HorizontalCellBordersVisibility", typeof(Visibility), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the BackgroundHover dependency property.
        /// </summary>
        public static DependencyProperty BackgroundHoverProperty =
               DependencyProperty.Register("BackgroundHover", typeof(Brush), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the BackgroundSelected dependency property.
        /// </summary>
        public static DependencyProperty BackgroundSelectedProperty =
               DependencyProperty.Register("BackgroundSelected", typeof(Brush), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the BackgroundSelectedHover dependency property.
        /// </summary>
        public static DependencyProperty BackgroundSelectedHoverProperty =
               DependencyProperty.Register("BackgroundSelectedHover", typeof(Brush), typeof(GridCellElement), null);

        /// <summary>
        /// Identifies the BackgroundDisabled dependency property.
        /// </summary>
        public static DependencyProperty BackgroundDisabledProperty =
               DependencyProperty.Register("BackgroundDisabled", typeof(Brush), typeof(GridCellElement), null);


        /// <summary>
        /// Initializes a new instance of the GridCellElement class.
        /// </summary>
        public GridCellElement()
        {
            // Makes the control pick up the theme's default style keyed to GridCellElement, which
            // supplies the template with the Content part and the view states.
            DefaultStyleKey = typeof(GridCellElement);
            // Enabling or disabling the cell moves it into or out of the Disabled state.
            IsEnabledChanged += delegate { UpdateStates(true); };
        }

        /// <summary>
        /// State priority is Disabled, then hover, then selection. A disabled selected cell shows
        /// Disabled, and a hovered selected cell shows SelectedHover. The template's ViewStates
        /// group needs all five names, since GoToState on a missing state changes nothing.
        /// </summary>
        private void UpdateStates(bool useTransitions)
        {
            // The state is refreshed from OnApplyTemplate, from IsEnabledChanged and from the
            // IsHover and IsSelected setters.
            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disabled", useTransitions);
            }
            else if (IsHover)
            {
                VisualStateManager.GoToState(this, IsSelected ? "SelectedHover" : "Hover", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, IsSelected ? "Selected" : "Normal", useTransitions);
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GoToState has no effect until a template is applied. A state requested through
            // IsHover or IsSelected before that point is applied here.
            UpdateStates(true);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell is hovered.
        /// </summary>
        /// <value><c>true</c> if the cell is hovered; otherwise, <c>false</c>.</value>
        public bool IsHover
        {
            get
            {
                // The property is registered without metadata, so it defaults to false and a new
                // cell starts in Normal.
                return (bool)GetValue(IsHoverProperty);
            }
            set
            {
                // Only this CLR setter refreshes the visual state. The property is registered
                // without a change callback, so a binding, a style setter or a direct SetValue
                // changes the value but leaves the state as it was.
                SetValue(IsHoverProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cell is selected.
        /// </summary>
        /// <value><c>true</c> if the cell is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                // As with IsHover, only this setter calls UpdateStates.
                SetValue(IsSelectedProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets or sets the Brush used to draw the horizontal borders between the cells.
        /// </summary>
        public Brush HorizontalCellBordersBrush
        {
            get
            {
                return (Brush)GetValue(HorizontalCellBordersBrushProperty);
            }
            set
            {
                SetValue(HorizontalCellBordersBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Brush used to draw the vertical borders between the cells.
        /// </summary>
        public Brush VerticalCellBordersBrush
        {
            get
            {
                return (Brush)GetValue(VerticalCellBordersBrushProperty);
            }
            set
            {
                SetValue(VerticalCellBordersBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Visibility state of the vertical cell borders.
        /// </summary>
        public Visibility VerticalCellBordersVisibility
        {
            get
            {
                // Registered without metadata, this defaults to Visible, the zero value of
                // Visibility.
                return (Visibility)GetValue(VerticalCellBordersVisibilityProperty);
            }
            set
            {
                SetValue(VerticalCellBordersVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Visibility state of the horizontal cell borders.
        /// </summary>
        public Visibility HorizontalCellBordersVisibility
        {
            get
            {
                return (Visibility)GetValue(HorizontalCellBordersVisibilityProperty);
            }
            set
            {
                SetValue(HorizontalCellBordersVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Brush used to draw the background of the GridCellElement in hover state.
        /// </summary>
        public Brush BackgroundHover
        {
            get
            {
                return (Brush)GetValue(BackgroundHoverProperty);
            }
            set
            {
                SetValue(BackgroundHoverProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Brush used to draw the background of the GridCellElement in selected state.
        /// </summary>
        public Brush BackgroundSelected
        {
            get
            {
                return (Brush)GetValue(BackgroundSelectedProperty);
            }
            set
            {
                SetValue(BackgroundSelectedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Brush used to draw the background of the GridCellElement in hover and selected state.
        /// </summary>
        public Brush BackgroundSelectedHover
        {
            get
            {
                return (Brush)GetValue(BackgroundSelectedHoverProperty);
            }
            set
            {
                SetValue(BackgroundSelectedHoverProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Brush used to draw the background of the GridCellElement in disabled state.
        /// </summary>
        public Brush BackgroundDisabled
        {
            get
            {
                return (Brush)GetValue(BackgroundDisabledProperty);
            }
            set
            {
                SetValue(BackgroundDisabledProperty, value);
            }
        }



    }
}
