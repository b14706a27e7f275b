/*
 * Provider abstraction for one database type. It creates connections, commands, data adapters and
 * parameters, and formats field names and parameter prefixes through IParameterFormatter. It also
 * maps CLR types to database type names and hands out the operation and exception loggers.
 */
using System;

namespace ProviderAccess
{
    interface DbCommandFactory : DataRabbit.IParameterFormatter
    {
        string GetParameterPrefix();
        string GetName();
        DataRabbit.DBAccessing.DataBaseType DataBaseType { get; }
        System.Data.IDbCommand CreateCommand();
        System.Data.IDbConnection CreateConnection();
        System.Data.IDbDataAdapter CreateDataAdapter();
        
        string CreatSelectAutoIncreasedColumnClause(string autoIncreasedColumn);

        /// <summary>
        /// Fullest parameter overload: type, size, source column and database type name. The other
        /// overloads take fewer of these settings, and one takes a ColumnSchema instead.
        /// </summary>
        System.Data.IDbDataParameter CreateParameter(string name, object value, System.Data.ParameterDirection direction, System.Type type, int size, string sourceColumn, string dbTypeName);
        System.Data.IDbDataParameter CreateParameter(string name, object value, System.Data.ParameterDirection direction);
        System.Data.IDbDataParameter CreateParameter(string name, object value, System.Data.ParameterDirection direction, int size);         
        System.Data.IDbDataParameter CreateParameter(DataRabbit.DBAccessing.ColumnSchema column, object value);    
       
        
         
        string GetDbTypeName(System.Type type);
        System.Data.IDbDataAdapter CreateDataAdapter(string commandText, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction);

        DataRabbit.DBAccessing.IDBOperationLogger GetOperationLogger();
        DataRabbit.DBAccessing.IDBExceptionLogger GetExceptionLogger();
    }
}
