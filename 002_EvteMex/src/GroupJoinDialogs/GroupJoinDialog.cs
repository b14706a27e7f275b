/*
 * Shows a group's ID, name and creator in read-only boxes, with an editable nickname box, and
 * sends a request to join that group. Outside design mode, InitializeComponent looks up the named
 * boxes and fills them from the group given to the constructor. MakeSure checks the group and the
 * current account's membership before sending the request. Only a sent request sets DialogResult
 * to true; close and cancel set it to false.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Input;
using CPF.Shapes;
using CPF.Drawing;
using CPF.Animation;
using CPF.Charts;

namespace GroupJoinDialogs
{
    using Assets;
    using BaseWindows;
    using Client2;
    using Dialogs3;
    using EvteMex;

    internal class GroupJoinDialog : FocusingWindow
    {
        /// <summary>
        /// Set by the constructor and read both when filling the boxes and in MakeSure, so it must
        /// not be null.
        /// </summary>
        CydebexGroup group;
        Picture btn_close;
        TextBox lb_ID;
        TextBox lb_Name;
        TextBox tb_Mastername;
        TextBox tb_title;

        /// <summary>
        /// 窗体构造函数
        /// </summary>
        public GroupJoinDialog(CydebexGroup e)
        {
            group = e;
        }

        /// <summary>
        /// 窗体组件初始化相关方法
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Title = "修改群信息";
            this.Width = (CPF.FloatField)(321);
            this.Height = (CPF.FloatField)(194);
            this.CommandContext = this;

            this.Background = CPF.Drawing.Color.FromRgb(212, 212, 212);
            {
                Panel PanelMain = new Panel
                {
                    BorderFill = CPF.Drawing.Color.FromRgb(212, 212, 212)
                };
                float uniThickness0 = 1F;
                PanelMain.BorderThickness = new CPF.Thickness(uniThickness0);
                PanelMain.BorderType = CPF.Controls.BorderType.BorderThickness;
                PanelMain.ClipToBounds = true;
                PanelMain.Background = CPF.Drawing.Color.FromRgb(212, 212, 212);
                PanelMain.MarginRight = (CPF.FloatField)(0);
                PanelMain.Width = (CPF.FloatField)(319);
                PanelMain.Height = (CPF.FloatField)(319);
                this.Children.Add(PanelMain);
                {
                    Panel PanelTop = new Panel
                    {
                        Height = (CPF.FloatField)(30),
                        Width = (CPF.FloatField)(319),
                        Background = CPF.Drawing.Color.FromRgb(49, 106, 197),
                        MarginTop = (CPF.FloatField)(0)
                    };
                    {
                        TextBlock lb_Title = new TextBlock
                        {
                            MarginLeft = (CPF.FloatField)(6),
                            Foreground = CPF.Drawing.Color.White,
                            Text = "修改群信息"
                        };
                        PanelTop.Children.Add(lb_Title);
                        {
                            Button ActBTN_Close = new Button
                            {
                                MarginTop = (CPF.FloatField)(0),
                                Name = "btn_close",
                                PresenterFor = this,
                                MarginRight = (CPF.FloatField)(0),
                                Classes = "TopButtonClose",
                                Width = (CPF.FloatField)(28),
                                Height = (CPF.FloatField)(28),
                                ToolTip = "关闭",
                                IsAntiAlias = true,
                                Content = new Picture
                                {
                                    Name = "HKWWN0hrAB",
                                    PresenterFor = this,
                                    Width = (CPF.FloatField)(20),
                                    Height = (CPF.FloatField)(20),
                                    Source = "ActWin2Close.png"
                                }
                            };
                            ActBTN_Close.Commands.Add("Enter", nameof(TopButtonEnter), null);
                            ActBTN_Close.Commands.Add("Leave", nameof(TopButtonLeave), null);
                            ActBTN_Close.Commands.Add("Click", nameof(btn_close_Click), null);
                            PanelTop.Children.Add(ActBTN_Close);
                        }
                        PanelTop.Commands.Add("Move", new Action<CPF.CpfObject, Object>((sender, e) => DragMove()));
                    }
                    PanelMain.Children.Add(PanelTop);
                    {
                        Panel PanelContent = new Panel
                        {
                            MarginLeft = (CPF.FloatField)(0),
                            Width = (CPF.FloatField)(319),
                            Height = (CPF.FloatField)(164),
                            MarginBottom = (CPF.FloatField)(0),
                            Background = CPF.Drawing.Color.FromRgb(240, 240, 240)
                        };
                        PanelContent.Children.Add(new TextBlock
                        {
                            MarginLeft = (CPF.FloatField)(21),
                            MarginTop = (CPF.FloatField)(19),
                            Text = "修改群信息",
                            Visibility = CPF.Visibility.Collapsed
                        });
                        {
                            Border lb_ID_BK = new Border
                            {
                                MarginLeft = (CPF.FloatField)(85),
                                MarginTop = (CPF.FloatField)(14),
                                Width = (CPF.FloatField)(208),
                                Height = (CPF.FloatField)(27),
                                BorderFill = CPF.Drawing.Color.FromRgb(185, 185, 185)
                            };
                            float uniThickness1 = 1F;
                            float uniThickness2 = 1F;
                            float uniThickness3 = 1F;
                            float uniThickness4 = 1F;
                            lb_ID_BK.BorderThickness = new CPF.Thickness(uniThickness1, uniThickness2, uniThickness3, uniThickness4);
                            lb_ID_BK.BorderType = CPF.Controls.BorderType.BorderThickness;
                            lb_ID_BK.Visibility = CPF.Visibility.Collapsed;
                            PanelContent.Children.Add(lb_ID_BK);
                        }
                        {
                            TextBox lb_ID = new TextBox
                            {
                                Name = "tbTitle0",
                                PresenterFor = this,
                                WordWarp = false,
                                HScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden,
                                VScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden,
                                Text = "",
                                IsReadOnly = true,
                                MarginLeft = (CPF.FloatField)(86),
                                MarginTop = (CPF.FloatField)(15),
                                Height = (CPF.FloatField)(25),
                                Width = (CPF.FloatField)(206),
                                Background = CPF.Drawing.Color.FromRgb(240, 240, 240)
                            };
                            float uniThickness = 0F;
                            lb_ID.BorderThickness = new CPF.Thickness(uniThickness);
                            lb_ID.BorderType = CPF.Controls.BorderType.BorderThickness;
                            lb_ID.Visibility = CPF.Visibility.Collapsed;
                            PanelContent.Children.Add(lb_ID);
                        }
                        PanelContent.Children.Add(new TextBlock
                        {
                            MarginLeft = (CPF.FloatField)(33),
                            MarginTop = (CPF.FloatField)(19),
                            Text = "ID："
                        });
                        {
                            Border lb_Name_BK = new Border
                            {
                                MarginLeft = (CPF.FloatField)(84),
                                MarginTop = (CPF.FloatField)(14),
                                Width = (CPF.FloatField)(208),
                                Height = (CPF.FloatField)(27),
                                BorderFill = CPF.Drawing.Color.FromRgb(185, 185, 185)
                            };
                            float uniThickness1 = 1F;
                            float uniThickness2 = 1F;
                            float uniThickness3 = 1F;
                            float uniThickness4 = 1F;
                            lb_Name_BK.BorderThickness = new CPF.Thickness(uniThickness1, uniThickness2, uniThickness3, uniThickness4);
                            lb_Name_BK.BorderType = CPF.Controls.BorderType.BorderThickness;
                            PanelContent.Children.Add(lb_Name_BK);
                        }
                        {
                            TextBox lb_Name = new TextBox
                            {
                                Name = "TxtName",
                                PresenterFor = this,
                                Text = "",
                                IsReadOnly = true,
                                Width = (CPF.FloatField)(206),
                                MarginLeft = (CPF.FloatField)(85),
                                MarginTop = (CPF.FloatField)(15),
                                Height = (CPF.FloatField)(25),
                                Background = CPF.Drawing.Color.FromRgb(240, 240, 240)
                            };
                            float uniThickness = 0F;
                            lb_Name.BorderThickness = new CPF.Thickness(uniThickness);
                            lb_Name.BorderType = CPF.Controls.BorderType.BorderThickness;
                            lb_Name.HScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
                            lb_Name.VScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
                            lb_Name.WordWarp = false;
                            PanelContent.Children.Add(lb_Name);
                        }
                        PanelContent.Children.Add(new TextBlock
                        {
                            MarginLeft = (CPF.FloatField)(33),
                            MarginTop = (CPF.FloatField)(57),
                            Text = "群名："
                        });
                        {
                            Border lb_MasterName_BK = new Border
                            {
                                MarginLeft = (CPF.FloatField)(84),
                                MarginTop = (CPF.FloatField)(52),
                                Width = (CPF.FloatField)(208),
                                Height = (CPF.FloatField)(27),
                                BorderFill = CPF.Drawing.Color.FromRgb(185, 185, 185)
                            };
                            float uniThickness1 = 1F;
                            float uniThickness2 = 1F;
                            float uniThickness3 = 1F;
                            float uniThickness4 = 1F;
                            lb_MasterName_BK.BorderThickness = new CPF.Thickness(uniThickness1, uniThickness2, uniThickness3, uniThickness4);
                            lb_MasterName_BK.BorderType = CPF.Controls.BorderType.BorderThickness;
                            PanelContent.Children.Add(lb_MasterName_BK);
                        }
                        {
                            TextBox lb_MasterName = new TextBox
                            {
                                Name = "tbTitle2",
                                PresenterFor = this,
                                IsReadOnly = true,
                                Width = (CPF.FloatField)(206),
                                MarginLeft = (CPF.FloatField)(85),
                                MarginTop = (CPF.FloatField)(53),
                                Height = (CPF.FloatField)(25),
                                Background = CPF.Drawing.Color.FromRgb(240, 240, 240)
                            };
                            float uniThickness = 0F;
                            lb_MasterName.BorderThickness = new CPF.Thickness(uniThickness);
                            lb_MasterName.BorderType = CPF.Controls.BorderType.BorderThickness;
                            lb_MasterName.HScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
                            lb_MasterName.VScrollBarVisibility = CPF.Controls.ScrollBarVisibility.Hidden;
                            lb_MasterName.WordWarp = false;
                            PanelContent.Children.Add(lb_MasterName);
                        }
                        PanelContent.Children.Add(new TextBlock
                        {
                            MarginLeft = (CPF.FloatField)(33),
                            MarginTop = (CPF.FloatField)(95),
                            Text = "群昵称："
                        });
                        {
                            TextBox tb_NickName = new TextBox
                            {
                                Name = "TxtNicName",
                                PresenterFor = this,
                                MarginTop = (CPF.FloatField)(90),
                                WordWarp = false,
                                MaxLength = 20,
                                BorderFill = CPF.Drawing.Color.FromRgb(185, 185, 185),
                                Width = (CPF.FloatField)(208),
                                Height = (CPF.FloatField)(26),
                                Background = CPF.Drawing.Color.FromRgb(240, 240, 240),
                                MarginLeft = (CPF.FloatField)(84),
                                Classes = "normaltext",
                                AcceptsReturn = false
                            };
                            float uniThickness = 1F;
                            tb_NickName.BorderThickness = new CPF.Thickness(uniThickness);
                            tb_NickName.BorderType = CPF.Controls.BorderType.BorderThickness;
                            PanelContent.Children.Add(tb_NickName);
                        }
                        {
                            Button btn_OK = new Button
                            {
                                Classes = "btnok",
                                MarginLeft = (CPF.FloatField)(149),
                                MarginTop = (CPF.FloatField)(127),
                                Width = (CPF.FloatField)(64),
                                Height = (CPF.FloatField)(26),
                                BorderFill = CPF.Drawing.Color.FromRgb(185, 185, 185),
                                Content = "修改",
                                Background = CPF.Drawing.Color.FromRgb(240, 240, 240)
                            };
                            float uniThickness = 1F;
                            btn_OK.BorderThickness = new CPF.Thickness(uniThickness);
                            btn_OK.BorderType = CPF.Controls.BorderType.BorderThickness;
                            btn_OK.Commands.Add("Click", new Action<CPF.CpfObject, Object>((sender, e) => MakeSure()));
                            PanelContent.Children.Add(btn_OK);
                        }
                        {
                            Button btn_Cancel = new Button
                            {
                                Classes = "btnok",
                                MarginLeft = (CPF.FloatField)(228),
                                MarginTop = (CPF.FloatField)(127),
                                Width = (CPF.FloatField)(64),
                                Height = (CPF.FloatField)(26),
                                BorderFill = CPF.Drawing.Color.FromRgb(185, 185, 185),
                                Content = "取消",
                                Background = CPF.Drawing.Color.FromRgb(240, 240, 240)
                            };
                            float uniThickness = 1F;
                            btn_Cancel.BorderThickness = new CPF.Thickness(uniThickness);
                            btn_Cancel.BorderType = CPF.Controls.BorderType.BorderThickness;
                            btn_Cancel.Commands.Add("Click", new Action<CPF.CpfObject, Object>((sender, e) => Cancel()));
                            PanelContent.Children.Add(btn_Cancel);
                        }
                        PanelMain.Children.Add(PanelContent);
                    }
                }
            }
            LoadStyleFile(string.Format("/{0}/assets/styles/TopButtonStyle.xml", "EvteMex.Flat.Linux"), false);
            if (!DesignMode)
            {
                Icon = AvatarCache.GetStatusIconSheet();
                lb_ID = FindPresenterByName<TextBox>("tbTitle0");
                lb_ID.Text = group.ID.Substring(1);

                lb_Name = FindPresenterByName<TextBox>("TxtName");
                tb_Mastername = FindPresenterByName<TextBox>("tbTitle2");

                lb_Name.Text = group.Name;
                tb_Mastername.Text = AppServices.GetChatContext().GetTalkDirectory().GetUser(group.CreatorID).DisplayName;

                tb_title = FindPresenterByName<TextBox>("TxtNicName");
                btn_close = FindPresenterByName<Picture>("HKWWN0hrAB");
            }
        }

        /// <summary>
        /// 窗体关闭结束方法
        /// </summary>
        private void btn_close_Click()
        {
            DialogResult = false;
            Close();
        }

        public void TopButtonEnter()
        {
            // btn_close is the close button's inner picture, found by name during initialization,
            // so it stays unset in design mode.
            btn_close.Source = "ActWin3CloseW.png";
        }

        public void TopButtonLeave()
        {
            btn_close.Source = "ActWin2Close.png";
        }

        private void MakeSure()
        {
            string groupId = group.ID;
            // An empty ID stops here with a message, before any directory lookup.
            if (groupId.Length == 0)
            {
                Notifier.ShowMessage("群ID错误！");
                return;
            }
            try
            {
                var targetGroup = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(groupId, false);
                if (targetGroup == null)
                {
                    Notifier.ShowMessage("该群不存在!");
                    return;
                }
                // Joining is refused when the current account's ID is already in the member list.
                if (targetGroup.MemberList.Contains(AppServices.GetChatContext().AccountId()))
                {
                    Notifier.ShowMessage("你已是该群成员");
                    return;
                }
                string nickName = tb_title.Text.Trim();
                AppServices.GetChatContext().Session().RequestAddGroup(groupId, nickName);

                // DialogResult is set to true only after the join request is sent without throwing.
                DialogResult = true;
                Close();
            }
            catch (Exception e)
            {
                // A failed lookup or request shows the exception message and leaves the dialog
                // open.
                Notifier.ShowMessage("网络请求失败！" + e.Message);
            }
        }

        private void Cancel()
        {
            DialogResult = false;
            Close();
        }
    }
}
