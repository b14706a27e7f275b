/*
 * Renders one voice message in a chat view as an avatar, a white 50×24 box with a play icon and
 * the duration in whole seconds, and, in the larger layout, the sender's display name above the
 * box. The constructor takes its data from the AudioMessage and ChatUser, rounds the duration up,
 * and picks the right-side or left-side frame set and the row height. Draw recomputes the layout
 * from the host's ActualSize and the stored vertical offset on each call, then records Bounds and
 * PlayButtonBounds for hit-testing. StartPlayback and StopPlayback drive a 200 ms timer that
 * cycles the play icon through three frames, and each change repaints the host through
 * SetCurrentIcon.
 */
namespace VoiceWidgets
{
    using AppResources;
    using ContactKind;
    using CPF.Drawing;
    using RenderSurfaceHost;
    using OMCS.Passive.ShortMessages;
    using DrawableSurface;
    using System;
    using System.Runtime.CompilerServices;
    using System.Timers;
    using TextUtilities;
    using UserModels;
    using Utilities;
    using CursorTypes;

    internal class AudioMessageControl : ChatControlBase
    {
        [CompilerGenerated]
        private ChatContentHost chatContext;
        [CompilerGenerated]
        private int yOffset;
        /// <summary>
        /// Row height fixed in the constructor: 50 for the larger layout with a name line, 26
        /// otherwise; exposed read-only through Height.
        /// </summary>
        private int height;
        [CompilerGenerated]
        private bool isSelf;
        [CompilerGenerated]
        private string displayName;
        [CompilerGenerated]
        private int durationSeconds;
        [CompilerGenerated]
        private Point titlePosition;
        [CompilerGenerated]
        private Point avatarPosition;
        [CompilerGenerated]
        private Point countPosition;
        /// <summary>
        /// Shared by every instance; set once in the static constructor to a 12-point face and used
        /// for the duration text.
        /// </summary>
        public static Font LabelFont;
        public Image Avatar;
        public Image PlayIcon;
        /// <summary>
        /// True when the user's presence equals ChatNoticeKind.GroupChat; turns on the name line
        /// above the box and the 50-pixel row height.
        /// </summary>
        public bool IsLarge;
        /// <summary>
        /// 22×22 square near the play icon, rebuilt by each Draw from the count position; it keeps
        /// its default value until the first Draw.
        /// </summary>
        public Rect PlayButtonBounds;
        public static Size IconSize;
        /// <summary>
        /// Not started in the constructor; only StartPlayback starts it, and each Elapsed tick
        /// advances the animation by one frame.
        /// </summary>
        private Timer animationTimer;
        /// <summary>
        /// Three animation frames each; rightFrames is used when GetIsSelf is true and leftFrames
        /// otherwise, with element 0 also serving as the idle icon.
        /// </summary>
        private Bitmap[] leftFrames;
        private Bitmap[] rightFrames;
        private string messageId;
        [CompilerGenerated]
        private Rect bounds;
        private string uniqueId;
        private object message;
        /// <summary>
        /// Counts ticks since the last StopPlayback; it is taken modulo the frame count before
        /// indexing, so it never indexes past the arrays.
        /// </summary>
        private int frameIndex;
        private bool isPlaying;
        [CompilerGenerated]
        private string label;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public ChatContentHost GetChatContext() => 
            this.chatContext;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetChatContext(ChatContentHost e)
        {
            this.chatContext = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public int GetYOffset() => 
            this.yOffset;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetYOffset(int e)
        {
            this.yOffset = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsSelf() => 
            this.isSelf;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsSelf(bool e)
        {
            this.isSelf = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDisplayName() => 
            this.displayName;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDisplayName(string e)
        {
            this.displayName = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDurationSeconds() => 
            this.durationSeconds;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDurationSeconds(int e)
        {
            this.durationSeconds = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public Point GetTitlePosition() => 
            this.titlePosition;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTitlePosition(Point e)
        {
            this.titlePosition = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public Point GetAvatarPosition() => 
            this.avatarPosition;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAvatarPosition(Point e)
        {
            this.avatarPosition = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public Point GetCountPosition() => 
            this.countPosition;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCountPosition(Point e)
        {
            this.countPosition = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public string Title() => 
            this.messageId;

        public int Height { [MethodImpl(MethodImplOptions.NoInlining)] get => 
            this.height; }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public Rect Bounds() => 
            this.bounds;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBounds(Rect e)
        {
            this.bounds = e;
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUniqueId() => 
            this.uniqueId;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public object GetMessage() => 
            this.message;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioMessageControl(string displayName, AudioMessage message, ref int yOffset, ChatContentHost c, ChatUser displayObj)
        {
            this.animationTimer = new Timer();
            // The six frame bitmaps are loaded per instance here, one LoadResourceBitmap call
            // each.
            this.leftFrames = new Bitmap[] { ResourceDialogs.LoadResourceBitmap("valley/skin/im/message/voice_sending_left_01.png"), ResourceDialogs.LoadResourceBitmap("valley/skin/im/message/voice_sending_left_02.png"), ResourceDialogs.LoadResourceBitmap("valley/skin/im/message/voice_sending_left_03.png") };
            this.rightFrames = new Bitmap[] { ResourceDialogs.LoadResourceBitmap("valley/skin/im/message/voice_sending_right_01.png"), ResourceDialogs.LoadResourceBitmap("valley/skin/im/message/voice_sending_right_02.png"), ResourceDialogs.LoadResourceBitmap("valley/skin/im/message/voice_sending_right_03.png") };
            this.messageId = "";
            this.frameIndex = 0;
            this.isPlaying = false;
            // messageId is written three times; the value that remains, and that Title returns, is
            // the message's unique ID set a few lines below.
            this.messageId = displayName;
            // isSelf comes from the user's GetIsOnline result, and that same result picks the
            // right or left frame set for the initial icon below, so icon side and layout side
            // agree.
            this.SetIsSelf(displayObj.GetIsOnline());
            this.Avatar = displayObj.HeadImg;
            this.SetDisplayName(displayObj.DisplayName);
            // Rounds milliseconds up to whole seconds: 2500 ms gives 2500 % 1000 = 500 > 0, so 2 +
            // 1 = 3; 3000 ms gives exactly 3; 0 ms gives 0.
            this.SetDurationSeconds((message.SpanInMSecs % 0x3e8) > 0 ? ((message.SpanInMSecs / 0x3e8) + 1) : (message.SpanInMSecs / 0x3e8));
            this.messageId = message.GetUniqueID();
            this.SetYOffset(yOffset);
            this.SetChatContext(c);
            this.message = message;
            this.uniqueId = message.GetUniqueID();
            if (displayObj.GetIsOnline())
            {
                this.PlayIcon = this.rightFrames[0];
            }
            else
            {
                this.PlayIcon = this.leftFrames[0];
            }
            this.IsLarge = displayObj.GetPresence() == ChatNoticeKind.GroupChat;
            if (this.IsLarge)
            {
                this.height = 50;
            }
            else
            {
                // 0x1a is 26 pixels for the compact layout without a name line.
                this.height = 0x1a;
            }
            // Handler wired once here with a 200 ms interval, so a full three-frame cycle takes
            // 600 ms once playback starts.
            this.animationTimer.Elapsed += new ElapsedEventHandler(this.OnAnimationTimerElapsed);
            this.animationTimer.Interval = 200.0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnAnimationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Increment comes first, so the first tick after StartPlayback shows frame 1 instead
            // of the idle frame 0; for example, frameIndex 4 gives 4 % 3 = 1, the second bitmap.
            this.frameIndex++;
            Bitmap image = this.GetIsSelf() ? this.rightFrames[this.frameIndex % this.rightFrames.Length] : this.leftFrames[this.frameIndex % this.leftFrames.Length];
            // Goes through SetCurrentIcon so the host is invalidated and repaints with the new
            // frame.
            this.SetCurrentIcon(image);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Draw(DrawingContext c)
        {
            Size size;
            // Self messages are placed relative to the host's right edge; the others use fixed
            // left-side coordinates.
            if (this.GetIsSelf())
            {
                float x;
                float y;
                if (this.IsLarge)
                {
                    // The name ends 64 pixels from the right edge: x = width − 64 − measured text
                    // width, where the width is measured with a 9-point font.
                    size = this.GetChatContext().ActualSize;
                    x = size.Width - 64f;
                    size = TextMeasurer.MeasureText(this.GetDisplayName(), new Font("微软雅黑", 9f), 0);
                    x -= size.Width;
                    y = this.GetYOffset() + 4;
                    this.SetTitlePosition(new Point(x, y));
                    size = this.GetChatContext().ActualSize;
                    // Box sits 116 pixels from the right edge and 24 (0x18) below the row top,
                    // under the name line; with width 400 it starts at 284 and ends at 334, ten
                    // pixels left of the avatar at 344.
                    x = size.Width - 116f;
                    y = this.GetYOffset() + 0x18;
                    this.SetCountPosition(new Point(x, y));
                    size = this.GetChatContext().ActualSize;
                    x = size.Width - 56f;
                    y = this.GetYOffset();
                    this.SetAvatarPosition(new Point(x, y));
                }
                else
                {
                    // The compact self layout sets no title position; the box sits 7 pixels below
                    // the row top beside the avatar.
                    size = this.GetChatContext().ActualSize;
                    x = size.Width - 56f;
                    y = this.GetYOffset();
                    this.SetAvatarPosition(new Point(x, y));
                    size = this.GetChatContext().ActualSize;
                    x = size.Width - 116f;
                    y = this.GetYOffset() + 7;
                    this.SetCountPosition(new Point(x, y));
                }
                // Self box: the play icon goes at its right end (x + 27, 22×22) and the duration
                // with a trailing apostrophe at its left, with no width limit.
                c.FillRectangle(UiResources.WhiteBrush, new Rect(this.GetCountPosition().X, this.GetCountPosition().Y, 50f, 24f));
                c.DrawImage(this.PlayIcon, new Rect(this.GetCountPosition().X + 27f, this.GetCountPosition().Y, 22f, 22f), new Rect(0f, 0f, (float) this.PlayIcon.Width, (float) this.PlayIcon.Height), 1f);
                c.DrawString(new Point(this.GetCountPosition().X + 6f, this.GetCountPosition().Y + 2f), UiResources.BlackBrush, this.GetDurationSeconds().ToString() + "'", LabelFont, TextAlignment.Left);
            }
            else
            {
                float x;
                float y;
                if (this.IsLarge)
                {
                    // Other side: avatar at x 18 and box and name at x 60, so they start 10 pixels
                    // after the 32-pixel avatar ends.
                    x = 18f;
                    y = this.GetYOffset();
                    this.SetAvatarPosition(new Point(x, y));
                    x = 60f;
                    y = this.GetYOffset();
                    this.SetTitlePosition(new Point(x, y));
                    x = 60f;
                    y = this.GetYOffset() + 0x18;
                    this.SetCountPosition(new Point(x, y));
                }
                else
                {
                    x = 18f;
                    y = this.GetYOffset();
                    this.SetAvatarPosition(new Point(x, y));
                    x = 60f;
                    y = this.GetYOffset() + 5;
                    this.SetCountPosition(new Point(x, y));
                }
                // Mirror of the self box: the icon goes at the left (x + 3, IconSize) and the text
                // at x + 24, cut by CutForWidth to 40 pixels of LabelFont.
                c.FillRectangle(UiResources.WhiteBrush, new Rect(this.GetCountPosition().X, this.GetCountPosition().Y, 50f, 24f));
                c.DrawImage(this.PlayIcon, new Rect(new Point(this.GetCountPosition().X + 3f, this.GetCountPosition().Y), IconSize), new Rect(0f, 0f, (float) this.PlayIcon.Width, (float) this.PlayIcon.Height), 1f);
                c.DrawString(new Point(this.GetCountPosition().X + 24f, this.GetCountPosition().Y + 2f), UiResources.BlackBrush, TextMeasurer.CutForWidth(this.GetDurationSeconds().ToString() + "'", LabelFont, 40), LabelFont, TextAlignment.Left);
            }
            // Only the larger layout draws the name, in gray at 10 points, at the title position
            // set above.
            if (this.IsLarge)
            {
                c.DrawString(this.GetTitlePosition(), new SolidColorBrush(Color.Gray), this.GetDisplayName(), new Font("微软雅黑", 10f), TextAlignment.Left);
            }
            // Avatar is scaled from its full source size into a 32×32 square at the avatar
            // position.
            c.DrawImage(this.Avatar, new Rect(this.GetAvatarPosition(), new Size(32f, 32f)), new Rect(0f, 0f, (float) this.Avatar.Width, (float) this.Avatar.Height), 1f);
            // Bounds covers the 50×27 box and is what OnMouseMove tests; PlayButtonBounds is a
            // 22×22 square offset by 27 for self, and by 6 (large) or 3 (compact) for the other
            // side.
            if (this.IsLarge)
            {
                this.SetBounds(new Rect(this.GetCountPosition().X, this.GetCountPosition().Y, 50f, 27f));
                if (this.GetIsSelf())
                {
                    this.PlayButtonBounds = new Rect((float) (this.GetCountPosition().X + 0x1b), (float) this.GetCountPosition().Y, (float) 0x16, (float) 0x16);
                }
                else
                {
                    this.PlayButtonBounds = new Rect((float) (this.GetCountPosition().X + 6f), (float) this.GetCountPosition().Y, (float) 0x16, (float) 0x16);
                }
            }
            else
            {
                this.SetBounds(new Rect(this.GetCountPosition().X, this.GetCountPosition().Y, 50f, 27f));
                if (this.GetIsSelf())
                {
                    this.PlayButtonBounds = new Rect((float) (this.GetCountPosition().X + 0x1b), (float) this.GetCountPosition().Y, (float) 0x16, (float) 0x16);
                }
                else
                {
                    this.PlayButtonBounds = new Rect((float) (this.GetCountPosition().X + 3f), (float) this.GetCountPosition().Y, (float) 0x16, (float) 0x16);
                }
            }
        }

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetIsPlaying() => 
            this.isPlaying;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public string Caption() => 
            this.label;

        [CompilerGenerated, MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyCaption(string value)
        {
            this.label = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseDown(Point location)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartPlayback()
        {
            // The frames keep cycling from the current frameIndex until StopPlayback is called.
            this.animationTimer.Start();
            this.isPlaying = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopPlayback()
        {
            // Stops ticking, then resets frameIndex and shows frame 0 again, so the next
            // StartPlayback begins from the same frame.
            this.animationTimer.Stop();
            this.isPlaying = false;
            this.frameIndex = 0;
            if (this.GetIsSelf())
            {
                this.SetCurrentIcon(this.rightFrames[0]);
            }
            else
            {
                this.SetCurrentIcon(this.leftFrames[0]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseUp()
        {
            // Releasing the button returns the host cursor to the arrow, whatever the pointer
            // position.
            this.GetChatContext().Cursor = CursorKind.Arrow;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseMove(Point location)
        {
            // Hit test against the box rectangle recorded by the last Draw, so the cursor follows
            // the layout as it was last drawn.
            if (this.Bounds().Contains(location))
            {
                this.GetChatContext().Cursor = CursorKind.Hand;
            }
            else
            {
                this.GetChatContext().Cursor = CursorKind.Arrow;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCurrentIcon(Bitmap image)
        {
            this.PlayIcon = image;
            // Invalidate asks the host to repaint so the new icon appears; in this control it is
            // the only call that triggers a repaint.
            this.GetChatContext().Invalidate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseWheel(int yOffset)
        {
            // Only stores the new offset; the moved positions take effect in the next Draw.
            this.SetYOffset(yOffset);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AudioMessageControl()
        {
            // Runs once for the type; IconSize gives the 22×22 size used for the icon on the
            // other-side box.
            LabelFont = new Font("微软雅黑", 12f);
            IconSize = new Size(22f, 22f);
        }
    }
}
