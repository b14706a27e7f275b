/*
 * Builds a CPF window with a draggable title bar, a close button, four tab buttons and three
 * stacked content grids (organization tree, user list, group list), one visible at a time.
 * InitializeComponent creates the visual tree, loads a style file and, outside design mode, looks
 * named controls up into fields. OnInitialized then relies on those fields to expand the tree,
 * start group loading and pick the starting grid. Tab clicks pass through four adapters into one
 * handler that recolors the buttons and swaps grid visibility, with currentGridName as the shared
 * state.
 */
using System;
using System.Threading.Tasks;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using System.Runtime.CompilerServices;
using Assets;
using Configuration;
using GroupViews;
using Imaging;
using Login;
using EvteMex.Organization;
using Resources;
using UserManagement;

namespace AppShell
{
	internal class MainWindow2 : Window
	{
		/// <summary>
		/// Picture inside the close button; TopButtonEnter and TopButtonLeave swap its Source
		/// between two images.
		/// </summary>
		private Picture closeIcon;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsOrgEnabled() => AppConfiguration.Options.OrgEnabled;

		private string selectedItemName;

		private Button orgTabButton;

		private Button contactsTabButton;

		private Button groupsTabButton;

		private Button otherTabButton;

		internal CheckBox enableLoggingCheck;

		internal CheckBox showHintsCheck;

		internal CheckBox autoSaveCheck;

		private Grid orgGrid;

		private Grid groupsGrid;

		private Grid contactsGrid;

		/// <summary>
		/// Created once by the static constructor and shared by every instance as its DataContext.
		/// </summary>
		public static App.Organizations.OrgTreeViewModel ViewModel;

		/// <summary>
		/// Name of the grid currently shown; OnTabButtonClick looks it up by this name to collapse
		/// it, so it must always name one of the three grids.
		/// </summary>
		private string currentGridName;

		private int selectedTabIndex;


		GroupListView groupListView;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal GroupListView GetSettingsHost() => groupListView;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSettingsHost(GroupListView e) => groupListView = e;


		OrganizationView organizationView;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal OrganizationView GetNavigationPresenter() => organizationView;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetNavigationPresenter(OrganizationView e) => organizationView = e;


		UserListView userListView;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal UserListView GetGuestPresenter() => userListView;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetGuestPresenter(UserListView e) => userListView = e;


		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnInitialized()
		{
			// organizationView, like contactsTabButton below, is assigned only by the
			// non-design-mode lookups in InitializeComponent.
			organizationView.ExpandAllOrgItems();
			if (IsInitialized)
			{
				// The task is not awaited, so OnInitialized returns while groups are still
				// loading.
				Task loadTask = Task.Factory.StartNew(LoadGroupsInBackground);
			}
			// With organizations disabled, InitializeComponent already hid the org grid and showed
			// the user grid; this brings currentGridName and the highlighted tab in line with
			// that.
			if (!IsOrgEnabled())
			{
				currentGridName = StringDecryptor.GetStringAt(49162);
				contactsTabButton.Foreground = Color.FromRgb(0, 110, 177);
			}
			Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Grid visibility here must match currentGridName: the org grid shows when IsOrgEnabled is
		/// true, the user grid otherwise, and the group grid starts collapsed. The field lookups
		/// run only outside design mode, and they need the same names the controls were created
		/// with.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void InitializeComponent()
		{
			Cursor = Cursors.Wait;
			CommandContext = this;
			Title = StringDecryptor.GetStringAt(49192);
			Width = 1100;
			Height = 800;
			DataContext = ViewModel;
			Background = Color.White;
			BorderFill = Color.FromRgb(218, 218, 218);
			BorderThickness = new Thickness(1, 1, 1, 1);
			BorderType = BorderType.BorderThickness;
			var orgView = new OrganizationView
			{
				Name = StringDecryptor.GetStringAt(49340),
				PresenterFor = this
			};
			orgView.SetContext(this);
			var groupView = new GroupListView
			{
				Name = StringDecryptor.GetStringAt(49412),
				PresenterFor = this
			};
			groupView.SetHostWindow(this);
			Children.Add(new Panel
			{
				Size = SizeField.Fill,
				ClipToBounds = true,
				Background = Color.White,
				Width = StringDecryptor.GetStringAt(3154),
				Height = StringDecryptor.GetStringAt(3154),
				Children = 
				{
					new Panel
					{
						Height = 30,
						Width = StringDecryptor.GetStringAt(3154),
						Background = StringDecryptor.GetStringAt(3166),
						MarginTop = 0,
						Children = 
						{
							new TextBlock
							{
								MarginLeft = 6,
								Text = StringDecryptor.GetStringAt(49192),
								Foreground = Color.White
							},
							new Button
							{
								MarginTop = 0,
								Name = StringDecryptor.GetStringAt(3184),
								PresenterFor = this,
								MarginRight = 0,
								Classes = StringDecryptor.GetStringAt(3204),
								Width = 28,
								Height = 28,
								ToolTip = StringDecryptor.GetStringAt(3224),
								IsAntiAlias = true,
								Commands = 
								{
									{
										StringDecryptor.GetStringAt(3232),
										StringDecryptor.GetStringAt(3256),
										null,
										Array.Empty<object>()
									},
									{
										StringDecryptor.GetStringAt(3288),
										StringDecryptor.GetStringAt(3312),
										null,
										Array.Empty<object>()
									},
									{
										StringDecryptor.GetStringAt(3344),
										StringDecryptor.GetStringAt(46886),
										null,
										Array.Empty<object>()
									}
								},
								Content = new Picture
								{
									Name = StringDecryptor.GetStringAt(3400),
									PresenterFor = this,
									Width = 20,
									Height = 20,
									Source = StringDecryptor.GetStringAt(3428)
								}
							}
						},
						Commands = 
						{
							{
								StringDecryptor.GetStringAt(3344),
								new Action<CPF.CpfObject, object>(OnTitleBarMouseDown)
							}
						}
					},
					new Panel
					{
						Height = 770,
						Width = StringDecryptor.GetStringAt(3154),
						MarginBottom = 0,
						Background = Color.White,
						Children = 
						{
							new WrapPanel
							{
								Height = 40,
								Width = StringDecryptor.GetStringAt(3154),
								MarginTop = 0,
								Background = Color.FromRgb(237, 238, 238),
								Children = 
								{
									new Button
									{
										Visibility = ControlExtensions.ToVisibility(IsOrgEnabled()),
										Name = StringDecryptor.GetStringAt(49204),
										MarginTop = 6,
										PresenterFor = this,
										MarginLeft = 20,
										Classes = StringDecryptor.GetStringAt(49222),
										Width = 90,
										Height = 30,
										Content = StringDecryptor.GetStringAt(45748),
										Foreground = Color.FromRgb(0, 110, 177),
										Commands = 
										{
											{
												StringDecryptor.GetStringAt(3344),
												new Action<CPF.CpfObject, object>(OnOrgTabClick)
											}
										}
									},
									new Button
									{
										Name = StringDecryptor.GetStringAt(49242),
										PresenterFor = this,
										MarginTop = 6,
										MarginLeft = 20,
										Classes = StringDecryptor.GetStringAt(49222),
										Width = 90,
										Height = 30,
										Content = StringDecryptor.GetStringAt(49268),
										Commands = 
										{
											{
												StringDecryptor.GetStringAt(3344),
												new Action<CPF.CpfObject, object>(OnContactsTabClick)
											}
										}
									},
									new Button
									{
										Name = StringDecryptor.GetStringAt(49276),
										PresenterFor = this,
										MarginTop = 6,
										MarginLeft = 20,
										Classes = StringDecryptor.GetStringAt(49222),
										Width = 90,
										Height = 30,
										Content = StringDecryptor.GetStringAt(11020),
										Commands = 
										{
											{
												StringDecryptor.GetStringAt(3344),
												new Action<CPF.CpfObject, object>(OnGroupsTabClick)
											}
										}
									},
									new Button
									{
										Name = StringDecryptor.GetStringAt(49294),
										PresenterFor = this,
										MarginTop = 6,
										MarginLeft = 20,
										Classes = StringDecryptor.GetStringAt(49222),
										Width = 90,
										Height = 30,
										Content = StringDecryptor.GetStringAt(49310),
										Commands = 
										{
											{
												StringDecryptor.GetStringAt(3344),
												new Action<CPF.CpfObject, object>(OnOtherTabClick)
											}
										}
									}
								}
							},
							new Grid
							{
								Visibility = ControlExtensions.ToVisibility(IsOrgEnabled()),
								Name = StringDecryptor.GetStringAt(49322),
								PresenterFor = this,
								Height = 730,
								Width = StringDecryptor.GetStringAt(3154),
								MarginBottom = 0,
								Children = 
								{
									orgView
								}
							},
							new Grid
							{
								Visibility = ControlExtensions.ToVisibility(!IsOrgEnabled()),
								Name = StringDecryptor.GetStringAt(49162),
								PresenterFor = this,
								MarginBottom = 0,
								Height = 730,
								Width = StringDecryptor.GetStringAt(3154),
								Children = 
								{
									new UserListView
									{
										Name = StringDecryptor.GetStringAt(49362),
										PresenterFor = this,
										Contacts = this
									}
								}
							},
							new Grid
							{
								Visibility = Visibility.Collapsed,
								Name = StringDecryptor.GetStringAt(49390),
								PresenterFor = this,
								MarginBottom = 0,
								Height = 730,
								Width = StringDecryptor.GetStringAt(3154),
								Children = 
								{
									groupView
								}
							}
						}
					}
				}
			});
			LoadStyleFile(string.Format(StringDecryptor.GetStringAt(49438), StringDecryptor.GetStringAt(3834)), false);
			if (!DesignMode)
			{
				groupListView = FindPresenterByName<GroupListView>(StringDecryptor.GetStringAt(49412));
				userListView = FindPresenterByName<UserListView>(StringDecryptor.GetStringAt(49362));
				closeIcon = FindPresenterByName<Picture>(StringDecryptor.GetStringAt(3400));
				orgTabButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(49204));
				contactsTabButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(49242));
				groupsTabButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(49276));
				otherTabButton = FindPresenterByName<Button>(StringDecryptor.GetStringAt(49294));
				groupsGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(49390));
				orgGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(49322));
				contactsGrid = FindPresenterByName<Grid>(StringDecryptor.GetStringAt(49162));
				organizationView = FindPresenterByName<OrganizationView>(StringDecryptor.GetStringAt(49340));
				Closed += OnWindowClosed;
				Icon = AvatarCache.GetStatusIconSheet();
			}
		}

		/// <summary>
		/// Clears the current user profile held by the login window once this window closes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnWindowClosed(object e, EventArgs g) => LoginWindow.mainWin.SetCurrentUserProfile(null);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Btn_close_Click() => Close();

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TopButtonEnter() => closeIcon.Source = StringDecryptor.GetStringAt(3886);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TopButtonLeave() => closeIcon.Source = StringDecryptor.GetStringAt(3428);

		/// <summary>
		/// For example, with the org grid shown, a click on the groups button highlights it, turns
		/// the other three black, collapses the org grid, shows the groups grid and stores its
		/// name. Clicking the already active tab only repaints colors.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTabButtonClick(object e, MouseEventArgs g)
		{
			Button button = (Button)e;
			string name = button.Name;
			if (name == StringDecryptor.GetStringAt(49204))
			{
				orgTabButton.Foreground = Color.FromRgb(0, 110, 177);
				contactsTabButton.Foreground = Color.Black;
				groupsTabButton.Foreground = Color.Black;
				otherTabButton.Foreground = Color.Black;
				if (currentGridName != StringDecryptor.GetStringAt(49322))
				{
					Grid grid = FindPresenterByName<Grid>(currentGridName);
					grid.Visibility = Visibility.Collapsed;
					orgGrid.Visibility = Visibility.Visible;
					currentGridName = StringDecryptor.GetStringAt(49322);
				}
			}
			else if (name == StringDecryptor.GetStringAt(49242))
			{
				contactsTabButton.Foreground = Color.FromRgb(0, 110, 177);
				orgTabButton.Foreground = Color.Black;
				groupsTabButton.Foreground = Color.Black;
				otherTabButton.Foreground = Color.Black;
				if (currentGridName != StringDecryptor.GetStringAt(49162))
				{
					Grid grid2 = FindPresenterByName<Grid>(currentGridName);
					grid2.Visibility = Visibility.Collapsed;
					contactsGrid.Visibility = Visibility.Visible;
					currentGridName = StringDecryptor.GetStringAt(49162);
				}
			}
			else if (name == StringDecryptor.GetStringAt(49276))
			{
				groupsTabButton.Foreground = Color.FromRgb(0, 110, 177);
				orgTabButton.Foreground = Color.Black;
				contactsTabButton.Foreground = Color.Black;
				otherTabButton.Foreground = Color.Black;
				if (currentGridName != StringDecryptor.GetStringAt(49390))
				{
					Grid grid3 = FindPresenterByName<Grid>(currentGridName);
					grid3.Visibility = Visibility.Collapsed;
					groupsGrid.Visibility = Visibility.Visible;
					currentGridName = StringDecryptor.GetStringAt(49390);
				}
			}
			else if (name == StringDecryptor.GetStringAt(49294))
			{
				// This branch only recolors buttons; no grid is shown or hidden, so
				// currentGridName is unchanged.
				otherTabButton.Foreground = Color.FromRgb(0, 110, 177);
				orgTabButton.Foreground = Color.Black;
				contactsTabButton.Foreground = Color.Black;
				groupsTabButton.Foreground = Color.Black;
			}
		}

		/// <summary>
		/// Starts on the org grid; OnInitialized may switch this to the user grid.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MainWindow2()
		{
			currentGridName = StringDecryptor.GetStringAt(49322);
			selectedTabIndex = 0;
		}

		static MainWindow2()
		{
			ViewModel = new App.Organizations.OrgTreeViewModel();
		}

		/// <summary>
		/// Runs on a thread-pool thread started from OnInitialized.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadGroupsInBackground()
		{
			groupListView.LoadGroups(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTitleBarMouseDown(CPF.CpfObject e, object g) => DragMove();

		/// <summary>
		/// These four adapters match the command signature and cast the argument to MouseEventArgs
		/// before delegating.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOrgTabClick(CPF.CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnContactsTabClick(CPF.CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnGroupsTabClick(CPF.CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnOtherTabClick(CPF.CpfObject e, object g)
		{
			OnTabButtonClick(e, (MouseEventArgs)g);
		}
	}
}
