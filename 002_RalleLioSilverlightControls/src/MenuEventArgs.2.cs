using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;



namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the method that will handle events raised by the Menu control.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="args">A System.EventArgs that contains the event data.</param>
    public delegate void MenuEventHandler(object sender, MenuEventArgs args);
}
