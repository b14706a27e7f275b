/*
 * Builds provider-specific IDbCommand objects for each ORM operation: truncate, delete, select,
 * paging, aggregates, grouping, distinct, insert and update. Batch insert is the exception and
 * yields plain SQL text instead. Conditions arrive as an IFilterTree and column metadata as a
 * DataSchema. The table name is passed separately from the schema.
 */
using System.Collections.Generic;
using System.Data;

namespace DataRabbit.DBAccessing.ORM
{
    public interface ICommandCreator
    {
        IDbCommand CreateTruncateCommand(string tableName);
        IDbCommand CreateDeleteCommand(IFilterTree tree, DataSchema schema, string tableName);
        IDbCommand CreateDeleteCommand<TEntity>(TEntity entity, DataSchema schema, string tableName);
        /// <summary>
        /// columns selects which columns are returned. topN is nullable, so the row cap is
        /// optional, and orderbyList may carry several sort keys.
        /// </summary>
        IDbCommand CreateQueryCommand(IFilterTree tree, DataSchema schema, string tableName, IsolationLevel isoLevel, int? topN, IList<Orderby> orderbyList, params string[] columns);             

        /// <summary>
        /// 生成分页查询命令。
        /// </summary>
        /// <param name="query"></param>
        /// <param name="tableName"></param>
        /// <param name="isoLevel"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        IDbCommand CreateQueryPageCommand(PageQuery query, DataSchema schema, string tableName, IsolationLevel isoLevel, params string[] columns);

        /// <summary>
        /// 生成聚合查询命令。
        /// </summary>
        /// <param name="queryItems"></param>
        /// <param name="schema"></param>
        /// <param name="tableName"></param>
        /// <param name="conditions"></param>
        /// <param name="isoLevel"></param>
        /// <returns></returns>
        IDbCommand CreateAggregateQueryCommand(IFilterTree tree, DataSchema schema, string tableName, IDictionary<string, AggregateQuery> aggregateQueryDic, IsolationLevel isoLevel);

        /// <summary>
        /// Like the plain aggregate command, but with a Groupby applied to the same filter tree and
        /// aggregate dictionary.
        /// </summary>
        IDbCommand CreateAggregateQueryOfGroupCommand(IFilterTree tree, DataSchema schema, string tableName, IsolationLevel isoLevel, Groupby groupby, IDictionary<string, AggregateQuery> aggregateQueryItems);

        IDbCommand CreateQueryDistinctCommand(IFilterTree tree, DataSchema schema, string tableName, string columnName, IsolationLevel isoLevel);

        /// <summary>
        /// EzOrmMapper.WhenInsertNull对一个entity的插入没有影响。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        IDbCommand CreateInsertCommand<TEntity>(string table, DataSchema schema, TEntity entity);

        /// <summary>
        /// 一个缺点：MySql的不支持批处理(数据太近时可能会出错，默认是1M之内)；那么需要自己设置好批处理的数据大小。
        /// 因此，大批量的数据插入建议使用MySQL中的批量插入方式而不是使用这种方式。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="entity"></param>
        /// <returns></returns>
        string CreateBatchInsertCommandText<TEntity>(string table, DataSchema schema, IList<TEntity> entityList);


        /// <summary>
        /// Three update forms: the whole entity, optionally skipping blob columns; only the columns
        /// in dirtyColumnList; or explicit column assignments applied to rows matching a filter
        /// tree.
        /// </summary>
        IDbCommand CreateUpdateCommand<TEntity>(string table, DataSchema schema, TEntity entity, bool withoutBlob);
        IDbCommand CreateUpdateCommand<TEntity>(string table, DataSchema schema, IList<string> dirtyColumnList, TEntity entity);
        IDbCommand CreateUpdateCommand(string table, DataSchema schema, ICollection<ColumnUpdating> updatings, IFilterTree tree);

        /// <summary>
        /// Derives primary-key filters from an entity using the schema. It returns a list, which
        /// allows more than one key column.
        /// </summary>
        IList<Filter> GetPkeyFiltersByEntity<TEntity>(TEntity entity, DataSchema schema);

        /// <summary>
        /// The same signature appears on DbCommandFactory. It yields the provider's SQL clause for
        /// reading an auto-increment column.
        /// </summary>
        string CreatSelectAutoIncreasedColumnClause(string autoIncreasedColumn);
    }
}
