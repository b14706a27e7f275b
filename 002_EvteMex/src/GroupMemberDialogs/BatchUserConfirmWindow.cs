/*
 * Moves a batch of users into one organization picked from a tree and then refreshes the main
 * window's user lists. The constructor stores the users, and InitializeComponent builds the
 * layout, loads the tree and shows the full name of the default organization. Each node selection
 * replaces the stored organization ID and its label. Confirm saves every user under that ID, while
 * Cancel closes with a false result.
 */
using CPF.Controls;
using CPF.Drawing;
using CPF.Linux;
using CPF.Shapes;
using System;
using System.Collections.Generic;
using System.Text;
using EvteMex;
using OrgTree;
using CPF;
using App.OrganizationModels;
using Utilities;
using AccountServices;
using FLbEbXdroR;
using static FLbEbXdroR.Core;
using Client2;
using Assets;
using Encoding = System.Text.Encoding;
using Thread = System.Threading.Thread;
using Login;
using Dialogs3;

namespace GroupMemberDialogs
{
    internal class BatchUserConfirmWindow : Window
    {
        OrgTreeControl orgTree;
        TextBlock orgNameText;
        Picture closeImage;
        /// <summary>
        /// Starts as the tree's default ID and changes on each node selection; every user in the
        /// batch is saved with it on confirm.
        /// </summary>
        string selectedOrgId;
        #region 初始化
        List<CydebexUser> users;
        internal BatchUserConfirmWindow(List<CydebexUser> e)
        {
            users = e;
        }

        /// <summary>
        /// The wait cursor set here is switched back to an arrow in OnInitialized. Named controls
        /// are looked up only outside design mode, so those fields stay null in the designer.
        /// </summary>
        protected override void InitializeComponent()
        {
            Cursor = Cursors.Wait;
            Icon = AvatarCache.GetStatusIconSheet();
            var Background = (ViewFill)L("#FFFFFF");
            Title = L(SystemString.aS);
            Width = 450;
            Height = 539;
            base.Background = null;
            CommandContext = this;
            var tree = new OrgTreeControl
            {
                Name = L(SystemString.Hja),
            };
            tree.SetContextMenuEnabled(false);
            tree.PresenterFor = this;
            tree.Size = SizeField.Fill;
            Children.Add(new Panel
            {
                BorderFill = Color.FromRgb(212, 212, 212),
                BorderThickness = new Thickness(1),
                BorderType = BorderType.BorderThickness,
                ClipToBounds = true,
                Background = Background, //背景色
                MarginRight = 0,
                Width = L("100%"),
                Height = L("100%"),
                Children = {
                    new Panel
                    {
                        Height = 30,
                        Width = L("100%"),
                        Background= L("#0099FF"),
                        MarginTop =0,
                        Children =
                        {
                            new TextBlock()
                            {
                                MarginLeft=6,
                                Text = L(SystemString.aS),
                                Foreground = Color.White,
                            },
                            new Button
                            {
                                MarginTop = 0,
                                Name=L("RkgE9"),
                                PresenterFor = this,
                                MarginRight=0,
                                Classes="car_close_hover",
                                Width = 28,
                                Height = 28,
                                ToolTip = L(SystemString.CCQ),
                                IsAntiAlias=true,
                                Commands=
                                {
                                    { L("CN0o3"), L("GYhO3") },
                                    { L("q8oZ2"), L("29rU1") },
                                    { L("qq7Q4"), L("9kxi4") },
                                },
                                Content =new Picture
                                {
                                    Name=L("2HVA0"),
                                    PresenterFor=this,
                                    Width=20,
                                    Height=20,
                                    Source=L("W13D3")
                                }
                            }
                        },
                        Commands =
                        {
                            { L("qq7Q4"), OnHeaderMouseDown }
                        }
                    },
                    new ScrollViewer
                    {
                        Width=428,
                        Height=423,
                        MarginTop= 38,
                        Background=Background,
                        BorderFill=L("#d9d9d9"),
                        BorderThickness=new Thickness(2),
                        BorderType= BorderType.BorderThickness,
                        Content=new WrapPanel
                        {
                            MarginLeft=5,
                            MarginTop=5,
                            Width = L("100%"),
                            Height = L("100%"),
                            Background=Background,
                            Children={
                                tree
                            }
                        }
                    },
                    new Panel
                    {
                        Height = L("57"),
                        Width = L("100%"),
                        MarginBottom=0,
                        Children = {
                            new TextBlock{
                                Text=L(SystemString.bU),
                                MarginLeft=10,
                                MarginBottom=50,
                            },

                            new TextBlock{
                                Name=L("Jaw_L"),
                                PresenterFor=this,
                                MarginLeft=66,
                                MarginBottom=50,
                                Foreground=L("#7B7B7B"),
                            },

                            new Button
                            {
                                Classes = L(SystemString.Dfi),
                                MarginRight = 110,
                                MarginBottom = 25,
                                Width = 64,
                                Height = 26,
                                BorderFill = L("#e7e7e7"),
                                BorderThickness = new Thickness(1),
                                BorderType = BorderType.BorderThickness,
                                Content = L(SystemString.Cancle),
                                Background = Background,
                                Commands =
                                {
                                    { L("qq7Q4"), OnCancelClick }
                                }
                            },

                            new Button()
                            {
                                Classes = L(SystemString.Dfi),
                                MarginRight = 30,
                                MarginBottom = 25,
                                Width = 64,
                                Height = 26,
                                BorderFill = L("#e7e7e7"),
                                BorderThickness = new Thickness(1),
                                BorderType = BorderType.BorderThickness,
                                Content =L(SystemString.Eiz),
                                Background = Background,
                                Commands =
                                {
                                    { L("qq7Q4"), OnConfirmClick }
                                }
                            }
                        }
                    }
                }
            }
            );
            LoadStyleFile(String.Format(L("6HPdp"), L(SystemString.Fcy)));
            if (!DesignMode)
            {
                orgTree = FindPresenterByName<OrgTreeControl>(L(SystemString.Hja));
                closeImage = FindPresenterByName<Picture>(L("2HVA0"));
                orgTree.LoadOrganizations(false);

                selectedOrgId = orgTree.DefaultOrgId;

                orgTree.AddNodeSelected(OnOrgSelected);

                orgNameText = FindPresenterByName<TextBlock>(L("Jaw_L"));
                Icon = AvatarCache.GetStatusIconSheet();
                orgNameText.Text = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(selectedOrgId);
            }

        }
        #endregion

        void Btn_close_Click()
        {
            Close();
        }


        void TopButtonEnter()
        {
            closeImage.Source = L(SystemString.crQ);
        }

        void TopButtonLeave()
        {
            closeImage.Source = L("W13D3");
        }


        protected override void OnInitialized()
        {
            base.OnInitialized();
            Cursor = Cursors.Arrow;
        }

        void OnOrgSelected(ContactModel e)
        {
            selectedOrgId = e.ID;
            orgNameText.Text = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(selectedOrgId);
        }

        void Cancel()
        {
            DialogResult = false;
            Close();
        }

        void Confirm_Click()
        {
            try
            {
                Cursor = Cursors.Wait;
                // Set before any update, so the result stays true even when an update throws.
                DialogResult = true;
                List<string> IdList = new List<string>();

                for (int i = 0; i < users.Count; i++)
                {
                    // Each user's stored value is read first and passed back unchanged with the
                    // new organization.
                    string existingValue = ApiClient.GetInstance().QueryText(users[i].ID);

                    ApiClient.GetInstance().UpdateUserInfo(
                           users[i].ID, users[i].Name,
                           users[i].Signature, users[i].PasswordMD5,
                           selectedOrgId, existingValue, "");
                    IdList.Add(users[i].ID);
                    // The presenters are refreshed once, after the last user, with all collected
                    // IDs. An empty list skips the loop and the refresh but still shows the
                    // success message.
                    if (i == users.Count - 1)
                    {
                        LoginWindow.mainWin.GetCurrentUserProfile().GetGuestPresenter().ReloadUsersByIds(IdList);
                        LoginWindow.mainWin.GetCurrentUserProfile().GetNavigationPresenter().ReplaceUsers(IdList);
                    }
                }

                Notifier.ShowMessage(L(SystemString.fhvbfd));

            }
            catch (Exception ex)
            {
                AvatarCache.GetLogger().Log(ex, L(SystemString.AvaAdd), ESBasic.Loggers.ErrorLevel.High);
                UiResources.ShowMessage(ex.Message, L(SystemString.Tips));
            }
            finally
            {
                // The window closes on success and on failure alike.
                Close();
            }
        }

        void OnHeaderMouseDown(CpfObject e, object g) => DragMove();

        void OnCancelClick(CpfObject e, object g)
        {
            Cancel();
        }

        void OnConfirmClick(CpfObject e, object g)
        {
            Confirm_Click();
        }
    }
}
