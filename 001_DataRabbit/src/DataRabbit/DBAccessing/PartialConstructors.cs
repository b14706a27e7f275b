/*
 * Holds the constructors of the database configuration classes, ColumnSchema and PrimaryKey; each
 * one stores its arguments as given, and each configuration also fixes its own DataBaseType. The
 * MySQL and GBase forms take the port second and end with a charset, while the SQL Server form
 * takes the port last and has no charset.
 */
using System;
using System.Collections.Generic;

namespace DataRabbit.DBAccessing
{
    public partial class SqlDataConfiguration
    {
        public SqlDataConfiguration(string dbIP, string userID, string pwd, string dbName, int port)
        {
            this.dataBaseType = DataBaseType.SqlServer;
            this.ip = dbIP;
            this.user = userID;
            this.password = pwd;
            this.dataBaseName = dbName;
            this.port = port;
        }
    }

    public partial class MysqlDataConfiguration
    {
        public MysqlDataConfiguration(string dbIP, int dbPort, string userID, string pwd, string dbName, string charset)
        {
            this.dataBaseType = DataBaseType.MySql;
            this.ip = dbIP;
            this.port = dbPort;
            this.user = userID;
            this.password = pwd;
            this.dataBaseName = dbName;
            this.charset = charset;
        }
    }

    public partial class GBaseDataConfiguration
    {
        public GBaseDataConfiguration(string dbIP, int dbPort, string userID, string pwd, string dbName, string charset)
        {
            // Unlike the two constructors above, this one assigns through the properties rather
            // than the fields, so any logic in their setters runs.
            this.DataBaseType = DataBaseType.GBase;
            this.IP = dbIP;
            this.Port = dbPort;
            this.User = userID;
            this.Password = pwd;
            this.DataBaseName = dbName;
            this.Charset = charset;
        }
    }

    public partial class ColumnSchema
    {
        /// <summary>
        /// This short form sets only the name and type; maxLength, isPrimaryKey and allowNull are
        /// not assigned by this constructor.
        /// </summary>
        public ColumnSchema(string columnName, Type columnType)
        {
            this.columnName = columnName;
            this.columnType = columnType;
        }

        public ColumnSchema(string columnName, Type columnType, int maxLength, bool isPrimaryKey, bool allowNull)
        {
            this.columnName = columnName;
            this.columnType = columnType;
            this.maxLength = maxLength;
            this.isPrimaryKey = isPrimaryKey;
            this.allowNull = allowNull;
        }
    }

    public partial class PrimaryKey
    {
        /// <summary>
        /// Chains to the one-argument constructor with null.
        /// </summary>
        public PrimaryKey() : this(null)
        {
        }
    }
}
