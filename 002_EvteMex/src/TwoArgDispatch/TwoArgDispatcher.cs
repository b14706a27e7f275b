/*
 * Defers a two-argument action to the main thread. The constructor stores the arguments, Post
 * schedules Run on the dispatcher, and Run calls the action.
 */
using System;
using System.Runtime.CompilerServices;
using Assets;
using CPF.Threading;
using ESBasic.Loggers;

namespace TwoArgDispatch
{
	internal class TwoArgDispatcher<T1, T2>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TwoArgDispatcher(Action<T1, T2> action, T1 arg1, T2 arg2)
		{
			this.arg1 = arg1;
			this.arg2 = arg2;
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
				this.action(this.arg1, this.arg2);
			}
			catch (Exception ex)
			{
				AvatarCache.GetLogger().Log(ex, ex.Message, ErrorLevel.High);
			}
		}

		private T1 arg1;

		private T2 arg2;

		private Action<T1, T2> action;
	}
}
