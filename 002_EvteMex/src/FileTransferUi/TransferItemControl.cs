/*
 * A fixed 220-by-70 list item shows one file or folder transfer. BindProject fills it from a
 * TransferingProject. ReportProgress and RefreshIfDue feed byte counts into the progress bar and
 * speed text, and the three buttons raise the stored callbacks. The constructor builds the child
 * controls once and fetches them by name into fields, so BindProject has to run before progress or
 * clicks arrive. The cancel button's label also acts as state: BindProject and ApplyChosenPath set
 * it, and OnCancelClick compares it to choose between cancelRequested and actionRequested.
 * Handlers live in delegate fields that change only through compare-and-swap add and remove
 * methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace FileTransferUi
{
	internal class TransferItemControl : CPF.Controls.Control
	{
		/// <summary>
		/// Returns the recorded flag, not the accept button's real visibility, which BindProject
		/// and UpdateProgress also set directly.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool IsAcceptVisible()
		{
			return this.acceptVisible;
		}

		/// <summary>
		/// True records the flag and shows the button; false only records the flag and leaves the
		/// button as it is.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetAcceptVisible(bool e)
		{
			this.acceptVisible = e;
			if (this.acceptVisible)
			{
				this.acceptButton.Visibility = CPF.Visibility.Visible;
			}
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public TransferItemControl()
		{
			// Both timestamps start at construction, so ReportProgress calls in the first 0.2 s
			// are dropped and no speed window closes before one second has passed.
			this.lastSpeedTime = DateTime.Now;
			this.lastTransferred = 0UL;
			this.acceptVisible = false;
			this.initialized = false;
			this.lastProgressTime = DateTime.Now;
			this.lastSpeed = 0UL;
			this.firstSample = true;
			this.totalSize = 1UL;
			this.transferred = 0UL;
			// The fields are set first; the control tree is built last.
			this.InitializeComponent();
		}

		/// <summary>
		/// The initialized guard makes a second call return without adding a second grid. Children
		/// get absolute sizes and margins, and the accept button starts Hidden. After building,
		/// each named child is looked up by the same name it was given and stored in a field. The
		/// accept, cancel and receive Click events are wired to the handlers below.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void InitializeComponent()
		{
			if (this.initialized)
			{
				return;
			}
			this.initialized = true;
			base.Children.Add(new CPF.Controls.Grid
			{
				Width = 220f,
				Height = 70f,
				Children = 
				{
					new CPF.Controls.Picture
					{
						PresenterFor = this,
						MarginLeft = 16f,
						Name = global::Resources.StringDecryptor.GetStringAt(35368),
						Width = 29f,
						Height = 29f,
						MarginTop = 3f,
						Stretch = CPF.Controls.Stretch.UniformToFill,
						Source = global::Resources.StringDecryptor.GetStringAt(35404)
					},
					new CPF.Controls.Picture
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(35508),
						Width = 14f,
						Height = 14f,
						MarginLeft = 50f,
						MarginTop = 3f,
						Stretch = CPF.Controls.Stretch.UniformToFill,
						Source = global::Resources.StringDecryptor.GetStringAt(35532)
					},
					new CPF.Controls.Picture
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(35636),
						Width = 14f,
						Height = 14f,
						MarginLeft = 50f,
						MarginTop = 3f,
						Stretch = CPF.Controls.Stretch.UniformToFill,
						Source = global::Resources.StringDecryptor.GetStringAt(35666)
					},
					new CPF.Controls.TextBlock
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(35768),
						Text = global::Resources.StringDecryptor.GetStringAt(35808),
						TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis,
						Width = 140f,
						Height = 25f,
						MarginLeft = 70f,
						MarginTop = 3f
					},
					new CPF.Controls.ProgressBar
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(35840),
						Width = 140f,
						Height = 10f,
						MarginLeft = 50f,
						MarginTop = 21f
					},
					new CPF.Controls.TextBlock
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(35876),
						Text = global::Resources.StringDecryptor.GetStringAt(35920),
						MarginLeft = 16f,
						MarginTop = 35f
					},
					new CPF.Controls.TextBlock
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(35932),
						Text = global::Resources.StringDecryptor.GetStringAt(35966),
						MarginLeft = 56f,
						MarginTop = 35f
					},
					new CPF.Controls.TextBlock
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(35982),
						Text = global::Resources.StringDecryptor.GetStringAt(36022),
						MarginLeft = 150f,
						MarginTop = 35f
					},
					new CPF.Controls.Button
					{
						PresenterFor = this,
						Visibility = CPF.Visibility.Hidden,
						Name = global::Resources.StringDecryptor.GetStringAt(36038),
						BorderThickness = new CPF.Thickness(0f, 0f, 0f, 0f),
						BorderType = CPF.Controls.BorderType.BorderThickness,
						Width = 68f,
						Height = 21f,
						Cursor = CPF.Cursors.Hand,
						Content = global::Resources.StringDecryptor.GetStringAt(31194),
						MarginLeft = 90f,
						MarginTop = 50f,
						Background = CPF.Drawing.Color.Transparent,
						Foreground = global::Resources.StringDecryptor.GetStringAt(36078)
					},
					new CPF.Controls.Button
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(36096),
						BorderThickness = new CPF.Thickness(0f, 0f, 0f, 0f),
						BorderType = CPF.Controls.BorderType.BorderThickness,
						Width = 31f,
						Height = 21f,
						Cursor = CPF.Cursors.Hand,
						Content = global::Resources.StringDecryptor.GetStringAt(8060),
						MarginLeft = 130f,
						MarginTop = 50f,
						Background = CPF.Drawing.Color.Transparent,
						Foreground = global::Resources.StringDecryptor.GetStringAt(36078)
					},
					new CPF.Controls.Button
					{
						PresenterFor = this,
						Name = global::Resources.StringDecryptor.GetStringAt(36128),
						BorderThickness = new CPF.Thickness(0f, 0f, 0f, 0f),
						BorderType = CPF.Controls.BorderType.BorderThickness,
						Width = 31f,
						Height = 21f,
						Cursor = CPF.Cursors.Hand,
						Content = global::Resources.StringDecryptor.GetStringAt(1718),
						MarginLeft = 170f,
						MarginTop = 50f,
						Background = CPF.Drawing.Color.Transparent,
						Foreground = global::Resources.StringDecryptor.GetStringAt(36078)
					}
				}
			});
			this.acceptButton = base.FindPresenterByName<CPF.Controls.Button>(global::Resources.StringDecryptor.GetStringAt(36038));
			this.acceptButton.Click += new EventHandler<CPF.RoutedEventArgs>(this.OnAcceptClick);
			this.cancelButton = base.FindPresenterByName<CPF.Controls.Button>(global::Resources.StringDecryptor.GetStringAt(36128));
			this.cancelButton.Click += new EventHandler<CPF.RoutedEventArgs>(this.OnCancelClick);
			this.receiveButton = base.FindPresenterByName<CPF.Controls.Button>(global::Resources.StringDecryptor.GetStringAt(36096));
			this.receiveButton.Click += new EventHandler<CPF.RoutedEventArgs>(this.OnReceiveClick);
			this.speedText = base.FindPresenterByName<CPF.Controls.TextBlock>(global::Resources.StringDecryptor.GetStringAt(35932));
			this.remainingText = base.FindPresenterByName<CPF.Controls.TextBlock>(global::Resources.StringDecryptor.GetStringAt(35876));
			this.sizeText = base.FindPresenterByName<CPF.Controls.TextBlock>(global::Resources.StringDecryptor.GetStringAt(35982));
			this.nameText = base.FindPresenterByName<CPF.Controls.TextBlock>(global::Resources.StringDecryptor.GetStringAt(35768));
			this.receiveIcon = base.FindPresenterByName<CPF.Controls.Picture>(global::Resources.StringDecryptor.GetStringAt(35636));
			this.sendIcon = base.FindPresenterByName<CPF.Controls.Picture>(global::Resources.StringDecryptor.GetStringAt(35508));
			this.receiveIcon = base.FindPresenterByName<CPF.Controls.Picture>(global::Resources.StringDecryptor.GetStringAt(35636));
			this.progressBar = base.FindPresenterByName<CPF.Controls.ProgressBar>(global::Resources.StringDecryptor.GetStringAt(35840));
			this.fileIcon = base.FindPresenterByName<CPF.Controls.Picture>(global::Resources.StringDecryptor.GetStringAt(35368));
		}

		/// <summary>
		/// Lock-free add: reads the delegate and builds a combined one. CompareExchange stores it
		/// only if the field still holds what was read; otherwise the returned value differs and
		/// the loop retries from it. The other five add and remove methods repeat this loop.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void AddActionRequested(global::ProjectItemActions.ProjectItemAction e)
		{
			global::ProjectItemActions.ProjectItemAction current = this.actionRequested;
			global::ProjectItemActions.ProjectItemAction previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<global::ProjectItemActions.ProjectItemAction>(ref this.actionRequested, (global::ProjectItemActions.ProjectItemAction)global::System.Delegate.Combine(previous, e), previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Delegate.Remove takes out the last occurrence of e. A handler that was never added
		/// leaves the field unchanged, and removing the only handler leaves null, which the click
		/// paths test for.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void RemoveActionRequested(global::ProjectItemActions.ProjectItemAction e)
		{
			global::ProjectItemActions.ProjectItemAction current = this.actionRequested;
			global::ProjectItemActions.ProjectItemAction previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<global::ProjectItemActions.ProjectItemAction>(ref this.actionRequested, (global::ProjectItemActions.ProjectItemAction)global::System.Delegate.Remove(previous, e), previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// ApplyChosenPath invokes this handler with the control, project ID, sender flag and
		/// chosen path. If none is registered, a chosen path is dropped and the receive button
		/// stays.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void AddPathChosen(global::FileTransferCallbacks.PathChosenHandler e)
		{
			global::FileTransferCallbacks.PathChosenHandler current = this.pathChosen;
			global::FileTransferCallbacks.PathChosenHandler previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<global::FileTransferCallbacks.PathChosenHandler>(ref this.pathChosen, (global::FileTransferCallbacks.PathChosenHandler)global::System.Delegate.Combine(previous, e), previous);
			}
			while (current != previous);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void RemovePathChosen(global::FileTransferCallbacks.PathChosenHandler e)
		{
			global::FileTransferCallbacks.PathChosenHandler current = this.pathChosen;
			global::FileTransferCallbacks.PathChosenHandler previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<global::FileTransferCallbacks.PathChosenHandler>(ref this.pathChosen, (global::FileTransferCallbacks.PathChosenHandler)global::System.Delegate.Remove(previous, e), previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// This handler receives only the project ID. OnCancelClick raises it only while the cancel
		/// button carries the receiving-side label from BindProject.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void AddCancelRequested(global::ProjectActions.ProjectIdAction e)
		{
			global::ProjectActions.ProjectIdAction current = this.cancelRequested;
			global::ProjectActions.ProjectIdAction previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<global::ProjectActions.ProjectIdAction>(ref this.cancelRequested, (global::ProjectActions.ProjectIdAction)global::System.Delegate.Combine(previous, e), previous);
			}
			while (current != previous);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void RemoveCancelRequested(global::ProjectActions.ProjectIdAction e)
		{
			global::ProjectActions.ProjectIdAction current = this.cancelRequested;
			global::ProjectActions.ProjectIdAction previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<global::ProjectActions.ProjectIdAction>(ref this.cancelRequested, (global::ProjectActions.ProjectIdAction)global::System.Delegate.Remove(previous, e), previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// The handler gets the bound project and this control; before BindProject the project
		/// argument is null.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void AddAcceptRequested(ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl> e)
		{
			ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl> current = this.acceptRequested;
			ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl> previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl>>(ref this.acceptRequested, (ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl>)global::System.Delegate.Combine(previous, e), previous);
			}
			while (current != previous);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void RemoveAcceptRequested(ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl> e)
		{
			ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl> current = this.acceptRequested;
			ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl> previous;
			do
			{
				previous = current;
				current = global::System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl>>(ref this.acceptRequested, (ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl>)global::System.Delegate.Remove(previous, e), previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Reads the cancel button's visibility, the same button SetPauseVisible toggles.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool IsPauseVisible()
		{
			return this.cancelButton.Visibility == CPF.Visibility.Visible;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetPauseVisible(bool e)
		{
			if (e)
			{
				this.cancelButton.Visibility = CPF.Visibility.Visible;
				return;
			}
			this.cancelButton.Visibility = CPF.Visibility.Hidden;
		}

		/// <summary>
		/// Stores the project, and the window later used as owner of the save dialogs, then sets
		/// icons, buttons and labels for the sending or receiving side.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void BindProject(global::ESPlus.FileTransceiver.TransferingProject e, bool g, bool s, CPF.Controls.Window t)
		{
			this.project = e;
			this.ownerWindow = t;
			this.nameText.Text = this.project.ProjectName;
			this.nameText.ToolTip = this.project.ProjectName;
			if (e.IsSender)
			{
				this.sendIcon.Visibility = CPF.Visibility.Visible;
				this.receiveIcon.Visibility = CPF.Visibility.Hidden;
				this.receiveButton.Visibility = CPF.Visibility.Hidden;
				this.receiveButton.IsEnabled = false;
				this.cancelButton.Visibility = CPF.Visibility.Visible;
				this.cancelButton.IsEnabled = true;
				// On the sending side, accept is shown only when g is false, the destination user
				// is not a server user, and the project has no OriginStream.
				this.acceptButton.Visibility = global::Utilities.UiResources.ToVisibility(!g && !ESFramework.NetServer.IsServerUser(this.project.DestUserID) && e.OriginStream == null);
			}
			else
			{
				this.sendIcon.Visibility = CPF.Visibility.Hidden;
				this.receiveIcon.Visibility = CPF.Visibility.Visible;
				this.receiveButton.Visibility = CPF.Visibility.Visible;
				this.receiveButton.IsEnabled = true;
				this.cancelButton.Visibility = CPF.Visibility.Visible;
				this.cancelButton.IsEnabled = true;
				this.acceptButton.Visibility = CPF.Visibility.Hidden;
				// This label makes OnCancelClick raise cancelRequested.
				this.cancelButton.Content = global::Resources.StringDecryptor.GetStringAt(11940);
				// When s is true, the receive button is hidden and cancel takes the label
				// ApplyChosenPath uses. Later cancel clicks then go to actionRequested, as if a
				// path had already been chosen.
				if (s)
				{
					this.receiveButton.IsEnabled = false;
					this.receiveButton.Visibility = CPF.Visibility.Hidden;
					this.acceptButton.Visibility = CPF.Visibility.Hidden;
					this.receiveButton.IsEnabled = false;
					this.cancelButton.Content = global::Resources.StringDecryptor.GetStringAt(1718);
				}
			}
			// Speed and remaining text stay hidden until the first UpdateProgress runs.
			this.speedText.Visibility = CPF.Visibility.Hidden;
			this.remainingText.Visibility = CPF.Visibility.Hidden;
			// A folder gets a fixed bitmap; a file's icon is chosen from its project name.
			this.fileIcon.Source = (e.IsFolder ? global::AppResources.ResourceDialogs.LoadResourceBitmap(global::Resources.StringDecryptor.GetStringAt(36158)) : global::AppResources.ResourceDialogs.LoadKindIcon(e.ProjectName));
			// The size label comes from project.TotalSize, not from the totalSize field, which
			// stays 1 until the first report.
			string text = ESBasic.Helpers.PublicHelper.GetSizeString(this.project.TotalSize);
			this.sizeText.Text = text;
		}

		/// <summary>
		/// Once a second has passed since lastSpeedTime, resends the last stored counts so the
		/// speed can refresh without new progress. The resend still passes through the 0.2 s
		/// throttle; before any report it sends 1 and 0.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void RefreshIfDue()
		{
			if ((DateTime.Now - this.lastSpeedTime).TotalSeconds >= 1.0)
			{
				this.ReportProgress(this.totalSize, this.transferred);
			}
		}

		/// <summary>
		/// e is the total and g the transferred count. At most one call per 0.2 s gets through, and
		/// dropped calls do not update totalSize or transferred.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void ReportProgress(ulong e, ulong g)
		{
			if ((DateTime.Now - this.lastProgressTime).TotalSeconds < 0.2)
			{
				return;
			}
			this.lastProgressTime = DateTime.Now;
			this.UpdateProgress(e, g);
		}

		/// <summary>
		/// The counts are stored before the UI work is handed to DelegateRunner.RunAction. Inside,
		/// the method shows the speed and remaining text, hides accept, and scales the bar to 1000
		/// steps.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void UpdateProgress(ulong e, ulong g)
		{
			this.totalSize = e;
			this.transferred = g;
			global::Invocation.DelegateRunner.RunAction(delegate()
			{
				this.speedText.Visibility = CPF.Visibility.Visible;
				this.remainingText.Visibility = CPF.Visibility.Visible;
				this.acceptButton.Visibility = CPF.Visibility.Hidden;
				this.progressBar.Maximum = 1000.0;
				// transferred * 1000 over totalSize gives tenths of a percent: 512 KB of 2048 KB
				// is 524288 * 1000 / 2097152 = 250. A totalSize of zero shows 0 rather than
				// dividing; the constructor starts it at 1. The product can overflow ulong only
				// for totals above about 18 PB.
				ulong total = this.totalSize;
				this.progressBar.Value = (total == 0UL) ? 0 : (int)(this.transferred * 1000UL / total);
				DateTime dateTime = DateTime.Now;
				TimeSpan timeSpan = dateTime - this.lastSpeedTime;
				// Speed is computed only once at least one second has passed since lastSpeedTime.
				if (timeSpan.TotalSeconds >= 1.0)
				{
					// The first qualifying call computes no speed and only takes lastTransferred
					// as a baseline. lastSpeedTime is not reset then, so the next qualifying call
					// still measures time from the older stamp.
					if (!this.firstSample)
					{
						// Example: transferred 3,097,152, lastTransferred 1,000,000 and 2.0 s
						// elapsed give 1,048,576 B/s. That is not above 1048576, so the flag
						// passed to GetSizeString stays 0. The cast drops any fraction.
						ulong num = (ulong)((this.transferred - this.lastTransferred) / timeSpan.TotalSeconds);
						this.lastSpeed = num;
						byte b = 0;
						if (num > 1048576UL)
						{
							b = 1;
						}
						// Only this branch advances lastSpeedTime, so the window restarts only
						// after a speed is shown.
						this.speedText.Text = ESBasic.Helpers.PublicHelper.GetSizeString(num, b) + global::Resources.StringDecryptor.GetStringAt(30970);
						this.lastSpeedTime = dateTime;
					}
					// This is refreshed on every qualifying call, so the next byte delta is taken
					// from this sample.
					this.lastTransferred = this.transferred;
					if (this.firstSample)
					{
						this.firstSample = false;
					}
				}
			});
		}

		/// <summary>
		/// Null until BindProject runs.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public global::ESPlus.FileTransceiver.TransferingProject GetProject()
		{
			return this.project;
		}

		/// <summary>
		/// Opens the save dialog with the project name as the default file name.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnReceiveClick(object e, CPF.RoutedEventArgs g)
		{
			this.PickSavePathAsync(global::Resources.StringDecryptor.GetStringAt(10292), this.project.ProjectName);
		}

		/// <summary>
		/// Because this is async void, callers are not told when it finishes. A null or empty
		/// result is logged and then ignored.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public async void PickSavePathAsync(string title, string defaultName)
		{
			// Only off Windows does a folder project open a folder picker. The project name is
			// then combined with the chosen folder as a path. On Windows a
			// folder still goes through the save-file dialog.
			bool pickFolder = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && this.project.IsFolder;
			Task<string> dialog = pickFolder ? global::AppResources.ResourceDialogs.ShowFolderDialog(this.ownerWindow, title) : global::AppResources.ResourceDialogs.ShowSaveFileDialog(this.ownerWindow, title, defaultName);
			// ConfigureAwait(true) resumes on the captured context. After the await the task is
			// complete, so reading Result does not block.
			await dialog.ConfigureAwait(true);
			string path = (pickFolder && !string.IsNullOrEmpty(dialog.Result)) ? global::System.IO.Path.Combine(dialog.Result, defaultName) : dialog.Result;
			global::Assets.AvatarCache.GetLogger().LogWithTime(global::Resources.StringDecryptor.GetStringAt(51892) + path);
			if (!string.IsNullOrEmpty(path))
			{
				// ApplyChosenPath is posted through OneArgDispatcher rather than called inline.
				global::OneArgDispatch.OneArgDispatcher<string> dispatcher = new global::OneArgDispatch.OneArgDispatcher<string>(new Action<string>(this.ApplyChosenPath), path);
				dispatcher.Post();
			}
		}

		/// <summary>
		/// Does nothing unless a pathChosen handler is registered, so the receive button stays
		/// usable.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ApplyChosenPath(string e)
		{
			if (this.pathChosen != null)
			{
				this.receiveButton.IsEnabled = false;
				this.receiveButton.Visibility = CPF.Visibility.Hidden;
				// After this label switch, cancel clicks raise actionRequested instead of
				// cancelRequested.
				this.cancelButton.Content = global::Resources.StringDecryptor.GetStringAt(1718);
				this.pathChosen(this, this.project.ProjectID, this.project.IsSender, e);
			}
		}

		/// <summary>
		/// Any exception from the label comparison or from a handler is caught and discarded inside
		/// the click.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnCancelClick(object e, CPF.RoutedEventArgs g)
		{
			try
			{
				// Content is compared as text against the receiving-side label that BindProject
				// sets.
				if (this.cancelButton.Content.ToString() == global::Resources.StringDecryptor.GetStringAt(11940))
				{
					if (this.cancelRequested != null)
					{
						this.cancelRequested(this.project.ProjectID);
					}
				}
				else if (this.actionRequested != null)
				{
					this.actionRequested(this, this.project.ProjectID, this.project.IsSender);
				}
			}
			catch (global::System.Exception)
			{
			}
		}

		/// <summary>
		/// Passes the bound project and this control to every registered accept handler.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnAcceptClick(object e, CPF.RoutedEventArgs g)
		{
			if (this.acceptRequested != null)
			{
				this.acceptRequested(this.project, this);
			}
		}

		private CPF.Controls.Button acceptButton;

		private CPF.Controls.Button cancelButton;

		private CPF.Controls.Button receiveButton;

		private CPF.Controls.TextBlock nameText;

		private CPF.Controls.TextBlock speedText;

		private CPF.Controls.TextBlock remainingText;

		private CPF.Controls.TextBlock sizeText;

		private CPF.Controls.Picture sendIcon;

		private CPF.Controls.Picture receiveIcon;

		private CPF.Controls.Picture fileIcon;

		private CPF.Controls.ProgressBar progressBar;

		/// <summary>
		/// Set only by BindProject.
		/// </summary>
		private global::ESPlus.FileTransceiver.TransferingProject project;

		/// <summary>
		/// Start of the current speed window.
		/// </summary>
		private DateTime lastSpeedTime;

		/// <summary>
		/// Byte count at the start of the current speed window.
		/// </summary>
		private ulong lastTransferred;

		/// <summary>
		/// Written only by SetAcceptVisible and the constructor.
		/// </summary>
		private bool acceptVisible;

		private CPF.Controls.Window ownerWindow;

		private bool initialized;

		private global::ProjectItemActions.ProjectItemAction actionRequested;

		private global::FileTransferCallbacks.PathChosenHandler pathChosen;

		private global::ProjectActions.ProjectIdAction cancelRequested;

		private ESBasic.CbGeneric<global::ESPlus.FileTransceiver.ITransferingProject, TransferItemControl> acceptRequested;

		/// <summary>
		/// Time of the last ReportProgress that passed the 0.2 s throttle.
		/// </summary>
		private DateTime lastProgressTime;

		/// <summary>
		/// Last computed speed in bytes per second.
		/// </summary>
		private ulong lastSpeed;

		/// <summary>
		/// True until the first one-second window has supplied a baseline.
		/// </summary>
		private bool firstSample;

		/// <summary>
		/// Starts at 1 and is replaced by each report that gets through.
		/// </summary>
		private ulong totalSize;

		private ulong transferred;
	}
}
