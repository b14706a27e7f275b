/*
 * Generic client-side context that builds and then exposes the parts of a chat session: the
 * engine, a local record persister, a remote ChatRecordGetter, the contact store, TalkService,
 * optional DES encryption, a logger and a customize handler. The constructor sets up a no-op
 * logger, the object manager and the customize handler, so those work at once; the other parts
 * stay null until Initialize runs. Initialize creates the persister and encryption before
 * TalkService, which receives them, and attaches the customize handler last, passing this context.
 * The accessors return the stored references without rebuilding anything.
 */
namespace TalkClient
{
    using OMCS.Passive;

    internal class ChatContext<TUser, TGroup, TOrgItem> : ClientContext.IClientContext
        where TUser : class, TalkBase.IUser, new()
        where TGroup : TalkBase.IGroup, new()
        where TOrgItem : TalkBase.IOrgItem, new()
    {
        /// <summary>
        /// 聊天记录文件是否不存在。
        /// </summary>
        internal bool IsRecordFileMissing;


        /// <summary>
        /// 消息加密系统。
        /// </summary>
        private ESBasic.Security.DesEncryption encryption;

        /// <summary>
        /// 日志。
        /// </summary>
        private ESBasic.Loggers.IAgileLogger logger;

        //客户端身份标识。
        internal string currentUserId;

        /// <summary>
        /// 本地消息存储器。
        /// </summary>
        private TalkBase.ISqliteChatRecordPersister chatRecordPersister;

        /// <summary>
        /// 远程消息存储器。
        /// </summary>
        private TalkBase.IChatRecordGetter chatRecordGetter;

        //底层被动通信引擎。
        private ESPlus.Rapid.IRapidPassiveEngine rapidEngine;


        /// <summary>
        /// 即时消息网络模块。
        /// </summary>
        private ChatClient.TalkService<TUser, TGroup, TOrgItem> session;

        /// <summary>
        /// Filled in Initialize with a RemoteContactProvider, then handed to TalkService.
        /// </summary>
        private TalkClient.Contacts.ContactStoreBase<TUser, TGroup, TOrgItem> contactStore;

        private TalkBase.TalkBaseInfoTypes infoTypes;

        /// <summary>
        /// Created in the constructor but only attached in Initialize; GetOrgTreeLoader returns it.
        /// </summary>
        private TalkClient.Customize.TalkCustomizeHandler<TUser, TGroup, TOrgItem> customizeHandler;


        /// <summary>
        /// 自定义对象管理器
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, object> objectManager;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public ChatContext()
        {
            // Stays null unless Initialize gets a non-empty encryption key from the helper.
            this.encryption = null;
            // A no-op logger, so logging calls before Initialize, or with no logger given, do not
            // fail.
            this.logger = new ESBasic.Loggers.EmptyAgileLogger();
            this.objectManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, object>();

            this.customizeHandler = new TalkClient.Customize.TalkCustomizeHandler<TUser, TGroup, TOrgItem>();
        }

        /// <summary>
        /// 启动引擎。
        /// </summary>
        public void Initialize(ESPlus.Rapid.IRapidPassiveEngine engine, TalkBase.ITalkBaseHelper<TGroup> helper, TalkBase.TalkBaseInfoTypes types, string contactOption, string chatRecordFilePath, ESBasic.Loggers.IAgileLogger agileLogger, UnhandledMessages.IUnhandledMessageManager unhandledMessageManager)
        {
            try
            {
                // A null logger argument is replaced with a no-op logger rather than kept.
                this.logger = (agileLogger == null) ? new ESBasic.Loggers.EmptyAgileLogger() : agileLogger;
                this.rapidEngine = engine;

                // Tested before the persister is built, so it shows the file's state at startup;
                // File.Exists returns false for a null or empty path, so the flag is also true
                // when no path is given.
                this.IsRecordFileMissing = !System.IO.File.Exists(chatRecordFilePath);

                // With no path, an empty persister is used and nothing is stored locally.
                if (string.IsNullOrEmpty(chatRecordFilePath))
                {
                    this.chatRecordPersister = new TalkBase.EmptyChatRecordPersister();
                }
                else
                {
                    this.logger.LogWithTime("您的聊天记录文件是：" + chatRecordFilePath);
                    this.chatRecordPersister = new TalkBase.SqliteChatRecordPersister2(chatRecordFilePath);
                }

                // An empty or null key leaves encryption null.
                if (!string.IsNullOrEmpty(helper.Key4MessageEncrypt))
                {
                    this.encryption = new ESBasic.Security.DesEncryption((ESBasic.Security.DesStrategy)1, helper.Key4MessageEncrypt);
                }

                // Captured once; AccountId returns this stored value, not the engine's current
                // one.
                this.currentUserId = this.rapidEngine.CurrentUserID;
                this.contactStore = new ContactDirectory.RemoteContactProvider<TUser, TGroup, TOrgItem>(engine, helper, types, contactOption, this.logger);
                // Uses the contact store, persister and encryption built above, so those steps
                // must come first.
                this.session = new ChatClient.TalkService<TUser, TGroup, TOrgItem>(engine, this.contactStore, this.chatRecordPersister, types, helper, this.encryption);
                this.infoTypes = types;
                this.chatRecordGetter = new ChatRecordAccess.ChatRecordGetter(engine, types);
                // Attached last, once every part it might read through this context has been set.
                this.customizeHandler.Attach(this, unhandledMessageManager);
            }
            catch (System.Exception ee)
            {
                // Logs and rethrows the same exception; parts already assigned before the failure
                // stay assigned.
                this.logger.Log(ee, "在启动的过程中发生了错误。", (ESBasic.Loggers.ErrorLevel)1);
                throw;
            }
        }
        #region

        public ESBasic.Security.DesEncryption Encryption()
        {
            return this.encryption;
        }

        public ESBasic.Loggers.IAgileLogger Logger()
        {
            return this.logger;
        }

        public string AccountId()
        {
            return this.currentUserId;
        }

        public ESFramework.ClientType GetClientType()
        {
            return this.rapidEngine.CurrentClientType;
        }

        /// <summary>
        /// Read live from the engine on each access, so it throws if Initialize has not set the
        /// engine.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.rapidEngine.Connected;
            }
        }

        public TalkBase.ISqliteChatRecordPersister ChatRecordPersister()
        {
            return this.chatRecordPersister;
        }

        public TalkBase.IChatRecordGetter ChatRecordGetter()
        {
            return this.chatRecordGetter;
        }

        public ESPlus.Rapid.IRapidPassiveEngine RapidEngine()
        {
            return this.rapidEngine;
        }

        public ChatClient.TalkService<TUser, TGroup, TOrgItem> Session()
        {
            return this.session;
        }

        public TalkClient.Contacts.ContactStoreBase<TUser, TGroup, TOrgItem> GetTalkDirectory()
        {
            return this.contactStore;
        }

        public TalkBase.TalkBaseInfoTypes GetInfoType()
        {
            return this.infoTypes;
        }

        /// <summary>
        /// Returns the customize handler created in the constructor.
        /// </summary>
        public TalkClient.Customize.TalkCustomizeHandler<TUser, TGroup, TOrgItem> GetOrgTreeLoader()
        {
            return this.customizeHandler;
        }

        /// <summary>
        /// 注册一个自定义对象，以便在对话的各个模块内传递，比如：注册一个(“键盘事件处理器”，EventHandler)键值对。
        /// </summary>
        public void SetObject(string key, object obj)
        {
            // Objects shared between modules are stored by key in the object manager; GetObject
            // reads them back by the same key.
            this.objectManager.Add(key, obj);
        }

        /// <summary>
        /// 获得指定自定义对象属性。
        /// </summary>
        public object GetObject(string key)
        {
            return this.objectManager.Get(key);
        }
        #endregion
    }
}
