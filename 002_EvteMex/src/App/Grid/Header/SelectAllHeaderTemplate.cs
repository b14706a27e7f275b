using CPF;
using CPF.Controls;
using CPF.Drawing;
using Login;

namespace App.Grid.Header
{
    /// <summary>
    /// Header template for a select-all column; the column's Tag decides which dialog field
    /// receives its check box.
    /// </summary>
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    class SelectAllHeaderTemplate : DataGridColumnTemplate
    {
        protected override void OnInitialized()
        {
            base.OnInitialized();
            var tag = Column.Tag.ToString();
            if (tag == "Group")
            {
                LoginWindow.mainWin.GetCurrentUserProfile().autoSaveCheck = this.FindPresenterByName<CheckBox>("ckSelectedAll");
            }
            else if (tag == "Friend")
            {
                LoginWindow.mainWin.GetCurrentUserProfile().showHintsCheck = this.FindPresenterByName<CheckBox>("ckSelectedAll");
            }
            else
            {
                // Any tag other than "Group" or "Friend" lands here, so an unset or mistyped tag
                // registers as the organisation view's box.
                LoginWindow.mainWin.GetCurrentUserProfile().enableLoggingCheck = this.FindPresenterByName<CheckBox>("ckSelectedAll");
            }
            
        }

        protected override void InitializeComponent()
        {
            BorderType = BorderType.BorderThickness;
            Background = new LinearGradientFill()
            {
                EndPoint = new PointField(0, 1),
                GradientStops =
                {
                    new GradientStop(Color.White,0),
                    new GradientStop(Color.FromRgb(225,225,225),1),
                }
            };
            Height = 25;
            Children.Add(new CheckBox
            {
                Name = "ckSelectedAll",
                Content = new Border
                {
                    BorderFill = null,
                    Name = "imgCheckBox",
                    PresenterFor = this,
                },
                PresenterFor = this,
                Commands =
                {
                    {"Clicked",(a,b)=>OnCheckBoxClicked((a as CheckBox).IsChecked)}
                }
            });
            Children.Add(new Thumb
            {
                ZIndex = 2,
                Width = 6,
                Height = 1,
                Cursor = Cursors.SizeWestEast,
                MarginRight = -2,
                Background = null,
                Bindings =
                {
                    {"Visibility",nameof(DataGridColumn.CanUserResize),Column,BindingMode.OneWay,(a)=>(bool)a?Visibility.Visible:Visibility.Collapsed}
                }
            });
            Commands.Add("MouseDown", (a, b) => (a as UIElement).CaptureMouse());
            Commands.Add("MouseUp", (a, b) => (a as UIElement).ReleaseMouseCapture());

            Triggers.Add(new CPF.Styling.Trigger()
            {
                Property = "IsPointerOver",
                Setters =
                {
                    {"Background",new LinearGradientFill()
                    {
                        EndPoint = new PointField(0, 1),
                        GradientStops =
                        {
                            new GradientStop(Color.FromRgb(55,174,234),0),
                            new GradientStop(Color.FromRgb(28,150,210),1),
                        }
                    }},
                    {"Foreground",Color.White }
                }
            });
            Triggers.Add(new CPF.Styling.Trigger()
            {
                Property = "IsChecked",
                Setters =
                {
                    {"Background",new LinearGradientFill()
                    {
                        EndPoint = new PointField(0, 1),
                        GradientStops =
                        {
                            new GradientStop(Color.FromRgb(55,174,234),0),
                            new GradientStop(Color.FromRgb(28,150,210),1),
                        }
                    }},
                    {"Foreground",Color.White }
                }
            });
        }

        void OnCheckBoxClicked(bool? value)
        {
            var column = Column;
            foreach (var item in column.DataGridOwner.Items)
            {
                // Writes the box's state into every row under the column's bound property name;
                // value is assumed non-null once clicked.
                item.SetPropretyValue(column.Binding.SourcePropertyName, value.Value);
            }
        }
    }
}
