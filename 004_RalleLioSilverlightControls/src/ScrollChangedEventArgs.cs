namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Provides information about the parameters of scroll operation.
    /// </summary>
    public class ScrollChangedEventArgs
    {
        /// <summary>
        /// Gets or sets the horizontal offset, specified in device-independent pixels.
        /// </summary>
        public double HorizontalOffset { get; set; }
        /// <summary>
        /// Gets or sets the vertical offset, specified in device-independent pixels.
        /// </summary>
        public double VerticalOffset { get; set; }
        /// <summary>
        /// Gets or sets the amount of horizonal offset change, specified in
        /// device-independent pixels.
        /// </summary>
        public double HorizontalChange { get; set; }
        /// <summary>
        /// Gets or sets the amount of vertical offset change, specified in
        /// device-independent pixels.
        /// </summary>
        public double VerticalChange { get; set; }
    }
}
