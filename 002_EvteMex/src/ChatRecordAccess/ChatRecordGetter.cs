/*
 * Reads pages of chat history from the server for the IChatRecordGetter interface. The overloads
 * that take a ChatRecordTimeScope build a request contract, serialize it, send it through the
 * engine's CustomizeOutter.Query under a message code taken from infoTypes, and deserialize the
 * reply into a ChatRecordPage. The engine and the code table are given at construction and only
 * read afterwards.
 */
namespace ChatRecordAccess
{
    using System.Collections.Generic;

    using ESBasic;
    using ESBasic.Loggers;
    using ESBasic.Security;
    using ESPlus.Serialization;

    using TalkBase;

    /// <summary>
    /// 聊天记录获得。
    /// </summary>
    internal class ChatRecordGetter : TalkBase.IChatRecordGetter
    {
        //底层引擎。
        private ESPlus.Rapid.IRapidPassiveEngine engine;
        /// <summary>
        /// Supplies the numeric message codes that select which server query handles each request,
        /// such as GetChatRecordPage and GetGroupChatRecordPage.
        /// </summary>
        private TalkBase.TalkBaseInfoTypes infoTypes;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public ChatRecordGetter(ESPlus.Rapid.IRapidPassiveEngine engine, TalkBase.TalkBaseInfoTypes infoTypes)
        {
            this.engine = engine;
            this.infoTypes = infoTypes;
        }

        #region IChatRecordGetter 成员

        public List<TalkBase.ChatMessageRecord> GetChatRecordList4Load(string myID, string friendID, string lastID, int count)
        {
            return null;
        }

        public List<TalkBase.ChatMessageRecord> GetChatRecordList4Load(string groupID, string lastID, int count)
        {
            return null;
        }

        public TalkBase.ChatRecordPage GetChatRecordPage(TalkBase.ChatRecordTimeScope timeScope, string myID, string friendID, int pageSize, int pageIndex)
        {
            // The contract carries the time scope, both user IDs and the paging values; pageIndex
            // and pageSize are passed through without any range check here.
            TalkBase.GetChatRecordPageContract contract = new TalkBase.GetChatRecordPageContract(timeScope, myID, friendID, pageSize, pageIndex);
            byte[] info = ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<TalkBase.GetChatRecordPageContract>(contract);

            // Blocks on the server's reply; the result is whatever bytes the handler for this code
            // returns.
            byte[] result = this.engine.CustomizeOutter.Query(this.infoTypes.GetChatRecordPage, info);

            // The whole reply is expected to be one serialized ChatRecordPage starting at offset
            // 0.
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<TalkBase.ChatRecordPage>(result, 0);
        }

        public TalkBase.ChatRecordPage GetChatRecordPage(ESBasic.DateTimeScope timeScope, string myID, string friendID, int pageSize, int pageIndex)
        {
            throw null;
        }

        public TalkBase.ChatRecordPage GetGroupChatRecordPage(TalkBase.ChatRecordTimeScope timeScope, string groupID, int pageSize, int pageIndex)
        {
            // Same as the one-to-one page query, but the contract names a group instead of two
            // users, and the group page code from infoTypes is used.
            TalkBase.GetGroupChatRecordPageContract contract = new TalkBase.GetGroupChatRecordPageContract(timeScope, groupID, pageSize, pageIndex);

            byte[] result = this.engine.CustomizeOutter.Query(this.infoTypes.GetGroupChatRecordPage, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<TalkBase.GetGroupChatRecordPageContract>(contract));
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<TalkBase.ChatRecordPage>(result, 0);
        }

        public TalkBase.ChatRecordPage GetGroupChatRecordPage(ESBasic.DateTimeScope timeScope, string groupID, int pageSize, int pageIndex)
        {
            throw null;
        }
        #endregion
    }
}
