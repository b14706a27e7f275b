/*
 * Builds the mapping schema of an entity type by reading a MySQL table's column list with "show
 * columns" and noting which column is the primary key and whether it auto-increments.
 * GetDataSchema<ObjectType> does all the work: it checks its type-keyed cache, queries through
 * relationAccesser, collects column names, then passes the results to the base class or to
 * DataSchemaHelper. The transaction properties return fixed values, the string-keyed GetDataSchema
 * returns null, and every member of the IDataSchemaAccesser region throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ESBasic.ObjectManagement.Managers;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using DataRabbit.DBAccessing.Relation;


namespace ColumnListSchema
{
    /// <summary>
    /// 客户端模式访问数据库,解析数据库架构
    /// </summary>
    internal class ColumnListSchemaLoader : EntitySchemaGetter , IDataSchemaAccesser
    {
        /// <summary>
        /// Schemas keyed by entity type, holding only those built for the type's default table
        /// name.
        /// </summary>
        ObjectManager<Type, DataSchema> dataSchemaManager;
        /// <summary>
        /// Runs the column-list query that GetDataSchema&lt;ObjectType&gt; parses.
        /// </summary>
        IRelationAccesser relationAccesser ;
        public DataSchema GetDataSchema(string typeName)
        {
            // Returns null for any name; schema lookups go through the generic overload.
            return null;
        }


        public override DataSchema GetDataSchema<ObjectType>(string entityName)
        {
            // The caches here and in the base class are keyed by entity type only, so they hold just
            // the schema of the type's default table; a different entityName is always read afresh.
            string defaultName = ESBasic.Helpers.TypeHelper.GetClassSimpleName(typeof(ObjectType));
            // Example: for class Person, a null entityName or "Person" gives true; "TB_Person"
            // gives false, so that table is queried on every call.
            bool useCache = entityName == null || entityName == defaultName;
            if (useCache && dataSchemaManager.Contains(typeof(ObjectType)))
            {
                return dataSchemaManager.Get(typeof(ObjectType));
            }

            string tableName = entityName == null ? ESBasic.Helpers.TypeHelper.GetClassSimpleName(typeof(ObjectType)) : entityName;
            // The name goes into the SQL text as given; MySQL answers with one row per column,
            // whose fields are Field, Type, Null, Key, Default and Extra.
            DataSet allColumns = this.relationAccesser.DoQuery(string.Format("show columns from {0}", tableName));
            List<string> tableFields = new List<string>();
            string autoPropertyName = null;
            bool hasSet = false;

            // With no rows, tableFields stays empty, autoPropertyName null and hasSet false, and
            // these still go on to build the schema.
            foreach (DataRow dr in allColumns.Tables[0].Rows)
            {
                tableFields.Add(dr[0].ToString());
                // Field 3 is Key; when several columns carry "PRI", each overwrites the one
                // before, so the last one wins.
                if (dr[3].ToString() == "PRI")   //如果是主键
                {
                    autoPropertyName = dr[0].ToString();
                    // hasSet is true only when that column's Extra field is exactly
                    // "auto_increment".
                    hasSet = dr[5].ToString() == "auto_increment";
                }
            }


            // The default-table path goes through the base class, which keeps its own type-keyed
            // cache; other names are built straight from the type with DistillSchema.
            DataSchema ds = useCache ? base.GetDataSchema<ObjectType>(autoPropertyName, hasSet, tableFields) : DataSchemaHelper.DistillSchema(typeof(ObjectType), autoPropertyName, hasSet, tableFields);
            // Add runs only after a cache miss, so each type's default table is queried once per loader.
            if (useCache)
            {
                dataSchemaManager.Add(typeof(ObjectType), ds);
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
