/*
 * Shows a confirmation window for one file: a user's avatar and name above a disabled,
 * word-wrapped text box holding the file name, with OK and Cancel buttons. The constructor only
 * stores these three values, and InitializeComponent reads them to build a 30-unit draggable title
 * row over a content row. OK, Cancel and the close button all funnel into Btn_ok_Click or
 * Btn_cancel_Click.
 */
namespace EvteMex.Flat.Linux.Views
{
    using CPF.Controls;
    using IconControls;
    using Resources;
    using System;
    using System.Runtime.CompilerServices;

    public class DragFileSelWindows : Window
    {
        private Picture closeIcon;
        private CPF.Drawing.Image headImage;
        private string userName;
        private string fileName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DragFileSelWindows(string userName, CPF.Drawing.Image head, string fileName)
        {
            this.userName = userName;
            this.headImage = head;
            this.fileName = fileName;
            base.DialogResult = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] protected override void InitializeComponent()
        {
            base.LoadStyleFile(StringDecryptor.GetStringAt(5906), false);
            base.Title = StringDecryptor.GetStringAt(5992);
            this.Width = 310f;
            this.Height = 240f;
            base.Background = CPF.Drawing.Color.White;
            base.BorderThickness = StringDecryptor.GetStringAt(4528);
            base.BorderFill = CPF.Drawing.Color.LightGray;
            base.BorderType = CPF.Controls.BorderType.BorderThickness;
            base.CornerRadius = StringDecryptor.GetStringAt(6000);
            this.CommandContext = this;
            CPF.Controls.Grid grid1 = new CPF.Controls.Grid
            {
                Size = CPF.SizeField.Fill
            };
            CPF.Controls.Panel panel2 = new CPF.Controls.Panel
            {
                Size = CPF.SizeField.Fill
            };
            panel2.Children.Add(new CPF.Controls.TextBlock
            {
                Text = StringDecryptor.GetStringAt(6006),
                MarginLeft = 6f,
                Foreground = (CPF.ViewFill) StringDecryptor.GetStringAt(6018)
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
                ToolTip = StringDecryptor.GetStringAt(3224)
            };
            button1.Commands.Add(StringDecryptor.GetStringAt(3232), StringDecryptor.GetStringAt(3256), null, Array.Empty<object>());
            button1.Commands.Add(StringDecryptor.GetStringAt(3288), StringDecryptor.GetStringAt(3312), null, Array.Empty<object>());
            button1.Commands.Add(StringDecryptor.GetStringAt(3772), new Action<CPF.CpfObject, object>(this.CloseButton_Click));
            button1.Content = new CPF.Controls.Picture
            {
                Name = StringDecryptor.GetStringAt(3400),
                PresenterFor = this,
                Width = 20f,
                Height = 20f,
                Source = StringDecryptor.GetStringAt(3428)
            };
            panel2.Children.Add(button1);
            panel2.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>(this.TitleBar_MouseDown));
            panel2.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 0);
            grid1.Children.Add(panel2);
            CPF.Controls.Grid grid3 = new CPF.Controls.Grid
            {
                Size = CPF.SizeField.Fill
            };
            grid3.Children.Add(new CPF.Controls.Picture
            {
                MarginLeft = 23f,
                MarginTop = 16f,
                Width = 36f,
                Height = 36f,
                Source = this.headImage,
                Stretch = CPF.Controls.Stretch.UniformToFill
            });
            grid3.Children.Add(new CPF.Controls.TextBlock
            {
                MarginLeft = 70f,
                MarginTop = 24f,
                FontSize = 15f,
                Text = this.userName,
                MaxWidth = 200f,
                Height = 15f,
                TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis
            });
            grid3.Children.Add(new CPF.Controls.Border
            {
                MarginLeft = 23f,
                MarginTop = 64f,
                Background = (CPF.ViewFill)StringDecryptor.GetStringAt(6044),
                Width = 272f,
                Height = 64f,
                CornerRadius = (CPF.Controls.CornerRadius)StringDecryptor.GetStringAt(6070),
                BorderFill = CPF.Drawing.Color.Transparent,
                Child = new global::Controls.PlaceholderTextBox
                {
                    MarginLeft = 5f,
                    MarginTop = 5f,
                    Width = 262f,
                    Height = 54f,
                    Text = this.fileName,
                    WordWarp = true,
                    IsEnabled = false,
                    Foreground = (CPF.ViewFill) CPF.Drawing.Color.Gray
                }
            });
            IconButton cancelButton = new IconButton
            {
                Classes = StringDecryptor.GetStringAt(3744),
                Name = StringDecryptor.GetStringAt(6076),
                PresenterFor = this,
                MarginBottom = 10f,
                MarginRight = 20f,
                Content = StringDecryptor.GetStringAt(1718),
                Width = 66f,
                Height = 26f
            };
            cancelButton.Commands.Add(StringDecryptor.GetStringAt(3772), new Action<CPF.CpfObject, object>(this.CancelButton_Click));
            grid3.Children.Add(cancelButton);
            IconButton okButton = new IconButton
            {
                Classes = StringDecryptor.GetStringAt(6100),
                Name = StringDecryptor.GetStringAt(4618),
                PresenterFor = this,
                Content = StringDecryptor.GetStringAt(5876),
                MarginRight = 96f,
                MarginBottom = 10f,
                Width = 66f,
                Height = 26f
            };
            okButton.Commands.Add(StringDecryptor.GetStringAt(3772), new Action<CPF.CpfObject, object>(this.OkButton_Click));
            grid3.Children.Add(okButton);
            grid3.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, 1);
            grid1.Children.Add(grid3);
            grid1.RowDefinitions.Add(new CPF.Controls.RowDefinition
            {
                Height = 30f
            });
            grid1.RowDefinitions.Add(new CPF.Controls.RowDefinition());
            ((CPF.Controls.View) this).Children.Add(grid1);
            if (!((Control) this).DesignMode)
            {
                this.closeIcon = base.FindPresenterByName<CPF.Controls.Picture>(StringDecryptor.GetStringAt(3400));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void TopButtonEnter()
        {
            this.closeIcon.Source = StringDecryptor.GetStringAt(3886);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void TopButtonLeave()
        {
            this.closeIcon.Source = StringDecryptor.GetStringAt(3428);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public void Btn_cancel_Click()
        {
            base.Close();
        }

        /// <summary>
        /// DialogResult is set before Close so a caller reading it afterwards sees true; the
        /// constructor starts it at null and the cancel paths never change it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public void Btn_ok_Click()
        {
            base.DialogResult = true;
            base.Close();
        }

        private void CloseButton_Click(CPF.CpfObject e, object g)
        {
            this.Btn_cancel_Click();
        }

        private void TitleBar_MouseDown(CPF.CpfObject e, object g) => this.DragMove();

        private void CancelButton_Click(CPF.CpfObject e, object g) => this.Btn_cancel_Click();

        private void OkButton_Click(CPF.CpfObject e, object g) => this.Btn_ok_Click();
    }
}
