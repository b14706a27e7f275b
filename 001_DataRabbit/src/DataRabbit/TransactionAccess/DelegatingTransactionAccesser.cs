/*
 * Runs relation-style SQL inside an existing transaction. Plain SQL strings go straight to a
 * CommandExecutor built from the same factory and transaction, while parameterized queries are
 * assembled here first. The factory supplies the database-specific parameter prefix and the
 * command and parameter objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ESBasic.Helpers;
using DataRabbit.DBAccessing;
using ESBasic;
using DataRabbit.DBAccessing.Relation;
using System.Runtime.CompilerServices;

namespace DataRabbit.TransactionAccess
{
    internal class DelegatingTransactionAccesser : DataRabbit.DBAccessing.BaseTransactionAccesser, IRelationAccesser, ITransactionAccesser
    {
        private DbCommandFactory commandFactory;
        private ICommandExcuter commandExcuter;

        public DelegatingTransactionAccesser(DbCommandFactory factory, IDbTransaction trans) : base(trans)
        {
            this.commandFactory = factory;
            // The executor receives the same transaction as the base class, so every command
            // issued through this object joins that transaction.
            this.commandExcuter = new SqlCommandExecution.CommandExecutor(factory, trans);
        }

        #region IRelationAccesser 成员


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoCommand(string sqlStr)
        {
            this.commandExcuter.DoCommand(sqlStr);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataSet DoQuery(string sqlStr)
        {
            return this.commandExcuter.DoQuery(sqlStr);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataSet ExcuteRegularQuery(string sql, string parameterPrefix, IDictionary<string, Object> paraMap)
        {
            // Every occurrence of the caller's prefix anywhere in the text is replaced; with "@"
            // given and a factory prefix of ":", "Id = @id" becomes "Id = :id".
            string sqlStr = sql.Replace(parameterPrefix, this.commandFactory.ParameterPrefix);
            IDbCommand command = this.commandFactory.CreateCommand();
            command.CommandText = sqlStr;
            // Each map entry becomes one input parameter whose name is the key exactly as given.
            foreach (string key in paraMap.Keys)
            {
                IDbDataParameter para = this.commandFactory.CreateParameter(key, paraMap[key], ParameterDirection.Input);
                command.Parameters.Add(para);
            }

            return this.commandExcuter.ExcuteQuery(command);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object DoScalar(string sqlStr)
        {
            return this.commandExcuter.DoScalar(sqlStr);
        }

        #endregion
    }
}
