/*
 * Reflection-based mapping between one entity type and ADO.NET rows and commands. It converts a
 * row to an entity, reloads blob columns, fills command parameters from an entity, and gets or
 * sets properties by name. It hands these to DataHelper and ReflectionHelper and builds new
 * instances with Activator. Of the DataSchema it is given, it keeps only the blob column list, so
 * the other operations work from the entity, row or command alone. SchemaMappingRepository creates
 * it, and the repository's per-type cache keeps one instance for each entity type.
 */
using System;
using System.Collections.Generic;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Mapping;
using System.Data;
using ESBasic.Helpers;
using ESBasic.Emit.ForEntity;
using System.Runtime.CompilerServices;

namespace EntityRowMapping
{
    /// <summary>
    /// 反射实现
    /// </summary>
    internal class EntityMapping<TEntity> : IORMapping<TEntity>, IPropertyQuicker<TEntity>    
    {
        private string tableName;
        private IList<string> blobColumnList;

        public EntityMapping(DataSchema dataSchema)
        {
            // Taken from the schema once at construction and used only by LoadBlob.
            this.blobColumnList = dataSchema.BlobColumnList;
        }

        #region IORMapping<TEntity> 成员

        /// <summary>
        /// 从DataRow读取一个实体
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TEntity GetEntityFrom(DataRow row, bool throwExptWhenPKeyNotMatch)
        {
            // DataHelper builds the entity from the row's values by itself.
            return DataHelper.ConvertRowToObject<TEntity>(row);
        }

        /// <summary>
        /// 从DataRow读取一个实体
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadBlob(TEntity entity, DataRow row)
        {
            // Updates the existing entity from the row, passing along the schema's blob column
            // list rather than creating a new object.
            DataHelper.RefreshEntityFields(entity, row, blobColumnList);
        }


        /// <summary>
        /// 从实体对象中提取参数值，并填入参数数组
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FillParameterValue(IDbCommand command, TEntity entity)
        {
            DataHelper.FillCommandParameterValue(command, entity);
        }

        /// <summary>
        /// 获取对象的属性值，只支持一级属性
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetPropertyValue(TEntity entity, string key)
        {
            // GetValue and SetValue below call the same helpers but take the entity as object, for
            // callers that do not know TEntity.
            return DataHelper.GetColumnValue(entity, key);
        }

        /// <summary>
        /// 设置对象的属性值，只支持一级属性
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPropertyValue(TEntity entity, string key, object value)
        {
            ReflectionHelper.SetProperty(entity, key, value);
        }

        /// <summary>
        /// 获取对象的属性值，只支持一级属性
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetValue(object entity, string key)
        {
            return DataHelper.GetColumnValue(entity, key);
        }

        /// <summary>
        /// 设置对象的属性值，只支持一级属性
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValue(object entity, string key, object value)
        {
            ReflectionHelper.SetProperty(entity, key, value);
        }

        /// <summary>
        /// 空构造函数创建对象
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TEntity CreateEntity()
        {
            // Needs a public parameterless constructor, which MappingRepositoryBase checks for
            // before it builds any mapping.
            return Activator.CreateInstance<TEntity>();
        }

        #endregion
    }
}
