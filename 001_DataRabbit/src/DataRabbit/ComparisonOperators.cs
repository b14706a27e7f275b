/*
 * Names the comparisons a filter can make; each member's description is the operator text written
 * into SQL, and FilterHelper applies the same members in memory.
 */
using System;

namespace DataRabbit
{
    /// <summary>
    /// 比较运算符；描述是写入SQL的运算符文本。
    /// </summary>
    [ESBasic.EnumDescription("比较运算符")]
    public enum ComparisonOperators
    {
        [ESBasic.EnumDescription("=")]
        Equal,

        [ESBasic.EnumDescription("<>")]
        NotEqual,

        [ESBasic.EnumDescription(">")]
        Greater,

        [ESBasic.EnumDescription("<")]
        Less,

        /// <summary>
        /// NotGreaterThan is written as &lt;= and NotLessThan as &gt;=, so both include equal
        /// values.
        /// </summary>
        [ESBasic.EnumDescription("<=")]
        NotGreaterThan,

        [ESBasic.EnumDescription(">=")]
        NotLessThan,

        [ESBasic.EnumDescription("like")]
        Like,

        [ESBasic.EnumDescription("not like")]
        NotLike,

        [ESBasic.EnumDescription("in")]
        In,

        [ESBasic.EnumDescription("not in")]
        NotIn,

        [ESBasic.EnumDescription("between")]
        BetweenAnd
    }
}
