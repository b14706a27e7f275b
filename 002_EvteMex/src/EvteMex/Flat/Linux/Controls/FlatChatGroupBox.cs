/*
 * A chat control for one group. The constructor loads the group and checks whether the current
 * account created it. InitializeComponent builds the layout and then, outside design mode,
 * connects the chat panel's file transfer renderer to the shared file sender, with
 * IsProjectForThisGroup as its filter. Outgoing files go either to the chat panel or to an
 * offline-file send whose comment carries the group ID, account ID and a fresh GUID;
 * OnTransferCompleted parses that comment back to store and show the finished transfer.
 * OnGroupChanged turns group events into system tips or main-window updates.
 */
using CPF;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using TalkBase;
using EvteMex.Flat.Linux.Views;
using System;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESPlus.Application.FileTransfering;
using ESPlus.FileTransceiver;
using ESFramework.Boost.NetworkDisk;
using System.Collections.Generic;
using System.IO;
using Login;
using Client2;
using UserListModels;
using Contacts;
using Assets;
using Resources;
using TextUtilities;
using ChatPanels;
using RecentChats;
using FileTransferChat;
using Utilities;
using Dialogs3;
using AppResources;
using Invocation;
using ChatHistoryWindows;
using Imaging;

namespace EvteMex.Flat.Linux.Controls
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Main.css")]
    public class FlatChatGroupBox : CPF.Controls.Control
    {
		/// <summary>
		/// The ChatPanel found by name at the end of InitializeComponent. It stays null in design
		/// mode or before layout is built, which is why AddChatRecord and the tip helpers check it.
		/// </summary>
		internal ChatPanel filePanel;

		internal TextBlock nameBlock;

		internal string groupId;

		/// <summary>
		/// Loaded in the constructor and reloaded on a ChangeName event. It stays null if the
		/// lookup throws, yet most members read its ID, so they rely on that lookup having
		/// succeeded.
		/// </summary>
		internal CydebexGroup group;

		private RecentChatPanel recentChatPanel;

		/// <summary>
		/// Set only in the constructor, from comparing the current account ID with the group's
		/// CreatorID.
		/// </summary>
		private bool isCreator;

		private ChatFileTransferViewer fileTransferViewer;

		/// <summary>
		/// Created with an empty member collection in the constructor.
		/// </summary>
		internal UserListModel viewModel;

		/// <summary>
		/// Reads the static LoginWindow.mainWin on every call, so it returns whatever that field
		/// holds at that moment.
		/// </summary>
		private MainWindow GetMainWindow()
		{
			return LoginWindow.mainWin;
		}

		internal string GetGroupId()
		{
			return group.ID;
		}

		public event Action<IGroup> DeleteGroupClicked;

		public event Action<string> ExitGroupClicked;

		public event Action<string> GroupMemberClicked;

		/// <summary>
		/// isCreator stays false unless the group loads. A failed lookup is logged, and the creator
		/// check is then skipped because group is still null.
		/// </summary>
		internal FlatChatGroupBox(string groupID)
		{
			isCreator = false;
			viewModel = new UserListModel();
			try
			{
				viewModel.UserList = new Collection<MemberItem>();
				group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(groupID, false);
			}
			catch (Exception ex)
			{
				AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(36552), ErrorLevel.Standard);
			}
			if (group != null)
			{
				isCreator = AppServices.GetChatContext().AccountId() == group.CreatorID;
			}
		}

		/// <summary>
		/// Called again after a ChangeName reload so that bindings see the new group object rather
		/// than the old one.
		/// </summary>
		private void BindDataContext()
		{
			base.DataContext = group;
		}

		/// <summary>
		/// Builds a two-row grid. The first row has height 0 and holds the clickable name block,
		/// which is as wide as the measured 18pt display name, capped at 280 with ellipsis
		/// trimming; the second row holds the ChatPanel, bordered only on its right. Outside design
		/// mode, both presenters are then found by the names given here, the panel and the file
		/// renderer are wired to this group, and DataContext is bound last.
		/// </summary>
		protected override void InitializeComponent()
		{
			CommandContext = new Window();
			base.BorderThickness = StringDecryptor.GetStringAt(34936);
			base.BorderFill = Color.FromRgb((byte)234, (byte)231, (byte)230);
			base.BorderType = BorderType.BorderThickness;
			base.Background = StringDecryptor.GetStringAt(16154);
			Size = SizeField.Fill;
			UIElementCollection children = Children;
			Grid grid = new Grid
			{
				RowDefinitions = 
				{
					new RowDefinition
					{
						Height = 0
					},
					new RowDefinition()
				},
				Size = SizeField.Fill
			};
			UIElementCollection children2 = ((Panel)grid).Children;
			Grid grid2 = new Grid
			{
				Background = StringDecryptor.GetStringAt(16154),
				Size = SizeField.Fill
			};
			((CpfObject)grid2).Attacheds.Add<int>(Grid.RowIndex, 0);
			((Panel)grid2).Children.Add<TextBlock>(new TextBlock
			{
				Name = StringDecryptor.GetStringAt(19332),
				Classes = StringDecryptor.GetStringAt(36388),
				PresenterFor = this,
				Width = TextMeasurer.MeasureText(((GroupBase)group).DisplayName, new Font(StringDecryptor.GetStringAt(1692), 18f, FontStyles.Regular), 0).Width,
				Height = 18,
				Cursor = Cursors.Hand,
				FontSize = 18f,
				MaxWidth = 280,
				TextTrimming = TextTrimming.CharacterEllipsis,
				Text = group.DisplayName,
				Tag = group.ID,
				Margin = StringDecryptor.GetStringAt(36598)
			});
			children2.Add(grid2);
			UIElementCollection children3 = ((Panel)grid).Children;
			Grid grid3 = new Grid
			{
				Size = SizeField.Fill
			};
			((CpfObject)grid3).Attacheds.Add<int>(Grid.RowIndex, 1);
			UIElementCollection children4 = ((Panel)grid3).Children;
			ChatPanel chatPanel = new ChatPanel
			{
				Name = StringDecryptor.GetStringAt(7886),
				PresenterFor = this,
				Size = SizeField.Fill,
				groupBox = this,
				useVoiceInput = false
			};
			float num = 0f;
			ChatPanel chatPanel2 = chatPanel;
			float value = 0f;
			float value2 = 1f;
			float value3 = 0f;
			chatPanel2.BorderThickness = new Thickness(num, value, value2, value3);
			chatPanel.BorderType = BorderType.BorderThickness;
			chatPanel.BorderFill = StringDecryptor.GetStringAt(7364);
			((CpfObject)chatPanel).Attacheds.Add<int>(Grid.RowIndex, 1);
			((CpfObject)chatPanel).Attacheds.Add<int>(Grid.ColumnIndex, 0);
			children4.Add(chatPanel);
			children3.Add(grid3);
			children.Add(grid);
			if (!base.DesignMode)
			{
				filePanel = base.FindPresenterByName<ChatPanel>(StringDecryptor.GetStringAt(7886));
				nameBlock = base.FindPresenterByName<TextBlock>(StringDecryptor.GetStringAt(19332));
				filePanel.SetUnit(group);
				recentChatPanel = GetMainWindow().GetMessageHistory();
				nameBlock.MouseDown += GetMainWindow().OnOpenDetailsClick;
				fileTransferViewer = filePanel.GetChatContent().GetRenderer();
				fileTransferViewer.InitializeFileController(AppServices.GetChatContext(), AppServices.GetChatContext().RapidEngine().FileOutter, IsProjectForThisGroup);
				fileTransferViewer.FileTransDisruptted += OnFileTransDisruptted;
				fileTransferViewer.AddTransferCompletedHandler(OnTransferCompleted);
				fileTransferViewer.FileResumedTransStarted += OnFileResumedTransStarted;
				BindDataContext();
			}
		}

		/// <summary>
		/// Does nothing while disconnected. A directory is refused with a message instead of being
		/// sent.
		/// </summary>
		public void DropSendFiles(string filePath)
		{
			if (!AppServices.GetChatContext().Connected)
			{
				return;
			}
			try
			{
				if (Directory.Exists(filePath))
				{
					UiResources.ShowMessage(StringDecryptor.GetStringAt(36430), StringDecryptor.GetStringAt(1522));
					return;
				}
				// If the separator is absent, LastIndexOf gives -1, so the Substring starts at 0
				// and the whole path is compared.
				int num = filePath.LastIndexOf(StringDecryptor.GetStringAt(30680));
				string text = filePath.Substring(num + 1, filePath.Length - num - 1);
				// A suffix equal to one of six looked-up strings goes through the chat panel. Any
				// other file becomes an offline-file send.
				if (text == StringDecryptor.GetStringAt(29690) || text == StringDecryptor.GetStringAt(34252) || text == StringDecryptor.GetStringAt(29668) || text == StringDecryptor.GetStringAt(34262) || text == StringDecryptor.GetStringAt(29678) || text == StringDecryptor.GetStringAt(34272))
				{
					filePanel.SendFilesAsync(new string[1] { filePath });
					return;
				}
				SendingFileParas sendingFileParas = new SendingFileParas(20480, 0);
				string paraString = Guid.NewGuid().ToString();
				// The built comment is what IsProjectForThisGroup and OnTransferCompleted parse
				// later to recover the group and the GUID. The ID that comes out is discarded.
				AppServices.GetChatContext().RapidEngine().FileOutter.BeginSendFile(null, filePath, Comment4OfflineFile.BuildComment(group.ID, AppServices.GetChatContext().AccountId(), paraString), sendingFileParas, out string _);
			}
			catch (Exception ex)
			{
				AvatarCache.GetLogger().Log(ex, StringDecryptor.GetStringAt(36622), ErrorLevel.Standard);
				UiResources.ShowMessage(ex.Message, StringDecryptor.GetStringAt(1522));
			}
		}

		/// <summary>
		/// Fire-and-forget, because SendFileOrFolder is async void and catches its own exceptions.
		/// </summary>
		internal void SendFile()
		{
			SendFileOrFolder(false);
		}

		/// <summary>
		/// Same routing as DropSendFiles, but the path comes from a dialog. After an offline send,
		/// it also updates the recent-chat entry.
		/// </summary>
		private async void SendFileOrFolder(bool isFolder)
		{
			if (!AppServices.GetChatContext().Connected)
			{
				return;
			}
			try
			{
				string text = null;
				string paraString;
				if (isFolder)
				{
					Task<string> selectFolderResult = ResourceDialogs.ShowFolderDialog(GetMainWindow(), StringDecryptor.GetStringAt(50904));
					// ConfigureAwait(true) resumes on the captured context, so the UI calls that
					// follow stay on it.
					await selectFolderResult.ConfigureAwait(true);
					// A cancelled dialog (null or empty result) ends the method quietly.
					if (selectFolderResult.Result == null || selectFolderResult.Result.Length == 0)
					{
						return;
					}
					text = selectFolderResult.Result;
				}
				else
				{
					Task<string[]> selectFiles = ResourceDialogs.ShowOpenDialog(GetMainWindow(), StringDecryptor.GetStringAt(50928), false);
					await selectFiles.ConfigureAwait(true);
					if (selectFiles.Result == null || selectFiles.Result.Length == 0)
					{
						return;
					}
					// Only the first selected path is sent.
					text = selectFiles.Result[0];
				}
				if (text == null)
				{
					return;
				}
				int num = text.LastIndexOf(StringDecryptor.GetStringAt(30680));
				paraString = text.Substring(num + 1, text.Length - num - 1);
				if (paraString == StringDecryptor.GetStringAt(29690) || paraString == StringDecryptor.GetStringAt(34252) || paraString == StringDecryptor.GetStringAt(29668) || paraString == StringDecryptor.GetStringAt(34262) || paraString == StringDecryptor.GetStringAt(29678) || paraString == StringDecryptor.GetStringAt(34272))
				{
					filePanel.SendFilesAsync(new string[1] { text });
				}
				else
				{
					SendingFileParas sendingFileParas = new SendingFileParas(20480, 0);
					// paraString is reused here: the suffix it held is replaced by a fresh GUID
					// for the comment.
					paraString = Guid.NewGuid().ToString();
					AppServices.GetChatContext().RapidEngine().FileOutter.BeginSendFile(null, text, Comment4OfflineFile.BuildComment(group.ID, AppServices.GetChatContext().AccountId(), paraString), sendingFileParas, out string _);
					// Builds a last-words record for the user looked up by the group ID. The
					// recent chat is refreshed only when that lookup finds a user.
					LastWordsRecord lastWordsRecord = new LastWordsRecord(AppServices.GetRapidPassiveEngine().CurrentUserID, ((GroupBase)group).ID, false, StringDecryptor.GetStringAt(52));
					CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(group.ID);
					if (cydebexUser != null)
					{
						cydebexUser.LastWordsRecord = lastWordsRecord;
						DelegateRunner.RunAction1<IUnit>(UpdateRecentChat, cydebexUser);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors appear as a tip rather than being logged.
				Notifier.ShowTip(AvatarCache.SoftwareName, ex.Message);
			}
		}

		private void OnSendFolderClick(object sender, EventArgs e)
		{
			SendFileOrFolder(true);
		}

		/// <summary>
		/// Subscribed in InitializeComponent; takes no action.
		/// </summary>
		private void OnFileResumedTransStarted(string fileID, bool isSender)
		{
		}

		/// <summary>
		/// Formats a tip from the name and a direction string chosen by isSend, then adds it to the
		/// panel.
		/// </summary>
		private void ShowFileTransferTip(string name, bool isSend, string para, bool isFolder)
		{
			string text = ((Comment4OfflineFile.ParseUserID(para) == null) ? string.Empty : StringDecryptor.GetStringAt(8014));
			if (isFolder && !string.IsNullOrEmpty(text))
			{
				text += StringDecryptor.GetStringAt(8026);
			}
			string @string = string.Format(StringDecryptor.GetStringAt(8032), name, isSend ? StringDecryptor.GetStringAt(8068) : StringDecryptor.GetStringAt(8060));
			filePanel.AddSystemTip(@string);
		}

		/// <summary>
		/// Registered through AddTransferCompletedHandler. It assumes the project is a
		/// TransferingProject, since the cast throws otherwise.
		/// </summary>
		private void OnTransferCompleted(ITransferingProject project)
		{
			TransferingProject transferingProject = (TransferingProject)project;
			string text = ((Comment4OfflineFile.ParseUserID(transferingProject.Comment) == null) ? string.Empty : StringDecryptor.GetStringAt(8014));
			if (transferingProject.IsFolder && !string.IsNullOrEmpty(text))
			{
				text += StringDecryptor.GetStringAt(8026);
			}
			string text2 = string.Format(StringDecryptor.GetStringAt(8076), transferingProject.ProjectName, transferingProject.IsSender ? StringDecryptor.GetStringAt(8068) : StringDecryptor.GetStringAt(8060));
			// The sender is shown the origin path; the receiver is shown the local save path.
			if (transferingProject.IsSender)
			{
				filePanel.OnEmptyStatus(text2, transferingProject.OriginPath);
			}
			else
			{
				filePanel.OnEmptyStatus(text2, transferingProject.LocalSavePath);
			}
			// The session comes from the comment and the user from GetSegmentAfterHash on
			// SenderID.
			string sessionID = Comment4OfflineFile.ParseUserID(transferingProject.Comment);
			string userID = UiResources.GetSegmentAfterHash(transferingProject.SenderID);
			IUnit obj = AppServices.GetChatContext().GetTalkDirectory().FindUnit(sessionID);
			// isGroup is true only when the unit is found and is a group.
			bool isGroup = obj != null && obj.UnitType == UnitType.Group;
			ChatMessageRecord chatMessageRecord = new ChatMessageRecord(userID, sessionID, isGroup, 2, transferingProject.OriginPath, transferingProject.OriginPath);
			// The GUID written into the comment at send time ties this record to that send.
			string iD = Comment4OfflineFile.ParseGuID(transferingProject.Comment);
			chatMessageRecord.GUID = iD;
			chatMessageRecord.SourceFileSize = (long)transferingProject.TotalSize;
			// The record is persisted first, then added to the main window under this group's ID.
			AppServices.GetChatContext().ChatRecordPersister().InsertChatMessageRecord(chatMessageRecord);
			LoginWindow.mainWin.AddChatMessage(GetGroupId(), chatMessageRecord);
		}

		private void UpdateRecentChat(IUnit unit)
		{
			recentChatPanel.UpdateRecentItem(unit, StringDecryptor.GetStringAt(52), true);
		}

		/// <summary>
		/// Subscribed in InitializeComponent; takes no action.
		/// </summary>
		private void OnFileTransDisruptted(string fileID, bool isSenter, FileTransDisrupttedType type, string desc)
		{
		}

		/// <summary>
		/// Filter for the file renderer. Network-disk transfers are rejected; for a server
		/// destination, the comment must name this group; otherwise the destination itself must
		/// equal the group ID. For example, DestUserID equal to group.ID with no disk comment gives
		/// true.
		/// </summary>
		private bool IsProjectForThisGroup(ITransferingProject project)
		{
			TransferingProject transferingProject = (TransferingProject)project;
			NDiskParameters nDiskParameters = Comment4NDisk.Parse(transferingProject.Comment);
			if (nDiskParameters != null)
			{
				return false;
			}
			if (NetServer.IsServerUser(transferingProject.DestUserID))
			{
				string text = Comment4OfflineFile.ParseUserID(transferingProject.Comment);
				if (text == group.ID)
				{
					return true;
				}
			}
			else if (transferingProject.DestUserID == group.ID)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds no tip for the current account; other users are shown by display name.
		/// </summary>
		private void ShowMemberOffline(string userID)
		{
			string format;
			if (!(userID == AppServices.GetChatContext().AccountId()))
			{
				CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
				format = string.Format(StringDecryptor.GetStringAt(12918), ((UserBase)cydebexUser).DisplayName);
				filePanel.AddSystemTip(format);
			}
		}

		/// <summary>
		/// Only rec is displayed, and only once the panel exists.
		/// </summary>
		internal void AddChatRecord(string saveFilePathName, ChatMessageRecord rec, string time)
		{
			if (filePanel != null)
			{
				filePanel.TryDisplayMessage(rec, false);
			}
		}

		/// <summary>
		/// Dispatches each change type to a tip, a reload or main-window updates. Unlisted types
		/// are ignored.
		/// </summary>
		internal void OnGroupChanged(GroupChangedType changedType, string operatorID, string param)
		{
			if (changedType == GroupChangedType.MemberAdd)
			{
				// A MemberAdd with an empty param returns at once.
				if (string.IsNullOrEmpty(param))
					return;
				CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(param);
			}
			else if (changedType == GroupChangedType.GroupMemberAddedRefused)
			{
				ShowRefusedOrKickedTip(operatorID, param, isGroupOperator: true);
			}
			else if (changedType == GroupChangedType.GroupMemberAddedReject)
			{
				ShowRejectedOrExitedTip(operatorID, param, isOperatorReject: true);
			}
			else if (changedType == GroupChangedType.ChangeName)
			{
				// Reloads the group by its current ID and rebinds so the new name shows.
				group = AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(group.ID, false);
				BindDataContext();
			}
			else if (changedType == GroupChangedType.Dissolve)
			{
				// Dissolve also removes the recent contact, which DissolveByAdministrator does
				// not, and it clears content before refreshing rather than after.
				Notifier.ShowMessage(StringDecryptor.GetStringAt(36686) + ((GroupBase)group).Name + StringDecryptor.GetStringAt(36700));
				GetMainWindow().ClearChatContent();
				GetMainWindow().RefreshUserDisplay(group.ID);
				GetMainWindow().RemoveRecentContact(group.ID);
			}
			else if (changedType == GroupChangedType.DissolveByAdministrator)
			{
				Notifier.ShowMessage(((GroupBase)group).Name + StringDecryptor.GetStringAt(36714));
				GetMainWindow().RefreshUserDisplay(group.ID);
				GetMainWindow().ClearChatContent();
			}
			else if (changedType == GroupChangedType.MemberInvite)
			{
				// An invite uses the same tip as a quit, with isOperatorReject false.
				ShowRejectedOrExitedTip(operatorID, param, isOperatorReject: false);
			}
			else if (changedType == GroupChangedType.MemberQuit)
			{
				IUnit unit2 = AppServices.GetChatContext().GetTalkDirectory().FindUnit(param);
				ShowRejectedOrExitedTip(operatorID, param, isOperatorReject: false);
			}
			else if (changedType == GroupChangedType.MemberKick)
			{
				IUnit unit3 = AppServices.GetChatContext().GetTalkDirectory().FindUnit(param);
				ShowRefusedOrKickedTip(operatorID, param, isGroupOperator: false);
			}
		}

		/// <summary>
		/// When the operator is the current account, a looked-up string replaces their name. No tip
		/// is added if the affected user is unknown. isGroupOperator chooses the two-argument
		/// format over the three-argument one that names the operator.
		/// </summary>
		private void ShowRefusedOrKickedTip(string operatorID, string userID, bool isGroupOperator)
		{
			if (filePanel == null)
			{
				return;
			}
			CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(operatorID);
			CydebexUser affectedUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
			string text = ((((UserBase)cydebexUser).ID == AppServices.GetChatContext().AccountId()) ? StringDecryptor.GetStringAt(36738) : ((UserBase)cydebexUser).DisplayName);
			if (affectedUser != null)
			{
				string text2 = (isGroupOperator ? string.Format(StringDecryptor.GetStringAt(13078), ((UserBase)affectedUser).DisplayName, ((UserBase)affectedUser).UserID) : string.Format(StringDecryptor.GetStringAt(36744), ((UserBase)affectedUser).DisplayName, ((UserBase)affectedUser).UserID, text));
				filePanel.AddSystemTip(text2);
			}
		}

		/// <summary>
		/// Same flow as ShowRefusedOrKickedTip. isOperatorReject chooses the two-argument format.
		/// </summary>
		private void ShowRejectedOrExitedTip(string operatorID, string userID, bool isOperatorReject)
		{
			if (filePanel == null)
			{
				return;
			}
			CydebexUser cydebexUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(operatorID);
			CydebexUser affectedUser = AppServices.GetChatContext().GetTalkDirectory().GetUser(userID);
			string text = ((((UserBase)cydebexUser).ID == AppServices.GetChatContext().AccountId()) ? StringDecryptor.GetStringAt(36738) : ((UserBase)cydebexUser).DisplayName);
			if (affectedUser != null)
			{
				string text2 = (isOperatorReject ? string.Format(StringDecryptor.GetStringAt(13148), ((UserBase)affectedUser).DisplayName, ((UserBase)affectedUser).UserID) : string.Format(StringDecryptor.GetStringAt(36790), ((UserBase)affectedUser).DisplayName, ((UserBase)affectedUser).UserID, text));
				filePanel.AddSystemTip(text2);
			}
		}

		/// <summary>
		/// Keeps one history window per group in the main window's SessionMap, creating the map
		/// when needed. A second call for the same group ID focuses the stored window instead of
		/// opening another.
		/// </summary>
		internal void OpenGroupWindow()
		{
			ChatHistoryWindow chatHistoryWindow2;
			if (GetMainWindow().SessionMap == null)
			{
				GetMainWindow().SessionMap = new Dictionary<string, ChatHistoryWindow>();
			}
			else if (GetMainWindow().SessionMap.ContainsKey(group.ID))
			{
				ChatHistoryWindow chatHistoryWindow = GetMainWindow().SessionMap[group.ID];
				((UIElement)chatHistoryWindow).Focus();
				return;
			}
			chatHistoryWindow2 = new ChatHistoryWindow(group.ID, isPrivate: false);
			GetMainWindow().SessionMap.Add(group.ID, chatHistoryWindow2);
			ControlExtensions.ShowTopmost(chatHistoryWindow2);
			chatHistoryWindow2.ScrollToBottom();
		}

		/// <summary>
		/// False applies last words for the session; true calls ReplaceMessage with a null first
		/// argument.
		/// </summary>
		internal void ShowNotice(string userID, string sessionID, bool queryCydebexID)
		{
			if (!queryCydebexID)
			{
				filePanel.ApplyLastWords(sessionID, isRecalled: false, byPeer: false);
			}
			else
			{
				filePanel.ReplaceMessage(null, sessionID);
			}
		}
	}
}
