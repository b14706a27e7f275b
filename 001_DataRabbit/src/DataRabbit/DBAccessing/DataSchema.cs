/*
 * Describes one table as an ordered list of column descriptions plus the foreign keys that link it
 * to parent tables. Most members are computed views that walk the column list on every access and
 * build a fresh list. Their results therefore reflect later changes to the columns, but editing a
 * returned list does not change the schema. The primary-key, blob and auto-increment answers come
 * entirely from the flags and CLR type stored on each ColumnSchema.
 */
using System;
using System.Collections.Generic;

namespace DataRabbit.DBAccessing 
{
    [Serializable]
    public class DataSchema
    {
        /// <summary>
        /// Defaults to a complete schema. IsPartial can only be chosen at construction because it
        /// has no setter.
        /// </summary>
        public DataSchema() : this(false) { }

        public DataSchema(bool isPartial)
        {
            this.isPartial = isPartial;
            this.columnSchemaList = new List<ColumnSchema>();
            this.foreignKeyList = new List<ForeignKey>();
        }

        private bool isPartial;
        public bool IsPartial
        {
            get
            {
                return this.isPartial;
            }
        }


        private IList<ColumnSchema> columnSchemaList;
        public IList<ColumnSchema> ColumnSchemaList
        {
            get
            {
                return this.columnSchemaList;
            }
            set
            {
                // Any list can be assigned here, including null. A null list makes the computed
                // properties, the lookups and AddColumnSchema throw NullReferenceException.
                this.columnSchemaList = value;
            }
        }


        private IList<ForeignKey> foreignKeyList;
        public IList<ForeignKey> ForeignKeyList
        {
            get
            {
                return this.foreignKeyList;
            }
            set
            {
                this.foreignKeyList = value;
            }
        }


        private object tag;
        public object Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }


        /// <summary>
        /// Names keep the column order, so a composite key lists its columns in the order they were
        /// added.
        /// </summary>
        public IList<string> PKeyList
        {
            get
            {
                IList<string> keyList = new List<string>();
                foreach (ColumnSchema cols in this.columnSchemaList)
                {
                    if (cols.IsPrimaryKey)
                    {
                        keyList.Add(cols.ColumnName);
                    }
                }
                return keyList;
            }
        }


        public IList<string> NonPKColumnList
        {
            get
            {
                IList<string> nonPKColumnList = new List<string>();
                foreach (ColumnSchema cols in this.columnSchemaList)
                {
                    if (!cols.IsPrimaryKey)
                    {
                        nonPKColumnList.Add(cols.ColumnName);
                    }
                }
                return nonPKColumnList;
            }
        }


        /// <summary>
        /// Only the CLR type decides membership here, so primary-key columns are included and every
        /// byte[] column is left out.
        /// </summary>
        public List<string> NonBlobColumnList
        {
            get
            {
                List<string> blobColumnNonPKList = new List<string>();
                foreach (ColumnSchema cols in this.ColumnSchemaList)
                {
                    if (cols.ColumnType != typeof(byte[]))
                    {
                        blobColumnNonPKList.Add(cols.ColumnName);
                    }
                }
                return blobColumnNonPKList;
            }
        }


        /// <summary>
        /// Because the IsTimestamp check appears only here, a byte[] timestamp column ends up in
        /// neither this list nor NonBlobColumnList.
        /// </summary>
        public IList<string> BlobColumnList
        {
            get
            {
                IList<string> blobColumnList = new List<string>();
                foreach (ColumnSchema cols in this.ColumnSchemaList)
                {
                    if (cols.ColumnType == typeof(byte[]) && !cols.IsTimestamp)
                    {
                        blobColumnList.Add(cols.ColumnName);
                    }
                }
                return blobColumnList;
            }
        }


        /// <summary>
        /// For example, the columns Id (int, key), Name (string) and Photo (byte[]) give just Name.
        /// </summary>
        public List<string> NonBlobNonPkColumnList
        {
            get
            {
                List<string> nonBlobNonPKColumnList = new List<string>();
                foreach (ColumnSchema cols in this.ColumnSchemaList)
                {
                    if (cols.ColumnType != typeof(byte[]) && !cols.IsPrimaryKey)
                    {
                        nonBlobNonPKColumnList.Add(cols.ColumnName);
                    }
                }
                return nonBlobNonPKColumnList;
            }
        }


        /// <summary>
        /// Returns the first flagged column in list order, or null if none is flagged. Any further
        /// flagged columns are ignored.
        /// </summary>
        public string AutoIncreasedColumn
        {
            get
            {
                foreach (ColumnSchema cs in this.ColumnSchemaList)
                {
                    if (cs.AutoIncreased)
                    {
                        return cs.ColumnName;
                    }
                }
                return null;
            }
        }


        public PrimaryKey PrimaryKey
        {
            get
            {
                // Each access builds a new PrimaryKey from a freshly computed PKeyList.
                return new PrimaryKey(this.PKeyList);
            }
        }


        public bool HasUniquePKey
        {
            get
            {
                // True only for exactly one key column. Both a table with no key and a table with
                // a composite key give false.
                return this.PKeyList.Count == 1;
            }
        }


        /// <summary>
        /// A plain flag set by callers, which no member of this class reads.
        /// </summary>
        private bool isSqlServer2005OrHigh;
        public bool IsSqlServer2005OrHigh
        {
            get
            {
                return this.isSqlServer2005OrHigh;
            }
            set
            {
                this.isSqlServer2005OrHigh = value;
            }
        }


        public void AddForeignKey(ForeignKey fKey)
        {
            this.foreignKeyList.Add(fKey);
        }


        public void AddColumnSchema(ColumnSchema colSchema)
        {
            this.columnSchemaList.Add(colSchema);
        }


        /// <summary>
        /// A linear search using string ==, so matching is ordinal and case-sensitive. If two
        /// columns share a name, the first one wins.
        /// </summary>
        public ColumnSchema GetColumnSchema(string columnName)
        {
            foreach (ColumnSchema cs in this.columnSchemaList)
            {
                if (cs.ColumnName == columnName)
                {
                    return cs;
                }
            }
            return null;
        }


        /// <summary>
        /// Uses the same case-sensitive name match as GetColumnSchema.
        /// </summary>
        public bool Contains(string colName)
        {
            foreach (ColumnSchema cols in this.columnSchemaList)
            {
                if (cols.ColumnName == colName)
                {
                    return true;
                }
            }
            return false;
        }


        public void Clear()
        {
            // Empties only the column list. Foreign keys, Tag and IsPartial are left as they were.
            this.columnSchemaList.Clear();
        }


        public string GetFirstPKeyName()
        {
            // PKeyList is rebuilt on each of the two accesses. The result is the first key column
            // in list order, or null if there is no key.
            if (this.PKeyList.Count == 0)
            {
                return null;
            }
            return this.PKeyList[0].ToString();
        }


        public IList<ForeignKey> GetForeignKeyListBy(string parentTable)
        {
            IList<ForeignKey> list = new List<ForeignKey>();
            foreach (ForeignKey fKey in this.foreignKeyList)
            {
                // Every foreign key whose parent matches is returned, so a table with two keys to
                // the same parent yields both.
                if (fKey.ParentTable == parentTable)
                {
                    list.Add(fKey);
                }
            }
            return list;
        }


        public bool IsChildOf(string parentTableName)
        {
            // A single foreign key naming the parent is enough for the table to count as its
            // child.
            return this.GetForeignKeyListBy(parentTableName).Count > 0;
        }
    }
}
