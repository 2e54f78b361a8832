// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Visual states and storyboards: animations move on the host's virtual clock (Dispatcher.Now).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        internal static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(Collection<VisualStateGroup>), typeof(VisualStateManager), null);

        /// <summary>The groups of an element (a template root); the list is made on first use.</summary>
        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (Collection<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null) obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            return groups;
        }

        /// <summary>Moves the control into the state of its template root's groups: the group's storyboard stops, the state's begins.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null) throw new ArgumentNullException("control");
            // The useTransitions argument is ignored and the group's Transitions never play in
            // this stub: the old state's storyboard stops and the new one begins at once.
            // Silverlight, when transitions are asked for, runs a matching VisualTransition
            // between the two states.
            var root = VisualTreeHelper.GetChildrenCount(control) > 0 ? VisualTreeHelper.GetChild(control, 0) as FrameworkElement : null;
            var groups = root == null ? null : (Collection<VisualStateGroup>)root.GetValue(VisualStateGroupsProperty);
            if (groups == null) return false;
            foreach (VisualStateGroup group in groups)
            {
                VisualState state = group.States.OfType<VisualState>().FirstOrDefault(s => s.Name == stateName);
                if (state == null) continue;
                if (group.CurrentState == state) return true;
                VisualState old = group.CurrentState;
                group.CurrentState = state;
                if (old != null && old.Storyboard != null) old.Storyboard.Stop();
                if (state.Storyboard != null) state.Storyboard.Begin();
                return true;
            }
            return false;
        }
    }

    public class VisualStateGroup : DependencyObject
    {
        private readonly Collection<VisualState> states = new Collection<VisualState>();
        private readonly Collection<VisualTransition> transitions = new Collection<VisualTransition>();

        public string Name { get; internal set; }
        public IList States { get { return this.states; } }
        public IList Transitions { get { return this.transitions; } }
        public VisualState CurrentState { get; internal set; }
    }

    public class VisualState : DependencyObject
    {
        public string Name { get; internal set; }
        public Storyboard Storyboard { get; set; }
    }

    public class VisualTransition : DependencyObject
    {
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public event EventHandler Completed;

        /// <summary>Resolves the type names of the XAML the timeline was read from (for TargetProperty).</summary>
        internal Func<string, Type> TypeResolver { get; set; }

        /// <summary>How long the timeline runs: its Duration, else its natural length.</summary>
        internal TimeSpan Length { get { return this.Duration.HasTimeSpan ? this.Duration.TimeSpan : this.NaturalLength; } }

        internal abstract TimeSpan NaturalLength { get; }

        /// <summary>The value the animation gives at a time since it began, from the value the property had then.</summary>
        internal virtual bool TryGetValue(TimeSpan time, object baseValue, out object value) { value = null; return false; }

        internal void RaiseCompleted()
        {
            if (this.Completed != null) this.Completed(this, EventArgs.Empty);
        }
    }

    public class TimelineCollection : Collection<Timeline>
    {
    }

    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        /// <summary>Storyboards begun and not stopped (a completed one holds its end values).</summary>
        private static readonly List<Storyboard> active = new List<Storyboard>();

        private readonly TimelineCollection children = new TimelineCollection();
        private readonly List<Track> tracks = new List<Track>();
        private TimeSpan start;
        private bool running;
        private int generation;

        public TimelineCollection Children { get { return this.children; } }

        /// <summary>The names the targets are found in: the scope of the template or page the storyboard was read in.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        internal override TimeSpan NaturalLength
        {
            get { return this.children.Count == 0 ? TimeSpan.Zero : this.children.Max(c => c.Length); }
        }

        /// <summary>Starts from the beginning: the values at time zero apply now; Completed comes once the duration has run.</summary>
        public void Begin()
        {
            this.Stop();
            foreach (Timeline child in this.children)
            {
                DependencyObject target; DependencyProperty dp;
                this.Resolve(child, out target, out dp);
                this.tracks.Add(new Track { Timeline = child, Target = target, Property = dp, BaseValue = target.GetValue(dp) });
            }
            this.start = Dispatcher.Now;
            this.running = true;
            active.Add(this);
            this.Apply(TimeSpan.Zero);
            if (this.Length <= TimeSpan.Zero)
            {
                // Silverlight raises Completed on a later frame, even for a storyboard of no length.
                int begun = ++this.generation;
                this.running = false;
                Dispatcher.Current.BeginInvoke(new Action(() => { if (begun == this.generation) this.RaiseCompleted(); }));
                return;
            }
            Dispatcher.ClockMoved += this.OnClockMoved;
        }

        /// <summary>Stops the storyboard; the properties it animated return to their own values.</summary>
        public void Stop()
        {
            Dispatcher.ClockMoved -= this.OnClockMoved;
            this.running = false;
            this.generation++;
            if (!active.Remove(this)) return;
            var cleared = this.tracks.ToList();
            this.tracks.Clear();
            foreach (Track track in cleared) track.Target.SetAnimatedValue(track.Property, null, true);
            // Another storyboard animating the same property takes it back.
            foreach (Storyboard other in active.ToList())
                if (other.tracks.Any(t => cleared.Any(c => c.Target == t.Target && c.Property == t.Property)))
                    other.Apply(other.running ? Dispatcher.Now - other.start : other.Length);
        }

        private void OnClockMoved(TimeSpan now)
        {
            if (!this.running) return;
            TimeSpan elapsed = now - this.start;
            this.Apply(elapsed < this.Length ? elapsed : this.Length);
            if (elapsed < this.Length) return;
            this.running = false;
            Dispatcher.ClockMoved -= this.OnClockMoved;
            this.RaiseCompleted();
        }

        private void Apply(TimeSpan time)
        {
            foreach (Track track in this.tracks)
            {
                object value;
                if (track.Timeline.TryGetValue(time, track.BaseValue, out value)) track.Target.SetAnimatedValue(track.Property, value, false);
            }
        }

        /// <summary>Finds the target element by Storyboard.TargetName and its property by Storyboard.TargetProperty.</summary>
        private void Resolve(Timeline child, out DependencyObject target, out DependencyProperty dp)
        {
            string name = GetTargetName(child) ?? GetTargetName(this);
            PropertyPath path = GetTargetProperty(child) ?? GetTargetProperty(this);
            object found = null;
            if (name == null || this.NameScope == null || !this.NameScope.TryGetValue(name, out found) || !(found is DependencyObject))
                throw new InvalidOperationException("Cannot resolve TargetName " + name + ".");
            if (path == null) throw new InvalidOperationException("Cannot resolve TargetProperty of " + name + ".");
            target = (DependencyObject)found;
            dp = null;
            Func<string, Type> resolver = child.TypeResolver ?? this.TypeResolver;
            string[] steps = path.Path.Split(new[] { ")." }, StringSplitOptions.None);
            for (int i = 0; i < steps.Length; i++)
            {
                if (i > 0) target = (DependencyObject)target.GetValue(dp);
                string step = steps[i].Trim().TrimStart('(').TrimEnd(')');
                int dot = step.LastIndexOf('.');
                dp = dot > 0 && resolver != null ? DependencyProperty.Find(resolver(step.Substring(0, dot)), step.Substring(dot + 1)) : null;
                if (dp == null) dp = DependencyProperty.Find(target.GetType(), dot > 0 ? step.Substring(dot + 1) : step);
                if (dp == null) throw new InvalidOperationException("Cannot resolve TargetProperty " + path.Path + " on " + name + ".");
            }
        }

        private class Track
        {
            internal Timeline Timeline;
            internal DependencyObject Target;
            internal DependencyProperty Property;
            internal object BaseValue;
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }

        /// <summary>With no Duration a double animation runs one second.</summary>
        internal override TimeSpan NaturalLength { get { return TimeSpan.FromSeconds(1); } }

        internal override bool TryGetValue(TimeSpan time, object baseValue, out object value)
        {
            double origin = baseValue is double ? (double)baseValue : 0;
            double from = this.From ?? origin;
            double to = this.To ?? origin;
            TimeSpan length = this.Length;
            double progress = length <= TimeSpan.Zero ? 1 : Math.Min(1, time.TotalMilliseconds / length.TotalMilliseconds);
            value = from + (to - from) * progress;
            return true;
        }
    }
}
