using System.Collections.Generic;


namespace DataRabbit.DBAccessing.Mapping
{
    /// <summary>
    /// Builds a DataSchema either from attributes on the entity class or from a key and column list
    /// supplied by the caller.
    /// </summary>
    public interface IDataSchemaGetter
    {
        /// <summary>
        /// 由实体类型获取表元数据；使用了Attribute元数据定义规则。 表名默认采用类名。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="sourceTable"></param>
        /// <returns></returns>
        DataSchema GetDataSchema<TEntity>(string sourceTable);

        /// <summary>
        /// 用户自己控制主键和表名的映射对应规则。
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="pkeyName"></param>
        /// <param name="columnList"></param>
        /// <returns></returns>
        DataSchema GetDataSchema<TEntity>(string pkeyName, bool pkeyAutoIncrease, List<string> columnList);
    }
}
