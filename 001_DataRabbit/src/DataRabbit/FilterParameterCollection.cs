/*
 * Groups the parameters generated by one condition together with the Filter or GroupFilter that
 * produced them.
 */
using System.Collections.Generic;

namespace DataRabbit
{
    /// <summary>
    /// Filter中产生的参数集合
    /// </summary>
    [System.Serializable]
    public class FilterParameterCollection
    {
        private Filter filter;
        private GroupFilter groupFilter;
        private IList<FilterParameter> parameterList;

        /// <summary>
        /// owner is the Filter, GroupFilter or ColumnUpdating whose condition made the parameters.
        /// </summary>
        public FilterParameterCollection(object owner, params FilterParameter[] parameters)
        {
            // Both fields are set through as-casts. An owner that is neither a Filter nor a
            // GroupFilter leaves both null.
            this.filter = owner as Filter;
            this.groupFilter = owner as GroupFilter;
            // The params array is copied into a new List, so later changes to the caller's array
            // do not reach this collection.
            this.parameterList = new List<FilterParameter>(parameters);
        }

        /// <summary>
        /// 产生这些参数的Filter
        /// </summary> 
        public Filter Filter
        {
            get { return this.filter; }
            set { this.filter = value; }
        }

        public GroupFilter GroupFilter
        {
            get { return this.groupFilter; }
            set { this.groupFilter = value; }
        }
 
        /// <summary>
        /// 参数列表。
        /// </summary>
        public IList<FilterParameter> ParameterList
        {
            get { return this.parameterList; }
            // Null is replaced by an empty list; together with the constructor, this keeps
            // ParameterList from ever being null.
            set { this.parameterList = value == null ? new List<FilterParameter>() : value; }
        }
    }
}
