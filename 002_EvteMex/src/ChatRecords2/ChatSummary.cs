using CPF;
using EvteMex;

namespace ChatRecords2
{
    /// <summary>
    /// One entry of the recent-chat list: a user or a group, with its last words, when they were
    /// spoken and how many messages are unread.
    /// </summary>
    internal class ChatSummary : CpfObject
    {
        public ChatSummary()
        {
            this.DontDisturb = Visibility.Collapsed;
        }

        public ChatSummary(CydebexUser user) : this()
        {
            this.ID = user.ID;
            this.IsUser = true;
        }

        public ChatSummary(CydebexGroup group) : this()
        {
            this.ID = group.ID;
        }

        public string ID { get { return GetValue<string>(); } set { SetValue(value); } }

        public bool IsUser { get { return GetValue<bool>(); } private set { SetValue(value); } }

        public string LastWords { get { return GetValue<string>(); } set { SetValue(value); } }

        public string SpeakTime { get { return GetValue<string>(); } set { SetValue(value); } }

        public int UnReadMsg { get { return GetValue<int>(); } set { SetValue(value); } }

        public bool IsNotifyMsg { get { return GetValue<bool>(); } set { SetValue(value); } }

        /// <summary>Shown when the user has turned off notices for this chat.</summary>
        public Visibility DontDisturb { get { return GetValue<Visibility>(); } set { SetValue(value); } }
    }
}
