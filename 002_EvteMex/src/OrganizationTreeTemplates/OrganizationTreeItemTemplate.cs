/*
 * Lays out each organization tree node as a horizontal row holding a 24x24 picture and a text
 * block, both filled by one-way bindings.
 */
using CPF;
using CPF.Controls;
using Resources;

namespace OrganizationTreeTemplates
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    internal class OrganizationTreeItemTemplate : CPF.Controls.TreeViewContentTemplate
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            {
                this.Children.Add(new StackPanel
                {
                    Width = StringDecryptor.GetStringAt(3154),
                    Orientation = CPF.Controls.Orientation.Horizontal
                });
                {
                    ((StackPanel)this.Children[0]).Children.Add(new Picture
                    {
                        Width = 24,
                        Height = 24,
                        Stretch = Stretch.Fill,
                        Bindings = {
                            {
                                StringDecryptor.GetStringAt(11190),
                                StringDecryptor.GetStringAt(26246),
                                null,
                                BindingMode.OneWay
                            },
                        }
                    });
                    ((StackPanel)this.Children[0]).Children.Add(new TextBlock
                    {
                        Bindings = {
                            {
                                StringDecryptor.GetStringAt(11258),
                                StringDecryptor.GetStringAt(11792),
                                null,
                                BindingMode.OneWay
                            },
                        }
                    });
                }
            }
        }
    }
}
