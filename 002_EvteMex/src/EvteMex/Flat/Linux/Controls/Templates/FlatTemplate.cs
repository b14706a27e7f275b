/*
 * Builds CPF templates for a popup menu item and for the list and tree rows of a forward-message
 * picker. Each InitializeComponent lays out the element tree and binds pictures and text to
 * Header, NickName and similar properties of the DataContext. Elements named with PresenterFor are
 * looked up later through FindPresenterByName. OnInitialized runs after that build and shows a
 * fixed label and avatar when the row's ID equals the current user's ID. Selection is shown by
 * swapping the stateImage source between two images.
 */
using EvteMex.Flat.Linux.Controls.Templates;
using CPF;
using CPF.Drawing;
using CPF.Input;
using CPF.Platform;
using CPF.Controls;
using CPF.Animation;
using CPF.Shapes;
using TalkBase;
using ChatRecords2;
using Client2;
using Contacts;
using ESFramework;
using EvteMex.Flat.Linux;
using EvteMex.Flat.Linux.Views;


#pragma warning disable 1591

namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class FlatMenuItemA : CPF.Controls.MenuItem
    {
        /// <summary>
        /// Read only inside InitializeComponent, so it must be set before that runs to have any
        /// effect: false gives an 88-wide item, true a 128-wide one.
        /// </summary>
        internal bool CompactMode = false;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {

            if (!CompactMode)
            {
                this.Width = 88f;
                this.Height = 30f;
            }
            else
            {
                this.Width = 128f;
                this.Height = 30f;
            }
            Panel popupPanel = this.ItemsPanel.CreateElement() as CPF.Controls.Panel;
            popupPanel.Name = "popupPanel";
            popupPanel.PresenterFor = this;
            this.PopupPanel.Children.Add(new CPF.Controls.Border()
            {
                Child = popupPanel,
                ShadowBlur = 4,
                Background = "#FFFFFF".ToColor(),
                BorderFill = Color.Transparent,
            });

            CPF.UIElementCollection panel_Children = this.Children;
            CPF.Controls.Panel panel = new CPF.Controls.Panel()
            {
                MarginLeft = 26f,
                MarginRight = 5f,
                MarginBottom = 3f,
                MarginTop = 3f,
                Name = "panel",
            };
            CPF.UIElementCollection panel_Children1 = panel.Children;
            CPF.Controls.ContentControl header_ContentControl = new CPF.Controls.ContentControl()
            {
                MarginLeft = 0,
                Height = 25f,
            };
            header_ContentControl.Bindings.Add("ExpenderIsVisiable", "ExpenderIsVisiable", this, CPF.BindingMode.OneWay);
            header_ContentControl.Bindings.Add("Header", "Header", this, CPF.BindingMode.OneWay);
            panel_Children1.Add(header_ContentControl);
            panel_Children.Add(panel);
            this.MarginLeft = 0f;
            this.MarginRight = 0f;
            this.Triggers.Add(new CPF.Styling.Trigger()
            {
                Property = nameof(IsMouseOver),
                PropertyConditions = o => (bool)o,
                Setters = { { "Background", Color.FromRgb(226, 226, 226) } },
            });
        }
    }
}


namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class ForwardListBoxItemL : CPF.Controls.ListBoxItem
    {
        
        /// <summary>
        /// Filled at the end of InitializeComponent by looking up "stateImage", and
        /// OnPropertyChanged then swaps its source; it stays null until InitializeComponent has
        /// run.
        /// </summary>
        public CPF.Controls.Picture StateImage = null;
        
        

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {

            base.IsAntiAlias = true;
            if (this.DesignMode)
            {
                this.Width = 300f;
                this.Background = "White".ToColor();
            }
            else
                this.Width = 300f;

            this.Height = 62f;
            
            CPF.UIElementCollection thisChildren = this.Children;
            CPF.Controls.WrapPanel wrapPanel1 = new CPF.Controls.WrapPanel()
            {
                IsAntiAlias = true,
                Size = CPF.SizeField.Fill,
            };
            CPF.UIElementCollection wrapPanel1Children = wrapPanel1.Children;
            CPF.Controls.Picture header_Picture = new CPF.Controls.Picture()
            {
                Name = "header",
                PresenterFor = this,
                MarginTop = 13,
                MarginLeft = 26f,
                Height = 34f,
                Width = 34f,
                Stretch = CPF.Controls.Stretch.Fill,
            };
            header_Picture.Bindings.Add("ImageSource", "Header", null, CPF.BindingMode.OneWay);
            wrapPanel1Children.Add(header_Picture);
            CPF.UIElementCollection wrapPanel1Children1 = wrapPanel1.Children;
            CPF.Controls.Grid grid = new CPF.Controls.Grid()
            {
                IsAntiAlias = true,
                Width = 206f,
            };
            CPF.UIElementCollection gridChildren = grid.Children;
            CPF.Controls.TextBlock nickName_TextBlock = new CPF.Controls.TextBlock()
            {
                FontSize = 14f,
                MarginLeft = 4f,
                MarginTop = 10f,
                Name = "nickName",
                PresenterFor = this,
            };
            nickName_TextBlock.Bindings.Add("Text", "NickName", null, CPF.BindingMode.OneWay);
            gridChildren.Add(nickName_TextBlock);
            grid.Children.Add(new CPF.Controls.Picture()
            {
                IsAntiAlias = true,
                Name = "stateImage",
                PresenterFor = this,
                Width = 22f,
                Height = 22f,
                Stretch = CPF.Controls.Stretch.Fill,
                MarginTop = 10f,
                MarginRight = 20f,
                Source = "Resources/selecte_forward.png",
            });
            wrapPanel1Children1.Add(grid);
            thisChildren.Add(wrapPanel1);
            
            
            
            StateImage = FindPresenterByName<CPF.Controls.Picture>("stateImage");
            this.Triggers.Add(nameof(IsMouseOver), CPF.Relation.Me, null, ("Background", "White"));
            this.Triggers.Add(nameof(IsSelected), CPF.Relation.Me, null, ("Background", "#E1E2E3"));
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue, CPF.PropertyMetadataAttribute propertyMetadata)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue, propertyMetadata);
            
            // A selected row shows the "on" check image and a deselected row shows the plain one;
            // changes to any other property leave the image as it is.
            if (propertyName == nameof(IsSelected) && IsSelected)
            {
                StateImage.Source = "Resources/selecte_forwardon.png";
            }
            else if (propertyName == nameof(IsSelected))
            {
                StateImage.Source = "Resources/selecte_forward.png";
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // DataContext must be a ChatSummary here, because the `as` cast gives null for any
            // other type and user.ID is then read.
            var user = (DataContext as ChatSummary);
            if (user.ID == AppServices.GetRapidPassiveEngine().CurrentUserID)
            {
                TextBlock titleElement = FindPresenterByName<CPF.Controls.TextBlock>("nickName");
                titleElement.Text = "[自己]";
                CPF.Controls.Picture Header = FindPresenterByName<CPF.Controls.Picture>("header");
                Header.Source = "Resources/QQhead.png";
            }
        }
    }
}


namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class ForwardListBoxItemR : CPF.Controls.ListBoxItem
    {
        
        
        
        

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {

            ForwardMsg X = (Root as ForwardMsg);
            base.IsAntiAlias = true;
            this.Width = 274f;
            this.Height = 62f;
            this.Background = "White".ToColor();
            
            CPF.UIElementCollection thisChildren = this.Children;
            CPF.Controls.Picture header_Picture = new CPF.Controls.Picture()
            {
                Name = "header",
                PresenterFor = this,
                MarginTop = 13,
                MarginLeft = 26f,
                Height = 34f,
                Width = 34f,
                Stretch = CPF.Controls.Stretch.Fill,
            };
            header_Picture.Bindings.Add("ImageSource", "Header", null, CPF.BindingMode.OneWay);
            thisChildren.Add(header_Picture);
            
            CPF.UIElementCollection thisChildren1 = this.Children;
            CPF.Controls.TextBlock nickName_TextBlock = new CPF.Controls.TextBlock()
            {
                Name = "nickName",
                PresenterFor = this,
                MarginLeft = 72f,
                MarginTop = 20f,
            };
            nickName_TextBlock.Bindings.Add("Text", "NickName", null, CPF.BindingMode.OneWay);
            thisChildren1.Add(nickName_TextBlock);
            
            CPF.UIElementCollection thisChildren2 = this.Children;
            CPF.Controls.TextBlock close_TextFlow = new CPF.Controls.TextBlock()
            {
                IsAntiAlias = true,
                Width=18,
                Height=18,
                MarginRight=6,
                Visibility=CPF.Visibility.Visible,
                Text="×",
                FontSize=12,
                FontFamily= "微软雅黑",
                Cursor=CPF.Cursors.Hand,
            };
            close_TextFlow.Bindings.Add("Visibility", "CanDelete", null, CPF.BindingMode.OneWay);
            close_TextFlow.Commands.Add("MouseDownCommand", (s, e) => X.OnSelectedTextClicked(s, (MouseEventArgs)e));
            
            
            thisChildren2.Add(close_TextFlow);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {
            base.OnInitialized();
            var user = (DataContext as ChatSummary);
            if (user.ID == AppServices.GetRapidPassiveEngine().CurrentUserID)
            {
                TextBlock titleElement = FindPresenterByName<CPF.Controls.TextBlock>("nickName");
                titleElement.Text = "[自己]";
                CPF.Controls.Picture Header = FindPresenterByName<CPF.Controls.Picture>("header");
                Header.Source = "Resources/QQhead.png";
            }
        }
    }
}


namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class ForWardTreeViewItem : CPF.Controls.TreeViewItem
    {
        
        public CPF.Controls.Picture StateImage = null;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnInitialized()
        {

            base.OnInitialized();
            // Expects a MemberItem DataContext, unlike the list rows, which expect a ChatSummary.
            var user = (DataContext as MemberItem);
            if (user.ID == AppServices.GetRapidPassiveEngine().CurrentUserID)
            {
                TextBlock titleElement = FindPresenterByName<CPF.Controls.TextBlock>("nickName");
                titleElement.Text = "[自己]";
                CPF.Controls.Picture Header = FindPresenterByName<CPF.Controls.Picture>("header");
                Header.Source = "Resources/QQhead.png";
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {

            if (this.DesignMode)
            {
                this.Width = 300f;
                this.Background = "White".ToColor();
            }
            else
                this.Width = 300f;

            
            this.Height = 55f;
            
            CPF.UIElementCollection thisChildren = this.Children;
            CPF.Controls.Border border1 = new CPF.Controls.Border()
            {
                Width = 40f,
                Height = 40f,
                MarginLeft = 7.9f,
                CornerRadius = "20",
                BorderFill = Color.Transparent,
            };
            CPF.Controls.Picture header_Picture = new CPF.Controls.Picture()
            {
                Name = "header",
                PresenterFor = this,
                Size = CPF.SizeField.Fill,
                Stretch = CPF.Controls.Stretch.Fill,
            };
            header_Picture.Bindings.Add("ImageSource", "Header", null, CPF.BindingMode.OneWay);
            border1.Child = header_Picture;
            thisChildren.Add(border1);
            
            CPF.UIElementCollection thisChildren1 = this.Children;
            CPF.Controls.TextBlock nickName_TextBlock = new CPF.Controls.TextBlock()
            {
                Name = "nickName",
                PresenterFor = this,
                FontSize = 14f,
                MarginLeft = 63.5f,
                MarginTop = 7.3f,
                MaxWidth=170,
                Height=18,
                TextTrimming=CPF.Drawing.TextTrimming.Clip,
            };
            nickName_TextBlock.Bindings.Add("Text", "NickName", null, CPF.BindingMode.OneWay);
            thisChildren1.Add(nickName_TextBlock);
            
            CPF.UIElementCollection thisChildren2 = this.Children;
            CPF.Controls.TextBlock mem_TextBlock = new CPF.Controls.TextBlock()
            {
                Foreground = "#979C9E".ToColor(),
                MarginLeft = 62.1f,
                MarginTop = 30f,
                Height=18,
                MaxWidth=170,
                TextTrimming=CPF.Drawing.TextTrimming.Clip,
            };
            mem_TextBlock.ClipToBounds = true;
            mem_TextBlock.Text = "个人介绍--";
            mem_TextBlock.Bindings.Add("Text", "Mem", null, CPF.BindingMode.OneWay);
            thisChildren2.Add(mem_TextBlock);
            
            this.Children.Add(new CPF.Controls.Picture()
            {
                IsAntiAlias = true,
                Name = "stateImage",
                PresenterFor = this,
                Width = 22f,
                Height = 22f,
                Stretch = CPF.Controls.Stretch.Fill,
                MarginTop = 10f,
                MarginRight = 20f,
                Source = "Resources/selecte_forward.png",
            });
            
            this.Commands.Add("MouseDownCommand", OnMouseDownCommand);
            this.Triggers.Add(nameof(IsMouseOver), CPF.Relation.Me, null, ("Background", "White"));
            this.Triggers.Add(nameof(IsSelected), CPF.Relation.Me, null, ("Background", "White"));
            StateImage = FindPresenterByName<CPF.Controls.Picture>("stateImage");
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnMouseUp(CPF.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            
            // The check image follows MemberItem.Tag, not IsSelected: a null Tag shows the plain
            // image and any other value shows the "on" image.
            if (IsInitialized)
            {
                var user = this.DataContext as MemberItem;
                if (user.Tag == null)
                {
                    StateImage.Source = "Resources/selecte_forward.png";
                }
                else
                {
                    StateImage.Source = "Resources/selecte_forwardon.png";
                }
            }
        }

        /// <summary>
        /// Runs on mouse down, so the item is single-selected before OnMouseUp refreshes its check
        /// image.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void OnMouseDownCommand(CPF.CpfObject sender, object e)
        {
            this.SingleSelect();
        }
    }
}
