// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Bindings: a path on a source (or the target's DataContext), one way or two way.
using System;
using System.ComponentModel;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay, OneTime, TwoWay }

    public class PropertyPath
    {
        public PropertyPath(string path) { this.Path = path; }
        public string Path { get; private set; }
    }

    public class Binding
    {
        public Binding() { }
        public Binding(string path) { this.Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
    }

    public class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly DependencyProperty property;
        private readonly Binding binding;
        private object listened;

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
            if (binding.Source == null && binding.Mode != BindingMode.OneTime)
                target.EffectiveValueChanged += (d, dp) => { if (dp == FrameworkElement.DataContextProperty) this.UpdateTarget(); };
        }

        private object Source { get { return this.binding.Source ?? this.target.DataContext; } }

        private string PathText { get { return this.binding.Path == null ? string.Empty : this.binding.Path.Path; } }

        /// <summary>Walks a dotted path of public properties; an empty path or "." is the source itself.</summary>
        private static object Walk(object source, string path, out object owner, out PropertyInfo last)
        {
            owner = null; last = null;
            if (string.IsNullOrEmpty(path) || path == ".") return source;
            object value = source;
            // Each dot-separated part is looked up only as a public property by its plain name, so
            // an indexed part such as Items[0] or a parenthesized attached property finds no
            // property and the walk gives null, unlike Silverlight, whose property paths accept
            // both.
            foreach (string part in path.Split('.'))
            {
                if (value == null) return null;
                owner = value;
                last = value.GetType().GetProperty(part);
                value = last == null ? null : last.GetValue(value, null);
            }
            return value;
        }

        internal void UpdateTarget()
        {
            object owner; PropertyInfo info;
            object source = this.Source;
            this.target.SetValue(this.property, Walk(source, this.PathText, out owner, out info));
            var notify = owner as INotifyPropertyChanged;
            if (notify != null && notify != this.listened && this.binding.Mode != BindingMode.OneTime)
            {
                this.listened = notify;
                notify.PropertyChanged += (s, e) => { if (info != null && e.PropertyName == info.Name) this.UpdateTarget(); };
            }
        }

        /// <summary>Writes the target's value back to the source (two-way bindings); a value that does not convert leaves the source as it was.</summary>
        public void UpdateSource()
        {
            object owner; PropertyInfo info;
            Walk(this.Source, this.PathText, out owner, out info);
            if (info == null || !info.CanWrite) return;
            object value = this.target.GetValue(this.property);
            if (value != null && !info.PropertyType.IsInstanceOfType(value))
            {
                try { value = Markup.ValueConverter.Convert(value, info.PropertyType); }
                catch (Exception) { return; }
            }
            info.SetValue(owner, value, null);
        }
    }
}
