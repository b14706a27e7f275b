/*
 * Draws one chat message as a bubble with an avatar, a balloon tail, an optional sender name and
 * its content items wrapped into 24-pixel lines, and handles its mouse and context-menu actions.
 * The constructor calls MeasureContent to store the items, the sender flag, the host and the time,
 * and to get a first contentHeight. Each Draw then lays the items out again from the host's
 * current width, places the bubble and avatar, and sets Bounds. OnMouseDown either opens the
 * avatar or snapchat view, or highlights the bubble and shows the shared context menu bound to
 * this instance. The Execute actions look up the stored record by messageGuid.
 */
using System;
using System.Collections.Generic;

using CPF.Drawing;

namespace ChatMessageBubbles
{
    /// <summary>
    /// One instance per message. Layout fields such as bubbleLocation, avatarLocation and
    /// contentWidth are written by Draw and then read by the mouse handlers, so hit tests reflect
    /// the most recent draw.
    /// </summary>
    class ChatMessageBubble :
        DrawableSurface.ChatControlBase, StatusNotifications.IChatItem
    {
        /// <summary>
        /// Own messages use the sent brush and all others use the white received brush; isMine is
        /// set once, in MeasureContent.
        /// </summary>
        internal CPF.Drawing.SolidColorBrush GetBubbleBrush()
        {
            if (isMine)
            {
                return SentBubbleBrush;
            }
            else
                return ReceivedBubbleBrush;
        }
        static CPF.Drawing.SolidColorBrush SentBubbleBrush;
        static CPF.Drawing.SolidColorBrush ReceivedBubbleBrush;

        public static CPF.Drawing.SolidColorBrush GrayTextBrush;
        public static CPF.Drawing.Size AvatarSize;
        public static CPF.Drawing.Font SenderNameFont;
        public bool IsInteractive;

        List<EvteMex.Flat.Linux.Controls.ICydebexChatInputItem> inputItems;
        YQFRheXpu5DIC9CUZAl.ChatLayoutState layoutState;
        public int YOffset;
        DateTime messageTime;
        RenderSurfaceHost.ChatContentHost contentHost;

        CPF.Drawing.Rect bubbleRect;
        CPF.Drawing.Point avatarLocation;
        CPF.Drawing.Point bubbleLocation;
        public int SortOrder;

        CPF.Drawing.SolidColorBrush highlightBrush;

        /// <summary>
        /// Runs once for the type: it builds the shared brushes, a 32x32 avatar size and a size-10
        /// font for sender names whose family name comes from the string table.
        /// </summary>
        static ChatMessageBubble()
        {
            SentBubbleBrush = new SolidColorBrush(Color.FromRgb(42, 156, 255));
            ReceivedBubbleBrush = new SolidColorBrush(Color.White);
            GrayTextBrush = new SolidColorBrush(Color.Gray);
            AvatarSize = new CPF.Drawing.Size(32, 32);
            SenderNameFont = new CPF.Drawing.Font(Resources.StringDecryptor.GetStringAt(1692), 10f, (CPF.Drawing.FontStyles)0);
        }

        /// <summary>
        /// Adds 10 pixels to contentHeight, which MeasureContent sets first and each Draw sets
        /// again.
        /// </summary>
        public int Height
        {
            get
            {
                return contentHeight + 10;
            }
        }

        float drawScale;

        int contentHeight;
        bool isMine;
        int maxLineWidth;
        CPF.Drawing.Image headImage;
        public bool ShowSenderName;
        public string SenderName;
        public CPF.Drawing.Point SenderNamePosition;

        CPF.Drawing.Bitmap balloonTail;
        /// <summary>
        /// Holds the rectangle set at the end of Draw; until the first Draw it is the default Rect,
        /// so OnMouseMove finds no hit.
        /// </summary>
        public CPF.Drawing.Rect Bounds()
        {
            return bounds;
        }

        public void SetBounds(CPF.Drawing.Rect e)
        {
            bounds = e;
        }
        CPF.Drawing.Rect bounds;
        string messageGuid;

        /// <summary>
        /// Returns the message GUID, not a display title.
        /// </summary>
        public string Title()
        {
            return messageGuid;
        }
        /// <summary>
        /// Returns the conversation id given to the constructor, which the recall, forward and
        /// snapchat actions pass on.
        /// </summary>
        public string Caption()
        {
            return conversationId;
        }

        public void ApplyCaption(string e)
        {
            conversationId = e;
        }
        string conversationId;
        public string GetSpeakerId()
        {
            return speakerId;
        }

        public void SetSpeakerId(string e)
        {
            speakerId = e;
        }
        string speakerId;
        /// <summary>
        /// The order matters here. ShowSenderName must be set before MeasureContent so the extra 16
        /// pixels are counted, and MeasureContent must run before anything that uses contentHost.
        /// The user's online flag is passed as the "mine" flag, and the last-seen time becomes
        /// messageTime.
        /// </summary>
        public ChatMessageBubble(string guid, System.Collections.Generic.List<EvteMex.Flat.Linux.Controls.ICydebexChatInputItem> items, RenderSurfaceHost.ChatContentHost host, UserModels.ChatUser user, string chatId)
        {
            IsInteractive = true;
            layoutState = new YQFRheXpu5DIC9CUZAl.ChatLayoutState();
            drawScale = 0.5f;
            messageGuid = string.Empty;
            isHighlighted =false;
            ShowSenderName = user.GetPresence() == ContactKind.ChatNoticeKind.GroupChat;
            MeasureContent(items, user.GetIsOnline(), user.GetLastSeen(), host);
            messageGuid = guid;
            highlightBrush = new SolidColorBrush(Color.FromRgb(239, 239, 239));
            // The record is looked up even when guid is null; it is read only in the else branch
            // below, which runs for a non-null guid of another speaker.
            TalkBase.ChatMessageRecord record= Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(guid);
                // Gives a default vertical position until the owner sets YOffset or calls
                // OnMouseWheel.
                YOffset = 100;
            headImage = user.HeadImg;
            SenderName = user.DisplayName;
            ApplyCaption(chatId);
            char separator = ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar();
            // Own messages, or a null guid, take the current user's id as speaker; other messages
            // take SpeakerID from the stored record, which then must not be null.
            if (guid == null||user.GetIsOnline())
            {
                SetSpeakerId(Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
            }
            else
            {
                SetSpeakerId(record.SpeakerID);
            }
            // The tail image file name is built with the platform path separator, for example
            // "Image/SendBallon.png" where the separator is '/'.
            if (isMine)
            {
                balloonTail = AppResources.ResourceDialogs.LoadResourceBitmap("Image" + separator.ToString() + "SendBallon.png");
            }
            else
            {
                balloonTail = AppResources.ResourceDialogs.LoadResourceBitmap("Image" + separator.ToString() + "ReceivedBallon.png");
            }
        }

        /// <summary>
        /// Clears the highlight and invalidates the host so the next paint draws the bubble without
        /// the grey fill.
        /// </summary>
        public void OnContextMenuClosed()
        {
            isHighlighted = false;
            contentHost.Invalidate();
        }

        public void ExecuteFifthAction()
        {

        }
        /// <summary>
        /// Rebuilds the message content from the stored string and its emotion dictionary, shows
        /// the forward dialog modally, then clears the highlight once the dialog returns.
        /// </summary>
        public void ExecuteThirdAction()
        {
            TalkBase.ChatMessageRecord tcRecord = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageGuid);
            TalkBase.ChatBoxContent2 chatBoxContent = new TalkBase.ChatBoxContent2(tcRecord.ContentString, tcRecord.GetEmotionDic());
            EvteMex.Flat.Linux.Views.ForwardMsg forwardWindow = new EvteMex.Flat.Linux.Views.ForwardMsg(chatBoxContent, Caption(), messageGuid);
            forwardWindow.ShowDialog(null);
            SetIsHighlighted(false);
        }

        /// <summary>
        /// Hands this bubble to the delete prompt, which is shown modally.
        /// </summary>
        public void ExecutePrimaryAction()
        {
            EvteMex.Flat.Linux.Views.DeleteMsgPrompt prompt = new EvteMex.Flat.Linux.Views.DeleteMsgPrompt(this);
            prompt.ShowDialog(null);
        }

        /// <summary>
        /// The age is measured against messageTime. With a messageTime of 10:00, a call at 10:02 or
        /// later shows a notice and stops, while a call at 10:01 sends the recall request for this
        /// conversation and GUID.
        /// </summary>
        public void ExecuteFirstAction()
        {
            if (DateTime.Now.Subtract(messageTime).TotalMinutes >= 2)
            {
                Dialogs3.Notifier.ShowMessage("复制的时间间隔不能低于2分钟。");
                return;
            }

            Login.LoginWindow.mainWin.SendRecallMessage(Caption(), messageGuid, this);
        }

        /// <summary>
        /// Returns quietly when the record is gone. Otherwise it wraps the GUID, speaker and
        /// current input items in a ChatInputRecord and passes it to the main window with the
        /// conversation id.
        /// </summary>
        public void ExecuteFourthAction()
        {
            TalkBase.ChatMessageRecord tcRecord = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageGuid);
            if (tcRecord == null)
                return;
            if (tcRecord.IsSnapchat2)
                Dialogs3.Notifier.ShowMessage("阅后即焚的消息不能转发");
            ChatRecords.ChatInputRecord inputRecord = new ChatRecords.ChatInputRecord(messageGuid, tcRecord.SpeakerID, "");
            inputRecord.SetInputItems(inputItems);

            Login.LoginWindow.mainWin.ShowUserNotification(Caption(), inputRecord);
            
            SetIsHighlighted(false);
        }

        /// <summary>
        /// Copies the stored text to the clipboard with every backspace character replaced by a
        /// space. If the record no longer exists, a notice is shown instead.
        /// </summary>
        public void ExecuteSecondAction()
        {
            TalkBase.ChatMessageRecord tcRecord = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageGuid);
            if (tcRecord == null)
                Utilities.UiResources.ShowMessage("时间过久，清除无法复制。", "提示");
            else
            {
                string str = tcRecord.ContentString;
                string strCopy = str.Replace('\b', ' ');
                CPF.Input.Clipboard.SetData((CPF.Input.DataFormat.Text, strCopy));
            }
        }
        bool isHighlighted;

        /// <summary>
        /// Items must hold at least one element, because the last item's Height is read at the end.
        /// Each call appends text to layoutState.Text rather than replacing it.
        /// </summary>
        void MeasureContent(System.Collections.Generic.List<EvteMex.Flat.Linux.Controls.ICydebexChatInputItem> items, bool mine, System.DateTime time, RenderSurfaceHost.ChatContentHost host)
        {
            inputItems = items;
            isMine = mine;
            contentHost = host;
            // The usable line width is the host width minus 130; for example, a 530-pixel host
            // gives a maxLineWidth of 400.
            maxLineWidth = (int)contentHost.ActualSize.Width - 130;
            messageTime = time;
            #region 计算高度
            int lineX = 0, lineY = 0;
            for (int i = 0; i < items.Count; i++)
            {
                EvteMex.Flat.Linux.Controls.ICydebexChatInputItem item = inputItems[i];
                if (item is ChatTextItems.ChatTextItem textItem)
                {
                    layoutState.Text += textItem.Content;
                    // A "\r\n" text item acts as a hard line break. It resets the line, adds 24
                    // pixels, and does not take part in the width check.
                    if (textItem.Content == "\r\n")
                    {
                        lineX = 0;
                        lineY += 24;
                        continue;
                    }
                }
                else
                {
                    hasNonTextItem = true;
                }
                // Wraps when the item plus one pixel of gap and four of padding would reach the
                // limit. With a maxLineWidth of 400, lineX 350 and an item 50 wide, 350+50+1+4 =
                // 405 ≥ 400, so a new line starts and lineX becomes 51.
                if (lineX + item.Width + 1 + 4 >= maxLineWidth)
                {
                    lineX = 0;
                    lineY += 24;
                }
                lineX += item.Width + 1;
            }
            // Height is the sum of the 24-pixel line steps plus the last item's height. A
            // group-chat message from someone else adds 16 pixels for the sender name line.
            contentHeight = lineY + inputItems[inputItems.Count - 1].Height;
            if (ShowSenderName && !mine)
            {
                contentHeight += 16;
            }
            #endregion
        }
        int drawX;
        int drawY;

        /// <summary>
        /// Takes the value as the new absolute top of the bubble, not as a delta.
        /// </summary>
        public void OnMouseWheel(int e)
        {
            YOffset = e;
        }
        int contentWidth;
        internal bool GetIsHighlighted()
        {
            return isHighlighted;
        }
        internal void SetIsHighlighted(bool e)
        {
            isHighlighted = e;
        }
        bool hasNonTextItem;
        /// <summary>
        /// The first pass recomputes line count and width from the current host size. The second
        /// pass draws the items with the same wrap rule, measured from the bubble's left edge.
        /// </summary>
        public void Draw(CPF.Drawing.DrawingContext e)
        {
            CPF.Drawing.Size hostSize = contentHost.ActualSize;
            // Recomputed on every draw so resizing the host changes where lines wrap.
            maxLineWidth = (int)hostSize.Width - 130;
            // textHeight starts at one 24-pixel line and grows by 24 for each break or wrap.
            int textHeight = 24, lineX = 0;
            for (int i = 0; i < inputItems.Count; i++)
            {
                EvteMex.Flat.Linux.Controls.ICydebexChatInputItem item = inputItems[i];
                ChatTextItems.ChatTextItem textItem = item as ChatTextItems.ChatTextItem;
                if (textItem != null && textItem.Content == "\r\n")
                {
                    lineX = 0;
                    textHeight += 24;
                    continue;
                }
                if (lineX + inputItems[i].Width + 1 + 4 >= maxLineWidth)
                {
                    lineX = 0;
                    textHeight += 24;
                    // Any wrap makes the bubble full width. contentWidth is a field that is not
                    // reset here, so it keeps the largest width reached across draws.
                    contentWidth = maxLineWidth;
                }
                if (textItem != null)
                {
                    // Text items advance by their width alone, while other items add one pixel of
                    // gap.
                    lineX += textItem.Width;
                }
                else
                {
                    lineX += inputItems[i].Width + 1;
                }
                contentWidth = contentWidth > lineX ? contentWidth : lineX;
            }

            int itemCount = inputItems.Count;

            if (isMine)
            {
                // Own messages never show a sender name, and this clears the field for later draws
                // and the bounds logic.
                ShowSenderName = false;
                hostSize = contentHost.ActualSize;
                // Own bubbles align to the right. For a 530-wide host and a contentWidth of 200,
                // the bubble starts at x = 530−200−79 = 251 and the avatar at 474.
                bubbleLocation = new CPF.Drawing.Point(hostSize.Width - contentWidth - 79, YOffset);
                hostSize = contentHost.ActualSize;
                avatarLocation = new CPF.Drawing.Point(hostSize.Width - 56, YOffset);
            }
            else
            {
                // In a group, the name sits at (60, YOffset−4) and the bubble moves down 18 pixels
                // to make room for it; otherwise the bubble top lines up with the avatar.
                if (ShowSenderName)
                {
                    avatarLocation = new CPF.Drawing.Point(18, YOffset);
                    bubbleLocation = new CPF.Drawing.Point(68, YOffset + 18);
                    SenderNamePosition = new CPF.Drawing.Point(60, YOffset - 4);
                }
                else
                {
                    avatarLocation = new CPF.Drawing.Point(18, YOffset);
                    bubbleLocation = new CPF.Drawing.Point(68, YOffset);
                }
            }
            drawX = (int)bubbleLocation.X;
            drawY = (int)bubbleLocation.Y;

            // The background extends 6 pixels left of the content origin and is 18 wider and 10
            // taller than the content. The highlight area starts 2 pixels right and 8 down from
            // the bubble origin.
            bubbleRect = new CPF.Drawing.Rect(new CPF.Drawing.Point(bubbleLocation.X - 6, bubbleLocation.Y), new CPF.Drawing.Size(contentWidth + 18, textHeight + 10));
            CPF.Drawing.Rect ChatBubbleContentRect = new CPF.Drawing.Rect(new CPF.Drawing.Point(bubbleLocation.X + 2, bubbleLocation.Y + 8), new CPF.Drawing.Size(contentWidth + 1, textHeight-7));
            // The bubble background is painted first, so the highlight and the items drawn after
            // it appear on top.
            DrawSelectionHandles(e, bubbleRect, drawScale);
            if (isHighlighted)
            {
                e.FillRectangle(highlightBrush, ChatBubbleContentRect);
            }
            #region 绘制消息的Item
            for (int i = 0; i < itemCount; i++)
            {
                EvteMex.Flat.Linux.Controls.ICydebexChatInputItem item = inputItems[i];
                ChatTextItems.ChatTextItem textItem = item as ChatTextItems.ChatTextItem;
                if (textItem != null && textItem.Content == "\r\n")
                {
                    drawX = (int)bubbleLocation.X;
                    drawY += 24;
                    continue;
                }
                // The limit is shifted by the bubble's x so the same maxLineWidth applies to a
                // bubble placed anywhere on the row.
                if (drawX + item.Width + 1 + 4 >= maxLineWidth + (int)bubbleLocation.X)
                {
                    drawX = (int)bubbleLocation.X;
                    drawY += 24;
                }
                // Each item is offset 4 pixels right and 8 down inside the bubble.
                item.Draw(e, new CPF.Drawing.Point(drawX + 4, drawY + 8),false);
                if (textItem != null)
                {
                    drawX += item.Width;
                }
                else
                {
                    drawX += item.Width + 1;
                }
            }
            #endregion
            // Height is taken again from the real drawn position: the last line's top relative to
            // YOffset plus the last item's height.
            contentHeight = drawY - YOffset + inputItems[itemCount - 1].Height;
            if (ShowSenderName)
            {
                // The name comes from the display-name cache for the speaker id, not from the
                // SenderName field.
                e.DrawString(SenderNamePosition, GrayTextBrush, ChatRegistry.ChatSessionCache.DisplayNameCache.GetDisplayName(GetSpeakerId()), SenderNameFont, TextAlignment.Left, contentHost.ActualSize.Width);
            }
            DrawImageInRect(e, ChatRegistry.ChatSessionCache.AvatarCache.GetAvatar(GetSpeakerId()), avatarLocation, AvatarSize);
            // The hit area is 50 pixels wider than the bubble. For received messages it starts 50
            // to the left so it covers the avatar, and a sender name makes it 18 taller and moves
            // its top up by the same amount.
            if (isMine)
            {
                SetBounds(new Rect(bubbleLocation.X, bubbleLocation.Y, bubbleRect.Width + 50, bubbleRect.Height));
            }
            else
            {
                float boundsHeight = bubbleRect.Height;
                float boundsTop = bubbleLocation.Y;
                if (ShowSenderName)
                {
                    boundsHeight += 18;
                    boundsTop -= 18;
                }
                SetBounds(new Rect(bubbleLocation.X - 50, boundsTop, bubbleRect.Width + 50, boundsHeight));
            }
        }
        /// <summary>
        /// Draws the tail image next to the avatar, then builds a rounded rectangle: an inner rect
        /// inset by 3, four 6-pixel strips along its edges, and radius-5 circles near the corners.
        /// </summary>
        public void DrawSelectionHandles(CPF.Drawing.DrawingContext e, CPF.Drawing.Rect g, float s)
        {
            CPF.Drawing.Rect t = new CPF.Drawing.Rect(new CPF.Drawing.Point(g.X + 3, g.Y + 3), new CPF.Drawing.Size(g.Width - 6, g.Height - 6));
            CPF.Drawing.Size x = new CPF.Drawing.Size(balloonTail.Width, balloonTail.Height);
            CPF.Drawing.Point y = new CPF.Drawing.Point(0, 0);
            if (!isMine)
            {
                if (ShowSenderName)
                {
                    // Received tails sit 38 pixels right of the avatar and drop from 10 to 28
                    // pixels down when a sender name is shown, following the 18-pixel bubble
                    // shift.
                    e.DrawImage(balloonTail, new CPF.Drawing.Rect(new CPF.Drawing.Point(avatarLocation.X + 38, avatarLocation.Y + 28), x), new CPF.Drawing.Rect(y, x), 1);
                }
                else
                {
                    e.DrawImage(balloonTail, new CPF.Drawing.Rect(new CPF.Drawing.Point(avatarLocation.X + 38, avatarLocation.Y + 10), x), new CPF.Drawing.Rect(y, x), 1);
                }
            }
            else
            {
                e.DrawImage(balloonTail, new CPF.Drawing.Rect(new CPF.Drawing.Point(avatarLocation.X - 13, avatarLocation.Y + 10), x), new CPF.Drawing.Rect(y, x), 1);
            }
            e.FillRectangle(GetBubbleBrush(), t);
            e.FillRectangle(GetBubbleBrush(), new CPF.Drawing.Rect(new CPF.Drawing.Point(t.X, t.Y - 3), new CPF.Drawing.Size(t.Width, 6)));
            e.FillRectangle(GetBubbleBrush(), new CPF.Drawing.Rect(new CPF.Drawing.Point(t.X, t.Y + t.Height - 3), new CPF.Drawing.Size(t.Width, 6)));
            e.FillRectangle(GetBubbleBrush(), new CPF.Drawing.Rect(new CPF.Drawing.Point(t.X - 3, t.Y), new CPF.Drawing.Size(6, t.Height)));
            e.FillRectangle(GetBubbleBrush(), new CPF.Drawing.Rect(new CPF.Drawing.Point(t.X + t.Width - 3, t.Y), new CPF.Drawing.Size(6, t.Height)));
            e.FillEllipse(GetBubbleBrush(), new CPF.Drawing.Point(t.X + 2, t.Y + 2), 5, 5);
            e.FillEllipse(GetBubbleBrush(), new CPF.Drawing.Point(t.X + t.Width - 2, t.Y + 2), 5, 5);
            e.FillEllipse(GetBubbleBrush(), new Point(t.X + t.Width - 2, t.Y + t.Height - 2), 5, 5);
            e.FillEllipse(GetBubbleBrush(), new Point(t.X + 2, t.Y + t.Height - 2), 5, 5);
        }
        public void DrawIcon(CPF.Drawing.DrawingContext e, CPF.Drawing.Image g, CPF.Drawing.Point s)
        {
            const int IconSize = 24;
            DrawImageInRect(e, g, s, new CPF.Drawing.Size(IconSize, IconSize));
        }
        /// <summary>
        /// Scales the whole source image into the target rectangle at full opacity.
        /// </summary>
        public void DrawImageInRect(CPF.Drawing.DrawingContext e, CPF.Drawing.Image g, CPF.Drawing.Point s, CPF.Drawing.Size t)
        {
            CPF.Drawing.Image image = g;
            CPF.Drawing.Rect destRect = new CPF.Drawing.Rect(s, t);
            e.DrawImage(image, destRect, new CPF.Drawing.Rect(0, 0, image.Width, image.Height), 1);
        }

        public void OnMouseUp()
        {
            contentHost.Cursor = CursorTypes.CursorKind.Arrow;
        }

        /// <summary>
        /// The record must exist, or a notice is shown and nothing else happens. When IsInteractive
        /// is true, a click inside the 32x32 avatar opens the speaker's summary, if the session
        /// allows viewing that user. A click elsewhere opens a snapchat message, after sending a
        /// read notice when another user sent it. Only a non-interactive bubble reaches the
        /// highlight and the context menu.
        /// </summary>
        public void OnMouseDown(CPF.Drawing.Point e)
        {
            TalkBase.ChatMessageRecord record = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageGuid);
            if (record == null)
            {
                Utilities.UiResources.ShowMessage("您要转发的消息不存在。", "提示");
                return;
            }
            if (IsInteractive)
            {
                if (new CPF.Drawing.Rect(avatarLocation.X, avatarLocation.Y, 32, 32).Contains(e))
                {
                    if (!Login.LoginWindow.mainWin.GetSession().CanViewUser(record.SpeakerID))
                    {
                        return;
                    }
       
                    if (record != null)
                    {
                        EvteMex.CydebexUser speaker = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(record.SpeakerID);
                        ChatRegistry.ChatSessionCache.RefreshChatSummary(speaker);
                    }
                    return;
                }
                else
                {
                    if (record.IsSnapchat2)
                    {
                        bool fromOther = record.SpeakerID != Client2.AppServices.GetRapidPassiveEngine().CurrentUserID;


                        if (fromOther)
                        {
                            TalkBase.SnapchatMessageRead readNotice = new TalkBase.SnapchatMessageRead();
                            readNotice.GUID = messageGuid;
                            readNotice.SourceCreatorID = record.SpeakerID;
                            Client2.AppServices.GetChatContext().Session().SendSnapchatRead(readNotice);
                        }
                        EvteMex.Flat.Linux.Views.SnpChatWindow snapchatWindow = new EvteMex.Flat.Linux.Views.SnpChatWindow(messageGuid, Caption());
                        snapchatWindow.ShowDialog(null);
                    }
                    return;
                }
            }
            isHighlighted = true;

            bool isSnapchat = record.IsSnapchat2;

            // Only bubbles made up entirely of text items, and not snapchat messages, get the
            // second menu item.
            bool canDelete = !hasNonTextItem;

            if (isSnapchat)
            {
                canDelete = false;
            }

            // The menu is shared, so it is closed and released before this bubble binds itself as
            // the action target and sets which of the five items are visible.
            ContextMenus.EditorContextMenu.CloseAndRelease();
            ContextMenus.EditorContextMenu.SetActions(this);
            ContextMenus.EditorContextMenu.SetFirstItemVisible(isMine);
            ContextMenus.EditorContextMenu.SetSecondItemVisible(canDelete);
            ContextMenus.EditorContextMenu.SetThirdItemVisible(!isSnapchat);
            ContextMenus.EditorContextMenu.SetFourthItemVisible(!isSnapchat);
            ContextMenus.EditorContextMenu.SetFifthItemVisible(false);
            ContextMenus.EditorContextMenu.Show();
            // Invalidating the host repaints it so the new highlight shows.
            contentHost.Invalidate();
        }

        /// <summary>
        /// Uses the Bounds from the last Draw, so the hand cursor covers the avatar side as well as
        /// the bubble.
        /// </summary>
        public void OnMouseMove(CPF.Drawing.Point e)
        {
            if (Bounds().Contains(e))
            {
                contentHost.Cursor = CursorTypes.CursorKind.Hand;
            }
            else 
            {
                contentHost.Cursor = CursorTypes.CursorKind.Arrow;
            }
        }
    }
}
