/*
 * Reads and writes one database table through formatted statements and a data adapter, sharing an
 * optional transaction with its command executer. Statement text comes from resource format
 * strings filled with the table name and a caller's where clause, then runs through the executer
 * for deletes, queries and counts. Writes go the other way: GetEmptyTable supplies a table with
 * the target schema, rows are filled in, and CommitData pushes the table's pending changes with a
 * data adapter on the transaction's connection or on a fresh one.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using ESBasic;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Relation;

namespace TableAccess

{
    internal class TableAccesser : BaseTransactionAccesser , ITableAccesser, ITransactionAccesser 
    {

        private DbCommandFactory commandFactory;

        private ICommandExcuter commandExcuter;

        private string tableName;

        public TableAccesser(DbCommandFactory factory, string tableName, IDbTransaction trans) : base(trans)
        {
            this.commandFactory = factory;
            this.tableName = tableName;
            this.commandExcuter = new SqlCommandExecution.CommandExecutor(factory, trans);
        }

        public string TableName
        {

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return tableName;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Insert(DataRow row)
        {
            // Rows are copied by column position, so the incoming row needs at least as many
            // columns as the empty table, in the same order; a row with fewer columns makes the
            // indexer throw.
            DataTable dataTable = GetEmptyTable();
            try
            {
                try
                {
                    DataRow dataRow = dataTable.NewRow();
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        dataRow[i] = row[i];
                    }
                    dataTable.Rows.Add(dataRow);
                    CommitData(dataTable);
                }
                catch
                {
                    throw;
                }
            }
            finally
            {
                // Runs whether or not CommitData succeeded, leaving the table with no rows and no
                // pending changes.
                dataTable.Rows.Clear();
                dataTable.AcceptChanges();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(string whereClause)
        {
            string text = string.Format(Vq0m7alQmeWkmPlUtpi.ResourceDecoder.LoadResourceString(7970), tableName, whereClause);
            commandExcuter.DoCommand(text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // string.Format renders a null argument as an empty string, so the where-clause slot
            // is left empty.
            Delete(null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataRow GetOne(string whereClause)
        {
            DataSet dataSet = Get(whereClause);
            DataRow result = null;
            // Only the first table of the result is checked; with no matching rows the method
            // returns null, and with several it returns just the first.
            if (dataSet.Tables[0].Rows.Count > 0)
            {
                result = dataSet.Tables[0].Rows[0];
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataSet Get(string whereClause)
        {
            string cmdText = string.Format(Vq0m7alQmeWkmPlUtpi.ResourceDecoder.LoadResourceString(8012), tableName, whereClause);
            IDbCommand dbCommand = commandFactory.CreateCommand();
            dbCommand.CommandText = cmdText;
            return commandExcuter.ExcuteQuery(dbCommand);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CommitData(DataTable table)
        {
            string selectText = string.Format(Vq0m7alQmeWkmPlUtpi.ResourceDecoder.LoadResourceString(1866), tableName);
            IDbConnection dbConnection;
            // Inside a transaction the adapter must use that transaction's connection; otherwise
            // the factory supplies a new connection.
            if (transaction != null)
            {
                dbConnection = transaction.Connection;
            }
            else
            {
                dbConnection = commandFactory.CreateConnection();
            }
            DataSet dataSet = GetDataSet(table);
            IDbDataAdapter dbDataAdapter = commandFactory.CreateDataAdapter(selectText, dbConnection, transaction);
            dbDataAdapter.Update(dataSet);
            // Marks every row unchanged after the update, so committing the same table a second
            // time does not send those rows again.
            table.AcceptChanges();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataTable GetEmptyTable()
        {
            return commandExcuter.GetEmptyTable(tableName);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DataSet GetDataSet(DataTable table)
        {
            DataSet dataSet;
            // A DataTable can belong to only one DataSet, so a table already in one is used
            // through that set, because adding it to a new set would throw.
            if (table.DataSet != null)
            {
                dataSet = table.DataSet;
            }
            else
            {
                dataSet = new DataSet();
                dataSet.Tables.Add(table);
            }
            return dataSet;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetRecordsCount(string whereClause)
        {
            if (whereClause == null)
            {
                // Guards the format call; the scalar result is turned into text and parsed, so a
                // count of 42 comes back as the int 42.
                whereClause = "";
            }
            string text = string.Format(Vq0m7alQmeWkmPlUtpi.ResourceDecoder.LoadResourceString(8058), tableName, whereClause);
            return int.Parse(commandExcuter.DoScalar(text).ToString());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataRow NewRow()
        {
            DataTable dataTable = GetEmptyTable();
            DataRow result = dataTable.NewRow();
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                // Every column is set to DBNull, replacing any column defaults; the row stays
                // detached and is not added to the table.
                result[i] = DBNull.Value;
            }
            return result;
        }
        
    }
}
