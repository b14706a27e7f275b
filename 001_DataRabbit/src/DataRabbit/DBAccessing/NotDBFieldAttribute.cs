using System;

namespace DataRabbit.DBAccessing
{
    /// <summary>
    /// 属性附加的标记, 是否映射到数据库的列.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotDBFieldAttribute : Attribute
    {
    }
}
