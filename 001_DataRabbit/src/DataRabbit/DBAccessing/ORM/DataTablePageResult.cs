/*
 * Carries one page of a paged query as a DataTable, along with any aggregate values computed over
 * the same filter and stored by name.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DataRabbit.DBAccessing.ORM
{
    /// <summary>
    /// 以DataTable返回的分页查询结果。
    /// </summary>
    [Serializable]
    public class DataTablePageResult
    {
        /// <summary>
        /// Created empty, so CarriedAggregateQueryResult is non-null even when no aggregate was
        /// asked for.
        /// </summary>
        private IDictionary<string, object> aggregateQueryResultDictionary = new Dictionary<string, object>();
        private DataTable page;

        public DataTablePageResult(DataTable page)
        {
            this.page = page;
        }

        public DataTable Page
        {
            get { return this.page; }
        }

        /// <summary>
        /// 随该对象返回的聚合查询(AggregateQuery)的结果字典。
        /// </summary>
        public IDictionary<string, object> CarriedAggregateQueryResult
        {
            get { return this.aggregateQueryResultDictionary; }
        }

        public void AddAggregateQueryResult(string name, object result)
        {
            // Dictionary.Add throws on a name already present, so each aggregate name can be added
            // only once.
            this.aggregateQueryResultDictionary.Add(name, result);
        }
    }
}
