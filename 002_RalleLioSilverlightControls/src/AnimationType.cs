namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Specifies how a drop-down or an expanding item is animated when it opens and closes.
    /// </summary>
    public enum AnimationType
    {
        /// <summary>
        /// The popup is shown and hidden at once, without animation.
        /// </summary>
        None = 0,

        /// <summary>
        /// The popup fades in and out by animating its opacity.
        /// </summary>
        Fade = 1,

        /// <summary>
        /// The popup grows and shrinks by animating the size of its content.
        /// </summary>
        Reveal = 2,

        /// <summary>
        /// The item's content grows and shrinks by interpolating its height.
        /// </summary>
        HeightInterpolation = 3,

        /// <summary>
        /// The item's content fades in and out by animating its opacity.
        /// </summary>
        Opacity = 4
    }
}
