/*
 * Wraps one Filter so it can stand where a filter tree is expected. The filter list, the SQL
 * boolean expression, the in-memory predicate and the text form all come straight from that single
 * filter.
 */
using System;
using System.Collections.Generic;
using ESBasic.Emit.ForEntity;

namespace DataRabbit
{
    /// <summary>
    /// 单个过滤器构成的过滤树。
    /// </summary>
    [Serializable]
    public class SingleFilterTree : IFilterTree
    {
        private Filter filter;

        public SingleFilterTree(Filter filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// True, like AllOr, because a single filter has no And or Or joining it to another.
        /// </summary>
        public bool AllAnd
        {
            get { return true; }
        }

        public bool AllOr
        {
            get { return true; }
        }

        public IList<Filter> GetFilterList()
        {
            return new List<Filter>() { this.filter };
        }

        /// <summary>
        /// The filter itself advances nextParaIndex. Its parameter collection is appended only when
        /// it is non-null, so a filter without parameters adds nothing. The list must already
        /// exist.
        /// </summary>
        public string GetBooleanExpression(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList)
        {
            FilterParameterCollection filterParameterCollection;
            string expression = this.filter.GetBooleanExpression(formatter, ref nextParaIndex, out filterParameterCollection);
            if (filterParameterCollection != null)
            {
                filterParaColletionList.Add(filterParameterCollection);
            }
            return expression;
        }

        public bool Predicate<TEntity>(TEntity obj, IPropertyQuicker<TEntity> propertyQuicker)
        {
            return this.filter.Predicate<TEntity>(obj, propertyQuicker);
        }

        public override string ToString()
        {
            return this.filter.ToString();
        }
    }
}
