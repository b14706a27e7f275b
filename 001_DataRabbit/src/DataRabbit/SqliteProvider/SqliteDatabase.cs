/*
 * Sets up an accessor for a SQLite file. The database name becomes the connection string's data
 * source, and commands run through a SqliteDBOperation. Table layouts are read by the
 * DefinitionParsingSchemaLoader over that same factory and the caller's transaction.
 */
using System.Data;
using DataRabbit.DBAccessing;
using Microsoft.Data.Sqlite;

namespace DataRabbit.SqliteProvider
{
    /// <summary>
    /// SQLite accessor: the configuration's DataBaseName is the database file. Password, pool,
    /// page and cache sizes have no keyword in Microsoft.Data.Sqlite's connection string, so
    /// they are not written into it.
    /// </summary>
    internal class SqliteDatabase : AccessorBase.DatabaseAccesserBase
    {
        public SqliteDatabase(DataConfiguration dataConfiguration, bool printToConsole, bool printToTrace, IDBOperationLogger logger,
           IDBExceptionLogger exLogger, DataBaseSchema dataBaseSchema) : base(dataConfiguration, printToConsole, printToTrace, logger, exLogger, dataBaseSchema)
        {
        }

        public override DataBaseType DataBaseType
        {
            get
            {
                return DataBaseType.Sqlite;
            }
        }

        protected override string BuildConnectionString(DataConfiguration dataConfiguration)
        {
            // For example, a DataBaseName of "app.db" gives "Data Source=app.db". No other keyword
            // is set.
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = dataConfiguration.DataBaseName;
            return builder.ConnectionString;
        }

        protected override IDataSchemaAccesser CreateSchemaAccesser(IDbTransaction transaction)
        {
            // A new loader is made on each call and given this accessor's command factory and the
            // transaction passed in.
            return new DefinitionParsingSchema.DefinitionParsingSchemaLoader(this.GetConnectionFactory(), transaction);
        }

        protected override DbCommandFactory CreateConnectionFactory(int commandTimeoutInSecs, IDBOperationLogger logger, IDBExceptionLogger exLogger)
        {
            // The factory is built from the accessor's database name and its stored
            // connectionString field, with the timeout and loggers passed through.
            return new SqliteDBOperation(this.GetDatabaseName(), this.connectionString, commandTimeoutInSecs, logger, exLogger);
        }
    }
}
