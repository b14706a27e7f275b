/*
 * Defines a list row with an 18-pixel avatar bound to Photo and a name bound to Name, plus hover
 * and selection backgrounds.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace EvteMex.Flat.Linux.Controls.Templates
{
    [CPF.Design.DesignerLoadStyleAttribute("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    public class GroupAtListBoxItem : ListBoxItem
    {    protected override void InitializeComponent()
        {
            this.IsAntiAlias = true;
            this.Width = 274f;
            this.Height = 20f;
            this.Background = CPF.Resource.GetResource<ViewFill>("GroupManageListBoxItemHoverStyle");
            this.Children.Add(new StackPanel()
            {
                Width = 154,
                Orientation = CPF.Controls.Orientation.Horizontal,
                Children =
                {
                    new Picture()
                    {
                        Name = "HeadPicture",
                        PresenterFor = this,
                        MarginLeft = 6,
                        Height = 18f,
                        Width = 18f,
                        Stretch = CPF.Controls.Stretch.Uniform,
                        Bindings =
                        {
                            {
                                nameof(Picture.Source),
                                "Photo"
                            }
                        }
                    },
                    new TextBlock()
                    {
                        Name = "UserNameListBoxItem",
                        PresenterFor = this,
                        MarginLeft = 2,
                        Bindings =
                        {
                            {
                                nameof(TextBlock.Text),
                                "Name"
                            }
                        }
                    }
                }
            });

            this.Triggers.Add(nameof(ListBoxItem.IsMouseOver), CPF.Relation.Me, null, ("Background", Resource.GetResource<ViewFill>("GroupManageListBoxItemHoverStyle")));
            this.Triggers.Add(nameof(ListBoxItem.IsSelected), CPF.Relation.Me, null, ("Background", Resource.GetResource<ViewFill>("GroupManageListBoxItemSelectedStyle")));

        }
    }
}
