using System;
using System.Windows;
using System.Windows.Controls;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a content control whose Percentage property is animated by the Reveal
    /// storyboards; the owner resizes its drop-down or its items from the value.
    /// </summary>
    public class ExpandableContentControl : ContentControl
    {
        #region Percentage

        /// <summary>
        /// Occurs when the value of the Percentage property has been changed.
        /// </summary>
        public event EventHandler PercentagePropertyChanged;

        /// <summary>
        /// Gets or sets how far the content is revealed, from 0 (hidden) to 1 (fully shown).
        /// </summary>
        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        /// <summary>
        /// Identifies the Percentage dependency property.
        /// </summary>
        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register(
            "Percentage",
            typeof(double),
            typeof(ExpandableContentControl),
            new PropertyMetadata(
                new PropertyChangedCallback(OnPercentagePropertyChanged)));

        private static void OnPercentagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExpandableContentControl control = d as ExpandableContentControl;
            control.OnPercentagePropertyChanged();
        }

        /// <summary>
        /// Raises the PercentagePropertyChanged event.
        /// </summary>
        protected virtual void OnPercentagePropertyChanged()
        {
            if (PercentagePropertyChanged != null)
                PercentagePropertyChanged(this, EventArgs.Empty);
        }

        #endregion
    }
}
