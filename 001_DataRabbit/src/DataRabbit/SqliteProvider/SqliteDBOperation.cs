using System.Data;
using System.Data.Common;
using DataRabbit.DBAccessing;
using Microsoft.Data.Sqlite;

namespace DataRabbit.SqliteProvider
{
    /// <summary>
    /// SQLite connections, commands and parameters over Microsoft.Data.Sqlite, which has no data
    /// adapter of its own: queries fill their DataSet through the framework's DbDataAdapter.
    /// </summary>
    internal class SqliteDBOperation : ProviderAccess.DBOperation
    {
        public SqliteDBOperation(string dbName, string connectionString, int commandTimeoutSecs, IDBOperationLogger logger, IDBExceptionLogger exLogger)
            : base(dbName, connectionString, commandTimeoutSecs, logger, exLogger, SqliteFactory.Instance)
        {
        }

        public override DataBaseType DataBaseType
        {
            get { return DataBaseType.Sqlite; }
        }

        public override string FormatFiledSafely(string filed)
        {
            return "\"" + filed + "\"";
        }

        public override string CreatSelectAutoIncreasedColumnClause(string autoIncreasedColumn)
        {
            return "select last_insert_rowid()";
        }

        public override IDbDataAdapter CreateDataAdapter()
        {
            return new SqliteDataAdapter();
        }

        private class SqliteDataAdapter : DbDataAdapter
        {
        }
    }
}
