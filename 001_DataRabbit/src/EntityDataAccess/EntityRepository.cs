/*
 * Provides per-entity create, read, update and delete access to one database table, optionally
 * bound to an open transaction. Construction resolves the table name and a column schema, then
 * obtains an object-to-row mapping for that schema. Every operation asks the command creator for a
 * command built from the table name and schema, and runs it through a command executor bound to
 * the same transaction. Query results come back as DataTables and are turned into entities through
 * the mapping, or into arbitrary result types by setting properties by column name. The
 * "WithoutBlob" variants select only non-blob columns, and LoadBlob can fill those columns in
 * later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

using DataRabbit;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using DataRabbit.DBAccessing.ORM;
using DataRabbit.DBAccessing.Application;

using ESBasic.Collections;
using ESBasic.Emit.ForEntity;
using ESBasic.Helpers;

using EntityAccess;

namespace EntityDataAccess
{
    /// <summary>
    /// Generic over the entity type; the table name, schema, mapping and executor are all fixed
    /// once Initialize has run, so every later call targets the same table and transaction.
    /// </summary>
    internal class EntityRepository<TEntity> : EntityRepositoryBase<TEntity>, IOrmAccesser<TEntity>
    {
        /// <summary>
        /// Name of the target table: either the caller-supplied destination name or the simple
        /// class name of TEntity.
        /// </summary>
        private string tableName;

        private DataRabbit.DBAccessing.ORM.ICommandCreator commandCreator;

        /// <summary>
        /// Created in Initialize with the same transaction object, so commands run inside that
        /// transaction when one is supplied.
        /// </summary>
        private DataRabbit.DBAccessing.ICommandExcuter commandExecutor;

        /// <summary>
        /// May be null; InTransaction reports whether one was supplied.
        /// </summary>
        private IDbTransaction transaction;

        /// <summary>
        /// Passed to the query-building calls (aggregate, distinct, page and plain queries), not to
        /// insert, update or delete commands.
        /// </summary>
        private IsolationLevel isolationLevel;

        /// <summary>
        /// Built from the resolved schema; it turns rows into entities, writes identity values back
        /// and loads blob columns.
        /// </summary>
        private IORMapping<TEntity> mapping;

        /// <summary>
        /// Column schema used to build every command; its primary key list, auto-increment column
        /// and blob/non-blob column lists drive several checks below.
        /// </summary>
        private DataRabbit.DBAccessing.DataSchema dataSchema;

        public DataRabbit.DBAccessing.DataSchema DataSchema
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this.dataSchema; }
        }

        public string TableName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this.tableName; }
        }

        public bool InTransaction
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this.transaction != null; }
        }

        public IsolationLevel IsolationLevel
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this.isolationLevel; }
        }

        /// <summary>
        /// Does all of its work in the private Initialize overload, so the schema and mapping are
        /// ready before any other member is called.
        /// </summary>
        public EntityRepository(IDataSchemaAccesser dataSchemaAccesser, DbCommandFactory dbCommandFactory, IDbTransaction dbTransaction, IsolationLevel level, ICommandCreator creator, MappingSource mappingSource, string destTableName)
        {
            this.Initialize(dataSchemaAccesser, dbCommandFactory, dbTransaction, level, creator, mappingSource, destTableName);
        }

        /// <summary>
        /// Takes the schema accessor, connection factory, command creator and mapping source from
        /// the factory's context and passes a null table name, so the table name is always derived
        /// from TEntity in this path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Initialize(TransactionScopeFactory transactionScopeFactory, IDbTransaction dbTransaction, IsolationLevel level)
        {
            // Opens a new transaction scope with false only to obtain a schema accessor; the
            // transaction used for commands is the dbTransaction argument.
            IDataSchemaAccesser dataSchemaAccesser = transactionScopeFactory.NewTransactionScope(false).NewDataSchemaAccesser();
            this.Initialize(dataSchemaAccesser, transactionScopeFactory.GetContext().GetConnectionFactory(), dbTransaction, level, transactionScopeFactory.GetContext().GetCommandCreator(), transactionScopeFactory.GetContext().GetMappingSource(), null);
        }

        /// <summary>
        /// Stores the connection state first, because the executor built here needs both the
        /// command factory and the transaction. It then resolves the schema and finally the
        /// mapping, which depends on that schema.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Initialize(IDataSchemaAccesser dataSchemaAccesser, DbCommandFactory dbCommandFactory, IDbTransaction dbTransaction, IsolationLevel level, ICommandCreator creator, MappingSource mappingSource, string destTableName)
        {
            this.transaction = dbTransaction;
            this.isolationLevel = level;
            this.commandCreator = creator;
            // A null transaction is passed through unchanged, giving an executor that is not bound
            // to any transaction.
            this.commandExecutor = new SqlCommandExecution.CommandExecutor(dbCommandFactory, dbTransaction);

            // With no destination name, the class name of TEntity is used as the table name. For
            // example, an entity type Order maps to table Order.
            if (destTableName == null)
            {
                this.tableName = TypeHelper.GetClassSimpleName(typeof(TEntity));
                // SQL Server reads the schema by table name alone; other databases go through
                // IDataSchemaGetter, which also receives the entity type. The cast fails if the
                // accessor does not implement that interface.
                if (dbCommandFactory.DataBaseType == DataRabbit.DBAccessing.DataBaseType.SqlServer)
                {
                    this.dataSchema = dataSchemaAccesser.GetDataSchema(this.tableName);
                }
                else
                {
                    this.dataSchema = ((IDataSchemaGetter)dataSchemaAccesser).GetDataSchema<TEntity>(this.tableName);
                }

                // A missing schema means the table could not be resolved, so construction stops
                // here rather than leaving a repository without a schema.
                if (this.dataSchema == null)
                {
                    throw new Exception(string.Format(@"错误,实体属性[{0}]未设置属性<DBTableNameAttribute>,属性<SchemaPromptModeAttribute>的值为<Always>,数据库类型为<SqlServer>,无法自动获取表名", this.tableName, dbCommandFactory.GetName()));
                }
            }
            else
            {
                this.tableName = destTableName;
                // With an explicit table name on SQL Server, the table's schema is narrowed to the
                // columns that have a matching property on TEntity.
                if (dbCommandFactory.DataBaseType == DataRabbit.DBAccessing.DataBaseType.SqlServer)
                {
                    DataRabbit.DBAccessing.DataSchema dbSchema = dataSchemaAccesser.GetDataSchema(this.tableName);
                    // Fails early when the named table has no schema, using the same message as
                    // the unnamed path.
                    if (dbSchema == null)
                    {
                        throw new Exception(string.Format(@"错误,实体属性[{0}]未设置属性<DBTableNameAttribute>,属性<SchemaPromptModeAttribute>的值为<Always>,数据库类型为<SqlServer>,无法自动获取表名", this.tableName, dbCommandFactory.GetName()));
                    }

                    // A new schema object is filled column by column; the version flag is copied
                    // because command generation may depend on it.
                    DataRabbit.DBAccessing.DataSchema entitySchema = new DataRabbit.DBAccessing.DataSchema(true);
                    entitySchema.IsSqlServer2005OrHigh = dbSchema.IsSqlServer2005OrHigh;
                    PropertyInfo[] properties = typeof(TEntity).GetProperties();
                    // Matches columns to public property names. For example, with table columns
                    // Id, Name and Notes and entity properties Id and Name, only Id and Name end
                    // up in entitySchema.
                    for (int index = 0; index < properties.Length; index++)
                    {
                        PropertyInfo property = properties[index];
                        DataRabbit.DBAccessing.ColumnSchema columnSchema = dbSchema.GetColumnSchema(property.Name);
                        if (columnSchema != null)
                        {
                            entitySchema.AddColumnSchema(columnSchema);
                        }
                    }

                    // Foreign keys are copied as a whole list from the table schema and are not
                    // filtered by property.
                    entitySchema.ForeignKeyList = dbSchema.ForeignKeyList;
                    this.dataSchema = entitySchema;
                }
                else
                {
                    this.dataSchema = ((IDataSchemaGetter)dataSchemaAccesser).GetDataSchema<TEntity>(this.tableName);
                }
            }

            // The mapping must come last, because it is built from whichever schema was chosen
            // above.
            this.mapping = mappingSource.GetMapping<TEntity>(this.dataSchema);
        }

        /// <summary>
        /// Returns the generated identity through the out parameter and also writes it back into
        /// the entity; identity stays null when the table has no auto-increment column.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Insert(TEntity entity, out object identity)
        {
            identity = null;
            IDbCommand command = this.commandCreator.CreateInsertCommand<TEntity>(this.tableName, this.dataSchema, entity);
            if (this.dataSchema.AutoIncreasedColumn == null)
            {
                this.commandExecutor.ExcuteCommand(command);
            }
            else
            {
                // Appends the identity-select clause after a semicolon, so a single round trip
                // both inserts the row and returns the new key as a scalar.
                command.CommandText = command.CommandText + ";" + commandCreator.CreatSelectAutoIncreasedColumnClause(this.dataSchema.AutoIncreasedColumn);
                identity = commandExecutor.ExecuteScalar(command);
                // The scalar is read through its string form and parsed as long before being
                // written back. For example, a returned value of 42 sets the entity's
                // auto-increment property to 42L. A null scalar would fail at ToString.
                this.mapping.SetPropertyValue(entity, this.dataSchema.AutoIncreasedColumn, long.Parse(identity.ToString()));
            }
        }

        /// <summary>
        /// Builds one batch statement text for all entities and runs it as raw text; identity
        /// values are not read back in this path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Insert(IList<TEntity> entities)
        {
            // A null or empty list returns immediately, so no empty statement is sent.
            if (entities == null || entities.Count == 0)
            {
                return;
            }

            string commandText = this.commandCreator.CreateBatchInsertCommandText<TEntity>(this.tableName, this.dataSchema, entities);
            this.commandExecutor.DoCommand(commandText);
        }

        /// <summary>
        /// Updates by primary key, so a schema without primary key columns is rejected before any
        /// command is built.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Update(TEntity entity)
        {
            if (this.dataSchema.PKeyList.Count == 0)
            {
                throw new Exception(string.Format(@"实体类 {0} 没有定义主键,无法通过该实体对象更新自身", TypeHelper.GetClassSimpleName(typeof(TEntity))));
            }

            // Passing false here and true in UpdateWithoutBlob is the only difference between the
            // two methods.
            IDbCommand command = this.commandCreator.CreateUpdateCommand<TEntity>(this.tableName, this.dataSchema, entity, false);
            this.commandExecutor.ExcuteCommand(command);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateWithoutBlob(TEntity entity)
        {
            if (this.dataSchema.PKeyList.Count == 0)
            {
                throw new Exception(string.Format(@"实体类 {0} 没有定义主键,无法通过该实体对象更新自身", TypeHelper.GetClassSimpleName(typeof(TEntity))));
            }

            IDbCommand command = this.commandCreator.CreateUpdateCommand<TEntity>(this.tableName, this.dataSchema, entity, true);
            this.commandExecutor.ExcuteCommand(command);
        }

        /// <summary>
        /// Updates the listed columns on every row matched by the filter tree; no primary key is
        /// needed for this overload.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Update(ICollection<DataRabbit.ColumnUpdating> columnUpdatings, DataRabbit.IFilterTree filterTree)
        {
            IDbCommand command = this.commandCreator.CreateUpdateCommand(this.tableName, this.dataSchema, columnUpdatings, filterTree);
            this.commandExecutor.ExcuteCommand(command);
        }

        /// <summary>
        /// Deletes the row identified by the entity's primary key values, so a schema with no
        /// primary key is rejected first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(TEntity entity)
        {
            if (this.dataSchema.PKeyList.Count == 0)
            {
                throw new Exception(string.Format(@"实体类 {0} 没有定义主键,无法通过该实体对象更新自身", TypeHelper.GetClassSimpleName(typeof(TEntity))));
            }

            IDbCommand command = this.commandCreator.CreateDeleteCommand<TEntity>(entity, this.dataSchema, this.tableName);
            this.commandExecutor.ExcuteCommand(command);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Delete(DataRabbit.IFilterTree filterTree)
        {
            IDbCommand command = this.commandCreator.CreateDeleteCommand(filterTree, this.dataSchema, this.tableName);
            this.commandExecutor.ExcuteCommand(command);
        }

        /// <summary>
        /// Requires a single-column primary key because the key value is matched only against the
        /// first primary key column. It then hands over to the base class delete that takes a
        /// filter array.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Delete(object primaryKey)
        {
            if (!this.dataSchema.HasUniquePKey)
            {
                throw new Exception(string.Format(@"实体类 {0} 没有定义唯一主键,无法使用GetByPkey方法", TypeHelper.GetClassSimpleName(typeof(TEntity))));
            }

            base.Delete(new Filter[] { new Filter(this.dataSchema.PKeyList[0], primaryKey) });
        }

        /// <summary>
        /// Clears the whole table through a truncate command built by the command creator; no
        /// filter applies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ClearByTruncate()
        {
            IDbCommand command = this.commandCreator.CreateTruncateCommand(this.tableName);
            this.commandExecutor.ExcuteCommand(command);
        }

        /// <summary>
        /// Always adds a Count query so that an empty match can be told apart. The method returns
        /// null when the count is zero, and otherwise returns one value per requested key.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Dictionary<string, object> GetAggregateValue(IDictionary<string, AggregateQuery> aggregateQueries, IFilterTree filterTree)
        {
            bool hasCount = false;
            string countKey = "count";
            // Reuses the caller's own Count query if there is one, remembering its key so that the
            // zero check reads the right column.
            foreach (string key in aggregateQueries.Keys)
            {
                if (aggregateQueries[key].QueryType == AggregateQueryType.Count)
                {
                    countKey = key;
                    hasCount = true;
                    break;
                }
            }

            // Copies the dictionary before adding the extra count, so the caller's dictionary is
            // not changed. For example, the request {maxAge: Max} is sent as {maxAge: Max, count:
            // Count}.
            if (!hasCount)
            {
                aggregateQueries = new Dictionary<string, AggregateQuery>(aggregateQueries);
                aggregateQueries.Add(countKey, new AggregateQuery(AggregateQueryType.Count, null));
            }

            IDbCommand command = this.commandCreator.CreateAggregateQueryCommand(filterTree, this.dataSchema, this.tableName, aggregateQueries, this.isolationLevel);
            DataSet dataSet = this.commandExecutor.ExcuteQuery(command);
            // An aggregate query without grouping yields exactly one row, so only row 0 is read.
            DataRow row = dataSet.Tables[0].Rows[0];
            // When no rows match, the result is null rather than a dictionary of empty aggregates.
            if (int.Parse(row[countKey].ToString()) == 0)
            {
                return null;
            }

            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string key in aggregateQueries.Keys)
            {
                result.Add(key, row[key]);
            }

            // Removes the count that was added internally, so the caller gets back only the keys
            // it asked for.
            if (!hasCount)
            {
                result.Remove(countKey);
            }

            return result;
        }

        /// <summary>
        /// Returns one inner dictionary per group value, keyed by the aggregate names. A null
        /// aggregateQueries gives groups with empty inner dictionaries.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Dictionary<TGroupKey, Dictionary<string, object>> GetAggregateValueOfGroup<TGroupKey>(Groupby groupby, IDictionary<string, AggregateQuery> aggregateQueries, IFilterTree filterTree)
        {
            IDbCommand command = this.commandCreator.CreateAggregateQueryOfGroupCommand(filterTree, dataSchema, this.tableName, this.isolationLevel, groupby, aggregateQueries);
            DataTable table = this.commandExecutor.ExcuteQuery(command).Tables[0];
            Dictionary<TGroupKey, Dictionary<string, object>> result = new Dictionary<TGroupKey, Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                // This is a direct unboxing cast, so TGroupKey must match the column's runtime
                // type exactly. For example, an int column cannot be read with TGroupKey set to
                // long.
                TGroupKey groupKey = (TGroupKey)row[groupby.ColumnName];
                // Dictionary.Add throws if the same group value appears in two rows.
                result.Add(groupKey, new Dictionary<string, object>());
                if (aggregateQueries != null)
                {
                    foreach (string key in aggregateQueries.Keys)
                    {
                        result[groupKey].Add(key, row[key]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each distinct value is converted to TValue through TypeHelper.ChangeType, so the column
        /// type does not need to match TValue exactly, unlike the grouped key cast above.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override List<TValue> GetDistinctList<TValue>(string columnName, DataRabbit.IFilterTree filterTree)
        {
            IDbCommand command = this.commandCreator.CreateQueryDistinctCommand(filterTree, this.dataSchema, this.tableName, columnName, this.isolationLevel);
            DataSet dataSet = this.commandExecutor.ExcuteQuery(command);
            List<TValue> list = new List<TValue>();
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                list.Add((TValue)TypeHelper.ChangeType(typeof(TValue), row[columnName]));
            }

            return list;
        }

        /// <summary>
        /// Looks up a row by a single-column primary key by building a filter on the first primary
        /// key column and delegating to the filter-array overload.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override TEntity GetOne(object primaryKey)
        {
            if (!this.dataSchema.HasUniquePKey)
            {
                throw new Exception(string.Format(@"实体类 {0} 没有定义唯一主键,无法使用GetByPkey方法", TypeHelper.GetClassSimpleName(typeof(TEntity))));
            }

            return this.GetOne(new Filter[] { new Filter(this.dataSchema.PKeyList[0], primaryKey) });
        }

        /// <summary>
        /// Uses the first primary key column without checking HasUniquePKey, so it expects PKeyList
        /// to contain at least one column.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TEntity GetOneWithoutBlob(object primaryKey)
        {
            Filter filter = new Filter(this.dataSchema.PKeyList[0], primaryKey);
            return this.GetOneWithoutBlob(filter);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TEntity GetOneWithoutBlob(params Filter[] conditions)
        {
            IFilterTree filterTree = new SimpleFilterTree(conditions);
            return this.GetOneWithoutBlob(filterTree);
        }

        /// <summary>
        /// Selects only the non-blob columns and maps them with withBlob false. It returns
        /// default(TEntity) when no row matches, and the first row when several match.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TEntity GetOneWithoutBlob(IFilterTree filterTree)
        {
            string[] columns = ESBasic.Collections.CollectionConverter.ConvertListToArray<string>(this.dataSchema.NonBlobColumnList);
            System.Data.DataTable table = this.GetDataTable(filterTree, null, null, columns);
            TEntity[] entities = this.ConvertToEntities(table, false);
            if (entities == null || entities.Length == 0)
            {
                return default(TEntity);
            }

            return entities[0];
        }

        /// <summary>
        /// Reads a single column of the row with the given key. It returns null both when no row
        /// exists and when the cell holds DBNull, so callers cannot tell those cases apart.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object GetColumnValue(object primaryKey, string columnName)
        {
            bool noUniquePKey = !this.dataSchema.HasUniquePKey;
            if (noUniquePKey)
            {
                throw new Exception(string.Format(@"实体类 {0} 没有定义唯一主键,无法使用GetByPkey方法", TypeHelper.GetClassSimpleName(typeof(TEntity))));
            }

            IFilterTree filterTree = new SingleFilterTree(new Filter(this.dataSchema.PKeyList[0], primaryKey));
            DataTable table = this.GetDataTable(filterTree, null, null, columnName);
            bool isEmpty = table.Rows.Count == 0;
            if (isEmpty)
            {
                return null;
            }

            // Only one column was requested, so cell [0] of the first row is the requested value.
            object cellValue = table.Rows[0][0];
            bool isDbNull = cellValue == DBNull.Value;
            object result;
            if (isDbNull)
            {
                result = null;
            }
            else
            {
                result = cellValue;
            }

            return result;
        }

        /// <summary>
        /// Copies the order-by array into a list for GetDataTable. A null topNumber leaves the row
        /// count to the command creator.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override List<TEntity> GetMuch(IFilterTree filterTree, int? topNumber, params Orderby[] orderbyAry)
        {
            IList<Orderby> orderbyList = (IList<Orderby>) CollectionConverter.CopyAllToList<Orderby>(orderbyAry);
            DataTable table = this.GetDataTable(filterTree, topNumber, orderbyList, null);
            return new List<TEntity>(this.ConvertToEntities(table, true));
        }

        /// <summary>
        /// Returns entities with blob properties left unfilled; LoadBlob can fill them in
        /// afterwards.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TEntity> GetMuchWithoutBlob(IFilterTree filterTree)
        {
            string[] columns = CollectionConverter.ConvertListToArray<string>(this.dataSchema.NonBlobColumnList);
            DataTable table = this.GetDataTable(filterTree, null, null, columns);
            return new List<TEntity>(this.ConvertToEntities(table, false));
        }

        /// <summary>
        /// Projects rows into a different result type. The columns default to the readable and
        /// writable public properties of TResult, so each property name must also be a column name
        /// of the table.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TResult> GetMuch<TResult>(IFilterTree filterTree, int? topNumber, IList<Orderby> orderbyList, params string[] columns) where TResult : new()
        {
            if (columns == null || columns.Length == 0)
            {
                columns = this.GetProperties<TResult>();
            }

            System.Data.DataTable table = this.GetDataTable(filterTree, topNumber, orderbyList, columns);
            TResult[] results = this.GetDataArray<TResult>(table);
            return new List<TResult>(results);
        }

        /// <summary>
        /// Fills the blob properties of an already-loaded entity. The entity is located by its own
        /// primary key values, and is left unchanged when the schema has no blob columns or no row
        /// matches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadBlob(TEntity entity)
        {
            if (this.dataSchema.BlobColumnList.Count == 0)
            {
                return;
            }

            string[] blobColumns = CollectionConverter.ConvertListToArray<string>(this.dataSchema.BlobColumnList);
            IList<Filter> pkeyFilters = this.commandCreator.GetPkeyFiltersByEntity<TEntity>(entity, this.dataSchema);
            IFilterTree filterTree = new SimpleFilterTree(pkeyFilters);
            DataTable table = this.GetDataTable(filterTree, null, null, blobColumns);
            if (table.Rows.Count == 0)
            {
                return;
            }

            this.mapping.LoadBlob(entity, table.Rows[0]);
        }

        /// <summary>
        /// Runs a raw where clause against the table. A null or blank clause selects every row;
        /// otherwise the clause must start with "where", ignoring case and surrounding spaces.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TEntity> GetMuch(string whereClause)
        {
            if (whereClause != null && whereClause.Trim() != "")
            {
                string lowerClause = whereClause.Trim().ToLower();
                if (!lowerClause.StartsWith("where"))
                {
                    throw new Exception("条件表达式必须是where开头的SQL语句");
                }
            }

            // The clause is inserted verbatim after the table name. For example, "where Age > 30"
            // gives "select * from Person where Age > 30" when the table is Person.
            string sql = string.Format("select * from {0} {1}", this.tableName, whereClause);
            DataSet dataSet = this.commandExecutor.DoQuery(sql);
            return new List<TEntity>(this.ConvertToEntities(dataSet.Tables[0], true));
        }

        /// <summary>
        /// When the page query carries aggregates, the executor returns a second result table whose
        /// first row holds one column per aggregate key. Each value is attached to the page result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataRabbit.DBAccessing.ORM.DataTablePageResult GetDataTablePage(DataRabbit.PageQuery pageQuery, params string[] columns)
        {
            IDbCommand command = this.commandCreator.CreateQueryPageCommand(pageQuery, this.dataSchema, this.tableName, this.isolationLevel, columns);
            DataSet dataSet = this.commandExecutor.ExcuteQuery(command);
            var pageResult = new DataRabbit.DBAccessing.ORM.DataTablePageResult(dataSet.Tables[0]);
            bool hasAggregateQuery = pageQuery.CarriedAggregateQueryDictionary.Count > 0;
            if (hasAggregateQuery)
            {
                foreach (string key in pageQuery.CarriedAggregateQueryDictionary.Keys)
                {
                    pageResult.AddAggregateQueryResult(key, dataSet.Tables[1].Rows[0][key]);
                }
            }

            return pageResult;
        }

        /// <summary>
        /// Defaults the columns to TResult's read-write properties, then maps each row of the page
        /// onto a new TResult by column name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataRabbit.PageQueryResult<TResult> GetPage<TResult>(DataRabbit.PageQuery pageQuery, params string[] columns) where TResult : new()
        {
            if (columns == null || columns.Length == 0)
            {
                columns = this.GetProperties<TResult>();
            }

            var tablePage = this.GetDataTablePage(pageQuery, columns);
            TResult[] results = this.GetDataArray<TResult>(tablePage.Page);
            var pageResult = new DataRabbit.PageQueryResult<TResult>(results, tablePage.CarriedAggregateQueryResult);
            return pageResult;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataRabbit.PageQueryResult<TEntity> GetPageWithoutBlob(DataRabbit.PageQuery pageQuery)
        {
            string[] columns = ESBasic.Collections.CollectionConverter.ConvertListToArray<string>(this.dataSchema.NonBlobColumnList);
            var tablePage = this.GetDataTablePage(pageQuery, columns);
            TEntity[] entities = this.ConvertToEntities(tablePage.Page, false);
            var pageResult = new DataRabbit.PageQueryResult<TEntity>(entities, tablePage.CarriedAggregateQueryResult);
            return pageResult;
        }

        /// <summary>
        /// Wraps the raw page parameters in a PageQuery that always carries a "count" aggregate,
        /// and returns that count through totalCount. A null orderColumn sends an empty order list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TEntity[] GetPageWithoutBlob(IFilterTree filterTree, int pageSize, int pageIndex, string orderColumn, bool ascending, out int totalCount)
        {
            Dictionary<string ,DataRabbit.AggregateQuery> aggregateQueries = new Dictionary<string, DataRabbit.AggregateQuery>();
            aggregateQueries.Add("count", new DataRabbit.AggregateQuery(DataRabbit.AggregateQueryType.Count, null));

            List<DataRabbit.Orderby> orderbyList = new List<DataRabbit.Orderby>();
            if (orderColumn != null)
            { 
                orderbyList.Add(new DataRabbit.Orderby(orderColumn, ascending));
            }

            DataRabbit.PageQuery pageQuery = new DataRabbit.PageQuery(pageSize, pageIndex, filterTree, orderbyList, aggregateQueries);
            string[] columns = ESBasic.Collections.CollectionConverter.ConvertListToArray<string>(this.dataSchema.NonBlobColumnList);
            var tablePage = this.GetDataTablePage(pageQuery, columns);
            TEntity[] entities = this.ConvertToEntities(tablePage.Page, false);
            var pageResult = new DataRabbit.PageQueryResult<TEntity>(entities, tablePage.CarriedAggregateQueryResult);
            // The count comes from the second result table and is parsed through its string form.
            // For example, a count of 57 with pageSize 10 means 6 pages in total.
            totalCount = int.Parse( pageResult.GetAggregateQueryResult("count").ToString());
            return pageResult.Page;
        }

        /// <summary>
        /// Passing null columns leaves column selection to the command creator. Rows are mapped
        /// with blobs included.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override DataRabbit.PageQueryResult<TEntity> GetPage(DataRabbit.PageQuery pageQuery)
        {
            var tablePage = this.GetDataTablePage(pageQuery, null);
            TEntity[] entities = this.ConvertToEntities(tablePage.Page, true);
            var pageResult = new DataRabbit.PageQueryResult<TEntity>(entities, tablePage.CarriedAggregateQueryResult);
            return pageResult;
        }

        /// <summary>
        /// Used as the shared read path by the list, single-value, blob and projection methods;
        /// only the first result table is returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataTable GetDataTable(IFilterTree filterTree, int? topNumber, IList<Orderby> orderbyList, params string[] columns)
        {
            IDbCommand command = this.commandCreator.CreateQueryCommand(filterTree, this.dataSchema, this.tableName, this.isolationLevel, topNumber, orderbyList, columns);
            return this.commandExecutor.ExcuteQuery(command).Tables[0];
        }

        /// <summary>
        /// The withBlob flag tells the mapping whether blob columns are present in the row. Callers
        /// pass false whenever they selected only non-blob columns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private TEntity[] ConvertToEntities(System.Data.DataTable table, bool withBlob)
        {
            TEntity[] entities = new TEntity[table.Rows.Count];
            for (int index = 0; index < table.Rows.Count; index++)
            {
                entities[index] = this.mapping.GetEntityFrom(table.Rows[index], withBlob);
            }

            return entities;
        }

        /// <summary>
        /// Creates one new T per row and assigns every column of the table to the property with the
        /// same name through the property quicker.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private T[] GetDataArray<T>(DataTable table) where T : new()
        {
            IPropertyQuicker<T> propertyQuicker = PropertyQuickerFactory.CreatePropertyQuicker<T>();
            T[] items = new T[table.Rows.Count];
            for (int index = 0; index < table.Rows.Count; index++)
            {
                items[index] = new T();
                DataRow row = table.Rows[index];
                foreach (DataColumn column in table.Columns)
                {
                    propertyQuicker.SetPropertyValue(items[index], column.ColumnName, row[column.ColumnName]);
                }
            }

            return items;
        }

        /// <summary>
        /// Collects only public instance properties that have both a getter and a setter, so
        /// read-only or write-only properties are never requested as columns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string[] GetProperties<T>()
        {
            List<string> names = new List<string>();
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                if (property.CanRead && property.CanWrite)
                {
                    names.Add(property.Name);
                }
            }

            return ESBasic.Collections.CollectionConverter.ConvertListToArray<string>(names);
        }
    }
}
