/*
 * Builds a selection cell with two parts bound to the column's source property: a checkbox that
 * uses the column's mode and converters, and a hidden text block whose text is read as an item ID.
 * Checking or unchecking updates the row's IsSelected and the grid's SelectedIndexs, and row
 * selection changes set the checkbox back. Unchecking also removes the matching ID from one of
 * three static selection lists, picked in OnInitialized from the class name of the view that hosts
 * the grid.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Design;
using EvteMex;
using EvteMex.Organization;
using GroupViews;
using UserManagement;
using Resources;
using System;
using CPF.Animation;
using CPF.Shapes;

namespace Ui.GridCells.Selection
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    class SelectionCellTemplate : DataGridCellTemplate
    {
        string userId;
        /// <summary>
        /// When a checkbox is cleared, 0 uses OrganizationView.SelectedUsers, 1 uses
        /// GroupListView.SelectedGroups and 2 uses UserListView.SelectedUsers.
        /// </summary>
        int type;
        DataGridRow currwntRow;

        protected override void OnInitialized()
        {
            currwntRow = this.Cell.Row;
            currwntRow.PropertyChanged += this.currwntRow_PropertyChanged;

            string controllayoutName = this.Cell.Row.DataGridOwner.Parent.Parent.Parent.Parent.GetType().ToString();//找控件类名确定是哪个窗口
            // Keeps only the text after the last dot: for "A.B.C", LastIndexOf gives 3, index is 4
            // and the result is "C". A name with no dot gives index 0 and stays whole.
            int index = controllayoutName.LastIndexOf('.') + 1;
            string type2 = controllayoutName.Substring(index, controllayoutName.Length - index);
            // A name that matches neither looked-up string falls through to type 2.
            if (type2 == StringDecryptor.GetStringAt(47826))
            {
                type = 0;
            }
            else if (type2 == StringDecryptor.GetStringAt(47856))
            {
                type = 1;
            }
            else
                type = 2;
        }

        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            this.Width = 30;
            this.Height = StringDecryptor.GetStringAt(47748);

            var children = this.Children;

            var border = new Border() { Size = SizeField.Fill, BorderFill = Color.FromRgb(221, 221, 221), BorderThickness = new Thickness(0, 1, 0, 0) };
            border.BorderType = BorderType.BorderThickness;
            var leftBorder = border;
            var grid = new Grid() { Size = SizeField.Fill };

            var children_grid = grid.Children;

            var checkBox = new CheckBox { Name = "checkBox", PresenterFor = this };
            checkBox.Bindings.Add("ContentBinding", this.Cell.Column.Binding.SourcePropertyName, (Func<UIElement, UIElement>)null, this.Cell.Column.Binding.BindingMode, this.Convert(this.Cell.Column.Binding.Convert), this.ConvertBack(this.Cell.Column.Binding.ConvertBack), this.Error, this.Error);
            checkBox.Commands.Add(StringDecryptor.GetStringAt(16824), this.CheckBoxClick);
            children_grid.Add(checkBox);

            var labelHelper = new TextBlock { Name = "labelHelper", PresenterFor = this, Visibility = Visibility.Collapsed };
            labelHelper.Bindings.Add("Text", this.Cell.Column.Binding.SourcePropertyName);
            children_grid.Add(labelHelper);

            leftBorder.Child = grid;
            children.Add(border);

            findText();
        }

        void findText()
        {
            userId = this.FindPresenterByName<TextBlock>("labelHelper").Text;
        }

        private void CheckBoxClick(CpfObject sender, object e)
        {
            CheckBoxEventArg(sender, (CPFPropertyChangedEventArgs)e);
        }

        private void CheckBoxEventArg(object sender, CPF.CPFPropertyChangedEventArgs e)
        {
            // Acts only on ContentBinding changes after initialization, so values set while the
            // cell is being built do not change the selection.
            if (this.IsInitialized && e.PropertyName == "ContentBinding")
            {
                CheckBox aa = this.FindPresenterByName<CheckBox>("checkBox");
                var selectedIndexs = currwntRow.DataGridOwner.SelectedIndexs;
                if (aa.IsChecked.Value)
                {
                    // The Contains check stops a row's index from being added twice.
                    if (selectedIndexs.Contains(currwntRow.Index) == false)
                    {
                        currwntRow.DataGridOwner.SelectedIndexs.Add(currwntRow.Index);
                    }
                    currwntRow.IsSelected = true;
                }
                else
                { 
                    if (selectedIndexs.Count > 0 && selectedIndexs.Contains(currwntRow.Index))
                    {
                        currwntRow.DataGridOwner.SelectedIndexs.Remove(currwntRow.Index);
                    }
                    currwntRow.IsSelected = false;

                    // Reads the ID again just before the search, so the current bound value is
                    // used and not the one read when the cell was built.
                    findText();
                    if(type == 0)
                    {
                        foreach (var user in OrganizationView.SelectedUsers)
                        {
                            // The user is removed only while suppressSelection is false. While it
                            // is set, the list keeps the user.
                            if (user.ID == userId&& OrganizationView.suppressSelection == false)
                            {
                                OrganizationView.SelectedUsers.Remove(user);
                                // Stops right after the removal, so the foreach does not go on
                                // over the changed collection and at most one entry is removed.
                                break;
                            }
                        }
                    }
                    else if(type == 1)
                    {
                        foreach (var group in GroupListView.SelectedGroups)
                        {
                            if (group.ID == userId&& GroupListView.suppressSelectionEvents == false)
                            {
                                GroupListView.SelectedGroups.Remove(group);
                                break;
                            }
                        }
                    }
                    else
                    {
                        if(UserListView.SelectedUsers != null)
                        {
                            foreach (var user in UserListView.SelectedUsers)
                            {
                                if (user.ID == userId && UserListView.IsRefreshing == false)
                                {
                                    UserListView.SelectedUsers.Remove(user);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the row's IsSelected onto the checkbox, the opposite direction from
        /// CheckBoxEventArg.
        /// </summary>
        private void currwntRow_PropertyChanged(object sender, CPFPropertyChangedEventArgs e)
        {
            if (this.IsInitialized && e.PropertyName == "IsSelected")
            {
                CheckBox aa = this.FindPresenterByName<CheckBox>("checkBox");
                if (currwntRow.IsSelected)
                {
                    aa.IsChecked = true;
                }
                else
                {
                    aa.IsChecked = false;
                }
            }
        }
    }
}
