/*
 * Shows a one-to-one contact's details and keeps two switches, pin and mute, in step with the main
 * window's lists of pinned and muted user IDs. InitializeComponent builds the view from User and
 * IsAlternate, so both must be set first. It sets the switches through RefreshToggles and only
 * afterwards hooks their events. Each switch change adds or removes the user's ID in the matching
 * list and tells the session, skipping the call when the list already agrees.
 */
using System;
using System.Collections.Generic;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using Client2;
using Contacts;
using Login;

namespace EvteMex.Flat.Linux.Controls
{
    /// <summary>
    /// The details beside a one-to-one chat: the contact's head image, name, ID and signature,
    /// with the switches that pin the chat to the top and mute it, as GroupDetails does for a
    /// group.
    /// </summary>
    public class UserDetails : Control
    {
        private Switch topChatSwitch;
        private Switch notDisturbSwitch;

        /// <summary>
        /// Read in InitializeComponent for the head image, name, ID and signature, so a null User
        /// at that point throws a NullReferenceException.
        /// </summary>
        internal MemberItem User;

        /// <summary>The side-panel layout: a left edge instead of the footer's top edge.</summary>
        internal bool IsAlternate;

        protected override void InitializeComponent()
        {
            this.Background = Color.White;
            this.BorderFill = Color.FromRgb(231, 231, 231);
            this.BorderThickness = this.IsAlternate ? new Thickness(1, 0, 0, 0) : new Thickness(0, 1, 0, 0);
            this.BorderType = BorderType.BorderThickness;
            this.topChatSwitch = new Switch();
            this.notDisturbSwitch = new Switch();
            this.Children.Add(new StackPanel()
            {
                Size = SizeField.Fill,
                Children =
                {
                    new Picture() { Width = 60, Height = 60, MarginTop = 20, Source = this.User.HeadImage },
                    new TextBlock() { MarginTop = 10, FontSize = 16, Text = this.User.DisplayName },
                    new TextBlock() { MarginTop = 6, Foreground = Color.Gray, Text = this.User.UserID },
                    new TextBlock() { MarginTop = 6, Foreground = Color.Gray, Text = this.User.Signature },
                    new TextBlock() { MarginTop = 20, Text = "置顶聊天" },
                    this.topChatSwitch,
                    new TextBlock() { MarginTop = 10, Text = "消息免打扰" },
                    this.notDisturbSwitch,
                }
            });
            this.RefreshToggles();
            this.topChatSwitch.Checked += (s, e) => this.SetTopChat(true);
            this.topChatSwitch.Unchecked += (s, e) => this.SetTopChat(false);
            this.notDisturbSwitch.Checked += (s, e) => this.SetNotDisturb(true);
            this.notDisturbSwitch.Unchecked += (s, e) => this.SetNotDisturb(false);
        }

        /// <summary>The switches follow the main window's pinned and muted lists.</summary>
        internal void RefreshToggles()
        {
            this.topChatSwitch.IsChecked = LoginWindow.mainWin.GetSelectedUserIds().Contains(this.User.UserID);
            this.notDisturbSwitch.IsChecked = LoginWindow.mainWin.GetPendingFilePaths().Contains(this.User.UserID);
        }

        /// <summary>
        /// The contains check makes a switch set from RefreshToggles harmless: the server is told
        /// only of a real change.
        /// </summary>
        private void SetTopChat(bool on)
        {
            List<string> ids = LoginWindow.mainWin.GetSelectedUserIds();
            if (ids.Contains(this.User.UserID) == on)
            {
                return;
            }
            if (on)
            {
                ids.Add(this.User.UserID);
                AppServices.GetChatContext().Session().SetTopChat2(this.User.UserID);
                // Only pinning moves the recent item; unpinning leaves the order of the recent
                // list as it is.
                LoginWindow.mainWin.GetMessageHistory().MoveRecentItem(this.User.UserID);
            }
            else
            {
                ids.Remove(this.User.UserID);
                AppServices.GetChatContext().Session().CancelTopChat(this.User.UserID);
            }
        }

        private void SetNotDisturb(bool on)
        {
            List<string> ids = LoginWindow.mainWin.GetPendingFilePaths();
            if (ids.Contains(this.User.UserID) == on)
            {
                return;
            }
            if (on)
            {
                ids.Add(this.User.UserID);
                AppServices.GetChatContext().Session().SetNotDisturb2(this.User.UserID);
            }
            else
            {
                ids.Remove(this.User.UserID);
                AppServices.GetChatContext().Session().CancelNotDisturb(this.User.UserID);
            }
            // Runs in both directions: the recent list's mute mark is made Visible when muted and
            // Collapsed when not.
            LoginWindow.mainWin.GetMessageHistory().SetDontDisturb(this.User.UserID, on ? Visibility.Visible : Visibility.Collapsed);
        }
    }
}
