/*
 * Holds one page of entities together with named results of the aggregate queries carried with the
 * query. The results dictionary is set to an empty one when null is passed, and GetPart makes a
 * new result holding a slice of the page and a copy of the result entries.
 */
using System;
using System.Collections.Generic;
using ESBasic.Collections;

namespace DataRabbit
{
    /// <summary>
    /// 分页查询结果。
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    [Serializable]
    public class PageQueryResult<TEntity>
    {
        #region Ctor 和 Public 字段

                      private IDictionary<string, object> _aggregateQueryResultDictionary = new Dictionary<string, object>();
                      private TEntity[] _page = null;


        /// <summary>
        /// 随该对象返回的聚合查询(AggregateQuery)的结果字典。
        /// {Key是在聚合查询时指定的名字，Value是相应的查询结果}
        /// </summary>
        public IDictionary<string, object> CarriedAggregateQueryResult
        {
                        get 
            {
                return this._aggregateQueryResultDictionary;
            } 
        }


                public PageQueryResult(TEntity[] _page)
            : this(_page, null)
        {
        }


                public PageQueryResult(TEntity[] _page, IDictionary<string, object> dic)
        {
            this._page = _page;
            // A null dictionary becomes an empty one, so the Add and Get methods can use it
            // directly.
            this._aggregateQueryResultDictionary = dic??new Dictionary<string, object>();
        }

        #endregion

        #region Public 属性

        /// <summary>
        /// 返回结果集。
        /// </summary>
        public TEntity[] Page
        {
                        get 
            {
                return this._page;
            } 
                        set 
            {
                this._page = value; 
            }
        }

        #endregion

        #region AggregateQuery


                public void AddAggregateQueryResult(string carriedItemName, object result)
        {
            // With the default Dictionary, a duplicate name throws ArgumentException.
            this._aggregateQueryResultDictionary.Add(carriedItemName,result);
        }


                public object GetAggregateQueryResult(string carriedItemName)
        {
            // With the default Dictionary, a name that was never added throws
            // KeyNotFoundException.
            return this._aggregateQueryResultDictionary[carriedItemName];
        }

        #endregion 


        #region public PageQueryResult<TEntity> GetPart(int startIndex, int count)

                public PageQueryResult<TEntity> GetPart(int startIndex, int count)
        {
            var page = CollectionHelper.GetPart(this._page, startIndex, count);

            // The new dictionary copies the key/value pairs, so adding to the part's results does
            // not change this object's results; the stored values are the same objects.
            var newDic = new Dictionary<string, object>(this._aggregateQueryResultDictionary);
                        var result = new PageQueryResult<TEntity>(page, newDic);
            return result;
        }

        #endregion
    }
}
