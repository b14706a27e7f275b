/*
 * Shows a borderless, full-screen capture window sized to the screen bounds, with a background
 * Picture layered under a ScreenDraw overlay. Outside design mode it finds both controls by name
 * and shows a screenshot behind the overlay. It also gives the overlay a reference back to this
 * window. Escape closes the window.
 */
using CPF.Drawing;
using CPF;
using CPF.Controls;
using CPF.Platform;

namespace EvteMex.Flat.Linux.ScreenCapturears
{
    public class ScreenCapturerWindow : CPF.Controls.Window
    {
        #region [Window]
        public Picture BackImg { get; set; }
        #endregion
        protected override void InitializeComponent()
        {
            this.LoadStyleFile("EvteMex.Flat.Linux.ScreenCapturears.ScreenCapturerWindow.xml", false);

            this.BorderThickness = 0;
            this.Width = this.Screen.Bounds.Width;
            this.Height = this.Screen.Bounds.Height;
            this.MarginTop = 0;
            this.Title = "截图";
            this.IsFullScreen = true;
            this.ShowInTaskbar = false;
            this.Children.Add(new Grid()
            {
                MarginLeft = 0,
                MarginTop = 0,
                Width = 0,
                Height = 0,
                Children =
                {
                    new Picture()
                    {
                       Name="imgBack",
                       PresenterFor=this,
                       IsAntiAlias=true,
                       Stretch=Stretch.None,
                    },
                    new ScreenDraw
                    {
                         MarginLeft=0,
                         MarginTop=0,
                         Width=this.Width,
                         Height=this.Height,
                         Name="canvas",
                         PresenterFor=this,
                    }
                },
            });

            //查找组件
            if (!this.DesignMode)
            {
                this.BackImg = this.FindPresenterByName<Picture>("imgBack");
                this.EmphasesScreen = this.FindPresenterByName<ScreenDraw>("canvas");
                this.Closing += ScreenCapturerWindow_Closing;
                this.KeyDown += ScreenCapturerWindow_KeyDown;
                Start();
                this.Icon = Assets.AvatarCache.GetStatusIconSheet();
            }
        }

        /// <summary>
        /// Must run after the name lookups, since CaptureBackground writes BackImg.Source and the
        /// next line dereferences EmphasesScreen.
        /// </summary>
        void Start()
        {
            CaptureBackground();
            EmphasesScreen.screen = this;

        }
        protected override void OnClosing(CPF.Controls.ClosingEventArgs e)
        {
            base.OnClosing(e);

            // A null result is left as is; any value other than "yesDialog" becomes
            // "cancelDialog".
            if (this.DialogResult == null) return;
            if (this.DialogResult.ToString() == "yesDialog")
            {

            }
            else
            {
                this.DialogResult = "cancelDialog";
            }
        }

        void ScreenCapturerWindow_KeyDown(object e, CPF.Input.KeyEventArgs g)
        {
            if (g.Key == CPF.Input.Keys.Escape)
            {
                this.Close();
            }
        }
        internal void CloseWindow()
        {
            this.Close();
        }
        ScreenDraw EmphasesScreen; //续画的截屏区域
        private void ScreenCapturerWindow_Closing(object e, CPF.Controls.ClosingEventArgs g)
        {

        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

        }
        public CPF.Drawing.Bitmap cutBit;
        public void curImage()
        {
            Screen screen = this.Screen;

            Bitmap b = screen.Screenshot();

            // Relative path, so the file lands in the process's working directory.
            Imaging.ControlExtensions.SaveToFile(b, "screenShot.jpg");

            initdata();
        }
        void initdata()
        {

        }
        internal Bitmap screenshot;
        void CaptureBackground()
        {
            Screen screen = this.Screen;
            screenshot = screen.Screenshot();

            BackImg.Source = screenshot;
        }
    }
}
