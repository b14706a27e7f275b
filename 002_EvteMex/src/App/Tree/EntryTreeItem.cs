/*
 * Shows a tree entry as a fixed cloud icon beside its bound Text, its Time as a short date and its
 * Size with a B suffix; a mouse down on it calls SingleSelect.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Shapes;
using OMCS.Passive;
using System;
using System.Runtime.CompilerServices;

namespace App.Tree
{
    class EntryTreeItem : TreeViewItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            if (DesignMode)
            {
                this.Width = new(300);
                this.Background = Color.FloralWhite;
            }
            else
            {
                this.Width = new(300);
            }
            this.Height = new(55);
            Children.Add(new Picture()
            {
                MarginLeft = new(7.9f),
                Height = new(40),
                Width = new(40),
                Stretch = Stretch.Fill,
                Source="resm:EvteMex.Flat.Resource.main.cloud.png"
            });
            Children.Add(new TextBlock()
            {
                FontSize = 14,
                MarginLeft = new(63.5f),
                MarginTop = new(7.3f),
                Text = "",
                Height = new(18),
                MaxWidth=new(170),
                TextTrimming=CPF.Drawing.TextTrimming.CharacterEllipsis,
                Bindings = {
                    {nameof(TextBlock.Text),"Text"}
                }
            });
            Children.Add(new TextBlock()
            {
                ClipToBounds = true,
                Foreground = Color.FromArgb(0xff707070),
                MarginLeft = new(62.1f),
                MarginTop = new(30),
                Text = "",
                Height = new(16),
                Bindings =
                {
                    {nameof(TextBlock.Text),"Time",null,BindingMode.OneWay,(e)=>((DateTime)e).ToShortDateString() }
                }
            });
            Children.Add(new TextBlock()
            {
                ClipToBounds = true,
                Foreground = Color.FromArgb(0xff707070),
                MarginLeft = new(190),
                MarginTop = new(30),
                MarginRight = new(40),
                Text = "",
                Height = new(16),
                Bindings =
                {
                    {nameof(TextBlock.Text),"Size",null,BindingMode.OneWay,(e)=>e+ "B" }
                }
            });

            Commands.Add(nameof(MouseDown), OnItemMouseDown);
            Triggers.Add(nameof(IsMouseOver), Relation.Me, null, ("Foreground", Colors.Black));
            Triggers.Add(nameof(IsSelected), Relation.Me, null, ("Foreground", Colors.Black));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnItemMouseDown(CPF.CpfObject sender, object args)
        {
            SingleSelect();
        }
    }
}
