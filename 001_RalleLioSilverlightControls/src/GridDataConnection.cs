using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Gives the grid indexed access to the records of its data source and to the public
    /// properties of the records' type.
    /// </summary>
    public class GridDataConnection
    {
        /// <summary>
        /// The grid whose ItemsSource is the data source.
        /// </summary>
        private DataGrid gridControl;

        /// <summary>
        /// The source the cached records and properties were read from.
        /// </summary>
        private IEnumerable cachedSource;

        /// <summary>
        /// The records of a source that is not a list, read once per source.
        /// </summary>
        private List<object> cachedRecords;

        /// <summary>
        /// The record type of the cached source.
        /// </summary>
        private Type dataType;

        /// <summary>
        /// The public properties of the record type of the cached source.
        /// </summary>
        private PropertyInfo[] dataProperties;

        /// <summary>
        /// Constructs new instance of the <see cref="GridDataConnection"/> class
        /// </summary>
        /// <param name="gridControl">The grid whose ItemsSource is the data source.</param>
        public GridDataConnection(DataGrid gridControl)
        {
            this.gridControl = gridControl;
        }

        /// <summary>
        /// Gets the data source, the ItemsSource of the grid.
        /// </summary>
        public IEnumerable DataSource
        {
            get { return this.gridControl.ItemsSource; }
        }

        /// <summary>
        /// Gets the count of the records in the data source.
        /// </summary>
        public int Count
        {
            get
            {
                IList records = this.Records;
                return records == null ? 0 : records.Count;
            }
        }

        /// <summary>
        /// Gets the record at the specified index.
        /// </summary>
        /// <param name="index">The index of the record.</param>
        public object GetDataItem(int index)
        {
            return this.Records[index];
        }

        /// <summary>
        /// Gets the type of the records. A source that declares its element type gives that type;
        /// otherwise the type of the first record is taken.
        /// </summary>
        public Type DataType
        {
            get
            {
                this.Synchronize();
                return this.dataType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the records are plain values (numbers, strings, dates)
        /// rather than objects with properties.
        /// </summary>
        public bool DataIsPrimitive
        {
            get
            {
                Type type = this.DataType;
                return type != null && (type.IsPrimitive || type.IsEnum || type == typeof(string) ||
                    type == typeof(decimal) || type == typeof(DateTime));
            }
        }

        /// <summary>
        /// Gets the public instance properties of the record type; plain values have none.
        /// </summary>
        public PropertyInfo[] DataProperties
        {
            get
            {
                this.Synchronize();
                return this.dataProperties;
            }
        }

        /// <summary>
        /// Gets the records as a list: the source itself when it is a list, else a copy read once.
        /// </summary>
        private IList Records
        {
            get
            {
                this.Synchronize();
                IList list = this.cachedSource as IList;
                return list != null ? list : this.cachedRecords;
            }
        }

        /// <summary>
        /// Reads the record type, properties and (for a source that is not a list) the records
        /// again when the grid's ItemsSource is another object than the one read last.
        /// </summary>
        private void Synchronize()
        {
            IEnumerable source = this.gridControl.ItemsSource;
            if (source == this.cachedSource && (source != null || this.dataProperties != null))
            {
                return;
            }
            this.cachedSource = source;
            this.cachedRecords = null;
            this.dataType = null;
            this.dataProperties = new PropertyInfo[0];
            if (source == null)
            {
                return;
            }
            if (!(source is IList))
            {
                this.cachedRecords = new List<object>();
                foreach (object record in source)
                {
                    this.cachedRecords.Add(record);
                }
            }
            foreach (Type type in source.GetType().GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    this.dataType = type.GetGenericArguments()[0];
                    break;
                }
            }
            if (this.dataType == null || this.dataType == typeof(object))
            {
                IEnumerator enmr = source.GetEnumerator();
                this.dataType = enmr.MoveNext() && enmr.Current != null ? enmr.Current.GetType() : typeof(object);
            }
            if (!this.DataIsPrimitive)
            {
                List<PropertyInfo> properties = new List<PropertyInfo>();
                foreach (PropertyInfo property in this.dataType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Indexers need arguments, so they are not fields of a record.
                    if (property.GetIndexParameters().Length == 0)
                    {
                        properties.Add(property);
                    }
                }
                this.dataProperties = properties.ToArray();
            }
        }
    }
}
