namespace DataRabbit
{
    /// <summary>
    /// TPKey is the primary key type; the Insert summary limits it to string, Guid or int.
    /// </summary>
    public interface IEntity<TPKey>
    {
        /// <summary>
        /// 获取主键的值。Insert/Update时必须的方法。
        /// </summary>
        /// <returns></returns>
        TPKey GetPKeyValue();
    }
}
