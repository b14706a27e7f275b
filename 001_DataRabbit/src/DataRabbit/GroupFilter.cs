/*
 * Holds one aggregate condition: an aggregate query, a value to compare against and a comparison
 * operator. Predicate evaluates it on an in-memory group by computing the aggregate with
 * EntityHelper.ComputeAggregateValue and comparing through FilterHelper. GetExpression renders it
 * as parameterized SQL text for a HAVING clause. It builds the aggregate call and hands it to a
 * FilterCondition, passing the shared parameter index by reference.
 */
using System;
using System.Collections.Generic;
using ESBasic.Emit.ForEntity;
using ESBasic;

namespace DataRabbit
{
    [Serializable]
    public class GroupFilter
    {
        private AggregateQuery aggregateQuery;
        public AggregateQuery AggregateQuery
        {
            get { return aggregateQuery; }
            set { aggregateQuery = value; }
        }

        private object aggregateValue;
        public object AggregateValue
        {
            get { return aggregateValue; }
            set { aggregateValue = value; }
        }

        private ComparisonOperators comparisonOperator;
        public ComparisonOperators ComparisonOperator
        {
            get { return comparisonOperator; }
            set { comparisonOperator = value; }
        }


        /// <summary>
        /// The comparison runs against the computed type: Count yields an int, Sum and Avg a double
        /// (Avg of an empty list yields int 0), and Max and Min the column's own value.
        /// </summary>
        public bool Predicate<TEntity>(List<TEntity> list, IPropertyQuicker<TEntity> propertyQuicker)
        {
            IComparable aggregateValueInTsble = (IComparable)EntityHelper.ComputeAggregateValue<TEntity>(list, this.aggregateQuery, propertyQuicker);

            return FilterHelper.PredicateComparison(aggregateValueInTsble, this.aggregateValue, this.comparisonOperator);
        }


        public string GetExpression(IParameterFormatter formatter, ref int nextParaIndex, out FilterParameterCollection filterParameterCollection)
        {
            string formatedColumnName = this.aggregateQuery.ColumnName;
            // A null column for Count or CountDistinct becomes "*", which gives count(*). The "*"
            // stays unbracketed, while any other column goes through the formatter, so Price
            // becomes [Price] with the default formatter.
            if ((this.aggregateQuery.QueryType == AggregateQueryType.Count || this.aggregateQuery.QueryType == AggregateQueryType.CountDistinct) && formatedColumnName == null)
            {
                formatedColumnName = "*";
            }

            if (formatedColumnName != "*")
            {
                formatedColumnName = formatter.FormatFiledSafely(this.aggregateQuery.ColumnName);
            }

            string aggregateExpression;
            // CountDistinct needs the "count(distinct …)" form. Other types use the enum's field
            // text as the function name, followed by the column in parentheses.
            if (this.aggregateQuery.QueryType == AggregateQueryType.CountDistinct)
            {
                aggregateExpression = string.Format("count(distinct {0})", formatedColumnName);
            }
            else
            {
                aggregateExpression = string.Format("{0}({1})", EnumDescription.GetFieldText(this.aggregateQuery.QueryType), formatedColumnName);
            }

            // The aggregate text stands in for a column in FilterCondition. FilterCondition
            // supplies the operator and parameter part and fills filterParameterCollection.
            ComparisonExpressions.FilterCondition condition = new ComparisonExpressions.FilterCondition(aggregateExpression, this.aggregateValue, this.comparisonOperator);
            return condition.BuildExpression(this, formatter, ref nextParaIndex, out filterParameterCollection);
        }

        /// <summary>
        /// Display text, not SQL: the column is not bracketed, the value is quoted, and
        /// CountDistinct prints as "Distinct column" with no function name.
        /// </summary>
        public override string ToString()
        {
            string columnName;
            if (this.aggregateQuery.ColumnName != null)
            {
                columnName = this.aggregateQuery.ColumnName;
            }
            else
            {
                columnName = "*";
            }

            string aggregateText;
            if (this.aggregateQuery.QueryType == AggregateQueryType.CountDistinct)
            {
                aggregateText = string.Format("Distinct {0}", columnName);
            }
            else
            {
                aggregateText = string.Format("{0}({1})", EnumDescription.GetFieldText(this.aggregateQuery.QueryType), columnName);
            }

            return string.Format("{0} {1} '{2}'", aggregateText, EnumDescription.GetFieldText(this.comparisonOperator), this.aggregateValue);
        }

    }
}
