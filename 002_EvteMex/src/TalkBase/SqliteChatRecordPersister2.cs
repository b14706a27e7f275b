/*
 * Stores chat records in a SQLite file through DataRabbit and answers the history window's paged
 * queries. The constructor prepares the connection factory and creates the table once; each method
 * then opens a new transaction scope through NewAccesser and works on ChatMessageRecord rows by
 * GUID. The two page queries build their filter trees from Conditions, which adds the shared
 * rules, and hand them to GetPage, which fetches one page together with its total.
 */
using System;
using System.Collections.Generic;
using DataRabbit;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;
using DataRabbit.DBAccessing.ORM;

namespace TalkBase
{
    /// <summary>
    /// The chat records of the logged-in user in a SQLite file, through DataRabbit: one table of
    /// ChatMessageRecord keyed by GUID, created with the file. Page 0 holds the newest records; each
    /// page is oldest first, as the history window shows it.
    /// </summary>
    public class SqliteChatRecordPersister2 : ISqliteChatRecordPersister
    {
        /// <summary>The message type that pages of every type ask for.</summary>
        private const int AllTypes = 100;

        private TransactionScopeFactory factory;

        public SqliteChatRecordPersister2(string sqliteFilePath)
        {
            // Initialize must run before any scope is opened; the table is made with "if not
            // exists", so opening an existing file keeps its records. Its columns mirror the
            // properties of ChatMessageRecord.
            this.factory = new TransactionScopeFactory();
            this.factory.DataConfiguration = new SqliteDataConfiguration { DataBaseName = sqliteFilePath };
            this.factory.Initialize();
            this.factory.NewTransactionScope().NewRelationAccesser().DoCommand("create table if not exists ChatMessageRecord (GUID text primary key, SpeakerID text, AudienceID text, IsGroupChat integer, ChatMessageType integer, ContentString text, EmotionString text, SourceFileUrl text, ThumbnailUrl text, SourceFileSize integer, OccureTime datetime, IsSnapchat integer, QuoteMessage text, AtMemberIDs text, NeedDisplay integer)");
        }

        /// <summary>
        /// Each call opens its own transaction scope, so no accesser is shared between calls.
        /// </summary>
        private IOrmAccesser<ChatMessageRecord> NewAccesser()
        {
            return this.factory.NewTransactionScope().NewOrmAccesser<ChatMessageRecord>();
        }

        public void InsertChatMessageRecord(ChatMessageRecord record)
        {
            IOrmAccesser<ChatMessageRecord> accesser = this.NewAccesser();
            // A GUID already stored is left as it is, so inserting the same record twice keeps the
            // first copy and raises no primary key error.
            if (accesser.GetOne(record.GUID) == null)
            {
                accesser.Insert(record);
            }
        }

        public ChatMessageRecord GetChatMessageRecord4GUID(string guid)
        {
            return this.NewAccesser().GetOne(guid);
        }

        public void UpdateRecordSourceFileUrl(string guid, string url)
        {
            this.NewAccesser().Update(new ColumnUpdating("SourceFileUrl", url), new Filter("GUID", guid));
        }

        public void UpdateRecordSourceFileSize(string guid, ulong size)
        {
            // The column holds a signed integer; a size above long.MaxValue wraps to a negative
            // value in an unchecked context.
            this.NewAccesser().Update(new ColumnUpdating("SourceFileSize", (long)size), new Filter("GUID", guid));
        }

        public void DeleteChatRecord4GUID(string guid)
        {
            this.NewAccesser().Delete(guid);
        }

        public void SetChatRecordNoDisplay(string guid)
        {
            // The record stays retrievable by GUID but drops out of every page, since Conditions
            // asks for NeedDisplay true.
            this.NewAccesser().Update(new ColumnUpdating("NeedDisplay", false), new Filter("GUID", guid));
        }

        public string GetLastGUID4ChatRecord(bool isGroupChat)
        {
            // Asks for a single record sorted on OccureTime the same way GetPage sorts, newest
            // first.
            List<ChatMessageRecord> last = this.NewAccesser().GetMuch(new SimpleFilterTree(new Filter("IsGroupChat", isGroupChat)), 1, new Orderby("OccureTime", false));
            return last.Count == 0 ? null : last[0].GUID;
        }

        /// <summary>The one-to-one records between myID and friendID; type 100 takes every type, text filters the content.</summary>
        public ChatRecordPage GetChatRecordPage4Type(int chatMessageType, string myID, string friendID, int pageSize, int pageIndex, string text)
        {
            // Matches messages in either direction between the two users; it is joined with AND to
            // the common conditions.
            IFilterTree between = new ComplexFilterTree(LogicType.Or,
                new SimpleFilterTree(new Filter("SpeakerID", myID), new Filter("AudienceID", friendID)),
                new SimpleFilterTree(new Filter("SpeakerID", friendID), new Filter("AudienceID", myID)));
            return this.GetPage(new ComplexFilterTree(LogicType.And, new SimpleFilterTree(this.Conditions(false, chatMessageType, text)), between), pageSize, pageIndex);
        }

        public ChatRecordPage GetGroupChatRecordPage4Type(int chatMessageType, string groupID, int pageSize, int pageIndex, string text)
        {
            List<Filter> filters = this.Conditions(true, chatMessageType, text);
            filters.Add(new Filter("AudienceID", groupID));
            return this.GetPage(new SimpleFilterTree(filters), pageSize, pageIndex);
        }

        private List<Filter> Conditions(bool isGroupChat, int chatMessageType, string text)
        {
            List<Filter> filters = new List<Filter>();
            filters.Add(new Filter("IsGroupChat", isGroupChat));
            filters.Add(new Filter("NeedDisplay", true));
            // Any other value narrows the page to that single message type.
            if (chatMessageType != AllTypes)
            {
                filters.Add(new Filter("ChatMessageType", chatMessageType));
            }
            if (!string.IsNullOrEmpty(text))
            {
                // The text is wrapped for a substring match: "lunch" becomes "%lunch%". A '%' or
                // '_' in the text acts as a LIKE wildcard.
                filters.Add(new Filter("ContentString", "%" + text + "%", ComparisonOperators.Like));
            }
            return filters;
        }

        private ChatRecordPage GetPage(IFilterTree tree, int pageSize, int pageIndex)
        {
            int count;
            // A page size of zero or less becomes 1; count receives the number of matching records
            // across all pages.
            ChatMessageRecord[] records = this.NewAccesser().GetPage(tree, Math.Max(pageSize, 1), pageIndex, "OccureTime", false, out count);
            // Turns the newest-first page around so it reads oldest first. Example: with 45
            // matches and pageSize 20, page 0 holds the 20 newest records, the oldest of them
            // first.
            Array.Reverse(records);
            return new ChatRecordPage(count, pageIndex, new List<ChatMessageRecord>(records));
        }
    }
}
