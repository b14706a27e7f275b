/*
 * Runs commands, queries and scalar lookups, either on a fresh connection per call or on the
 * connection of a transaction given at construction. Each execution method logs the command text
 * through the operation logger before running it. On any exception it passes the text and
 * parameters to the exception logger and rethrows the original. The Do... methods wrap raw SQL in
 * a factory command and pass it to the matching Excute or Execute method.
 */
using System;
using System.Data;
using DataRabbit.DBAccessing;

namespace SqlCommandExecution
{
    internal class CommandExecutor : ICommandExcuter
    {
        private IDbTransaction trans;
        private DbCommandFactory dbClient;
        private IDBExceptionLogger exceptionLogger;
        private IDBOperationLogger operationLogger;

        /// <summary>
        /// Both loggers are read from the factory once, at construction, and used for every later
        /// call.
        /// </summary>
        public CommandExecutor(DbCommandFactory factory, IDbTransaction trans)
        {
            this.dbClient = factory;
            this.trans = trans;
            this.operationLogger = factory.GetOperationLogger();
            this.exceptionLogger = factory.GetExceptionLogger();
        }

        /// <summary>
        /// True exactly when a non-null transaction was passed to the constructor.
        /// </summary>
        public bool InTransaction
        {
            get
            {
                if (this.trans == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Without a transaction, each call opens its own connection and closes it in finally, even
        /// when execution fails. With one, the transaction's connection is reused and left open for
        /// its owner.
        /// </summary>
        public void ExcuteCommand(IDbCommand command)
        {
            try
            {
                this.operationLogger.LogAllAction(command.CommandText);
                if (this.trans == null)
                {
                    command.Connection = this.dbClient.CreateConnection();
                    try
                    {
                        command.Connection.Open();
                        command.ExecuteNonQuery();
                    }
                    finally
                    {
                        // Checking State avoids calling Close on a connection whose Open failed.
                        if (command.Connection.State == ConnectionState.Open)
                        {
                            command.Connection.Close();
                        }
                    }
                }
                else
                {
                    command.Connection = this.trans.Connection;
                    command.Transaction = this.trans;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception oEx)
            {
                this.exceptionLogger.LogException(oEx, ResourceDecoder.LoadResourceString(1552), command.CommandText, command.Parameters);
                // A bare throw keeps the original exception and stack trace after logging.
                throw;
            }
          
        }

        /// <summary>
        /// Unlike the other two execution methods, this never opens the connection. Standard
        /// ADO.NET data adapters open a closed connection for Fill and close it again afterwards,
        /// while an already open transaction connection stays open.
        /// </summary>
        public DataSet ExcuteQuery(IDbCommand command)
        {
            try
            {
                this.operationLogger.LogAllAction(command.CommandText);
                command.Connection = ((this.trans == null) ? this.dbClient.CreateConnection() : this.trans.Connection);
                // Set even when trans is null, so the command carries no transaction when used
                // outside one.
                command.Transaction = this.trans;
                DataSet dataSet = new DataSet();
                IDbDataAdapter iDbDataAdapter = this.dbClient.CreateDataAdapter();
                iDbDataAdapter.SelectCommand = command;
                iDbDataAdapter.Fill(dataSet);
                return dataSet;
            }
            catch (Exception ex)
            {
                this.exceptionLogger.LogException(ex, ResourceDecoder.LoadResourceString(1658), command.CommandText, command.Parameters);
                throw;
            }
            
        }

        /// <summary>
        /// Returns the first column of the first row, with the same connection handling as
        /// ExcuteCommand.
        /// </summary>
        public object ExecuteScalar(IDbCommand command)
        {
            try
            {
                this.operationLogger.LogAllAction(command.CommandText);
                if (this.trans != null)
                {
                    command.Connection = this.trans.Connection;
                    command.Transaction = this.trans;
                    return command.ExecuteScalar();
                }
                command.Connection = this.dbClient.CreateConnection();
                try
                {
                    command.Connection.Open();
                    return command.ExecuteScalar();
                }
                finally
                {
                    if (command.Connection.State == ConnectionState.Open)
                    {
                        command.Connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                this.exceptionLogger.LogException(ex, ResourceDecoder.LoadResourceString(1760), command.CommandText, command.Parameters);
                throw;
            }
            
        }

        public object DoScalar(string sql)
        {
            // The command gets no parameters, so the SQL text must be complete on its own.
            IDbCommand dbCommand = this.dbClient.CreateCommand();
            dbCommand.CommandText = sql;
            return this.ExecuteScalar(dbCommand);
        }

        public void DoCommand(string sql)
        {
            IDbCommand command = this.dbClient.CreateCommand();
            command.CommandText = sql;
            this.ExcuteCommand(command);
        }

        public DataSet DoQuery(string sql)
        {
            IDbCommand command = this.dbClient.CreateCommand();
            command.CommandText = sql;
            DataSet result = this.ExcuteQuery(command);
            return result;
        }

        public DataTable GetEmptyTable(string tableName)
        {
            string sql = string.Format(ResourceDecoder.LoadResourceString(1866), tableName);
            // Runs the formatted resource query and returns only its first result table; if the
            // query yields no result set, Tables[0] throws.
            return this.DoQuery(sql).Tables[0];
        }
    }
}
