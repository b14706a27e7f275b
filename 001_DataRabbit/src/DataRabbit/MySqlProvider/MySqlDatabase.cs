/*
 * Plugs MySQL into the shared database accessor. It reports its engine kind and overrides the base
 * class's construction hooks: the schema accesser is built on the connection factory and a
 * caller-supplied transaction, and the command factory is built from the database name, the
 * inherited connection string, the timeout and the loggers.
 */
namespace DataRabbit.MySqlProvider
{
    internal class MySqlDatabase : AccessorBase.DatabaseAccesserBase
    {
        public MySqlDatabase(DataRabbit.DBAccessing.DataConfiguration dataConfiguration, bool printToConsole, bool printToTrace, DataRabbit.DBAccessing.IDBOperationLogger logger, DataRabbit.DBAccessing.IDBExceptionLogger exLogger, DataRabbit.DBAccessing.DataBaseSchema dataBaseSchema) : base(dataConfiguration, printToConsole, printToTrace, logger, exLogger, dataBaseSchema)
        {
        }

        public override DataRabbit.DBAccessing.DataBaseType DataBaseType
        {
            get
            {
                return DataRabbit.DBAccessing.DataBaseType.MySql;
            }
        }

        protected override DataRabbit.DBAccessing.IDataSchemaAccesser CreateSchemaAccesser(
                    System.Data.IDbTransaction transaction)
        {
            return new ColumnListSchemaAlt.ColumnListSchemaLoaderAlt(this.GetConnectionFactory(), transaction);
        }

        protected override DbCommandFactory CreateConnectionFactory(int commandTimeoutInSecs,
                    DataRabbit.DBAccessing.IDBOperationLogger logger,
                    DataRabbit.DBAccessing.IDBExceptionLogger exLogger)
        {
            return new MySqlDBOperation(this.GetDatabaseName(), this.connectionString,
                commandTimeoutInSecs, logger, exLogger);
        }

        /// <summary>
        /// No MySQL-specific keys are assembled here. The text comes from whichever ToString
        /// override the configuration's runtime type provides.
        /// </summary>
        protected override string BuildConnectionString(DataRabbit.DBAccessing.DataConfiguration dataConfiguration)
        {
            return dataConfiguration.ToString();
        }
    }
}
