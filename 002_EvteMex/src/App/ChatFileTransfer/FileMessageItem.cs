/*
 * Draws one file-message card in a chat list and turns mouse input on it into file actions.
 * BindTransfer or BindFile runs first and sets the file name, size text, icon, sender flag, row
 * height and three action-link labels, then measures those labels. Draw lays the card out from
 * contentTop and stores the link rectangles and item bounds that OnMouseDown and OnMouseMove
 * hit-test. A click is routed by comparing a label's current text with a StringDecryptor string,
 * so the label text also acts as the card's state. Downloads from a web URL run through
 * HttpFileDownloader, whose callbacks update progress and, on completion, raise downloadCompleted
 * and call ResetState; other actions go out through delegates registered with the Add/Remove
 * methods.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using ESBasic;
using ESBasic.Helpers;
using ESPlus.FileTransceiver;
using TalkBase;
using EvteMex;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Helpers;
using EvteMex.Flat.Linux.Views;
using DrawableSurface;
using StatusNotifications;
using ChatItems;
using Utilities;
using Resources;
using TextUtilities;
using AppResources;
using UserModels;
using ContactKind;
using ChatRegistry;
using ChatMessageBubbles;
using Login;
using ContextMenus;
using ChatPanels;
using Assets;
using ChatRecords;
using Invocation;
using HttpDownload;
using Client2;

namespace App.ChatFileTransfer
{
    /// <summary>
    /// Implements IChatItem so the chat content box can position, draw, select and route mouse
    /// events to this card. ChatBox must be set before Draw or any state-changing method, because
    /// they read its size or call its Invalidate.
    /// </summary>
    internal class FileMessageItem : ChatControlBase, IChatItem
    {
        /// <summary>
        /// When true for a receiver, Draw writes the sender name above the card, moves the card
        /// down 12 pixels and grows the item bounds by 18. BindUser sets it from the user's
        /// presence and then forces it off for senders.
        /// </summary>
        public bool IsCompactLayout;

        public string DisplayName;

        /// <summary>
        /// Measured sizes of the three link labels. Draw right-aligns the labels from these widths,
        /// so they are measured again each time a label's text changes; otherwise positions and
        /// click rectangles follow the old text.
        /// </summary>
        Size primaryTextSize;
        Size secondaryTextSize;
        Size tertiaryTextSize;

        public bool IsInteractive = true;

        private Rect contentBounds;

        /// <summary>
        /// Top of the card in chat-box coordinates, set through OnMouseWheel; every element Draw
        /// places is offset from it.
        /// </summary>
        private int contentTop;

        /// <summary>
        /// Top-left corner of the 32x32 avatar, recomputed on each Draw and hit-tested by
        /// OnMouseDown to open the speaker's summary.
        /// </summary>
        public Point ActionButtonLocation;

        public bool IsSender;

        public string FileName;

        /// <summary>
        /// Set by BindFile and by a finished download. BindUser checks it with IsWebUrl to decide
        /// whether the card offers a download, and it is the URL given to HttpFileDownloader.
        /// </summary>
        internal string SourcePath;

        //文件所在目录
        private string localPath;

        public string FileSizeText = "";

        /// <summary>
        /// Percentage from 0 to 100. Draw multiplies it by 2.94 so that 100 fills the 294-pixel
        /// inner width; 50 gives a 147-pixel green bar.
        /// </summary>
        private int progress = 0;

        private Rect itemBounds;

        public ChatContentBox ChatBox;

        internal bool IsAvatarOverridden = false;

        public Bitmap FileIcon = null;

        private int leftMargin = 58;

        /// <summary>
        /// Height of the progress track: 1 in the idle state, 2 after ShowUploadingState or
        /// ShowStatusMessage, and back to 1 in ResetState.
        /// </summary>
        private int progressBarHeight = 1;

        public string SpeedText = string.Empty;

        public Point IconPosition;

        private string statusText = "";

        public static Size ActionButtonSize = new Size(32f, 32f);

        /// <summary>
        /// File name cut to 130 pixels by BindUser; fileNameWidth holds the measured width capped
        /// at the same 130, so the size text starts at most 200 pixels into the card.
        /// </summary>
        private string shortFileName;

        private float fileNameWidth;

        public string PrimaryActionText = "";
        public Rect PrimaryButtonBounds;
        public SolidColorBrush PrimaryTextBrush = UiResources.BlueBrush;
        /// <summary>
        /// Hover flags (0 or 1). The state flag makes OnMouseMove repaint only when the pointer
        /// first enters a link, not on every move over it.
        /// </summary>
        public int PrimaryHovered;
        public int PrimaryButtonState;

        public string SecondaryActionText = "";
        public Rect SecondaryButtonBounds;
        public SolidColorBrush SecondaryTextBrush = UiResources.BlueBrush;
        public int SecondaryHovered;
        public int SecondaryButtonState;

        public string TertiaryActionText = "";
        public Rect TertiaryButtonBounds;
        public SolidColorBrush TertiaryTextBrush = UiResources.BlueBrush;
        public int TertiaryHovered;
        public int TertiaryButtonState;

        /// <summary>
        /// Null for cards bound through BindFile. HandleSecondaryAction uses null to choose a
        /// direct HTTP download instead of raising openRequested.
        /// </summary>
        internal TransferingProject Transfer;

        private HttpFileDownloader downloader;

        private CPF.Drawing.Image headImage;

        /// <summary>
        /// Speed sampling state for UpdateDownloadSpeed: time and byte count of the last sample,
        /// the last computed speed, and whether a baseline has been taken yet.
        /// </summary>
        private DateTime lastSpeedTime = DateTime.Now;

        private ulong lastTransferred = 0;

        private ulong currentSpeed = 0;

        private bool isFirstProgress = true;

        private string messageId = string.Empty;

        private int height;

        private bool selected = false;

        private string peerId;

        private string iconName;

        /// <summary>
        /// Multicast handlers filled by the Add/Remove methods below; each is checked for null
        /// before it is invoked.
        /// </summary>
        Action<FileMessageItem, string, bool> cancelRequested; // projectID, IsSender
        Action<FileMessageItem, string, bool, string> openRequested; // projectID, IsSender, savePath
        Action<string> deleteRequested; // projectID
        CbGeneric<ITransferingProject, FileMessageItem> transferClicked;
        Action<string, string, ulong> downloadCompleted; // msgGuid, filePath, length

        /// <summary>
        /// Stores the percentage without invalidating the chat box, unlike UpdateProgress, so the
        /// new value shows on the next repaint.
        /// </summary>
        public void SetProgress(int value)
        {
            progress = value;
        }

        /// <summary>
        /// Rectangle saved by the last Draw, used for the hand cursor and by the chat box for
        /// hit-testing.
        /// </summary>
        public Rect Bounds() => itemBounds;

        public void SetItemBounds(Rect bounds) => itemBounds = bounds;

        /// <summary>
        /// The message GUID; OnMouseDown uses it as the key for looking up the chat record.
        /// </summary>
        public string Title() => messageId;

        public int Height => height;

        /// <summary>
        /// Stores an absolute top coordinate, not a delta; the card moves on the next Draw.
        /// </summary>
        public void OnMouseWheel(int y)
        {
            contentTop = y;
        }

        public bool GetSelected()
        {
            return selected;
        }

        public void SetSelected(bool value)
        {
            selected = value;
        }

        /// <summary>
        /// Peer id taken from the panel's current unit in the constructor; ExecuteThirdAction
        /// passes it to the forward dialog.
        /// </summary>
        public string Caption() => peerId;

        public void ApplyCaption(string id) => peerId = id;

        public string GetIconName() => iconName;

        public void SetIconName(string name) => iconName = name;

        public void AddCancelRequested(Action<FileMessageItem, string, bool> a) => cancelRequested += a;
        public void RemoveCancelRequested(Action<FileMessageItem, string, bool> a) => cancelRequested -= a;

        public void AddOpenRequested(Action<FileMessageItem, string, bool, string> a) => openRequested += a;
        public void RemoveOpenRequested(Action<FileMessageItem, string, bool, string> a) => openRequested -= a;

        public void AddDeleteRequested(Action<string> a) => deleteRequested += a;
        public void RemoveDeleteRequested(Action<string> a) => deleteRequested -= a;

        public void AddTransferClicked(CbGeneric<ITransferingProject, FileMessageItem> a) => transferClicked += a;
        public void RemoveTransferClicked(CbGeneric<ITransferingProject, FileMessageItem> a) => transferClicked -= a;

        public void AddDownloadCompleted(Action<string, string, ulong> a) => downloadCompleted += a;
        public void RemoveDownloadCompleted(Action<string, string, ulong> a) => downloadCompleted -= a;

        /// <summary>
        /// Layout is recomputed on every paint. For a sender the card is aligned right: with an
        /// 800-pixel-wide box the card starts at 800-58-300 = 442 and the avatar at 744. Receivers
        /// put the avatar at x 18 and the card at leftMargin.
        /// </summary>
        public void Draw(DrawingContext e)
        {
            if (IsSender)
            {
                contentBounds = new Rect(new Point(ChatBox.ActualSize.Width - leftMargin - 300f, contentTop), UiResources.ZeroSize);
                ActionButtonLocation = new Point(ChatBox.ActualSize.Width - 56f, contentTop);
            }
            else if (IsCompactLayout)
            {
                IconPosition = new Point(leftMargin, contentTop - 6);
                contentBounds = new Rect(new Point(leftMargin, contentTop + 12), UiResources.ZeroSize);
                ActionButtonLocation = new Point(18f, contentTop);
                // The name line comes from the display-name cache keyed by the icon name and is
                // drawn 6 pixels above contentTop.
                e.DrawString(IconPosition, ChatMessageBubble.GrayTextBrush, ChatSessionCache.DisplayNameCache.GetDisplayName(GetIconName()), ChatMessageBubble.SenderNameFont, TextAlignment.Left, ChatBox.ActualSize.Width);
            }
            else
            {
                contentBounds = new Rect(new Point(leftMargin, contentTop), UiResources.ZeroSize);
                ActionButtonLocation = new Point(18f, contentTop);
            }

            // headImage supplies only the source rectangle size while the drawn avatar comes from
            // the cache, so a bind method has to run before the first Draw.
            e.DrawImage(ChatSessionCache.AvatarCache.GetAvatar(GetIconName()), new Rect(ActionButtonLocation, ActionButtonSize), new Rect(UiResources.OriginPoint, new Size(headImage.Width, headImage.Height)), 1f);
            // Border 296x98, white inner area 294x96 inset by one pixel, and a grey track at y+65
            // that the green progress bar later covers.
            e.FillRectangle(UiResources.LightBackgroundBrush, new Rect(contentBounds.X, contentBounds.Y, 296f, 98f));
            e.FillRectangle(UiResources.WhiteBrush, new Rect(contentBounds.X + 1f, contentBounds.Y + 1f, 294f, 96f));
            e.FillRectangle(UiResources.LightGrayBrush, new Rect(contentBounds.X + 1f, contentBounds.Y + 65f, 294f, progressBarHeight));
            e.DrawImage(FileIcon, new Rect(contentBounds.X + 13f, contentBounds.Y + 7f, 42f, 50f), new Rect(0f, 0f, FileIcon.Width, FileIcon.Height), 1f);
            e.DrawString(new Point(contentBounds.X + 60f, contentBounds.Y + 12f), UiResources.BlackBrush, shortFileName, UiResources.TitleFont);
            e.DrawString(new Point(contentBounds.X + 70f + fileNameWidth, contentBounds.Y + 13f), UiResources.GrayBrush, FileSizeText, UiResources.TitleFont);

            // Links are right-aligned with 10-pixel gaps: primary starts at X+285-width, secondary
            // sits left of it and tertiary further left. With widths 0, 30 and 40, secondary spans
            // X+245..X+275 and tertiary spans X+195..X+235.
            Point primaryLocation = new Point(contentBounds.X - primaryTextSize.Width + 285f, contentBounds.Y + 74f);
            Point secondaryLocation = new Point(contentBounds.X - primaryTextSize.Width - secondaryTextSize.Width + 275f, contentBounds.Y + 74f);
            Point tertiaryLocation = new Point(contentBounds.X - primaryTextSize.Width - secondaryTextSize.Width - tertiaryTextSize.Width + 265f, contentBounds.Y + 74f);

            e.DrawString(primaryLocation, PrimaryTextBrush, PrimaryActionText, UiResources.BodyFont);
            e.DrawString(secondaryLocation, SecondaryTextBrush, SecondaryActionText, UiResources.BodyFont);
            e.DrawString(tertiaryLocation, TertiaryTextBrush, TertiaryActionText, UiResources.BodyFont);

            // 进度条
            e.FillRectangle(UiResources.GreenBrush, new Rect(contentBounds.X + 1f, contentBounds.Y + 65f, progress * 2.94f, progressBarHeight));

            // Click rectangles are saved from the positions just drawn, so hit tests always use
            // the last painted layout.
            PrimaryButtonBounds = new Rect(primaryLocation.X, primaryLocation.Y, primaryTextSize.Width, primaryTextSize.Height);
            SecondaryButtonBounds = new Rect(secondaryLocation.X, secondaryLocation.Y, secondaryTextSize.Width, secondaryTextSize.Height);
            TertiaryButtonBounds = new Rect(tertiaryLocation.X, tertiaryLocation.Y, tertiaryTextSize.Width, tertiaryTextSize.Height);

            // The trim writes back into statusText, so the stored text becomes the cut version
            // that OnMouseDown later compares.
            statusText = TextMeasurer.CutForWidth(statusText, UiResources.TitleFont, 110);
            e.DrawString(new Point(contentBounds.X + 14f, contentBounds.Y + 74f), UiResources.GrayBrush, statusText, UiResources.TitleFont);
            e.DrawString(new Point(contentBounds.X + 16f, primaryLocation.Y), UiResources.SkyBlueBrush, SpeedText, UiResources.BodyFont);

            // Sender bounds are 346 wide and start at the card. Receiver bounds start 50 pixels
            // left to include the avatar. In compact mode they start 18 higher: with contentTop
            // 100 the card is at 112 and the bounds span 94..210.
            if (IsSender)
            {
                SetItemBounds(new Rect(contentBounds.X, contentBounds.Y, 346f, 98f));
            }
            else
            {
                float boundsHeight = 98f;
                float boundsTop = contentBounds.Y;
                if (IsCompactLayout)
                {
                    boundsHeight += 18f;
                    boundsTop -= 18f;
                }
                SetItemBounds(new Rect(contentBounds.X - 50f, boundsTop, 346f, boundsHeight));
            }
        }

        /// <summary>
        /// Updates at most once per second since lastSpeedTime. The first call past that mark only
        /// stores the byte count as a baseline and leaves lastSpeedTime as it was, so the next
        /// sample's time span is measured from that earlier timestamp.
        /// </summary>
        internal void UpdateDownloadSpeed(ulong total, ulong transferred)
        {
            DateTime reqTime = DateTime.Now;
            TimeSpan span = reqTime - lastSpeedTime;
            if (span.TotalSeconds > 1) // 一秒刷新一次
            {
                if (!isFirstProgress)
                {
                    if (currentSpeed == 0)
                    {
                        currentSpeed = (ulong)((transferred - lastTransferred) / span.TotalSeconds);
                    }
                    ulong speed = (ulong)((transferred - lastTransferred) / span.TotalSeconds);
                    currentSpeed = speed;
                    // Above 1048576 bytes per second, one decimal place is requested. For example,
                    // 2,500,000 bytes in 2 seconds gives 1,250,000, which gets precision 1.
                    byte precision = 0;
                    if (speed > 1048576)
                    {
                        precision = 1;
                    }
                    SpeedText = PublicHelper.GetSizeString(speed, precision) + StringDecryptor.GetStringAt(30970);
                    lastSpeedTime = reqTime;
                }

                lastTransferred = transferred;
                if (isFirstProgress)
                {
                    isFirstProgress = false;
                }

                // Float division before the int cast: 300 of 1200 bytes gives 25. It also clears
                // any status text so the speed and bar show alone.
                int percent = (int)(((float)transferred * 100) / ((float)total));
                statusText = "";
                UpdateProgress(percent);
            }
        }

        /// <summary>
        /// Unlike SetProgress, this also asks the chat box to repaint.
        /// </summary>
        private void UpdateProgress(int n)
        {
            progress = n;
            ChatBox.Invalidate();
        }

        /// <summary>
        /// Shows only the primary label, set to the string HandlePrimaryAction treats as its cancel
        /// trigger, and makes the track thicker. It measures all three labels again for Draw's
        /// layout.
        /// </summary>
        public void ShowUploadingState()
        {
            progressBarHeight = 2;
            PrimaryActionText = StringDecryptor.GetStringAt(1718);
            SecondaryActionText = "";
            TertiaryActionText = "";
            PrimaryTextBrush = UiResources.SelectionBrush;
            ChatBox.Invalidate();

            primaryTextSize = TextMeasurer.MeasureText(PrimaryActionText, UiResources.BodyFont, 0);
            secondaryTextSize = TextMeasurer.MeasureText(SecondaryActionText, UiResources.BodyFont, 0);
            tertiaryTextSize = TextMeasurer.MeasureText(TertiaryActionText, UiResources.BodyFont, 0);
        }

        /// <summary>
        /// Shows a status line such as a download error; OnDownloadFailed routes here through
        /// DelegateRunner.
        /// </summary>
        public void ShowStatusMessage(string message)
        {
            progressBarHeight = 2;
            ApplyStatusText(message);
        }

        /// <summary>
        /// State after a finished download: secondary and tertiary get the same labels that
        /// BindUser gives a local file. Label sizes are set from preset UiResources sizes rather
        /// than measured.
        /// </summary>
        public void ResetState()
        {
            progressBarHeight = 1;
            progress = 0;
            SpeedText = "";
            PrimaryActionText = "";
            SecondaryActionText = StringDecryptor.GetStringAt(1704);
            TertiaryActionText = StringDecryptor.GetStringAt(1726);
            PrimaryTextBrush = UiResources.SelectionBrush;
            TertiaryTextBrush = UiResources.SelectionBrush;
            SecondaryTextBrush = UiResources.SelectionBrush;
            primaryTextSize = UiResources.ZeroSize;
            secondaryTextSize = UiResources.ShortTextSize;
            tertiaryTextSize = UiResources.WideTextSize;
            ChatBox.Invalidate();
        }

        /// <summary>
        /// Clears every link and the speed text and shows the message. A receiver gets the download
        /// label again, which HandleSecondaryAction accepts, so a failed download can be started
        /// again.
        /// </summary>
        private void ApplyStatusText(string message)
        {
            PrimaryActionText = "";
            SecondaryActionText = "";
            TertiaryActionText = "";
            statusText = message;
            SpeedText = "";

            if (!IsSender)
            {
                SecondaryActionText = StringDecryptor.GetStringAt(8060);
            }

            ChatBox.Invalidate();
            primaryTextSize = TextMeasurer.MeasureText(PrimaryActionText, UiResources.BodyFont, 0);
            secondaryTextSize = TextMeasurer.MeasureText(SecondaryActionText, UiResources.BodyFont, 0);
            tertiaryTextSize = TextMeasurer.MeasureText(TertiaryActionText, UiResources.BodyFont, 0);
        }

        /// <summary>
        /// The peer id comes from the panel's current unit at construction time.
        /// </summary>
        public FileMessageItem(string msgGuid, ChatContentBox list)
        {
            messageId = msgGuid;
            ChatBox = list;

            ChatPanel panel = ChatBox.contentLayout;
            ApplyCaption(panel.currentUnit.ID);
        }

        /// <summary>
        /// Sender and layout flags come from userInfo through BindUser. SourcePath is not set here,
        /// so BindUser's URL check sees whatever value it already holds.
        /// </summary>
        public void BindTransfer(TransferingProject transferProject, bool isSender, bool isGroupChat, ChatUser userInfo)
        {
            Transfer = transferProject;
            FileName = transferProject.ProjectName;
            FileSizeText = UiResources.FormatByteSize((long)Transfer.TotalSize);
            localPath = Transfer.OriginPath;
            FileIcon = ResourceDialogs.LoadKindIcon(transferProject.ProjectName);
            BindUser(userInfo);
        }

        /// <summary>
        /// Sets SourcePath before BindUser because BindUser reads it to choose the labels. Without
        /// a length, FileSizeText keeps its old value until OnDownloadStarted fills it.
        /// </summary>
        public void BindFile(string projectName, string filePath, ChatUser userInfo, ulong? length = null)
        {
            FileName = projectName;
            if (length != null)
            {
                FileSizeText = UiResources.FormatByteSize((long)length.Value);
            }

            SourcePath = filePath;
            localPath = filePath;
            FileIcon = ResourceDialogs.LoadKindIcon(projectName);
            BindUser(userInfo);
        }

        private void BindUser(ChatUser userInfo)
        {
            // The online flag marks the local user's own messages; CreateSelfUser sets it to true
            // for the forwarding user.
            IsSender = userInfo.GetIsOnline();
            headImage = userInfo.HeadImg;
            DisplayName = userInfo.DisplayName;

            // Height is chosen before the sender override below, so a sender with group-chat
            // presence keeps the 120-pixel row but is drawn without the name line.
            IsCompactLayout = userInfo.GetPresence() == ChatNoticeKind.GroupChat;

            if (IsCompactLayout)
            {
                height = 120;
            }
            else
            {
                height = 96;
            }

            SetIconName(userInfo.GetSignature());

            // A sender card without an avatar override, or a receiver of a local file, gets the
            // secondary/tertiary pair that opens the folder or the file. A receiver of a web URL
            // gets only the download label.
            if (IsSender && !IsAvatarOverridden)
            {
                PrimaryActionText = "";
                SecondaryActionText = StringDecryptor.GetStringAt(1704);
                TertiaryActionText = StringDecryptor.GetStringAt(1726);
            }
            else
            {
                if (UiResources.IsWebUrl(SourcePath))
                {
                    PrimaryActionText = "";
                    SecondaryActionText = StringDecryptor.GetStringAt(8060);
                }
                else
                {
                    PrimaryActionText = "";
                    SecondaryActionText = StringDecryptor.GetStringAt(1704);
                    TertiaryActionText = StringDecryptor.GetStringAt(1726);
                }
            }

            if (IsSender)
            {
                IsCompactLayout = false;
            }

            // 重新计算 文件名长度
            shortFileName = TextMeasurer.CutForWidth(FileName, UiResources.TitleFont, 130);
            // The measured width is capped at 130, matching the cut in shortFileName: a 180-pixel
            // name gives 130.
            float measuredWidth = TextMeasurer.MeasureText(FileName, UiResources.TitleFont, 0).Width;
            fileNameWidth = measuredWidth > 130f ? 130f : measuredWidth;

            primaryTextSize = TextMeasurer.MeasureText(PrimaryActionText, UiResources.BodyFont, 0);
            secondaryTextSize = TextMeasurer.MeasureText(SecondaryActionText, UiResources.BodyFont, 0);
            tertiaryTextSize = TextMeasurer.MeasureText(TertiaryActionText, UiResources.BodyFont, 0);
        }

        /// <summary>
        /// Acts according to the current primary label. One label raises deleteRequested with
        /// Transfer's project id. The cancel label stops a running download and raises
        /// cancelRequested, passing a null id and the card's own IsSender when there is no
        /// Transfer.
        /// </summary>
        private void HandlePrimaryAction()
        {
            try
            {
                if (PrimaryActionText == StringDecryptor.GetStringAt(11940))
                {
                    deleteRequested?.Invoke(Transfer.ProjectID);
                }
                else if (PrimaryActionText == StringDecryptor.GetStringAt(1718))
                {
                    SpeedText = "";
                    if (downloader != null && downloader.State == HttpDownloaderState.Running)
                    {
                        downloader.Cancel();
                    }

                    cancelRequested?.Invoke(this, Transfer?.ProjectID, Transfer != null ? Transfer.IsSender : IsSender);
                }
            }
            catch (Exception ex)
            {
                // Any failure in either branch, including a missing Transfer in the delete branch,
                // is shown in a message box instead of propagating.
                MessageBox.Show(ex.Message, StringDecryptor.GetStringAt(30978), null);
            }
        }

        /// <summary>
        /// Opens the file itself after checking that it exists; the secondary folder action opens
        /// only the containing directory.
        /// </summary>
        private void HandleTertiaryAction()
        {
            try
            {
                if (TertiaryActionText == StringDecryptor.GetStringAt(1726))
                {
                    try
                    {
                        if (!File.Exists(localPath))
                        {
                            // 文件不存在
                            UiResources.ShowMessage(StringDecryptor.GetStringAt(31050), StringDecryptor.GetStringAt(1522));
                            return;
                        }

                        UiResources.OpenPath(localPath, false);
                    }
                    catch (Exception openError)
                    {
                        MessageBox.Show(StringDecryptor.GetStringAt(31064) + openError.Message, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringDecryptor.GetStringAt(31082), null);
            }
        }

        /// <summary>
        /// Acts according to the current secondary label. Download needs the chat record to still
        /// exist and to be no more than 7 days old, counted from today's midnight: a message sent
        /// at 9:00 eight days ago gives 7.625 days and is refused, while one sent at 9:00 seven
        /// days ago gives 6.625 and is allowed.
        /// </summary>
        private void HandleSecondaryAction()
        {
            try
            {
                if (SecondaryActionText == StringDecryptor.GetStringAt(8060))
                {
                    ChatMessageRecord record = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageId);
                    if (record == null)
                    {
                        UiResources.ShowMessage(StringDecryptor.GetStringAt(31150), StringDecryptor.GetStringAt(1522));
                        return;
                    }

                    if (DateTime.Today.Subtract(record.OccureTime).TotalDays > 7)
                    {
                        UiResources.ShowMessage(StringDecryptor.GetStringAt(31170), StringDecryptor.GetStringAt(1522));
                        SecondaryActionText = StringDecryptor.GetStringAt(31186);
                        return;
                    }

                    // Picks a free file name in personal storage before anything starts, then
                    // switches the primary label to cancel so the same card can stop the download.
                    string savePath = GetAvailableSavePath(FileName);
                    if (!string.IsNullOrEmpty(savePath))
                    {
                        SecondaryActionText = "";
                        PrimaryActionText = StringDecryptor.GetStringAt(1718);
                        primaryTextSize = TextMeasurer.MeasureText(PrimaryActionText, UiResources.BodyFont, 0);
                        // With a Transfer, the owner starts the receive through openRequested.
                        // Without one, the card downloads SourcePath itself, and the handlers are
                        // attached before Start so every callback from the run reaches this card.
                        if (Transfer != null)
                        {
                            openRequested?.Invoke(this, Transfer.ProjectID, Transfer.IsSender, savePath);
                        }
                        if (Transfer == null)
                        {
                            downloader = new HttpFileDownloader(SourcePath, savePath);
                            downloader.AddStartedHandler(new CbGeneric<HttpFileDownloader>(OnDownloadStarted));
                            downloader.AddProgressHandler(new CbGeneric<HttpFileDownloader, ulong, ulong>(OnDownloadProgress));
                            downloader.AddFailedHandler(new CbGeneric<HttpFileDownloader, string>(OnDownloadFailed));
                            downloader.AddCompletedHandler(new CbGeneric<HttpFileDownloader>(OnDownloadCompleted));
                            downloader.Start();
                        }
                    }
                }
                else if (SecondaryActionText == StringDecryptor.GetStringAt(31194))
                {
                    // Hands the transfer and this card to the transferClicked handlers.
                    transferClicked?.Invoke(Transfer, this);
                }
                else if (SecondaryActionText == StringDecryptor.GetStringAt(1704))
                {
                    // The folder action applies only while the tertiary label is the open-file
                    // label; it opens the directory of localPath.
                    if (TertiaryActionText == StringDecryptor.GetStringAt(1726))
                    {
                        try
                        {
                            if (!File.Exists(localPath))
                            {
                                // 文件不存在
                                UiResources.ShowMessage(StringDecryptor.GetStringAt(31050), StringDecryptor.GetStringAt(1522));
                                return;
                            }

                            UiResources.OpenPath(FileHelper.GetFileDirectory(localPath), false);
                        }
                        catch (Exception openError)
                        {
                            MessageBox.Show(StringDecryptor.GetStringAt(31208) + openError.Message, null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringDecryptor.GetStringAt(31228), null);
            }
        }

        public void OnMouseUp()
        {
            ChatBox.Cursor = (Cursor)Cursors.Arrow;
        }

        /// <summary>
        /// A non-interactive card shows the context menu instead of running link actions. With the
        /// open-file label, the third item is shown and items 1, 2 and 5 are hidden. With that
        /// particular status text, items 1 to 5 are all hidden.
        /// </summary>
        public void OnMouseDown(Point e)
        {
            ChatMessageRecord record = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(Title());
            if (!IsInteractive)
            {
                if (TertiaryActionText == StringDecryptor.GetStringAt(1726))
                {
                    EditorContextMenu.SetActions(this);
                    EditorContextMenu.SetThirdItemVisible(TertiaryActionText == StringDecryptor.GetStringAt(1726));
                    EditorContextMenu.SetFirstItemVisible(false);
                    EditorContextMenu.SetSecondItemVisible(false);
                    EditorContextMenu.SetFifthItemVisible(false);
                    EditorContextMenu.Show();
                    return;
                }

                if (statusText == StringDecryptor.GetStringAt(31314))
                {
                    EditorContextMenu.SetActions(this);
                    EditorContextMenu.SetThirdItemVisible(false);
                    EditorContextMenu.SetFirstItemVisible(false);
                    EditorContextMenu.SetSecondItemVisible(false);
                    EditorContextMenu.SetFourthItemVisible(false);
                    EditorContextMenu.SetFifthItemVisible(false);
                    EditorContextMenu.Show();
                    return;
                }
            }

            // Only one link runs per click, checked in primary, secondary, tertiary order. The
            // avatar test below runs whether or not a link was hit.
            if (PrimaryButtonBounds.Contains(e))
            {
                HandlePrimaryAction();
            }
            else if (SecondaryButtonBounds.Contains(e))
            {
                HandleSecondaryAction();
            }
            else if (TertiaryButtonBounds.Contains(e))
            {
                HandleTertiaryAction();
            }

            // Same 32x32 area that Draw uses for the avatar. The summary opens only when the
            // record exists and the session can view the speaker.
            if (new Rect(ActionButtonLocation.X, ActionButtonLocation.Y, 32f, 32f).Contains(e))
            {
                ChatMessageRecord msg = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageId);
                if (msg == null || !LoginWindow.mainWin.GetSession().CanViewUser(msg.SpeakerID))
                {
                    return;
                }

                CydebexUser userInfo = AppServices.GetChatContext().GetTalkDirectory().GetUser(msg.SpeakerID);
                ChatSessionCache.RefreshChatSummary(userInfo);
            }
        }

        /// <summary>
        /// The cursor becomes a hand anywhere inside the item bounds. A link turns black on entry.
        /// When the pointer is over none of the links, any hovered link goes back to
        /// RGB(58,144,230) and all flags are cleared.
        /// </summary>
        public void OnMouseMove(Point e)
        {
            if (Bounds().Contains(e))
            {
                ChatBox.Cursor = (Cursor)Cursors.Hand;
            }
            else
            {
                ChatBox.Cursor = (Cursor)Cursors.Arrow;
            }

            if (PrimaryButtonBounds.Contains(e))
            {
                if (PrimaryButtonState != 1)
                {
                    ChatBox.Cursor = (Cursor)Cursors.Hand;
                    PrimaryTextBrush = new SolidColorBrush(Color.Black);
                    ChatBox.Invalidate();
                }
                PrimaryHovered = 1;
                PrimaryButtonState = 1;
            }
            else if (TertiaryButtonBounds.Contains(e))
            {
                if (TertiaryButtonState != 1)
                {
                    ChatBox.Cursor = (Cursor)Cursors.Hand;
                    TertiaryTextBrush = new SolidColorBrush(Color.Black);
                    ChatBox.Invalidate();
                }
                TertiaryHovered = 1;
                TertiaryButtonState = 1;
            }
            else if (SecondaryButtonBounds.Contains(e))
            {
                if (SecondaryButtonState != 1)
                {
                    ChatBox.Cursor = (Cursor)Cursors.Hand;
                    SecondaryTextBrush = new SolidColorBrush(Color.Black);
                    ChatBox.Invalidate();
                }
                SecondaryHovered = 1;
                SecondaryButtonState = 1;
            }
            else
            {
                if (TertiaryHovered == 1)
                {
                    ChatBox.Cursor = (Cursor)Cursors.Arrow;
                    TertiaryTextBrush = new SolidColorBrush(Color.FromRgb(58, 144, 230));
                    ChatBox.Invalidate();
                }
                if (PrimaryHovered == 1)
                {
                    ChatBox.Cursor = (Cursor)Cursors.Arrow;
                    PrimaryTextBrush = new SolidColorBrush(Color.FromRgb(58, 144, 230));
                    ChatBox.Invalidate();
                }
                if (SecondaryHovered == 1)
                {
                    ChatBox.Cursor = (Cursor)Cursors.Arrow;
                    SecondaryTextBrush = new SolidColorBrush(Color.FromRgb(58, 144, 230));
                    ChatBox.Invalidate();
                }

                TertiaryHovered = 0;
                TertiaryButtonState = 0;
                PrimaryHovered = 0;
                PrimaryButtonState = 0;
                SecondaryHovered = 0;
                SecondaryButtonState = 0;
            }
        }

        /// <summary>
        /// 档案名里的号码回圈处理，返回为可用的路径
        /// </summary>
        /// <param name="path">原可用的路径</param>
        /// <returns>新的路径</returns>
        private string GetAvailableSavePath(string path)
        {
            // Keeps only the file name and splits it at the last occurrence of a separator string;
            // the right part keeps that separator, and without one the whole name is the left
            // part.
            path = Path.GetFileName(path);
            string str = path;
            int n = str.LastIndexOf(StringDecryptor.GetStringAt(30680));
            if (n < 0)
            {
                n = str.Length;
            }
            string fileNameLeftStr = str.Substring(0, n);
            string fileNameRightStr = str.Substring(n, str.Length - n);
            int index = 0;

            // The first try is the plain name; each later try puts 1, 2, ... between two marker
            // strings before the right part. There is no upper bound, so the loop ends only when a
            // name is free. The storage path is joined by plain concatenation, so it must end with
            // a directory separator.
            while (true)
            {
                if (index > 0)
                {
                    path = fileNameLeftStr + StringDecryptor.GetStringAt(178) + index.ToString() + StringDecryptor.GetStringAt(184) + fileNameRightStr;
                }

                ++index;

                string filePath = SystemSettings.PersonalFileStoragePath + path;

                if (!File.Exists(filePath))
                {
                    return filePath;
                }
            }
        }

        /// <summary>
        /// 档案下载完成
        /// </summary>
        private void OnDownloadCompleted(HttpFileDownloader completedDownloader)
        {
            // On Windows the path is rewritten by a string replace before it is reported. The
            // rewrite happens only when a handler is registered, and the rewritten path is also
            // what localPath and SourcePath receive.
            string path = completedDownloader.GetTargetPath();

            if (downloadCompleted != null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    path = path.Replace(StringDecryptor.GetStringAt(3096), StringDecryptor.GetStringAt(30648));
                }

                downloadCompleted(messageId, path, completedDownloader.GetTotalBytes());
            }

            localPath = path;
            SourcePath = path;
            // Switches the card to the open-file and open-folder links of a finished download.
            ResetState();
        }

        /// <summary>
        /// 档案下载错误
        /// </summary>
        private void OnDownloadFailed(HttpFileDownloader failedDownloader, string message)
        {
            DelegateRunner.RunAction1<string>(new Action<string>(ShowStatusMessage), message);
        }

        /// <summary>
        /// 进度条
        /// </summary>
        private void OnDownloadProgress(HttpFileDownloader progressDownloader, ulong total, ulong transferred)
        {
            UpdateDownloadSpeed(total, transferred);
        }

        /// <summary>
        /// 文件总大小
        /// </summary>
        private void OnDownloadStarted(HttpFileDownloader startedDownloader)
        {
            // Replaces the bound size text with the total the downloader reports, using
            // PublicHelper's format.
            FileSizeText = PublicHelper.GetSizeString(startedDownloader.GetTotalBytes());
        }

        public void OnContextMenuClosed()
        {
        }

        public void ExecuteFirstAction()
        {
        }

        public void ExecuteSecondAction()
        {
        }

        public void ExecuteFourthAction()
        {
            ChatMessageRecord record = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageId);
            ChatMessageRecord forwardRecord = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageId);

            // The forwarded text is built from the file name and attributed to the speaker of the
            // original record; a missing record means nothing is shared.
            if (forwardRecord == null)
            {
                return;
            }
            // The new input record reuses this message's GUID and the original speaker's id, with
            // the file name wrapped between two fixed strings.
            ChatInputRecord pMsg = new ChatInputRecord(messageId, forwardRecord.SpeakerID, StringDecryptor.GetStringAt(31334) + FileName + StringDecryptor.GetStringAt(29308));
            LoginWindow.mainWin.ShowGroupNotification(LoginWindow.mainWin.PendingMessage, pMsg);
        }

        public void ExecuteFifthAction()
        {
        }

        /// <summary>
        /// 转发
        /// </summary>
        public void ExecuteThirdAction()
        {
            // Opens the modal forward dialog with the message id, peer id, a user built for the
            // local account, and the file's path and name.
            ChatMessageRecord record = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageId);

            ForwardMsg forwardMsg = new ForwardMsg(messageId, Caption(), CreateSelfUser(), SourcePath, FileName);
            forwardMsg.ShowDialog();
        }

        /// <summary>
        /// 提取本地用户信息, 用于跨列表转发 图片、视频、文件 等使用
        /// </summary>
        private ChatUser CreateSelfUser()
        {
            // Marked online so that BindUser treats the forwarded item as sent by this user; the
            // group-chat presence picks the compact height, but the sender rule then turns the
            // name line off.
            ChatUser item = new ChatUser();

            item.SetIsOnline(true);
            string selfId = AppServices.GetRapidPassiveEngine().CurrentUserID;
            CydebexUser su = AppServices.GetChatContext().GetTalkDirectory().GetSelf();
            item.HeadImg = AvatarCache.GetHeadImage(su);
            item.DisplayName = su.DisplayName;
            item.SetPresence(ChatNoticeKind.GroupChat);

            return item;
        }

        /// <summary>
        /// Opens the modal delete prompt with this card.
        /// </summary>
        public void ExecutePrimaryAction()
        {
            DeleteMsgPrompt msgPrompt = new DeleteMsgPrompt(this);
            msgPrompt.ShowDialog();
        }
    }
}
