/*
 * Builds the mapping schema of an entity type by reading a MySQL table's column list with "show
 * columns", recording the primary-key column and whether it auto-increments. The constructor wraps
 * the given command factory and transaction in a DelegatingTransactionAccesser and creates an
 * empty cache. GetDataSchema<TEntityType> then checks that cache, queries the columns, and builds
 * the schema through the base class or DataSchemaHelper. The transaction properties return fixed
 * values, the string-keyed overload returns null, and every schema-management member throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ESBasic.ObjectManagement.Managers;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using DataRabbit.DBAccessing.Relation;


namespace ColumnListSchemaAlt
{
    /// <summary>
    /// 客户端模式访问数据库,解析数据库架构
    /// </summary>
    internal class ColumnListSchemaLoaderAlt :  EntitySchemaGetter , IDataSchemaAccesser
    {
        /// <summary>
        /// Filled by GetDataSchema&lt;TEntityType&gt;, keyed by entity type, and starts empty in
        /// the constructor.
        /// </summary>
        ObjectManager<Type, DataSchema> dataSchemaManager;
        IRelationAccesser relationAccesser ;

        /// <summary>
        /// The cache lives per loader instance, and every schema query runs on the factory and
        /// transaction given here.
        /// </summary>
        public ColumnListSchemaLoaderAlt(DbCommandFactory factory, IDbTransaction trans)
        {
            this.dataSchemaManager = new ObjectManager<Type, DataSchema>();
            this.relationAccesser = new DataRabbit.TransactionAccess.DelegatingTransactionAccesser(factory, trans);
        }
        /// <summary>
        /// Returns null whatever name is given; callers use the generic overload.
        /// </summary>
        public DataSchema GetDataSchema(string entityname)
        {
            return null;
        }
        /// <summary>
        /// 获取类型映射的数据架构.entityName实体名。本适配器，若类Person在数据表TB_Person中,
        /// 则可以用person类对象进行DoAdd、Insert等操作
        /// </summary>
        public override DataSchema GetDataSchema<TEntityType>(string entityName)
        {
            // The caches here and in the base class are keyed by type alone, so they hold only the
            // schema of the type's default table; another entityName is read and built afresh.
            string defaultName = ESBasic.Helpers.TypeHelper.GetClassSimpleName(typeof(TEntityType));
            // Example: class Person with entityName null or "Person" uses the cache; "TB_Person"
            // skips it and reads that table on every call.
            bool useCache = entityName == null || entityName == defaultName;
            if (useCache && dataSchemaManager.Contains(typeof(TEntityType)))
            {
                return dataSchemaManager.Get(typeof(TEntityType));
            }

            string tableName = entityName == null ? ESBasic.Helpers.TypeHelper.GetClassSimpleName(typeof(TEntityType)) : entityName;
            // The name is inserted into the SQL text as given; each result row describes one
            // column as Field, Type, Null, Key, Default, Extra.
            DataSet allColumns = this.relationAccesser.DoQuery(string.Format("show columns from {0}", tableName));
            List<string> tableFields = new List<string>();
            string autoPropertyName = null;
            bool hasSet = false;

            // With no rows, an empty field list, a null key name and hasSet false still go on to
            // build the schema.
            foreach (DataRow dr in allColumns.Tables[0].Rows)
            {
                tableFields.Add(dr[0].ToString());
                // If several columns are marked "PRI", later rows overwrite earlier ones, so the
                // last key column is used.
                if (dr[3].ToString() == "PRI")   //如果是主键
                {
                    autoPropertyName = dr[0].ToString();
                    // Field 5 is Extra; only the exact text "auto_increment" sets hasSet.
                    hasSet = dr[5].ToString() == "auto_increment";
                }
            }


            // The default-table path passes through the base class, which has its own type-keyed
            // cache; other names are built directly by DistillSchema.
            DataSchema ds = useCache ? base.GetDataSchema<TEntityType>(autoPropertyName, hasSet, tableFields) : DataSchemaHelper.DistillSchema(typeof(TEntityType), autoPropertyName, hasSet, tableFields);
            // Only the default table's schema is stored, so that query runs once per type.
            if (useCache)
            {
                dataSchemaManager.Add(typeof(TEntityType), ds);
            }
            return ds;
        }

        #region ITransactionAccesser 成员

        /// <summary>
        /// Fixed at false, as IsolationLevel below is fixed at ReadUncommitted.
        /// </summary>
        public bool InTransaction
        {
            get { return false; }
        }

        public IsolationLevel IsolationLevel
        {
            get { return IsolationLevel.ReadUncommitted; }
        }

        #endregion



        #region IDataSchemaAccesser 成员


        /// <summary>
        /// Schema management is not offered here; this and the members below throw
        /// NotSupportedException.
        /// </summary>
        public DataBaseSchema GetCompleteDataBaseSchema(bool getTriggers)
        {
            throw new NotSupportedException();
        }

        public void CreateTable(string tableName, DataSchema dataSchema, bool ifAlterExistedTable)
        {
            throw new NotSupportedException();
        }

        public void DropTable(string tableName)
        {
            throw new NotSupportedException();
        }

        public bool IsTableExist(string tableName)
        {
            throw new NotSupportedException();
        }

        public List<string> GetTables()
        {
            throw new NotSupportedException();
        }

        public List<string> GetViews()
        {
            throw new NotSupportedException();
        }

        public List<string> GetTriggers(string targetTable)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
