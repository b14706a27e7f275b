/*
 * Joins several GroupFilter conditions with a single logic type, And or Or, both for building a
 * HAVING clause and for testing groups in memory. GetHavingStatement adds the filters' expressions
 * in list order. It threads one parameter index through all of them and appends one parameter
 * collection per filter to the caller's list. Predicate short-circuits: And stops at the first
 * false filter, Or at the first true one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic.Emit.ForEntity;
using ESBasic;

namespace DataRabbit
{
    /// <summary>
    ///  a&b&c&...
    /// </summary>
    [Serializable]
    public class SimpleGroupFilterTree : IGroupFilterTree
    {
        /// <summary>
        /// The constructor replaces this initial list with the caller's list itself, not a copy, so
        /// later changes the caller makes to that list show up here.
        /// </summary>
        private IList<GroupFilter> criterList = new List<GroupFilter>();
        private LogicType logicType = LogicType.And;

        public LogicType LogicType
        {
            get { return logicType; }
            set { logicType = value; }
        }

        /// <summary>
        /// 若只有一个criter,视为AND型
        /// </summary>
        public bool AllAnd
        {
            get
            {
                // A tree with a single filter counts as both all-And and all-Or, because there is
                // no operator to join.
                return this.criterList.Count <= 1 || this.logicType==LogicType.And;
            }
        }

        public bool AllOr
        {
            get
            {
                return this.criterList.Count <= 1 || this.logicType== LogicType.Or ;
            }
        }


        /// <summary>
        /// Defaults to And. Calling it with no filters passes an empty array, which the next
        /// constructor rejects.
        /// </summary>
        public SimpleGroupFilterTree(params GroupFilter[] filters)
            : this(LogicType.And, filters)
        {
       
        }

        /// <summary>
        /// A null or empty list throws, so a new tree always starts with at least one filter.
        /// </summary>
        public SimpleGroupFilterTree(LogicType _logicType, IList<GroupFilter> list)
        {
            if (list == null || list.Count == 0)
            {
                throw new Exception("criterList为null或Count=0！");
            }
            this.criterList = list;
            this.logicType = _logicType;
        }


        public string GetHavingStatement(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList)
        {
            // Reached only if the shared list was emptied after construction.
            if (this.criterList == null || this.criterList.Count == 0)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder("");
            for (int i = 0; i < this.criterList.Count; i++)
            {
                FilterParameterCollection filterParameterCollection;
                // Order matters: each call gets nextParaIndex by ref, so parameter numbering
                // follows filter order, and the i-th collection added belongs to the i-th
                // expression.
                builder.Append(this.criterList[i].GetExpression(formatter, ref nextParaIndex, out filterParameterCollection));
                filterParaColletionList.Add(filterParameterCollection);

                // The separator goes only between filters, so three filters give e1 op e2 op e3,
                // with op the logic type's field text.
                if (i < this.criterList.Count - 1)
                {
                    builder.Append(" ");
                    builder.Append(EnumDescription.GetFieldText(this.logicType));
                    builder.Append(" ");
                }
            }

            return builder.ToString();
        }

        public bool Predicate<TEntity>(List<TEntity> list, IPropertyQuicker<TEntity> propertyQuicker)
        {
            // Any logic type other than And is evaluated as Or.
            if (this.logicType == LogicType.And)
            {
                foreach (GroupFilter filter in this.criterList)
                {
                    if (!filter.Predicate<TEntity>(list, propertyQuicker))
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                foreach (GroupFilter filter in this.criterList)
                {
                    if (filter.Predicate<TEntity>(list, propertyQuicker))
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        public override string ToString()
        {
            if (this.criterList == null || this.criterList.Count == 0)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder("");
            for (int i = 0; i < this.criterList.Count; i++)
            {
                // Each filter is parenthesized and joined by " AND" or " OR" with no trailing
                // space, so two filters give "(f1) AND(f2)".
                builder.Append(string.Format("({0})", this.criterList[i].ToString()));

                if (i < this.criterList.Count - 1)
                {
                    builder.Append((this.logicType == LogicType.And) ? " AND": " OR");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns the internal list itself, so changes made through it alter this tree.
        /// </summary>
        public IList<GroupFilter> GetGroupFilterList()
        {
            return this.criterList;
        }
    }
}
