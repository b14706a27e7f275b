/*
 * Holds the settings needed to reach a database, with a shared serializable base and three
 * engine-specific subclasses for SQL Server, SQLite and MySQL. The base carries the engine kind,
 * the database name, an optional schema file name and a command timeout that starts at 10 seconds.
 * Each subclass overrides ToString to produce a labelled summary. The SQL Server and MySQL Parse
 * methods read such a string through StringHelper.AnalyzeConfigString into a dictionary keyed by
 * those same labels and rebuild a configuration from it. Equals compares only the fields that pick
 * out a target database, not credentials or pool settings.
 */
using ESBasic.Helpers;
using System.Collections.Generic;


namespace DataRabbit.DBAccessing
{
    /// <summary>
    /// DataBase Configuration. 
    /// </summary>
    [System.Serializable]
    public class DataConfiguration
    {
        /// <summary>
        /// Protected so that subclasses can fix the engine kind in their own constructors, as
        /// SqliteDataConfiguration does. SqlServerDatabase.BuildConnectionString branches on this
        /// value.
        /// </summary>
        protected DataBaseType dataBaseType;
        public DataBaseType DataBaseType
        {
            get
            {
                return this.dataBaseType;
            }
            set
            {
                this.dataBaseType = value;
            }
        }
        /// <summary>
        /// Protected field that SqliteDataConfiguration.ToString reads directly; for that subclass
        /// it holds the database file name.
        /// </summary>
        protected string dataBaseName;
        public string DataBaseName
        {
            get
            {
                return this.dataBaseName;
            }
            set
            {
                this.dataBaseName = value;
            }
        }

        private string dataBaseSchemaFileName = null;
        public string DataBaseSchemaFileName
        {
            get
            {
                return this.dataBaseSchemaFileName;
            }
            set
            {
                this.dataBaseSchemaFileName = value;
            }
        }

        /// <summary>
        /// Seconds allowed per command. Every subclass starts at 10 because none of them assigns
        /// it.
        /// </summary>
        private int commandTimeoutInSecs = 10;
        public int CommandTimeoutInSecs
        {
            get
            {
                return this.commandTimeoutInSecs;
            }
            set
            {
                this.commandTimeoutInSecs = value;
            }
        }
    }

    /// <summary>
    /// SQLServer数据库配置:类型, IP, 端口,用户ID,密码
    /// </summary>
    [System.Serializable]
    public partial class SqlDataConfiguration : DataConfiguration
    {
        /// <summary>
        /// Convenience overload that fixes the port at 1433, the same value SqlServerDatabase
        /// leaves out of Data Source.
        /// </summary>
        public SqlDataConfiguration(string dbIP, string userID, string pwd, string dbName) : this(dbIP, userID, pwd, dbName, 1433)
        {
        }
        private string ip = "127.0.0.1";
        public string IP
        {
            get
            {
                return this.ip;
            }
            set
            {
                this.ip = value;
            }
        }

        private string user = "sa";
        public string User
        {
            get
            {
                return this.user;
            }
            set
            {
                this.user = value;
            }
        }

        private string password = "";
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// With 1433 the connection string uses the bare IP; any other port is written as
        /// "IP,port".
        /// </summary>
        private int port = 1433;
        public int Port
        {
            get
            {
                return this.port;
            }
            set
            {
                this.port = value;
            }
        }

        /// <summary>
        /// The defaults 0, 100 and 0 used here and below are exactly the values
        /// SqlServerDatabase.BuildConnectionString treats as unset. Any other value is written into
        /// the connection string as an explicit pool or lifetime key.
        /// </summary>
        private int minPoolSize = 0;
        /// <summary>
        /// The minimum number of connections allowed in the pool.
        /// </summary>
        public int MinPoolSize
        {
            get
            {
                return this.minPoolSize;
            }
            set
            {
                this.minPoolSize = value;
            }
        }

        private int maxPoolSize = 100;
        /// <summary>
        /// The maximum number of connections allowed in the pool.
        /// </summary>
        public int MaxPoolSize
        {
            get
            {
                return this.maxPoolSize;
            }
            set
            {
                this.maxPoolSize = value;
            }
        }

        private int connectionLifetimeInSecs = 0;
        /// <summary>
        /// When a connection is returned to the pool, its creation time is compared with the current time, and the connection is destroyed if that time span 
        /// (in seconds) exceeds the value specified by Connection Lifetime. This is useful in clustered configurations to force load balancing between a running 
        /// server and a server just brought online.
        /// A value of zero (0) causes pooled connections to have the maximum connection timeout.
        /// </summary>
        public int ConnectionLifetimeInSecs
        {
            get
            {
                return this.connectionLifetimeInSecs;
            }
            set
            {
                this.connectionLifetimeInSecs = value;
            }
        }

        /// <summary>
        /// Writes a labelled summary whose labels are the dictionary keys Parse looks up: engine
        /// type, IP, user, password and database name. Port and pool settings are not part of it.
        /// </summary>
        public override string ToString()
        {
            string constrStr = string.Format("类型:{0}  |  IP:{1}  | 用户:{2}  | 密码:{3} | 数据库名:{4}" ,
                            this.dataBaseType, this.IP, this.User, this.Password, this.DataBaseName);

            return constrStr;
        }

        /// <summary>
        /// Returns null when StringHelper.AnalyzeConfigString yields null. A missing key makes the
        /// dictionary indexer throw KeyNotFoundException, and a 类型 value that names no DataBaseType
        /// member makes Enum.Parse throw ArgumentException. Any other result is built through the
        /// four-argument constructor, so it is a SqlDataConfiguration returned as the base type.
        /// </summary>
        public static DataConfiguration Parse(string dataConfigurationStr)
        {
            IDictionary<string, string> dict = StringHelper.AnalyzeConfigString(dataConfigurationStr);
            if (dict == null)
            {
                return null;
            }

            DataConfiguration dc = null;
            DataBaseType dType = (DataBaseType)System.Enum.Parse(typeof(DataBaseType), dict["类型"]);
            dc = new SqlDataConfiguration(dict["IP"], dict["用户"], dict["密码"], dict["数据库名"]);

            return dc;
        }

        /// <summary>
        /// Two SQL Server configurations are equal when engine kind, IP and database name all
        /// match, using ordinal string comparison. User, password, port and pool settings are
        /// ignored, so the same host and database on ports 1433 and 1434 compare equal. Null or any
        /// non-SqlDataConfiguration argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            SqlDataConfiguration myObj = obj as SqlDataConfiguration;
            if (myObj == null)
            {
                return false;
            }

            bool bb = (this.DataBaseType == myObj.DataBaseType) && (this.IP == myObj.IP) && (this.DataBaseName == myObj.DataBaseName);

            return bb;
        }
    }

    /// <summary>
    /// Sqlite数据库配置:类型, 文件名, 密码,最大池尺寸,页尺寸,缓存尺寸
    /// </summary>
    [System.Serializable]
    public class SqliteDataConfiguration : DataConfiguration
    {
        /// <summary>
        /// The only constructor. It fixes the engine kind and leaves the database name, which
        /// serves as the file name, to be assigned afterwards.
        /// </summary>
        public SqliteDataConfiguration()
        {
            this.dataBaseType = DataBaseType.Sqlite;
        }

        private string password = "YOUR_SQLITE_PASSWORD";
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        private int maxPoolSize = 100;
        public int MaxPoolSize
        {
            get
            {
                return this.maxPoolSize;
            }
            set
            {
                this.maxPoolSize = value;
            }
        }

        private int pageSize = 10000;
        public int PageSize
        {
            get
            {
                return this.pageSize;
            }
            set
            {
                this.pageSize = value;
            }
        }

        private int cacheSize = 10000;
        public int CacheSize
        {
            get
            {
                return this.cacheSize;
            }
            set
            {
                this.cacheSize = value;
            }
        }

        /// <summary>
        /// Shows the file name, password, pool size, page size and cache size; the engine kind is
        /// not included.
        /// </summary>
        public override string ToString()
        {
            string constrStr = string.Format("文件名:{0}  | 密码:{1}  | 最大池尺寸:{2} | 页尺寸:{3} | 缓存尺寸:{4}" ,
                            this.dataBaseName, this.password, this.maxPoolSize, this.pageSize, this.cacheSize);

            return constrStr;
        }

        /// <summary>
        /// Only the database name, which is the file for SQLite, decides equality. Password, pool,
        /// page and cache settings are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            SqliteDataConfiguration myObj = obj as SqliteDataConfiguration;
            if (myObj == null)
            {
                return false;
            }

            bool bb = (this.DataBaseName == myObj.DataBaseName);

            return bb;
        }
    }

    /// <summary>
    /// MySql数据库配置:类型, IP, 端口,用户ID,密码
    /// </summary>
    [System.Serializable]
    public partial class MysqlDataConfiguration : DataConfiguration
    {
        /// <summary>
        /// Overload that passes a null charset. string.Format renders null as empty text, so
        /// ToString then shows an empty 编码方式 value.
        /// </summary>
        public MysqlDataConfiguration(string dbIP, int dbPort, string userID, string pwd, string dbName) : this(dbIP, dbPort, userID, pwd, dbName, (string)null)
        {
        }

        /// <summary>
        /// Unlike the SQL Server class, no field here has an initializer. Port and pool sizes
        /// therefore read 0, and the strings read null, until a constructor or setter assigns them.
        /// </summary>
        private string ip;
        public string IP
        {
            get
            {
                return this.ip;
            }
            set
            {
                this.ip = value;
            }
        }

        private int port;
        public int Port
        {
            get
            {
                return this.port;
            }
            set
            {
                this.port = value;
            }
        }

        private string user;
        public string User
        {
            get
            {
                return this.user;
            }
            set
            {
                this.user = value;
            }
        }

        private string password;
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        private string charset;
        public string Charset
        {
            get
            {
                return this.charset;
            }
            set
            {
                this.charset = value;
            }
        }

        private int minPoolSize;
        /// <summary>
        /// The minimum number of connections allowed in the pool.
        /// </summary>
        public int MinPoolSize
        {
            get
            {
                return this.minPoolSize;
            }
            set
            {
                this.minPoolSize = value;
            }
        }

        private int maxPoolSize;
        /// <summary>
        /// The maximum number of connections allowed in the pool.
        /// </summary>
        public int MaxPoolSize
        {
            get
            {
                return this.maxPoolSize;
            }
            set
            {
                this.maxPoolSize = value;
            }
        }

        private int connectionLifetimeInSecs;
        /// <summary>
        /// When a connection is returned to the pool, its creation time is compared with the current time, and the connection is destroyed if that time span 
        /// (in seconds) exceeds the value specified by Connection Lifetime. This is useful in clustered configurations to force load balancing between a running 
        /// server and a server just brought online.
        /// A value of zero (0) causes pooled connections to have the maximum connection timeout.
        /// </summary>
        public int ConnectionLifetimeInSecs
        {
            get
            {
                return this.connectionLifetimeInSecs;
            }
            set
            {
                this.connectionLifetimeInSecs = value;
            }
        }

        public override string ToString()
        {
            string constrStr = string.Format("IP:{0}  |  端口:{1}  | 用户:{2}  | 密码:{3} | 数据库名:{4} | 编码方式:{5}" ,
                            this.IP, this.Port, this.User, this.Password, this.DataBaseName, this.Charset);

            return constrStr;
        }

        /// <summary>
        /// Works like the SQL Server Parse but also requires an 端口 key. int.Parse throws
        /// FormatException when that value is not numeric and OverflowException when it does not
        /// fit an int. Charset and pool settings are not read, so the five-argument constructor
        /// leaves the charset null.
        /// </summary>
        public static DataConfiguration Parse(string dataConfigurationStr)
        {
            IDictionary<string, string> dict = StringHelper.AnalyzeConfigString(dataConfigurationStr);
            if (dict == null)
            {
                return null;
            }

            DataConfiguration dc = null;
            dc = new MysqlDataConfiguration(dict["IP"], int.Parse(dict["端口"]), dict["用户"], dict["密码"], dict["数据库名"]);

            return dc;
        }

        /// <summary>
        /// Matches on engine kind, IP and database name only. Two configurations that differ in
        /// port, user, password or charset still compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MysqlDataConfiguration myObj = obj as MysqlDataConfiguration;
            if (myObj == null)
            {
                return false;
            }

            bool bb = (this.DataBaseType == myObj.DataBaseType) && (this.IP == myObj.IP) && (this.DataBaseName == myObj.DataBaseName);

            return bb;
        }
    }
}
