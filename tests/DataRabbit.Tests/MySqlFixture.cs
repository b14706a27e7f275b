/*
 * An xunit class fixture that creates a uniquely named database on the MariaDB server, adds a
 * Person table with a nullable blob column and exposes a factory bound to that database. Dispose
 * drops the database through a separate factory connected to the server's mysql database. Person
 * is the entity mapped to that table, with Id returned as its primary key value.
 */
using System;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;

namespace DataRabbit.Tests
{
    /// <summary>
    /// A database of its own on the MariaDB server that .ci/run starts (DATARABBIT_MYSQL_* set
    /// host, port, user and password), dropped at the end.
    /// </summary>
    public class MySqlFixture : IDisposable
    {
        /// <summary>
        /// These settings are read once when the type loads. Unset variables give local defaults.
        /// </summary>
        public static string Host = Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_HOST") ?? "127.0.0.1";
        public static int Port = int.Parse(Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_PORT") ?? "3306");
        public static string User = Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_USER") ?? "rabbit";
        public static string Password = Environment.GetEnvironmentVariable("DATARABBIT_MYSQL_PASSWORD") ?? "rabbit";

        /// <summary>
        /// Each instance draws its own name, so a test that builds a second fixture gets a
        /// separate, empty database.
        /// </summary>
        public string DatabaseName = "rabbit_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public TransactionScopeFactory Factory;

        public MySqlFixture()
        {
            // The database is created through the server's mysql database, since the new one
            // cannot be connected to before it exists.
            TransactionScopeFactory server = NewFactory("mysql");
            server.NewTransactionScope().NewRelationAccesser().DoCommand("create database " + this.DatabaseName);
            this.Factory = NewFactory(this.DatabaseName);
            // Photo is the only blob column, which the blob-loading and schema tests rely on.
            this.Factory.NewTransactionScope().NewRelationAccesser().DoCommand(
                "create table Person (Id int auto_increment primary key, Name varchar(50), Age int, City varchar(20), Photo blob null)");
        }

        public static TransactionScopeFactory NewFactory(string database)
        {
            TransactionScopeFactory factory = new TransactionScopeFactory();
            factory.DataConfiguration = new MysqlDataConfiguration(Host, Port, User, Password, database, "utf8mb4");
            factory.Initialize();
            return factory;
        }

        public void Dispose()
        {
            NewFactory("mysql").NewTransactionScope().NewRelationAccesser().DoCommand("drop database " + this.DatabaseName);
        }
    }

    public class Person : IEntity<int>
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        public string City { get; set; }
        public byte[] Photo { get; set; }

        public int GetPKeyValue()
        {
            return this.Id;
        }
    }
}
