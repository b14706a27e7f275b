/*
 * Holds one DataConfiguration plus the ORM, schema-cache and logger options. Initialize builds
 * from them, through ProviderRegistry, the DataAccessContext that every TransactionScope it
 * creates shares. The properties must be set before Initialize. Mapping lookups return null before
 * that, and scopes created earlier receive a null context. Equality compares configurations only,
 * which lets callers treat factories with equal configurations as one.
 */
using DataRabbit.DBAccessing.ORM;
using ESBasic.Helpers;
using System;
using System.IO;
using DataRabbit.DBAccessing.Mapping;

namespace DataRabbit.DBAccessing.Application
{
    public class TransactionScopeFactory : IEquatable<TransactionScopeFactory>
    {
        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        private DataAccessContext sqlAccessFactory;
        private DataConfiguration dataConfiguration;
        public DataConfiguration DataConfiguration
        {
            get { return dataConfiguration; }
            set { dataConfiguration = value; }
        }

        private bool ormUseEmit;
        public bool OrmUseEmit
        {
            get { return ormUseEmit; }
            set { ormUseEmit = value; }
        }

        private bool dataSchemaCacheEnabled;
        public bool DataSchemaCacheEnabled
        {
            get { return dataSchemaCacheEnabled; }
            set { dataSchemaCacheEnabled = value; }
        }

        internal DataAccessContext GetContext()
        {
            return sqlAccessFactory;
        }

        private IDBOperationLogger dboLogger;
        public IDBOperationLogger DBOperationLogger
        {
            set { this.dboLogger = value; }
        }

        private IDBExceptionLogger dbeLogger;
        public IDBExceptionLogger DBExceptionLogger
        {
            set { this.dbeLogger = value; }
        }

        /// <summary>
        /// 初始化(必须在配置完属性之后才能调用)
        /// </summary>
        public void Initialize()
        {
            DataBaseSchema dbs = null;
            // The schema file is optional: a null, empty or whitespace-only name, or a file that
            // does not exist, leaves dbs null.
            if (this.dataConfiguration.DataBaseSchemaFileName != null && this.dataConfiguration.DataBaseSchemaFileName.Trim() != "")
            {
                // The file name is taken relative to the application base directory.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.dataConfiguration.DataBaseSchemaFileName);
                if (File.Exists(path))
                {
                    byte[] buf = ESBasic.Helpers.FileHelper.ReadFileReturnBytes(path);
                    dbs = (DataBaseSchema)ESBasic.Helpers.SerializeHelper.DeserializeBytes(buf, 0, buf.Length);
                    // A file that exists but does not deserialize to a valid schema stops
                    // initialization with an exception.
                    if (dbs == null || !dbs.IsValid())
                    {
                        throw new Exception(string.Format("配置文件中指定的数据库模式文件--{0}是无效的！", this.dataConfiguration.DataBaseSchemaFileName));
                    }
                }
            }
            // The loggers are passed exactly as set, and may still be null here.
            this.sqlAccessFactory = global::ProviderRegistry.ProviderRegistry.CreateAccesser(dataConfiguration, this.ormUseEmit, this.dataSchemaCacheEnabled, this.dboLogger, dbeLogger, dbs);
        }

        internal IORMapping<T> GetMapping<T>()
        {
            // Returns null instead of throwing when Initialize has not run.
            if (this.sqlAccessFactory == null)
            {
                return null;
            }
            return this.sqlAccessFactory.GetMappingSource().GetMapping<T>();
        }

        internal IORMapping<T> GetMappingForSchema<T>(DataSchema schema)
        {
            if (this.sqlAccessFactory == null)
            {
                return null;
            }
            return this.sqlAccessFactory.GetMappingSource().GetMapping<T>(schema);
        }

        public DataRabbit.DBAccessing.Application.TransactionScope NewTransactionScope()
        {
            // Scopes made this way have no transaction and open no connection of their own.
            return this.NewTransactionScope(false);
        }

        public DataRabbit.DBAccessing.Application.TransactionScope NewTransactionScope(bool enableTrans)
        {
            // Each call builds a new scope; with enableTrans, each one opens a new connection.
            return new TransactionScope(this.sqlAccessFactory, enableTrans, dboLogger);
        }

        internal MappingSource GetMappingSource()
        {
            // Uses the context without a null check, so Initialize must have run first.
            return sqlAccessFactory.GetMappingSource();
        }

        public bool Equals(TransactionScopeFactory other)
        {
            // Two factories count as equal when their DataConfiguration objects are equal, even if
            // they are different instances.
            return this.DataConfiguration.Equals(other.DataConfiguration);
        }
    }
}
