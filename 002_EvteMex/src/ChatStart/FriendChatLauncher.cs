using System;
using CPF.Controls;
using EvteMex;
using FriendDialogs;
using Imaging;
using ChatRegistry;
using ChatSessions;
using TalkClient;
using Dialogs3;
using Resources;

namespace ChatStart
{
	internal class FriendChatLauncher
	{
		internal static async void StartChat(Window parentWindow, ChatContext<CydebexUser, CydebexGroup, CydebexOrganization> resourceCenter, string userID)
		{
			CydebexUser user = resourceCenter.GetTalkDirectory().GetOrLoadUser(userID);
			// Starting a chat with oneself is refused with a notice.
			if (user.ID == resourceCenter.AccountId())
			{
				Notifier.ShowTip(StringDecryptor.GetStringAt(2822), StringDecryptor.GetStringAt(50826));
				return;
			}
			bool isFriend = resourceCenter.GetTalkDirectory().GetSelf().GetAllFriendList().Contains(user.ID);
			if (isFriend)
			{
				// For a blacklisted friend, the open session, if there is one, has BlockSending
				// called on it, which blocks sending there. A friend who is not blacklisted only gets a notice, and no chat is
				// started either way.
				if (resourceCenter.Session().IsInBlackList(user.UserID))
				{
					if (ChatSessionCache.HasChatSession(user.ID))
					{
						ChatSession session = ChatSessionCache.FindChatSession(user.ID);
						session.BlockSending();
					}
				}
				else
				{
					Notifier.ShowMessage(StringDecryptor.GetStringAt(50888));
				}
				return;
			}
			// A user who has put the current user on the blacklist stops the flow before anything is added.
			bool blacklisted = resourceCenter.Session().IsInBlackList(user.ID);
			if (blacklisted)
			{
				Notifier.ShowTip(StringDecryptor.GetStringAt(2822), StringDecryptor.GetStringAt(50850));
				return;
			}
			bool userAdded = resourceCenter.GetTalkDirectory().AddUnit(user);
			ShareToFriendDialog dialog = new ShareToFriendDialog(user.ID);
			object result = await ControlExtensions.ShowDialogCentered(dialog, parentWindow);
			if (Convert.ToBoolean(result))
			{
				Notifier.ShowTip(StringDecryptor.GetStringAt(2822), StringDecryptor.GetStringAt(50876));
			}
			else
			{
				// If the dialog is declined, the user is passed to RemoveUnit, but only when
				// AddUnit reported adding them above.
				if (userAdded)
				{
					resourceCenter.GetTalkDirectory().RemoveUnit(user);
				}
			}
		}
	}
}
