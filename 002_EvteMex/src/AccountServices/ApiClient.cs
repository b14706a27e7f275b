/*
 * Lazily created, process-wide client that sends account requests (SMS code, text lookup, phone
 * change, admin user update) to the server and decodes the replies. Each method packs its
 * arguments, either with CompactPropertySerializer or as raw UTF-8, sends them through the
 * engine's CustomizeOutter.Query under an EvteMex.BusinessInfoTypes code, and turns the returned
 * bytes into a result. The engine field starts null, so SetEngine must be called before any query
 * method.
 */
namespace AccountServices
{
    using System.Text;

    using TalkBase;
    using EvteMex;
    using ESPlus.Serialization;
    using OMCS.Passive;
    using ESFramework;
    using ESPlus.Rapid;
    /// <summary>
    /// 负责与短信网关相关的客户端功能。
    /// </summary>
    internal class ApiClient
    {
        /// <summary>
        /// 底层被动通信引擎。
        /// </summary>
        private IRapidPassiveEngine engine;

        /// <summary>
        /// Shared by every caller of GetInstance; created on first request and kept for the life of
        /// the process.
        /// </summary>
        private static ApiClient instance;

        /// <summary>
        /// 当前实例。
        /// </summary>
        public static ApiClient GetInstance()
        {
            if (instance == null)
            {
                instance = new ApiClient();
            }

            return instance;
        }

        /// <summary>
        /// 注入Engine，Client端必须被执行此操作才可以正常调用Server。
        /// </summary>
        public void SetEngine(ESPlus.Rapid.IRapidPassiveEngine rapidEngine)
        {
            this.engine = rapidEngine;
        }

        /// <summary>
        /// TalkBase.ErrorCode.CantConnSmsServer
        /// TalkBase.ErrorCode.SendSmsFail
        /// 以上两种错误将通过异常形式抛出。
        /// </summary>
        public bool SendSmsCode(string phoneTo, TalkBase.SmsCodeType smsType)
        {
            EvteMex.SendSmsCodeContract contract = new EvteMex.SendSmsCodeContract(smsType, phoneTo);

            byte[] result = engine.CustomizeOutter.Query(EvteMex.BusinessInfoTypes.SendSmsCode, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<EvteMex.SendSmsCodeContract>(contract));
            // Only the reply's first byte is read, and any nonzero byte yields true.
            return System.BitConverter.ToBoolean(result, 0);
        }

        /// <summary>
        /// 获得密码找回方式。
        /// </summary>
        public string QueryText(string key)
        {
            // The key is sent as plain UTF-8 bytes rather than a serialized contract.
            byte[] result = engine.CustomizeOutter.Query(EvteMex.BusinessInfoTypes.QueryText, Encoding.UTF8.GetBytes(key));
            // A null reply becomes an empty string, so callers never receive null.
            if (result == null) return string.Empty;

            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// 更换手机号。
        /// </summary>
        public TalkBase.ChangePhoneResult ChangePhone(string phone, string clientValidateCode)
        {
            EvteMex.ChangePhoneContract contract = new EvteMex.ChangePhoneContract(phone, clientValidateCode);

            byte[] result = engine.CustomizeOutter.Query(EvteMex.BusinessInfoTypes.ChangePhone, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<EvteMex.ChangePhoneContract>(contract));
            // The first four reply bytes are read as an Int32 in machine byte order and cast to
            // the enum without checking that the value is a defined member.
            return (TalkBase.ChangePhoneResult)System.BitConverter.ToInt32(result, 0);
        }

        /// <summary>
        /// 修改用户信息 for 管理员。
        /// </summary>
        public TalkBase.ReturnResultContract UpdateUserInfo(string userID, string userName, string signature, string passwordMD5, string orgID, string phone, string position)
        {
            EvteMex.ChangeUserInfo4Admin contract = new EvteMex.ChangeUserInfo4Admin();
            contract.UserID = userID;
            contract.UserName = userName;
            contract.PasswordMD5 = passwordMD5;
            contract.OrgID = orgID;
            contract.Phone = phone;
            contract.Signature = signature;
            contract.Position = position;

            byte[] result = engine.CustomizeOutter.Query(EvteMex.BusinessInfoTypes.ChangeUserInfo4Admin, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<EvteMex.ChangeUserInfo4Admin>(contract));
            // The reply is one serialized ReturnResultContract read from offset 0.
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<TalkBase.ReturnResultContract>(result, 0);
        }
    }
}
