/*
 * Pairs a session token, read and written only through two methods, with a public list of
 * three-part parameter entries that starts empty for callers to fill.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ClientMessaging
{
	internal class ClientSession
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string sessionToken;

		public List<ESBasic.Parameter<ESFramework.ClientType, int, byte[]>> ClientParameters;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ClientSession(string token)
		{
			ClientParameters = new List<ESBasic.Parameter<ESFramework.ClientType, int, byte[]>>();
			// The token passes through the setter, so construction and later changes share one
			// assignment path.
			SetSessionToken(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string GetSessionToken() => sessionToken;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetSessionToken(string token)
		{
			sessionToken = token;
		}
	}
}
