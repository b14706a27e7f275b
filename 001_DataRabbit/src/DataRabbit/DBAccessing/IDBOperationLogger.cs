/*
 * Has two logging channels, each with a write-only enable switch: one takes command text, the
 * other a list of table names.
 */
using System.Collections.Generic;

namespace DataRabbit.DBAccessing
{
    public interface IDBOperationLogger
    {
        bool LogAllActionEnabled { set;}
        void LogAllAction(string cmdText);       

        bool LogBusinessOrderEnabled { set;}
        void LogBusinessOrder(IList<string> tableList);
    }
}
