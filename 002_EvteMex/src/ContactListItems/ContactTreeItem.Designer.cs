namespace ContactListItems
{
    internal class ContactTreeItem : global::CPF.Controls.TreeViewItem
    {
        protected override void InitializeComponent()
        {
            # region 属性

            if (DesignMode)
            {
                this.Width = 300F;
                base.Background = (global::CPF.ViewFill)Resources.StringDecryptor.GetStringAt(3522);
            }
            else
            {
                this.Width = (global::CPF.FloatField)Resources.StringDecryptor.GetStringAt(3154);
            }
            this.Height = (CPF.FloatField)55;
            
            # endregion

            # region 子元素

            // Picture4
            global::CPF.Controls.Picture picture = new global::CPF.Controls.Picture();
            picture.MarginLeft = 7.9F;
            picture.Height = (global::CPF.FloatField)40;
            picture.Width = (global::CPF.FloatField)40;
            picture.Stretch = global::CPF.Controls.Stretch.Fill;
            ((global::CPF.CpfObject)picture).Bindings.Add(Resources.StringDecryptor.GetStringAt(11190), Resources.StringDecryptor.GetStringAt(39168), null, global::CPF.BindingMode.OneWay);

            this.Children.Add<global::CPF.Controls.Picture>(picture);

            // Label4
            global::CPF.Controls.TextBlock textBlock = new global::CPF.Controls.TextBlock();
            textBlock.FontSize = 14F;
            textBlock.MarginLeft = 63.5F;
            textBlock.MarginTop = 7.3F;
            textBlock.Text = (global::System.String)Resources.StringDecryptor.GetStringAt(39198);
            textBlock.MarginRight = 40F;
            ((global::CPF.CpfObject)textBlock).Bindings.Add(Resources.StringDecryptor.GetStringAt(11258), Resources.StringDecryptor.GetStringAt(11238), null, global::CPF.BindingMode.OneWay);

            this.Children.Add<global::CPF.Controls.TextBlock>(textBlock);

            // Label5
            global::CPF.Controls.TextBlock name = new global::CPF.Controls.TextBlock();
            name.Foreground = (global::CPF.ViewFill)Resources.StringDecryptor.GetStringAt(39222);
            name.MarginLeft = 62.1F;
            name.MarginTop = 30F;
            name.MarginRight = 40F;
            name.Height = 16F;
            name.ClipToBounds = true;
            name.Text = Resources.StringDecryptor.GetStringAt(39240);
            ((global::CPF.CpfObject)name).Bindings.Add(Resources.StringDecryptor.GetStringAt(11258), Resources.StringDecryptor.GetStringAt(39288), null, global::CPF.BindingMode.OneWay);

            this.Children.Add<global::CPF.Controls.TextBlock>(name);

            // Label8
            global::CPF.Controls.TextBlock identity = new global::CPF.Controls.TextBlock();
            identity.Foreground = (global::CPF.ViewFill)Resources.StringDecryptor.GetStringAt(39222);
            identity.MarginLeft = 110;
            identity.MarginTop = 30F;
            identity.MarginRight = 40F;
            identity.ClipToBounds = true;
            identity.Text = Resources.StringDecryptor.GetStringAt(39240);
            identity.Height = 16F;
            ((global::CPF.CpfObject)identity) .Bindings.Add(Resources.StringDecryptor.GetStringAt(11258), Resources.StringDecryptor.GetStringAt(39304), null, global::CPF.BindingMode.OneWay);

            this.Children.Add<global::CPF.Controls.TextBlock>(identity);

            #endregion

            # region 触发器

            // Trigger0
            this.Triggers.Add(Resources.StringDecryptor.GetStringAt(7590),
                CPF.Relation.Me
                , null,
                new (string, object)[] {
                    (Resources.StringDecryptor.GetStringAt(7616), (global::System.Object)Resources.StringDecryptor.GetStringAt(39322))
                }
            );

            // Trigger1
            this.Triggers.Add(Resources.StringDecryptor.GetStringAt(39344)
                , CPF.Relation.Me
                , null,
                new (string, object)[] {
                    (Resources.StringDecryptor.GetStringAt(7616), (global::System.Object)Resources.StringDecryptor.GetStringAt(39322))
                }
            );

            #endregion
        }
    }
}
