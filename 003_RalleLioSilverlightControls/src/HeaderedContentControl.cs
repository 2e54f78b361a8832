using System.Windows;
using System.Windows.Controls;

namespace RalleLio.Silverlight.Utilities
{
    /// <summary>
    /// A content control that also shows a header, the base of the pane items and the pane header.
    /// </summary>
    public class HeaderedContentControl : ContentControl
    {
        #region Header
        /// <summary>
        /// Identifies the Header dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(HeaderedContentControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the content of the header.
        /// </summary>
        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }
        #endregion Header

        #region HeaderTemplate
        /// <summary>
        /// Identifies the HeaderTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedContentControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the template used to display the header.
        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)this.GetValue(HeaderTemplateProperty); }
            set { this.SetValue(HeaderTemplateProperty, value); }
        }
        #endregion HeaderTemplate
    }
}
