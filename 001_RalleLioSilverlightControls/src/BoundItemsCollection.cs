using System.Collections.ObjectModel;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a collection of the fields, value fields or field filters that the grid binds
    /// to its data source.
    /// </summary>
    /// <typeparam name="T">The type of the bound items.</typeparam>
    public class BoundItemsCollection<T> : ObservableCollection<T>
    {
    }
}
