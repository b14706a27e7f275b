/*
 * Row-level access to one named table through DataTable and DataRow, with conditions given as
 * where strings. NewRow and GetEmptyTable give rows shaped like the table, and CommitData pushes a
 * DataTable's changes back.
 */
using System.Data;

namespace DataRabbit.DBAccessing.Relation
{
    /// <summary>
    /// 没影响另一个表的数据存取接口；不需要entity类对象。
    /// </summary>
    public interface ITableAccesser : ITransactionAccesser
    {
        string TableName { get; }

        /// <summary>
        /// 提交数据：insert/delete/update
        /// </summary>
        /// <param name="dt"></param>
        void CommitData(DataTable dt);
        void Delete(string where);
        void Clear();

        void Insert(DataRow row);
        DataSet Get(string where);
        DataRow GetOne(string where);
        DataTable GetEmptyTable();
        int GetRecordsCount(string where);
        DataRow NewRow();
    }
}
