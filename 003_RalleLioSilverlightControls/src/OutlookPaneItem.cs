using System; using System.Collections.Generic; using System.ComponentModel; using System.Linq; using System.Windows; using System.Windows.Controls; using System.Windows.Controls.Primitives; using System.Windows.Data; using System.Windows.Input; using System.Windows.Media;
using RalleLio.Silverlight.Utilities;
namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents single element associated with the OutlookBar's plu-able and collapse-able ones.Offers properties which  helps the represantation process.
    /// </summary>
    [TemplatePart(Name = ElementHeaderItemName, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = ElementRootName, Type = typeof(Grid))]
    [TemplatePart(Name = ElementContentItemName, Type = typeof(ContentPresenter))]
    public class OutlookPaneItem : HeaderedContentControl
    {
        #region ElementNames
        /// <summary>
        /// Holds the name of the Header.
        /// </summary>
        private const string ElementHeaderItemName = "HeaderItem";
        /// <summary>
        /// Holds the name of the Content Area.
        /// </summary>
        private const string ElementContentItemName = "ContentItem";
        /// <summary>
        /// Holds the name of the root element.
        /// </summary>
        private const string ElementRootName = "LayoutRoot";
        #endregion ElementNames
        #region Privates
        /// <summary>
        /// The OutlookPane to which the current item belongs.
        /// </summary>
        private OutlookPane outlookPane;
        /// <summary>
        /// Represents the Header of the item in case we use the collapsed status.
        /// </summary>
        private ContentPresenter headerItem;
        /// <summary>
        /// Represents the Content of the item.
        /// </summary>
        private ContentPresenter contentItem;
        /// <summary>
        /// Represents the LayoutRoot of the item which will be using when the status of the Outlook Bar will be changed to CollapsedIconsMenu
        /// </summary>
        private Grid layotRoot;
        /// <summary>
        /// Holds the AssociatedButton when the Outlook Bar is in CollapsedIconMenu state.
        /// </summary>
        internal ToggleButton associatedButton;
        /// <summary>
        /// Holds the information whether the item is loading or loaded.
        /// </summary>
        private bool isLoaded;
        #endregion Privates
        #region Properties
        #region HighlightForeBrush
        /// <summary>
        /// Gets or sets the Item's text highlight brush.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the Item's text highlight brush.")]
        public Brush HighlightForeBrush
        {
            get { return (Brush)GetValue(HighlightForeBrushProperty); }
            set { SetValue(HighlightForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the HighlightForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty HighlightForeBrushProperty =
            DependencyProperty.Register("HighlightForeBrush", typeof(Brush), typeof(OutlookPaneItem), null);
        #endregion HighlightForeBrush

        #region SelectedForeBrush
        /// <summary>
        /// Gets or sets the Item's text selected brush.
        /// </summary>
        [Description("Gets or sets the Root Item's text disabled brush.")]
        [Category("Appearance")]
        public Brush SelectedForeBrush
        {
            get { return (Brush)GetValue(SelectedForeBrushProperty); }
            set { SetValue(SelectedForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the SelectedForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedForeBrushProperty =
            DependencyProperty.Register("SelectedForeBrush", typeof(Brush), typeof(OutlookPaneItem), null);
        #endregion SelectedForeBrush
        #region NormalForeBrush
        /// <summary>
        /// Gets or sets the Item's text normal brush.
        /// </summary>
        [Category("Appearance")]
        public Brush NormalForeBrush
        {
            get { return (Brush)GetValue(NormalForeBrushProperty); }
            set { SetValue(NormalForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the NormalForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalForeBrushProperty =
            DependencyProperty.Register("NormalForeBrush", typeof(Brush), typeof(OutlookPaneItem), null);
        #endregion NormalForeBrush
        #region DisabledForeBrush
        /// <summary>
        /// Gets or sets the Root Item's text disabled brush.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the Root Item's text disabled brush.")]
        public Brush DisabledForeBrush
        {
            get { return (Brush)GetValue(DisabledForeBrushProperty); }
            set { SetValue(DisabledForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the DisabledForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty DisabledForeBrushProperty =
            DependencyProperty.Register("DisabledForeBrush", typeof(Brush), typeof(OutlookPaneItem), null);
        #endregion DisabledForeBrush

        /// <summary>
        /// Becomes the HeaderTemplate whenever the owning pane is expanded, or when there is no
        /// pane yet. Both OnApplyTemplate and the OutlookPane setter apply it.
        /// </summary>
        public DataTemplate DefaultHeaderTemplate
        {
            get { return (DataTemplate)GetValue(DefaultHeaderTemplateProperty); }
            set { SetValue(DefaultHeaderTemplateProperty, value); }
        }
        public static readonly DependencyProperty DefaultHeaderTemplateProperty =
            DependencyProperty.Register("DefaultHeaderTemplate", typeof(DataTemplate), typeof(OutlookPaneItem), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for DefaultHeader.  This enables animation, styling, binding, etc...
        public object DefaultHeader
        {
            get { return (object)GetValue(DefaultHeaderProperty); }
            set { SetValue(DefaultHeaderProperty, value); }
        }

        public static readonly DependencyProperty DefaultHeaderProperty =
            DependencyProperty.Register("DefaultHeader", typeof(object), typeof(OutlookPaneItem), new PropertyMetadata(null));
        /// <summary>
        /// Becomes the HeaderTemplate while the owning pane is not expanded, paired with
        /// CollapsedDefaultHeader.
        /// </summary>
        public DataTemplate CollapsedDefaultHeaderTemplate
        {
            get { return (DataTemplate)GetValue(CollapsedDefaultHeaderTemplateProperty); }
            set { SetValue(CollapsedDefaultHeaderTemplateProperty, value); }
        }
        public static readonly DependencyProperty CollapsedDefaultHeaderTemplateProperty =
            DependencyProperty.Register("CollapsedDefaultHeaderTemplate", typeof(DataTemplate), typeof(OutlookPaneItem), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for CollapsedDefaultHeader.  This enables animation, styling, binding, etc...
        public object CollapsedDefaultHeader
        {
            get { return (object)GetValue(CollapsedDefaultHeaderProperty); }
            set { SetValue(CollapsedDefaultHeaderProperty, value); }
        }
        public static readonly DependencyProperty CollapsedDefaultHeaderProperty =
            DependencyProperty.Register("CollapsedDefaultHeader", typeof(object), typeof(OutlookPaneItem), new PropertyMetadata(null));
        public DataTemplate CollapsedStatusContentTemplate
        {
            get { return (DataTemplate)GetValue(CollapsedStatusContentTemplateProperty); }
            set { SetValue(CollapsedStatusContentTemplateProperty, value); }
        }
        public static readonly DependencyProperty CollapsedStatusContentTemplateProperty =
            DependencyProperty.Register("CollapsedStatusContentTemplate", typeof(DataTemplate), typeof(OutlookPaneItem), new PropertyMetadata(null));

        public object CollapsedStatusContent
        {
            get { return (object)GetValue(CollapsedStatusContentProperty); }
            set { SetValue(CollapsedStatusContentProperty, value); }
        }

        public static readonly DependencyProperty CollapsedStatusContentProperty =
            DependencyProperty.Register("CollapsedStatusContent", typeof(object), typeof(OutlookPaneItem), new PropertyMetadata(null));
        public DataTemplate DisplayHeaderTemplate
        {
            get { return (DataTemplate)GetValue(DisplayHeaderTemplateProperty); }
            set { SetValue(DisplayHeaderTemplateProperty, value); }
        }
        public static readonly DependencyProperty DisplayHeaderTemplateProperty =
            DependencyProperty.Register("DisplayHeaderTemplate", typeof(DataTemplate), typeof(OutlookPaneItem), new PropertyMetadata(null));

        public object DisplayHeader
        {
            get { return (object)GetValue(DisplayHeaderProperty); }
            set { SetValue(DisplayHeaderProperty, value); }
        }

        public static readonly DependencyProperty DisplayHeaderProperty =
            DependencyProperty.Register("DisplayHeader", typeof(object), typeof(OutlookPaneItem), new PropertyMetadata(null));

        public DataTemplate MenuItemHeaderTemplate
        {
            get { return (DataTemplate)GetValue(MenuItemHeaderTemplateProperty); }
            set { SetValue(MenuItemHeaderTemplateProperty, value); }
        }
        public static readonly DependencyProperty MenuItemHeaderTemplateProperty =
            DependencyProperty.Register("MenuItemHeaderTemplate", typeof(DataTemplate), typeof(OutlookPaneItem), new PropertyMetadata(null));

        public object MenuItemHeader
        {
            get { return (object)GetValue(MenuItemHeaderProperty); }
            set { SetValue(MenuItemHeaderProperty, value); }
        }

        public static readonly DependencyProperty MenuItemHeaderProperty =
            DependencyProperty.Register("MenuItemHeader", typeof(object), typeof(OutlookPaneItem), new PropertyMetadata(null));
        /// <summary>
        /// Hooks IsEnabledChanged so that enabling or disabling the item moves it in or out of the
        /// Disabled look and brush. DefaultStyleKey picks the theme style keyed on this type. State
        /// that depends on the pane waits for Loaded.
        /// </summary>
        public OutlookPaneItem()
        {
            this.IsEnabledChanged+=new DependencyPropertyChangedEventHandler(OutlookPaneItem_IsEnabledChanged);
            DefaultStyleKey = typeof(OutlookPaneItem);
            Loaded += OutlookPaneItem_Loaded;
        }

        /// <summary>
        /// Every enabled change goes through ChangeVisualState, so the foreground switches to or
        /// from DisabledForeBrush here.
        /// </summary>
        private void OutlookPaneItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ChangeVisualState(true);
        }
        #region IsSelected
        /// <summary>
        /// Gets or sets the State of the current OutlookBarItem - element.
        /// <para>If this is set to True then the current OutlookBarItem will be selected otherwise it will be unselected.</para>
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// Identifies the IsSelected dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected",
                                        typeof(bool),
                                        typeof(OutlookPaneItem),
                                        new PropertyMetadata(new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        #endregion IsSelected

        #region IsCollapsed
        /// <summary>
        /// Gets or sets whether the Current Outlook Bar Item is collapsed or not.
        /// <para>If you're using this property then the current OutlookBarItem will be collapsed if the value of this property is true otherwise it will be expanded.</para>
        /// </summary>
        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }
        /// <summary>
        /// Identifies the IsCollapsed dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty =
            DependencyProperty.Register("IsCollapsed",
                                        typeof(bool),
                                        typeof(OutlookPaneItem),
                                       new PropertyMetadata(new PropertyChangedCallback(OnIsCollapsedPropertyChanged)));

        #endregion IsCollapsed
        #region HorizontalHeaderAlignment
        /// <summary>
        /// Gets or sets the Horizontal Alignment of the Header.
        /// </summary>
        public HorizontalAlignment HorizontalHeaderAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalHeaderAlignmentProperty); }
            set { SetValue(HorizontalHeaderAlignmentProperty, value); }
        }
        /// <summary>
        /// Identifies the HorizontalHeaderAlignment dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalHeaderAlignmentProperty =
            DependencyProperty.Register("HorizontalHeaderAlignment", typeof(HorizontalAlignment),
                                        typeof(OutlookPaneItem),
                                        new PropertyMetadata(HorizontalAlignment.Left));

        #endregion HorizontalHeaderAlignment

        #region VerticalHeaderAlignment
        /// <summary>
        /// Gets or sets the Vertical Alignment of the Header.
        /// </summary>
        public VerticalAlignment VerticalHeaderAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalHeaderAlignmentProperty); }
            set { SetValue(VerticalHeaderAlignmentProperty, value); }
        }
        /// <summary>
        /// Identifies the VerticalHeaderAlignment dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalHeaderAlignmentProperty =
            DependencyProperty.Register("VerticalHeaderAlignment", typeof(VerticalAlignment),
                                        typeof(OutlookPaneItem),
                                        new PropertyMetadata(VerticalAlignment.Stretch));

        #endregion VerticalHeaderAlignment
        #region ContentPadding
        /// <summary>
        /// Gets or sets the distance between the border and its child object
        /// </summary>
        public Thickness ContentPadding
        {
            get { return (Thickness)GetValue(ContentPaddingProperty); }
            set { SetValue(ContentPaddingProperty, value); }
        }
        /// <summary>
        /// Identifies the ContentPadding dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentPaddingProperty =
            DependencyProperty.Register("ContentPadding", typeof(Thickness), typeof(OutlookPaneItem), new PropertyMetadata(new Thickness(0, 0, 0, 0)));
        #endregion ContentPadding
        #region IsMouseOver
        /// <summary>
        /// Gets the information whether the mouse is over the current item.
        /// </summary>
        public bool IsMouseOver
        {
            // Kept by the mouse overrides in this class. ChangeVisualState ranks it above
            // selection, so a hovered selected item shows MouseOver.
            get;
            internal set;
        }
        #endregion IsMouseOver
        #region OnIsSelectedPropertyChanged
        /// <summary>
        /// IsSelected Identifies the OnIsSelectedPropertyChanged dependency property.
        /// </summary>
        /// <param name="d">Dependency object</param>
        /// <param name="e">The new value of the Property</param>
        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Selection is pushed to the pane only when this item is not already its SelectedItem,
            // so a change that starts from the pane is not written back to it. Clearing IsSelected
            // is never pushed to the pane.
            OutlookPaneItem oBarItem = (OutlookPaneItem)d;
            bool isSelected = (bool)e.NewValue;
            if (isSelected && oBarItem.OutlookPane != null && oBarItem.OutlookPane.SelectedItem != oBarItem)
            {
                oBarItem.OutlookPane.SelectedItem = oBarItem;
            }
            // Without a pane the visual state is left alone; Loaded applies the selected state
            // later.
            if (oBarItem.OutlookPane != null)
            {
                oBarItem.ChangeVisualState(true);
            }
        }
        #endregion OnIsSelectedPropertyChanged
        #region OnIsCollapsedPropertyChanged
        /// <summary>
        /// IsCollapsed Identifies the OnIsCollapsedPropertyChanged dependency property.
        /// </summary>
        /// <param name="d">Dependency object</param>
        /// <param name="e">The new value of the Property</param>
        private static void OnIsCollapsedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutlookPaneItem oBarItem = (OutlookPaneItem)d;
            bool isCollapsed = (bool)e.NewValue;
            oBarItem.DoToggle(isCollapsed);
        }
        #endregion

        /// <summary>
        /// Toggles the current item
        /// </summary>
        /// <param name="isCollapsed">Indicates whether the toggle button is collapsed or not</param>
        private void DoToggle(bool isCollapsed)
        {
            // Before Loaded the toggle is ignored. A collapse state set earlier is not lost,
            // because Loaded calls DoToggle with the current IsCollapsed.
            if (!this.isLoaded)
            {
                return;
            }
            if (this.OutlookPane != null)
            {
                if (isCollapsed)
                {
                    this.OutlookPane.CollapseItem(this);
                }
                else
                {
                    this.OutlookPane.ExpandItem(this);
                }
            }
            // Runs after every toggle once the item is loaded, whether or not a pane is attached.
            RalleLio.Silverlight.Utilities.Licensing.LICheck(this);
        }

        #region Themes
        /// <summary>
        /// Gets the Header of the Outlook Bar Item
        /// </summary>
        public ContentPresenter HeaderItem
        {
            get { return this.headerItem; }
        }
        /// <summary>
        /// Gets the area where the content of the Outlook Bar is represented
        /// </summary>
        public ContentPresenter ContentItem
        {
            get { return this.contentItem; }
        }
        /// <summary>
        /// Gets the LayotRoot of the Outlook Bar Item
        /// </summary>
        public Grid LayoutRoot
        {
            get { return this.layotRoot; }
        }
        /// <summary>
        /// Applies template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Parts are fetched with "as", so a template that lacks a part, or gives it another
            // type, leaves the matching field null. HeaderItem, ContentItem and LayoutRoot can
            // then return null.
            base.OnApplyTemplate();
            this.headerItem = GetTemplateChild(ElementHeaderItemName) as ContentPresenter;
            this.contentItem = GetTemplateChild(ElementContentItemName) as ContentPresenter;
            this.layotRoot = GetTemplateChild(ElementRootName) as Grid;
            // With no pane attached the item is treated as expanded and gets the default header.
            bool isExpanded = true;
            if (this.OutlookPane != null)
            {
                isExpanded = this.OutlookPane.IsExpanded;
            }
            // Header and HeaderTemplate are overwritten on every template application. A Header
            // set directly on the item is replaced by DefaultHeader or by CollapsedDefaultHeader.
            // For example, a pane with IsExpanded false gives Header = CollapsedDefaultHeader.
            if (isExpanded)
            {
                this.Header = this.DefaultHeader;
                this.HeaderTemplate = this.DefaultHeaderTemplate;
            }
            else
            {
                this.Header = this.CollapsedDefaultHeader;
                this.HeaderTemplate = this.CollapsedDefaultHeaderTemplate;
            }
        }
        #endregion
        #endregion Properties
        #region Methods
        /// <summary>
        /// Triggered when the Item is loaded
        /// </summary>
        /// <param name="sender">The object which fires the event</param>
        /// <param name="e">The arguments of the event</param>
        private void OutlookPaneItem_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag must be set before DoToggle at the end of this method, or DoToggle would
            // return early and the initial collapse state would never reach the pane.
            this.isLoaded = true;
            // An item that is selected when it loads becomes its pane's selection, when it has a
            // pane, and shows its Selected look either way.
            if (this.IsSelected)
            {
                if (this.outlookPane != null)
                    this.outlookPane.SelectedItem = this;
                // No transitions, so an item that starts selected shows its Selected look without
                // animating into it.
                ChangeVisualState(false);
            }
            // A disabled item gets its Disabled state here, because IsEnabledChanged does not fire
            // for a value it already had before loading.
            if (!this.IsEnabled)
                this.ChangeVisualState(true);
            // Applies a collapse state that was set before loading. It also runs when IsCollapsed
            // is false, so ExpandItem is called for every loaded item that has a pane.
            DoToggle(this.IsCollapsed);
        }
        #region MouseMove
        /// <summary>
        /// Overridden. Attaches to mouse move event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Restores the hover state when movement arrives while the flag is false. The guard
            // keeps the visual state from being recomputed on every move.
            if (!IsMouseOver)
            {
                IsMouseOver = true;
                ChangeVisualState(true);
            }
        }
        #endregion MouseMove
        #region MouseEnter
        /// <summary>
        /// Overridden. Attaches to mouse enter event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.IsMouseOver = true;
            ChangeVisualState(true);
        }
        #endregion MouseEnter
        #region MouseLeave
        /// <summary>
        /// Overridden. Attaches to mouse leave event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.IsMouseOver = false;
            ChangeVisualState(true);
        }
        #endregion MouseLeave
        #region MouseClick
        /// <summary>
        /// Overridden. Attaches to left button down event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A click only selects. Clicking an item that is already selected does nothing, so it
            // never deselects.
            base.OnMouseLeftButtonDown(e);
            if (!IsSelected)
                IsSelected = true;
        }
        #endregion MouseClick
        /// <summary>
        /// Sets the data item as the Header only when the item is not its own container and is not
        /// a UIElement. A UIElement item is left out of the Header.
        /// </summary>
        internal static void PreparePrepareHeaderedContentControlContainerForItemOverride(HeaderedContentControl element, Object item, ItemsControl parent, Style parentItemContainerStyle)
        {
        
                // If the item is not its own container, then it is being used
                // as the Header.  If its Header is not set, then use the item
                // for that purpose.
                if ((element != item) && (!(item is UIElement)))
                {
                    // Only do this for the default value.
                    if (HasDefaultValue(element, HeaderedContentControl.HeaderProperty))
                    {
                        // Set the Header property of the HeaderedContentControl to 
                        // the item.
                        element.Header = item;
                    }
                }
            
        }
        #region IsLoaded
        /// <summary>
        /// Gets information whether the current OutlookBarItem is loaded.
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
        }
        #endregion IsLoaded
        #region OutlookBar
        /// <summary>
        /// Sets or Gets the OutlookPane to which the current item belongs.
        /// </summary>
        public OutlookPane OutlookPane
        {
            get
            {
                return this.outlookPane;
            }
            internal set
            {
                // Assigning null is ignored, so the current pane reference stays in place.
                if (value != null)
                {
                    this.outlookPane = value;
                    // Before Loaded this does nothing. After Loaded it pushes the current collapse
                    // state to the newly assigned pane before the header is switched to match the
                    // pane's IsExpanded.
                    DoToggle(this.IsCollapsed);
                    if (this.outlookPane.IsExpanded)
                    {
                        base.Header = this.DefaultHeader;
                        base.HeaderTemplate = this.DefaultHeaderTemplate;
                    }
                    else
                    {
                        base.Header = this.CollapsedDefaultHeader;
                        base.HeaderTemplate = this.CollapsedDefaultHeaderTemplate;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the property has no local value. Inherited, styled and default
        /// values all count as unset.
        /// </summary>
        private static bool HasDefaultValue(Control control, DependencyProperty property)
        {
            return control.ReadLocalValue(property) == DependencyProperty.UnsetValue;
        }
        #endregion OutlookBar
        /// <summary>
        /// Changes the visual state according to the states of the item( normal, mouse over, selected, disabled)
        /// </summary>
        /// <param name="useTransitions">Indicates whether transitions are used</param>
        internal void ChangeVisualState(bool useTransitions)
        {

            // Priority is disabled, then mouse over, then selected, then normal. The foreground is
            // reset to NormalForeBrush first, and only the disabled, mouse-over and selected
            // branches override it. An enabled, unhovered, unselected item ends in Normal with
            // NormalForeBrush. A hovered selected item ends in MouseOver with HighlightForeBrush.
            // A null brush leaves the foreground null.
            base.Foreground = this.NormalForeBrush;
            if (!IsEnabled)
            {
                // When the header is itself a Control, the Normal visual state is used instead of
                // Disabled. The foreground still becomes DisabledForeBrush.
                VisualStateManager.GoToState(this, this.Header is Control ? "Normal" : "Disabled", useTransitions);
                base.Foreground = this.DisabledForeBrush;
                return;
            }
            else if (IsMouseOver)
            {
                VisualStateManager.GoToState(this, "MouseOver", useTransitions);
                base.Foreground = this.HighlightForeBrush;
                return;
            }
            else if (!IsSelected)
            {
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            }

            // Reached only when the item is enabled and not hovered. Selected then wins over
            // Normal.
            if (IsSelected)
            {
                VisualStateManager.GoToState(this, "Selected", useTransitions);
                base.Foreground = this.SelectedForeBrush;
            }
        }
        #endregion Methods
    }
}
