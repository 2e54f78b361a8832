/*
 * Rebuilds the grid's row and column hierarchies from the bound data source and computes pivot
 * cell values from the source records. RefreshDataFromDataSource picks one of three layouts: a
 * pivot table when value fields and pivot row or column fields exist and grouping is off, nested
 * row groups when grouping columns are set, and otherwise one column per bound field with one row
 * per record. While building a pivot, it records in hashPivotItemsToTableRows the ascending
 * source-row indices under each hierarchy item, and hashRefItems links each total item to the
 * items it sums. GetCellValueFromDataSource later intersects a row item's and a column item's
 * index lists and aggregates the matching records, so it needs a completed refresh first.
 * Context-menu helpers build sort and filter menus for the item under the mouse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using RalleLio.Silverlight.Utilities;


namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Displays information in customizable column and row sections.
    /// </summary>
    public partial class DataGrid : UserControl
	{
        #region Public Methods
        
        #region Method RefreshDataFromDataSource
       
        /// <summary>
        /// Retrieves data from the bound data source and rebinds the grid.
        /// </summary>
        private void RefreshDataFromDataSource()
        {
            DateTime dtStart = DateTime.Now;
            // Painting stays suspended while the hierarchies are rebuilt, and every exit path
            // clears the flag before calling RefreshInternal so the grid is always repainted.
            PaintSuspended = true;
            // A new map on each refresh means drill-through only sees items and rows produced by
            // this pass.
            this.hashPivotItemsToTableRows = new Dictionary<HierarchyItem, List<int>>();
            // Pivot mode needs at least one value field, at least one row or column pivot field,
            // and grouping switched off; with grouping on, the grouping branch or the flat layout
            // is used.
            bool isBindingToPivotTable = pivotValueFields.Count > 0 &&
                (this.pivotRows.Count > 0 || this.pivotColumns.Count > 0) &&
                isGroupingEnabled == false;

            // All three areas are reset before the empty-source checks, so a missing or empty
            // source leaves an empty grid rather than stale content.
            this.ColumnsHierarchy.Reset();
            this.RowsHierarchy.Reset();
            this.CellsArea.Reset();

            if (ItemsSource == null || boundFields == null || boundFields.Count == 0)
            {
                PaintSuspended = false;
                RefreshInternal();
                return;
            }

            // The enumerator only probes whether the source has any item; the records themselves
            // are then read by index through DataConnection.
            IEnumerator e = ItemsSource.GetEnumerator();
            if (e == null || e.MoveNext() == false)
            {
                PaintSuspended = false;
                RefreshInternal();
                return;
            }

            // filterIndices runs parallel to boundFieldFilters, so filterIndices[cc] pairs with
            // boundFieldFilters[cc]; a filter whose DataField matches no property gets -1 and is
            // ignored when rows are tested.
            int[] filterIndices = new int[boundFieldFilters.Count];
            int filterIndex = 0;
            foreach (BoundFieldFilter bff in boundFieldFilters)
            {
                int propertyIndex = this.GetPropertyIndex(this.DataConnection.DataProperties, bff.DataField);
                filterIndices[filterIndex++] = propertyIndex;
            }

            if (isBindingToPivotTable)
            {
                // Both maps are keyed by the joined path of field values and live for the whole
                // loop, so later records with the same values reuse the items created by earlier
                // ones.
                Dictionary<string, HierarchyItem> hashRows = new Dictionary<string, HierarchyItem>();
                Dictionary<string, HierarchyItem> hashColumns = new Dictionary<string, HierarchyItem>();

                for (int gridRow = 0; gridRow < this.DataConnection.Count; gridRow++)
                {
                    object gridRowValue = this.DataConnection.GetDataItem(gridRow);
                    bool skipGridRow = false;
                    // A record is dropped as soon as any filter rejects it; the loop stops at the
                    // first rejection.
                    for (int cc = 0; skipGridRow == false && cc < filterIndices.Length; cc++)
                    {
                        int propIndex = filterIndices[cc];
                        if (propIndex != -1 && this.IsRowSkipped(gridRowValue,
                            this.DataConnection.DataProperties[propIndex], boundFieldFilters[cc].Filters))
                            skipGridRow = true;
                    }
                    if (skipGridRow == false)
                    {
                        // Value fields go only to the hierarchy chosen by PivotValuesOnRows; the
                        // other hierarchy is built from its pivot fields alone and gets null here.
                        this.AppendPivotHierarchy(gridRow, gridRowValue, hashRows,
                            this.RowsHierarchy, 
                            this.DataConnection.DataProperties, pivotRows,
                            this.PivotValuesOnRows ? pivotValueFields : null);
                        this.AppendPivotHierarchy(gridRow, gridRowValue, hashColumns,
                            this.ColumnsHierarchy, this.DataConnection.DataProperties,
                            pivotColumns, this.PivotValuesOnRows ? null : pivotValueFields);
                    }
                }

                // hashRefItems is emptied before totals are built, because SetupTotals hands it to
                // AddTotals and AddSummaryItemsToTotals then reads and consumes its entries.
                hashRefItems.Clear();

                // Columns totals are set up before rows totals, both sharing hashRefItems.
                if(this.PivotColumnsTotalsEnabled)
                    this.SetupTotals(this.ColumnsHierarchy, this.hashRefItems);
                if (this.PivotRowsTotalsEnabled)
                    this.SetupTotals(this.RowsHierarchy, this.hashRefItems);
                bindingState = GridBindingState.UnboundFieldsDefined;
            }
            else if (this.isGroupingEnabled && this.groupingColumns.Count > 0)
            {
                // One blank, narrow leading column is added per grouping column, its width taken
                // from the compact indent plus two, before the bound columns are generated.
                foreach (BoundField bf in this.groupingColumns)
                {
                    HierarchyItem ri = this.ColumnsHierarchy.Items.Add("");
                    ri.Width = this.RowsHierarchy.CompactStyleRenderingItemsIndent + 2;
                }
           
                // need to regenerate bound value fields since they need to occur in the right order.
                foreach (BoundField bf in boundFields)
                    CreateBoundColumns(bf);

                Dictionary<string, HierarchyItem> hashItemsGroup = new Dictionary<string, HierarchyItem>();
                List<string> arrFieldValues = new List<string>(20);
                PropertyInfo[] propertyCollection = this.DataConnection.DataProperties;

                // get all the property indeces needed.
                int[] propertyIndices = new int[this.groupingColumns.Count];
                // Finds each grouping column's property by name; with no match ii ends equal to
                // the array length, GetBoundFieldValue then returns null, and every record is
                // later left out of the groups.
                for(int i=0;i<this.groupingColumns.Count;i++)
                {
                    int ii = 0;
                    for(;ii<propertyCollection.Length;ii++)
                        if (propertyCollection[ii].Name == this.groupingColumns[i].DataField)
                            break;
                    propertyIndices[i] = ii;
                }
                
                // create the row groups.              
                int rows = this.DataConnection.Count;
                for (int gridRow = 0; gridRow < rows; gridRow++)
                {
                    object gridRowValue = this.DataConnection.GetDataItem(gridRow);
                    bool skipGridRow = false;
                    for (int cc = 0; skipGridRow == false && cc < filterIndices.Length; cc++)
                    {
                        int propIndex = filterIndices[cc];
                        if (propIndex != -1 && this.IsRowSkipped(gridRowValue,
                            this.DataConnection.DataProperties[propIndex], boundFieldFilters[cc].Filters))
                            skipGridRow = true;
                    }
                    if (skipGridRow) continue;

                    // The list is reused for every record to avoid allocating one per row.
                    arrFieldValues.Clear();

                    for (int ii = 0; ii < this.groupingColumns.Count; ii++)
                    {
                        object fieldValue = this.GetBoundFieldValue(gridRowValue, propertyCollection, propertyIndices[ii]);
                        if (fieldValue != null)
                        {
                            string val = fieldValue.ToString();
                            arrFieldValues.Add(val);
                        }
                    }

                    // A record with a null value in any grouping field gets fewer values than
                    // grouping columns and is not placed in any group.
                    if (arrFieldValues.Count != this.groupingColumns.Count)
                        continue;
                    
                    HierarchyItem hi = null;
                    int index = -1;
                    // The key grows level by level, so each level's key includes its ancestors:
                    // grouping columns with hash codes 11 and 22 and values "X" and "Y" give
                    // "_11_X" and then "_11_X_22_Y".
                    string key = "";
                    foreach (string getValue in arrFieldValues)
                    {
                        index++;
                        int hashCode = this.groupingColumns[index].GetHashCode();
                        key = string.Format("{0}_{1}_{2}", key, hashCode, getValue);
                        if (hashItemsGroup.ContainsKey(key))
                            hi = hashItemsGroup[key];
                        else
                        {
                            // The first level is added at the root of the rows hierarchy; each
                            // deeper level is added under the item found or created for the
                            // previous level.
                            if (hi == null)
                                hi = this.rowsHierarchy.Items.Add(getValue);
                            else
                                hi = hi.Items.Add(getValue);
                            // mark the group item as not bound to a data record.
                            hi.BoundFieldIndex = -1;
                            hashItemsGroup[key] = hi;
                            hi.Height = HierarchyItem.DefaultGroupRowItemHeight;
                        }
                    }
                    // The record itself becomes a blank leaf under its deepest group, carrying the
                    // record's index for cell lookups.
                    if (hi != null)
                    {
                        HierarchyItem hi2 = hi.Items.Add("");
                        hi2.BoundFieldIndex = gridRow;
                    }
                }
                bindingState = GridBindingState.AutoBoundFieldsDefined;
            }
            else
            {
                // A column is created for every bound field, but the rows are built only on the
                // first pass so each record gets exactly one row.
                for (int boundFieldIndex = 0; boundFieldIndex < boundFields.Count; boundFieldIndex++)
                {
                    BoundField bf = boundFields[boundFieldIndex];
                    this.CreateBoundColumns(bf);
                    if (boundFieldIndex == 0)
                    {
                        int rows = this.DataConnection.Count;
                        HierarchyItemsCollection coll = this.RowsHierarchy.Items;
                        // Capacity for every record is reserved up front, although filtered
                        // records are not added.
                        coll.Reserve(rows);
                        int addedItems = 0;
                        for (int gridRow = 0; gridRow < rows; gridRow++)
                        {
                            // The record is fetched only when filters exist, since IsRowSkipped is
                            // never reached otherwise.
                            object gridRowValue = (filterIndices.Length > 0) ? this.DataConnection.GetDataItem(gridRow) : null;
                            bool skipGridRow = false;
                            for (int cc = 0; skipGridRow == false && cc < filterIndices.Length; cc++)
                            {
                                int propIndex = filterIndices[cc];
                                if (propIndex != -1 && this.IsRowSkipped(gridRowValue,
                                    this.DataConnection.DataProperties[propIndex], boundFieldFilters[cc].Filters))
                                    skipGridRow = true;
                            }
                            if (skipGridRow == false)
                            {
                                // Row text is a 1-based running count of kept records, so filtered
                                // records leave no gaps: keeping records 0 and 2 gives rows "1"
                                // and "2" with BoundFieldIndex 0 and 2.
                                HierarchyItem item = coll.Add(++addedItems + "");
                                item.BoundFieldIndex = gridRow;
                                // BindField is raised once per row item, with a null bound field
                                // since the row belongs to no column.
                                if (this.BindField != null)
                                    this.BindField(this, new BoundFieldEventArgs(item, null,this));
                            }
                        }
                    }
                }

                bindingState = GridBindingState.AutoBoundFieldsDefined;
            }
            TimeSpan span = DateTime.Now - dtStart;
            // Visible leaves are recalculated on both hierarchies before painting resumes.
            this.RowsHierarchy.UpdateVisibleLeaves();
            this.ColumnsHierarchy.UpdateVisibleLeaves();
            this.PaintSuspended = false;
            this.RefreshInternal();
        }

        /// <summary>
        /// Adds total items to one hierarchy when its totals flag is on, then copies value-field
        /// summary items into those totals on the hierarchy that carries the value fields.
        /// </summary>
        private void SetupTotals(Hierarchy hierarchy, Dictionary<HierarchyItem, List<HierarchyItem>> hashItemTotals)
        {
            if (hierarchy.IsColumnsHierarchy && this.PivotColumnsTotalsEnabled == false)
                return;
            if (hierarchy.IsColumnsHierarchy == false && PivotRowsTotalsEnabled == false)
                return;

            hierarchy.AddTotals(hierarchy.Items, hashItemTotals);
            // Summary items live on the columns hierarchy when PivotValuesOnRows is false and on
            // the rows hierarchy when it is true, so only that hierarchy's totals need them.
            if (hierarchy.IsColumnsHierarchy != this.PivotValuesOnRows)
                this.AddSummaryItemsToTotals(hierarchy.Items);
        }

        /// <summary>
        /// Walks the tree recursively; for each total item with an entry in hashRefItems it clones
        /// the first referenced item's summary items under the total, then links each clone to the
        /// summary item at the same position in every referenced item, and finally removes the
        /// total's entry.
        /// </summary>
        private void AddSummaryItemsToTotals(HierarchyItemsCollection collection)
        {
            foreach (HierarchyItem it in collection)
            {
                if (it.IsTotal)
                {
                    if (hashRefItems.ContainsKey(it))
                    {
                        List<HierarchyItem> refItems = hashRefItems[it];
                        // Later referenced items are matched by position, so each must have no
                        // more summary items than the first one, in the same order.
                        for (int i = 0; i < refItems.Count; i++)
                        {
                            if (i == 0)
                            {
                                foreach (HierarchyItem hi in refItems[i].SummaryItems)
                                {
                                    HierarchyItem item = it.SummaryItems.Add(hi.Text);
                                    item.BoundField = hi.BoundField;
                                    item.BoundFieldIndex = hi.BoundFieldIndex;
                                    item.IsTotal = true;
                                    this.ApplyBoundFieldProperties(hi.BoundField, item);
                                    // The clone gets its own hashRefItems entry, which
                                    // GetSortedItemTableRows follows to collect the rows of the
                                    // summary items it totals.
                                    this.AddRefItem(item, hi);
                                }
                            }
                            else
                            {
                                for (int ii = 0; ii < refItems[i].SummaryItems.Count; ii++)
                                    this.AddRefItem(it.SummaryItems[ii], refItems[i].SummaryItems[ii]);
                            }
                        }
                        this.hashRefItems.Remove(it);
                    }
                }
                else
                {
                    // Only non-total items are descended into; the children of a total are not
                    // visited.
                    this.AddSummaryItemsToTotals(it.Items);
                }
            }
        }

        /// <summary>
        /// Appends refItem to the list for item, creating the list on first use; duplicates are
        /// kept.
        /// </summary>
        private void AddRefItem(HierarchyItem item, HierarchyItem refItem)
        {
            if (hashRefItems.ContainsKey(item) == false)
                hashRefItems.Add(item, new List<HierarchyItem>());
            List<HierarchyItem> refItems = hashRefItems[item];
            refItems.Add(refItem);
        }

        /// <summary>
        /// Replaces boundFields with one field per data property when AutoGenerateColumns is on;
        /// does nothing when it is off.
        /// </summary>
        private void AutoGenerateBoundFields()
        {
            if (AutoGenerateColumns == false)
                return;

            this.boundFields.Clear();
            // Primitive data with no properties gets a single field named after the data type;
            // primitive data that does expose properties falls through to the per-property loop.
            if (this.DataConnection.DataIsPrimitive)
            {
                if (this.DataConnection.DataProperties == null || this.DataConnection.DataProperties.Length == 0)
                {
                    BoundField field = new BoundField(this.DataConnection.DataType.Name, this.DataConnection.DataType.Name);
                    this.boundFields.Add(field);
                    return;
                }
            }
            
            PropertyInfo[] propertyInfos = this.DataConnection.DataProperties;
            for (int ii = 0; ii < propertyInfos.Length; ii++)
            {
                BoundField field = new BoundField(propertyInfos[ii].Name, propertyInfos[ii].Name);
                this.boundFields.Add(field);
            }
        }

        /// <summary>
        /// Copies only the settings the bound field actually sets onto the hierarchy item: null
        /// templates and styles, PROGRAMMATIC activation flags and a zero width count as unset and
        /// leave the item's own values; AllowFiltering and SortMode are always copied.
        /// </summary>
        private void ApplyBoundFieldProperties(BoundField bf, HierarchyItem item)
        {
            try
            {
                if (bf.CellDataTemplate != null)
                    item.CellDataTemplate = bf.CellDataTemplate;
                if (bf.CellEditTemplate != null)
                    item.CellEditTemplate = bf.CellEditTemplate;
                if (bf.CellEditorActivationFlags != EditorActivationFlags.PROGRAMMATIC)
                    item.CellEditorActivationFlags = bf.CellEditorActivationFlags;
                if (bf.CellEditorDeActivationFlags != EditorActivationFlags.PROGRAMMATIC)
                    item.CellEditorDeActivationFlags = bf.CellEditorDeActivationFlags;
                if (bf.CellStyle != null)
                    item.CellStyle = bf.CellStyle;
                if (bf.DataTemplate != null)
                    item.DataTemplate = bf.DataTemplate;
                item.AllowFiltering = bf.AllowFiltering;
                if (bf.Style != null)
                    item.Style = bf.Style;
                item.SortMode = bf.SortMode;
                if (bf.Width != 0)
                {
                    // A rejected width is ignored on its own, while an exception from any other
                    // setter ends the copy and is swallowed by the outer catch.
                    try { item.Width = bf.Width; }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds a column item for the bound field and binds it to a property index, raising
        /// BindField once the binding is known.
        /// </summary>
        private void CreateBoundColumns(BoundField columnBoundField)
        {
            HierarchyItem item = this.ColumnsHierarchy.Items.Add(columnBoundField.Text);
            item.BoundField = columnBoundField;
            this.ApplyBoundFieldProperties(columnBoundField, item);

            // Primitive records with no properties are shown as the whole value, so the column
            // binds to index 0 and uses the data type as content type.
            if (this.DataConnection.DataIsPrimitive)
            {
                if (this.DataConnection.DataProperties == null || 
                    this.DataConnection.DataProperties.Length == 0)
                {
                    item.BoundFieldIndex = 0;
                    item.ContentType = this.DataConnection.DataType;
                    if (this.BindField != null)
                        this.BindField(this, new BoundFieldEventArgs(item, columnBoundField, this));
                    return;
                }
            }
            PropertyInfo[] propertyInfos = this.DataConnection.DataProperties;
            int ii = 0;
            for (; ii < propertyInfos.Length; ii++)
                if (propertyInfos[ii].Name == columnBoundField.DataField)
                    break;
            
            // When no property matches DataField the column stays in the grid but gets no index
            // and BindField is not raised.
            if (ii == propertyInfos.Length)
                return;

            // The index is assigned only while the item is still unbound.
            if (item.BoundFieldIndex == -1)
            {
                item.BoundFieldIndex = ii;
                item.ContentType = propertyInfos[ii].PropertyType;
                if (this.BindField != null)
                    this.BindField(this, new BoundFieldEventArgs(item, columnBoundField, this));
            }
        }

        /// <summary>
        /// The property is read once and every filter must accept it; an empty filter list never
        /// skips a record.
        /// </summary>
        private bool IsRowSkipped(object gridRow, PropertyInfo pi, ObservableCollection<IFilterBase> filters)
        {
            object value = pi.GetValue(gridRow, null);
            foreach (var filter in filters)
            {
                if (filter.Evaluate(value) == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Linear search by name returning the first match, or -1 when the array is null or nothing
        /// matches.
        /// </summary>
        private int GetPropertyIndex(PropertyInfo[] propCollection, string propertyName)
        {
            if (propCollection == null)
                return -1;

            int ii = 0;
            for (; ii < propCollection.Length; ii++)
                if (propCollection[ii].Name == propertyName)
                    break;
            if (ii == propCollection.Length)
                return -1;
            return ii;
        }

        /// <summary>
        /// Looks the property up by the field's DataField on every call; a null field, null array
        /// or unmatched name gives null.
        /// </summary>
        private object GetBoundFieldValue(object gridRow, PropertyInfo[] propCollection, BoundField boundField)
        {
            if (boundField == null || propCollection == null)
                return null;

            int ii = 0;
            for (; ii < propCollection.Length; ii++)
                if (propCollection[ii].Name == boundField.DataField)
                    break;
            if (ii == propCollection.Length)
                return null;
            return propCollection[ii].GetValue(gridRow, null);
        }

        /// <summary>
        /// Index-based variant used when indices are resolved once outside a loop; an out-of-range
        /// index gives null instead of throwing.
        /// </summary>
        private object GetBoundFieldValue(object gridRow, PropertyInfo[] propCollection, int propIndex)
        {
            if (propCollection == null)
                return null;
            if (propIndex < 0 || propIndex >= propCollection.Length)
                return null;
            return propCollection[propIndex].GetValue(gridRow, null);
        }

        /// <summary>
        /// Appends one entry per bound field, null where the field has no property or value, so
        /// positions in values line up with positions in boundFields.
        /// </summary>
        private void GetBoundFieldsValues(object gridRow, PropertyInfo[] propCollection, BoundItemsCollection<BoundField> boundFields, ref List<object> values)
        {
            foreach (BoundField field in boundFields)
            {
                object val = this.GetBoundFieldValue(gridRow, propCollection, field);
                values.Add(val);
            }
        }

        /// <summary>
        /// Places one record into a pivot hierarchy: it walks the record's pivot field values level
        /// by level, finding or creating the item for each path prefix, and records the row on
        /// those items or on their value-field summary items.
        /// </summary>
        private bool AppendPivotHierarchy(int gridRowIndex, object gridRowValue, 
            Dictionary<string, HierarchyItem> hashPrefixes,
            Hierarchy hierarchy, PropertyInfo[] propCollection, 
            BoundItemsCollection<BoundField> boundFields,
            BoundItemsCollection<BoundValueField> boundValueFields)
        {
            List<object> arrValues = new List<object>(
                boundFields.Count);
            StringBuilder strPrefix = new StringBuilder(1024);
            this.GetBoundFieldsValues(gridRowValue,
                propCollection, boundFields,
                ref arrValues);

            strPrefix.Remove(0, strPrefix.Length);
            HierarchyItem parentItem = null;
            // With no pivot fields on this axis, value fields are attached at the hierarchy level
            // with an empty prefix, so all records share one summary item per value field.
            if (arrValues.Count == 0)
            {
                if (boundValueFields != null)
                {
                    this.AttachValueFieldAsSummaryItem(
                        gridRowIndex, hashPrefixes, parentItem,
                        strPrefix.ToString(), boundValueFields);
                    return true;
                }                
            }
            for (int ii = 0; ii < arrValues.Count; ii++)
            {
                object item = arrValues[ii];
                // A null value is skipped and adds nothing to the path, so the next non-null value
                // is placed directly under the previous level.
                if (item == null)
                    continue;

                // A separator token goes before each value so different value splits cannot
                // produce the same key, for example "a","bc" versus "ab","c".
                strPrefix.Append("!_$%^&_");
                strPrefix.Append(item.ToString());

                if (hashPrefixes.ContainsKey(strPrefix.ToString()) == false)
                {
                    if (parentItem == null)
                    {
                        parentItem = hierarchy.Items.Add(item.ToString());
                    }
                    else
                    {
                        // Before a new child is added, the record is also noted on its parent;
                        // consecutive duplicates are dropped by AddSourceRecordToPivotItem.
                        this.AddSourceRecordToPivotItem(parentItem, gridRowIndex);
                        parentItem = parentItem.Items.Add(item.ToString());
                    }
                    this.ApplyBoundFieldProperties(boundFields[ii], parentItem);
                    hashPrefixes.Add(strPrefix.ToString(), parentItem);
                }
                else
                {
                    parentItem = hashPrefixes[strPrefix.ToString()];
                }
                // Without value fields the record is noted on the item at every level; with them,
                // summary items are attached at every level, not only at the deepest one.
                if (boundValueFields == null || boundValueFields.Count == 0)
                {
                    this.AddSourceRecordToPivotItem(parentItem, gridRowIndex);
                }
                else
                {
                    if (boundValueFields != null)
                    {
                        this.AttachValueFieldAsSummaryItem(
                            gridRowIndex, hashPrefixes, parentItem,
                            strPrefix.ToString(), boundValueFields);
                    }
                }
            }

            return true;
        }        

        /// <summary>
        /// For each value field, finds or creates the summary item keyed by the path prefix plus
        /// the field's hash code, rebinds it to the field and notes the record on it.
        /// </summary>
        private void AttachValueFieldAsSummaryItem(int tableRow,
            Dictionary<string, HierarchyItem> hashPrefixes, 
            HierarchyItem item, string strPrefix,
            BoundItemsCollection<BoundValueField> boundValueFields)
        {
            HierarchyItem summaryItem;
            foreach (BoundValueField vf in boundValueFields)
            {
                summaryItem = null;
                string s = strPrefix.ToString() + (vf.GetHashCode());
                if (hashPrefixes.ContainsKey(s))
                {
                    summaryItem = hashPrefixes[s];
                }
                else
                {
                    // With no parent item the summary item goes onto the hierarchy-level summary
                    // items of whichever hierarchy holds the values.
                    if (item != null)
                        summaryItem = item.SummaryItems.Add(vf.Text);
                    else
                    {
                        Hierarchy hier = !this.PivotValuesOnRows ? this.ColumnsHierarchy : this.RowsHierarchy;
                        summaryItem = hier.SummaryItems.Add(vf.Text);
                    }

                    hashPrefixes[s] = summaryItem;
                }
                summaryItem.boundField = vf;
                this.ApplyBoundFieldProperties(vf, summaryItem);
                this.AddSourceRecordToPivotItem(summaryItem, tableRow);
                // BindField is raised for every record that reaches the summary item, not only
                // when it is first created.
                if (this.BindField != null)
                    this.BindField(this, new BoundFieldEventArgs(summaryItem,summaryItem.boundField, this));
            }
        }

        /// <summary>
        /// Records are fed in ascending row order, so comparing with the last entry is enough to
        /// keep each list sorted and free of duplicates, which SortedArrayIntersectAndDedup relies
        /// on.
        /// </summary>
        private void AddSourceRecordToPivotItem(HierarchyItem item, int rowNumber)
        {
            List<int> arr = null;
            if (hashPivotItemsToTableRows.ContainsKey(item))
                arr = this.hashPivotItemsToTableRows[item];
            else
            {
                arr = new List<int>(20);
                hashPivotItemsToTableRows.Add(item, arr);
            }

            if (arr.Count > 0 && arr[arr.Count - 1] == rowNumber)
                return;
            arr.Add(rowNumber);
        }

        /// <summary>
        /// Two-pointer intersection of two ascending arrays; for [1,3,3,5] and [3,3,5,7] it skips
        /// 1, adds 3, skips the second 3 since it equals the last result, adds 5 and stops, giving
        /// [3,5].
        /// </summary>
        private int[] SortedArrayIntersectAndDedup(int[] arr1, int[] arr2)
        {
            List<int> res = new List<int>();
            int ii1 = 0, ii2 = 0;
            while (ii1 < arr1.Length && ii2 < arr2.Length)
            {
                if (arr1[ii1] < arr2[ii2])
                {
                    ii1++;
                }
                else if (arr1[ii1] > arr2[ii2])
                {
                    ii2++;
                }
                else
                {
                    if (res.Count == 0 || res[res.Count - 1] != arr1[ii1])
                        res.Add(arr1[ii1]);
                    ii1++; ii2++;
                }
            }
            return res.ToArray();
        }
        
        /// <summary>
        /// Collects the source rows under an item: an item with its own list contributes that list,
        /// a total contributes the rows of the items it references, and any other item contributes
        /// nothing.
        /// </summary>
        private void GetSortedItemTableRows(HierarchyItem item, ref List<int> arr, bool excludeFiltered)
        {
            // When excludeFiltered is set a filtered item contributes no rows at all.
            if (excludeFiltered && item.Filtered)
                return;

            if (hashPivotItemsToTableRows.ContainsKey(item))
            {
                List<int> arr1 = this.hashPivotItemsToTableRows[item];
                arr.AddRange(arr1);
            }
            else
            {
                if (item.IsTotal && (item.ParentItem != null || item.Hierarchy != null))
                {
                    if (hashRefItems.ContainsKey(item) == false) return;
                    List<HierarchyItem> items = hashRefItems[item];
                    foreach (HierarchyItem hi in items)
                    {
                        // Referenced items that are filtered, are totals themselves, or are the
                        // item itself are skipped regardless of excludeFiltered.
                        if (hi.Filtered == false && hi != item && hi.IsTotal == false)
                            this.GetSortedItemTableRows(hi, ref arr, excludeFiltered);
                    }
                    // Several ascending lists are concatenated here, so the result is sorted again
                    // for the intersection step.
                    arr.Sort();
                }
            }
        }

        /// <summary>
        /// Drills through the intersectoin of the specified row and column items, retrieving plot ids.
        /// </summary>
        /// <param name="rowItem">Item from the rows hierarchy.</param>
        /// <param name="columnItem">Item from the columns hierarchy.</param>
        /// <returns>Array of plotIds.</returns>
        public int[] DrillThroughPivotCell(HierarchyItem rowItem, HierarchyItem columnItem)
        {
            // Filtered items are not excluded here, unlike the lookup used for total cells.
            return this.InternalDrillThroughPivotCell(rowItem, columnItem, false);
        }

        /// <summary>
        /// The records behind a cell are those shared by the row item and the column item, as
        /// ascending, duplicate-free indices.
        /// </summary>
        private int[] InternalDrillThroughPivotCell(HierarchyItem rowItem, HierarchyItem columnItem, bool excludeFilteredItems)
        {
            List<int> columnCoords = new List<int>();
            this.GetSortedItemTableRows(columnItem, ref columnCoords, excludeFilteredItems);
            List<int> rowCoords = new List<int>();
            this.GetSortedItemTableRows(rowItem, ref rowCoords, excludeFilteredItems);

            return this.SortedArrayIntersectAndDedup(columnCoords.ToArray(), rowCoords.ToArray()); ;
        }

        /// <summary>
        /// BoundFieldIndex is the record index on a row item and the property index on a column
        /// item; either being -1 marks a group or unbound item, which has no value.
        /// </summary>
        internal object GetCellValueFromDataSourceNonPivot(HierarchyItem rowItem, HierarchyItem columnItem)
        {
            if (rowItem.BoundFieldIndex == -1 || columnItem.BoundFieldIndex == -1)
                return null;

            // For primitive records the record itself is the cell value.
            if (this.DataConnection.DataIsPrimitive &&
                this.DataConnection.Count > 0)
            {
                return this.DataConnection.GetDataItem(rowItem.BoundFieldIndex);
            }

            PropertyInfo[] properties = this.DataConnection.DataProperties;
            object dataRecordAtIndex = this.DataConnection.GetDataItem(rowItem.BoundFieldIndex);
            PropertyInfo selectedDataProperty = properties[columnItem.BoundFieldIndex];
            if (selectedDataProperty == null)
                return null;
            return selectedDataProperty.GetValue(dataRecordAtIndex, null);
        }

        /// <summary>
        /// Writes a cell value back to the record's property; unbound items or a missing property
        /// throw, and a read-only property is left unchanged without error.
        /// </summary>
        internal void SetCellValueFromDataSourceNonPivot(HierarchyItem rowItem, HierarchyItem columnItem, object value)
        {
            if (rowItem.BoundFieldIndex == -1 || columnItem.BoundFieldIndex == -1)
                throw new Exception("Invalid BoundField index.");

            PropertyInfo[] properties = this.DataConnection.DataProperties;
            object dataRecordAtIndex = this.DataConnection.GetDataItem(rowItem.BoundFieldIndex);
            PropertyInfo selectedDataProperty = properties[columnItem.BoundFieldIndex];
            if (selectedDataProperty == null)
                throw new Exception("Invalid grid column index");

            try
            {
                if (selectedDataProperty.CanWrite)
                    selectedDataProperty.SetValue(dataRecordAtIndex, value, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Aggregates the value field on the value-carrying side over all records shared by the row
        /// and column items; no data source, no shared records or a side that is not a
        /// BoundValueField give an empty string.
        /// </summary>
        internal object GetCellValueFromDataSource(HierarchyItem rowItem, HierarchyItem colItem)
        {
            if (this.DataConnection == null || this.DataConnection.DataSource == null)
                return "";
            // Cells on a total row or column leave out filtered items so totals reflect only what
            // is visible.
            bool showOnlyVisibleRows = rowItem.IsTotal || colItem.IsTotal;
                
            // drill through retrieves the plot ids                    
            int[] coords = this.InternalDrillThroughPivotCell(rowItem, colItem, showOnlyVisibleRows);
            if (coords.Length == 0)
                return "";

            BoundField currentBoundField = this.PivotValuesOnRows ? rowItem.BoundField : colItem.BoundField;
            if (currentBoundField == null)
                return "";
            if (currentBoundField is BoundValueField == false)
                return "";
            BoundValueField bvf = (BoundValueField)currentBoundField;
            PropertyInfo[] properties = this.DataConnection.DataProperties;

            // min and max start at the opposite extremes so the first value always replaces them.
            double sum = 0;
            double prod = 0;
            double min = double.MaxValue;
            double max = double.MinValue;
            int count = 0;
            
            try
            {
                foreach (int tci in coords)
                {
                    object dataRecordAtIndex = this.DataConnection.GetDataItem(tci);
                    object val = this.GetBoundFieldValue(dataRecordAtIndex, properties, bvf);
                    // Count counts every shared record whatever its value; a null value converts
                    // to 0 for the other functions.
                    count++;
                    switch (bvf.Function)
                    {
                        case PivotFieldFunction.Sum:
                        case PivotFieldFunction.Average:                            
                            sum += Convert.ToDouble(val);
                            break;
                        case PivotFieldFunction.Product:
                            // The first value seeds the product: values 2, 3 and 4 give 24, while
                            // Sum gives 9 and Average gives 9 / 3 = 3.
                            if (count == 1)
                                prod = Convert.ToDouble(val);
                            else
                                prod *= Convert.ToDouble(val);
                            break;
                        case PivotFieldFunction.Min:
                            if (min > Convert.ToDouble(val))
                                min = Convert.ToDouble(val);
                            break;
                        case PivotFieldFunction.Max:
                            if (max < Convert.ToDouble(val))
                                max = Convert.ToDouble(val);
                            break;
                        case PivotFieldFunction.Count:
                            break;
                    }
                }
            }
            catch (Exception) { return null; }

            // The result comes back boxed as an int for Count and as a double for the other
            // functions; a value that cannot be converted makes the whole cell null.
            if (bvf.Function == PivotFieldFunction.Count)
                return count;
            else if (bvf.Function == PivotFieldFunction.Sum)
                return sum;
            else if (bvf.Function == PivotFieldFunction.Average)
                return sum / count;
            else if (bvf.Function == PivotFieldFunction.Max)
                return max;
            else if (bvf.Function == PivotFieldFunction.Min)
                return min;
            else if (bvf.Function == PivotFieldFunction.Product)
                return prod;

            return null;
        }

        #endregion

        #endregion

        #region Context Menu Helpers

        /// <summary>
        /// Uses reflection to gather DependencyProperty values from the element type's public
        /// static fields, including inherited ones; a null element gives an empty list.
        /// </summary>
        internal List<DependencyProperty> GetDependencyProperties(FrameworkElement element)
        {
            List<DependencyProperty> list = new List<DependencyProperty>();

            if (element != null)
            {
                Type type = element.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

                foreach (FieldInfo field in fields)  
                {
                    if (field.FieldType == typeof(DependencyProperty))  
                    {
                        list.Add((DependencyProperty)field.GetValue(null));  
                    }
                }  
            } 

            return list;
        }

        #region Context Menu Properties

        private void OnContextMenu(object sender, HtmlEventArgs e)
        {
            // Stops the browser from showing its own context menu over the grid.
            e.PreventDefault();

            bool isLeafRow = false;
            // The hit test uses the last stored mouse position; no menu is shown when nothing is
            // under it.
            HierarchyItem item = this.HitTest(this.currentPosition, ref isLeafRow);
            if (item != null)
            {
                this.DisplayContextMenu(item);
            }
        }

        /// <summary>
        /// Read by DisplayContextMenu to decide whether the sort entries are offered.
        /// </summary>
        public bool AllowContextMenuSorting
        {
            get { return allowContextMenuSorting; }
            set { allowContextMenuSorting = value; }
        }

        /// <summary>
        /// Read by DisplayContextMenu to decide whether the filter entries are offered.
        /// </summary>
        public bool AllowContextMenuFiltering
        {
            get { return allowContextMenuFiltering; }
            set { allowContextMenuFiltering = value; }
        }
        

        #endregion

        #region Context Menu Creation

        /// <summary>
        /// Builds a menu item whose header comes from the MenuItemWithImageTemplate resource; the
        /// template's root must be a Grid with a TextBlock as child 0 and an Image as child 1.
        /// </summary>
        private MenuItem CreateMenuItemWithImage(string text, string imagePath)
        {
            MenuItem m = new MenuItem(text);
           
            m.Padding = new Thickness(5, 5, 5,5);
            DataTemplate dt = (DataTemplate)this.Resources["MenuItemWithImageTemplate"];
            
            Grid grid = (Grid)dt.LoadContent();
            TextBlock tb = grid.Children[0] as TextBlock;
            Image im = grid.Children[1] as Image;
            tb.Text = text;
            System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
            im.Source = bi;
            m.Header = grid;
           
            return m;
        }

        /// <summary>
        /// Creates all five shared menu items and attaches their click handlers; DisplayContextMenu
        /// calls it when any of them is missing.
        /// </summary>
        private void InitializeMenuItems()
        {
            this.menuItemSortAsc = CreateMenuItemWithImage("Sort Smallest to Largest", "Themes/icon_sortASC.png");
            this.menuItemSortAsc.Click += new EventHandler(menuItemSortAsc_Click);
            this.menuItemSortDesc = CreateMenuItemWithImage("Sort Largest to Smallest", "Themes/icon_sortDESC.png");
            this.menuItemSortDesc.Click += new EventHandler(menuItemSortDesc_Click);
            this.menuItemSortClear = CreateMenuItemWithImage("Remove Sort", "Themes/icon_sortClear.png");
            this.menuItemSortClear.Click += new EventHandler(menuItemSortClear_Click);
            this.menuItemFilter = CreateMenuItemWithImage("Filter", "Themes/icon_filter.png");
            this.menuItemFilter.Click += new EventHandler(menuItemFilter_Click);
            this.menuItemFilterClear = CreateMenuItemWithImage("Clear Filter", "Themes/icon_filterClear.png");
            this.menuItemFilterClear.Click += new EventHandler(menuItemFilterClear_Click);
        }

        private void DisplayContextMenu(HierarchyItem item)
        {
            if (this.menuItemSortAsc == null || this.menuItemSortDesc == null ||
                this.menuItemSortClear == null || this.menuItemFilter == null || this.menuItemFilterClear == null)
            {
                this.InitializeMenuItems();
            }
            // The hit item is stored before the check below, so it is set even when no menu opens.
            this.itemContextMenuHit = item;
                        
            // Items that carry summary items get no context menu.
            if (item.SummaryItems.Count > 0)
                return;
            
            // The shared menu items are cleared and re-added on every display, so entries from the
            // previous item never remain.
            this.contextMenu.Items.Clear();
            this.contextMenu.Width = 200;
            if (item.SortMode != GridItemSortMode.NotSortable && allowContextMenuSorting)
            {
                
                this.contextMenu.Items.Add(this.menuItemSortAsc);
                this.contextMenu.Items.Add(this.menuItemSortDesc);
                this.contextMenu.Items.Add(this.menuItemSortClear);
                // Remove Sort is enabled only when the item is currently sorted.
                this.menuItemSortClear.IsEnabled = item.IsSorted;
            }
            if (item.AllowFiltering && allowContextMenuFiltering)
            {
                // A "-" separator is added only when sort entries are already present.
                if (this.contextMenu.Items.Count > 0)
                    this.contextMenu.Items.Add("-");
                this.contextMenu.Items.Add(this.menuItemFilter);
                this.contextMenu.Items.Add(this.menuItemFilterClear);
                this.menuItemFilterClear.IsEnabled = item.HasFilterRule;
            }

            // The menu opens only when at least one entry was allowed.
            if (this.contextMenu.Items.Count > 0)
                this.contextMenu.Open(this.currentPosition);
        }

        #endregion
        #endregion
    }

}
