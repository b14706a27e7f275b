/*
 * Holds the format strings for filter text and boolean expressions. Filter_toString and
 * RelativeFilter_Expression_Format both put single spaces between their three parts, so they give
 * text such as "Age > 18".
 */
namespace DataRabbit
{
    /// <summary>
    /// 过滤器的描述文本与表达式格式。
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// {0} 列名，{1} 运算符，{2} 值。
        /// </summary>
        internal static string Filter_toString
        {
            get { return "{0} {1} {2}"; }
        }

        /// <summary>
        /// {0} 列，{1} 运算符，{2} 另一列；也用于SQL。
        /// </summary>
        internal static string RelativeFilter_Expression_Format
        {
            get { return "{0} {1} {2}"; }
        }

        internal static string BooleanExpression_Left
        {
            get { return "{0}"; }
        }

        internal static string BooleanExpression_And
        {
            // And and Or carry their own spaces, so the parts they join need none.
            get { return " AND "; }
        }

        internal static string BooleanExpression_Or
        {
            get { return " OR "; }
        }
    }
}
