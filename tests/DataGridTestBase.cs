using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace RalleLio.Silverlight.Controls.Tests
{
    /// <summary>
    /// What the DataGrid tests share: the host with its root, the grid, and the helpers that let
    /// the grid render and tell its clicks apart.
    /// </summary>
    public abstract class DataGridTestBase
    {
        protected readonly Canvas root = new Canvas();
        protected readonly List<string> events = new List<string>();
        protected StandInHost host;
        protected DataGrid grid;

        // Lets the put-off render run on the host's clock.
        protected void Render()
        {
            this.host.Advance(TimeSpan.FromMilliseconds(150));
        }

        // Clicks and double clicks are told apart on real time (400 ms windows).
        protected static void Pause()
        {
            Thread.Sleep(450);
        }

        protected static IEnumerable<DependencyObject> Descendants(DependencyObject d)
        {
            yield return d;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                foreach (DependencyObject c in Descendants(VisualTreeHelper.GetChild(d, i)))
                {
                    yield return c;
                }
            }
        }
    }
}
