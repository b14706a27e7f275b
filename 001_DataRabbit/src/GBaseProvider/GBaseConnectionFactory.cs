using System.Collections.Generic;
using DataRabbit.DBAccessing;
using ESBasic.Helpers;

namespace GBaseProvider
{
    /// <summary>
    /// GBase 8a speaks MySQL's protocol and dialect, so its connections go through the MySQL
    /// driver. The text it is given is GBaseDataConfiguration.ToString().
    /// </summary>
    internal class GBaseConnectionFactory : DataRabbit.MySqlProvider.MySqlDBOperation
    {
        public GBaseConnectionFactory(string dbName, string connectionString, int commandTimeoutSecs, IDBOperationLogger logger, IDBExceptionLogger exLogger)
            : base(dbName, BuildDriverConnectionString(connectionString), commandTimeoutSecs, logger, exLogger, true)
        {
        }

        public override DataBaseType DataBaseType
        {
            get { return DataBaseType.GBase; }
        }

        private static string BuildDriverConnectionString(string configText)
        {
            IDictionary<string, string> dict = StringHelper.AnalyzeConfigString(configText);
            return BuildDriverConnectionString(dict["IP"], dict["Port"], dict["User"], dict["Pwd"], dict["Database"], dict.ContainsKey("ChaSet") ? dict["ChaSet"] : null);
        }
    }
}
