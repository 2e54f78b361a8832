using System;
using System.Windows;
using System.Windows.Controls;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents an editor of a date and time value.
    /// </summary>
    public class DateTimeEditor : Control
    {
        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime), typeof(DateTimeEditor), null);

        /// <summary>
        /// Constructs new instance of the <see cref="DateTimeEditor"/> class
        /// </summary>
        public DateTimeEditor()
        {
            this.DefaultStyleKey = typeof(DateTimeEditor);
        }

        /// <summary>
        /// Gets/Sets the edited date and time
        /// </summary>
        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
