/*
 * Keeps per-user avatar images and display names in static caches that are filled on first request
 * from the talk directory, and answers ID lookups over the main window's session and group-box
 * stores. Both stores are fetched from LoginWindow.mainWin on every call, so mainWin must be set
 * before any lookup or registration runs. Registration adds an object only when its ID is absent,
 * so a later object with the same ID is dropped and the first one stays. RefreshChatSummary builds
 * a list item for a user, fills in its last-message text and time, and hands it to the main
 * window.
 */
using System;
using CPF.Drawing;
using ESBasic.ObjectManagement.Managers;
using TalkBase;
using EvteMex;
using EvteMex.Flat.Linux.Controls;
using ChatSessions;
using ChatRecords2;
using ChatInfo.Views;
using Login;
using Client2;
using Resources;

namespace ChatRegistry
{
	/// <summary>
	/// Static lookup over the open one-to-one sessions and group boxes, both keyed by ID. The
	/// stores themselves belong to LoginWindow.mainWin; this class only reads and adds to them.
	/// </summary>
	internal class ChatSessionCache
	{
		/// <summary>
		/// Entries stay until RemoveAvatar is called for that ID, and the static constructor
		/// creates the store before the first call.
		/// </summary>
		internal class AvatarCache
		{
			private static ObjectManager<string, Image> avatars;

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static Image GetAvatar(string userID)
			{
				// A null result from the store counts as a miss.
				Image avatar = avatars.Get(userID);
				// On a miss, the image is built from the user record and stored. This assumes
				// GetOrLoadUser returns a user for any ID passed in.
				if (avatar == null)
				{
					CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(userID);
					avatar = Assets.AvatarCache.GetHeadImage(user);
					avatars.Add(userID, avatar);
				}
				return avatar;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static void RemoveAvatar(string userID)
			{
				// Removing an entry makes the next GetAvatar call rebuild the image from the user
				// record as it is then.
				avatars.Remove(userID);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			static AvatarCache()
			{
				avatars = new ObjectManager<string, Image>();
			}
		}

		internal class DisplayNameCache
		{
			private static ObjectManager<string, string> displayNames;

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static string GetDisplayName(string userID)
			{
				string displayName = displayNames.Get(userID);
				// An empty cached name also counts as a miss, so a user whose DisplayName is empty
				// is looked up again on every call.
				if (string.IsNullOrEmpty(displayName))
				{
					CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(userID);
					displayNames.Add(userID, user.DisplayName);
					displayName = user.DisplayName;
				}
				return displayName;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static void RemoveDisplayName(string userID)
			{
				displayNames.Remove(userID);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			static DisplayNameCache()
			{
				displayNames = new ObjectManager<string, string>();
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static ObjectManager<string, ChatSession> ChatSessionStore()
		{
			// This returns mainWin's own store, so anything added through this class is seen by
			// every other code path that reads it.
			return LoginWindow.mainWin.GetChatBoxes();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static ObjectManager<string, FlatChatGroupBox> GroupBoxStore()
		{
			return LoginWindow.mainWin.GetGroupChatBoxes();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool ContainsSession(string id)
		{
			// ContainsSession checks both stores and returns true if the ID is in either one.
			ChatSession session = ChatSessionStore().Get(id);
			FlatChatGroupBox groupBox = GroupBoxStore().Get(id);
			if (session != null || groupBox != null)
			{
				return true;
			}
			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool HasChatSession(string id)
		{
			ChatSession session = ChatSessionStore().Get(id);
			if (session != null)
			{
				return true;
			}
			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool HasGroupBox(string id)
		{
			FlatChatGroupBox groupBox = GroupBoxStore().Get(id);
			if (groupBox != null)
			{
				return true;
			}
			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void RegisterChatSession(ChatSession newSession)
		{
			// The key is GetSessionGuid(), so HasChatSession and FindChatSession only find the
			// session when callers pass that same value.
			ChatSession session = ChatSessionStore().Get(newSession.GetSessionGuid());
			if (session == null)
			{
				ChatSessionStore().Add(newSession.GetSessionGuid(), newSession);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void RegisterGroupBox(FlatChatGroupBox newGroupBox)
		{
			FlatChatGroupBox groupBox = GroupBoxStore().Get(newGroupBox.GetGroupId());
			if (groupBox == null)
			{
				GroupBoxStore().Add(newGroupBox.GetGroupId(), newGroupBox);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static ChatSession FindChatSession(string id)
		{
			// On a miss FindChatSession returns null, and callers must check for it.
			ChatSession session = ChatSessionStore().Get(id);
			if (session != null)
			{
				return session;
			}
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static FlatChatGroupBox FindGroupBox(string id)
		{
			FlatChatGroupBox groupBox = GroupBoxStore().Get(id);
			if (groupBox != null)
			{
				return groupBox;
			}
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object FindSessionItem(string id)
		{
			// When an ID is in both stores, the one-to-one session wins and the group-box store is
			// not consulted.
			ChatSession session = ChatSessionStore().Get(id);
			if (session != null)
			{
				return session;
			}
			FlatChatGroupBox groupBox = GroupBoxStore().Get(id);
			if (groupBox != null)
			{
				return groupBox;
			}
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void RefreshChatSummary(CydebexUser user)
		{
			ChatInfoPanel infoPanel = new ChatInfoPanel();
			ChatSummary summary = infoPanel.ToListItem(user);
			ChatRecordPage recordPage = infoPanel.GetChatRecordPage2(user);
			// If the page is null or empty, LastWords keeps whatever ToListItem set.
			if (recordPage != null && recordPage.Content.Count > 0)
			{
				// Only the first record of the page is used for the summary text.
				ChatMessageRecord lastRecord = recordPage.Content[0];
				// Type 0 copies the record's text, and types 1 and 2 put a fixed resource string
				// in its place. For any other type, LastWords is left as ToListItem set it.
				if (lastRecord.ChatMessageType == 0)
				{
					summary.LastWords = lastRecord.ContentString;
				}
				if (lastRecord.ChatMessageType == 1)
				{
					summary.LastWords = StringDecryptor.GetStringAt(1012);
				}
				if (lastRecord.ChatMessageType == 2)
				{
					summary.LastWords = StringDecryptor.GetStringAt(52);
				}
			}
			// When no time is present, the summary gets the current local time, formatted with a
			// pattern from the resource strings.
			if (string.IsNullOrEmpty(summary.SpeakTime))
			{
				summary.SpeakTime = DateTime.Now.ToString(StringDecryptor.GetStringAt(1024));
			}
			// The summary is passed to OpenUserChat with true, and TogglePanels runs only after
			// that call returns.
			LoginWindow.mainWin.OpenUserChat(summary, true);
			LoginWindow.mainWin.TogglePanels();
		}
	}
}
