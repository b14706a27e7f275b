/*
 * Supplies entity mappings, either built from a given DataSchema or without one.
 */
namespace MappingFactories
{
    interface MappingSource
    {
        DataRabbit.DBAccessing.Mapping.IORMapping<TEntity> GetMapping<TEntity>(DataRabbit.DBAccessing.DataSchema schema);
        DataRabbit.DBAccessing.Mapping.IORMapping<TEntity> GetMapping<TEntity>();
    }
}
