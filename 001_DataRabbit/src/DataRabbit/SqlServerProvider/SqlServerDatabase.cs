/*
 * Plugs SQL Server into the shared database accessor by reporting its engine kind and overriding
 * the base class hooks that build the connection string, the schema accesser and the command
 * factory. The connection string is assembled from a SqlDataConfiguration. Pool and lifetime keys
 * are written only when they differ from that class's field defaults.
 */
using System.Data;
using DataRabbit.DBAccessing;

namespace DataRabbit.SqlServerProvider
{
    internal class SqlServerDatabase : AccessorBase.DatabaseAccesserBase
    {
        public SqlServerDatabase(DataConfiguration dataConfiguration, bool printToConsole, bool printToTrace, IDBOperationLogger logger,
           IDBExceptionLogger exLogger, DataBaseSchema dataBaseSchema) : base(dataConfiguration, printToConsole, printToTrace, logger, exLogger, dataBaseSchema)
        {
        }

        protected override string BuildConnectionString(DataConfiguration dataConfiguration)
        {
            // The check uses the DataBaseType property rather than the runtime type. A
            // configuration that reports SqlServer but is not a SqlDataConfiguration makes the
            // cast throw InvalidCastException.
            if (dataConfiguration.DataBaseType == DataBaseType.SqlServer)
            {
                SqlDataConfiguration sqlDataConfiguration = (SqlDataConfiguration)dataConfiguration;
                string ipOptional = "";
                // Port 1433 is left implicit; any other port is appended after a comma. For
                // example, IP host with port 1500 gives "Data Source=host,1500".
                if ((sqlDataConfiguration.Port != 1433))
                {
                    ipOptional = (sqlDataConfiguration.IP + ("," + sqlDataConfiguration.Port));
                }
                else
                {
                    ipOptional = (sqlDataConfiguration.IP);
                }
                // Example without options: "Data Source=x;User ID=u;Password=p;Initial Catalog=db; ".
                string constrStr = string.Format("Data Source={0};User ID={1};Password={2};Initial Catalog={3}; ", ipOptional,
                                sqlDataConfiguration.User, sqlDataConfiguration.Password, sqlDataConfiguration.DataBaseName);
                // Each optional key is appended only when it differs from its SqlDataConfiguration
                // default (0, 100 and 0). A configuration with MaxPoolSize 200 and the other
                // defaults therefore ends with "Max Pool Size = 200; ".
                if ((sqlDataConfiguration.MinPoolSize != 0))
                {
                    constrStr += string.Format("Min Pool Size = {0}; ", sqlDataConfiguration.MinPoolSize);
                }

                if ((sqlDataConfiguration.MaxPoolSize != 100))
                {
                    constrStr += string.Format("Max Pool Size = {0}; ", sqlDataConfiguration.MaxPoolSize);
                }

                if ((sqlDataConfiguration.ConnectionLifetimeInSecs != 0))
                {
                    constrStr += string.Format("Connection Lifetime = {0}; ", sqlDataConfiguration.ConnectionLifetimeInSecs);
                }

                return constrStr;
            }
            else
            {
                // Other engine kinds fall back to the configuration's ToString text.
                return dataConfiguration.ToString();
            }
        }

        protected override IDataSchemaAccesser CreateSchemaAccesser(IDbTransaction transaction)
        {
            // Hands the base class's isEnabled flag and schema to the accesser, along with the
            // connection factory and the transaction.
            return new SqlServerSchemaAccesser(this.GetConnectionFactory(), transaction, this.isEnabled,
                this.schema);
        }

        protected override DbCommandFactory CreateConnectionFactory(int commandTimeoutInSecs, IDBOperationLogger logger, IDBExceptionLogger exLogger)
        {
            return new SqlServerDBOperation(this.GetDatabaseName(), this.connectionString,
                commandTimeoutInSecs, logger, exLogger);
        }

        public override DataBaseType DataBaseType
        {
            get
            {
                return DataBaseType.SqlServer;
            }
        }
    }
}
