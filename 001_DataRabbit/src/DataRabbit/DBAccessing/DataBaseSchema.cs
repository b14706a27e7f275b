/*
 * Maps table names to their DataSchema descriptions for a whole database. Every method that reads
 * or writes the map locks on the dictionary object itself, so one instance can be shared between
 * threads. Add replaces any existing entry with the same name. Lookups return null for a missing
 * table instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ESBasic.Collections;

namespace DataRabbit.DBAccessing  
{
    [Serializable]
    public class DataBaseSchema 
    {
        /// <summary>
        /// The dictionary is created without a comparer, so table names match case-sensitively.
        /// </summary>
        private IDictionary<string, DataSchema> schemaDictionary = new Dictionary<string, DataSchema>();
        public void Add(string table, DataSchema schema)
        {
            IDictionary<string, DataSchema> obj = this.schemaDictionary;
            lock (obj)
            {
                if (this.schemaDictionary.ContainsKey(table))
                {
                    // Removing the old entry first turns Add into an insert-or-replace, because
                    // Dictionary.Add throws ArgumentException on a duplicate key.
                    this.schemaDictionary.Remove(table);
                }
                this.schemaDictionary.Add(table, schema);
            }
        }


        public IList<string> GetTableList()
        {
            IDictionary<string, DataSchema> obj = this.schemaDictionary;
            lock (obj)
            {
                // The keys are copied while the lock is held, so the caller gets a snapshot that
                // later Add or Clear calls do not change.
                return CollectionConverter.CopyAllToList<string>(this.schemaDictionary.Keys);
            }
        }


        public DataSchema GetDataSchema(string table)
        {
            IDictionary<string, DataSchema> obj = this.schemaDictionary;
            lock (obj)
            {
                if (!this.schemaDictionary.ContainsKey(table))
                {
                    return null;
                }
                return this.schemaDictionary[table];
            }
        }

        public bool Contains(string table)
        {
            IDictionary<string, DataSchema> obj = this.schemaDictionary;
            lock (obj)
            {
                return this.schemaDictionary.ContainsKey(table);
            }
        }


        public void Clear()
        {
            IDictionary<string, DataSchema> obj = this.schemaDictionary;
            lock (obj)
            {
                this.schemaDictionary.Clear();
            }
        }


        public bool IsValid()
        {
            // This checks only that the dictionary reference exists, so an empty schema with no
            // tables still counts as valid.
            return this.schemaDictionary != null;
        }
    }
}
