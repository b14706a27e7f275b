/*
 * Holds the ordered list of column names that form a table's primary key and turns it into text: a
 * comma-joined name list, a comma-joined value list read from a DataRow, or an and-joined equality
 * clause. AddSubKey adds names one at a time, dropping blanks and repeats, and
 * ParsePrimaryKeyString feeds it one comma-separated piece at a time. Holding more than one name
 * marks a composite key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace DataRabbit.DBAccessing
{
    public partial class PrimaryKey
    {
        private IList<string> keyColumnList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PrimaryKey(IList<string> keyList)
        {
            this.keyColumnList = new List<string>();
            if (keyList != null)
            {
                // The caller's list object itself is kept, not copied, so later AddSubKey,
                // RemoveSubKey or Clear calls change that list too.
                this.keyColumnList = keyList;
            }
        }

        /// <summary>
        /// 从字符串中解析
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PrimaryKey ParsePrimaryKeyString(string primaryKeyStr)
        {
            PrimaryKey pkey = new PrimaryKey();

            // Pieces are not trimmed: "A, B" stores "A" and " B", while an empty piece such as the
            // one between two commas is dropped by AddSubKey.
            string[] strList = primaryKeyStr.Split(',');
            foreach (string subKeyName in strList)
            {
                pkey.AddSubKey(subKeyName);
            }

            return pkey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSubKey(string subKey)
        {
            // The duplicate check is exact and case-sensitive; a whitespace-only name is skipped,
            // yet an accepted name is stored untrimmed.
            if (subKey != null && subKey.Trim() != "")
            {
                foreach (string str in this.keyColumnList)
                {
                    if (str == subKey)
                    {
                        return;
                    }
                }
                this.keyColumnList.Add(subKey);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveSubKey(string keyName)
        {
            // Removes the first matching name, and does nothing when the name is absent.
            this.keyColumnList.Remove(keyName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            this.keyColumnList.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(string colName)
        {
            foreach (string col in this.keyColumnList)
            {
                if (col == colName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for two or more key columns; a single-column or empty key gives false.
        /// </summary>
        public bool IsUnionPKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return keyColumnList.Count>1; }
        }

        public IList<string> KeyColumnList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return keyColumnList; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { keyColumnList = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPKeyString()
        {
            string whereStr = "";
            for (int i = 0; i < keyColumnList.Count; i++)
            {
                if (i > 0)
                {
                    whereStr += ",";
                }

                whereStr += keyColumnList[i];
            }

            return whereStr;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetPKeyValueString(DataRow row)
        {
            string whereStr = "";
            for (int i = 0; i < keyColumnList.Count; i++)
            {
                if (i > 0)
                {
                    whereStr += ",";
                }

                // Values follow key order and use ToString, so keys Id,No on a row with 5 and 7
                // give "5,7"; a DBNull value becomes an empty string.
                whereStr += row[keyColumnList[i]].ToString();
            }

            return whereStr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetWhereString(DataRow row)
        {
            string whereStr = "";
            for (int i = 0; i < keyColumnList.Count; i++)
            {
                if (i > 0)
                {
                    whereStr += " and ";
                }

                string keyColName = keyColumnList[i];

                // Every value is quoted and its single quotes are doubled, so keys A,B with A=1
                // and B=O'K give "A = '1'  and B = 'O''K' ", with a trailing space after each
                // term.
                whereStr += string.Format("{0} = '{1}' ", keyColName, row[keyColName].ToString().Replace("'", "''"));
            }

            return whereStr;
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.keyColumnList.Count; }
        }
    }
}
