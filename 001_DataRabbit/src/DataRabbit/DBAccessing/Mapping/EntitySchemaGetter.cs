/*
 * Builds the DataSchema for an entity type once, through DataSchemaHelper.DistillSchema, and
 * caches it per type under a lock. The first call for a type fixes its schema, and later calls get
 * the cached one whatever key name, auto-increase flag or column list they pass.
 */
using System;
using System.Collections.Generic;
using DataRabbit.DBAccessing;
using ESBasic.Collections;
using System.Runtime.CompilerServices;

namespace DataRabbit.DBAccessing.Mapping
{
    public class EntitySchemaGetter : IDataSchemaGetter
    {
        private Dictionary<Type, DataSchema> schemaCache = new Dictionary<Type, DataSchema>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual DataSchema GetDataSchema<TEntity>(string sourceTable)
        {
            // sourceTable is not passed on; the schema is requested with no key name,
            // auto-increase false and no column list.
            return GetDataSchema<TEntity>(null, false, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual DataSchema GetDataSchema<TEntity>(string pkeyName, bool pkeyAutoIncrease, List<string> columnList)
        {
            // Check and add happen under one lock, so two threads asking for a new type add it
            // only once.
            lock (schemaCache)
            {
                Type type = typeof(TEntity);
                if (!schemaCache.ContainsKey(type))
                {
                    schemaCache.Add(type, DataSchemaHelper.DistillSchema(typeof(TEntity), pkeyName, pkeyAutoIncrease, columnList));
                }

                return schemaCache[type];
            }
        }
    }
}
