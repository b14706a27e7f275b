using System;

namespace UiDispatch
{
    /// <summary>
    /// Runs a handler on the UI thread; the chat content box hands itself to the file-transfer viewer as one.
    /// </summary>
    public interface IUiDispatcher
    {
        void ActionOnUI<T>(Action<T> action, T t);

        void ActionOnUI<T1, T2, T3>(Action<T1, T2, T3> action, T1 t1, T2 t2, T3 t3);
    }
}
