/*
 * Supplies the SQL Server parts of the shared DBOperation: SqlClient's provider factory, bracket
 * quoting of names, the identity query after an insert, and SQL Server spellings of the long
 * column types.
 */
using System.Data.SqlClient;
using DataRabbit.DBAccessing;

namespace DataRabbit.SqlServerProvider
{
    /// <summary>
    /// SQL Server connections, commands and parameters over System.Data.SqlClient; it is given a
    /// SqlClient connection string.
    /// </summary>
    internal class SqlServerDBOperation : ProviderAccess.DBOperation
    {
        public SqlServerDBOperation(string dbName, string connectionString, int commandTimeoutSecs, IDBOperationLogger logger, IDBExceptionLogger exLogger)
            : base(dbName, connectionString, commandTimeoutSecs, logger, exLogger, SqlClientFactory.Instance)
        {
        }

        public override DataBaseType DataBaseType
        {
            get { return DataBaseType.SqlServer; }
        }

        public override string FormatFiledSafely(string filed)
        {
            return "[" + filed + "]";
        }

        /// <summary>
        /// The column argument is not used: SCOPE_IDENTITY() returns the last identity value made
        /// in the current scope.
        /// </summary>
        public override string CreatSelectAutoIncreasedColumnClause(string autoIncreasedColumn)
        {
            return "select SCOPE_IDENTITY()";
        }

        /// <summary>
        /// Only the two long forms are renamed. For example, string gets "text" from the base and
        /// so becomes "nvarchar(max)", while int stays "int".
        /// </summary>
        public override string GetDbTypeName(System.Type type)
        {
            string name = base.GetDbTypeName(type);
            return name == "text" ? "nvarchar(max)" : name == "blob" ? "varbinary(max)" : name;
        }
    }
}
