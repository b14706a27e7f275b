using System.Collections.Generic;


namespace DataRabbit
{
    /// <summary>
    /// Write side of entity access for one entity type; IOrmAccesser joins it with the query side.
    /// </summary>
    public interface IEntityModifier<TEntity>
    {
        /// <summary>
        /// 插入一个记录；适用于主键非自增的情况
        /// framework已经强制规定：实体类实现了IEntity接口，最后的逻辑要求主键为string，guid或int类型。
        /// </summary>
        /// <param name="entity"></param>
        void Insert(TEntity entity);

        /// <summary>
        /// 插入一个记录；适用于主键为自增类型的情况(int)。
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="identity">返回当前记录的Int型的主键。</param>
        void Insert(TEntity entity, out object identity);

        /// <summary>
        /// 插入一个时要注意：
        /// 1.主键冲突的插入将失败。
        /// 2.当entity中的一个property为null时，根据<see cref="EzOrmMapper.WhenInsertNull"/>的不同取值，有如下情况：
        ///   a) 为Default时，则指定字段的插入将使用数据库相应字段的缺省值；
        ///   b) 为Java时，插入的字段值为三个，null/false/0，分别对应CSharp的类型时为：null/false/0；
        ///   c) 为Current时，则插入的字段值遵循缺省的C#赋值情况，即：可空的类型使用null做为缺省值；不可空的类型使用值类型的C#缺省值；引用类型使用null做为缺省值。
        /// </summary>
        /// <param name="list"></param>
        void Insert(IList<TEntity> list);

        /// <summary>
        /// 更新列，不做逻辑合法性检查。
        /// </summary>
        /// <param name="updatings"></param>
        /// <param name="conditions"></param>
        void Update(ICollection<ColumnUpdating> updatings, params Filter[] conditions);
        /// <summary>
        /// Single-column form of the update above, with the same lack of logic checks.
        /// </summary>
        void Update(ColumnUpdating columnUpdating, params Filter[] conditions);
        /// <summary>
        /// Same update driven by a filter tree, so conditions can combine and/or instead of a flat
        /// filter list.
        /// </summary>
        void Update(ICollection<ColumnUpdating> updatings, IFilterTree tree);

        /// <summary>
        /// 更新entity中的所有字段，根据C#中的Default缺省值，对于entity中的null值将覆盖数据库中相应的值。
        /// </summary>
        /// <param name="entity"></param>
        void Update(TEntity entity);

        /// <summary>
        /// 删除指定Key的记录。
        /// </summary>
        /// <param name="id"></param>
        void Delete(object id);

        /// <summary>
        /// 删除符合条件的记录。
        /// </summary>
        /// <param name="conditions"></param>
        void Delete(params Filter[] conditions);
        /// <summary>
        /// Tree form of the conditional delete; all matching records are removed in one call.
        /// </summary>
        void Delete(IFilterTree tree);

        /// <summary>
        /// 清空表中所有的记录，使用Delete方法实现。从日志记录的角度考虑，删除记录使用Truncate方法更好。
        /// </summary>
        void Clear();

        /// <summary>
        /// 使用Truncate方法清空表，速度快。
        /// </summary>
        void ClearByTruncate();
    }
}
