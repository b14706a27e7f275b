/*
 * Runs the ORM and relation accessers against a real SQLite file that is made new for each test in
 * the temp folder. InANewFile sets up and initialises the factory, creates the ChatRecord table
 * through a relation accesser, and runs the test body. It then clears the SQLite connection pools
 * and deletes the file. The tests cover inserting, deleting without commit, counting, key lookups,
 * filtered and paged reads, and a second table mapped to the same entity under another key. They
 * also cover whether threads that ask for the same table names share one table accesser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;
using DataRabbit.DBAccessing.ORM;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DataRabbit.Tests
{
    public class SqliteTests
    {
        /// <summary>Runs a test against a new SQLite file that holds the ChatRecord table, and deletes the file afterwards.</summary>
        private static void InANewFile(Action<TransactionScopeFactory> test)
        {
            // A GUID in "N" form gives each run its own file name, so tests running side by side
            // do not share a database.
            string file = Path.Combine(Path.GetTempPath(), "rabbit_" + Guid.NewGuid().ToString("N") + ".db");
            TransactionScopeFactory factory = new TransactionScopeFactory();
            factory.DataConfiguration = new SqliteDataConfiguration { DataBaseName = file };
            factory.Initialize();
            try
            {
                factory.NewTransactionScope().NewRelationAccesser().DoCommand("create table ChatRecord (Id integer primary key autoincrement, Speaker text, Content text)");
                test(factory);
            }
            finally
            {
                // Pooled connections can hold the file open, so every pool is cleared before
                // File.Delete; being in finally, this also runs when the test fails.
                SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        [Fact]
        public void EntitiesAreWrittenReadAndRolledBackInAFile()
        {
            InANewFile(factory =>
            {
                // Changes in a scope made with true persist only when Commit is called: the second
                // scope deletes Id 2 without committing, and the count below stays 3.
                using (TransactionScope scope = factory.NewTransactionScope(true))
                {
                    IOrmAccesser<ChatRecord> records = scope.NewOrmAccesser<ChatRecord>();
                    // The quotes here and the backslash below check that text values come back
                    // from the file exactly as written.
                    records.Insert(new ChatRecord { Id = 1, Speaker = "anna", Content = "it's 'quoted'" });
                    records.Insert(new List<ChatRecord> { new ChatRecord { Id = 2, Speaker = "bob", Content = "b" }, new ChatRecord { Id = 3, Speaker = "anna", Content = "c\\d" } });
                    scope.Commit();
                }
                using (TransactionScope scope = factory.NewTransactionScope(true))
                {
                    scope.NewOrmAccesser<ChatRecord>().Delete(2);
                }

                IOrmAccesser<ChatRecord> reader = factory.NewTransactionScope().NewOrmAccesser<ChatRecord>();
                Assert.Equal(3, reader.GetCount());
                Assert.Equal("it's 'quoted'", reader.GetOne(1).Content);
                // Speaker "anna" matches Ids 1 and 3; one row ordered by Id descending gives Id 3,
                // the one holding "c\\d".
                Assert.Equal("c\\d", reader.GetMuch(new SimpleFilterTree(new Filter("Speaker", "anna")), 1, new Orderby("Id", false))[0].Content);
                int count;
                // Of the three rows, the page asked for holds Id 3 alone, while count still
                // reports all three rows.
                ChatRecord[] page = reader.GetPage(2, 1, "Id", true, out count);
                Assert.Equal(3, count);
                Assert.Equal(3, Assert.Single(page).Id);
            });
        }

        [Fact]
        public void CustomTableOfAnEntityGetsItsOwnKey()
        {
            InANewFile(factory =>
            {
                // ChatArchive makes Speaker its primary key, where ChatRecord keys on Id.
                factory.NewTransactionScope().NewRelationAccesser().DoCommand("create table ChatArchive (Speaker text primary key, Id integer, Content text)");
                factory.NewTransactionScope().NewOrmAccesser<ChatRecord>().Insert(new ChatRecord { Id = 1, Speaker = "anna", Content = "a" });

                // Naming the table maps ChatRecord onto ChatArchive, so GetOne looks up by that
                // table's key, Speaker; the default accesser still looks up ChatRecord by Id.
                IOrmAccesser<ChatRecord> archive = factory.NewTransactionScope().NewOrmAccesser<ChatRecord>("ChatArchive");
                archive.Insert(new ChatRecord { Id = 7, Speaker = "bob", Content = "b" });
                Assert.Equal(7, archive.GetOne("bob").Id);
                Assert.Equal("anna", factory.NewTransactionScope().NewOrmAccesser<ChatRecord>().GetOne(1).Speaker);
            });
        }

        [Fact]
        public void ThreadsAskingForTheSameTablesShareOneAccesserEach()
        {
            InANewFile(factory =>
            {
                // Each of the 8 workers keeps the last accesser it got; going through the same
                // 2000 names makes the workers race on each table name.
                DataRabbit.DBAccessing.Relation.ITableAccesser[] last = new DataRabbit.DBAccessing.Relation.ITableAccesser[8];
                System.Threading.Tasks.Parallel.For(0, 8, t =>
                {
                    for (int i = 0; i < 2000; i++)
                    {
                        last[t] = factory.NewTransactionScope().NewTableAccesser("Table" + i);
                    }
                });
                // Every worker's last accesser, for "Table1999", must be one and the same
                // instance, so concurrent requests for a table share the accesser made once.
                Assert.All(last, a => Assert.Same(last[0], a));
            });
        }
    }

    /// <summary>
    /// Its properties carry the same names as the columns of ChatRecord and ChatArchive.
    /// </summary>
    public class ChatRecord
    {
        public int Id { get; set; }
        public string Speaker { get; set; }
        public string Content { get; set; }
    }
}
