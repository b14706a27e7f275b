/*
 * Full ORM accessor for one entity type bound to one table. It combines the entity query, modify
 * and transaction contracts with the table name and schema. Extras cover reading or updating
 * without blob columns and loading blobs afterwards. They also cover raw where strings, DataTable
 * results, and paging or projecting into another type TSubEntity, which needs a parameterless
 * constructor.
 */
using System.Collections.Generic;
using System.Data;

namespace DataRabbit.DBAccessing.ORM
{
    public interface IOrmAccesser<TEntity> : ITransactionAccesser, IEntityAccesser<TEntity>, IEntityQuerist<TEntity>, IEntityModifier<TEntity>
    {
        string TableName { get; }
        DataSchema DataSchema { get; }

        void UpdateWithoutBlob(TEntity entity);
        TEntity GetOneWithoutBlob(object id);
        TEntity GetOneWithoutBlob(params Filter[] conditions);
        TEntity GetOneWithoutBlob(IFilterTree tree);
        void Delete(TEntity entity);
        List<TEntity> GetMuchWithoutBlob(IFilterTree tree);
        void LoadBlob(TEntity entity);
        DataTablePageResult GetDataTablePage(PageQuery query, params string[] columns);

        /// <summary>
        /// whereStr is raw SQL text, not a filter tree.
        /// </summary>
        List<TEntity> GetMuch(string whereStr);
        DataTable GetDataTable(IFilterTree tree, int? topN, IList<Orderby> orderbyList, params string[] columns);

        /// <summary>
        /// 执行分页查询<see cref="TSubEntity"/>类型的实体对象, 
        /// <see cref="columns"/>用于指定要查询的字段，会转换成<see cref="PageQuery.StringEntityExpress"/>属性。
        /// </summary>
        /// <typeparam name="TSubEntity"></typeparam>
        /// <param name="query"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        PageQueryResult<TSubEntity> GetPage<TSubEntity>(PageQuery query, params string[] columns) where TSubEntity : new();
        PageQueryResult<TEntity> GetPageWithoutBlob(PageQuery query);
        /// <summary>
        /// entityCount is returned through out alongside the page.
        /// </summary>
        TEntity[] GetPageWithoutBlob(IFilterTree tree, int pageSize, int pageIndex, string columnOrderby, bool ascend, out int entityCount);
        List<TSubEntity> GetMuch<TSubEntity>(IFilterTree tree, int? topN, IList<Orderby> orderbyList, params string[] columns) where TSubEntity : new();
    }
}
