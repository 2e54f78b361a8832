using System;
using System.Windows;
using System.Windows.Controls;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a window shown over the grid, such as the filter dialog. It stays hidden until
    /// it is shown.
    /// </summary>
    public class Window : ContentControl
    {
        /// <summary>
        /// Constructs new instance of the <see cref="Window"/> class
        /// </summary>
        public Window()
        {
            this.DefaultStyleKey = typeof(Window);
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Occurs when the window is closed
        /// </summary>
        public event EventHandler Close;

        /// <summary>
        /// Shows the window
        /// </summary>
        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the window and raises the <see cref="Close"/> event
        /// </summary>
        public void Hide()
        {
            this.Visibility = Visibility.Collapsed;
            this.OnClose(EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="Close"/> event
        /// </summary>
        /// <param name="args">The event arguments</param>
        protected virtual void OnClose(EventArgs args)
        {
            if (Close != null)
                Close(this, args);
        }
    }
}
