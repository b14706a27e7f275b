using System.Data;

namespace DataRabbit.DBAccessing
{
    /// <summary>
    /// Engines the layer targets; DataAccessContext and DbCommandFactory report one of these
    /// values.
    /// </summary>
    public enum DataBaseType
    {
        MySql,
        SqlServer,
        Sqlite,
        Oracle,
        PostgreSQL,
        Dm,
        Kdbndp,
        GBase
    }

    /// <summary>
    /// 命令执行器。
    /// </summary>
    public interface ICommandExcuter
    {
        /// <summary>
        /// Do* methods take plain SQL text without parameters, so any values must already be in the
        /// text; Excute* and ExecuteScalar take prepared commands that can carry parameters.
        /// </summary>
        bool InTransaction { get; }

        /// <summary>
        /// 执行SQL命令(插入/更新/删除等)。
        /// </summary>
        /// <param name="command"></param>
        void ExcuteCommand(IDbCommand command);


        /// <summary>
        /// 执行SQL命令(插入/更新/删除等)。不需要参数
        /// </summary>
        /// <param name="command"></param>
        void DoCommand(string command);

        /// <summary>
        /// 执行返回记录集的SQL
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        DataSet ExcuteQuery(IDbCommand command);

        /// <summary>
        /// 执行返回记录集的SQL,不需要参数
        /// </summary>
        DataSet DoQuery(string query);

        /// <summary>
        /// 获取指定表的空表结构
        /// </summary>
        DataTable GetEmptyTable(string tableName);

        /// <summary>
        /// 执行标量查询
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        object ExecuteScalar(IDbCommand command);

        /// <summary>
        /// 执行简单的标量查询，不需要参数
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        object DoScalar(string query);
    }
}
