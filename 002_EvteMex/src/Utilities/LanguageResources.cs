using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// The interface texts the login window shows by id, and the culture folder its style file
    /// is read from ("{0}" is the resource root).
    /// </summary>
    internal static class LanguageResources
    {
        public static readonly string LoadContextCulture = "{0}zh-CN";

        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "UI34", "登录" },
            { "UI35", "客户端版本与服务器不一致，请升级后再登录。" },
            { "UI36", "该帐号已在其它地方登录。" },
            { "UI38", "登录失败：" },
        };

        /// <summary>The texts of the given ids, joined; an unknown id stands for itself.</summary>
        public static string loadUIString(params string[] ids)
        {
            List<string> parts = new List<string>();
            foreach (string id in ids)
            {
                string text;
                parts.Add(texts.TryGetValue(id, out text) ? text : id);
            }
            return string.Concat(parts);
        }
    }
}
