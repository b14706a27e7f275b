/*
 * Renders a list item as a 34-pixel icon button above a trimmed caption, bound to the item's Icon,
 * Text and Theme data.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using Login;
using System.Runtime.CompilerServices;

namespace App.Toolbox
{
    /// <summary>
    /// Its button handles MouseDown through LoginWindow.mainWin, so the main window must exist first.
    /// </summary>
    class PictureButtonItem : ListBoxItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            this.CommandContext = LoginWindow.mainWin;
            this.Width = new(36);
            this.Height = new(56);
            this.MarginRight = new(19);
            this.MarginBottom = new(12);
            this.Background = Color.Transparent;

            Children.Add(
                new Button()
                {
                    MarginTop = new(0),
                    Width = new(34),
                    Bindings =
                    {
                        {"Theme","Theme"}
                    },
                    Height = new(34),
                    Classes = ":MiniButton",
                    Commands =
                    {
                        {nameof(Button.MouseDown),(o,e)=>LoginWindow.mainWin.OnMemberButtonMouseEvent(o,(MouseButtonEventArgs)e) }
                    },
                    Content=new Picture()
                    {
                        MarginTop=new(0),
                        Width=new(34),
                        Height=new(34),
                        Stretch=Stretch.Fill,
                        IsAntiAlias=true,
                        Bindings=
                        {
                           {nameof(Picture.Source),"Icon"}
                        }
                    }
                }
            );

            Children.Add(
                new CPF.Controls.Grid()
                {
                    MarginBottom = new(0),
                    Children =
                    {
                        new TextBlock()
                        {
                            Height=new(12),
                            MaxWidth=new(40),
                            TextTrimming=CPF.Drawing.TextTrimming.CharacterEllipsis,
                            FontSize=12,
                            Bindings=
                            {
                                {nameof( TextBlock.Text),"Text"}
                            }
                        }
                    }
                }
            );
        }
    }
}
