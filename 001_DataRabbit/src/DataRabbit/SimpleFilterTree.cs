/*
 * Holds a flat list of filters joined by one logic type and gives both the SQL condition and the
 * in-memory test for them. GetBooleanExpression asks each filter in turn for its text, passing the
 * shared parameter index along and collecting their parameters. It puts the logic type's
 * description between the parts. Predicate evaluates the same filters on an entity and stops at
 * the first result that settles the outcome.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic;
using ESBasic.Emit.ForEntity;

namespace DataRabbit
{
    /// <summary>
    ///  a&b&c&... ；没有过滤器时不产生条件。
    /// </summary>
    [Serializable]
    public class SimpleFilterTree : IFilterTree
    {
        private IList<Filter> filterList = new List<Filter>();
        private LogicType logicType = LogicType.And;

        public LogicType LogicType
        {
            get { return logicType; }
            set { logicType = value; }
        }

        public SimpleFilterTree(params Filter[] filters)
            : this(LogicType.And, filters)
        {
        }

        public SimpleFilterTree(IList<Filter> filters)
            : this(LogicType.And, filters)
        {
        }

        public SimpleFilterTree(LogicType _logicType, IList<Filter> filters)
        {
            // A null list becomes an empty one. A given list is kept by reference, not copied, so
            // later changes to it show in the tree.
            this.filterList = filters == null ? new List<Filter>() : filters;
            this.logicType = _logicType;
        }

        public bool AllAnd
        {
            // With zero or one filter, the tree counts as both all-AND and all-OR.
            get { return this.filterList.Count <= 1 || this.logicType == LogicType.And; }
        }

        public bool AllOr
        {
            get { return this.filterList.Count <= 1 || this.logicType == LogicType.Or; }
        }

        public IList<Filter> GetFilterList()
        {
            return this.filterList;
        }

        /// <summary>
        /// Appends one parameter collection per filter that created parameters (a RelativeFilter
        /// creates none); null when there is no filter.
        /// </summary>
        public string GetBooleanExpression(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList)
        {
            if (this.filterList.Count == 0)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder("");
            for (int i = 0; i < this.filterList.Count; i++)
            {
                FilterParameterCollection filterParameterCollection;
                // nextParaIndex flows through every filter, so each filter's parameters are
                // numbered on from those of the filter before it.
                builder.Append(this.filterList[i].GetBooleanExpression(formatter, ref nextParaIndex, out filterParameterCollection));
                if (filterParameterCollection != null)
                {
                    filterParaColletionList.Add(filterParameterCollection);
                }

                if (i < this.filterList.Count - 1)
                {
                    builder.Append(" ");
                    // Three filters give "f1 L f2 L f3", where L is the logic type's description
                    // text with one space on each side.
                    builder.Append(EnumDescription.GetFieldText(this.logicType));
                    builder.Append(" ");
                }
            }

            return builder.ToString();
        }

        public bool Predicate<TEntity>(TEntity obj, IPropertyQuicker<TEntity> propertyQuicker)
        {
            foreach (Filter filter in this.filterList)
            {
                bool result = filter.Predicate<TEntity>(obj, propertyQuicker);
                // A result that differs from the And case settles early: under And the first false
                // returns false, and under Or the first true returns true.
                if (result != (this.logicType == LogicType.And))
                {
                    return result;
                }
            }

            // When no filter settles it, And gives true and Or gives false; an empty list gives
            // true either way.
            return this.logicType == LogicType.And || this.filterList.Count == 0;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("");
            for (int i = 0; i < this.filterList.Count; i++)
            {
                // Unlike GetBooleanExpression, each filter goes in brackets, AND/OR is written
                // directly rather than taken from the description, and an empty list gives an
                // empty string.
                builder.Append(string.Format("({0})", this.filterList[i].ToString()));
                if (i < this.filterList.Count - 1)
                {
                    builder.Append((this.logicType == LogicType.And) ? " AND " : " OR ");
                }
            }

            return builder.ToString();
        }
    }
}
