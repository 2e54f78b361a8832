using System.Collections;
using System.Collections.Generic;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents the child items of a hierarchy item, or the top items of a hierarchy. The items
    /// keep the order they were added in; the rendered order puts the fixed items first and is
    /// the order that sorting changes.
    /// </summary>
    public class HierarchyItemsCollection : IEnumerable<HierarchyItem>
    {
        /// <summary>
        /// Holds the items, the rendered items and the sort and filter flags.
        /// </summary>
        private CollectionStorage storage = new CollectionStorage();

        private HierarchyItem ownerItem;
        private Hierarchy ownerHierarchy;

        /// <summary>
        /// The count of the fixed items, which lead the rendered items.
        /// </summary>
        private int fixedItemsCount;

        /// <summary>
        /// Constructs new instance of the <see cref="HierarchyItemsCollection"/> class
        /// </summary>
        /// <param name="ownerItem">The item whose children the collection holds; null for the top items of a hierarchy.</param>
        /// <param name="ownerHierarchy">The hierarchy the items belong to.</param>
        internal HierarchyItemsCollection(HierarchyItem ownerItem, Hierarchy ownerHierarchy)
        {
            this.ownerItem = ownerItem;
            this.ownerHierarchy = ownerHierarchy;
        }

        #region Properties

        /// <summary>
        /// Gets the item whose children the collection holds; null for the top items of a hierarchy.
        /// </summary>
        public HierarchyItem OwnerItem
        {
            get { return this.ownerItem; }
        }

        /// <summary>
        /// Gets the hierarchy the items belong to.
        /// </summary>
        public Hierarchy OwnerHierarchy
        {
            get { return this.ownerHierarchy; }
        }

        /// <summary>
        /// Gets the count of the items.
        /// </summary>
        public int Count
        {
            get { return this.storage.items.Count; }
        }

        /// <summary>
        /// Gets the item at the specified index, in the order the items were added.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        public HierarchyItem this[int index]
        {
            get { return this.storage.items[index]; }
        }

        /// <summary>
        /// Gets the items in the order they are rendered: fixed items first, then the others in
        /// their sorted or added order.
        /// </summary>
        internal List<HierarchyItem> ItemsRendered
        {
            get { return this.storage.itemsRendered; }
        }

        /// <summary>
        /// Gets the count of the fixed items.
        /// </summary>
        public int FixedItemsCount
        {
            get { return this.fixedItemsCount; }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether the items are sorted.
        /// </summary>
        internal bool isSorted
        {
            get { return this.storage.isSorted; }
            set { this.storage.isSorted = value; }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether the items are filtered.
        /// </summary>
        internal bool isFiltered
        {
            get { return this.storage.isFiltered; }
            set { this.storage.isFiltered = value; }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether the rendered order follows the last sort.
        /// </summary>
        internal bool isSortOrderInSync
        {
            get { return this.storage.isSortOrderInSync; }
            set { this.storage.isSortOrderInSync = value; }
        }

        /// <summary>
        /// Gets/Sets a value indicating whether the filters were applied on the current items.
        /// </summary>
        internal bool isFilteringInSync
        {
            get { return this.storage.isFilteringInSync; }
            set { this.storage.isFilteringInSync = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new item with the specified text at the end of the collection.
        /// </summary>
        /// <param name="text">The text of the new item.</param>
        /// <returns>The new item.</returns>
        public HierarchyItem Add(string text)
        {
            HierarchyItem item = new HierarchyItem(text, this.ownerItem, this.ownerHierarchy, this);
            this.storage.items.Add(item);
            this.storage.itemsRendered.Add(item);
            item.SetItemIndex(this.storage.itemsRendered.Count - 1);
            // A new item is not in the sorted place yet.
            if (this.storage.isSorted)
            {
                this.storage.isSortOrderInSync = false;
            }
            this.OnItemsChanged();
            return item;
        }

        /// <summary>
        /// Removes the item at the specified index, in the order the items were added.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        public void RemoveAt(int index)
        {
            HierarchyItem item = this.storage.items[index];
            this.storage.items.RemoveAt(index);
            this.storage.itemsRendered.Remove(item);
            if (item.Fixed)
            {
                this.fixedItemsCount--;
            }
            this.UpdateItemIndexes();
            this.OnItemsChanged();
        }

        /// <summary>
        /// Removes all the items.
        /// </summary>
        public void Clear()
        {
            this.storage.items.Clear();
            this.storage.itemsRendered.Clear();
            this.fixedItemsCount = 0;
            this.storage.isSorted = false;
            this.storage.isSortOrderInSync = true;
            this.OnItemsChanged();
        }

        /// <summary>
        /// Makes room for the specified count of items, so that adding many items does not grow
        /// the storage step by step.
        /// </summary>
        /// <param name="count">The count of the items to make room for.</param>
        public void Reserve(int count)
        {
            if (this.storage.items.Capacity < count)
            {
                this.storage.items.Capacity = count;
                this.storage.itemsRendered.Capacity = count;
            }
        }

        /// <summary>
        /// Rebuilds the rendered order from the added order: the fixed items first, then the
        /// others. Any sorted order is dropped.
        /// </summary>
        internal void RePopulateRenderedItemsBasedOnFixedState()
        {
            List<HierarchyItem> rendered = this.storage.itemsRendered;
            rendered.Clear();
            foreach (HierarchyItem item in this.storage.items)
            {
                if (item.Fixed)
                {
                    rendered.Add(item);
                }
            }
            this.fixedItemsCount = rendered.Count;
            foreach (HierarchyItem item in this.storage.items)
            {
                if (!item.Fixed)
                {
                    rendered.Add(item);
                }
            }
            this.UpdateItemIndexes();
            if (this.ownerHierarchy != null)
            {
                this.ownerHierarchy.PreRenderRequired = true;
            }
        }

        /// <summary>
        /// Moves an item whose fixed state changed to the end of the fixed items, when it became
        /// fixed, or just after them, when it no longer is. The other items keep their order.
        /// </summary>
        /// <param name="item">The item whose fixed state changed.</param>
        internal void OnItemFixedChanged(HierarchyItem item)
        {
            List<HierarchyItem> rendered = this.storage.itemsRendered;
            if (!rendered.Remove(item))
            {
                return;
            }
            if (item.Fixed)
            {
                rendered.Insert(this.fixedItemsCount, item);
                this.fixedItemsCount++;
            }
            else
            {
                this.fixedItemsCount--;
                rendered.Insert(this.fixedItemsCount, item);
            }
            this.UpdateItemIndexes();
            if (this.ownerHierarchy != null)
            {
                this.ownerHierarchy.PreRenderRequired = true;
            }
        }

        /// <summary>
        /// Gives each item its index in the rendered order.
        /// </summary>
        private void UpdateItemIndexes()
        {
            List<HierarchyItem> rendered = this.storage.itemsRendered;
            for (int i = 0; i < rendered.Count; i++)
            {
                rendered[i].SetItemIndex(i);
            }
        }

        /// <summary>
        /// Tells the hierarchy that its items changed: the layout and the column count must be
        /// worked out again, and the filters applied on the new items.
        /// </summary>
        private void OnItemsChanged()
        {
            Hierarchy hierarchy = this.ownerHierarchy;
            if (hierarchy == null)
            {
                return;
            }
            hierarchy.PreRenderRequired = true;
            hierarchy.ColumnsCountRequresUpdate = true;
            if (hierarchy.Filters.Count > 0)
            {
                hierarchy.Items.isFilteringInSync = false;
                hierarchy.SummaryItems.isFilteringInSync = false;
            }
        }

        /// <summary>
        /// Returns an enumerator over the items, in the order they were added.
        /// </summary>
        public IEnumerator<HierarchyItem> GetEnumerator()
        {
            return this.storage.items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator over the items, in the order they were added.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.storage.items.GetEnumerator();
        }

        #endregion
    }
}
