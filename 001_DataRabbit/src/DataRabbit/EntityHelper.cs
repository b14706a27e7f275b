/*
 * Makes reflection-based copies of entities and computes SQL-style aggregates (count, distinct
 * count, sum, average, max, min) over an in-memory collection. Each column value is read by name
 * through an IPropertyQuicker. ComputeAggregateValue lets a group condition be checked against
 * loaded entities without a database, and GroupFilter.Predicate calls it for that.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ESBasic.Helpers;
using ESBasic.Collections;
using ESBasic.Emit.ForEntity;
using System.Linq;

namespace DataRabbit
{
    public static class EntityHelper
    {
        /// <summary>
        /// The type needs a public parameterless constructor for Activator.CreateInstance. The
        /// value of each public instance property that has both a getter and a setter is set on the
        /// new object; other properties keep the new instance's defaults.
        /// </summary>
        public static object CopyEntity(object entity)
        {
            Type type = entity.GetType();
            object obj = Activator.CreateInstance(type);
            PropertyInfo[] pofos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < pofos.Length; i++)
            {
                PropertyInfo pofo = pofos[i];
                // Read-only and write-only properties are skipped, since a value can be neither
                // read from the source nor written to the copy.
                if (!pofo.CanRead)
                {
                    continue;
                }

                if (!pofo.CanWrite)
                {
                    continue;
                }

                ReflectionHelper.SetProperty(obj, pofo.Name, pofo.GetValue(entity, null));
            }


            return obj;
        }


        public const char EntityIndexSeparator = ';';
        public const char EntityIndexColumnSeparator = ',';

        /// <summary>
        /// The query type picks the branch. Any type other than Count, CountDistinct, Sum, Avg or
        /// Max falls through to the last branch and yields a minimum.
        /// </summary>
        public static object ComputeAggregateValue<TEntity>(ICollection<TEntity> collection, AggregateQuery aggregateQuery,IPropertyQuicker<TEntity> propertyQuicker)
        {
            if (aggregateQuery.QueryType == AggregateQueryType.Count)
            {
                return collection.Count;
            }
            else if (aggregateQuery.QueryType == AggregateQueryType.CountDistinct)
            {
                // Each value is cast to IComparable, so the column must hold comparable values or
                // the cast throws.
                SortedArray<IComparable> array = new SortedArray<IComparable>();
                foreach (TEntity entity in collection)
                {
                    IComparable value = (IComparable)propertyQuicker.GetPropertyValue(entity, aggregateQuery.ColumnName);
                    array.Add(value);
                }

                return array.Count;
            }
            else if (aggregateQuery.QueryType == AggregateQueryType.Sum)
            {
                // Every value is converted to double, so the sum is a double even for an integer
                // column: 2 and 3 give 5.0. An empty collection gives 0.0.
                double result = 0;
                foreach (TEntity entity in collection)
                {
                    IComparable value = (IComparable)propertyQuicker.GetPropertyValue(entity, aggregateQuery.ColumnName);
                    result += (double)TypeHelper.ChangeType(typeof(double), value);
                }           

                return result;
            }
            else if (aggregateQuery.QueryType == AggregateQueryType.Avg)
            {
                // An empty collection returns int 0, not a double, and so avoids dividing by zero.
                // Otherwise the values 1, 2 and 6 sum to 9.0 and give 3.0.
                if (collection.Count == 0)
                {
                    return 0;
                }

                double result = 0;
                foreach (TEntity entity in collection)
                {
                    IComparable value = (IComparable)propertyQuicker.GetPropertyValue(entity, aggregateQuery.ColumnName);
                    result += (double)TypeHelper.ChangeType(typeof(double), value);
                }

                return result/collection.Count;
            }
            else if (aggregateQuery.QueryType == AggregateQueryType.Max)
            {
                // Trace for values null, 4, 9, 7: max is null after the first, 4 then seeds it, 9
                // replaces it and 7 does not, so the result is 9. An empty collection returns
                // null.
                IComparable max = null;

                foreach (TEntity entity in collection)
                {
                    // A null property value is skipped, as SQL max and min skip it; max stays null
                    // only while every value so far is null.
                    if (max == null)
                    {
                        max = (IComparable)propertyQuicker.GetPropertyValue(entity, aggregateQuery.ColumnName);
                    }
                    else
                    {
                        IComparable value = (IComparable)propertyQuicker.GetPropertyValue(entity, aggregateQuery.ColumnName);
                        if (value != null && value.CompareTo(max) > 0)
                        {
                            max = value;
                        }
                    }
                }

                return max;
            }
            else
            {
                // Min mirrors the Max branch with the comparison reversed. It returns null for an
                // empty collection or when every value is null.
                IComparable min = null;

                foreach (TEntity entity in collection)
                {
                    if (min == null)
                    {
                        min = (IComparable)propertyQuicker.GetPropertyValue(entity, aggregateQuery.ColumnName);
                    }
                    else
                    {
                        IComparable value = (IComparable)propertyQuicker.GetPropertyValue(entity, aggregateQuery.ColumnName);
                        if (value != null && value.CompareTo(min) < 0)
                        {
                            min = value;
                        }
                    }
                }

                return min;
            }
        }
    }
}
