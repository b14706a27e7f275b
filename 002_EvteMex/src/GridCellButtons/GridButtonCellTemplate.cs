/*
 * Builds a data grid cell with two buttons whose Tag is bound to the column's source property, and
 * routes their clicks to the current user's guest presenter. The second button's caption comes
 * from its Tag, both at initialization and whenever Tag later changes.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using Login;
using UserManagement;
using Utilities;

namespace GridCellButtons
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet3.css")]
    internal class GridButtonCellTemplate : DataGridCellTemplate
    {
        protected override void InitializeComponent()
        {
            var context = LoginWindow.mainWin.GetCurrentUserProfile().GetGuestPresenter();
            CommandContext = context;
            Width = 314;
            Height = 477;
            Children.Add(new WrapPanel()
            {
                Width = 314,
                Height = 314,
                BorderFill = Color.FromRgb(221, 221, 221),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderType = BorderType.BorderThickness,
                Children =
                    {
                        new Button
                        {
                            Bindings = { { "Tag", Cell.Column.Binding.SourcePropertyName } },
                            Name = "playBtn",
                            PresenterFor = this,
                            MarginTop = 12,
                            Width = 40,
                            Classes = "laudBtn",
                            Content = "播放",
                            Commands =
                            {
                                { "Click", (s,e)=>{LoginWindow.mainWin.GetCurrentUserProfile().GetGuestPresenter().OnDetailClick((s as CpfObject),(e as CPF.Input.MouseEventArgs));} }
                            }
                        },
                        new TextBlock()
                        {
                            MarginLeft = 2,
                            Text = "/重播",
                            MarginTop = 12,
                            FontSize = 14,
                        },
                        new Button
                        {
                            Name = "replayBtn",
                            MarginTop = 12,
                            Width = 40,
                            Classes = "laudBtn",
                            Bindings = { { "Tag", Cell.Column.Binding.SourcePropertyName } },
                            PresenterFor=this,
                            Commands =
                            {
                                { "Click", (s,e)=>{LoginWindow.mainWin.GetCurrentUserProfile().GetGuestPresenter().OnActionButtonClickAsync((s as CpfObject),(e as CPF.Input.MouseEventArgs));} },
                                { "PropertyChanged", (s,e)=>{PropertyChanged((s as CpfObject),(e as CPF.CPFPropertyChangedEventArgs));} }
                            }
                        }
                    }
            });
            Commands.Add("Click", (s, e) => this.Focus());
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            var playBtn = FindPresenterByName<Button>("playBtn");
            var reBtn = FindPresenterByName<Button>("replayBtn");
            if (reBtn.Tag != null)
            {
                // The caption is the first element that UiResources.SplitLines returns for the Tag
                // text.
                var text = UiResources.SplitLines(reBtn.Tag.ToString())[0];
                reBtn.Content = text;
            }
            playBtn.MarginLeft = 20;
        }

        /// <summary>
        /// Hooked to the second button's PropertyChanged command, so the caption follows later Tag
        /// binding updates.
        /// </summary>
        private void PropertyChanged(CpfObject sender, CPF.CPFPropertyChangedEventArgs e)
        {
            if (IsInitialized && e.PropertyName == "Tag")//必须有IsInitialized
            {
                var reBtn = FindPresenterByName<Button>("replayBtn");
                if (reBtn.Tag != null)
                {
                    var text = UiResources.SplitLines(reBtn.Tag.ToString())[0];
                    reBtn.Content = text;
                }
            }
        }
    }
}
