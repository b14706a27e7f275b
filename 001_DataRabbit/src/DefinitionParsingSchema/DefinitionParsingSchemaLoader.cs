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

        ObjectManager<Type, DataSchema> dataSchemaManager;
        IRelationAccesser relationAccesser ;
        public DataSchema GetDataSchema(string entityName)
        {
            return null;
        }
        /// <summary>
        /// 获取类型映射的数据架构.entityName实体名。本适配器，若类Person在数据表TB_Person中,
        /// 则可以用person类对象进行DoAdd、Insert等操作
        /// </summary>
        public override DataSchema GetDataSchema<TEntityType>(string entityName)
        {
            // Cached per type only; a different entityName on a later call for the same type does
            // not requery.
            if (dataSchemaManager.Contains(typeof(TEntityType)))
            {
                return dataSchemaManager.Get(typeof(TEntityType));
            }

            // Single quotes are doubled before the name goes into the string literals; a null
            // entityName falls back to the class's simple name.
            string cmdText = string.Format(@"
select  column_name  from  INFORMATION_SCHEMA.COLUMNS WHERE Table_Name = '{0}'
SELECT  column_name  FROM  INFORMATION_SCHEMA.KEY_COLUMN_USAGE  WHERE  OBJECTPROPERTY(OBJECT_ID(constraint_name), 'IsPrimaryKey') = 1  AND  table_name='{0}'
SELECT COLUMNPROPERTY(OBJECT_ID('{0}'),name,'IsIdentity') FROM SYSCOLUMNS WHERE OBJECT_ID('{0}') = ID AND COLUMNPROPERTY(OBJECT_ID('{0}'),name,'IsIdentity') = 1
",(entityName == null ? ESBasic.Helpers.TypeHelper.GetClassSimpleName( typeof(TEntityType) ): entityName).Replace("'", "''") );

            DataSet ds = this.relationAccesser.DoQuery( cmdText);
            // Only the first row of the first result table is read, and its fifth field is taken
            // as the table definition text; an empty result throws.
            string tableDefinition = ds.Tables[0].Rows[0][4].ToString();
            int columnsStart = tableDefinition.IndexOf('(');
            // Everything after the first opening parenthesis is read as the column list, and the
            // first name ends at the first space.
            string columnsPart = tableDefinition.Substring(columnsStart + 1);
            int firstNameEnd = columnsPart.IndexOf(' ');
            string autoPropertyName = columnsPart.Substring(0, firstNameEnd);
            // When the name starts with the resource marker, the first and last characters are
            // stripped, which keeps only the inner name.
            if (autoPropertyName.StartsWith(ResourceDecoder.LoadResourceString(4744)))
            {
                autoPropertyName = autoPropertyName.Substring(1, autoPropertyName.Length - 2);
            }

            // The auto-increment flag is true if the marker text appears anywhere in the
            // definition, not only on the key column.
            bool hasSet = tableDefinition.Contains(ResourceDecoder.LoadResourceString(4750));


            // No field list is passed here, unlike the column list loaders.
            DataSchema dataSchema = base.GetDataSchema<TEntityType>(autoPropertyName, hasSet, null);
            dataSchemaManager.Add(typeof(TEntityType), dataSchema);
            return dataSchema;
        }

        #region ITransactionAccesser 成员

        public bool InTransaction
        {
            // Fixed values: never in a transaction, level ReadUncommitted.
            get { return false; }
        }

        public IsolationLevel IsolationLevel
        {
            get { return IsolationLevel.ReadUncommitted; }
        }

        #endregion



        #region IDataSchemaAccesser 成员


        public DataBaseSchema GetCompleteDataBaseSchema(bool getTriggers)
        {
            // Every schema operation other than GetDataSchema throws.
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
