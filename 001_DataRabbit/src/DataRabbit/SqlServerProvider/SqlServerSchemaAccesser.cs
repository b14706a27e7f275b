/*
 * Reads a SQL Server table's columns, primary key, foreign keys and server version from the
 * catalogue views and builds a DataSchema from them. When caching is on, the result is kept in a
 * shared DataBaseSchema. The class also lists tables, views and triggers, and creates and drops
 * tables. All SQL goes through one DelegatingTransactionAccesser built on the given command
 * factory and transaction, and the factory quotes all names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using DataRabbit.DBAccessing.Relation;
using DataRabbit.TransactionAccess;

namespace DataRabbit.SqlServerProvider
{
    /// <summary>
    /// Reads and writes SQL Server table layouts through its catalogue views. With the cache
    /// enabled, a table found in the given database schema is served from it.
    /// </summary>
    internal class SqlServerSchemaAccesser : EntitySchemaGetter, IDataSchemaAccesser
    {
        private DbCommandFactory factory;
        private IRelationAccesser relationAccesser;
        private IDbTransaction transaction;
        private bool cacheEnabled;
        private DataBaseSchema cachedSchema;

        public SqlServerSchemaAccesser(DbCommandFactory factory, IDbTransaction transaction, bool cacheEnabled, DataBaseSchema cachedSchema)
        {
            this.factory = factory;
            this.transaction = transaction;
            this.relationAccesser = new DelegatingTransactionAccesser(factory, transaction);
            this.cacheEnabled = cacheEnabled;
            // A null cache is replaced with an empty one, so the lookups below need no null check.
            this.cachedSchema = cachedSchema ?? new DataBaseSchema();
        }

        public bool InTransaction
        {
            get { return this.transaction != null; }
        }

        public IsolationLevel IsolationLevel
        {
            get { return this.transaction == null ? IsolationLevel.Unspecified : this.transaction.IsolationLevel; }
        }

        public DataSchema GetDataSchema(string tableOrView)
        {
            // Only a table already in the cache skips the query. A name that was not found is
            // never cached, so each such call queries again.
            if (this.cacheEnabled && this.cachedSchema.Contains(tableOrView))
            {
                return this.cachedSchema.GetDataSchema(tableOrView);
            }

            // One batch returns four result sets in this order: columns by position, primary-key
            // columns, foreign-key columns with their referenced table and column, and the
            // server's major version. The table indexes below depend on that order.
            DataSet ds = this.Query(@"
select COLUMN_NAME, DATA_TYPE, isnull(CHARACTER_MAXIMUM_LENGTH, 0), IS_NULLABLE, COLUMNPROPERTY(OBJECT_ID(TABLE_NAME), COLUMN_NAME, 'IsIdentity') from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @table order by ORDINAL_POSITION
select COLUMN_NAME from INFORMATION_SCHEMA.KEY_COLUMN_USAGE where OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_NAME), 'IsPrimaryKey') = 1 and TABLE_NAME = @table
select COL_NAME(fc.parent_object_id, fc.parent_column_id), OBJECT_NAME(fc.referenced_object_id), COL_NAME(fc.referenced_object_id, fc.referenced_column_id) from sys.foreign_key_columns fc where fc.parent_object_id = OBJECT_ID(@table)
select cast(parsename(cast(SERVERPROPERTY('ProductVersion') as varchar(20)), 4) as int)", tableOrView);
            // No column rows means the table or view does not exist, so null is returned.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            List<string> keys = new List<string>();
            foreach (DataRow row in ds.Tables[1].Rows)
            {
                keys.Add(row[0].ToString());
            }

            DataSchema schema = new DataSchema();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                string dataType = row[1].ToString();
                // A column is a key only if its name exactly matches a name in the primary-key
                // list. IS_NULLABLE holds "YES" or "NO".
                ColumnSchema column = new ColumnSchema(row[0].ToString(), GetClrType(dataType), Convert.ToInt32(row[2]), keys.Contains(row[0].ToString()), row[3].ToString() == "YES");
                column.SqlDbType = dataType;
                // COLUMNPROPERTY returns null when it cannot resolve the column, and that counts
                // as not identity.
                column.AutoIncreased = row[4] != DBNull.Value && Convert.ToInt32(row[4]) == 1;
                column.IsTimestamp = dataType == "timestamp" || dataType == "rowversion";
                schema.AddColumnSchema(column);
            }

            foreach (DataRow row in ds.Tables[2].Rows)
            {
                ForeignKey fKey = new ForeignKey();
                fKey.Name = row[0].ToString();
                fKey.ParentTable = row[1].ToString();
                fKey.ParentPKey = row[2].ToString();
                schema.AddForeignKey(fKey);
            }

            // Parsename's fourth part of a four-part version string is the major number. For
            // example, "15.0.2000.5" gives 15, which is at least 9 and so marks SQL Server 2005 or
            // later.
            schema.IsSqlServer2005OrHigh = ds.Tables[3].Rows[0][0] != DBNull.Value && Convert.ToInt32(ds.Tables[3].Rows[0][0]) >= 9;
            if (this.cacheEnabled)
            {
                this.cachedSchema.Add(tableOrView, schema);
            }
            return schema;
        }

        /// <summary>
        /// Tables come first, then views when asked for. Each is read through GetDataSchema, so
        /// with caching on these reads also fill the cache.
        /// </summary>
        public DataBaseSchema GetCompleteDataBaseSchema(bool containsView)
        {
            DataBaseSchema dbSchema = new DataBaseSchema();
            List<string> names = this.GetTables();
            if (containsView)
            {
                names.AddRange(this.GetViews());
            }
            foreach (string name in names)
            {
                dbSchema.Add(name, this.GetDataSchema(name));
            }
            return dbSchema;
        }

        /// <summary>
        /// Every clause ends with ", ", so the schema must have at least one column. The last
        /// separator is cut before the closing bracket.
        /// </summary>
        public void CreateTable(string table, DataSchema schema, bool createFKeys)
        {
            StringBuilder sql = new StringBuilder(string.Format("create table {0} (", this.factory.FormatFiledSafely(table)));
            foreach (ColumnSchema column in schema.ColumnSchemaList)
            {
                string typeName = column.SqlDbType ?? this.factory.GetDbTypeName(column.ColumnType);
                // A column's own SqlDbType, as read by GetDataSchema, wins over the one derived
                // from its CLR type. For example, an identity int column named Id gives "[Id] int
                // identity(1,1) not null, ".
                sql.AppendFormat("{0} {1}{2}{3}, ", this.factory.FormatFiledSafely(column.ColumnName), typeName, column.AutoIncreased ? " identity(1,1)" : "", column.AllowNull ? " null" : " not null");
            }
            List<string> keys = new List<string>();
            foreach (string key in schema.PKeyList)
            {
                keys.Add(this.factory.FormatFiledSafely(key));
            }
            if (keys.Count > 0)
            {
                sql.AppendFormat("primary key ({0}), ", string.Join(",", keys));
            }
            if (createFKeys)
            {
                foreach (ForeignKey fKey in schema.ForeignKeyList)
                {
                    sql.AppendFormat("foreign key ({0}) references {1}({2}), ", this.factory.FormatFiledSafely(fKey.Name), this.factory.FormatFiledSafely(fKey.ParentTable), this.factory.FormatFiledSafely(fKey.ParentPKey));
                }
            }
            // Removes the trailing ", " left by the last clause. For example, "... not null,
            // primary key ([Id]), " ends as "... primary key ([Id]))".
            sql.Length -= 2;
            sql.Append(")");
            this.relationAccesser.DoCommand(sql.ToString());
        }

        public void DropTable(string table)
        {
            this.relationAccesser.DoCommand(string.Format("drop table {0}", this.factory.FormatFiledSafely(table)));
        }

        public bool IsTableExist(string table)
        {
            // Only base tables count, so a view of that name gives false.
            return this.Query("select TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE' and TABLE_NAME = @table", table).Tables[0].Rows.Count > 0;
        }

        public List<string> GetTables()
        {
            return this.GetNames("select TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'", null);
        }

        public List<string> GetViews()
        {
            return this.GetNames("select TABLE_NAME from INFORMATION_SCHEMA.VIEWS", null);
        }

        public List<string> GetTriggers(string table)
        {
            return this.GetNames("select name from sys.triggers where parent_id = OBJECT_ID(@table)", table);
        }

        private List<string> GetNames(string sql, string table)
        {
            List<string> names = new List<string>();
            foreach (DataRow row in this.Query(sql, table).Tables[0].Rows)
            {
                names.Add(row[0].ToString());
            }
            return names;
        }

        private DataSet Query(string sql, string table)
        {
            IDictionary<string, object> paras = new Dictionary<string, object>();
            if (table != null)
            {
                paras.Add("table", table);
            }
            // The "@" passed here matches the @table marker written in the SQL texts above.
            return this.relationAccesser.ExcuteRegularQuery(sql, "@", paras);
        }

        /// <summary>
        /// The CLR type of a SQL Server data type name.
        /// </summary>
        internal static Type GetClrType(string dataType)
        {
            // Unlisted names, such as the char, text and xml kinds, map to string. Timestamp and
            // rowversion map to byte[] because SQL Server returns eight bytes for them.
            switch (dataType)
            {
                case "bit": return typeof(bool);
                case "tinyint": return typeof(byte);
                case "smallint": return typeof(short);
                case "int": return typeof(int);
                case "bigint": return typeof(long);
                case "real": return typeof(float);
                case "float": return typeof(double);
                case "decimal":
                case "numeric":
                case "money":
                case "smallmoney": return typeof(decimal);
                case "date":
                case "datetime":
                case "datetime2":
                case "smalldatetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "binary":
                case "varbinary":
                case "image":
                case "timestamp":
                case "rowversion": return typeof(byte[]);
                default: return typeof(string);
            }
        }
    }
}
