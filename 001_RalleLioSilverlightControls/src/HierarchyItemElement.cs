/*
 * Implements a templated control for one item of a hierarchical collection, whose visual state
 * follows its expanded, hover, selected and enabled flags and which turns clicks on its expand,
 * sort and filter buttons into events. OnApplyTemplate finds the named template parts, subscribes
 * to their clicks and calls UpdateStates. UpdateStates puts the control into a state of the
 * ExpandStates group and a state of the ViewStates group. Most property setters store their value
 * and then call UpdateStates. The expand click handler does not set IsExpanded itself: it raises
 * Expanding or Collapsing and then puts the button back in line with IsExpanded.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the item in the hierarchical collection
    /// </summary>
    [TemplatePart(Name = "SortButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "Content", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "FilterButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "ExpandButton", Type = typeof(ToggleButton))]
    [TemplateVisualState(Name = "Disabled", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Expanded", GroupName = "ExpandStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Hover", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "SelectedHover", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Collapsed", GroupName = "ExpandStates")]
    public class HierarchyItemElement : ContentControl
    {
        /// <summary>
        /// These are the backing stores for the public properties below. Each is registered with no
        /// metadata, so its default is the type's default: false, null, Visible, Left, Top or a
        /// zero thickness, and no change callback runs.
        /// </summary>
        public static DependencyProperty IsExpandedProperty;
        public static DependencyProperty IsHoverProperty;
        public static DependencyProperty IsSelectedProperty;
        public static DependencyProperty ToggleButtonVisibilityProperty;
        public static DependencyProperty ExpandButtonHorizontalAlignmentProperty;
        public static DependencyProperty ExpandButtonVerticalAlignmentProperty;
        public static DependencyProperty ContentPaddingProperty;
        public static DependencyProperty SortButtonVisibilityProperty;
        public static DependencyProperty FilterButtonVisibilityProperty;
        public static DependencyProperty IsSortOrderAscendingProperty;
        public static DependencyProperty BackgroundHoverProperty;
        public static DependencyProperty BackgroundSelectedProperty;
        public static DependencyProperty BackgroundSelectedHoverProperty;
        public static DependencyProperty BackgroundDisabledProperty;

        /// <summary>
        /// With no change callback, UpdateStates runs only through the CLR setters or an IsEnabled
        /// change. A value written by a binding, a style setter or a direct SetValue call leaves
        /// the visual state as it was until something else calls UpdateStates.
        /// </summary>
        static HierarchyItemElement()
        {
            IsExpandedProperty = DependencyProperty.Register(
                    "IsExpanded",
                    typeof(bool),
                    typeof(HierarchyItemElement),
                    null);

            IsHoverProperty = DependencyProperty.Register(
                    "IsHover",
                    typeof(bool),
                    typeof(HierarchyItemElement),
                    null);

            IsSelectedProperty = DependencyProperty.Register(
                    "IsSelected",
                    typeof(bool),
                    typeof(HierarchyItemElement),
                    null);

            ToggleButtonVisibilityProperty = DependencyProperty.Register(
                    "ToggleButtonVisibility",
                    typeof(Visibility),
                    typeof(HierarchyItemElement),
                    null);

            ExpandButtonHorizontalAlignmentProperty = DependencyProperty.Register(
                    "ExpandButtonHorizontalAlignment",
                    typeof(HorizontalAlignment),
                    typeof(HierarchyItemElement),
                    null);

            ExpandButtonVerticalAlignmentProperty = DependencyProperty.Register(
                    "ExpandButtonVerticalAlignment",
                    typeof(VerticalAlignment),
                    typeof(HierarchyItemElement),
                    null);

            ContentPaddingProperty = DependencyProperty.Register("ContentPadding",
                typeof(Thickness), typeof(HierarchyItemElement), null);

            SortButtonVisibilityProperty = DependencyProperty.Register("SortButtonVisibility",
              typeof(Visibility), typeof(HierarchyItemElement), null);

            FilterButtonVisibilityProperty = DependencyProperty.Register("FilterButtonVisibility",
             typeof(Visibility), typeof(HierarchyItemElement), null);

            IsSortOrderAscendingProperty = DependencyProperty.Register("IsSortOrderAscending",
              typeof(bool), typeof(HierarchyItemElement), null);

            BackgroundHoverProperty = DependencyProperty.Register("BackgroundHover",
             typeof(Brush), typeof(HierarchyItemElement), null);

            BackgroundSelectedProperty = DependencyProperty.Register("BackgroundSelected",
             typeof(Brush), typeof(HierarchyItemElement), null);

            BackgroundSelectedHoverProperty = DependencyProperty.Register("BackgroundSelectedHover",
             typeof(Brush), typeof(HierarchyItemElement), null);

            BackgroundDisabledProperty = DependencyProperty.Register("BackgroundDisabled",
             typeof(Brush), typeof(HierarchyItemElement), null);

        }

        /// <summary>
        /// Each template part stays null when the template has no part of that name and type. The
        /// three buttons are checked for null before use.
        /// </summary>
        private FrameworkElement contentElement;

        private ToggleButton expandButtonElement;
        private ToggleButton sortButtonElement;
        private ToggleButton filterButtonElement;

        /// <summary>
        /// Constructs new instance of the <see cref="HierarchyItemElement"/> class
        /// </summary>
        public HierarchyItemElement()
            : base()
        {
            // Makes the control use the default style keyed to this type, which supplies the
            // template whose parts OnApplyTemplate looks for.
            this.DefaultStyleKey = typeof(HierarchyItemElement);
            IsTabStop = true;
            // Enabling or disabling the header moves it into or out of the Disabled state.
            IsEnabledChanged += delegate { UpdateStates(true); };
        }

        /// <summary>
        /// Updates the current visual state of the control
        /// </summary>
        /// <param name="useTransitions"></param>
        private void UpdateStates(bool useTransitions)
        {
            // Before a template is applied the expand button is null, so only the visual states
            // are updated.
            if (expandButtonElement != null)
            {
                // IsChecked is a nullable bool. It is reassigned only when it differs from
                // IsExpanded, and a null (indeterminate) value is replaced as well.
                if (expandButtonElement.IsChecked != IsExpanded || expandButtonElement.IsChecked == null)
                {
                    expandButtonElement.IsChecked = IsExpanded;
                }
            }

            if (IsExpanded)
            {
                VisualStateManager.GoToState(this, "Expanded", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Collapsed", useTransitions);
            }

            // Hover and selection combine into one of four ViewStates. For example, IsHover true
            // and IsSelected false gives Hover, and both false gives Normal.
            if (IsHover)
            {
                VisualStateManager.GoToState(this, IsSelected ? "SelectedHover" : "Hover", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, IsSelected ? "Selected" : "Normal", useTransitions);
            }

            // Disabled is in the same ViewStates group, so moving to it last replaces whichever
            // state was chosen above. A disabled, selected element shows Disabled, not Selected.
            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disabled", useTransitions);
            }
        }

        /// <summary>
        /// Applies changes to the template parts
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The private setters below subscribe to each button's Click as the part is stored. A
            // template that lacks a button yields no events from it.
            this.ExpandButtonElement = GetTemplateChild("ExpandButton") as ToggleButton;
            this.SortButtonElement = GetTemplateChild("SortButton") as ToggleButton;
            this.FilterButtonElement = GetTemplateChild("FilterButton") as ToggleButton;
            this.contentElement = GetTemplateChild("Content") as FrameworkElement;

            // Runs after the parts are found so the new expand button starts checked or unchecked
            // to match IsExpanded, and the new template enters the current states.
            this.UpdateStates(true);
        }

        private FrameworkElement ContentElement
        {
            get { return this.contentElement; }
            set
            {
                this.contentElement = value;
            }
        }

        private ToggleButton ExpandButtonElement
        {
            get
            {
                return expandButtonElement;
            }
            set
            {
                expandButtonElement = value;
                if (expandButtonElement != null)
                {
                    // Each assignment of a non-null button adds this subscription to that button.
                    expandButtonElement.Click += expandButtonElement_Click;
                }
            }
        }

        private ToggleButton SortButtonElement
        {
            get
            {
                return sortButtonElement;
            }
            set
            {
                sortButtonElement = value;
                if (sortButtonElement != null)
                {
                    sortButtonElement.Click += sortButtonElement_Click;
                }
            }
        }

        /// <summary>
        /// Forwards the click as SortButtonClicked. The element never changes IsSortOrderAscending
        /// itself.
        /// </summary>
        private void sortButtonElement_Click(object sender, RoutedEventArgs e)
        {
            OnSortButtonClicked(e);
        }

        private ToggleButton FilterButtonElement
        {
            get
            {
                return filterButtonElement;
            }
            set
            {
                filterButtonElement = value;
                if (filterButtonElement != null)
                {
                    filterButtonElement.Click += filterButtonElement_Click;
                }
            }
        }

        private void filterButtonElement_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the click as FilterButtonClicked. Nothing in this control filters.
            OnFilterButtonClicked(e);
        }

        /// <summary>
        /// A ToggleButton flips IsChecked before Click fires, so the handler ignores the button's
        /// state and lets IsExpanded decide which event to raise. Example: IsExpanded is false, the
        /// click checks the button and Expanding is raised. Unless a handler sets IsExpanded to
        /// true, the last line unchecks the button again.
        /// </summary>
        private void expandButtonElement_Click(object sender, RoutedEventArgs e)
        {
            EventArgs args = new RoutedEventArgs();

            if (IsExpanded)
            {
                OnCollapsing(args);
            }
            else
            {
                OnExpanding(args);
            }

            // If a subscriber set IsExpanded, its setter has already synced the button through
            // UpdateStates. This line covers the case where none did, reverting the toggle.
            expandButtonElement.IsChecked = IsExpanded;
        }

        /// <summary>
        /// Gets/Sets the expand button horizontal alignment
        /// </summary>
        public HorizontalAlignment ExpandButtonHorizontalAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(ExpandButtonHorizontalAlignmentProperty);
            }
            // Alignment selects no visual state. The call only re-syncs the expand button and
            // reapplies the current states.
            set
            {
                SetValue(ExpandButtonHorizontalAlignmentProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets the expand button vertical alignment
        /// </summary>
        public VerticalAlignment ExpandButtonVerticalAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(ExpandButtonVerticalAlignmentProperty);
            }
            set
            {
                SetValue(ExpandButtonVerticalAlignmentProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets the element content padding
        /// </summary>
        public Thickness ContentPadding
        {
            get
            {
                return (Thickness)GetValue(ContentPaddingProperty);
            }
            set
            {
                // Unlike most setters here, this one does not call UpdateStates.
                SetValue(ContentPaddingProperty, value);
            }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether this element is hovered
        /// </summary>
        public bool IsHover
        {
            get
            {
                return (bool)GetValue(IsHoverProperty);
            }
            // Nothing in this control sets IsHover or IsSelected, so the code that tracks the
            // pointer and the selection must assign them to change the ViewStates.
            set
            {
                SetValue(IsHoverProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether this element is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether this element is expanded
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }
            set
            {
                // Assigning through this setter moves the control between Expanded and Collapsed
                // and checks or unchecks the expand button to match.
                SetValue(IsExpandedProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Represents the event handler, fired when sort button is clicked
        /// </summary>
        public event EventHandler SortButtonClicked;

        /// <summary>
        /// Raises the sort button clicked event
        /// </summary>
        /// <param name="args">The event arguments</param>
        protected virtual void OnSortButtonClicked(EventArgs args)
        {
            // The args parameter is not passed on. Subscribers receive this element as sender and
            // EventArgs.Empty.
            if (SortButtonClicked != null)
                SortButtonClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Represents the event handler, fired when filter button is clicked
        /// </summary>
        public event EventHandler FilterButtonClicked;

        /// <summary>
        /// Raises the filter button clicked event
        /// </summary>
        /// <param name="args">The event arguments</param>
        protected virtual void OnFilterButtonClicked(EventArgs args)
        {
            // Follows the same pattern as the sort event: the sender is this element and the
            // arguments are EventArgs.Empty.
            if (FilterButtonClicked != null)
                FilterButtonClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// Represents the event handler fired when the element is expanding
        /// </summary>
        public event EventHandler Expanding;

        /// <summary>
        /// Called when the element is expanding
        /// </summary>
        /// <param name="args">The event arguments</param>
        protected virtual void OnExpanding(EventArgs args)
        {
            // Raising Expanding does not change IsExpanded. The element expands only when a
            // subscriber or other caller assigns IsExpanded.
            if (Expanding != null)
                Expanding(this, EventArgs.Empty);
        }

        /// <summary>
        /// Represents the event handler fired when the element is collapsing
        /// </summary>
        public event EventHandler Collapsing;

        /// <summary>
        /// Called when the element is collapsing
        /// </summary>
        /// <param name="args">The event arguments</param>
        protected virtual void OnCollapsing(EventArgs args)
        {
            // Raising Collapsing leaves IsExpanded true until someone assigns false.
            if (Collapsing != null)
                Collapsing(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets/Sets the element toggle button visibility
        /// </summary>
        public Visibility ToggleButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ToggleButtonVisibilityProperty);
            }
            set
            {
                // UpdateStates does not read ToggleButtonVisibility, SortButtonVisibility,
                // FilterButtonVisibility or IsSortOrderAscending. The call after each of these
                // setters only reapplies the existing states.
                SetValue(ToggleButtonVisibilityProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets the sort button visibility
        /// </summary>
        public Visibility SortButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(SortButtonVisibilityProperty);
            }
            set
            {
                SetValue(SortButtonVisibilityProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets the filter button visibility
        /// </summary>
        public Visibility FilterButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(FilterButtonVisibilityProperty);
            }
            set
            {
                SetValue(FilterButtonVisibilityProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether the sort order is ascending
        /// </summary>
        public bool IsSortOrderAscending
        {
            get
            {
                return (bool)GetValue(IsSortOrderAscendingProperty);
            }
            set
            {
                SetValue(IsSortOrderAscendingProperty, value);
                UpdateStates(true);
            }
        }

        /// <summary>
        /// Gets/Sets the background of the element when it is in hover state
        /// </summary>
        public Brush BackgroundHover
        {
            get
            {
                return (Brush)GetValue(BackgroundHoverProperty);
            }
            set
            {
                // The four background brushes only store values and do not call UpdateStates,
                // since no state choice depends on them.
                SetValue(BackgroundHoverProperty, value);
            }
        }

        /// <summary>
        /// Gets/Sets the background of the element when it is in selected state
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
        /// Gets/Sets the background of an element when it is in selected and hover state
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
        /// Gets/Sets the background of the element when it is in disabled state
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
