/*
 * Context menu, 146 wide, whose items panel sits as PART_MenuPanel inside a full-size blue border
 * with a shadow.
 */
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Styling;

namespace EvteMex.Flat.Linux.Controls.Templates
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls.Templates/Stylesheet1.css")]
    public class FlatContextMenu : ContextMenu
    {
        #region 组件初始化
        protected override void InitializeComponent()
        {
            this.Width = 146;
            var menuPanel = this.ItemsPanel.CreateElement();
            menuPanel.Name = "PART_MenuPanel";
            menuPanel.PresenterFor = this;
            menuPanel.MarginLeft = 0;
            menuPanel.Width = "100%";
            this.Children.Add(new Border
            {
                Width = "100%",
                Height = "100%",
                Child = menuPanel,
                ShadowBlur = 4,
                Background = Color.FromRgb(0, 114, 255),
                BorderFill = Color.Transparent
            });

        }
        #endregion
    }
}
