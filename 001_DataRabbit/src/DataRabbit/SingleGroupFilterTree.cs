/*
 * Wraps exactly one GroupFilter behind IGroupFilterTree. It reports both AllAnd and AllOr as true,
 * and hands predicate evaluation and HAVING text straight to that filter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic.Emit.ForEntity;

namespace DataRabbit
{
    /// <summary>
    /// 单个查询条件
    /// </summary>
    [Serializable]
    public partial class SingleGroupFilterTree : IGroupFilterTree
    {
        private GroupFilter filter;

        /// <summary>
        /// The three-argument form uses Equal as the comparison operator.
        /// </summary>
        public SingleGroupFilterTree(AggregateQueryType queryType, string column, object _aggregateValue)
            : this(queryType, column, _aggregateValue, ComparisonOperators.Equal)
        {

        }

        public bool AllAnd
        {
            get { return true; }
        }

        public bool AllOr
        {
            get { return true; }
        }

        /// <summary>
        /// Builds a new one-element list on each call, so changes to the returned list leave this
        /// tree unchanged.
        /// </summary>
        public IList<GroupFilter> GetGroupFilterList()
        {
            List<GroupFilter> list = new List<GroupFilter>();
            list.Add(this.filter);

            return list;
        }

        /// <summary>
        /// Adds exactly one parameter collection to the caller's list and passes nextParaIndex on
        /// by ref, keeping numbering continuous with any other filters built with the same index.
        /// </summary>
        public string GetHavingStatement(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList)
        {
            StringBuilder builder = new StringBuilder("");
            FilterParameterCollection filterParameterCollection;
            builder.Append(this.filter.GetExpression(formatter, ref nextParaIndex, out filterParameterCollection));
            filterParaColletionList.Add(filterParameterCollection);

            return builder.ToString();
        }

        public bool Predicate<TEntity>(List<TEntity> list, IPropertyQuicker<TEntity> propertyQuicker)
        {
            return this.filter.Predicate<TEntity>(list, propertyQuicker);
        }

        /// <summary>
        /// Wrapped in parentheses, matching the per-filter form SimpleGroupFilterTree prints.
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0})", this.filter.ToString());
        }
    }
}
