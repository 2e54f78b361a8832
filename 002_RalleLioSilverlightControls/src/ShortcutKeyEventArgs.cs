using System;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// These events are used when the ShortcutKey event is reised.
    /// </summary>
    public class ShortcutKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ShortcutKeyEventArgs instance.
        /// </summary>
        /// <param name="sender">The item whose shortcut has been pressed.</param>
        public ShortcutKeyEventArgs(MenuItem sender)
        {
            // Item has a public setter, so a handler can replace the item after construction, and
            // later handlers see the replacement.
            this.Item = sender;
        }
        /// <summary>
        /// Gets the menu item whose shortcut has been pressed.
        /// </summary>
        public MenuItem Item { get; set; }
    }
    /// <summary>
    /// Represents the method that will handle events raised by the Menu control.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="args">A System.EventArgs that contains the event data.</param>
    public delegate void ShortcutKeyEventHandler(object sender, ShortcutKeyEventArgs args);
}
