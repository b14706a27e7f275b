/*
 * Context menu that is 88 wide, or 128 when UseWideLayout is set before initialization, with its
 * items in a white, gray-bordered frame.
 */
using CPF;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Styling;

namespace EvteMex.Flat.Linux.Controls.Templates
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]

    public class FlatContextMenuA : ContextMenu
    {
        internal bool UseWideLayout;

        #region 组件初始化
        protected override void InitializeComponent()
        {
            if (!UseWideLayout)
                this.Width = 88;
            else
                this.Width = 128;

            var menuPanal = this.ItemsPanel.CreateElement();

            menuPanal.Name = "PART_MenuPanel";

            menuPanal.PresenterFor = this;

            menuPanal.MarginLeft = 0;

            menuPanal.Width = "100%";

            this.Children.Add(new Border
            {
                Width = "100%",

                Height = "100%",

                Child = menuPanal,

                Background = Color.White,

                BorderFill = (ViewFill)(Color.FromRgb(196, 196, 196)),

                BorderThickness = "1",

                BorderType = BorderType.BorderThickness
            });

        }
        #endregion
    }
}
