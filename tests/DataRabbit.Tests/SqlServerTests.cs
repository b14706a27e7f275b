/*
 * Builds a TransactionScopeFactory from a SqlDataConfiguration and checks only what it produces,
 * without opening a connection: the connection string of a created connection, and the T-SQL text
 * from the context's command creator. NewFactory assigns the configuration before calling
 * Initialize. Only after that does each test reach the connection factory or the command creator
 * through GetContext.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;
using DataRabbit.DBAccessing.ORM;
using Xunit;

namespace DataRabbit.Tests
{
    /// <summary>
    /// No SQL Server runs here: these check the connection string and the T-SQL text that a
    /// factory set up as a caller does would send.
    /// </summary>
    public class SqlServerTests
    {
        /// <summary>
        /// Assigns the configuration first and calls Initialize after, the order both tests depend
        /// on before GetContext is used.
        /// </summary>
        private static TransactionScopeFactory NewFactory(SqlDataConfiguration config)
        {
            TransactionScopeFactory factory = new TransactionScopeFactory();
            factory.DataConfiguration = config;
            factory.Initialize();
            return factory;
        }

        [Fact]
        public void PoolOptionsStayOutOfTheDatabaseName()
        {
            // Port 1444 is passed apart from the host name; it must end up joined into DataSource
            // as "db.local,1444", and the pool options must not run into InitialCatalog.
            SqlDataConfiguration config = new SqlDataConfiguration("db.local", "sa", "pw", "shop", 1444);
            config.MinPoolSize = 5;
            config.MaxPoolSize = 50;
            // The created connection is used only for its ConnectionString, which
            // SqlConnectionStringBuilder parses back into keys; it is never opened, so no server
            // is needed.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(NewFactory(config).GetContext().GetConnectionFactory().CreateConnection().ConnectionString);
            Assert.Equal("shop", builder.InitialCatalog);
            Assert.Equal("db.local,1444", builder.DataSource);
            Assert.Equal(5, builder.MinPoolSize);
            Assert.Equal(50, builder.MaxPoolSize);
        }

        [Fact]
        public void CommandsAreWrittenInTransactSql()
        {
            ICommandCreator creator = NewFactory(new SqlDataConfiguration("db.local", "sa", "pw", "shop")).GetContext().GetCommandCreator();
            DataSchema schema = new DataSchema();
            schema.AddColumnSchema(new ColumnSchema("Id", typeof(int), 0, true, false));
            schema.AddColumnSchema(new ColumnSchema("Name", typeof(string), 50, false, true));
            Assert.Equal("select SCOPE_IDENTITY()", creator.CreatSelectAutoIncreasedColumnClause("Id"));
            // Traced: count 3 becomes top 3, ReadUncommitted becomes the with (nolock) hint, the
            // filter value becomes parameter @Para_0, and Orderby("Id", false) becomes desc.
            Assert.Equal("select top 3 * from [Account] with (nolock) where [Name] = @Para_0 order by [Id] desc",
                creator.CreateQueryCommand(new SimpleFilterTree(new Filter("Name", "a")), schema, "Account", IsolationLevel.ReadUncommitted, 3, new List<Orderby> { new Orderby("Id", false) }).CommandText);

            // Two single filters joined by Or: each side is bracketed, and the parameters are
            // numbered in order, @Para_0 then @Para_1.
            IFilterTree either = new ComplexFilterTree(LogicType.Or, new SingleFilterTree(new Filter("Name", "a")), new SingleFilterTree(new Filter("Name", "b")));
            schema.IsSqlServer2005OrHigh = true;
            // PageQuery(10, 2, ...) gives rows 21 to 30 through ROW_NUMBER over the key column Id
            // ascending: RowNumber__ > 2*10 and <= 3*10.
            Assert.Equal("select * from (select *, ROW_NUMBER() OVER (order by [Id] asc) as RowNumber__ from [Account] where ([Name] = @Para_0) or ([Name] = @Para_1)) as PageTable__ where RowNumber__ > 20 and RowNumber__ <= 30 order by RowNumber__",
                creator.CreateQueryPageCommand(new PageQuery(10, 2, either), schema, "Account", IsolationLevel.ReadCommitted).CommandText);
            // Without ROW_NUMBER, the same page is the top 10 rows whose Id is not among the first
            // 20 by Id; the filter appears twice and both copies reuse @Para_0 and @Para_1.
            schema.IsSqlServer2005OrHigh = false;
            Assert.Equal("select top 10 * from [Account] where (([Name] = @Para_0) or ([Name] = @Para_1)) and [Id] not in (select top 20 [Id] from [Account] where ([Name] = @Para_0) or ([Name] = @Para_1) order by [Id] asc) order by [Id] asc",
                creator.CreateQueryPageCommand(new PageQuery(10, 2, either), schema, "Account", IsolationLevel.ReadCommitted).CommandText);
        }
    }
}
