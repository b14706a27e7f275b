/*
 * Builds and caches Comparison delegates that sort entities by a list of order-by columns, reading
 * property values through an IPropertyQuicker. The cache key is the joined ToString of each
 * Orderby, and the lookup and insert run under a lock on the dictionary, so concurrent callers
 * share one delegate per key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic.Emit.ForEntity;


namespace DataRabbit
{
    /// <summary>
    /// 生成Comparison<TEntity>对象的工具(用于对象数组的排序)。
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public class Comparison4OrderbyCreator<TEntity>
    {
                      private IDictionary<string, Comparison<TEntity>> _comparisonDictionary = new Dictionary<string, Comparison<TEntity>>();

        /// <summary>
        /// 生成Comparison<TEntity>对象。
        /// </summary>
                public Comparison<TEntity> GetComparison(IPropertyQuicker<TEntity> propertyQuicker, IList<Orderby> orderbyList)
        {
            var key = new StringBuilder("");
            for (int i = 0; i < orderbyList.Count; i++)
            {
                var orderby = orderbyList[i];
                key.Append(orderby.ToString());
                key.Append(",");
            }
            // Example: Name ascending then Age descending gives "Name  ASC ,Age  DESC ,".
            string strKey = key.ToString();
            lock (this._comparisonDictionary)
            {
                // A later call with the same key returns the delegate built on the first call,
                // which captured that call's propertyQuicker and orderbyList.
                if (!this._comparisonDictionary.ContainsKey(strKey))
                {
                    var comparison = new Comparison<TEntity>((TEntity v1, TEntity v2) => 
                    {
                        for (int j = 0; j < orderbyList.Count; j++)
                        {
                            var orderby = orderbyList[j];
                            // Each column's values are cast to IComparable; the first column with
                            // a nonzero result decides.
                            IComparable cb = (IComparable)propertyQuicker.GetPropertyValue(v1, orderby.Column);
                            IComparable cs = (IComparable)propertyQuicker.GetPropertyValue(v2, orderby.Column);
                            int bigOrSmall = cb.CompareTo(cs);
                            if (bigOrSmall != 0)
                            {
                                // Descending flips the sign: a CompareTo of 1 on a descending
                                // column returns -1.
                                return bigOrSmall * (orderby.Ascend ? 1 : -1);

                            }
                        }


                        // All listed columns equal, or an empty list, means the two entities rank
                        // the same.
                        return 0;
                    });
                    
                    this._comparisonDictionary.Add(strKey, comparison);
                }

                return this._comparisonDictionary[strKey];
            }
        }
    }
}
