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
			CydebexUser user = resourceCenter.dTTyeCpl0H().k0sYZI5sZJ(userID);
			// Starting a chat with oneself is refused with a notice.
			if (user.ID == resourceCenter.VRW6kGsbSAK())
			{
				Notifier.ShowTip(StringDecryptor.GetStringAt(2822), StringDecryptor.GetStringAt(50826));
				return;
			}
			bool isFriend = resourceCenter.dTTyeCpl0H().uWZN8Z1D7a().GetAllFriendList().Contains(user.ID);
			if (isFriend)
			{
				// For a blacklisted friend, the open session, if there is one, has LkR9IM5uho
				// called on it, which blocks sending there. A friend who is not blacklisted only gets a notice, and no chat is
				// started either way.
				if (resourceCenter.dTTyeCpl0H().uWZN8Z1D7a().IsInBlackList(user.UserID))
				{
					if (ChatSessionCache.HasChatSession(user.ID))
					{
						ChatSession session = ChatSessionCache.FindChatSession(user.ID);
						session.LkR9IM5uho();
					}
				}
				else
				{
					Notifier.ShowMessage(StringDecryptor.GetStringAt(50888));
				}
				return;
			}
			// A request already pending for this user stops the flow before anything is added.
			bool requestPending = resourceCenter.Avd6kCUc4bX().zdJ6kq9ZX0p(user.ID);
			if (requestPending)
			{
				Notifier.ShowTip(StringDecryptor.GetStringAt(2822), StringDecryptor.GetStringAt(50850));
				return;
			}
			bool userAdded = resourceCenter.dTTyeCpl0H().yBcYDW2Jvl(user);
			ShareToFriendDialog dialog = new ShareToFriendDialog(user.ID);
			object result = await ControlExtensions.ShowDialogCentered(dialog, parentWindow);
			if (Convert.ToBoolean(result))
			{
				Notifier.ShowTip(StringDecryptor.GetStringAt(2822), StringDecryptor.GetStringAt(50876));
			}
			else
			{
				// If the dialog is declined, the user is passed to YAgYwdZN5Q, but only when
				// yBcYDW2Jvl reported adding them above.
				if (userAdded)
				{
					resourceCenter.dTTyeCpl0H().YAgYwdZN5Q(user);
				}
			}
		}
	}
}
