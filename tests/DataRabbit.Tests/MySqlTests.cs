/*
 * Integration tests for the ORM, relation, stored procedure, schema and cache accessors against
 * the fixture's database. The constructor runs before each test, truncates Person and inserts the
 * same four rows. Each test therefore starts from ann (30, Oslo), bob (20, Oslo), cid (40, Rome,
 * with a photo) and o'neil\ (25, Rome), and the counts and orders asserted below are worked out
 * from those rows.
 */
using System.Collections.Generic;
using System.Data;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;
using DataRabbit.DBAccessing.ORM;
using DataRabbit.DBAccessing.Relation;
using Xunit;

namespace DataRabbit.Tests
{
    public class MySqlTests : IClassFixture<MySqlFixture>
    {
        private TransactionScopeFactory factory;

        public MySqlTests(MySqlFixture fixture)
        {
            this.factory = fixture.Factory;
            IOrmAccesser<Person> accesser = this.Orm();
            accesser.ClearByTruncate();
            // The quote and the trailing backslash in the last name check that the value is
            // written and read back unchanged.
            accesser.Insert(new List<Person>
            {
                new Person { Name = "ann", Age = 30, City = "Oslo" },
                new Person { Name = "bob", Age = 20, City = "Oslo" },
                new Person { Name = "cid", Age = 40, City = "Rome", Photo = new byte[] { 1, 2, 3 } },
                new Person { Name = "o'neil\\", Age = 25, City = "Rome" },
            });
        }

        private IOrmAccesser<Person> Orm()
        {
            // Each call makes a new scope without the true argument that the transaction tests
            // pass.
            return this.factory.NewTransactionScope().NewOrmAccesser<Person>();
        }

        [Fact]
        public void ProviderGivesMasterAndSlaveFactories()
        {
            // A second fixture gives an empty database, so the single row inserted below is the
            // only row counted.
            MySqlFixture fixture = new MySqlFixture();
            try
            {
                DataConfiguration config = fixture.Factory.DataConfiguration;
                TransactionScopeFactoryProvider<string, string> provider = new TransactionScopeFactoryProvider<string, string>();
                // Two master keys share one configuration, and the assertion below expects a
                // single master factory for them.
                provider.MasterDataConfigurationDictionary = new Dictionary<string, DataConfiguration> { { "a", config }, { "b", config } };
                provider.SlaveSuitDictionary = new Dictionary<string, IDictionary<string, DataConfiguration>> { { "s1", new Dictionary<string, DataConfiguration> { { "a", config } } } };
                provider.Initialize();

                Assert.Single(provider.GetAllMasterFactories());
                Assert.Single(provider.GetAllSlaveFactories("s1"));
                provider.GetFactory("a", true).NewTransactionScope().NewOrmAccesser<Person>().Insert(new Person { Name = "m" });
                // The row written through the master factory for key a is counted through the
                // slave factory for the same key, since both use the same configuration.
                Assert.Equal(1, provider.GetFactory("a", false).NewTransactionScope().NewOrmAccesser<Person>().GetCount());
            }
            finally
            {
                fixture.Dispose();
            }
        }

        [Fact]
        public void TransactionsCommitRollBackAndUndoOnDispose()
        {
            // The first scope commits, the second rolls back after seeing its own uncommitted row,
            // and the third is only disposed. The final counts require the disposed scope to be
            // undone just like the rolled-back one.
            using (TransactionScope scope = this.factory.NewTransactionScope(true))
            {
                scope.NewOrmAccesser<Person>().Insert(new Person { Name = "kept" });
                scope.Commit();
            }
            using (TransactionScope scope = this.factory.NewTransactionScope(true))
            {
                scope.NewOrmAccesser<Person>().Insert(new Person { Name = "undone" });
                Assert.Equal(1, scope.NewOrmAccesser<Person>().GetCount(new Filter("Name", "undone")));
                scope.Rollback();
            }
            using (TransactionScope scope = this.factory.NewTransactionScope(true))
            {
                scope.NewRelationAccesser().DoCommand("insert into Person (Name) values ('disposed')");
            }

            IOrmAccesser<Person> accesser = this.Orm();
            Assert.Equal(1, accesser.GetCount(new Filter("Name", "kept")));
            Assert.Equal(0, accesser.GetCount(new Filter("Name", new[] { "undone", "disposed" }, ComparisonOperators.In)));
        }

        [Fact]
        public void EntityWrites()
        {
            IOrmAccesser<Person> accesser = this.Orm();
            Person dan = new Person { Name = "dan", Age = 50 };
            accesser.Insert(dan);
            // The seeded rows took Ids 1 to 4, so the new auto_increment key is above 4.
            Assert.True(dan.Id > 4);
            Assert.Equal("o'neil\\", accesser.GetOne(new Filter("Age", 25)).Name);

            dan.City = "Pisa";
            accesser.Update(dan);
            // With the true flag the update adds 5 to Age rather than setting it, so 50 becomes
            // the 55 asserted below.
            accesser.Update(new ColumnUpdating("Age", 5, true), new Filter("Name", "dan"));
            Person read = accesser.GetOne(dan.Id);
            Assert.Equal(55, read.Age);
            Assert.Equal("Pisa", read.City);

            // Deleting by entity, by key and by filter removes dan, ann and both Rome rows,
            // leaving only bob.
            accesser.Delete(read);
            accesser.Delete(accesser.GetOne(new Filter("Name", "ann")).Id);
            accesser.Delete(new Filter("City", "Rome"));
            Assert.Equal(new[] { "bob" }, accesser.GetDistinctList<string>("Name"));
            accesser.Clear();
            Assert.Equal(0, accesser.GetCount());
        }

        [Fact]
        public void EntityQueries()
        {
            IOrmAccesser<Person> accesser = this.Orm();
            // The tree reads (City is Oslo and Age above 25) or Name like 'c%', which matches ann
            // (Oslo, 30) and cid; bob is too young.
            IFilterTree tree = new ComplexFilterTree(LogicType.Or, new SimpleFilterTree(new Filter("City", "Oslo"), new Filter("Age", 25, ComparisonOperators.Greater)), new SingleFilterTree(new Filter("Name", "c%", ComparisonOperators.Like)));
            // An Orderby flag of false gives descending order, so cid (40) comes before ann (30).
            List<Person> found = accesser.GetMuch(tree, 10, new Orderby("Age", false));
            Assert.Equal(new[] { "cid", "ann" }, found.ConvertAll(p => p.Name));
            Assert.Equal(2, accesser.GetMuch(tree, 2, new Orderby("Age", true)).Count);
            Assert.Equal(4, accesser.GetCount());
            Assert.Equal("Rome", accesser.GetColumnValue(accesser.GetOne(new Filter("Name", "cid")).Id, "City"));
            Assert.Equal(new List<string> { "Oslo", "Rome" }, accesser.GetDistinctList<string>("City"));
            Assert.Equal(40, accesser.GetAggregateValue<int>(AggregateQueryType.Max, "Age", new Filter("City", "Rome")));

            // The later check that queries still holds two entries confirms the call leaves the
            // caller's dictionary as it was.
            IDictionary<string, AggregateQuery> queries = new Dictionary<string, AggregateQuery> { { "oldest", new AggregateQuery(AggregateQueryType.Max, "Age") }, { "cities", new AggregateQuery(AggregateQueryType.CountDistinct, "City") } };
            Dictionary<string, object> values = accesser.GetAggregateValue(queries, null);
            Assert.Equal(2, values.Count);
            // CountDistinct of City is 2 (Oslo and Rome). Convert copes with whichever numeric
            // type the driver returns.
            Assert.Equal(2L, System.Convert.ToInt64(values["cities"]));
            Assert.Equal(2, queries.Count);

            // The group filter requires min(Age) of at least 25. It keeps Rome (min 25) and drops
            // Oslo (min 20).
            Groupby groupby = new Groupby { ColumnName = "City", GroupFilterTree = new SingleGroupFilterTree(AggregateQueryType.Min, "Age", 25, ComparisonOperators.NotLessThan) };
            Dictionary<string, Dictionary<string, object>> groups = accesser.GetAggregateValueOfGroup<string>(groupby, new Dictionary<string, AggregateQuery> { { "total", new AggregateQuery(AggregateQueryType.Sum, "Age") } }, null);
            Assert.Equal(new[] { "Rome" }, new List<string>(groups.Keys));
            // The Rome ages sum to 40 + 25 = 65.
            Assert.Equal(65m, System.Convert.ToDecimal(groups["Rome"]["total"]));
            // Of the rows with Age below 30 (bob and o'neil), only o'neil lies in a city group
            // that passes the Having filter.
            List<Person> inGroups = accesser.GetMuch(new SingleFilterTree(new Filter("Age", 30, ComparisonOperators.Less)), groupby, null);
            Assert.Equal(new[] { "o'neil\\" }, inGroups.ConvertAll(p => p.Name));
        }

        [Fact]
        public void PagesAndWhereText()
        {
            IOrmAccesser<Person> accesser = this.Orm();
            int total;
            // Sorted ascending by Age, the rows run bob, o'neil, ann, cid, and the requested page
            // holds only cid. total counts all four matching rows regardless of paging.
            Person[] page = accesser.GetPage(3, 1, "Age", true, out total);
            Assert.Equal(4, total);
            Assert.Equal(new[] { "cid" }, System.Array.ConvertAll(page, p => p.Name));

            PageQuery query = new PageQuery(2, 0, new SingleFilterTree(new Filter("City", "Oslo")));
            query.AddOrderby("Name", false);
            query.AddCarriedAggregateQuery("n", new AggregateQuery(AggregateQueryType.Count, null));
            PageQueryResult<Person> result = accesser.GetPage(query);
            // The Oslo rows sorted by Name descending put bob first, and the carried Count query
            // counts both matching rows.
            Assert.Equal("bob", result.Page[0].Name);
            Assert.Equal(2L, System.Convert.ToInt64(result.CarriedAggregateQueryResult["n"]));
            // Asking for Name alone gives a one-column table holding both Oslo rows.
            DataTablePageResult table = accesser.GetDataTablePage(query, "Name");
            Assert.Single(table.Page.Columns);
            Assert.Equal(2, table.Page.Rows.Count);

            // The raw where text matches ann (30) and cid (40).
            Assert.Equal(2, accesser.GetMuch("where Age >= 30").Count);
        }

        [Fact]
        public void BlobsAreLeftOutAndLoaded()
        {
            IOrmAccesser<Person> accesser = this.Orm();
            // The read leaves the blob column out, so Photo stays null until LoadBlob fills it,
            // whereas GetOne reads the whole row.
            Person cid = accesser.GetOneWithoutBlob(new Filter("Name", "cid"));
            Assert.Null(cid.Photo);
            accesser.LoadBlob(cid);
            Assert.Equal(new byte[] { 1, 2, 3 }, cid.Photo);
            Assert.Equal(new byte[] { 1, 2, 3 }, accesser.GetOne(cid.Id).Photo);
        }

        [Fact]
        public void SqlTextProceduresAndSchema()
        {
            TransactionScope scope = this.factory.NewTransactionScope();
            IRelationAccesser relation = scope.NewRelationAccesser();
            Assert.Equal(4L, System.Convert.ToInt64(relation.DoScalar("select count(*) from Person")));
            // Parameters are marked with ':' in the SQL text, while the dictionary keys are
            // written without that prefix.
            DataSet ds = relation.ExcuteRegularQuery("select Name from Person where City = :city and Age > :age", ":", new Dictionary<string, object> { { "city", "Rome" }, { "age", 30 } });
            Assert.Equal("cid", ds.Tables[0].Rows[0][0]);

            relation.DoCommand("drop procedure if exists CountOlder");
            // The procedure both sets an out count and returns a result set of names. With minAge
            // 25 both hold ann and cid, giving 2.
            relation.DoCommand("create procedure CountOlder(in minAge int, out n int) begin select count(*) into n from Person where Age > minAge; select Name from Person where Age > minAge; end");
            IDictionary<string, object> outputs;
            DataSet result = scope.NewSPAccesser().ExcuteQuery("CountOlder", new List<SPParameter> { new SPParameter { Name = "minAge", Value = 25, ParameterDirection = ParameterDirection.Input }, new SPParameter { Name = "n", ParameterDirection = ParameterDirection.Output } }, out outputs);
            Assert.Equal(2, result.Tables[0].Rows.Count);
            // The output value comes back keyed as '@n', although the parameter was declared with
            // the name 'n'.
            Assert.Equal(2, System.Convert.ToInt32(outputs["@n"]));

            DataSchema schema = ((DataRabbit.DBAccessing.Mapping.IDataSchemaGetter)scope.NewDataSchemaAccesser()).GetDataSchema<Person>("Person");
            // The schema is read from the table: Id is the auto_increment column and Photo is the
            // only blob.
            Assert.Equal("Id", schema.AutoIncreasedColumn);
            Assert.Equal(new[] { "Photo" }, schema.BlobColumnList);
        }

        [Fact]
        public void CacheAndBusinessEntityManager()
        {
            // eve (60) is added before the cache loads, so the Age of at least 30 tree picks ann,
            // cid and eve, three in all.
            new GenericBEM<Person>(this.factory.NewTransactionScope()).Insert(new Person { Name = "eve", Age = 60 });
            RefreshedEntityCache<int, Person> cache = new RefreshedEntityCache<int, Person>();
            cache.TransactionScopeFactory = this.factory;
            cache.TreeForLoad = new SingleFilterTree(new Filter("Age", 30, ComparisonOperators.NotLessThan));
            bool refreshed = false;
            // The assertion after Initialize shows that loading raises CacheRefreshed.
            cache.CacheRefreshed += () => refreshed = true;
            cache.Initialize();

            Assert.True(refreshed);
            Assert.Equal(3, cache.GetAll().Count);
            Person eve = cache.GetAll().Find(p => p.Name == "eve");
            // GetEntity returns the very instance held in GetAll, and null for an unknown key.
            Assert.Same(eve, cache.GetEntity(eve.Id));
            Assert.Null(cache.GetEntity(-1));
            // The four seeded rows plus eve give 5.
            Assert.Equal(5, new GenericBEM<Person>(this.factory.NewTransactionScope()).GetAll().Count);
        }
    }
}
