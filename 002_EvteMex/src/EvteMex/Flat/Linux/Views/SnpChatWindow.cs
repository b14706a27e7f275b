/*
 * Shows one chat message, looked up by its GUID, in a small read-only window. The constructor
 * loads the record and splits it into plain text and emoji positions. InitializeComponent puts
 * both into a text box. For a message the current user received, OnInitialized sends a read notice
 * and starts a countdown that closes the window. The hover methods swap the close button's
 * picture.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using TalkBase;
using EvteMex.Flat.Linux.Controls;
using Utilities;
using Assets;
using Resources;
using Client2;
using ChatRegistry;
namespace EvteMex.Flat.Linux.Views
{
    public class SnpChatWindow : Window
    {
        private string friendID;
        private string contentText;
        private string messageGuid;
        private ChatContentBox chatContentBox;
        private string displayText;
        /// <summary>
        /// Maps a character position in the text to an emoji index; the keys become InsertImage
        /// positions.
        /// </summary>
        private Dictionary<uint, uint> nonTextItems;
        /// <summary>
        /// True when another user sent the message. It gates the read notice, the countdown and the
        /// countdown panel.
        /// </summary>
        private bool isReceived = false;
        private Panel countdownPanel;
        public Picture ClosePicture;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SnpChatWindow(string _uid, string friendId)
        {
            friendID = friendId;
            messageGuid = _uid;
            var value = AppServices.GetChatContext().ChatRecordPersister().GetChatMessageRecord4GUID(messageGuid);
            if (value.SpeakerID != AppServices.GetRapidPassiveEngine().CurrentUserID) isReceived = true;
            var chatBoxContent = new ChatBoxContent2(value.ContentString, value.GetEmotionDic());
            contentText = chatBoxContent.Text;
            // Removes every occurrence of one fixed string from the text before it is shown.
            displayText = contentText.Replace(StringDecryptor.GetStringAt(20), string.Empty);
            nonTextItems = chatBoxContent.NonTextItemDictionary;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            base.OnInitialized();
            if (isReceived)
            {
                // Sends the message GUID, with the friend as creator, as a read notice, then
                // passes the same GUID to the friend's chat panel.
                AppServices.GetChatContext().Session().ReadSnapchatMessage(AppServices.GetRapidPassiveEngine().CurrentUserID, new SnapchatMessageRead() { GUID = messageGuid, SourceCreatorID = friendID });
                ChatSessionCache.FindChatSession(friendID).GetChatPanel().ApplyLastWords(messageGuid, true, true);
                var secText = FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(22842));
                int sec = 9;
                var timer = new Timer();
                timer.Interval = 1000;
                // Ticks show 9 down to 1 and close on the tenth tick, about ten seconds after
                // start. Elapsed fires off the UI thread, so each tick is posted to the UI thread;
                // after Close the same tick still sets the text to 0 and decrements.
                timer.Elapsed += (_s, _e) =>
                {
                    CPF.Threading.Dispatcher.MainThread.BeginInvoke(() =>
                    {
                        if (sec == 0)
                        {
                            timer.Stop();
                            Close();
                        }
                        secText.Text = sec.ToString();
                        sec--;
                    });
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Builds the window, then fills the text box. Each emoji index becomes a one-based file
        /// number; numbers for indexes below 9 get a fixed prefix. For example, index 3 uses "4"
        /// behind the prefix, and index 12 uses "13".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            Title = StringDecryptor.GetStringAt(22868);
            Width = 360;
            Height = 280;
            Panel panel;
            Panel panel2;
            Panel panel3;
            Panel panel4;
            Button button;
            TextBox textBox;
            base.CommandContext = this;
            base.Background = Color.Transparent;
            base.Children.Add(panel = new Panel
            {
                BorderThickness = 1,
                BorderType = BorderType.BorderThickness,
                BorderFill = Color.FromRgb(212, 212, 212),
                ClipToBounds = true,
                Background = Color.FromRgb(212, 212, 212),
                Size = SizeField.Fill,
                Children = {
                   ( panel2 = new Panel{
                        Height = 30,
                        Width = StringDecryptor.GetStringAt(3154),
                        Background = StringDecryptor.GetStringAt(3166),
                        MarginTop = 0,
                        Children ={
                            new TextBlock
                            {
                                MarginLeft = 6,
                                Text = StringDecryptor.GetStringAt(22868),
                                Foreground=Color.White,
                            },
                            (button = new Button
                            {
                            MarginTop = 0,
                                Name =  StringDecryptor.GetStringAt(3184),
                                PresenterFor=this,
                                MarginRight = 0,
                                Classes =  StringDecryptor.GetStringAt(3204),
                                Width = 28,
                                Height = 28,
                                ToolTip= StringDecryptor.GetStringAt(3224),
                                IsAntiAlias = true,

                                Commands=
                                {
                                    { StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256), null },
                                    {  StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312),  null},
                                    {  StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(3366), null}
                                },
                                 Content=new Picture
                                {
                                 Name=StringDecryptor.GetStringAt(3400),
                                  PresenterFor=this,
                                  Width=20,
                                     Height = 20,
                                  Source=StringDecryptor.GetStringAt(3428),
                                }
                            })
                        },
                        Commands =
                        {
                            {  StringDecryptor.GetStringAt(3344),(e, r) => { DragMove(); }}
                        },
                        
                    }),
                    (panel3 = new Panel
                    {
                        Width = StringDecryptor.GetStringAt(3154),
                        Height = 250,
                        MarginBottom = 0,
                        Background = StringDecryptor.GetStringAt(3522),
                        Children =
                        {
                            (panel4 = new Panel
                            {
                                Name = StringDecryptor.GetStringAt(22878),
                                PresenterFor = this,
                                MarginBottom = 225,
                                BorderFill = Color.Transparent,
                                Background = Color.Red,
                                Width = 25,
                                Height = 25,
                                Visibility = Visibility.Collapsed,
                                Children ={
                                    new TextBlock
                                    {
                                        Name = StringDecryptor.GetStringAt(22842),
                                        PresenterFor = this,
                                        Foreground = Color.White,
                                        Text = StringDecryptor.GetStringAt(8614)
                                    }
                                }
                            }),
                            new ScrollViewer
                            {
                                Width = 360,
                                Height = 225,
                                MarginBottom = 0,
                                Content=new TextBox
                                {
                                    IsReadOnly = true,
                                    BorderFill = Color.Transparent,
                                    BorderThickness = StringDecryptor.GetStringAt(9420),
                                    MarginLeft = 6,
                                    MarginTop = 6,
                                    Name = StringDecryptor.GetStringAt(22904),
                                    PresenterFor = this,
                                    Width = 348,
                                    WordWarp = true
                                }
                            }
                        }
                    })
                }
            });
            LoadStyleFile(string.Format(StringDecryptor.GetStringAt(4634), StringDecryptor.GetStringAt(3834)));
            if (!base.DesignMode)
            {
                ClosePicture = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
                base.Icon = AvatarCache.GetStatusIconSheet();
                chatContentBox = FindPresenterByName<ChatContentBox>(StringDecryptor.GetStringAt(22912));
                countdownPanel = FindPresenterByName<Panel>(StringDecryptor.GetStringAt(22878));
                if (isReceived)
                {
                    countdownPanel.Visibility = Visibility.Visible;
                }
                textBox = FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(22904));
                textBox.InsertText(displayText);
                foreach (uint num in nonTextItems.Keys)
                {
                    string path = string.Concat(new string[]
                    {
                    AppDomain.CurrentDomain.BaseDirectory,
                    StringDecryptor.GetStringAt(1674),
                    UiResources.PathSeparator
                    });
                    string text = StringDecryptor.GetStringAt(912);
                    string format = string.Empty;
                    uint num2 = nonTextItems[num];
                    if (num2 < 9U)
                    {
                        format = StringDecryptor.GetStringAt(9420) + (num2 + 1U).ToString();
                    }
                    else
                    {
                        format = (num2 + 1U).ToString();
                    }
                    textBox.InsertImage(path + format + text, (int)num);
                }
            }
        }
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_close_Click()
        {
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonEnter()
        {
            ClosePicture.Source = StringDecryptor.GetStringAt(3886);
        }

        /// <summary>
        /// Restores the same picture source that InitializeComponent set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonLeave()
        {
            ClosePicture.Source = StringDecryptor.GetStringAt(3428);
        }
		}
}
