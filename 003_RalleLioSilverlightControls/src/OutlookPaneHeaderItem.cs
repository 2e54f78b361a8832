/*
 * Implements the header of an outlook pane item as a templated control that switches between an
 * expanded and a collapsed layout. While collapsed, it can show the pane's selected content in a
 * popup. The IsExpanded dependency property drives the switch: its change callback unchecks the
 * template's toggle buttons, swaps panel and header visibility through UpdateVisualState, asks the
 * owning OutlookPane to reapply its auto-size mode, and raises Expanded or Collapsed. Expand and
 * collapse button clicks never set IsExpanded here; they flip the owning pane's IsExpanded when
 * its collapse mode is enabled. Template parts are fetched in OnApplyTemplate, and several members
 * do nothing, or need those parts, before that call.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RalleLio.Silverlight.Utilities;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Header item of an outlook pane that can be expanded or collapsed.
    /// </summary>
    [TemplatePart(Name = ElementPopupContentName, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = ElementExpandedPanelName, Type = typeof(Grid))]
    [TemplatePart(Name = ElementCollapsedPanelName, Type = typeof(Grid))]
    [TemplatePart(Name = ElementExpandedLayoutBorderName, Type = typeof(Border))]
    [TemplatePart(Name = ElementRootItemName, Type = typeof(Grid))]
    [TemplatePart(Name = ElementContentPresenterName, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = ElementCollapseButtonName, Type = typeof(ToggleButton))]
    [TemplatePart(Name = ElementExpandButtonName, Type = typeof(ToggleButton))]
    [TemplatePart(Name = ElementPopupButtonName, Type = typeof(ToggleButton))]
    [TemplatePart(Name = ElementPopupName, Type = typeof(Popup))]
    public class OutlookPaneHeaderItem : HeaderedContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Names looked up by GetTemplateChild in OnApplyTemplate; a template must use these exact
        /// names or the matching field stays null. The last two header item names have no
        /// TemplatePart attribute but are fetched the same way.
        /// </summary>
        private const string ElementExpandButtonName = "ExpandButton";
        private const string ElementCollapseButtonName = "CollapseButton";
        private const string ElementPopupName = "Popup";
        private const string ElementPopupContentName = "PopupContent";
        private const string ElementPopupButtonName = "PopupToggleButton";
        private const string ElementRootItemName = "RootItem";
        private const string ElementExpandedPanelName = "ExpandedLayout";
        private const string ElementCollapsedPanelName = "CollapsedLayout";
        private const string ElementExpandedLayoutBorderName = "ExpandedLayoutBorder";
        private const string ElementContentPresenterName = "DefaultContentPresenter";
        private const string ElementExpandedHeaderItemName = "ExpandedHeaderItem";
        private const string ElementCollapsedHeaderItemName = "CollapsedHeaderItem";
        /// <summary>
        /// Template parts are null until OnApplyTemplate runs. Because each is read with an as
        /// cast, a part stays null afterwards if the template lacks it or gives it another type.
        /// </summary>
        private ContentPresenter presenter;
        private ToggleButton expandButton;
        private ToggleButton collapseButton;
        /// <summary>
        /// Owning pane, assigned through the internal OutlookPane setter. While it is null, button
        /// clicks and popup opening change nothing, and UpdateVisualState skips the pane's
        /// auto-size call.
        /// </summary>
        private OutlookPane outlookPane;
        private Grid rootItem;
        private Grid expandedPanel;
        private Grid collapsedPanel;
        private ToggleButton popupButton;
        private Popup popup;
        private ContentPresenter popupContent;
        private Border expandedLayoutBorder;
        private Border expandedHeaderItem;
        private Border collapsedHeaderItem;
        private bool autoUpdatePopupButton = true;
        /// <summary>
        /// Backing delegates for Expanded and Collapsed, invoked through RaiseEvent with this
        /// control as sender; being plain delegates, they are not routed through the visual tree.
        /// </summary>
        private RoutedEventHandler ExpandedEventHandler;
        private RoutedEventHandler CollapsedEventHandler;
        /// <summary>
        /// Occurs when the <see cref="IsExpanded"/> property value changes.
        /// </summary>
        [Category("Action")]
        public event RoutedEventHandler Expanded
        {
            add { ExpandedEventHandler += value; }
            remove { ExpandedEventHandler -= value; }
        }
        /// <summary>
        /// Occurs when the <see cref="IsExpanded"/> property value changes.
        /// </summary>
        [Category("Action")]
        public event RoutedEventHandler Collapsed
        {
            add { CollapsedEventHandler += value; }
            remove { CollapsedEventHandler -= value; }
        }
        /// <summary>
        /// Returns the presenter found under the DefaultContentPresenter name, or null before the
        /// template is applied.
        /// </summary>
        internal ContentPresenter ContentPresenter
        {
            get { return presenter; }
        }
        public OutlookPane OutlookPane
        {
            get { return outlookPane; }
            internal set { outlookPane = value; }
        }
        /// <summary>
        /// Gets the expand button.
        /// </summary>
        /// <value>The expand button.</value>
        public ToggleButton ExpandButton
        {
            get
            {
                return expandButton;
            }
            // Moves the click handler from the old button to the new one, so a reapplied template
            // does not leave the previous button wired to this item. Both buttons start unchecked;
            // because OnApplyTemplate assigns ExpandButton first, the CollapseButton unchecked
            // here may still be the previous template's button.
            internal set
            {
                if (expandButton != null)
                    expandButton.Click -= OnExpanderButtonClicked;
                expandButton = value;

                if (expandButton != null)
                {
                    this.ExpandButton.IsChecked = false;
                    if (CollapseButton != null)
                        this.CollapseButton.IsChecked = false;
                    expandButton.Click += OnExpanderButtonClicked;
                }
            }
        }
        /// <summary>
        /// Gets the collapse button.
        /// </summary>
        /// <value>The collapse button.</value>
        public ToggleButton CollapseButton
        {
            get
            {
                return collapseButton;
            }
            // Unlike the expand button, the new collapse button starts with IsChecked equal to
            // IsExpanded: an expanded item gives a checked button, a collapsed one an unchecked
            // button.
            internal set
            {
                if (collapseButton != null)
                    collapseButton.Click -= OnExpanderButtonClicked;
                collapseButton = value;

                if (collapseButton != null)
                {
                    collapseButton.IsChecked = this.IsExpanded;
                    collapseButton.Click += OnExpanderButtonClicked;
                }
            }
        }
        /// <summary>
        /// Gets or sets the collapsed header template.
        /// </summary>
        /// <value>The collapsed header template.</value>
        public DataTemplate CollapsedHeaderTemplate
        {
            // This class reacts to none of the four collapsed header and button content
            // properties; they are only stored in dependency properties with a null default and no
            // change callback.
            get { return (DataTemplate)GetValue(CollapsedHeaderTemplateProperty); }
            set { SetValue(CollapsedHeaderTemplateProperty, value); }
        }
        /// <summary>
        /// Gets or sets the collapsed header.
        /// </summary>
        /// <value>The collapsed header.</value>
        public object CollapsedHeader
        {
            get { return (object)GetValue(CollapsedHeaderProperty); }
            set { SetValue(CollapsedHeaderProperty, value); }
        }
        /// <summary>
        /// Gets or sets the collapsed state button content template.
        /// </summary>
        /// <value>The collapsed state button content template.</value>
        public DataTemplate CollapsedStateButtonContentTemplate
        {
            get { return (DataTemplate)GetValue(CollapsedStateButtonContentTemplateProperty); }
            set { SetValue(CollapsedStateButtonContentTemplateProperty, value); }
        }
        /// <summary>
        /// Gets or sets the collapsed state button content.
        /// </summary>
        /// <value>The collapsed state button content.</value>
        public object CollapsedStateButtonContent
        {
            get { return (object)GetValue(CollapsedStateButtonContentProperty); }
            set { SetValue(CollapsedStateButtonContentProperty, value); }
        }

        /// <summary>
        /// Both buttons share this handler, and every click flips the owning pane's IsExpanded
        /// whichever button was pressed. Unchecking both afterwards makes the toggle buttons behave
        /// like push buttons. Without a pane, or with collapse mode disabled, nothing happens here
        /// and the button keeps the checked state its own click gave it.
        /// </summary>
        private void OnExpanderButtonClicked(object sender, RoutedEventArgs e)
        {
            if (this.OutlookPane != null && this.OutlookPane.EnableCollapseMode)
            {
                this.OutlookPane.IsExpanded = !this.OutlookPane.IsExpanded;
                this.ExpandButton.IsChecked = false;
                this.CollapseButton.IsChecked = false;
            }
        }
        /// <summary>
        /// Identifies the <see cref="IsExpanded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(OutlookPaneHeaderItem), new PropertyMetadata(true,OnIsExpandedPropertyChanged));
        /// <summary>
        /// Gets or sets a value indicating whether the content of this <see cref="OutlookPaneHeaderItem"/> is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        /// <summary>
        /// Runs only when the value actually changes. If the popup button was checked, unchecking
        /// it fires popupButton_Unchecked, which closes the popup and returns the selected content
        /// to this control before the new layout is shown.
        /// </summary>
        private static void OnIsExpandedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutlookPaneHeaderItem item = d as OutlookPaneHeaderItem;
            bool isExpanded = (bool)e.NewValue;
            // Before the template is applied there are no buttons yet; OnApplyTemplate then shows
            // the layout for the current value.
            if (item.popupButton != null)
                item.popupButton.IsChecked = false;
            if (item.CollapseButton != null)
                item.CollapseButton.IsChecked = false;
            if (item.ExpandButton != null)
                item.ExpandButton.IsChecked = false;
            // An override of OnExpanded or OnCollapsed that skips the base call also skips the
            // layout switch and the event, because both happen in ToggleExpanded.
            if (isExpanded)
            {
                item.OnExpanded();
            }
            else
            {
                item.OnCollapsed();
            }
        }
        /// <summary>
        /// Raises the <see cref="Expanded"/> event.
        /// </summary>
        protected virtual void OnExpanded()
        {
            this.ToggleExpanded(ExpandedEventHandler, new RoutedEventArgs());
        }
        /// <summary>
        /// Raises the <see cref="Collapsed"/> event.
        /// </summary>
        protected virtual void OnCollapsed()
        {
            this.ToggleExpanded(CollapsedEventHandler, new RoutedEventArgs());
        }
        /// <summary>
        /// Rechecks the expand button to match the new value right after the change callback
        /// cleared it, so it ends checked after expanding and unchecked after collapsing. The
        /// layout is switched before handlers run, so Expanded and Collapsed handlers already see
        /// the new panel visibility.
        /// </summary>
        private void ToggleExpanded(RoutedEventHandler handler, RoutedEventArgs args)
        {
            var eb = this.ExpandButton;
            if (eb != null)
                eb.IsChecked = this.IsExpanded;
            UpdateVisualState(true);
            this.RaiseEvent(handler, args);
        }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void RaiseEvent(RoutedEventHandler handler, RoutedEventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OutlookPaneHeaderItem"/> class.
        /// </summary>
        public OutlookPaneHeaderItem()
        {
            // Selects the default style keyed by this type, which supplies the template whose
            // parts OnApplyTemplate looks up.
            this.DefaultStyleKey = typeof(OutlookPaneHeaderItem);
        }
       
        /// <summary>
        /// Shows the expanded or the collapsed layout according to <see cref="IsExpanded"/>.
        /// </summary>
        internal virtual void UpdateVisualState(bool useTransitions)
        {
            // This requires the expanded and collapsed panels and both header borders from the
            // template, and does nothing before it is applied. Exactly one of each pair is visible
            // at a time.
            if (this.expandedPanel == null)
                return;
            if (this.IsExpanded)
            {
                this.expandedPanel.Visibility = Visibility.Visible;
                this.collapsedPanel.Visibility = Visibility.Collapsed;
                this.ExpandedHeaderItem.Visibility = Visibility.Visible;
                this.CollapsedHeaderItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.collapsedPanel.Visibility = Visibility.Visible;
                this.expandedPanel.Visibility = Visibility.Collapsed;
                this.ExpandedHeaderItem.Visibility = Visibility.Collapsed;
                this.CollapsedHeaderItem.Visibility = Visibility.Visible;
            }
            // The pane is passed itself as argument. Its auto-size mode is reapplied after every
            // layout switch, including the first one made from OnApplyTemplate.
            if (this.OutlookPane != null)
                this.OutlookPane.ApplyAutoSizeMode(this.OutlookPane);
        }
        /// <summary>
        /// Internal read-only access to template parts, each null until OnApplyTemplate has found
        /// it.
        /// </summary>
        internal Grid RootItem
        {
            get { return rootItem; }
        }
        internal ContentPresenter PopupContent
        {
            get
            {
                return popupContent;
            }
        }
        public ToggleButton PopupButton
        {
            get
            {
                return popupButton;
            }
        }
        internal Border ExpandedHeaderItem
        {
            get
            {
                return expandedHeaderItem;
            }
        }
        internal Border CollapsedHeaderItem
        {
            get
            {
                return collapsedHeaderItem;
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            rootItem = GetTemplateChild(ElementRootItemName) as Grid;
            expandedPanel = GetTemplateChild(ElementExpandedPanelName) as Grid;
            collapsedPanel = GetTemplateChild(ElementCollapsedPanelName) as Grid;
            popupButton = GetTemplateChild(ElementPopupButtonName) as ToggleButton;
            popup = GetTemplateChild(ElementPopupName) as Popup;
            popupContent = GetTemplateChild(ElementPopupContentName) as ContentPresenter;
            expandedLayoutBorder = GetTemplateChild(ElementExpandedLayoutBorderName) as Border;
            presenter = GetTemplateChild(ElementContentPresenterName) as ContentPresenter;
            expandedHeaderItem = GetTemplateChild(ElementExpandedHeaderItemName) as Border;
            collapsedHeaderItem = GetTemplateChild(ElementCollapsedHeaderItemName) as Border;
            // Assigned through the property setters rather than the fields, so the click handler
            // is moved and the checked states are reset.
            ExpandButton = GetTemplateChild(ElementExpandButtonName) as ToggleButton;
            CollapseButton = GetTemplateChild(ElementCollapseButtonName) as ToggleButton;
            // Shows the layout for the current IsExpanded without transitions, covering any value
            // set before the template existed.
            UpdateVisualState(false);
           
            if(popupButton!=null)
            {
                popupButton.Checked += new RoutedEventHandler(popupButton_Checked);
                popupButton.Unchecked += new RoutedEventHandler(popupButton_Unchecked);
            }
            // With collapse mode disabled, both expander buttons are hidden because their clicks
            // would change nothing; this step requires both button parts to exist.
            if (this.OutlookPane != null)
            {
                if (!this.OutlookPane.EnableCollapseMode)
                {
                    this.ExpandButton.Visibility = Visibility.Collapsed;
                    this.CollapseButton.Visibility = Visibility.Collapsed;
                }
                // The pane is asked, with itself as argument, to reapply its content height each
                // time a template is applied.
                this.OutlookPane.ApplyContentHeightProperty(this.OutlookPane);
            }
        }
        /// <summary>
        /// Set true at the end of popupButton_Checked and false in popupButton_Unchecked. UnCheck
        /// alone leaves it unchanged, so a caller that only calls UnCheck keeps the previous
        /// IsPopupOpened value.
        /// </summary>
        private bool isPopupOpened = false;
        public bool IsPopupOpened
        {
            get
            {
                return isPopupOpened;
            }
        }
        private void popupButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheck();
            this.isPopupOpened = false;
        }
        internal void UnCheck()
        {
            // This undoes popupButton_Checked. The popup content is cleared first so the content
            // item is free to return to this control's Content. It needs the template parts; with
            // no OutlookPane, as with no selected item, nothing was moved into the popup.
            this.popup.IsOpen = false;
            this.popupContent.Content = null;
            if (this.outlookPane != null && this.outlookPane.SelectedItem != null)
            {
                // Puts the selected item's content element back as this control's Content. While
                // collapsed, that element is hidden again, which requires it to be a
                // ContentPresenter.
                this.Content = this.outlookPane.SelectedItem.ContentItem;
                if (!this.IsExpanded)
                {
                    ContentPresenter pr = this.Content as ContentPresenter;
                    pr.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Moves the pane's selected content element out of this control and into the popup, opens
        /// the popup beside the header and sizes it to the pane's CollapsedPopupWidth. Without a
        /// pane or a selected item, nothing moves, the popup stays closed and IsPopupOpened stays
        /// false, although the button itself stays checked.
        /// </summary>
        private void popupButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.outlookPane == null)
                return;
            if (this.outlookPane.SelectedItem == null)
                return;
            
            // Forces a layout pass so that ActualWidth and the collapsed header's ActualHeight
            // read below are current.
            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.UpdateLayout();
            // The transform goes from this control to itself, so the point is this control's
            // origin in its own coordinates.
            GeneralTransform buttonTransform = this.TransformToVisual(this);
            var point = buttonTransform.Transform(new Point(0,0));
            // Content is cleared before the element goes into the popup presenter, since a
            // Silverlight element can have only one parent at a time.
            this.Content = null;
            var selectedItem = this.outlookPane.SelectedItem.ContentItem;
            // UnCheck may have hidden this element while the item was collapsed, so it is made
            // visible before it is shown in the popup.
            selectedItem.Visibility = Visibility.Visible;
            this.popupContent.Content = this.outlookPane.SelectedItem.ContentItem;
            // The expanded panel is made visible regardless of IsExpanded; a later
            // UpdateVisualState call with IsExpanded false hides it again.
            this.expandedPanel.Visibility = Visibility.Visible;
           
            // When the content item's Content is a FrameworkElement, its layout is forced once
            // after the popup opens and again after the offsets are set; any other content skips
            // both passes.
            FrameworkElement element = this.outlookPane.SelectedItem.ContentItem.Content as FrameworkElement;
            this.popup.IsOpen = true;
            if (element != null)
            {
                element.InvalidateMeasure();
                element.InvalidateArrange();
                element.UpdateLayout();
            }
            
            // The popup is placed below the collapsed header and to the right of this control. For
            // example, with the point at 0,0, a header 30 high and a control 48 wide,
            // VerticalOffset is 30 and HorizontalOffset is 48; with no collapsed header part, the
            // height counts as 0.
            double height = this.CollapsedHeaderItem !=  null? this.CollapsedHeaderItem.ActualHeight:0;
            this.popup.VerticalOffset = point.Y + height;
            this.popup.HorizontalOffset = point.X + this.ActualWidth;
            this.isPopupOpened = true;

            if (element != null)
            {
                element.InvalidateMeasure();
                element.InvalidateArrange();
                element.UpdateLayout();
            }

            // The popup and its presenter both take the pane's CollapsedPopupWidth, applied after
            // the popup is open and laid out.
            this.popup.Width = this.OutlookPane.CollapsedPopupWidth;
            this.popupContent.Width = this.OutlookPane.CollapsedPopupWidth;
            
        }
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [Category("Action")]
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Called the the framework when <see cref="PropertyChanged"/> is being raised.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged with this control as sender; with no handler attached,
            // nothing happens.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region CollapsedHeader
        /// <summary>
        /// Identifies the <see cref="CollapsedHeaderTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedHeaderTemplateProperty =
            DependencyProperty.Register("CollapsedHeaderTemplate", typeof(DataTemplate), typeof(OutlookPaneHeaderItem), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="CollapsedHeader"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedHeaderProperty =
            DependencyProperty.Register("CollapsedHeader", typeof(object), typeof(OutlookPaneHeaderItem), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="CollapsedStateButtonContentTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedStateButtonContentTemplateProperty =
            DependencyProperty.Register("CollapsedStateButtonContentTemplate", typeof(DataTemplate), typeof(OutlookPaneHeaderItem), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="CollapsedStateButtonContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedStateButtonContentProperty =
            DependencyProperty.Register("CollapsedStateButtonContent", typeof(object), typeof(OutlookPaneHeaderItem), new PropertyMetadata(null));
        #endregion
    }
}
