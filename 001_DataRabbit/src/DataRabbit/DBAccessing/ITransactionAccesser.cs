using System.Data;

namespace DataRabbit.DBAccessing
{
   /// <summary>
    /// 数据访问接口。在进行事务性的访问时，可以显式制定事务。
    /// </summary>
    public interface ITransactionAccesser
    {
        /// <summary>
        /// 本次读写是否处于事务之中。
        /// </summary>
        bool InTransaction { get; }

        /// <summary>
        /// 事务的隔离级别，只可读不可写！
        /// </summary>
        IsolationLevel IsolationLevel { get; }
    }
}
