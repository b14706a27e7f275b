/*
 * Lists the aggregate functions a query can apply to a column. Each member's EnumDescription holds
 * the lowercase SQL keyword text it stands for.
 */
namespace DataRabbit
{
    [ESBasic.EnumDescription("聚合查询类型")]
    public enum AggregateQueryType
    {
        [ESBasic.EnumDescription("count")]
        Count,

        [ESBasic.EnumDescription("count distinct")]
        CountDistinct,

        [ESBasic.EnumDescription("max")]
        Max,

        [ESBasic.EnumDescription("min")]
        Min,

        [ESBasic.EnumDescription("sum")]
        Sum,

        [ESBasic.EnumDescription("avg")]
        Avg
    }
}
