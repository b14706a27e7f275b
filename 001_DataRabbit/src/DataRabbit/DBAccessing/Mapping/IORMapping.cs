/*
 * Converts between DataRow and entity. The withBlob flag and LoadBlob let blob columns be read
 * separately from the rest of the entity.
 */
using System.Data;
using ESBasic.Emit.ForEntity;

namespace DataRabbit.DBAccessing.Mapping
{
    /// <summary>
    /// 实现由<see cref="DataRow"/>到一个CLR对象('TEntity'指定)的映射；并将CLR对象的各个属性映射到数据库记录中。
    /// </summary>
    public interface IORMapping<TEntity> : IPropertyQuicker<TEntity>
    {
        TEntity GetEntityFrom(DataRow row, bool withBlob);
        void LoadBlob(TEntity entity, DataRow row);
        void FillParameterValue(IDbCommand command, TEntity entity);
    }
}
