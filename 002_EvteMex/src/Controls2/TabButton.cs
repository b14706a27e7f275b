/*
 * Draws a tab as a 110-by-30 filled border whose inner content shows the Header through the
 * HeaderTemplate.
 */
using ESFramework.Boost;
using CPF.Drawing;
using CPF.Controls;
using CPF;
using CPF.Design;
using ESFramework;
using CPF.Input;
using CPF.Shapes;
using CPF.Styling;

namespace Controls2
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    class TabButton : TabItem
    {
        protected override void InitializeComponent()
        {
            this.Width = 110;
            this.Height = 30;

            Children.Add(
                new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(241, 247,255)),
                    BorderFill = null,
                    MarginLeft = -1,
                    MarginBottom = -1,
                    Width = 111,
                    Height = 30,
                    Child = new ContentControl
                    {
                        [ContentControl.ContentProperty] = TemplateBinding(TabItem.HeaderProperty),
                        [ContentControl.ContentTemplateProperty] = TemplateBinding(TabItem.HeaderTemplateProperty),
                        MarginBottom= 5,
                        MarginTop=5
                    }
                }
             );
        }
    }
}
