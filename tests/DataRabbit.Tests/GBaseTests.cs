/*
 * Tests the GBase configuration against the MariaDB server. One test round-trips a
 * GBaseDataConfiguration through its text. The other creates a throwaway database through the
 * server's mysql database and inserts an Account in a committed transaction. It then updates that
 * Account in a transaction that is disposed without Commit and expects the original balance on
 * reading it back. The database is dropped in finally, so a failed assertion does not leave it
 * behind.
 */
using System;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;
using DataRabbit.DBAccessing.ORM;
using Xunit;

namespace DataRabbit.Tests
{
    /// <summary>
    /// GBase 8a speaks MySQL's protocol and dialect: these run on the MariaDB server that .ci/run
    /// starts (DATARABBIT_MYSQL_* set host, port, user and password), in a database of their own.
    /// </summary>
    public class GBaseTests
    {
        private static TransactionScopeFactory NewFactory(string database)
        {
            TransactionScopeFactory factory = new TransactionScopeFactory();
            factory.DataConfiguration = new GBaseDataConfiguration(Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_HOST") ?? "127.0.0.1",
                int.Parse(Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_PORT") ?? "3306"), Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_USER") ?? "rabbit",
                Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_PASSWORD") ?? "rabbit", database, "utf8mb4");
            factory.Initialize();
            return factory;
        }

        [Fact]
        public void ConfigurationReadsItsOwnText()
        {
            // The password contains a colon, and the text form must keep it intact for Parse to
            // return it unchanged.
            GBaseDataConfiguration config = new GBaseDataConfiguration("10.0.0.5", 5258, "gbase", "p:w", "shop", "utf8");
            GBaseDataConfiguration parsed = (GBaseDataConfiguration)GBaseDataConfiguration.Parse(config.ToString());
            Assert.Equal(config, parsed);
            Assert.Equal(5258, parsed.Port);
            Assert.Equal("p:w", parsed.Password);
        }

        [Fact]
        public void EntitiesAreWrittenAndReadInATransaction()
        {
            // A random twelve-hex-digit suffix keeps runs from clashing with one another or with
            // leftover databases.
            string database = "rabbit_gbase_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The new database does not exist yet, so the create command goes through a factory
            // bound to the mysql database.
            NewFactory("mysql").NewTransactionScope().NewRelationAccesser().DoCommand("create database " + database);
            try
            {
                TransactionScopeFactory factory = NewFactory(database);
                factory.NewTransactionScope().NewRelationAccesser().DoCommand("create table Account (Id int auto_increment primary key, Name varchar(50), Balance int)");
                using (TransactionScope scope = factory.NewTransactionScope(true))
                {
                    Account account = new Account { Name = "anna", Balance = 10 };
                    scope.NewOrmAccesser<Account>().Insert(account);
                    // Insert writes the auto_increment key back into the entity, and the fresh
                    // table starts at 1.
                    Assert.Equal(1, account.Id);
                    scope.Commit();
                }
                using (TransactionScope scope = factory.NewTransactionScope(true))
                {
                    // There is no Commit here. Leaving the using block disposes the scope, and the
                    // later read expects Balance still at 10, so the update must be undone.
                    scope.NewOrmAccesser<Account>().Update(new ColumnUpdating("Balance", 99), new Filter("Id", 1));
                }

                IOrmAccesser<Account> reader = factory.NewTransactionScope().NewOrmAccesser<Account>();
                Assert.Equal(10, reader.GetOne(1).Balance);
            }
            finally
            {
                NewFactory("mysql").NewTransactionScope().NewRelationAccesser().DoCommand("drop database " + database);
            }
        }
    }

    public class Account
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Balance { get; set; }
    }
}
