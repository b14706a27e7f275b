/*
 * Builds the one-line preview of a contact's or group's last message, picking a translated label
 * or the message text by the record's message type. For a photo message (type 3) it also opens the
 * user or group chat and, through AppendNoticeOnce, adds a speaker notice to that chat's file
 * transfer panel. User previews are the bare label, while group previews pass the speaker's name
 * and the label through a format template. Any exception is logged and gives an empty string.
 */
using System;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Controls;
using TalkBase;

namespace ChatPreview.LastWords
{
    internal class LastWordsPreviewBuilder<UU, GG, OO> : UnitNaming.IUnitNameFormatter where UU : class, IUser, new() where GG : IGroup, new() where OO : IOrgItem, new()
    {
        /// <summary>
        /// Set only by the constructor; supplies the account id and the directory used to find the
        /// speaker.
        /// </summary>
        private TalkClient.ChatContext<UU, GG, OO> m_Client;

        public LastWordsPreviewBuilder(TalkClient.ChatContext<UU, GG, OO> client)
        {
            this.m_Client = client;
        }

        public string FormatUnitName(TalkBase.IUnit item)
        {
            try
            {
                // A null item gives null, but an item without a last-words record gives an empty
                // string, so callers can tell the two apart.
                if (item == null)
                {
                    return null;
                }
                if (item.LastWordsRecord == null)
                {
                    return "";
                }
                string re = string.Empty;
                if (item.LastWordsRecord.ChatMessageType == 0L)
                {
                    re = item.LastWordsRecord.IsSnapchat ? (string)CydebexTranslation.Translations["Label_ChatMessage_SnapChat"] : item.LastWordsRecord.ChatContentString;
                    // Each carriage return becomes the three characters backslash, backslash, r,
                    // so the preview holds no raw carriage return.
                    if (re.Contains("\r"))
                    {
                        re = re.Replace("\r", "\\\\r");
                    }
                }
                else if (item.LastWordsRecord.ChatMessageType == 3L)
                {
                    re = (string)CydebexTranslation.Translations["Label_ChatMessage_SendPhoto"];
                    // The summary built here is what the main window needs to open the user or
                    // group chat.
                    ChatInfo.Views.ChatInfoPanel kmgr = new ChatInfo.Views.ChatInfoPanel();
                    ChatRecords2.ChatSummary jsr = kmgr.ToListItem(item);
                    if (item.IsUser)
                    {
                        Login.LoginWindow.mainWin.OpenUserChat(jsr, false);
                        // When the contact has no open chat session the preview is the photo label,
                        // and no file panel is touched.
                        if (!ChatRegistry.ChatSessionCache.HasChatSession(item.ID))
                        {
                            return re;
                        }
                        ChatSessions.ChatSession f = ChatRegistry.ChatSessionCache.FindChatSession(item.ID);
                        if (f != null && f.GetChatPanel() != null)
                        {
                            FileTransferChat.ChatFileTransferViewer sd = f.GetChatPanel().GetChatContent().GetRenderer();
                            AppendNoticeOnce(sd, item.LastWordsRecord.SpeakerID, re);
                        }
                    }
                    else
                    {
                        Login.LoginWindow.mainWin.OpenGroupChat(jsr, false);
                        // Group chats are found through their group box, not the session cache
                        // used for users.
                        EvteMex.Flat.Linux.Controls.FlatChatGroupBox cg = ChatRegistry.ChatSessionCache.FindGroupBox(item.ID);
                        if (cg != null && cg.filePanel != null)
                        {
                            FileTransferChat.ChatFileTransferViewer sd = cg.filePanel.GetChatContent().GetRenderer();
                            AppendNoticeOnce(sd, item.LastWordsRecord.SpeakerID, re);
                        }
                    }
                }
                else if (item.LastWordsRecord.ChatMessageType == 1L)
                {
                    re = (string)CydebexTranslation.Translations["Label_ChatMessage_SendAudio"];
                }
                else if (item.LastWordsRecord.ChatMessageType == 2L)
                {
                    re = (string)CydebexTranslation.Translations["Label_ChatMessage_SendVideo"];
                }
                else if (item.LastWordsRecord.ChatMessageType == 4L)
                {
                    re = (string)CydebexTranslation.Translations["Label_ChatMessage_SendRich"];
                }

                // An unknown speaker gives an empty preview even when a label was chosen, and the
                // photo notice may already have been added by then.
                IUnit u = m_Client.GetTalkDirectory().FindUnit(item.LastWordsRecord.SpeakerID);
                if (u == null)
                {
                    return "";
                }
                // User chats have one other party, so their preview omits the speaker name.
                if (item.IsUser)
                {
                    return re;
                }
                EvteMex.CydebexUser user = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(u.ID);
                // When the speaker is the signed-in account, the self-name label fills the first
                // slot instead of a display name, and the chosen label fills the second.
                return (string.Format((string)CydebexTranslation.Translations["Label_ctInfo_LastwordsFormat"], u.ID == m_Client.AccountId() ? (string)CydebexTranslation.Translations["Label_ctInfo_ChatMessage_SelfName"] : user.DisplayName, re));
            }
            catch (Exception ero)
            {
                // Errors are logged rather than rethrown, so a failing preview becomes an empty
                // string.
                Assets.AvatarCache.LogCaller(ero);
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds a system message to the viewer unless the viewer's last item is a text item whose
        /// text already equals the same notice.
        /// </summary>
        private void AppendNoticeOnce(FileTransferChat.ChatFileTransferViewer e, string speakerID, string label)
        {
            // The notice names the speaker and the label, as a group's last words do.
            string notice = string.Format((string)CydebexTranslation.Translations["Label_ctInfo_LastwordsFormat"], speakerID == m_Client.AccountId() ? (string)CydebexTranslation.Translations["Label_ctInfo_ChatMessage_SelfName"] : Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(speakerID).DisplayName, label);
            TextItem se = null;

            if (e.GetItems().Count > 0)
            {
                // Only the last item is checked; a last item that is not a TextItem leaves se
                // null, so the notice is added.
                se = e.GetItems()[e.GetItems().Count - 1] as TextItem;
            }

            // The comparison uses the notice, which is also the text added below, so a repeat
            // photo message leaves the panel unchanged.
            if (se == null || se.Text != notice)
            {
                e.AddSystemMessage(notice, false);
            }
        }
    }
}
