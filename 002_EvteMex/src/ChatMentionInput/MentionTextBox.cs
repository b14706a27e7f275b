/*
 * Implements a CPF rich-text chat input that tracks @-mentions, shows a member popup near the
 * caret, and turns document content into plain text plus images and back. Typing "@" opens the
 * GroupAtUserMenu, later keystrokes build a filter that refreshes the list, and InsertMention
 * writes the chosen name and records it in mentionNames. Copy and paste share a buffer and a
 * position-to-name index kept on the main window, so PasteContent reproduces only what the latest
 * CopySelectionToClipboard stored. ExportContent reads document children into text with
 * per-position emoji indexes and images, while ParseContent and AppendElements build blocks from
 * message content.
 */
using CPF;
using CPF.Controls;
using CPF.Documents;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using ESBasic.ObjectManagement.Managers;
using EvteMex.Flat.Linux.Controls;
using EvteMex.Flat.Linux.Controls.Templates;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TalkBase;
using CPFWindow = CPF.Controls.Window;

namespace ChatMentionInput {
	internal class MentionTextBox : CPF.Controls.TextBox {
		DateTime lastInputTime;
		/// <summary>
		/// Maps member ID to display name; the key "-1" with an empty name marks an everyone
		/// mention, which blocks later individual entries in InsertMention.
		/// </summary>
		ObjectManager<string, string> mentionNames;
		string emojiDirectory;
		Thickness defaultOwnMargin;
		Thickness defaultPeerMargin;
		internal EvteMex.Flat.Linux.Controls.FlatChatGroupBox chatGroupBox;
		Thickness ownMessageMargin;
		Thickness peerMessageMargin;
		bool isEditable;
		internal ObjectManager<string, string> GetMentionNames() {
			return mentionNames;
		}
		internal void SetMentionNames(ObjectManager<string, string> names) {
			mentionNames = names;
		}
		bool isReadOnly;
		internal bool GetIsReadOnly() {
			return isReadOnly;
		}
		/// <summary>
		/// Whichever value is passed, paste, drop and emoji flags are cleared; isEditable is kept
		/// as the opposite of isReadOnly.
		/// </summary>
		internal void SetIsReadOnly(bool value) {
			isReadOnly = value;
			isEditable = !value;
			enablePaste = false;
			enableDrop = false;
			enableEmoji = false;
		}
		object syncRoot;
		bool enablePaste;
		bool enableDrop;
		bool enableCopy;
		bool enableSelect;
		bool enableEmoji;
		ContextMenu imageMenu;
		internal MentionTextBox() {
			lastInputTime = DateTime.MinValue;
			mentionNames = new ObjectManager<string, string>();
			// Ends with the path separator so file names such as "05.png" can be appended directly
			// in CreateEmojiElement and PasteContent.
			emojiDirectory = AppDomain.CurrentDomain.BaseDirectory + Resources.StringDecryptor.GetStringAt(1674) + Utilities.UiResources.PathSeparator;
			float left = 0;
			float top;
			float right;
			float bottom;
			top = 0;
			right = 30;
			bottom = 10;
			ownMessageMargin = new Thickness(left, top, right, bottom);
			left = 30;
			top = 0;
			right = 0;
			bottom = 10;
			peerMessageMargin = new Thickness(left, top, right, bottom);
			isEditable = true;
			isReadOnly = false;
			syncRoot = new object();
			enablePaste = true;
			enableDrop = true;
			enableCopy = true;
			enableSelect = true;
			enableEmoji = true;
			// The single menu item saves whatever image ShowImageMenu last stored in menuImage.
			imageMenu = new ContextMenu {
				Items = new UIElement[] {
					new MenuItem {
						Header = "复制图片",
						Commands = {
							{ "Click", OnCopyImageClick },
						},
					},
				},
			};
			// Size changes call UpdateAtUserMenu(false), which only moves a menu that is already
			// open.
			this.DesiredSizeChanged += OnDesiredSizeChanged;
			atUserMenu = new GroupAtUserMenu();
			atUserMenu.Dismissed += OnAtUserMenuDismissed;
			atUserMenu.SelectionHandler = this;
		}
		/// <summary>
		/// AppendElements creates one instance per content item, so each picture's commands act on
		/// the preview frame captured in that instance.
		/// </summary>
		private sealed class ImageClickHandler {
			public App.Imaging.Previews.PreviewFrame mentionImage;
			public MentionTextBox owner;
			internal void OpenImagePreview(CpfObject sender, object args) {
				ImagePreview.ImagePreviewWindow preview = new ImagePreview.ImagePreviewWindow(mentionImage.Source);
				preview.ShowDialog((CPFWindow)owner.Root);
			}
			/// <summary>
			/// Only a right click stores the image in the owner and opens the menu anchored on the
			/// clicked picture.
			/// </summary>
			internal void ShowImageMenu(CpfObject sender, object args) {
				MouseButtonEventArgs mouseArgs = args as MouseButtonEventArgs;
				if (mouseArgs.MouseButton == MouseButton.Right) {
					owner.menuImage = mentionImage.Source;
					owner.imageMenu.PlacementTarget = (UIElement)sender;
					owner.imageMenu.IsOpen = true;
				}
			}
		}
		GroupAtUserMenu atUserMenu;
		string mentionFilter;
		/// <summary>
		/// The filter is reset so the next "@" starts the member list unfiltered.
		/// </summary>
		void OnAtUserMenuDismissed() {
			Invocation.DelegateRunner.RunAction(HideAtUserMenu);
			mentionFilter = "";
		}
		void OnDesiredSizeChanged(object sender, EventArgs e) {
			UpdateAtUserMenu(false);
		}
		/// <summary>
		/// Copies the HTML text character by character into the shared LogBuffer, collapsing each
		/// "&lt;name " tag into one space and recording, under that buffer position, the text
		/// between the tag's last '=' and last quote. For example, &lt;name v=05 a.png"&gt; at
		/// index 3 becomes a space at index 3 with IdToNameIndex[3] = "05 a.png". Other markup is
		/// copied as is, and the clipboard receives the buffer plus "\r\n".
		/// </summary>
		internal void CopySelectionToClipboard(string html) {
			Login.LoginWindow.mainWin.LogBuffer = new StringBuilder("");
			Login.LoginWindow.mainWin.IdToNameIndex = new ObjectManager<int, string>();
			html = html.Replace("</span>", "ptgg");
			char[] chars = html.ToCharArray();
			for (int i = 0; i < chars.Length; i++) {
				if (chars[i] == '<' && html.Length > i + 3 && html.Substring(i, 3) != "<p>") {
					int start = html.IndexOf("<name ", i);
					int end = html.IndexOf("\"></name>", i);
					if (start == i && end != -1) {
						string tag = html.Substring(start, (end - start) + 2);
						int length = tag.LastIndexOf('"') - tag.LastIndexOf('=');
						string imageName = tag.Substring(tag.LastIndexOf('=') + 1, length - 1);
						Login.LoginWindow.mainWin.IdToNameIndex.Add(i, imageName);
						string removed = html.Remove(i, (end - start) + 2);
						// One space keeps a single slot at index i, which PasteContent turns back
						// into a picture; chars is rebuilt because the string length changed.
						html = removed.Insert(i, " ");
						chars = html.ToCharArray();
					}
				}
				Login.LoginWindow.mainWin.LogBuffer.Append(chars[i]);
			}
			Clipboard.SetData((DataFormat.Text, Login.LoginWindow.mainWin.LogBuffer.ToString() + "\r\n"));
		}
		internal void CloseAtUserMenu() {
			if (atUserMenu.IsOpen) {
				atUserMenu.IsOpen = false;
				mentionFilter = "";
			}
		}
		/// <summary>
		/// "@" opens the menu only when a group box is set and the menu is closed; any input while
		/// it is open, including another "@", is appended to the filter instead.
		/// </summary>
		protected override void OnTextInput(TextInputEventArgs e) {
			base.OnTextInput(e);
			if ((e.Text == "@") && chatGroupBox != null && !atUserMenu.IsOpen) {
				UpdateAtUserMenu(true);
				List<string> keys = mentionNames.GetKeyList();
				foreach (string key in keys) {
					// Entries whose "@name" no longer appears in Text are dropped; the everyone
					// entry has an empty name, so its "@" test matches the "@" just typed and it
					// survives.
					if (!Text.Contains("@" + mentionNames.Get(key))) {
						mentionNames.Remove(key);
					}
				}
			}
			else if (atUserMenu.IsOpen) {
				mentionFilter += e.Text;
				UpdateAtUserMenu(true);
			}
		}
		/// <summary>
		/// The popup sits below the box, shifted right to 16 past the caret; if the caret plus 160
		/// passes the width it moves 180 left. With width 300 and caret at 200, 360 &gt; 300, so
		/// the offset is 216 - 180 = 36. Needs chatGroupBox whenever the menu is open or shown.
		/// </summary>
		void UpdateAtUserMenu(bool show) {
			if (atUserMenu.IsOpen | show) {
				Point caret = GetCaretPoint();
				Point origin = this.TransformPoint(new Point(0, 0));
				Point offset = new Point {
					X = caret.X - origin.X + 16,
					Y = 0
				};
				bool overflow = (caret.X - origin.X) + 160 > ActualSize.Width;
				if (overflow) {
					offset.X -= 180;
				}
				atUserMenu.RefreshMembers(chatGroupBox.group.ID, mentionFilter);
				atUserMenu.Placement = PlacementMode.Bottom;
				atUserMenu.PlacementTarget = this;
				atUserMenu.PopupMarginLeft = offset.X;
				atUserMenu.PopupMarginTop = offset.Y;
				if (show) {
					atUserMenu.IsOpen = true;
				}
			}
		}
		/// <summary>
		/// Depends on the template layout: the first child must be the ScrollViewer and the caret
		/// Line must sit five first-child levels beneath it, or the casts fail. Only y is corrected
		/// for scrolling.
		/// </summary>
		Point GetCaretPoint() {
			UIElement scrollElement = GetChildren()[0];
			UIElement caretElement = scrollElement.GetChildren()[0].GetChildren()[0].GetChildren()[0].GetChildren()[0].GetChildren()[0];
			ScrollViewer scrollViewer = (ScrollViewer)scrollElement;
			Line caretLine = (Line)caretElement;
			Point endPoint = caretLine.EndPoint;
			float x = endPoint.X;
			float y = caretLine.EndPoint.Y - scrollViewer.VerticalOffset;
			return new Point(x, y);
		}
		/// <summary>
		/// A null member means everyone: all names are cleared and only "-1" remains. For a member,
		/// the already typed filter is cut from the front of the name, so "Alice" with filter "Al"
		/// inserts "ice ".
		/// </summary>
		internal void InsertMention(Contacts.MemberItem member) {
			string text = "";
			if (member == null) {
				mentionNames.Clear();
				mentionNames.Add("-1", "");
				text = "所有人";
			}
			else {
				string existing = mentionNames.Get(member.ID);
				string everyone = GetMentionNames().Get("-1");
				if ((existing == null) && (everyone == null)) {
					mentionNames.Add(member.ID, member.Name);
				}
				text = member.Name;
				if (!string.IsNullOrEmpty(mentionFilter)) {
					text = text.Remove(0, mentionFilter.Length);
				}
			}
			System.Collections.Generic.IList<uint> caret;
			caret = CaretIndex;
			InsertText(text + " ", (int)caret[0], unchecked((short)-1));
			CaretIndex.Clear();
			// The caret is moved to the document end, not just past the inserted text.
			CaretIndex.Add((uint)Document.Children.Count);
		}
		internal void ResetLastInputTime() {
			lastInputTime = DateTime.MinValue;
		}
		internal void ClearContent() {
			Document.Children.Clear();
			Text = string.Empty;
			ScrollToEnd();
		}
		void AppendRightAlignedText(string text) {
			Block block = new Block(text, -1) {
				TextAlignment = TextAlignment.Right,
				Width = 250,
				Top = 4
			};
			Document.Add(block);
		}
		/// <summary>
		/// Returns null for missing content or text. With non-text items, placeholder characters
		/// are removed from the highest position down so lower positions stay valid, then images
		/// are inserted at their positions in list order. For "a#b" with position 1: "ab", then [a,
		/// b], then [a, image, b]; this lines up only when positions ascend.
		/// </summary>
		List<ChatContent.ContentItem> ParseContent(ChatBoxContent2 content) {
			if (content == null || content.Text == null) {
				return null;
			}
			List<ChatContent.ContentItem> items = new List<ChatContent.ContentItem>();
			if (content.NonTextItemDictionary != null && content.NonTextItemDictionary.Count > 0) {
				string text = content.Text;
				for (int i = content.NonTextItemPositions.Count - 1; i >= 0; i--) {
					text = text.Remove((int)content.NonTextItemPositions[i], 1);
				}
				string plainText = text;
				for (int i = 0; i < plainText.Length; i++) {
					char ch = plainText[i];
					items.Add(new App.Messaging.MessageEnvelope(ch.ToString()));
				}
				for (int i = 0; i < content.NonTextItemPositions.Count; i++) {
					uint position = content.NonTextItemPositions[i];
					uint imageIndex = content.NonTextItemDictionary[position];
					items.Insert((int)position, new App.Imaging.ImageFrame((int)imageIndex, Assets.AvatarCache.GetHeadImageById()[imageIndex]));
				}
			}
			else {
				string text = content.Text;
				for (int i = 0; i < text.Length; i++) {
					char ch = text[i];
					items.Add(new App.Messaging.MessageEnvelope(ch.ToString()));
				}
			}
			return items;
		}
		/// <summary>
		/// Characters become DocumentChar, emoji frames become 24-pixel pictures tagged with their
		/// index, and preview frames become up to 400-pixel pictures without a tag but with preview
		/// and menu commands. The tag decides how ExportContent treats the picture.
		/// </summary>
		void AppendElements(Block block, List<ChatContent.ContentItem> items) {
			if (block == null || items == null) {
				return;
			}
			foreach (ChatContent.ContentItem item in items) {
				MentionTextBox.ImageClickHandler handler = new MentionTextBox.ImageClickHandler();
				handler.owner = this;
				if (item is App.Messaging.MessageEnvelope envelope) {
					block.Add(new DocumentChar(envelope.GetBody()[0]) {
						Top = 4,
					});
				}
				else if (item is App.Imaging.ImageFrame frame) {
					block.Add(new InlineUIContainer() {
						UIElement = new Picture() {
							MarginTop = 4,
							MarginRight = 2,
							MaxWidth = 24,
							MaxHeight = 24,
							IsAntiAlias = true,
							Stretch = Stretch.UniformToFill,
							StretchDirection = StretchDirection.DownOnly,
							MarginBottom = 0,
							MarginLeft = 4,
							Source = frame.Source,
							Tag = frame.GetIndex()
						}
					});
				}
				else if ((handler.mentionImage = item as App.Imaging.Previews.PreviewFrame) != null) {
					block.Add(new InlineUIContainer() {
						UIElement = new Picture() {
							MarginTop = 4,
							MarginRight = 2,
							MaxWidth = 400,
							MaxHeight = 400,
							IsAntiAlias = true,
							Stretch = Stretch.Uniform,
							StretchDirection = StretchDirection.DownOnly,
							MarginBottom = 0,
							MarginLeft = 4,
							Source = handler.mentionImage.Source,
							Commands = {
								{ "DoubleClick", handler.OpenImagePreview },
								{ "Click", handler.ShowImageMenu },
							},
						},
					});
				}
			}
		}
		/// <summary>
		/// Walks the buffer backwards and inserts each element at the same caret index, so each
		/// insert pushes the previous ones right and the original order returns: "ab" inserts b,
		/// then a before it. The caret itself is not moved.
		/// </summary>
		internal void PasteContent() {
			string text = Login.LoginWindow.mainWin.LogBuffer.ToString();
			char[] chars = text.ToCharArray();
			int position = 0;
			for (int i = chars.Length - 1; i >= 0; i--) {
				string imageName = Login.LoginWindow.mainWin.IdToNameIndex.Get(i);
				if (Login.LoginWindow.mainWin.IdToNameIndex.Get(i) != null) {
					// The number before the first space, minus one, becomes the tag: "05 a.png"
					// gives 4.
					int emojiIndex = int.Parse(imageName.Substring(0, imageName.IndexOf(" "))) - 1;
					InlineUIContainer container = new InlineUIContainer() {
						UIElement = new Picture() {
							MarginTop = 4,
							MarginRight = 2,
							MaxWidth = 24,
							MaxHeight = 24,
							IsAntiAlias = true,
							Stretch = Stretch.UniformToFill,
							StretchDirection = StretchDirection.DownOnly,
							MarginBottom = 0,
							MarginLeft = 4,
							Source = emojiDirectory + imageName,
							Tag = emojiIndex,
						},
					};
					int insertIndex = (int)(CaretIndex.Count == 0 ? 0U : CaretIndex[0]);
					Document.Children.Insert(insertIndex, container);
					position++;
				}
				else {
					DocumentChar documentChar = new DocumentChar(chars[i]) {
						Top = 4,
					};
					int insertIndex = (int)(CaretIndex.Count == 0 ? 0U : CaretIndex[0]);
					Document.Children.Insert(insertIndex, documentChar);
					position++;
				}
			}
		}
		InlineUIContainer CreateEmojiElement(int index) {
			App.Imaging.ImageFrame frame = new App.Imaging.ImageFrame(index, Assets.AvatarCache.GetHeadImageById()[(uint)index]);
			// File numbers are index + 1, zero-padded below ten: index 4 gives "05.png", index 11
			// gives "12.png".
			string number = (index + 1).ToString();
			if (index < 9) {
				number = "0" + number;
			}
			string path = emojiDirectory + number + ".png";
			return new InlineUIContainer() {
				UIElement = new Picture() {
					MarginTop = 4,
					MarginRight = 2,
					MaxWidth = 24,
					MaxHeight = 24,
					IsAntiAlias = true,
					Stretch = Stretch.Uniform,
					StretchDirection = StretchDirection.DownOnly,
					MarginBottom = 0,
					MarginLeft = 4,
					Source = path,
					Tag = frame.GetIndex()
				},
			};
		}
		internal void InsertEmoji(int index) {
			int insertIndex = (int)(CaretIndex.Count == 0 ? 0U : CaretIndex[0]);
			Document.Children.Insert(insertIndex, CreateEmojiElement(index));
			CaretIndex.Clear();
			CaretIndex.Add((uint)(insertIndex + 1));
		}
		/// <summary>
		/// Each char or picture child adds exactly one character, so dictionary keys (child
		/// indexes) match text positions. Non-whitespace and '\n' are kept, other whitespace
		/// becomes a space, and pictures become a space. Tagged pictures record their emoji index;
		/// untagged ones reload their bitmap from Source. The text is returned in lastError.
		/// </summary>
		internal App.Imaging.Cache.ImageCacheState ExportContent() {
			Dictionary<int, int> emojiIndexes = new Dictionary<int, int>();
			Dictionary<int, CPF.Drawing.Image> images = new Dictionary<int, Image>();
			StringBuilder builder = new StringBuilder("");
			for (int i = 0; i < Document.Children.Count; i++) {
				IDocumentElement element = Document.Children[i];
				DocumentChar documentChar = element as DocumentChar;
				InlineUIContainer container = element as InlineUIContainer;
				if (documentChar != null) {
					if (!string.IsNullOrWhiteSpace(documentChar.Char.ToString())) {
						builder.Append(documentChar.Char);
					}
					else if (documentChar.Char == '\n') {
						builder.Append('\n');
					}
					else {
						builder.Append(' ');
					}
				}
				if (container != null) {
					builder.Append(" ");
					Picture picture = container.UIElement as Picture;
					if (picture.Tag == null) {
						images.Add(i, (Image)AppResources.ResourceDialogs.LoadBitmap(picture.Source.ToString()));
					}
					else {
						emojiIndexes.Add(i, (int)picture.Tag);
					}
				}
			}
			string text = builder.ToString();
			return new App.Imaging.Cache.ImageCacheState() { countsByKey = emojiIndexes, imagesByKey = images, lastError = text };
		}
		Image menuImage;
		/// <summary>
		/// A cancelled dialog returns an empty path and nothing is written; after
		/// ConfigureAwait(false) the file may be written off the UI thread.
		/// </summary>
		async void SaveImage(Image image) {
			if (image != null) {
				Task<string> task = AppResources.ResourceDialogs.ShowSaveFileDialog((CPFWindow)Root, "复制图片", DateTime.Now.Ticks.ToString() + ".png");
				string savePath = await task.ConfigureAwait(false);
				if (!string.IsNullOrEmpty(savePath)) {
					Imaging.ControlExtensions.SaveToFile(image, savePath);
				}
			}
		}
		void OnCopyImageClick(CpfObject sender, object args) {
			SaveImage(menuImage);
		}
		/// <summary>
		/// Run through DelegateRunner when the menu reports dismissal.
		/// </summary>
		void HideAtUserMenu() {
			atUserMenu.IsOpen = false;
		}
	}
}
