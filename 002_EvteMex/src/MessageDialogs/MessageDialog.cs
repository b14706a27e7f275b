/*
 * Shows a confirmation window with two buttons whose labels, visibility and meaning depend on a
 * DialogKind, and reports the choice as a ConfirmResult through a Task. The constructor stores the
 * title, message and kind. InitializeComponent builds the layout and, outside design mode,
 * InitControls looks up the named text block and buttons so that ApplyDialogKind can relabel or
 * hide them. Each button handler writes Result and closes the window. A Closed handler attached by
 * Show or ShowDialog then completes resultSource with that Result, so the returned Task finishes
 * when the window closes.
 */
namespace MessageDialogs
{
    /// <summary>
    /// Defines the <see cref="MessageDialog" />
    /// </summary>
    internal class MessageDialog : CPF.Controls.Window, AsyncDialogs.IDialog<DialogResults.ConfirmResult>
    {
        #region Fields

        /// <summary>
        /// Defines the btnNo
        /// </summary>
        private CPF.Controls.Button btnNo;

        /// <summary>
        /// Defines the btnCancel
        /// </summary>
        private CPF.Controls.Button btnCancel;

        /// <summary>
        /// Defines the msgTextBlock
        /// </summary>
        private CPF.Controls.TextBlock msgTextBlock;

        /// <summary>
        /// Defines the dialogKind
        /// </summary>
        private DialogKind dialogKind;

        /// <summary>
        /// Defines the Result
        /// </summary>
        public DialogResults.ConfirmResult Result;

        /// <summary>
        /// Defines the themeColor
        /// </summary>
        private string themeColor;

        /// <summary>
        /// Defines the message
        /// </summary>
        private string message;

        /// <summary>
        /// Defines the resultSource
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<DialogResults.ConfirmResult> resultSource;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageDialog"/> class.
        /// </summary>
        /// <param name="title">The title<see cref="string"/></param>
        /// <param name="contentText">The contentText<see cref="string"/></param>
        /// <param name="type">The type<see cref="DialogKind"/></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MessageDialog(string title, string contentText, DialogKind type = default(DialogKind)) : base()
        {
            // Defaults are assigned first and then overwritten, so message and dialogKind end up
            // holding the caller's arguments; with no type argument, dialogKind gets
            // default(DialogKind).
            dialogKind = DialogKind.Ok;
            // Result stays None unless a button handler changes it, so closing the window any
            // other way completes the Task with None.
            Result = DialogResults.ConfirmResult.None;
            themeColor = Resources.StringDecryptor.GetStringAt(2822);
            message = "";
            // One completion source per instance; its Task is what Show and ShowDialog hand back.
            resultSource = new System.Threading.Tasks.TaskCompletionSource<DialogResults.ConfirmResult>();
            base.Title = title;
            message = contentText;
            dialogKind = type;
            // Any mouse press on the window starts a drag, so the whole window acts as a move
            // handle.
            this.MouseDown += new System.EventHandler<CPF.Input.MouseButtonEventArgs>(Window_MouseDown);
        }

        #endregion

        /// <summary>
        /// Defines the InitControls
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitControls()
        {
            base.TopMost = true;
            // The names passed here use the same resource indices as the Name values given in
            // InitializeComponent, and those controls set PresenterFor = this, which lets the
            // lookup find them.
            this.msgTextBlock = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(20738));
            this.msgTextBlock.Text = message;
            // btnNo is declared as a plain Button, but the lookup is typed as IconButton because
            // both action buttons are built as IconButton.
            this.btnNo = this.FindPresenterByName<IconControls.IconButton>(Resources.StringDecryptor.GetStringAt(6076));
            this.btnCancel = this.FindPresenterByName<IconControls.IconButton>(Resources.StringDecryptor.GetStringAt(4618));
            // Runs after the lookups because every branch touches btnNo or btnCancel.
            ApplyDialogKind();
        }

        /// <summary>
        /// Defines the ApplyDialogKind
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ApplyDialogKind()
        {
            // Only the labels and visibility change here; what each button returns is decided
            // separately in NoButton_Click and CancelButton_Click, so the three switches must be
            // kept in step. A kind not listed leaves the default layout.
            switch (this.dialogKind)
            {
                case DialogKind.Ok:
                    // A single-button dialog hides btnNo, leaving btnCancel as the only choice.
                    this.btnNo.Visibility = CPF.Visibility.Collapsed;
                    break;
                case DialogKind.YesNoCancel:
                    this.btnNo.Content = Resources.StringDecryptor.GetStringAt(20760);
                    this.btnCancel.Content = Resources.StringDecryptor.GetStringAt(20766);
                    break;
                case DialogKind.okCancel:
                    // okCancel keeps the labels set in InitializeComponent.
                    break;
                case DialogKind.abortRetryIgnore:
                    // Only btnNo is relabelled; btnCancel keeps its default label.
                    this.btnNo.Content = Resources.StringDecryptor.GetStringAt(20772);
                    break;
                case DialogKind.retryCancel:
                    // retryCancel shows both buttons. btnCancel maps to Yes and btnNo to Cancel.
                    this.btnNo.Visibility = CPF.Visibility.Visible;
                    this.btnCancel.Content = Resources.StringDecryptor.GetStringAt(20766);
                    break;
                case DialogKind.yesNo:
                    this.btnNo.Content = Resources.StringDecryptor.GetStringAt(20760);
                    this.btnCancel.Content = Resources.StringDecryptor.GetStringAt(20766);
                    break;
            }
        }

        /// <summary>
        /// Defines the Window_MouseDown
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="CPF.Input.MouseButtonEventArgs"/></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_MouseDown(object sender, CPF.Input.MouseButtonEventArgs e)
        {
            // Window_MouseDown is subscribed in the constructor, so this runs for every press that
            // reaches the window.
            this.DragMove();
        }

        /// <summary>
        /// The InitializeComponent
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            base.Title = Resources.StringDecryptor.GetStringAt(1522);
            this.Height = 170;
            this.Width = 350;
            base.IsAntiAlias = true;
            base.Background = CPF.Drawing.Color.White;
            base.CornerRadius = (CPF.Controls.CornerRadius)Resources.StringDecryptor.GetStringAt(20780);
            base.ZIndex = 100;
            this.Children.Add(new CPF.Controls.Panel()
            {
                BorderFill = CPF.Drawing.Color.FromRgb(212, 212, 212),
                BorderThickness = new CPF.Thickness(1),
                BorderType = CPF.Controls.BorderType.BorderThickness,
                ClipToBounds = true,
                Size = CPF.SizeField.Fill,
                Children =
                {
                    new CPF.Controls.Panel()
                    {
                        Height=30,
                        Width = Resources.StringDecryptor.GetStringAt(3154),
                        Background = Resources.StringDecryptor.GetStringAt(3166),
                        MarginTop=0,
                        Children =
                        {
                            new CPF.Controls.TextBlock()
                            {
                                MarginLeft=6,
                                Text=Resources.StringDecryptor.GetStringAt(1522),
                                Foreground=CPF.Drawing.Color.White
                            },
                            new CPF.Controls.Button()
                            {
                                Name = Resources.StringDecryptor.GetStringAt(3184),
                                PresenterFor = this,
                                MarginTop = 0,
                                MarginRight = 0,
                                Classes = Resources.StringDecryptor.GetStringAt(3204),
                                Width = 34,
                                Height = 26,
                                Content = new CPF.Controls.Picture()
                                {
                                    Name = Resources.StringDecryptor.GetStringAt(3400),
                                    PresenterFor = this,
                                    Width = 20,
                                    Height = 20,
                                    Source = Resources.StringDecryptor.GetStringAt(5704)
                                },
                                ToolTip = Resources.StringDecryptor.GetStringAt(3224),
                                BorderType = CPF.Controls.BorderType.BorderThickness,
                                Commands =
                                {
                                    {Resources.StringDecryptor.GetStringAt(3344),(s,e) => {(e as CPF.Input.MouseButtonEventArgs).Handled=true; this.DialogResult = false;this.Close();  }}
                                }
                            }
                        },
                        Commands =
                        {
                            {Resources.StringDecryptor.GetStringAt(3344),(s,e) => this.DragMove()}
                        }
                    },
                    new CPF.Controls.Panel()
                    {
                        MarginTop = 30,
                        Width = Resources.StringDecryptor.GetStringAt(3154),
                        Height = Resources.StringDecryptor.GetStringAt(20798),
                        Background = CPF.Drawing.Color.Transparent,
                        Children =
                        {
                            new IconControls.IconButton()
                            {
                                Classes = Resources.StringDecryptor.GetStringAt(3744),
                                Name = Resources.StringDecryptor.GetStringAt(6076),
                                PresenterFor = this,
                                MarginRight = 86.3f,
                                MarginBottom = 10.1f,
                                Content = Resources.StringDecryptor.GetStringAt(1718),
                                Width = 54.3f,
                                Height = 25.9f,
                                Commands =
                                {
                                    {Resources.StringDecryptor.GetStringAt(3772),(s,e) => this.NoButton_Click()}
                                }
                            },
                            new IconControls.IconButton()
                            {
                                Classes = Resources.StringDecryptor.GetStringAt(3744),
                                Name = Resources.StringDecryptor.GetStringAt(4618),
                                PresenterFor = this,
                                MarginBottom = 10.1f,
                                MarginRight = 21.1f,
                                Content = Resources.StringDecryptor.GetStringAt( 5876),
                                Width = 53.5f,
                                Height = 25.9f,
                                Commands =
                                {
                                    {Resources.StringDecryptor.GetStringAt(3772),(s,e) => this.CancelButton_Click()}
                                }
                            },
                            new CPF.Controls.TextBlock(){
                                Name = Resources.StringDecryptor.GetStringAt(20738),
                                PresenterFor = this,
                                MarginLeft = 10,
                                MarginTop = 10,
                                MaxWidth = 330,
                                FontSize = 14,
                                Text = Resources.StringDecryptor.GetStringAt(20808),
                            },
                        }
                    }

                }
            });
            if (!base.DesignMode)
            {
                this.LoadStyleFile(string.Format(Resources.StringDecryptor.GetStringAt(4634), Resources.StringDecryptor.GetStringAt(3834)));
                this.InitControls();
                base.Icon = Assets.AvatarCache.GetStatusIconSheet();
            }
        }

        /// <summary>
        /// Defines the NoButton_Click
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void NoButton_Click()
        {
            // Maps btnNo to a result per kind: YesNoCancel and yesNo give No, okCancel and
            // retryCancel give Cancel, abortRetryIgnore gives Abort. For Ok, Result is left
            // unchanged.
            switch (this.dialogKind)
            {
                case DialogKind.Ok:
                    break;
                case DialogKind.YesNoCancel:
                    this.Result = DialogResults.ConfirmResult.No;
                    break;
                case DialogKind.okCancel:
                    this.Result = DialogResults.ConfirmResult.Cancel;
                    break;
                case DialogKind.abortRetryIgnore:
                    this.Result = DialogResults.ConfirmResult.Abort;
                    break;
                case DialogKind.retryCancel:
                    this.Result = DialogResults.ConfirmResult.Cancel;
                    break;
                case DialogKind.yesNo:
                    this.Result = DialogResults.ConfirmResult.No;
                    break;
            }
            // Closing raises Closed, which is what completes the Task with the Result set above.
            base.Close();
        }

        /// <summary>
        /// Defines the CancelButton_Click
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CancelButton_Click()
        {
            // Maps btnCancel to a result per kind: Ok, okCancel and abortRetryIgnore give Ok;
            // YesNoCancel, retryCancel and yesNo give Yes.
            switch (this.dialogKind)
            {
                case DialogKind.Ok:
                    this.Result = DialogResults.ConfirmResult.Ok;
                    break;
                case DialogKind.YesNoCancel:
                    this.Result = DialogResults.ConfirmResult.Yes;
                    break;
                case DialogKind.okCancel:
                    this.Result = DialogResults.ConfirmResult.Ok;
                    break;
                case DialogKind.abortRetryIgnore:
                    this.Result = DialogResults.ConfirmResult.Ok;
                    break;
                case DialogKind.retryCancel:
                    this.Result = DialogResults.ConfirmResult.Yes;
                    break;
                case DialogKind.yesNo:
                    this.Result = DialogResults.ConfirmResult.Yes;
                    break;
            }
            // As with btnNo, Result must be set before this call so the Closed handler reads the
            // chosen value.
            base.Close();
        }

        /// <summary>
        /// The OnClosed
        /// </summary>
        /// <param name="e">The e<see cref="System.EventArgs"/></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnClosed(System.EventArgs e)
        {
            // Only forwards to the base class; Task completion is handled by the Closed handlers,
            // not here.
            base.OnClosed(e);
        }

        /// <summary>
        /// The Show
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task{DialogResults.ConfirmResult}"/></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.Threading.Tasks.Task<DialogResults.ConfirmResult> AsyncDialogs.IDialog<DialogResults.ConfirmResult>.Show()
        {
            // The handler is attached on every call, and the Task is returned as soon as the
            // window is shown. It completes later, when the window closes.
            base.Closed += this.OnShowClosed;
            base.Show();
            // The same Task is returned on every call, because resultSource is created once per
            // instance.
            return this.resultSource.Task;
        }

        /// <summary>
        /// The ShowDialog
        /// </summary>
        /// <param name="mainForm">The mainForm<see cref="CPF.Controls.Window"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{DialogResults.ConfirmResult}"/></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.Threading.Tasks.Task<DialogResults.ConfirmResult> AsyncDialogs.IDialog<DialogResults.ConfirmResult>.ShowDialog(CPF.Controls.Window mainForm)
        {
            // Same pattern as Show, but the window is shown with mainForm as its owner.
            base.Closed += this.OnDialogClosed;
            base.ShowDialog(mainForm);
            return this.resultSource.Task;
        }

        /// <summary>
        /// The GetCenterPosition
        /// </summary>
        /// <param name="mainForm">The mainForm<see cref="CPF.Controls.Window"/></param>
        /// <returns>The <see cref="CPF.PixelPoint"/></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private CPF.PixelPoint GetCenterPosition(CPF.Controls.Window mainForm)
        {
            int width;
            int height;
            // Without an owner, the dialog is centred on its screen: the top-left corner is the
            // screen centre minus half the dialog's width and height.
            if ((object)mainForm == null)
            {
                var c = this.Screen.Bounds.Center;
                return new CPF.PixelPoint((int)(c.X - this.Width.Value / 2), (int)(c.Y - this.Height.Value / 2));
            }
            else
            {
                // Offsets are half the size difference. For example, an 800×600 owner and this
                // 350×170 dialog give (800−350)/2 = 225 and (600−170)/2 = 215. If the owner is
                // smaller than the dialog, the offsets are negative and the dialog overhangs the
                // owner evenly.
                width = (int)(mainForm.Width.Value - this.Width.Value) / 2;
                height = (int)(mainForm.Height.Value - this.Height.Value) / 2;
                // The offsets are added to the owner's top-left position, giving a screen
                // coordinate.
                return new CPF.PixelPoint(mainForm.Position.X + width, mainForm.Position.Y + height);
            }
        }

        /// <summary>
        /// The OnShowClosed
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="System.EventArgs"/></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnShowClosed(object sender, System.EventArgs e)
        {
            // TrySetResult is used rather than SetResult, so a second close notification, or
            // handlers from both Show and ShowDialog, cannot throw; only the first result is kept.
            this.resultSource.TrySetResult(this.Result);
        }

        /// <summary>
        /// The OnDialogClosed
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="System.EventArgs"/></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDialogClosed(object sender, System.EventArgs e)
        {
            // Same behaviour as OnShowClosed; this is the handler attached by ShowDialog.
            this.resultSource.TrySetResult(this.Result);
        }
    }
}
