using System;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// These events are used when a MenuItem event is reised.
    /// </summary>
    public class MenuEventArgs : EventArgs
    {
        /// <summary>
        /// The item is stored as passed, and no null check is made, so handlers should allow for a
        /// null Item.
        /// </summary>
        private MenuItem item;
        public MenuEventArgs(MenuItem item)
        {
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
    /// Represents the method that will handle events raised by the Menu control.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="args">A System.EventArgs that contains the event data.</param>
    public delegate void MenuEventHandler(object sender, MenuEventArgs args);
}
