/*
 * Binds the window registry base to the Cydebex user, group and organization types and supplies
 * its factory methods, passing the chat context straight to the base constructor.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EvteMexWindows
{
	/// <summary>
	/// Registry for the Cydebex types. Only the profile factory builds a window; the others return
	/// null.
	/// </summary>
	internal class CydebexWindowRegistry : TalkWindows.WindowRegistryBase<EvteMex.CydebexUser, EvteMex.CydebexGroup, EvteMex.CydebexOrganization>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CydebexWindowRegistry(TalkClient.ChatContext<EvteMex.CydebexUser, EvteMex.CydebexGroup, EvteMex.CydebexOrganization> context) : base(context)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override CPF.Controls.Window CreateKeyedWindow(string key)
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override CPF.Controls.Window CreateNamedWindow(string name)
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override CPF.Controls.Window CreateMainWindow()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override CPF.Controls.Window CreateProfileWindow(string id)
		{
			// The base keeps this dialog in its profile slot until the dialog closes, so a later
			// FindWindowById call with a different id still returns this same dialog.
			FriendDialogs.ShareToFriendDialog dialog = new FriendDialogs.ShareToFriendDialog(id);
			return dialog;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override CPF.Controls.Window CreateTaggedWindow(string id, string text, List<string> items)
		{
			// OpenWindow runs this factory on every call.
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override CPF.Controls.Window CreateSessionWindow(string id)
		{
			// GetWindowByName runs this factory on every call.
			return null;
		}
	}
}
