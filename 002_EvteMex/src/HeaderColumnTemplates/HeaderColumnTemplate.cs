/*
 * Styles a data grid column header with a gradient background and fixed height, adding interactive
 * behaviour only in some cases.
 */
using System;
using System.Runtime.CompilerServices;
using CPF;
using CPF.Styling;
using CPF.Controls;
using CPF.Drawing;
using Configuration;
using Resources;

namespace HeaderColumnTemplates
{
    [CPF.Design.DesignerLoadStyleAttribute("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    internal class HeaderColumnTemplate : DataGridColumnTemplate
    {
        /// <summary>
        /// The label, mouse capture and hover or pressed highlights are left out for the side
        /// tree's friend columns when organisation support is off.
        /// </summary>
        protected override void InitializeComponent()
        {
            bool __设置FM_Ena = true;

            if (Parent.Parent.Parent.Parent.Name=="SideTreeView" && ((Content as string) == ("$OST_TV_FRIEND")|| (Content as string) == ("$OST_TV_SPE_FRIEND")) && (!(AppConfiguration.Options.OrgEnabled)))
            {
                __设置FM_Ena = false;
            }

            this.BorderType = BorderType.BorderThickness;
            this.BorderFill = "#6B8295";
            CPF.Thickness __thickLS12382;
            __thickLS12382 = new CPF.Thickness(0,0,0,0);
            this.BorderThickness = __thickLS12382;
            this.Background = (ViewFill)new LinearGradientFill(){EndPoint=new PointField(0,StringDecryptor.GetStringAt(3154))
                ,GradientStops={new CPF.Drawing.GradientStop(CPF.Drawing.Color.White, 0)
                    ,new CPF.Drawing.GradientStop((CPF.Drawing.Color)("0xffe5eaef"), 1)}};

            this.Height = 25;
            if (__设置FM_Ena)
            {
                this.Children.Add(new TextBlock(){Name=("label_colheader")
                ,PresenterFor=this});
                this.Commands.Add("PreviewMousePressed", new Action<CPF.CpfObject, object>((e, a) =>
                {((e) as CPF.UIElement).CaptureMouse();
                }));
                this.Commands.Add("PreviewMouseReleased", new Action<CPF.CpfObject, object>((e, a) =>
                {((e) as CPF.UIElement).ReleaseMouseCapture();
                }));
                this.Triggers.Add(new Trigger(){Property=("IsMouseOver")
                ,Setters={{"Background",new LinearGradientFill(){EndPoint=new PointField(0,StringDecryptor.GetStringAt(3154))
                ,GradientStops={new CPF.Drawing.GradientStop((CPF.Drawing.Color)("0xffe09c52"), 0)
                ,new CPF.Drawing.GradientStop((CPF.Drawing.Color)("0xffd47e13"), 1)}}},{"BorderThickness",("1")}}}
                );
                this.Triggers.Add(new Trigger(){Property=("IsPressed")
                ,Setters={{"Background",new LinearGradientFill(){EndPoint=new PointField(0,StringDecryptor.GetStringAt(3154))
                ,GradientStops={new CPF.Drawing.GradientStop((CPF.Drawing.Color)("0xffd47e13"), 0)
                ,new CPF.Drawing.GradientStop((CPF.Drawing.Color)("0xffe09c52"), 1)}}},{"BorderThickness",("1")}}}
                );
            }
        }
    }
}
