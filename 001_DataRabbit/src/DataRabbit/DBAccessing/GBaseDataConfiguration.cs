/*
 * Holds connection settings for a GBase database and can build them from a configuration string.
 * Equality compares only the database name, the database type and the IP.
 */
namespace DataRabbit.DBAccessing{
[System.Serializable]
public  partial class GBaseDataConfiguration:DataConfiguration
	{
		/// <summary>
		/// Delegates to the six-argument overload, passing null as its last argument.
		/// </summary>
		public GBaseDataConfiguration(string dbIP, int dbPort, string userID, string pwd, string dbName):this(dbIP,dbPort,userID,pwd,dbName,null)
		{
           
		}
		/// <summary>
		/// IP地址

		/// </summary>
		public string IP { get; set; }

		/// <summary>
		/// 端口号

		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// 用户名

		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// 密码

		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// 字符集

		/// </summary>
		public string Charset { get; set; }

		/// <summary>
		/// 连接池中允许的最小连接数

		/// </summary>
		public int MinPoolSize { get; set; }

		/// <summary>
		/// 连接池中允许的最大连接数

		/// </summary>
		public int MaxPoolSize { get; set; }

		/// <summary>
		/// 连接池中连接的存活时间（秒）

		/// </summary>
		public int ConnectionLifetimeInSecs { get; set; }


		public override string ToString()
		{
			// Joins the values as "Key:value" pairs separated by " | ", with the password
			// included.
			return string.Format("IP:{0} | Port:{1} | Database:{2} | User:{3} | Pwd:{4} | ChaSet:{5}", IP, Port, DataBaseName,User,Password, Charset);

		}

		public static DataConfiguration Parse(string dataConfigurationStr)
		{
			// Splits the string into a key/value dictionary; when that yields null, Parse returns
			// null.
			var dict = ESBasic.Helpers.StringHelper.AnalyzeConfigString(dataConfigurationStr);
			if (dict == null)
			{
				return null;
			}

			// Needs the keys IP, Port, User, Pwd and Database, and Port must parse as an int.
			// Charset and the pool settings are not read here.
			var dataConfig = new GBaseDataConfiguration(dict["IP"], int.Parse(dict["Port"]),dict["User"], dict["Pwd"], dict["Database"]);

		

			return dataConfig;
		}

		public override bool Equals(object obj)
		{
			var other = obj as GBaseDataConfiguration;
			if (other == null)
			{
				return false ;
			}
			// Port, User and Password are ignored, so two configurations differing only in port
			// compare equal.
			return (this.DataBaseName == other.DataBaseName) && (this.DataBaseType == other.DataBaseType) && (this.IP == other.IP);
		}
	}
}
