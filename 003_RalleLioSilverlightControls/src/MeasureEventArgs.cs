using System;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Defines a class notifications for a measure done over a layout.
    /// </summary>
    public class MeasureEventArgs : EventArgs
    {
        /// <summary>
        /// The new size for the element.
        /// </summary>
        public Size ElementSize
        {
            // The setter is public, so a handler can replace the size after construction; only
            // Element stays fixed at construction.
            get;
            set;
        }

        /// <summary>
        /// The element for whose measure requested.
        /// </summary>
        public UIElement Element
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Constructor, creates a new instance of the MeasureEventArgs.
        /// </summary>
        public MeasureEventArgs( Size elementSize, UIElement element)
        {
            // No null check is made here, so Element is null whenever the caller passes null.
            this.ElementSize = elementSize;
            this.Element = element;
        }
    }
}
