/*
 * Asks the user to confirm deleting one chat message control passed to the constructor.
 * InitializeComponent builds a bordered layout with a draggable title bar, a close button, a
 * prompt and two buttons, then caches the close button's picture outside design mode. The confirm
 * button's command is bound by name. DeleteMsg removes the stored record keyed by the control's
 * Title(), then removes the control from the matching panel and closes. Cancel only closes.
 */
namespace EvteMex.Flat.Linux.Views
{
    using Assets;
    using ChatRegistry;
    using ChatSessions;
    using Client2;
    using CPF.Controls;
    using EvteMex.Flat.Linux.Controls;
    using DrawableSurface;
    using Resources;
    using System;
    using System.Runtime.CompilerServices;

    public class DeleteMsgPrompt : Window
    {
        private Picture closeIcon;
        private ChatControlBase chatContent;

        [MethodImpl(MethodImplOptions.NoInlining)] internal DeleteMsgPrompt(ChatControlBase chatContent)
        {
            this.chatContent = chatContent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] protected override void InitializeComponent()
        {
            this.CommandContext = this;
            base.Title = StringDecryptor.GetStringAt(5822);
            this.Width = 360f;
            this.Height = 220f;
            base.Background = null;
            CPF.Controls.Border border1 = new CPF.Controls.Border
            {
                Size = CPF.SizeField.Fill,
                BorderFill = (CPF.ViewFill) StringDecryptor.GetStringAt(5834)
            };
            border1.BorderThickness = new CPF.Thickness(1f, 1f, 1f, 1f);
            border1.BorderType = CPF.Controls.BorderType.BorderThickness;
            border1.Background = CPF.Drawing.Color.White;
            ((CPF.Controls.View) this).Children.Add(border1);
            CPF.Controls.Grid grid2 = new CPF.Controls.Grid
            {
                Size = CPF.SizeField.Fill
            };
            border1.Child = grid2;
            CPF.Controls.Panel panel = new CPF.Controls.Panel
            {
                Height = 30f,
                Width = StringDecryptor.GetStringAt(3154),
                MarginTop = 0f,
                Background = (CPF.ViewFill) StringDecryptor.GetStringAt(3166)
            };
            panel.Children.Add(new CPF.Controls.TextBlock
            {
                MarginLeft = 6f,
                Text = StringDecryptor.GetStringAt(5822),
                Foreground = (CPF.ViewFill) CPF.Drawing.Color.White
            });
            CPF.Controls.Button button1 = new CPF.Controls.Button
            {
                MarginTop = 0f,
                Name = StringDecryptor.GetStringAt(3184),
                PresenterFor = this,
                MarginRight = 0f,
                Classes = StringDecryptor.GetStringAt(3204),
                Width = 28f,
                Height = 28f,
                ToolTip = StringDecryptor.GetStringAt(3224),
                IsAntiAlias = true
            };
            button1.Commands.Add(StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256), null, Array.Empty<object>());
            button1.Commands.Add(StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312), null, Array.Empty<object>());
            button1.Commands.Add(StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(3366), null, Array.Empty<object>());
            button1.Content = new CPF.Controls.Picture
            {
                Name = StringDecryptor.GetStringAt(3400),
                PresenterFor = this,
                Width = 20f,
                Height = 20f,
                Source = StringDecryptor.GetStringAt(3428)
            };
            panel.Children.Add(button1);
            panel.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>(this.TitleBar_MouseDown));
            grid2.Children.Add(panel);
            grid2.Children.Add(new CPF.Controls.TextBlock
            {
                MarginTop = 106f,
                Text = StringDecryptor.GetStringAt(5852),
                FontSize = 12f
            });
            CPF.Controls.Button button2 = new CPF.Controls.Button
            {
                Classes = StringDecryptor.GetStringAt(4594),
                Width = 72f,
                Height = 26f,
                MarginRight = 20f,
                MarginBottom = 20f,
                Content = StringDecryptor.GetStringAt(5876),
                Foreground = (CPF.ViewFill) CPF.Drawing.Color.White
            };
            button2.Commands.Add(StringDecryptor.GetStringAt(3344), StringDecryptor.GetStringAt(5884), null, Array.Empty<object>());
            grid2.Children.Add(button2);
            CPF.Controls.Button button3 = new CPF.Controls.Button
            {
                Classes = StringDecryptor.GetStringAt(3744),
                Width = 72f,
                Height = 26f,
                MarginRight = 100f,
                MarginBottom = 20f,
                Content = StringDecryptor.GetStringAt(1718),
                Foreground = (CPF.ViewFill) CPF.Drawing.Color.FromRgb(6, 0xae, 0x57)
            };
            button3.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>(this.CancelButton_Click));
            grid2.Children.Add(button3);
            base.LoadStyleFile(StringDecryptor.GetStringAt(5906), false);
            if (!((Control) this).DesignMode)
            {
                this.closeIcon = base.FindPresenterByName<CPF.Controls.Picture>(StringDecryptor.GetStringAt(3400));
                base.Icon = AvatarCache.GetStatusIconSheet();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void btn_close_Click()
        {
            base.Close();
        }

        /// <summary>
        /// TopButtonEnter and TopButtonLeave swap closeIcon's image, so they rely on
        /// InitializeComponent having cached it outside design mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void TopButtonEnter()
        {
            this.closeIcon.Source = StringDecryptor.GetStringAt(3886);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void TopButtonLeave()
        {
            this.closeIcon.Source = StringDecryptor.GetStringAt(3428);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] private void DeleteMsg()
        {
            AppServices.GetChatContext().ChatRecordPersister().DeleteChatRecord4GUID(this.chatContent.Title());
            // The same Caption() key picks the panel: an open chat session's panel first,
            // otherwise the group box's file panel.
            if (ChatSessionCache.HasChatSession(this.chatContent.Caption()))
            {
                ChatSession session = ChatSessionCache.FindChatSession(this.chatContent.Caption());
                session.GetChatPanel().DeleteMsg(this.chatContent);
            }
            else
            {
                FlatChatGroupBox flatGroupChatPanel = ChatSessionCache.FindGroupBox(this.chatContent.Caption());
                flatGroupChatPanel.filePanel.DeleteMsg(this.chatContent);
            }
            base.Close();
        }

        private void TitleBar_MouseDown(CPF.CpfObject e, object g) => this.DragMove();

        private void CancelButton_Click(CPF.CpfObject e, object g)
        {
            this.Close();
        }
    }
}
