using System.Collections.Generic;

namespace EvteMex.Flat.Linux
{
    /// <summary>
    /// The texts and colours that views look up by key instead of writing them in place.
    /// </summary>
    internal static class CydebexTranslation
    {
        public static Dictionary<string, object> Translations = new Dictionary<string, object>
        {
            { "cancle", "取消" },
            { "close", "关闭" },
            { "confirm", "确定" },
            { "editing_group_member", "编辑群成员" },
            { "friend_symbol", "搜索好友" },
            { "participating_in_discussions", "参与讨论" },
            { "people", "人" },
            { "theme_color", "#1E90FF" },
            { "white", "#FFFFFF" },
        };
    }
}
