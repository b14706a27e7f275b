/*
 * Holds the constructors of Filter, FilterParameter, ColumnUpdating and SingleGroupFilterTree,
 * each storing its arguments. SingleGroupFilterTree also builds its single GroupFilter, which sets
 * the aggregate of the given type over the column against the value by the operator.
 */
using System;

namespace DataRabbit
{
    public partial class Filter
    {
        /// <summary>
        /// 通过列名、列值和比较运算符构造过滤器
        /// </summary>
        public Filter(string colName, object colVal, ComparisonOperators oper)
        {
            this.ColumnName = colName;
            this.ColumnValue = colVal;
            this.comparisonOperator = oper;
        }
    }

    public partial class FilterParameter
    {
        public FilterParameter(string paraName, object val, string columnName)
        {
            // The parameter's own name and the column it belongs to are kept as separate values.
            this.name = paraName;
            this.paraValue = val;
            this.columnName = columnName;
        }
    }

    public partial class ColumnUpdating
    {
        public ColumnUpdating(string colName, object colVal, bool isIncreasement)
        {
            this.ColumnName = colName;
            this.ColumnValue = colVal;
            this._isIncreasement = isIncreasement;
        }
    }

    public partial class SingleGroupFilterTree
    {
        public SingleGroupFilterTree(AggregateQueryType queryType, string column, object _aggregateValue, ComparisonOperators oper)
        {
            this.filter = new GroupFilter();
            // The aggregate is built from the type and column, and only then compared with
            // _aggregateValue.
            this.filter.AggregateQuery = new AggregateQuery(queryType, column);
            this.filter.AggregateValue = _aggregateValue;
            this.filter.ComparisonOperator = oper;
        }
    }
}
