/*
 * Shows the search results' members in a list with a right-click menu and left-click navigation.
 * InitializeComponent makes a new SearchResultSet the DataContext, binds the list to its OneClass
 * collection, and hooks the item mouse handlers. Outside design mode it also builds the context
 * menu and looks up the named presenters. A right-button press on a user item records
 * selectedUserId and picks which menu item shows, and the menu commands then act on that id. A
 * left-button release passes the item to OpenSelectedUser, which routes it by the main window's
 * current view state.
 */
using App.Chat.ContactList;
using ChatRecords2;
using ChatStart;
using Client2;
using CPF;
using CPF.Controls;
using CPF.Design;
using CPF.Input;
using Imaging;
using Login;
using EvteMex;
using EvteMex.Flat.Linux.Views;
using Resources;
using System;
using TalkBase;
using Contacts;
using z7mqkEeluE9nAT3Tt8N;

namespace UserListViews
{
	[DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
	internal class UserListControl : Control
	{
		private MenuItem addMenuItem;

		private MenuItem removeMenuItem;

		private ListBox memberListBox;

		/// <summary>
		/// Set only by a right-click on a user item, so AddFriend and RemoveFriend act on the last
		/// user right-clicked.
		/// </summary>
		private string selectedUserId;

		private SearchResultSet searchResults;

		private ContextMenu contextMenu;

		internal ListBox MemberListBox
		{
			get
			{
				return memberListBox;
			}
			set
			{
				memberListBox = value;
			}
		}

		internal SearchResultSet SearchResults
		{
			get
			{
				return searchResults;
			}
			set
			{
				searchResults = value;
			}
		}

		protected override void InitializeComponent()
		{
			searchResults = new SearchResultSet();
			DataContext = searchResults;
			CommandContext = this;
			Children.Add(new ListBox
			{
				Name = "memberListBox",
				PresenterFor = this,
				SelectionMode = SelectionMode.Extended,
				Size = SizeField.Fill,
				Bindings = 
				{
					{
						"DataContext.OneClass",
						"ItemsSource",
						null,
						BindingMode.OneWay,
						null,
						null,
						null,
						null
					}
				},
				ItemTemplate = new ContactListItem
				{
					Commands = 
					{
						{
							"MouseDown",
							new Action<CpfObject, object>(OnItemMouseDown)
						},
						{
							"MouseUp",
							new Action<CpfObject, object>(OnItemMouseUp)
						}
					}
				}
			});
			if (!base.DesignMode)
			{
				contextMenu = new ContextMenu();
				contextMenu.Items = new MenuItem[2]
				{
					new MenuItem
					{
						Name = "addMenuItem",
						PresenterFor = this,
						Header = "添加",
						Commands = 
						{
							{
								"MouseDown",
								new Action<CpfObject, object>(OnAddMenuMouseDown)
							}
						}
					},
					new MenuItem
					{
						Name = "removeMenuItem",
						PresenterFor = this,
						Header = "删除",
						Commands = 
						{
							{
								"MouseDown",
								new Action<CpfObject, object>(OnRemoveMenuMouseDown)
							}
						}
					}
				};
				memberListBox = FindPresenterByName<ListBox>("memberListBox");
				removeMenuItem = FindPresenterByName<MenuItem>("removeMenuItem");
				addMenuItem = FindPresenterByName<MenuItem>("addMenuItem");
			}
		}

		/// <summary>
		/// Looks up the stored user, wraps it in a MemberItem and passes it to the session's
		/// DeleteFriendAsync.
		/// </summary>
		private async void RemoveFriend(CpfObject e)
		{
			CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(selectedUserId);
			MemberItem memberItem = new MemberItem(cydebexUser);
			LoginWindow.mainWin.GetSession().DeleteFriendAsync(memberItem);
		}

		/// <summary>
		/// Opens a chat with the stored user through FriendChatLauncher, using the MemberItem's ID.
		/// </summary>
		private async void AddFriend(CpfObject e)
		{
			CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(selectedUserId);
			MemberItem memberItem = new MemberItem(cydebexUser);
			FriendChatLauncher.StartChat(LoginWindow.mainWin, AppServices.GetChatContext(), memberItem.ID);
		}

		private async void OpenSelectedUser(CpfObject sender)
		{
			MemberItem memberItem = (MemberItem)sender.DataContext;
			// In the initial state, the member is first put into the recent-message list.
			if (LoginWindow.mainWin.IsInitialState())
			{
				LoginWindow.mainWin.GetMessageHistory().UpdateRecentItem(AppServices.GetChatContext().GetTalkDirectory().FindUnit(memberItem.ID), StringDecryptor.GetStringAt(20), true);
			}
			MainWindow mainWindow = LoginWindow.mainWin;
			// Branches on the view state, compared against stored strings. The last branch treats
			// the ID as a group and shows it only when GetOrLoadGroup returns one.
			if (mainWindow.GetCurrentViewState() == StringDecryptor.GetStringAt(14654))
			{
				ChatSummary chatSummary = new ChatSummary(memberItem);
				IUnit unit = AppServices.GetChatContext().GetTalkDirectory().FindUnit(memberItem.ID);
				mainWindow.InputTextBox.Focusable = false;
				mainWindow.GetContactGrid().Visibility = Visibility.Collapsed;
				mainWindow.GetMessageHistory().RecentListBox.Focus();
				// A user opens only if the session lets it be viewed, while any other unit opens
				// as a group chat.
				if (unit.IsUser)
				{
					if (LoginWindow.mainWin.GetSession().CanViewUser(memberItem.ID))
					{
						mainWindow.OpenUserChat(chatSummary, true);
					}
				}
				else
				{
					mainWindow.OpenGroupChat(chatSummary, true);
				}
			}
			else if (mainWindow.GetCurrentViewState() == StringDecryptor.GetStringAt(14680))
			{
				mainWindow.ConversationListView.ShowUser(memberItem);
			}
			else if (mainWindow.GetCurrentViewState() == StringDecryptor.GetStringAt(14736))
			{
				mainWindow.ReceivedNotices.ShowUser(memberItem);
			}
			else
			{
				CydebexGroup cydebexGroup = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(memberItem.ID, false);
				if (cydebexGroup != null)
				{
					mainWindow.SentNotices.ShowGroup(cydebexGroup);
				}
			}
		}

		public UserListControl()
		{
		}

		private void OnItemMouseDown(CpfObject e, object g)
		{
			MouseButtonEventArgs mouseButtonEventArgs = g as MouseButtonEventArgs;
			if (mouseButtonEventArgs.MouseButton != MouseButton.Right)
			{
				return;
			}
			// Right presses are marked handled even when the unit is not a user, and such units
			// get no menu.
			mouseButtonEventArgs.Handled = true;
			MemberItem memberItem = e.DataContext as MemberItem;
			if (AppServices.GetChatContext().GetTalkDirectory().FindUnit(memberItem.ID)
				.IsUser)
			{
				selectedUserId = memberItem.ID;
				UserBase currentUser = AppServices.GetChatContext().GetTalkDirectory().GetSelf();
				bool flag = currentUser.IsFriend(memberItem.ID);
				// Add shows only for non-friends and remove only for friends, so exactly one of
				// them is visible.
				addMenuItem.Visibility = ControlExtensions.ToVisibility(!flag);
				removeMenuItem.Visibility = ControlExtensions.ToVisibility(flag);
				// The menu never opens on the signed-in account's own entry, though selectedUserId
				// is still updated.
				if (!(memberItem.ID == AppServices.GetChatContext().AccountId()))
				{
					contextMenu.PlacementTarget = (UIElement)e;
					contextMenu.IsOpen = true;
				}
			}
		}

		private void OnItemMouseUp(CpfObject e, object g)
		{
			MouseButtonEventArgs mouseButtonEventArgs = g as MouseButtonEventArgs;
			// Only left-button releases open the item.
			if (mouseButtonEventArgs.MouseButton == MouseButton.Left)
			{
				OpenSelectedUser(e);
			}
		}

		private void OnAddMenuMouseDown(CpfObject e, object g)
		{
			AddFriend(e);
		}

		private void OnRemoveMenuMouseDown(CpfObject e, object g)
		{
			RemoveFriend(e);
		}
	}
}
