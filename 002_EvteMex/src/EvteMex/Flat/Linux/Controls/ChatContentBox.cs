/*
 * Draws a chat conversation area by handing rendering, mouse input and setup to one
 * ChatFileTransferViewer that the control owns, and attaches itself to that viewer in
 * OnInitialized. The control implements ChatContentHost, exposing its ActualSize, a repaint
 * request and a cursor kind, and IUiDispatcher, whose ActionOnUI overloads forward delegates to
 * DelegateRunner. OnRender and the mouse overrides run the base class first and then call the
 * viewer. Presence changes are stored here and also pushed to the viewer.
 */
using System;
using CPF.Drawing;
using CPF;
using System.Timers;
using CPF.Controls;
using CPF.Input;
using UiDispatch;
using System.Runtime.CompilerServices;
using FileTransferChat;
using ContactKind;
using ChatPanels;
using RenderSurfaceHost;
using CursorTypes;
using Invocation;

namespace EvteMex.Flat.Linux.Controls
{
    /// <summary>
    /// 聊天内容面板
    /// </summary>
    public class ChatContentBox : Control, IUiDispatcher, ChatContentHost
    {
        /// <summary>
        /// Write-only; the value is applied to the control's Height only when it was built as a
        /// chat record, otherwise it is discarded.
        /// </summary>
        public int TotalHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                if (isChatRecord)
                {
                    Height = value;
                }
            }
        }

        ChatFileTransferViewer _ChatIBubbleHost = new ChatFileTransferViewer();
        internal ChatPanel contentLayout;
        /// <summary>
        /// The initializer is always overwritten by the constructor, whose parameter defaults to
        /// true.
        /// </summary>
        internal bool isChatRecord=false;

        CursorKind ChatContentHost.Cursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _Cursor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The stored kind is updated before mapping, so a value outside the three handled
                // cases is still returned by the getter while the visible cursor keeps its
                // previous shape.
                _Cursor = value;
                switch (_Cursor)
                {
                    case CursorKind.Arrow:
                        base.Cursor = Cursors.Arrow;
                        break;
                    case CursorKind.Hand:
                        base.Cursor = Cursors.Hand;
                        break;
                    case CursorKind.Wait:
                        base.Cursor = Cursors.Wait;
                        break;
                }
            }
        }

        private ChatNoticeKind _Presence;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChatNoticeKind GetPresence()
        {
            return _Presence;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetPresence(ChatNoticeKind value)
        {
            // Kept here and also pushed to the viewer so its view mode follows each presence
            // change.
            _Presence = value;
            _ChatIBubbleHost.SetViewMode(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChatFileTransferViewer GetRenderer()
        {
            return _ChatIBubbleHost;
        }

        CursorKind _Cursor = CursorKind.Arrow;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ChatContentBox(bool isChatRecord = true)
        {
            this.isChatRecord = isChatRecord;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            _ChatIBubbleHost.AttachChatControls(this, this);
            // These take int values, so the fractional part of ActualSize is truncated, e.g. 320.7
            // becomes 320.
            _ChatIBubbleHost.SetScrollTop((int)ActualSize.Width);
            _ChatIBubbleHost.SetScrollLimit((int)ActualSize.Height);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // The base control paints first, so the viewer's items are drawn on top of it.
            _ChatIBubbleHost.DrawItems(dc);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Mouse handling goes to the viewer after the base handler; for a move only the
            // position is passed on.
            _ChatIBubbleHost.HandleMouseButton(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _ChatIBubbleHost.HandleMouseMove(e.Location);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ChatContentHost.Invalidate()
        {
            // Explicit implementation that forwards to the control's own Invalidate, letting host
            // code request a repaint through the interface alone.
            base.Invalidate();
        }
        Size ChatContentHost.ActualSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ActualSize; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActionOnUI(Action action)
        {
            // Each ActionOnUI overload forwards to the DelegateRunner method of matching arity
            // with the arguments unchanged; this control adds no queuing or thread checks of its
            // own.
            DelegateRunner.RunAction(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActionOnUI<T>(Action<T> action, T t)
        {
            DelegateRunner.RunAction1<T>(action, t);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActionOnUI<T1, T2>(Action<T1, T2> action, T1 t1, T2 t2)
        {
            DelegateRunner.RunAction2<T1, T2>(action, t1, t2);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActionOnUI<T1, T2, T3>(Action<T1, T2, T3> action, T1 t1, T2 t2, T3 t3)
        {
            DelegateRunner.RunAction3<T1, T2, T3>(action, t1, t2, t3);
        }
    }
}
