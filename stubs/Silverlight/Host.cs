// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// The ONE host class: it plays the browser and the plug-in for tests, tries and the example.
using System;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows.Interop
{
    /// <summary>Starts the application with a root visual, delivers the user's mouse and keys, sets the page and moves time.</summary>
    public class StandInHost
    {
        /// <summary>Starts a new application whose root visual has the given size; the page's HTML bridge is off.</summary>
        public StandInHost(UIElement rootVisual, double width, double height)
        {
            Dispatcher.Reset();
            InputManager.Reset();
            HtmlPage.Reset();
            LayoutManager.OpenPopups.Clear();
            LayoutManager.SizeChangedQueue.Clear();
            this.Application = new Application();
            this.Application.Host.Content.Size = new Size(width, height);
            this.Application.RootVisual = rootVisual;
            this.Update();
        }

        public Application Application { get; private set; }

        /// <summary>Turns the page's HTML bridge on or off, and sets the browser's user agent and the windowless setting.</summary>
        public void SetPage(bool htmlEnabled, string userAgent, bool windowless)
        {
            HtmlPage.IsEnabled = htmlEnabled;
            HtmlPage.BrowserInformation.UserAgent = userAgent;
            this.Application.Host.Settings.Windowless = windowless;
        }

        /// <summary>Runs queued dispatcher work and lays out the tree, as the plug-in does between events.</summary>
        public void Update()
        {
            Dispatcher.Current.RunQueued();
            LayoutManager.UpdateLayout();
            Dispatcher.Current.RunQueued();
            LayoutManager.UpdateLayout();
        }

        public void MouseMove(double x, double y) { InputManager.MouseMove(new Point(x, y)); this.Update(); }

        public void MouseDown(double x, double y, int clickCount = 1) { this.MouseMove(x, y); InputManager.MouseDown(new Point(x, y), clickCount); this.Update(); }

        public void MouseUp(double x, double y) { InputManager.MouseMove(new Point(x, y)); InputManager.MouseUp(new Point(x, y)); this.Update(); }

        /// <summary>A left click: the mouse moves to the point, goes down and comes up.</summary>
        public void Click(double x, double y, ModifierKeys modifiers = ModifierKeys.None)
        {
            Keyboard.Modifiers = modifiers;
            this.MouseDown(x, y);
            this.MouseUp(x, y);
            Keyboard.Modifiers = ModifierKeys.None;
        }

        /// <summary>Two clicks in a row; the second press carries a click count of 2.</summary>
        public void DoubleClick(double x, double y)
        {
            this.Click(x, y);
            this.MouseDown(x, y, 2);
            this.MouseUp(x, y);
        }

        /// <summary>Presses the left button at one point, moves to another in steps and releases there.</summary>
        public void Drag(double fromX, double fromY, double toX, double toY, int steps = 4)
        {
            this.MouseDown(fromX, fromY);
            for (int i = 1; i <= steps; i++) this.MouseMove(fromX + (toX - fromX) * i / steps, fromY + (toY - fromY) * i / steps);
            this.MouseUp(toX, toY);
        }

        public void MouseWheel(double x, double y, int delta) { InputManager.MouseWheel(new Point(x, y), delta); this.Update(); }

        /// <summary>A right click: the page's document gets oncontextmenu (only where the HTML bridge is on).</summary>
        public bool RightClick(double x, double y)
        {
            this.MouseMove(x, y);
            if (!HtmlPage.IsEnabled) return false;
            bool prevented = HtmlPage.Document.Raise("oncontextmenu", new HtmlEventArgs { OffsetX = (int)x, OffsetY = (int)y });
            this.Update();
            return prevented;
        }

        /// <summary>A key press (down and up) to the focused element, with modifiers held.</summary>
        public void KeyPress(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            InputManager.Key(key, modifiers, true);
            this.Update();
            InputManager.Key(key, modifiers, false);
            Keyboard.Modifiers = ModifierKeys.None;
            this.Update();
        }

        /// <summary>Moves the virtual clock: due timers tick, queued work runs and storyboards advance.</summary>
        public void Advance(TimeSpan time) { Dispatcher.Advance(time); this.Update(); }

        /// <summary>The focused control, if any.</summary>
        public object FocusedElement { get { return InputManager.Focused; } }
    }
}
