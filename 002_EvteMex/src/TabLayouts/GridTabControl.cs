/*
 * Grid template placing tab headers beside content per bound Dock value.
 */
using Resources;

namespace TabLayouts
{
    class GridTabControl : CPF.Controls.TabControl
    {
        protected override void InitializeComponent()
        {
            var children = Children;
            {
                var grid = new CPF.Controls.Grid() { Width = (CPF.FloatField)StringDecryptor.GetStringAt(3154), Height = (CPF.FloatField)StringDecryptor.GetStringAt(3154) };
                {
                    var headerColumns = grid.ColumnDefinitions;
                    {
                        var headerColumn = new CPF.Controls.ColumnDefinition() { Width = (CPF.Controls.GridLength)StringDecryptor.GetStringAt(724), };
                        headerColumn.Bindings.Add(StringDecryptor.GetStringAt(34560), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                            a => (CPF.Controls.Dock)a == CPF.Controls.Dock.Left ? CPF.Controls.GridLength.Auto : CPF.Controls.GridLength.Star);
                        headerColumns.Add(headerColumn);
                    }
                    {
                        var secondColumns = grid.ColumnDefinitions;
                        {
                            var secondColumn = new CPF.Controls.ColumnDefinition() { Width = 0f, };
                            secondColumn.Bindings.Add(StringDecryptor.GetStringAt(34560), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                a =>
                                {
                                    switch ((CPF.Controls.Dock)a)
                                    {
                                        case CPF.Controls.Dock.Left:
                                            return CPF.Controls.GridLength.Star;
                                        case CPF.Controls.Dock.Right:
                                            return CPF.Controls.GridLength.Auto;
                                    }
                                    return (CPF.Controls.GridLength)0f;
                                });
                            secondColumns.Add(secondColumn);
                        }
                    }
                    {
                        var headerRows = grid.RowDefinitions;
                        {
                            var headerRow = new CPF.Controls.RowDefinition() { Height = (CPF.Controls.GridLength)StringDecryptor.GetStringAt(34612), };
                            headerRow.Bindings.Add(StringDecryptor.GetStringAt(34624), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                a => (CPF.Controls.Dock)a == CPF.Controls.Dock.Top ? CPF.Controls.GridLength.Auto : CPF.Controls.GridLength.Star);
                            headerRows.Add(headerRow);
                        }
                    }
                    {
                        var secondRows = grid.RowDefinitions;
                        {
                            var secondRow = new CPF.Controls.RowDefinition();
                            secondRow.Bindings.Add(StringDecryptor.GetStringAt(34624), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                a =>
                                {
                                    switch ((CPF.Controls.Dock)a)
                                    {
                                        case CPF.Controls.Dock.Top:
                                            return CPF.Controls.GridLength.Star;
                                        case CPF.Controls.Dock.Bottom:
                                            return CPF.Controls.GridLength.Auto;
                                    }
                                    return (CPF.Controls.GridLength)0f;
                                });
                            secondRows.Add(secondRow);
                        }
                    }
                    var gridChildren = grid.Children;
                    {
                        var header = new CPF.Controls.Border()
                        {
                            Attacheds =
                            {
                                { CPF.Controls.Grid.ColumnIndex, 0, StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay, a => (CPF.Controls.Dock)a == CPF.Controls.Dock.Right ? 1 : 0 },
                                { CPF.Controls.Grid.RowIndex, 0, StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay, a => (CPF.Controls.Dock)a == CPF.Controls.Dock.Bottom ? 1 : 0 }
                            },
                            Name = StringDecryptor.GetStringAt(34640),
                            BorderFill = (CPF.ViewFill)StringDecryptor.GetStringAt(1862),
                            Background = (CPF.ViewFill)StringDecryptor.GetStringAt(1862),
                            BorderThickness = new CPF.Thickness(1),
                            BorderType = CPF.Controls.BorderType.BorderThickness,
                            Width = (CPF.FloatField)StringDecryptor.GetStringAt(3154),
                            MarginLeft = 0,
                            Padding = new CPF.Thickness(0, 0, 0, 0)
                        };
                        {
                            header.Bindings.Add(StringDecryptor.GetStringAt(34560), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                a => (int)(CPF.Controls.Dock)a % 2 == 0 ? (CPF.FloatField)StringDecryptor.GetStringAt(34612) : (CPF.FloatField)StringDecryptor.GetStringAt(3154));
                            header.Bindings.Add(StringDecryptor.GetStringAt(34624), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                a => (int)(CPF.Controls.Dock)a % 2 == 0 ? (CPF.FloatField)StringDecryptor.GetStringAt(3154) : (CPF.FloatField)StringDecryptor.GetStringAt(34612));
                        }
                        {
                            var tabPanel = new CPF.Controls.WrapPanel()
                            {
                                Orientation = CPF.Controls.Orientation.Horizontal,
                                Name = StringDecryptor.GetStringAt(34664),
                                PresenterFor = this,
                                MarginLeft = 0,
                                Width = (CPF.FloatField)StringDecryptor.GetStringAt(3154)
                            };
                            {
                                tabPanel.Bindings.Add(StringDecryptor.GetStringAt(34690), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                    a => (int)(CPF.Controls.Dock)a % 2 == 0 ? CPF.Controls.Orientation.Vertical : CPF.Controls.Orientation.Horizontal);
                                tabPanel.Bindings.Add(StringDecryptor.GetStringAt(34560), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                    a => (int)(CPF.Controls.Dock)a % 2 == 0 ? (CPF.FloatField)StringDecryptor.GetStringAt(34612) : (CPF.FloatField)StringDecryptor.GetStringAt(3154));
                                tabPanel.Bindings.Add(StringDecryptor.GetStringAt(34624), StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay,
                                    a => (int)(CPF.Controls.Dock)a % 2 == 0 ? (CPF.FloatField)StringDecryptor.GetStringAt(3154) : (CPF.FloatField)StringDecryptor.GetStringAt(34612));
                                header.Child = tabPanel;
                            }
                        }
                        gridChildren.Add(header);
                    }
                    {
                        var selectedContent = new CPF.Controls.Border()
                        {
                            Name = StringDecryptor.GetStringAt(34716),
                            Attacheds =
                            {
                                { CPF.Controls.Grid.ColumnIndex, 0, StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay, a => (CPF.Controls.Dock)a == CPF.Controls.Dock.Left ? 1 : 0 },
                                { CPF.Controls.Grid.RowIndex, 1, StringDecryptor.GetStringAt(34574), this, CPF.BindingMode.OneWay, a => (CPF.Controls.Dock)a == CPF.Controls.Dock.Top ? 1 : 0 }
                            },
                            Width = (CPF.FloatField)StringDecryptor.GetStringAt(3154),
                            Height = (CPF.FloatField)StringDecryptor.GetStringAt(3154),
                            BorderFill = null,
                            ClipToBounds = true,
                            Child = new CPF.Controls.Panel()
                            {
                                Name = StringDecryptor.GetStringAt(34746),
                                Width = (CPF.FloatField)StringDecryptor.GetStringAt(3154),
                                Height = (CPF.FloatField)StringDecryptor.GetStringAt(3154),
                                PresenterFor = this
                            }
                        };
                        gridChildren.Add(selectedContent);
                    }
                    children.Add(grid);
                }
            }
        }
    }
}
