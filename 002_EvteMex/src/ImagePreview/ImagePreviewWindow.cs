/*
 * Previews one image in a window with a draggable title bar and close button, taking either an
 * Image or an existing Picture's Source.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using Assets;

namespace ImagePreview
{
    class ImagePreviewWindow : Window
    {
        private Image _iamge;
        private Picture imgX;
        private Picture picture;
        public Picture CloseButtonIcon;

        public ImagePreviewWindow(CPF.Drawing.Image e)
        {
            _iamge = e;
        }

        public ImagePreviewWindow(Picture e)
        {
            picture = e;
        }

        /// <summary>
        /// Only an Image sets the preview's width and height; otherwise picture supplies the Source
        /// and must be non-null.
        /// </summary>
        protected override void InitializeComponent()
        {
            var btnnormal = new ViewFill("#3b3336");
            var fill = new ViewFill("#00f6ee");

            this.Title = "图片预览";

            this.Background = null;
            this.Children.Add(new Grid
            {
                BorderFill = new ViewFill(Color.FromRgb(212, 212, 212)),
                BorderThickness = 1,
                BorderType = BorderType.Line,
                ClipToBounds = true,
                MinWidth = 400,
                MinHeight = 300,
                MaxWidth = 1200,
                MaxHeight = 800,
                Background = "#3b3336",
                RowDefinitions =
                {
                    new RowDefinition{Height = 30 },
                    new RowDefinition()
                },
                Children ={
                     new Grid{
                         Size = SizeField.Fill,
                         Background = "#cb1b45",
                        Attacheds = { { CPF.Controls.Grid.RowIndex, 0 } },
                         Children = {
                             new TextBlock{
                                 Text="图片预览",
                                 MarginLeft = 6, 
                                 Foreground = Color.White
                                 },
                             new Button{
                                 MarginTop = 0,
                                 Name="Btn_PScloseX",
                                 PresenterFor = this,
                                 
                                 MarginRight = 0,
                                 Classes = "Btn_PScloseX",
                                 Width = 28,
                                 Height = 28,
                                 ToolTip = "关闭",
                                 Commands = {{ "PointerEnter", "TopButtonEnter" },{ "PointerLeave", "TopButtonLeave" } ,{"PointerPressed", (f, g) => btn_close_Click() } },
                                 Content = new Picture{
                                    Name = "img_close",
                                     PresenterFor=this,
                                     Width=20,
                                     Height=20,
                                     Source="/Flat/EvteMex.Flat/Resources/pic_preview_close_hover.png",
                                 }
                             },
                         }
                     }.AddCommand("PointerPressed",(f,g) => this.DragMove()),
                     new Grid{
                         Size = SizeField.Fill,
                        Attacheds = { { CPF.Controls.Grid.RowIndex, 1 } },
                         Children ={
                            new Picture{
                                 Name = "imgX",
                                 PresenterFor=this,
                                 MaxWidth = 1100,
                                 MaxHeight = 700,
                                 Stretch = Stretch.Uniform,
                                 Source = "/Flat/EvteMex.Flat/Resources/labaTest1.jpg",
                                 
                             },
                         }
                     }
                     
                }
            });

            LoadStyleFile(string.Format("/Flat/EvteMex.Flat/Themes/{0}.axaml", "PicShow"));

            if (!DesignMode)
            {
                imgX = this.FindPresenterByName<Picture>("imgX");
                CloseButtonIcon = this.FindPresenterByName<Picture>("img_close");
                if (_iamge == null)
                {
                    imgX.Source = picture.Source;
                }
                else
                {
                    imgX.Source = _iamge;
                }
                if (_iamge != null)
                {
                    imgX.Width = _iamge.Width;
                    imgX.Height = _iamge.Height;
                }
                this.Icon = AvatarCache.GetStatusIconSheet();

            }
        }

        void btn_close_Click()

        {

            this.Close();

        }
        public void TopButtonEnter()
        {
            CloseButtonIcon.Source = "/Flat/EvteMex.Flat/Resources/pic_preview_close_hover.png";
        }
        public void TopButtonLeave()
        {
            CloseButtonIcon.Source = "/Flat/EvteMex.Flat/Resources/pic_preview_close_hover.png";
        }
    }
}
