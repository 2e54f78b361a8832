// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Styles, templates, resource dictionaries and the XAML reader (part 2 of the stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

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
        /// <summary>The XAML the template builds from, with what it needs to read it again.</summary>
        internal Markup.XamlTemplateContent Content { get; set; }

        /// <summary>Builds a new tree of the template, for a templated parent (or null).</summary>
        internal virtual FrameworkElement Instantiate(DependencyObject templatedParent)
        {
            return this.Content == null ? null : this.Content.Build(templatedParent);
        }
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
        private static readonly Dictionary<Assembly, ResourceDictionary> themes = new Dictionary<Assembly, ResourceDictionary>();

        internal static Style Find(Type type)
        {
            Assembly assembly = type.Assembly;
            ResourceDictionary theme;
            lock (themes)
            {
                if (!themes.TryGetValue(assembly, out theme))
                {
                    using (Stream stream = assembly.GetManifestResourceStream("Themes/generic.xaml"))
                    {
                        // Cached before it is read, so that a control built while reading finds the entries read so far.
                        themes[assembly] = theme = stream == null ? null : new ResourceDictionary();
                        if (stream != null) Markup.XamlReader.ReadInto(theme, stream);
                    }
                }
            }
            return theme == null ? null : theme[type] as Style;
        }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// The position is given only inside the message here, while Silverlight's XamlParseException
    /// also exposes it through its LineNumber and LinePosition properties.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
    }

    public static class XamlReader
    {
        /// <summary>Reads a XAML text into new objects; the root holds the names.</summary>
        public static object Load(string xaml)
        {
            // Text whose root declares no default namespace is read here as if it used the
            // presentation namespace, unlike Silverlight, whose XamlReader.Load requires the root
            // to declare that namespace.
            XElement root = XElement.Parse(xaml, LoadOptions.SetLineInfo);
            var scope = new Dictionary<string, object>();
            object result = new XamlObjectReader(scope, null, null, null).Read(root, null);
            var element = result as FrameworkElement;
            if (element != null) element.NameScope = scope;
            return result;
        }

        /// <summary>Loads the XAML page embedded in the component's assembly into the component itself.</summary>
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            const string marker = ";component/";
            int at = path.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            string name = at >= 0 ? path.Substring(at + marker.Length) : path.TrimStart('/');
            Assembly assembly = component.GetType().Assembly;
            // The URI names the assembly that holds the page; a subclass of the page may live in another.
            for (Type type = component.GetType(); type != null && at > 0; type = type.BaseType)
            {
                if (type.Assembly.GetName().Name == path.Substring(0, at).TrimStart('/')) { assembly = type.Assembly; break; }
            }
            Stream stream = assembly.GetManifestResourceStream(name);
            if (stream == null) throw new XamlParseException("No XAML resource '" + name + "' is embedded in " + assembly.GetName().Name + ".");
            using (stream)
            {
                XElement root = XElement.Load(stream, LoadOptions.SetLineInfo);
                var element = component as FrameworkElement;
                Dictionary<string, object> scope = element != null && element.NameScope != null ? element.NameScope : new Dictionary<string, object>();
                if (element != null) element.NameScope = scope;
                new XamlObjectReader(scope, null, null, component).Read(root, component);
            }
        }

        /// <summary>Reads a theme's resource dictionary into an existing dictionary.</summary>
        internal static void ReadInto(ResourceDictionary dictionary, Stream stream)
        {
            XElement root = XElement.Load(stream, LoadOptions.SetLineInfo);
            new XamlObjectReader(new Dictionary<string, object>(), null, null, null).ReadEntries(root, dictionary);
        }
    }

    /// <summary>A template's XAML: its root element and the dictionaries its static resources come from.</summary>
    internal class XamlTemplateContent
    {
        internal XElement Element { get; set; }
        internal List<ResourceDictionary> Dictionaries { get; set; }
        internal object Component { get; set; }

        /// <summary>A new tree: each element knows its templated parent, the root holds the names.</summary>
        internal FrameworkElement Build(DependencyObject templatedParent)
        {
            var scope = new Dictionary<string, object>();
            var root = new XamlObjectReader(scope, templatedParent, this.Dictionaries, this.Component).Read(this.Element, null) as FrameworkElement;
            if (root != null) root.NameScope = scope;
            return root;
        }
    }

    /// <summary>
    /// Reads XAML elements into objects: elements and attributes, property elements, attached properties,
    /// content properties, x:Name, x:Key, {StaticResource}, {TemplateBinding}, {Binding} and {x:Null}.
    /// </summary>
    internal class XamlObjectReader
    {
        internal const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly Dictionary<string, Type> presentationTypes = typeof(DependencyObject).Assembly.GetTypes()
            .Where(t => t.IsPublic && t.Namespace != null && t.Namespace.StartsWith("System.Windows", StringComparison.Ordinal))
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        private static readonly Dictionary<string, Type> clrTypes = new Dictionary<string, Type>();

        private readonly Dictionary<string, object> scope;
        private readonly DependencyObject templatedParent;
        private readonly List<ResourceDictionary> dictionaries;
        private readonly object component;
        private readonly List<object> parents = new List<object>();

        internal XamlObjectReader(Dictionary<string, object> scope, DependencyObject templatedParent, List<ResourceDictionary> dictionaries, object component)
        {
            this.scope = scope;
            this.templatedParent = templatedParent;
            this.dictionaries = dictionaries == null ? new List<ResourceDictionary>() : new List<ResourceDictionary>(dictionaries);
            this.component = component;
        }

        #region Objects

        /// <summary>Reads an element into a new object, or into the given instance (a component or a dictionary).</summary>
        internal object Read(XElement element, object instance)
        {
            Type type = instance != null ? instance.GetType() : this.ResolveType(element, element.Name);
            if (instance == null && (type.IsValueType || type == typeof(string))) return ValueConverter.Convert(element.Value, type);
            object obj = instance ?? this.Create(type, element);
            int dictionaryCount = this.dictionaries.Count;
            this.parents.Add(obj);
            try
            {
                var rd = obj as ResourceDictionary;
                if (rd != null) this.dictionaries.Add(rd);
                string name = null;
                foreach (XAttribute attribute in element.Attributes())
                {
                    if (attribute.IsNamespaceDeclaration) continue;
                    XNamespace ns = attribute.Name.Namespace;
                    if (ns == XamlNamespace)
                    {
                        if (attribute.Name.LocalName == "Name") name = attribute.Value;
                        continue;
                    }
                    // Attributes in any other XML namespace are dropped here without a check,
                    // whereas Silverlight ignores only the namespaces listed in mc:Ignorable and
                    // fails on the rest.
                    if (ns != XNamespace.None && ns != PresentationNamespace && !ns.NamespaceName.StartsWith("clr-namespace:", StringComparison.Ordinal)) continue;
                    if (attribute.Name.LocalName == "Name" && obj is FrameworkElement) { name = attribute.Value; continue; }
                    this.SetAttribute(obj, element, attribute);
                }
                if (name != null) this.SetName(obj, name);
                var template = obj as FrameworkTemplate;
                if (template != null)
                {
                    template.Content = new XamlTemplateContent { Element = element.Elements().FirstOrDefault(), Dictionaries = this.dictionaries.ToList(), Component = this.component };
                    return obj;
                }
                if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value)) this.AddContent(obj, element.Value.Trim(), element);
                foreach (XElement child in element.Elements())
                {
                    if (child.Name.LocalName.Contains('.')) this.ReadPropertyElement(obj, element, child);
                    else this.AddContent(obj, this.Read(child, null), child);
                }
                var setter = obj as Setter;
                if (setter != null && setter.Property != null && setter.Value is string) setter.Value = ValueConverter.Convert(setter.Value, setter.Property.PropertyType);
                return obj;
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw Fail(element, ex.GetType().Name + ": " + ex.Message, ex); }
            finally
            {
                this.parents.RemoveAt(this.parents.Count - 1);
                this.dictionaries.RemoveRange(dictionaryCount, this.dictionaries.Count - dictionaryCount);
            }
        }

        /// <summary>Reads a theme's entries one by one; an entry that cannot be read is told on standard error and left out.</summary>
        internal void ReadEntries(XElement root, ResourceDictionary dictionary)
        {
            this.dictionaries.Add(dictionary);
            foreach (XElement child in root.Elements())
            {
                try { this.AddResource(dictionary, this.Read(child, null), child); }
                catch (XamlParseException ex) { Console.Error.WriteLine("Themes/generic.xaml: entry left out: " + ex.Message); }
            }
        }

        private object Create(Type type, XElement element)
        {
            object obj = Activator.CreateInstance(type, true);
            var fe = obj as FrameworkElement;
            if (fe != null && this.templatedParent != null) fe.TemplatedParent = this.templatedParent;
            var storyboard = obj as Storyboard;
            if (storyboard != null) storyboard.NameScope = this.scope;
            var timeline = obj as Timeline;
            if (timeline != null) timeline.TypeResolver = n => this.ResolveTypeName(n, element);
            return obj;
        }

        private void SetName(object obj, string name)
        {
            this.scope[name] = obj;
            var fe = obj as FrameworkElement;
            if (fe != null) { fe.Name = name; return; }
            PropertyInfo property = obj.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (property != null && property.PropertyType == typeof(string) && property.GetSetMethod(true) != null) property.SetValue(obj, name);
        }

        /// <summary>Adds a child element (or text) to the object's content property.</summary>
        private void AddContent(object obj, object child, XElement childElement)
        {
            // Where content goes is decided here by a fixed list of types, so any other type
            // throws, while Silverlight follows each type's ContentProperty attribute; text inside
            // a TextBlock sets Text here rather than adding to Inlines.
            var rd = obj as ResourceDictionary;
            if (rd != null) { this.AddResource(rd, child, childElement); return; }
            if (obj is Panel) { ((Panel)obj).Children.Add((UIElement)child); return; }
            if (obj is ItemsControl) { ((ItemsControl)obj).Items.Add(child); return; }
            if (obj is ContentControl) { ((ContentControl)obj).Content = child; return; }
            if (obj is UserControl) { ((UserControl)obj).Content = (UIElement)child; return; }
            if (obj is Border) { ((Border)obj).Child = (UIElement)child; return; }
            if (obj is Popup) { ((Popup)obj).Child = (UIElement)child; return; }
            if (obj is TextBlock) { ((TextBlock)obj).Text = (string)child; return; }
            if (obj is Style) { ((Style)obj).Setters.Add((Setter)child); return; }
            if (obj is Setter) { ((Setter)obj).Value = child; return; }
            if (obj is Storyboard) { ((Storyboard)obj).Children.Add((Timeline)child); return; }
            if (obj is VisualStateGroup) { ((VisualStateGroup)obj).States.Add(child); return; }
            if (obj is VisualState) { ((VisualState)obj).Storyboard = (Storyboard)child; return; }
            throw Fail(childElement, obj.GetType().Name + " takes no content.");
        }

        private void AddResource(ResourceDictionary rd, object value, XElement element)
        {
            XAttribute key = element.Attribute(XName.Get("Key", XamlNamespace)) ?? element.Attribute(XName.Get("Name", XamlNamespace));
            if (key != null) rd[key.Value] = value;
            else if (value is Style && ((Style)value).TargetType != null) rd[((Style)value).TargetType] = value;
            else throw Fail(element, "A resource needs an x:Key.");
        }

        #endregion

        #region Properties

        private void SetAttribute(object obj, XElement element, XAttribute attribute)
        {
            string name = attribute.Name.LocalName;
            string text = attribute.Value;
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                Type owner = this.ResolveType(element, ns + name.Substring(0, dot));
                name = name.Substring(dot + 1);
                DependencyProperty attached = DependencyProperty.Find(owner, name);
                if (attached != null) { this.SetDependencyProperty((DependencyObject)obj, attached, text, element); return; }
                if (!owner.IsInstanceOfType(obj)) throw Fail(element, owner.Name + " has no property " + name + ".");
            }
            if (obj is Setter && name == "Property")
            {
                ((Setter)obj).Property = this.ResolveSetterProperty(text, element);
                return;
            }
            var d = obj as DependencyObject;
            DependencyProperty dp = d != null ? DependencyProperty.Find(obj.GetType(), name) : null;
            if (dp != null) { this.SetDependencyProperty(d, dp, text, element); return; }
            PropertyInfo property = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
            {
                object value = property.PropertyType == typeof(Type) ? this.ResolveTypeName(text, element) : this.ProvideValue(text, element, property.PropertyType);
                property.SetValue(obj, value is string ? ValueConverter.Convert(value, property.PropertyType) : value);
                return;
            }
            EventInfo info = obj.GetType().GetEvent(name);
            if (info != null && this.component != null)
            {
                MethodInfo handler = this.component.GetType().GetMethod(text, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (handler == null) throw Fail(element, "No handler " + text + " for event " + name + ".");
                info.AddEventHandler(obj, Delegate.CreateDelegate(info.EventHandlerType, this.component, handler));
                return;
            }
            throw Fail(element, obj.GetType().Name + " has no property " + name + ".");
        }

        private void SetDependencyProperty(DependencyObject d, DependencyProperty dp, string text, XElement element)
        {
            string trimmed = text.Trim();
            if (trimmed.StartsWith("{TemplateBinding ", StringComparison.Ordinal) && trimmed.EndsWith("}", StringComparison.Ordinal))
            {
                this.LinkTemplateBinding(d, dp, trimmed.Substring(17, trimmed.Length - 18).Trim(), element);
                return;
            }
            object value = this.ProvideValue(text, element, dp.PropertyType);
            if (dp == Storyboard.TargetPropertyProperty && value is string) value = new PropertyPath((string)value);
            this.SetValue(d, dp, value, element);
        }

        private void SetValue(DependencyObject d, DependencyProperty dp, object value, XElement element)
        {
            var binding = value as Binding;
            if (binding != null && !dp.PropertyType.IsInstanceOfType(binding))
            {
                var fe = d as FrameworkElement;
                if (fe == null) throw Fail(element, "A binding needs a FrameworkElement target.");
                fe.SetBinding(dp, binding);
                return;
            }
            d.SetValue(dp, value is string ? ValueConverter.Convert(value, dp.PropertyType) : value);
        }

        /// <summary>The target property follows the templated parent's property.</summary>
        private void LinkTemplateBinding(DependencyObject target, DependencyProperty targetProperty, string sourceName, XElement element)
        {
            DependencyObject parent = this.templatedParent;
            if (parent == null) return;
            DependencyProperty source = DependencyProperty.Find(parent.GetType(), sourceName);
            if (source == null) throw Fail(element, parent.GetType().Name + " has no property " + sourceName + " to bind to.");
            target.SetValue(targetProperty, parent.GetValue(source));
            parent.EffectiveValueChanged += (d, dp) => { if (dp == source) target.SetValue(targetProperty, parent.GetValue(source)); };
        }

        /// <summary>A property element: Owner.Property holding a value, or items of a collection or dictionary.</summary>
        private void ReadPropertyElement(object obj, XElement element, XElement propertyElement)
        {
            string local = propertyElement.Name.LocalName;
            int dot = local.IndexOf('.');
            Type owner = this.ResolveType(propertyElement, propertyElement.Name.Namespace + local.Substring(0, dot));
            string name = local.Substring(dot + 1);
            List<XElement> children = propertyElement.Elements().ToList();
            DependencyProperty dp = DependencyProperty.Find(owner.IsInstanceOfType(obj) ? obj.GetType() : owner, name);
            object current;
            PropertyInfo property = null;
            if (!owner.IsInstanceOfType(obj))
            {
                MethodInfo getter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static);
                current = getter != null && typeof(IList).IsAssignableFrom(getter.ReturnType) ? getter.Invoke(null, new[] { obj }) : null;
                if (current == null && dp == null) throw Fail(propertyElement, owner.Name + " has no attached property " + name + ".");
            }
            else
            {
                property = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (dp == null && property == null) throw Fail(propertyElement, obj.GetType().Name + " has no property " + name + ".");
                current = dp != null ? ((DependencyObject)obj).GetValue(dp) : property.GetValue(obj);
                if (current == null && property != null && property.PropertyType == typeof(ResourceDictionary) && property.CanWrite)
                    property.SetValue(obj, current = new ResourceDictionary());
            }
            Type propertyType = dp != null ? dp.PropertyType : property != null ? property.PropertyType : typeof(object);
            bool single = children.Count == 1 && propertyType.IsAssignableFrom(this.ResolveType(children[0], children[0].Name)) && !(current is ResourceDictionary);
            var rd = current as ResourceDictionary;
            var list = current as IList;
            if (rd != null && !single)
            {
                this.dictionaries.Add(rd);
                foreach (XElement child in children) this.AddResource(rd, this.Read(child, null), child);
                return;
            }
            if (list != null && !single)
            {
                foreach (XElement child in children) list.Add(this.Read(child, null));
                return;
            }
            object value = children.Count == 0 ? (object)propertyElement.Value.Trim() : this.Read(children[0], null);
            if (obj is Setter && name == "Value") { ((Setter)obj).Value = value; return; }
            if (dp != null) this.SetValue((DependencyObject)obj, dp, value, propertyElement);
            else property.SetValue(obj, value is string ? ValueConverter.Convert(value, property.PropertyType) : value);
        }

        /// <summary>Setter.Property: "Name" on the style's target type, or "Owner.Name".</summary>
        private DependencyProperty ResolveSetterProperty(string text, XElement element)
        {
            text = text.Trim();
            int dot = text.LastIndexOf('.');
            DependencyProperty dp;
            if (dot > 0)
            {
                dp = DependencyProperty.Find(this.ResolveTypeName(text.Substring(0, dot), element), text.Substring(dot + 1));
            }
            else
            {
                var style = this.parents.OfType<Style>().LastOrDefault();
                if (style == null || style.TargetType == null) throw Fail(element, "A setter needs a style with a TargetType.");
                dp = DependencyProperty.Find(style.TargetType, text);
            }
            if (dp == null) throw Fail(element, "No property " + text + " for the setter.");
            return dp;
        }

        #endregion

        #region Markup extensions

        /// <summary>The value of an attribute: a markup extension's value, else the text itself.</summary>
        private object ProvideValue(string text, XElement element, Type type)
        {
            string t = text.Trim();
            if (t.StartsWith("{}", StringComparison.Ordinal)) return t.Substring(2);
            if (!t.StartsWith("{", StringComparison.Ordinal) || !t.EndsWith("}", StringComparison.Ordinal)) return text;
            string body = t.Substring(1, t.Length - 2).Trim();
            int space = body.IndexOf(' ');
            string kind = space < 0 ? body : body.Substring(0, space);
            string args = space < 0 ? string.Empty : body.Substring(space + 1).Trim();
            // Markup extensions are matched by their literal text, so {x:Null} works only with the
            // prefix x, and only these four names are known, where Silverlight resolves the prefix
            // through the element's namespaces and also knows {RelativeSource} among others.
            switch (kind)
            {
                case "x:Null":
                    return null;
                case "StaticResource":
                    return this.FindResource(args, element);
                case "Binding":
                    return this.ReadBinding(args, element);
                case "TemplateBinding":
                    throw Fail(element, "{TemplateBinding} is only read on a dependency property.");
                default:
                    throw Fail(element, "Unknown markup extension {" + kind + "}.");
            }
        }

        /// <summary>{Binding Path, Mode=..., Source=..., Path=...}.</summary>
        private Binding ReadBinding(string args, XElement element)
        {
            var binding = new Binding();
            // Only Path, Mode and Source are read here, and any other key throws, while
            // Silverlight's Binding also takes keys such as ElementName, Converter and
            // ConverterParameter.
            foreach (string part in SplitArguments(args))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) { binding.Path = new PropertyPath(part); continue; }
                string key = part.Substring(0, eq).Trim(), value = part.Substring(eq + 1).Trim();
                if (key == "Path") binding.Path = new PropertyPath(value);
                else if (key == "Mode") binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value);
                else if (key == "Source") binding.Source = this.ProvideValue(value, element, typeof(object));
                else throw Fail(element, "Binding." + key + " is not read here.");
            }
            return binding;
        }

        private static IEnumerable<string> SplitArguments(string args)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == '{') depth++;
                else if (args[i] == '}') depth--;
                else if (args[i] == ',' && depth == 0) { yield return args.Substring(start, i - start).Trim(); start = i + 1; }
            }
            if (args.Length > start) yield return args.Substring(start).Trim();
        }

        /// <summary>The dictionaries being read, then resources of the elements up the tree, then the application's.</summary>
        private object FindResource(string key, XElement element)
        {
            for (int i = this.dictionaries.Count - 1; i >= 0; i--)
                if (this.dictionaries[i].Contains(key)) return this.dictionaries[i][key];
            for (int i = this.parents.Count - 1; i >= 0; i--)
            {
                var fe = this.parents[i] as FrameworkElement;
                if (fe != null && fe.HasResources && fe.Resources.Contains(key)) return fe.Resources[key];
            }
            var parent = this.templatedParent as FrameworkElement;
            object found = parent != null ? parent.FindResource(key) : null;
            if (found != null) return found;
            if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
            throw Fail(element, "No resource with key " + key + ".");
        }

        #endregion

        #region Types

        /// <summary>A type named in XAML text ("Button", "local:IndicatorButton"), in the element's namespaces.</summary>
        internal Type ResolveTypeName(string name, XElement element)
        {
            name = name.Trim();
            int colon = name.IndexOf(':');
            XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(name.Substring(0, colon));
            if (ns == null) throw Fail(element, "Unknown prefix in " + name + ".");
            return this.ResolveType(element, ns + name.Substring(colon + 1));
        }

        private Type ResolveType(XElement element, XName name)
        {
            Type type = null;
            string ns = name.NamespaceName;
            if (ns == PresentationNamespace || ns.Length == 0)
            {
                presentationTypes.TryGetValue(name.LocalName, out type);
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                // The assembly= part of a clr-namespace is ignored here: the type is searched for
                // in every assembly already loaded and the first match is cached by full name,
                // while Silverlight takes the type from the named assembly.
                string clr = ns.Substring(14);
                int semicolon = clr.IndexOf(';');
                string fullName = (semicolon < 0 ? clr : clr.Substring(0, semicolon)) + "." + name.LocalName;
                lock (clrTypes)
                {
                    if (!clrTypes.TryGetValue(fullName, out type))
                    {
                        type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
                        if (type != null) clrTypes[fullName] = type;
                    }
                }
            }
            if (type == null) throw Fail(element, "Unknown type " + name + ".");
            return type;
        }

        private static XamlParseException Fail(XElement element, string message, Exception inner = null)
        {
            var info = (IXmlLineInfo)element;
            string where = info.HasLineInfo() ? " (line " + info.LineNumber + ", <" + element.Name.LocalName + ">)" : " (<" + element.Name.LocalName + ">)";
            return new XamlParseException(message + where, inner);
        }

        #endregion
    }

    /// <summary>Turns XAML text (or another value) into a property's type.</summary>
    internal static class ValueConverter
    {
        internal static object Convert(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || target.IsInstanceOfType(value)) return value;
            string text = value as string;
            if (text == null)
            {
                if (value is Color && typeof(Brush).IsAssignableFrom(target)) return new SolidColorBrush((Color)value);
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            if (target == typeof(object) || target == typeof(string)) return text;
            text = text.Trim();
            if (target.IsEnum) return Enum.Parse(target, text, true);
            if (target == typeof(double))
            {
                if (text == "Auto") return double.NaN;
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (target == typeof(Thickness))
            {
                double[] n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (target == typeof(GridLength))
            {
                if (text == "Auto") return GridLength.Auto;
                if (text.EndsWith("*", StringComparison.Ordinal)) return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
            }
            if (target == typeof(Color)) return Color.Parse(text);
            if (typeof(Brush).IsAssignableFrom(target)) return new SolidColorBrush(Color.Parse(text));
            if (target == typeof(Point)) { double[] n = Numbers(text); return new Point(n[0], n[1]); }
            if (target == typeof(Rect)) { double[] n = Numbers(text); return new Rect(n[0], n[1], n[2], n[3]); }
            if (target == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(target)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (target == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            // "Forever" gives Duration.Automatic here, while Silverlight parses it as
            // Duration.Forever.
            if (target == typeof(Duration)) return text == "Automatic" || text == "Forever" ? Duration.Automatic : new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            if (target == typeof(PropertyPath)) return new PropertyPath(text);
            if (target == typeof(Cursor))
            {
                PropertyInfo cursor = typeof(Cursors).GetProperty(text, BindingFlags.Public | BindingFlags.Static);
                if (cursor == null) throw new FormatException("Unknown cursor " + text);
                return cursor.GetValue(null);
            }
            return System.Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
