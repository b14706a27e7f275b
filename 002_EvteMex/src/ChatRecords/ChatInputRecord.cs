/*
 * Holds one chat message's user name, text, record GUID, input items and message type, mostly
 * through plain getter and setter pairs. The message type is the only value not read straight from
 * a field. Each call to GetMessageType looks up the stored record by the current GUID, so the GUID
 * given to the constructor or to SetRecordGuid decides which record supplies the type.
 */
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Shapes;
using TalkBase;
using EvteMex.Flat.Linux.Controls;

namespace ChatRecords
{
    /// <summary>
    /// 聊天的消息
    /// </summary>
    internal class ChatInputRecord
    {
        #region 属性

        /// <summary>
        /// 用户名
        /// </summary>
        private string userName;

        /// <summary>
        /// 消息的文本
        /// </summary>
        private string messageText;

        /// <summary>
        /// Cached message type. It starts at 0 and is written only by GetMessageType.
        /// </summary>
        private long _messageType;

        /// <summary>
        /// Null until SetInputItems is called. The getter returns this same list instance, not a
        /// copy.
        /// </summary>
        private List<ICydebexChatInputItem> inputItems;

        /// <summary>
        /// 消息的唯一主键ID
        /// </summary>
        private string recordGuid;

        public string GetUserName()
        {
            return this.userName;
        }

        public void SetUserName(string name)
        {
            this.userName = name;
        }

        /// <summary>
        /// 消息的类型
        /// </summary>
        internal long GetMessageType()
        {
            // Re-reads the persisted record on every call and caches its type. If the lookup
            // yields null, the previously cached value (initially 0) is kept and returned.
            this._messageType = Client2.AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(this.GetRecordGuid())?.ChatMessageType ?? this._messageType;
            return this._messageType;
        }

        internal List<ICydebexChatInputItem> GetInputItems()
        {
            return this.inputItems;
        }

        internal void SetInputItems(List<ICydebexChatInputItem> items)
        {
            this.inputItems = items;
        }

        public string GetMessageText()
        {
            return this.messageText;
        }

        public void SetMessageText(string text)
        {
            this.messageText = text;
        }

        public string GetRecordGuid()
        {
            return this.recordGuid;
        }

        public void SetRecordGuid(string guid)
        {
            this.recordGuid = guid;
        }

        #endregion

        #region 构造器

        public ChatInputRecord(string id, string u, string m)
        {
            this.userName = string.Empty;
            this.messageText = string.Empty;
            this.SetRecordGuid(id);
            this.userName = u;
            this.messageText = m;
        }

        #endregion

        public override string ToString()
        {
            // Joins the GUID, user name and message text, putting between them two strings fetched
            // from Resources.StringDecryptor.
            return this.GetRecordGuid() + Resources.StringDecryptor.GetStringAt(1474) + this.userName + Resources.StringDecryptor.GetStringAt(6208) + this.messageText;
        }
    }
}
