/*
 * Event handlers for the main window's title bar, tab and top buttons, status menu and dialogs,
 * plus small helper classes that carry state into delegates. Most handlers take an untyped event
 * argument, cast it to the concrete mouse, key or property-change type and forward it to other
 * MainWindow methods, so each must be wired to an event of that type or the cast throws. The
 * status menu is built once and its settings and password commands use delegates kept in static
 * fields of MenuHandlerCache. The other nested classes hold a target value or owner window so that
 * a later call, sometimes one run through DelegateRunner.RunAction, can act on it.
 */
using AppShell;
using ChatPanels;
using ChatRecords2;
using Client2;
using ContactDisplay;
using CPF;
using CPF.Controls;
using CPF.Input;
using Dialogs;
using Invocation;
using Login;
using EvteMex.Flat.Linux.Controls.Templates;
using Resources;
using System;
using System.Collections;
using TalkBase;
using Contacts;
namespace EvteMex.Flat.Linux.Views
{
	public partial class MainWindow : Window, IContactDisplayProvider
	{
		/// <summary>
		/// Sorts chat records by OccureTime, earliest first, through the non-generic IComparer;
		/// both arguments must be ChatMessageRecord, because the `as` casts give null for anything
		/// else and reading OccureTime then throws.
		/// </summary>
		public class RecordComparer : IComparer
		{
			int IComparer.Compare(object o1, object o2)
			{
				ChatMessageRecord chatMessageRecord = o1 as ChatMessageRecord;
				ChatMessageRecord chatMessageRecord2 = o2 as ChatMessageRecord;
				// For example, a record at 09:00 against one at 10:00 gives a negative result, so
				// the 09:00 record sorts first.
				return chatMessageRecord.OccureTime.CompareTo(chatMessageRecord2.OccureTime);
			}
		}

		private void ShowUserInfoMenu(CpfObject e, object g)
		{
			// Any exception from the lookups, the Button cast or the popup setup is discarded, so
			// the click simply ends with UserInfoPopup as far as it got.
			try
			{
				// Acts as a toggle: if a popup already exists, SetUserInfoPopup(null) is called
				// instead of building a second one.
				if (UserInfoPopup != null)
				{
					SetUserInfoPopup(null);
					return;
				}
				if (AppServices.GetRapidPassiveEngine().IsClosed)
				{
					return;
				}
				// TogglePanels is called on the instance held in LoginWindow.mainWin, which is not
				// necessarily this window.
				LoginWindow.mainWin.TogglePanels();
				string currentUserID = AppServices.GetRapidPassiveEngine().CurrentUserID;
				CydebexUser user = AppServices.GetChatContext().GetTalkDirectory().GetUser(currentUserID);
				UserInfoPopup = new UserInfoMenu(new MemberItem(user));
				// The sender must be a Button, since it becomes the popup's placement target.
				Button button = (Button)e;
				UserInfoPopup.Placement = PlacementMode.Margin;
				UserInfoPopup.PlacementTarget = button;
				UserInfoPopup.PopupMarginLeft = -1f;
				UserInfoPopup.PopupMarginBottm = -1f;
				// The popup is opened only after placement, target and margins are set, so it
				// appears at the button with the -1 offsets.
				UserInfoPopup.IsOpen = true;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Title, logo, search and status presses go to OnTabButtonClick, and their releases go to
		/// ResetTabIcon.
		/// </summary>
		private void HandleTitleMouseDown(CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}

		private void HandleTitleMouseUp(CpfObject e, object g)
		{
			ResetTabIcon(e, (MouseEventArgs)g);
		}

		/// <summary>
		/// Body, icon, avatar and status-icon presses go to ResetTopTabIcon rather than
		/// OnTabButtonClick.
		/// </summary>
		private void HandleBodyMouseDown(CpfObject e, object g)
		{
			ResetTopTabIcon(e, (MouseEventArgs)g);
		}

		private void HandleLogoMouseDown(CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}

		private void HandleLogoMouseUp(CpfObject e, object g)
		{
			ResetTabIcon(e, (MouseEventArgs)g);
		}

		private void HandleIconMouseDown(CpfObject e, object g)
		{
			ResetTopTabIcon(e, (MouseEventArgs)g);
		}

		private void HandleSearchMouseDown(CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}

		private void HandleSearchMouseUp(CpfObject e, object g)
		{
			ResetTabIcon(e, (MouseEventArgs)g);
		}

		private void HandleAvatarMouseDown(CpfObject e, object g)
		{
			ResetTopTabIcon(e, (MouseEventArgs)g);
		}

		private void HandleStatusMouseDown(CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}

		private void HandleStatusMouseUp(CpfObject e, object g)
		{
			ResetTabIcon(e, (MouseEventArgs)g);
		}

		private void HandleStatusIconMouseDown(CpfObject e, object g)
		{
			ResetTopTabIcon(e, (MouseEventArgs)g);
		}

		/// <summary>
		/// The menu that ToggleFlatMenu opens: the user's status, the settings, the password, the
		/// organisation window and the exit. Its commands use the handlers MenuHandlerCache keeps.
		/// </summary>
		private void CreateMessageContextMenu()
		{
			// Each status item passes one UserStatus to ApplyMyStatus. The `??` form stores a
			// handler the first time so later builds reuse the same delegate. The password item
			// runs OpenAboutDialog, which opens ChangePasswordDialog, and the exit item calls
			// ForceClose through HandleMenuToggle.
			MessageContextMenu = new FlatContextMenu
			{
				Items = new UIElement[]
				{
					new FlatMenuItem { Header = "在线", Commands = { { "Click", SetStatusOnline } } },
					new FlatMenuItem { Header = "离开", Commands = { { "Click", SetStatusLeave } } },
					new FlatMenuItem { Header = "忙碌", Commands = { { "Click", SetStatusBusy } } },
					new FlatMenuItem { Header = "请勿打扰", Commands = { { "Click", SetStatusNotDisturb } } },
					new FlatMenuItem { Header = "隐身", Commands = { { "Click", SetStatusHide } } },
					new FlatMenuItem { Header = "系统设置", Commands = { { "Click", MenuHandlerCache.OpenSettingsHandler ?? (MenuHandlerCache.OpenSettingsHandler = MenuHandlerCache.Instance.OpenSystemSettings) } } },
					new FlatMenuItem { Header = "修改密码", Commands = { { "Click", MenuHandlerCache.OpenAboutHandler ?? (MenuHandlerCache.OpenAboutHandler = MenuHandlerCache.Instance.OpenAboutDialog) } } },
					new FlatMenuItem { Header = "组织管理", Commands = { { "Click", ShowContactDialog } } },
					new FlatMenuItem { Header = "退出", Commands = { { "Click", HandleMenuToggle } } },
				}
			};
		}

		/// <summary>
		/// IsDropEnabled records whether this handler last opened the menu, and each call flips
		/// both it and IsOpen together.
		/// </summary>
		private void ToggleFlatMenu(CpfObject e, object g)
		{
			if (IsDropEnabled)
			{
				MessageContextMenu.IsOpen = false;
				IsDropEnabled = false;
				return;
			}
			MessageContextMenu.IsOpen = true;
			IsDropEnabled = true;
		}

		private void DragWindow(CpfObject e, object g)
		{
			DragMove();
		}

		/// <summary>
		/// Calls ToggleWindowState; the window itself is not closed here.
		/// </summary>
		private void CloseWindow(CpfObject e, object g)
		{
			ToggleWindowState();
		}

		private void HandleTopButtonEnter(CpfObject e, object g)
		{
			TopButtonEnter(e, (MouseEventArgs)g);
		}

		private void HandleTopButtonLeave(CpfObject e, object g)
		{
			TopButtonLeave(e, (MouseEventArgs)g);
		}

		/// <summary>
		/// TopMost is flipped first, so the check reads the new value and StatusBorder is shown
		/// exactly while the window stays on top.
		/// </summary>
		private void ToggleTopMost(CpfObject e, object g)
		{
			TopMost = !TopMost;
			if (TopMost)
			{
				StatusBorder.Visibility = Visibility.Visible;
			}
			else
			{
				StatusBorder.Visibility = Visibility.Collapsed;
			}
		}

		private void HandleMenuButtonEnter(CpfObject e, object g)
		{
			TopButtonEnter(e, (MouseEventArgs)g);
		}

		private void HandleMenuButtonLeave(CpfObject e, object g)
		{
			TopButtonLeave(e, (MouseEventArgs)g);
		}

		/// <summary>
		/// These mouse-down handlers go to OnHideClick, OnRestoreClick and OnMaximizeClick in turn,
		/// as the code routes them, whatever their names suggest.
		/// </summary>
		private void HandleListMouseDown(CpfObject e, object g)
		{
			OnHideClick(e, (MouseEventArgs)g);
		}

		private void HandleHelpButtonEnter(CpfObject e, object g)
		{
			TopButtonEnter(e, (MouseEventArgs)g);
		}

		private void HandleHelpButtonLeave(CpfObject e, object g)
		{
			TopButtonLeave(e, (MouseEventArgs)g);
		}

		private void HandleMoreMouseDown(CpfObject e, object g)
		{
			OnRestoreClick(e, (MouseEventArgs)g);
		}

		private void HandleSettingsButtonEnter(CpfObject e, object g)
		{
			TopButtonEnter(e, (MouseEventArgs)g);
		}

		private void HandleSettingsButtonLeave(CpfObject e, object g)
		{
			TopButtonLeave(e, (MouseEventArgs)g);
		}

		private void HandleGroupMouseDown(CpfObject e, object g)
		{
			OnMaximizeClick(e, (MouseEventArgs)g);
		}

		private void HandleCloseButtonEnter(CpfObject e, object g)
		{
			TopButtonEnter(e, (MouseEventArgs)g);
		}

		private void HandleCloseButtonLeave(CpfObject e, object g)
		{
			TopButtonLeave(e, (MouseEventArgs)g);
		}

		/// <summary>
		/// As with the other forwarders, the argument must be the expected args type
		/// (MouseEventArgs here, then property-change and key args below).
		/// </summary>
		private void HandleCloseClick(CpfObject e, object g)
		{
			btn_close_Click(e, (MouseEventArgs)g);
		}

		private void HandlePropertyChanged(CpfObject e, object g)
		{
			OnPropertyChanged(e, (CPFPropertyChangedEventArgs)g);
		}

		private void HandleKeyDown(CpfObject e, object g)
		{
			OnKeyDown(e, (KeyEventArgs)g);
		}

		private void ShowCreateGroupDialog(CpfObject e, object g)
		{
			TogglePanels();
			// The dialog instance is created once and reused, so later openings keep its state;
			// RefreshOnClose is set only on first creation.
			if (GroupCreator == null)
			{
				GroupCreator = new CreateGroup();
				GroupCreator.RefreshOnClose = true;
			}
			// Shown modally with no owner window.
			GroupCreator.ShowDialog((Window)null);
		}

		private void HandleTitleDragMove(CpfObject e, object g)
		{
			DragMove();
		}

		private void HandleTitleClose(CpfObject e, object g)
		{
			ToggleWindowState();
		}

		/// <summary>
		/// Every status handler ignores its arguments and differs only in the UserStatus it
		/// applies.
		/// </summary>
		private void SetStatusOnline(CpfObject e, object g)
		{
			ApplyMyStatus(UserStatus.Online);
		}

		private void SetStatusLeave(CpfObject e, object g)
		{
			ApplyMyStatus(UserStatus.Leave);
		}

		private void SetStatusBusy(CpfObject e, object g)
		{
			ApplyMyStatus(UserStatus.Busy);
		}

		private void SetStatusNotDisturb(CpfObject e, object g)
		{
			ApplyMyStatus(UserStatus.NotDisturb);
		}

		private void SetStatusHide(CpfObject e, object g)
		{
			ApplyMyStatus(UserStatus.Hide);
		}

		private void HandleMenuToggle(CpfObject e, object g)
		{
			ForceClose();
		}

		/// <summary>
		/// The MainWindow2 instance is created on first use and cached in CurrentUserProfile, so
		/// later openings show the same object.
		/// </summary>
		private void ShowContactDialog(CpfObject e, object g)
		{
			if (CurrentUserProfile == null)
			{
				CurrentUserProfile = new MainWindow2();
			}
			CurrentUserProfile.ShowDialog((Window)null);
		}

		private void ProcessSelectedGroup(CpfObject e, object g)
		{
			// A throwaway button carries only the name that OnTabButtonClick looks at, so the tab can be
			// switched without a real click.
			Button button = new Button();
			button.Name = StringDecryptor.GetStringAt(15080);
			OnTabButtonClick(button, null);
			// The recent list is refreshed unless PendingMessage equals the string at index 198,
			// the same value MatchesDefaultId compares against.
			if (PendingMessage != StringDecryptor.GetStringAt(198))
			{
				UpdateRecentList(true, "", -1);
			}
		}

		private void InvokeSubscribeEvents()
		{
			SubscribeEvents();
		}

		/// <summary>
		/// Holds one shared Instance and static delegate slots; callers fill a slot on first use
		/// with a handler bound to Instance, so each delegate is built once and reused.
		/// </summary>
		[Serializable]
		private sealed class MenuHandlerCache
		{
			public static readonly MenuHandlerCache Instance;

			public static Action<CpfObject, object> OpenSettingsHandler;

			public static Action<CpfObject, object> OpenAboutHandler;

			public static Action<CpfObject, object> OpenPreferencesHandler;

			public static Predicate<ChatSummary> IsSelectedPredicate;

			public static Func<ChatMessageRecord, DateTime> RecordTimeSelector;

			public static Predicate<IUser> IsCurrentUserPredicate;

			/// <summary>
			/// The static constructor runs before any static member is first read, so Instance is
			/// set whenever code reaches it through the class.
			/// </summary>
			static MenuHandlerCache()
			{
				Instance = new MenuHandlerCache();
			}

			internal void OpenSystemSettings(CpfObject e, object g)
			{
				SystemSetUP systemSetUP = new SystemSetUP();
				systemSetUP.ShowDialog((Window)null);
			}

			internal void OpenAboutDialog(CpfObject e, object g)
			{
				ChangePasswordDialog changePasswordDialog = new ChangePasswordDialog();
				changePasswordDialog.ShowDialog((Window)null);
			}

			internal void OpenPreferences(CpfObject e, object g)
			{
				SystemSetUP systemSetUP = new SystemSetUP();
				systemSetUP.ShowDialog((Window)null);
			}

			internal bool MatchesDefaultId(ChatSummary e)
			{
				return e.ID == StringDecryptor.GetStringAt(198);
			}

			/// <summary>
			/// Turns OccureTime into text and parses it back into a DateTime; both steps use the
			/// current culture.
			/// </summary>
			internal DateTime ParseOccurTime(ChatMessageRecord e)
			{
				return DateTime.Parse(e.OccureTime.ToString());
			}

			/// <summary>
			/// Compares against the chat context's AccountId at call time, so the result follows
			/// the account currently signed in.
			/// </summary>
			internal bool IsCurrentUser(IUser e)
			{
				return e.ID == AppServices.GetChatContext().AccountId();
			}
		}

		/// <summary>
		/// TargetRecord must be set before either predicate runs; both match a record by GUID and
		/// return the same result.
		/// </summary>
		private sealed class ChatMessageHolder
		{
			public ChatMessageRecord TargetRecord;

			internal bool MatchesRecordGuid(ChatMessageRecord e)
			{
				return e.GUID == TargetRecord.GUID;
			}

			internal bool MatchesRecordGuidAlt(ChatMessageRecord e)
			{
				return e.GUID == TargetRecord.GUID;
			}
		}

		private sealed class UnitContext
		{
			public IUnit TargetUnit;

			public MainWindow Owner;
		}

		/// <summary>
		/// DispatchRemoveUnit hands RemoveUnitFromGroup to DelegateRunner.RunAction, which then
		/// calls MessageHistory.UpdateRecentItem on the owner with the stored unit, the name and
		/// true.
		/// </summary>
		private sealed class UnitNameContext
		{
			public string UnitName;

			public UnitContext Context;

			internal void DispatchRemoveUnit()
			{
				DelegateRunner.RunAction(RemoveUnitFromGroup);
			}

			internal void RemoveUnitFromGroup()
			{
				Context.Owner.MessageHistory.UpdateRecentItem(Context.TargetUnit, UnitName, true);
			}
		}

		private sealed class UnitRemovalContext
		{
			public IUnit Member;

			public MainWindow Owner;
		}

		/// <summary>
		/// Works like UnitNameContext, taking the member and owner from a UnitRemovalContext that
		/// must be set before dispatch.
		/// </summary>
		private sealed class MemberRemovalContext
		{
			public string MemberName;

			public UnitRemovalContext Context;

			internal void DispatchRemoveMember()
			{
				DelegateRunner.RunAction(RemoveMemberFromGroup);
			}

			internal void RemoveMemberFromGroup()
			{
				Context.Owner.MessageHistory.UpdateRecentItem(Context.Member, MemberName, true);
			}
		}

		/// <summary>
		/// Despite its method name, ShowStringMessage passes Message to Owner.RemoveFriend.
		/// </summary>
		private sealed class FriendClosure
		{
			public MainWindow Owner;

			public string Message;

			internal void ShowStringMessage()
			{
				Owner.RemoveFriend(Message);
			}
		}

		/// <summary>
		/// Captures the group, the change type, the name and the description so that
		/// HandleGroupChanged can later be called with exactly these values.
		/// </summary>
		private sealed class GroupChangeClosure
		{
			public MainWindow Owner;

			public CydebexGroup Group;

			public GroupChangedType ChangeType;

			public string GroupName;

			public string Description;

			internal void ApplyGroupChange()
			{
				Owner.HandleGroupChanged(Group, ChangeType, GroupName, Description);
			}
		}

		private sealed class GroupMatchFilter
		{
			public CydebexGroup Group;

			/// <summary>
			/// Reads Group.ID each time it is called, so Group must be set first; a change to Group
			/// changes which summary matches.
			/// </summary>
			internal bool MatchesGroupId(ChatSummary e)
			{
				return e.ID == Group.ID;
			}
		}

		private sealed class IdMatchFilter
		{
			public string TargetId;

			/// <summary>
			/// Compares strings with ==, so the match is exact and case-sensitive.
			/// </summary>
			internal bool MatchesStoredId(ChatSummary e)
			{
				return e.ID == TargetId;
			}
		}

		private sealed class FocusContext
		{
			public ChatPanel Content;

			/// <summary>
			/// The panel is focused first and then its input box, so the input box ends up holding
			/// the focus.
			/// </summary>
			internal void FocusContent()
			{
				Content.Focus();
				Content.GetInputBox().Focus();
			}
		}
	}
}
