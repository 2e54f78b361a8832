using System.Collections.Generic;

namespace RalleLio.Silverlight.Controls
{
    /// <summary>
    /// Represents a filter that tells whether a value passes it.
    /// </summary>
    public interface IFilterBase
    {
        /// <summary>
        /// Evaluates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>True if the value passes the filter, false otherwise.</returns>
        bool Evaluate(object value);
    }

    /// <summary>
    /// Represents a filter for values of the type T.
    /// </summary>
    /// <typeparam name="T">The type of the filtered values.</typeparam>
    public interface IFilter<T> : IFilterBase
    {
    }

    /// <summary>
    /// Specifies how a filter of a FilterGroup is joined to the filters before it.
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>
        /// The value must pass the filters before and this filter.
        /// </summary>
        AND,
        /// <summary>
        /// The value must pass the filters before or this filter.
        /// </summary>
        OR
    }

    /// <summary>
    /// Specifies the comparison of a StringFilter. The order is the order of the filter dialog's
    /// text conditions.
    /// </summary>
    public enum StringFilterComparisonOperator
    {
        /// <summary>
        /// The string is empty.
        /// </summary>
        EMPTY,
        /// <summary>
        /// The string is not empty.
        /// </summary>
        NOT_EMPTY,
        /// <summary>
        /// The value is null.
        /// </summary>
        NULL,
        /// <summary>
        /// The value is not null.
        /// </summary>
        NOT_NULL,
        /// <summary>
        /// The string contains the filter value.
        /// </summary>
        CONTAINS,
        /// <summary>
        /// The string does not contain the filter value.
        /// </summary>
        DOES_NOT_CONTAIN,
        /// <summary>
        /// The string starts with the filter value.
        /// </summary>
        STARTS_WITH,
        /// <summary>
        /// The string ends with the filter value.
        /// </summary>
        ENDS_WITH,
        /// <summary>
        /// The string matches the filter value as a regular expression.
        /// </summary>
        REGEX
    }

    /// <summary>
    /// Specifies the comparison of a NumericFilter. The order is the order of the filter dialog's
    /// numeric conditions.
    /// </summary>
    public enum NumericComparisonOperator
    {
        /// <summary>
        /// The value equals the filter value.
        /// </summary>
        EQUAL,
        /// <summary>
        /// The value does not equal the filter value.
        /// </summary>
        NOT_EQUAL,
        /// <summary>
        /// The value is less than the filter value.
        /// </summary>
        LESS_THAN,
        /// <summary>
        /// The value is less than or equal to the filter value.
        /// </summary>
        LESS_THAN_OR_EQUAL,
        /// <summary>
        /// The value is greater than the filter value.
        /// </summary>
        GREATER_THAN,
        /// <summary>
        /// The value is greater than or equal to the filter value.
        /// </summary>
        GREATER_THAN_OR_EQUAL,
        /// <summary>
        /// The value is null.
        /// </summary>
        NULL,
        /// <summary>
        /// The value is not null.
        /// </summary>
        NOT_NULL
    }

    /// <summary>
    /// Specifies the comparison of a DateTimeFilter. The order is the order of the filter dialog's
    /// date conditions.
    /// </summary>
    public enum DateTimeComparisonOperator
    {
        /// <summary>
        /// The date equals the filter value.
        /// </summary>
        EQUAL,
        /// <summary>
        /// The date does not equal the filter value.
        /// </summary>
        NOT_EQUAL,
        /// <summary>
        /// The date is before the filter value.
        /// </summary>
        LESS_THAN,
        /// <summary>
        /// The date is before or at the filter value.
        /// </summary>
        LESS_THAN_OR_EQUAL,
        /// <summary>
        /// The date is after the filter value.
        /// </summary>
        GREATER_THAN,
        /// <summary>
        /// The date is at or after the filter value.
        /// </summary>
        GREATER_THAN_OR_EQUAL,
        /// <summary>
        /// The value is null.
        /// </summary>
        NULL,
        /// <summary>
        /// The value is not null.
        /// </summary>
        NOT_NULL
    }

    /// <summary>
    /// Represents a group of filters for values of the type T, each joined to the filters before it
    /// by its operator.
    /// </summary>
    /// <typeparam name="T">The type of the filtered values.</typeparam>
    public class FilterGroup<T> : IFilter<T>
    {
        private List<IFilter<T>> filters = new List<IFilter<T>>();
        private List<FilterOperator> operators = new List<FilterOperator>();

        /// <summary>
        /// Adds a filter to the group.
        /// </summary>
        /// <param name="filter">The filter to add.</param>
        /// <param name="filterOperator">The operator that joins the filter to the filters before it.
        /// The operator of the first filter is not used.</param>
        public void AddFilter(IFilter<T> filter, FilterOperator filterOperator)
        {
            filters.Add(filter);
            operators.Add(filterOperator);
        }

        /// <summary>
        /// Gets the count of the filters in the group.
        /// </summary>
        public int FiltersCount
        {
            get { return filters.Count; }
        }

        /// <summary>
        /// Gets the filter at the specified position.
        /// </summary>
        /// <param name="index">The position of the filter.</param>
        public IFilter<T> GetFilterAt(int index)
        {
            return filters[index];
        }

        /// <summary>
        /// Gets the operator that joins the filter at the specified position to the filters before it.
        /// </summary>
        /// <param name="index">The position of the filter.</param>
        public FilterOperator GetOperatorAt(int index)
        {
            return operators[index];
        }

        /// <summary>
        /// Evaluates the specified value. The filters are applied in order, from left to right, and a
        /// group without filters lets every value pass.
        /// </summary>
        /// <param name="value">The value.</param>
        bool IFilterBase.Evaluate(object value)
        {
            bool result = true;
            for (int i = 0; i < filters.Count; i++)
            {
                bool filterResult = filters[i].Evaluate(value);
                if (i == 0)
                {
                    result = filterResult;
                }
                else if (operators[i] == FilterOperator.AND)
                {
                    result = result && filterResult;
                }
                else
                {
                    result = result || filterResult;
                }
            }
            return result;
        }
    }
}
