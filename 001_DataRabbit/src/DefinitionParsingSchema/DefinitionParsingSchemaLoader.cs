/*
 * Builds an entity type's mapping schema from a SQLite table's stored CREATE TABLE text in
 * sqlite_master. GetDataSchema<TEntityType> checks its type-keyed cache, queries sqlite_master by
 * table name through relationAccesser, takes the first column name in the definition as the key
 * column and searches the text for a marker that sets hasSet. It then builds the schema through
 * the base class or DataSchemaHelper, passing no column list. The transaction properties are
 * fixed, the string-keyed overload returns null, and every schema-management member throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ESBasic.ObjectManagement.Managers;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using DataRabbit.DBAccessing.Relation;


namespace DefinitionParsingSchema
{
    /// <summary>
    /// 客户端模式访问数据库,解析数据库架构
    /// </summary>
    internal class DefinitionParsingSchemaLoader : EntitySchemaGetter , IDataSchemaAccesser
    {

        /// <summary>
        /// Type-keyed cache holding only schemas built for the type's default table name.
        /// </summary>
        ObjectManager<Type, DataSchema> dataSchemaManager;
        IRelationAccesser relationAccesser ;

        /// <summary>
        /// Creates an empty cache and routes every query through the given factory and transaction,
        /// so the cache lasts as long as this loader.
        /// </summary>
        public DefinitionParsingSchemaLoader(DbCommandFactory factory, IDbTransaction trans)
        {
            this.dataSchemaManager = new ObjectManager<Type, DataSchema>();
            this.relationAccesser = new DataRabbit.TransactionAccess.DelegatingTransactionAccesser(factory, trans);
        }
        public DataSchema GetDataSchema(string entityName)
        {
            // Returns null whatever name is given; callers use the generic overload.
            return null;
        }
        /// <summary>
        /// 获取类型映射的数据架构.entityName实体名。本适配器，若类Person在数据表TB_Person中,
        /// 则可以用person类对象进行DoAdd、Insert等操作
        /// </summary>
        public override DataSchema GetDataSchema<TEntityType>(string entityName)
        {
            // The caches here and in the base class are keyed by type only, so they hold just the
            // schema of the type's default table; a different entityName is always read afresh.
            bool useCache = entityName == null || entityName == ESBasic.Helpers.TypeHelper.GetClassSimpleName(typeof(TEntityType));
            if (useCache && dataSchemaManager.Contains(typeof(TEntityType)))
            {
                return dataSchemaManager.Get(typeof(TEntityType));
            }

            // A null entityName falls back to the class's simple name.
            IDictionary<string, object> paras = new Dictionary<string, object>();
            // The table name is bound as the @name parameter, with "@" given as the parameter
            // prefix.
            paras.Add("name", entityName == null ? ESBasic.Helpers.TypeHelper.GetClassSimpleName(typeof(TEntityType)) : entityName);
            DataSet ds = this.relationAccesser.ExcuteRegularQuery("select * from sqlite_master where type = 'table' and name = @name", "@", paras);
            // Only the first row is read, and its fifth field (sql) is taken as the table
            // definition text; an unknown table throws.
            string tableDefinition = ds.Tables[0].Rows[0][4].ToString();
            // Example: "CREATE TABLE Person (Id INTEGER PRIMARY KEY, Name TEXT)" gives columnsPart
            // "Id INTEGER PRIMARY KEY, Name TEXT)" and then autoPropertyName "Id".
            int columnsStart = tableDefinition.IndexOf('(');
            string columnsPart = tableDefinition.Substring(columnsStart + 1);
            // The name ends at the first space; a space right after '(' yields an empty name, and
            // no space at all makes Substring throw.
            int firstNameEnd = columnsPart.IndexOf(' ');
            string autoPropertyName = columnsPart.Substring(0, firstNameEnd);
            // When the name starts with the loaded resource string, its first and last characters
            // are dropped, leaving the text between them.
            if (autoPropertyName.StartsWith(ResourceDecoder.LoadResourceString(4744)))
            {
                autoPropertyName = autoPropertyName.Substring(1, autoPropertyName.Length - 2);
            }

            // The whole definition is searched, so a match anywhere in it sets hasSet, not only
            // one inside the key column.
            bool hasSet = tableDefinition.Contains(ResourceDecoder.LoadResourceString(4750));


            // Names other than the type's default are built directly each time and never stored.
            if (!useCache)
            {
                return DataSchemaHelper.DistillSchema(typeof(TEntityType), autoPropertyName, hasSet, null);
            }

            // The field list is null on both paths; storing the result lets later default-name
            // calls return it from dataSchemaManager without a query.
            DataSchema dataSchema = base.GetDataSchema<TEntityType>(autoPropertyName, hasSet, null);
            dataSchemaManager.Add(typeof(TEntityType), dataSchema);
            return dataSchema;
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
