/*
 * Describes one column assignment in an UPDATE statement, either a plain set or an increment added
 * to the current value. GetExpression produces the parameterized SQL text and its single
 * parameter, while ToString shows the same assignment with the value written inline.
 */
using System;

namespace DataRabbit
{
    /// <summary>
    /// 表示数据库更新语句的单个字段列表。
    /// </summary>
    [Serializable]
    public partial class ColumnUpdating:ColumnItem
    {
                      private bool _isIncreasement;

        /// <summary>
        /// 构造新的实例。
        /// </summary>
                public ColumnUpdating(string colName, object colVal)
            : this(colName, colVal,false)
        {
        }

        /// <summary>
        /// 是否是字段增量。
        /// </summary>
        public bool IsIncreasement
        {
                        get 
            {
                return this._isIncreasement;
            } 
                        set 
            {
                this._isIncreasement = value; 
            }
        }




        #region  ExpressionGenerator


                /// <summary>
                /// The parameter name is the raw column name plus the counter, e.g. column Count
                /// with nextParaIndex 3 gives Count3 and leaves the counter at 4. Only the left
                /// side uses the formatter's safe column form. The parameter also carries the
                /// column name.
                /// </summary>
                public virtual string GetExpression(IParameterFormatter formatter, ref int nextParaIndex, out FilterParameterCollection filterParameterCollection)
        {
            var colName = formatter.FormatFiledSafely(this.ColumnName);
            var colParaName = this.ColumnName + (nextParaIndex++).ToString();
            filterParameterCollection = new FilterParameterCollection(this, new FilterParameter(colParaName, this.ColumnValue,this.ColumnName));

            string expre = null;
            if (this.IsIncreasement)
            {
                expre = string.Format("{0} = {0} + {1}{2}", colName, formatter.ParameterPrefix, colParaName);
            }
            else
            {
                expre = string.Format("{0} = {1}{2}", colName, formatter.ParameterPrefix, colParaName);
            }

            return expre;
        }


                public override string ToString()
        {
            // Writes the value text in parentheses instead of a parameter name, e.g. "Hits = Hits
            // + (1)".
            var expre = this.IsIncreasement ? string.Format("{0} = {0} + ({1})", this.ColumnName, this.ColumnValue) : string.Format("{0} = ({1})", this.ColumnName, this.ColumnValue);

            return expre;
        }


        #endregion
    }
}
