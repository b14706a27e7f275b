/*
 * Describes one database column as a serializable, cloneable record: its name, CLR type, SQL type
 * text, length, key, identity, timestamp and null flags, a free-text comment and an arbitrary tag.
 * Almost all members just store a value. The one rule the class enforces is that marking a column
 * as primary key clears its null flag. Clone rebuilds the record through a five-argument
 * constructor and then sets the remaining fields one by one.
 */
using System;

namespace DataRabbit.DBAccessing 
{
    [Serializable]
    public partial class ColumnSchema:ICloneable
    {
        private string columnName;
        public string ColumnName
        {
            get
            {
                return this.columnName;
            }
            set
            {
                this.columnName = value;
            }
        }


        private Type columnType;
        public Type ColumnType
        {
            get
            {
                return this.columnType;
            }
            set
            {
                this.columnType = value;
            }
        }


        /// <summary>
        /// Kept as plain text, not as an enum value, and nothing here checks it against a list of
        /// known types.
        /// </summary>
        private string sqlDbType;
        public string SqlDbType
        {
            get
            {
                return this.sqlDbType;
            }
            set
            {
                this.sqlDbType = value;
            }
        }


        private int maxLength;
        public int MaxLength
        {
            get
            {
                return this.maxLength;
            }
            set
            {
                this.maxLength = value;
            }
        }


        private bool isPrimaryKey;
        public bool IsPrimaryKey
        {
            get
            {
                return this.isPrimaryKey;
            }
            set
            {
                this.isPrimaryKey = value;
                // Only setting the flag to true changes allowNull, and setting it back to false
                // leaves allowNull at false. The non-null rule holds only if IsPrimaryKey is set
                // after AllowNull, because a later AllowNull = true overrides it.
                if (this.isPrimaryKey)
                {
                    this.allowNull = false;
                }
            }
        }


        private bool autoIncreased;
        public bool AutoIncreased
        {
            get
            {
                return this.autoIncreased;
            }
            set
            {
                this.autoIncreased = value;
            }
        }


        /// <summary>
        /// DataSchema.BlobColumnList uses this flag to leave byte[] timestamp columns out of its
        /// blob list.
        /// </summary>
        private bool isTimestamp;
        public bool IsTimestamp
        {
            get
            {
                return this.isTimestamp;
            }
            set
            {
                this.isTimestamp = value;
            }
        }


        private bool allowNull;
        public bool AllowNull
        {
            get
            {
                return this.allowNull;
            }
            set
            {
                this.allowNull = value;
            }
        }


        private string comment;
        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }


        /// <summary>
        /// Because the class is [Serializable], binary serialization of a ColumnSchema also needs
        /// whatever object is stored here to be serializable.
        /// </summary>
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
        /// Returns the column name, so a column whose name was never set shows as null.
        /// </summary>
        public override string ToString()
        {
            return this.columnName;
        }


        public object Clone()
        {
            // The copy passes only name, type, length, key and null flags to the constructor;
            // SqlDbType, AutoIncreased and IsTimestamp are copied afterwards. Tag is shared by
            // reference, not duplicated.
            ColumnSchema a = new ColumnSchema(this.columnName, this.columnType, this.maxLength, this.isPrimaryKey, this.allowNull);
            a.SqlDbType = this.sqlDbType;
            a.AutoIncreased = this.autoIncreased;
            a.IsTimestamp = this.isTimestamp;
            // Comment is also set after construction, and sharing the string reference is harmless
            // because strings are immutable.
            a.Comment = this.comment;
            a.Tag = this.tag;
            return a;
        }
    }
}
