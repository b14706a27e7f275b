/*
 * Defers a one-argument action to the main thread: Post schedules Run, and Run calls the action
 * with the stored argument and logs any failure.
 */
using System;
using System.Runtime.CompilerServices;
using Assets;
using CPF.Threading;
using ESBasic.Loggers;

namespace OneArgDispatch
{
	internal class OneArgDispatcher<T1>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public OneArgDispatcher(Action<T1> action, T1 arg1)
		{
			// A reference-type argument keeps its identity, so changes made to that object before
			// Run executes are seen by the action.
			this.arg1 = arg1;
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
				this.action(this.arg1);
			}
			catch (Exception ex)
			{
				AvatarCache.GetLogger().Log(ex, ex.Message, ErrorLevel.High);
			}
		}

		private T1 arg1;

		private Action<T1> action;
	}
}
