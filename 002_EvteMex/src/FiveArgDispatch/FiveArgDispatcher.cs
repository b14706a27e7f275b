/*
 * Stores a five-argument action with its arguments, then runs it on the main thread: Post hands
 * Run to Dispatcher.MainThread.BeginInvoke, and Run calls the action with the stored values.
 */
using System;
using System.Runtime.CompilerServices;
using Assets;
using CPF.Threading;
using ESBasic.Loggers;

namespace FiveArgDispatch
{
	internal class FiveArgDispatcher<T1, T2, T3, T4, T5>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public FiveArgDispatcher(Action<T1, T2, T3, T4, T5> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
		{
			this.arg1 = arg1;
			this.arg2 = arg2;
			this.arg3 = arg3;
			this.arg4 = arg4;
			this.arg5 = arg5;
			this.action = action;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Post()
		{
			Dispatcher.MainThread.BeginInvoke(new Action(this.Run));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Run()
		{
			try
			{
				this.action(this.arg1, this.arg2, this.arg3, this.arg4, this.arg5);
			}
			catch (Exception ex)
			{
				// The catch keeps any exception, including one from a null action, from leaving
				// Run; it is logged at high level instead.
				AvatarCache.GetLogger().Log(ex, ex.Message, ErrorLevel.High);
			}
		}

		private T1 arg1;

		private T2 arg2;

		private T3 arg3;

		private T4 arg4;

		private T5 arg5;

		private Action<T1, T2, T3, T4, T5> action;
	}
}
