/*
 * Draws an image message onto a shared chat content host and handles its mouse and context-menu
 * actions. The constructor and UpdateImage size the image and derive Height. Draw lays out the
 * avatar, the optional sender name and the image relative to verticalOffset, which OnMouseWheel
 * sets. Draw then stores bounds and avatarBounds, which OnMouseMove and OnMouseDown hit-test, so
 * those rectangles reflect only the most recent Draw. Most actions look up the stored message
 * record by messageId and do nothing useful when it is missing.
 */
namespace ChatMessageViews
{
using System;
using System.IO;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;

internal class ChatMessageItem : DrawableSurface.ChatControlBase, StatusNotifications.IChatItem
{
	/// <summary>
	/// Top y coordinate for this item, set by OnMouseWheel; every position computed in Draw is
	/// offset from it.
	/// </summary>
	private int verticalOffset;

	private bool isOwnMessage;

	private DateTime messageTime;

	/// <summary>
	/// Host whose ActualSize.Width anchors own messages to the right edge, whose cursor the mouse
	/// handlers change and which UpdateImage invalidates.
	/// </summary>
	private RenderSurfaceHost.ChatContentHost host;

	private Point avatarPosition;

	private Point imagePosition;

	private Size imageSize;

	public bool ShowSenderName;

	public string SenderName;

	internal Rect avatarBounds;

	internal bool IsActive;

	public Point namePosition;

	private Image senderAvatar;

	private Image contentImage;

	private string messageId;

	/// <summary>
	/// Layout height: the fitted image height, plus 24 when the sender name is shown above the
	/// image.
	/// </summary>
	private int height;

	/// <summary>
	/// Hit area written by Draw and read by OnMouseWheel's neighbours OnMouseMove for the hand
	/// cursor.
	/// </summary>
	private Rect bounds;

	private string chatId;

	private string messageText;

	public Image GetContentImage()
	{
		return this.contentImage;
	}

	/// <summary>
	/// Initialize takes user.GetIsOnline() as the own-message flag and user.GetLastSeen() as the
	/// message time, and the user's signature becomes messageText, the key Draw uses for the name
	/// and avatar caches.
	/// </summary>
	public ChatMessageItem(string messageId, Image image, RenderSurfaceHost.ChatContentHost host, UserModels.ChatUser user, string chatId)
	{
		this.imageSize = new Size(0f, 0f);
		this.IsActive = true;
		this.contentImage = null;
		this.messageId = string.Empty;
		this.messageId = messageId;
		this.Initialize(user.GetIsOnline(), user.GetLastSeen(), host, image);
		this.senderAvatar = user.HeadImg;
		this.SenderName = user.DisplayName;
		this.ShowSenderName = user.GetPresence() == ContactKind.ChatNoticeKind.GroupChat;
		this.SetMessageText(user.GetSignature());
		this.imageSize = e2KfFTeZx89GM2qPQ4b.ImageHelper.GetFitSize(image, 280);
		this.ApplyCaption(chatId);
		// If the fitted height is 150 in a group chat, Height is 174; otherwise it is 150.
		if (this.ShowSenderName)
		{
			this.height = (int)this.imageSize.Height + 24;
		}
		else
		{
			this.height = (int)this.imageSize.Height;
		}
	}

	public void ExecuteThirdAction()
	{
		EvteMex.Flat.Linux.Views.ForwardMsg forwardMsg = new EvteMex.Flat.Linux.Views.ForwardMsg(this.messageId, this.Caption(), null, null, null);
		forwardMsg.ShowDialog(null);
	}

	public void ExecutePrimaryAction()
	{
		EvteMex.Flat.Linux.Views.DeleteMsgPrompt deleteMsgPrompt = new EvteMex.Flat.Linux.Views.DeleteMsgPrompt(this);
		deleteMsgPrompt.ShowDialog(null);
	}

	public void ExecuteFirstAction()
	{
		// Recall is allowed only within two minutes: a message 1.5 minutes old is recalled, but
		// one exactly 2.0 minutes old shows a notice instead.
		if (DateTime.Now.Subtract(this.messageTime).TotalMinutes >= 2)
		{
			Dialogs3.Notifier.ShowMessage(Resources.StringDecryptor.GetStringAt(30874));
		}
		else
		{
			Login.LoginWindow.mainWin.SendRecallMessage(this.Caption(), this.messageId, this);
		}
	}

	public async void ExecuteFifthAction()
	{
		TalkBase.ChatMessageRecord record = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(this.messageId);
		// Without a record, a message is shown and the save dialog never opens.
		if (record == null)
		{
			Utilities.UiResources.ShowMessage(Resources.StringDecryptor.GetStringAt(51870), Resources.StringDecryptor.GetStringAt(1522));
			return;
		}
		// The suggested file name is the current tick count followed by a fixed suffix string.
		Task<string> savePathTask = AppResources.ResourceDialogs.ShowSaveFileDialog(Login.LoginWindow.mainWin, Resources.StringDecryptor.GetStringAt(30586), DateTime.Now.Ticks.ToString() + Resources.StringDecryptor.GetStringAt(912));
		string savePath = await savePathTask.ConfigureAwait(false);
		if (!string.IsNullOrEmpty(savePath))
		{
			// Web sources are downloaded on a background task, while local paths are copied with
			// File.Copy.
			if (Utilities.UiResources.IsWebUrl(record.SourceFileUrl))
			{
				Task.Factory.StartNew(() => { new HttpDownload.HttpFileDownloader(record.SourceFileUrl, savePath); });
			}
			else
			{
				// A local source is copied directly; when savePath already exists or the source is
				// missing, the user is told why nothing was saved.
				try
				{
					File.Copy(record.SourceFileUrl, savePath);
				}
				catch (IOException ex)
				{
					Utilities.UiResources.ShowMessage(ex.Message);
				}
			}
		}
	}

	public void ExecuteFourthAction()
	{
		string text = Resources.StringDecryptor.GetStringAt(1012);
		TalkBase.ChatMessageRecord chatMessageRecord = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(this.messageId);
		// Like the other record lookups, a missing record means nothing is shared.
		if (chatMessageRecord == null)
		{
			return;
		}
		// The quote record pairs the message id and the original speaker with a fixed text string.
		ChatRecords.ChatInputRecord chatInputRecord = new ChatRecords.ChatInputRecord(this.messageId, chatMessageRecord.SpeakerID, text);
		Login.LoginWindow.mainWin.ShowGroupNotification(this.Caption(), chatInputRecord);
	}

	/// <summary>
	/// Recomputes size and Height by the same rule as the constructor, then invalidates the host so
	/// the new image is drawn.
	/// </summary>
	public void UpdateImage(Image image)
	{
		this.imageSize = e2KfFTeZx89GM2qPQ4b.ImageHelper.GetFitSize(image, 280);
		if (this.ShowSenderName)
		{
			this.height = (int)this.imageSize.Height + 24;
		}
		else
		{
			this.height = (int)this.imageSize.Height;
		}
		this.contentImage = image;
		this.host.Invalidate();
	}

	private void Initialize(bool isOwn, DateTime time, RenderSurfaceHost.ChatContentHost contentHost, Image image)
	{
		this.host = contentHost;
		this.isOwnMessage = isOwn;
		this.contentImage = image;
		this.messageTime = time;
	}

	public string Title()
	{
		return this.messageId;
	}

	public int Height
	{
		get
		{
			return this.height;
		}
	}

	public Rect Bounds()
	{
		return this.bounds;
	}

	public void SetBounds(Rect value)
	{
		this.bounds = value;
	}

	public string Caption()
	{
		return this.chatId;
	}

	public void ApplyCaption(string value)
	{
		this.chatId = value;
	}

	public string GetMessageText()
	{
		return this.messageText;
	}

	public void SetMessageText(string value)
	{
		this.messageText = value;
	}

	public void OnMouseWheel(int offset)
	{
		this.verticalOffset = offset;
	}

	public void Draw(DrawingContext context)
	{
		// For own messages the name is turned off for good, since ShowSenderName stays false after
		// this draw. With a host width of 800 and an image width of 200, the avatar sits at x 744
		// and the image at x 536.
		if (this.isOwnMessage)
		{
			this.ShowSenderName = false;
			this.avatarPosition = new Point(this.host.ActualSize.Width - 56f, this.verticalOffset);
			this.imagePosition = new Point(this.host.ActualSize.Width - 64f - this.imageSize.Width, this.verticalOffset);
		}
		else if (this.ShowSenderName)
		{
			// When the name is shown, it sits 6 above the offset and the image moves down 12 to
			// make room for it.
			this.avatarPosition = new Point(18f, this.verticalOffset);
			this.namePosition = new Point(60f, this.verticalOffset - 6);
			this.imagePosition = new Point(60f, this.verticalOffset + 12);
		}
		else
		{
			this.avatarPosition = new Point(18f, this.verticalOffset);
			this.imagePosition = new Point(60f, this.verticalOffset);
		}
		if (this.ShowSenderName)
		{
			context.DrawString(this.namePosition, ChatMessageBubbles.ChatMessageBubble.GrayTextBrush, ChatRegistry.ChatSessionCache.DisplayNameCache.GetDisplayName(this.GetMessageText()), ChatMessageBubbles.ChatMessageBubble.SenderNameFont, TextAlignment.Left, this.host.ActualSize.Width, default(TextDecoration), float.MaxValue, TextTrimming.None, default(Stroke), null);
		}
		this.DrawScaledImage(context, ChatRegistry.ChatSessionCache.AvatarCache.GetAvatar(this.GetMessageText()), this.avatarPosition, ChatMessageBubbles.ChatMessageBubble.AvatarSize);
		this.DrawImageAt(context, this.contentImage, this.imagePosition);
		if (this.isOwnMessage)
		{
			// Own-message bounds start at the image and extend 50 further right over the avatar
			// column.
			this.SetBounds(new Rect(this.imagePosition.X, this.imagePosition.Y, this.imageSize.Width + 50f, this.imageSize.Height));
		}
		else
		{
			// Other messages' bounds start 50 left of the image, covering the avatar. With a name,
			// the bounds are 18 taller and raised by 18 so the name is included.
			float boundsHeight = this.imageSize.Height;
			float top = this.imagePosition.Y;
			if (this.ShowSenderName)
			{
				boundsHeight += 18f;
				top -= 18f;
			}
			this.SetBounds(new Rect(this.imagePosition.X - 50f, top, this.imageSize.Width + 50f, boundsHeight));
		}
		// Avatar hit area is a fixed 32 by 32 square at the avatar position.
		this.avatarBounds = new Rect(this.avatarPosition.X, this.avatarPosition.Y, 32f, 32f);
	}

	public void DrawImageAt(DrawingContext context, Image image, Point position)
	{
		this.DrawScaledImage(context, image, position, new Size(this.imageSize.Width, this.imageSize.Height));
	}

	/// <summary>
	/// Scales the whole source image into the destination rectangle at full opacity.
	/// </summary>
	public void DrawScaledImage(DrawingContext context, Image image, Point position, Size size)
	{
		Rect destRect = new Rect(position, size);
		Rect sourceRect = new Rect(0f, 0f, image.Width, image.Height);
		context.DrawImage(image, destRect, sourceRect, 1f);
	}

	public void OnMouseUp()
	{
		this.host.Cursor = CursorTypes.CursorKind.Arrow;
	}

	public void OnMouseDown(Point point)
	{
		// Rebuilt from the last drawn avatar position so the hit test matches the current layout.
		this.avatarBounds = new Rect(this.avatarPosition.X, this.avatarPosition.Y, 32f, 32f);
		if (this.avatarBounds.Contains(point))
		{
			TalkBase.ChatMessageRecord chatMessageRecord = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(this.messageId);
			// Stops when the record is missing or the session may not view the speaker.
			if (chatMessageRecord == null || !Login.LoginWindow.mainWin.GetSession().CanViewUser(chatMessageRecord.SpeakerID))
			{
				return;
			}
			EvteMex.CydebexUser cydebexUser = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadUser(chatMessageRecord.SpeakerID);
			ChatRegistry.ChatSessionCache.RefreshChatSummary(cydebexUser);
		}
		else
		{
			ContextMenus.EditorContextMenu.SetActions(this);
			// The first menu item is made visible only for the user's own messages.
			ContextMenus.EditorContextMenu.SetFirstItemVisible(this.isOwnMessage);
			ContextMenus.EditorContextMenu.Show();
		}
	}

	public void OnMouseMove(Point point)
	{
		if (this.Bounds().Contains(point))
		{
			this.host.Cursor = CursorTypes.CursorKind.Hand;
		}
		else
		{
			this.host.Cursor = CursorTypes.CursorKind.Arrow;
		}
	}

	public void ExecuteSecondAction()
	{
		TalkBase.ChatMessageRecord chatMessageRecord = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(this.messageId);
		// Only a local file path is placed on the clipboard, as a FileNames entry. A missing
		// record or a web URL leaves the clipboard unchanged.
		if (!(chatMessageRecord == null || Utilities.UiResources.IsWebUrl(chatMessageRecord.SourceFileUrl)))
		{
			string[] value = new string[]
			{
				chatMessageRecord.SourceFileUrl
			};
			Clipboard.SetData(new ValueTuple<DataFormat, object>[]
			{
				new ValueTuple<DataFormat, object>(DataFormat.FileNames, value)
			});
		}
	}

	public void OnContextMenuClosed()
	{
	}
}
}
