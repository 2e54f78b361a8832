/*
 * An Outlook-style navigation pane built on ItemsControl. Each entry is wrapped in an
 * OutlookPaneItem, the selected item's content is moved into the templated header part, and items
 * that are stepped out of view show as toggle buttons on a status strip. Dragging the splitter
 * part collapses or restores at most one item per mouse move, tracked through handlers on the
 * application's root visual, and ApplyAutoSizeMode then recomputes ContentHeight from the header,
 * status strip, splitter and visible items. The overflow button opens a ContextMenu that is built
 * once and rebuilt only after its items are cleared; it offers stepping up or down and per-item
 * hiding, with hidden items kept in removedItems. IsExpanded, selection, splitter steps and menu
 * opening and closing each raise a cancelable event first, and most of the work waits until
 * OnApplyTemplate has found the template parts.
 */
namespace RalleLio.Silverlight.Controls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.ComponentModel;
	using RalleLio.Silverlight.Utilities;

    /// <summary>
    /// OnApplyTemplate looks these parts up by name. A template that lacks one leaves the matching
    /// field null, and many members return early or skip a step when that field is null.
    /// </summary>
    [TemplatePart(Name=ElementPopupName, Type=typeof(ContextMenu))]
    [TemplatePart(Name=ElementHeaderName, Type=typeof(OutlookPaneHeaderItem))]
    [TemplatePart(Name=ElementStatusName, Type=typeof(OutlookPaneStatus))]
    [TemplatePart(Name=ElementSplitterName, Type=typeof(Border))]
    public class OutlookPane : ItemsControl, IDisposable
    {
        //Constans - pane childs names
        const string ElementSplitterName = "Splitter";
        /// <summary>
        /// These strings must match the x:Name values in the control template, because
        /// GetTemplateChild finds parts only by name.
        /// </summary>
        const string ElementPopupName = "Popup";
        const string ElementHeaderName = "Header";
        const string ElementStatusName = "Status";

        //Pane childs
        Border splitter;
        /// <summary>
        /// Root-visual coordinates of the splitter's top-left corner at the moment of the press.
        /// During a drag it is replaced by the top-left corner of the item that will be collapsed
        /// or restored next, and the drag thresholds are measured from it.
        /// </summary>
        Point startPosition = new Point();
        /// <summary>
        /// True from a left press on the splitter until a left release on the splitter or on the
        /// root visual. While it is true the resize logic runs even after the pointer has left the
        /// splitter's bounds.
        /// </summary>
        bool isMouseDown = false;
        /// <summary>
        /// Previous pointer position in root coordinates, compared with the current one to tell
        /// whether the drag moves up or down. The value (0,0) counts as unset and is replaced by
        /// the first position seen. It is not reset when the button is released.
        /// </summary>
        Point lastPosition = new Point();
        /// <summary>
        /// Backing field that only the SelectedItem setter writes. It is null until the first
        /// non-null selection.
        /// </summary>
        OutlookPaneItem selectedItem = null;
        // Set while a cancelled IsExpanded change is written back.
        bool isRevertingExpanded = false;
        /// <summary>
        /// Set in OnApplyTemplate from the "Header" part. HeaderItem returns this same field.
        /// </summary>
        public OutlookPaneHeaderItem header;
        OutlookPaneStatus status;
        ContextMenu popup;

        #region Events

        /// <summary>
        /// Occurs when the ContextPopup is initialized.
        /// </summary>
        [Category("Action")]
        public event EventHandler ContextMenuInitialized;

        /// <summary>
        /// Occurs when the ContextPopup is opening.
        /// </summary>
        [Category("Action")]
        public event EventHandler<ContextMenuOpeningEventArgs> MenuOpening;

        /// <summary>
        /// Occurs when the ContextPopup is opened.
        /// </summary>
        [Category("Action")]
        public event EventHandler MenuOpened;

        /// <summary>
        /// Occurs when the ContextPopup is closing.
        /// </summary>
        [Category("Action")]
        public event EventHandler<CancelEventArgs> MenuClosing;

        /// <summary>
        /// Occurs when the ContextPopup is closed.
        /// </summary>
        [Category("Action")]
        public event EventHandler MenuClosed;

        /// <summary>
        /// Occurs after the IsExpanded property changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler ExpandedChanged;

        /// <summary>
        /// Occurs when the IsExpanded Property is changing.
        /// </summary>
        [Category("Action")]
        public event EventHandler<CancelEventArgs> ExpandedChanging;

        /// <summary>
        /// Occurs when the item size is changing.
        /// </summary>
        [Category("Action")]
        public event EventHandler<CancelEventArgs> ItemResizing;

        /// <summary>
        /// Occurs when the item was resized.
        /// </summary>
        [Category("Action")]
        public event EventHandler ItemResized;

        /// <summary>
        /// Occurs when the selection is changing.
        /// </summary>
        [Category("Action")]
        public event EventHandler<CancelEventArgs> SelectionChanging;

        /// <summary>
        /// Occurs when the selection is chanes.
        /// </summary>
        [Category("Action")]
        public event EventHandler SelectionChanged;
        #endregion

        #region Events Invokers
  
        /// <summary>
        /// Raises when the ContextPopUoenu is initialized.
        /// </summary>
        protected virtual void OnContextMenuInitialized()
        {
            // Each invoker checks the delegate for null because invoking an event that has no
            // subscribers throws. The invokers are virtual so that a subclass can act before or
            // after the handlers run.
            if (ContextMenuInitialized != null)
            {
                ContextMenuInitialized(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Raises when the ContextPopup is opening.
        /// </summary>
        protected virtual void OnMenuOpening(ContextMenuOpeningEventArgs args)
        {
            // The same args object goes back to OpenPopup, which reads Cancel and ContextMenu from
            // it after the handlers return. A handler can therefore cancel the opening or supply a
            // different menu.
            if (MenuOpening != null)
            {
                MenuOpening(this, args);
            }
        }

        /// <summary>
        /// Raises when the ContextPop is opened.
        /// </summary>
        protected virtual void OnMenuOpened()
        {
            if (MenuOpened != null)
            {
                MenuOpened(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raises when the ContextPopup is closed.
        /// </summary>
        protected virtual void OnMenuClosed()
        {
            if (MenuClosed != null)
            {
                MenuClosed(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raises when the ContextPopup is closing.
        /// </summary>
        protected virtual void OnMenuClosing(CancelEventArgs args)
        {
            if (MenuClosing != null)
            {
                // popup_PopupClosing copies the Cancel flag that handlers set here back into the
                // menu's own closing args.
                MenuClosing(this, args);
            }
        }
        /// <summary>
        /// Raises when the IsExpanded Property is changed.
        /// </summary>
        protected virtual void OnExpandedChanged()
        {
            if (ExpandedChanged != null)
            {
                ExpandedChanged(this, EventArgs.Empty);
            }
			Licensing.LICheck(this);

        }

        /// <summary>
        /// Raised from the IsExpanded callback after the new value is already stored. Setting
        /// Cancel makes the callback write the old value back instead of applying the change.
        /// </summary>
        protected virtual void OnExpandedChanging(CancelEventArgs args)
        {
            if (ExpandedChanging != null)
            {
                ExpandedChanging(this, args);
            }
        }


        /// <summary>
        /// Raises when the SelectedItem property is changed
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
			Licensing.LICheck(this);
		}
        /// <summary>
        /// Raises when the SelectedItem property is changing.
        /// </summary>
        protected virtual void OnSelectionChanging(CancelEventArgs args)
        {
            if (SelectionChanging != null)
            {
                // If a handler sets Cancel, the SelectedItem setter returns before it changes any
                // state, so the old selection and its header content stay in place.
                SelectionChanging(this, args);
            }
        }

        /// <summary>
        /// Raises when the items are resized.
        /// </summary>
        protected virtual void OnItemResized()
        {
            if (ItemResized != null)
            {
                ItemResized(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises when the items are resizing.
        /// </summary>
        protected virtual void OnItemResizing(CancelEventArgs args)
        {
            if (ItemResizing != null)
            {
                // Raised once for each collapse or restore step during a splitter drag. A
                // cancelled step changes nothing, but the pointer position is still recorded, so
                // the next move is judged from the new spot.
                ItemResizing(this, args);
            }
        }

        #endregion
       
      

		/// <summary>
		/// Gets the context menu.
		/// </summary>
        public virtual ContextMenu ContextMenu
		{
			// Starts as the "Popup" template part. OpenPopup replaces it when a MenuOpening
			// handler supplies a different menu.
			get { return this.popup; }
		}
        
		///// <summary>
		///// Gets the status item.
		///// </summary>
        public virtual OutlookPaneStatus StatusItem
		{
            get { return this.status; }
		}
        
		///// <summary>
		///// Gets the header item.
		///// </summary>
        public virtual OutlookPaneHeaderItem HeaderItem
		{
            get { return this.header; }
        }

        #region EnableResize
        /// <summary>
        /// Identifies the EnableResize dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableResizeProperty =
            DependencyProperty.Register("EnableResize", typeof(bool), typeof(OutlookPane),
                    new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether the pane sub items can be resized
        /// by using the mouse.
        /// </summary>
        public bool EnableResize
        {
            // Read at the start of each root-visual mouse move. When false, the cursor is left
            // alone and no resizing happens, although a press on the splitter still sets
            // isMouseDown.
            get { return (bool)GetValue(EnableResizeProperty); }
            set { SetValue(EnableResizeProperty, value); }
        }
        #endregion

        #region AutoSize

        /// <summary>
        /// Defaults to true. When it is on, item changes, selection, expansion and template
        /// application recompute ContentHeight.
        /// </summary>
        public static readonly DependencyProperty AutoSizeProperty =
            DependencyProperty.Register("AutoSize", typeof(bool), typeof(OutlookPane),
                    new PropertyMetadata(true , OnAutoSizePropertyChanged));

        public bool AutoSize
        {
            get { return (bool)GetValue(AutoSizeProperty); }
            set { SetValue(AutoSizeProperty, value); }
        }


        private static void OnAutoSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutlookPane pane = d as OutlookPane;
            // Only turning AutoSize on triggers a recompute. Turning it off keeps whatever
            // ContentHeight was last computed.
            if (pane != null && pane.AutoSize)
            {
                pane.ApplyAutoSizeMode(pane);
            }
        }

        #endregion

        #region ContentHeight
        /// <summary>
        /// NaN by default, which ApplyContentHeightProperty treats as no fixed height for the
        /// header's content.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(OutlookPane),
                    new PropertyMetadata((double)double.NaN, OnContentHeightPropertyChanged));

        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        private static void OnContentHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutlookPane pane = d as OutlookPane;

            // Each change to ContentHeight, whether set in code or by ApplyAutoSizeMode, is pushed
            // straight to the header's presenters.
            pane.ApplyContentHeightProperty(pane);
        }
        #endregion

        /// <summary>
        /// Copies ContentHeight onto the header part's ContentPresenter and PopupContent, so the
        /// selected item's content gets the height left over by the rest of the pane. If the
        /// template has not been applied, HeaderItem is null and nothing happens.
        /// </summary>
        internal void ApplyContentHeightProperty(OutlookPane pane)
        {
            if (pane == null)
            {
                return;
            }
            if (pane != null && pane.HeaderItem != null)
            {
                // Only positive heights are applied. Zero, negative values and NaN (NaN > 0 is
                // false) reset both heights to NaN so they size to their content. For example,
                // auto-sizing a pane shorter than its fixed parts can give -20, which falls into
                // this branch.
                if (pane.ContentHeight > 0)
                {
                    if (pane.HeaderItem.ContentPresenter != null)
                    {
                        pane.HeaderItem.ContentPresenter.Height = pane.ContentHeight;
                    }
                    if (pane.HeaderItem.PopupContent != null)
                    {
                        pane.HeaderItem.PopupContent.Height = pane.ContentHeight;
                    }

                }
                else
                {
                    if (pane.HeaderItem.ContentPresenter != null)
                    {
                        pane.HeaderItem.ContentPresenter.Height = double.NaN;
                    }
                    if (pane.HeaderItem.PopupContent != null)
                    {
                        pane.HeaderItem.PopupContent.Height = double.NaN;
                    }
                }
            }
        }

		/// <summary>
		/// Shows or hides both the expand and the collapse button of the header part. A change made
		/// before the template is applied finds HeaderItem null, so it does nothing here.
		/// </summary>
		static void OnEnableCollapseModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            OutlookPane pane = d as OutlookPane;
            if (pane.HeaderItem != null)
            {
                if (!(bool)e.NewValue)
                {
                    if (pane.HeaderItem.ExpandButton != null)
                    {
                        pane.HeaderItem.ExpandButton.Visibility = Visibility.Collapsed;
                    }
                    if (pane.HeaderItem.CollapseButton != null)
                    {
                        pane.HeaderItem.CollapseButton.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Turning the mode on makes both buttons visible whatever the current
                    // IsExpanded value is.
                    if (pane.HeaderItem.CollapseButton != null)
                    {
                        pane.HeaderItem.CollapseButton.Visibility = Visibility.Visible;
                    }
                    if (pane.HeaderItem.ExpandButton != null)
                    {
                        pane.HeaderItem.ExpandButton.Visibility = Visibility.Visible;
                    }
                }
            }
		}


        /// <summary>
        /// The status strip's DesiredSize is part of the fixed height that auto-sizing subtracts,
        /// and a Collapsed element measures as zero. Changing its visibility therefore needs a
        /// recompute so the content gains or loses that height.
        /// </summary>
        public void ShowStatusItem()
        {
            if (this.StatusItem == null)
            {
                return;
            }

            this.StatusItem.Visibility = Visibility.Visible;

            UpdateControl();
        }
        
        public void HideStatusItem()
        {
            if (this.StatusItem == null)
            {
                return;
            }
            this.StatusItem.Visibility = Visibility.Collapsed;
            
            UpdateControl();
        }

        /// <summary>
        /// Hides the pane's Overflow Button.
        /// </summary>
        public void HideOverflowButton()
        {
            // Hiding the button can change the status strip's measured height, so the layout is
            // recomputed as in ShowStatusItem.
            if (this.StatusItem == null || this.StatusItem.OverflowButton== null)
            {
                return;
            }
            this.StatusItem.OverflowButton.Visibility = Visibility.Collapsed;

            UpdateControl();
        }

        /// <summary>
        /// Shows the pane's Overflow Button.
        /// </summary>
        public void ShowOverflowButton()
        {
            if (this.StatusItem == null || this.StatusItem.OverflowButton== null)
            {
                return;
            }

            this.StatusItem.OverflowButton.Visibility = Visibility.Visible;

            UpdateControl();
        }




        #region EnableCollapseMode
        /// <summary>
        /// Identifies the EnableCollapseMode dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableCollapseModeProperty =
            DependencyProperty.Register("EnableCollapseMode", typeof(bool), typeof(OutlookPane),
                    new PropertyMetadata(true, OnEnableCollapseModePropertyChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the collapse and expand option is enabled.
        /// </summary>
        public bool EnableCollapseMode
        {
            get { return (bool)GetValue(EnableCollapseModeProperty); }
            set { SetValue(EnableCollapseModeProperty, value); }
        }
        #endregion

        #region CollapsedStateButtonContentTemplate
        /// <summary>
        /// Identifies the CollapsedStateButton dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedStateButtonContentTemplateProperty =
            DependencyProperty.Register("CollapsedStateButtonContentTemplate", typeof(DataTemplate), typeof(OutlookPane),
                    new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the StateButtonContentTemplate of the collapsed OutlookPane.
        /// </summary>
        public virtual DataTemplate CollapsedStateButtonContentTemplate
        {
            get { return (DataTemplate)GetValue(CollapsedStateButtonContentTemplateProperty); }
            set { SetValue(CollapsedStateButtonContentTemplateProperty, value); }
        }
        #endregion

        #region CollapsedStateButtonContent

        /// <summary>
        /// Identifies the CollapsedStateButtonContent dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedStateButtonContentProperty =
            DependencyProperty.Register("CollapsedStateButtonContent", typeof(object), typeof(OutlookPane),
                    new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the content of the CollapsedStateButton .
        /// </summary>
        public virtual object CollapsedStateButtonContent
        {
            get { return GetValue(CollapsedStateButtonContentProperty); }
            set { SetValue(CollapsedStateButtonContentProperty, value); }
        }
        #endregion

        #region CollapsedHeaderTemplate
        /// <summary>
        /// Identifies the CollapsedHeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedHeaderTemplateProperty =
            DependencyProperty.Register("CollapsedHeaderTemplate", typeof(DataTemplate), typeof(OutlookPane),
                    new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the HeaderTemplate of the collapsed OutlookPane.
        /// </summary>
        public virtual DataTemplate CollapsedHeaderTemplate
        {
            get { return (DataTemplate)GetValue(CollapsedHeaderTemplateProperty); }
            set { SetValue(CollapsedHeaderTemplateProperty, value); }
        }
        #endregion

        #region CollapsedHeader

        /// <summary>
        /// Identifies the CollapsedHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedHeaderProperty =
            DependencyProperty.Register("CollapsedHeader", typeof(object), typeof(OutlookPane),
                    new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the header of the collapsed OutlookPane that will be displayed in the header's panel directly.
        /// </summary>
        public virtual object CollapsedHeader
        {
            get { return GetValue(CollapsedHeaderProperty); }
            set { SetValue(CollapsedHeaderProperty, value); }
        }
        #endregion

        #region HeaderTemplate
        /// <summary>
        /// Identifies the HeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(OutlookPane),
                    new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the HeaderTemplate of the OutlookPane.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }
        #endregion

        #region Header

        /// <summary>
        /// Identifies the Header dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(OutlookPane),
                    new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the header of the OutlookPane that will be displayed in the header's panel directly.
        /// </summary>
        public virtual object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        #endregion

        #region CollapseWidth
        /// <summary>
        /// Identifies the CollapseWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapseWidthProperty =
            DependencyProperty.Register("CollapseWidth", typeof(double), typeof(OutlookPane),
                    new PropertyMetadata((double)30d));

        /// <summary>
        /// Gets or sets the width of the OutlookPane when it is in collapsed state.
        /// </summary>
        public virtual double CollapseWidth
        {
            // Written to Width when IsExpanded turns false while collapse mode is on. It is not
            // applied at construction.
            get { return (double)GetValue(CollapseWidthProperty); }
            set { SetValue(CollapseWidthProperty, value); }
        }
        #endregion

        #region DefaultWidth
        /// <summary>
        /// Identifies the DefaultWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty DefaultWidthProperty =
            DependencyProperty.Register("DefaultWidth", typeof(double), typeof(OutlookPane),
                    new PropertyMetadata((double)100));

        /// <summary>
        /// Gets or sets the width of the OutlookPane when it is in default state.
        /// </summary>
        public virtual double DefaultWidth
        {
            // Written to Width when IsExpanded turns true while collapse mode is on. Until the
            // first change, the pane keeps whatever Width it was given.
            get { return (double)GetValue(DefaultWidthProperty); }
            set { SetValue(DefaultWidthProperty, value); }
        }
        #endregion

        #region HeaderPadding
        /// <summary>
        /// Identifies the HeaderPadding dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderPaddingProperty =
            DependencyProperty.Register("HeaderPadding", typeof(Thickness), typeof(OutlookPane),
                    new PropertyMetadata(new Thickness(1)));

        /// <summary>
        /// Gets or sets the padding of the OutlookPane header.
        /// </summary>
        public virtual Thickness HeaderPadding
        {
            get { return (Thickness)GetValue(HeaderPaddingProperty); }
            set { SetValue(HeaderPaddingProperty, value); }
        }
        #endregion

        #region CollapsedPopupWidth

        /// <summary>
        /// Identifies the CollapsedPopupWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedPopupWidthProperty =
            DependencyProperty.Register("CollapsedPopupWidth", typeof(double), typeof(OutlookPane),
                    new PropertyMetadata((double)220));

        /// <summary>
        /// Gets or sets the width of the item popup when the item is in collapsed state..
        /// </summary>
        public virtual double CollapsedPopupWidth
        {
            get { return (double)GetValue(CollapsedPopupWidthProperty); }
            set { SetValue(CollapsedPopupWidthProperty, value); }
        }
        #endregion

        #region IsExpanded

        /// <summary>
        /// Identifies the IsExpanded dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(OutlookPane),
                    new PropertyMetadata((bool)true, OnIsExpandedPropertyChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the OutlookPane is expanded.
        /// </summary>
        public virtual bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Handles an IsExpanded change in order: it raises the cancelable ExpandedChanging event,
        /// sets the pane width, swaps every item's header to its expanded or collapsed form, shows
        /// the selected content when expanding, and finally raises ExpandedChanged.
        /// </summary>
        private static void OnIsExpandedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OutlookPane pane = d as OutlookPane;
            // With collapse mode off, the new IsExpanded value is still stored, but the width, the
            // item headers and the events below are all skipped. So is the write-back of a
            // cancelled change, which only restores the old value.
            if (!pane.EnableCollapseMode || pane.isRevertingExpanded)
            {
                return;
            }
            // call expanded changing
            CancelEventArgs args = new CancelEventArgs();
            pane.OnExpandedChanging(args);
            if (args.Cancel)
            {
                // Writing the old value back runs this callback again for the reverting change,
                // which the flag makes return at once, so ExpandedChanging is not raised for it.
                pane.isRevertingExpanded = true;
                pane.IsExpanded = (bool)e.OldValue;
                pane.isRevertingExpanded = false;
                return;
            }

            bool newIsExpandedValue = (bool)e.NewValue;

            if (newIsExpandedValue)
            {
                // Assigning Width replaces any width coming from layout. With the defaults, the
                // pane becomes 100 wide when expanded and 30 wide when collapsed.
                pane.Width = pane.DefaultWidth;
            }
            else
            {
                pane.Width = pane.CollapseWidth;
            }



            // For each index the generated container is tried first. If there is none, the entry
            // is used when it is itself an OutlookPaneItem. Plain data items without a generated
            // container are skipped.
            for (int i = 0; i < pane.Items.Count; i++)
            {
                OutlookPaneItem item = pane.ItemContainerGenerator.ContainerFromIndex(i) as OutlookPaneItem;
                if (item == null)
                {
                    item = pane.Items[i] as OutlookPaneItem;
                }
                if (item != null)
                {
                    // Each item carries two header/template pairs, and this switches between the
                    // default pair and the collapsed pair to match the pane's new state.
                    if (newIsExpandedValue)
                    {
                        item.Header = item.DefaultHeader;
                        item.HeaderTemplate = item.DefaultHeaderTemplate;
                    }
                    else
                    {
                        item.Header = item.CollapsedDefaultHeader;
                        item.HeaderTemplate = item.CollapsedDefaultHeaderTemplate;
                    }
                }

            }



            // Only expanding makes the selected content visible again. Collapsing leaves its
            // Visibility unchanged here, while the SelectedItem setter hides the content when it
            // selects into a collapsed pane.
            if (pane.SelectedItem != null)
            {
                if (newIsExpandedValue)
                {
                    ContentPresenter cr = pane.SelectedItem.ContentItem;
                    if (cr != null)
                    {
                        cr.Visibility = Visibility.Visible;
                    }
                }
            }
            // Reached only for a change that was applied, after the width and headers are updated.
            // Cancelled changes and their write-backs do not raise ExpandedChanged.
            pane.OnExpandedChanged();
        }

        #endregion

        /// <summary>
        /// Constructs new instance of OutlookPane elements.
        /// </summary>
        public OutlookPane()
        {
            // DefaultStyleKey tells the framework to look up the default style and template for
            // OutlookPane. Without that template, OnApplyTemplate would find no parts.
            this.DefaultStyleKey = typeof(OutlookPane);
            Focus();
        }

        //Stack holding Sizes
        Stack<double> sizes = new Stack<double>();

        // Private field holding the text of the Show More Buttons text
        private string showMoreButtons = "Show More buttons";

        // Private field holding the text of the Show Less Buttons text
        private string showLessButtons = "Show Less buttons";

        // Private field holding the text of the Add or Remove Buttons text
        private string addOrRemoveButtons = "Add or Remove buttons";

        /// <summary>
        /// Items the user unchecked under "Add or Remove buttons". Up, Down, GetNextDownItem,
        /// GetNextUpItem, CollapseItem and ExpandItem all skip them, and the menu's check marks are
        /// built from this list.
        /// </summary>
        List<OutlookPaneItem> removedItems = new List<OutlookPaneItem>();



        /// <summary>
        /// Adding or removing items changes the height they take up, so auto-sizing runs again.
        /// Before the template is applied, ApplyAutoSizeMode returns early because its parts are
        /// still null.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ApplyAutoSizeMode(this);
        }

        /// <summary>
        /// Collects the template parts, connects the header and status strip back to this pane,
        /// subscribes the mouse, keyboard and menu handlers, and then sizes the content.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.splitter = GetTemplateChild(ElementSplitterName) as Border;
            this.status = GetTemplateChild(ElementStatusName) as OutlookPaneStatus;
            this.header = GetTemplateChild(ElementHeaderName) as OutlookPaneHeaderItem;
            this.popup = GetTemplateChild(ElementPopupName) as ContextMenu;
            // The scroll viewer is found by the literal name "ScrollView", which is not among the
            // declared template parts. ApplyAutoSizeMode does nothing while this field is null.
            scrollView = GetTemplateChild("ScrollView") as ScrollViewer;


            if (this.header != null)
            {
                // The back-reference lets the header part reach this pane.
                this.header.OutlookPane = this;
            }
            if (this.splitter != null)
            {
                this.splitter.MouseLeftButtonDown += new MouseButtonEventHandler(splitter_MouseLeftButtonDown);
                this.splitter.MouseLeftButtonUp += new MouseButtonEventHandler(splitter_MouseLeftButtonUp);
                this.splitter.MouseMove += new MouseEventHandler(splitter_MouseMove);
                // Moves and releases are taken from the root visual so that a drag keeps working
                // after the pointer leaves the thin splitter. These handlers are subscribed only
                // when the template has a splitter.
                Application.Current.RootVisual.MouseLeftButtonDown += new MouseButtonEventHandler(RootVisual_MouseLeftButtonDown);
                Application.Current.RootVisual.MouseMove += new MouseEventHandler(RootVisual_MouseMove);
                Application.Current.RootVisual.MouseLeftButtonUp += new MouseButtonEventHandler(RootVisual_MouseLeftButtonUp);
            }
            if (this.popup != null)
            {
                this.popup.PopupClosing += new MenuCancelEventHandler(popup_PopupClosing);
                this.popup.PopupClosed += new MenuEventHandler(popup_PopupClosed);
            }
            // Subscribed whether or not a splitter exists, so Escape and Enter are seen anywhere
            // in the application.
            Application.Current.RootVisual.KeyDown += new System.Windows.Input.KeyEventHandler(RootVisual_KeyDown);

            if (this.status != null)
            {
                this.status.OutlookPane = this;
                // The overflow button's Click handler is attached in status_Loaded rather than
                // here.
                this.status.Loaded += new RoutedEventHandler(status_Loaded);
            }

            // With AutoSize off, the current ContentHeight is pushed to the header as it is; with
            // AutoSize on, it is first computed from the layout.
            if (!AutoSize)
            {
                ApplyContentHeightProperty(this);
            }
            else
            {
                ApplyAutoSizeMode(this);
            }
        }

        /// <summary>
        /// Remove all the events assigned to the control elements.
        /// </summary>
        public void Dispose()
        {

            if (this.splitter != null)
            {

                // Removing a freshly created delegate works because delegates compare equal when
                // they have the same target and method.
                this.splitter.MouseLeftButtonDown -= new MouseButtonEventHandler(splitter_MouseLeftButtonDown);
                this.splitter.MouseLeftButtonUp -= new MouseButtonEventHandler(splitter_MouseLeftButtonUp);
                this.splitter.MouseMove -= new MouseEventHandler(splitter_MouseMove);
            }

            if (this.status != null)
            {
                this.status.Loaded -= new RoutedEventHandler(status_Loaded);
                if (this.status.OverflowButton != null)
                {
                    this.status.OverflowButton.Click -= new RoutedEventHandler(OverflowButton_Click);
                }
            }

            // The root visual outlives this pane, and its event lists hold references to this
            // pane, so these handlers must be removed to stop them from firing for a discarded
            // pane.
            Application.Current.RootVisual.MouseLeftButtonDown -= new MouseButtonEventHandler(RootVisual_MouseLeftButtonDown);
            Application.Current.RootVisual.MouseMove -= new MouseEventHandler(RootVisual_MouseMove);
            Application.Current.RootVisual.MouseLeftButtonUp -= new MouseButtonEventHandler(RootVisual_MouseLeftButtonUp);
            Application.Current.RootVisual.KeyDown -= new System.Windows.Input.KeyEventHandler(RootVisual_KeyDown);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private void RootVisual_KeyDown(object sender, KeyEventArgs e)
        {
            // Both keys close the context menu through ClosePopup, which raises MenuClosed even
            // when the menu was not open.
            if (e.Key == Key.Escape || e.Key == Key.Enter)
            {
                ClosePopup();
            }
            // Escape also unchecks the header's popup button when its popup is open. HeaderItem is
            // read without a null check here, so the template must already be applied.
            if (e.Key == Key.Escape && this.HeaderItem.IsPopupOpened )
            {
                this.HeaderItem.PopupButton.IsChecked = false;
            }
        }


        

        /// <summary>
        /// applies overflow button style to the status item's buttons.
        /// </summary>
        private void status_Loaded(object sender, RoutedEventArgs e)
        {
            // Styles the status strip like its overflow button and wires the button's Click to
            // open or close the overflow menu.
            if (this.status.OverflowButton != null)
            {
                // Loaded comes again each time the strip re-enters the tree; removing the handler
                // first keeps one subscription.
                this.status.OverflowButton.Click -= new RoutedEventHandler(OverflowButton_Click);
                this.status.OverflowButton.Click += new RoutedEventHandler(OverflowButton_Click);
                // The foreach casts each status item to ToggleButton, so every item in the strip
                // must be one. Buttons that CollapseItem adds later take the same style there.
                foreach (ToggleButton t in this.status.Items)
                {
                    t.Style = this.status.OverflowButton.Style;

                }
            }
        }


        /// <summary>
        /// Closes the content popup of the OutlookPane.
        /// </summary>
        public virtual void ClosePopup()
        {
            // Closes the menu, unchecks the overflow toggle so it matches, and raises MenuClosed.
            // When there is no menu, nothing happens and no event is raised.
            if (this.ContextMenu != null)
            {
                this.ContextMenu.Close();
                if (this.StatusItem != null && this.StatusItem.OverflowButton != null)
                {
                    this.StatusItem.OverflowButton.IsChecked = false;
                }
                OnMenuClosed();
            }
        }

        /// <summary>
        /// Lets MenuClosing subscribers keep the menu open by copying their Cancel flag into the
        /// menu's own args.
        /// </summary>
        private void popup_PopupClosing(object sender, MenuCancelEventArgs args)
        {
            CancelEventArgs cancelArgs = new CancelEventArgs();
            OnMenuClosing(cancelArgs);
            args.Cancel = cancelArgs.Cancel;
        }

        /// <summary>
        /// Also covers a menu closed by other means, such as a click elsewhere, so the overflow
        /// toggle never stays checked while the menu is closed.
        /// </summary>
        private void popup_PopupClosed(object sender, MenuEventArgs args)
        {
            if (this.StatusItem != null && this.StatusItem.OverflowButton != null)
            {
                this.StatusItem.OverflowButton.IsChecked = false;
            }
        }
        /// <summary>
        /// Opens the context pop up.
        /// </summary>
        /// <param name="point"></param>
        public virtual void OpenPopup(Point point)
        {
            // Raises MenuOpening, moves the closing handlers over to a replacement menu if a
            // handler supplied one, and then opens the menu at the given point and raises
            // MenuOpened.
            if (this.ContextMenu != null )
            {
                ContextMenuOpeningEventArgs cpuArgs = new ContextMenuOpeningEventArgs(this.ContextMenu);
                OnMenuOpening(cpuArgs);

                if (cpuArgs.Cancel)
                {
                    return;
                }
                // Handlers are moved from the old menu to the new one, so only the menu in use
                // reports closing to this pane. A handler that sets ContextMenu to null leaves the
                // pane without a menu, and nothing opens.
                if (this.popup != cpuArgs.ContextMenu)
                {
                    if (this.popup != null)
                    {
                        this.popup.PopupClosing -= new MenuCancelEventHandler(popup_PopupClosing);
                        this.popup.PopupClosed -= new MenuEventHandler(popup_PopupClosed);
                    }
                    this.popup = cpuArgs.ContextMenu;
                    if (this.popup != null)
                    {
                        this.popup.PopupClosing += new MenuCancelEventHandler(popup_PopupClosing);
                        this.popup.PopupClosed += new MenuEventHandler(popup_PopupClosed);
                    }
                }
                if (this.popup != null)
                {
                    // ContextMenu returns popup, so this opens the menu chosen above, replaced or
                    // not.
                    this.ContextMenu.Open(point, true);
                    this.OnMenuOpened();
                }

            }
        }

        /// <summary>
        /// Clicking the overflow button toggles the menu: an open menu is closed, and a closed one
        /// is built if its items are empty and then opened.
        /// </summary>
        private void OverflowButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.popup == null)
            {
                return;
            }

            if (this.popup.IsOpened)
            {
                ClosePopup();
                return;
            }

            this.BuildPopupMenu();

            Point point = new Point();
            // The point lies just inside the pane's right edge and above the status strip. For a
            // pane 200 wide with a 30-high strip, it is (198, -32).
            point = new Point(ActualWidth - 2, -this.status.ActualHeight - 2);

            OpenPopup(point);
        }

        /// <summary>
        /// Gets or sets the text which will be displayed in the PopupMenu as menu item when there are more items
        /// than the ones that can be displayed.
        /// </summary>
        public string ShowMoreButtonsText
        {
            get
            {
                return showMoreButtons;
            }
            set
            {
                // Clearing the menu's items makes BuildPopupMenu rebuild every entry with the new
                // text the next time the menu opens. Setting the same text again does nothing.
                if (value != showMoreButtons)
                {
                    showMoreButtons = value;
                    if (popup != null)
                    {
                        popup.Items.Clear();
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the text which will be displayed in the PopupMenu as menu item when all buttons added are displayed.
        /// </summary>
        public string AddOrRemoveButtonsText
        {
            get
            {
                return addOrRemoveButtons;
            }
            set
            {
                if (value != addOrRemoveButtons)
                {
                    addOrRemoveButtons = value;
                    if (popup != null)
                    {
                        popup.Items.Clear();
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the text which will be displayed in the PopupMenu as menu item when there are less items 
        /// than the ones that can be displayed.
        /// </summary>
        public string ShowLessButtonsText
        {
            get
            {
                return showLessButtons;
            }
            set
            {
                if (value != showLessButtons)
                {
                    showLessButtons = value;
                    if (popup != null)
                    {
                        popup.Items.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Customizes the popup menu.
        /// </summary>
        protected virtual void BuildPopupMenu()
        {
            // The menu is built only while it has no items, so entries and handlers are created
            // once and reused. The text setters clear the items to force a rebuild.
            if (this.popup.Items.Count == 0)
            {
                this.popup.Items.Clear();
                // The Tag strings "Up" and "Down" are what popup_ItemClicked compares against. The
                // third entry has a null Tag, so clicking it does nothing.
                MenuItem upItem = new MenuItem(showMoreButtons);
                upItem.Tag = "Up";
                upItem.ImageSource = GetBitmapImage("arrow_top.png");
                upItem.Loaded += new RoutedEventHandler(item3_Loaded);
                upItem.UseApplicationBoundariesDetection = true;
                MenuItem downItem = new MenuItem(showLessButtons);
                downItem.Tag = "Down";
                downItem.ImageSource = GetBitmapImage("arrow_down.png");
                downItem.Loaded += new RoutedEventHandler(item3_Loaded);
                downItem.UseApplicationBoundariesDetection = true;
                MenuItem item5 = new MenuItem(addOrRemoveButtons);
                item5.Tag = null;
                item5.Loaded += new RoutedEventHandler(item3_Loaded);
                item5.UseApplicationBoundariesDetection = true;
                this.popup.Width = 190;
                this.popup.Items.Add(upItem);
                this.popup.Items.Add(downItem);
                this.popup.Items.Add(item5);

            
                // Each entry is taken from its container, so a plain data item is listed through
                // the OutlookPaneItem generated for it.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    // Each child entry's Tag holds the item container, and its title comes from
                    // that container's MenuItemHeader.
                    OutlookPaneItem t = this.ItemContainerGenerator.ContainerFromIndex(i) as OutlookPaneItem;
                    MenuItem item = new MenuItem();
                    item.Tag = t;
                    Grid titleGrid = new Grid();
                    ColumnDefinition cd1 = new ColumnDefinition();
                    ColumnDefinition cd2 = new ColumnDefinition();
                    // The first column is fixed at 27 wide and stays empty; the title goes in the
                    // second column.
                    cd1.Width = new GridLength(27d);
                    titleGrid.ColumnDefinitions.Add(cd1);
                    titleGrid.ColumnDefinitions.Add(cd2);
                    ContentPresenter titleCP = new ContentPresenter();
                    titleCP.Content = t.MenuItemHeader;
                    titleCP.ContentTemplate = t.MenuItemHeaderTemplate;
                    titleCP.SetValue(Grid.ColumnProperty , 1);
                    titleGrid.Children.Add(titleCP);
                    item.Header = titleGrid;
                    item.AllowCheckState = true;
                    
                    // The check marks reflect removedItems at build time: an entry is checked
                    // unless its item was hidden through this menu.
                    if (!this.removedItems.Contains(t))
                    {
                        item.IsChecked = true;
                    }
                    else
                    {
                        item.IsChecked = false;
                    }
                    item.UseApplicationBoundariesDetection = true;

                    // Header was set to the title grid just above, so each entry is added under
                    // "Add or Remove buttons".
                    if (item.HeaderTemplate != null || item.Header != null )
                    {
                        item5.Items.Add(item);
                    }
                }
               
                // Removing the handler before adding it keeps a single ItemClicked subscription
                // even if this code runs again.
                this.popup.ItemClicked -= new MenuEventHandler(popup_ItemClicked);
                this.popup.ItemClicked += new MenuEventHandler(popup_ItemClicked);
            }
            // Raised on every call, including calls that reuse a menu that was already built.
            OnContextMenuInitialized();
        }

        /// <summary>
        /// Sets the image column width of each top-level entry to 23 once the entry has loaded and
        /// its template part exists.
        /// </summary>
        private void item3_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi.ImageMargin != null)
            {
                mi.ImageMargin.Width = 23;
            }
        }



        /// <summary>
        /// Loads a PNG embedded in this assembly under the "RalleLio.Silverlight.Controls." prefix.
        /// It returns null if the resource is missing or loading throws; for example,
        /// "arrow_top.png" is looked up as "RalleLio.Silverlight.Controls.arrow_top.png".
        /// </summary>
        private BitmapImage GetBitmapImage(string name)
        {
            Stream imgStream = null;
            try
            {
                // Get current executing assembly
                var current = Assembly.GetExecutingAssembly();

                // Attempt to load image - format is "{Namespace}.{Folder}.{filename}.{Extension}"
                imgStream = current.GetManifestResourceStream("RalleLio.Silverlight.Controls." + name);

                if (imgStream != null)
                {
                    var img = new BitmapImage();
                    img.SetSource(imgStream);
                    return img;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clean up
                if (imgStream != null)
                {
                    // The finally block also runs after the return inside try, so the stream is
                    // closed whether or not loading succeeded.
                    imgStream.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Handles a menu click: the overflow toggle is unchecked, the Up and Down entries step one
        /// item, and an item entry hides or shows its item.
        /// </summary>
        private void popup_ItemClicked(object sender, MenuEventArgs args)
        {
            if (this.StatusItem != null && this.StatusItem.OverflowButton != null)
            {
                this.StatusItem.OverflowButton.IsChecked = false;
            }

            //if it's the show more or less button 
            if (args.Item.Tag != null)
            {
                // Up and Down behave like one splitter step and return. Any other non-null Tag is
                // cast to OutlookPaneItem.
                if (args.Item.Tag.ToString().Equals("Up"))
                {
                    this.Up();
                    return;
                }
                else if (args.Item.Tag.ToString().Equals("Down"))
                {
                    this.Down();
                    return;
                }
                OutlookPaneItem item = (OutlookPaneItem)args.Item.Tag;
                // A checked entry brings its item back by taking it off removedItems and showing
                // it; an unchecked entry records it and hides it. In both cases the item's button
                // is removed from the status strip.
                if (args.Item.IsChecked)
                {
                    this.removedItems.Remove(item);
                    item.Visibility = Visibility.Visible;
                    if (item.associatedButton != null)
                    {
                        this.status.Items.Remove(item.associatedButton);
                        item.associatedButton = null;
                    }
                }
                else
                {
                    this.removedItems.Add(item);
                    item.Visibility = Visibility.Collapsed;
                    if (item.associatedButton != null)
                    {
                        this.status.Items.Remove(item.associatedButton);
                        item.associatedButton = null;
                    }
                }
                // Updating the layout first makes the item's DesiredSize current before
                // ApplyAutoSizeMode adds it up.
                item.UpdateLayout();
                ApplyAutoSizeMode(this);
            
            }

        }
        /// <summary>
        /// A release anywhere in the application ends the drag and restores the arrow cursor.
        /// </summary>
        private void RootVisual_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = false;
            this.Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// Drives splitter resizing. Hovering over the splitter shows the vertical-resize cursor,
        /// and while the button is down each move can collapse one item (dragging down) or restore
        /// one (dragging up) once the pointer passes half that item's height.
        /// </summary>
        private void RootVisual_MouseMove(object sender, MouseEventArgs e)
        {
            if (!EnableResize)
            {
                return;
            }
            try
            {
                // The splitter's bounds are mapped into root coordinates so they can be compared
                // with the pointer position taken relative to the root.
                GeneralTransform gt = splitter.TransformToVisual(Application.Current.RootVisual);
                Point p = gt.Transform(new Point(0, 0));

                Point mp = e.GetPosition(Application.Current.RootVisual);

                Rect rec = new Rect(p, new Size(splitter.ActualWidth, splitter.ActualHeight));





                if (rec.Contains(mp) || isMouseDown)
                {
                    this.Cursor = Cursors.SizeNS;
                    //do the resizing
                    if (isMouseDown)
                    {
                        Point actualPosition = mp;
                        // The first move of a session has no previous position, so it counts as no
                        // movement and the else branch below returns without a step.
                        if (lastPosition.X == 0 && lastPosition.Y == 0)
                        {
                            lastPosition = actualPosition;
                        }

                        OutlookPaneItem nextDown = GetNextDownItem();
                        OutlookPaneItem nextUp = GetNextUpItem();

                        // 15 is the fallback step distance, used when the neighbouring item
                        // reports a height of 0.
                        double heightToScroll = 15;
                        //Default values
                        Size scrollDiff = new Size(0, heightToScroll);


                        // Moving down aims at the first visible item and moving up at the last
                        // collapsed one. startPosition becomes that item's top-left corner, and
                        // half its height is the distance to cross.
                        if (nextDown != null && lastPosition.Y < actualPosition.Y)
                        {
                            heightToScroll = nextDown.ActualHeight / 2;
                            if (heightToScroll == 0)
                            {
                                heightToScroll = 15;
                            }
                            scrollDiff = new Size(0, heightToScroll);

                            GeneralTransform gtd = nextDown.TransformToVisual(Application.Current.RootVisual);
                            p = gtd.Transform(new Point(0, 0));
                            startPosition = p;

                        }
                        else if (nextUp != null && lastPosition.Y > actualPosition.Y)
                        {
                            heightToScroll = nextUp.ActualHeight / 2;
                            if (heightToScroll == 0)
                            {
                                heightToScroll = 15;
                            }
                            scrollDiff = new Size(0, heightToScroll);

                            GeneralTransform gtd = nextUp.TransformToVisual(Application.Current.RootVisual);
                            p = gtd.Transform(new Point(0, 0));
                            startPosition = p;

                        }
                        else
                        {
                            // Reached when there is no item in the drag's direction or the pointer
                            // did not move vertically. The position is recorded and no step or
                            // recompute is done.
                            lastPosition = actualPosition;
                            this.Cursor = Cursors.SizeNS;
                            return;
                        }
                        CancelEventArgs args = new CancelEventArgs();

                        // For example, with nextDown 32 high and its top at Y=200, the threshold
                        // is 16. A pointer moving down to Y=217 gives 17 > 16, so one item is
                        // collapsed.
                        if (actualPosition.Y - startPosition.Y > scrollDiff.Height && lastPosition.Y < actualPosition.Y)
                        {
                            this.Cursor = Cursors.SizeNS;
                            OnItemResizing(args);
                            if (args.Cancel)
                            {
                                lastPosition = actualPosition;
                                return;
                            }
                            Down();
                            OnItemResized();


                        }
                        else if (actualPosition.Y - startPosition.Y < -scrollDiff.Height && lastPosition.Y >= actualPosition.Y)
                        {
                            this.Cursor = Cursors.SizeNS;
                            GetNextUpItem();
                            OnItemResizing(args);
                            if (args.Cancel)
                            {
                                lastPosition = actualPosition;
                                return;
                            }

                            // After restoring, nextUp is measured again and its new top becomes
                            // startPosition, so the next step upward is measured from where it now
                            // sits.
                            Up();

                            nextUp.UpdateLayout();
                            GeneralTransform gtd = nextUp.TransformToVisual(Application.Current.RootVisual);
                            p = gtd.Transform(new Point(0, 0));
                            startPosition = p;
                            OnItemResized();

                        }

                        // Down and Up have already recomputed the sizes; this call also covers
                        // moves that crossed no threshold.
                        lastPosition = actualPosition;
                        ApplyAutoSizeMode(this);
                    }
                }
                else
                {

                    if (!isMouseDown)
                    {
                        this.Cursor = Cursors.Arrow;
                    }

                }
            }
            catch (Exception)
            {
                // Any exception ends resizing: Dispose unsubscribes the splitter and root-visual
                // handlers until OnApplyTemplate subscribes them again.
                Dispose();
            }
        }
        ScrollViewer scrollView;
        /// <summary>
        /// Sets ContentHeight to the pane's height minus its fixed parts: the status strip, the
        /// splitter, every item not marked IsCollapsed, and the header in its current state. It
        /// does nothing while AutoSize is off or any part it reads is missing.
        /// </summary>
        internal void ApplyAutoSizeMode(OutlookPane pane)
        {
            if (pane == null)
            {
                return;
            }
            if (pane.AutoSize)
            {
               

                if (pane.HeaderItem == null)
                {
                    return;
                }
               if (pane.StatusItem == null)
                {
                    return;
                }
                if (pane.splitter == null)
                {
                    return;
                }
                 if (pane.HeaderItem.ExpandedHeaderItem == null)
                {
                    return;
                }
                 if (pane.HeaderItem.CollapsedHeaderItem== null)
                {
                    return;
                }
                if (pane.scrollView == null)
                {
                    return;
                }


                double heightForStatusHeightAndSpitter = 0;
          

                if (pane.StatusItem != null)
                {
                    // UpdateLayout runs before DesiredSize is read, so visibility changes made
                    // just before are already measured.
                    pane.StatusItem.UpdateLayout();
                    heightForStatusHeightAndSpitter += pane.StatusItem.DesiredSize.Height;
                }
                // Taking the larger of the actual and desired heights still gives a usable value
                // before the first arrange, when ActualHeight is 0.
                heightForStatusHeightAndSpitter += Math.Max(pane.splitter.ActualHeight, pane.splitter.DesiredSize.Height);


                for (int i = 0; i < pane.Items.Count; i++)
                {
                    OutlookPaneItem item = pane.ItemContainerGenerator.ContainerFromIndex(i) as OutlookPaneItem;
                    if (item == null)
                    {
                        item = pane.Items[i] as OutlookPaneItem;
                    }
                    if (item != null)
                    {
                        // Items marked IsCollapsed add nothing, so their share of the height goes
                        // to the content.
                        if (!item.IsCollapsed)
                        {
                            item.UpdateLayout();
                            heightForStatusHeightAndSpitter += item.DesiredSize.Height;
                        }
                    }

                }

               



                // The header counts at its expanded height or its collapsed height, depending on
                // IsExpanded.
                double headerHeight = Math.Max(pane.HeaderItem.ExpandedHeaderItem.ActualHeight, pane.HeaderItem.ExpandedHeaderItem.DesiredSize.Height);
               
                if (!pane.IsExpanded)
                {
                    headerHeight = Math.Max(pane.HeaderItem.CollapsedHeaderItem.ActualHeight, pane.HeaderItem.CollapsedHeaderItem.DesiredSize.Height);

                }
               

                
                double contentHeight = 0;
                heightForStatusHeightAndSpitter += headerHeight;


                // An explicit Height is preferred; when Height is NaN, the arranged ActualHeight
                // is used.
                if (!double.IsNaN(pane.Height))
                {
                    contentHeight = pane.Height - heightForStatusHeightAndSpitter;
                }

                else
                {
                    contentHeight = pane.ActualHeight - heightForStatusHeightAndSpitter;
                }
                // With Height 400, a 30-high strip, a 6-high splitter, two 32-high items and a
                // 25-high header, the fixed parts come to 125, so ContentHeight is 400 - 125 - 5 =
                // 270.
                pane.ContentHeight = contentHeight - 5;

                // The ContentHeight callback runs only when the value changes, so this explicit
                // call makes sure an unchanged height is applied too.
                pane.ApplyContentHeightProperty(pane);
                // The scroll viewer is asked to measure and arrange again so it picks up the new
                // content height at once.
                pane.scrollView.InvalidateMeasure();
                pane.scrollView.InvalidateArrange();
                pane.scrollView.UpdateLayout();

                pane.UpdateLayout();
            }
        }

   
        /// <summary>
        /// Public entry point for the same recompute that visibility and item changes trigger.
        /// </summary>
        public void UpdateControl()
        {
            ApplyAutoSizeMode(this);
        }

        /// <summary>
        /// Gets or sets a PaneItem that is selected.
        /// </summary>
        public virtual OutlookPaneItem SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                // Null and the current item are ignored. Any other value raises SelectionChanging,
                // puts the old item's content back into its own layout, moves the new item's
                // content into the header part, and then raises SelectionChanged. It uses the
                // header part without a null check, so the template must already be applied.
                if (value != this.selectedItem && value != null)
                {
                    CancelEventArgs args = new CancelEventArgs();
                    OnSelectionChanging(args);
                    if (args.Cancel)
                    {
                        return;
                    }


                    if (this.SelectedItem != null)
                    {
                        SelectedItem.IsSelected = false;
                        this.header.PopupButton.IsChecked = false;
                        // The header's Content must be cleared before ContentItem is added back to
                        // its own LayoutRoot, because an element can have only one parent.
                        this.header.Content = null;
                        this.selectedItem.LayoutRoot.Children.Add(this.selectedItem.ContentItem);
                        this.selectedItem.ContentItem.Visibility = Visibility.Collapsed;
                        if (SelectedItem.associatedButton != null)
                        {
                            // The old item's status-strip button, if it has one, is unchecked
                            // along with its selection.
                            SelectedItem.associatedButton.IsChecked = false;
                        }
                    }
                    this.selectedItem = value;

                    // The new content is detached from its own LayoutRoot for the same reason,
                    // before the header takes it.
                    this.selectedItem.LayoutRoot.Children.Remove(this.selectedItem.ContentItem);

                    this.header.Content = this.selectedItem.ContentItem;

                    // In a collapsed pane the content stays hidden until an expand makes it
                    // visible.
                    if (IsExpanded)
                    {
                        this.selectedItem.ContentItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.selectedItem.ContentItem.Visibility = Visibility.Collapsed;
                    }

                    this.header.Header = selectedItem.DisplayHeader;
                    this.header.HeaderTemplate = selectedItem.DisplayHeaderTemplate;
              
                    SelectedItem.IsSelected = true;

                    // Choosing an item also closes the overflow menu.
                    ClosePopup();

                    this.OnSelectionChanged();
                    ApplyAutoSizeMode(this);
                
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the selected item.
        /// </summary>
        public virtual int SelectedIndex
        {
            get
            {
                // Returns -1 when nothing is selected; otherwise it looks up the position of the
                // selected container.
                return this.SelectedItem == null ? -1 : this.ItemContainerGenerator.IndexFromContainer(this.SelectedItem);
            }
            set
            {
                // For an index with no container, ContainerFromIndex gives null, and the
                // SelectedItem setter ignores null, so nothing changes.
                if (value >= 0 && value <= this.Items.Count)
                {
                    this.SelectedItem = this.ItemContainerGenerator.ContainerFromIndex(value) as OutlookPaneItem;
                }
            }
        }

        private void RootVisual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void splitter_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// A release on the splitter ends the drag just as a release on the root visual does.
        /// </summary>
        private void splitter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = false;
            this.Cursor = Cursors.Arrow;
        }

        private void splitter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag starts from the splitter's own top-left corner in root coordinates.
            GeneralTransform gt = splitter.TransformToVisual(Application.Current.RootVisual);
            Point p = gt.Transform(new Point(0, 0));
            startPosition = p;
            // Capturing the mouse keeps move and release events coming while the pointer is
            // outside the splitter.
            splitter.CaptureMouse();
            isMouseDown = true;
            this.Cursor = Cursors.SizeNS;
        }



        /// <summary>
        /// An OutlookPaneItem placed directly in Items serves as its own container; any other
        /// object is wrapped in a new OutlookPaneItem below.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is OutlookPaneItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new OutlookPaneItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {

            OutlookPaneItem paneItem = element as OutlookPaneItem;
            // Both container paths produce an OutlookPaneItem, so the cast always succeeds. The
            // back-reference is set before the base preparation runs.
            paneItem.OutlookPane = this;
            base.PrepareContainerForItemOverride(element, item);

        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }
        /// <summary>
        /// Returns the first item from the top that is visible and not hidden through the menu,
        /// falling back to the entry itself when there is no generated container. Returns null when
        /// there is no such item.
        /// </summary>
        public virtual OutlookPaneItem GetNextDownItem()
        {

            for (int i = 0; i < this.Items.Count; i++)
            {
            OutlookPaneItem item = this.ItemContainerGenerator.ContainerFromIndex(i) as OutlookPaneItem;
                if (item == null)
                {
                    item = this.Items[i] as OutlookPaneItem;
                }
                if (item != null)
                {
                    if (item.Visibility == Visibility.Visible && !removedItems.Contains(item))
                    {
                    
                        return item;

                    }
                }
            }

            return null;

        }

        /// <summary>
        /// Returns the last item from the bottom whose Visibility is Collapsed and that is not in
        /// removedItems. Unlike GetNextDownItem, it looks only at generated containers.
        /// </summary>
        public virtual OutlookPaneItem GetNextUpItem()
        {

            for (int i = this.Items.Count - 1; i >= 0; i--)
            {
                OutlookPaneItem item = this.ItemContainerGenerator.ContainerFromIndex(i) as OutlookPaneItem;
                if (item != null)
                {
                    if (item.Visibility == Visibility.Collapsed && !removedItems.Contains(item))
                    {                  
                        return item;

                    }
                }
            }

            return null;

        }




        /// <summary>
        /// Marks the first visible, non-removed item from the top as IsCollapsed, updates its
        /// layout, and recomputes the content height. It does at most one item per call.
        /// </summary>
        public virtual void Down()
        {

            for (int i = 0; i < this.Items.Count; i++)
            {
                OutlookPaneItem item = this.ItemContainerGenerator.ContainerFromIndex(i) as OutlookPaneItem;
                if (item != null)
                {
                    if (item.Visibility == Visibility.Visible && !removedItems.Contains(item))
                    {
                        item.IsCollapsed = true;
                        item.UpdateLayout();
                        break;

                    }
                }
            }
            ApplyAutoSizeMode(this);

        }

        /// <summary>
        /// Hides an item and adds a toggle button for it to the status strip. Items in removedItems
        /// and items that are already hidden are skipped, which keeps an item from getting two
        /// buttons.
        /// </summary>
        protected internal virtual void CollapseItem(OutlookPaneItem item)
        {
            if (removedItems.Contains(item))
            {
                return;
            }
            if (item.Visibility == Visibility.Collapsed)
            {
                return;
            }


            item.Visibility = Visibility.Collapsed;




            // The new button takes the overflow button's style when there is one, and the item's
            // collapsed status content and template.
            ToggleButton newButton = new ToggleButton();

            if (this.StatusItem != null && this.StatusItem.OverflowButton != null)
            {
                newButton.Style = this.StatusItem.OverflowButton.Style;
            }
            newButton.Content = item.CollapsedStatusContent;
            newButton.ContentTemplate = item.CollapsedStatusContentTemplate;
            item.associatedButton = newButton;
            newButton.Tag = item;
            newButton.IsEnabled = item.IsEnabled;
            // A selected item's button starts out checked, so the strip shows which item is
            // selected.
            if (this.SelectedItem == item)
            {
                newButton.IsChecked = true;
            }
            // The status strip must exist here, because the button is added without a null check.
            newButton.Checked += new RoutedEventHandler(button_Checked);
            this.status.Items.Add(newButton);
        }

        /// <summary>
        /// Makes the strip's buttons behave like radio buttons and selects the item behind the
        /// checked button.
        /// </summary>
        void button_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton checkedButton = sender as ToggleButton;
            if (this.StatusItem != null)
            {
                foreach (ToggleButton button in this.StatusItem.Items)
                {
                    // Unchecking a button raises Unchecked, not Checked, so this loop does not
                    // re-enter the handler.
                    if (checkedButton != button)
                    {
                        button.IsChecked = false;
                    }
                }
                OutlookPaneItem oItem = checkedButton.Tag as OutlookPaneItem;
                if (oItem != null)
                {
                    this.SelectedItem = oItem;
                }
            }
        }


        /// <summary>
        /// Clears IsCollapsed on the last hidden, non-removed item from the bottom, updates its
        /// layout, and recomputes the content height. It does at most one item per call.
        /// </summary>
        public virtual void Up()
        {

            for (int i = this.Items.Count - 1; i >= 0; i--)
            {
                OutlookPaneItem item = this.ItemContainerGenerator.ContainerFromIndex(i) as OutlookPaneItem;
                if (item != null)
                {
                    if (item.Visibility == Visibility.Collapsed && !removedItems.Contains(item))
                    {
                        item.IsCollapsed = false;
                     
                        item.UpdateLayout();
                        break;

                    }
                }
            }
            ApplyAutoSizeMode(this);

        }


        /// <summary>
        /// Shows an item again and removes its status-strip button. Items in removedItems stay
        /// hidden and keep whatever state they had.
        /// </summary>
        protected internal virtual void ExpandItem(OutlookPaneItem item)
        {
            if (removedItems.Contains(item))
            {
                return;
            }
            item.Visibility = Visibility.Visible;
            if (item.associatedButton != null)
            {
                this.status.Items.Remove(item.associatedButton);
                item.associatedButton = null;
            }
        }
    }
}
