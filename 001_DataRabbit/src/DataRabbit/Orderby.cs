/*
 * Names one sort column and its direction; ToString renders them as SQL-style text that
 * Comparison4OrderbyCreator also uses as its cache key.
 */
using System;

namespace DataRabbit
{
    /// <summary>
    /// 排序。
    /// </summary>
    [Serializable]
    public class Orderby
    {
                      private string _column;
                      private bool _ascend;

        /// <summary>
        /// Leaves Column null and Ascend false; AddOrderby fills both through an object
        /// initializer.
        /// </summary>
        public Orderby() { }

        public Orderby(string column, bool ascend)
        {
            this._column = column;
            this._ascend = ascend;
        }


        /// <summary>
        /// 排序字段。
        /// </summary>
        public string Column
        {
                        get 
            {
                return this._column;
            } 
                        set 
            {
                this._column = value; 
            }
        }

        /// <summary>
        /// 是否按升序排列。
        /// </summary>
        public bool Ascend
        {
                        get 
            {
                return this._ascend;
            } 
                        set 
            {
                this._ascend = value; 
            }
        }


                public override string ToString()
        {
            // The format already has a space, so Column Name with Ascend true gives "Name  ASC "
            // with two spaces before and one after.
            string ordStr = string.Format("{0} {1}", this._column, this._ascend ? " ASC " : " DESC ");

            return ordStr;
        }
    }
}
