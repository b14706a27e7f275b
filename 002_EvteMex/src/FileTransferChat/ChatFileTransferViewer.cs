/*
 * Keeps the ordered list of drawable chat rows for one chat view (timestamps, system notes, text
 * bubbles, quoted replies, images, person cards and file-transfer cards), lays them out, draws
 * them and routes mouse input to them. The add methods append rows to items, insert a timestamp
 * row when more than five minutes have passed since the last one, and then call RelayoutItems,
 * which gives each row its top and invalidates the ChatContentBox passed to AttachChatControls.
 * File cards are held both in items and in projectItems, keyed by Title(). Transfer events from
 * the IFileOutter passed to InitializeFileController find their card by the guid parsed from each
 * project's Comment. Most of these events are marshalled through the UI dispatcher before touching
 * a card, and several are raised again through this class's own events; BeforeDispose detaches the
 * transfer handlers.
 */
using CPF.Drawing;
using CPF.Input;
using CPF.Linux;
using ESBasic;
using ESBasic.Security;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using OMCS.Passive.ShortMessages;
using EvteMex.Flat.Linux.Controls;
using System;
using System.Collections.Generic;
using ESFramework.Boost.Controls;
using EvteMex;
using TalkBase;
using ESBasic.ObjectManagement.Managers;
using ESFramework.Boost;
using ESBasic.Loggers;

namespace FileTransferChat
{
    internal class ChatFileTransferViewer : IFileTransferingViewer
    {
      /// <summary>
      /// Guards the add and insert calls on items; the layout, draw and mouse loops read items
      /// without taking it.
      /// </summary>
      private object itemsLock;
	
	/// <summary>
	/// Copied into every ChatUser built here through SetPresence, so the current mode shapes how
	/// each new row shows its sender.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private ContactKind.ChatNoticeKind viewMode;
	
	internal ContactKind.ChatNoticeKind GetViewMode()
	{
		return viewMode;
	}

	internal void SetViewMode(ContactKind.ChatNoticeKind mode)
	{
		viewMode = mode;
	}
	
	/// <summary>
	/// Chooses the DrawItems path: ContentPosition.All draws every row, and any other value draws
	/// only the rows that overlap the scroll viewport.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private ChatLayout.ContentPosition renderMode;
	
	internal ChatLayout.ContentPosition GetRenderMode()
	{
		return renderMode;
	}

	internal void SetRenderMode(ChatLayout.ContentPosition mode)
	{
		renderMode = mode;
	}

		/// <summary>
		/// 最近一次显示的Item的时间
		/// </summary>
		private DateTime lastShownTime;
        
        public DateTime GetLastShownTime()
		{
			return lastShownTime;
		}
        
		public void SetLastShownTime(DateTime time)
		{
			lastShownTime = time;
		}

        /// <summary>
        /// Top of the row most recently positioned; RelayoutItems and DrawItems both overwrite it
        /// while they walk the list. Its starting value of 8 matches the layout origin.
        /// </summary>
        private int currentTop;
        /// <summary>
        /// Rows in display order; index 0 is drawn first, at the top, and AddSystemMessage with
        /// atTop and AddChatMessage's feedback path work on that end.
        /// </summary>
        private List<DrawableSurface.ChatControlBase> items;

        internal List<DrawableSurface.ChatControlBase> GetItems()
		{
			return items;
		}

		internal void SetItems(List<DrawableSurface.ChatControlBase> list)
		{
			items = list;
		}
        /// <summary>
        /// Used to run transfer event handlers on the UI thread; it is set by AttachChatControls.
        /// </summary>
        private UiDispatch.IUiDispatcher uiDispatcher;
        /// <summary>
        /// Host control passed to every row constructor; RelayoutItems invalidates it and DrawItems
        /// sets its TotalHeight.
        /// </summary>
        private ChatContentBox contentBox;
		/// <summary>
		/// Raised with the content image when a left click hits an image row outside its avatar
		/// area.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Action<Image> imageRequested;
		
		/// <summary>
		/// Lock-free subscribe: it reads the current delegate, builds the combined one, and swaps
		/// it in with CompareExchange only if the field still holds the value read. If another
		/// thread changed the field in the meantime, the loop retries with the newer value, so no
		/// concurrent subscription is lost.
		/// </summary>
		internal void AddImageRequestedHandler(Action<Image> handler)
		{
		    Action<Image> event2;
			Action<Image> event3 = this.imageRequested;
			do {
				event2 = event3;
				Action<Image> event4 = (Action<Image>)System.Delegate.Combine(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.imageRequested, event4, event2);
			} while ((object)event3 != (object)event2);
		}
		
		/// <summary>
		/// Same compare-and-swap loop as the add method, but with Delegate.Remove; removing a
		/// handler that was never added leaves the field as it was.
		/// </summary>
		internal void RemoveImageRequestedHandler(Action<Image> handler)
		{
		    Action<Image> event2;
			Action<Image> event3 = this.imageRequested;
			do {
				event2 = event3;
				Action<Image> event4 = (Action<Image>)System.Delegate.Remove(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.imageRequested, event4, event2);
			} while ((object)event3 != (object)event2);
		}
		
		/// <summary>
		/// Raised after a file-transfer card is added and laid out; it is invoked without a null
		/// check.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Action layoutChanged;
		
		internal void AddLayoutChangedHandler(Action handler)
		{
		    Action event2;
			Action event3 = this.layoutChanged;
			do {
				event2 = event3;
				Action event4 = (Action)System.Delegate.Combine(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.layoutChanged, event4, event2);
			} while ((object)event3 != (object)event2);
		}
		
		internal void RemoveLayoutChangedHandler(Action handler)
		{
		    Action event2;
			Action event3 = this.layoutChanged;
			do {
				event2 = event3;
				Action event4 = (Action)System.Delegate.Remove(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.layoutChanged, event4, event2);
			} while ((object)event3 != (object)event2);
		}
		
		/// <summary>
		/// Stored and returned only; nothing in this class reads it for layout or drawing.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int scrollTop;
		
		internal int GetScrollTop()
		{
			return scrollTop;
		}

		internal void SetScrollTop(int value)
		{
			scrollTop = value;
		}
		
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int scrollLimit;
		
		internal int GetScrollLimit()
		{
			return scrollLimit;
		}

		internal void SetScrollLimit(int value)
		{
			scrollLimit = value;
		}
        /// <summary>
        /// Subtracted from the layout origin in RelayoutItems; this class only ever sets it to
        /// zero.
        /// </summary>
        private int topOffset;
        /// <summary>
        /// Serializes the check and update of lastShownTime, so two concurrent adds cannot both
        /// decide to insert a timestamp for the same gap.
        /// </summary>
        private object timeLock;
        /// <summary>
        /// Serializes RelayoutItems passes so that two threads cannot interleave their updates to
        /// currentTop and totalHeight.
        /// </summary>
        private object layoutLock;
        /// <summary>
        /// Sum of row heights plus 20 px gaps plus a 30 px tail, recomputed by each RelayoutItems
        /// pass.
        /// </summary>
        private int totalHeight;
        /// <summary>
        /// Row under the pointer from the last HandleMouseMove; it gets OnMouseUp when the pointer
        /// leaves every row.
        /// </summary>
        private DrawableSurface.ChatControlBase hoveredItem;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Action<string, object> fileOpened;
        /// <summary>
        /// Used to resolve sender ids to users (name, avatar, id) for file cards.
        /// </summary>
        private TalkClient.ChatContext<CydebexUser, CydebexGroup, CydebexOrganization> chatContext;
        /// <summary>
        /// Optional predicate that each transfer path checks before touching a card; when it is
        /// null, every project is accepted.
        /// </summary>
        private ESBasic.Func<ITransferingProject, bool> projectFilter;
        private IFileOutter fileOutter;
        /// <summary>
        /// File cards keyed by their Title(); GetItemByGuid looks here, so a card is found only if
        /// its Title() equals the guid parsed from the project's Comment.
        /// </summary>
        internal ObjectManager<string, App.ChatFileTransfer.FileMessageItem> projectItems;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<string, bool> fileResumedTransStarted;
        /// <summary>
        /// Public events use the same compare-and-swap add and remove loops as the internal
        /// Add/Remove handler methods above.
        /// </summary>
        public event CbGeneric<string, bool> FileResumedTransStarted
        {
            add
            {
                CbGeneric<string, bool> eventSafety = this.fileResumedTransStarted;
                CbGeneric<string, bool> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool> eventSafety3 = (CbGeneric<string, bool>)System.Delegate.Combine(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool>>(ref this.fileResumedTransStarted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
            remove
            {
                CbGeneric<string, bool> eventSafety = this.fileResumedTransStarted;
                CbGeneric<string, bool> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool> eventSafety3 = (CbGeneric<string, bool>)System.Delegate.Remove(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool>>(ref this.fileResumedTransStarted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<string, bool, string, bool> fileTransCompleted;
        public event CbGeneric<string, bool, string, bool> FileTransCompleted
        {
            add
            {
                CbGeneric<string, bool, string, bool> eventSafety = this.fileTransCompleted;
                CbGeneric<string, bool, string, bool> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool, string, bool> eventSafety3 = (CbGeneric<string, bool, string, bool>)System.Delegate.Combine(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool, string, bool>>(ref this.fileTransCompleted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
            remove
            {
                CbGeneric<string, bool, string, bool> eventSafety = this.fileTransCompleted;
                CbGeneric<string, bool, string, bool> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool, string, bool> eventSafety3 = (CbGeneric<string, bool, string, bool>)System.Delegate.Remove(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool, string, bool>>(ref this.fileTransCompleted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private CbGeneric<string, bool, FileTransDisrupttedType, string> fileTransDisruptted;
        public event CbGeneric<string, bool, FileTransDisrupttedType, string> FileTransDisruptted
        {
            add
            {
                CbGeneric<string, bool, FileTransDisrupttedType, string> eventSafety = this.fileTransDisruptted;
                CbGeneric<string, bool, FileTransDisrupttedType, string> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool, FileTransDisrupttedType, string> eventSafety3
                        = (CbGeneric<string, bool, FileTransDisrupttedType, string>)System.Delegate.Combine(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool, FileTransDisrupttedType, string>>(
                        ref this.fileTransDisruptted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
            remove
            {
                CbGeneric<string, bool, FileTransDisrupttedType, string> eventSafety = this.fileTransDisruptted;
                CbGeneric<string, bool, FileTransDisrupttedType, string> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool, FileTransDisrupttedType, string> eventSafety3
                        = (CbGeneric<string, bool, FileTransDisrupttedType, string>)System.Delegate.Remove(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool, FileTransDisrupttedType, string>>(
                        ref this.fileTransDisruptted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
        }
		
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<string, bool> fileTransStarted;
        public event CbGeneric<string, bool> FileTransStarted
        {
            add
            {
                CbGeneric<string, bool> eventSafety = this.fileTransStarted;
                CbGeneric<string, bool> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool> eventSafety3 = (CbGeneric<string, bool>)System.Delegate.Combine(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool>>(ref this.fileTransStarted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
            remove
            {
                CbGeneric<string, bool> eventSafety = this.fileTransStarted;
                CbGeneric<string, bool> eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbGeneric<string, bool> eventSafety3 = (CbGeneric<string, bool>)System.Delegate.Remove(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbGeneric<string, bool>>(ref this.fileTransStarted, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
        }
		
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbSimple allTaskFinished;
        public event CbSimple AllTaskFinished
        {
            add
            {
                CbSimple eventSafety = this.allTaskFinished;
                CbSimple eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbSimple eventSafety3 = (CbSimple)System.Delegate.Combine(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbSimple>(ref this.allTaskFinished, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
            remove
            {
                CbSimple eventSafety = this.allTaskFinished;
                CbSimple eventSafety2;
                do
                {
                    eventSafety2 = eventSafety;
                    CbSimple eventSafety3 = (CbSimple)System.Delegate.Remove(eventSafety2, value);
                    eventSafety = System.Threading.Interlocked.CompareExchange<CbSimple>(ref this.allTaskFinished, eventSafety3, eventSafety2);
                }
                while (eventSafety != eventSafety2);
            }
        }
		
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<ITransferingProject> transferCompleted;
		
		internal void AddTransferCompletedHandler(CbGeneric<ITransferingProject> handler)
		{
		    CbGeneric<ITransferingProject> event2;
			CbGeneric<ITransferingProject> event3 = this.transferCompleted;
			do {
				event2 = event3;
				CbGeneric<ITransferingProject> event4 = (CbGeneric<ITransferingProject>)System.Delegate.Combine(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.transferCompleted, event4, event2);
			} while ((object)event3 != (object)event2);
		}
		
		internal void RemoveTransferCompletedHandler(CbGeneric<ITransferingProject> handler)
		{
		    CbGeneric<ITransferingProject> event2;
			CbGeneric<ITransferingProject> event3 = this.transferCompleted;
			do {
				event2 = event3;
				CbGeneric<ITransferingProject> event4 = (CbGeneric<ITransferingProject>)System.Delegate.Remove(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.transferCompleted, event4, event2);
			} while ((object)event3 != (object)event2);
		}
        
        /// <summary>
        /// Invoked by OnTransferClicked only when it is non-null; unlike the other callbacks, the
        /// constructor gives it no no-op handler.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private CbGeneric<ITransferingProject> transferClicked;

        #region func
        /// <summary>
        /// Creates the locks and empty collections and registers a no-op handler on each callback
        /// except transferClicked.
        /// </summary>
        internal ChatFileTransferViewer() 
		{
            itemsLock = new object();

            lastShownTime = DateTime.MinValue;
            currentTop = 8;
            items = new List<DrawableSurface.ChatControlBase>();
            topOffset = 0;

            timeLock = new object();
            layoutLock = new object();

            hoveredItem = null;
            projectItems = new ObjectManager<string, App.ChatFileTransfer.FileMessageItem>();

            // These no-op subscriptions keep fileOpened, imageRequested, transferCompleted and
            // layoutChanged non-null, which the invocations that lack a null check depend on;
            // removing a different lambda instance later does not remove them.
            this.AddFileOpenedHandler((fileName, tag) => { });
            this.AddImageRequestedHandler(image => { });
            this.FileResumedTransStarted += (projectName, isSender) => { };
            this.FileTransCompleted += (projectName, isSender, savePath, isOffline) => { };
            this.FileTransDisruptted += (projectName, isSender, disrupttedType, cause) => { };
            this.FileTransStarted += (projectName, isSender) => { };
            this.AllTaskFinished += () => { };
            this.AddTransferCompletedHandler(project => { });
            this.AddLayoutChangedHandler(() => { });
		}
        
        /// <summary>
        /// Must run before any row is added, because every row constructor takes contentBox and
        /// RelayoutItems invalidates it; transfer handlers also need uiDispatcher.
        /// </summary>
        internal void AttachChatControls(UiDispatch.IUiDispatcher dispatcher, ChatContentBox box)
        {
            uiDispatcher = dispatcher;
            contentBox = box;
        }

        /// <summary>
        /// Appends a timestamp row when the new time is more than five minutes after lastShownTime.
        /// Because lastShownTime starts at DateTime.MinValue, the first message gets one. It does
        /// not relayout; callers do that after adding their own row.
        /// </summary>
        private void AddTimeItemIfNeeded(DateTime time)
        {
            lock (timeLock)
            {
                // Strictly greater: with the last stamp at 10:00:00, a message at 10:05:00 gets no
                // stamp and one at 10:05:01 does, which moves lastShownTime to 10:05:01. Times
                // earlier than lastShownTime give a negative span and never add a stamp.
                if (time.Subtract(lastShownTime) > TimeSpan.FromMinutes(5))
                {
                    lastShownTime = time;
                    string text = time.ToString("yyyy/MM/dd HH:mm:ss");
                    // The true flag marks this as a timestamp row; AddSystemMessage passes false
                    // for plain notes.
                    TextItem DateItem = new TextItem(text, contentBox, true);

                    lock (itemsLock)
                    {
                        items.Add(DateItem);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a plain note row, either at the end or at index 0 when atTop is set, and then
        /// relayouts. No timestamp check is made.
        /// </summary>
        internal void AddSystemMessage(string text, bool atTop = false)
        {
            TextItem DateItem = new TextItem(text, contentBox, false);
            if (atTop)
            {
                lock (itemsLock)
                {
                    items.Insert(0, DateItem);
                }
            }
            else
            {
                lock (itemsLock)
                {
                    items.Add(DateItem);
                }
            }

            RelayoutItems();
        }

        /// <summary>
        /// Handles two cases. With content, it builds a bubble (and a quoted row when feedback is
        /// given) through AddBubbleItem. With null content and non-null feedback, it replaces the
        /// row at index 0 with a quoted-reply row. With both null, it does nothing.
        /// </summary>
        internal void AddChatMessage(bool isMine, string screenKey, ChatBoxContent2 content, DateTime time, Image headImage, string displayName, string groupId, ChatRecords.ChatInputRecord feedback, bool highlight, bool showSeparator = true)
        {
            if(content == null)
            {
                if(feedback != null)
                {
                    //先移除原来存在的
                    if(items.Count > 0)
                    {
                        // Removes whatever row sits at index 0, whatever its kind, and does so
                        // without itemsLock.
                        items.RemoveAt(0);
                    }
                    
                    //再加新的
                    ChatBoxContent2 entendContent2 = new ChatBoxContent2();
                    // The quoted row's text is built as the quoted user's name, a colon, then the
                    // quoted message text.
                    IUnit unit = Client2.AppServices.GetChatContext().GetTalkDirectory().FindUnit(feedback.GetUserName());
                    // FindUnit's result is used directly, so the feedback user must be known to the
                    // talk directory.
                    entendContent2.Text = unit.Name + ":";
                    entendContent2.Text += feedback.GetMessageText();
                    // Text is always set here, so ConvertToChatInputItems returns a list, never
                    // null, and AddRange is safe.
                    List<ICydebexChatInputItem> chatItems = ConvertToChatInputItems(isMine, true, entendContent2, false);
                    if(feedback.GetInputItems() != null && feedback.GetInputItems().Count > 0)
                    {
                        chatItems.AddRange(feedback.GetInputItems());
                    }
                    // The quoted row is appended at the end, although the row it replaces was
                    // removed from the front.
                    ChatInputPanels.ChatInputRowPanel ExtendItem = new ChatInputPanels.ChatInputRowPanel(chatItems, contentBox, false, feedback, showSeparator);

                    lock (itemsLock)
                    {
                        items.Add(ExtendItem);
                    }

                    RelayoutItems();
                }
                return;
            }

            // isExtended is true only when there is no feedback. A null list (content.Text null)
            // returns before any row or timestamp is added.
            List<ICydebexChatInputItem> ItemList = ConvertToChatInputItems(isMine, feedback == null, content, highlight);
            if (ItemList == null)
                return;
            // The isMine flag is carried in the ChatUser through SetIsOnline; the bubble and file
            // code later read it back with GetIsOnline.
            UserModels.ChatUser PersonInfo = new UserModels.ChatUser();
            PersonInfo.SetIsOnline(isMine);
            PersonInfo.DisplayName = displayName;
            PersonInfo.HeadImg = headImage;
            PersonInfo.SetLastSeen(time);

			// An empty text gives an empty list, so nothing is added, not even a timestamp,
			// because the timestamp check happens inside AddBubbleItem.
			if (ItemList.Count > 0)
			{
				AddBubbleItem(screenKey, ItemList, PersonInfo, time, groupId, feedback);
				return;
			}
        }

		/// <summary>
		/// Builds the sender info, including the signature, and hands off to AddImageItem, which
		/// adds a timestamp if needed, adds the image row and relayouts.
		/// </summary>
		internal void AddImageMessage(bool isMine, string screenKey, Image image, DateTime time, Image headImage, string displayName, string groupId, string signature)
        {
            UserModels.ChatUser PersonInfo = new UserModels.ChatUser();
            PersonInfo.SetIsOnline(isMine);
            PersonInfo.DisplayName = displayName;
            PersonInfo.HeadImg = headImage;
            PersonInfo.SetLastSeen(time);
			PersonInfo.SetSignature(signature);
			AddImageItem(screenKey, image, PersonInfo, time, groupId);
        }

        /// <summary>
        /// Finds the first row whose Title() equals messageId, updates its image through
        /// DelegateRunner, and stops; if no row matches, nothing happens.
        /// </summary>
        internal void UpdateItemImage(string messageId, Image image)
        {
            foreach (var item in items)
			{
                if(item.Title() == messageId)
                {
                    ChatMessageViews.ChatMessageItem imageItem = item as ChatMessageViews.ChatMessageItem;
                    // The update is deferred through DelegateRunner.RunAction, and the as-cast
                    // result is captured by the lambda.
                    Invocation.DelegateRunner.RunAction(() => 
                    {
                        imageItem.UpdateImage(image);
                    });

                    return;
                }
			}
        }

        /// <summary>
        /// Turns message text into one input item per character, with emotion items put back at
        /// their recorded positions. It returns null when content or its Text is null; the tag
        /// parameter does not affect the result.
        /// </summary>
        internal List<ICydebexChatInputItem> ConvertToChatInputItems(bool isMine, bool isExtended, ChatBoxContent2 content, bool highlight, string tag = "")
        {
            if (content == null || content.Text == null)
            {
                return null;
            }

            List<ICydebexChatInputItem> inputItems = new List<ICydebexChatInputItem>();
            // Emotions are placed only when the dictionary has entries, and every value in
            // NonTextItemPositions must be a key of NonTextItemDictionary or the lookup below
            // throws.
            if (content.NonTextItemDictionary != null && content.NonTextItemDictionary.Count > 0)
            {
                string text = content.Text;
                // Removing from the highest index down keeps the lower positions valid. For
                // example, with Text "ab#c" and position 2, removing index 2 leaves "abc".
                for (int i = content.NonTextItemPositions.Count - 1; i >= 0; i--)
                {
                    text = text.Remove((int)content.NonTextItemPositions[i], 1);
                }

                foreach (char c in text)
                {
                    inputItems.Add(new ChatTextItems.ChatTextItem(c.ToString(), isMine, highlight, false));
                }

                // Inserting in list order puts each emotion back at its original index when
                // positions are ascending: "abc" becomes a, b, emotion, c for position 2.
                for (int i = 0; i < content.NonTextItemPositions.Count; i++)
                {
                    uint position = content.NonTextItemPositions[i];
                    uint emotionIndex = content.NonTextItemDictionary[position];
                    // The dictionary value selects both the emotion index and the image taken from
                    // AvatarCache.GetHeadImageById().
                    inputItems.Insert((int)position, new Emotions.EmotionItem((int)emotionIndex, Assets.AvatarCache.GetHeadImageById()[emotionIndex]));
                }
            }
            else
            {
                foreach (char c in content.Text)
                {
                    inputItems.Add(new ChatTextItems.ChatTextItem(c.ToString(), isMine, highlight, false));
                }
            }
            return inputItems;
        }

        /// <summary>
        /// Adds rows in this order: the timestamp if needed, then the bubble, then the quoted row
        /// if fbItemsInfo is set, followed by one relayout for all of them.
        /// </summary>
        private void AddBubbleItem(string screenKey, List<ICydebexChatInputItem> InputItems, UserModels.ChatUser PersonInfo, DateTime dateTime, string grp, ChatRecords.ChatInputRecord fbItemsInfo)
        {
            AddTimeItemIfNeeded(dateTime);
            PersonInfo.SetPresence(GetViewMode());
            // For a group the main window reports as dissolved, the message content is replaced by
            // a fixed notice rendered with highlight on.
            bool groupDissolved = Login.LoginWindow.mainWin.IsDissolvedGroup(grp);
            if (groupDissolved)
            {
                ChatBoxContent2 entendContent2 = new ChatBoxContent2();
                entendContent2.Text = ":(该群组已解散";
                // The notice does not set isExtended, and highlight makes it stand out from normal
                // text.
                InputItems = ConvertToChatInputItems(PersonInfo.GetIsOnline(), false,entendContent2, true);
            }
            lock (itemsLock)
            {
                items.Add(new ChatMessageBubbles.ChatMessageBubble(screenKey, InputItems, contentBox, PersonInfo, grp));
            }

			// Same quoted-row construction as in AddChatMessage, except that the sender flag comes
			// from PersonInfo and the separator is always shown.
			if (fbItemsInfo != null)
			{
				ChatBoxContent2 entendContent2 = new ChatBoxContent2();
				IUnit unit = Client2.AppServices.GetChatContext().GetTalkDirectory().FindUnit(fbItemsInfo.GetUserName());
				entendContent2.Text = unit.Name + ":";
				entendContent2.Text += fbItemsInfo.GetMessageText();
				List<ICydebexChatInputItem> chatItems = ConvertToChatInputItems(PersonInfo.GetIsOnline(), true, entendContent2, false);
				if (fbItemsInfo.GetInputItems() != null && fbItemsInfo.GetInputItems().Count > 0)
				{
					chatItems.AddRange(fbItemsInfo.GetInputItems());
				}
				ChatInputPanels.ChatInputRowPanel ExtendItem = new ChatInputPanels.ChatInputRowPanel(chatItems, contentBox, PersonInfo.GetIsOnline(), fbItemsInfo, true);
				lock (itemsLock)
				{
					items.Add(ExtendItem);
				}
			}

			RelayoutItems();
        }

        /// <summary>
        /// Adds a contact-card row for cardId, with the card user's name and avatar. It returns
        /// early when the talk directory has no such user.
        /// </summary>
        internal void AddPersonCardMessage(UserModels.ChatUser sender, DateTime time, string userId, string cardId, string groupId)
		{
            // The timestamp check runs before the user lookup, so it can add a time row and
            // advance lastShownTime even when the method then returns without a card or a
            // relayout.
            AddTimeItemIfNeeded(time);
            var userBase = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(cardId);
            if (userBase == null)
                return;
            PersonCardModel personCardModel = new PersonCardModel();
            personCardModel.CardID = cardId;
            personCardModel.NickName = userBase.Name;
            personCardModel.UserID = userId;
            personCardModel.CardImage = new Contacts.MemberItem(userBase).HeadImage;
            Messaging.Chat.ChatMessageItem TaskishPersonCardItem = new Messaging.Chat.ChatMessageItem(personCardModel, contentBox, sender, groupId);

            lock (itemsLock)
            {
                items.Add(TaskishPersonCardItem);
            }

            RelayoutItems();
        }

        /// <summary>
        /// Adds an image row after the timestamp check and tags its sender with the current view
        /// mode.
        /// </summary>
        private void AddImageItem(string screenKey, Image Img, UserModels.ChatUser PersonInfo, DateTime dateTime, string groupId)
        {
            AddTimeItemIfNeeded(dateTime);
            PersonInfo.SetPresence(GetViewMode());
            lock (itemsLock)
            {
                items.Add(new ChatMessageViews.ChatMessageItem(screenKey, Img, contentBox, PersonInfo, groupId));
            }

            RelayoutItems();
        }

        /// <summary>
        /// Entry for file messages loaded from records: adds a timestamp if needed, then a static
        /// file card. Passing relayout false lets a caller add many rows and lay them out once.
        /// </summary>
        internal void AddReceivedFileMessage(string screenKey, bool isMine, string senderId, string fileName, string fileId, ulong fileLength, DateTime time, bool isOffline, bool relayout = true)
        {
            AddTimeItemIfNeeded(time);
            AddFileItem(screenKey, isMine, senderId, fileName, fileId, fileLength, isOffline, relayout);
        }

        /// <summary>
        /// Assigns each row a top position starting at 8 (minus topOffset), with a 20 px gap after
        /// each row. For rows of height 100 and 50, the tops are 8 and 128, totalHeight ends at 120
        /// + 70 + 30 = 220, and currentTop ends at 128 + 50 + 40 = 218.
        /// </summary>
        internal void RelayoutItems()
        {
            lock (layoutLock)
            {
                int top = 8 - topOffset;
                totalHeight = 0;
                for (int i = 0; i < items.Count; i++)
                {
                    currentTop = top + totalHeight;
                    // Each row's top is passed to it through OnMouseWheel, which is how a row
                    // learns its position.
                    items[i].OnMouseWheel(currentTop);
                    totalHeight += items[i].Height + 20;
                }
                // The extra 40 on currentTop and 30 on totalHeight add room below the last row;
                // with no rows, both stay at their loop values.
                if (items.Count > 0)
                {
                    currentTop += items[items.Count - 1].Height + 40;
                    totalHeight += 30;
                }
            }
            // Runs outside layoutLock, so the repaint request does not hold the lock.
            contentBox.Invalidate();
        }

        /// <summary>
        /// Draws every row in All mode. In any other mode it draws only rows that overlap the
        /// scroll viewport, then stores the content height in contentBox.TotalHeight.
        /// </summary>
        internal void DrawItems(DrawingContext dc)
        {
            // All mode skips the visibility test and the TotalHeight update.
            if (GetRenderMode() == ChatLayout.ContentPosition.All)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].Draw(dc);
                }
                return;
            }

            // The viewport is read from the ScrollViewer's vertical offset and actual height, and
            // rows are measured from 8 without topOffset.
            ChatPanels.ChatPanel panel = contentBox.contentLayout;
            CPF.Controls.ScrollViewer scroll = panel.GetChatScroll();
            double viewTop = scroll.VerticalOffset;
            double viewBottom = viewTop + scroll.ActualSize.Height;
            int top = 8;
            int drawHeight = 0;
            for (int i = 0; i < items.Count; i++)
            {
                // On the last row, the whole layout is redone and contentBox is invalidated before
                // that row is drawn.
                if (i == items.Count - 1)
                {
                    RelayoutItems();
                }
                currentTop = top + drawHeight;
                // A row is drawn when its top is inside the view, its bottom is inside the view,
                // or it covers the view. With the view at 100 to 400: a row spanning 8 to 128 is
                // drawn by its bottom, one spanning 128 to 448 by its top, and one spanning 50 to
                // 500 because it covers the view.
                bool topVisible = viewTop < currentTop && currentTop < viewBottom;
                int bottom = currentTop + items[i].Height + 20;
                bool bottomVisible = viewTop <= bottom && bottom <= viewBottom;
                bool spansView = viewTop > currentTop && bottom > viewBottom;
                if (topVisible || bottomVisible || spansView)
                {
                    items[i].Draw(dc);
                }
                drawHeight += items[i].Height + 20;
            }
            // For heights 100 and 50, TotalHeight becomes 120 + 70 + 20 = 210, which differs from
            // the 220 that RelayoutItems stores in totalHeight.
            if (items.Count > 0)
            {
                drawHeight += 20;
            }
            contentBox.TotalHeight = drawHeight;
        }

        /// <summary>
        /// Hit-tests the rows in list order and stops at the first whose bounds contain the point.
        /// A newly entered row gets OnMouseMove and becomes hoveredItem.
        /// </summary>
        internal void HandleMouseMove(Point point)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Bounds().Contains(point))
                {
                    // While the pointer stays on the same row, only file and audio rows keep
                    // receiving OnMouseMove; other kinds get it once, when the pointer enters.
                    if (hoveredItem == items[i])
                    {
                        if (items[i] is App.ChatFileTransfer.FileMessageItem)
                        {
                            items[i].OnMouseMove(point);
                        }
                        if (items[i] is VoiceWidgets.AudioMessageControl)
                        {
                            items[i].OnMouseMove(point);
                        }
                        return;
                    }
                    items[i].OnMouseMove(point);
                    hoveredItem = items[i];
                    return;
                }
            }
            // The pointer is over no row, so the last hovered row gets OnMouseUp and the hover
            // state is cleared.
            if (hoveredItem != null)
            {
                hoveredItem.OnMouseUp();
                hoveredItem = null;
            }
        }

        /// <summary>
        /// Dispatches a click to the first row under the point. The right button sets the row's
        /// interaction flag off and the other buttons set it on; the first hit returns, so
        /// overlapping rows never both respond.
        /// </summary>
        internal void HandleMouseButton(MouseButtonEventArgs e)
        {
            Point point = e.Location;
            // Any state other than a pressed right button takes the left-click branch, including
            // clicks with the middle button.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    DrawableSurface.ChatControlBase item = items[i];
                    if (item is ChatMessageBubbles.ChatMessageBubble bubble)
                    {
                        if (bubble.Bounds().Contains(point))
                        {
                            // Each row kind has its own flag (IsInteractive, IsActive,
                            // IsSelected), set to false on right click and true on left click
                            // before OnMouseDown.
                            bubble.IsInteractive = false;
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                    else if (item is App.ChatFileTransfer.FileMessageItem fileItem)
                    {
                        if (fileItem.Bounds().Contains(point))
                        {
                            fileItem.IsInteractive = false;
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                    else if (item is VoiceWidgets.AudioMessageControl audioItem)
                    {
                        if (audioItem.Bounds().Contains(point))
                        {
                            item.OnMouseDown(point);
                            // Audio rows also raise fileOpened with the row's unique id and
                            // message on either button; fileOpened relies on the constructor's
                            // no-op handler, since it is not null-checked.
                            fileOpened.Invoke(audioItem.GetUniqueId(), audioItem.GetMessage());
                            return;
                        }
                    }
                    else if (item is ChatMessageViews.ChatMessageItem imageItem)
                    {
                        if (imageItem.Bounds().Contains(point))
                        {
                            imageItem.IsActive = false;
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                    else if (item is Messaging.Chat.ChatMessageItem cardItem)
                    {
                        if (cardItem.Bounds().Contains(point))
                        {
                            cardItem.IsSelected = false;
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                }
            }
            else
            {
                // Row input panels respond only in this branch, so a right click on a quoted row
                // does nothing.
                for (int i = 0; i < items.Count; i++)
                {
                    DrawableSurface.ChatControlBase item = items[i];
                    if (item is ChatMessageBubbles.ChatMessageBubble bubble)
                    {
                        if (bubble.Bounds().Contains(point))
                        {
                            bubble.IsInteractive = true;
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                    else if (item is App.ChatFileTransfer.FileMessageItem fileItem)
                    {
                        // Unlike the other kinds, every file row passed over in this loop gets
                        // IsInteractive set to true, whether or not the point is inside it.
                        fileItem.IsInteractive = true;
                        if (fileItem.Bounds().Contains(point))
                        {
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                    else if (item is Messaging.Chat.ChatMessageItem cardItem)
                    {
                        if (cardItem.Bounds().Contains(point))
                        {
                            cardItem.IsSelected = true;
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                    else if (item is VoiceWidgets.AudioMessageControl audioItem)
                    {
                        if (audioItem.Bounds().Contains(point))
                        {
                            item.OnMouseDown(point);
                            fileOpened.Invoke(audioItem.GetUniqueId(), audioItem.GetMessage());
                            return;
                        }
                    }
                    else if (item is ChatMessageViews.ChatMessageItem imageItem)
                    {
                        if (imageItem.Bounds().Contains(point))
                        {
                            imageItem.IsActive = true;
                            // A click on the avatar goes to the row itself; anywhere else in the
                            // image row raises imageRequested with the displayed image, and it too
                            // depends on the no-op handler.
                            if (imageItem.avatarBounds.Contains(point))
                            {
                                item.OnMouseDown(point);
                            }
                            else
                            {
                                imageRequested.Invoke(imageItem.GetContentImage());
                            }
                            return;
                        }
                    }
                    else if (item is ChatInputPanels.ChatInputRowPanel rowItem)
                    {
                        if (rowItem.Bounds().Contains(point))
                        {
                            item.OnMouseDown(point);
                            return;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Same compare-and-swap subscription as the other handler methods; fileOpened is raised by
		/// audio clicks in HandleMouseButton.
		/// </summary>
		internal void AddFileOpenedHandler(Action<string, object> handler)
		{
		    Action<string, object> event2;
			Action<string, object> event3 = this.fileOpened;
			do {
				event2 = event3;
				Action<string, object> event4 = (Action<string, object>)System.Delegate.Combine(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.fileOpened, event4, event2);
			} while ((object)event3 != (object)event2);
		}
		
		internal void RemoveFileOpenedHandler(Action<string, object> handler)
		{
		    Action<string, object> event2;
			Action<string, object> event3 = this.fileOpened;
			do {
				event2 = event3;
				Action<string, object> event4 = (Action<string, object>)System.Delegate.Remove(event2, handler);
				event3 = System.Threading.Interlocked.CompareExchange(ref this.fileOpened, event4, event2);
			} while ((object)event3 != (object)event2);
		}

        #endregion

        #region 接受端处理

		/// <summary>
		/// True when at least one file card in projectItems is marked selected;
		/// HandleFileTransStarted sets that mark, so cards for transfers that have started count
		/// here.
		/// </summary>
		public bool IsFileTransfering
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return GetTransferingProjectIDsInCurrentViewer()?.Count > 0;
			}
		}
		
		/// <summary>
		/// Called on the transfer component's thread; it moves the work to the UI thread before any
		/// card is touched.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFileTransStarted(ITransferingProject project)
		{
			uiDispatcher.ActionOnUI<ITransferingProject>(HandleFileTransStarted, project);
		}

		/// <summary>
		/// Wires transfer events with no filter, so this view handles every project.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal void SetFileController(TalkClient.ChatContext<CydebexUser, CydebexGroup, CydebexOrganization> context, IFileOutter outter)
		{
			InitializeFileController(context, outter, null);
		}

		/// <summary>
		/// Wires transfer events so that only projects whose DestUserID equals destUserId are
		/// handled; the filter casts each project to TransferingProject.
		/// </summary>
		internal void SetFileControllerForUser(TalkClient.ChatContext<CydebexUser, CydebexGroup, CydebexOrganization> context, IFileOutter outter, string destUserId)
		{
		    ESBasic.Func<ITransferingProject, bool> destFilter;
			string userId = destUserId;
			if (userId == null)
			{
				// A null id becomes the literal "ErrorParam" before the filter captures it;
				// AddFileTransferItem treats the same literal in SenderID as a cue to read the
				// sender from the Comment instead.
				userId = "ErrorParam";
			}
			destFilter = (ITransferingProject project) => ((TransferingProject)project).DestUserID == userId;
			InitializeFileController(context, outter, destFilter);
		}

        /// <summary>
        /// Stores the context, outter and filter, and subscribes to the outter's events. It must
        /// run before NewFileTransferItem or any event arrives, because those paths use fileOutter
        /// and chatContext; calling it twice subscribes every handler twice.
        /// </summary>
        internal void InitializeFileController(TalkClient.ChatContext<CydebexUser, CydebexGroup, CydebexOrganization> context, IFileOutter outter, ESBasic.Func<ITransferingProject, bool> filter)
        {
            chatContext = context;
            fileOutter = outter;
            projectFilter = filter;
			// Sending and receiving share the started, completed, disrupted and progress handlers.
			// Resumed transfers get a separate handler per direction, and pause is subscribed only
			// on the sending side.
			fileOutter.FileResponseReceived += OnFileResponseReceived;
			fileOutter.FileSendingEvents.FileTransStarted += OnFileTransStarted;
			fileOutter.FileSendingEvents.FileTransCompleted += OnFileTransCompleted;
			fileOutter.FileSendingEvents.FileTransDisruptted += OnFileTransDisruptted;
			fileOutter.FileSendingEvents.FileTransProgress += OnFileTransProgress;
			fileOutter.FileSendingEvents.FileTransPaused += OnFileTransPaused;
			fileOutter.FileSendingEvents.FileResumedTransStarted += OnSendingResumedTransStarted;
            fileOutter.FileReceivingEvents.FileTransStarted += OnFileTransStarted;
            fileOutter.FileReceivingEvents.FileResumedTransStarted += OnReceivingResumedTransStarted;
            fileOutter.FileReceivingEvents.FileTransCompleted += OnFileTransCompleted;
            fileOutter.FileReceivingEvents.FileTransDisruptted += OnFileTransDisruptted;
			fileOutter.FileReceivingEvents.FileTransProgress += OnFileTransProgress;
		}

		/// <summary>
		/// Subscribed in InitializeFileController but has an empty body, so peer accept or reject
		/// responses change nothing here.
		/// </summary>
		private void OnFileResponseReceived(ITransferingProject project, bool agreed)
		{
		}
		
		/// <summary>
		/// 当前文件浏览器中存在的文件传输ID列表
		/// </summary>
		/// <returns></returns>
		public List<string> GetTransferingProjectIDsInCurrentViewer()
		{
			// Collects the Title() of every selected card; IsFileTransfering tests whether this
			// list has any entries.
			List<string> list = new List<string>();
			List<App.ChatFileTransfer.FileMessageItem> itemList = projectItems.GetAllReadonly();
			foreach (App.ChatFileTransfer.FileMessageItem item in itemList)
			{
				if (item.GetSelected())
				{
					list.Add(item.Title());
				}
			}
			return list;
		}
		/// <summary>
		/// Adds a card for an existing transfer project by id. Unknown ids and projects the filter
		/// rejects are ignored, and AddFileTransferItem repeats the filter and skips projects that
		/// already have a card.
		/// </summary>
		public void NewFileTransferItem(string screenKey, string projID, bool isSender, bool dockToBottom)
		{
			ITransferingProject project = fileOutter.GetTransferingProject(projID);

			if (project == null)
			{
				return;
			}

			if (projectFilter != null)
			{
				if (!projectFilter(project))
				{
					return;
				}
			}

			AddFileTransferItem(screenKey, project, isSender, dockToBottom);
		}

		/// <summary>
		/// Unsubscribes the sending and receiving handlers that InitializeFileController attached;
		/// it must be given the same fileOutter, so InitializeFileController must have run first.
		/// </summary>
		public void BeforeDispose()
		{
			fileOutter.FileSendingEvents.FileTransStarted -= OnFileTransStarted;
			fileOutter.FileSendingEvents.FileTransCompleted -= OnFileTransCompleted;
			fileOutter.FileSendingEvents.FileTransDisruptted -= OnFileTransDisruptted;
			fileOutter.FileSendingEvents.FileTransProgress -= OnFileTransProgress;
			fileOutter.FileSendingEvents.FileResumedTransStarted -= OnSendingResumedTransStarted;
			fileOutter.FileSendingEvents.FileTransPaused -= OnFileTransPaused;
			fileOutter.FileReceivingEvents.FileTransStarted -= OnFileTransStarted;
			fileOutter.FileReceivingEvents.FileResumedTransStarted -= OnReceivingResumedTransStarted;
			fileOutter.FileReceivingEvents.FileTransCompleted -= OnFileTransCompleted;
			fileOutter.FileReceivingEvents.FileTransDisruptted -= OnFileTransDisruptted;
			fileOutter.FileReceivingEvents.FileTransProgress -= OnFileTransProgress;
		}
		
		/// <summary>
		/// Resumed receives only refresh a card that already exists; no card is created here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnReceivingResumedTransStarted(ITransferingProject project)
		{
			uiDispatcher.ActionOnUI<ITransferingProject>(HandleReceivingResumedTransStarted, project);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleReceivingResumedTransStarted(ITransferingProject project)
		{
			if (projectFilter != null)
			{
				if (!projectFilter(project))
				{
					return;
				}
			}

			// The card is found through the guid in the project's Comment; fileResumedTransStarted
			// is raised with false as its second argument.
			App.ChatFileTransfer.FileMessageItem item = GetItemByProject(project);

            if (item != null)
            {
                item.ShowUploadingState();
                fileResumedTransStarted?.Invoke(project.ProjectName, false);
			}
		}

		private void OnSendingResumedTransStarted(ITransferingProject project)
		{
			uiDispatcher.ActionOnUI<ITransferingProject>(HandleSendingResumedTransStarted, project);
		}

		/// <summary>
		/// Resumed sends create the card if it is missing, keyed by the Comment guid, then show the
		/// uploading state and raise fileResumedTransStarted with true.
		/// </summary>
		private void HandleSendingResumedTransStarted(ITransferingProject e)
		{
			TransferingProject Project = (TransferingProject)e;

			if (projectFilter != null)
			{
				if(!projectFilter(Project))
				{
					return;
				}
			}

			// The guid serves as both the new card's screen key and the projectItems lookup key.
			string guid = TalkBase.Comment4OfflineFile.ParseGuID(Project.Comment);

			// AddFileTransferItem returns without change when a card for this guid already exists,
			// so a resumed transfer reuses its earlier card.
			AddFileTransferItem(guid, Project, isSender: false, dockToBottom: true);

			App.ChatFileTransfer.FileMessageItem item = GetItemByGuid(guid);

			if (item != null)
            {
                item.ShowUploadingState();
                fileResumedTransStarted?.Invoke(Project.ProjectName, true);
			}
		}
		

		/// <summary>
		/// Creates the card for a newly started transfer and marks it selected, which makes it
		/// count in IsFileTransfering and GetTransferingProjectIDsInCurrentViewer.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleFileTransStarted(ITransferingProject e)
		{
			TransferingProject Project = (TransferingProject)e;
			if(projectFilter != null)
			{
				if(!projectFilter(Project))
				{
					return;
				}
			}

			string guid = TalkBase.Comment4OfflineFile.ParseGuID(Project.Comment);

			// Both the sending and receiving started events reach this point, and the card is
			// always built with isSender false.
			AddFileTransferItem(guid, Project, isSender: false,dockToBottom: true);

			App.ChatFileTransfer.FileMessageItem item = GetItemByGuid(guid);
			if (item != null)
            {
                item.SetSelected(true);
                item.ShowUploadingState();
			}
		}
				
		/// <summary>
		/// Progress is not passed through uiDispatcher; the update runs on whichever thread raises
		/// FileTransProgress.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFileTransProgress(string projectId, ulong totalSize, ulong transferedSize)
		{
			UpdateProgress(projectId, totalSize, transferedSize);
		}

		/// <summary>
		/// Looks up the project again by id and then its card by the Comment guid; unknown projects
		/// or missing cards are ignored.
		/// </summary>
		private void UpdateProgress(string projID, ulong sendedSize, ulong totalSize)
		{
			ITransferingProject project = fileOutter.GetTransferingProject(projID);
			if (project == null)
			{
				return;
			}
			App.ChatFileTransfer.FileMessageItem item = GetItemByProject(project);

            if (item != null)
			{
				item.UpdateDownloadSpeed(sendedSize, totalSize);
			}
		}

		#region 和传输相关的事件处理

		/// <summary>
		/// Marshals a disruption to the UI thread together with its type and cause text.
		/// </summary>
		private void OnFileTransDisruptted(ITransferingProject project, FileTransDisrupttedType disrupttedType, string cause)
		{
			uiDispatcher.ActionOnUI<ITransferingProject, FileTransDisrupttedType, string>(HandleFileTransDisruptted, project, disrupttedType, cause);
		}

		/// <summary>
		/// Shows the disruption on the card and raises fileTransDisruptted; nothing happens if
		/// there is no card for the project.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleFileTransDisruptted(ITransferingProject project, FileTransDisrupttedType disrupttedType, string cause)
		{
			App.ChatFileTransfer.FileMessageItem item = GetItemByProject(project);
			if (item != null)
			{
				// A null cause is replaced by a tip message from FileTransHelper chosen by
				// direction and disruption type; a non-null cause is kept as it is.
				cause = cause ?? ESFramework.Boost.FileTransHelper.GetTipMessage4FileTransDisruptted(project.IsSender, disrupttedType, cause == "传输已取消");
				item.ShowStatusMessage(cause);
				// For this exact cause text, the card is removed from items and relaid out; its
				// projectItems entry stays, so later lookups by guid still return it.
				if (cause == "传输已取消")
				{
					items.Remove(item);

					RelayoutItems();
				}

				fileTransDisruptted?.Invoke(project.ProjectName, project.IsSender, disrupttedType, cause);
			}
		}
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFileTransCompleted(ITransferingProject e)
		{
			uiDispatcher.ActionOnUI<ITransferingProject>(HandleFileTransCompleted, e);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleFileTransCompleted(ITransferingProject e)
		{
			TransferingProject Project = (TransferingProject)e;
			App.ChatFileTransfer.FileMessageItem item = GetItemByProject(Project);

			// Completions for projects without a card, including those the filter rejected when
			// the card would have been added, are ignored.
			if (item != null)
			{
				// Subscribers run before ResetState, so they still see the item in its
				// transferring state. Like the started handler, this runs through uiDispatcher,
				// so the item that the started handler adds is there.
				transferCompleted(Project);
				
				item.ResetState();
			}
		}

		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnFileTransPaused(ITransferingProject project)
		{
			uiDispatcher.ActionOnUI<ITransferingProject>(HandleFileTransPaused, project);
		}
		
		/// <summary>
		/// Shows a fixed status text on the card, then relayouts, because the status text can
		/// change the card's height.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void HandleFileTransPaused(ITransferingProject project)
		{
			App.ChatFileTransfer.FileMessageItem item = GetItemByProject(project);

            if (item != null)
            {
				item.ShowStatusMessage("用户取消传输");

				RelayoutItems();
			}
		}

		#endregion
		
		/// <summary>
		/// Builds and registers a file-transfer card: filter check, skip if a card with the same
		/// guid already exists, wire the card callbacks, resolve the sender's display info, bind
		/// the project, then add the card, raise fileTransStarted, relayout and raise
		/// layoutChanged.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void AddFileTransferItem(string screenKey, ITransferingProject Project, bool isSender, bool dockToBottom, bool fromOnline = false)
		{
            TransferingProject project = (TransferingProject)Project;

            if (projectFilter != null)
            {
                if (!projectFilter(project))
                {
                    return;
                }
            }
            // Duplicate suppression depends on the card's Title() matching the Comment guid, since
            // GetItemByProject searches projectItems by that guid.
            App.ChatFileTransfer.FileMessageItem chatFileItem = GetItemByProject(project);

			if (chatFileItem != null)
            {
                return;
            }

            // fromOnline sets IsAvatarOverridden; only direct callers passing true change it from
            // false.
            chatFileItem = new App.ChatFileTransfer.FileMessageItem(screenKey, contentBox);
            chatFileItem.IsAvatarOverridden = fromOnline;

            // Cancel, open and delete requests from the card go straight to the fileOutter methods
            // below.
            chatFileItem.AddCancelRequested(CancelTransfer);
            chatFileItem.AddOpenRequested(ReceiveFile);
            chatFileItem.AddDeleteRequested(RejectFile);

			chatFileItem.AddTransferClicked(OnTransferClicked);

			UserModels.ChatUser userInfo = new UserModels.ChatUser();
			userInfo.SetIsOnline(project.IsSender);
			// When SenderID holds the "ErrorParam" literal, the sender id is parsed out of the
			// project's Comment instead.
			string userId = project.SenderID == "ErrorParam" ? TalkBase.Comment4OfflineFile.ParseUserID(project.Comment) : project.SenderID; 
			// Only the part after the hash is used as the user key. GetUser's result is
			// dereferenced directly, so the sender must be known to the talk directory.
			var user = chatContext.GetTalkDirectory().GetUser(Utilities.UiResources.GetSegmentAfterHash(userId));
			userInfo.HeadImg = Assets.AvatarCache.GetHeadImage(user);
			userInfo.DisplayName = user.DisplayName;
			userInfo.SetPresence(GetViewMode());
			userInfo.SetSignature(user.ID);

			chatFileItem.BindTransfer(project, isSender, dockToBottom, userInfo);

			// Registered under Title() before being added to items, so lookups can find the card
			// as soon as it is visible.
			projectItems.Add(chatFileItem.Title(), chatFileItem);

			lock (itemsLock)
			{
				items.Add(chatFileItem);
			}

			fileTransStarted?.Invoke(project.ProjectName, project.IsSender);

            RelayoutItems();
            // layoutChanged is invoked without a null check and depends on the constructor's no-op
            // handler.
            layoutChanged();
        }

        /// <summary>
        /// Builds a static file card from record data (id, name, length) rather than from a live
        /// project. It is registered in both projectItems and items, and relayout can be deferred.
        /// </summary>
        private void AddFileItem(string screenKey, bool isMine, string senderId, string fileName, string fileId, ulong fileLength, bool isOffline, bool relayout = true)
        {
            App.ChatFileTransfer.FileMessageItem ChatFileItem = new App.ChatFileTransfer.FileMessageItem(screenKey, contentBox);
            ChatFileItem.IsAvatarOverridden = isOffline;
            UserModels.ChatUser PersonInfo = new UserModels.ChatUser();
            PersonInfo.SetIsOnline(isMine);
            var userBase = chatContext.GetTalkDirectory().GetUser(Utilities.UiResources.GetSegmentAfterHash(senderId));
            PersonInfo.HeadImg = Assets.AvatarCache.GetHeadImage(userBase);
            PersonInfo.DisplayName = userBase.DisplayName;
			PersonInfo.SetPresence(GetViewMode());
			PersonInfo.SetSignature(userBase.ID);
            // A length of zero is passed as null, so the card treats the size as unknown instead
            // of showing 0.
            if (fileLength != 0)
                ChatFileItem.BindFile(fileId, fileName, PersonInfo, fileLength);
            else
                ChatFileItem.BindFile(fileId, fileName, PersonInfo, null);
            // When the card finishes downloading, OnFileDownloaded writes the URL and size back to
            // the stored chat record.
            ChatFileItem.AddDownloadCompleted(OnFileDownloaded);
            projectItems.Add(ChatFileItem.Title(), ChatFileItem);
            // This add does not take itemsLock, unlike the other add paths.
            items.Add(ChatFileItem);
            if (relayout)
                RelayoutItems();
        }

        /// <summary>
        /// Updates the persisted record for chatMsgId with the downloaded file's URL and size, in
        /// two separate calls.
        /// </summary>
        private void OnFileDownloaded(string chatMsgId, string fileUrl, ulong fileLength)
        {
            Client2.AppServices.GetChatContext().ChatRecordPersister().UpdateRecordSourceFileUrl(chatMsgId, fileUrl);
            Client2.AppServices.GetChatContext().ChatRecordPersister().UpdateRecordSourceFileSize(chatMsgId, fileLength);
        }

        /// <summary>
        /// Forwards a card's transfer click to transferClicked; the card argument is not used.
        /// </summary>
        private void OnTransferClicked(ITransferingProject project, App.ChatFileTransfer.FileMessageItem ReceiveItem)
        {
            if (transferClicked != null)
            {
                transferClicked(project);
            }
        }

        /// <summary>
        /// Maps a project to its card through the guid parsed from its Comment; a null project
        /// gives null.
        /// </summary>
        private App.ChatFileTransfer.FileMessageItem GetItemByProject(ITransferingProject e)
        {
            if (e == null)
            {
                return null;
            }
            TransferingProject Project = (TransferingProject)e;
            string guid = TalkBase.Comment4OfflineFile.ParseGuID(Project.Comment);
            return GetItemByGuid(guid);
        }

		/// <summary>
		/// Returns the card registered under this guid in projectItems.
		/// </summary>
		private App.ChatFileTransfer.FileMessageItem GetItemByGuid(string guid)
		{
			return projectItems.Get(guid);
		}

		/// <summary>
		/// Forwards only the project id to fileOutter.RejectFile.
		/// </summary>
		private void RejectFile(string projID)
		{
			fileOutter.RejectFile(projID);
		}

		/// <summary>
		/// Starts receiving into downloadingDirectory; the card and autoRemove arguments do not
		/// reach fileOutter.
		/// </summary>
		private void ReceiveFile(App.ChatFileTransfer.FileMessageItem item, string projID, bool autoRemove, string downloadingDirectory)
		{
			fileOutter.BeginReceiveFile(projID, downloadingDirectory);
		}

		/// <summary>
		/// Cancels by project id; the card and autoRemove arguments are not used, and the card
		/// itself is updated later by the disruption event.
		/// </summary>
		private void CancelTransfer(App.ChatFileTransfer.FileMessageItem item, string projID, bool autoRemove)
		{
			fileOutter.CancelTransfering(projID);
		}

        #endregion
    }
}
