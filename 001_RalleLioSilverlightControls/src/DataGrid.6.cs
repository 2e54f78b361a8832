using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Browser;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a class used to describe filter for grid column with BoundDataField set.
    /// </summary>
    public class BoundFieldFilter
    {
        /// <summary>
        /// Initializes a new instance of the BoundFieldFilter class.
        /// </summary>
        public BoundFieldFilter()
        {
            // Created once and given a private setter, so Filters is never null and is edited in
            // place. Code holding the collection keeps seeing the same instance.
            Filters = new ObservableCollection<IFilterBase>();
        }

        /// <summary>
        /// Gets or sets the name of the bound data field.
        /// </summary>
        public string DataField
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the collection of filters for the current bound data field.
        /// </summary>
        public ObservableCollection<IFilterBase> Filters
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Provides data for some events raised by the DataGrid control that work with BoundField.
    /// </summary>
    public class BoundFieldEventArgs : EventArgs
    {
        private BoundField boundField;
        private HierarchyItem hierarchyItem;
        private DataGrid gridControl;

        /// <summary>
        /// Initializes a new instance of the BoundFieldEventArgs class.
        /// </summary>
        /// <param name="hierarchyItem">The HierarchyItem that fires the event.</param>
        /// <param name="boundField">The BoundField that is used by the specified HierarchyItem.</param>
        /// <param name="gridControl">The GridControl that contains the specified HierarchyItem.</param>
        public BoundFieldEventArgs(HierarchyItem hierarchyItem, BoundField boundField, DataGrid gridControl)
        {
            this.hierarchyItem = hierarchyItem;
            this.boundField = boundField;
            this.gridControl = gridControl;
        }

        /// <summary>
        /// Gets the referenced BoundField object.
        /// </summary>
        public BoundField BoundField
        {
            get
            {
                return boundField;
            }
        }

        /// <summary>
        /// Gets the index of the referenced BoundField instance.
        /// </summary>
        public int BoundFieldIndex
        {
            get
            {
                // Reads through the HierarchyItem given to the constructor, which is not checked
                // for null. A null item therefore throws here, not at construction.
                return hierarchyItem.BoundFieldIndex;
            }
        }

        /// <summary>
        /// Gets the referenced HierarchyItem object.
        /// </summary>
        public HierarchyItem HierarchyItem
        {
            get
            {
                return hierarchyItem;
            }
        }

        /// <summary>
        /// Gets the referenced DataGrid object.
        /// </summary>
        public DataGrid GridControl
        {
            get
            {
                return gridControl;
            }
        }
    }

    /// <summary>
    /// Represents a field that can be bound to a data source.
    /// </summary>
    public class BoundField
    {
        /// <summary>
        /// Specifies the displayed text of the current BoundField.
        /// </summary>
        protected string text = null;

        /// <summary>
        /// Specifies the bound datafield of the current BoundField.
        /// </summary>
        protected string dataField = null;

        /// <summary>
        /// Initializes a new instance of the BoundField class.
        /// </summary>
        public BoundField()
        {
        }

        /// <summary>
        /// Initializes a new instance of the BoundField class.
        /// </summary>
        /// <param name="text">The name of the current BoundField that will be displayed in the column header.</param>
        /// <param name="dataField">The bound data field of the current BoundField.</param>
        public BoundField(string text, string dataField)
        {
            this.text = text;
            this.dataField = dataField;
        }

        /// <summary>
        /// Gets or sets the name of the current BoundField that will be displayed in the column header.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// Gets and sets the bound data field of the current BoundField.
        /// </summary>
        public string DataField
        {
            get
            {
                return dataField;
            }
            set
            {
                dataField = value;
            }
        }

        /// <summary>
        /// Gets or sets the cell template of the current BoundField.
        /// </summary>
        public DataTemplate CellDataTemplate
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the edit template of the current BoundField.
        /// </summary>
        public DataTemplate CellEditTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the EditorActivationFlags object that defines the activation gestures for the CellEditTemplate editor.
        /// </summary>
        public EditorActivationFlags CellEditorActivationFlags
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the EditorActivationFlags object that defines the deactivation gestures for the CellEditTemplate editor.
        /// </summary>
        public EditorActivationFlags CellEditorDeActivationFlags
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the style that is applied to the cell, that corresponds to the specified BoundField.
        /// </summary>
        public Style CellStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the DataTemplate that is applied to the caption of the column, that corresponds to this BoundField.
        /// </summary>
        public DataTemplate DataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether filter button should be rendered for the current BoundField.
        /// </summary>
        public bool AllowFiltering
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Style object used to apply style to the column.
        /// </summary>
        public Style Style
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the GridItemSortMode of the current BoundField.
        /// </summary>
        public GridItemSortMode SortMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the width of the current BoundField.
        /// </summary>
        public double Width
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Represents special BoundField that is used for displayng pivoted value columns.
    /// </summary>
    public class BoundValueField : BoundField 
    {
        private PivotFieldFunction pivotFunction;

        /// <summary>
        /// Initializes a new instance of the BoundValueField class.
        /// </summary>
        public BoundValueField() 
        {
            // A plain BoundField starts both strings as null. This parameterless constructor
            // starts them as empty strings, with Sum as the function.
            text = "";
            dataField = "";
            pivotFunction = PivotFieldFunction.Sum;
        }

        /// <summary>
        /// Initializes a new instance of the BoundValueField class.
        /// </summary>
        /// <param name="text">The name of the current BoundValueField that will be displayed in the column header.</param>
        /// <param name="dataField">The bound data field of the current BoundValueField.</param>
        /// <param name="function">The PivotFunction used by the current BoundValueField.</param>
        public BoundValueField(string text, string dataField, PivotFieldFunction function)
            : base(text, dataField)
        {
            // text and dataField come from the base constructor unchanged, so null arguments stay
            // null.
            pivotFunction = function;
        }

        /// <summary>
        /// Gets or sets the pivot function of the current BoundValueField.
        /// </summary>
        public PivotFieldFunction Function
        {
            get
            {
                return pivotFunction;
            }
            set
            {
                pivotFunction = value;
            }
        }
    }

    /// <summary>
    /// Implements queue for reusable elements.
    /// </summary>
    internal class ObjectsQueue
    {
        /// <summary>
        /// One FIFO queue per Type key. Pop or Push creates a key's queue on first use, and nothing
        /// removes it.
        /// </summary>
        private Dictionary<Type, Queue<object>> queues = new Dictionary<Type, Queue<object>>();

        /// <summary>
        /// Pops object of the specified instance if there are any objects of that queue.
        /// </summary>
        /// <param name="type">The queue to pop the instance from.</param>
        public object Pop(Type type)
        {
            Queue<object> queue = null;

            // Asking for an unknown type creates its empty queue as a side effect. A null return
            // means there is nothing to reuse, and the caller must build a new instance.
            if (!queues.ContainsKey(type))
            {
                queues.Add(type, new Queue<object>());
            }
            queue = queues[type];

            if (queue.Count == 0)
            {
                return null;
            }

            return queue.Dequeue();
        }

        /// <summary>
        /// Puts the specified instance into the proper queue.
        /// </summary>
        /// <param name="type">The queue to add the object into.</param>
        /// <param name="obj">The instance to put in the queue.</param>
        public void Push(Type type, object obj)
        {
            Queue<object> queue = null;

            // The type is used as the key exactly as given, and obj is not checked against it.
            // Pop(type) therefore returns whatever was pushed under that key, oldest first.
            if (!queues.ContainsKey(type))
            {
                queues.Add(type, new Queue<object>());
            }

            queue = queues[type];
            queue.Enqueue(obj);
        }

        /// <summary>
        /// Accepts visibility state for the objects in the proper queue.
        /// </summary>
        /// <param name="type">The queue to mofify the objects in.</param>
        /// <param name="visibility">The visibility value to use as visibility state.</param>
        public void EnsureVisibilityState(Type type, Visibility visibility)
        {
            Queue<object> queue = null;

            // Unlike Pop and Push, this never creates a queue. An unknown type is a no-op, and
            // queued items that are not UIElements are skipped.
            if (queues.ContainsKey(type))
            {
                //if there is queue of that type prepare it for rendering
                queue = queues[type];
            }

            if (queue == null)
                return;

            foreach (object item in queue) 
            {
                if (item is UIElement)
                {
                    ((UIElement)item).Visibility = visibility;
                }
            }
        }
    }

    /// <summary>
    /// Describes element that is added to given container.
    /// </summary>
    internal class RenderedElement
    {
        /// <summary>
        /// Plain mutable record. RenderingManager restamps RenderCycle on every use, but it does
        /// not refresh position, size, AppliedTemplate or Tag when the element is reused.
        /// </summary>
        public UIElement Element;
        public double X;
        public double Y;
        public double Width;
        public double Height;
        public long RenderCycle;
        public object Owner;
        public DataTemplate AppliedTemplate;
        public object Tag;
    }

    /// <summary>
    /// Encapsulates a rendering logic generic for any VirtualItem object.
    /// </summary>
    /// <typeparam name="T">The type of elements that need to be rendered.</typeparam>
    internal class RenderingManager<T>
    {
        /// <summary>
        /// Recycling moves an element from items to recycleQueue, and Query moves it back under a
        /// new key.
        /// </summary>
        private Dictionary<T, RenderedElement> items = new Dictionary<T, RenderedElement>();
        /// <summary>
        /// Starts at -1 so that the first RenderStart yields cycle 0. An element added before any
        /// RenderStart carries -1, and the first RenderComplete recycles it unless it was updated.
        /// </summary>
        private long renderCycle = -1;
        /// <summary>
        /// Holds collapsed elements that are still children of parentCanvas. Query hands them out
        /// for keys that have no element yet.
        /// </summary>
        private Queue<RenderedElement> recycleQueue = new Queue<RenderedElement>();
        private Canvas parentCanvas;
        private Rect rectVirtual = new Rect();
        private Rect rectBounds = new Rect();
        private bool allowRecycle = true;
        private List<T> listRecycle = new List<T>();
        private Point scrollOffset = new Point();

        /// <summary>
        /// Gets or sets the Canvas that contains the rendered elements.
        /// </summary>
        public Canvas ParentCanvas
        {
            get
            {
                return parentCanvas;
            }
            set
            {
                //if parent is the same just keep old rendered objects
                //in case the grid was clipped or something
                if (parentCanvas != value)
                {
                    parentCanvas = value;
                    items.Clear();
                    recycleQueue.Clear();
                }
            }
        }

        /// <summary>
        /// Gets or sets the virtual bound of the RenderingManager.
        /// </summary>
        public Rect VirtualBound
        {
            get
            {
                return rectVirtual;
            }
            set
            {
                rectVirtual = value;
            }
        }

        /// <summary>
        /// Gets or sets the bounds of the RenderingManager.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                return rectBounds;
            }
            set
            {
                rectBounds = value;
            }
        }

        /// <summary>
        /// Returns the associated within RenderingManager instance of RenderedElement that corresponds to the specified valued.
        /// </summary>
        /// <param name="key">The value that identifies the associated rendered element.</param>
        public RenderedElement Query(T key)
        {
            lock (this)
            {
                if (!items.ContainsKey(key))
                {
                    // see if recycled item is available
                    if (recycleQueue.Count == 0)
                    {
                        return null;
                    }

                    // The recycle queue is not split by type or template. A recycled element keeps
                    // the X, Y, size, AppliedTemplate, Owner and Tag of its last use, so the
                    // caller must reset whatever it relies on.
                    RenderedElement elem = recycleQueue.Dequeue();
                    
                    elem.Element.Visibility = Visibility.Visible;

                    // Stamping the current cycle keeps this element out of the recycle pass at
                    // RenderComplete.
                    elem.RenderCycle = renderCycle;

                    // Recycled elements are only collapsed and never taken off the canvas, so they
                    // are normally still children. This check keeps the same element from being
                    // added twice.
                    if (!parentCanvas.Children.Contains(elem.Element))
                    {
                        parentCanvas.Children.Add(elem.Element);
                    }

                    // Add cannot collide here, because the key was just found absent under the
                    // same lock.
                    items.Add(key, elem);

                    return elem;
                }
                else
                {                    
                    // A hit does not restamp RenderCycle or change Visibility. The caller must
                    // still pass this element to Update, or RenderComplete will collapse and
                    // recycle it at the end of the cycle.
                    return items[key];
                }
            }
        }

        /// <summary>
        /// Adds a new RenderedElement within the RenderingManager.
        /// </summary>
        /// <param name="key">The associated key.</param>
        /// <param name="owner">The owner of the to be rendered element.</param>
        /// <param name="element">The element to render.</param>
        /// <param name="X">The X location for rendering.</param>
        /// <param name="Y">The Y location for rendering.</param>
        /// <param name="Width">The Width of the element to render.</param>
        /// <param name="Height">The Height of the element to render.</param>
        public RenderedElement AddNew(T key, object owner, UIElement element, double X, double Y, double Width, double Height)
        {
            lock (this)
            {
                RenderedElement re = new RenderedElement();
                re.Element = element;
                re.X = X;
                re.Y = Y;
                re.Width = Width;
                re.Height = Height;
                re.RenderCycle = renderCycle;
                re.Owner = owner;
                re.AppliedTemplate = null;

                if (!parentCanvas.Children.Contains(re.Element))
                {
                    parentCanvas.Children.Add(re.Element);
                }

                // The indexer replaces any entry already held for this key instead of throwing as
                // Add would. The replaced element is not removed from the canvas here.
                items[key] = re;

                return re;
            }
        }

        /// <summary>
        /// Updates the specified RenderedElement within the RenderingManager.
        /// </summary>
        /// <param name="re">The RenderedElement to update.</param>
        /// <param name="owner">The value that identifies this element.</param>
        public void Update(RenderedElement re, object owner)
        {
            // make the element visible if necessary (for recycled element)
            if (re.Element.Visibility != Visibility.Visible)
                re.Element.Visibility = Visibility.Visible;
            
            // Every element kept in a cycle must go through AddNew, Update or the recycled path of
            // Query between RenderStart and RenderComplete. Any element whose stamp differs from
            // renderCycle is collapsed when the cycle completes.
            re.RenderCycle = renderCycle;
            re.Owner = owner;
        }

        /// <summary>
        /// Gets or sets a boolean value that indicates whether the elements can be recycled.
        /// </summary>
        public bool AllowRecycle
        {
            get
            {
                return allowRecycle;
            }
            set
            {
                allowRecycle = value;
            }
        }

        private bool isInCycle = false;
        /// <summary>
        /// Indicates to the RenderingManager the start of a new rendering cycle.
        /// </summary>
        public void RenderStart()
        {
            isInCycle = true;
            // Bumping the counter invalidates every stamp at once.
            renderCycle++;
        }

        /// <summary>
        /// Indicates to the RenderingManager the completing of a rendering cycle.
        /// </summary>
        public void RenderComplete()
        {
            # region Recycle elements that were not rendered in the current cycle
            listRecycle.Clear();
            foreach (KeyValuePair<T, RenderedElement> k in items)
            {

                if (k.Value.RenderCycle != renderCycle)
                {
                    listRecycle.Add(k.Key);
                }
            }

            // The keys are collected in a first pass and removed in this second one, because
            // removing from a Dictionary while enumerating it throws InvalidOperationException.
            // listRecycle is a field so that the buffer is reused each cycle rather than
            // allocated.
            foreach (T k in listRecycle)
            {
                RenderedElement elem = items[k];
                // Unused elements are hidden even when recycling is off.
                elem.Element.Visibility = Visibility.Collapsed;

                // With AllowRecycle false, the collapsed element stays in items under its old key.
                // A later Query for that key returns it still collapsed, until Update makes it
                // visible again.
                if (allowRecycle)
                {
                    recycleQueue.Enqueue(elem);
                    items.Remove(k);
                }

            }
            #endregion             

            isInCycle = false;
        }

        /// <summary>
        /// Gets or sets the scroll offset of the RenderingManager.
        /// </summary>
        public Point ScrollOffset
        {
            get
            {
                return scrollOffset;
            }
            set
            {
            }
        }
    }

    /// <summary>
    /// Represents a StringFilter.
    /// </summary>
    public class StringFilter : IFilter<string>
    {
        private string filterValue;
        /// <summary>
        /// With this default, a new filter rejects null and empty strings and accepts every other
        /// string.
        /// </summary>
        private StringFilterComparisonOperator comparisonOperator = StringFilterComparisonOperator.NOT_EMPTY;

        #region IFilter Members

        bool IFilterBase.Evaluate(object value)
        {
            // Null and DBNull match only the NULL operator. Every other operator, NOT_NULL
            // included, rejects them.
            if (value == null || value == DBNull.Value)
            {
                if (comparisonOperator == StringFilterComparisonOperator.NULL)
                    return true;
                else
                    return false;
            }

            string src = "";

            try
            {
                // A value that is not a string makes this cast throw, and the catch then lets that
                // value pass whatever the operator.
                src = (string)value;
            }
            catch (Exception)
            {
                return true;
            }

            System.Text.RegularExpressions.Match res;

            switch (comparisonOperator)
            {
                case StringFilterComparisonOperator.CONTAINS:
                    // Value must be non-null for CONTAINS, DOES_NOT_CONTAIN, STARTS_WITH and
                    // ENDS_WITH, because these string methods throw ArgumentNullException on a
                    // null argument. All four comparisons are case-sensitive.
                    return src.Contains(filterValue);
                case StringFilterComparisonOperator.DOES_NOT_CONTAIN:
                    return !src.Contains(filterValue);
                case StringFilterComparisonOperator.EMPTY:
                    return src == string.Empty;
                case StringFilterComparisonOperator.NOT_EMPTY:
                    return src != string.Empty;
                case StringFilterComparisonOperator.NOT_NULL:
                    // Null inputs have already returned, so every string that reaches this point
                    // is accepted.
                    return src != null;
                case StringFilterComparisonOperator.REGEX:
                    // Value is used as a regular expression pattern, and an invalid pattern throws
                    // ArgumentException out of Evaluate. The match is not anchored, so the pattern
                    // "ab" accepts "xaby".
                    res = System.Text.RegularExpressions.Regex.Match(src, filterValue);

                    return res.Success;
                case StringFilterComparisonOperator.STARTS_WITH:
                    return src.StartsWith(filterValue);
                case StringFilterComparisonOperator.ENDS_WITH:
                    return src.EndsWith(filterValue);

                // The NULL operator applied to a non-null string also lands here, and the string
                // is rejected.
                default:
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the compare value.
        /// </summary>
        public string Value
        {
            get
            {
                return filterValue;
            }
            set
            {
                filterValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the comparison operator.
        /// </summary>
        public StringFilterComparisonOperator ComparisonOperator
        {
            get
            {
                return comparisonOperator;
            }
            set
            {
                comparisonOperator = value;
            }
        }
    }

    /// <summary>
    /// Represents a NumericFilter.
    /// </summary>
    public class NumericFilter : IFilter<double?>
    {
        private double? filterValue;
        private NumericComparisonOperator comparisonOperator;

        /// <summary>
        /// Evaluates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        bool IFilterBase.Evaluate(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                if (comparisonOperator == NumericComparisonOperator.NOT_NULL)
                {
                    return false;
                }
                else if (comparisonOperator == NumericComparisonOperator.NULL)
                {
                    return true;
                }

                return false;
            }

            // The null checks run before parsing, so NULL and NOT_NULL decide on presence alone
            // and never look at Value.
            if (comparisonOperator == NumericComparisonOperator.NULL)
            {
                return false;
            }
            else if (comparisonOperator == NumericComparisonOperator.NOT_NULL)
            {
                return true;
            }

            double src = 0;

            try
            {
                // The value is round-tripped through its text with the current culture, so any
                // type whose ToString parses as a double is compared numerically. Text that does
                // not parse is rejected. Empty text is the exception: it leaves src at 0, so with
                // EQUAL and a Value of 0 such a value passes.
                src = double.Parse(value.ToString());
            }
            catch (Exception)
            {
                if (value.ToString() != "")
                    return false;
            }

            switch (comparisonOperator)
            {
                case NumericComparisonOperator.EQUAL:
                    // With a null Value, these lifted comparisons return false for EQUAL and for
                    // every ordering operator, and true for NOT_EQUAL.
                    return src == filterValue;
                case NumericComparisonOperator.NOT_EQUAL:
                    return src != filterValue;
                case NumericComparisonOperator.GREATER_THAN:
                    return src > filterValue;
                case NumericComparisonOperator.GREATER_THAN_OR_EQUAL:
                    return src >= filterValue;
                case NumericComparisonOperator.LESS_THAN:
                    return src < filterValue;
                case NumericComparisonOperator.LESS_THAN_OR_EQUAL:
                    return src <= filterValue;

            }

            // Operators not handled above accept every non-null value.
            return true;
        }

        /// <summary>
        /// Gets or sets the compare value.
        /// </summary>
        public double? Value
        {
            get
            {
                return filterValue;
            }
            set
            {
                filterValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the comparison operator.
        /// </summary>
        public NumericComparisonOperator ComparisonOperator
        {
            get
            {
                return comparisonOperator;
            }
            set
            {
                comparisonOperator = value;
            }
        }
    }

    /// <summary>
    /// Represents a DateTimeFilter.
    /// </summary>
    public class DateTimeFilter : IFilter<DateTime?>
    {
        private DateTime? filterValue;
        private DateTimeComparisonOperator comparisonOperator;


        /// <summary>
        /// Evaluates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        bool IFilterBase.Evaluate(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                if (comparisonOperator == DateTimeComparisonOperator.NOT_NULL)
                {
                    return false;
                }
                else if (comparisonOperator == DateTimeComparisonOperator.NULL)
                {
                    return true;
                }

                return false;
            }

            if (comparisonOperator == DateTimeComparisonOperator.NULL)
            {
                return false;
            }
            else if (comparisonOperator == DateTimeComparisonOperator.NOT_NULL)
            {
                return true;
            }


            // Starts at DateTime.MinValue, so a value whose ToString is empty is compared as
            // MinValue. src is never null after this line.
            DateTime? src = DateTime.MinValue;

            try
            {
                // Round-tripping through ToString and Parse with the current culture drops
                // whatever the default format leaves out. A time of 10:15:30.250 comes back as
                // 10:15:30, so EQUAL against a Value that has milliseconds fails.
                src = DateTime.Parse(value.ToString());
            }
            catch (Exception)
            {
                if (value.ToString() != "")
                    return false;
            }

            switch (comparisonOperator)
            {
                case DateTimeComparisonOperator.EQUAL:
                    // With a null Value, EQUAL rejects and NOT_EQUAL accepts every parsed value.
                    return src == filterValue;
                case DateTimeComparisonOperator.NOT_EQUAL:
                    return src != filterValue;
                case DateTimeComparisonOperator.GREATER_THAN:
                    // Since src is never null here, only a null Value makes the ordering operators
                    // return false.
                    if (src != null && filterValue != null)
                        return ((DateTime)src) > ((DateTime)filterValue);

                    return false;

                case DateTimeComparisonOperator.GREATER_THAN_OR_EQUAL:
                    if (src != null && filterValue != null)
                        return ((DateTime)src) >= ((DateTime)filterValue);

                    return false;
                case DateTimeComparisonOperator.LESS_THAN:
                    if (src != null && filterValue != null)
                        return ((DateTime)src) < ((DateTime)filterValue);

                    return false;
                case DateTimeComparisonOperator.LESS_THAN_OR_EQUAL:
                    if (src != null && filterValue != null)
                        return ((DateTime)src) <= ((DateTime)filterValue);

                    return false;
            }

            // Operators not handled above accept every non-null value.
            return true;
        }

        /// <summary>
        /// Gets or sets the compare value.
        /// </summary>
        public DateTime? Value
        {
            get
            {
                return filterValue;
            }
            set
            {
                filterValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the comparison operator.
        /// </summary>
        public DateTimeComparisonOperator ComparisonOperator
        {
            get
            {
                return comparisonOperator;
            }
            set
            {
                comparisonOperator = value;
            }
        }

    }
}
