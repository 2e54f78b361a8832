using System;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// These events are used when the PopupOffsetChanging event is reised.
    /// </summary>
    public class PopupOffsetEventArgs: EventArgs
    {
        /// <summary>
        /// Gets or sets the location of the item.
        /// </summary>
        public Point Location { get; set; }
        /// <summary>
        /// Gets or sets the if the event is handled.
        /// </summary>
        public bool Handled { get; set; }
        /// <summary>
        /// Initializes new instance of the PopupOffsetEventArgs class.
        /// </summary>
        /// <param name="location">The location of the underline item.</param>
        public PopupOffsetEventArgs(Point location)
        {
            // Location starts as the proposed offset; a handler may overwrite it, and Handled
            // stays false unless a handler sets it.
            this.Location = location;
        }

    }
}
