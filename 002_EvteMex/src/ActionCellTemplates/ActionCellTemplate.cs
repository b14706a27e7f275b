/*
 * Builds an action cell for a data grid: a top-bordered wrap panel with three buttons, "V", "T"
 * and "F", whose clicks call the current user profile's settings host to open group detail, open a
 * group dialog or leave a group.
 */
using System;
using System.Runtime.CompilerServices;
using CPF;
using CPF.Drawing;
using CPF.Styling;
using CPF.Controls;
using CPF.Shapes;
using Login;
using Resources;

namespace ActionCellTemplates
{
    [CPF.Design.DesignerLoadStyleAttribute("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    internal class ActionCellTemplate : DataGridCellTemplate
    {
        private DataGridRow row;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Keeps the owning row once base initialization has attached the cell.
            row = this.Cell.Row;
        }

        protected override void InitializeComponent()
        {
            var actions = LoginWindow.mainWin.GetCurrentUserProfile().GetSettingsHost();
            this.CommandContext = actions;
            this.Width = 187;
            this.Height = 2832;
            WrapPanel wrapPanel;
            UIElementCollection __UIElementCollection = this.Children;
            wrapPanel = new WrapPanel();
            wrapPanel.Width = 187;
            wrapPanel.Height = 187;
            wrapPanel.BorderFill = Color.FromRgb(221, 221, 221);
            CPF.Thickness panelBorder;
            panelBorder = new CPF.Thickness(0, 1, 0, 0);
            wrapPanel.BorderThickness = panelBorder;
            wrapPanel.BorderType = BorderType.BorderThickness;
            UIElementCollection panelChildren = wrapPanel.Children;
            Button detailButton;
            detailButton = new Button();
            Bindings detailBindings;
            detailBindings = detailButton.Bindings;
            detailBindings.Add("Content", this.Cell.Column.Binding.SourcePropertyName, null, (BindingMode)BindingMode.OneWay);
            detailButton.MarginTop = 12;
            detailButton.MarginLeft = 25;
            detailButton.Width = 30;
            detailButton.Classes = ("but1");
            detailButton.Content = ("V");
            detailButton.Commands.Add("Click", new System.Action<CPF.CpfObject, object>((e, a) =>
            {actions.OpenGroupDetail(e, (CPF.Input.MouseEventArgs)a);
            }));
            panelChildren.Add(detailButton);
            panelChildren.Add(new TextBlock() { MarginLeft = 0, Text = StringDecryptor.GetStringAt(47774), MarginTop = 12, FontSize = 14 });
            Button dialogButton;
            dialogButton = new Button();
            Bindings dialogBindings;
            dialogBindings = dialogButton.Bindings;
            dialogBindings.Add("Content", this.Cell.Column.Binding.SourcePropertyName, null, (BindingMode)BindingMode.OneWay);
            dialogButton.MarginTop = 12;
            dialogButton.Width = 30;
            dialogButton.Classes = ("but1");
            dialogButton.Content = ("T");
            dialogButton.Commands.Add("Click", new System.Action<CPF.CpfObject, object>((e, a) =>
            {actions.OpenGroupDialog(e, (CPF.Input.MouseEventArgs)a);
            }));
            panelChildren.Add(dialogButton);
            panelChildren.Add(new TextBlock() { MarginLeft = 0, Text = StringDecryptor.GetStringAt(47774), MarginTop = 12, FontSize = 14 });
            Button leaveButton;
            leaveButton = new Button();
            Bindings leaveBindings;
            leaveBindings = leaveButton.Bindings;
            leaveBindings.Add("Content", this.Cell.Column.Binding.SourcePropertyName, null, (BindingMode)BindingMode.OneWay);
            leaveButton.MarginTop = 12;
            leaveButton.Width = 30;
            leaveButton.Classes = ("but1");
            leaveButton.Content = ("F");
            leaveButton.Commands.Add("Click", new System.Action<CPF.CpfObject, object>((e, a) =>
            {actions.LeaveGroupAsync(e, (CPF.Input.MouseEventArgs)a);
            }));
            panelChildren.Add(leaveButton);
            __UIElementCollection.Add(wrapPanel);
            this.Commands.Add("Click", new System.Action<CPF.CpfObject, object>((e, a) =>
            {this.Focus();
            }));
        }
    }
}
