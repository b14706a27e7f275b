/*
 * Carries everything for one paged query: the filter tree, page size and zero-based page index,
 * the sort columns, and named aggregate queries whose results are returned with the page. The
 * sort-list and aggregate-dictionary setters swap null for an empty collection, so the Add methods
 * and IsOnlyCountQueryInCarried can use the fields without null checks.
 */
using System;
using System.Collections.Generic;

namespace DataRabbit
{
    /// <summary>
    /// 分页查询参数。
    /// </summary>
    [Serializable]
    public class PageQuery
    {
        #region Ctor 和 字段

                      private IFilterTree _tree = null;
                      private int _pageSize = 10;
                      private int _pageIndex = 0;
                      private IList<Orderby> _orderbyList = new List<Orderby>();
                      private IDictionary<string, AggregateQuery> _carriedAggregateQueryDictionary = new Dictionary<string, AggregateQuery>();

                /// <summary>
                /// Passes null for the sort list and the aggregate dictionary, which the property
                /// setters turn into empty collections.
                /// </summary>
                public PageQuery(int _pageSize, int _pageIndex, IFilterTree _tree)
            : this(_pageSize, _pageIndex, _tree, null, null)
        {
        }


        /// <summary> 
        /// 建立实例。 
        /// </summary>
        /// <param name="_pageSize">每页的记录数，如果为0或负数，则返回所有数据。</param>
        /// <param name="_pageIndex">当前页的索引，从0开始算起。</param>
        /// <param name="_tree">过滤条件。</param>
                public PageQuery(int _pageSize, int _pageIndex, IFilterTree _tree, IList<Orderby> _orderbyList, IDictionary<string, AggregateQuery> _carriedAggregateQuery)
        {
            this.FilterTree = _tree;
            this.PageSize = _pageSize;
            this.PageIndex = _pageIndex;
                        // Both assignments go through the properties, not the fields, so null
                        // arguments become empty collections.
                        this.OrderbyList = _orderbyList;
            this.CarriedAggregateQueryDictionary = _carriedAggregateQuery; 
        }

        #endregion

        #region Public 属性

        /// <summary>
        /// 过滤树。
        /// </summary>
        public IFilterTree FilterTree
        {
                        get 
            {
                return this._tree;
            } 
                        set 
            {
                this._tree = value; 
            } 
        }


        /// <summary>
        /// 每页显示的记录数。
        /// </summary>
        public int PageSize
        {
                        get 
            {
                return this._pageSize;
            } 
                        set 
            {
                this._pageSize = value; 
            }
        }

        /// <summary>
        /// 页号。
        /// </summary>
        public int PageIndex
        {
                        get 
            {
                return this._pageIndex;
            } 
                        set 
            {
                this._pageIndex = value; 
            }
        }



        public IList<Orderby> OrderbyList
        {
            get => this._orderbyList;
            set
            {
                // Assigning null gives a new empty list, so AddOrderby never sees a null field.
                this._orderbyList = value??new List<Orderby>();
            }
        }



        /// <summary>
        /// 要随PageQueryResult<TEntity>一起返回的聚合查询(AggregateQuery)查询字典。
        /// {Key是在PageQueryResult<TEntity>中返回的名字，Value是AggregateQuery}
        /// </summary>
        public IDictionary<string, AggregateQuery> CarriedAggregateQueryDictionary
        {
                        get 
            {
                return this._carriedAggregateQueryDictionary;
            } 
                        set 
            {
                this._carriedAggregateQueryDictionary = value??new Dictionary<string, AggregateQuery>(); 
            }
        }

        #endregion

        
                
                /// <summary>
                /// With the default Dictionary, adding a name that is already present throws
                /// ArgumentException.
                /// </summary>
                public void AddCarriedAggregateQuery(string carriedItemName, AggregateQuery aggregateQuery)
        {
            this._carriedAggregateQueryDictionary.Add(carriedItemName,aggregateQuery);
        }


        public void AddOrderby(Orderby orderby)
        {
            this._orderbyList.Add(orderby);
        }


        /// <summary>
        /// Builds the Orderby through its parameterless constructor and property setters.
        /// </summary>
        public void AddOrderby(string columnOrderby, bool ascend)
        {
            this._orderbyList.Add(new Orderby { Column = columnOrderby, Ascend = ascend });
        }


                /// <summary>
                /// True only when exactly one aggregate is carried and it is a Count; e.g. a single
                /// entry "total" of type Count returns true with "total". Two entries, or one of
                /// any other type, return false with null.
                /// </summary>
                public bool IsOnlyCountQueryInCarried(out string carriedItemName)
        {
                        if (this._carriedAggregateQueryDictionary.Count == 1)
            {
                // The dictionary holds one entry here, so this loop checks a single name.
                foreach (var name in this._carriedAggregateQueryDictionary.Keys)
                {
                    if (this._carriedAggregateQueryDictionary[name].QueryType == AggregateQueryType.Count)
                    {
                        carriedItemName = name;
                        return true;
                    }
                }
            }

            carriedItemName = null;
            return false;
        }
    }
}
