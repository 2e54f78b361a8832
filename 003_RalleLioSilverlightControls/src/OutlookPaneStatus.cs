/*
 * An items control that picks up an "Overflow" toggle button from its template and holds a link to
 * its owning outlook pane, settable only within this assembly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RalleLio.Silverlight.Controls
{
    public class OutlookPaneStatus : ItemsControl
    {
        private ToggleButton overflowButton;
		private OutlookPane outlookPane;

        public ToggleButton OverflowButton
        {
            // Null until the template is applied, or if the template has no such part.
            get { return this.overflowButton; }
        }
			public OutlookPaneStatus()
            {
                // Selects the default style keyed by this type.
                this.DefaultStyleKey = typeof(OutlookPaneStatus);
            }
	public OutlookPane OutlookPane
        {
            get {
                return this.outlookPane;
            }
            internal set 
            {
                this.outlookPane = value; 
            }
        }
	/// <summary>
        /// Builds the visual tree of the outlook pane status.
        /// </summary>
            public override void OnApplyTemplate()
             {
                 base.OnApplyTemplate();
                 this.overflowButton = this.GetTemplateChild("Overflow") as ToggleButton;
			 }
    }
}
