namespace RalleLio.Silverlight.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using RalleLio.Silverlight.Utilities;

    /// <summary>
    /// Represents a NavigationPaneItem control.
    /// </summary>
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "PopupOpened", GroupName = "PopupStates")]
    [TemplateVisualState(Name = "PopupClosed", GroupName = "PopupStates")]
    [TemplateVisualState(Name = "EnterState", GroupName = "ExpandersStates")]
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplatePart(Name = "AnimationPresenter", Type = typeof(ExpandableContentControl))]
    [TemplatePart(Name = "Header", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "ExpandElement", Type = typeof(FrameworkElement))]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplatePart(Name = "ItemsBorder", Type = typeof(Border))]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "LeaveState", GroupName = "ExpandersStates")]
    [TemplateVisualState(Name = "SelectedUnfocused", GroupName = "SelectionStates")]
    [TemplatePart(Name = "CollapseElement", Type = typeof(FrameworkElement))]
    public class NavigationPaneItem : RalleLio.Silverlight.Utilities.HeaderedContentControl, System.ComponentModel.INotifyPropertyChanged
    {

        #region Members

        /// <summary>
        /// The Header element name.
        /// </summary>
        private const string HeaderName = "Header";
        /// <summary>
        /// The AnimationPresenter element name.
        /// </summary>
        private const string AnimationPresenterName = "AnimationPresenter";
        /// <summary>
        /// The ExpandElement element name.
        /// </summary>
        private const string ExpandElementName = "ExpandElement";
        /// <summary>
        /// The CollapseElement element name.
        /// </summary>
        private const string CollapseElementName = "CollapseElement";
        /// <summary>
        /// The ItemsBorder element name.
        /// </summary>
        private const string ItemsBorderName = "ItemsBorder";
        /// <summary>
        /// The ExpanderButton element name.
        /// </summary>
        private const string ExpanderButtonName = "ExpanderButton";
        /// <summary>
        /// The CollapseButton element name.
        /// </summary>
        private const string CollapseButtonName = "CollapseButton";

        /// <summary>
        /// The ticks of the last header mouse down.
        /// </summary>
        private long LastTicks;
        /// <summary>
        /// The enter storyboard.
        /// </summary>
        private Storyboard EnterStoryboard;
        /// <summary>
        /// The leave storyboard.
        /// </summary>
        private Storyboard LeaveStoryboard;
        /// <summary>
        /// The expand storyboard.
        /// </summary>
        private Storyboard ExpandStoryboard;
        /// <summary>
        /// The collapse storyboard.
        /// </summary>
        private Storyboard CollapseStoryboard;
        /// <summary>
        /// The expand bounds storyboard.
        /// </summary>
        private Storyboard ExpandBoundsStoryboard;
        /// <summary>
        /// The collapse bounds storyboard.
        /// </summary>
        private Storyboard CollapseBoundsStoryboard;
        /// <summary>
        /// The default header image.
        /// </summary>
        private Image defaultHeaderImage;
        /// <summary>
        /// The default header text.
        /// </summary>
        private TextBlock defaultHeaderText;
        /// <summary>
        /// The height of the opened items border.
        /// </summary>
        private double openedHeight;
        /// <summary>
        /// The width of the opened items border.
        /// </summary>
        private double openedWidth;
        /// <summary>
        /// The navigation pane.
        /// </summary>
        private NavigationPane navigationPane;
        /// <summary>
        /// The parent items control.
        /// </summary>
        private ItemsControl parentItemsControl;
        /// <summary>
        /// Indicates whether the item is loaded.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// The header element.
        /// </summary>
        private FrameworkElement headerElement;
        /// <summary>
        /// Indicates whether the item is dragged.
        /// </summary>
        internal bool dragging;
        /// <summary>
        /// The mouse down location.
        /// </summary>
        private Point mouseDownLocation;
        /// <summary>
        /// The popup transitions.
        /// </summary>
        private IList popupTransitions;
        /// <summary>
        /// The stack panel.
        /// </summary>
        private StackPanel stackPanel;
        /// <summary>
        /// The expand button.
        /// </summary>
        private ToggleButton expandButton;
        /// <summary>
        /// The collapse button.
        /// </summary>
        private ToggleButton collapseButton;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the user clicks the item.
        /// </summary>
        [Description("Occurs when the user clicks the item.")]
        [Category("Action")]
        public event EventHandler Click;

        /// <summary>
        /// Occurs when the IsExpanded property is changed.
        /// </summary>
        [Description("Occurs when the IsExpanded property is changed.")]
        [Category("Action")]
        public event EventHandler IsExpandedChanged;


        #endregion

        #region HorizontalAlignment

        /// <summary>
        /// Gets or sets the horizontal alignment of the header.
        /// </summary>
        public HorizontalAlignment HorizontalHeaderAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(HorizontalHeaderAlignmentProperty);
            }
            set { SetValue(HorizontalHeaderAlignmentProperty, value); }
        }

        /// <summary>
        /// Identifies the HorizontalHeaderAlignment dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalHeaderAlignmentProperty = DependencyProperty.Register("HorizontalHeaderAlignment", typeof(HorizontalAlignment), typeof(NavigationPaneItem), new PropertyMetadata(HorizontalAlignment.Left));
        #endregion

        #region VerticalAlignment

        /// <summary>
        /// Gets or sets the vertical alignment of the header.
        /// </summary>
        public VerticalAlignment VerticalHeaderAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(VerticalHeaderAlignmentProperty);
            }
            set { SetValue(VerticalHeaderAlignmentProperty, value); }
        }

        /// <summary>
        /// Identifies the VerticalHeaderAlignment dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalHeaderAlignmentProperty = DependencyProperty.Register("VerticalHeaderAlignment", typeof(VerticalAlignment), typeof(NavigationPaneItem), new PropertyMetadata(VerticalAlignment.Stretch));
        #endregion


        #region DefaultHeader

        /// <summary>
        /// Gets or sets the item's default header
        /// </summary>
        public Grid DefaultHeader { get; set; }
        #endregion

        /// <summary>
        /// Creates the default item header.
        /// </summary>
        /// <returns></returns>
        private Grid CreateDefaultItemHeader()
        {
            Grid g = new Grid();
            ColumnDefinition c = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();
            g.ColumnDefinitions.Add(c);
            g.ColumnDefinitions.Add(c2);
            // Column 0 is sized to the image, and the text takes the remaining width in column 1.
            c.Width = new GridLength(0, GridUnitType.Auto);
            defaultHeaderText = new TextBlock();
            defaultHeaderImage = new Image();
            defaultHeaderImage.HorizontalAlignment = HorizontalAlignment.Left;
            defaultHeaderImage.Margin = new Thickness(1);
            g.Children.Add(defaultHeaderImage);
            g.Children.Add(defaultHeaderText);
            string text = "";
            // A null DisplayValue shows as empty text.
            if (DisplayValue != null)
            {
                text = DisplayValue.ToString();
            }

            defaultHeaderText.Text = text;
            defaultHeaderText.HorizontalAlignment = HorizontalAlignment.Left;
            defaultHeaderText.VerticalAlignment = VerticalAlignment.Center;
            defaultHeaderText.Margin = new Thickness(0, 0, 0, 0);
            defaultHeaderText.Foreground = this.Foreground;
            defaultHeaderImage.Source = ImageSource;
            defaultHeaderText.SetValue(Grid.ColumnProperty, 1);
            Binding bind = new Binding("");
            bind.Mode = BindingMode.OneWay;
            bind.Source = this.Foreground;
            // With the brush as Source and an empty path, the binding yields that brush instance.
            // It does not follow later changes to Foreground, so ChangeVisualState copies
            // Foreground to the text itself.
            defaultHeaderText.SetBinding(TextBlock.ForegroundProperty, bind);
            return g;
        }

        #region DisplayValue

        /// <summary>
        /// Gets or sets the item's value.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the item's value.")]
        public object DisplayValue
        {
            get
            {
                return (object)GetValue(DisplayValueProperty);
            }
            set { SetValue(DisplayValueProperty, value); }
        }
        /// <summary>
        /// Identifies the DisplayValue dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayValueProperty = DependencyProperty.Register("DisplayValue", typeof(object), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnDisplayValuePropertyChanged)));
        #endregion

        #region Icon

        /// <summary>
        /// Called when the Image property is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnImagePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Gets or sets item's image.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets item's image.")]
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageProperty);
            }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// Identifies the Image dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnImagePropertyChanged)));

        #endregion

        #region StateIcon

        /// <summary>
        /// Called when the StateImage property is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnStateImagePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Gets or sets item's image.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets item's image.")]
        public ImageSource StateImageSource
        {
            get
            {
                return (ImageSource)GetValue(StateImageProperty);
            }
            set { SetValue(StateImageProperty, value); }
        }

        /// <summary>
        /// Identifies the StateImage dependency property.
        /// </summary>
        public static readonly DependencyProperty StateImageProperty = DependencyProperty.Register("StateImage", typeof(ImageSource), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnStateImagePropertyChanged)));

        #endregion

        #region OnDisplayValuePropertyChanged

        /// <summary>
        /// Called when the DisplayValue property is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnDisplayValuePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            NavigationPaneItem item = (NavigationPaneItem)d;
            if (item.defaultHeaderText != null)
            {
                // The text is updated only once the default header exists. Before that,
                // CreateDefaultItemHeader reads DisplayValue when it builds the header.
                item.defaultHeaderText.Text = item.DisplayValue != null ? item.DisplayValue.ToString() : "";
            }
        }

        #endregion

        #region OnValuePropertyChanged

        /// <summary>
        /// Called when the Value property is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnValuePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            NavigationPaneItem item = (NavigationPaneItem)d;
        }

        #endregion

        #region ForegroundBrushes

        #region DisabledForeBrush

        /// <summary>
        /// Identifies the DisabledForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty DisabledForeBrushProperty = DependencyProperty.Register("DisabledForeBrush", typeof(Brush), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));
        #endregion

        #region OnRootNormalForeBrushPropertyChanged

        /// <summary>
        /// Called when the RootNormalForeBrush property is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnRootNormalForeBrushPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            NavigationPaneItem item = (NavigationPaneItem)d;
        }
        #endregion

        #region SelectedForeBrush

        /// <summary>
        /// Gets or sets the brush which is used when the item is selected.
        /// </summary>
        [Description("Gets or sets the brush which is used when the item is selected.")]
        public Brush SelectedForeBrush
        {
            get
            {
                return (Brush)GetValue(SelectedForeBrushProperty);
            }
            set { SetValue(SelectedForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the SelectedForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedForeBrushProperty = DependencyProperty.Register("SelectedForeBrush", typeof(Brush), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));



        #endregion

        #region DisabledForeBrush

        /// <summary>
        /// Gets or sets the brush which is used when the item is disabled.
        /// </summary>
        [Description("Gets or sets the brush which is used when the item is disabled.")]
        public Brush DisabledForeBrush
        {
            get
            {
                return (Brush)GetValue(DisabledForeBrushProperty);
            }
            set { SetValue(DisabledForeBrushProperty, value); }
        }
        #endregion

        #region HighlightForeBrush

        /// <summary>
        /// Gets or sets the brush which is used when the item is highlighted.
        /// </summary>
        [Description("Gets or sets the brush which is used when the item is highlighted.")]
        public Brush HighlightForeBrush
        {
            get
            {
                return (Brush)GetValue(HighlightForeBrushProperty);
            }
            set { SetValue(HighlightForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the HighlightForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty HighlightForeBrushProperty = DependencyProperty.Register("HighlightForeBrush", typeof(Brush), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));

        #endregion

        #region NormalForeBrush

        /// <summary>
        /// Gets or sets the brush which is used when the item is in the default state.
        /// </summary>
        [Description("Gets or sets the brush which is used when the item is in the default state.")]
        public Brush NormalForeBrush
        {
            get
            {
                return (Brush)GetValue(NormalForeBrushProperty);
            }
            set { SetValue(NormalForeBrushProperty, value); }
        }
        /// <summary>
        /// Identifies the NormalForeBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty NormalForeBrushProperty = DependencyProperty.Register("NormalForeBrush", typeof(Brush), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));

        #endregion

        #endregion


        #region OnVisualStateChanged

        /// <summary>
        /// Occurs when the item's visual state has changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler VisualStateChanged;
        /// <summary>
        /// Called when the VisualStateChanged event is raised.
        /// </summary>
        protected virtual void OnVisualStateChanged()
        {
            if (VisualStateChanged != null)
            {
                VisualStateChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region NavigationPane

        /// <summary>
        /// Gets the parent <see cref="NavigationPane"></see>.
        /// </summary>
        [Description("Gets the parent NavigationPane.")]
        [Category("Behavior")]
        public NavigationPane NavigationPane
        {
            get
            {
                NavigationPaneItem item = this;
                // The result is null unless the parent items control is a NavigationPane.
                NavigationPane navPane = (item.ParentItemsControl as NavigationPane);
                if (navPane != null)
                {
                    return navPane;
                }
                return null;

            }
        }


        #endregion

        #region ParentItemControl


        /// <summary>
        /// Gets or sets the parent items control.
        /// </summary>
        internal ItemsControl ParentItemsControl
        {
            get
            {
                return parentItemsControl;
            }
            set
            {
                if (parentItemsControl == value)
                {
                    return;
                }
                parentItemsControl = value;
            }
        }

        #endregion

        #region ParentNavigationPane

        internal NavigationPane ParentNavigationPane
        {
            get
            {
                NavigationPane tree = (ParentItemsControl as NavigationPane);
                if (tree != null)
                {
                    return tree;
                }
                return null;
            }
        }

        #endregion

        #region AnimationPresenter

        /// <summary>
        /// Gets or sets item's animation presenter.
        /// </summary>
        internal ExpandableContentControl AnimationPresenter { get; set; }

        #endregion

        #region ExpandElement

        /// <summary>
        /// Gets or sets the expand element.
        /// </summary>
        public FrameworkElement ExpandElement { get; set; }

        #endregion

        #region CollapseElement

        /// <summary>
        /// Gets or sets the collapse element.
        /// </summary>
        public FrameworkElement CollapseElement { get; set; }

        #endregion

        #region BackgroundHighlight

        /// <summary>
        /// Gets or sets item's highlight background.
        /// </summary>
        internal Rectangle BackgroundHighlight { get; set; }

        #endregion

        #region ItemsBorder

        /// <summary>
        /// Gets or sets the item's items border.
        /// </summary>
        internal Border ItemsBorder { get; set; }

        #endregion

        #region ImageMargin

        /// <summary>
        /// Gets or sets the item's image margin.
        /// </summary>
        internal Rectangle ImageMargin { get; set; }

        #endregion

        #region NavigationPaneItem

        /// <summary>
        /// Initializes a new instance of the NavigationPaneItem class.
        /// </summary>
        public NavigationPaneItem()
        {
            DefaultStyleKey = typeof(NavigationPaneItem);
            Loaded += (d, e) =>
            {
            };
            Loaded += NavigationPaneItem_Loaded;

        }

        /// <summary>
        /// Initializes a new instance of the NavigationPaneItem class.
        /// </summary>
        /// <param name="text">Item's text.</param>
        public NavigationPaneItem(string text)
            : this()
        {
            DisplayValue = text;
        }

        /// <summary>
        /// Initializes a new instance of the NavigationPaneItem class.
        /// </summary>
        /// <param name="imageSource">Item's image.</param>
        /// <param name="text">Item's text.</param>
        public NavigationPaneItem(System.Windows.Media.ImageSource imageSource, string text)
            : this()
        {
            DisplayValue = text;
            this.ImageSource = imageSource;
        }

        #endregion


        #region Loaded

        /// <summary>
        /// Called when the item is loaded.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void NavigationPaneItem_Loaded(object sender, RoutedEventArgs e)
        {
            // isLoaded is set first so that IsExpanded changes made after loading are animated.
            isLoaded = true;
            if (ItemsBorder != null)
            {


                if (NavigationPane == null)
                {
                    return;
                }
                // In height mode a collapsed border stays Visible with height 0, so the height
                // animation grows it from there. Other modes switch Visibility.
                if (NavigationPane.AnimationType == AnimationType.HeightInterpolation)
                {
                    if (this.IsExpanded)
                    {
                        ItemsBorder.Visibility = Visibility.Visible;
                        ItemsBorder.Height = double.NaN;
                    }
                    else
                    {
                        ItemsBorder.Visibility = Visibility.Visible;
                        ItemsBorder.Height = 0;

                    }
                }
                else
                {
                    if (IsExpanded)
                    {
                        ItemsBorder.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        ItemsBorder.Visibility = Visibility.Collapsed;


                    }
                }
            }
            // When the pane hides expand and collapse indicators, both are hidden regardless of
            // IsExpanded.
            if (NavigationPane != null && !NavigationPane.AreExpandCollapseElementsVisible)
            {
                if (CollapseElement != null)
                {
                    CollapseElement.Visibility = Visibility.Collapsed;
                }
                if (ExpandElement != null)
                {
                    ExpandElement.Visibility = Visibility.Collapsed;
                }
                return;
            }
            if (IsExpanded)
            {
                if (ExpandElement != null)
                {
                    ExpandElement.Visibility = System.Windows.Visibility.Visible;
                }
                if (CollapseElement != null)
                {
                    CollapseElement.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (!IsExpanded)
            {
                if (ExpandElement != null)
                {
                    ExpandElement.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (CollapseElement != null)
                {
                    CollapseElement.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        #endregion

        #region SetDefaultHeaderStates

        /// <summary>
        /// Sets the default header states.
        /// </summary>
        /// <param name="item">The item.</param>
        private static void SetDefaultHeaderStates(NavigationPaneItem item)
        {
            // Images are switched only for the generated default header. A custom Header or
            // HeaderTemplate keeps its own content.
            if (item.DefaultHeader == null || item.Header == null)
            {
                return;
            }
            if (item.DefaultHeader.Equals(item.Header))
            {
                if (item.defaultHeaderImage == null)
                {
                    return;
                }
                if (!item.IsExpanded)
                {
                    item.defaultHeaderImage.Source = item.ImageSource;
                }
                else if (item.IsExpanded)
                {
                    item.defaultHeaderImage.Source = item.StateImageSource;
                }
                else
                {
                    item.defaultHeaderImage.Source = item.ImageSource;
                }
                if (item.defaultHeaderImage.Source == null)
                {
                    item.defaultHeaderImage.Source = item.ImageSource;
                }
            }
        }

        #endregion

        #region OnIsSelectedPropertyChanged 

        /// <summary>
        /// Called when the IsSelected property is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">Event Arguments.</param>
        private static void OnIsSelectedPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            NavigationPaneItem navItem = (NavigationPaneItem)d;
            bool isSelected = (bool)e.NewValue;
            // A change to selection only refreshes the default header image.
            SetDefaultHeaderStates(navItem);
        }

        internal static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        #endregion //IsSelected
        #region ContentHeight

        /// <summary>
        /// Identifies the ContentHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(NavigationPaneItem), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Gets or sets the content height.
        /// </summary>
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }
        #endregion
        #region OnIsExpandedChanged


        #region IsExpanded

        /// <summary>
        /// Identifies the IsExpanded dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(NavigationPaneItem), new PropertyMetadata(new PropertyChangedCallback(IsExpandedPropertyChanged)));

        /// <summary>
        /// Called when the IsExpanded property is changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void IsExpandedPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {

            NavigationPaneItem navigationPaneItem = (NavigationPaneItem)d;
            // Animation and visibility work happens only after the item is loaded and attached to
            // a NavigationPane. Until then NavigationPaneItem_Loaded applies the initial state.
            // Events, indicators and single-item expansion below run in every case.
            if (navigationPaneItem != null && navigationPaneItem.NavigationPane != null && navigationPaneItem.isLoaded)
            {
                // In HeightInterpolation mode the template must provide the PopupExpanded and
                // PopupCollapsed storyboards and the AnimationPresenter. They are used here
                // without null checks.
                if (navigationPaneItem.NavigationPane.AnimationType == AnimationType.HeightInterpolation)
                {
                    if (navigationPaneItem.IsExpanded)
                    {
                        navigationPaneItem.ItemsBorder.Visibility = Visibility.Visible;
                        // The fixed height is cleared and the border made visible before
                        // UpdateLayout. Without that, DesiredSize would report the old fixed
                        // height, or 0, instead of the full content height that the expansion
                        // grows to.
                        navigationPaneItem.ItemsBorder.Height = double.NaN;
                        navigationPaneItem.ItemsBorder.UpdateLayout();
                        navigationPaneItem.ItemsBorder.Opacity = 1;
                        // openedHeight must be read after UpdateLayout and before Percentage is
                        // set to 0. Setting Percentage first would resize the border through the
                        // change handler using a stale openedHeight.
                        navigationPaneItem.openedHeight = navigationPaneItem.ItemsBorder.DesiredSize.Height;
                        navigationPaneItem.AnimationPresenter.Percentage = 0;
                        // Stop before Begin restarts the storyboard from its start even when a
                        // previous expansion is still running.
                        navigationPaneItem.ExpandBoundsStoryboard.Stop();
                        navigationPaneItem.ExpandBoundsStoryboard.Begin();

                    }
                    else
                    {
                        navigationPaneItem.ItemsBorder.Visibility = Visibility.Visible;
                        // The collapse starts from the current measured height. Percentage 1 then
                        // pins the border at that height before the collapse storyboard runs.
                        navigationPaneItem.openedHeight = navigationPaneItem.ItemsBorder.DesiredSize.Height;
                        navigationPaneItem.ItemsBorder.Opacity = 1;
                        // Stopping the expand storyboard first keeps a half-finished expansion
                        // from competing with the collapse that follows.
                        navigationPaneItem.ExpandBoundsStoryboard.Stop();
                        navigationPaneItem.AnimationPresenter.Percentage = 1;
                        navigationPaneItem.CollapseBoundsStoryboard.Stop();
                        navigationPaneItem.CollapseBoundsStoryboard.Begin();
                    }
                }
                else if (navigationPaneItem.NavigationPane.AnimationType == AnimationType.Opacity)
                {
                    if (navigationPaneItem.IsExpanded)
                    {
                        // Percentage is set before Height. Its change handler writes a fixed
                        // Percentage * openedHeight into Height, and the NaN on the next line puts
                        // the border back to automatic sizing.
                        navigationPaneItem.AnimationPresenter.Percentage = 1;
                        navigationPaneItem.ItemsBorder.Height = double.NaN;
                        navigationPaneItem.ItemsBorder.Visibility = Visibility.Visible;
                        navigationPaneItem.CollapseStoryboard.Stop();
                        // Opacity starts at 0 so the expand storyboard fades the content in. The
                        // collapse storyboard is stopped first so it cannot hide the border when
                        // it completes.
                        navigationPaneItem.ItemsBorder.Opacity = 0;
                        navigationPaneItem.ExpandStoryboard.Stop();
                        navigationPaneItem.ExpandStoryboard.Begin();
                    }
                    else
                    {
                        navigationPaneItem.AnimationPresenter.Percentage = 1;
                        navigationPaneItem.ItemsBorder.Visibility = Visibility.Visible;
                        navigationPaneItem.ItemsBorder.Height = double.NaN;
                        navigationPaneItem.ExpandStoryboard.Stop();
                        // The border is made fully opaque and visible before the collapse
                        // storyboard runs. CollapseStoryboard_Completed then collapses it, so it
                        // keeps its layout space until the fade ends.
                        navigationPaneItem.ItemsBorder.Opacity = 1;
                        navigationPaneItem.CollapseStoryboard.Stop();
                        navigationPaneItem.CollapseStoryboard.Begin();
                    }
                }
                else
                {
                    if (navigationPaneItem.IsExpanded)
                    {
                        navigationPaneItem.AnimationPresenter.Percentage = 1;
                        navigationPaneItem.ItemsBorder.Height = double.NaN;
                        navigationPaneItem.ItemsBorder.Opacity = 1;
                        navigationPaneItem.ItemsBorder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        navigationPaneItem.AnimationPresenter.Percentage = 1;
                        navigationPaneItem.ItemsBorder.Height = double.NaN;
                        navigationPaneItem.ItemsBorder.Opacity = 1;
                        navigationPaneItem.ItemsBorder.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }

            // The order of notifications is fixed: IsExpandedChanged fires first, then the pane's
            // OnItemExpandedChanged, and only then are other items collapsed under single-item
            // expansion.
            NavigationPaneAction action = NavigationPaneAction.Expanded;
            if (!navigationPaneItem.IsExpanded)
            {
                action = NavigationPaneAction.Collapsed;
            }
            navigationPaneItem.OnIsExpandedChanged();
            NavigationPaneEventArgs args = new NavigationPaneEventArgs(navigationPaneItem, action);
            if (navigationPaneItem.NavigationPane != null)
            {
                navigationPaneItem.NavigationPane.OnItemExpandedChanged(args);
            }
            if (navigationPaneItem.NavigationPane != null && !navigationPaneItem.NavigationPane.AreExpandCollapseElementsVisible)
            {
                if (navigationPaneItem.CollapseElement != null)
                {
                    navigationPaneItem.CollapseElement.Visibility = Visibility.Collapsed;
                }
                if (navigationPaneItem.ExpandElement != null)
                {
                    navigationPaneItem.ExpandElement.Visibility = Visibility.Collapsed;
                }
            }
            else
                    if (navigationPaneItem.IsExpanded)
                    {
                        if (navigationPaneItem.ExpandElement != null)
                        {
                            navigationPaneItem.ExpandElement.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (navigationPaneItem.CollapseElement != null)
                        {
                            navigationPaneItem.CollapseElement.Visibility = System.Windows.Visibility.Collapsed;
                        }

                    }
                    else
                        if (!navigationPaneItem.IsExpanded)
                        {
                            if (navigationPaneItem.ExpandElement != null)
                            {
                                navigationPaneItem.ExpandElement.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            if (navigationPaneItem.CollapseElement != null)
                            {
                                navigationPaneItem.CollapseElement.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
            // With EnableSingleItemExpand, expanding this item collapses every other expanded
            // container. Each of those goes through the IsExpanded setter, so the pane can cancel
            // it. Its own callback runs with IsExpanded false and does not repeat this loop.
            if (navigationPaneItem.NavigationPane != null && navigationPaneItem.NavigationPane.EnableSingleItemExpand &&
                navigationPaneItem.IsExpanded)
            {
                ItemCollection items = navigationPaneItem.ParentCollection;

                for (int i = 0; i < items.Count; i++)
                {
                    // ContainerFromIndex returns null for items without a generated container, and
                    // those are skipped.
                    NavigationPaneItem item = navigationPaneItem.ParentItemsControl.ItemContainerGenerator.ContainerFromIndex(i) as NavigationPaneItem;
                    if (item != null && item != navigationPaneItem && navigationPaneItem.IsExpanded && item.IsExpanded)
                    {
                        item.IsExpanded = false;
                    }
                }
            }
            SetDefaultHeaderStates(navigationPaneItem);
            if (navigationPaneItem.HeaderElement != null)
            {
                navigationPaneItem.ChangeVisualState(true);

            }


        }


        /// <summary>
        /// Gets or sets the isExpanded state.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the isExpanded state.")]
        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }
            set
            {
                // Setting the same value does nothing, so no changing or changed notifications
                // fire. Bindings, styles and XAML set the dependency property directly and bypass
                // this cancel check and the PropertyChanged call.
                if (value != IsExpanded)
                {
                    if (NavigationPane != null)
                    {
                        NavigationPaneAction action = value ? NavigationPaneAction.Expanded :
                            NavigationPaneAction.Collapsed;
                        NavigationPaneCancelEventArgs cancelArgs = new NavigationPaneCancelEventArgs(this, false, action);
                        // The pane may cancel the change through OnItemExpandedChanging. The value
                        // then stays as it was and nothing further is raised.
                        NavigationPane.OnItemExpandedChanging(cancelArgs);
                        if (cancelArgs.Cancel)
                        {
                            return;
                        }
                    }
                    SetValue(IsExpandedProperty, value);
                    // SetValue runs IsExpandedPropertyChanged synchronously. PropertyChanged
                    // listeners therefore see the state after animations have started and siblings
                    // have been collapsed.
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }
        /// <summary>
        /// Called when the IsExpanded property is changed.
        /// </summary>
        protected virtual void OnIsExpandedChanged()
        {
            if (this.IsExpandedChanged != null)
            {
                this.IsExpandedChanged(this, EventArgs.Empty);
            }
            // This runs after the IsExpandedChanged handlers.
            Licensing.LICheck(this);
        }

        #endregion
        #endregion


        #region ChangeVisualState
        /// <summary>
        /// Changes the visual state.
        /// </summary>
        internal void ChangeVisualState()
        {
            ChangeVisualState(true);
        }
        /// <summary>
        /// Changes the visual state.
        /// </summary>
        /// <param name="useTransitions">if set to <c>true</c> use transitions.</param>
        internal void ChangeVisualState(bool useTransitions)
        {
            // Foreground is reset to NormalForeBrush first and then overwritten for each state. A
            // null state brush therefore leaves the normal brush in place, except for
            // HighlightForeBrush, which is assigned even when null.
            Foreground = NormalForeBrush;
            if (!IsEnabled)
            {
                // When Header is itself a Control, a disabled item goes to Normal rather than
                // Disabled.
                VisualStateManager.GoToState(this, Header is Control ? "Normal" : "Disabled", useTransitions);
                if (DisabledForeBrush != null)
                {
                    Foreground = DisabledForeBrush;
                }
                return;
            }
            else if (IsMouseOver)
            {
                // Mouse-over returns before the expanded Pressed state is applied, so hovering
                // takes priority over the expanded look. This branch and the disabled branch do
                // not reach the text foreground copy or VisualStateChanged below.
                VisualStateManager.GoToState(this, "MouseOver", useTransitions);
                if (HeaderElement is Control)
                    VisualStateManager.GoToState((Control)HeaderElement, "MouseOver", useTransitions);
                Foreground = HighlightForeBrush;
                return;
            }
            else
            {

                if (!IsExpanded)
                {
                    VisualStateManager.GoToState(this, "Normal", useTransitions);
                    if (HeaderElement is Control)
                        VisualStateManager.GoToState((Control)HeaderElement, "Normal", useTransitions);
                }
            }
            if (HeaderElement != null)
            {
                if (IsExpanded)
                {
                    // An expanded item uses the Pressed state on both the item and its header
                    // button, and uses SelectedForeBrush when one is set.
                    VisualStateManager.GoToState(this, "Pressed", useTransitions);
                    if (HeaderElement is Control)
                        VisualStateManager.GoToState((Control)HeaderElement, "Pressed", useTransitions);

                    if (SelectedForeBrush != null)
                    {
                        Foreground = SelectedForeBrush;
                    }
                }
            }
            if (defaultHeaderText != null)
            {
                // The default header text needs this explicit copy because its binding does not
                // track Foreground.
                defaultHeaderText.Foreground = Foreground;
            }
            // VisualStateChanged is raised only for an enabled item that is not under the mouse.
            OnVisualStateChanged();
        }

        public void Toggle()
        {
            // Toggling uses the setter, so the pane can cancel it.
            IsExpanded = !IsExpanded;
        }

        #endregion
        #region HeaderElement


        #region HeaderVisibility

        /// <summary>
        /// Gets or sets the header element.
        /// </summary>
        public FrameworkElement HeaderElement
        {
            get { return headerElement; }
            // Handlers are moved from the previous header element to the new one, so a replaced
            // template part no longer drives this item.
            private set
            {
                if (headerElement != null)
                {
                    headerElement.MouseLeftButtonDown -= headerElement_MouseDown;
                    headerElement.MouseEnter -= new MouseEventHandler(headerElement_MouseEnter);
                    headerElement.MouseLeave -= new MouseEventHandler(headerElement_MouseLeave);

                }
                headerElement = value;
                if (headerElement != null)
                {
                    headerElement.MouseLeftButtonDown += new MouseButtonEventHandler(headerElement_MouseDown);
                    headerElement.MouseEnter += new MouseEventHandler(headerElement_MouseEnter);
                    headerElement.MouseLeave += new MouseEventHandler(headerElement_MouseLeave);

                }
            }
        }

        #endregion

        #region MouseEvents


        /// <summary>
        /// Called when the mouse leave the header element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void headerElement_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the header clears the pane's canScroll flag.
            if (this.NavigationPane != null)
                this.NavigationPane.canScroll = false;
            IsMouseOver = false;
            ChangeVisualState();
        }
        /// <summary>
        /// Called when the mouse enter the header element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void headerElement_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering can only expand the item. Leaving the header never collapses it.
            if (this.NavigationPane != null && this.NavigationPane.ExpandType == ItemExpandType.AutoExpand)
            {
                IsExpanded = true;
            }
            IsMouseOver = true;
            ChangeVisualState();
        }


        /// <summary>
        /// Handles the MouseDown event of the headerElement control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void headerElement_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (NavigationPane == null)
            {
                return;
            }
            // The position is taken relative to the pane, and the header captures the mouse before
            // any toggle.
            mouseDownLocation = e.GetPosition(NavigationPane);

            NavigationPane.Focus();
            HeaderElement.CaptureMouse();
            // With single-item expansion, a press on an already expanded header is ignored, so one
            // item always stays open. The mouse position and capture are still taken first.
            if (NavigationPane.EnableSingleItemExpand && IsExpanded)
            {
                return;
            }
            if (this.NavigationPane.ExpandType == ItemExpandType.DoubleClick)
            {
                DateTime now = System.DateTime.Now;
                // A tick is 100 nanoseconds, so 2310000 ticks is 0.231 seconds. A second press 0.2
                // seconds after the first is 2,000,000 ticks apart and toggles the item. A second
                // press 0.3 seconds after the first does not.
                if (now.Ticks - this.LastTicks < 2310000L)
                {
                    this.IsExpanded = !this.IsExpanded;
                }
                // LastTicks is updated on every press, not just after a toggle. Three quick
                // presses toggle on the second and on the third.
                this.LastTicks = System.DateTime.Now.Ticks;
            }
            else
            {
                // For any expand type other than DoubleClick, a single press toggles. AutoExpand
                // items also toggle when pressed.
                IsExpanded = !IsExpanded;
            }
        }

        #endregion

        #region FocusChanged
        /// <summary>
        /// Focuses the changed.
        /// </summary>
        /// <param name="haveFocus">if set to <c>true</c> [have focus].</param>
        private void FocusChanged(bool haveFocus)
        {

            IsFocused = haveFocus;
            ChangeVisualState();
        }
        #endregion
        #endregion




        #region ItemsPresenter


        #region VerticalItemStackTemplate



        #region VerticalTemplate

        /// <summary>
        /// Identifies the VerticalTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalTemplateProperty = DependencyProperty.Register("VerticalTemplate", typeof(ItemsPanelTemplate), typeof(NavigationPaneItem), null);

        /// <summary>
        /// Gets or sets the items panel for vertical orientation.
        /// </summary>
        public new ItemsPanelTemplate VerticalTemplate
        {
            get { return (ItemsPanelTemplate)GetValue(VerticalTemplateProperty); }
            set
            {
                SetValue(VerticalTemplateProperty, value);
                this.OnPropertyChanged("VerticalTemplate");
            }
        }
        #endregion


        #endregion


        #endregion

        #region ExpanderButton

        /// <summary>
        /// Gets the expander button.
        /// </summary>
        public ToggleButton ExpanderButton
        {
            get { return expandButton; }
        }
        #endregion ExpanderButton

        #region CollabseButton
        /// <summary>
        /// Gets the item's collapser button template.
        /// </summary>
        public ToggleButton CollapseButton
        {
            get { return collapseButton; }
        }
        #endregion CollapseButton


        #region OnApplyTemplate

        /// <summary>
        /// Build the visual tree for the <see cref="NavigationPaneItem"/> control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            // The template must contain AnimationPresenter, Header and ItemsBorder. They are used
            // below without null checks.
            AnimationPresenter = this.GetTemplateChild(AnimationPresenterName) as ExpandableContentControl;
            AnimationPresenter.PercentagePropertyChanged += new EventHandler(AnimationPresenter_PercentagePropertyChanged);

            HeaderElement = this.GetTemplateChild(HeaderName) as FrameworkElement;

            // Expand and collapse indicators come from Path parts. If ExpanderButton or
            // CollapseButton exist, their content replaces those Paths.
            ExpandElement = this.GetTemplateChild(ExpandElementName) as Path;
            CollapseElement = this.GetTemplateChild(CollapseElementName) as Path;

            ItemsBorder = this.GetTemplateChild(ItemsBorderName) as Border;

            expandButton = this.GetTemplateChild(ExpanderButtonName) as ToggleButton;
            if (expandButton != null)
            {
                ExpandElement = expandButton.Content as FrameworkElement;
            }
            collapseButton = this.GetTemplateChild(CollapseButtonName) as ToggleButton;
            if (collapseButton != null)
            {
                CollapseElement = collapseButton.Content as FrameworkElement;
            }

            // The default header is built only when neither Header nor HeaderTemplate is set.
            // Storing it in DefaultHeader lets SetDefaultHeaderStates recognize it by comparing it
            // with Header.
            if (Header == null && HeaderTemplate == null)
            {
                this.DefaultHeader = CreateDefaultItemHeader();
                this.Header = this.DefaultHeader;
                SetDefaultHeaderStates(this);
            }


            if (VisualTreeHelper.GetChildrenCount(this) > 0)
            {
                FrameworkElement root = VisualTreeHelper.GetChild(this, 0) as FrameworkElement;
                if (root != null)
                {
                    // Each storyboard is found by group and state name. FirstOrDefault leaves it
                    // null when the template lacks that state.
                    EnterStoryboard =
                     (from stategroup in VisualStateManager.GetVisualStateGroups(root) as
                             System.Collections.ObjectModel.Collection<VisualStateGroup>
                      where stategroup.Name == "ExpandersStates"
                      from state in stategroup.States as
                             System.Collections.ObjectModel.Collection<VisualState>
                      select new
                      {
                          stategroup,
                          state
                      } into d
                      where d.state.Name == "EnterState"
                      select d.state.Storyboard).FirstOrDefault();



                    LeaveStoryboard = (from stategroup in VisualStateManager.GetVisualStateGroups(root) as
                                           System.Collections.ObjectModel.Collection<VisualStateGroup>
                                       where stategroup.Name == "ExpandersStates"
                                       from state in stategroup.States as
                                           System.Collections.ObjectModel.Collection<VisualState>
                                       select new
                                       {
                                           stategroup,
                                           state
                                       } into d
                                       where d.state.Name == "LeaveState"
                                       select d.state.Storyboard).FirstOrDefault();

                    ExpandStoryboard = (from stategroup in VisualStateManager.GetVisualStateGroups(root) as
                                            System.Collections.ObjectModel.Collection<VisualStateGroup>
                                        where stategroup.Name == "PopupStates"
                                        from state in stategroup.States as
                                            System.Collections.ObjectModel.Collection<VisualState>
                                        select new
                                        {
                                            stategroup,
                                            state
                                        } into d
                                        where d.state.Name == "PopupOpened"
                                        select d.state.Storyboard).FirstOrDefault();

                    ExpandBoundsStoryboard = (from stategroup in VisualStateManager.GetVisualStateGroups(root) as
                                                  System.Collections.ObjectModel.Collection<VisualStateGroup>
                                              where stategroup.Name == "PopupStates"
                                              from state in stategroup.States as
                                                  System.Collections.ObjectModel.Collection<VisualState>
                                              select new
                                              {
                                                  stategroup,
                                                  state
                                              } into d
                                              where d.state.Name == "PopupExpanded"
                                              select d.state.Storyboard).FirstOrDefault();

                    CollapseBoundsStoryboard = (from stategroup in VisualStateManager.GetVisualStateGroups(root) as
                                                    System.Collections.ObjectModel.Collection<VisualStateGroup>
                                                where stategroup.Name == "PopupStates"
                                                from state in stategroup.States as
                                                    System.Collections.ObjectModel.Collection<VisualState>
                                                select new
                                                {
                                                    stategroup,
                                                    state
                                                } into d
                                                where d.state.Name == "PopupCollapsed"
                                                select d.state.Storyboard).FirstOrDefault();



                    CollapseStoryboard = (from stategroup in VisualStateManager.GetVisualStateGroups(root) as
                                              System.Collections.ObjectModel.Collection<VisualStateGroup>
                                          where stategroup.Name == "PopupStates"
                                          from state in stategroup.States as
                                              System.Collections.ObjectModel.Collection<VisualState>
                                          select new
                                          {
                                              stategroup,
                                              state
                                          } into d
                                          where d.state.Name == "PopupClosed"
                                          select d.state.Storyboard).FirstOrDefault();


                    // Completion handlers are attached only to storyboards that exist. Height and
                    // opacity mode cleanup depends on them.
                    if (ExpandStoryboard != null)
                    {
                        ExpandStoryboard.Completed += new EventHandler(ExpandStoryboard_Completed);
                    }
                    if (CollapseStoryboard != null)
                    {
                        CollapseStoryboard.Completed +=
                            new EventHandler(CollapseStoryboard_Completed);
                    }
                    if (ExpandBoundsStoryboard != null)
                    {
                        ExpandBoundsStoryboard.Completed += new EventHandler(ExpandBoundsStoryboard_Completed);
                    }
                    if (CollapseBoundsStoryboard != null)
                    {
                        CollapseBoundsStoryboard.Completed += new EventHandler(CollapseBoundsStoryboard_Completed);
                    }
                    if (LeaveStoryboard != null)
                    {
                        LeaveStoryboard.Completed += new EventHandler(LeaveStoryboard_Completed);
                    }
                    if (EnterStoryboard != null)
                    {
                        EnterStoryboard.Completed += new EventHandler(EnterStoryboard_Completed);
                    }
                    // Only the transitions of the first PopupStates group are kept.
                    foreach (VisualStateGroup stategroup in VisualStateManager.GetVisualStateGroups(root) as System.Collections.ObjectModel.Collection<VisualStateGroup>)
                    {
                        if (stategroup.Name == "PopupStates")
                        {
                            popupTransitions = stategroup.Transitions;
                            break;
                        }
                    }

                }
                else
                {
                    ExpandStoryboard = null;
                    CollapseStoryboard = null;
                }

                // After a template is applied, the border uses automatic height and is visible
                // only when the item is already expanded inside a pane. NavigationPaneItem_Loaded
                // then adjusts this for the pane's animation type.
                ItemsBorder.Height = double.NaN;

                ItemsBorder.Visibility = Visibility.Collapsed;
                if (NavigationPane != null)
                {
                    if (IsExpanded)
                    {
                        ItemsBorder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ItemsBorder.Visibility = Visibility.Collapsed;
                    }
                }
            }
            UpdateExpandCollapseIndicators();
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(NavigationPaneItem_IsEnabledChanged);
            // The first visual state is applied only once the header is loaded, because
            // ChangeVisualState drives states on the header element.
            HeaderElement.Loaded += new RoutedEventHandler(HeaderElement_Loaded);
        }

        /// <summary>
        /// Called when the header element is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void HeaderElement_Loaded(object sender, RoutedEventArgs e)
        {
            // Transitions are off so the initial appearance does not animate.
            ChangeVisualState(false);
        }

        /// <summary>
        /// Updates the expand/collapse indicators visibility.
        /// </summary>
        public void UpdateExpandCollapseIndicators()
        {
            // Indicators are updated only when the template provides both elements.
            if (ExpandElement != null && CollapseElement != null)
            {
                if (NavigationPane != null && NavigationPane.AreExpandCollapseElementsVisible)
                {
                    if (IsExpanded)
                    {
                        ExpandElement.Visibility = System.Windows.Visibility.Visible;
                        CollapseElement.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        ExpandElement.Visibility = System.Windows.Visibility.Collapsed;
                        CollapseElement.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    ExpandElement.Visibility = System.Windows.Visibility.Collapsed;
                    CollapseElement.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Handlers are removed before being added, so repeated calls leave one handler per
                // event. Removal matches a new delegate to the same method.
                ExpandElement.MouseLeftButtonDown -= new MouseButtonEventHandler(ExpandElement_MouseLeftButtonDown);
                ExpandElement.MouseEnter -= new MouseEventHandler(ExpandElement_MouseEnter);
                ExpandElement.MouseLeave -= new MouseEventHandler(ExpandElement_MouseLeave);
                ExpandElement.MouseMove -= new MouseEventHandler(ExpandElement_MouseMove);
                CollapseElement.MouseLeftButtonDown -= new MouseButtonEventHandler(CollapseElement_MouseLeftButtonDown);
                CollapseElement.MouseEnter -= new MouseEventHandler(CollapseElement_MouseEnter);
                CollapseElement.MouseLeave -= new MouseEventHandler(CollapseElement_MouseLeave);
                CollapseElement.MouseMove -= new MouseEventHandler(CollapseElement_MouseMove);

                ExpandElement.MouseLeftButtonDown += new MouseButtonEventHandler(ExpandElement_MouseLeftButtonDown);
                ExpandElement.MouseEnter += new MouseEventHandler(ExpandElement_MouseEnter);
                ExpandElement.MouseLeave += new MouseEventHandler(ExpandElement_MouseLeave);
                ExpandElement.MouseMove += new MouseEventHandler(ExpandElement_MouseMove);
                CollapseElement.MouseLeftButtonDown += new MouseButtonEventHandler(CollapseElement_MouseLeftButtonDown);
                CollapseElement.MouseEnter += new MouseEventHandler(CollapseElement_MouseEnter);
                CollapseElement.MouseLeave += new MouseEventHandler(CollapseElement_MouseLeave);
                CollapseElement.MouseMove += new MouseEventHandler(CollapseElement_MouseMove);


            }
        }

        /// <summary>
        /// Called when the button is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void button_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the IsEnabledChanged event of the NavigationPaneItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void NavigationPaneItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (HeaderElement != null && HeaderElement is Button)
            {
                Button button = HeaderElement as Button;
                button.IsEnabled = IsEnabled;
            }
            if (DefaultHeader != null && defaultHeaderText != null && DisabledForeBrush != null && !IsEnabled)
            {
                defaultHeaderText.Foreground = DisabledForeBrush;
            }
            if (!IsEnabled)
            {
                // Disabling the item collapses it through the setter, so the pane can still cancel
                // the collapse.
                IsExpanded = false;
            }
            ChangeVisualState();

        }

        /// <summary>
        /// Called when the mouse moves over an element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CollapseElement_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Hand)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Called when the mouse moves over an element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments</param>
        private void ExpandElement_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Hand)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Called when the mouse leave an element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CollapseElement_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Called when the mouse enter an element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CollapseElement_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;

        }

        /// <summary>
        /// Called when the mouse leave an element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ExpandElement_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Called when the mouse enter an element.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ExpandElement_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
        /// <summary>
        /// Called when the mouse button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ExpandElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggle goes through the IsExpanded setter, so cancellation and notifications apply.
            this.Toggle();
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Called when the mouse button is pressed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CollapseElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With single-item expansion, the collapse element cannot close the open item. The
            // expand element's handler toggles in every case.
            if (this.NavigationPane != null && this.NavigationPane.EnableSingleItemExpand && this.IsExpanded)
            {
                return;
            }
            this.Toggle();
            this.Cursor = Cursors.Arrow;
        }


        #endregion

        /// <summary>
        /// Called when the enter storyboard is completed.
        /// </summary>
        /// <param name="sender">The storyboard.</param>
        /// <param name="e">Event args.</param>
        private void EnterStoryboard_Completed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Called when the leave storyboard is completed.
        /// </summary>
        /// <param name="sender">The storyboard.</param>
        /// <param name="e">Event args.</param>
        private void LeaveStoryboard_Completed(object sender, EventArgs e)
        {
        }



        #region ParentCollection

        /// <summary>
        /// Gets item's parent collection.
        /// </summary>
        private ItemCollection ParentCollection
        {
            get
            {
                // Without a parent pane there is no collection, and callers receive null.
                if (this.NavigationPane == null)
                {
                    return null;
                }
                return this.NavigationPane.Items;
            }
        }

        #endregion

        #region PreviousSibling

        /// <summary>
        /// Gets item's previous sibling item.
        /// </summary>
        public NavigationPaneItem PrevSiblingItem
        {
            get
            {
                // IndexFromContainer gives -1 when this is not a container, and the first item has
                // index 0. Both make index - 1 negative, so null is returned.
                if (ParentCollection != null &&
                    0 <= this.ParentItemsControl.ItemContainerGenerator.IndexFromContainer(this) - 1)
                {
                    int index = this.ParentItemsControl.ItemContainerGenerator.IndexFromContainer(this) - 1;
                    return this.ParentItemsControl.ItemContainerGenerator.ContainerFromIndex(index) as NavigationPaneItem;
                }
                return null;
            }
        }

        #endregion

        #region NextSibling

        /// <summary>
        /// Gets item's next sibling item.
        /// </summary>
        public NavigationPaneItem NextSiblingItem
        {
            get
            {
                if (ParentCollection == null)
                {
                    return null;
                }
                int nextItemIndex = this.ParentItemsControl.ItemContainerGenerator.IndexFromContainer(this) + 1;
                // For the last item, index + 1 equals Count, so null is returned.
                if (ParentCollection.Count > nextItemIndex)
                {
                    return this.ParentItemsControl.ItemContainerGenerator.ContainerFromIndex(nextItemIndex) as NavigationPaneItem;
                }
                return null;
            }
        }

        #endregion



        #region AnimationPresenter

        /// <summary>
        /// Handles the PercentagePropertyChanged event of the AnimationPresenter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AnimationPresenter_PercentagePropertyChanged(object sender, EventArgs e)
        {

            // Any change to Percentage sets ItemsBorder.Height to Percentage * openedHeight. For
            // example, an openedHeight of 120 and a Percentage of 0.25 give a height of 30.
            // Expanding sets Percentage to 0 and collapsing sets it to 1 before the bounds
            // storyboards start, so the border starts at 0 or at its full measured height.
            ItemsBorder.Height = this.AnimationPresenter.Percentage * openedHeight;


        }

        /// <summary>
        /// Called when the collapse storyboard is completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CollapseStoryboard_Completed(object sender, EventArgs e)
        {

            // Only in opacity mode does the border's visibility change at the end. Until then the
            // faded content still takes up layout space.
            ItemsBorder.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Called when the collapse bounds storyboard is completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CollapseBoundsStoryboard_Completed(object sender, EventArgs e)
        {
            // In height mode a collapsed border stays Visible with height 0, the same state
            // NavigationPaneItem_Loaded sets up. The scroll viewer is then remeasured so its
            // extent and scroll bars match the smaller pane.
            ItemsBorder.Height = 0;

            if (this.NavigationPane != null && this.NavigationPane.ScrollViewer != null)
            {
                this.NavigationPane.ScrollViewer.InvalidateMeasure();
                this.NavigationPane.ScrollViewer.UpdateLayout();
                this.NavigationPane.ScrollViewer.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Called when the expand bounds storyboard is completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ExpandBoundsStoryboard_Completed(object sender, EventArgs e)
        {
            // Height goes back to NaN after expansion, so content that changes later resizes the
            // border instead of being clipped at the animated height.
            ItemsBorder.Height = double.NaN;

            if (this.NavigationPane != null && this.NavigationPane.ScrollViewer != null)
            {
                this.NavigationPane.ScrollViewer.InvalidateMeasure();
                this.NavigationPane.ScrollViewer.UpdateLayout();
                this.NavigationPane.ScrollViewer.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Called when the expand storyboard is completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ExpandStoryboard_Completed(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Called when the item gets focus.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Raised when the item is leaved.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
        }

        #region OnClick

        /// <summary>
        /// Called when the Click event is raised.
        /// </summary>
        protected virtual void OnClick()
        {
            if (Click != null)
            {
                this.Click(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Mouse Handlers
        /// <summary>
        /// Called when the left mouse button is released.
        /// </summary>
        /// <param name="e">The 'EventArgs'.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Click is raised on every left button release over the item, whether or not the press
            // toggled it.
            OnClick();
        }


        /// <summary>
        /// Called when the left mouse button is pressed.
        /// <param name="e">The 'EventArgs.'</param>
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);


        }
        #endregion

        #region IsFocused

        /// <summary>
        /// Gets or sets item's isFocused value.
        /// </summary> 
        internal bool IsFocused { get; set; }
        #endregion

        #region IsMouseOver

        /// <summary>
        /// Gets or sets item's isMouseOver value.
        /// </summary>
        public bool IsMouseOver { get; internal set; }
        #endregion

        #region IsSelected

        /// <summary>
        /// Gets or sets whether the item is selected.
        /// </summary>
        [Description("Gets or sets whether the item is selected.")]
        [Category("Behavior")]
        internal bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
                this.OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        #region Item

        /// <summary>
        /// Gets or sets item's data item.
        /// </summary>
        internal object Item { get; set; }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
