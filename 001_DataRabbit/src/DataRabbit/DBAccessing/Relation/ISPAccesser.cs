/*
 * Runs stored procedures by name with SPParameter lists. Both forms return output values through
 * an out dictionary, and one also returns a DataSet.
 */
using System.Collections.Generic;
using System.Data;

namespace DataRabbit.DBAccessing.Relation
{
    /// <summary>
    /// 存储过程访问接口。
    /// </summary>
    public interface ISPAccesser : ITransactionAccesser
    {
        void ExcuteNoneQuery(string spName, IList<SPParameter> parms, out IDictionary<string, object> outVals);
        DataSet ExcuteQuery(string spName, IList<SPParameter> parms, out IDictionary<string, object> outVals);
    }
}
