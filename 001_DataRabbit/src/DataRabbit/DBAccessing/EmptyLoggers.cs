using System;
using System.Collections.Generic;
using System.Data;

namespace DataRabbit.DBAccessing
{
    /// <summary>
    /// The operation logger used where none is given: it records nothing.
    /// </summary>
    public class EmptyDBOperationLogger : IDBOperationLogger
    {
        public bool LogAllActionEnabled { set { } }

        public void LogAllAction(string cmdText)
        {
        }

        public bool LogBusinessOrderEnabled { set { } }

        public void LogBusinessOrder(IList<string> tableList)
        {
        }
    }

    /// <summary>
    /// The exception logger used where none is given: it records nothing.
    /// </summary>
    public class EmptyDBExceptionLogger : IDBExceptionLogger
    {
        public void LogException(Exception ee, string methodName, string cmdText, IDataParameterCollection parameters)
        {
        }
    }
}
