/*
 * Base for repositories that hand out one IORMapping per entity type. The first two GetMapping
 * overloads ask the schema getter for a schema, then fall into the overload taking a DataSchema.
 * That overload rejects types without a public parameterless constructor. Under a lock it then
 * returns the cached mapping for the type, or has the subclass's CreateMapping build one and
 * stores it.
 */
using System;
using System.Collections.Generic;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using System.Runtime.CompilerServices;

namespace EntityMappingCache
{
    abstract class MappingRepositoryBase : MappingFactories.MappingSource
    {
        #region ORMapping管理
        /// <summary>
        /// Each value is the IORMapping&lt;T&gt; for its key type T. Values are stored as object so
        /// one dictionary can hold all entity types, and GetMapping casts them back.
        /// </summary>
        private IDictionary<Type, object> mappingCache;
        private IDataSchemaGetter dataSchemaGetter;

        protected MappingRepositoryBase()
        {
            this.mappingCache = new Dictionary<Type, object>();
        }

        protected MappingRepositoryBase(IDataSchemaGetter dataSchemaGetter) : this()
        {
            this.dataSchemaGetter = dataSchemaGetter;
        }

        protected abstract IORMapping<TEntity> CreateMapping<TEntity>(DataSchema dataSchema);

        public IORMapping<TEntity> GetMapping<TEntity>()
        {
            // Uses the getter from the second constructor; after the parameterless one it is null
            // and this call throws.
            DataSchema dataSchema = dataSchemaGetter.GetDataSchema<TEntity>(null);
            return GetMapping<TEntity>(dataSchema);
        }

        
        public IORMapping<TEntity> GetMappingByKey<TEntity>(string tableName, bool pkeyAutoIncrease)
        {
            // tableName is passed in the getter's key-name position, with no column list.
            DataSchema dataSchema = dataSchemaGetter.GetDataSchema<TEntity>(tableName, pkeyAutoIncrease, null);
            return GetMapping<TEntity>(dataSchema);
        }

        public IORMapping<TEntity> GetMapping<TEntity>(DataSchema dataSchema)
        {
            // GetConstructor with an empty type array finds only a public parameterless
            // constructor, which EntityMapping.CreateEntity needs.
            if (typeof(TEntity).GetConstructor(new Type[0]) == null)
            {
                string message = string.Format("“{0}”无无参数构造器，不支持该类型对象的O-R映射！", typeof(TEntity).Name);
                throw new Exception(message);
            }            
                lock (mappingCache)
                {
                    Type key = typeof(TEntity);
                    // Once a type is cached, any schema passed in later is ignored for that type.
                    if (mappingCache.ContainsKey(key))
                    {
                        return (IORMapping<TEntity>)mappingCache[key];
                    }
                    else
                    {
                        IORMapping<TEntity> mapping = CreateMapping<TEntity>(dataSchema);
                        mappingCache.Add(key, mapping);
                        return mapping;
                    }
                }

        }

        #endregion
    }
}
