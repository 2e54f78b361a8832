using System;
using System.Windows;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Defines a class notifications for a Arrange done over a layout.
    /// </summary>
    public class LayoutEventArgs : EventArgs
    {
        /// <summary>
        /// The new arrange rectangle.
        /// </summary>
        public Rect ArrangeRectange
        {
            // The setter is public, so a handler can replace the rectangle after construction; the
            // Element setter is private and fixed at construction.
            get;
            set;
        }

        /// <summary>
        /// The element for whose arrange requested.
        /// </summary>
        public UIElement Element
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor, creates a new instance of the LayoutEventArgs.
        /// </summary>
        public LayoutEventArgs(Rect arrangeRectangle, UIElement element)
        {
            // No null check is made here, so Element is null whenever the caller passes null.
            this.ArrangeRectange = arrangeRectangle;
            this.Element = element;
        }
    }
}
