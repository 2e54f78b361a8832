using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using RalleLio.Silverlight.Utilities;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Specifies the action type.
    /// </summary>
	public enum TreeViewAction
	{
        /// <summary>
        /// No action specified.
        /// </summary>
		None,
        /// <summary>
        /// Node expanded action
        /// </summary>
		Expanded,
        /// <summary>
        /// Node collapsed action
        /// </summary>
		Collapsed,
        /// <summary>
        /// Edit action 
        /// </summary>
		Edit
	}

}
