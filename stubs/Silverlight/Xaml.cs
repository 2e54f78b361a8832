// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Styles, templates, resource dictionaries and the XAML reader (part 2 of the stand-in).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace System.Windows
{
    public class Setter
    {
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public class Style
    {
        private readonly List<Setter> setters = new List<Setter>();

        public Style() { }
        public Style(Type targetType) { this.TargetType = targetType; }

        public Type TargetType { get; set; }
        public List<Setter> Setters { get { return this.setters; } }

        /// <summary>The value the style's setter gives a property.</summary>
        internal bool TryGetValue(DependencyProperty dp, out object value)
        {
            for (int i = this.setters.Count - 1; i >= 0; i--)
                if (this.setters[i].Property == dp) { value = this.setters[i].Value; return true; }
            value = null;
            return false;
        }

        internal IEnumerable<DependencyProperty> Properties
        {
            get { foreach (Setter s in this.setters) yield return s.Property; }
        }
    }

    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        public object this[object key] { get { object v; this.items.TryGetValue(key, out v); return v; } set { this.items[key] = value; } }
        public bool Contains(object key) { return this.items.ContainsKey(key); }
        public void Add(object key, object value) { this.items.Add(key, value); }
        public int Count { get { return this.items.Count; } }
    }

    public abstract class FrameworkTemplate
    {
        /// <summary>Builds a new tree of the template, for a templated parent (or null).</summary>
        internal virtual FrameworkElement Instantiate(DependencyObject templatedParent) { return null; }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return this.Instantiate(null); }
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class ItemsPanelTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return this.Instantiate(null); }
    }

    /// <summary>Finds a control's default style in Themes/generic.xaml of the control's assembly.</summary>
    internal static class ThemeStyles
    {
        internal static Style Find(Type type) { return null; }
    }
}

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml) { throw new NotImplementedException(); }

        internal static void LoadComponent(object component, Uri resourceLocator) { throw new NotImplementedException(); }
    }

    /// <summary>Turns XAML text (or another value) into a property's type.</summary>
    internal static class ValueConverter
    {
        internal static object Convert(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            string text = value as string;
            if (text == null) return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            if (target.IsEnum) return Enum.Parse(target, text, true);
            if (target == typeof(object) || target == typeof(string)) return text;
            return System.Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }
    }
}
