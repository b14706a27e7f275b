/*
 * Decides in memory whether an entity's value passes a filter. PredicateComparison handles the
 * pattern, set and range operators itself and reduces the remaining six to one three-way Compare.
 * Compare orders nulls first and converts the filter value to the entity value's runtime type
 * before calling CompareTo.
 */
using System;
using System.Collections;
using ESBasic.Arithmetic;
using ESBasic.Helpers;

namespace DataRabbit
{
    /// <summary>
    /// 过滤器在内存中的比较。
    /// </summary>
    internal static class FilterHelper
    {
        /// <summary>
        /// Compares an entity's value with a filter's value, converted to the entity value's type
        /// first. In and NotIn take an enumerable target, BetweenAnd its first two elements, both
        /// inclusive; Like is SQL LIKE.
        /// </summary>
        public static bool PredicateComparison(IComparable value, object target, ComparisonOperators op)
        {
            switch (op)
            {
                case ComparisonOperators.Like:
                    // A null entity value never matches Like and always matches NotLike.
                    return value != null && FuzzyMatchHelper.IsLike(value.ToString(), target.ToString());
                case ComparisonOperators.NotLike:
                    return value == null || !FuzzyMatchHelper.IsLike(value.ToString(), target.ToString());
                case ComparisonOperators.In:
                case ComparisonOperators.NotIn:
                    bool found = false;
                    foreach (object item in (IEnumerable)target)
                    {
                        if (Compare(value, item) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    // found is compared with whether the operator is In, so one loop serves both:
                    // 3 against {1,3} gives true for In and false for NotIn.
                    return found == (op == ComparisonOperators.In);
                case ComparisonOperators.BetweenAnd:
                    IComparable low, high;
                    GetScopeOfBetweenFilter((IEnumerable)target, out low, out high);
                    // For 5 between 1 and 5, Compare(5, 5) is 0, so 5 passes.
                    return Compare(value, low) >= 0 && Compare(value, high) <= 0;
            }

            int result = Compare(value, target);
            switch (op)
            {
                case ComparisonOperators.Equal:
                    return result == 0;
                case ComparisonOperators.NotEqual:
                    return result != 0;
                case ComparisonOperators.Greater:
                    return result > 0;
                case ComparisonOperators.Less:
                    return result < 0;
                case ComparisonOperators.NotGreaterThan:
                    return result <= 0;
                // Among the defined members, only NotLessThan reaches this default.
                default:
                    return result >= 0;
            }
        }

        /// <summary>
        /// The first two elements of the value of a BetweenAnd filter.
        /// </summary>
        public static void GetScopeOfBetweenFilter(IEnumerable values, out IComparable low, out IComparable high)
        {
            IEnumerator enumerator = values.GetEnumerator();
            // Only the first two elements are read; any further ones are ignored.
            enumerator.MoveNext();
            low = (IComparable)enumerator.Current;
            enumerator.MoveNext();
            high = (IComparable)enumerator.Current;
        }

        private static int Compare(IComparable value, object target)
        {
            if (value == null || target == null)
            {
                // Null sorts before any value and equals null: (null, 5) gives 0 - 1 = -1, (5,
                // null) gives 1 and (null, null) gives 0.
                return (value == null ? 0 : 1) - (target == null ? 0 : 1);
            }
            // TypeHelper.ChangeType converts the target to the value's runtime type, so both sides
            // of CompareTo have one type.
            return value.CompareTo(TypeHelper.ChangeType(value.GetType(), target));
        }
    }
}
