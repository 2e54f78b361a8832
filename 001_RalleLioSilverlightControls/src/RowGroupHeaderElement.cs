/*
 * Implements a templated header control for a row group, keeping an expand toggle and its visual
 * states in step with the IsExpanded, IsHover and IsSelected flags and with the enabled state. The
 * flag setters, template application and enabled changes all call UpdateStates. UpdateStates
 * copies IsExpanded into the toggle and moves the control into one state in each state group.
 * Clicking the toggle does not change IsExpanded. It raises Expanding or Collapsing and then puts
 * the toggle back to match IsExpanded, so a handler has to set IsExpanded before the header shows
 * the change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalleLio.Silverlight.Utilities;


namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// OnApplyTemplate fetches these parts by name with as-casts, so a template without
    /// ExpandButton leaves the toggle null and UpdateStates skips syncing it.
    /// </summary>
    [TemplatePart(Name = "Content", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "ExpandButton", Type = typeof(ToggleButton))]

    [TemplateVisualState(Name = "Normal", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "SelectedHover", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Hover", GroupName = "ViewStates")]

    [TemplateVisualState(Name = "Collapsed", GroupName = "ExpandStates")]
    [TemplateVisualState(Name = "Expanded", GroupName = "ExpandStates")]
    public class RowGroupHeaderElement : Control {

        #region fields

        //the content element of the row header
        private FrameworkElement contentElement;

        //the toggle button which expands/collapses the row group
        private ToggleButton expandButtonElement;

        //the row object to owns the group header
        private HierarchyItem ownerRow;

        #endregion

        #region construction

        public RowGroupHeaderElement() {

            // Makes the framework take the default style and template keyed by this type from the
            // theme resources.
            this.DefaultStyleKey = typeof(RowGroupHeaderElement);
            this.IsTabStop = true;
            // Runs the state update again whenever IsEnabled flips, so Disabled is entered on
            // disable and a ViewStates state is chosen again on enable.
            this.IsEnabledChanged += delegate { this.UpdateStates(true); };
        }

        #endregion

        #region methods

        /// <summary>
        /// updates the visual states of the control
        /// </summary>
        /// <param name="useTransitions">if true transitions will be used when applying the visual states</param>
        private void UpdateStates(bool useTransitions) {

            // The toggle is null before the template is applied or when the template has no
            // ExpandButton part.
            if (expandButtonElement != null) {

                // IsChecked is a nullable bool, so a null value never equals the flag and is
                // always overwritten with it.
                if (expandButtonElement.IsChecked != IsExpanded)
                    expandButtonElement.IsChecked = IsExpanded;
            }

            if (this.IsExpanded)
                VisualStateManager.GoToState(this, "Expanded", useTransitions);
            else
                VisualStateManager.GoToState(this, "Collapsed", useTransitions);

            // Picks one of four ViewStates states. For example, IsHover true and IsSelected true
            // gives SelectedHover, and both false gives Normal.
            if (IsHover) {

                VisualStateManager.GoToState(this, this.IsSelected ? "SelectedHover" : "Hover", useTransitions);

            }
            else {

                VisualStateManager.GoToState(this, this.IsSelected ? "Selected" : "Normal", useTransitions);
            }

            // Disabled belongs to the same group and is applied last, so it replaces whichever
            // hover or selection state was just chosen.
            if (!this.IsEnabled)
                VisualStateManager.GoToState(this, "Disabled", useTransitions);


        }

        public override void OnApplyTemplate() {

            // Assigning through the property rather than the field attaches the Click handler to
            // the new button.
            this.ExpandButtonElement = this.GetTemplateChild("ExpandButton") as ToggleButton;
            this.contentElement = this.GetTemplateChild("Content") as FrameworkElement;

            // Runs after the parts are found so the new toggle starts out matching IsExpanded.
            this.UpdateStates(true);
        }

        #endregion

        #region properties

        private FrameworkElement ContentElement {
            get { return contentElement; }
            set { contentElement = value; }
        }

        private ToggleButton ExpandButtonElement {
            get {

                return expandButtonElement;
            }
            set {

                expandButtonElement = value;

                if (expandButtonElement != null) {

                    expandButtonElement.Click += new RoutedEventHandler(expandButtonElement_Click);
                }
            }
        }

        /// <summary>
        /// The ToggleButton flips its own IsChecked before Click fires. For example, IsExpanded
        /// false → the click checks the toggle → Expanding is raised → if no handler set
        /// IsExpanded, the toggle is unchecked again.
        /// </summary>
        private void expandButtonElement_Click(object sender, RoutedEventArgs e) {

            EventArgs args = new RoutedEventArgs();

            if (this.IsExpanded)
                OnCollapsing(args);
            else
                OnExpanding(args);

            expandButtonElement.IsChecked = IsExpanded;
        }

        /// <summary>
        /// Registered with null metadata, so the default is false and there is no change callback.
        /// States update only through the IsExpanded setter, not when the value arrives from a
        /// binding or style.
        /// </summary>
        public static DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(RowGroupHeaderElement),
            null
        );

        public HorizontalAlignment ExpandButtonHorizontalAlignment {

            get { return (HorizontalAlignment)GetValue(ExpandButtonHorizontalAlignmentProperty); }
            set {
                SetValue(ExpandButtonHorizontalAlignmentProperty, value);
                UpdateStates(true);
            }
        }

        public VerticalAlignment ExpandButtonVerticalAlignment {
            get {
 
                return (VerticalAlignment)GetValue(ExpandButtonVerticalAlignmentProperty);
            }
            set {

                SetValue(ExpandButtonVerticalAlignmentProperty, value);
                UpdateStates(true);
            }
        }

        public Thickness ContentPadding {

            get { return (Thickness)GetValue(ContentPaddingProperty); }
            set {
 
                SetValue(ContentPaddingProperty, value);
            }
        }

        /// <summary>
        /// Nothing in this control tracks the mouse; the caller is expected to set this flag.
        /// </summary>
        public bool IsHover {
            get { return (bool)GetValue(IsHoverProperty); }
            set { SetValue(IsHoverProperty, value);
                  UpdateStates(true);
            }
        }

        public static DependencyProperty IsHoverProperty = DependencyProperty.Register(
            "IsHover",
            typeof(bool),
            typeof(RowGroupHeaderElement),
            null
        );

        public bool IsSelected {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { 
                  SetValue(IsSelectedProperty, value);
                  UpdateStates(true);
            }
        }

        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(RowGroupHeaderElement),
            null
        );

        public bool IsExpanded {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { 
                SetValue(IsExpandedProperty, value);
                UpdateStates(true);
            }
        }


        /// <summary>
        /// Registered publicly, but its CLR accessor further down is internal, so only code in this
        /// assembly sets it through the property.
        /// </summary>
        public static DependencyProperty ToggleButtonVisibilityProperty =
            DependencyProperty.Register("ToggleButtonVisibility", typeof(Visibility), typeof(RowGroupHeaderElement),null);


        public static DependencyProperty ExpandButtonHorizontalAlignmentProperty =
            DependencyProperty.Register("ExpandButtonHorizontalAlignment", typeof(HorizontalAlignment), typeof(RowGroupHeaderElement), null);


        public static DependencyProperty ExpandButtonVerticalAlignmentProperty =
            DependencyProperty.Register("ExpandButtonVerticalAlignment", typeof(VerticalAlignment), typeof(RowGroupHeaderElement), null);


        public static DependencyProperty ContentPaddingProperty =
            DependencyProperty.Register("ContentPadding", typeof(Thickness), typeof(RowGroupHeaderElement), null);


        #endregion

        #region events

        public event EventHandler Expanding;

        /// <summary>
        /// Raises Expanding with this header as sender and EventArgs.Empty as the arguments.
        /// </summary>
        protected virtual void OnExpanding(EventArgs args) {

            if (Expanding != null)
                this.Expanding(this, EventArgs.Empty);
            
        }

        public event EventHandler Collapsing;

        /// <summary>
        /// Raises Collapsing with this header as sender and EventArgs.Empty as the arguments.
        /// </summary>
        protected virtual void OnCollapsing(EventArgs args) {

            if (Collapsing != null)
                this.Collapsing(this, EventArgs.Empty);
        }

        #endregion

        #region internal

        /// <summary>
        /// Null metadata gives this enum property the default value Visibility.Visible.
        /// </summary>
        internal Visibility ToggleButtonVisibility {

            get { return (Visibility)GetValue(ToggleButtonVisibilityProperty); }
            set {

                SetValue(ToggleButtonVisibilityProperty, value);
                UpdateStates(true);
            }
        }

        #endregion

        /// <summary>
        /// Holds the row this header belongs to; it is assigned by the caller and not read within
        /// this control.
        /// </summary>
        public HierarchyItem OwnerRow {

            get { return ownerRow; }
            set { ownerRow = value; }
        }
    }
}
