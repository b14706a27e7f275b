using System;
using System.Collections.Generic;
using App.Requests;
using Client2;
using CPF;
using CPF.Controls;
using EvteMex;
using TalkBase;

namespace EvteMex.Flat.Linux.Views
{
    /// <summary>
    /// The main window's page of friend and group requests: one row per request, newest first,
    /// each row showing its answer once the request is handled.
    /// </summary>
    internal class VerifyMsg : Control
    {
        private StackPanel requestList = new StackPanel { Width = "100%" };
        private Dictionary<string, ContactRequestItem> items = new Dictionary<string, ContactRequestItem>();

        protected override void InitializeComponent()
        {
            this.Width = "100%";
            this.Height = "100%";
            this.Children.Add(new ScrollViewer { Width = "100%", Height = "100%", Content = this.requestList });
        }

        /// <summary>
        /// Shown, the page asks the server for the user's friend and group requests; they come
        /// back as pages (OnAddFriendRequestPageReceived, OnAddGroupRequestPageReceived).
        /// </summary>
        public void SetVisibility(Visibility visibility)
        {
            this.Visibility = visibility;
            if (visibility == Visibility.Visible)
            {
                AppServices.GetChatContext().Session().GetAddFriendPage();
                AppServices.GetChatContext().Session().GetAddGroupPage();
            }
        }

        public void OnAddFriendRequestPageReceived(AddFriendRequestPage page)
        {
            foreach (AddFriendRequest request in page.AddFriendRequestList)
            {
                this.AddItem(request.RequesterID + request.AccepterID, false).ShowFriendRequest(request);
            }
        }

        public void OnAddGroupRequestPageReceived(AddGroupRequestPage page)
        {
            foreach (AddGroupRequest request in page.AddGroupRequestList)
            {
                this.AddItem(request.RequesterID + request.GroupID, false).ShowGroupRequest(request);
            }
        }

        public void OnAddFriendRequestReceived(string requesterId, string comment)
        {
            string self = AppServices.GetChatContext().AccountId();
            AddFriendRequest request = new AddFriendRequest { RequesterID = requesterId, AccepterID = self, Comment2 = comment, CreateTime = DateTime.Now };
            this.AddItem(requesterId + self, true).ShowFriendRequest(request);
        }

        public void OnAddGroupRequestReceived(string requesterId, string groupId, string comment)
        {
            AddGroupRequest request = new AddGroupRequest { RequesterID = requesterId, GroupID = groupId, AccepterID = AppServices.GetChatContext().AccountId(), Comment2 = comment, CreateTime = DateTime.Now };
            this.AddItem(requesterId + groupId, true).ShowGroupRequest(request);
        }

        /// <summary>
        /// isSender: the request was this user's own, so the other party is the one who answered.
        /// </summary>
        public void OnHandleAddFriendRequestReceived(string requesterId, bool agreed, bool isSender)
        {
            string self = AppServices.GetChatContext().AccountId();
            ContactRequestItem item;
            if (this.items.TryGetValue(isSender ? self + requesterId : requesterId + self, out item))
            {
                item.ShowStatus(agreed);
            }
        }

        public void OnHandleAddGroupRequestReceived(string requesterId, string groupId, bool agreed)
        {
            ContactRequestItem item;
            if (this.items.TryGetValue(requesterId + groupId, out item))
            {
                item.ShowStatus(agreed);
            }
        }

        /// <summary>
        /// A request seen again (the same requester and target) reuses its row.
        /// </summary>
        private ContactRequestItem AddItem(string key, bool atTop)
        {
            ContactRequestItem item;
            if (!this.items.TryGetValue(key, out item))
            {
                item = new ContactRequestItem();
                this.items[key] = item;
                if (atTop)
                {
                    this.requestList.Children.Insert(0, item);
                }
                else
                {
                    this.requestList.Children.Add(item);
                }
            }
            return item;
        }
    }
}
