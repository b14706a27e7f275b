/*
 * Gives the shared DBOperation base the MySQL specifics: backtick quoting and LAST_INSERT_ID for a
 * generated key. The public constructor parses the configuration text into a driver connection
 * string before the base is built. The protected one takes a driver string that is already built.
 */
using System.Collections.Generic;
using DataRabbit.DBAccessing;
using ESBasic.Helpers;
using MySqlConnector;

namespace DataRabbit.MySqlProvider
{
    /// <summary>
    /// MySQL connections, commands and parameters over MySqlConnector. The text it is given is
    /// MysqlDataConfiguration.ToString(), which it reads back into a driver connection string.
    /// </summary>
    internal class MySqlDBOperation : ProviderAccess.DBOperation
    {
        public MySqlDBOperation(string dbName, string connectionString, int commandTimeoutSecs, IDBOperationLogger logger, IDBExceptionLogger exLogger)
            : this(dbName, BuildDriverConnectionString(connectionString), commandTimeoutSecs, logger, exLogger, true)
        {
        }

        /// <summary>
        /// The bool is there only so that this overload differs from the public one, whose other
        /// parameter types are the same.
        /// </summary>
        protected MySqlDBOperation(string dbName, string driverConnectionString, int commandTimeoutSecs, IDBOperationLogger logger, IDBExceptionLogger exLogger, bool driverString)
            : base(dbName, driverConnectionString, commandTimeoutSecs, logger, exLogger, MySqlConnectorFactory.Instance)
        {
        }

        public override DataBaseType DataBaseType
        {
            get { return DataBaseType.MySql; }
        }

        public override string FormatFiledSafely(string filed)
        {
            // Name becomes `Name`, which lets reserved words such as order serve as names.
            return "`" + filed + "`";
        }

        public override string CreatSelectAutoIncreasedColumnClause(string autoIncreasedColumn)
        {
            // The column name is not used; LAST_INSERT_ID gives the value generated by the last
            // insert on this connection.
            return "select LAST_INSERT_ID()";
        }

        /// <summary>
        /// "IP:x | 端口:y | 用户:u | 密码:p | 数据库名:d | 编码方式:c" as a MySqlConnector connection string.
        /// </summary>
        private static string BuildDriverConnectionString(string configText)
        {
            IDictionary<string, string> dict = StringHelper.AnalyzeConfigString(configText);
            // The keys for IP, port, user, password and database name must be present; the charset
            // key is optional.
            return BuildDriverConnectionString(dict["IP"], dict["端口"], dict["用户"], dict["密码"], dict["数据库名"], dict.ContainsKey("编码方式") ? dict["编码方式"] : null);
        }

        protected static string BuildDriverConnectionString(string ip, string port, string user, string password, string dbName, string charset)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = ip;
            // uint.Parse throws on a port that is not a non-negative whole number.
            builder.Port = uint.Parse(port);
            builder.UserID = user;
            builder.Password = password;
            builder.Database = dbName;
            // A null or empty charset leaves the driver's default in place.
            if (!string.IsNullOrEmpty(charset))
            {
                builder.CharacterSet = charset;
            }
            return builder.ConnectionString;
        }
    }
}
