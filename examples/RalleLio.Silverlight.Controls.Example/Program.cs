using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using RalleLio.Silverlight.Controls;

namespace RalleLio.Silverlight.Controls.Example
{
    /// <summary>A record the grid is bound to.</summary>
    public class Order
    {
        public string Customer { get; set; }
        public string Product { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Plays the Silverlight host: puts the library's controls on the root visual, drives a few
    /// user actions through the stand-in host and prints what the controls show.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Assigned in Main only after all elements are on root; Click and Settle throw a
        /// NullReferenceException if they are called earlier.
        /// </summary>
        private static StandInHost host;
        private static Canvas root;

        public static void Main()
        {
            root = new Canvas();

            var pane = new OutlookPane { Width = 200, DefaultWidth = 200, Height = 400 };
            // Each section shows its first letter when collapsed, so "Mail" gives "M" as
            // CollapsedDefaultHeader.
            foreach (string name in new[] { "Mail", "Calendar", "Contacts" })
                pane.Items.Add(new OutlookPaneItem { DefaultHeader = name, CollapsedDefaultHeader = name.Substring(0, 1), DisplayHeader = name, MenuItemHeader = name, Content = new TextBlock { Text = name + " folders" } });
            Place(pane, 0, 0);

            var navigation = new NavigationPane { Width = 180 };
            navigation.Items.Add(new NavigationPaneItem("Favorites") { Content = new TextBlock { Text = "Inbox" } });
            navigation.Items.Add(new NavigationPaneItem("Archive") { Content = new TextBlock { Text = "2025" } });
            Place(navigation, 220, 0);

            var grid = new DataGrid { Width = 400, Height = 200 };
            grid.ItemsSource = new List<Order>
            {
                new Order { Customer = "Contoso", Product = "Paper", Quantity = 30 },
                new Order { Customer = "Fabrikam", Product = "Pens", Quantity = 5 },
                new Order { Customer = "Adatum", Product = "Ink", Quantity = 12 },
            };
            Place(grid, 420, 0);

            var menu = new ContextMenu();
            menu.Items.Add(new MenuItem("Copy"));
            menu.Items.Add(new MenuItem("Paste"));
            menu.PopupOpened += (s, e) => Console.WriteLine("  menu event: PopupOpened");
            menu.ItemClicked += (s, e) => Console.WriteLine("  menu event: ItemClicked " + e.Item.Text);
            menu.PopupClosed += (s, e) => Console.WriteLine("  menu event: PopupClosed");
            root.Children.Add(menu);

            // The host is created only after root holds every element, and Settle runs once before
            // the first click.
            host = new StandInHost(root, 900, 600);
            Settle();

            Console.WriteLine("Outlook pane: click the Calendar section");
            // ElementAt(1) is Calendar, the second section added above.
            Click(pane.Items.OfType<OutlookPaneItem>().ElementAt(1));
            Console.WriteLine("  selected section: " + ((OutlookPaneItem)pane.SelectedItem).DisplayHeader);

            Console.WriteLine("DataGrid: rows as bound");
            PrintRows(grid);
            Console.WriteLine("DataGrid: click the Quantity column header (sort ascending)");
            // First throws if no column has the text "Quantity".
            HierarchyItem quantity = grid.ColumnsHierarchy.Items.First(c => c.Text == "Quantity");
            // The point lies 10 right of and 5 below the header's GridCoordinates in the grid's
            // own space, and is then moved into root space. This overload settles after the click,
            // so the sorted rows are in place when PrintRows runs.
            Click(grid, quantity.GridCoordinates.X + 10, quantity.GridCoordinates.Y + 5);
            PrintRows(grid);

            Console.WriteLine("Context menu: open at (300, 300) and click Paste");
            menu.Open(new Point(300, 300));
            host.Update();
            // Index 1 is Paste, the second item added. ContainerFromIndex gives null for a missing
            // index, so Click would then throw.
            Click((FrameworkElement)menu.ItemContainerGenerator.ContainerFromIndex(1));

            Console.WriteLine("Navigation pane: click the Favorites header");
            var favorites = (NavigationPaneItem)navigation.Items[0];
            Click(favorites);
            // Unlike the other overload, Click(FrameworkElement) does not settle, so the host
            // clock is moved here by hand before IsExpanded is read.
            host.Advance(TimeSpan.FromSeconds(1));
            Console.WriteLine("  Favorites expanded: " + favorites.IsExpanded);
        }

        private static void Place(UIElement element, double left, double top)
        {
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
            root.Children.Add(element);
        }

        /// <summary>Lets the grid's deferred render (a 100 ms timer) and the 400 ms double-click window pass.</summary>
        private static void Settle()
        {
            // Advance moves only the host's clock. The Sleep that follows lets real time pass as
            // well, so anything timed by the wall clock also elapses.
            host.Advance(TimeSpan.FromMilliseconds(150));
            System.Threading.Thread.Sleep(450);
        }

        private static void Click(FrameworkElement element)
        {
            // The click lands at most 20 right of and 10 below the element's top-left corner, and
            // at the centre of a smaller element. A 180 by 30 header gives (20, 10); a 30 by 12
            // element gives (15, 6).
            Point p = element.TransformToVisual(null).Transform(new Point(Math.Min(20, element.ActualWidth / 2), Math.Min(10, element.ActualHeight / 2)));
            host.Click(p.X, p.Y);
        }

        private static void Click(UIElement element, double x, double y)
        {
            Point p = element.TransformToVisual(null).Transform(new Point(x, y));
            host.Click(p.X, p.Y);
            Settle();
        }

        /// <summary>Prints the grid's rows top to bottom with their cell values.</summary>
        private static void PrintRows(DataGrid grid)
        {
            // Rows are ordered by their Y position, so after a sort they print in the order shown
            // rather than the bound order. Take(3) covers the three orders, and each row prints as
            // Column=value pairs joined by " | ".
            foreach (HierarchyItem row in grid.RowsHierarchy.Items.OrderBy(r => r.Y).Take(3))
                Console.WriteLine("  " + string.Join(" | ", grid.ColumnsHierarchy.Items.Select(c => c.Text + "=" + grid.CellsArea.GetCellValue(row, c))));
        }
    }
}
