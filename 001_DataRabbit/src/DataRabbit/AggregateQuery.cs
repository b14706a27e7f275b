/*
 * Holds one aggregate request, an aggregate type plus a column name, and renders it as a SQL
 * fragment by filling format templates loaded through ResourceDecoder.
 */
using System;

namespace DataRabbit
{
    /// <summary>
    /// 聚合查询类
    /// </summary>
    [Serializable]
    public class AggregateQuery
    {
        public AggregateQuery(AggregateQueryType queryType, string columnName)
        {
            this.QueryType = queryType;
            this.ColumnName = columnName;
        }

        /// <summary>
        /// 获取或设置聚合查询类型
        /// </summary>
        public AggregateQueryType QueryType
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置要聚合查询的列名
        /// </summary>
        public string ColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// 返回原始sql片段
        /// </summary>
        public override string ToString()
        {
            string sql;
            // CountDistinct has its own template that takes only the column. Every other type
            // passes the text EnumDescription gives for the enum value as the first argument and
            // the column as the second.
            if (QueryType == AggregateQueryType.CountDistinct)
            {
                sql = string.Format(ResourceDecoder.LoadResourceString(56), ColumnName);
            }
            else
            {
                sql = string.Format(ResourceDecoder.LoadResourceString(104), ESBasic.EnumDescription.GetFieldText(this.QueryType), ColumnName);
            }

            return sql;
        }

    }
}
