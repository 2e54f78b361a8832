/*
 * Provides an entry of a Menu or ContextMenu that shows a header and, when it has child items, a
 * popup listing them. OnApplyTemplate resolves the template parts, builds a default image-and-text
 * header and takes four storyboards from the "PopupStates" visual state group. Mouse handlers then
 * go through ToggleItem, OpenPopup and ClosePopup, and the owning Menu's AnimationType chooses
 * between an immediate, a fading or a size-revealing transition. OpenPopup, ClosePopup, the
 * storyboard Completed handlers and the AnimationPresenter percentage handler share the opening
 * and closing flags and the measured openedHeight and openedWidth. Parent links set during
 * container preparation and in OnItemsChanged drive IsRootItem, RootItem, Level and Menu, and
 * nearly every method needs them in place first. Hover tracking also uses the Menu's trackingItem
 * and isClickedToOpen values, which all items of one menu share.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Linq;
using RalleLio.Silverlight.Utilities;
using System.Windows.Input;
using System.Windows.Threading;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents an item that can be displayed in a <see cref="T:RalleLio.Silverlight.Controls.Menu" />.
    /// </summary>
    [TemplateVisualState(Name = "Focused", GroupName = "FocusStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "SelectedUnfocused", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "HeaderMouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "PopupOpened", GroupName = "PopupStates")]
    [TemplateVisualState(Name = "PopupClosed", GroupName = "PopupStates")]
    [TemplateVisualState(Name = "Unfocused", GroupName = "FocusStates")]
    [TemplatePart(Name = "ImageMargin", Type = typeof(Rectangle))]
    [TemplatePart(Name = "Background", Type = typeof(Rectangle))]
    [TemplatePart(Name = "HeaderBackground", Type = typeof(Rectangle))]
    [TemplatePart(Name = "BackgroundGradientOver", Type = typeof(Rectangle))]
    [TemplatePart(Name = "CheckIcon", Type = typeof(Path))]
    [TemplatePart(Name = "SeparatorBackground", Type = typeof(Rectangle))]
    [TemplatePart(Name = "AnimationPresenter", Type = typeof(ExpandableContentControl))]
    [StyleTypedProperty(Property = "ItemContainerStyle",
            StyleTargetType = typeof(MenuItem))]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    public class MenuItem : HeaderedItemsControl, INotifyPropertyChanged
    {
        #region Public Members

        /// <summary>
        /// Occurs when a user clicks on a menu item.
        /// </summary>
        [Description("Occurs when a user clicks on a menu item.")]
        [Category("Action")]
        public event EventHandler Click;

        // When true, CalculatePopupBounds measures overflow against the render size of
        // Application.Current.RootVisual instead of the ActualWidth and ActualHeight of the Menu's
        // parent element. It is read only inside CalculatePopupBounds, so it has no effect while
        // UseBoundaryDetection is false.
        public bool UseApplicationBoundariesDetection
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether the item should use boundary detection when opening the popup or not.
        /// </summary>
        public bool UseBoundaryDetection
        {
            // The constructor sets this to true. When it is false, OpenPopup skips
            // CalculatePopupBounds, and the popup keeps the offsets taken from the item's own size
            // even if it runs past the visible area.
            get;
            set;
        }        

        #region VerticalScrollBarVisibility

        /// <summary>
        /// Gets or sets the Vertical scroll bar visibility of the menu.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get
            {
                // The backing property is registered with RegisterAttached instead of Register.
                // Read and written through this instance property, it behaves like an ordinary
                // dependency property and defaults to ScrollBarVisibility.Disabled.
                return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            }
            set
            {
                SetValue(VerticalScrollBarVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Represends the vertical scroll bar visibility.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.RegisterAttached(
            "VerticalScrollBarVisibility",
            typeof(ScrollBarVisibility),
            typeof(MenuItem), new PropertyMetadata(ScrollBarVisibility.Disabled));

        #endregion

        #region DropDownHeight

        /// <summary>
        /// Gets or sets the MenuItem's dropdown height.
        /// </summary>
        public double DropDownHeight
        {
            // Defaults to double.NaN, which Silverlight layout treats as "no fixed size".
            get { return (double)GetValue(DropDownHeightProperty); }
            set { SetValue(DropDownHeightProperty, value);  }
        }

        /// <summary>
        /// Represends the drop down height.
        /// </summary>
        public static readonly DependencyProperty DropDownHeightProperty =
            DependencyProperty.Register(
            "DropDownHeight",
            typeof(double),
            typeof(MenuItem),
            new PropertyMetadata(double.NaN));

        #endregion

        #region DropDownWidth

        // Holds 150, the same value as the DropDownWidthProperty default.
        double dropDownWidth = 150;

        /// <summary>
        /// Gets or sets the MenuItem's dropdown width.
        /// </summary>
        public double DropDownWidth
        {
            get { return (double)GetValue(DropDownWidthProperty); }
            set
            {
                SetValue(DropDownWidthProperty, value);
                // Re-applies the widths right away, so the ItemsPresenter and the header presenter
                // follow a new value. Styles, bindings and SetValue calls bypass this CLR setter.
                // Values set that way take effect only when OnApplyTemplate or OnItemsChanged next
                // calls InitializeDropDownWidth.
                InitializeDropDownWidth();
            }
        }

        // The default of 150 is the width, in pixels, of this item's own dropdown list. Child
        // items also copy it as their own Width in InitializeDropDownWidth.
        public static readonly DependencyProperty DropDownWidthProperty =
            DependencyProperty.Register(
            "DropDownWidth",
            typeof(double),
            typeof(MenuItem),
            new PropertyMetadata(150.0));

        #endregion

        // Serves as the change callback for all five foreground brush properties. It only casts
        // the sender, so a new brush shows only after ChangeVisualState next runs and assigns
        // Foreground from these properties.
        private static void OnRootNormalForeBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem item = d as MenuItem;
        }

        // Builds the header that is used when no Header or HeaderTemplate is supplied. Items
        // inside a dropdown, and items placed directly in a ContextMenu, get two columns: a
        // 27-pixel column holding a 16x16 Image as child 0, and the text as child 1. Root items of
        // an ordinary menu get only vertically centred text as child 0. OnTextPropertyChanged and
        // OnImagePropertyChanged rely on these child positions.
        private Grid CreateDefaultMenuItemHeader(bool isRootItem)
        {
            Grid grid = new Grid();
            bool isMenuConextual = false;
            // ParentItemsControl must already be set when this runs from OnApplyTemplate. If it is
            // still null, IsRootItem is false and the item gets the two-column layout.
            if (ParentItemsControl is ContextMenu)
                isMenuConextual = true;
            // The text block is kept in a field so that ChangeVisualState can recolour it later.
            // Its Foreground is a local value, so it does not follow the control's Foreground by
            // inheritance.
            defaultTextBlock = new TextBlock();

            defaultTextBlock.Foreground = Foreground;

            if (isRootItem == false || isMenuConextual)
            {
                ColumnDefinition column0 = new ColumnDefinition();
                ColumnDefinition column1 = new ColumnDefinition();
                // The second column keeps the default star width and takes whatever width the
                // 27-pixel image column leaves over.
                column0.Width = new GridLength(27);
                grid.ColumnDefinitions.Add(column0);
                grid.ColumnDefinitions.Add(column1);
                Image img = new Image();
                img.HorizontalAlignment = HorizontalAlignment.Left;
                img.Margin = new Thickness(1);
                img.Width = 16;
                img.Height = 16;
                grid.Children.Add(img);
                grid.Children.Add(defaultTextBlock);
                defaultTextBlock.Text = Text;
                img.Source = ImageSource;
                // Moves the text into column 1. The image has no column set, so it stays in column
                // 0.
                defaultTextBlock.SetValue(Grid.ColumnProperty, 1);
            }
            else
            {
                defaultTextBlock.Text = Text;
                defaultTextBlock.VerticalAlignment = VerticalAlignment.Center;
                grid.Children.Add(defaultTextBlock);
            }

            return grid;
        }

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

        public static readonly DependencyProperty DisabledForeBrushProperty =
            DependencyProperty.Register(
            "DisabledForeBrush",
            typeof(Brush),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));

        #endregion

        #region RootHighlightForeBrush

        /// <summary>
        /// Gets or sets the Root Item's text highlight brush.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the Root Item's text highlight brush.")]
        public Brush RootHighlightForeBrush
        {
            get { return (Brush)GetValue(RootHighlightForeBrushProperty); }
            set { SetValue(RootHighlightForeBrushProperty, value); }
        }

        public static readonly DependencyProperty RootHighlightForeBrushProperty =
            DependencyProperty.Register(
            "RootHighlightForeBrush",
            typeof(Brush),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));
        
        #endregion

        #region Text

        // The child index follows CreateDefaultMenuItemHeader. Non-root and context-menu headers
        // hold the image at 0 and the text at 1; other root headers hold only the text at 0.
        // Nothing happens before the template builds the default header.
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem menuItem = d as MenuItem;
            if (menuItem.DefaultHeader == null) return;
            if (!(menuItem.IsRootItem) || menuItem.ParentItemsControl is ContextMenu)
            {
                (menuItem.DefaultHeader.Children[1] as TextBlock).Text = menuItem.Text;
            }
            else
                (menuItem.DefaultHeader.Children[0] as TextBlock).Text = menuItem.Text;
        }

        /// <summary>
        /// Gets or sets item's text.
        /// </summary>
        [Description("Gets or sets item's text.")]
        [Category("Appearance")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnTextPropertyChanged)));

        #endregion

        #region Image

        // Root headers of a normal menu have no image, so the image is ignored for them. Before
        // the template is applied, the image is picked up when the header is built.
        private static void OnImagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem menuItem = d as MenuItem;
            if (menuItem.DefaultHeader == null) return;
            if (!(menuItem.IsRootItem) || menuItem.ParentItemsControl is ContextMenu)
            {
                (menuItem.DefaultHeader.Children[0] as Image).Source = menuItem.ImageSource;
            }
        }

        /// <summary>
        /// Gets or sets item's image.
        /// </summary>
        [Description("Gets or sets item's image.")]
        [Category("Appearance")]
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(
            "Image",
            typeof(ImageSource),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnImagePropertyChanged)));

        #endregion

        #region RootNormalForeBrush

        /// <summary>
        /// Gets or sets the Root Item's text normal brush.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the Root Item's text normal brush.")]
        public Brush RootNormalForeBrush
        {
            get { return (Brush)GetValue(RootNormalForeBrushProperty); }
            set { SetValue(RootNormalForeBrushProperty, value); }
        }

        public static readonly DependencyProperty RootNormalForeBrushProperty =
            DependencyProperty.Register(
            "RootNormalForeBrush",
            typeof(Brush),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));

        #endregion        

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

        public static readonly DependencyProperty HighlightForeBrushProperty =
            DependencyProperty.Register(
            "HighlightForeBrush",
            typeof(Brush),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));
        
        #endregion

        #region NormalForeBrush

        [Category("Appearance")]
        public Brush NormalForeBrush
        {
            get { return (Brush)GetValue(NormalForeBrushProperty); }
            set { SetValue(NormalForeBrushProperty, value); }
        }

        public static readonly DependencyProperty NormalForeBrushProperty =
            DependencyProperty.Register(
            "NormalForeBrush",
            typeof(Brush),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnRootNormalForeBrushPropertyChanged)));

        #endregion

        /// <summary>
        /// Occurs when the visual state has been changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler VisualStateChanged;

        protected virtual void OnVisualStateChanged()
        {
            if (VisualStateChanged != null)
                VisualStateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets whether the menu item is a root item.
        /// </summary>
        [Description("Gets whether the menu item is a root item.")]
        [Category("Behavior")]
        public bool IsRootItem
        {
            // True only when the direct parent items control is a Menu. An item that has no parent
            // yet, or that sits under another MenuItem, returns false.
            get
            {
                if (ParentItemsControl is Menu)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Gets or sets whether the popup should be closed when the item is clicked.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets whether the popup should be closed when the item is clicked.")]
        public bool CloseOnClick
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether menu item has a check box.
        /// </summary>
        [Description("Gets or sets whether menu item has a check box.")]
        [Category("Behavior")]
        public bool AllowCheckState
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the MenuItem level in the items hierarchy.
        /// </summary>
        [Description("Gets the MenuItem level in the items hierarchy.")]
        [Category("Behavior")]
        public int Level
        {
            // Counts the MenuItem ancestors, so a root item is level 0. For example, an item
            // inside a submenu whose parent sits directly under a root item finds the submenu,
            // then the root, then a Menu (which is not a MenuItem), and returns 2.
            get
            {
                MenuItem item = ParentItem;
                int level = 0;
                while (item != null)
                {
                    level++;
                    item = item.ParentItem;
                }
                return level;
            }
        }

        /// <summary>
        /// Gets the parent menu item.
        /// </summary>
        [Description("Gets the parent menu item.")]
        [Category("Behavior")]
        public MenuItem ParentItem
        {
            get
            {
                return ParentItemsControl as MenuItem;
            }
        }

        /// <summary>
        /// Gets or sets the parent RootItem.
        /// </summary>
        [Description("Gets or sets the parent RootItem.")]
        [Category("Behavior")]
        public MenuItem RootItem
        {
            get
            {
                // A root item is its own RootItem. Otherwise the walk climbs through MenuItem
                // parents until it reaches one whose parent is a Menu. It returns null when the
                // chain ends first, for example on a detached item, and OnMouseEnter checks for
                // that case.
                if (IsRootItem)
                    return this;
                else
                {
                    MenuItem tempItem = ParentItemsControl as MenuItem;
                    while(tempItem != null)
                    {
                        if (tempItem.IsRootItem)
                        {
                            return tempItem;
                        }
                        tempItem = tempItem.ParentItemsControl as MenuItem;
                    }
                    return null;
                }
                
            }
        }

        /// <summary>
        /// Gets the parent Menu.
        /// </summary>
        [Description("Gets the parent Menu.")]
        [Category("Behavior")]
        public Menu Menu
        {
            // Returns the first Menu found as the parent items control at this level or any
            // MenuItem level above it, or null when the item is not attached. ClosePopup,
            // OpenPopup, the click paths and ChangeVisualState call members on this value or
            // compare it with ContextMenu, so the item is expected to sit inside a menu when they
            // run.
            get { 
                MenuItem tempItem = this;
                while (tempItem != null)
                {
                    Menu parentMenu = tempItem.ParentItemsControl as Menu;
                    if (parentMenu != null)
                        return parentMenu;
                    tempItem = tempItem.ParentItem;
                }
                return null;
            }
        }

        // Template part whose Percentage drives the popup size in the reveal mode. The other modes
        // pin Percentage to 1 so that the popup border keeps its full measured size.
        internal ExpandableContentControl AnimationPresenter
        {
            get;
            set;
        }
        // Check-mark template part. The IsChecked callback and OnApplyTemplate show or hide it.
        internal Path CheckIcon
        {
            get;
            set;
        }
        // These names are looked up with GetTemplateChild in OnApplyTemplate, so they must match
        // the element names in the control template.
        private const string AnimationPresenterName = "AnimationPresenter";

        private const string ImageMarginName = "ImageMargin";

        private const string HeaderBackgroundName = "HeaderBackground";

        private const string BackgroundName = "Background";

        private const string BackgroundGradientOverName = "BackgroundGradientOver";

        private const string CheckBoxName = "CheckIcon";

        private const string SeparatorBackgroundName = "SeparatorBackground";

        private const string PopupName = "Popup";        

        // Storyboard of the "PopupOpened" state in "PopupStates". OpenPopup starts it after
        // setting the popup child's opacity to 0, in every animation mode other than None and
        // Reveal.
        private Storyboard ExpandStoryboard;

        // Storyboard of the "PopupClosed" state. The Fade paths of ClosePopup and CloseChildren
        // start it, and its Completed handler is what finally sets Popup.IsOpen to false.
        private Storyboard CollapseStoryboard;

        // Storyboard of the "PopupExpanded" state. It is started in Reveal mode, and ClosePopup
        // stops it if a close interrupts an opening.
        private Storyboard ExpandBoundsStoryboard;

        // Storyboard of the "PopupCollapsed" state. It is used for closing in every mode other
        // than None and Fade, and its Completed handler closes the popup and resets the border
        // size.
        private Storyboard CollapseBoundsStoryboard;

        // Full height of the popup content, measured when the popup opens. The percentage handler
        // multiplies it by AnimationPresenter.Percentage: with 200 measured and a percentage of
        // 0.25, the border is 50 high.
        private double openedHeight;

        private double openedWidth;

        // Set while an opening is in progress. The expand storyboards' Completed handlers clear
        // it, and so does ClosePopup when it starts a close.
        private bool opening;

        // True from the moment a close starts until a collapse storyboard completes. While it is
        // set, ChangeVisualState no longer treats the still-open popup as highlighted, and
        // ClosePopup will not start a second close. In None mode no storyboard runs, so it stays
        // true until the next OpenPopup clears it.
        private bool closing;

        private Menu menu;

        // Filled in OnApplyTemplate with the Transitions collection of the "PopupStates" group.
        private System.Collections.IList popupTransitions;

        private TextBlock defaultTextBlock;

        // Backing field for ParentItemsControl. PrepareContainerForItemOverride and OnItemsChanged
        // on the parent set it, and ClearContainerForItemOverride and item removal reset it to
        // null.
        private ItemsControl parentItemsControl;

        /// <summary>
        /// Gets or sets the pop-up part of the MenuItem.
        /// </summary>
        public Popup Popup { get; internal set; }
        // Template rectangle that draws the separator line when IsSeparator is true.
        // OnApplySeparatorTemplate sizes and positions it.
        internal Rectangle SeparatorBackground { get; set; }

        /// <summary>
        /// Get or sets the highlight background of the item.
        /// </summary>
        public Rectangle BackgroundHighlight { get; set; }

        // Submenu arrow template part named "arrow". It is collapsed for root items of an ordinary
        // menu and for items without children, and OnItemsChanged shows it again when a non-root
        // item gains children.
        internal Path Arrow { get; set; }
        /// <summary>
        /// Get or sets the background of the item.
        /// </summary>
        public Rectangle Background { get; set; }

        /// <summary>
        /// Gets or sets the background of the item.
        /// </summary>
        public Rectangle HeaderBackground { get; set; }
        
        /// <summary>
        /// Gets or sets the image margin of the item.
        /// </summary>
        public Rectangle ImageMargin { get; set; }

        DispatcherTimer outOfBoundsTimer = new DispatcherTimer();
        #endregion
        #region Private Methods

        // Set to false by CalculatePopupBounds when it has to move the popup upward. The
        // percentage handler then keeps VerticalOffset equal to minus the current border height,
        // so a popup shown above its item grows upward from the item's top edge.
        bool isOpenedNormally = true;

        // Default state: boundary detection on, check toggling off, and closing the popup on
        // click. The first Loaded handler applies the visual state without transitions, so the
        // first frame shows the settled look instead of an animation. DefaultStyleKey makes the
        // theme style defined for MenuItem apply.
        public MenuItem()
        {
            this.UseBoundaryDetection = true;
            AllowCheckState = false;
            CloseOnClick = true;

            Loaded += delegate {
            ChangeVisualState(false);
            };
            
            this.DefaultStyleKey = typeof(MenuItem);
            Loaded += new RoutedEventHandler(MenuItem_Loaded);
        }

        // Chains to the default constructor, so the defaults and Loaded handlers exist before Text
        // is set. The text callback returns early because DefaultHeader is still null, and the
        // value is read when the header is built.
        public MenuItem(string text) : this()
        {
            Text = text;
        }

        // The same order applies as in the text-only constructor. Both values are picked up by
        // CreateDefaultMenuItemHeader once the template is applied.
        public MenuItem(ImageSource imageSource, string text)
            : this()
        {
            Text = text;
            ImageSource = imageSource;
        }

        void MenuItem_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // Shorthand that refreshes the visual state with transitions. Hover and focus changes use
        // it.
        internal void ChangeVisualState()
        {
            ChangeVisualState(true);
        }
        // Separator styling is applied only by OnApplySeparatorTemplate during OnApplyTemplate;
        // this callback just reads the new value.
        private static void OnIsSeparatorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem item = d as MenuItem;
            bool isSeparator = (bool)e.NewValue;

        }
        // ChangeVisualState reads IsSelected directly and chooses "Selected" or "Unselected" on
        // its next run; this callback only reads the new value.
        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem item = d as MenuItem;
            bool isSelected = (bool)e.NewValue;
        }
        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem item = d as MenuItem;
            bool isChecked = (bool)e.NewValue;
            // Before the template is applied, CheckIcon is null and nothing happens here.
            // OnApplyTemplate later applies the current IsChecked value to the icon, so a value
            // set early is not lost.
            if (item.CheckIcon == null) return;
            if (!item.IsRootItem)
            {
                if (isChecked == true)
                {
                    item.CheckIcon.Opacity = 1;
                    item.CheckIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    item.CheckIcon.Opacity = 0;
                    item.CheckIcon.Visibility = Visibility.Collapsed;
                }
            }
        }

        // Chooses the foreground and the visual states. The base brush depends on whether this is
        // a root item of an ordinary menu, and DisabledForeBrush replaces it when the item is
        // disabled. An open popup that is not closing forces "MouseOver" with a highlight brush
        // and returns early. That early return skips the selection and focus groups, the header
        // text recolour and VisualStateChanged.
        internal void ChangeVisualState(bool useTransitions)
        {
            if (IsSeparator)
                return;
            if(IsRootItem == false || Menu is ContextMenu)
                Foreground = NormalForeBrush;
            else
                Foreground = RootNormalForeBrush;

            if (IsEnabled == false)
                Foreground = DisabledForeBrush;

            // The closing check lets a collapsing popup lose its highlight at once, even though
            // Popup.IsOpen stays true until the collapse storyboard completes.
            if (closing == false && Popup != null && Popup.IsOpen)
            {
                VisualStateManager.GoToState(this, "MouseOver", false);
                if (IsRootItem && (Menu is ContextMenu) == false)
                    Foreground = RootHighlightForeBrush;
                else
                    Foreground = HighlightForeBrush;
                return;
            }
            else 
            {
                if (!IsEnabled)
                {
                    // A disabled item whose Header is a Control goes to "Normal"; any other
                    // disabled item goes to "Disabled".
                    VisualStateManager.GoToState(this, Header is Control ? "Normal" : "Disabled", useTransitions);
                }
                else if (IsMouseOver)
                {                    
                    // Items inside a dropdown and items of a context menu use the plain
                    // "MouseOver" state. Root items of an ordinary menu use "HeaderMouseOver" with
                    // the root highlight brush instead.
                    if (IsRootItem == false || Menu is ContextMenu)
                    {
                        VisualStateManager.GoToState(this, "MouseOver", useTransitions);
                        Foreground = HighlightForeBrush;
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "HeaderMouseOver", useTransitions);
                        Foreground = RootHighlightForeBrush;
                    }
                }
                else
                {
                    VisualStateManager.GoToState(this, "Normal", useTransitions);
                }
            }

            if (IsSelected)
                VisualStateManager.GoToState(this, "Selected", useTransitions);
            else
                VisualStateManager.GoToState(this, "Unselected", useTransitions);

            if (IsFocused)
                VisualStateManager.GoToState(this, "Focused", useTransitions);
            else
                VisualStateManager.GoToState(this, "Unfocused", useTransitions);

            // The default text block's Foreground is a local value set in
            // CreateDefaultMenuItemHeader, so it would not follow the control's Foreground. It is
            // copied here explicitly, and only when a brush was actually resolved.
            if (defaultTextBlock != null && Foreground != null)
                defaultTextBlock.Foreground = Foreground;

            OnVisualStateChanged();
        }

        protected override Size MeasureOverride(Size availableSize)
        {   
            return base.MeasureOverride(availableSize);            
        }

        /// <summary>
        /// Closes the popup.
        /// </summary>
        /// <param name="useTransitions">Whether to use transitions or not.</param>
        public void ClosePopup(bool useTransitions)
        {
            // If the item has children but the first container has not been generated yet, the
            // method returns without closing anything, including the child popups.
            if (Items.Count > 0)
            {
                MenuItem firstChildItem = ItemContainerGenerator.ContainerFromIndex(0) as MenuItem;
                if (firstChildItem == null)
                    return;
            }
            if (Popup != null && Popup.IsOpen && closing == false)
            {
                // The closing event goes to the Menu first, and a handler that sets Cancel leaves
                // the popup and its children open. The closed event is raised as soon as the
                // collapse starts, not when the storyboard finishes.
                MenuCancelEventArgs args = new MenuCancelEventArgs(this);
                MenuEventArgs argsClosed = new MenuEventArgs(this);
                this.Menu.OnPopupClosing(args);
                if (args.Cancel)
                    return;
                closing = true;
                opening = false;
                // Stopping the expand storyboards keeps a half-finished opening from running on
                // while the collapse starts.
                ExpandBoundsStoryboard.Stop();
                ExpandStoryboard.Stop();
                ChangeVisualState(useTransitions);
                // None closes immediately with full opacity and percentage, so the next open
                // starts from a full-size state. Fade resets opacity to 1 and lets
                // CollapseStoryboard fade out. Any other type resets the percentage and runs
                // CollapseBoundsStoryboard. In both animated cases the Completed handler sets
                // IsOpen to false.
                if (Menu.AnimationType == AnimationType.None)
                {
                    Popup.Child.Opacity = 1;
                    AnimationPresenter.Percentage = 1;
                    Popup.IsOpen = false;
                }
                else if (this.Menu.AnimationType == AnimationType.Fade)
                {
                    Popup.Child.Opacity = 1;
                    CollapseStoryboard.Begin();
                }
                else 
                {
                    AnimationPresenter.Percentage = 1;
                    CollapseBoundsStoryboard.Begin();
                }
                this.Menu.OnPopupClosed(argsClosed);
            }
               
            // Also closes the open popups of direct children, using the same per-mode steps but
            // without raising Menu events. It does not recurse into grandchildren, and it stops at
            // the first child whose container is missing. CloseChildren repeats this loop for
            // scroll events.
            int itemsCount = Items.Count;
            for (int i = 0; i < itemsCount; i++)
            {
                MenuItem childItem = ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;
                if (childItem == null)
                    return;
                if (childItem.Items.Count > 0 && childItem.Popup != null && childItem.Popup.IsOpen)
                {
                    if (Menu.AnimationType == AnimationType.None)
                    {
                        childItem.closing = true;
                        childItem.ChangeVisualState(useTransitions);
                        childItem.Popup.Child.Opacity = 1;
                        childItem.AnimationPresenter.Percentage = 1;
                        childItem.Popup.IsOpen = false;
                    }
                    else
                    {
                        childItem.closing = true;
                        childItem.ChangeVisualState(useTransitions);
                        if (this.Menu.AnimationType == AnimationType.Fade)
                        {
                            childItem.Popup.Child.Opacity = 1;
                            childItem.CollapseStoryboard.Begin();
                        }
                        else
                        {
                            childItem.CollapseBoundsStoryboard.Begin();
                        }
                    }
                }
            }
        }
        
        internal void OpenPopup(bool useTransitions)
        {
            // A root item may always open. A nested item opens only while its root popup's content
            // is fully opaque, which keeps submenus from appearing during the root's fade-in. If
            // this test fails, the method still ends by focusing the Menu.
            if (RootItem.Popup.Child.Opacity == 1 || IsRootItem)
            {
                // The opening event may be cancelled by a Menu handler. In that case the method
                // returns before the final Menu.Focus call.
                MenuCancelEventArgs arg = new MenuCancelEventArgs(this);
                MenuEventArgs argOpened = new MenuEventArgs(this);
                this.Menu.OnPopupOpening(arg);
                if (arg.Cancel)
                    return;
                opening = true;                
                // Reopening during a collapse stops both collapse storyboards, clears the flag and
                // briefly closes the popup. It also resets the border height, which the reveal
                // animation may have shrunk, to automatic so that the next measure sees the full
                // content.
                if (closing)
                {
                    closing = false;                    
                    Popup.IsOpen = false;
                    Border popupBorder = Popup.Child as Border;
                    if (popupBorder != null)
                    {
                        popupBorder.Height = double.NaN;
                    }
                    CollapseStoryboard.Stop();
                    CollapseBoundsStoryboard.Stop();
                }

                Popup.IsOpen = true;
                Grid r = new Grid();
                r.Height = Application.Current.Host.Content.ActualHeight;
                r.Width = Application.Current.Host.Content.ActualWidth;

                // Forcing a layout pass makes DesiredSize reflect the current header and items
                // before it is used for the popup offsets below.
                InvalidateArrange();
                InvalidateMeasure();
                UpdateLayout();

                // For a root item of a Vertical menu the popup goes below the item. It uses the
                // explicit Height when one is set, and the measured height otherwise: with Height
                // NaN and a DesiredSize height of 24, VerticalOffset becomes 24. Every other item
                // opens to its right, offset by its width.
                if (IsRootItem && Menu.Orientation == Orientation.Vertical)
                {
                    double itemHeight = this.Height;
                    if (!double.IsNaN(itemHeight))
                        Popup.VerticalOffset = itemHeight;
                    else
                        Popup.VerticalOffset = base.DesiredSize.Height;
                }
                else
                {
                    Popup.HorizontalOffset = base.DesiredSize.Width;

                    double itemWidth = this.Width;
                    // A root item of a Horizontal menu with an explicit Width uses that Width
                    // instead of the measured width.
                    if (IsRootItem && Menu.Orientation == Orientation.Horizontal && !double.IsNaN(itemWidth))
                    {
                        Popup.HorizontalOffset = itemWidth;
                    } 
                }

                // Items placed directly in a ContextMenu open level with their own top edge.
                if (ParentItemsControl is ContextMenu) 
                {
                    Popup.VerticalOffset = 0;
                }

                // Already open child popups get their HorizontalOffset refreshed to their item's
                // current width, because layout was just recomputed.
                for (int i = 0, count = Items.Count; i < count; i++)
                {
                    MenuItem childItem = ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;
                    if (childItem != null && childItem.Popup != null && childItem.Popup.IsOpen)
                    {
                        childItem.Popup.HorizontalOffset = childItem.DesiredSize.Width;
                    }
                }
                // Runs after the default offsets are set, because the overflow tests add those
                // offsets to the item position and the content size.
                if (UseBoundaryDetection)
                    CalculatePopupBounds();

                // None: the border is reset to automatic size and measured, then shown at full
                // percentage and opacity. openedHeight and openedWidth are still recorded so that
                // later percentage changes size the border correctly.
                if (Menu.AnimationType == AnimationType.None)
                {
                    Border popupBorder = Popup.Child as Border;
                    if (popupBorder != null)
                    {
                        popupBorder.Height = double.NaN;
                        popupBorder.Width = double.NaN;
                    }
                    Popup.Child.UpdateLayout();
                    openedHeight = Popup.Child.DesiredSize.Height;
                    openedWidth = Popup.Child.DesiredSize.Width;
                    AnimationPresenter.Percentage = 1;
                    Popup.Child.Opacity = 1;
                }
                else if (this.Menu.AnimationType == AnimationType.Reveal)
                {
                    // Reveal: the percentage goes to 0 first, and the handler collapses the border
                    // to zero using the previous size. The border is then reset to automatic so
                    // the full size can be measured and stored before ExpandBoundsStoryboard
                    // starts.
                    AnimationPresenter.Percentage = 0;
                    Border popupBorder = Popup.Child as Border;
                    if (popupBorder != null)
                    {
                        popupBorder.Height = double.NaN;
                        popupBorder.Width = double.NaN;
                    }
                    Popup.Child.UpdateLayout();
                    Popup.Child.Opacity = 1;
                    openedHeight = Popup.Child.DesiredSize.Height;
                    openedWidth = Popup.Child.DesiredSize.Width;
                    ExpandBoundsStoryboard.Begin();
                }
                else
                {
                    // Any other type fades in. The size is recorded without resetting the border,
                    // and the content starts fully transparent before ExpandStoryboard begins.
                    openedHeight = Popup.Child.DesiredSize.Height;
                    openedWidth = Popup.Child.DesiredSize.Width;
                    AnimationPresenter.Percentage = 1;
                    Popup.Child.Opacity = 0;
                    ExpandStoryboard.Begin();
                }

                // The opened event is raised once the animation has started, not when it
                // completes.
                this.Menu.OnPopupOpened(argOpened);
            }
            // Set the focus to the parent
            Menu.Focus();
        }
        
        // Measures the item's position against the Menu's parent element, or against the
        // application root visual when UseApplicationBoundariesDetection is set. It then moves the
        // popup when its content would overflow that area. Offsets that were not changed stay as
        // OpenPopup set them. Finally the Menu can override the resulting location through
        // OnPopupLocationChanging.
        private void CalculatePopupBounds()
        {
            FrameworkElement parent = Menu.Parent as FrameworkElement;
            Point offset = new Point(0, 0);
            double popupHorizontalOffset = 0;
            double popupVerticalOffset = 0;
            if (parent != null)
            {
                try
                {
                    // Reset on every detection run, so a popup that fits again after an earlier
                    // flip opens downward as usual. When the Menu has no parent element, this
                    // reset and the detection are both skipped.
                    isOpenedNormally = true;
                    offset = this.TransformToVisual(parent).Transform(new Point(0, 0));
                    popupHorizontalOffset = offset.X;
                    popupVerticalOffset = offset.Y;
                    bool horizontalOffsetChanged = false;
                    bool verticalOffsetChanged = false;

                    if (UseApplicationBoundariesDetection)
                    {
                        UIElement appHost = Application.Current.RootVisual;
                        offset = this.TransformToVisual(appHost).Transform(new Point(0, 0));
                        double appHeight = appHost.RenderSize.Height;
                        double appWidth = appHost.RenderSize.Width;
                        popupHorizontalOffset = offset.X;
                        popupVerticalOffset = offset.Y;

                        // vertical offset detection
                        if (offset.Y + Popup.Child.DesiredSize.Height + Popup.VerticalOffset > appHeight)
                        {
                            // A root item of an ordinary menu flips the popup to sit fully above
                            // the item, at minus the content height.
                            if (IsRootItem == true && (Menu is ContextMenu) == false)
                            {
                                Size item = Popup.Child.DesiredSize;
                                popupVerticalOffset = -item.Height;
                                isOpenedNormally = false;
                                verticalOffsetChanged = true;
                            }
                            else
                            {
                                // Other items shift up by exactly the overflow. With offset.Y 500,
                                // content height 300, VerticalOffset 0 and an application height
                                // of 700, the overflow is 100 and VerticalOffset becomes -100, so
                                // the popup's bottom meets the app edge.
                                double y = offset.Y +
                                    Popup.Child.DesiredSize.Height +
                                    Popup.VerticalOffset -
                                    appHeight;

                                popupVerticalOffset = -y;
                                isOpenedNormally = false;
                                verticalOffsetChanged = true;
                            }
                        }

                        // horizontal offset detection
                        if (offset.X + Popup.Child.DesiredSize.Width + Popup.HorizontalOffset > appWidth)
                        {
                            // Items inside a dropdown and context menu items move the popup to the
                            // left side. HorizontalOffset 150 (the item width) minus 150 + 150
                            // gives -150, which puts the popup's right edge on the item's left
                            // edge.
                            if (IsRootItem == false || Menu is ContextMenu)
                            {
                                Size item = Popup.Child.DesiredSize;

                                popupHorizontalOffset = Popup.HorizontalOffset -
                                    (this.DesiredSize.Width +
                                            item.Width);
                                horizontalOffsetChanged = true;
                            }
                            else
                            {
                                // A root item right-aligns its popup with itself: an item 60 wide
                                // with content 150 wide gives -90.
                                Size item = this.DesiredSize;
                                popupHorizontalOffset = item.Width - Popup.Child.DesiredSize.Width;
                                horizontalOffsetChanged = true;
                            }
                        }
                    }
                    else
                    {
                        // vertical offset detection
                        if (offset.Y + Popup.Child.DesiredSize.Height + Popup.VerticalOffset > parent.ActualHeight)
                        {
                            if (IsRootItem == true && (Menu is ContextMenu) == false)
                            {
                                Size item = Popup.Child.DesiredSize;
                                popupVerticalOffset = -item.Height;
                                isOpenedNormally = false;
                                verticalOffsetChanged = true;
                            }
                            else
                            {
                                double y = offset.Y +
                                    Popup.Child.DesiredSize.Height +
                                    Popup.VerticalOffset -
                                    parent.ActualHeight;

                                popupVerticalOffset = -y;
                                isOpenedNormally = false;
                                verticalOffsetChanged = true;
                            }
                        }

                        // horizontal offset detection
                        if (offset.X + Popup.Child.DesiredSize.Width + Popup.HorizontalOffset > parent.ActualWidth)
                        {
                            if (IsRootItem == false || Menu is ContextMenu)
                            {
                                Size item = Popup.Child.DesiredSize;

                                popupHorizontalOffset = Popup.HorizontalOffset -
                                    (this.DesiredSize.Width +
                                            item.Width);
                                horizontalOffsetChanged = true;
                            }
                            else
                            {
                                Size item = this.DesiredSize;
                                popupHorizontalOffset = item.Width - Popup.Child.DesiredSize.Width;
                                horizontalOffsetChanged = true;
                            }
                        }
                    }

                    // Only offsets that a detection branch changed are written back. The preset
                    // offset.X and offset.Y values are discarded when no overflow occurred.
                    if (horizontalOffsetChanged)
                        Popup.HorizontalOffset = popupHorizontalOffset;
                    if (verticalOffsetChanged)
                        Popup.VerticalOffset = popupVerticalOffset;
                }
                catch (Exception)
                {

                }
            }
            if (this.Menu != null)
            {
                // The event carries the final offsets. If a handler sets Handled, its Location
                // replaces both offsets.
                PopupOffsetEventArgs arg = new PopupOffsetEventArgs(
                    new Point(Popup.HorizontalOffset, Popup.VerticalOffset));
                this.Menu.OnPopupLocationChanging(arg);
                if (arg.Handled)
                {
                    Popup.HorizontalOffset = arg.Location.X;
                    Popup.VerticalOffset = arg.Location.Y;
                }
            }
        }

        // Attached to the application root visual by OnApplyTemplate, and closes the popups of
        // every top-level item of this item's menu. Menu items mark their own left-button-down as
        // handled, and handlers added with += skip handled events. So clicks on menu items
        // normally do not arrive here, while clicks elsewhere do.
        private void RootVisual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Menu == null)
            {
                return;
            }
            int itemsCount = this.Menu.Items.Count;
            for (int i = 0; i < itemsCount; i++)
            {
                MenuItem childItem = Menu.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;
                if (childItem != null)
                {
                    childItem.ClosePopup(true);
                }

            }
        }

        #endregion
        #region Overriden Methods
        // Data items that are not MenuItems get a fresh MenuItem as their container.
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MenuItem();
        }

        // A MenuItem placed in Items is used directly as its own container.
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem;
        }

        // The parent link is set before the base preparation, so IsRootItem, RootItem and Menu
        // already work for the container when the base call and template application use them.
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            MenuItem menuItem = element as MenuItem;
            if (menuItem != null)
            {
                menuItem.ParentItemsControl = this;
            }

            base.PrepareContainerForItemOverride(element, item);
        }

        internal ItemsControl ParentItemsControl
        {
            get { return parentItemsControl; }
            set
            {
                // Assigning the same parent again does nothing.
                if (parentItemsControl == value)
                    return;

                parentItemsControl = value;
            }
        }

        // Clearing the link makes a released container report no parent, so it counts as neither
        // root nor attached.
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // Clear the ParentItemsControl from the child container if possible
            MenuItem menuItem = element as MenuItem;
            if (menuItem != null)
            {
                menuItem.ParentItemsControl = null;
            }
            base.ClearContainerForItemOverride(element, item);
        }

        // Records this item's own focus flag and refreshes the states with transitions, so that
        // ChangeVisualState picks "Focused" or "Unfocused".
        private void FocusChanged(bool haveFocus)
        {
            // Only keep track of our own focus
            IsFocused = haveFocus;

            ChangeVisualState();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size arrangeSize = base.ArrangeOverride(finalSize);
            return arrangeSize;
        }
        #endregion

        // Grid built by CreateDefaultMenuItemHeader on each template application. The text and
        // image callbacks update its children, even when a custom Header is shown instead.
        internal Grid DefaultHeader { get; set; }

        internal ItemsPresenter ItemsPresenter { get; set; }

        internal ContentPresenter Presenter { get; set; }

        // The order matters. Template parts are fetched first, the default header needs the parent
        // link and the parts, and InitializeDropDownWidth needs Presenter and ItemsPresenter.
        // Popup, AnimationPresenter and CheckIcon are used without null checks, so the template
        // must provide them. The storyboards come from the template root's "PopupStates" group,
        // and a state-setting pass then runs without transitions.
        public override void OnApplyTemplate()
        {           
            base.OnApplyTemplate();
            Background = GetTemplateChild(BackgroundName) as Rectangle;
            BackgroundHighlight = GetTemplateChild(BackgroundGradientOverName) as Rectangle;
            CheckIcon = GetTemplateChild(CheckBoxName) as Path;            
            ImageMargin = GetTemplateChild(ImageMarginName) as Rectangle;            
            SeparatorBackground = GetTemplateChild(SeparatorBackgroundName) as Rectangle;
            Popup = GetTemplateChild(PopupName) as Popup;

            // Popup_Closed is attached here on every template application.
            Popup.Closed += new EventHandler(Popup_Closed);

            AnimationPresenter = GetTemplateChild(AnimationPresenterName) as ExpandableContentControl;
            AnimationPresenter.PercentagePropertyChanged += new EventHandler(AnimationPresenter_PercentagePropertyChanged);
            HeaderBackground = GetTemplateChild(HeaderBackgroundName) as Rectangle;
            Arrow = GetTemplateChild("arrow") as Path;
            Presenter = GetTemplateChild("contentPresenter") as ContentPresenter;
            ItemsPresenter = GetTemplateChild("ItemsHost") as ItemsPresenter;
            // The scroll panel is optional. When it is present, its scroll bars are hooked once it
            // has loaded.
            scrollPanel = GetTemplateChild("ScrollablePanel") as ScrollablePanel;
            if (scrollPanel != null)
            {
                scrollPanel.Loaded += new RoutedEventHandler(scrollPanel_Loaded);
            }
            // Built even when a Header is supplied, so that the text and image callbacks always
            // have a grid to update.
            DefaultHeader = CreateDefaultMenuItemHeader(IsRootItem);

            InitializeDropDownWidth();

            // The default grid is used only when there is no Header, no HeaderTemplate and the
            // item is not a separator.
            if (Header == null && HeaderTemplate == null && !IsSeparator)
            {
                Header = DefaultHeader;
            }

            if (VisualTreeHelper.GetChildrenCount(this) > 0)
            {
                // Visual state groups are attached to the template's root element, which is the
                // control's first visual child.
                if (VisualTreeHelper.GetChild(this, 0) is FrameworkElement templateRoot)
                {
                    System.Collections.IList stateGroups = VisualStateManager.GetVisualStateGroups(templateRoot);

                    // Each query picks the storyboard of a named state in the "PopupStates" group,
                    // or null if no such state exists. All four results get a Completed handler
                    // right away, so the template has to define all four states.
                    ExpandStoryboard = (from stategroup in stateGroups.OfType<VisualStateGroup>()
                                        where stategroup.Name == "PopupStates"
                                        from state in stategroup.States.OfType<VisualState>()
                                        where state.Name == "PopupOpened"
                                        select state.Storyboard).FirstOrDefault();

                    ExpandBoundsStoryboard = (from stategroup in stateGroups.OfType<VisualStateGroup>()
                                              where stategroup.Name == "PopupStates"
                                              from state in stategroup.States.OfType<VisualState>()
                                              where state.Name == "PopupExpanded"
                                              select state.Storyboard).FirstOrDefault();

                    CollapseBoundsStoryboard = (from stategroup in stateGroups.OfType<VisualStateGroup>()
                                                where stategroup.Name == "PopupStates"
                                                from state in stategroup.States.OfType<VisualState>()
                                                where state.Name == "PopupCollapsed"
                                                select state.Storyboard).FirstOrDefault();

                    CollapseStoryboard = (from stategroup in stateGroups.OfType<VisualStateGroup>()
                                          where stategroup.Name == "PopupStates"
                                          from state in stategroup.States.OfType<VisualState>()
                                          where state.Name == "PopupClosed"
                                          select state.Storyboard).FirstOrDefault();

                    ExpandStoryboard.Completed += new EventHandler(ExpandStoryboard_Completed);
                    CollapseStoryboard.Completed += new EventHandler(CollapseStoryboard_Completed);
                    ExpandBoundsStoryboard.Completed += new EventHandler(ExpandBoundsStoryboard_Completed);
                    CollapseBoundsStoryboard.Completed += new EventHandler(CollapseBoundsStoryboard_Completed);

                    foreach (VisualStateGroup group in stateGroups.OfType<VisualStateGroup>())
                    {
                        if (group.Name == "PopupStates")
                        {
                            popupTransitions = group.Transitions;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a FrameworkElement root, only the two fade storyboards are cleared.
                    ExpandStoryboard = null;
                    CollapseStoryboard = null;
                }

                ChangeVisualState(false);
            }
            
            // Applies the current IsChecked to the icon here, because the IsChecked callback
            // returns early while CheckIcon is null.
            if (IsChecked == false)
            {
                CheckIcon.Visibility = Visibility.Collapsed;
                CheckIcon.Opacity = 0;
            }
            else
            {
                CheckIcon.Visibility = Visibility.Visible;
                CheckIcon.Opacity = 1;
            }

            // Root items of an ordinary menu have no image column and no submenu arrow. A
            // ContextMenu parent keeps both.
            if (ParentItemsControl is Menu)
            {
                if (ImageMargin != null && !(ParentItemsControl is ContextMenu))
                {
                    ImageMargin.Visibility = Visibility.Collapsed;
                }
                if (Arrow != null && !(ParentItemsControl is ContextMenu))
                {
                    Arrow.Visibility = Visibility.Collapsed;
                }
            }
            // An item without children never shows the arrow. OnItemsChanged shows it again when a
            // non-root item gains children.
            if (Items.Count == 0)
            {
                if (Arrow != null)
                {
                    Arrow.Visibility = Visibility.Collapsed;
                }
            }

            // Every item subscribes to the root visual's mouse-down. The lambda removes the
            // subscription the first time this item's popup closes; removal with a new delegate
            // works because delegates to the same method and target are equal. After that, this
            // item stops listening until OnApplyTemplate runs again.
            Application.Current.RootVisual.MouseLeftButtonDown += new MouseButtonEventHandler(RootVisual_MouseLeftButtonDown);
            Popup.Closed += (popup_closed, popup_args) =>
            {
                Application.Current.RootVisual.MouseLeftButtonDown -= new MouseButtonEventHandler(RootVisual_MouseLeftButtonDown);
            };

            // Runs last, so that the separator styling overrides the visibility and opacity set
            // above for the same parts.
            OnApplySeparatorTemplate();
        }

        // Scrolling the dropdown in either direction closes the direct children's popups without
        // transitions, instead of leaving them open next to items that have moved.
        private void scrollPanel_Loaded(object sender, RoutedEventArgs e)
        {
            scrollPanel.ElementTopVerticalScrollBar.Scroll += new ScrollEventHandler(ElementTopVerticalScrollBar_Scroll);
            scrollPanel.ElementBottomVerticalScrollBar.Scroll += new ScrollEventHandler(ElementBottomVerticalScrollBar_Scroll);
        }

        // Closes the open popups of direct children without raising Menu events, and does not
        // recurse further down. It stops at the first child whose container has not been
        // generated.
        private void CloseChildren(bool useTransitions)
        {
            int itemsCount = Items.Count;
            for (int i = 0; i < itemsCount; i++)
            {
                MenuItem childItem = ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;
                if (childItem == null)
                    return;
                if (childItem.Items.Count > 0 && childItem.Popup != null && childItem.Popup.IsOpen)
                {
                    if (Menu.AnimationType == AnimationType.None)
                    {
                        childItem.closing = true;
                        childItem.ChangeVisualState(useTransitions);
                        childItem.Popup.Child.Opacity = 1;
                        childItem.AnimationPresenter.Percentage = 1;
                        childItem.Popup.IsOpen = false;
                    }
                    else
                    {
                        childItem.closing = true;
                        childItem.ChangeVisualState(useTransitions);
                        if (this.Menu.AnimationType == AnimationType.Fade)
                        {
                            childItem.Popup.Child.Opacity = 1;
                            childItem.CollapseStoryboard.Begin();
                        }
                        else
                        {
                            childItem.CollapseBoundsStoryboard.Begin();
                        }
                    }
                }
            }
        }

        private void ElementBottomVerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            CloseChildren(false);
        }

        private void ElementTopVerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            CloseChildren(false);
        }
        // Hides the background, highlight, arrow and check icon, and shows the separator line. The
        // line first moves right by ImageMargin.Width, so inside a dropdown it starts past the
        // image column: a left margin of 2 with a 27-wide image margin becomes 29.
        // SeparatorBackground and ImageMargin must exist in the template for separator items.
        private void OnApplySeparatorTemplate()
        {
            if (IsSeparator)
            {
                if (Background != null)
                {
                    Background.Opacity = 0;
                    Background.Visibility = Visibility.Collapsed;
                }
                if (BackgroundHighlight != null)
                {
                    BackgroundHighlight.Opacity = 0;
                    BackgroundHighlight.Visibility = Visibility.Collapsed;
                }
                if (Arrow != null)
                {
                    Arrow.Visibility = Visibility.Collapsed;
                }
                if (CheckIcon != null)
                {
                    CheckIcon.Visibility = Visibility.Collapsed;
                }
                SeparatorBackground.Opacity = 1;

                SeparatorBackground.Margin = new Thickness(
                    SeparatorBackground.Margin.Left + ImageMargin.Width,
                    SeparatorBackground.Margin.Top,
                    SeparatorBackground.Margin.Right,
                    SeparatorBackground.Margin.Bottom);

                // Root separators of an ordinary menu undo that shift. In a Vertical menu they
                // become a 1-pixel-wide line as tall as the Menu; in a Horizontal menu they become
                // a 1-pixel-high line as wide as the Menu.
                if (IsRootItem && Menu.Orientation == Orientation.Vertical && !(Menu is ContextMenu))
                {
                    
                    SeparatorBackground.Margin = new Thickness(
                    SeparatorBackground.Margin.Left - ImageMargin.Width,
                    SeparatorBackground.Margin.Top,
                    SeparatorBackground.Margin.Right,
                    SeparatorBackground.Margin.Bottom);
                    SeparatorBackground.Width = 1;
                    SeparatorBackground.Height = Menu.Height;
                }
                else if (IsRootItem && Menu.Orientation == Orientation.Horizontal && !(Menu is ContextMenu))
                {
                    SeparatorBackground.Margin = new Thickness(
                    SeparatorBackground.Margin.Left - ImageMargin.Width,
                    SeparatorBackground.Margin.Top,
                    SeparatorBackground.Margin.Right,
                    SeparatorBackground.Margin.Bottom);
                    SeparatorBackground.Width = Menu.Width;
                    SeparatorBackground.Height = 1;
                }
            }
        }

        // Gives this item's own dropdown list the item's DropDownWidth. Items in a dropdown then
        // take their parent's DropDownWidth as their own Width, so every entry of one list lines
        // up. The header presenter loses 30 pixels when the item has children: with a parent
        // DropDownWidth of 150, Width is 150 and Presenter is 120.
        private void InitializeDropDownWidth()
        {
            if (ItemsPresenter != null)
                ItemsPresenter.Width = DropDownWidth;
            bool isMenuConextual = false;
            if (ParentItemsControl is ContextMenu)
                isMenuConextual = true;
            if ((IsRootItem == false || isMenuConextual))
            {
                if (Presenter != null)
                {
                    if (ParentItem != null)
                    {
                        Width = ParentItem.DropDownWidth;

                        if (Items.Count > 0)
                        {
                            Presenter.Width = ParentItem.DropDownWidth - 30;
                        }
                        else
                            Presenter.Width = ParentItem.DropDownWidth;
                    }
                    else
                    {
                        // Items placed directly in a ContextMenu use the context menu's Width when
                        // one is set, and fall back to their own DropDownWidth when it is NaN.
                        double dropDownWidth = DropDownWidth;
                        if (isMenuConextual)
                        {
                            dropDownWidth = (ParentItemsControl as ContextMenu).Width;
                            if (double.IsNaN(dropDownWidth))
                                dropDownWidth = DropDownWidth;
                        }
                        Width = dropDownWidth;

                        if (Items.Count > 0)
                        {
                            Presenter.Width = dropDownWidth - 30;
                        }
                        else
                            Presenter.Width = dropDownWidth;
                    }
                }
            }
        }
                
        // Sizes the popup border from the stored full size as the percentage changes. For root
        // items of a Vertical menu it scales the height; for every other item it scales the width.
        // With openedHeight 200 and a percentage of 0.5 the border is 100 high. If the popup was
        // flipped above the item, VerticalOffset becomes -100, so the popup grows upward.
        private void AnimationPresenter_PercentagePropertyChanged(object sender, EventArgs e)
        {
            Border popupBorder = Popup.Child as Border;
            if (popupBorder != null)
            {
                if (Menu.Orientation == Orientation.Vertical && IsRootItem)
                {
                    popupBorder.Height = AnimationPresenter.Percentage * openedHeight;
                    if (!isOpenedNormally)
                    {
                        Popup.VerticalOffset = -popupBorder.Height;
                    }
                }
                else
                {
                    popupBorder.Width = AnimationPresenter.Percentage * openedWidth;
                }
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {            
        }

        // New MenuItem children get their parent link right away, even before container
        // preparation, so that IsRootItem, RootItem and Menu already work for them. Removed
        // children are unlinked. Widths are recomputed because the presenter's 30-pixel reduction
        // depends on whether children exist.
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (e.NewItems != null)
            {
                foreach (MenuItem child in e.NewItems.OfType<MenuItem>())
                {
                    child.ParentItemsControl = this;
                }
            }
            // Only non-root items that have children show the submenu arrow.
            if (Items.Count == 0 || IsRootItem == true)
            {
                if (Arrow != null)
                    Arrow.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (Arrow != null)
                    Arrow.Visibility = Visibility.Visible;
            }
            if (e.OldItems != null)
            {
                foreach (MenuItem child in e.OldItems.OfType<MenuItem>())
                {
                    child.ParentItemsControl = null;
                }
            }
            InitializeDropDownWidth();
        }

        // End of the fade-out: the close is complete and the popup is hidden.
        private void CollapseStoryboard_Completed(object sender, EventArgs e)
        {
            closing = false;
            Popup.IsOpen = false;
        }

        // End of the size collapse. The border goes back to automatic size, so the next OpenPopup
        // measures the full content.
        private void CollapseBoundsStoryboard_Completed(object sender, EventArgs e)
        {
            closing = false;
            Popup.IsOpen = false;
            Border popupBorder = Popup.Child as Border;
            if (popupBorder != null)
            {
                popupBorder.Height = double.NaN;
                popupBorder.Width = double.NaN;
            }
        }

        // Marks the end of a Reveal opening.
        private void ExpandBoundsStoryboard_Completed(object sender, EventArgs e)
        {
            opening = false;
        }

        // Marks the end of a fade-in opening.
        private void ExpandStoryboard_Completed(object sender, EventArgs e)
        {
            opening = false;
        }
        #region Route Handlers
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
        }

        // Separators, detached items, and nested items whose root popup is still revealing
        // (Percentage below 1) ignore the pointer. Otherwise the item clears its siblings' hover,
        // takes over the Menu's trackingItem from the previous item, and highlights itself. Popups
        // open on hover only after a click has opened the menu when EnableClickToOpen is set. Then
        // every popup off this item's path is closed and its own popup opens if it has children.
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (IsSeparator)
                return;
            if (RootItem == null)
                return;
            if (!IsRootItem && RootItem.AnimationPresenter.Percentage < 1)
                return;

            ResetSiblingsMouseOverState();
            IsMouseOver = true;

            if (this.Menu.trackingItem != null && this.Menu.trackingItem != this)
            {
                this.Menu.trackingItem.IsMouseOver = false;
                this.Menu.trackingItem.ChangeVisualState(false);
            }
            this.Menu.trackingItem = this;
            ChangeVisualState();

            // perform the needed operation if the popup was toggled with mouse click over.
            if (this.Menu.EnableClickToOpen && !this.Menu.isClickedToOpen)
                return;

            // While this item's own popup is still collapsing, ClosePopup skips that popup because
            // of its closing guard, and only closes the popups of its children.
            if (closing == true)
                ClosePopup(true);

            this.Menu.CloseAllItemsExcludingOwnerPath(this, this.Menu);

            if (Popup.IsOpen == false && Items.Count > 0)
                OpenPopup(true);  

        }

        // Clears the hover state of every top-level item except this item's root. For a nested
        // item it also clears the item's siblings under the same parent. Only entries of Items
        // that are MenuItems themselves are reached; containers generated for other data items are
        // not.
        private void ResetSiblingsMouseOverState()
        {
            for (int i = 0; i < this.Menu.Items.Count; i++)
            {
                MenuItem item = this.Menu.Items[i] as MenuItem;
                if (item != null)
                {
                    if (item != this.RootItem)
                    {
                        item.IsMouseOver = false;
                        item.ChangeVisualState(false);
                    }
                }
            }

            if (!IsRootItem)
            {
                for (int i = 0; i < ParentItem.Items.Count; i++)
                {
                    MenuItem item = ParentItem.Items[i] as MenuItem;
                    if (item != null)
                    {
                        if (item != this)
                        {
                            item.IsMouseOver = false;
                            item.ChangeVisualState(false);
                        }
                    }
                }
            }
        }

        // True when the given item is this item or one of its MenuItem ancestors. For an item
        // nested as root > sub > this, both root and sub return true.
        internal bool IsParentItem(MenuItem item)
        {
            if (item == this)
                return true;
            MenuItem parent = ParentItem;
            while (parent != null)
            {
                if (parent == item)
                    return true;
                parent = parent.ParentItem;
            }
            return false;
        }

        // An item can open when it is a root item or when its parent MenuItem's popup is already
        // open.
        private bool CanOpen()
        {
            MenuItem parentItem = ParentItemsControl as MenuItem;
            if (parentItem != null && parentItem.Popup != null && parentItem.Popup.IsOpen == true)
                return true;
            if (IsRootItem)
                return true;
            return false;
        }
        // Separators return before the base handler runs, so they never reach ChangeVisualState
        // here.
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (IsSeparator)
                return;
            base.OnMouseLeave(e);
            IsMouseOver = false;
            ChangeVisualState();
        }

        // Searches depth first through the MenuItems in the collection and their children. It
        // returns true on the first open popup it finds at any depth, and false for an empty
        // collection.
        private bool AnyOpenedChildItem(System.Windows.Controls.ItemCollection collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                MenuItem item = collection[i] as MenuItem;
                if (item != null)
                {
                    if ((item.Popup != null && item.Popup.IsOpen == true))
                        return true;
                    if (item.Items.Count > 0 && AnyOpenedChildItem(item.Items))
                        return true;
                }
            }
            return false;
        }

        // Raises Click, then optionally closes the whole tree from the root, clears the root's
        // hover and closes a ContextMenu. The Menu is notified in both cases. Unlike OnClick, it
        // ignores CloseOnClick and AllowCheckState.
        public void PerformClick(bool closePopup)
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
            if (closePopup)
            {
                RootItem.ClosePopup(true);

                RootItem.IsMouseOver = false;
                RootItem.ChangeVisualState(false);

                if (Menu is ContextMenu)
                    (Menu as ContextMenu).Close();
            }
            this.Menu.OnItemClicked(new MenuEventArgs(this));
        }

        // Closes the menu only for non-root items that have CloseOnClick set and cannot be
        // checked. A checkable item leaves its popup open after the toggle, and a root item's own
        // popup is left to ToggleItem.
        protected virtual void OnClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
            if (CloseOnClick && !IsRootItem && !AllowCheckState)
            {
                RootItem.ClosePopup(true);
                if (Menu is ContextMenu)
                    (Menu as ContextMenu).Close();
            }

            this.Menu.OnItemClicked(new MenuEventArgs(this));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (IsSeparator)
                return;
            base.OnMouseLeftButtonUp(e);
            // A click is raised only when the button also went down on this item, so a press that
            // started elsewhere and was released here does not count.
            if (isMouseDown)
            {
                OnClick();
                isMouseDown = false;
            }
        }
        bool isMouseDown = false;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (IsSeparator)
                return;
            // Marking the event handled makes ancestor items that see the bubbling event skip
            // ToggleItem, so only the innermost item toggles. isMouseDown is set even when the
            // event arrived already handled.
            if (e.Handled == false)
            {
                e.Handled = true;
                ToggleItem();
            }
            isMouseDown = true;
        }

        // A root item with children toggles its popup. Opening sets the Menu's isClickedToOpen,
        // which enables hover-opening when EnableClickToOpen is set, and first closes every
        // top-level popup. Closing clears isClickedToOpen. A checkable non-root item flips
        // IsChecked, and the IsChecked callback updates the check icon.
        internal void ToggleItem()
        {
            if (IsRootItem && Items.Count > 0)
            {
                if (Popup.IsOpen == true)
                {
                    this.Menu.isClickedToOpen = false;
                    ClosePopup(true);
                }
                else
                {
                    this.Menu.isClickedToOpen = true;
                    for (int i = 0; i < this.Menu.Items.Count; i++)
                    {
                        MenuItem item = this.Menu.Items[i] as MenuItem;
                        if (item != null)
                        {
                            item.ClosePopup(true);
                        }
                    }
                    OpenPopup(true);
                }
            }
            if (AllowCheckState && !IsRootItem)
                IsChecked = !IsChecked;
        }
        #endregion
        #region Dependency Properties
        // Plain flags rather than dependency properties. FocusChanged and the mouse handlers set
        // them, and ChangeVisualState reads them.
        internal bool IsFocused
        {
            get;
            set;
        }

        internal bool IsMouseOver
        {
            get;
            set;
        }

        #region IsSelected

        /// <summary>
        /// Gets or sets whether the menu item is selected.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets whether the menu item is selected.")]
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set {
                // PropertyChanged is raised only through this setter; setting IsSelectedProperty
                // with SetValue does not raise it. The same holds for IsSeparator, IsChecked and
                // the shortcut properties.
                SetValue(IsSelectedProperty, value);
                OnPropertyChanged("IsSelected");
            }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        #endregion

        #region IsSeparator

        /// <summary>
        /// Gets or sets whether the menu item is a separator item.
        /// </summary>
        [Description("Gets or sets whether the menu item is a separator item.")]
        [Category("Behavior")]
        public bool IsSeparator
        {
            get { return (bool)GetValue(IsSeparatorProperty); }
            set
            {
                SetValue(IsSeparatorProperty, value);
                OnPropertyChanged("IsSeparator");
            }
        }

        public static readonly DependencyProperty IsSeparatorProperty =
            DependencyProperty.Register(
            "IsSeparator",
            typeof(bool),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnIsSeparatorPropertyChanged)));
        #endregion

        #region IsChecked

        /// <summary>
        /// Gets or sets whether the item is checked.
        /// </summary>
        [Description("Gets or sets whether the item is checked.")]
        [Category("Behavior")]
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { 
                SetValue(IsCheckedProperty, value);

                OnPropertyChanged("IsChecked");
            }
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
            "IsChecked",
            typeof(bool),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnIsCheckedPropertyChanged)));

        #endregion


        #region ShortcutKey

        private static void OnShortcutKeyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem item = d as MenuItem;
            Key key = (Key)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the Shortcut key.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the Shortcut key.")]
        public Key ShortcutKey
        {
            get { return (Key)GetValue(ShortcutKeyProperty); }
            set
            {
                SetValue(ShortcutKeyProperty, value);
                OnPropertyChanged("ShortcutKey");
            }
        }

        public static readonly DependencyProperty ShortcutKeyProperty =
            DependencyProperty.Register(
            "ShortcutKey",
            typeof(Key),
            typeof(MenuItem),
            new PropertyMetadata(new PropertyChangedCallback(OnShortcutKeyPropertyChanged)));

        #endregion

        #region ShortcutModifierKeys

        private static void OnShortcutModifierKeysPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MenuItem item = d as MenuItem;
            ModifierKeys keys = (ModifierKeys)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the modifier keys
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets the modifier keys")]
        public ModifierKeys ShortcutModifierKeys
        {
            get { return (ModifierKeys)GetValue(ShortcutModifierKeysProperty); }
            set
            {
                SetValue(ShortcutModifierKeysProperty, value);
                OnPropertyChanged("ShortcutModifierKeys");
            }
        }

        public static readonly DependencyProperty ShortcutModifierKeysProperty =
            DependencyProperty.Register(
            "ShortcutModifierKeys",
            typeof(ModifierKeys),
            typeof(MenuItem),
            new PropertyMetadata(
                new PropertyChangedCallback(OnShortcutModifierKeysPropertyChanged)));

        #endregion
        #endregion        

        internal object Item { get; set; }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Raises PropertyChanged for the given name when a handler is attached.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion


        // ScrollablePanel template part from OnApplyTemplate. It stays null when the template has
        // none, and scrollPanel_Loaded only runs when it was found.
        private ScrollablePanel scrollPanel;
    }
}
