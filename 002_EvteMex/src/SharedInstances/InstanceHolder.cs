/*
 * Keeps one shared InstanceHolder: Instance() creates it on the first call and returns that same
 * object afterwards, and the constructor is private.
 */
using System.Runtime.CompilerServices;

namespace SharedInstances
{
	internal class InstanceHolder
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		InstanceHolder()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static InstanceHolder Instance()
		{
			if (instance == null)
			{
				instance = new InstanceHolder();
			}
			return instance;
		}

		private static InstanceHolder instance;
	}
}
