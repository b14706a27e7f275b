/*
 * Runs one SQL statement that returns no rows against SQL Server. Each call opens a new connection
 * from the stored connection string and closes it in a finally block, whether or not the statement
 * throws.
 */
using System.Data;
using System.Data.SqlClient;
using DataRabbit.DBAccessing.Mapping;
using DataRabbit.DBAccessing;
using System.Runtime.CompilerServices;

namespace DataRabbit.DBAccessing.Application
{
    public class DBServerAccesser
    {
        private string connectionString;

        public DBServerAccesser(string connectionString)
        {
            this.connectionString = connectionString;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DoCommand(string commandText)
        {
            IDbCommand command = new SqlCommand();
            command.CommandText = commandText;
            command.Connection = new SqlConnection(connectionString);

            try
            {
                command.Connection.Open();
                
                command.ExecuteNonQuery(); 
                              
            }
            finally
            {
                // If Open itself threw, the connection never reached the Open state, so Close is
                // attempted only when it did.
                if (command.Connection.State == ConnectionState.Open)
                {
                    command.Connection.Close();
                }
            }          
        }
    
    }
}
