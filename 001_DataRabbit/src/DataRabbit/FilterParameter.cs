/*
 * Holds one named parameter produced when a filter becomes an expression: its name, its value and
 * the column it belongs to.
 */
using System;

namespace DataRabbit
{
    /// <summary>
    /// Filter中的参数
    /// </summary>
    [Serializable]
    public partial class FilterParameter
    {
        private string columnName;
        private string name;
        private object paraValue;

        /// <summary>
        /// FileterParameter构造函数
        /// </summary>
        public FilterParameter(string paraName, object val)
            : this(paraName, val, null) { }

        /// <summary>
        /// The two-argument constructor forwards null as its third argument, and this setter lets
        /// the column be filled in afterwards.
        /// </summary>
        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

        /// <summary>
        /// 参数名
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// 参数值
        /// </summary>
        public object ParaValue
        {
            get { return this.paraValue; }
            set { this.paraValue = value; }
        }
    }
}
