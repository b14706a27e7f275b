/*
 * Raw SQL access within the transaction context. ExcuteRegularQuery alone takes named parameter
 * values plus a prefix for them.
 */
using System.Collections.Generic;
using System.Data;

namespace DataRabbit.DBAccessing.Relation
{
    /// <summary>
    /// 直接执行SQL语句的数据访问接口。
    /// </summary>
    public interface IRelationAccesser : ITransactionAccesser
    {
        void DoCommand(string command);
        DataSet DoQuery(string query);
        DataSet ExcuteRegularQuery(string regularQuery, string paraPrefix, IDictionary<string, object> paraValues);
        object DoScalar(string query);
    }
}
