using System;
using System.Windows;


namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the method that will handle events raised by the Menu control.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="args">A System.EventArgs that contains the event data.</param>
    public delegate void ShortcutKeyEventHandler(object sender, ShortcutKeyEventArgs args);
}
