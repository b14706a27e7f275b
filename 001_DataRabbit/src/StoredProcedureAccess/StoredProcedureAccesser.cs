/*
 * Runs stored procedures, inside the transaction handed to the constructor when there is one, and
 * returns their output values. Both public methods first let CreateCommand turn the procedure name
 * and SPParameter list into a stored-procedure command. They then pass that command to the shared
 * command executer. Only after execution do they read each non-input parameter back into a fresh
 * dictionary keyed by parameter name.
 */
using System.Collections.Generic;
using System.Data;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Relation;
using ESBasic;

namespace StoredProcedureAccess
{
    internal class StoredProcedureAccesser : BaseTransactionAccesser, ISPAccesser, ITransactionAccesser
    {
        private ICommandExcuter commandExcuter;

        private DbCommandFactory commandFactory;

        public StoredProcedureAccesser(DbCommandFactory factory, IDbTransaction trans) : base(trans)
        {
            this.commandFactory = factory;
            // The executer gets the same factory and transaction, so commands built here run
            // within that transaction when one is given.
            this.commandExcuter = new SqlCommandExecution.CommandExecutor(factory, trans);
        }

        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ExcuteNoneQuery(string procedureName, IList<SPParameter> parameters, out IDictionary<string, object> outputs)
        {
            // Created before anything runs, so callers get an empty dictionary rather than null
            // when there are no parameters.
            outputs = new Dictionary<string, object>();
            IDbCommand command = CreateCommand(procedureName, parameters);
            commandExcuter.ExcuteCommand(command);
            if (parameters != null)
            {
                foreach (IDataParameter parameter in command.Parameters)
                {
                    // Output, InputOutput and ReturnValue parameters are kept; their values are
                    // read after execution, so they hold what the procedure set.
                    if (parameter.Direction != ParameterDirection.Input)
                    {
                        outputs.Add(parameter.ParameterName, parameter.Value);
                    }
                }
            }
        }

        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataSet ExcuteQuery(string procedureName, IList<SPParameter> parameters, out IDictionary<string, object> outputs)
        {
            outputs = new Dictionary<string, object>();
            IDbCommand command = CreateCommand(procedureName, parameters);
            DataSet result = commandExcuter.ExcuteQuery(command);
            if (parameters != null)
            {
                foreach (IDataParameter parameter in command.Parameters)
                {
                    if (parameter.Direction != ParameterDirection.Input)
                    {
                        outputs.Add(parameter.ParameterName, parameter.Value);
                    }
                }
            }
            return result;
        }

        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IDbCommand CreateCommand(string procedureName, IList<SPParameter> parameters)
        {
            IDbCommand command = commandFactory.CreateCommand();
            command.CommandText = procedureName;
            // Makes CommandText a procedure name rather than SQL text; parameters are added in
            // list order, and a null list gives a command with no parameters.
            command.CommandType = CommandType.StoredProcedure;
            if (parameters != null)
            {
                foreach (SPParameter parameter in parameters)
                {
                    command.Parameters.Add(commandFactory.CreateParameter(parameter.Name, parameter.Value, parameter.ParameterDirection, parameter.MaxSize));
                }
            }
            return command;
        }
        
    }
}
