/*
 * A 136 by 46 menu item that shows its bound Image and Header, keeps submenu items in a white
 * popup border, and turns blue on hover.
 */
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Styling;

namespace EvteMex.Flat.Linux.Controls.Templates
{

    [DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    public class FlatMenuItem : MenuItem
    {
        #region 组件初始化
        protected override void InitializeComponent()
        {
            this.Width = 136;

            this.Height = 46;
            var header = this.ItemsPanel.CreateElement();
            header.Name = "PART_MenuPanel";
            header.PresenterFor = this;
            this.PopupPanel.Children.Add(new Border
            {

                Child = header,

                ShadowBlur = 4,

                Background = "#ffffff".ToColor(),

                BorderFill = Color.FromRgb(100, 149, 237)

            });
            this.Children.Add(new Panel
            {
                MarginLeft = 12,
                MarginRight = 5,
                MarginBottom = 3,
                MarginTop = 3,
                Name = "root",
                Children =
                {
                    new ContentControl
                    {
                        MarginLeft = 0,
                        Height = 25,
                        Bindings =
                        {
                            { "Image", "Image", this },
                            { "Header", "Header", this }
                        }
                    }
                }
            });


            this.MarginLeft = 0;
            this.MarginRight = 0;
            this.Triggers.Add(new Trigger
            {
                Property = "IsOver",
                PropertyConditions = a => (bool)a,
                Setters = { { "Background", Color.FromRgb(100, 149, 237) } }
            });
        }
        #endregion
    }
}
