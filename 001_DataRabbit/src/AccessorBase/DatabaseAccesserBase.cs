/*
 * Holds the shared state for one database setup and hands out accessors for entities, relations,
 * stored procedures, tables and schemas. The constructor gets a connection string, a command
 * factory and a schema accesser from three abstract hooks that each provider fills in. It then
 * builds the mapping source and the command creator on top of them. Every Get...Accesser method
 * takes an optional transaction. With one, it builds a fresh accesser bound to that transaction;
 * without one, it returns an accesser kept on this object, so calls outside a transaction share
 * instances.
 */
using System;
using System.Collections.Generic;
using ESBasic.Helpers;
using DataRabbit.DBAccessing;
using System.Data;
using DataRabbit.DBAccessing.ORM;
using DataRabbit.DBAccessing.Relation;
using DataRabbit.TransactionAccess;
using EntityDataAccess;
using StoredProcedureAccess;
using TableAccess;

namespace AccessorBase
{
    internal abstract class DatabaseAccesserBase : DataAccessContext
    {
        public abstract DataBaseType DataBaseType { get; }

        /// <summary>
        /// Built once in the constructor from the schema accesser and passed to every entity
        /// repository created here.
        /// </summary>
        private MappingSource mappingSource;
        private DbCommandFactory dbClient;
        protected DataBaseSchema schema;
        protected ICommandCreator commandCreator;
        protected string connectionString;
        protected bool isEnabled;

        private IDataSchemaAccesser schemaAccess;
        private string schemaID;
        /// <summary>
        /// Entity repositories for use outside transactions, keyed first by entity type and then by
        /// isolation level; lockObj guards it.
        /// </summary>
        private IDictionary<Type, IDictionary<IsolationLevel, object>> typeIRWMapping;
        /// <summary>
        /// Guards both typeIRWMapping and tableAccessPool.
        /// </summary>
        private object lockObj = new object();
        private IRelationAccesser relationAccess;
        private ISPAccesser spAccess;
        /// <summary>
        /// Table accessors for use outside transactions, keyed by the upper-cased table name.
        /// </summary>
        private IDictionary<string, ITableAccesser> tableAccessPool;

        protected DatabaseAccesserBase(DataConfiguration config, bool ormUseEmit, bool dataSchemaCacheEnabled, IDBOperationLogger operationLogger, IDBExceptionLogger exceptionLogger, DataBaseSchema dataBaseSchema)
        {
            this.schema = dataBaseSchema;
            this.isEnabled = dataSchemaCacheEnabled;
            this.schemaID = config.DataBaseName;
            this.typeIRWMapping = new Dictionary<Type, IDictionary<IsolationLevel, object>>();
            this.tableAccessPool = new Dictionary<string, ITableAccesser>();
            // The order of these steps matters. Derived CreateConnectionFactory implementations
            // may read connectionString and the database name, so both are set first.
            // CreateSchemaAccesser may call GetConnectionFactory, so dbClient must exist before it
            // runs.
            this.connectionString = this.BuildConnectionString(config);
            // Null loggers are replaced with the empty implementations, so the factory always
            // receives a logger object.
            this.dbClient = this.CreateConnectionFactory(config.CommandTimeoutInSecs, operationLogger ?? new EmptyDBOperationLogger(), exceptionLogger ?? new EmptyDBExceptionLogger());
            this.schemaAccess = this.CreateSchemaAccesser(null);
            // If the schema accesser also implements IDataSchemaGetter, it feeds the mapping
            // repository; otherwise an EntitySchemaGetter is used instead.
            this.mappingSource = new SchemaMapping.SchemaMappingRepository(this.schemaAccess as DataRabbit.DBAccessing.Mapping.IDataSchemaGetter ?? new DataRabbit.DBAccessing.Mapping.EntitySchemaGetter());
            this.commandCreator = new DataRabbit.DBAccessing.SqlCreating.CommandCreator(this.dbClient);
        }

        protected abstract IDataSchemaAccesser CreateSchemaAccesser(IDbTransaction trans);
        protected abstract DbCommandFactory CreateConnectionFactory(int timeoutSecond, IDBOperationLogger operationLogger, IDBExceptionLogger exceptionLogger);
        protected abstract string BuildConnectionString(DataConfiguration config);

        public string GetDatabaseName()
        {
            return schemaID;
        }

        public DbCommandFactory GetConnectionFactory()
        {
            return this.dbClient;
        }

        public ICommandCreator GetCommandCreator()
        {
            return this.commandCreator;
        }


        private string BuildEmptyTableSql(string tableName)
        {
            return string.Format(ResourceDecoder.LoadResourceString(1866), tableName);
        }


        public MappingSource GetMappingSource()
        {
            return this.mappingSource;
        }

        /// <summary>
        /// Returns an uncached repository when a transaction or a custom table is given. Otherwise
        /// one repository per pair of entity type and isolation level is created on first request
        /// and then reused. For example, asking twice for Order at ReadCommitted yields the same
        /// object, while Order at Serializable gets a second one.
        /// </summary>
        public IOrmAccesser<TEntity> GetOrmAccesser<TEntity>(IDbTransaction trans, IsolationLevel iso, string customTable)
        {
            lock (this.lockObj)
            {
                // The repository always receives the shared non-transactional schema accesser,
                // even when trans is set.
                IDataSchemaAccesser schemaAccesser = this.GetSchemaAccesser(null);
                if (trans != null || customTable != null)
                {
                    return new EntityRepository<TEntity>(schemaAccesser, this.dbClient, trans, iso, this.commandCreator, this.mappingSource, customTable);
                }
                if (!this.typeIRWMapping.ContainsKey(typeof(TEntity)))
                {
                    this.typeIRWMapping.Add(typeof(TEntity), new Dictionary<IsolationLevel, object>());
                }
                if (this.typeIRWMapping[typeof(TEntity)].ContainsKey(iso))
                {
                    return (IOrmAccesser<TEntity>)this.typeIRWMapping[typeof(TEntity)][iso];
                }
                this.typeIRWMapping[typeof(TEntity)].Add(iso, new EntityRepository<TEntity>(schemaAccesser, this.dbClient, trans, iso, this.commandCreator, this.mappingSource, null));
                return (IOrmAccesser<TEntity>)this.typeIRWMapping[typeof(TEntity)][iso];
            }
        }

        /// <summary>
        /// With a transaction, each call returns a new accesser bound to it. Without one, the first
        /// call creates the shared instance and later calls return it.
        /// </summary>
        public IRelationAccesser GetRelationAccesser(IDbTransaction trans)
        {
            if (trans != null)
            {
                return new DelegatingTransactionAccesser(this.dbClient, trans);
            }
            if (this.relationAccess == null)
            {
                this.relationAccess = new DelegatingTransactionAccesser(this.dbClient, null);
            }
            return this.relationAccess;
        }

        /// <summary>
        /// Follows the same pattern as GetRelationAccesser: a new accesser per transaction call,
        /// one shared instance otherwise.
        /// </summary>
        public ISPAccesser GetStoredProcedureAccesser(IDbTransaction trans)
        {
            if (trans != null)
            {
                return new StoredProcedureAccesser(this.dbClient, trans);
            }
            if (this.spAccess == null)
            {
                this.spAccess = new StoredProcedureAccesser(this.dbClient, null);
            }
            return this.spAccess;
        }

        /// <summary>
        /// 获取数据库表访问器
        /// </summary>
        public ITableAccesser GetTableAccesser(string tableName, IDbTransaction trans)
        {
            // Transactional table accessors are never pooled, since each is tied to the
            // transaction passed in.
            if (trans != null)
            {
                return new TableAccesser(this.dbClient, tableName, trans);
            }
            // Names are upper-cased as the cache key, so "Orders" and "ORDERS" share one accessor;
            // the accessor itself keeps the caller's casing.
            string key = tableName.ToUpper();
            lock (this.lockObj)
            {
                if (!this.tableAccessPool.ContainsKey(key))
                {
                    ITableAccesser value = new TableAccesser(this.dbClient, tableName, trans);
                    this.tableAccessPool.Add(key, value);
                }
                return this.tableAccessPool[key];
            }
        }

        /// <summary>
        /// Turns the type into a table name with TypeHelper.GetClassSimpleName and then uses the
        /// name-based overload, so a type and that name share one pooled accessor.
        /// </summary>
        public ITableAccesser GetTableAccesser(Type oType, IDbTransaction trans)
        {
            string classSimpleName = TypeHelper.GetClassSimpleName(oType);
            return this.GetTableAccesser(classSimpleName, trans);
        }

        /// <summary>
        /// A transaction gets a new provider-built schema accesser on each call; otherwise the one
        /// created in the constructor is returned.
        /// </summary>
        public IDataSchemaAccesser GetSchemaAccesser(IDbTransaction trans)
        {
            if (trans != null)
            {
                return this.CreateSchemaAccesser(trans);
            }
            return this.schemaAccess;
        }


    }
}
