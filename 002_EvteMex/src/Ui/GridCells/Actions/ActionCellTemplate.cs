/*
 * Builds a grid cell with two buttons in a bordered wrap panel, both enabled through a binding to
 * the column's source property, and sends their clicks to the current user's navigation presenter:
 * the plus button to DispatchButtonClick, the other to ToggleUserStateAsync. The second button
 * shows the first line of its Tag. OnInitialized relies on the fields that btnFind fills at the
 * end of InitializeComponent.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Design;
using CPF.Input;
using CPF.Shapes;
using Login;
using Resources;
using Utilities;

namespace Ui.GridCells.Actions
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    class ActionCellTemplate : DataGridCellTemplate
    {
        private Button btnAdd;
        private Button btnSub;

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Only the first line of the tag is shown on the button; a null tag is skipped here,
            // like the later property-changed handler, which checks for null.
            if (btnSub.Tag != null)
            {
                string index = UiResources.SplitLines(btnSub.Tag.ToString())[0];
                this.btnSub.Content = index;
            }

            // The add button's left margin depends on the property the column binds: 6 for the
            // name at 47740, 20 for any other.
            string codeName = this.Cell.Column.Binding.SourcePropertyName;
            if (codeName == StringDecryptor.GetStringAt(47740))
            {
                this.btnAdd.MarginLeft = 6;
            }
            else
                this.btnAdd.MarginLeft = 20;
        }

        protected override void InitializeComponent()
        {
            this.CommandContext = LoginWindow.mainWin.GetCurrentUserProfile().GetNavigationPresenter();
            this.Width = 30;
            this.Height = StringDecryptor.GetStringAt(47748);

            var children = this.Children;

            var wrapPanel = new WrapPanel { Width = 30, Height = 30, BorderFill = Color.FromRgb(221, 221, 221), BorderThickness = new Thickness(0, 1, 0, 0) };
            wrapPanel.BorderType = BorderType.BorderThickness;

            var children_wrapPanel = wrapPanel.Children;

            var button = new Button();
            button.Bindings.Add("IsEnable", this.Cell.Column.Binding.SourcePropertyName);
            button.Name = "btnAdd";
            button.PresenterFor = this;
            button.MarginTop = 12;
            button.Width = 40;
            button.Classes = "addBtns";
            button.Content = "＋";
            button.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>((sender, e) => LoginWindow.mainWin.GetCurrentUserProfile().GetNavigationPresenter().DispatchButtonClick(sender, (MouseEventArgs)e)));
            children_wrapPanel.Add(button);

            wrapPanel.Children.Add(new TextBlock { MarginLeft = 2, Text = "", MarginTop = 12, FontSize = 14 });

            var button2 = new Button();
            button2.Bindings.Add("IsEnable", this.Cell.Column.Binding.SourcePropertyName);
            button2.Name = "btnSub";
            button2.MarginTop = 12;
            button2.Width = 40;
            button2.Classes = "addBtns";
            button2.PresenterFor = this;
            button2.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>((sender, e) => LoginWindow.mainWin.GetCurrentUserProfile().GetNavigationPresenter().ToggleUserStateAsync(sender, (MouseEventArgs)e)));
            button2.Commands.Add(StringDecryptor.GetStringAt(16824), new Action<CPF.CpfObject, object>((sender, e) =>
            {
                OnSubButtonPropertyChanged(sender, (CPFPropertyChangedEventArgs)e);
            }));

            children_wrapPanel.Add(button2);
            children.Add(wrapPanel);

            this.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CPF.CpfObject, object>((sender, e) =>
            {
                this.Focus();
            }));

            btnFind();
        }

        private void btnFind()
        {
            this.btnAdd = this.FindPresenterByName<Button>("btnAdd");
            this.btnSub = this.FindPresenterByName<Button>("btnSub");
        }

        private void OnSubButtonPropertyChanged(object sender, CPFPropertyChangedEventArgs e)
        {
            // Reacts only after initialization and only to the property named at 47800.
            if (this.IsInitialized && e.PropertyName == StringDecryptor.GetStringAt(47800))
            {
                if (this.btnSub.Tag != null)
                {
                    string index = UiResources.SplitLines(this.btnSub.Tag.ToString())[0];
                    this.btnSub.Content = index;
                }
            }
        }
    }
}
