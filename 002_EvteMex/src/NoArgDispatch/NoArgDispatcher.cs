/*
 * Wraps a parameterless action so that Post schedules it on the main-thread dispatcher. Run
 * catches any exception, including a NullReferenceException from a null action, and logs it at
 * high level.
 */
using System;
using System.Runtime.CompilerServices;
using Assets;
using CPF.Threading;
using ESBasic.Loggers;

namespace NoArgDispatch
{
	internal class NoArgDispatcher
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public NoArgDispatcher(Action action)
		{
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
				this.action();
			}
			catch (Exception ex)
			{
				AvatarCache.GetLogger().Log(ex, ex.Message, ErrorLevel.High);
			}
		}

		private Action action;
	}
}
