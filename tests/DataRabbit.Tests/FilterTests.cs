/*
 * Exercises filter trees two ways: as SQL text with numbered parameters through the Where helper,
 * and as in-memory predicates over Person entities whose properties are read through a property
 * quicker. The tests cover And/Or nesting, In, BetweenAnd, Like and NotLike, column-to-column
 * filters, empty trees and sorted selection of plain values. They also cover group filters, which
 * write HAVING clauses and test aggregates over lists of entities.
 */
using System.Collections.Generic;
using DataRabbit;
using ESBasic.Emit.ForEntity;
using Xunit;

namespace DataRabbit.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// A single quicker built for Person is shared by every predicate check, which reads entity
        /// properties by column name through it.
        /// </summary>
        private static readonly IPropertyQuicker<Person> Quicker = PropertyQuickerFactory.CreatePropertyQuicker<Person>();

        private static string Where(IFilterTree tree, out IList<FilterParameterCollection> collections)
        {
            int index = 0;
            collections = new List<FilterParameterCollection>();
            return tree.GetBooleanExpression(new DefaultParameterFormatter(), ref index, ref collections);
        }

        [Fact]
        public void FilterTreeWritesSqlAndTestsEntities()
        {
            IFilterTree tree = new ComplexFilterTree(LogicType.Or,
                new SimpleFilterTree(new Filter("Age", 18, ComparisonOperators.Greater), new Filter("Name", "a%", ComparisonOperators.Like)),
                new SingleFilterTree(new Filter("Id", new[] { 1, 2 }, ComparisonOperators.In)));

            IList<FilterParameterCollection> collections;
            // Filters of the simple tree are joined by 'and' in parentheses, the In filter spreads
            // its two values over @PPara_2 and @PPara_3, and the branches join with 'or'. The
            // third collection holds the In values, so its second parameter is 2.
            Assert.Equal("([Age] > @PPara_0 and [Name] like @PPara_1) or ([Id] in (@PPara_2,@PPara_3))", Where(tree, out collections));
            Assert.Equal(3, collections.Count);
            Assert.Equal(2, collections[2].ParameterList[1].ParaValue);

            // anna (Age 30, name starting with a) passes the And branch. bob fails Like and has Id
            // 9, so he fails both branches. Id 2 passes through the In branch even though Age 3
            // fails the first.
            Assert.True(tree.Predicate(new Person { Id = 9, Name = "anna", Age = 30 }, Quicker));
            Assert.False(tree.Predicate(new Person { Id = 9, Name = "bob", Age = 30 }, Quicker));
            Assert.True(tree.Predicate(new Person { Id = 2, Name = "bob", Age = 3 }, Quicker));
        }

        [Fact]
        public void BetweenAndRelativeFiltersAndEmptyTrees()
        {
            IList<FilterParameterCollection> collections;
            IFilterTree tree = new SimpleFilterTree(new Filter("Age", new[] { 10, 20 }, ComparisonOperators.BetweenAnd), new RelativeFilter("Id", "Age", ComparisonOperators.NotEqual));
            // BETWEEN writes the array's two ends as two parameters, while the column-to-column
            // filter compares [Id] with [Age] directly.
            Assert.Equal("[Age] BETWEEN @PPara_0 AND @PPara_1 and [Id] <> [Age]", Where(tree, out collections));
            // The relative filter adds no parameters, and no null collection either.
            Assert.Single(collections);
            IFilterTree between = new SingleFilterTree(new Filter("Age", new[] { 10, 20 }, ComparisonOperators.BetweenAnd));
            // Both ends are inclusive: Age 20 passes and Age 21 does not.
            Assert.True(between.Predicate(new Person { Age = 20 }, Quicker));
            Assert.False(between.Predicate(new Person { Age = 21 }, Quicker));

            // An empty tree writes no expression at all, yet as a predicate it accepts any entity.
            Assert.Null(Where(new SimpleFilterTree(new Filter[0]), out collections));
            Assert.True(new SimpleFilterTree(new Filter[0]).Predicate(new Person(), Quicker));
        }

        [Fact]
        public void SortedSelectionAndNotOperators()
        {
            // NotLessThan keeps the values of at least 3 and returns them ascending, so 5, 1, 3, 2
            // gives 3, 5.
            List<object> selected = new Filter("x", 3, ComparisonOperators.NotLessThan).SelectFrom(new[] { 5, 1, 3, 2 });
            Assert.Equal(new object[] { 3, 5 }, selected);
            Assert.Equal(new object[] { 1, 5 }, new Filter("x", new List<System.IComparable> { 2, 3 }, ComparisonOperators.NotIn).SelectFrom(new[] { 5, 1, 3, 2 }).ToArray());
            // In Like patterns '_' stands for exactly one character, so 'b_b' cannot cover all of
            // 'bobby' and NotLike holds.
            Assert.True(new SimpleFilterTree(new Filter("Name", "b_b", ComparisonOperators.NotLike)).Predicate(new Person { Name = "bobby" }, Quicker));
        }

        [Fact]
        public void GroupFiltersWriteHavingAndTestGroups()
        {
            IGroupFilterTree tree = new ComplexGroupFilterTree(LogicType.And,
                new SingleGroupFilterTree(AggregateQueryType.CountDistinct, "Age", 1, ComparisonOperators.Greater),
                new SingleGroupFilterTree(AggregateQueryType.Max, "Age", 40, ComparisonOperators.Less));
            int index = 0;
            IList<FilterParameterCollection> collections = new List<FilterParameterCollection>();
            string having = new SingleGroupFilterTree(AggregateQueryType.CountDistinct, "Age", 1, ComparisonOperators.Greater).GetHavingStatement(new DefaultParameterFormatter(), ref index, ref collections);
            Assert.Equal("count(distinct [Age]) > @PPara_0", having);
            // ToString gives a readable form rather than SQL, with CountDistinct shown as
            // 'Distinct Age'.
            Assert.Equal("(Distinct Age > '1') AND (max(Age) < '40')", tree.ToString());

            List<Person> group = new List<Person> { new Person { Age = 20 }, new Person { Age = 30 }, new Person { Age = 30 } };
            // Ages 20, 30, 30 give two distinct values (more than 1) and a maximum of 30 (less
            // than 40). Dropping the first person leaves one distinct value, so the And fails.
            Assert.True(tree.Predicate(group, Quicker));
            Assert.False(tree.Predicate(group.GetRange(1, 2), Quicker));
        }

        [Fact]
        public void GroupMaxAndMinSkipNullValues()
        {
            // The null Name is skipped, so by string order Max is 'bob' and Min is 'anna'.
            List<Person> group = new List<Person> { new Person { Name = "bob" }, new Person { Name = null }, new Person { Name = "anna" } };
            Assert.True(new SingleGroupFilterTree(AggregateQueryType.Max, "Name", "bob", ComparisonOperators.Equal).Predicate(group, Quicker));
            Assert.True(new SingleGroupFilterTree(AggregateQueryType.Min, "Name", "anna", ComparisonOperators.Equal).Predicate(group, Quicker));
        }
    }
}
