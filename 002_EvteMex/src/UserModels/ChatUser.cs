/*
 * Holds the display state of one chat contact: name, avatar image, online flag, presence kind,
 * last-seen time and signature. Every accessor reads or writes its field directly with no
 * validation, change notification or locking, so callers must supply consistent values themselves.
 */
using System;
using System.Runtime.CompilerServices;
using ContactKind;

namespace UserModels
{
    internal class ChatUser
    {
        #region 私有成员

        /// <summary>
        /// Until set, the image, name and signature are null, the online flag is false, the
        /// presence is the enum's default value and the last-seen time is DateTime.MinValue.
        /// </summary>
        CPF.Drawing.Image _HeadImg;
        bool _IsOnline;
        string _DisplayName;
        ChatNoticeKind _Presence;
        DateTime _LastSeen;
        string _Signature;
        #endregion

        #region 公开属性
        internal string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _DisplayName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _DisplayName = value; }
        }

        internal CPF.Drawing.Image HeadImg
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _HeadImg; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _HeadImg = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool GetIsOnline()
        {
            return _IsOnline;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetIsOnline(bool value)
        {
            // Stored independently of the presence kind; nothing here keeps the two in agreement.
            _IsOnline = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChatNoticeKind GetPresence()
        {
            return _Presence;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetPresence(ChatNoticeKind value)
        {
            _Presence = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DateTime GetLastSeen()
        {
            return _LastSeen;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetLastSeen(DateTime value)
        {
            // Stored as given, so the DateTimeKind of the caller's value is kept and no conversion
            // to local or universal time happens.
            _LastSeen = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetSignature()
        {
            return _Signature;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetSignature(string value)
        {
            _Signature = value;
        }
        #endregion

    }
}
