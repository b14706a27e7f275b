/*
 * Stores a remote address string, reached only through its getter and setter, with a public list
 * of three-part reply parameter entries that begins empty.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ReplyRouting
{
	internal class ReplyRoute
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string remoteAddress;

		public List<ESBasic.Parameter<string, int, byte[]>> ReplyParameters;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReplyRoute(string address)
		{
			ReplyParameters = new List<ESBasic.Parameter<string, int, byte[]>>();
			SetRemoteAddress(address);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string GetRemoteAddress() => remoteAddress;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetRemoteAddress(string address)
		{
			// Replaces the previous address outright and leaves the parameter list untouched.
			remoteAddress = address;
		}
	}
}
