/*
 * Holds a single lookup table from key to display text or colour.
 */
using System.Collections.Generic;

namespace EvteMex.Flat.Linux
{
    /// <summary>
    /// The texts and colours that views look up by key instead of writing them in place.
    /// </summary>
    internal static class CydebexTranslation
    {
        /// <summary>
        /// Values are typed object, but every entry shown is a string. Colours are kept as
        /// "#RRGGBB" hex text, and the last-words format takes two placeholders, {0} then {1}. The
        /// default comparer matches keys case-sensitively, so "cancle" and "Cancle" would be
        /// different keys.
        /// </summary>
        public static Dictionary<string, object> Translations = new Dictionary<string, object>
        {
            { "Label_ChatMessage_SendAudio", "[语音]" },
            { "Label_ChatMessage_SendPhoto", "[图片]" },
            { "Label_ChatMessage_SendRich", "[图文]" },
            { "Label_ChatMessage_SendVideo", "[视频]" },
            { "Label_ChatMessage_SnapChat", "[阅后即焚]" },
            { "Label_ctInfo_ChatMessage_SelfName", "我" },
            { "Label_ctInfo_LastwordsFormat", "{0}: {1}" },
            { "cancle", "取消" },
            { "close", "关闭" },
            { "confirm", "确定" },
            { "editing_group_member", "编辑群成员" },
            { "friend_symbol", "搜索好友" },
            { "participating_in_discussions", "参与讨论" },
            { "participating_in_discussions2", "已选" },
            { "people", "人" },
            { "theme_color", "#1E90FF" },
            { "white", "#FFFFFF" },
        };
    }
}
