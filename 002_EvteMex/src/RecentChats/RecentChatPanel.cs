/*
 * Keeps the recent-chat entries in one Collection of ChatSummary objects, reached through a
 * container with a single catalog, and binds that same collection to a ListBox. Every edit finds
 * an entry by a linear ID search and then replaces it, inserts it at index 0, moves it to the top
 * or removes it, so index 0 holds the most recent chat. Unread counts live apart in an
 * ObjectManager keyed by ID. Selecting an item passes its summary to the MainWindow at the
 * control's root, which opens a user or group chat.
 */
using System;
using System.Collections.Generic;
using App.RecentCatalogs;
using App.RecentViews;
using ChatRecords2;
using CPF;
using CPF.Controls;
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using EvteMex.Flat.Linux.Views;
using TalkBase;

namespace RecentChats
{
    /// <summary>
    /// The main window's recent-chat list: one ChatSummary per user or group spoken with, the
    /// latest first, with the unread count of each ID. Clicking an entry opens its chat.
    /// </summary>
    internal class RecentChatPanel : Control
    {
        /// <summary>
        /// Unread counts by unit ID, held apart from the summaries. They reach a summary's
        /// UnReadMsg only in UpdateRecentItem and RefreshView, while RefreshUserItem carries the
        /// old entry's count over instead.
        /// </summary>
        private ObjectManager<string, int> unreadCounts = new ObjectManager<string, int>();
        /// <summary>
        /// Holds a single catalog. RecentList always reads index 0, so that catalog must stay first
        /// in RecentListModels.
        /// </summary>
        private RecentListContainer allChatListModel;
        private ListBox recentListBox;

        public RecentChatPanel()
        {
            RecentCatalog catalog = new RecentCatalog() { RecentList = new Collection<ChatSummary>() };
            this.allChatListModel = new RecentListContainer() { RecentListModels = new Collection<RecentCatalog>() { catalog } };
        }

        internal RecentListContainer AllChatListModel
        {
            get { return this.allChatListModel; }
        }

        internal ListBox RecentListBox
        {
            get { return this.recentListBox; }
        }

        private Collection<ChatSummary> RecentList
        {
            get { return this.allChatListModel.RecentListModels[0].RecentList; }
        }

        protected override void InitializeComponent()
        {
            this.recentListBox = new ListBox() { Size = SizeField.Fill, Items = this.RecentList };
            this.recentListBox.SelectionChanged += this.OnSelectionChanged;
            this.Children.Add(this.recentListBox);
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // The as casts make a cleared selection, a non-summary item, or a panel not yet inside
            // a MainWindow end the handler quietly.
            ChatSummary summary = this.recentListBox.SelectedValue as ChatSummary;
            MainWindow mainWindow = this.Root as MainWindow;
            if (summary == null || mainWindow == null)
            {
                return;
            }
            if (summary.IsUser)
            {
                mainWindow.OpenUserChat(summary, true);
            }
            else
            {
                mainWindow.OpenGroupChat(summary, true);
            }
        }

        internal ObjectManager<string, int> GetUnreadCounts()
        {
            return this.unreadCounts;
        }

        /// <summary>
        /// Replaces the entry with the same ID, or puts a new one at the top.
        /// </summary>
        internal void AddOrUpdate(ChatSummary summary)
        {
            // Matching by ID keeps one entry per unit. A replaced entry keeps its place, so an
            // update to the third entry leaves it third, while an unknown ID goes in at index 0.
            int index = this.IndexOf(summary.ID);
            if (index >= 0)
            {
                this.RecentList[index] = summary;
            }
            else
            {
                this.RecentList.Insert(0, summary);
            }
        }

        /// <summary>
        /// Sets the unit's last words and time, creating its entry when it has none.
        /// </summary>
        internal void UpdateRecentItem(IUnit unit, string lastWords, bool moveToTop)
        {
            if (unit == null)
            {
                return;
            }
            int index = this.IndexOf(unit.ID);
            // CreateSummary yields null for a unit that is neither a CydebexUser nor a
            // CydebexGroup, so such a unit without an entry changes nothing.
            ChatSummary summary = index >= 0 ? this.RecentList[index] : this.CreateSummary(unit);
            if (summary == null)
            {
                return;
            }
            summary.LastWords = lastWords;
            // Only the 24-hour clock time is kept, so a message at 2:05 pm shows "14:05" with no
            // date.
            summary.SpeakTime = DateTime.Now.ToString("HH:mm");
            summary.UnReadMsg = this.unreadCounts.Get(unit.ID);
            // A new entry always lands on top. An existing one moves up only when moveToTop is
            // set; otherwise it keeps its place with the new words and time.
            if (index < 0)
            {
                this.RecentList.Insert(0, summary);
            }
            else if (moveToTop)
            {
                this.MoveRecentItem(unit.ID);
            }
        }

        /// <summary>
        /// Puts a fresh entry in place of the unit's, keeping its words, time and count, so the
        /// list shows the unit's changed name or head image.
        /// </summary>
        internal void RefreshUserItem(IUnit unit)
        {
            // Never adds: a null unit or an ID with no entry ends here.
            int index = unit == null ? -1 : this.IndexOf(unit.ID);
            if (index < 0)
            {
                return;
            }
            ChatSummary old = this.RecentList[index];
            ChatSummary summary = this.CreateSummary(unit);
            if (summary == null)
            {
                return;
            }
            summary.LastWords = old.LastWords;
            summary.SpeakTime = old.SpeakTime;
            summary.UnReadMsg = old.UnReadMsg;
            summary.IsNotifyMsg = old.IsNotifyMsg;
            summary.DontDisturb = old.DontDisturb;
            // Assigned at the same index, so a refresh never moves the entry.
            this.RecentList[index] = summary;
        }

        internal void RemoveChatItem(string id)
        {
            int index = this.IndexOf(id);
            if (index >= 0)
            {
                this.RecentList.RemoveAt(index);
            }
            // Runs whether or not an entry was found, so a count left for that ID does not come
            // back if the chat is added again later.
            this.unreadCounts.Remove(id);
        }

        internal void MoveRecentItem(string id)
        {
            int index = this.IndexOf(id);
            // Greater than zero, not at least zero: an entry already on top, or an absent one
            // (-1), needs no move.
            if (index > 0)
            {
                // Remove, then insert at 0. With A, B, C, moving C gives C, A, B, and the entries
                // that were above it each shift down one.
                ChatSummary summary = this.RecentList[index];
                this.RecentList.RemoveAt(index);
                this.RecentList.Insert(0, summary);
            }
        }

        internal void SetDontDisturb(string id, Visibility visibility)
        {
            int index = this.IndexOf(id);
            if (index >= 0)
            {
                this.RecentList[index].DontDisturb = visibility;
            }
        }

        /// <summary>
        /// The IDs of the first count entries, to be saved for the next login.
        /// </summary>
        internal List<string> GetTopItemIds(int count)
        {
            List<string> ids = new List<string>();
            // Stops at the shorter of the list and count. Five entries with count 3 give the first
            // three IDs top-down, and a count of 0 or less gives an empty list.
            for (int i = 0; i < this.RecentList.Count && i < count; i++)
            {
                ids.Add(this.RecentList[i].ID);
            }
            return ids;
        }

        /// <summary>
        /// Shows the entries again, each with its current unread count.
        /// </summary>
        internal void RefreshView()
        {
            foreach (ChatSummary summary in this.RecentList)
            {
                summary.UnReadMsg = this.unreadCounts.Get(summary.ID);
            }
            if (this.recentListBox != null)
            {
                // Clearing Items first makes the next line a real change of Items, rather than
                // setting the value it already holds.
                this.recentListBox.Items = null;
                this.recentListBox.Items = this.RecentList;
            }
        }

        private int IndexOf(string id)
        {
            // Linear, case-sensitive ordinal search by ID. The first match wins, and a miss gives
            // -1, which every caller checks before using the index.
            for (int i = 0; i < this.RecentList.Count; i++)
            {
                if (this.RecentList[i].ID == id)
                {
                    return i;
                }
            }
            return -1;
        }

        private ChatSummary CreateSummary(IUnit unit)
        {
            if (unit is CydebexUser)
            {
                return new ChatSummary((CydebexUser)unit);
            }
            if (unit is CydebexGroup)
            {
                return new ChatSummary((CydebexGroup)unit);
            }
            return null;
        }
    }
}
