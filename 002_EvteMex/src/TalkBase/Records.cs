/*
 * Holds the message data the chat code passes around and stores: text with emotions, chat records,
 * recent-conversation previews, paged results, offline messages and the organisation tree. A text
 * message's emotions move from a ChatBoxContent2 dictionary into the record's EmotionString
 * through EmotionsToString, and come back through GetEmotionDic and GetChatBoxContent2, so the two
 * formats must agree. LastWordsRecord is built from a stored record to preview it, and the page
 * classes carry one slice of a larger result together with its total. OrganizationManager keeps
 * its items by ID under one lock and raises its events after each change, once the lock is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TalkBase
{
    /// <summary>
    /// Text with emotions in it: each emotion stands in Text as one placeholder character, at a
    /// position kept in NonTextItemPositions, with its emotion index in NonTextItemDictionary.
    /// </summary>
    public class ChatBoxContent2
    {
        public const char Placeholder = ' ';

        /// <summary>
        /// Every constructor ends up here, so Text is never null after construction and both
        /// collections exist before AddEmotion runs.
        /// </summary>
        public ChatBoxContent2()
        {
            this.Text = "";
            this.NonTextItemPositions = new List<uint>();
            this.NonTextItemDictionary = new Dictionary<uint, uint>();
        }

        public ChatBoxContent2(string text) : this()
        {
            // A null text becomes empty, which IsEmpty then treats as having no text.
            this.Text = text ?? "";
        }

        public ChatBoxContent2(string text, Dictionary<uint, uint> emotions) : this(text)
        {
            // A null dictionary just means a text without emotions; each pair goes through
            // AddEmotion so the position list stays sorted.
            if (emotions != null)
            {
                foreach (KeyValuePair<uint, uint> pair in emotions)
                {
                    this.AddEmotion(pair.Key, pair.Value);
                }
            }
        }

        public string Text { get; set; }
        public List<uint> NonTextItemPositions { get; set; }
        public Dictionary<uint, uint> NonTextItemDictionary { get; set; }

        /// <summary>
        /// A new position is appended and the list re-sorted, so NonTextItemPositions stays
        /// ascending with no duplicates; for a position already known, only its emotion index is
        /// replaced. Example: positions [2, 9] and AddEmotion(5, 12) give [2, 5, 9], with 5 mapped
        /// to 12.
        /// </summary>
        public void AddEmotion(uint position, uint emotionIndex)
        {
            if (!this.NonTextItemDictionary.ContainsKey(position))
            {
                this.NonTextItemPositions.Add(position);
                this.NonTextItemPositions.Sort();
            }
            this.NonTextItemDictionary[position] = emotionIndex;
        }

        /// <summary>
        /// True only when there is neither text nor any emotion; an emotion with empty text still
        /// counts as content.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(this.Text) && this.NonTextItemPositions.Count == 0;
        }
    }

    /// <summary>
    /// One chat message as it is sent, stored and shown. ChatMessageType: 0 text, 1 image,
    /// 2 file, 3 voice, 4 card.
    /// </summary>
    public class ChatMessageRecord
    {
        public ChatMessageRecord()
        {
            // A fresh GUID in the N format, 32 hex digits without hyphens, is the record's key in
            // the store; NeedDisplay starts true so new records appear in history pages, and
            // OccureTime is the local time of creation.
            this.GUID = Guid.NewGuid().ToString("N");
            this.OccureTime = DateTime.Now;
            this.NeedDisplay = true;
        }

        /// <summary>A message with a file: an image, a file, a voice message or a card.</summary>
        public ChatMessageRecord(string speakerID, string audienceID, bool isGroupChat, int chatMessageType, string sourceFileUrl, string thumbnailUrl) : this()
        {
            this.SpeakerID = speakerID;
            this.AudienceID = audienceID;
            this.IsGroupChat = isGroupChat;
            this.ChatMessageType = chatMessageType;
            this.SourceFileUrl = sourceFileUrl;
            this.ThumbnailUrl = thumbnailUrl;
        }

        /// <summary>A text message, with its emotions.</summary>
        public ChatMessageRecord(string speakerID, string audienceID, ChatBoxContent2 content, bool isGroupChat) : this()
        {
            this.SpeakerID = speakerID;
            this.AudienceID = audienceID;
            this.IsGroupChat = isGroupChat;
            this.ChatMessageType = 0;
            // content must not be null: its Text is copied here and its emotions are flattened
            // into EmotionString.
            this.ContentString = content.Text;
            this.EmotionString = EmotionsToString(content.NonTextItemDictionary);
        }

        public string GUID { get; set; }
        public string SpeakerID { get; set; }
        public string AudienceID { get; set; }
        public bool IsGroupChat { get; set; }
        public int ChatMessageType { get; set; }
        public string ContentString { get; set; }
        /// <summary>The emotions of a text message, as "position:index" pairs joined by ','.</summary>
        public string EmotionString { get; set; }
        public string SourceFileUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public long SourceFileSize { get; set; }
        public DateTime OccureTime { get; set; }
        /// <summary>1 when the message is burnt after reading.</summary>
        public int IsSnapchat { get; set; }
        public string QuoteMessage { get; set; }
        /// <summary>The IDs of the members a group message mentions, joined by ','.</summary>
        public string AtMemberIDs { get; set; }
        public bool NeedDisplay { get; set; }

        public bool IsSnapchat2 { get { return this.IsSnapchat == 1; } }
        public bool IsGroupChat2 { get { return this.IsGroupChat; } }

        /// <summary>
        /// Rebuilds the emotion map from EmotionString. Example: "3:12,7:5" maps 3 to 12 and 7 to
        /// 5. Pieces without exactly one ':' are skipped, a repeated position keeps the last index,
        /// and a non-numeric part makes uint.Parse throw a FormatException.
        /// </summary>
        public Dictionary<uint, uint> GetEmotionDic()
        {
            Dictionary<uint, uint> dic = new Dictionary<uint, uint>();
            if (string.IsNullOrEmpty(this.EmotionString))
            {
                return dic;
            }
            foreach (string pair in this.EmotionString.Split(','))
            {
                string[] p = pair.Split(':');
                if (p.Length == 2)
                {
                    dic[uint.Parse(p[0])] = uint.Parse(p[1]);
                }
            }
            return dic;
        }

        /// <summary>
        /// Turns a stored text message back into the editing form; the emotion positions are sorted
        /// again as AddEmotion adds them.
        /// </summary>
        public ChatBoxContent2 GetChatBoxContent2()
        {
            return new ChatBoxContent2(this.ContentString, this.GetEmotionDic());
        }

        /// <summary>The text with each emotion's placeholder replaced by the given text.</summary>
        public string GetTextWithPicPlaceholder(string placeholder)
        {
            // Walks the text one character at a time and swaps each character at an emotion
            // position for the placeholder. Example: "a b" with an emotion at 1 and placeholder
            // "[x]" gives "a[x]b". Positions at or past the end of the text have no effect, and a
            // null content is treated as empty.
            string text = this.ContentString ?? "";
            List<uint> positions = new List<uint>(this.GetEmotionDic().Keys);
            positions.Sort();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                sb.Append(positions.Contains((uint)i) ? placeholder : text[i].ToString());
            }
            return sb.ToString();
        }

        private static string EmotionsToString(Dictionary<uint, uint> emotions)
        {
            // An empty dictionary yields an empty string, which GetEmotionDic reads back as no
            // emotions.
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<uint, uint> pair in emotions)
            {
                pairs.Add(pair.Key + ":" + pair.Value);
            }
            return string.Join(",", pairs);
        }
    }

    /// <summary>The last message of a conversation, as the recent list shows it.</summary>
    public class LastWordsRecord
    {
        public LastWordsRecord()
        {
            this.SpeakTime = DateTime.Now;
        }

        public LastWordsRecord(ChatMessageRecord record) : this()
        {
            this.SpeakerID = record.SpeakerID;
            this.AudienceID = record.AudienceID;
            this.IsGroup = record.IsGroupChat;
            this.ChatMessageType = record.ChatMessageType;
            // Only text messages get a preview string, with each emotion replaced by a fixed
            // marker; for other types the content stays null and the type alone describes the
            // message.
            this.ChatContentString = record.ChatMessageType == 0 ? record.GetTextWithPicPlaceholder("[图片]") : null;
            this.IsSnapchat = record.IsSnapchat2;
            // Overrides the current time set by the chained constructor, so the preview carries
            // the message's own time.
            this.SpeakTime = record.OccureTime;
        }

        /// <summary>
        /// A text preview with no record behind it; SpeakTime stays the time of construction.
        /// </summary>
        public LastWordsRecord(string speakerID, string audienceID, bool isGroup, string text) : this()
        {
            this.SpeakerID = speakerID;
            this.AudienceID = audienceID;
            this.IsGroup = isGroup;
            this.ChatMessageType = 0;
            this.ChatContentString = text;
        }

        public LastWordsRecord(string speakerID, string audienceID, bool isGroup, int chatMessageType) : this()
        {
            this.SpeakerID = speakerID;
            this.AudienceID = audienceID;
            this.IsGroup = isGroup;
            this.ChatMessageType = chatMessageType;
        }

        public string SpeakerID { get; set; }
        public string AudienceID { get; set; }
        public bool IsGroup { get; set; }
        public int ChatMessageType { get; set; }
        public string ChatContentString { get; set; }
        public bool IsSnapchat { get; set; }
        public DateTime SpeakTime { get; set; }
    }

    /// <summary>One page of chat history and how many records there are in all.</summary>
    public class ChatRecordPage
    {
        public ChatRecordPage()
        {
            this.Content = new List<ChatMessageRecord>();
        }

        /// <summary>
        /// Content is kept as given, not copied.
        /// </summary>
        public ChatRecordPage(int totalCount, int pageIndex, List<ChatMessageRecord> content)
        {
            this.TotalCount = totalCount;
            this.PageIndex = pageIndex;
            this.Content = content;
        }

        public int TotalCount { get; set; }
        public int PageIndex { get; set; }
        public List<ChatMessageRecord> Content { get; set; }
    }

    /// <summary>Tells the sender that a burn-after-reading message was read.</summary>
    public class SnapchatMessageRead
    {
        public string GUID { get; set; }
        public string SourceCreatorID { get; set; }
    }

    /// <summary>A message kept by the server while its receiver was offline.</summary>
    public class OfflineMessage
    {
        public string SourceUserID { get; set; }
        public string GroupID { get; set; }
        public int InformationType { get; set; }
        public byte[] Information { get; set; }
        public string Tag { get; set; }
        public DateTime TimeTransfer { get; set; }
    }

    public class GroupOfflineMessage
    {
        public GroupOfflineMessage()
        {
            this.OfflineMessages = new List<OfflineMessage>();
        }

        public string GroupID { get; set; }
        public List<OfflineMessage> OfflineMessages { get; set; }
    }

    /// <summary>One page of a user search.</summary>
    public class UserPage<TUser>
    {
        public UserPage()
        {
            this.UserList = new List<TUser>();
        }

        public int TotalEntityCount { get; set; }
        public List<TUser> UserList { get; set; }
    }

    /// <summary>One page of a group search.</summary>
    public class GroupPage<TGroup>
    {
        public GroupPage()
        {
            this.GroupList = new List<TGroup>();
        }

        public int TotalEntityCount { get; set; }
        public List<TGroup> GroupList { get; set; }
    }

    /// <summary>The organisation tree as the server hands it over, with its version.</summary>
    public class OrganizationBag<TOrgItem>
    {
        public OrganizationBag()
        {
            this.ItemList = new List<TOrgItem>();
        }

        public OrganizationBag(List<TOrgItem> itemList, int version)
        {
            this.ItemList = itemList;
            this.Version = version;
        }

        public List<TOrgItem> ItemList { get; set; }
        public int Version { get; set; }
    }

    /// <summary>The organisation items by ID.</summary>
    public class OrganizationManager<TOrgItem> where TOrgItem : IOrgItem
    {
        /// <summary>
        /// After construction, every access to items goes through locker.
        /// </summary>
        private readonly Dictionary<string, TOrgItem> items = new Dictionary<string, TOrgItem>();
        private readonly object locker = new object();

        public OrganizationManager()
        {
        }

        /// <summary>
        /// A later item with a repeated ID replaces the earlier one; no lock is taken because the
        /// object is not yet shared.
        /// </summary>
        public OrganizationManager(List<TOrgItem> itemList, int version)
        {
            foreach (TOrgItem item in itemList)
            {
                this.items[item.ID] = item;
            }
            this.Version = version;
        }

        public int Version { get; set; }

        public TOrgItem Get(string id)
        {
            lock (this.locker)
            {
                TOrgItem item;
                // A null ID is looked up as the empty string, so Get does not throw on null; an
                // unknown ID returns the default of TOrgItem.
                this.items.TryGetValue(id ?? "", out item);
                return item;
            }
        }

        public event ESBasic.CbGeneric<TOrgItem> OrgItemAdded;
        public event ESBasic.CbGeneric<TOrgItem> OrgItemChanged;
        public event ESBasic.CbGeneric<string> OrgItemDeleted;

        public void AddOrgItem(TOrgItem item)
        {
            lock (this.locker)
            {
                this.items[item.ID] = item;
            }
            // The event is raised after the lock is released, so handlers run without holding it
            // and may call back into Get or GetItems.
            if (this.OrgItemAdded != null)
            {
                this.OrgItemAdded(item);
            }
        }

        public void UpdateOrgItem(TOrgItem item)
        {
            lock (this.locker)
            {
                this.items[item.ID] = item;
            }
            if (this.OrgItemChanged != null)
            {
                this.OrgItemChanged(item);
            }
        }

        public void DeleteOrgItem(string id)
        {
            lock (this.locker)
            {
                this.items.Remove(id);
            }
            // OrgItemDeleted fires even when the ID was not present.
            if (this.OrgItemDeleted != null)
            {
                this.OrgItemDeleted(id);
            }
        }

        public List<TOrgItem> GetItems()
        {
            lock (this.locker)
            {
                // A copy, so callers can iterate it while other threads change the manager.
                return new List<TOrgItem>(this.items.Values);
            }
        }

        /// <summary>The names from the root down to the item, such as "Company/Sales/East"; empty for an unknown ID.</summary>
        public string GetOrgFullName(string id)
        {
            List<string> names = new List<string>();
            // Climbs from the item through ParentID, putting each name in front; it stops at a
            // null ParentID, at a parent that is not known, or after 64 names, which keeps a
            // parent cycle from looping forever. Example: item A whose parent is B, with B having
            // no parent, gives "B/A".
            for (TOrgItem item = this.Get(id); item != null && names.Count < 64; item = item.ParentID == null ? default(TOrgItem) : this.Get(item.ParentID))
            {
                names.Insert(0, item.DisplayName);
            }
            return string.Join("/", names);
        }
    }
}
