/*
 * A context menu built on Menu that shows its items in a template popup at a requested point,
 * nudges the popup so it fits, and closes on Escape, a left click on the application's root
 * visual, focus loss or an item click. Open raises a cancellable opening event, opens the popup,
 * computes its offsets and then hooks the root visual's mouse and key events before raising the
 * opened event. Close raises a cancellable closing event, hides the popup and raises the closed
 * event. Nothing opens until OnApplyTemplate has found the popup part.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RalleLio.Silverlight.Controls
{
    public class ContextMenu : Menu
    {
        /// <summary>
        /// Null until the template is applied, or when the template has no Popup part; Open then
        /// returns early and IsOpened reports false.
        /// </summary>
        public Popup Popup { get; set; }
        private const string PopupName = "Popup";

        public ContextMenu()
        {
            DefaultStyleKey = typeof(ContextMenu);
            Orientation = Orientation.Horizontal;
        }

        #region Override Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The "as" cast leaves Popup null when the part is missing or is not a Popup.
            Popup = GetTemplateChild(PopupName) as Popup;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // Goes through Close, so closing handlers can still cancel it.
            Close();
        }

        /// <summary>
        /// Hooked onto the root visual by Open, so a left click anywhere in the application closes
        /// the menu.
        /// </summary>
        void RootVisual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            // Escape closes first; base handling still runs for every key.
            base.OnKeyDown(e);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// With the flag set, bounds come from the root visual, using p1, this control's origin in
        /// root coordinates. Example: p1.Y 100, location.Y 400, child height 200, root height 600
        /// gives 700 &gt; 600, so VerticalOffset is 300.
        /// </summary>
        public void Open(Point location, bool useApplicationBoundariesAsRestriction)
        {
            MenuCancelEventArgs args = new MenuCancelEventArgs(null);
            // Opening handlers can set Cancel to stop before anything is shown or hooked.
            OnPopupOpening(args);
            if (args.Cancel)
                return;

            // Without a popup, no root handlers are attached and no opened event is raised.
            if (Popup == null)
                return;

            Popup.IsOpen = true;
            // to fix tha issue with first load...
            Popup.Child.Opacity = 1;
            FrameworkElement parentElement = this.Parent as FrameworkElement;
            // Offsets are only recomputed when the parent is a FrameworkElement; otherwise the
            // popup keeps its previous offsets.
            if (parentElement != null)
            {
                try
                {
                    var visual = Application.Current.RootVisual as UIElement;
                    var p1 = this.TransformToVisual(visual).Transform(new Point(0, 0));
                    // The popup is already open, so this layout pass gives the child a DesiredSize
                    // for the fit checks below.
                    this.UpdateLayout();
                    if (useApplicationBoundariesAsRestriction && (p1.Y + location.Y + Popup.Child.DesiredSize.Height > visual.RenderSize.Height))
                    {
                        // Shifts the popup up from the requested location by the overflow, so its
                        // bottom edge meets the root visual's bottom.
                        var range = (p1.Y + location.Y + Popup.Child.DesiredSize.Height) - visual.RenderSize.Height;
                        Popup.VerticalOffset = location.Y - range;
                    }
                    else
                        Popup.VerticalOffset = location.Y;
                    if (useApplicationBoundariesAsRestriction && (p1.X + location.X + Popup.Child.DesiredSize.Width > visual.RenderSize.Width))
                    {
                        var range = (p1.X + Popup.Child.DesiredSize.Width) - visual.RenderSize.Width;
                        // On horizontal overflow the popup is right-aligned with the parent
                        // instead of placed at location.X.
                        Popup.HorizontalOffset = parentElement.ActualWidth - Popup.Child.DesiredSize.Width;
                    }
                    else
                        Popup.HorizontalOffset = location.X;
                }
                catch (Exception e)
                {
                }
            }

            // Removing before adding keeps one subscription however often Open is called.
            Application.Current.RootVisual.MouseLeftButtonDown -= RootVisual_MouseLeftButtonDown;
            Application.Current.RootVisual.MouseLeftButtonDown += RootVisual_MouseLeftButtonDown;

            Application.Current.RootVisual.KeyDown -= RootVisual_KeyDown;
            Application.Current.RootVisual.KeyDown += RootVisual_KeyDown;
            // Raised even when positioning was skipped or threw.
            OnPopupOpened(new MenuEventArgs(null));
        }
        /// <summary>
        /// Same flow as the other overload, but location is checked against the parent's
        /// ActualHeight and ActualWidth. Example: parent width 300, child width 120, location.X 250
        /// gives 370 &gt; 300, so HorizontalOffset becomes 180.
        /// </summary>
        public void Open(Point location)
        {
            MenuCancelEventArgs args = new MenuCancelEventArgs(null);
            OnPopupOpening(args);
            if (args.Cancel)
                return;

            if (Popup == null)
                return;

            Popup.IsOpen = true;
            // to fix tha issue with first load...
            Popup.Child.Opacity = 1;
            FrameworkElement parentElement = this.Parent as FrameworkElement;
            if (parentElement != null)
            {
                try
                {
                    Point p = location;
                    this.UpdateLayout();
                    if (p.Y + Popup.Child.DesiredSize.Height > parentElement.ActualHeight)
                    {
                        var range = (p.Y + Popup.Child.DesiredSize.Height) - parentElement.ActualHeight;
                        Popup.VerticalOffset = p.Y - range;
                    }
                    else
                        Popup.VerticalOffset = location.Y;
                    if (p.X + Popup.Child.DesiredSize.Width > parentElement.ActualWidth)
                    {
                        var diffrence = (p.X + Popup.Child.DesiredSize.Width) - parentElement.ActualWidth;
                        Popup.HorizontalOffset = parentElement.ActualWidth - Popup.Child.DesiredSize.Width;
                    }
                    else
                        Popup.HorizontalOffset = location.X;
                }
                catch (Exception e)
                {
                }
            }

            Application.Current.RootVisual.MouseLeftButtonDown -= RootVisual_MouseLeftButtonDown;
            Application.Current.RootVisual.MouseLeftButtonDown += RootVisual_MouseLeftButtonDown;

            Application.Current.RootVisual.KeyDown -= RootVisual_KeyDown;
            Application.Current.RootVisual.KeyDown += RootVisual_KeyDown;
            OnPopupOpened(new MenuEventArgs(null));
        }
        #endregion



        /// <summary>
        /// Catches Escape at the root, so it works even when focus is elsewhere in the application.
        /// </summary>
        private void RootVisual_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Each item's container, also the MenuItem generated for a data item, gets the
            // handler; handlers are re-attached after each change so each item holds one.
            for (int i = 0; i < this.Items.Count; i++)
            {
                // Every container must be a MenuItem; the cast throws otherwise.
                MenuItem item = (MenuItem)this.ItemContainerGenerator.ContainerFromIndex(i);
                item.Click -= item_Click;
                item.Click += item_Click;
            }
        }

        public bool IsOpened
        {
            get
            {
                // False when there is no popup yet.
                return Popup != null ? Popup.IsOpen : false;
            }
        }
        void item_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The single close path for focus loss, root clicks, Escape and item clicks. A closing
        /// handler that sets Cancel keeps the menu open. The closed event is raised even when Popup
        /// is null.
        /// </summary>
        public void Close()
        {
            MenuCancelEventArgs args = new MenuCancelEventArgs(null);
            OnPopupClosing(args);
            if (args.Cancel)
                return;

            if (Popup != null)
            {
                Popup.IsOpen = false;
            }

            OnPopupClosed(new MenuEventArgs(null));
        }
    }
}
