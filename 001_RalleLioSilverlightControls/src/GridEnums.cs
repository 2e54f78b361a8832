using System;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Specifies the gestures that activate or deactivate a cell editor. The values can be combined.
    /// </summary>
    [Flags]
    public enum EditorActivationFlags
    {
        /// <summary>
        /// The editor is activated or deactivated from code only.
        /// </summary>
        PROGRAMMATIC = 1,
        /// <summary>
        /// A mouse click on the cell.
        /// </summary>
        MOUSE_CLICK = 2,
        /// <summary>
        /// A mouse click on a cell that is already selected.
        /// </summary>
        MOUSE_CLICK_SELECTED_CELL = 4,
        /// <summary>
        /// A mouse double click on the cell.
        /// </summary>
        MOUSE_DBLCLICK = 8,
        /// <summary>
        /// The mouse entering or leaving the cell.
        /// </summary>
        MOUSE_MOVE = 16
    }

    /// <summary>
    /// Specifies how a hierarchy item is sorted.
    /// </summary>
    public enum GridItemSortMode
    {
        /// <summary>
        /// A click on the item sorts by its values.
        /// </summary>
        Automatic,
        /// <summary>
        /// The item cannot be sorted by the user.
        /// </summary>
        NotSortable
    }

    /// <summary>
    /// Specifies the function that aggregates the values of a pivot value field.
    /// </summary>
    public enum PivotFieldFunction
    {
        /// <summary>
        /// The sum of the values.
        /// </summary>
        Sum,
        /// <summary>
        /// The average of the values.
        /// </summary>
        Average,
        /// <summary>
        /// The product of the values.
        /// </summary>
        Product,
        /// <summary>
        /// The smallest value.
        /// </summary>
        Min,
        /// <summary>
        /// The largest value.
        /// </summary>
        Max,
        /// <summary>
        /// The count of the values.
        /// </summary>
        Count
    }

    /// <summary>
    /// Specifies what the items of a hierarchy are fitted to when they are resized automatically.
    /// </summary>
    public enum AutoResizeMode
    {
        /// <summary>
        /// The items fit their own content.
        /// </summary>
        FitItemContent,
        /// <summary>
        /// The items fit the content of their cells.
        /// </summary>
        FitCellContent,
        /// <summary>
        /// The items fit both their own content and the content of their cells.
        /// </summary>
        FitAll
    }

    /// <summary>
    /// Specifies the side of an item the drop indicator points to while an item is dragged.
    /// </summary>
    public enum ArrowDirection
    {
        /// <summary>
        /// The left half of a column item.
        /// </summary>
        Left,
        /// <summary>
        /// The right half of a column item.
        /// </summary>
        Right,
        /// <summary>
        /// The upper half of a row item.
        /// </summary>
        Up,
        /// <summary>
        /// The lower half of a row item.
        /// </summary>
        Down
    }
}
