using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalleLio.Silverlight.Utilities
{
    /// <summary>
    /// The licence check of the controls. No licence key exists, so every control is found
    /// unlicensed; this is said once per control type and never stops the caller.
    /// </summary>
    public static class Licensing
    {
        /// <summary>
        /// The control types that have already been reported as unlicensed.
        /// </summary>
        private static readonly List<Type> reportedTypes = new List<Type>();

        /// <summary>
        /// Checks the licence of the given control. The first check of a control type shows a
        /// message that the control is not licensed; later checks of that type stay silent.
        /// </summary>
        /// <param name="control">The control whose licence is checked.</param>
        public static void LICheck(Control control)
        {
            Type type = control.GetType();
            if (reportedTypes.Contains(type))
            {
                return;
            }
            reportedTypes.Add(type);
            MessageBox.Show(type.Name + " is not licensed. No licence key was found.");
        }
    }
}
