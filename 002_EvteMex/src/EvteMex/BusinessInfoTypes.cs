namespace EvteMex
{
    /// <summary>
    /// The custom information types of the business layer, beside TalkBase's (which start at
    /// 1000): the queries AccountServices.ApiClient sends.
    /// </summary>
    public static class BusinessInfoTypes
    {
        public const int SendSmsCode = 10;
        public const int QueryText = 22;
        public const int ChangePhone = 23;
        public const int ChangeUserInfo4Admin = 2031;

        public static bool Contains(int informationType)
        {
            return informationType == SendSmsCode || informationType == QueryText || informationType == ChangePhone || informationType == ChangeUserInfo4Admin;
        }
    }
}
