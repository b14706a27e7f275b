using System;

namespace DataRabbit
{
    /// <summary>
    /// 一个基于列的项
    /// </summary>
    [Serializable]
    public class ColumnItem
    {
        /// <summary>
        /// 默认构造方法
        /// </summary>
        public ColumnItem() { }
        /// <summary>
        /// 获取或设置列名
        /// </summary>
        public string ColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置列值
        /// </summary>
        public object ColumnValue
        {
            get;
            set;
        }

        /// <summary>
        /// 字符串描述
        /// </summary>
        public override string ToString()
        {
            // The column value is formatted with its own ToString, and a null value prints as
            // empty.
            string re = string.Format(ResourceDecoder.LoadResourceString(124), ColumnName, this.ColumnValue);
            return re;
        }

    }
}
