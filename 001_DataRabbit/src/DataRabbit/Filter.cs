/*
 * Defines a leaf filter that compares one column against a value using a comparison operator, with
 * Equal as the default. The same condition can be used in three ways. It can test an entity in
 * memory through a property accessor, produce a parameterized boolean expression through an
 * IParameterFormatter, or pick matching values by key from a SortedArray. ToString builds a
 * readable description from a resource template.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ESBasic;
using ESBasic.Helpers;
 
namespace DataRabbit
{
    /// <summary>
    /// 基本的过滤器。
    /// </summary>
    [Serializable]
    public partial class Filter : ColumnItem
    {
        /// <summary>
        /// Defaults to Equal, which is also the operator the two-argument constructor passes.
        /// </summary>
        private ComparisonOperators comparisonOperator = ComparisonOperators.Equal;
        /// <summary>
        /// 通过列名和列值构造过滤器
        /// </summary>
        /// <param name="colName">列名</param>
        /// <param name="colVal">列值</param>
        public Filter(string colName, object colVal)
            : this(colName, colVal, ComparisonOperators.Equal) { }
 
        /// <summary>
        /// 比较运算符。
        /// </summary>
        public ComparisonOperators ComparisonOperator
        {
            get { return this.comparisonOperator; }
            set { this.comparisonOperator = value; }
        }

        #region 过滤器谓词（内存中）

        /// <summary>
        ///  用数据对象测试过滤器的谓词
        /// </summary>
        internal virtual bool Predicate<TEntity>(TEntity obj, ESBasic.Emit.ForEntity.IPropertyQuicker<TEntity> propertyQuicker)
        {
            // The property named by ColumnName is read from the entity and cast to IComparable, so
            // its type must implement that interface. FilterHelper then compares it with
            // ColumnValue under the operator.
            IComparable objValue = (IComparable)propertyQuicker.GetPropertyValue(obj, this.ColumnName);
            return FilterHelper.PredicateComparison(objValue, this.ColumnValue, this.comparisonOperator); 
        }
        #endregion

        #region GetBooleanExpression(IParameterFormatter formatter)
        public  virtual string GetBooleanExpression(IParameterFormatter formatter, ref int nextParaIndex, out FilterParameterCollection filterParameterCollection)
        {
            // The column name goes through FormatFiledSafely and is then handed to
            // FilterCondition. FilterCondition builds the text and the parameter collection and
            // receives nextParaIndex by reference.
            string columnField = formatter.FormatFiledSafely(this.ColumnName);
            var parser = new ComparisonExpressions.FilterCondition(columnField, this.ColumnValue, this.comparisonOperator);
            return parser.BuildExpression(this, formatter, ref nextParaIndex, out filterParameterCollection);
        }
         
        #endregion

        #region 从已排序的集合中取出满足条件的项（基于索引）
        /// <summary>
        ///  返回未排列的 满足条件的值列表（针对数组，列表等）。
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public List<object> SelectFrom(ICollection collection)
        {
            // Each item is used as both key and value, so the generic overload returns the items
            // themselves. Every item must be IComparable, or the foreach cast throws
            // InvalidCastException.
            ESBasic.Collections.SortedArray<IComparable, object> d = new ESBasic.Collections.SortedArray<IComparable, object>();
            foreach (IComparable item in collection)
            {
                d.Add(item, item);
            }

            return this.SelectFrom<IComparable, object>(d); 
        }

        public virtual List<TVal> SelectFrom<TKey, TVal>(ESBasic.Collections.SortedArray<TKey, TVal> sortedArray)
            where TKey : IComparable
        {
            // An empty array gives an empty list, not null.
            if (sortedArray.Count == 0)
            {
                return new List<TVal>();
            }

            if (this.ComparisonOperator == ComparisonOperators.Equal)
            {
                List<TVal> results = new List<TVal>();
                // ColumnValue is converted to the key type before the lookup. Equal gives at most
                // one value: with keys 1, 3, 5 and value 3 the list holds only the value stored
                // under 3, and with value 4 it is empty.
                TKey key = (TKey)ESBasic.Helpers.TypeHelper.ChangeType(typeof(TKey), this.ColumnValue);
                if (sortedArray.ContainsKey(key))
                {
                    results.Add(sortedArray[key]);
                }
                return results;
            }
            else if (this.ComparisonOperator == ComparisonOperators.Greater)
            {
                // Greater and Less pass false to GetGreater and GetSmaller; NotLessThan and
                // NotGreaterThan below call the same methods with true.
                return new List<TVal>(sortedArray.GetGreater((TKey)ESBasic.Helpers.TypeHelper.ChangeType(typeof(TKey), this.ColumnValue), false));
            }
            else if (this.ComparisonOperator == ComparisonOperators.In)
            {
                // In and NotIn apply no conversion. ColumnValue must already be an IEnumerable of
                // TKey, because the as-cast gives null for anything else.
                return sortedArray.GetByKeys(this.ColumnValue as IEnumerable<TKey>);
            }
            else if (this.ComparisonOperator == ComparisonOperators.Less)
            {
                return new List<TVal>(sortedArray.GetSmaller((TKey)ESBasic.Helpers.TypeHelper.ChangeType(typeof(TKey), this.ColumnValue), false));
            }
            else if (this.ComparisonOperator == ComparisonOperators.Like)
            {
                List<TVal> results = new List<TVal>();
                // Like and NotLike cannot use the sort order, so they scan every key and match its
                // string form against ColumnValue's string form.
                foreach (TKey key in sortedArray.GetAllKeyList())
                {
                    if (ESBasic.Arithmetic.FuzzyMatchHelper.IsLike(key.ToString(), this.ColumnValue.ToString()))
                    {
                        results.Add(sortedArray[key]);
                    }
                }
                return results;
            }
            else if (this.ComparisonOperator == ComparisonOperators.NotEqual)
            {
                TKey key = (TKey)ESBasic.Helpers.TypeHelper.ChangeType(typeof(TKey), this.ColumnValue);
                // The same key is passed as both ends of the excluded scope.
                return new List<TVal>(sortedArray.GetValNotInKeyScope(key, key));
            }
            else if (this.ComparisonOperator == ComparisonOperators.NotGreaterThan)
            {
                return new List<TVal>(sortedArray.GetSmaller((TKey)ESBasic.Helpers.TypeHelper.ChangeType(typeof(TKey), this.ColumnValue), true));
            }
            else if (this.ComparisonOperator == ComparisonOperators.NotIn)
            {
                return sortedArray.GetValNotInKeys(this.ColumnValue as IEnumerable<TKey>);
            }
            else if (this.ComparisonOperator == ComparisonOperators.NotLessThan)
            {
                return new List<TVal>(sortedArray.GetGreater((TKey)ESBasic.Helpers.TypeHelper.ChangeType(typeof(TKey), this.ColumnValue), true));
            }
            else if (this.ComparisonOperator == ComparisonOperators.NotLike)
            {
                List<TVal> results = new List<TVal>();
                foreach (TKey key in sortedArray.GetAllKeyList())
                {
                    if (!ESBasic.Arithmetic.FuzzyMatchHelper.IsLike(key.ToString(), this.ColumnValue.ToString()))
                    {
                        results.Add(sortedArray[key]);
                    }
                }
                return results;
            }
            else if (this.ComparisonOperator == ComparisonOperators.BetweenAnd)
            {
                IComparable low = null; 
                IComparable high = null;
                // FilterHelper reads the low and high bounds from ColumnValue as an enumerable.
                // Both bounds are passed to GetByKeyScope with true and are cast straight to TKey,
                // without ChangeType.
                FilterHelper.GetScopeOfBetweenFilter(this.ColumnValue as IEnumerable,out low,out high);
                return new List<TVal>(sortedArray.GetByKeyScope((TKey)low, true, (TKey)high, true));
            }
            // An operator with no branch above returns null rather than an empty list.
            return null;
        }
        #endregion

        #region ToString()
        /// <summary>
        /// 返回过滤器的中文描述。
        /// </summary>
        /// <returns>过滤器的中文描述</returns>
        public override string ToString()
        {
            // The operator appears as its enum description text, and the value through its own
            // ToString.
            return string.Format( Resource.Filter_toString, this.ColumnName, EnumDescription.GetFieldText(this.ComparisonOperator), ColumnValue);
        }
        #endregion
    }
}
