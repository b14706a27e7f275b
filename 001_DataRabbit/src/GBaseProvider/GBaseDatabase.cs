/*
 * Supplies the GBase version of the base accesser. It reports the GBase database type and uses the
 * configuration's ToString result as the connection string. It builds a GBaseConnectionFactory
 * from that string and loads schemas through ColumnListSchemaLoaderAlt.
 */
using System.Data;
using DataRabbit.DBAccessing;
using AccessorBase;
using ColumnListSchema;

namespace GBaseProvider
{
    internal class GBaseDatabase: DatabaseAccesserBase
    {
        public GBaseDatabase(DataConfiguration config, bool createSchema, bool logSQL, IDBOperationLogger operationLogger, IDBExceptionLogger exceptionLogger, DataBaseSchema schema)
            : base(config, createSchema, logSQL, operationLogger, exceptionLogger, schema)
        {
            
        }

        /// <summary>
        /// ProviderRegistry holds this class under GBase.
        /// </summary>
        public override DataBaseType DataBaseType
        {
            get { return DataBaseType.GBase; }
        }

        protected override IDataSchemaAccesser CreateSchemaAccesser(IDbTransaction trans)
        {
            // The base constructor calls this after it has created the connection factory, so
            // GetConnectionFactory already returns it here.
            return new ColumnListSchemaAlt.ColumnListSchemaLoaderAlt(this.GetConnectionFactory(), trans);
        }

        protected override DbCommandFactory CreateConnectionFactory(int timeoutSecond, IDBOperationLogger operationLogger, IDBExceptionLogger exceptionLogger)
        {
            // Reads the database name and connection string that the base constructor stored
            // before calling this hook.
            return new GBaseConnectionFactory(this.GetDatabaseName(),  this.connectionString,  timeoutSecond, operationLogger, exceptionLogger);
        }

        protected override string BuildConnectionString(DataConfiguration config)
        {
            return config.ToString();
        }

  
    }
}
