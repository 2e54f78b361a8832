// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// The HTML bridge: the page, its document's events and the browser's information.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static bool IsEnabled { get; internal set; }
        public static BrowserInformation BrowserInformation { get; internal set; }
        public static HtmlDocument Document { get; internal set; }

        internal static void Reset()
        {
            IsEnabled = false;
            BrowserInformation = new BrowserInformation();
            Document = new HtmlDocument();
        }
    }

    public class BrowserInformation
    {
        public string UserAgent { get; internal set; } = string.Empty;
    }

    public class HtmlObject
    {
        private readonly Dictionary<string, EventHandler<HtmlEventArgs>> handlers = new Dictionary<string, EventHandler<HtmlEventArgs>>();

        public bool AttachEvent(string eventName, EventHandler<HtmlEventArgs> handler)
        {
            EventHandler<HtmlEventArgs> h;
            this.handlers.TryGetValue(eventName, out h);
            this.handlers[eventName] = h + handler;
            return true;
        }

        /// <summary>Raises a page event; true when a handler prevented the browser's default.</summary>
        internal bool Raise(string eventName, HtmlEventArgs args)
        {
            EventHandler<HtmlEventArgs> h;
            if (this.handlers.TryGetValue(eventName, out h) && h != null) h(this, args);
            return args.DefaultPrevented;
        }
    }

    public class HtmlDocument : HtmlObject
    {
    }

    public class HtmlEventArgs : EventArgs
    {
        public int OffsetX { get; internal set; }
        public int OffsetY { get; internal set; }
        internal bool DefaultPrevented { get; private set; }
        public void PreventDefault() { this.DefaultPrevented = true; }
    }
}
