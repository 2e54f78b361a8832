namespace RalleLio.Silverlight.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a NavigationPane control: an items control that holds <see cref="NavigationPaneItem"/>s,
    /// expands and collapses them and tells of it.
    /// </summary>
    [TemplatePart(Name = "ScrollViewer", Type = typeof(ScrollViewer))]
    public class NavigationPane : ItemsControl
    {
        #region Members

        /// <summary>
        /// The ScrollViewer element name.
        /// </summary>
        private const string ScrollViewerName = "ScrollViewer";

        /// <summary>
        /// Indicates whether the pane can scroll; cleared when the mouse leaves an item's header.
        /// </summary>
        internal bool canScroll;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when an item is about to be expanded or collapsed; the change can be cancelled.
        /// </summary>
        [Description("Occurs when an item is about to be expanded or collapsed.")]
        [Category("Action")]
        public event EventHandler<NavigationPaneCancelEventArgs> ItemExpandedChanging;

        /// <summary>
        /// Occurs when an item is expanded or collapsed.
        /// </summary>
        [Description("Occurs when an item is expanded or collapsed.")]
        [Category("Action")]
        public event EventHandler<NavigationPaneEventArgs> ItemExpandedChanged;

        #endregion

        #region AnimationType

        /// <summary>
        /// Gets or sets the animation used when the items are expanded and collapsed.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the animation used when the items are expanded and collapsed.")]
        public AnimationType AnimationType
        {
            get { return (AnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        /// <summary>
        /// Identifies the AnimationType dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimationTypeProperty = DependencyProperty.Register("AnimationType", typeof(AnimationType), typeof(NavigationPane), null);

        #endregion

        #region AreExpandCollapseElementsVisible

        /// <summary>
        /// Gets or sets whether the items show their expand and collapse elements.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets whether the items show their expand and collapse elements.")]
        public bool AreExpandCollapseElementsVisible
        {
            get { return (bool)GetValue(AreExpandCollapseElementsVisibleProperty); }
            set { SetValue(AreExpandCollapseElementsVisibleProperty, value); }
        }

        /// <summary>
        /// Identifies the AreExpandCollapseElementsVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty AreExpandCollapseElementsVisibleProperty = DependencyProperty.Register("AreExpandCollapseElementsVisible", typeof(bool), typeof(NavigationPane), new PropertyMetadata(true));

        #endregion

        #region EnableSingleItemExpand

        /// <summary>
        /// Gets or sets whether only one item can be expanded at a time.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets whether only one item can be expanded at a time.")]
        public bool EnableSingleItemExpand
        {
            get { return (bool)GetValue(EnableSingleItemExpandProperty); }
            set { SetValue(EnableSingleItemExpandProperty, value); }
        }

        /// <summary>
        /// Identifies the EnableSingleItemExpand dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableSingleItemExpandProperty = DependencyProperty.Register("EnableSingleItemExpand", typeof(bool), typeof(NavigationPane), null);

        #endregion

        #region ExpandType

        /// <summary>
        /// Gets or sets how the items are expanded and collapsed.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets how the items are expanded and collapsed.")]
        public ItemExpandType ExpandType
        {
            get { return (ItemExpandType)GetValue(ExpandTypeProperty); }
            set { SetValue(ExpandTypeProperty, value); }
        }

        /// <summary>
        /// Identifies the ExpandType dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandTypeProperty = DependencyProperty.Register("ExpandType", typeof(ItemExpandType), typeof(NavigationPane), new PropertyMetadata(ItemExpandType.SingleClick));

        #endregion

        #region ScrollViewer

        /// <summary>
        /// Gets the scroll viewer of the pane's template.
        /// </summary>
        public ScrollViewer ScrollViewer { get; private set; }

        #endregion

        #region NavigationPane

        /// <summary>
        /// Initializes a new instance of the NavigationPane class.
        /// </summary>
        public NavigationPane()
        {
            DefaultStyleKey = typeof(NavigationPane);
        }

        #endregion

        #region OnApplyTemplate

        /// <summary>
        /// Build the visual tree for the <see cref="NavigationPane"/> control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.ScrollViewer = this.GetTemplateChild(ScrollViewerName) as ScrollViewer;
        }

        #endregion

        #region Item Containers

        /// <summary>
        /// Determines whether the item is its own container.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>True when the item is a NavigationPaneItem.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is NavigationPaneItem;
        }

        /// <summary>
        /// Creates the container of an item.
        /// </summary>
        /// <returns>A new NavigationPaneItem.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NavigationPaneItem();
        }

        /// <summary>
        /// Prepares the container of an item and links it to this pane.
        /// </summary>
        /// <param name="element">The container.</param>
        /// <param name="item">The item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            ((NavigationPaneItem)element).ParentItemsControl = this;
            base.PrepareContainerForItemOverride(element, item);
        }

        #endregion

        #region Expand Notifications

        /// <summary>
        /// Raises the ItemExpandedChanging event.
        /// </summary>
        /// <param name="e">The event arguments; setting Cancel stops the change.</param>
        protected internal virtual void OnItemExpandedChanging(NavigationPaneCancelEventArgs e)
        {
            if (this.ItemExpandedChanging != null)
            {
                this.ItemExpandedChanging(this, e);
            }
        }

        /// <summary>
        /// Raises the ItemExpandedChanged event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected internal virtual void OnItemExpandedChanged(NavigationPaneEventArgs e)
        {
            if (this.ItemExpandedChanged != null)
            {
                this.ItemExpandedChanged(this, e);
            }
        }

        #endregion
    }
}
