using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a menu bar whose items are <see cref="T:RalleLio.Silverlight.Controls.MenuItem" />s
    /// with drop-downs; it is also the base of the <see cref="T:RalleLio.Silverlight.Controls.ContextMenu" />.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle",
            StyleTargetType = typeof(MenuItem))]
    public class Menu : ItemsControl
    {
        #region Public Members

        /// <summary>
        /// Occurs before a popup of an item opens; a handler can cancel the opening.
        /// </summary>
        [Category("Action")]
        public event MenuCancelEventHandler PopupOpening;

        /// <summary>
        /// Occurs after a popup of an item has been opened.
        /// </summary>
        [Category("Action")]
        public event MenuEventHandler PopupOpened;

        /// <summary>
        /// Occurs before a popup of an item closes; a handler can cancel the closing.
        /// </summary>
        [Category("Action")]
        public event MenuCancelEventHandler PopupClosing;

        /// <summary>
        /// Occurs after a popup of an item has been closed.
        /// </summary>
        [Category("Action")]
        public event MenuEventHandler PopupClosed;

        /// <summary>
        /// Occurs when an item of the menu has been clicked.
        /// </summary>
        [Category("Action")]
        public event MenuEventHandler ItemClicked;

        /// <summary>
        /// Occurs when a popup is about to be placed; a handler that sets Handled and Location
        /// decides the place.
        /// </summary>
        [Category("Action")]
        public event EventHandler<PopupOffsetEventArgs> PopupLocationChanging;

        /// <summary>
        /// Gets or sets the direction in which the drop-downs of the top-level items open:
        /// Vertical sets the items in a row and opens the drop-downs below them, Horizontal sets
        /// the items in a column and opens the drop-downs to the right of them.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the direction in which the drop-downs of the top-level items open.")]
        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                // The items panel stacks the top-level items across the direction the drop-downs
                // open in.
                Orientation panelOrientation = value == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
                ItemsPanel = (ItemsPanelTemplate)XamlReader.Load(
                    "<ItemsPanelTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
                    "<StackPanel Orientation=\"" + panelOrientation + "\" /></ItemsPanelTemplate>");
            }
        }

        /// <summary>
        /// Gets or sets how the drop-downs are animated when they open and close.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets how the drop-downs are animated when they open and close.")]
        public AnimationType AnimationType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether a top-level drop-down opens on a click only; once one is opened
        /// by a click, hovering the other items opens theirs.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets whether a top-level drop-down opens on a click only.")]
        public bool EnableClickToOpen
        {
            get;
            set;
        }

        #endregion

        private Orientation orientation;

        // Set while a drop-down opened by a click is open, so hovering follows.
        internal bool isClickedToOpen;

        // The one item of the menu that is shown hovered.
        internal MenuItem trackingItem;

        public Menu()
        {
            this.DefaultStyleKey = typeof(Menu);
            this.IsTabStop = true;
        }

        #region Overriden Methods

        // Items that are not MenuItems get a new MenuItem container; MenuItems are used as they
        // are.
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MenuItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem;
        }

        // Links the container to this menu, which IsRootItem, Menu and RootItem depend on. A data
        // item becomes the header of its container; the item "-" stands for a separator.
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            MenuItem menuItem = element as MenuItem;
            if (menuItem != null)
            {
                menuItem.ParentItemsControl = this;
                if (object.Equals(item, "-"))
                {
                    menuItem.IsSeparator = true;
                }
                else if (menuItem != item)
                {
                    menuItem.Header = item;
                    if (ItemTemplate != null)
                        menuItem.HeaderTemplate = ItemTemplate;
                }
            }
            base.PrepareContainerForItemOverride(element, item);
        }

        // Breaking the link makes a removed container report no parent, Menu or RootItem.
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            MenuItem menuItem = element as MenuItem;
            if (menuItem != null)
            {
                menuItem.ParentItemsControl = null;
            }
            base.ClearContainerForItemOverride(element, item);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Closes every open drop-down of the menu except those of the owner and its parent items.
        /// </summary>
        /// <param name="owner">The item whose path stays open.</param>
        /// <param name="menu">The menu whose items are closed.</param>
        internal void CloseAllItemsExcludingOwnerPath(MenuItem owner, Menu menu)
        {
            CloseItemsExcludingOwnerPath(owner, menu);
        }

        private static void CloseItemsExcludingOwnerPath(MenuItem owner, ItemsControl parent)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                MenuItem item = parent.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;
                if (item == null)
                    continue;
                if (!owner.IsParentItem(item) && item.Popup != null && item.Popup.IsOpen)
                    item.ClosePopup(true);
                CloseItemsExcludingOwnerPath(owner, item);
            }
        }

        #endregion

        #region Event Raisers

        /// <summary>
        /// Raises the PopupOpening event.
        /// </summary>
        /// <param name="args">The event data; a handler sets Cancel to stop the opening.</param>
        protected internal virtual void OnPopupOpening(MenuCancelEventArgs args)
        {
            if (PopupOpening != null)
                PopupOpening(this, args);
        }

        /// <summary>
        /// Raises the PopupOpened event.
        /// </summary>
        /// <param name="args">The event data.</param>
        protected internal virtual void OnPopupOpened(MenuEventArgs args)
        {
            if (PopupOpened != null)
                PopupOpened(this, args);
        }

        /// <summary>
        /// Raises the PopupClosing event.
        /// </summary>
        /// <param name="args">The event data; a handler sets Cancel to stop the closing.</param>
        protected internal virtual void OnPopupClosing(MenuCancelEventArgs args)
        {
            if (PopupClosing != null)
                PopupClosing(this, args);
        }

        /// <summary>
        /// Raises the PopupClosed event.
        /// </summary>
        /// <param name="args">The event data.</param>
        protected internal virtual void OnPopupClosed(MenuEventArgs args)
        {
            if (PopupClosed != null)
                PopupClosed(this, args);
        }

        /// <summary>
        /// Raises the ItemClicked event.
        /// </summary>
        /// <param name="args">The event data.</param>
        protected internal virtual void OnItemClicked(MenuEventArgs args)
        {
            if (ItemClicked != null)
                ItemClicked(this, args);
        }

        /// <summary>
        /// Raises the PopupLocationChanging event.
        /// </summary>
        /// <param name="args">The event data; a handler sets Handled and Location to place the popup.</param>
        protected internal virtual void OnPopupLocationChanging(PopupOffsetEventArgs args)
        {
            if (PopupLocationChanging != null)
                PopupLocationChanging(this, args);
        }

        #endregion
    }
}
