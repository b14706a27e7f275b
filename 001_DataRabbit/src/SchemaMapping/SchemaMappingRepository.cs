/*
 * Concrete mapping repository whose CreateMapping builds the reflection-based EntityMapping, so
 * the base cache holds one EntityMapping per entity type requested. Only the constructor that
 * takes a schema getter supports the GetMapping overloads that look up a schema.
 */
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using ESBasic.Helpers;
using System.Runtime.CompilerServices;

namespace SchemaMapping
{
    internal class SchemaMappingRepository : EntityMappingCache.MappingRepositoryBase
    {
        #region Constructor
  
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SchemaMappingRepository()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SchemaMappingRepository(IDataSchemaGetter datSchemaGet)
            : base(datSchemaGet)
        {
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IORMapping<TEntity> CreateMapping<TEntity>(DataSchema dataSchema)
        {
            // Runs at most once per entity type, because the base class caches what it returns.
            return new EntityRowMapping.EntityMapping<TEntity>(dataSchema);
        }
    }
}
