/*
 * Holds the fixed Chinese texts of the user registration window as static readonly fields read by
 * name: labels, captions, and the check, error and result messages.
 */
namespace Registration
{
    /// <summary>
    /// The texts of the window in which an administrator registers a user.
    /// </summary>
    internal static class StringTable
    {
        public static readonly string RegisterText = "注册用户";
        public static readonly string Close = "关闭";
        public static readonly string RegisterPictureTip = "选择头像";
        public static readonly string EMail = "邮箱";
        public static readonly string NickName = "昵称";
        public static readonly string Password = "密码";
        public static readonly string PasswordAgain = "确认密码";
        public static readonly string Birthday = "生日";
        /// <summary>
        /// PasswordInconsistent below holds the same text, so either field shows the same message
        /// on a mismatch.
        /// </summary>
        public static readonly string PasswordDifferent = "两次输入的密码不一致";
        public static readonly string RegistertUserNameNull = "邮箱不能为空";
        public static readonly string RegistertUserNickNameNull = "昵称不能为空";
        public static readonly string RegistertPasswordNull = "密码不能为空";
        public static readonly string RegistertPasswordAgainNull = "确认密码不能为空";
        public static readonly string PasswordInconsistent = "两次输入的密码不一致";
        public static readonly string BirthdayFormatError = "生日格式不正确";
        public static readonly string PhoneExisted = "该手机号已被使用";
        public static readonly string RegisterUserExisted = "该帐号已存在";
        public static readonly string RegisterError = "注册出错";
        public static readonly string RegisterSucceed = "注册成功";
        /// <summary>
        /// Holds the same text as RegisterText.
        /// </summary>
        public static readonly string RegisterException = "注册用户";
        /// <summary>
        /// Ends in a full-width colon, so text joined after it reads as the failure's detail.
        /// </summary>
        public static readonly string RegisterFailed = "注册失败：";
    }
}
