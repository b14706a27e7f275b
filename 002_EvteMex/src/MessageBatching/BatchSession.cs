/*
 * Keeps a display label behind getter and setter methods alongside a public list of four-part
 * parameter entries, created empty so callers can add to it at once.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace MessageBatching
{
	internal class BatchSession
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string displayLabel;

		public List<ESBasic.Parameter<string, int, byte[], string>> BatchParameters;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BatchSession(string label)
		{
			BatchParameters = new List<ESBasic.Parameter<string, int, byte[], string>>();
			// No check is made on the label, so null or empty values are stored as given.
			SetDisplayLabel(label);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string GetDisplayLabel() => displayLabel;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetDisplayLabel(string label)
		{
			displayLabel = label;
		}
	}
}
