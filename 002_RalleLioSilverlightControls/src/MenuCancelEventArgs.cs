using System.ComponentModel;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// These events are used when a MenuItem event that can be cancelled is reised.
    /// </summary>
    public class MenuCancelEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Cancel comes from CancelEventArgs and starts false; the raiser reads it after handlers
        /// run to decide whether the item action proceeds.
        /// </summary>
        private MenuItem item;
        /// <summary>
        /// Initiliazes the MenuCancelEventArgs instance.
        /// </summary>
        /// <param name="item">The item for which the event is raised.</param>
        public MenuCancelEventArgs(MenuItem item)
        {
            // The item is kept as given, even when null.
            this.item = item;
        }
        /// <summary>
        /// Gets the item for which the event has been raised.
        /// </summary>
        public MenuItem Item
        {
            get
            {
                return this.item;
            }
        }
    }
    /// <summary>
    /// Represents the method that will handle cancelable events raised by the Menu control.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="args">A System.EventArgs that contains the event data.</param>
    public delegate void MenuCancelEventHandler(object sender, MenuCancelEventArgs args);
}
