/*
 * Shows one conversation: a scrolling message area above an input area with a tool bar, a
 * mention-aware input box and a send bar, all built in code and then found by presenter name.
 * SetUnit picks the conversation and starts a background load of the first page of records.
 * DisplayMessage turns each record into a rendered item by its message type, and scrolling up at
 * the top fetches older pages and rebuilds the item list with them in front. Sending goes through
 * SendInput or the image paths into SendMessage. Recall and delete edits go through
 * LastWordsUpdater on the main thread, and the flags isLoaded, isReady and isBatchLoading gate
 * display, unread counting and auto-scroll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using CPF.Threading;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using TalkBase;
using EvteMex;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Controls.Templates;
using EvteMex.Flat.Linux.ScreenCapturears;
using EvteMex.Flat.Linux.Views;
using ChatInputPanels;
using Login;
using Gallery2;
using Imaging;
using UserModels;
using ContextMenus;
using Invocation;
using DrawableSurface;
using Assets;
using Client2;
using Events;
using Contacts;
using Utilities;
using ChatSessions;
using App.Imaging.Cache;
using ChatMentionInput;
using HttpDownload;
using AppResources;
using ChatRecords;
using ContactKind;
using Resources;
using Dialogs3;
using NoArgDispatch;

namespace ChatPanels
{
    internal class ChatPanel : CPF.Controls.Control, IChatHost
    {
        /// <summary>
        /// Taken only while OnChatMouseWheel appends the saved items back after an older page has
        /// been rendered in front of them.
        /// </summary>
        private object itemsLock;
        /// <summary>
        /// Set once the first page load ends, even when it found no records. Until then
        /// DisplayMessage ignores records and SendMessage sends text without showing it locally.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// When set, its session GUID tags every rendered message; otherwise the group box's id is
        /// used, so one of the two must be non-null.
        /// </summary>
        internal ChatSession voiceInput;
        /// <summary>
        /// Set when a history fetch comes back empty. After that, scrolling up at the top stops
        /// fetching and the end-of-history notice is not added again.
        /// </summary>
        private bool noMoreHistory;
        /// <summary>
        /// True while a page of records is being rendered; ScheduleScrollToEnd and DisplayMessage
        /// then skip scrolling so the view stays where the reader is.
        /// </summary>
        private bool isBatchLoading;
        /// <summary>
        /// Content height saved just before older records are inserted. OnScrollPropertyChanged
        /// uses it once to restore the reading position, then resets it to zero, which means
        /// "nothing pending".
        /// </summary>
        private int previousContentHeight;
        internal FlatChatGroupBox groupBox;
        /// <summary>
        /// Chooses where the file and detail buttons go: voiceInput when true (the constructor
        /// default), groupBox when false.
        /// </summary>
        internal bool useVoiceInput;
        internal IUnit currentUnit;
        /// <summary>
        /// While true, SendMessage shows a notice and sends nothing.
        /// </summary>
        internal bool isSendingBlocked;
        /// <summary>
        /// With skipKnown, DisplayPage renders only Count - skipCount records of a page. For
        /// example, 20 records and skipCount 3 render the first 17, though all 20 go into
        /// messageRecords.
        /// </summary>
        private int skipCount;
        private ImageGallery emojiGallery;
        /// <summary>
        /// Loaded records, oldest first, because older pages are inserted at index 0. Items are
        /// mapped back to records here by GUID, through an item's Title, for last-words updates.
        /// </summary>
        internal List<ChatMessageRecord> messageRecords;
        internal ChatContentBox chatContent;
        internal ChatContentBox previewContent;
        private MentionTextBox inputBox;
        private Button captureButton;
        private Border captureOptionBorder;
        private Border captureArrow;
        private Ellipse hideWindowDot;
        private bool hideWindowOnCapture;
        /// <summary>
        /// Group mentions of the current user that arrived after the first page. It is shown in the
        /// new-message tip and reset to zero when the tip is clicked.
        /// </summary>
        private int unreadCount;
        private ScrollViewer chatScroll;
        private Action loaded;
        private Picture emojiIcon;
        private Picture detailIcon;
        private Picture snapchatIcon;
        private Picture imageIcon;
        private Picture fileIcon;
        internal Grid quoteGrid;
        internal Grid newMessageGrid;
        internal TextBlock replyText;
        internal TextBlock unreadText;
        /// <summary>
        /// The message being replied to. It is sent with the next text message and cleared after
        /// that send or when the quote's close mark is pressed.
        /// </summary>
        internal ChatInputRecord quoteInfo;
        /// <summary>
        /// Toggled by the snapchat tool button. It also takes each displayed text record's
        /// IsSnapchat2, and its current value is passed to the renderer with every chat message
        /// added.
        /// </summary>
        internal bool isSnapchat;
        /// <summary>
        /// Set by SendInput when the input had neither text nor non-text items; OnSendButtonClick
        /// reads it to decide whether to show the empty prompt.
        /// </summary>
        internal bool lastInputEmpty;
        private Button detailButton;
        private Button imageButton;
        private Button fileButton;
        private SendNullPrompt emptyPrompt;
        /// <summary>
        /// Set after the first page is rendered. Until then TryDisplayMessage drops live records,
        /// and group mentions do not raise the unread count.
        /// </summary>
        private bool isReady;
        /// <summary>
        /// Records per history page; the constructor sets it to 20.
        /// </summary>
        private int pageSize;
        /// <summary>
        /// Next page number to fetch. It starts at 0 and advances after every fetch, including
        /// fetches that return no records.
        /// </summary>
        private int pageIndex;

        internal MentionTextBox GetInputBox()
        {
            return this.inputBox;
        }

        internal ScrollViewer GetChatScroll()
        {
            return this.chatScroll;
        }

        /// <summary>
        /// Adds a handler to loaded without a lock. Delegate.Combine builds a new delegate from the
        /// value read, and CompareExchange stores it only if the field still holds that value;
        /// otherwise the loop retries with the newer value another thread wrote.
        /// </summary>
        internal void AddLoaded(Action handler)
        {
            Action current = this.loaded;
            Action previous;
            do
            {
                previous = current;
                Action combined = (Action)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<Action>(ref this.loaded, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same retry loop as AddLoaded, using Delegate.Remove. Removing a handler that was never
        /// added stores an equal delegate, and the loop ends on the first pass.
        /// </summary>
        internal void RemoveLoaded(Action handler)
        {
            Action current = this.loaded;
            Action previous;
            do
            {
                previous = current;
                Action remaining = (Action)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<Action>(ref this.loaded, remaining, previous);
            }
            while (current != previous);
        }

        internal IChatRecordGetter GetRecordService()
        {
            return AppServices.GetChatContext().ChatRecordGetter();
        }

        internal ChatContentBox GetChatContent()
        {
            return this.chatContent;
        }

        internal ChatContentBox GetPreviewContent()
        {
            return this.previewContent;
        }

        /// <summary>
        /// The callers here edit the returned list in place (replace, remove, AddRange) and then
        /// call RelayoutItems to redraw.
        /// </summary>
        internal List<ChatControlBase> GetMessageList()
        {
            return this.chatContent.GetRenderer().GetItems();
        }

        internal void SetMessageList(List<ChatControlBase> items)
        {
            this.chatContent.GetRenderer().SetItems(items);
        }

        /// <summary>
        /// Entry point for a conversation; it needs the controls found in InitializeComponent.
        /// Non-user units switch the renderer to group view before the history load starts on a
        /// background task. The chat and preview boxes then get their render positions.
        /// </summary>
        internal void SetUnit(IUnit unit)
        {
            if (!unit.IsUser)
            {
                this.chatContent.GetRenderer().SetViewMode(ChatNoticeKind.GroupChat);
            }
            this.PropertyChanged += this.OnPanelPropertyChanged;
            this.Cursor = Cursors.Wait;
            this.currentUnit = unit;
            this.StartLoadHistory();
            this.chatContent.GetRenderer().SetRenderMode(ChatLayout.ContentPosition.Chat);
            this.previewContent.GetRenderer().SetRenderMode(ChatLayout.ContentPosition.Preview);
        }

        /// <summary>
        /// Shows the wait cursor over the panel and the content, then runs LoadFirstPage on a
        /// thread-pool task; LoadFirstPage's finally restores both cursors.
        /// </summary>
        private void StartLoadHistory()
        {
            this.Cursor = Cursors.Wait;
            this.chatContent.Cursor = Cursors.Wait;
            Task.Factory.StartNew(new Action(this.LoadFirstPage));
        }

        /// <summary>
        /// isLoaded must be true before DisplayPage, because DisplayMessage ignores records until
        /// then. isReady is set only after the page is rendered, so records of this page never
        /// count as unread mentions.
        /// </summary>
        private void ShowFirstPage(ChatRecordPage page, bool skipKnown)
        {
            this.isLoaded = true;
            this.DisplayPage(page, true);
            this.isReady = true;
            this.chatContent.GetRenderer().RelayoutItems();
            this.ScheduleScrollToEnd();
            this.Cursor = Cursors.Arrow;
            this.chatContent.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Group units read the group record store by group id. Every other unit type reads the
        /// one-to-one store between the signed-in account and the unit id. Both read the whole time
        /// scope with pageSize records per page.
        /// </summary>
        internal ChatRecordPage FetchChatPage(int pageNo)
        {
            ChatRecordPage result = null;
            if (this.currentUnit.UnitType == UnitType.Group)
            {
                result = this.GetRecordService().GetGroupChatRecordPage(ChatRecordTimeScope.All, this.currentUnit.ID, this.pageSize, pageNo);
            }
            else
            {
                result = this.GetRecordService().GetChatRecordPage(ChatRecordTimeScope.All, AppServices.GetChatContext().AccountId(), this.currentUnit.ID, this.pageSize, pageNo);
            }
            return result;
        }

        /// <summary>
        /// A null or empty page does nothing. With skipKnown, a page no larger than skipCount is
        /// neither rendered nor added to messageRecords.
        /// </summary>
        private void DisplayPage(ChatRecordPage page, bool skipKnown)
        {
            if (page != null && page.Content.Count != 0)
            {
                int num = page.Content.Count;
                if (skipKnown)
                {
                    num = page.Content.Count - this.skipCount;
                    if (num <= 0)
                    {
                        return;
                    }
                }
                this.messageRecords.AddRange(page.Content);
                // Scrolling is suppressed for the batch and re-enabled just before the last
                // record. With 20 records, indices 0 to 18 do not scroll and index 19 schedules
                // the single scroll to the end.
                this.isBatchLoading = true;
                for (int i = 0; i < num; i++)
                {
                    if (i == num - 1)
                    {
                        this.isBatchLoading = false;
                    }
                    ChatMessageRecord record = page.Content[i];
                    this.DisplayMessage(record, false);
                }
                this.isBatchLoading = false;
            }
        }

        internal void ShowTip(ChatNoticeKind kind)
        {
            this.chatContent.SetPresence(kind);
        }

        /// <summary>
        /// Lays out two grid rows: the message scroller fills the top row, and a 170-pixel bottom
        /// row holds the emoji gallery, a 40-pixel tool bar, the 90-pixel input box, the capture
        /// option popup and the 42-pixel send bar with the quote preview and send button. Outside
        /// design mode, named parts are then found and the scroll, key and renderer events wired.
        /// For a group box, or when PendingMessage equals the current user id, the snapchat button
        /// is collapsed and the detail, capture and arrow controls move left by 36 pixels each.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Size = SizeField.Fill;
            UIElementCollection children = base.Children;
            Grid displayObject = new Grid
            {
                Size = SizeField.Fill
            };
            displayObject.ClipToBounds = true;
            displayObject.RowDefinitions.Add(new RowDefinition());
            displayObject.RowDefinitions.Add(new RowDefinition
            {
                Height = 170f
            });
            UIElementCollection rootChildren = ((Panel)displayObject).Children;

            ScrollViewer displayObject2 = new ScrollViewer
            {
                Name = StringDecryptor.GetStringAt(10092),
                PresenterFor = this,
                Size = SizeField.Fill,
                BorderThickness = StringDecryptor.GetStringAt(31564),
                BorderFill = CPF.Drawing.Color.FromRgb(231, 231, 231),
                BorderType = BorderType.BorderThickness
            };
            ((ContentControl)displayObject2).Content = new ChatContentBox(true)
            {
                Name = StringDecryptor.GetStringAt(22912),
                Width = StringDecryptor.GetStringAt(3154),
                MarginTop = 0f,
                PresenterFor = this,
                FontSize = 14f,
                IsAntiAlias = true,
            };
            ((CpfObject)displayObject2).Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 0);
            rootChildren.Add(displayObject2);

            UIElementCollection newMessageParent = ((Panel)displayObject).Children;
            Grid displayObject3 = new Grid
            {
                Name = StringDecryptor.GetStringAt(31582),
                PresenterFor = this,
                Width = 120f,
                Height = 26f,
                Background = CPF.Drawing.Color.White,
                Visibility = Visibility.Collapsed
            };
            ((CpfObject)displayObject3).Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 0);
            displayObject3.MarginBottom = 22f;
            displayObject3.MarginRight = 20f;
            ((Panel)displayObject3).Children.Add(new TextBlock
            {
                Foreground = StringDecryptor.GetStringAt(3166),
                Name = StringDecryptor.GetStringAt(31598),
                PresenterFor = this,
                MarginLeft = 10f
            });
            ((Panel)displayObject3).Children.Add(new Border
            {
                Width = 1f,
                Height = 18f,
                BorderFill = StringDecryptor.GetStringAt(31624),
                BorderThickness = StringDecryptor.GetStringAt(4528),
                MarginRight = 30f
            });
            UIElementCollection newMessageChildren = ((Panel)displayObject3).Children;
            TextBlock displayObject4 = new TextBlock
            {
                Foreground = CPF.Drawing.Color.Gray,
                FontSize = 14f,
                Cursor = Cursors.Hand,
                Text = StringDecryptor.GetStringAt(31642),
                MarginTop = 1f,
                MarginRight = 12f
            };
            ((CpfObject)displayObject4).Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.OnNewMessageTipClick));
            newMessageChildren.Add(displayObject4);
            newMessageParent.Add(displayObject3);

            UIElementCollection inputGridParent = ((Panel)displayObject).Children;
            Grid displayObject5 = new Grid
            {
                Size = SizeField.Fill,
                Background = null
            };
            UIElementCollection galleryParent = ((Panel)displayObject5).Children;
            ImageGallery displayObject6 = new ImageGallery
            {
                Visibility = Visibility.Hidden,
                Name = StringDecryptor.GetStringAt(31648),
                PresenterFor = this,
                MarginBottom = 170f,
                MarginLeft = 0f
            };
            ((CpfObject)displayObject6).Commands.Add(StringDecryptor.GetStringAt(5072), new Action<CpfObject, object>(this.OnGalleryCommand));
            galleryParent.Add(displayObject6);

            UIElementCollection toolbarParent = ((Panel)displayObject5).Children;
            Panel displayObject7 = new Panel
            {
                Background = CPF.Drawing.Color.White,
                Height = 40f,
                Width = StringDecryptor.GetStringAt(3154),
                MarginBottom = 130f
            };
            UIElementCollection emojiButtonParent = ((Panel)displayObject7).Children;
            Button displayObject8 = new Button
            {
                Name = StringDecryptor.GetStringAt(31672),
                PresenterFor = this,
                Width = 24f,
                Height = 24f,
                Classes = StringDecryptor.GetStringAt(31702),
                ToolTip = StringDecryptor.GetStringAt(31720),
                MarginLeft = 20f
            };
            ((CpfObject)displayObject8).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnEmojiButtonClick));
            ((CpfObject)displayObject8).Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.OnEmojiButtonPressed));
            ((CpfObject)displayObject8).Commands.Add(StringDecryptor.GetStringAt(15104), new Action<CpfObject, object>(this.OnEmojiButtonEnter));
            ((CpfObject)displayObject8).Commands.Add(StringDecryptor.GetStringAt(3288), new Action<CpfObject, object>(this.OnEmojiButtonLeave));
            ((ContentControl)displayObject8).Content = new Picture
            {
                Name = StringDecryptor.GetStringAt(31728),
                PresenterFor = this,
                Stretch = Stretch.Fill,
                Width = 18f,
                Height = 18f,
                Source = StringDecryptor.GetStringAt(31760)
            };
            emojiButtonParent.Add(displayObject8);

            UIElementCollection imageButtonParent = ((Panel)displayObject7).Children;
            Button displayObject9 = new Button
            {
                Name = StringDecryptor.GetStringAt(31892),
                PresenterFor = this,
                Classes = StringDecryptor.GetStringAt(31702),
                ToolTip = StringDecryptor.GetStringAt(8764),
                MarginLeft = 58f,
                Width = 24f,
                Height = 24f
            };
            ((ContentControl)displayObject9).Content = new Picture
            {
                Stretch = Stretch.Fill,
                Name = StringDecryptor.GetStringAt(31914),
                PresenterFor = this,
                Width = 20f,
                Height = 20f,
                Source = StringDecryptor.GetStringAt(31938)
            };
            ((CpfObject)displayObject9).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnImageButtonClick));
            ((CpfObject)displayObject9).Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.OnImageButtonPressed));
            ((CpfObject)displayObject9).Commands.Add(StringDecryptor.GetStringAt(15104), new Action<CpfObject, object>(this.OnImageButtonEnter));
            ((CpfObject)displayObject9).Commands.Add(StringDecryptor.GetStringAt(3288), new Action<CpfObject, object>(this.OnImageButtonLeave));
            imageButtonParent.Add(displayObject9);

            UIElementCollection fileButtonParent = ((Panel)displayObject7).Children;
            Button displayObject10 = new Button
            {
                Name = StringDecryptor.GetStringAt(32052),
                PresenterFor = this,
                MarginLeft = 96f,
                Classes = StringDecryptor.GetStringAt(31702),
                Width = 24f,
                Height = 24f,
                ToolTip = StringDecryptor.GetStringAt(11578)
            };
            ((CpfObject)displayObject10).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnFileButtonClick));
            ((CpfObject)displayObject10).Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.OnFileButtonPressed));
            ((CpfObject)displayObject10).Commands.Add(StringDecryptor.GetStringAt(15104), new Action<CpfObject, object>(this.OnFileButtonEnter));
            ((CpfObject)displayObject10).Commands.Add(StringDecryptor.GetStringAt(3288), new Action<CpfObject, object>(this.OnFileButtonLeave));
            ((ContentControl)displayObject10).Content = new Picture
            {
                MarginLeft = 1f,
                Stretch = Stretch.Fill,
                Name = StringDecryptor.GetStringAt(32080),
                PresenterFor = this,
                Width = 18f,
                Height = 18f,
                Source = StringDecryptor.GetStringAt(32110)
            };
            fileButtonParent.Add(displayObject10);

            UIElementCollection snapchatButtonParent = ((Panel)displayObject7).Children;
            Button displayObject11 = new Button
            {
                Name = StringDecryptor.GetStringAt(32230),
                PresenterFor = this,
                Classes = StringDecryptor.GetStringAt(31702),
                MarginLeft = 132f,
                Width = 24f,
                Height = 24f,
                ToolTip = StringDecryptor.GetStringAt(22868),
                BorderThickness = new Thickness(),
                BorderType = BorderType.BorderThickness
            };
            ((ContentControl)displayObject11).Content = new Picture
            {
                Name = StringDecryptor.GetStringAt(32260),
                PresenterFor = this,
                Width = 18f,
                Height = 18f,
                Source = StringDecryptor.GetStringAt(32292)
            };
            ((CpfObject)displayObject11).Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.OnSnapchatButtonPressed));
            ((CpfObject)displayObject11).Commands.Add(StringDecryptor.GetStringAt(15104), new Action<CpfObject, object>(this.OnSnapchatButtonEnter));
            ((CpfObject)displayObject11).Commands.Add(StringDecryptor.GetStringAt(3288), new Action<CpfObject, object>(this.OnSnapchatButtonLeave));
            snapchatButtonParent.Add(displayObject11);

            UIElementCollection detailButtonParent = ((Panel)displayObject7).Children;
            Button displayObject12 = new Button
            {
                Name = StringDecryptor.GetStringAt(32406),
                PresenterFor = this,
                Classes = StringDecryptor.GetStringAt(31702),
                MarginLeft = 168f,
                Width = 24f,
                Height = 24f,
                ToolTip = StringDecryptor.GetStringAt(8274),
                BorderThickness = new Thickness(),
                BorderType = BorderType.BorderThickness
            };
            ((ContentControl)displayObject12).Content = new Picture
            {
                Name = StringDecryptor.GetStringAt(32438),
                PresenterFor = this,
                Width = 18f,
                Height = 18f,
                Source = StringDecryptor.GetStringAt(32472)
            };
            ((CpfObject)displayObject12).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnDetailButtonClick));
            detailButtonParent.Add(displayObject12);

            UIElementCollection captureButtonParent = ((Panel)displayObject7).Children;
            Button displayObject13 = new Button
            {
                Name = StringDecryptor.GetStringAt(32594),
                PresenterFor = this,
                Classes = StringDecryptor.GetStringAt(31702),
                MarginLeft = 204f,
                Visibility = Visibility.Visible,
                Width = 24f,
                Height = 24f,
                ToolTip = StringDecryptor.GetStringAt(32622),
                BorderThickness = new Thickness(),
                BorderType = BorderType.BorderThickness
            };
            ((ContentControl)displayObject13).Content = new Picture
            {
                Width = 18f,
                Height = 18f,
                Source = StringDecryptor.GetStringAt(32630)
            };
            ((CpfObject)displayObject13).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnCaptureButtonClick));
            captureButtonParent.Add(displayObject13);

            UIElementCollection captureArrowParent = ((Panel)displayObject7).Children;
            Border displayObject14 = new Border
            {
                Name = StringDecryptor.GetStringAt(32750),
                PresenterFor = this,
                MarginLeft = 230f,
                Cursor = Cursors.Hand,
                BorderFill = CPF.Drawing.Color.Transparent,
                Background = CPF.Drawing.Color.Transparent,
                Width = 10f,
                Height = 10f,
                ToolTip = StringDecryptor.GetStringAt(32622)
            };
            Polygon displayObject15 = new Polygon
            {
                IsAntiAlias = true
            };
            displayObject15.StrokeFill = StringDecryptor.GetStringAt(32778);
            displayObject15.Width = 12f;
            displayObject15.RenderTransformOrigin = new PointField(StringDecryptor.GetStringAt(32804), StringDecryptor.GetStringAt(32814));
            CPF.Collection<CPF.Drawing.Point> points = displayObject15.Points;
            points.Add(new CPF.Drawing.Point(2f, 5f));
            points.Add(new CPF.Drawing.Point(6f, 5f));
            points.Add(new CPF.Drawing.Point(4f, 7f));
            displayObject14.Child = displayObject15;
            ((CpfObject)displayObject14).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnCaptureArrowClick));
            captureArrowParent.Add(displayObject14);
            toolbarParent.Add(displayObject7);

            // 输入框
            ((Panel)displayObject5).Children.Add(new MentionTextBox
            {
                Background = CPF.Drawing.Color.White,
                Name = StringDecryptor.GetStringAt(32824),
                PresenterFor = this,
                MaxLength = 999U,
                Height = 90f,
                Width = StringDecryptor.GetStringAt(3154),
                MarginBottom = 42f,
                WordWarp = true,
                FontSize = 14f,
                IsAllowPasteImage = false,
                chatGroupBox = this.groupBox,
            });

            UIElementCollection captureOptionParent = ((Panel)displayObject5).Children;
            Border displayObject16 = new Border
            {
                Name = StringDecryptor.GetStringAt(32844),
                PresenterFor = this,
                Visibility = Visibility.Collapsed,
                MarginTop = 38f,
                Cursor = Cursors.Hand,
                BorderFill = StringDecryptor.GetStringAt(32886),
                CornerRadius = StringDecryptor.GetStringAt(6000),
                Background = CPF.Drawing.Color.White,
                Width = 144f,
                Height = 26f,
            };
            Grid displayObject17 = new Grid
            {
                MarginLeft = 8f
            };
            UIElementCollection outerDotParent = ((Panel)displayObject17).Children;
            Ellipse displayObject18 = new Ellipse
            {
                MarginLeft = 0f,
                Width = 14f,
                Height = 14f
            };
            displayObject18.Fill = CPF.Drawing.Color.White;
            displayObject18.IsAntiAlias = true;
            displayObject18.StrokeFill = StringDecryptor.GetStringAt(32912);
            outerDotParent.Add(displayObject18);

            UIElementCollection innerDotParent = ((Panel)displayObject17).Children;
            Ellipse displayObject19 = new Ellipse
            {
                Name = StringDecryptor.GetStringAt(32938),
                PresenterFor = this,
                MarginLeft = 2f,
                Width = 10f,
                Height = 10f
            };
            displayObject19.Fill = StringDecryptor.GetStringAt(32976);
            displayObject19.IsAntiAlias = true;
            displayObject19.StrokeFill = CPF.Drawing.Color.White;
            innerDotParent.Add(displayObject19);

            ((Panel)displayObject17).Children.Add(new TextBlock
            {
                MarginLeft = 18f,
                Foreground = StringDecryptor.GetStringAt(32994),
                FontSize = 12f,
                Text = StringDecryptor.GetStringAt(33020)
            });

            displayObject16.Child = displayObject17;
            ((CpfObject)displayObject16).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnCaptureOptionClick));
            captureOptionParent.Add(displayObject16);

            UIElementCollection sendBarParent = ((Panel)displayObject5).Children;
            Panel displayObject20 = new Panel
            {
                Background = CPF.Drawing.Color.White,
                Height = 42f,
                Width = StringDecryptor.GetStringAt(3154),
                MarginBottom = 0f
            };
            UIElementCollection quoteParent = ((Panel)displayObject20).Children;
            Grid displayObject21 = new Grid
            {
                Name = StringDecryptor.GetStringAt(33042),
                PresenterFor = this,
                Width = 246f,
                Height = 28f,
                MarginLeft = 30f,
                Background = CPF.Drawing.Color.Transparent,
                Visibility = Visibility.Collapsed
            };
            ((Panel)displayObject21).Children.Add(new Border
            {
                BorderFill = CPF.Drawing.Color.Transparent,
                Width = 220f,
                Height = 28f,
                MarginLeft = 0f,
                Background = CPF.Drawing.Color.FromRgb(242, 242, 242),
                CornerRadius = StringDecryptor.GetStringAt(4876),
                IsAntiAlias = true,
                Child = new ChatContentBox(false)
                {
                    Name = StringDecryptor.GetStringAt(33060),
                    PresenterFor = this,
                    MarginLeft = -60f,
                    MarginTop = -2f,
                    FontSize = 14f,
                    Width = 340f,
                    Height = 20f,
                    IsAntiAlias = true,
                }
            });
            UIElementCollection quoteCloseParent = ((Panel)displayObject21).Children;
            TextBlock displayObject22 = new TextBlock
            {
                MarginRight = 30f,
                Height = 18f,
                Width = 18f,
                Foreground = StringDecryptor.GetStringAt(3166),
                FontSize = 12f,
                Text = StringDecryptor.GetStringAt(8640),
            };
            displayObject22.IsAntiAlias = true;
            ((CpfObject)displayObject22).Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.OnQuoteCloseClick));
            quoteCloseParent.Add(displayObject22);

            quoteParent.Add(displayObject21);

            UIElementCollection sendButtonParent = ((Panel)displayObject20).Children;
            Button displayObject23 = new Button
            {
                Classes = StringDecryptor.GetStringAt(4594),
                Width = 68f,
                Height = 26f,
                Content = StringDecryptor.GetStringAt(8068),
                ToolTip = StringDecryptor.GetStringAt(33088),
                MarginRight = 20f,
                Foreground = StringDecryptor.GetStringAt(33138),
                BorderFill = StringDecryptor.GetStringAt(33156),
                Background = StringDecryptor.GetStringAt(16154)
            };
            ((CpfObject)displayObject23).Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.OnSendButtonPressed));
            ((CpfObject)displayObject23).Commands.Add(StringDecryptor.GetStringAt(5248), new Action<CpfObject, object>(this.OnSendButtonClick));
            sendButtonParent.Add(displayObject23);
            sendBarParent.Add(displayObject20);
            ((CpfObject)displayObject5).Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 1);
            inputGridParent.Add(displayObject5);
            children.Add(displayObject);
            if (!base.DesignMode)
            {
                this.chatScroll = base.FindPresenterByName<ScrollViewer>(StringDecryptor.GetStringAt(10092));
                this.chatContent = base.FindPresenterByName<ChatContentBox>(StringDecryptor.GetStringAt(22912));
                this.previewContent = base.FindPresenterByName<ChatContentBox>(StringDecryptor.GetStringAt(33060));
                this.chatContent.GetRenderer().AddLayoutChangedHandler(new Action(this.OnContentChanged));
                this.chatContent.GetRenderer().AddFileOpenedHandler(new Action<string, object>(this.OnLinkClicked));
                this.chatContent.GetRenderer().AddImageRequestedHandler(new Action<Image>(this.ShowImagePreview));
                this.emojiGallery = base.FindPresenterByName<ImageGallery>(StringDecryptor.GetStringAt(31648));
                this.detailButton = base.FindPresenterByName<Button>(StringDecryptor.GetStringAt(32406));
                this.captureButton = base.FindPresenterByName<Button>(StringDecryptor.GetStringAt(32594));
                this.imageButton = base.FindPresenterByName<Button>(StringDecryptor.GetStringAt(31892));
                this.fileButton = base.FindPresenterByName<Button>(StringDecryptor.GetStringAt(32052));
                this.chatScroll.MouseDown += this.OnChatMouseDown;
                this.chatScroll.MouseWheel += this.OnChatMouseWheel;
                this.chatScroll.PropertyChanged += this.OnScrollPropertyChanged;
                this.quoteGrid = base.FindPresenterByName<Grid>(StringDecryptor.GetStringAt(33042));
                this.newMessageGrid = base.FindPresenterByName<Grid>(StringDecryptor.GetStringAt(31582));
                this.unreadText = base.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(31598));
                this.replyText = base.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(33174));
                this.imageIcon = base.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(31914));
                this.fileIcon = base.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(32080));
                this.emojiGallery.AddImageSelectedHandler(new Action<int, Image>(this.OnEmojiSelected));
                this.emojiIcon = base.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(31728));
                this.detailIcon = base.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(32438));
                this.snapchatIcon = base.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(32260));
                this.inputBox = base.FindPresenterByName<MentionTextBox>(StringDecryptor.GetStringAt(32824));
                this.captureOptionBorder = base.FindPresenterByName<Border>(StringDecryptor.GetStringAt(32844));
                this.captureArrow = base.FindPresenterByName<Border>(StringDecryptor.GetStringAt(32750));
                this.hideWindowDot = base.FindPresenterByName<Ellipse>(StringDecryptor.GetStringAt(32938));
                this.captureOptionBorder.LostFocus += this.OnCaptureOptionLostFocus;
                this.inputBox.KeyDown += this.OnInputKeyDown;
                if (this.groupBox != null || LoginWindow.mainWin.PendingMessage == AppServices.GetRapidPassiveEngine().CurrentUserID)
                {
                    Button snapchatButton = base.FindPresenterByName<Button>(StringDecryptor.GetStringAt(32230));
                    snapchatButton.Visibility = Visibility.Collapsed;
                    this.detailButton.MarginLeft = 132f;
                    this.captureButton.MarginLeft = 168f;
                    this.captureArrow.MarginLeft = 194f;
                }
            }
            this.chatContent.contentLayout = this;
        }

        /// <summary>
        /// Dispatches on the sender's Name to the tool button it was bound to, and each branch
        /// swaps that button's icon to its pressed image. The snapchat branch toggles the mode
        /// instead. Turning it on disables the image, file and detail buttons, gives them one
        /// shared tooltip and posts a focus back to the input. Turning it off re-enables them with
        /// their own tooltips.
        /// </summary>
        private void OnToolButtonPressed(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            string name = button.Name;
            if (!(name == StringDecryptor.GetStringAt(31672)))
            {
                if (!(name == StringDecryptor.GetStringAt(31892)))
                {
                    if (!(name == StringDecryptor.GetStringAt(32052)))
                    {
                        if (!(name == StringDecryptor.GetStringAt(32230)))
                        {
                            if (name == StringDecryptor.GetStringAt(32406))
                            {
                                this.detailIcon.Source = StringDecryptor.GetStringAt(15158);
                            }
                        }
                        else
                        {
                            if (this.isSnapchat)
                            {
                                this.snapchatIcon.Source = StringDecryptor.GetStringAt(32292);
                                this.imageButton.IsEnabled = true;
                                this.imageButton.ToolTip = StringDecryptor.GetStringAt(33564);
                                this.fileButton.IsEnabled = true;
                                this.fileButton.ToolTip = StringDecryptor.GetStringAt(11578);
                                this.detailButton.IsEnabled = true;
                                this.detailButton.ToolTip = StringDecryptor.GetStringAt(8274);
                            }
                            else
                            {
                                this.snapchatIcon.Source = StringDecryptor.GetStringAt(33576);
                                string disabledTip = StringDecryptor.GetStringAt(33692);
                                this.imageButton.IsEnabled = false;
                                this.imageButton.ToolTip = disabledTip;
                                this.fileButton.IsEnabled = false;
                                this.fileButton.ToolTip = disabledTip;
                                this.detailButton.IsEnabled = false;
                                this.detailButton.ToolTip = disabledTip;
                                NoArgDispatcher dispatcher = new NoArgDispatcher(new Action(this.FocusInputAfterSnapchat));
                                dispatcher.Post();
                            }
                            // Flipped after the branches, so the test above sees the mode as it
                            // was before this press.
                            this.isSnapchat = !this.isSnapchat;
                        }
                    }
                    else
                    {
                        this.fileIcon.Source = StringDecryptor.GetStringAt(33442);
                    }
                }
                else
                {
                    this.imageIcon.Source = StringDecryptor.GetStringAt(33326);
                }
            }
            else
            {
                this.emojiIcon.Source = StringDecryptor.GetStringAt(33192);
            }
        }

        /// <summary>
        /// Hover counterpart of OnToolButtonPressed for the emoji, detail, image and file buttons.
        /// The snapchat button has no branch, so hovering leaves its icon alone.
        /// </summary>
        private void OnToolButtonEnter(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            string name = button.Name;
            if (!(name == StringDecryptor.GetStringAt(31672)))
            {
                if (!(name == StringDecryptor.GetStringAt(32406)))
                {
                    if (!(name == StringDecryptor.GetStringAt(31892)))
                    {
                        if (name == StringDecryptor.GetStringAt(32052))
                        {
                            this.fileIcon.Source = StringDecryptor.GetStringAt(33964);
                        }
                    }
                    else
                    {
                        this.imageIcon.Source = StringDecryptor.GetStringAt(33848);
                    }
                }
                else
                {
                    this.detailIcon.Source = StringDecryptor.GetStringAt(17954);
                }
            }
            else
            {
                this.emojiIcon.Source = StringDecryptor.GetStringAt(33714);
            }
        }

        /// <summary>
        /// Restores the emoji, image and file icons to the same sources InitializeComponent
        /// assigns. The detail button gets its own leave image, and the snapchat button again has
        /// no branch.
        /// </summary>
        private void OnToolButtonLeave(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            string name = button.Name;
            if (!(name == StringDecryptor.GetStringAt(31672)))
            {
                if (!(name == StringDecryptor.GetStringAt(32406)))
                {
                    if (!(name == StringDecryptor.GetStringAt(31892)))
                    {
                        if (name == StringDecryptor.GetStringAt(32052))
                        {
                            this.fileIcon.Source = StringDecryptor.GetStringAt(32110);
                        }
                    }
                    else
                    {
                        this.imageIcon.Source = StringDecryptor.GetStringAt(31938);
                    }
                }
                else
                {
                    this.detailIcon.Source = StringDecryptor.GetStringAt(18724);
                }
            }
            else
            {
                this.emojiIcon.Source = StringDecryptor.GetStringAt(31760);
            }
        }

        /// <summary>
        /// Changes the icon only when the button's first child is a Picture; any other first child
        /// leaves the button unchanged.
        /// </summary>
        internal void TopButtonEnter(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            IReadOnlyList<UIElement> children = button.GetChildren();
            Picture picture = children[0] as Picture;
            if (picture != null)
            {
                picture.Source = StringDecryptor.GetStringAt(5584);
            }
        }

        internal void TopButtonLeave(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            IReadOnlyList<UIElement> children = button.GetChildren();
            Picture picture = children[0] as Picture;
            if (picture != null)
            {
                picture.Source = StringDecryptor.GetStringAt(5704);
            }
        }

        /// <summary>
        /// Replaces one rendered item with a plain TextItem notice. With no item given, the first
        /// item whose Title equals itemText is used, and nothing happens when none matches. The
        /// recent-conversation preview is then set to the notice text.
        /// </summary>
        internal void ReplaceMessage(ChatControlBase item, string itemText = "")
        {
            ItemTextMatcher matcher = new ItemTextMatcher();
            matcher.Target = itemText;
            List<ChatControlBase> list = this.chatContent.GetRenderer().GetItems();
            if (item == null)
            {
                item = list.Find(new Predicate<ChatControlBase>(matcher.MatchesText));
            }
            if (item != null)
            {
                int index = list.IndexOf(item);
                string text = StringDecryptor.GetStringAt(34086);
                TextItem value = new TextItem(text, this.chatContent, false);
                list[index] = value;
                // Bounds check first: a replaced last item has no following ChatInputRowPanel to
                // remove.
                if (list.Count > index + 1)
                {
                    ChatInputRowPanel rowPanel = list[index + 1] as ChatInputRowPanel;
                    if (rowPanel != null)
                    {
                        list.RemoveAt(index + 1);
                    }
                }
                this.chatContent.GetRenderer().RelayoutItems();
                this.UpdateLastWords(text, this.currentUnit.IsUser, null);
            }
        }

        /// <summary>
        /// Removes an item, the ChatInputRowPanel right after it, and an emphasized TextItem right
        /// before it. If the removed item was the newest, the recent-conversation preview is
        /// rebuilt: from the newest remaining real message when one matches a loaded record, or
        /// from a separate text when the list is now empty.
        /// </summary>
        internal void DeleteMsg(ChatControlBase item)
        {
            GuidMatcher matcher = new GuidMatcher();
            int num = this.GetMessageList().IndexOf(item);
            // Captured before any removal, because the preview branch below needs to know whether
            // the newest item went away.
            bool flag = num == this.GetMessageList().Count - 1;
            if (this.GetMessageList().Count > num + 1)
            {
                ChatInputRowPanel rowPanel = this.GetMessageList()[num + 1] as ChatInputRowPanel;
                if (rowPanel != null)
                {
                    this.GetMessageList().Remove(rowPanel);
                }
            }
            this.GetMessageList().Remove(item);
            // Removals so far were at or after num, so num - 1 still indexes the item that came
            // before. Removing index 5 inspects index 4; num 0 has no predecessor and is skipped.
            if (this.GetMessageList().Count > num - 1 && num > 0)
            {
                TextItem textItem = this.GetMessageList()[num - 1] as TextItem;
                if (textItem != null && textItem.isEmphasized)
                {
                    this.GetMessageList().Remove(textItem);
                }
            }
            this.chatContent.GetRenderer().RelayoutItems();
            matcher.TargetGuid = string.Empty;
            if (flag && this.GetMessageList().Count > 0)
            {
                LastWordsRecord lastWordsRecord = null;
                // Scans from the end for the newest item that is neither a TextItem nor a
                // ChatInputRowPanel; its Title is used as the record GUID.
                for (int i = this.GetMessageList().Count - 1; i >= 0; i--)
                {
                    TextItem textItem = this.GetMessageList()[i] as TextItem;
                    ChatInputRowPanel rowPanel2 = this.GetMessageList()[i] as ChatInputRowPanel;
                    if (textItem == null && rowPanel2 == null)
                    {
                        matcher.TargetGuid = this.GetMessageList()[i].Title();
                        break;
                    }
                }
                // When no real message remains, lastWordsRecord stays null and UpdateLastWords
                // builds one from the text.
                if (!string.IsNullOrEmpty(matcher.TargetGuid))
                {
                    if (this.messageRecords.Count < 1 || string.IsNullOrEmpty(matcher.TargetGuid))
                    {
                        return;
                    }
                    // A GUID not found among the loaded records ends the method without touching
                    // the preview.
                    ChatMessageRecord chatMessageRecord = this.messageRecords.Find(new Predicate<ChatMessageRecord>(matcher.MatchesGuid));
                    if (chatMessageRecord == null)
                    {
                        return;
                    }
                    lastWordsRecord = new LastWordsRecord(chatMessageRecord);
                }
                this.UpdateLastWords(StringDecryptor.GetStringAt(34106), this.currentUnit.IsUser, lastWordsRecord);
            }
            else
            {
                if (flag && this.GetMessageList().Count == 0)
                {
                    this.UpdateLastWords(StringDecryptor.GetStringAt(25370), this.currentUnit.IsUser, null);
                }
            }
        }

        /// <summary>
        /// Turns the item titled itemText into a notice. For a recall, the text depends on whether
        /// the peer recalled it, and the directory user for the unit id gets a LastWordsRecord with
        /// caller and called swapped when byPeer is true. Any other case uses a third notice text.
        /// The following row panel is removed and the preview refreshed as in ReplaceMessage.
        /// </summary>
        internal void ApplyLastWords(string itemText, bool isRecalled = false, bool byPeer = false)
        {
            ItemLookup lookup = new ItemLookup();
            lookup.Text = itemText;
            List<ChatControlBase> list = this.chatContent.GetRenderer().GetItems();
            ChatControlBase item = list.Find(new Predicate<ChatControlBase>(lookup.MatchesItemText));
            if (item != null)
            {
                string text = string.Empty;
                if (isRecalled)
                {
                    if (byPeer)
                    {
                        text = StringDecryptor.GetStringAt(34106);
                    }
                    else
                    {
                        text = StringDecryptor.GetStringAt(34122);
                    }
                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(this.currentUnit.ID);
                    if (user != null)
                    {
                        string caller = AppServices.GetRapidPassiveEngine().CurrentUserID;
                        string called = this.currentUnit.ID;
                        if (byPeer)
                        {
                            caller = called;
                            called = AppServices.GetRapidPassiveEngine().CurrentUserID;
                        }
                        LastWordsRecord lastWordsRecord = new LastWordsRecord(caller, called, false, text);
                        user.LastWordsRecord = lastWordsRecord;
                    }
                    // This runs whether or not the directory returned a user for the unit id.
                    LoginWindow.mainWin.GetMessageHistory().UpdateRecentItem(user, text, true);
                }
                else
                {
                    text = StringDecryptor.GetStringAt(34140);
                }
                TextItem value = new TextItem(text, this.chatContent, false);
                int index = list.IndexOf(item);
                list[index] = value;
                if (list.Count > index + 1)
                {
                    ChatInputRowPanel rowPanel = list[index + 1] as ChatInputRowPanel;
                    if (rowPanel != null)
                    {
                        list.RemoveAt(index + 1);
                    }
                }
                this.chatContent.GetRenderer().RelayoutItems();
                this.UpdateLastWords(text, this.currentUnit.IsUser, null);
            }
        }

        private void ClearQuote()
        {
            this.quoteInfo = null;
            this.quoteGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the gallery, inserts the emoji by its index and scrolls the input to the end, then
        /// posts the focus request through NoArgDispatcher instead of focusing at once.
        /// </summary>
        private void OnEmojiSelected(int emojiIndex, Image image)
        {
            this.emojiGallery.Visibility = Visibility.Hidden;
            this.inputBox.InsertEmoji(emojiIndex);
            this.inputBox.ScrollToEnd();
            NoArgDispatcher dispatcher = new NoArgDispatcher(new Action(this.FocusInputAfterEmoji));
            dispatcher.Post();
        }

        /// <summary>
        /// Showing also focuses the gallery. It hides again through its own command, through an
        /// emoji pick, or through another toggle.
        /// </summary>
        private void ToggleEmojiGallery()
        {
            if (this.emojiGallery.Visibility == Visibility.Visible)
            {
                this.emojiGallery.Visibility = Visibility.Hidden;
            }
            else
            {
                this.emojiGallery.Visibility = Visibility.Visible;
                this.emojiGallery.Focus();
            }
        }

        private void HideEmojiGallery()
        {
            this.emojiGallery.Visibility = Visibility.Hidden;
        }

        private void OnLinkClicked(string link, object tag)
        {
        }

        /// <summary>
        /// Opens a modal preview owned by the panel's root, which is cast to Window.
        /// </summary>
        private void ShowImagePreview(Image image)
        {
            ImagePreview.ImagePreviewWindow previewWindow = new ImagePreview.ImagePreviewWindow(image);
            previewWindow.ShowDialog((Window)this.Root);
        }

        /// <summary>
        /// Tags the message with the voice session's GUID when voiceInput is set, otherwise with
        /// the group box's id. The current isSnapchat mode and the optional quote go to the
        /// renderer, then a scroll is scheduled.
        /// </summary>
        internal void AddChatMessage(bool isMine, CydebexUser user, DateTime time, string guid, ChatBoxContent2 content, ChatInputRecord quote = null)
        {
            string builderGUID = string.Empty;
            builderGUID = (this.voiceInput != null) ? this.voiceInput.GetSessionGuid() : this.groupBox.GetGroupId();
            this.chatContent.GetRenderer().AddChatMessage(isMine, guid, content, time, AvatarCache.GetHeadImage(user), user.DisplayName, builderGUID, quote, this.isSnapchat, true);
            this.ScheduleScrollToEnd();
        }

        /// <summary>
        /// Renders a contact-card message. A ChatUser is filled from the directory entry for
        /// userId, with isMine stored as its online flag, the renderer's view mode as its presence
        /// and the message time as its last-seen time.
        /// </summary>
        internal void AddUserMessage(bool isMine, string userId, string content, DateTime time, string guid)
        {
            CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(userId);
            MemberItem memberItem = new MemberItem(cydebexUser);
            ChatUser chatUser = new ChatUser();
            chatUser.SetIsOnline(isMine);
            chatUser.SetPresence(this.chatContent.GetRenderer().GetViewMode());
            chatUser.DisplayName = cydebexUser.DisplayName;
            chatUser.HeadImg = memberItem.HeadImage;
            chatUser.SetLastSeen(time);
            ChatUser value = chatUser;
            this.chatContent.GetRenderer().AddPersonCardMessage(value, time, userId, content, guid);
        }

        /// <summary>
        /// A null image adds nothing. Unlike AddChatMessage, no scroll is scheduled here; callers
        /// such as SendMessage and DisplayMessage do that.
        /// </summary>
        internal void AddImageMessage(bool isMine, CydebexUser user, DateTime time, string guid, Image image)
        {
            if (image != null)
            {
                string builderGUID = string.Empty;
                builderGUID = ((this.voiceInput != null) ? this.voiceInput.GetSessionGuid() : this.groupBox.GetGroupId());
                this.chatContent.GetRenderer().AddImageMessage(isMine, guid, image, time, AvatarCache.GetHeadImage(user), user.DisplayName, builderGUID, user.ID);
            }
        }

        internal void AddSystemTip(string text)
        {
            this.chatContent.GetRenderer().AddSystemMessage(text, false);
            this.ScheduleScrollToEnd();
        }

        /// <summary>
        /// Sends as kind 0 (text). The quote is cleared only after SendMessage has read quoteInfo,
        /// so the reply still carries it.
        /// </summary>
        private void SendContent(ChatBoxContent2 content, bool clearInput = true)
        {
            this.SendMessage(0L, content, null, null);
            if (clearInput)
            {
                this.inputBox.ClearContent();
                this.quoteInfo = null;
                this.quoteGrid.Visibility = Visibility.Collapsed;
                NoArgDispatcher dispatcher = new NoArgDispatcher(new Action(this.FocusInputAfterSend));
                dispatcher.Post();
            }
        }

        /// <summary>
        /// Goes through kind 1, so SendMessage loads filePath with Image.FromFile and uploads it as
        /// an image; a file that is not a readable image throws into SendMessage's catch.
        /// </summary>
        internal void SendFile(string filePath)
        {
            this.SendMessage(1L, null, filePath, null);
        }

        internal void SendImage(Bitmap bitmap)
        {
            this.SendMessage(1L, null, null, bitmap);
        }

        /// <summary>
        /// Null content means GetInputContent rejected the input, and a message box says so.
        /// Content with no text and no non-text items only sets lastInputEmpty for the send
        /// button's prompt. Exceptions are shown and logged, and the finally always posts a focus
        /// back to the input.
        /// </summary>
        private void SendInput()
        {
            try
            {
                ChatBoxContent2 chatBoxContent = this.GetInputContent();
                if (chatBoxContent == null)
                {
                    UiResources.ShowMessage(StringDecryptor.GetStringAt(34162), StringDecryptor.GetStringAt(1522));
                }
                else
                {
                    bool flag = string.IsNullOrEmpty(chatBoxContent.Text);
                    bool flag2 = chatBoxContent.NonTextItemDictionary.Count > 0;
                    if (flag && !flag2)
                    {
                        this.lastInputEmpty = true;
                    }
                    else
                    {
                        this.lastInputEmpty = false;
                        this.SendContent(chatBoxContent, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, null, null);
                AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(34186));
            }
            finally
            {
                NoArgDispatcher dispatcher = new NoArgDispatcher(new Action(this.FocusInputAfterSubmit));
                dispatcher.Post();
            }
        }

        /// <summary>
        /// Opens a file dialog filtered to the image extensions; the chosen paths go to
        /// SendFilesAsync, which uses only the first.
        /// </summary>
        private void ChooseImageFiles()
        {
            ResourceDialogs.OpenFilteredFilesAsync((Window)this.Root, StringDecryptor.GetStringAt(7326), GlobalConsts.ImageExtensions, false, new Action<string[]>(this.SendFilesAsync));
        }

        /// <summary>
        /// Only the first pasted path is examined. The text after the last separator is compared
        /// exactly, case included, with six accepted extensions. For a 9-character path whose
        /// separator is at index 5, Substring(6, 3) takes the last three characters. Paths without
        /// an accepted extension are ignored.
        /// </summary>
        private void SendPastedFiles(string[] paths)
        {
            int dotIndex = paths[0].LastIndexOf(StringDecryptor.GetStringAt(30680));
            string extension = paths[0].Substring(dotIndex + 1, paths[0].Length - dotIndex - 1);
            if (extension == StringDecryptor.GetStringAt(29690)
                || extension == StringDecryptor.GetStringAt(34252)
                || extension == StringDecryptor.GetStringAt(29668)
                || extension == StringDecryptor.GetStringAt(34262)
                || extension == StringDecryptor.GetStringAt(29678)
                || extension == StringDecryptor.GetStringAt(34272))
            {
                this.SendFilesAsync(paths);
            }
        }

        /// <summary>
        /// async void, so any exception is caught and logged here rather than reaching the caller.
        /// Only paths[0] is previewed, and it is sent only when the dialog result converts to true.
        /// </summary>
        internal async void SendFilesAsync(string[] paths)
        {
            try
            {
                if (paths.Length == 0)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(paths[0]))
                {
                    ImagePreview2.ImagePreviewWindow previewWindow = new ImagePreview2.ImagePreviewWindow(paths[0], StringDecryptor.GetStringAt(8068));
                    Task<object> dialog = ControlExtensions.ShowDialogCentered(previewWindow, (Window)this.Root);
                    // ConfigureAwait(true) resumes on the UI context, where SendFile adds the
                    // preview item.
                    await dialog.ConfigureAwait(true);
                    if (Convert.ToBoolean(dialog.Result))
                    {
                        this.SendFile(paths[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.LogCaller(ex);
            }
        }

        /// <summary>
        /// Same confirm-then-send flow for a clipboard bitmap; a null bitmap does nothing.
        /// </summary>
        internal async void SendPastedImageAsync(Bitmap bitmap = null)
        {
            try
            {
                if (bitmap != null)
                {
                    ImagePreview2.ImagePreviewWindow previewWindow = new ImagePreview2.ImagePreviewWindow(bitmap, StringDecryptor.GetStringAt(8068));
                    Task<object> dialog = ControlExtensions.ShowDialogCentered(previewWindow, (Window)this.Root);
                    await dialog.ConfigureAwait(true);
                    if (Convert.ToBoolean(dialog.Result))
                    {
                        this.SendImage(bitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                AvatarCache.LogCaller(ex);
            }
        }

        /// <summary>
        /// kind 0 sends text content, and kind 1 sends an image from bitmap or filePath. Connection
        /// and isSendingBlocked are checked first. Each send re-enables the buttons that snapchat
        /// mode disabled, while isSnapchat itself keeps its value.
        /// </summary>
        internal void SendMessage(long kind, ChatBoxContent2 content, string filePath, Bitmap bitmap = null)
        {
            // ImageSendRequest and SendRequest hold the state an upload job needs after this
            // method has returned.
            ImageSendRequest imageRequest = new ImageSendRequest();
            imageRequest.Panel = this;
            imageRequest.Bitmap = bitmap;
            imageRequest.FilePath = filePath;
            try
            {
                SendRequest sendRequest = new SendRequest();
                sendRequest.Request = imageRequest;
                if (!AppServices.GetChatContext().RapidEngine().Connected)
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(34284));
                    return;
                }
                if (this.isSendingBlocked)
                {
                    Notifier.ShowMessage(StringDecryptor.GetStringAt(34298));
                    return;
                }
                sendRequest.Record = null;
                if (this.isSnapchat)
                {
                    this.snapchatIcon.Source = StringDecryptor.GetStringAt(32292);
                    this.imageButton.IsEnabled = true;
                    this.imageButton.ToolTip = StringDecryptor.GetStringAt(33564);
                    this.fileButton.IsEnabled = true;
                    this.fileButton.ToolTip = StringDecryptor.GetStringAt(11578);
                    this.detailButton.IsEnabled = true;
                    this.detailButton.ToolTip = StringDecryptor.GetStringAt(8274);
                }
                if (kind == 0L)
                {
                    if (content.IsEmpty())
                    {
                        return;
                    }
                    // User chats pass the snapchat flag and the quote. Group chats pass the
                    // mentioned ids and the quote. Any other unit type sends the content with
                    // neither.
                    if (this.currentUnit.UnitType == UnitType.User)
                    {
                        sendRequest.Record = AppServices.GetChatContext().Session().SendChatMessage(this.currentUnit.ID, content, this.isSnapchat, this.quoteInfo);
                    }
                    else if (this.currentUnit.UnitType == UnitType.Group)
                    {
                        // GetMentionedIds also resets the input's stored mention names.
                        string receivers = this.GetMentionedIds();
                        sendRequest.Record = AppServices.GetChatContext().Session().SendGroupChatMessage(this.currentUnit.ID, content, receivers, this.quoteInfo);
                    }
                    else
                    {
                        sendRequest.Record = AppServices.GetChatContext().Session().SendOrgChatMessage(this.currentUnit.ID, content, null);
                    }
                    // Before the first page has loaded, the message is sent but not added to the
                    // view or the main window.
                    if (!this.isLoaded)
                    {
                        return;
                    }
                    // Shown with the local clock and the GUID of the record the session returned.
                    this.AddChatMessage(true, AppServices.GetChatContext().GetTalkDirectory().GetSelf(), DateTime.Now, sendRequest.Record.GUID, content, this.quoteInfo);
                    LoginWindow.mainWin.AddChatMessage(this.currentUnit.ID, sendRequest.Record);
                }
                else if (kind == 1L)
                {
                    ImageUploadJob uploadJob = new ImageUploadJob();
                    uploadJob.Send = sendRequest;
                    if (string.IsNullOrEmpty(uploadJob.Send.Request.FilePath) && uploadJob.Send.Request.Bitmap == null)
                    {
                        return;
                    }
                    // A new GUID ties the local preview item to the upload, because the same GUID
                    // is passed to the session's image send calls.
                    uploadJob.Guid = Guid.NewGuid().ToString();
                    Image image = uploadJob.Send.Request.Bitmap;
                    if (uploadJob.Send.Request.Bitmap == null)
                    {
                        image = Image.FromFile(uploadJob.Send.Request.FilePath);
                    }
                    this.AddImageMessage(true, AppServices.GetChatContext().GetTalkDirectory().GetSelf(), DateTime.Now, uploadJob.Guid, image);
                    // The upload runs on the thread pool after the image is already shown. Its
                    // record goes to the main window, not back into this panel.
                    Task.Run(new Action(uploadJob.UploadImage));
                }
                this.ScheduleScrollToEnd();
            }
            catch (Exception ex)
            {
                // Failures are logged and also shown in the chat as a system tip ending with the
                // exception message.
                AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(34338), ErrorLevel.High);
                this.AddSystemTip(StringDecryptor.GetStringAt(34388) + ex.Message);
            }
        }

        /// <summary>
        /// Renders one record by ChatMessageType: 0 text, 1 image, 2 file, 4 contact card. Other
        /// types add nothing. Nothing happens until isLoaded. After rendering, a scroll is
        /// scheduled unless a batch is loading, and exceptions are logged.
        /// </summary>
        internal void DisplayMessage(ChatMessageRecord record, bool offlineFile = false)
        {
            ImageDownloadJob downloadJob = new ImageDownloadJob();
            downloadJob.Record = record;
            downloadJob.Panel = this;
            if (this.isLoaded)
            {
                if (downloadJob.Record == null) return;
                try
                {
                    switch (downloadJob.Record.ChatMessageType)
                    {
                        case 0:
                        {
                            ChatBoxContent2 chatBoxContent = new ChatBoxContent2(downloadJob.Record.ContentString, downloadJob.Record.GetEmotionDic());
                            ChatInputRecord quote = null;
                            if (!string.IsNullOrEmpty(downloadJob.Record.QuoteMessage))
                            {
                                string quoteMessage = downloadJob.Record.QuoteMessage;
                                // QuoteMessage holds name, user id and creation time, split at the
                                // last occurrences of two separators. With separators at 4 and 9
                                // in a 20-character string, the name is chars 0–3, the id is 5–8
                                // (length 9-4-1=4) and the time is 10–19 (length 20-9-1=10).
                                int num = quoteMessage.LastIndexOf(StringDecryptor.GetStringAt(1474));
                                int num2 = quoteMessage.LastIndexOf(StringDecryptor.GetStringAt(6208));
                                string name = quoteMessage.Substring(0, num);
                                string userId = quoteMessage.Substring(num + 1, num2 - num - 1);
                                string createTime = quoteMessage.Substring(num2 + 1, quoteMessage.Length - num2 - 1);
                                quote = new ChatInputRecord(name, userId, createTime);
                            }
                            bool mentionsMe = false;
                            // The id list counts as mentioning the current user if it contains the
                            // same special token that GetMentionedIds sends in place of a list, or
                            // if one of its split ids equals the current user id.
                            if (!string.IsNullOrEmpty(downloadJob.Record.AtMemberIDs))
                            {
                                if (downloadJob.Record.AtMemberIDs.Contains(StringDecryptor.GetStringAt(30660)))
                                {
                                    mentionsMe = true;
                                }
                                else
                                {
                                    string[] array = downloadJob.Record.AtMemberIDs.Split(StringDecryptor.GetStringAt(1068), StringSplitOptions.None);
                                    for (int i = 0; i < array.Length; i++)
                                    {
                                        if (array[i] == AppServices.GetRapidPassiveEngine().CurrentUserID)
                                        {
                                            mentionsMe = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // The panel mode follows the record so the renderer gets the record's
                            // flag; it keeps that value after this message.
                            this.isSnapchat = downloadJob.Record.IsSnapchat2;
                            this.AddIncomingMessage(downloadJob.Record.SpeakerID, downloadJob.Record.GUID, chatBoxContent, new DateTime?(downloadJob.Record.OccureTime), mentionsMe, quote);
                            break;
                        }
                        case 1:
                        {
                            CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(downloadJob.Record.SpeakerID);
                            // For a web source, the thumbnail is shown now and the full image is
                            // fetched in the background. A local source path is loaded directly.
                            string file = UiResources.IsWebUrl(downloadJob.Record.SourceFileUrl) ? downloadJob.Record.ThumbnailUrl : downloadJob.Record.SourceFileUrl;
                            this.AddImageMessage(downloadJob.Record.SpeakerID == AppServices.GetChatContext().AccountId(), cydebexUser, downloadJob.Record.OccureTime, downloadJob.Record.GUID, UiResources.LoadImageOrDefault(file));
                            if (UiResources.IsWebUrl(downloadJob.Record.SourceFileUrl))
                            {
                                Task.Factory.StartNew(new Action(downloadJob.DownloadImage));
                            }
                            break;
                        }
                        case 2:
                        {
                            string fileName = downloadJob.Record.ContentString;
                            bool isOffline = offlineFile;
                            // In a chat with one's own account, a file whose source path no longer
                            // exists is shown as offline.
                            if (this.currentUnit.ID == AppServices.GetChatContext().AccountId() && !File.Exists(downloadJob.Record.SourceFileUrl))
                            {
                                isOffline = true;
                            }
                            this.chatContent.GetRenderer().AddReceivedFileMessage(downloadJob.Record.GUID, downloadJob.Record.SpeakerID == AppServices.GetChatContext().AccountId(), downloadJob.Record.SpeakerID, downloadJob.Record.SourceFileUrl, fileName, (ulong)downloadJob.Record.SourceFileSize, downloadJob.Record.OccureTime, isOffline, this.isReady);
                            break;
                        }
                        case 4:
                        {
                            bool isMine = AppServices.GetRapidPassiveEngine().CurrentUserID == downloadJob.Record.SpeakerID;
                            this.AddUserMessage(isMine, downloadJob.Record.SpeakerID, downloadJob.Record.ContentString, downloadJob.Record.OccureTime, downloadJob.Record.GUID);
                            break;
                        }
                    }
                    if (this.isBatchLoading)
                    {
                        return;
                    }
                    this.ScheduleScrollToEnd();
                }
                catch (Exception ex)
                {
                    AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(34406), ErrorLevel.High);
                }
            }
        }

        /// <summary>
        /// Entry for live records: they are dropped until the first page has been shown.
        /// </summary>
        internal void TryDisplayMessage(ChatMessageRecord record, bool offlineFile = false)
        {
            if (this.isReady)
            {
                this.DisplayMessage(record, offlineFile);
            }
        }

        /// <summary>
        /// A missing time becomes now. In a user chat the speaker is either the current user or the
        /// unit itself, so currentUnit must be a CydebexUser there. In groups, only others'
        /// mentions after the first page raise the unread count shown in the tip.
        /// </summary>
        internal void AddIncomingMessage(string speakerId, string guid, ChatBoxContent2 content, DateTime? time, bool mentionsMe, ChatInputRecord quote)
        {
            if (time == null)
            {
                time = new DateTime?(DateTime.Now);
            }
            bool flag = speakerId == AppServices.GetChatContext().AccountId();
            if (this.currentUnit.IsUser)
            {
                CydebexUser speaker = flag ? AppServices.GetChatContext().GetTalkDirectory().GetSelf() : (CydebexUser)this.currentUnit;
                this.AddChatMessage(flag, speaker, time.Value, guid, content, quote);
            }
            else
            {
                CydebexUser speaker = AppServices.GetChatContext().GetTalkDirectory().GetUser(speakerId);
                this.AddChatMessage(flag, speaker, time.Value, guid, content, quote);
                // The non-short-circuit & still means "not my own message and it mentions me";
                // three such messages make the tip show a count of 3.
                if (!flag & mentionsMe && this.isReady)
                {
                    this.unreadCount++;
                    this.unreadText.Text = string.Format(StringDecryptor.GetStringAt(34484), this.unreadCount);
                    this.newMessageGrid.Visibility = Visibility.Visible;
                }
                this.ScheduleScrollToEnd();
            }
        }

        /// <summary>
        /// Shows a record as the user's own message, stamped with DateTime.Now rather than the
        /// record's OccureTime; the record's snapchat flag becomes the panel mode.
        /// </summary>
        internal void AddOwnMessage(ChatMessageRecord record)
        {
            this.isSnapchat = record.IsSnapchat2;
            ChatBoxContent2 content = new ChatBoxContent2(record.ContentString, record.GetEmotionDic());
            this.AddChatMessage(true, AppServices.GetChatContext().GetTalkDirectory().GetSelf(), DateTime.Now, record.GUID, content, null);
            this.ScheduleScrollToEnd();
        }

        /// <summary>
        /// Left button only. With the option on, the main window is hidden while capturing and
        /// shown again after the dialog closes. The result is logged, and the cut bitmap is sent
        /// only when the result equals one specific string.
        /// </summary>
        private async void CaptureScreen(object sender, MouseButtonEventArgs e)
        {
            if (e.MouseButton != MouseButton.Left)
            {
                return;
            }
            if (this.hideWindowOnCapture)
            {
                LoginWindow.mainWin.Hide();
            }
            ScreenCapturerWindow capturer = new ScreenCapturerWindow();
            Task<object> dialog = capturer.ShowDialog((Window)null);
            await dialog.ConfigureAwait(true);
            if (this.hideWindowOnCapture)
            {
                LoginWindow.mainWin.Show();
            }
            if (dialog.Result != null)
            {
                string result = dialog.Result.ToString();
                AvatarCache.GetLogger().LogWithTime(result);
                if (result == StringDecryptor.GetStringAt(26650))
                {
                    this.SendImage(capturer.cutBit);
                }
            }
        }

        internal void OnEmptyStatus(string status, string detail)
        {
        }

        /// <summary>
        /// Relayouts the messages when one named property of the panel changes.
        /// </summary>
        private void OnPanelPropertyChanged(object sender, CPFPropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringDecryptor.GetStringAt(34504))
            {
                this.chatContent.GetRenderer().RelayoutItems();
            }
        }

        /// <summary>
        /// Exports the input's text, held in lastError, together with emoji counts. With no emojis,
        /// trimmed text made of one repeated character that also contains a certain string is
        /// rejected as null. Otherwise each key and count pair is added as an emotion.
        /// </summary>
        private ChatBoxContent2 GetInputContent()
        {
            ImageCacheState state = this.inputBox.ExportContent();
            if (state.countsByKey.Count < 1)
            {
                if (this.IsSameCharRepeated(state.lastError.Trim()) && state.lastError.Contains(StringDecryptor.GetStringAt(14)))
                {
                    return null;
                }
            }
            ChatBoxContent2 result = new ChatBoxContent2(state.lastError);
            foreach (KeyValuePair<int, int> keyValuePair in state.countsByKey)
            {
                result.AddEmotion((uint)keyValuePair.Key, (uint)keyValuePair.Value);
            }
            return result;
        }

        /// <summary>
        /// Builds the receivers for a group message. When the stored names have the special key and
        /// the text contains its marker, that key alone is returned. Otherwise every key whose name
        /// appears after the mention prefix is appended with a trailing separator; keys A and B
        /// give A, separator, B, separator. The stored names are then reset, so one call uses them
        /// up.
        /// </summary>
        private string GetMentionedIds()
        {
            string text = string.Empty;
            ObjectManager<string, string> objectManager = this.inputBox.GetMentionNames();
            List<string> keyList = objectManager.GetKeyList();
            string allMembers = objectManager.Get(StringDecryptor.GetStringAt(30660));
            bool flag = this.inputBox.Text.Contains(StringDecryptor.GetStringAt(34528));
            if (allMembers != null & flag)
            {
                text = StringDecryptor.GetStringAt(30660);
            }
            else
            {
                foreach (string key in keyList)
                {
                    if (this.inputBox.Text.Contains(StringDecryptor.GetStringAt(30654) + objectManager.Get(key)))
                    {
                        text = text + key + StringDecryptor.GetStringAt(1068);
                    }
                }
            }
            this.inputBox.SetMentionNames(new ObjectManager<string, string>());
            return text;
        }

        public string GetUserName(string userId)
        {
            return AppServices.GetChatContext().GetTalkDirectory().GetUserName(userId);
        }

        /// <summary>
        /// True when every character equals the first. An empty string gives false because the loop
        /// never runs, so whitespace-only input, trimmed to empty, is not rejected by
        /// GetInputContent. "aaa" gives true, "aab" false.
        /// </summary>
        private bool IsSameCharRepeated(string text)
        {
            bool result = false;
            for (int i = 0; i < text.Length; i++)
            {
                string first = text[0].ToString();
                if (first != text[i].ToString())
                {
                    result = false;
                    break;
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Enter sends and marks the key handled unless the modifiers are exactly Control. Left,
        /// Up, Right and Backspace close the mention menu. On Windows only, Control+V checks the
        /// clipboard for file names first and then for a bitmap, and a file list stops any further
        /// handling.
        /// </summary>
        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers != InputModifiers.Control && e.Key == Keys.Enter)
            {
                this.SendInput();
                e.Handled = true;
            }
            else
            {
                if (e.Key == Keys.Left || e.Key == Keys.Up || e.Key == Keys.Right || e.Key == Keys.Back)
                {
                    this.inputBox.CloseAtUserMenu();
                }
                if (e.Modifiers == InputModifiers.Control && e.Key == Keys.V && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    object data = Clipboard.GetData(DataFormat.FileNames);
                    if (data != null)
                    {
                        this.SendPastedFiles((string[])data);
                        return;
                    }
                    object data2 = Clipboard.GetData(DataFormat.Bitmap);
                    if (data2 != null)
                    {
                        Bitmap bitmap = (Bitmap)data2;
                        this.SendPastedImageAsync(bitmap);
                    }
                }
            }
        }

        /// <summary>
        /// Any change other than one named property triggers the pending restore. The new offset is
        /// the growth of the extent: content 1200 high before and an extent of 2000 after give
        /// offset 800, keeping the same message at the top.
        /// </summary>
        private void OnScrollPropertyChanged(object sender, CPFPropertyChangedEventArgs e)
        {
            if (e.PropertyName != StringDecryptor.GetStringAt(9138))
            {
                if (this.previousContentHeight != 0)
                {
                    this.chatContent.Invalidate();
                    double num = this.chatScroll.ExtentHeight - (double)this.previousContentHeight;
                    this.previousContentHeight = 0;
                    this.chatScroll.VerticalOffset = (float)num;
                }
            }
        }

        /// <summary>
        /// Scrolling up (delta 0 or more) while already at the top fetches the next older page on
        /// the UI thread, unless the history has ended.
        /// </summary>
        private void OnChatMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (EditorContextMenu.IsShowing())
            {
                EditorContextMenu.Hide();
            }
            if (e.Delta.Y >= 0f && this.chatScroll.VerticalOffset == 0f && !this.noMoreHistory)
            {
                this.isBatchLoading = true;
                ChatRecordPage chatRecordPage = this.FetchChatPage(this.pageIndex);
                this.pageIndex++;
                List<ChatMessageRecord> content = chatRecordPage.Content;
                // An empty page ends history. The notice is added once, and only when some
                // messages are already shown.
                if (content.Count < 1)
                {
                    this.isBatchLoading = false;
                    if (this.GetMessageList().Count > 0 && !this.noMoreHistory)
                    {
                        this.chatContent.GetRenderer().AddSystemMessage(StringDecryptor.GetStringAt(34540), true);
                        this.noMoreHistory = true;
                    }
                }
                else
                {
                    // The current items are kept aside and the renderer list is emptied. The older
                    // records are rendered into the empty list, and the kept items are appended
                    // after them, so the older ones appear on top.
                    this.previousContentHeight = (int)this.chatContent.ActualSize.Height;
                    List<ChatControlBase> list = this.GetMessageList();
                    // Only the first TextItem of the kept items is dropped before they are
                    // appended back.
                    for (int i = 0; i < list.Count; i++)
                    {
                        TextItem textItem = list[i] as TextItem;
                        if (textItem != null)
                        {
                            list.Remove(textItem);
                            break;
                        }
                    }
                    this.chatContent.GetRenderer().SetItems(new List<ChatControlBase>());
                    this.chatContent.GetRenderer().SetLastShownTime(DateTime.MinValue);
                    this.messageRecords.InsertRange(0, content);
                    foreach (ChatMessageRecord chatMessageRecord in content)
                    {
                        // Records with NeedDisplay false stay in messageRecords but are not
                        // rendered.
                        if (chatMessageRecord.NeedDisplay)
                        {
                            this.DisplayMessage(chatMessageRecord, false);
                        }
                    }
                    this.isBatchLoading = false;
                    lock (this.itemsLock)
                    {
                        this.chatContent.GetRenderer().GetItems().AddRange(list);
                    }
                    this.chatContent.GetRenderer().RelayoutItems();
                }
            }
        }

        private void OnChatMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MouseButton == MouseButton.Left)
            {
                EditorContextMenu.CloseAndRelease();
            }
        }

        private void OnContentChanged()
        {
            this.ScheduleScrollToEnd();
        }

        internal void ScheduleScrollToEnd()
        {
            // Nothing scrolls while a page of records is being loaded, so an older page keeps the
            // reading position.
            if (this.isBatchLoading)
            {
                return;
            }
            // The scroll runs on a thread-pool task that sleeps 100 ms and then scrolls through
            // DelegateRunner.
            Task.Factory.StartNew(new Action(this.ScrollToEndDelayed));
        }

        /// <summary>
        /// Packs the arguments into a LastWordsUpdater and queues its Apply on the main thread with
        /// BeginInvoke, returning before it runs.
        /// </summary>
        private void UpdateLastWords(string text, bool isUser, LastWordsRecord lastWords = null)
        {
            LastWordsUpdater updater = new LastWordsUpdater();
            updater.Text = text;
            updater.LastWords = lastWords;
            updater.Owner = this;
            updater.IsUser = isUser;
            Dispatcher.MainThread.BeginInvoke(new Action(updater.Apply));
        }

        /// <summary>
        /// Left click opens the option popup and focuses it, so that losing focus closes it again
        /// through OnCaptureOptionLostFocus.
        /// </summary>
        private void ShowCaptureOptions(object sender, MouseButtonEventArgs e)
        {
            if (e.MouseButton == MouseButton.Left)
            {
                this.captureOptionBorder.Visibility = Visibility.Visible;
                this.captureOptionBorder.Focus();
            }
        }

        /// <summary>
        /// Flips hideWindowOnCapture, which is true by default, shows the dot only while it is on,
        /// and closes the popup.
        /// </summary>
        private void ToggleHideWindowOption(object sender, MouseButtonEventArgs e)
        {
            if (e.MouseButton == MouseButton.Left)
            {
                this.hideWindowOnCapture = !this.hideWindowOnCapture;
                this.hideWindowDot.Visibility = (this.hideWindowOnCapture ? Visibility.Visible : Visibility.Collapsed);
                this.captureOptionBorder.Visibility = Visibility.Collapsed;
            }
        }

        private void OnCaptureOptionLostFocus(object sender, RoutedEventArgs e)
        {
            this.captureOptionBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only defaults are set here. Controls exist after InitializeComponent, and the
        /// conversation after SetUnit.
        /// </summary>
        public ChatPanel()
        {
            this.itemsLock = new object();
            this.isBatchLoading = false;
            this.useVoiceInput = true;
            this.isSendingBlocked = false;
            this.messageRecords = new List<ChatMessageRecord>();
            this.hideWindowOnCapture = true;
            this.quoteInfo = null;
            this.isSnapchat = false;
            this.lastInputEmpty = false;
            this.isReady = false;
            this.pageSize = 20;
            this.pageIndex = 0;
        }

        /// <summary>
        /// Runs on a thread-pool task. The page index advances even for an empty page, and a null
        /// or empty page still marks the panel loaded and ready so live messages show. Exceptions
        /// are logged. The finally sets the panel cursor to arrow and the content cursor to I-beam,
        /// replacing the arrow ShowFirstPage set.
        /// </summary>
        private void LoadFirstPage()
        {
            try
            {
                try
                {
                    ChatRecordPage chatRecordPage = this.FetchChatPage(this.pageIndex);
                    this.pageIndex++;
                    if (chatRecordPage == null || chatRecordPage.Content.Count == 0)
                    {
                        this.isLoaded = true;
                        this.isReady = true;
                        return;
                    }
                    this.ShowFirstPage(chatRecordPage, true);
                }
                catch (System.Exception ex)
                {
                    AvatarCache.LogCaller(ex);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                this.chatContent.Cursor = Cursors.Ibeam;
            }
        }

        /// <summary>
        /// Hides the tip and restarts the count; the view is not scrolled.
        /// </summary>
        private void OnNewMessageTipClick(CpfObject sender, object args)
        {
            this.newMessageGrid.Visibility = Visibility.Collapsed;
            this.unreadCount = 0;
        }

        private void OnGalleryCommand(CpfObject sender, object args)
        {
            this.HideEmojiGallery();
        }

        private void OnEmojiButtonClick(CpfObject sender, object args)
        {
            this.ToggleEmojiGallery();
        }

        private void OnEmojiButtonPressed(CpfObject sender, object args)
        {
            this.OnToolButtonPressed(sender, (MouseEventArgs)args);
        }

        private void OnEmojiButtonEnter(CpfObject sender, object args)
        {
            this.OnToolButtonEnter(sender, (MouseEventArgs)args);
        }

        private void OnEmojiButtonLeave(CpfObject sender, object args)
        {
            this.OnToolButtonLeave(sender, (MouseEventArgs)args);
        }

        private void OnImageButtonClick(CpfObject sender, object args)
        {
            this.ChooseImageFiles();
        }

        private void OnImageButtonPressed(CpfObject sender, object args)
        {
            this.OnToolButtonPressed(sender, (MouseEventArgs)args);
        }

        private void OnImageButtonEnter(CpfObject sender, object args)
        {
            this.OnToolButtonEnter(sender, (MouseEventArgs)args);
        }

        private void OnImageButtonLeave(CpfObject sender, object args)
        {
            this.OnToolButtonLeave(sender, (MouseEventArgs)args);
        }

        /// <summary>
        /// Hands file sending to the voice session when useVoiceInput is true, otherwise to the
        /// group box.
        /// </summary>
        private void OnFileButtonClick(CpfObject sender, object args)
        {
            if (this.useVoiceInput)
            {
                this.voiceInput.SendFile();
            }
            else
            {
                this.groupBox.SendFile();
            }
        }

        private void OnFileButtonPressed(CpfObject sender, object args)
        {
            this.OnToolButtonPressed(sender, (MouseEventArgs)args);
        }

        private void OnFileButtonEnter(CpfObject sender, object args)
        {
            this.OnToolButtonEnter(sender, (MouseEventArgs)args);
        }

        private void OnFileButtonLeave(CpfObject sender, object args)
        {
            this.OnToolButtonLeave(sender, (MouseEventArgs)args);
        }

        private void OnSnapchatButtonPressed(CpfObject sender, object args)
        {
            this.OnToolButtonPressed(sender, (MouseEventArgs)args);
        }

        private void OnSnapchatButtonEnter(CpfObject sender, object args)
        {
            this.OnToolButtonEnter(sender, (MouseEventArgs)args);
        }

        private void OnSnapchatButtonLeave(CpfObject sender, object args)
        {
            this.OnToolButtonLeave(sender, (MouseEventArgs)args);
        }

        /// <summary>
        /// Opens the unit window through the voice session when useVoiceInput is true, otherwise
        /// the group window through the group box.
        /// </summary>
        private void OnDetailButtonClick(CpfObject sender, object args)
        {
            if (this.useVoiceInput)
            {
                this.voiceInput.OpenUnitWindow();
                return;
            }
            this.groupBox.OpenGroupWindow();
        }

        private void OnCaptureButtonClick(CpfObject sender, object args)
        {
            this.CaptureScreen(sender, (MouseButtonEventArgs)args);
        }

        private void OnCaptureArrowClick(CpfObject sender, object args)
        {
            this.ShowCaptureOptions(sender, (MouseButtonEventArgs)args);
        }

        private void OnCaptureOptionClick(CpfObject sender, object args)
        {
            this.ToggleHideWindowOption(sender, (MouseButtonEventArgs)args);
        }

        private void OnQuoteCloseClick(CpfObject sender, object args)
        {
            this.ClearQuote();
        }

        private void OnSendButtonPressed(CpfObject sender, object args)
        {
            this.SendInput();
        }

        /// <summary>
        /// The prompt is created once and opened for one second only when the last SendInput found
        /// empty input. SendInput runs from the pressed handler, which sets lastInputEmpty. The
        /// second is awaited, so the UI thread goes on and shows the prompt meanwhile.
        /// </summary>
        private async void OnSendButtonClick(CpfObject sender, object args)
        {
            Button button = (Button)((object)sender);
            if (this.emptyPrompt == null)
            {
                this.emptyPrompt = new SendNullPrompt();
                this.emptyPrompt.Placement = PlacementMode.Right;
                this.emptyPrompt.PlacementTarget = button;
                this.emptyPrompt.PopupMarginLeft = -94f;
                this.emptyPrompt.PopupMarginTop = -72f;
            }
            // The IsOpen check stops a click during the open second from starting a second timer.
            if (!this.emptyPrompt.IsOpen && this.lastInputEmpty)
            {
                this.emptyPrompt.IsOpen = true;
                await Task.Delay(1000);
                this.emptyPrompt.IsOpen = false;
            }
        }

        /// <summary>
        /// The four focus callbacks below are identical; each is posted through NoArgDispatcher by
        /// a different caller.
        /// </summary>
        private void FocusInputAfterSnapchat()
        {
            this.GetInputBox().Focus();
        }

        private void FocusInputAfterEmoji()
        {
            this.GetInputBox().Focus();
        }

        private void FocusInputAfterSend()
        {
            this.GetInputBox().Focus();
        }

        private void FocusInputAfterSubmit()
        {
            this.GetInputBox().Focus();
        }

        /// <summary>
        /// The 100 ms sleep happens on the calling pool thread, not the UI thread; DelegateRunner
        /// then runs the scroll.
        /// </summary>
        private void ScrollToEndDelayed()
        {
            System.Threading.Thread.Sleep(100);
            DelegateRunner.RunAction(new Action(this.ScrollToEnd));
        }

        /// <summary>
        /// Extent minus viewport puts the last line at the bottom: extent 3000 and viewport 600
        /// give offset 2400.
        /// </summary>
        private void ScrollToEnd()
        {
            this.chatScroll.VerticalOffset = this.chatScroll.ExtentHeight - this.chatScroll.ViewportHeight;
        }

        /// <summary>
        /// Runs on the main thread. It sets the unit's LastWordsRecord, either the given one or one
        /// built from the text, and updates the recent-conversations entry with the unit's
        /// formatted name. It then scans the items from the end for the newest real message whose
        /// GUID is in messageRecords, and replaces the LastWordsRecord with one built from that
        /// record.
        /// </summary>
        private sealed class LastWordsUpdater
        {
            internal void Apply()
            {
                string text = this.Text;
                LastWordsRecord lastWordsRecord = this.LastWords;
                if (lastWordsRecord == null)
                {
                    lastWordsRecord = new LastWordsRecord(AppServices.GetChatContext().AccountId(), this.Owner.currentUnit.ID, this.IsUser, text);
                }
                this.Owner.currentUnit.LastWordsRecord = lastWordsRecord;
                if (lastWordsRecord != null)
                {
                    text = MainWindow.GetSharedResourceSet().FormatUnitName(this.Owner.currentUnit);
                }
                LoginWindow.mainWin.GetMessageHistory().UpdateRecentItem(this.Owner.currentUnit, text, false);
                ChatIndexSearch search = new ChatIndexSearch();
                search.Parent = this;
                search.Index = this.Owner.GetMessageList().Count - 1;
                // Items whose Title matches no loaded record are passed over, and the scan
                // continues toward the start; if none match, the record set above stays.
                while (search.Index >= 0)
                {
                    TextItem textItem = this.Owner.GetMessageList()[search.Index] as TextItem;
                    ChatInputRowPanel rowPanel = this.Owner.GetMessageList()[search.Index] as ChatInputRowPanel;
                    if (textItem == null && rowPanel == null)
                    {
                        ChatMessageRecord chatMessageRecord = this.Owner.messageRecords.Find(new Predicate<ChatMessageRecord>(search.MatchesLastGuid));
                        if (chatMessageRecord != null)
                        {
                            this.Owner.currentUnit.LastWordsRecord = new LastWordsRecord(chatMessageRecord);
                            return;
                        }
                    }
                    search.Index--;
                }
            }

            public string Text;

            public LastWordsRecord LastWords;

            public ChatPanel Owner;

            public bool IsUser;
        }

        /// <summary>
        /// Predicate state for List.Find. It compares a record's GUID with the Title of the item at
        /// Index in the owner's current message list.
        /// </summary>
        private sealed class ChatIndexSearch
        {
            internal bool MatchesLastGuid(ChatMessageRecord record)
            {
                return record.GUID == this.Parent.Owner.GetMessageList()[this.Index].Title();
            }

            public int Index;

            public LastWordsUpdater Parent;
        }

        /// <summary>
        /// Predicate state for ReplaceMessage: matches an item whose Title equals Target.
        /// </summary>
        private sealed class ItemTextMatcher
        {
            internal bool MatchesText(ChatControlBase item)
            {
                return item.Title() == this.Target;
            }

            public string Target;
        }

        /// <summary>
        /// Predicate state for DeleteMsg: matches a record whose GUID equals TargetGuid.
        /// </summary>
        private sealed class GuidMatcher
        {
            internal bool MatchesGuid(ChatMessageRecord record)
            {
                return record.GUID == this.TargetGuid;
            }

            public string TargetGuid;
        }

        /// <summary>
        /// Predicate state for ApplyLastWords: matches an item whose Title equals Text.
        /// </summary>
        private sealed class ItemLookup
        {
            internal bool MatchesItemText(ChatControlBase item)
            {
                return item.Title() == this.Text;
            }

            public string Text;
        }

        /// <summary>
        /// The data an image send needs: the panel, whose unit is read at upload time, and either a
        /// bitmap or a file path.
        /// </summary>
        private sealed class ImageSendRequest
        {
            public ChatPanel Panel;

            public Bitmap Bitmap;

            public string FilePath;
        }

        /// <summary>
        /// Record starts null. The session call fills it, on the UI thread for text or later in
        /// ImageUploadJob for images.
        /// </summary>
        private sealed class SendRequest
        {
            public ChatMessageRecord Record;

            public ImageSendRequest Request;
        }

        private sealed class ImageUploadJob
        {
            /// <summary>
            /// The bitmap is used when present, otherwise the file path. User units use the image
            /// send calls with false as the third argument, and group units use the snapchat-named
            /// calls. Other unit types send nothing and pass a null Record to the main window.
            /// </summary>
            internal void UploadImage()
            {
                if (this.Send.Request.Panel.currentUnit.UnitType == UnitType.User)
                {
                    if (this.Send.Request.Bitmap == null)
                    {
                        this.Send.Record = AppServices.GetChatContext().Session().SendImageFile(this.Send.Request.Panel.currentUnit.ID, this.Send.Request.FilePath, false, this.Guid);
                    }
                    else
                    {
                        this.Send.Record = AppServices.GetChatContext().Session().SendImageBitmap(this.Send.Request.Panel.currentUnit.ID, this.Send.Request.Bitmap, false, this.Guid);
                    }
                }
                else if (this.Send.Request.Panel.currentUnit.UnitType == UnitType.Group)
                {
                    if (this.Send.Request.Bitmap == null)
                    {
                        this.Send.Record = AppServices.GetChatContext().Session().SendSnapchatImageFile(this.Send.Request.Panel.currentUnit.ID, this.Send.Request.FilePath, this.Guid);
                    }
                    else
                    {
                        this.Send.Record = AppServices.GetChatContext().Session().SendSnapchatImageBitmap(this.Send.Request.Panel.currentUnit.ID, this.Send.Request.Bitmap, this.Guid);
                    }
                }
                LoginWindow.mainWin.AddChatMessage(this.Send.Request.Panel.currentUnit.ID, this.Send.Record);
            }

            public string Guid;

            public SendRequest Send;
        }

        private sealed class ImageDownloadJob
        {
            /// <summary>
            /// Downloads the full image into the personal image folder, named from the speaker id
            /// and the current ticks. It then swaps the rendered item's image and stores the local
            /// path as the record's source, so later loads take the local-path branch. An empty
            /// result from the downloader skips both updates.
            /// </summary>
            internal void DownloadImage()
            {
                string fileName = string.Format(StringDecryptor.GetStringAt(686), this.Record.SpeakerID, DateTime.Now.Ticks);
                string text = SystemSettings.PersonalImageStoragePath + fileName;
                HttpFileDownloader downloader = new HttpFileDownloader(this.Record.SourceFileUrl, text);
                text = downloader.DownloadFile();
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                this.Panel.chatContent.GetRenderer().UpdateItemImage(this.Record.GUID, Image.FromFile(text));
                AppServices.GetChatContext().ChatRecordPersister().UpdateRecordSourceFileUrl(this.Record.GUID, text);
            }

            public ChatMessageRecord Record;

            public ChatPanel Panel;
        }
    }
}
