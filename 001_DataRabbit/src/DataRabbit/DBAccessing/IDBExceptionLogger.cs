/*
 * Records a failed database call: exception, method name, SQL text and parameters.
 */
using System;
using System.Data;

namespace DataRabbit.DBAccessing
{
    public interface IDBExceptionLogger
    {
        void LogException(Exception ee, string methodName, string cmdText, IDataParameterCollection parameters);
    }
}
