using System.Collections.Generic;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Stores named property values for many owners, one table per property name. Owners that
    /// have no value for a property take no room in its table.
    /// </summary>
    /// <typeparam name="T">The type of the key that identifies the owner of a value.</typeparam>
    internal class PropertyBagEx<T>
    {
        /// <summary>
        /// One table per property name; a table is created when its first value is stored.
        /// </summary>
        private Dictionary<string, Dictionary<T, object>> tables = new Dictionary<string, Dictionary<T, object>>();

        /// <summary>
        /// Sets the value of a property for the specified owner. A null value removes the owner's
        /// entry, so the table holds only owners that have a value.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="key">The owner of the value.</param>
        /// <param name="value">The value to store.</param>
        public void SetPropertyValue(string propertyName, T key, object value)
        {
            Dictionary<T, object> table = this.GetPropertyTable(propertyName);
            if (value == null)
            {
                if (table != null)
                {
                    table.Remove(key);
                }
                return;
            }
            if (table == null)
            {
                table = new Dictionary<T, object>();
                this.tables.Add(propertyName, table);
            }
            table[key] = value;
        }

        /// <summary>
        /// Gets the value of a property for the specified owner.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="key">The owner of the value.</param>
        /// <returns>The value stored, or null when the owner has none.</returns>
        public object GetPropertyValue(string propertyName, T key)
        {
            Dictionary<T, object> table = this.GetPropertyTable(propertyName);
            object value = null;
            if (table != null)
            {
                table.TryGetValue(key, out value);
            }
            return value;
        }

        /// <summary>
        /// Gets a value indicating whether the specified owner has a value for the property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="key">The owner of the value.</param>
        public bool ContainsPropertyValue(string propertyName, T key)
        {
            Dictionary<T, object> table = this.GetPropertyTable(propertyName);
            return table != null && table.ContainsKey(key);
        }

        /// <summary>
        /// Removes the value of a property for the specified owner.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="key">The owner of the value.</param>
        public void RemovePropertyValue(string propertyName, T key)
        {
            Dictionary<T, object> table = this.GetPropertyTable(propertyName);
            if (table != null)
            {
                table.Remove(key);
            }
        }

        /// <summary>
        /// Gets the count of the owners that have a value for the property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public int GetPropertyCount(string propertyName)
        {
            Dictionary<T, object> table = this.GetPropertyTable(propertyName);
            return table == null ? 0 : table.Count;
        }

        /// <summary>
        /// Gets the table of a property, keyed by owner.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The table, or null when no value of the property was ever stored.</returns>
        public Dictionary<T, object> GetPropertyTable(string propertyName)
        {
            Dictionary<T, object> table = null;
            this.tables.TryGetValue(propertyName, out table);
            return table;
        }

        /// <summary>
        /// Removes the values of all properties.
        /// </summary>
        public void Clear()
        {
            this.tables.Clear();
        }

        /// <summary>
        /// Removes all the values of one property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public void Clear(string propertyName)
        {
            this.tables.Remove(propertyName);
        }
    }
}
