namespace DataRabbit
{
    /// <summary>
    /// 实体的查询与修改。
    /// </summary>
    public interface IEntityAccesser<TEntity> : IEntityQuerist<TEntity>, IEntityModifier<TEntity>
    {
    }
}
