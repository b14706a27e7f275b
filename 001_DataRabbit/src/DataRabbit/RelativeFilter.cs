/*
 * Compares one column with another column rather than with a value. The second column's name is
 * stored in ColumnValue.
 */
using ESBasic;
using ESBasic.Helpers;

namespace DataRabbit
{
    /// <summary>
    /// 关联过滤器。ColumnValue将指代一个列。
    /// </summary>
    public class RelativeFilter : Filter
    {
        /// <summary>
        /// 关联过滤器的构造函数
        /// </summary>
        /// <param name="colName">colName</param>
        /// <param name="colName2">colName2</param>
        /// <param name="oper">oper</param>
        public RelativeFilter(string colName, string colName2, ComparisonOperators oper)
            : base(colName, colName2, oper) { }

        #region GetBooleanExpression(IParameterFormatter formatter)
        public override string GetBooleanExpression(IParameterFormatter formatter, ref int nextParaIndex, out FilterParameterCollection filterParameterCollection)
        {
            // Both names pass through FormatFiledSafely. ColumnValue must be a string, or the cast
            // throws InvalidCastException.
            string column = formatter.FormatFiledSafely(this.ColumnName);
            string column2 = formatter.FormatFiledSafely((string)(this.ColumnValue));
            // No parameters are produced and nextParaIndex is left unchanged, because the right
            // side is a column, not a value.
            filterParameterCollection = null;

            return string.Format(Resource.RelativeFilter_Expression_Format, column, EnumDescription.GetFieldText(this.ComparisonOperator), column2);
        }
        #endregion
        #region ToString()
        /// <summary>
        /// 返回过滤器的中文描述。
        /// </summary>
        /// <returns>过滤器的中文描述</returns>
        public override string ToString()
        {
            // Uses the same template as the expression, but with the raw, unformatted column
            // names.
            return string.Format(Resource.RelativeFilter_Expression_Format, ColumnName, EnumDescription.GetFieldText(this.ComparisonOperator), (string)(this.ColumnValue));
        }
        #endregion
    }
}
