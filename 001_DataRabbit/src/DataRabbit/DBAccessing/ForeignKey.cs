/*
 * Serializable holder of three strings naming a foreign key, the parent table it refers to and
 * that table's primary-key column; the properties read and write the fields with no checks.
 */
using System;

namespace DataRabbit.DBAccessing
{
    /// <summary>
    /// 外键
    /// </summary>
    [Serializable]
    public class ForeignKey
    {
        private string name;
        private string parentTable;
        private string parentPKey;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ParentTable
        {
            get { return parentTable; }
            set { parentTable = value; }
        }

        public string ParentPKey
        {
            get { return parentPKey; }
            set { parentPKey = value; }
        }
    }
}
