/*
 * Implements a generic entity repository on top of abstract data-access methods that a subclass
 * supplies. Most public overloads only normalize their arguments, turning a params Filter array
 * into a SimpleFilterTree, or into a null tree meaning no filter. They then forward to a more
 * general overload until an abstract method is reached. Grouped entity lists are assembled and
 * sorted in memory, with comparers cached per result type in a locked dictionary. Deriving from
 * MarshalByRefObject lets instances be used across application domains.
 */
using System;
using System.Collections.Generic;
using DataRabbit;

namespace EntityAccess
{
    abstract class EntityRepositoryBase<TEntity> : MarshalByRefObject, IEntityAccesser<TEntity>, 
        IEntityQuerist<TEntity>, IEntityModifier<TEntity>
    {
        /// <summary>
        /// 初始化 生命期设为永久，用于跨appdomain交互
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting lease no expiry, so a proxy held in another
            // application domain does not lose this object after the default lease time.
            return null;
        }

        #region Reader


        /// <summary>
        /// 信任型方法，无需写入数据库
        /// </summary>
        /// <returns></returns>
        public long GetCount(IFilterTree filterTree)
        {
            // A Count with a null column name; GetAggregateValue converts the result to long, and
            // a null raw result yields 0.
            return GetAggregateValue<long>(AggregateQueryType.Count, null, filterTree);
        }

        public long GetCount(params Filter[] conditions)
        {
            IFilterTree htreeConditions = null;
            // A null or zero-length array becomes a null tree, which the overloads below treat as
            // no filter at all.
            if (conditions != null && conditions.Length > 0)
            {
                htreeConditions = new SimpleFilterTree(conditions);
            }
            return GetCount(htreeConditions);
        }
        public long GetCount()
        {
            return GetCount(null as IFilterTree);
        }

        public TEntity GetOne(params Filter[] conditions)
        {
            // Only a null array maps to a null tree here. An empty array still becomes a
            // SimpleFilterTree holding no conditions, unlike the other params overloads.
            if(conditions == null)return GetOne(null as IFilterTree);
            return GetOne(new SimpleFilterTree(conditions));
        }
        /// <summary>
        /// 信任型方法，无需写入数据库
        /// </summary>
        /// <param name="filterTree"></param>
        /// <returns></returns>
        public TEntity GetOne(IFilterTree filterTree)
        {
            // No top count is passed, so every matching row is loaded and only the first is kept.
            IList<TEntity> listNew = this.GetMuch(filterTree);
            if (listNew.Count == 0) return default(TEntity);
            return listNew[0];
        }
        /// <summary>
        /// 获取指定对象的指定列的值，若对象不存在则返回null
        /// </summary>
        public virtual object GetColumnValue(object id, string columnName)
        {
            // Loads the whole entity by id and reads one property from it, using columnName as the
            // property name of TEntity.
            TEntity t = GetOne(id);
            object value = null;
            if (t != null)
            {
                value = ESBasic.Emit.ForEntity.PropertyQuickerFactory.CreatePropertyQuicker<TEntity>().GetPropertyValue(t, columnName);
            }
            return value;
        }
        /// <summary>
        /// 得到满足指定条件的所有对象列表
        /// </summary>
        public List<TEntity> GetAll()
        {
            return this.GetMuch(null as IFilterTree);
        }
        public List<TEntity> GetMuch(params Filter[] conditions)
        {
            IFilterTree htreeConditions = null;
            if (conditions != null && conditions.Length > 0)
            {
                htreeConditions = new SimpleFilterTree(conditions);
            }
            return GetMuch(htreeConditions);
        }

        public List<TEntity> GetMuch(IFilterTree filterTree)
        {
            // The (int?) cast is needed: with a bare null the call would match both the Groupby
            // overload and the abstract topCount overload and fail to compile.
            return this.GetMuch(filterTree, (int?)null, null);
        }

        public List<TEntity> GetMuch(IFilterTree filterTree, Groupby groupby, int? topCount, params Orderby[] orderbyAry)
        {
            if (groupby == null)
            {
                return GetMuch(filterTree, topCount, orderbyAry);
            }
            // A grouped fetch runs two queries: first the distinct group keys under the filter,
            // then the rows whose group column is In that key list. Example: filter Age > 20
            // grouped by Dept with keys A and B gives Dept In [A, B] And Age > 20, with topCount
            // and ordering applied to that second query.
            List<IComparable> listGroup = GetGroupKeyList<IComparable>(groupby, filterTree);
            if (listGroup.Count == 0) return new List<TEntity>();
            Filter f = new Filter(groupby.ColumnName, listGroup, ComparisonOperators.In);
            IFilterTree groupTree = new SingleFilterTree(f);
            return GetMuch(filterTree == null ? groupTree : new ComplexFilterTree(LogicType.And, filterTree, groupTree), topCount, orderbyAry);
        }

        public TResult GetAggregateValue<TResult>(AggregateQueryType queryType, string columnName, params Filter[] conditions)
        {
            IFilterTree htreeConditions = null;
            if (conditions != null && conditions.Length > 0)
            {
                htreeConditions = new SimpleFilterTree(conditions);
            }
            return GetAggregateValue<TResult>(queryType, columnName, htreeConditions);
        }

        public TResult GetAggregateValue<TResult>(AggregateQueryType queryType, string columnName)
        {
            return GetAggregateValue<TResult>(queryType, columnName, null as IFilterTree);
        }

        public TResult GetAggregateValue<TResult>(AggregateQueryType queryType, string columnName, IFilterTree filterTree)
        {
            object value = GetAggregateVal(queryType, columnName, filterTree);
            // A null raw value is returned as default(TResult), 0 for numeric types, instead of
            // being passed to ChangeType.
            if (value == null) return default(TResult);

            return (TResult)ESBasic.Helpers.TypeHelper.ChangeType(typeof(TResult), value);
        }

        public object GetAggregateVal(AggregateQueryType queryType, string columnName, IFilterTree filterTree)
        {
            // Wraps the single query in a one-entry dictionary under a resource-loaded key, runs
            // the abstract batch GetAggregateValue, and reads the value back by that same key.
            string key = ResourceDecoder.LoadResourceString(0);
            IDictionary<string, AggregateQuery> dic = new Dictionary<string,AggregateQuery>();
            dic.Add(key, new AggregateQuery(queryType, columnName));
            IDictionary<string, object> listRe = GetAggregateValue(dic, filterTree);
            object objRe;
            // A null result dictionary maps to null; a non-null one lacking the key makes the
            // indexer throw KeyNotFoundException.
            if (listRe == null) objRe = null;
            else objRe = listRe[key];
            return objRe;
        }

        public List<TKey> GetGroupKeyList<TKey>(Groupby groupby, IFilterTree filterTree) where TKey : IComparable
        {
            // No aggregate queries are passed, because only the group keys of the returned
            // dictionary are used.
            Dictionary<TKey, Dictionary<string, object>> data = this.GetAggregateValueOfGroup<TKey>(groupby, null, filterTree);
            return ESBasic.Collections.CollectionConverter.CopyAllToList<TKey>(data.Keys);
        }

        public TAggregate GetAggregateEntity<TAggregate>(IDictionary<string, AggregateQuery> aggregateQueries, IFilterTree filterTree) where TAggregate : new()
        {
            ESBasic.Emit.ForEntity.IPropertyQuicker<TAggregate> pq = ESBasic.Emit.ForEntity.PropertyQuickerFactory.CreatePropertyQuicker<TAggregate>();
            // Each returned key is written to the TAggregate property of that name.
            Dictionary<string, object> propertyValueDic = this.GetAggregateValue(aggregateQueries, filterTree);
            if (propertyValueDic == null) return default(TAggregate);
            TAggregate entity = new TAggregate();
            foreach (string propertyName in propertyValueDic.Keys)
            {
                pq.SetPropertyValue(entity, propertyName, propertyValueDic[propertyName]);
            }
            return entity;
        }

        /// <summary>   
        /// 聚合查询：GroupQueryItem用于确定Groupby分组项；itemNameAry中OrderbyType.ASC表示升序，OrderbyType.DESC表示降序
        /// </summary>   
        /// <typeparam name="TAggregate"></typeparam>
        public List<TAggregate> GetAggregateEntityList<TAggregate>(Groupby groupby, IDictionary<string,AggregateQuery> aggregateQueries, IFilterTree filterTree, params Orderby[] itemNameAryOrderedby) where TAggregate : new()
        {
            ESBasic.Emit.ForEntity.IPropertyQuicker<TAggregate> pq = ESBasic.Emit.ForEntity.PropertyQuickerFactory.CreatePropertyQuicker<TAggregate>();
            // One TAggregate is built per group key. The key goes into the property named by
            // groupby.ColumnName, and each aggregate value goes into the property named by its
            // dictionary key.
            Dictionary<IComparable, Dictionary<string, object>> data = this.GetAggregateValueOfGroup<IComparable>(groupby, aggregateQueries, filterTree);
            List<TAggregate> list = new List<TAggregate>();
            foreach (IComparable key in data.Keys)
            {
                TAggregate entity = new TAggregate();
                ESBasic.Helpers.ReflectionHelper.SetProperty(entity, groupby.ColumnName, key);//设置分组属性值
                Dictionary<string, object> propertyValueDic = data[key];
                //设置其他统计属性值
                foreach (string propertyName in propertyValueDic.Keys)
                {
                    pq.SetPropertyValue(entity, propertyName, propertyValueDic[propertyName]);
                }

                list.Add(entity);
            }
            // Sorting happens in memory after all entities are built. Without orderby items, the
            // list keeps the enumeration order of the grouped dictionary.
            if (itemNameAryOrderedby != null && itemNameAryOrderedby.Length>0)
            {
                Comparison4OrderbyCreator<TAggregate> ic = GetOrderbyCreator<TAggregate>();
                list.Sort(ic.GetComparison(pq, ESBasic.Collections.CollectionConverter.CopyAllToList<Orderby>(itemNameAryOrderedby)));
            }
            return list;
        }

        /// <summary>
        /// 多线程安全
        /// </summary>
        private Comparison4OrderbyCreator<TItem> GetOrderbyCreator<TItem>()
        {
            // The lock covers both the check and the add, so concurrent first calls for one type
            // create a single creator. Values are stored as object because each TItem is a
            // different generic type.
            lock (orderbyCreatorDic)
            {
                Type type = typeof(TItem);
                if (!orderbyCreatorDic.ContainsKey(type))
                {
                    orderbyCreatorDic.Add(type, new Comparison4OrderbyCreator<TItem>());
                }
                return (Comparison4OrderbyCreator<TItem>)orderbyCreatorDic[type];
            }
        }
        /// <summary>
        /// Cache of comparer creators keyed by item type, shared by all calls on this repository
        /// instance and guarded by locking on itself.
        /// </summary>
        private Dictionary<Type, object> orderbyCreatorDic = new Dictionary<Type, object>();

        public List<TColumn> GetDistinctList<TColumn>(string columnName, params Filter[] conditions)
        {
            IFilterTree htreeConditions = null;
            if (conditions != null && conditions.Length > 0)
            {
                htreeConditions = new SimpleFilterTree(conditions);
            }
            return GetDistinctList<TColumn>(columnName, htreeConditions);
        }

        public List<TColumn> GetDistinctList<TColumn>(string columnName)
        {
            return GetDistinctList<TColumn>(columnName, null as IFilterTree);
        }


        /// <summary>   
        /// 分页查询，若页码大于总页码，则会返回总页码对应的数据
        /// </summary>   
        public TEntity[] GetPage(int pageSize, int pageIndex, string orderColumn, bool orderbyAsc, out int totalCount, params Filter[] conditions)
        {
            IFilterTree htreeCondition = null;
            if (conditions != null && conditions.Length > 0)
            {
                htreeCondition = new SimpleFilterTree(conditions);
            }
            return GetPage(htreeCondition, pageSize, pageIndex, orderColumn, orderbyAsc, out totalCount); ;
        }

        /// <summary>   
        /// 分页查询，若页码大于总页码，则会返回总页码对应的数据
        /// </summary>   
        public TEntity[] GetPage(int pageSize, int pageIndex, string orderColumn, bool orderbyAsc, out int totalCount)
        {
            return GetPage(null as IFilterTree, pageSize, pageIndex, orderColumn, orderbyAsc, out totalCount);
        }

        /// <summary>   
        /// 分页查询，若页码大于总页码，则会返回总页码对应的数据. 因为有条件参数的重载方法，调用此方法时请事先指定参数名
        /// </summary>   
        public TEntity[] GetPage(IFilterTree filterTree, int pageSize, int pageIndex, string orderColumn, bool orderbyAsc, out int totalCount)
        {
            PageQuery pageQuery = new PageQuery(pageSize, pageIndex, filterTree);
            if (orderColumn != null)
            {
                pageQuery.AddOrderby(orderColumn, orderbyAsc);
            }
            //get TotalRecordAggregateQuery
            pageQuery.AddCarriedAggregateQuery(ResourceDecoder.LoadResourceString(26), new AggregateQuery(AggregateQueryType.Count, null));
            // The total record count travels with the page as a carried Count aggregate under a
            // resource-loaded key, so one GetPage call returns both the rows and the count.
            PageQueryResult<TEntity> pr = GetPage(pageQuery);
            // The count is read back through its string form with int.Parse, so a total beyond
            // Int32.MaxValue throws OverflowException.
            totalCount = int.Parse(pr.GetAggregateQueryResult(ResourceDecoder.LoadResourceString(26)).ToString());
            return pr.Page;
        }

        #endregion

        #region Modifier

        public void Insert(TEntity entity)
        {
            object autoGenerateValue;
            Insert(entity, out autoGenerateValue);
        }

        /// <summary>   
        /// 批量插入,传入的IList要求不能為null，但允許长度为0。
        /// 子类要基于此方法实现同一语句块中批量插入数据的能力，否则操作很消耗数据库资源。
        /// </summary>   
        public virtual void Insert(IList<TEntity> entities)
        {
            // Inserts one entity at a time through Insert(entity), discarding generated keys. A
            // null list throws on enumeration, and an empty list does nothing.
            foreach (TEntity entity in entities)
            {
                Insert(entity);
            }
        }
        /// <summary>   
        /// 依据指定的过滤条件批量更新多行
        /// </summary>   
        public void Update(ICollection<ColumnUpdating> updatings, params Filter[] conditions)
        {
            IFilterTree htreeCondition = null;
            if (conditions != null && conditions.Length > 0)
            {
                htreeCondition = new SimpleFilterTree(conditions);
            }
             this.Update(updatings, htreeCondition);
        }

        /// <summary>   
        /// 依据指定的过滤条件批量更新多行
        /// </summary>   
        public void Update(ColumnUpdating updating, params Filter[] conditions)
        {
            // A single updating is wrapped in a one-element list and goes through the same filter
            // normalization as the collection overload.
            IList<ColumnUpdating> list = new List<ColumnUpdating>();
            list.Add(updating);
            Update(list, conditions);
        }

        /// <summary>   
        /// 依据指定的过滤条件删除记录
        /// </summary>   
        public void Delete(params Filter[] conditions)
        {
            IFilterTree htreeCondition = null;
            if (conditions != null && conditions.Length > 0)
            {
                htreeCondition = new SimpleFilterTree(conditions);
            }
            Delete(htreeCondition);
        }
        public void Clear()
        {
            // A null tree is the no-filter value; ClearByTruncate is the separate abstract
            // alternative.
            Delete(null as IFilterTree);
        }

        #endregion

        //需子类实现的接口
        public abstract TEntity GetOne(object id);

        /// <summary>
        /// Core query behind GetOne, GetAll and every GetMuch overload; topCount is null whenever
        /// no limit is asked for.
        /// </summary>
        public abstract List<TEntity> GetMuch(IFilterTree filterTree, int? topCount, params Orderby[] orderbyAry);

        /// <summary>
        /// GetAggregateVal looks results up by the keys of aggregateQueries, while
        /// GetAggregateEntity writes each returned key to a property. Both treat a null return as
        /// no result.
        /// </summary>
        public abstract Dictionary<string, object> GetAggregateValue(IDictionary<string, AggregateQuery> aggregateQueries, IFilterTree filterTree);

        public abstract Dictionary<TKey, Dictionary<string, object>> GetAggregateValueOfGroup<TKey>(Groupby groupby, IDictionary<string, AggregateQuery> aggregateQueries, IFilterTree filterTree) where TKey : IComparable;

        public abstract List<TColumn> GetDistinctList<TColumn>(string columnName, IFilterTree filterTree);

        public abstract PageQueryResult<TEntity> GetPage(PageQuery pageQuery);

        public abstract void Insert(TEntity entity, out object autoGenerateValue);

        public abstract void Update(ICollection<ColumnUpdating> updatings, IFilterTree filterTree);

        public abstract void Update(TEntity entity);

        public abstract void Delete(object id);

        public abstract void Delete(IFilterTree filterTree);

        public abstract void ClearByTruncate();
    }
}
