/*
 * Shows a bitmap in a fixed-size dialog with confirm and cancel buttons, and reports the user's
 * choice through DialogResult. Each constructor stores the confirm label, builds the controls,
 * looks up the picture, then sets its source.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
namespace ImagePreview2
{
    internal class ImagePreviewWindow : Window
    {
        private Picture imagePicture;
        private Picture closeIconPicture;
        /// <summary>
        /// InitializeComponent reads this as the confirm button's content, so the constructors
        /// assign it before building.
        /// </summary>
        string confirmText = "確認";
        public CPF.Drawing.Image GetPreviewImage() => (CPF.Drawing.Image)imagePicture.Source;
        public ImagePreviewWindow(CPF.Drawing.Bitmap e, string g = "确认")
        {
            confirmText = g;
            this.InitializeComponent();
            // An image over 397 in either dimension, such as 800x300, switches to Uniform stretch
            // and shrinks to fit while keeping its aspect ratio.
            if (e.Width > 397 || e.Height > 397)
            {
                imagePicture.Stretch = CPF.Controls.Stretch.Uniform;
            }
            imagePicture.Source = e;
        }
        public ImagePreviewWindow(string e, string g = "确认")
        {
            confirmText = g;
            this.InitializeComponent();
            // The cast turns the string into an Image, which is then wrapped in a Bitmap so its
            // size can be checked.
            CPF.Drawing.Bitmap p = new CPF.Drawing.Bitmap((CPF.Drawing.Image)e);
            if (p.Width > 397 || p.Height > 397)
            {
                imagePicture.Stretch = CPF.Controls.Stretch.Uniform;
            }
            imagePicture.Source = p;
        }
        /// <summary>
        /// A repeat call to InitializeComponent returns early, so the controls are built only once.
        /// </summary>
        bool initialized = false;
        protected override void InitializeComponent()
        {
            if (initialized) return;
            initialized = true;
            CPF.ViewFill contentFill = "OraymYCErDJOF8Zce5DfdB_0";
            Window window = this;
            window.Title = "OraymYCErDJOF8Zce5DfdB_2";
            window.Width = 510;
            window.Height = 510;
            window.CommandContext = this;
            window.Background = null;
            UIElementCollection windowChildren = window.Children;
            Panel rootPanel = new Panel();
            rootPanel.BorderFill = Color.FromRgb(212, 212, 212);
            float rootBorderWidth = 1f;
            rootPanel.BorderThickness = new Thickness(rootBorderWidth);
            rootPanel.BorderType = BorderType.BorderThickness;
            rootPanel.ClipToBounds = true;
            rootPanel.Background = new SolidColorFill(Color.FromRgb(212, 212, 212));
            rootPanel.MarginRight = 0f;
            rootPanel.Width = "OraymYCErDJOF8Zce5DfdB_3";
            rootPanel.Height = "OraymYCErDJOF8Zce5DfdB_4";
            UIElementCollection rootChildren = rootPanel.Children;
            Panel titlePanel = new Panel() { Height = 30 };
            titlePanel.Width = "OraymYCErDJOF8Zce5DfdB_5";
            titlePanel.Background = "OraymYCErDJOF8Zce5DfdB_6";
            titlePanel.MarginTop = 0;
            { TextBlock label = new TextBlock() { Text = "OraymYCErDJOF8Zce5DfdB_7", MarginLeft = 6, Foreground = Color.White };titlePanel.Children.Add(label); }
            UIElementCollection titleChildren = titlePanel.Children;
            Button closeButton = new Button() { Name = "OraymYCErDJOF8Zce5DfdB_8", PresenterFor = this, MarginTop = 0, MarginRight = 0, Classes = "OraymYCErDJOF8Zce5DfdB_9", Width = 28, Height = 28, ToolTip = "OraymYCErDJOF8Zce5DfdB_10" };
            closeButton.Commands.Add("OraymYCErDJOF8Zce5DfdB_11", "OraymYCErDJOF8Zce5DfdB_12");
            closeButton.Commands.Add("OraymYCErDJOF8Zce5DfdB_13", "OraymYCErDJOF8Zce5DfdB_14");
            closeButton.Commands.Add("OraymYCErDJOF8Zce5DfdB_15", new Action<CpfObject, dynamic>(OnCloseButtonClick));
            Picture closeIcon = new Picture() { Name = "OraymYCErDJOF8Zce5DfdB_16", PresenterFor = this, Width = 20, Height = 20, Source = "OraymYCErDJOF8Zce5DfdB_17" };
            closeButton.Content = closeIcon;
            titleChildren.Add(closeButton);
            titlePanel.Commands.Add("OraymYCErDJOF8Zce5DfdB_19", new Action<CpfObject, dynamic>(OnTitleBarDrag));
            rootChildren.Add(titlePanel);
            Panel bodyPanel = new Panel();
            bodyPanel.Width = "OraymYCErDJOF8Zce5DfdB_20";
            bodyPanel.Height = 480;
            bodyPanel.MarginBottom = 0;
            bodyPanel.Background = contentFill;
            UIElementCollection bodyChildren = bodyPanel.Children;
            Grid imageGrid = new Grid() { MarginTop = 0, Height = 420 };
            imageGrid.Children.Add(new Picture() { Name = "OraymYCErDJOF8Zce5DfdB_21", PresenterFor = this, MaxWidth = 468, MaxHeight = 397, Source = null});
            bodyChildren.Add(imageGrid);
            UIElementCollection cancelChildren = bodyPanel.Children;
            Button cancelButton = new Button();
            cancelButton.Classes = "OraymYCErDJOF8Zce5DfdB_22";
            cancelButton.MarginLeft = 153;
            cancelButton.MarginBottom = 25;
            cancelButton.Width = 64;
            cancelButton.Height = 26;
            cancelButton.BorderFill = "OraymYCErDJOF8Zce5DfdB_23";
            float cancelBorderLeft = 1f;
            float cancelBorderTop = 1f;
            float cancelBorderRight = 1f;
            float cancelBorderBottom = 1f;
            cancelButton.BorderThickness = new Thickness(cancelBorderLeft, cancelBorderTop, cancelBorderRight, cancelBorderBottom);
            cancelButton.BorderType = BorderType.BorderThickness;
            cancelButton.Content = "OraymYCErDJOF8Zce5DfdB_24";
            cancelButton.Background = "OraymYCErDJOF8Zce5DfdB_25";
            cancelButton.Commands.Add("OraymYCErDJOF8Zce5DfdB_26", new Action<CpfObject, dynamic>(OnCancelButtonClick));
            cancelChildren.Add(cancelButton);
            UIElementCollection confirmChildren = bodyPanel.Children;
            Button confirmButton = new Button();
            confirmButton.Classes = "OraymYCErDJOF8Zce5DfdB_27";
            confirmButton.MarginRight = 153;
            confirmButton.MarginBottom = 25;
            confirmButton.Width = 64;
            confirmButton.Height = 26;
            confirmButton.BorderFill = "OraymYCErDJOF8Zce5DfdB_28";
            float confirmBorderLeft = 1f;
            float confirmBorderTop = 1f;
            float confirmBorderRight = 1f;
            float confirmBorderBottom = 1f;
            confirmButton.BorderThickness = new Thickness(confirmBorderLeft, confirmBorderTop, confirmBorderRight, confirmBorderBottom);
            confirmButton.BorderType = BorderType.BorderThickness;
            confirmButton.Content = confirmText;
            confirmButton.Background = "OraymYCErDJOF8Zce5DfdB_30";
            confirmButton.Commands.Add("OraymYCErDJOF8Zce5DfdB_31", new Action<CpfObject, dynamic>(OnConfirmButtonClick));
            confirmChildren.Add(confirmButton);
            rootChildren.Add(bodyPanel);
            windowChildren.Add(rootPanel);
            base.LoadStyleFile(string.Format("OraymYCErDJOF8Zce5DfdB_32","OraymYCErDJOF8Zce5DfdB_33"), false);
            if (!this.DesignMode)
            {
                imagePicture = this.FindPresenterByName<Picture>("OraymYCErDJOF8Zce5DfdB_34");
                closeIconPicture = this.FindPresenterByName<Picture>("OraymYCErDJOF8Zce5DfdB_35");
            }
        }
        private void Cancel()
        {
            // False marks the dialog as declined, as the close button also does; Confirm sets
            // true.
            this.DialogResult = false;
            this.Close();
        }
        private void Confirm()
        {
            this.DialogResult = true;
            this.Close();
        }
        private void btn_close_Click()
        {
            this.DialogResult = false;
            this.Close();
        }
        public void TopButtonEnter()
        {
            this.closeIconPicture.Source = "OraymYCErDJOF8Zce5DfdB_36";
        }
        public void TopButtonLeave()
        {
            this.closeIconPicture.Source = "OraymYCErDJOF8Zce5DfdB_37";
        }
        private void OnCloseButtonClick(CpfObject e, dynamic g)
        {
            btn_close_Click();
        }
        private void OnTitleBarDrag(CpfObject e, dynamic g)
        {
            DragMove();
        }
        private void OnCancelButtonClick(CpfObject e, dynamic g)
        {
            Cancel();
        }
        private void OnConfirmButtonClick(CpfObject e, dynamic g)
        {
            Confirm();
        }
    }
}
