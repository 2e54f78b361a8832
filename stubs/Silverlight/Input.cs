// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Mouse and keyboard event data, keys, cursors, and the input manager that routes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position { get; set; }
        public bool Handled { get; set; }

        /// <summary>The mouse position relative to an element (null: the root visual).</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return this.Position;
            Point origin = relativeTo.AbsolutePosition();
            return new Point(this.Position.X - origin.X, this.Position.Y - origin.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public int ClickCount { get; internal set; }
    }

    public class MouseWheelEventArgs : MouseEventArgs
    {
        public int Delta { get; internal set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// This enum has no number-pad keys, unlike Silverlight's Key, which also has NumPad0 to
    /// NumPad9 and the number-pad operator keys, so Unknown also takes a lower number here.
    /// </summary>
    public enum Key
    {
        None, Back, Tab, Enter, Shift, Ctrl, Alt, CapsLock, Escape, Space, PageUp, PageDown, End, Home,
        Left, Up, Right, Down, Insert, Delete,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Unknown
    }

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8 }

    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public sealed class Cursor
    {
        private readonly string name;
        internal Cursor(string name) { this.name = name; }
        public override string ToString() { return this.name; }
    }

    /// <summary>
    /// Only five cursors exist in this stub, unlike Silverlight's Cursors, which also offers others
    /// such as IBeam and None.
    /// </summary>
    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor Hand = new Cursor("Hand");
        public static readonly Cursor SizeNS = new Cursor("SizeNS");
        public static readonly Cursor SizeWE = new Cursor("SizeWE");
        public static readonly Cursor Wait = new Cursor("Wait");
    }

    /// <summary>Routes the host's mouse and keys through the tree; holds focus and capture.</summary>
    internal static class InputManager
    {
        internal static UIElement Captured { get; private set; }
        internal static Control Focused { get; private set; }
        internal static bool LeftButtonDown { get; set; }
        internal static Point Position { get; set; }
        private static List<UIElement> over = new List<UIElement>();

        internal static void Reset()
        {
            Captured = null; Focused = null; LeftButtonDown = false; over = new List<UIElement>();
            Keyboard.Modifiers = ModifierKeys.None;
        }

        internal static bool Capture(UIElement element)
        {
            if (!LeftButtonDown || (Captured != null && Captured != element)) return false;
            Captured = element;
            return true;
        }

        internal static void ReleaseCapture(UIElement element)
        {
            if (Captured == element) Captured = null;
        }

        internal static void SetFocus(Control control)
        {
            if (Focused == control) return;
            Control old = Focused;
            Focused = control;
            if (old != null) Route(old, e => e.RaiseFocus(new RoutedEventArgs { OriginalSource = old }, false), () => false);
            Route(control, e => e.RaiseFocus(new RoutedEventArgs { OriginalSource = control }, true), () => false);
        }

        /// <summary>Calls the action on the element and each visual parent until stop says so; a popup's child ends the route (its popup is not its visual parent in Silverlight).</summary>
        internal static void Route(UIElement source, Action<UIElement> raise, Func<bool> stop)
        {
            for (UIElement e = source; e != null; e = e.VisualParent)
            {
                raise(e);
                // Once stop returns true no further parent is raised, so a handled mouse or key
                // event reaches no element above that point, unlike Silverlight, where handlers
                // added through AddHandler with handledEventsToo still run on the ancestors.
                if (stop() || e.VisualParent is Popup) return;
            }
        }

        internal static UIElement HitTest(Point point)
        {
            foreach (var popup in LayoutManager.OpenPopups.AsEnumerable().Reverse().ToList())
            {
                UIElement hit = popup.Child != null && popup.Child.IsLive() ? popup.Child.HitTest(point) : null;
                if (hit != null) return hit;
            }
            UIElement root = Application.Current == null ? null : Application.Current.RootVisual;
            return root == null ? null : root.HitTest(point);
        }

        /// <summary>Raises MouseLeave and MouseEnter where the element under the mouse changed.</summary>
        internal static void UpdateOver(Point point)
        {
            var now = new List<UIElement>();
            for (UIElement e = HitTest(point); e != null; e = e.VisualParent) now.Add(e);
            foreach (UIElement e in over.Where(e => !now.Contains(e)).ToList())
                e.RaiseMouseEnterLeave(new MouseEventArgs { Position = point, OriginalSource = e }, false);
            foreach (UIElement e in now.Where(e => !over.Contains(e)).Reverse().ToList())
                e.RaiseMouseEnterLeave(new MouseEventArgs { Position = point, OriginalSource = e }, true);
            over = now;
        }

        internal static void MouseMove(Point point)
        {
            Position = point;
            UpdateOver(point);
            UIElement target = Captured ?? HitTest(point);
            if (target == null) return;
            var args = new MouseEventArgs { Position = point, OriginalSource = target };
            Route(target, e => e.RaiseMouseMove(args), () => args.Handled);
        }

        internal static void MouseDown(Point point, int clickCount)
        {
            Position = point;
            LeftButtonDown = true;
            UpdateOver(point);
            UIElement target = Captured ?? HitTest(point);
            if (target == null) return;
            var args = new MouseButtonEventArgs { Position = point, OriginalSource = target, ClickCount = clickCount };
            Route(target, e => e.RaiseMouseButton(args, true), () => args.Handled);
        }

        internal static void MouseUp(Point point)
        {
            Position = point;
            UIElement target = Captured ?? HitTest(point);
            if (target != null)
            {
                var args = new MouseButtonEventArgs { Position = point, OriginalSource = target, ClickCount = 1 };
                Route(target, e => e.RaiseMouseButton(args, false), () => args.Handled);
            }
            LeftButtonDown = false;
            Captured = null;
            UpdateOver(point);
        }

        internal static void MouseWheel(Point point, int delta)
        {
            Position = point;
            UIElement target = Captured ?? HitTest(point);
            if (target == null) return;
            var args = new MouseWheelEventArgs { Position = point, OriginalSource = target, Delta = delta };
            Route(target, e => e.RaiseMouseWheel(args), () => args.Handled);
        }

        internal static void Key(Key key, ModifierKeys modifiers, bool down)
        {
            Keyboard.Modifiers = modifiers;
            UIElement target = Focused != null && Focused.IsLive() ? Focused : (Application.Current == null ? null : Application.Current.RootVisual);
            if (target == null) return;
            var args = new KeyEventArgs { Key = key, OriginalSource = target };
            Route(target, e => e.RaiseKey(args, down), () => args.Handled);
        }
    }
}
