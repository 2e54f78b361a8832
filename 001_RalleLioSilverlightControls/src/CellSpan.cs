namespace RalleLio.Silverlight.Controls
{
	/// <summary>
	/// Represents a span of cells starting at a row item and a column item.
	/// </summary>
	public struct CellSpan
	{
		/// <summary>
		/// The row item where the span starts.
		/// </summary>
		public HierarchyItem RowItem;

		/// <summary>
		/// The column item where the span starts.
		/// </summary>
		public HierarchyItem ColumnItem;

		/// <summary>
		/// The count of the spanned rows.
		/// </summary>
		public int RowsCount;

		/// <summary>
		/// The count of the spanned columns.
		/// </summary>
		public int ColumnsCount;

		/// <summary>
		/// Initializes a new instance of the CellSpan structure.
		/// </summary>
		/// <param name="rowItem">The row item where the span starts.</param>
		/// <param name="columnItem">The column item where the span starts.</param>
		/// <param name="rowsCount">The count of the spanned rows.</param>
		/// <param name="columnsCount">The count of the spanned columns.</param>
		public CellSpan(HierarchyItem rowItem, HierarchyItem columnItem, int rowsCount, int columnsCount)
		{
			// All four fields are set as given; counts are not checked for zero or negative
			// values.
			RowItem = rowItem;
			ColumnItem = columnItem;
			RowsCount = rowsCount;
			ColumnsCount = columnsCount;
		}
	}
}
