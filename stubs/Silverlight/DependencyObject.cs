// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// The property system: registered properties, a value store with defaults, style values,
// animated values and change callbacks.
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { this.DefaultValue = defaultValue; this.HasDefault = true; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { this.PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) : this(defaultValue) { this.PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; private set; }
        internal bool HasDefault { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            this.Property = property; this.OldValue = oldValue; this.NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            this.Name = name; this.PropertyType = propertyType; this.OwnerType = ownerType;
            this.Metadata = metadata; this.IsAttached = attached;
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        private static DependencyProperty Add(DependencyProperty dp)
        {
            lock (registry)
            {
                Dictionary<string, DependencyProperty> byName;
                if (!registry.TryGetValue(dp.OwnerType, out byName)) registry[dp.OwnerType] = byName = new Dictionary<string, DependencyProperty>();
                byName[dp.Name] = dp;
            }
            return dp;
        }

        /// <summary>Finds a property by name on a type or its bases (used by the XAML reader).</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                {
                    Dictionary<string, DependencyProperty> byName;
                    if (registry.TryGetValue(t, out byName) && byName.TryGetValue(name, out DependencyProperty dp)) return dp;
                }
            }
            return null;
        }

        internal object GetDefault()
        {
            if (this.Metadata != null && this.Metadata.HasDefault) return this.Metadata.DefaultValue;
            return this.PropertyType.IsValueType ? Activator.CreateInstance(this.PropertyType) : null;
        }

        public override string ToString() { return this.OwnerType.Name + "." + this.Name; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> localValues = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, object> animatedValues = new Dictionary<DependencyProperty, object>();

        /// <summary>Raised after any property's effective value changed (template bindings listen).</summary>
        internal event Action<DependencyObject, DependencyProperty> EffectiveValueChanged;

        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (this.animatedValues.TryGetValue(dp, out v)) return v;
            if (this.localValues.TryGetValue(dp, out v)) return v;
            if (this.TryGetStyleValue(dp, out v)) return v;
            if (this.TryGetInheritedValue(dp, out v)) return v;
            return dp.GetDefault();
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = this.GetValue(dp);
            this.localValues[dp] = Coerce(dp, value);
            this.Changed(dp, old);
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object v;
            return this.localValues.TryGetValue(dp, out v) ? v : DependencyProperty.UnsetValue;
        }

        /// <summary>Sets or clears (null) the value an animation holds; it wins over the local value.</summary>
        internal void SetAnimatedValue(DependencyProperty dp, object value, bool clear)
        {
            object old = this.GetValue(dp);
            if (clear) this.animatedValues.Remove(dp); else this.animatedValues[dp] = Coerce(dp, value);
            this.Changed(dp, old);
        }

        internal bool HasLocalValue(DependencyProperty dp) { return this.localValues.ContainsKey(dp); }

        internal virtual bool TryGetStyleValue(DependencyProperty dp, out object value) { value = null; return false; }

        internal virtual bool TryGetInheritedValue(DependencyProperty dp, out object value) { value = null; return false; }

        /// <summary>Called when the effective value of a property may have changed from outside SetValue (a style).</summary>
        internal void Changed(DependencyProperty dp, object old)
        {
            object now = this.GetValue(dp);
            if (Equals(old, now)) return;
            this.OnPropertyChangedInternal(dp, old, now);
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, now));
            if (this.EffectiveValueChanged != null) this.EffectiveValueChanged(this, dp);
        }

        internal virtual void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue) { }

        internal static object Coerce(DependencyProperty dp, object value)
        {
            // A value of another type is converted through Markup.ValueConverter before it is
            // stored, unlike Silverlight, where SetValue with a value that does not fit the
            // property's type throws instead of converting.
            if (value == null || value == DependencyProperty.UnsetValue || dp.PropertyType.IsInstanceOfType(value)) return value;
            return Markup.ValueConverter.Convert(value, dp.PropertyType);
        }
    }
}
