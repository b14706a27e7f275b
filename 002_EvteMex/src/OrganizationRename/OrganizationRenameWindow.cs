/*
 * Builds a fixed-size dialog for renaming an organization contact. InitializeComponent lays out a
 * title bar, a disabled box showing the current display name and an editable box, then finds the
 * editable box and the close icon by name. The rename button reaches RenameOrganization through
 * RenameButton_Click. That method checks the new text, writes it to the contact, to the
 * organization manager's record and to the chat session, and closes the window whatever the
 * outcome.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using ESBasic.Loggers;
using EvteMex;
using Resources;
using Assets;
using Controls;
using Utilities;
using Client2;
using Dialogs3;
using Login;
using App.OrganizationModels;

namespace OrganizationRename
{
    internal class OrganizationRenameWindow : CPF.Controls.Window

    {
        Picture closeIcon;
        /// <summary>
        /// Read by InitializeComponent for the disabled box's text, and by RenameOrganization for
        /// the ID and parent ID.
        /// </summary>
        ContactModel contact;
        /// <summary>
        /// Set only outside design mode, at the end of InitializeComponent; it refers to the
        /// second, editable box and not to the disabled one.
        /// </summary>
        TextBox newNameBox;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal OrganizationRenameWindow(ContactModel contact)
        {
            this.contact = contact;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            Title = StringDecryptor.GetStringAt(49970);
            this.Width = 321;
            this.Height = 164;
            this.CommandContext = this;
            BorderFill = Color.FromRgb(218, 218, 218);
            BorderThickness = new Thickness(1, 1, 1, 1);
            BorderType = BorderType.BorderThickness;
            {
                this.Children.Add(new Panel
                {
                    Size = CPF.SizeField.Fill,
                    ClipToBounds = true,
                    Background = Color.White
                });
                {
                    ((Panel)this.Children[0]).Children.Add(new Panel
                    {
                        Height = 30,
                        Width = StringDecryptor.GetStringAt(3154),
                        Background = (ViewFill)StringDecryptor.GetStringAt(3166),
                        MarginTop = 0
                    });
                    {
                        ((Panel)((Panel)this.Children[0]).Children[0]).Children.Add(new TextBlock
                        {
                            Text = StringDecryptor.GetStringAt(49970),
                            MarginLeft = 6,
                            Foreground = Color.White
                        });

                        ((Panel)((Panel)this.Children[0]).Children[0]).Children.Add(new Button
                        {
                            MarginTop = 0,
                            Name = StringDecryptor.GetStringAt(3184),
                            PresenterFor = this,
                            MarginRight = 0,
                            Classes = StringDecryptor.GetStringAt(3204),
                            Width = 28,
                            Height = 28,
                            ToolTip = StringDecryptor.GetStringAt(3224),
                            Commands
                            = {
                                {
                                    StringDecryptor.GetStringAt(3232),
                                    StringDecryptor.GetStringAt(3256)
                                }, {
                                    StringDecryptor.GetStringAt(3288),
                                    StringDecryptor.GetStringAt(3312)
                                }, {
                                    StringDecryptor.GetStringAt(3344),
                                    StringDecryptor.GetStringAt(46886)
                                },
                            },
                            Content = new Picture
                            {
                                Name = StringDecryptor.GetStringAt(3400),
                                PresenterFor = this,
                                Width = 20,
                                Height = 20,
                                Source = StringDecryptor.GetStringAt(3428),
                            }
                        });
                        ((Panel)((Panel)this.Children[0]).Children[0]).Commands.Add(StringDecryptor.GetStringAt(3344), TitleBar_MouseDown);
                    }
                    {
                        ((Panel)this.Children[0]).Children.Add(new Panel
                        {
                            Width = StringDecryptor.GetStringAt(3154),
                            Height = 134,
                            MarginBottom = 0,
                            Background = (ViewFill)StringDecryptor.GetStringAt(3522)
                        });
                        {
                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new TextBlock
                            {
                                MarginLeft = 22,
                                MarginTop = 24,
                                Text = StringDecryptor.GetStringAt(50730)
                            });

                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new CPF.Controls.Border
                            {
                                MarginLeft = 88,
                                MarginTop = 18,
                                Width = 208,
                                Height = 26,
                                BorderFill = (ViewFill)StringDecryptor.GetStringAt(3548),
                                BorderThickness = new Thickness(1, 1, 1, 1),
                                BorderType = BorderType.BorderThickness
                            });
                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new PlaceholderTextBox
                            {
                                Name = StringDecryptor.GetStringAt(46934),
                                PresenterFor = this,
                                Classes = StringDecryptor.GetStringAt(5036),
                                Text = contact.DisplayName,
                                IsEnabled = false,
                                MarginLeft = 94,
                                MarginTop = 21,
                                Width = 195,
                                Height = 22,
                                Background = (ViewFill)StringDecryptor.GetStringAt(3522),
                                BorderFill = null
                            });

                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new TextBlock
                            {
                                MarginLeft = 22,
                                MarginTop = 60,
                                Text = StringDecryptor.GetStringAt(50744)
                            });

                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new CPF.Controls.Border
                            {
                                MarginLeft = 88,
                                MarginTop = 55,
                                Width = 208,
                                Height = 26,
                                BorderFill = (ViewFill)StringDecryptor.GetStringAt(3548),
                                BorderThickness = new Thickness(1, 1, 1, 1),
                                BorderType = BorderType.BorderThickness
                            });
                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new PlaceholderTextBox
                            {
                                TopOffset = 3,
                                Classes = StringDecryptor.GetStringAt(5036),
                                Name = StringDecryptor.GetStringAt(46984),
                                PresenterFor = this,
                                MarginLeft = 92,
                                MarginTop = 56,
                                Width = 193,
                                Height = 22,
                                Background = (ViewFill)StringDecryptor.GetStringAt(3522),
                                BorderFill = null
                            });
                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new Button
                            {
                                Classes = StringDecryptor.GetStringAt(3744),
                                MarginLeft = 154,
                                MarginBottom = 10,
                                Width = 64,
                                Height = 26,
                                BorderFill = (ViewFill)StringDecryptor.GetStringAt(4230),
                                BorderThickness = new Thickness(1, 1, 1, 1),
                                BorderType = BorderType.BorderThickness,
                                Content = StringDecryptor.GetStringAt(1718),
                                Background = (ViewFill)StringDecryptor.GetStringAt(3522),
                                Commands
                                = {
                                    {
                                        StringDecryptor.GetStringAt(3344),
                                        StringDecryptor.GetStringAt(47008)
                                    },
                                }
                            });
                            ((Panel)((Panel)this.Children[0]).Children[1]).Children.Add(new Button
                            {
                                Classes = StringDecryptor.GetStringAt(3744),
                                MarginLeft = 232,
                                MarginBottom = 10,
                                Width = 64,
                                Height = 26,
                                BorderFill = (ViewFill)StringDecryptor.GetStringAt(4230),
                                BorderThickness = new Thickness(1, 1, 1, 1),
                                BorderType = BorderType.BorderThickness,
                                Content = StringDecryptor.GetStringAt(3786),
                                Background = (ViewFill)StringDecryptor.GetStringAt(3522),
                                Commands
                                = {
                                    {
                                        StringDecryptor.GetStringAt(3344),
                                        RenameButton_Click
                                    },
                                }
                            });
                        }

                    }
                }
            }
            {
                this.LoadStyleFile(StringDecryptor.GetStringAt(47022), false);
                if (!DesignMode)
                {
                    closeIcon = this.FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
                    newNameBox = this.FindPresenterByName<TextBox>(StringDecryptor.GetStringAt(46984));
                    Icon = AvatarCache.GetStatusIconSheet();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void Btn_close_Click()
        {
            Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void TopButtonEnter()
        {
            closeIcon.Source = StringDecryptor.GetStringAt(3886);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void TopButtonLeave()
        {
            // Restores the same image source that InitializeComponent first gives the close icon.
            closeIcon.Source = StringDecryptor.GetStringAt(3428);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void RenameOrganization(object sender, MouseEventArgs args)
        {
            var button = (Button)sender;
            {
                try
                {
                    // The cursors are never reset here, because the finally block closes the
                    // window.
                    button.Cursor = Cursors.Wait;
                    this.Cursor = Cursors.Wait;

                    // On an empty name the method returns early, but the finally block still
                    // closes the window, so there is no retry in place.
                    if (string.IsNullOrEmpty((string)newNameBox.Text))
                    {
                        Notifier.ShowMessage(StringDecryptor.GetStringAt(47108));

                        return;
                    }

                    // A name already used by a child of the same parent is rejected before any
                    // state is changed.
                    if (UiResources.HasChildOrganization(contact.GetParentId(), (string)newNameBox.Text))
                    {
                        Notifier.ShowMessage(StringDecryptor.GetStringAt(41520));

                        return;
                    }

                    // The local contact is updated before the stored organization, so if a later
                    // step throws, the contact keeps the new name.
                    contact.Name = (string)newNameBox.Text;
                    contact.DisplayName = (string)newNameBox.Text;

                    // The organization is fetched by the contact's ID, renamed, and then pushed to
                    // the manager and then to the session.
                    CydebexOrganization org = AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().Get(contact.ID);

                    org.Name = (string)newNameBox.Text;

                    AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().UpdateOrgItem(org);

                    AppServices.GetChatContext().Session().UpdateOrgItem2(org);

                    Notifier.ShowMessage(StringDecryptor.GetStringAt(50758));
                }
                catch (Exception ex)
                {
                    // Any exception from the checks or updates is logged and then shown, and the
                    // window still closes afterwards.
                    AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(50774), ErrorLevel.Standard);
                    UiResources.ShowMessage(ex.Message, StringDecryptor.GetStringAt(1522));
                }
                finally
                {
                    Close();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void TitleBar_MouseDown(CPF.CpfObject sender, object args)
        {
            DragMove();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void RenameButton_Click(CPF.CpfObject sender, object args)
        {
            RenameOrganization(sender, (MouseEventArgs)args);
        }
    }
}
