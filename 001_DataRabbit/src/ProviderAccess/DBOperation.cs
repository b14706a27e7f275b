/*
 * Holds one database's name, connection string, command timeout, loggers and ADO.NET provider
 * factory, and builds connections, commands, adapters and parameters from them. Engine classes
 * derive from it and supply the quoting, the identity query and the engine type. Every parameter
 * overload ends in the three-argument CreateParameter, so prefixing and null handling happen in
 * one place. GetDbTypeName gives a shared type vocabulary that engines may rename, as the SQL
 * Server one does for text and blob.
 */
using System;
using System.Data;
using System.Data.Common;
using DataRabbit.DBAccessing;

namespace ProviderAccess
{
    /// <summary>
    /// The DbCommandFactory of one database over an ADO.NET provider: connections on the
    /// connection string, commands with the command timeout, adapters with a command builder, and
    /// parameters named with the engine's prefix.
    /// </summary>
    internal abstract class DBOperation : DbCommandFactory
    {
        private string dbName;
        private string connectionString;
        private int commandTimeoutSecs;
        private IDBOperationLogger operationLogger;
        private IDBExceptionLogger exceptionLogger;
        private DbProviderFactory providerFactory;

        protected DBOperation(string dbName, string connectionString, int commandTimeoutSecs, IDBOperationLogger operationLogger, IDBExceptionLogger exceptionLogger, DbProviderFactory providerFactory)
        {
            this.dbName = dbName;
            this.connectionString = connectionString;
            this.commandTimeoutSecs = commandTimeoutSecs;
            this.operationLogger = operationLogger;
            this.exceptionLogger = exceptionLogger;
            this.providerFactory = providerFactory;
        }

        public abstract DataBaseType DataBaseType { get; }

        public abstract string FormatFiledSafely(string filed);

        public abstract string CreatSelectAutoIncreasedColumnClause(string autoIncreasedColumn);

        /// <summary>
        /// Virtual, so an engine with another parameter marker can override it. GetParameterPrefix
        /// and CreateParameter both read it.
        /// </summary>
        public virtual string ParameterPrefix
        {
            get { return "@"; }
        }

        public string GetParameterPrefix()
        {
            return this.ParameterPrefix;
        }

        public string GetName()
        {
            return this.dbName;
        }

        public IDBOperationLogger GetOperationLogger()
        {
            return this.operationLogger;
        }

        public IDBExceptionLogger GetExceptionLogger()
        {
            return this.exceptionLogger;
        }

        /// <summary>
        /// The connection is only configured here, not opened.
        /// </summary>
        public IDbConnection CreateConnection()
        {
            DbConnection connection = this.providerFactory.CreateConnection();
            connection.ConnectionString = this.connectionString;
            return connection;
        }

        public IDbCommand CreateCommand()
        {
            // Every command carries the configured timeout in seconds. For example, 30 lets a
            // statement run 30 seconds before the provider stops it, and 0 means no limit in
            // ADO.NET.
            DbCommand command = this.providerFactory.CreateCommand();
            command.CommandTimeout = this.commandTimeoutSecs;
            return command;
        }

        /// <summary>
        /// DbProviderFactory returns null here when a provider has no adapter, so this method is
        /// virtual. The SQLite operation returns its own DbDataAdapter subclass instead.
        /// </summary>
        public virtual IDbDataAdapter CreateDataAdapter()
        {
            return this.providerFactory.CreateDataAdapter();
        }

        /// <summary>
        /// An adapter whose command builder writes the insert, update and delete commands that
        /// Update needs from the select text.
        /// </summary>
        public IDbDataAdapter CreateDataAdapter(string commandText, IDbConnection connection, IDbTransaction transaction)
        {
            IDbDataAdapter adapter = this.CreateDataAdapter();
            IDbCommand select = this.CreateCommand();
            select.CommandText = commandText;
            select.Connection = connection;
            select.Transaction = transaction;
            adapter.SelectCommand = select;
            // Setting DataAdapter hooks the builder to the adapter's RowUpdating event, so the
            // builder need not be kept. When Update runs, it derives insert, update and delete
            // from the select text, which needs a key or unique column in the selected table. The
            // cast needs the adapter to derive from DbDataAdapter.
            DbCommandBuilder builder = this.providerFactory.CreateCommandBuilder();
            builder.DataAdapter = (DbDataAdapter)adapter;
            return adapter;
        }

        public IDbDataParameter CreateParameter(string name, object value, ParameterDirection direction)
        {
            DbParameter parameter = this.providerFactory.CreateParameter();
            // The prefix is added only when missing. For example, "Id" becomes "@Id", and "@Id"
            // stays as it is.
            parameter.ParameterName = name.StartsWith(this.ParameterPrefix) ? name : this.ParameterPrefix + name;
            // Null becomes DBNull because ADO.NET treats a parameter with a null Value as not
            // supplied.
            parameter.Value = value ?? DBNull.Value;
            parameter.Direction = direction;
            return parameter;
        }

        public IDbDataParameter CreateParameter(string name, object value, ParameterDirection direction, int size)
        {
            IDbDataParameter parameter = this.CreateParameter(name, value, direction);
            parameter.Size = size;
            return parameter;
        }

        public IDbDataParameter CreateParameter(string name, object value, ParameterDirection direction, Type type, int size, string sourceColumn, string dbTypeName)
        {
            IDbDataParameter parameter = this.CreateParameter(name, value, direction, size);
            parameter.SourceColumn = sourceColumn;
            return parameter;
        }

        public IDbDataParameter CreateParameter(ColumnSchema column, object value)
        {
            // The column name serves as both parameter name and SourceColumn. This lets
            // DataHelper.FillCommandParameterValue later fill the value from the entity property
            // of that name.
            return this.CreateParameter(column.ColumnName, value, ParameterDirection.Input, column.ColumnType, column.MaxLength, column.ColumnName, column.SqlDbType);
        }

        /// <summary>
        /// The column type for a CLR type, in the SQL that the engines share; strings and byte
        /// arrays get the engine's long forms.
        /// </summary>
        public virtual string GetDbTypeName(Type type)
        {
            // Nullable types are unwrapped first. For example, int? gives "int".
            type = Nullable.GetUnderlyingType(type) ?? type;
            // Enums are checked before the type-code switch because GetTypeCode would report their
            // underlying integer type. Every enum, even a long-based one, becomes "int".
            if (type.IsEnum)
            {
                return "int";
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return "bit";
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    return "smallint";
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    return "int";
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return "bigint";
                case TypeCode.Single:
                    return "real";
                case TypeCode.Double:
                    return "float";
                case TypeCode.Decimal:
                    return "decimal(18,4)";
                case TypeCode.DateTime:
                    return "datetime";
                case TypeCode.String:
                    return "text";
            }
            // Types outside the switch, such as Char, Guid or DateTimeOffset, fall to
            // varchar(255). The exception is byte[], which becomes "blob".
            return type == typeof(byte[]) ? "blob" : "varchar(255)";
        }
    }
}
