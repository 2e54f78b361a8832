// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// The application, its host settings, the message box and the layout manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace System.Windows
{
    public class Application
    {
        private UIElement rootVisual;
        private readonly ResourceDictionary resources = new ResourceDictionary();

        public Application()
        {
            Current = this;
            this.Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get { return this.resources; } }

        public SilverlightHost Host { get; private set; }

        public UIElement RootVisual
        {
            get { return this.rootVisual; }
            set
            {
                if (this.rootVisual != null) this.rootVisual.VisualParent = null;
                this.rootVisual = value;
                LayoutManager.Invalidate();
            }
        }

        /// <summary>Loads the XAML page embedded under the uri into the component itself.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlReader.LoadComponent(component, resourceLocator);
        }
    }

    public static class MessageBox
    {
        /// <summary>Writes the message to standard error (there is no window to show it in).</summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.Error.WriteLine(messageBoxText);
            // The result is always OK and the call returns at once, since nothing waits for a
            // user. Silverlight instead shows a modal dialog and returns when the user closes it.
            return MessageBoxResult.OK;
        }
    }

    /// <summary>Applies templates, raises Loaded and SizeChanged, and measures and arranges the live tree.</summary>
    internal static class LayoutManager
    {
        internal static readonly List<Popup> OpenPopups = new List<Popup>();
        internal static readonly List<Tuple<UIElement, Size>> SizeChangedQueue = new List<Tuple<UIElement, Size>>();
        private static bool dirty;
        private static bool running;

        /// <summary>Counts the layout passes; within one pass an element measured again with the same room keeps its size.</summary>
        internal static int Pass { get; private set; }

        /// <summary>Whether the layout pass is measuring now (only then are sizes kept).</summary>
        internal static bool Measuring { get; private set; }

        internal static void Invalidate() { dirty = true; }

        internal static void UpdateLayout()
        {
            if (running || Application.Current == null || Application.Current.RootVisual == null) return;
            running = true;
            try
            {
                for (int pass = 0; pass < 20; pass++)
                {
                    dirty = false;
                    var loaded = new List<FrameworkElement>();
                    UIElement root = Application.Current.RootVisual;
                    root.Load(loaded);
                    foreach (Popup popup in OpenPopups.ToList()) if (popup.Child != null && popup.Child.IsLive()) popup.Child.Load(loaded);
                    Size size = Application.Current.Host.Content.Size;
                    Pass++;
                    Measuring = true;
                    root.Measure(size);
                    Measuring = false;
                    root.Arrange(new Rect(0, 0, size.Width, size.Height));
                    foreach (Popup popup in OpenPopups.ToList())
                    {
                        if (popup.Child == null || !popup.Child.IsLive()) continue;
                        Measuring = true;
                        popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        Measuring = false;
                        popup.Child.Arrange(new Rect(0, 0, popup.Child.DesiredSize.Width, popup.Child.DesiredSize.Height));
                    }
                    foreach (FrameworkElement element in loaded) element.RaiseLoaded();
                    var changed = SizeChangedQueue.ToList();
                    SizeChangedQueue.Clear();
                    foreach (var c in changed) c.Item1.RaiseSizeChanged(c.Item2);
                    if (!dirty && loaded.Count == 0 && changed.Count == 0) break;
                }
            }
            finally
            {
                running = false;
                Measuring = false;
            }
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        internal SilverlightHost()
        {
            this.Settings = new Settings();
            this.Content = new Content();
        }

        public Settings Settings { get; private set; }
        public Content Content { get; private set; }
    }

    public class Settings
    {
        public bool Windowless { get; internal set; }
    }

    public class Content
    {
        internal Size Size { get; set; }
        public double ActualWidth { get { return this.Size.Width; } }
        public double ActualHeight { get { return this.Size.Height; } }
    }
}
