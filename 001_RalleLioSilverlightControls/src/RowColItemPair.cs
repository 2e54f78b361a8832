/*
 * Holds one row hierarchy item and one column hierarchy item together as a pair.
 */
namespace RalleLio.Silverlight.Controls
{
    internal class RowColItemPair
    {
        public HierarchyItem RowItem;
        public HierarchyItem ColItem;

        /// <summary>
        /// Stores both arguments as given, without checking either for null.
        /// </summary>
        public RowColItemPair(HierarchyItem rowItem, HierarchyItem colItem)
        {
            RowItem = rowItem;
            ColItem = colItem;
        }
    }
}
