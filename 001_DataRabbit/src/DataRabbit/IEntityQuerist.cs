using System;
using System.Collections.Generic;


namespace DataRabbit
{
    /// <summary>
    /// Read side of entity access; most query shapes come as both a params Filter overload and an
    /// IFilterTree overload.
    /// </summary>
    public interface IEntityQuerist<TEntity>
    {
        /// <summary>
        /// 统计符合条件的实体数量。
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        long GetCount(params Filter[] conditions);
        /// <summary>
        /// Tree form of GetCount, for conditions that mix and/or.
        /// </summary>
        long GetCount(IFilterTree tree);

        /// <summary>
        /// 统计所有记录数
        /// </summary>
        /// <returns></returns>
        long GetCount();
      

        /// <summary>
        /// 获取符合给定条件的一个实体，没有符合条件的则返回null。该方法主要用于数据的精确查找。
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        TEntity GetOne(params Filter[] conditions);
        /// <summary>
        /// Tree form of GetOne, with the same null result when nothing matches.
        /// </summary>
        TEntity GetOne(IFilterTree tree);

        /// <summary>
        /// 返回主键(PKey)等于指定值的一个实体。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        TEntity GetOne(object id);

        /// <summary>
        /// 获取能唯一确定一个记录对象，并返回该记录对象的某个字段。
        /// </summary>
        /// <param name="id"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        object GetColumnValue(object id, string columnName);

        /// <summary>
        /// 获取表中所有的记录
        /// </summary>
        /// <returns></returns>
        List<TEntity> GetAll();

        /// <summary>
        /// 获取符合指定条件的记录集。
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        List<TEntity> GetMuch(params Filter[] conditions);
        /// <summary>
        /// Tree form of GetMuch; the overloads below add a row limit, grouping and ordering.
        /// </summary>
        List<TEntity> GetMuch(IFilterTree tree);
        /// <summary>
        /// topN is nullable, so a row limit is optional; orderbyAry gives the sort order.
        /// </summary>
        List<TEntity> GetMuch(IFilterTree tree, int? topN, params Orderby[] orderbyAry);   
        /// <summary>
        /// Adds a Groupby to the previous overload; topN and orderbyAry keep the same meaning.
        /// </summary>
        List<TEntity> GetMuch(IFilterTree tree, Groupby groupby, int? topN, params Orderby[] orderbyAry);

        /// <summary>
        /// 返回在查找条件筛选出的记录中，指定字段去重后的数据集(即字段的DISTINCT值)。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="columnName"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        List<T> GetDistinctList<T>(string columnName, params Filter[] conditions);
        /// <summary>
        /// Tree form of GetDistinctList, for conditions that mix and/or.
        /// </summary>
        List<T> GetDistinctList<T>(string columnName, IFilterTree tree);
        /// <summary>
        /// No-filter form: distinct values of the column across the whole table.
        /// </summary>
        List<T> GetDistinctList<T>(string columnName);



        /// <summary>
        /// 获取符合指定条件的列的聚合值；当count时返回Int64或Int32。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryType">聚合类型</param>
        /// <param name="columnName">要聚合的列名</param>
        /// <param name="conditions">查询条件</param>
        /// <returns></returns>
        T GetAggregateValue<T>(AggregateQueryType queryType, string columnName, params Filter[] conditions);
        /// <summary>
        /// Count may come back as Int64 or Int32, so T has to match what the engine returns;
        /// GetAggregateVal avoids choosing.
        /// </summary>
        T GetAggregateValue<T>(AggregateQueryType queryType, string columnName, IFilterTree tree);
        /// <summary>
        /// No-filter form: aggregates over every record in the table.
        /// </summary>
        T GetAggregateValue<T>(AggregateQueryType queryType, string columnName);
        /// <summary>
        /// Untyped counterpart of GetAggregateValue&lt;T&gt;; the caller converts the returned
        /// object.
        /// </summary>
        object GetAggregateVal(AggregateQueryType queryType, string columnName, IFilterTree tree);


        /// <summary>
        /// 执行聚合查询。
        /// </summary>
        /// <param name="aggregateQueryItems"></param>
        Dictionary<string, object> GetAggregateValue(IDictionary<string, AggregateQuery> aggregateQueryItems, IFilterTree tree);

        /// <summary>
        /// 执行聚合查询，返回一个<see cref="TAggregateEntity"/>对象；
        /// <seealso cref="TAggregateEntity"/>的一个合适的示例如下：class T : public EntityBase{ public DepartmentID {get; set; }; public Int32 UserCount {get; set;}; public Int32 FRIENDCount {get; set;} }。
        /// </summary>
        /// <typeparam name="TAggregateEntity"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        TAggregateEntity GetAggregateEntity<TAggregateEntity>(IDictionary<string, AggregateQuery> aggregateQueryItems, IFilterTree tree) where TAggregateEntity : new();

        /// <summary>
        /// Grouped form of GetAggregateEntity, returning a list of TAggregateEntity built under
        /// groupby and sorted by itemNameAryOrderedby.
        /// </summary>
        List<TAggregateEntity> GetAggregateEntityList<TAggregateEntity>(Groupby groupby, IDictionary<string, AggregateQuery> aggregateQueryItems, IFilterTree tree, params Orderby[] itemNameAryOrderedby) where TAggregateEntity : new();

        /// <summary>
        /// 获取所有记录的分组键。
        /// </summary>
        /// <typeparam name="TColumnGroupby"></typeparam>
        /// <param name="groupby"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        List<TColumnGroupby> GetGroupKeyList<TColumnGroupby>(Groupby groupby, IFilterTree tree) where TColumnGroupby : IComparable;

        /// <summary>
        /// 按照groupby的执行方式，对每一个分组查询聚合值，然后返回这些聚合值。
        /// </summary>
        /// <typeparam name="TColumnGroupby"></typeparam>
        /// <param name="groupby"></param>
        /// <param name="queryItems"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        Dictionary<TColumnGroupby, Dictionary<string, object>> GetAggregateValueOfGroup<TColumnGroupby>(Groupby groupby, IDictionary<string, AggregateQuery> aggregateQueryItems, IFilterTree tree) where TColumnGroupby : IComparable;
       

        /// <summary>
        /// 分页查询。
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="columnOrderby"></param>
        /// <param name="ascend"></param>
        /// <param name="entityCount"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        TEntity[] GetPage(int pageSize, int pageIndex, string columnOrderby, bool ascend, out int entityCount, params Filter[] conditions);
        /// <summary>
        /// No-filter form of the paging query; columnOrderby and ascend fix the sort order so pages
        /// do not overlap.
        /// </summary>
        TEntity[] GetPage(int pageSize, int pageIndex, string columnOrderby, bool ascend, out int entityCount);
        /// <summary>
        /// Tree form of the paging query, with the same paging and sorting parameters.
        /// </summary>
        TEntity[] GetPage(IFilterTree tree, int pageSize, int pageIndex, string columnOrderby, bool ascend, out int entityCount);

        /// <summary>
        /// 执行分页查询。
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        PageQueryResult<TEntity> GetPage(PageQuery query);
    }
}
