// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Controls, templates applied to them, content and items controls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(OnTemplateChanged));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, OnIsEnabledChanged));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));

        private ControlTemplate appliedTemplate;
        private FrameworkElement templateRoot;
        private object defaultStyleKey;
        private Style defaultStyle;

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public ControlTemplate Template { get { return (ControlTemplate)this.GetValue(TemplateProperty); } set { this.SetValue(TemplateProperty, value); } }
        public Thickness Padding { get { return (Thickness)this.GetValue(PaddingProperty); } set { this.SetValue(PaddingProperty, value); } }
        public Brush Background { get { return (Brush)this.GetValue(BackgroundProperty); } set { this.SetValue(BackgroundProperty, value); } }
        public Brush Foreground { get { return (Brush)this.GetValue(ForegroundProperty); } set { this.SetValue(ForegroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)this.GetValue(BorderBrushProperty); } set { this.SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)this.GetValue(BorderThicknessProperty); } set { this.SetValue(BorderThicknessProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)this.GetValue(HorizontalContentAlignmentProperty); } set { this.SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)this.GetValue(VerticalContentAlignmentProperty); } set { this.SetValue(VerticalContentAlignmentProperty, value); } }
        public bool IsEnabled { get { return (bool)this.GetValue(IsEnabledProperty); } set { this.SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)this.GetValue(IsTabStopProperty); } set { this.SetValue(IsTabStopProperty, value); } }

        protected object DefaultStyleKey
        {
            get { return this.defaultStyleKey; }
            set { this.defaultStyleKey = value; }
        }

        /// <summary>Applies the default style once, as the control first builds its tree.</summary>
        private void EnsureDefaultStyle()
        {
            if (this.defaultStyle != null || !(this.defaultStyleKey is Type)) return;
            this.defaultStyle = ThemeStyles.Find((Type)this.defaultStyleKey);
            this.StyleValuesChanged(null, this.defaultStyle);
        }

        internal override Style ImplicitStyle { get { return this.defaultStyle; } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (this.templateRoot != null) yield return this.templateRoot; }
        }

        /// <summary>Builds the visual tree from the Template; true when a new tree was built.</summary>
        public bool ApplyTemplate()
        {
            this.EnsureDefaultStyle();
            ControlTemplate template = this.Template;
            if (template == this.appliedTemplate && (template != null || this.templateRoot != null || !this.HasDefaultTree)) return false;
            if (this.templateRoot != null) Detach(this.templateRoot);
            this.appliedTemplate = template;
            this.templateRoot = template != null ? template.Instantiate(this) : this.CreateDefaultTree();
            if (this.templateRoot == null) return false;
            Attach(this, this.templateRoot);
            this.OnApplyTemplate();
            return true;
        }

        /// <summary>Whether the control shows something without a template (content and items controls).</summary>
        internal virtual bool HasDefaultTree { get { return false; } }

        internal virtual FrameworkElement CreateDefaultTree() { return null; }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object found = null;
            if (this.templateRoot != null && this.templateRoot.NameScope != null) this.templateRoot.NameScope.TryGetValue(childName, out found);
            return found as DependencyObject;
        }

        public bool Focus()
        {
            if (!this.IsEnabled || !this.IsTabStop || this.Visibility == Visibility.Collapsed || !this.IsLive()) return false;
            InputManager.SetFocus(this);
            return true;
        }

        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if (control.IsLoadedInternal) control.ApplyTemplate();
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if (control.IsEnabledChanged != null) control.IsEnabledChanged(control, e);
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
        protected virtual void OnMouseWheel(MouseWheelEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }

        internal void OnMouseLeftButtonDownInternal(MouseButtonEventArgs e) { this.OnMouseLeftButtonDown(e); }
        internal void OnMouseLeftButtonUpInternal(MouseButtonEventArgs e) { this.OnMouseLeftButtonUp(e); }
        internal void OnMouseMoveInternal(MouseEventArgs e) { this.OnMouseMove(e); }
        internal void OnMouseEnterInternal(MouseEventArgs e) { this.OnMouseEnter(e); }
        internal void OnMouseLeaveInternal(MouseEventArgs e) { this.OnMouseLeave(e); }
        internal void OnMouseWheelInternal(MouseWheelEventArgs e) { this.OnMouseWheel(e); }
        internal void OnKeyDownInternal(KeyEventArgs e) { this.OnKeyDown(e); }
        internal void OnKeyUpInternal(KeyEventArgs e) { this.OnKeyUp(e); }
        internal void OnGotFocusInternal(RoutedEventArgs e) { this.OnGotFocus(e); }
        internal void OnLostFocusInternal(RoutedEventArgs e) { this.OnLostFocus(e); }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        public object Content { get { return this.GetValue(ContentProperty); } set { this.SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)this.GetValue(ContentTemplateProperty); } set { this.SetValue(ContentTemplateProperty, value); } }

        internal override bool HasDefaultTree { get { return true; } }

        internal override FrameworkElement CreateDefaultTree() { return new ContentPresenter { TemplatedParent = this }; }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ContentControl)d;
            var oldElement = e.OldValue as FrameworkElement;
            if (oldElement != null && oldElement.Parent == control) oldElement.Parent = null;
            var newElement = e.NewValue as FrameworkElement;
            if (newElement != null) newElement.Parent = control;
            LayoutManager.Invalidate();
            control.OnContentChanged(e.OldValue, e.NewValue);
        }
    }

    /// <summary>Shows a content: an element as it is, else its template's tree, else its text.</summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), null);
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), null);

        private object shownContent;
        private DataTemplate shownTemplate;
        private UIElement child;

        public object Content { get { return this.GetValue(ContentProperty); } set { this.SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)this.GetValue(ContentTemplateProperty); } set { this.SetValue(ContentTemplateProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                this.EnsureChild();
                if (this.child != null) yield return this.child;
            }
        }

        private void EnsureChild()
        {
            var owner = this.TemplatedParent as ContentControl;
            bool own = owner == null || this.HasLocalValue(ContentProperty);
            object content = own ? this.Content : owner.Content;
            DataTemplate template = this.HasLocalValue(ContentTemplateProperty) || owner == null ? this.ContentTemplate : owner.ContentTemplate;
            // An element content that another parent took meanwhile comes back here.
            if (content == this.shownContent && template == this.shownTemplate && ((this.child != null && this.child.VisualParent == this) || content == null)) return;
            if (this.child != null && this.child.VisualParent == this) Detach(this.child);
            this.shownContent = content;
            this.shownTemplate = template;
            if (content is UIElement)
            {
                this.child = (UIElement)content;
            }
            else if (template != null)
            {
                var root = template.LoadContent() as FrameworkElement;
                if (root != null) root.DataContext = content;
                this.child = root;
            }
            else
            {
                this.child = content == null ? null : new TextBlock { Text = content.ToString() };
            }
            if (this.child != null) Attach(this, this.child);
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(OnContentChanged));

        public UIElement Content { get { return (UIElement)this.GetValue(ContentProperty); } set { this.SetValue(ContentProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { if (this.Content != null) yield return this.Content; }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UserControl)d;
            if (e.OldValue != null) Detach((UIElement)e.OldValue);
            var element = e.NewValue as FrameworkElement;
            if (element != null) element.Parent = control;
            Attach(control, (UIElement)e.NewValue);
        }
    }

    /// <summary>The items of an ItemsControl.</summary>
    public class ItemCollection : ObservableCollection<object>
    {
    }

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);

        private readonly ItemCollection items = new ItemCollection();
        private readonly ItemContainerGenerator generator;

        public ItemsControl()
        {
            this.generator = new ItemContainerGenerator(this);
            this.items.CollectionChanged += this.Items_CollectionChanged;
        }

        public ItemCollection Items { get { return this.items; } }
        public ItemContainerGenerator ItemContainerGenerator { get { return this.generator; } }
        public System.Collections.IEnumerable ItemsSource { get { return (System.Collections.IEnumerable)this.GetValue(ItemsSourceProperty); } set { this.SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)this.GetValue(ItemTemplateProperty); } set { this.SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)this.GetValue(ItemsPanelProperty); } set { this.SetValue(ItemsPanelProperty, value); } }

        /// <summary>The panel of the ItemsPresenter that shows the containers.</summary>
        internal Panel ItemsHost { get; set; }

        internal override bool HasDefaultTree { get { return true; } }

        internal override FrameworkElement CreateDefaultTree() { return new ItemsPresenter { TemplatedParent = this }; }

        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }

        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var presenter = element as ContentPresenter;
            if (presenter != null) { presenter.Content = item; presenter.ContentTemplate = this.ItemTemplate; }
            var control = element as ContentControl;
            if (control != null && control != item) { control.Content = item; if (this.ItemTemplate != null) control.ContentTemplate = this.ItemTemplate; }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var old = this.generator.Containers.ToList();
            var olds = old.Select(c => c.Item2).ToList();
            this.generator.Containers.Clear();
            foreach (object item in this.items)
            {
                int i = olds.IndexOf(item);
                if (i >= 0 && old[i] != null) { this.generator.Containers.Add(old[i]); olds[i] = null; old[i] = null; continue; }
                DependencyObject container = this.IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : this.GetContainerForItemOverride();
                this.generator.Containers.Add(Tuple.Create(container, item));
                this.PrepareContainerForItemOverride(container, item);
            }
            foreach (var gone in old) if (gone != null) this.ClearContainerForItemOverride(gone.Item1, gone.Item2);
            this.RefreshItemsHost();
            this.OnItemsChanged(e);
        }

        internal void RefreshItemsHost()
        {
            if (this.ItemsHost == null) return;
            this.ItemsHost.Children.Clear();
            foreach (var c in this.generator.Containers)
            {
                var element = c.Item1 as UIElement;
                if (element != null) this.ItemsHost.Children.Add(element);
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            control.items.Clear();
            // Setting ItemsSource copies the new sequence into Items just once. Later changes to
            // the source collection are not followed, and Items stays writable. Silverlight
            // instead tracks a source that raises collection-change notifications, and it throws
            // InvalidOperationException when Items is changed while ItemsSource is in use.
            if (e.NewValue != null) foreach (object item in (System.Collections.IEnumerable)e.NewValue) control.items.Add(item);
        }
    }

    public class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        /// <summary>Each item's container, in the items' order.</summary>
        internal List<Tuple<DependencyObject, object>> Containers = new List<Tuple<DependencyObject, object>>();

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < this.Containers.Count ? this.Containers[index].Item1 : null;
        }

        public int IndexFromContainer(DependencyObject container)
        {
            if (container == null) throw new ArgumentNullException("container");
            return this.Containers.FindIndex(c => c.Item1 == container);
        }
    }

    /// <summary>Hosts the containers of the ItemsControl whose template holds it.</summary>
    public class ItemsPresenter : FrameworkElement
    {
        private Panel panel;

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                var owner = this.TemplatedParent as ItemsControl;
                if (this.panel == null && owner != null)
                {
                    this.panel = (owner.ItemsPanel != null ? owner.ItemsPanel.LoadContent() as Panel : null) ?? new StackPanel();
                    Attach(this, this.panel);
                    owner.ItemsHost = this.panel;
                    owner.RefreshItemsHost();
                }
                if (this.panel != null) yield return this.panel;
            }
        }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), new PropertyMetadata(OnHeaderChanged));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedItemsControl), null);

        public object Header { get { return this.GetValue(HeaderProperty); } set { this.SetValue(HeaderProperty, value); } }
        public DataTemplate HeaderTemplate { get { return (DataTemplate)this.GetValue(HeaderTemplateProperty); } set { this.SetValue(HeaderTemplateProperty, value); } }

        protected virtual void OnHeaderChanged(object oldHeader, object newHeader) { }

        /// <summary>A container that is itself headered takes a data item as its header, shown with the ItemTemplate.</summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as HeaderedItemsControl;
            if (container != null && container != item)
            {
                container.Header = item;
                if (this.ItemTemplate != null) container.HeaderTemplate = this.ItemTemplate;
            }
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HeaderedItemsControl)d).OnHeaderChanged(e.OldValue, e.NewValue);
        }
    }
}
