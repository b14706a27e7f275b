/*
 * Lays out and paints one chat message as a single-row bubble of input items on a CPF drawing
 * context, and switches the host cursor on hover. The constructor copies the items, rebuilding
 * text items for the message's side, and sets a top offset of 30 that OnMouseWheel later replaces.
 * Draw first measures the content width, then places the bubble on the right for own messages and
 * at x 60 otherwise. It then paints the items left to right and ends with an ellipsis when the row
 * is too wide. The bubble rectangle Draw stores is what Bounds returns and OnMouseMove tests, so
 * hit testing follows the last paint.
 */
namespace ChatInputPanels
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.CompilerServices;
	using CPF.Drawing;
	using EvteMex.Flat.Linux.Controls;
	using ChatRecords;
	using Utilities;
	using Resources;
	using DrawableSurface;
	using RenderSurfaceHost;
	using ChatTextItems;
	using YQFRheXpu5DIC9CUZAl;
	using CursorTypes;

	internal class ChatInputRowPanel : ChatControlBase
	{
		/// <summary>
		/// Both the constructor and every Draw set this to 26, and nothing in this class assigns
		/// another value.
		/// </summary>
		public int Height
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.height;
			}
		}

		/// <summary>
		/// The wheel value replaces the top offset instead of adding to it; the next Draw places
		/// the bubble 6 pixels above it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnMouseWheel(int offset)
		{
			this.SetTopOffset(offset);
		}

		/// <summary>
		/// The record supplies both the row's Title (its GUID) and its caption (the user name).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ChatInputRowPanel(List<ICydebexChatInputItem> inputItems, ChatContentHost host, bool isOwnMessage, ChatInputRecord record, bool drawBackground = true)
		{
			this.backgroundOpacity = 0.5f;
			this.sourceName = string.Empty;
			this.layoutState = new ChatLayoutState();
			// The record GUID replaces the empty default and identifies the row through
			// Title.
			this.sourceName = record.GetRecordGuid();
			this.SetIsOwnMessage(isOwnMessage);
			this.SetHost(host);
			this.ApplyCaption(record.GetUserName());
			this.drawBackground = drawBackground;
			this.items = new List<ICydebexChatInputItem>();
			foreach (ICydebexChatInputItem inputItem in inputItems)
			{
				// Text items are rebuilt with this row's own-message flag so they match its side;
				// any other item is added as the same instance.
				ChatTextItem textItem = inputItem as ChatTextItem;
				if (textItem != null)
				{
					this.items.Add(new ChatTextItem(textItem.Content, this.GetIsOwnMessage(), false, true));
				}
				else
				{
					this.items.Add(inputItem);
				}
			}
			// At this starting offset the bubble's top lands at y 24, since Draw subtracts 6.
			this.SetTopOffset(30);
			this.height = 26;
			// Light grey fill painted behind the bubble only when drawBackground is true.
			this.backgroundBrush = new SolidColorBrush(Color.FromRgb((byte)232, (byte)232, (byte)232));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ChatInputRowPanel()
		{
			// Shared 14-point regular font, used in this class only for the "..." marker.
			DefaultFont = new Font(StringDecryptor.GetStringAt(1692), 14f, FontStyles.Regular);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Draw(DrawingContext e)
		{
			int itemCount = this.items.Count;
			// 130 pixels of the host width are reserved; a host 630 wide gives a maxLineWidth of
			// 500.
			this.maxLineWidth = (int)this.GetHost().ActualSize.Width - 130;
			int lineHeight = 24;
			int lineCount = 0;
			int lineX = 0;
			int indicatorWidth = 0;
			Size bubbleSize;
			if (this.showIndicator)
			{
				// The image height divided by 41 gives a frame count, and the width divided by
				// that gives the frame width; a 40×164 image gives 4 frames 10 wide and an
				// indicatorWidth of 18 after the 8-pixel gap.
				int frameCount = this.indicatorImage.Height / 41;
				int frameWidth = this.indicatorImage.Width / frameCount;
				this.indicatorSize = new Size(frameWidth, 41f);
				indicatorWidth = (int)(this.indicatorSize.Width + 8f);
			}
			int index = 0;
			// Measuring pass: nothing is drawn here; a "\n" text item starts a new line, and
			// wrapping pins contentWidth to maxLineWidth.
			while (index < this.items.Count)
			{
				ICydebexChatInputItem item = this.items[index];

				ChatTextItem textItem = item as ChatTextItem;
				if (textItem != null && textItem.Content == "\n")
				{
					lineCount++;
					lineX = 0;
				}
				else
				{
					// Counts a 1-pixel gap and 4 pixels of padding; with maxLineWidth 500, no
					// indicator, lineX 480 and an item 20 wide, 480+20+5 = 505 ≥ 500, so the item
					// wraps.
					if (lineX + item.Width + 1 + 4 >= this.maxLineWidth - indicatorWidth)
					{
						lineCount++;
						lineX = 0;
						this.contentWidth = this.maxLineWidth;
					}
					// Non-text items advance one extra pixel, the same gap the drawing pass
					// applies, so both passes agree.
					if (textItem != null)
					{
						lineX += item.Width;
					}
					else
					{
						lineX += item.Width + 1;
					}
					// contentWidth keeps the widest line seen.
					this.contentWidth = ((this.contentWidth > lineX) ? this.contentWidth : lineX);
				}
				index++;
			}
			if (this.GetIsOwnMessage())
			{
				// Own messages are right-aligned; with a host 630 wide, contentWidth 200 and no
				// indicator, x is 630−200−0−82 = 348.
				this.SetOrigin(new Point(this.GetHost().ActualSize.Width - (float)this.contentWidth - (float)indicatorWidth - 82f, (float)(this.GetTopOffset() - 6)));
			}
			else
			{
				this.SetOrigin(new Point(60f, (float)(this.GetTopOffset() - 6)));
			}
			this.drawY = (int)this.GetOrigin().Y;
			// The bubble height is fixed at one line, 32 without the indicator and 52 with it,
			// while its width is contentWidth plus 18, plus indicatorWidth when shown; items start
			// 11 or 6 pixels in from the origin.
			if (this.showIndicator)
			{
				this.drawX = (int)this.GetOrigin().X + 11;
				bubbleSize = new Size((float)(this.contentWidth + indicatorWidth + 18), (float)(lineHeight + 28));
			}
			else
			{
				this.drawX = (int)this.GetOrigin().X + 6;
				bubbleSize = new Size((float)(this.contentWidth + 18), (float)(lineHeight + 8));
			}
			this.bubbleBounds = new Rect(this.GetOrigin(), bubbleSize);
			if (this.drawBackground)
			{
				this.FillBackground(e, this.bubbleBounds, this.backgroundOpacity);
			}
			// Drawing pass: every item stays on one row, "\n" items included, and the first item
			// that would reach the limit is replaced by "...".
			for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
			{
				int nextWidth = 0;
				// The next item's width is counted only when at least two items follow the current
				// one, so the last two items are tested on their own width.
				if (itemCount - itemIndex > 2)
				{
					nextWidth = this.items[itemIndex + 1].Width;
				}
				ICydebexChatInputItem item = this.items[itemIndex];

				ChatTextItem textItem = item as ChatTextItem;
				// Same limit as the measuring pass, shifted by origin X because drawX is an
				// absolute position.
				if (this.drawX + item.Width + nextWidth + 1 + 4 >= this.maxLineWidth - indicatorWidth + (int)this.GetOrigin().X)
				{
					this.DrawEllipsis(e, new Point((float)(this.drawX + 4), (float)(this.drawY + 6)));
					break;
				}
				item.Draw(e, new Point((float)(this.drawX + 4), (float)(this.drawY + 6)), false);
				if (textItem != null)
				{
					this.drawX += item.Width;
				}
				else
				{
					this.drawX += item.Width + 1;
				}
			}
			if (this.showIndicator)
			{
				// The indicator sits 13 pixels past the content width at indicatorSize, its top 6
				// pixels below the origin.
				this.DrawImageScaled(e, this.indicatorImage, new Point(this.GetOrigin().X + (float)this.contentWidth + 13f, this.GetOrigin().Y + 6f), this.indicatorSize);
			}
			// Hit bounds cover the whole bubble, indicator area included.
			this.SetHitBounds(this.bubbleBounds);
			this.height = 26;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawAvatarAt(DrawingContext e, Image image, Point position)
		{
			// The avatar is scaled to indicatorImage's full pixel size, so that image's dimensions
			// decide the avatar size.
			this.DrawImageScaled(e, image, position, new Size((float)this.indicatorImage.Width, (float)this.indicatorImage.Height));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DrawImageScaled(DrawingContext e, Image image, Point position, Size size)
		{
			Rect destination = new Rect(position, size);
			// The whole image is the source, scaled into the destination at full opacity.
			Rect source = new Rect(0f, 0f, (float)image.Width, (float)image.Height);
			e.DrawImage(image, destination, source, 1f);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawEllipsis(DrawingContext e, Point position)
		{
			// No width limit and no trimming, so "..." is drawn whole in black with DefaultFont.
			e.DrawString(position, UiResources.BlackBrush, "...", DefaultFont, TextAlignment.Left, float.MaxValue, default(TextDecoration), float.MaxValue, TextTrimming.None, default(Stroke), null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillBackground(DrawingContext e, Rect bounds, float opacity)
		{
			e.FillRectangle(this.backgroundBrush, bounds);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Rect Bounds()
		{
			return this.hitBounds;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetHitBounds(Rect bounds)
		{
			this.hitBounds = bounds;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Caption()
		{
			return this.senderName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ApplyCaption(string name)
		{
			this.senderName = name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnMouseUp()
		{
			// Mouse-up always restores the arrow cursor, whatever the pointer position.
			this.GetHost().Cursor = CursorKind.Arrow;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnMouseMove(Point e)
		{
			// hitBounds is set only by Draw, so the hand cursor follows the last painted bubble.
			if (this.Bounds().Contains(e))
			{
				this.GetHost().Cursor = CursorKind.Hand;
				return;
			}
			this.GetHost().Cursor = CursorKind.Arrow;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnMouseDown(Point e)
		{
		}

		public static Font DefaultFont;

		private float backgroundOpacity;


		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isOwnMessage;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private bool GetIsOwnMessage()
		{
			return this.isOwnMessage;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetIsOwnMessage(bool value)
		{
			this.isOwnMessage = value;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ChatContentHost host;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private ChatContentHost GetHost()
		{
			return this.host;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetHost(ChatContentHost value)
		{
			this.host = value;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int topOffset;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private int GetTopOffset()
		{
			return this.topOffset;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetTopOffset(int value)
		{
			this.topOffset = value;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Point origin;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private Point GetOrigin()
		{
			return this.origin;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetOrigin(Point value)
		{
			this.origin = value;
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Point location;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private Point GetLocation()
		{
			return this.location;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetLocation(Point value)
		{
			this.location = value;
		}

		/// <summary>
		/// Origin plus bubble size, recomputed on each Draw and copied into hitBounds.
		/// </summary>
		private Rect bubbleBounds;

		private string sourceName;

		private int maxLineWidth;

		private int height;

		private List<ICydebexChatInputItem> items;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string Title()
		{
			return this.sourceName;
		}

		private ChatLayoutState layoutState;

		private int contentWidth;

		public SolidColorBrush backgroundBrush;

		/// <summary>
		/// Absolute pen position for the drawing pass, reset from the origin on every Draw and
		/// advanced per item.
		/// </summary>
		private int drawX;

		private int drawY;

		private Image indicatorImage;

		private bool showIndicator;

		private Size indicatorSize;

		private bool drawBackground;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Rect hitBounds;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string senderName;
	}
}
