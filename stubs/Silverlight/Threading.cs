// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// The dispatcher and its timers, on a virtual clock that moves only when the host advances it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>The virtual time since the host started.</summary>
        internal static TimeSpan Now { get; set; }

        /// <summary>Called with the new time whenever the clock moves (storyboards listen).</summary>
        internal static event Action<TimeSpan> ClockMoved;

        internal static readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        public DispatcherOperation BeginInvoke(Action a)
        {
            this.queue.Enqueue(a);
            return new DispatcherOperation();
        }

        /// <summary>Runs the queued work, including work that it queues.</summary>
        internal void RunQueued()
        {
            for (int guard = 0; this.queue.Count > 0 && guard < 10000; guard++) this.queue.Dequeue()();
        }

        internal static void Reset()
        {
            Now = TimeSpan.Zero;
            Timers.Clear();
            Current.queue.Clear();
            ClockMoved = null;
        }

        /// <summary>Moves the clock forward, stopping at each due timer tick on the way.</summary>
        internal static void Advance(TimeSpan span)
        {
            TimeSpan end = Now + span;
            while (true)
            {
                Current.RunQueued();
                DispatcherTimer next = Timers.Where(t => t.Due <= end).OrderBy(t => t.Due).FirstOrDefault();
                TimeSpan to = next != null ? next.Due : end;
                if (to > Now) { Now = to; if (ClockMoved != null) ClockMoved(Now); }
                if (next == null) break;
                next.Due = Now + (next.Interval > TimeSpan.Zero ? next.Interval : TimeSpan.FromMilliseconds(1));
                next.RaiseTick();
                LayoutManager.UpdateLayout();
            }
            Current.RunQueued();
        }
    }

    public class DispatcherOperation
    {
    }

    public class DispatcherTimer
    {
        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return Dispatcher.Timers.Contains(this); } }
        internal TimeSpan Due { get; set; }

        public void Start()
        {
            this.Due = Dispatcher.Now + this.Interval;
            if (!Dispatcher.Timers.Contains(this)) Dispatcher.Timers.Add(this);
        }

        public void Stop() { Dispatcher.Timers.Remove(this); }

        internal void RaiseTick()
        {
            if (this.Tick != null) this.Tick(this, EventArgs.Empty);
        }
    }
}
