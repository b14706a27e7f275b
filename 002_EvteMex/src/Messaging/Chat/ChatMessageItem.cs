/*
 * Draws a shared contact card as one item in a chat message list and handles the mouse and
 * context-menu actions for it. The constructor copies the card's fields from a PersonCardModel and
 * the sender's state from a ChatUser, and picks the item height. Draw lays out the avatar and card
 * from the host's width and the vertical offset stored by OnMouseWheel, then records the hit
 * rectangle that OnMouseMove relies on. OnMouseDown either opens a user view or fills the shared
 * EditorContextMenu, whose entries call back into the Execute*Action methods to recall, delete or
 * forward the message.
 */
using System;
using System.Diagnostics;
using ESBasic;
using ESBasic.Helpers;
using CPF.Drawing;
using System.Runtime;
using CPF.Controls;
using System.Runtime.CompilerServices;
using CPF;
using OMCS.Passive;
using System.Reflection.Emit;
using EvteMex;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Views;
using DrawableSurface;
using StatusNotifications;
using ChatItems;
using RenderSurfaceHost;
using CursorTypes;
using UserModels;
using Contacts;
using ContactKind;
using ChatPanels;
using ChatRegistry;
using ContextMenus;
using Login;
using Client2;
using Dialogs3;
using Utilities;
using TextUtilities;
using Resources;
using ChatMessageBubbles;

namespace Messaging.Chat
{
    class ChatMessageItem : ChatControlBase, IChatItem
    {
        #region Special Colors ...
        public static SolidColorBrush LIGHT_GRAY1 = new SolidColorBrush(Color.FromRgb(242, 242, 242));
        public static SolidColorBrush LIGHT_GRAY2 = new SolidColorBrush(Color.FromRgb(237, 237, 237));
        public static SolidColorBrush PPlightBlack = new SolidColorBrush(Color.FromRgb(247,247,247));
        public static SolidColorBrush LIGHT_GRAY3 = new SolidColorBrush(Color.FromRgb(231, 231, 231));
        public static SolidColorBrush PPlight_gray = new SolidColorBrush(Color.FromRgb(246,246,246));

        public static SolidColorBrush FONT_GRAY1 = new SolidColorBrush(Color.FromRgb(183, 183, 183));
        public static SolidColorBrush FONT_GRAY2 = new SolidColorBrush(Color.FromRgb(178, 178, 178));
        #endregion

        public static Point ICON_LOCATE = new Point(0, 0);
        public static Size ICON_SIZE = new Size(52, 52);

        public static Font NICKNAME_FONT = new Font("微软雅黑", 14, FontStyles.Regular);
        public static Font SEGNATURE_FONT = new Font("微软雅黑", 12, FontStyles.Regular);

        /// <summary>
        /// The four brushes paint the card's border, body, separator line and footer strip in Draw;
        /// the constructor and OnMouseUp set the normal set and OnMouseMove swaps in the hover set.
        /// </summary>
        public SolidColorBrush LbgColor;
        public SolidColorBrush LlineColor;
        public SolidColorBrush LlightColor;
        public SolidColorBrush LfFildColor;


        /// <summary>
        /// Set in the constructor from the sender's presence, but Draw resets it to false for
        /// online items, so an online card never shows the sender name.
        /// </summary>
        public bool isGroup = false;
        public string DISPLAY_NAME;
        public Point DisplayNamePoint;

        /// <summary>
        /// 图标
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CPF.Drawing.Image _ICON;
        /// <summary>
        /// Only this image's width and height are used, as the source rectangle when Draw paints
        /// the avatar; the pixels drawn come from the avatar cache keyed by USERID.
        /// </summary>
        public CPF.Drawing.Image ICON { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _ICON;
            }
        }/// <summary>
            /// 头像
            /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CPF.Drawing.Image _HEAD_IMAGE;
        public CPF.Drawing.Image HEAD_IMAGE { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _HEAD_IMAGE;
            }
        }/// <summary>
         /// 昵称
         /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _NICKNAME;
        public string NICKNAME { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _NICKNAME;
            }
        }/// <summary>
         /// 用户ID
         /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _USERID;
        public string USERID { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _USERID;
            }
        }/// <summary>
         /// 名片ID
         /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _CARDID;
        public string CARDID { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _CARDID;
            }
        }/// <summary>
         /// 是否在线
         /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IS_ONLINE;
        public bool IS_ONLINE { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _IS_ONLINE;
            }[MethodImpl(MethodImplOptions.NoInlining)]
    set {
                _IS_ONLINE = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ChatContentHost _msgBox;
        public ChatContentHost msgBox { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _msgBox;
            }[MethodImpl(MethodImplOptions.NoInlining)]
    set {
                _msgBox = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Talkwindow;
        /// <summary>
        /// Vertical position of the item; OnMouseWheel writes it and Draw uses it as the y
        /// coordinate of both the avatar and the card.
        /// </summary>
        public int Talkwindow { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _Talkwindow;
            }[MethodImpl(MethodImplOptions.NoInlining)]
    set {
                _Talkwindow = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point _iPoint;
        /// <summary>
        /// Top-left of the avatar, recomputed by each Draw; OnMouseDown tests clicks against a 32
        /// by 32 square starting here.
        /// </summary>
        public Point iPoint { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _iPoint;
            }[MethodImpl(MethodImplOptions.NoInlining)]
    set {
                _iPoint = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point _detilPoint;
        /// <summary>
        /// Top-left of the 222 by 102 card box, recomputed by each Draw.
        /// </summary>
        public Point detilPoint { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _detilPoint;
            }[MethodImpl(MethodImplOptions.NoInlining)]
    set {
                _detilPoint = value;
            }
        }
        private string _GUID;
        /// <summary>
        /// Returns the message identifier passed to the constructor, which is also the key used to
        /// forward, recall and look up the stored chat record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Title()
        {
            return _GUID;
        }
        private int _ITEM_HEIGHT;
        /// <summary>
        /// Fixed at construction: 126 for a group-chat item, leaving room for the sender name above
        /// the card, and 102 otherwise.
        /// </summary>
        public int Height { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _ITEM_HEIGHT;
            }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsSelected;
        public bool IsSelected { [MethodImpl(MethodImplOptions.NoInlining)]
    get {
                return _IsSelected;
            }[MethodImpl(MethodImplOptions.NoInlining)]
    set {
                _IsSelected = value;
            }
        }

        private DateTime _TimeStamp;

        public void OnMouseWheel(int e)
        {
            this.Talkwindow = e;
        }

        /// <summary>
        /// Throws InvalidCastException if msgBox is not a ChatContentBox, because the conversation
        /// id is read from its content layout's current unit. The last-seen time read here becomes
        /// the message timestamp that ExecuteFirstAction checks.
        /// </summary>
        public ChatMessageItem(PersonCardModel model, ChatContentHost msgBox, ChatUser s, string GUID)
        {
            this._GUID = string.Empty;
            this._ICON = s.HeadImg;
            _HEAD_IMAGE = model.CardImage;
            _NICKNAME = model.NickName;
            _USERID = model.UserID;
            _CARDID = model.CardID;

            IS_ONLINE = s.GetIsOnline();
            DISPLAY_NAME = s.DisplayName;
            this._GUID = GUID;
            this.msgBox = msgBox;
            this._TimeStamp = s.GetLastSeen();
            LbgColor = LIGHT_GRAY1;
            LlineColor = UiResources.WhiteBrush;
            LlightColor = PPlightBlack;
            LfFildColor = UiResources.WhiteBrush;
            isGroup = s.GetPresence() == ChatNoticeKind.GroupChat;
            if (isGroup)
            {
                this._ITEM_HEIGHT = 126;
            }
            else
            {
                this._ITEM_HEIGHT = 102;
            }
            ChatContentBox msgbox = (ChatContentBox)(object)msgBox;
            ChatPanel r = msgbox.contentLayout;
            ApplyCaption(r.currentUnit.ID);
        }
        /// <summary>
        /// Opens the forward dialog for this card, passing the card ID and the message identifier.
        /// </summary>
        public void ExecuteThirdAction()
        {
            ForwardMsg forwarMsg = new ForwardMsg(CARDID, false, _GUID);
            forwarMsg.ShowDialog(null);
        }
        public void ExecuteFifthAction()
        {
        }
        /// <summary>
        /// Opens the delete prompt, which receives this item.
        /// </summary>
        public void ExecutePrimaryAction()
        {
            DeleteMsgPrompt deletemsg = new DeleteMsgPrompt(this);
            deletemsg.ShowDialog(null);
        }
        /// <summary>
        /// Recalls the message only when less than two full minutes have passed since _TimeStamp;
        /// for example 90 seconds gives TotalMinutes 1.5 and the recall is sent, while exactly 120
        /// seconds shows a notification and returns. The recall goes out with the conversation id
        /// set by ApplyCaption in the constructor.
        /// </summary>
        public void ExecuteFirstAction()
        {
            DateTime now = DateTime.Now;
            TimeSpan subtraction=now.Subtract(_TimeStamp);
            if(subtraction.TotalMinutes>=2)
            {
                Notifier.ShowMessage(StringDecryptor.GetStringAt(30874));
                return;
            }
            LoginWindow.mainWin.SendRecallMessage(this.Caption(), _GUID, this);
        }
        /// <summary>
        /// Must run before the mouse handlers are useful, since it sets iPoint and the bounds they
        /// test against.
        /// </summary>
        public  void Draw(CPF.Drawing.DrawingContext e)
        {
            Size s;
            float x, y;
            // Online items sit against the right edge of the host. With a host 800 wide, the
            // avatar goes to x = 740 and the card to x = 512, both at y = Talkwindow.
            if (this.IS_ONLINE)
            {
                isGroup = false;
                s = this.msgBox.ActualSize;
              x= s.Width - 60;
                y = this.Talkwindow;
                this.iPoint = new Point(x,y);

                s = this.msgBox.ActualSize;
                x = s.Width - 288;
                y = this.Talkwindow;
                this.detilPoint = new Point(x, y);
            }
            else
            {
                // Offline group items put the sender name at (60, Talkwindow - 6) and push the
                // card 12 down to (60, Talkwindow + 12) beneath it, while the avatar stays at (18,
                // Talkwindow).
                if (isGroup)
                {
                    this.DisplayNamePoint = new Point(60, this.Talkwindow - 6);
                    x = 18;
                    y = this.Talkwindow;
                    this.iPoint = new Point(x, y);
                    x = 60;
                    y = this.Talkwindow + 12;

                    this.detilPoint = new Point(x, y);
                }
                else
                {
                    x = 18;
                    y = this.Talkwindow;
                    this.iPoint = new Point(x, y);

                    x = 60;
                    y = this.Talkwindow;

                    this.detilPoint = new Point(x, y);
                }
            }

            if (isGroup)
            {
                e.DrawString(this.DisplayNamePoint, UiResources.GrayBrush, this.DISPLAY_NAME, ChatMessageBubble.SenderNameFont, TextAlignment.Left, this.msgBox.ActualSize.Width, new TextDecoration());
            }
            // Scales the cached avatar for USERID into a rectangle of the bubble's avatar size at
            // iPoint.
            e.DrawImage(ChatSessionCache.AvatarCache.GetAvatar(this.USERID), new Rect(this.iPoint, ChatMessageBubble.AvatarSize), new Rect(ICON_LOCATE, new Size(this.ICON.Width, this.ICON.Height)));
            // The card is built in layers: a 222 by 102 fill that shows as a 1-pixel border, a 220
            // by 100 body inside it, a 1-pixel line at y + 78, and a 23-pixel footer strip from y
            // + 79 to the bottom.
            e.FillRectangle(LbgColor, new Rect(this.detilPoint.X, this.detilPoint.Y, 222, 102));
            e.FillRectangle(LlineColor, new Rect(this.detilPoint.X + 1, this.detilPoint.Y + 1, 220, 100));
            e.FillRectangle(LlightColor, new Rect(this.detilPoint.X + 1, this.detilPoint.Y + 78, 220, 1));
            e.FillRectangle(LfFildColor, new Rect(this.detilPoint.X + 1, this.detilPoint.Y + 79, 220, 23));
            e.DrawImage(this.HEAD_IMAGE, new CPF.Drawing.Rect(new Point(this.detilPoint.X + 14, this.detilPoint.Y + 14), ICON_SIZE), new Rect(ICON_LOCATE, new Size(this.HEAD_IMAGE.Width, this.HEAD_IMAGE.Height)));
            // Nickname and card ID are each cut to fit 100 pixels in their font before drawing, so
            // long values cannot run past the card.
            e.DrawString(new Point(this.detilPoint.X + 76, this.detilPoint.Y + 20), UiResources.BlackBrush, TextMeasurer.CutForWidth(this.NICKNAME, NICKNAME_FONT, 100), NICKNAME_FONT, TextAlignment.Left, float.MaxValue, new TextDecoration());
            e.DrawString(new Point(this.detilPoint.X + 76, this.detilPoint.Y + 46), FONT_GRAY1, TextMeasurer.CutForWidth(this.CARDID, SEGNATURE_FONT, 100), SEGNATURE_FONT, TextAlignment.Left, float.MaxValue, new TextDecoration());
            e.DrawString(new Point(this.detilPoint.X + 14, this.detilPoint.Y + 82), FONT_GRAY2, StringDecryptor.GetStringAt(31340)/*最近登陆*/, SEGNATURE_FONT, TextAlignment.Left, float.MaxValue, new TextDecoration());
            // The bounds are 272 wide, wider than the 222-pixel card. For online items they start
            // at the card's left edge.
            if (this.IS_ONLINE)
            {
                this.SetBounds(new Rect(this.detilPoint.X, this.detilPoint.Y, 272, 102));
            }
            else
            {
                // Offline items start the bounds 50 to the left of the card. For a group item they
                // are also extended 18 upward to cover the sender name, so a card at (60, T + 12)
                // gets bounds (10, T - 6, 272, 120).
                float height2 = 102;
                float y2 = this.detilPoint.Y;
                if (isGroup)
                {
                    height2 = height2 + 18;
                    y2 = y2 - 18;
                }
                this.SetBounds(new Rect(this.detilPoint.X - 50, y2, 272, height2));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CPF.Drawing.Rect _bounds;

        /// <summary>
        /// Holds whatever the last Draw call stored, and is empty until Draw has run.
        /// </summary>
        public CPF.Drawing.Rect Bounds()
        {
            return this._bounds;
        }

        public void SetBounds(CPF.Drawing.Rect e)
        {
            this._bounds = e;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _conversationId;

        /// <summary>
        /// Returns the conversation id that ExecuteFirstAction sends with a recall.
        /// </summary>
        public string Caption()
        {
            return this._conversationId;
        }

        public void ApplyCaption(string e)
        {
            this._conversationId = e;
        }

        #region EVENTS ...
        /// <summary>
        /// Restores the normal look after a click and repaints the host. Note that LbgColor becomes
        /// LIGHT_GRAY2 here, while the constructor starts with LIGHT_GRAY1.
        /// </summary>
        public void OnMouseUp()
        {
            this.msgBox.Cursor = CursorKind.Arrow;
            this.LbgColor = LIGHT_GRAY2;
            this.LlineColor = UiResources.WhiteBrush;
            this.LlightColor = PPlightBlack;
            this.LfFildColor = UiResources.WhiteBrush;
            this.msgBox.Cursor = CursorKind.Arrow;
            this.msgBox.Invalidate();
        }
        public void OnMouseMove(CPF.Drawing.Point e)
        {
            // The cursor choice made here is overwritten by the unconditional Hand assignment
            // further down in this method.
            if (this.Bounds().Contains(e))
            {
                this.msgBox.Cursor = CursorKind.Hand;
            }
            else
            {
                this.msgBox.Cursor = CursorKind.Arrow;
            }

            // The hover colours and the hand cursor are applied after the bounds check regardless
            // of its result, so this method alone does not restore the normal look when the
            // pointer leaves; OnMouseUp does that.
            this.LbgColor = LIGHT_GRAY3;
            this.LlineColor = PPlight_gray;
            this.LlightColor = LIGHT_GRAY3;
            this.LfFildColor = LIGHT_GRAY1;
            this.msgBox.Cursor = CursorKind.Hand;
            this.msgBox.Invalidate();
        }
        public void OnMouseDown(CPF.Drawing.Point e)
        {
            // A selected item acts on a click right away. An unselected one instead opens the
            // context menu.
            if (this.IsSelected)//是否被选中
            {
                // The test is inclusive on all four edges, so the square runs from iPoint to
                // iPoint + 32 on both axes.
                if (this.iPoint.X <= e.X && this.iPoint.X + 32 >= e.X &&
                    this.iPoint.Y <= e.Y && this.iPoint.Y + 32 >= e.Y)
                {//判断是不是点击的头像区域
                    // Stops without action when no stored record matches the message identifier,
                    // or when the session does not allow viewing the speaker. Otherwise the chat
                    // summary for the speaker is refreshed.
                    TalkBase.ChatMessageRecord chatRecord = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(this._GUID);
                    if(chatRecord == null || !LoginWindow.mainWin.GetSession().CanViewUser(chatRecord.SpeakerID))
                    {
                        return;
                    }
                    if (chatRecord != null)
                    {
                        CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(chatRecord.SpeakerID);
                        ChatSessionCache.RefreshChatSummary(user);
                    }
                }
                else
                {
                    // The throwaway button's name is what OnTabButtonClick acts on, so changing that
                    // string changes which action is wired.
                    Button b = new Button();
                    // Clicks outside the avatar first go through the main window's tab handler
                    // with this button and no event args. Then a member view for the user found
                    // under CARDID is shown.
                    b.Name = "NeeMorenJumpToTalk";
                    LoginWindow.mainWin.OnTabButtonClick(b, null);

                    CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(this.CARDID);

                    LoginWindow.mainWin.ShowUserMessage(new MemberItem(user));
                }
            }
            else
            {
                // Hands this item to the shared menu so its entries call the Execute*Action
                // methods. The second, fourth and fifth entries are hidden. The first entry, which
                // is the two-minute recall, is shown only for online items.
                EditorContextMenu.SetActions(this);
                EditorContextMenu.SetSecondItemVisible(false);
                EditorContextMenu.SetFourthItemVisible(false);
                EditorContextMenu.SetFirstItemVisible(this.IS_ONLINE);
                EditorContextMenu.SetFifthItemVisible(false);
                EditorContextMenu.Show();
            }
        }
        /// <summary>
        /// The second, fourth and fifth actions do nothing, which matches their menu entries being
        /// hidden in OnMouseDown.
        /// </summary>
        public void ExecuteSecondAction()
        {
        }
        public void ExecuteFourthAction()
        {
        }
        /// <summary>
        /// Closing the context menu requires no cleanup for this item.
        /// </summary>
        public void OnContextMenuClosed()
        {
        }
        #endregion
    }
}
