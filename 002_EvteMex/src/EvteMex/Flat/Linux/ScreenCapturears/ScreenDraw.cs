/*
 * Puts an editing layer over a captured screen, where the user drags out a selection, moves or
 * resizes it with grips, and then annotates it or finishes the capture. The mouse handlers share a
 * small state machine. mouseDownEvent marks a drag in progress, isDrawing marks that the selection
 * is fixed, the active SizeGrip picks a move or resize, and drawLineState picks the annotation
 * tool. Finished shapes are stored in the OperateManager and painted again on every OnRender by
 * DrawInside, while DrawLine previews the shape being dragged. Every selection change goes through
 * SetSelectionRect, which rebuilds the grip squares and repaints. The screen field must be set
 * before the first paint or click, because rendering, cancelling and saving all read it.
 */
using System;
using System.Collections.Generic;
using CPF;
using CPF.Design;
using CPF.Drawing;
using CPF.Input;
using CPF.Controls;
using EvteMex.Flat.Linux.ScreenCapturears.Internals;
using AvatarCache = Assets.AvatarCache;
using ResourceDialogs = AppResources.ResourceDialogs;
using PlaceholderTextBox = Controls.PlaceholderTextBox;
using StringDecryptor = Resources.StringDecryptor;
using TextMeasurer = TextUtilities.TextMeasurer;
using UiResources = Utilities.UiResources;
using ControlExtensions = Imaging.ControlExtensions;

namespace EvteMex.Flat.Linux.ScreenCapturears
{
    /// <summary>
    /// 截图编辑区域
    /// </summary>
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    public class ScreenDraw : Control
    {
        /// <summary>
        /// Owning capture window. Its size and screenshot bound the mask and the size label, and
        /// its Close, CloseWindow, DialogResult and cutBit members end the capture.
        /// </summary>
        public ScreenCapturerWindow screen;
        /// <summary>
        /// 当前悬停的工具按钮
        /// </summary>
        string oldPageName = null;
        /// <summary>
        /// 当前选中的工具按钮
        /// </summary>
        string currPageName = null;
        /// <summary>
        /// Toolbar button clicked last. When another button is clicked, pnlAction_MouseClick uses
        /// it together with currPageName to put back that button's normal image.
        /// </summary>
        Button bttarrow = null;
        /// <summary>
        /// First colour button, found by name in InitializeComponent. OnInitialized makes it the
        /// starting entry in bttCurrentDrawLineDic.
        /// </summary>
        Button bttline = null;
        /// <summary>
        /// 文字输入框
        /// </summary>
        PlaceholderTextBox txtInput;
        /// <summary>
        /// Tool button bar. It stays collapsed until ChangeDraw places it next to a fixed
        /// selection, and HiddenDrawToolBar collapses it again.
        /// </summary>
        WrapPanel pnlDrawTool;
        /// <summary>
        /// Colour and size panel. PlaceColorPanel positions it against the toolbar, and
        /// hideOldToolbar collapses it.
        /// </summary>
        Border pnlCanvasInput;
        /// <summary>
        /// 字号选择
        /// </summary>
        ComboBox cboLineStyle;
        /// <summary>
        /// 是否绘制选区边框和控制点
        /// </summary>
        bool isDrawLine;
        /// <summary>
        /// 输入框初始宽度
        /// </summary>
        int txtInputWidth;
        /// <summary>
        /// 当前画笔颜色
        /// </summary>
        Border sizeBorder;
        /// <summary>
        /// 画板图
        /// </summary>
        Bitmap cutBit;
        /// <summary>
        /// 颜色表格
        /// </summary>
        CaptureImageToolColorTable colorTable;
        /// <summary>
        /// 选择光标
        /// </summary>
        Cursor cursor1;
        /// <summary>
        /// 画笔图标
        /// </summary>
        Cursor cursor2;
        /// <summary>
        /// 选择区域
        /// </summary>
        Rect selectRect;
        /// <summary>
        /// 操作管理器
        /// </summary>
        OperateManager operateManager;
        /// <summary>
        /// 画图鼠标当前所在位置
        /// </summary>
        CPF.Drawing.Point mouseCurrentPos;
        /// <summary>
        /// 鼠标按下状态
        /// </summary>
        Boolean mouseDownEvent = false;
        /// <summary>
        /// 鼠标起始位置
        /// </summary>
        CPF.Drawing.Point mouseStartPos;
        /// <summary>
        /// 区域的临时位置
        /// </summary>
        System.Drawing.Rectangle selectRectTemp;
        /// <summary>
        /// 选区是否已确定
        /// </summary>
        private bool isDrawing;
        /// <summary>
        /// 当前拖动的控制点
        /// </summary>
        SizeGrip currentDrock;
        /// <summary>
        /// 选区控制点区域
        /// </summary>
        Dictionary<SizeGrip, System.Drawing.Rectangle> rectDrawLineDics;

        /// <summary>
        /// 画图工具条
        /// </summary>
        ContextMenu cmsDrawLineSize;
        /// <summary>
        /// 实现画图的UI坐标数据
        /// </summary>
        List<CPF.Drawing.Point> pointList = new List<CPF.Drawing.Point>(100);
        /// <summary>
        /// 当前悬停的颜色按钮
        /// </summary>
        string oldDrawIcon = null;
        /// <summary>
        /// 当前选中的颜色按钮
        /// </summary>
        string oldLineSizeTableIcon = null;
        /// <summary>
        /// Colour button that is currently selected. Its 10x10 mark stays visible, and
        /// BrushTool_MouseClick hides that mark when another colour is picked.
        /// </summary>
        Button bttCurrentDrawLineDic = null;
        /// <summary>
        /// Font size for the text tool: 12, 17 or 22, set by the size combo. The constructor's 17
        /// matches the combo's start index of 1. ShowTextBox copies it into the text box.
        /// </summary>
        int drawLineSize;
        /// <summary>
        /// Ellipse bounds worked out during the last preview paint in DrawLine. SetUpDrawText
        /// stores this exact rectangle as the finished ellipse and then resets it.
        /// </summary>
        Rect DrawRect;
        /// <summary>
        /// 工具栏停靠位置
        /// </summary>
        DrawToolsDockStyle toolbarDockStyle;
        /// <summary>
        /// Arrow head settings. The angle is added to and subtracted from the shaft angle in
        /// radians, and the width is the length of the head strokes. The constructor sets -4 and
        /// -8.
        /// </summary>
        int DrawArrowAngle;
        int DrawArrowWidth;
        /// <summary>
        /// 屏幕dpi
        /// </summary>
        private int screenDpi;
        double screenDpiX;
        double screenDpiY;
        /// <summary>
        /// 选中截图的类型
        /// </summary>
        DrawStyle drawLineState;

        /// <summary>
        /// Builds the whole tree in code. It holds a transparent grid, a collapsed 380x40 toolbar
        /// with nine buttons tagged 1 to 9, a collapsed colour panel, and a collapsed word-wrapping
        /// text box. The colour panel holds a size combo, a disabled border whose background is the
        /// current pen colour, and six colour buttons. Each part gets PresenterFor = this, so
        /// FindPresenterByName can fetch them into fields afterwards. The size handler is attached
        /// before SelectedIndex becomes 1, so the change from 0 runs onDrawTestFont_MouseClick and
        /// sets drawLineSize to 17.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.CommandContext = this;
            Grid grid = new Grid { Size = SizeField.Fill, Background = CPF.Drawing.Color.Transparent };

            WrapPanel toolPanel = new WrapPanel
            {
                Name = StringDecryptor.GetStringAt(24220),
                PresenterFor = this,
                Width = 380,
                Height = 40,
                Background = CPF.Drawing.Color.White,
                Cursor = (Cursor)Cursors.Hand,
                Visibility = Visibility.Collapsed
            };
            toolPanel.Children.Add(CreateToolButton(26762, 1, 26780));
            toolPanel.Children.Add(CreateToolButton(26898, 2, 26918));
            toolPanel.Children.Add(CreateToolButton(27038, 3, 27056));
            toolPanel.Children.Add(CreateToolButton(27174, 4, 27194));
            toolPanel.Children.Add(CreateToolButton(27314, 5, 27330));
            toolPanel.Children.Add(CreateToolButton(27446, 6, 27464));
            Button visibleToolButton = CreateToolButton(27582, 7, 27600);
            visibleToolButton.Visibility = Visibility.Visible;
            toolPanel.Children.Add(visibleToolButton);
            Button handToolButton = CreateToolButton(3184, 8, 27726);
            handToolButton.Cursor = (Cursor)Cursors.Hand;
            toolPanel.Children.Add(handToolButton);
            toolPanel.Children.Add(CreateToolButton(27846, 9, 27864));
            grid.Children.Add(toolPanel);

            Border colorPanel = new Border
            {
                Name = StringDecryptor.GetStringAt(27984),
                PresenterFor = this,
                Width = 220,
                Height = 38,
                Background = CPF.Drawing.Color.White,
                BorderFill = CPF.Drawing.Color.Transparent,
                Visibility = Visibility.Collapsed
            };
            Grid colorGrid = new Grid();
            ComboBox sizeComboBox = new ComboBox
            {
                MarginLeft = 5,
                Width = 50,
                Height = 24,
                Name = StringDecryptor.GetStringAt(28014),
                PresenterFor = this
            };
            sizeComboBox.SelectedIndex = 0;
            sizeComboBox.Visibility = Visibility.Collapsed;
            sizeComboBox.Items.Add(StringDecryptor.GetStringAt(28034));
            sizeComboBox.Items.Add(StringDecryptor.GetStringAt(28040));
            sizeComboBox.Items.Add(StringDecryptor.GetStringAt(28046));
            colorGrid.Children.Add(sizeComboBox);
            colorGrid.Children.Add(new Border
            {
                MarginLeft = 5,
                Width = 50,
                Height = 20,
                Name = StringDecryptor.GetStringAt(28052),
                PresenterFor = this,
                IsEnabled = false,
                Background = StringDecryptor.GetStringAt(28076),
                BorderFill = StringDecryptor.GetStringAt(28094),
                BorderThickness = (Thickness)StringDecryptor.GetStringAt(4528),
                BorderType = BorderType.BorderThickness
            });
            WrapPanel colorButtons = new WrapPanel { MarginLeft = 56, MarginBottom = 5 };
            colorButtons.Children.Add(CreateColorButton(28112, 28076, 1));
            colorButtons.Children.Add(CreateColorButton(28134, 28156, 2));
            colorButtons.Children.Add(CreateColorButton(28174, 28196, 3));
            colorButtons.Children.Add(CreateColorButton(28214, 28236, 4));
            colorButtons.Children.Add(CreateColorButton(28254, 28276, 5));
            Button lastColorButton = CreateColorButton(28294, 28094, 6);
            lastColorButton.BorderThickness = (Thickness)StringDecryptor.GetStringAt(4528);
            lastColorButton.BorderFill = StringDecryptor.GetStringAt(28094);
            lastColorButton.BorderType = BorderType.BorderThickness;
            colorButtons.Children.Add(lastColorButton);
            colorGrid.Children.Add(colorButtons);
            colorPanel.Child = colorGrid;
            grid.Children.Add(colorPanel);

            grid.Children.Add(new PlaceholderTextBox
            {
                Name = StringDecryptor.GetStringAt(28316),
                PresenterFor = this,
                WordWarp = true,
                Background = CPF.Drawing.Color.Transparent,
                Visibility = Visibility.Collapsed,
                VScrollBarVisibility = ScrollBarVisibility.Hidden
            });
            this.Children.Add(grid);

            pnlDrawTool = FindPresenterByName<WrapPanel>(StringDecryptor.GetStringAt(24220));
            pnlCanvasInput = FindPresenterByName<Border>(StringDecryptor.GetStringAt(27984));
            sizeBorder = FindPresenterByName<Border>(StringDecryptor.GetStringAt(28052));
            txtInput = FindPresenterByName<PlaceholderTextBox>(StringDecryptor.GetStringAt(28316));
            cboLineStyle = FindPresenterByName<ComboBox>(StringDecryptor.GetStringAt(28014));
            bttline = FindPresenterByName<Button>(StringDecryptor.GetStringAt(28112));
            cboLineStyle.SelectionChanged += onDrawTestFont_MouseClick;
            txtInput.TextInput += fn_doTextWidth;
            cboLineStyle.SelectedIndex = 1;
        }

        /// <summary>
        /// Makes one toolbar button. The name and picture come from looked-up strings, and the
        /// integer tag identifies the button. Its enter, click and leave commands are routed to the
        /// pnlAction handlers, which compare Tag.ToString() with looked-up strings to decide what
        /// to do.
        /// </summary>
        private Button CreateToolButton(int nameId, int tag, int sourceId)
        {
            Button button = new Button();
            button.Classes = StringDecryptor.GetStringAt(26742);
            button.Name = StringDecryptor.GetStringAt(nameId);
            button.PresenterFor = this;
            button.Tag = tag;
            button.Content = new Picture { Source = StringDecryptor.GetStringAt(sourceId) };
            // The command argument arrives as object and is cast to MouseEventArgs before it
            // reaches the handler.
            button.Commands.Add(StringDecryptor.GetStringAt(15104), new Action<CpfObject, object>((s, e) => pnlAction_MouseEnter(s, (MouseEventArgs)e)));
            button.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>((s, e) => pnlAction_MouseClick(s, (MouseEventArgs)e)));
            button.Commands.Add(StringDecryptor.GetStringAt(3288), new Action<CpfObject, object>((s, e) => pnlAction_MouseLeave(s, (MouseEventArgs)e)));
            return button;
        }

        /// <summary>
        /// Makes one colour button. The same looked-up string serves as its class and its name, and
        /// its background is the colour it selects.
        /// </summary>
        private Button CreateColorButton(int nameId, int backgroundId, int tag)
        {
            Button button = new Button();
            button.Classes = StringDecryptor.GetStringAt(nameId);
            button.Name = StringDecryptor.GetStringAt(nameId);
            button.PresenterFor = this;
            button.Background = StringDecryptor.GetStringAt(backgroundId);
            button.Tag = tag;
            // Hidden 10x10 white square used as the hover and selection mark. The BrushTool
            // handlers show and hide it.
            button.Content = new Border
            {
                Width = 10,
                Height = 10,
                Background = CPF.Drawing.Color.White,
                BorderFill = CPF.Drawing.Color.Transparent,
                Visibility = Visibility.Collapsed
            };
            // Enter, click and leave on a colour button go to the BrushTool handlers, cast the
            // same way as on the toolbar buttons.
            button.Commands.Add(StringDecryptor.GetStringAt(15104), new Action<CpfObject, object>((s, e) => BrushTool_MouseEnter(s, (MouseEventArgs)e)));
            button.Commands.Add(StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>((s, e) => BrushTool_MouseClick(s, (MouseEventArgs)e)));
            button.Commands.Add(StringDecryptor.GetStringAt(3288), new Action<CpfObject, object>((s, e) => BrushTool_MouseLeave(s, (MouseEventArgs)e)));
            return button;
        }

        /// <summary>
        /// Grows the text box while the user types. The width grows only while it is still at least
        /// 10 px below MaxWidth and the text view is already wider than the starting width minus
        /// 10. For a starting width of 120, the box widens only after the content passes 110 px,
        /// and then by the measured width of each typed chunk.
        /// </summary>
        private void fn_doTextWidth(object sender, TextInputEventArgs e)
        {
            PlaceholderTextBox txt = (PlaceholderTextBox)sender;

            if (txt.Width.Value < txt.MaxWidth.Value - 10 && txtInput.GetTextBoxView().ActualSize.Width > txtInputWidth - 10)
            {
                CPF.Drawing.Size textBounds = TextMeasurer.MeasureText(e.Text, new CPF.Drawing.Font(txt.FontFamily, txt.FontSize, txt.FontStyle), 0);

                txt.Width += textBounds.Width;
            }
            // The height follows the text view's actual height while it stays at least 10 px under
            // MaxHeight, so wrapped lines become visible.
            if (txt.Height.Value < txt.MaxHeight.Value - 10)
            {
                txt.Height = txtInput.GetTextBoxView().ActualSize.Height;
            }
            // Once the content is taller than the room left below the click point, the newest
            // character is dropped. The event is marked handled and the box scrolls to the end, so
            // text stays inside the selection.
            if (txtInput.GetTextBoxView().ActualSize.Height > txt.MaxHeight.Value)
            {
                var text = txt.Text;
                txt.Text = text.Substring(0, text.Length - 1);

                txt.Invalidate();
                txt.ScrollToEnd();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Current pen colour. It is parsed back from the colour panel border's background, which
        /// BrushTool_MouseClick sets, so that border is the single place the colour lives.
        /// </summary>
        public CPF.Drawing.Color selBrush
        {
            get
            {
                return (CPF.Drawing.Color)ColorConverter.ConvertFromString(sizeBorder.Background.ToString());
            }
        }
        /// <summary>
        /// Creates the grip dictionary on first use. The same instance is kept, and
        /// CreateDrawLineDic clears and refills it.
        /// </summary>
        internal Dictionary<SizeGrip, System.Drawing.Rectangle> GetSizeGripRects()
        {
            if (rectDrawLineDics == null)
            {
                rectDrawLineDics = new Dictionary<SizeGrip, System.Drawing.Rectangle>();
            }
            return rectDrawLineDics;
        }
        /// <summary>
        /// Starting values: both cursors are arrows, the font size is 17, and the arrow head is -4
        /// rad and -8 px. The DPI is 96, so DpiActualPixelPos and DpiActualPixelSize return their
        /// input unchanged until it changes.
        /// </summary>
        public ScreenDraw()
        {
            isDrawLine = true;
            cursor1 = (Cursor)Cursors.Arrow;
            cursor2 = (Cursor)Cursors.Arrow;
            drawLineSize = 17;
            this.DrawArrowAngle = -4;
            this.DrawArrowWidth = -8;
            this.screenDpi = 96;
            screenDpiX = 1;
            screenDpiY = 1;
        }

        /// <summary>
        /// Runs after the presenters exist. It needs txtInput and bttline, which
        /// InitializeComponent looked up, and leaves no tool active.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            txtInput.Visibility = Visibility.Collapsed;
            this.Cursor = SelectCursor;
            this.txtInput.LostFocus += TxtInput_LostFocus;
            // Starts the selected-colour tracking at the first colour button, so the first
            // BrushTool_MouseClick has a mark to hide.
            bttCurrentDrawLineDic = bttline;
            drawLineState = DrawStyle.None;
        }

        public Cursor DrawCursor
        {
            get
            {
                return cursor2;
            }
            set
            {
                cursor2 = value;
            }
        }
        /// <summary>
        /// Creates a default colour table on first read. Assigning a new table repaints so the
        /// border and size box pick up its colours.
        /// </summary>
        public CaptureImageToolColorTable ColorTable
        {
            get
            {
                if (colorTable == null)
                {
                    colorTable = new CaptureImageToolColorTable();
                }
                return colorTable;
            }
            // Replacing the table triggers a repaint.
            set
            {
                colorTable = value;
                Invalidate();
            }
        }
        internal bool GetIsDrawing()
        {
            return isDrawing;
        }
        /// <summary>
        /// True once a left release has fixed the selection. From then on, left drags draw or
        /// resize instead of making a new selection.
        /// </summary>
        internal void SetIsDrawing(bool value)
        {
            isDrawing = value;
        }
        public Cursor SelectCursor
        {
            get
            {
                return cursor1;
            }
            set
            {
                cursor1 = value;
            }
        }
        internal SizeGrip GetActiveSizeGrip()
        {
            return currentDrock;
        }
        internal void SetActiveSizeGrip(SizeGrip value)
        {
            currentDrock = value;
        }
        internal Rect GetSelectionRect()
        {
            return selectRect;
        }
        /// <summary>
        /// Stores the selection. For a non-empty rectangle it also rebuilds the eight grip squares
        /// and repaints.
        /// </summary>
        internal void SetSelectionRect(Rect value)
        {
            selectRect = value;
            // Rect.Empty, which ReinitData passes, skips both steps. The old grip squares stay in
            // the dictionary, and the caller has to repaint.
            if (!(selectRect.IsEmpty))
            {
                CreateDrawLineDic();
                Invalidate();
            }
        }
        /// <summary>
        /// Creates the list of finished drawing operations on first use.
        /// </summary>
        internal OperateManager GetOperateManager()
        {
            if (operateManager == null)
            {
                operateManager = new OperateManager();
            }
            return operateManager;
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.Cursor = this.SelectCursor;
        }

        /// <summary>
        /// Handles a press in two modes. While the text box is open, the press first commits the
        /// text. Otherwise a left press starts a selection drag, a grip drag or a drawing stroke,
        /// depending on the state.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var location = e.Location;
            var posMouse = new CPF.Drawing.Point((int)location.X, (int)location.Y);
            // A press inside the selection, or any left press, ends text entry. A right press
            // outside the selection only repaints.
            if (txtInput.Visibility == Visibility.Visible)
            {
                var rect = GetSelectionRect();
                var testPostion = new CPF.Drawing.Point((int)posMouse.X, (int)posMouse.Y);
                if ((rect.Contains(testPostion)) || ((e.LeftButton == MouseButtonState.Pressed)))
                {
                    // Text, font size and colour are read before HiddenTextBox runs, because
                    // hiding the box also clears its text.
                    string val = txtInput.Text;
                    CPF.Drawing.Font drawLineFont = new CPF.Drawing.Font(StringDecryptor.GetStringAt(1692), (int)this.txtInput.FontSize, FontStyles.Regular);
                    CPF.Drawing.Color col = this.selBrush;
                    HiddenTextBox();
                    // The operation in progress is the last one in the list, added by
                    // SetUpDrawText when the text drag ended.
                    if (GetOperateManager().OperateCount > 0)
                    {
                        OperateObject operate = GetOperateManager().OperateList[GetOperateManager().OperateCount - 1];
                        if (operate.OperateType == OperateType.DrawText)
                        {
                            DrawTextData textDrawData = operate.Data as DrawTextData;
                            // Only a text operation that is still open gets filled in, so a second
                            // click cannot rewrite finished text.
                            if (textDrawData.Completed == false)
                            {
                                // Nothing was typed, so the empty operation is handed to the
                                // manager's RedoOperate instead of being kept.
                                if (string.IsNullOrEmpty(val))
                                {
                                    GetOperateManager().RedoOperate();
                                }
                                else
                                {
                                    CPF.Drawing.Rect textRect = textDrawData.TextRect;
                                    operate.Color = col;
                                    textDrawData.Font = drawLineFont;
                                    textDrawData.Text = val;
                                    textDrawData.Completed = true;
                                    // The position stays where the drag started, and the size is
                                    // taken from the grown text box. For example, with the text at
                                    // (50,40) and the box grown to 160x44, the text rectangle is
                                    // (50,40,160,44).
                                    textDrawData.TextRect = new CPF.Drawing.Rect((int)textRect.X, (int)textRect.Y, (int)txtInput.Width.Value, (int)txtInput.Height.Value);
                                }
                            }
                        }
                    }
                }
                Invalidate();
            }
            else
            {
                // Left press: the selection is either already fixed or about to be dragged out.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (GetIsDrawing())
                    {
                        // A grip was chosen while hovering, so this press starts a move or resize.
                        // HiddenDrawToolBar also sets drawLineState to None, so the drawing check
                        // below is skipped for this press.
                        if (GetActiveSizeGrip() != SizeGrip.None)
                        {
                            mouseDownEvent = true;
                            mouseStartPos = new CPF.Drawing.Point((int)posMouse.X, (int)posMouse.Y);
                            HiddenDrawToolBar();
                            Invalidate();
                        }

                        // With a tool active, only presses inside the selection start a stroke. A
                        // freehand line records its first point right away.
                        if (drawLineState != DrawStyle.None)
                        {
                            var rect = GetSelectionRect();
                            if (rect.Contains(posMouse))
                            {
                                mouseDownEvent = true;
                                mouseStartPos = posMouse;
                                if (drawLineState == DrawStyle.Line)
                                {
                                    pointList.Add(mouseStartPos);
                                }

                                ShowToolBar(false);
                            }
                        }
                    }
                    else
                    {
                        // No fixed selection yet, so the press point becomes one corner of the new
                        // selection.
                        mouseDownEvent = true;
                        mouseStartPos = posMouse;
                    }
                }

                // In drawing mode the right release decides (OnMouseUp), so only a press before any
                // region exists closes the window.
                if (e.RightButton == MouseButtonState.Pressed && !GetIsDrawing())
                {
                    screen.Close();
                }
            }
        }

        /// <summary>
        /// Undo step used by the undo toolbar button. It hands the last operation to the manager's
        /// RedoOperate and repaints, and does nothing when the list is empty.
        /// </summary>
        void OnUndoESCKeyDown()
        {
            if (GetOperateManager().OperateCount > 0)
            {
                GetOperateManager().RedoOperate();

                Invalidate();
            }
        }

        /// <summary>
        /// During a drag, this reshapes the selection, adds to the current stroke or resizes.
        /// Without a drag, it only updates the cursor once the selection is fixed.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var location = e.Location;
            var posMouse = new CPF.Drawing.Point((int)location.X, (int)location.Y);
            // mouseDownEvent is set in OnMouseDown and cleared on the left release.
            if (mouseDownEvent)//按下鼠标计算拖动的区域
            {
                //拖动截图区域
                if (!GetIsDrawing())
                {
                    // The selection runs from the press point to the pointer. MouseMoveCordinates
                    // normalizes it, so dragging up or left works as well.
                    Rect stauts = MouseMoveCordinates(posMouse);
                    SetSelectionRect(stauts);
                }
                else//作画
                {
                    // A tool takes priority over a grip. Each move records the end point, freehand
                    // lines collect every point, and the repaint shows the preview.
                    if (drawLineState != DrawStyle.None)
                    {
                        mouseCurrentPos = posMouse;
                        if (drawLineState == DrawStyle.Line)
                        {
                            pointList.Add(mouseCurrentPos);
                        }
                        Invalidate();
                    }
                    else if (GetActiveSizeGrip() != SizeGrip.None)
                    {
                        ResizeSelection(posMouse);
                    }
                }
            }
            else//未按下鼠标时更新光标
            {
                // Hover feedback applies only after the selection is fixed.
                if (GetIsDrawing())
                {
                    if (drawLineState == DrawStyle.None)
                    {
                        // Grip detection runs only while no tool is active and nothing has been
                        // drawn. After the first annotation, hovering no longer picks a grip.
                        if (GetOperateManager().OperateCount == 0)
                        {
                            UpdateCursorIcon(posMouse);
                        }
                    }
                    else
                    {
                        // With a tool active, the drawing cursor shows inside the selection and
                        // the select cursor shows outside it.
                        if (GetSelectionRect().Contains(posMouse))
                        {
                            base.Cursor = this.DrawCursor;
                        }
                        else
                        {
                            base.Cursor = this.SelectCursor;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Scales a logical position by screenDpi / 96. At 120 dpi, (100, 40) becomes (125, 50). At
        /// the constructor's 96 the position is unchanged.
        /// </summary>
        public System.Drawing.Point DpiActualPixelPos(int x, int y)
        {
            //96DPI是标准设置，系统显示的默认值是96DPI，120DPI显示比例设置为125%, 144DPI显示比例设置为150%,192DPI显示比例设置为200%以此类推
            return new System.Drawing.Point((int)(x * this.screenDpi / 96f), (int)(y * this.screenDpi / 96f));
        }

        /// <summary>
        /// Same scaling for a size. At 144 dpi, 200x100 becomes 300x150.
        /// </summary>
        public System.Drawing.Size DpiActualPixelSize(int width, int height)
        {
            return new System.Drawing.Size((int)(width * this.screenDpi / 96f), (int)(height * this.screenDpi / 96f));
        }
        /// <summary>
        /// On a left release, the release fixes the selection, records a stroke or ends a resize.
        /// On a right release, it resets the selection or closes the window.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            var location = e.Location;
            var posMouse = new CPF.Drawing.Point((int)location.X, (int)location.Y);
            // Left release. At the end of this branch the drag flag and start point are always
            // cleared.
            if (e.MouseButton == MouseButton.Left)
            {
                if (!GetIsDrawing())
                {
                    // The last move may not have reached this point, so the release recomputes the
                    // selection one more time. A click without movement still gives a 1x1
                    // rectangle, because ConvertToPositiveRectangle never returns a width or
                    // height below 1.
                    Rect stauts = MouseMoveCordinates(posMouse);
                    SetSelectionRect(stauts);
                    // The first resize starts from the normalized selection, as after a resize.
                    selectRectTemp = ConvertToPositiveRectangle(selectRectTemp);

                    // A non-empty selection is fixed here, and ChangeDraw shows the toolbar next
                    // to it.
                    if (!(GetSelectionRect().IsEmpty))
                    {
                        SetIsDrawing(true);
                        ChangeDraw();
                    }
                }
                else
                {
                    // The release point becomes the end of the stroke for SetUpDrawText and
                    // ShowTextBox.
                    mouseCurrentPos = posMouse;
                    Invalidate();
                    if (drawLineState != DrawStyle.None)
                    {
                        // A stroke is recorded only when it ends inside the selection.
                        // SetUpDrawText also requires that it started inside.
                        ShowToolBar(true);
                        if (GetSelectionRect().Contains(location))
                        {
                            SetUpDrawText(posMouse);
                        }
                        // The start and current points are zeroed after a stroke so that the
                        // preview in DrawLine no longer draws the finished shape. The freehand
                        // points go too, also when no stroke was recorded, so the next stroke
                        // starts on its own.
                        mouseStartPos = mouseCurrentPos = new CPF.Drawing.Point(0, 0);
                        pointList.Clear();
                    }
                    else if (GetActiveSizeGrip() != SizeGrip.None)
                    {
                        // After a move or resize, the normalized selection becomes the new base
                        // for the next resize. The toolbar is placed again and the grip is
                        // released.
                        selectRectTemp = new System.Drawing.Rectangle((int)GetSelectionRect().X, (int)GetSelectionRect().Y, (int)GetSelectionRect().Width, (int)GetSelectionRect().Height);
                        ChangeDraw();
                        SetActiveSizeGrip(SizeGrip.None);
                    }
                }
                // Clearing the drag state here stops later moves from resizing or drawing without
                // a new press.
                mouseDownEvent = false;
                mouseStartPos = CPF.Drawing.Point.Empty;
            }
            else if (e.MouseButton == MouseButton.Right)
            {
                // Right release in the fixed state. Outside the selection it starts over with no
                // selection, and inside it does nothing.
                if (GetIsDrawing())
                {
                    if (!GetSelectionRect().Contains(posMouse))
                    {
                        ReinitData();
                    }
                }
                else
                {
                    screen.Close();
                }
            }
        }

        protected override void OnDoubleClick(RoutedEventArgs e)
        {
            base.OnDoubleClick(e);
        }

        /// <summary>
        /// Paints the mask, the selection frame, the grips, the size label, the recorded operations
        /// and the preview, in that order. Any exception is caught, so a frame may stop part way.
        /// </summary>
        protected override void OnRender(DrawingContext g)
        {
            try
            {
                base.OnRender(g);
                var rect = GetSelectionRect();
                int screenWidth = (int)screen.Width.Value;
                int screenHeight = (int)screen.Height.Value;

                // The four mask strips leave the selection uncovered. On a 1920x1080 screen with a
                // (100,200,300,150) selection, they are left (0,200,100,150), right
                // (400,200,1520,150), top (0,0,1920,200) and bottom (0,350,1920,730).
                List<Rect> maskRectlist = new List<Rect>();
                // Strips are skipped when they would have zero width, for example when the
                // selection touches the left edge.
                if (rect.Width > 3 && rect.Height > 3)
                {
                    if (rect.X > 0)
                        maskRectlist.Add(new Rect(0, rect.Y, rect.X, rect.Height));
                    if (rect.X + rect.Width < screen.Width.Value)
                        maskRectlist.Add(new Rect(rect.X + rect.Width, rect.Y, screen.Width.Value - rect.X - rect.Width, rect.Height));

                    if (rect.Y > 0)
                        maskRectlist.Add(new Rect(0, 0, screen.Width.Value, rect.Y));
                    if (rect.Y + rect.Height < screen.Height.Value)
                        maskRectlist.Add(new Rect(0, rect.Y + rect.Height, screen.Width.Value, screen.Height.Value - rect.Y - rect.Height));
                }
                else
                {
                    // A selection of 3 px or less in either direction counts as none yet, so the
                    // whole screenshot is dimmed.
                    maskRectlist.Add(new CPF.Drawing.Rect(0, 0, screen.screenshot.Width, screen.screenshot.Height));
                }
                foreach (var mask in maskRectlist)
                {
                    // Each strip is filled with gray RGB(101,101,101) at alpha 130.
                    g.FillRectangle(UiResources.CreateTransparentBrush(130, System.Drawing.Color.FromArgb(101, 101, 101)), mask);
                }

                // Frame, grips and annotations are drawn only for a selection with area.
                if ((GetSelectionRect().Width != 0) && (GetSelectionRect().Height != 0))
                {
                    var colors = ColorTable;
                    // The size label shows while the selection is dragged out or while a grip drag
                    // is running, but not during strokes.
                    if (mouseDownEvent)
                    {
                        //移动截图区域
                        if (!GetIsDrawing() || GetActiveSizeGrip() != SizeGrip.None)
                        {
                            g.DrawRectangle(UiResources.CreateTransparentBrush(90, colors.BackColorNormal), new Stroke(1), rect);
                            ShowDrawRectCount(g, rect);
                        }
                    }

                    //选中区域矩形框
                    SolidColorBrush borderColorBrush = UiResources.ToSolidBrush(colors.BorderColor);
                    // isDrawLine turns false when save or finish is clicked, and the frame and
                    // grips are then no longer painted.
                    if (this.isDrawLine == true)
                    {
                        g.DrawRectangle(UiResources.ToSolidBrush(colors.BorderColor), new Stroke(1), rect);
                        foreach (var drawPoint in GetSizeGripRects().Values)
                        {
                            g.DrawRectangle(borderColorBrush, new Stroke(1), UiResources.ToCpfRect(drawPoint));
                        }
                    }
                    // Finished operations are drawn before the preview, so the shape being dragged
                    // shows on top of them.
                    DrawInside(g);
                    if (drawLineState != DrawStyle.None)
                    {
                        DrawLine(g, mouseCurrentPos);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Previews the shape being dragged, from mouseStartPos to the given point, in the current
        /// colour. It draws nothing when the point is outside the selection.
        /// </summary>
        private void DrawLine(CPF.Drawing.DrawingContext graphics, CPF.Drawing.Point point)
        {
            // 绘制当前正在画的图形
            Rect bounds = GetSelectionRect();
            if (!bounds.Contains(point))
            {
                return;
            }
            switch (drawLineState)
            {
                case DrawStyle.Rectangle:
                    // The rectangle is normalized, so a drag toward the upper left still draws.
                    graphics.DrawRectangle(selBrush, new Stroke(1), UiResources.CreateNormalizedRect((int)mouseStartPos.X, (int)mouseStartPos.Y, (int)point.X, (int)point.Y));
                    break;
                case DrawStyle.Ellipse:
                    // The ellipse bounds are kept in DrawRect, because SetUpDrawText records
                    // exactly these bounds when the stroke ends.
                    DrawRect = UiResources.CreateCenteredRect((int)mouseStartPos.X, (int)mouseStartPos.Y, (int)point.X, (int)point.Y);
                    graphics.DrawEllipse(selBrush, new Stroke(1), new CPF.Drawing.Point(DrawRect.X, DrawRect.Y), DrawRect.Width, DrawRect.Height);
                    break;
                case DrawStyle.Arrow:
                    CPF.Drawing.Point startPoint = new CPF.Drawing.Point(mouseStartPos.X, mouseStartPos.Y);
                    CPF.Drawing.Point endPoint = new CPF.Drawing.Point(point.X, point.Y);
                    // Atan of dy/dx gives the shaft angle in -π/2..π/2, which loses direction. The
                    // dir sign below restores it, so the head strokes point back along the shaft.
                    double angle = Math.Atan((endPoint.Y - startPoint.Y) / (endPoint.X - startPoint.X));
                    double angle1 = angle + this.DrawArrowAngle;
                    double angle2 = angle - this.DrawArrowAngle;
                    int dir = endPoint.X > startPoint.X ? -1 : 1;
                    // Each head end lies DrawArrowWidth from the tip at the shaft angle ±
                    // DrawArrowAngle. For a shaft from (0,0) to (100,0) with -4 and -8, dir is -1
                    // and the head ends are about (94.8, 6.1) and (94.8, -6.1).
                    var arrowLeft = endPoint.X + dir * this.DrawArrowWidth * Math.Cos(angle1);
                    var arrowTop = endPoint.Y + dir * this.DrawArrowWidth * Math.Sin(angle1);
                    var arrowRight = endPoint.X + dir * this.DrawArrowWidth * Math.Cos(angle2);
                    var arrowBottom = endPoint.Y + dir * this.DrawArrowWidth * Math.Sin(angle2);
                    var arrowLeftPoint = new CPF.Drawing.Point((float)arrowLeft, (float)arrowTop);
                    CPF.Drawing.Point arrowRightPoint = new CPF.Drawing.Point((float)arrowRight, (float)arrowBottom);
                    graphics.DrawLine(new Stroke(1), selBrush, startPoint, endPoint);
                    graphics.DrawLine(new Stroke(1), selBrush, arrowLeftPoint, endPoint);
                    graphics.DrawLine(new Stroke(1), selBrush, arrowRightPoint, endPoint);
                    break;
                case DrawStyle.Text:
                    break;
                case DrawStyle.Line:
                    // A freehand preview needs two points. Each collected point is then joined to
                    // the next.
                    if (this.pointList.Count < 2)
                    {
                        return;
                    }
                    var sP = pointList[0];
                    var eP = pointList[1];
                    graphics.DrawLine(new Stroke(1), selBrush, sP, eP);
                    var points = pointList.ToArray();
                    for (int i = 0; i < points.Length; i++)
                    {
                        if (i + 1 == points.Length)
                        {
                            break;
                        }
                        graphics.DrawLine(new Stroke(1), selBrush, points[i], points[i + 1]);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 截图实时大小
        /// </summary>
        /// <param name="drawingContext1"></param>
        /// <param name="rectSocket"></param>
        private void ShowDrawRectCount(CPF.Drawing.DrawingContext drawingContext1, CPF.Drawing.Rect rectSocket)
        {
            //生成字符串
            var rectLable = string.Format(StringDecryptor.GetStringAt(28334), rectSocket.Width, rectSocket.Height);
            var textSize = TextMeasurer.MeasureText(rectLable, new CPF.Drawing.Font(StringDecryptor.GetStringAt(1692), 12, FontStyles.Regular), 0);
            //控制矩形区域的宽高
            CPF.Drawing.Size sizebit = new CPF.Drawing.Size(screen.screenshot.Width, screen.screenshot.Height);
            // Sets the control's own size to the screenshot size. This frame and ChangeDraw then
            // measure against the full screen.
            Width = sizebit.Width;
            Height = sizebit.Height;
            System.Drawing.Rectangle scrRect = new System.Drawing.Rectangle(0, 0, (int)Width.Value, (int)Height.Value);

            //偏移量
            var offsetx = 0;
            var offsety = 0;
            //左右
            if (rectSocket.X + textSize.Width > scrRect.Right - 3)
            {
                // A label that would pass 3 px from the right edge is pushed left. With a 1920 px
                // screen and an 80 px label at X 1880, it starts at 1837.
                offsetx = (int)(scrRect.Right - textSize.Width - 3);
            }
            else
            {
                offsetx = (int)rectSocket.X + 2;
            }
            //上下边界点
            if (rectSocket.Y - textSize.Height < scrRect.Y + 3)
            {
                // If the label does not fit above the selection top, it is drawn just inside the
                // selection. With the selection at Y 10 and a 16 px label, it goes at Y 12.
                offsety = (int)rectSocket.Y + 2;
            }
            else
            {
                offsety = (int)rectSocket.Y - (int)textSize.Height - 2;
            }

            // A black box with white text, placed as worked out above.
            var rect = new System.Drawing.Rectangle(offsetx, offsety, (int)textSize.Width, (int)textSize.Height);
            drawingContext1.FillRectangle(CPF.Drawing.Color.Black, new CPF.Drawing.Rect(rect.X, rect.Y, rect.Width, rect.Height));
            drawingContext1.DrawString(new CPF.Drawing.Point(rect.X, rect.Y), CPF.Drawing.Color.White, rectLable, new CPF.Drawing.Font(StringDecryptor.GetStringAt(1692), 12, FontStyles.Regular), TextAlignment.Left, float.MaxValue, default(CPF.Drawing.TextDecoration), float.MaxValue, TextTrimming.None, default(Stroke), null);
        }
        /// <summary>
        /// 绘制已完成的绘画操作
        /// </summary>
        /// <param name="g"></param>
        private void DrawInside(CPF.Drawing.DrawingContext g)
        {
            try
            {
                // Replays every recorded operation in list order in its stored colour. The type of
                // Data follows OperateType: a Rect for rectangles and ellipses, a start and end
                // Point[] for arrows, DrawTextData for text, and the collected Point[] for
                // freehand lines.
                foreach (OperateObject drawingAction1 in GetOperateManager().OperateList)
                {
                    CPF.Drawing.Rect actionSelectRect;
                    CPF.Drawing.Point[] points;
                    switch (drawingAction1.OperateType)
                    {
                        case OperateType.DrawRectangle:
                            g.DrawRectangle(drawingAction1.Color, new Stroke(1), (CPF.Drawing.Rect)drawingAction1.Data);
                            break;
                        case OperateType.DrawEllipse:
                            actionSelectRect = (CPF.Drawing.Rect)drawingAction1.Data;
                            g.DrawEllipse(drawingAction1.Color, new Stroke(1), new CPF.Drawing.Point(actionSelectRect.X, actionSelectRect.Y), actionSelectRect.Width, actionSelectRect.Height);
                            break;
                        case OperateType.DrawArrow:
                            // Arrow heads use the same angle and direction math as the preview in
                            // DrawLine.
                            points = drawingAction1.Data as CPF.Drawing.Point[];
                            CPF.Drawing.Point pointStart = points[0];
                            CPF.Drawing.Point pointEnd = points[1];

                            var angle = Math.Atan((pointEnd.Y - pointStart.Y) / (pointEnd.X - pointStart.X));
                            var angle1 = angle + this.DrawArrowAngle;
                            var angle2 = angle - this.DrawArrowAngle;

                            int dir = pointEnd.X > pointStart.X ? -1 : 1;
                            var arrowLeft = pointEnd.X + dir * this.DrawArrowWidth * Math.Cos(angle1);
                            var arrowTop = pointEnd.Y + dir * this.DrawArrowWidth * Math.Sin(angle1);
                            var arrowRight = pointEnd.X + dir * this.DrawArrowWidth * Math.Cos(angle2);
                            var arrowBottom = pointEnd.Y + dir * this.DrawArrowWidth * Math.Sin(angle2);

                            var arrowLeftPoint = new CPF.Drawing.Point((float)arrowLeft, (float)arrowTop);
                            CPF.Drawing.Point arrowRightPoint = new CPF.Drawing.Point((float)arrowRight, (float)arrowBottom);

                            g.DrawLine(new Stroke(1), drawingAction1.Color, pointStart, pointEnd);
                            g.DrawLine(new Stroke(1), drawingAction1.Color, arrowLeftPoint, pointEnd);
                            g.DrawLine(new Stroke(1), drawingAction1.Color, arrowRightPoint, pointEnd);
                            break;
                        case OperateType.DrawText:
                            var drawTextData = drawingAction1.Data as DrawTextData;
                            string thermojectStr = drawTextData.Text;
                            // The text operation added when a text drag ends has empty text until
                            // the next click fills it, so it draws nothing until then.
                            if (string.IsNullOrEmpty(thermojectStr))
                            {
                                break;
                            }
                            var textcord = drawTextData.TextRect.X;
                            var ycordintensive = drawTextData.TextRect.Y;
                            CPF.Drawing.Point textLocation = new CPF.Drawing.Point(textcord, ycordintensive);
                            g.DrawString(textLocation, drawingAction1.Color, thermojectStr, new CPF.Drawing.Font(StringDecryptor.GetStringAt(1692), drawTextData.Font.FontSize, FontStyles.Regular), TextAlignment.Left, drawTextData.TextRect.Width, this.TextDecoration, drawTextData.TextRect.Height, TextTrimming.None, default(Stroke), null);
                            break;
                        case OperateType.DrawLine:
                            // Each point is joined to the next. A single point would draw nothing.
                            points = drawingAction1.Data as CPF.Drawing.Point[];
                            for (int i = 0; i < points.Length; i++)
                            {
                                if (i + 1 == points.Length)
                                {
                                    break;
                                }
                                g.DrawLine(new Stroke(1), drawingAction1.Color, points[i], points[i + 1]);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 重置选区及绘画数据
        /// </summary>
        private void ReinitData()
        {
            // Returns to the state before the first selection. Because
            // SetSelectionRect(Rect.Empty) does not repaint, the repaint at the end is what
            // removes the frame.
            SetIsDrawing(false);
            selectRectTemp = System.Drawing.Rectangle.Empty;
            SetSelectionRect(Rect.Empty);
            SetActiveSizeGrip(SizeGrip.None);
            HiddenDrawToolBar();
            // An open text box is closed and its text dropped, without committing it.
            if (txtInput.Visibility == Visibility.Visible)
            {
                HiddenTextBox();
            }
            // All annotations are discarded along with the selection.
            GetOperateManager().Clear();
            Invalidate();
        }

        /// <summary>
        /// Turns a finished stroke into a stored operation for the active tool. It does nothing if
        /// the stroke started outside the selection.
        /// </summary>
        private void SetUpDrawText(CPF.Drawing.Point point)
        {
            if (GetSelectionRect().Contains(mouseStartPos) == false)
            {
                return;
            }
            switch (drawLineState)
            {
                case DrawStyle.Rectangle:
                    GetOperateManager().AddOperate(OperateType.DrawRectangle, this.selBrush, UiResources.CreateNormalizedRect((int)mouseStartPos.X, (int)mouseStartPos.Y, (int)point.X, (int)point.Y));
                    break;
                case DrawStyle.Ellipse:
                    // DrawRect comes from the preview paint, so the stored ellipse is the last one
                    // shown on screen. It is then reset for the next ellipse.
                    GetOperateManager().AddOperate(OperateType.DrawEllipse, this.selBrush, DrawRect);
                    DrawRect = new CPF.Drawing.Rect();
                    break;
                case DrawStyle.Arrow:
                    CPF.Drawing.Point[] points = new CPF.Drawing.Point[] { mouseStartPos, point };
                    GetOperateManager().AddOperate(OperateType.DrawArrow, this.selBrush, points);
                    break;
                case DrawStyle.Text:
                    // Text does not store text yet. It opens the box over the dragged area and
                    // adds an operation with empty text for OnMouseDown to complete.
                    ShowTextBox();
                    // FromLTRB keeps the drag direction, and the conversion gives a positive
                    // rectangle of at least 1x1.
                    var textRectangle = ConvertToPositiveRectangle(System.Drawing.Rectangle.FromLTRB((int)mouseStartPos.X, (int)mouseStartPos.Y, (int)point.X, (int)point.Y));
                    //截图文本生成
                    var pointTextVal = string.Empty;
                    var txtfont = new CPF.Drawing.Font(StringDecryptor.GetStringAt(1692), 12, FontStyles.Regular);
                    DrawTextData textData = new DrawTextData(pointTextVal, txtfont, new CPF.Drawing.Rect(textRectangle.X, textRectangle.Y, textRectangle.Width, textRectangle.Height));
                    // This operation becomes the last one in the list, which is the one
                    // OnMouseDown looks for.
                    GetOperateManager().AddOperate(OperateType.DrawText, this.selBrush, textData);
                    break;
                case DrawStyle.Line:
                    // A freehand line needs at least two points. A click without movement leaves
                    // one point in pointList, which the release in OnMouseUp clears.
                    if (pointList.Count < 2)
                    {
                        return;
                    }
                    GetOperateManager().AddOperate(OperateType.DrawLine, this.selBrush, pointList.ToArray());
                    pointList.Clear();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Places and opens the text box at the dragged area, which must start inside the
        /// selection. The box is limited to the room between the start point and the selection's
        /// right and bottom edges.
        /// </summary>
        private void ShowTextBox()
        {
            if (GetSelectionRect().Contains(mouseStartPos))
            {
                var rect = UiResources.CreateNormalizedRect((int)mouseStartPos.X, (int)mouseStartPos.Y, (int)mouseCurrentPos.X, (int)mouseCurrentPos.Y);
                var realRect = new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
                // Shrinking by 1 on each side moves the box 1 px right and down from the drag
                // corner.
                realRect.Inflate(-1, -1);
                txtInput.FontSize = drawLineSize;
                // For a (100,100,400,300) selection and a start at (150,200), MaxWidth is 350 and
                // MaxHeight is 200.
                txtInput.MaxWidth = (GetSelectionRect().Width - (mouseStartPos.X - GetSelectionRect().X));
                txtInput.MaxHeight = (GetSelectionRect().Height - (mouseStartPos.Y - GetSelectionRect().Y));
                // The starting width is 120, or less when less room is left. fn_doTextWidth uses
                // this value as its threshold for growing.
                txtInputWidth = (int)(120f < txtInput.MaxWidth.Value ? 120f : txtInput.MaxWidth.Value);
                txtInput.Width = txtInputWidth;
                txtInput.Height = 22;
                // Placed by margin through a looked-up format string filled with X and Y.
                txtInput.Margin = (string.Format(StringDecryptor.GetStringAt(28352), realRect.X, realRect.Y));
                txtInput.Text = "";
                txtInput.Foreground = (sizeBorder.Background);
                txtInput.Visibility = (Visibility.Visible);
                txtInput.BorderThickness = new Thickness(1);
                txtInput.BorderType = (BorderType.BorderThickness);
                txtInput.BorderFill = (sizeBorder.Background);
                txtInput.Focus();
            }
        }
        /// <summary>
        /// 根据选区位置放置工具栏
        /// </summary>
        private void ChangeDraw()
        {
            // Places the toolbar. It goes below the selection if there is room, above it if not,
            // and in the screen's bottom-right corner otherwise. The choice is kept in
            // toolbarDockStyle for PlaceColorPanel.
            var selectedRect = GetSelectionRect();
            //屏幕大小
            var scrRect = new System.Drawing.Rectangle(0, 0, (int)this.Width.Value, (int)this.Height.Value);
            //选区位于屏幕左半部分时，工具栏与选区左边对齐
            if (scrRect.Width > (selectedRect.X + selectedRect.Width) * 2f)
            {
                // The left alignment applies when the selection's right edge is in the left half
                // of the screen. On 1920x1080 with a 380x40 toolbar and a (100,100,300,200)
                // selection, 800 < 1920, so the toolbar goes at left 100, top 302, docked Bottom.
                int left = (int)GetSelectionRect().X;
                int top = 0;
                // Below needs room for the toolbar plus a 2 px gap.
                if ((int)selectedRect.Bottom + (int)pnlDrawTool.Height.Value + 2 <= scrRect.Bottom)
                {
                    top = (int)selectedRect.Bottom + 2;
                    toolbarDockStyle = DrawToolsDockStyle.Bottom;
                }
                else if (selectedRect.Y - pnlDrawTool.Height.Value - 2f >= scrRect.Top)
                {
                    top = (int)(selectedRect.Y - pnlDrawTool.Height.Value - 2f);
                    toolbarDockStyle = DrawToolsDockStyle.Top;
                }
                else
                {
                    // Neither above nor below fits, so the toolbar sits 2 px inside the
                    // bottom-right corner of the screen.
                    top = scrRect.Height - (int)pnlDrawTool.Height.Value - 2;
                    left = scrRect.Width - (int)pnlDrawTool.Width.Value - 2;
                    toolbarDockStyle = DrawToolsDockStyle.BottomUp;
                }
                pnlDrawTool.Margin = (string.Format(StringDecryptor.GetStringAt(28352), left, top));
                pnlDrawTool.Visibility = (Visibility.Visible);
            }
            else//否则工具栏与选区右边对齐
            {
                // Right-aligned with the selection. For (1200,1000,500,70), left is 1700 - 380 =
                // 1320. Below does not fit, so top is 1000 - 42 = 958, docked Top.
                int left = (int)GetSelectionRect().X + (int)GetSelectionRect().Width - (int)pnlDrawTool.Width.Value;
                int top = 0;
                if (selectedRect.Bottom + pnlDrawTool.Height.Value + 2f <= scrRect.Bottom)
                {
                    top = (int)selectedRect.Bottom + 2;
                    toolbarDockStyle = DrawToolsDockStyle.Bottom;
                }
                else if (selectedRect.Y - pnlDrawTool.Height.Value - 2f >= scrRect.Top)
                {
                    top = (int)(selectedRect.Y - pnlDrawTool.Height.Value - 2f);
                    toolbarDockStyle = DrawToolsDockStyle.Top;
                }
                else
                {
                    top = scrRect.Height - (int)pnlDrawTool.Height.Value - 2;
                    left = scrRect.Width - (int)pnlDrawTool.Width.Value - 2;
                    toolbarDockStyle = DrawToolsDockStyle.BottomUp;
                }
                pnlDrawTool.Margin = (string.Format(StringDecryptor.GetStringAt(28352), left, top));
                pnlDrawTool.Visibility = (Visibility.Visible);
            }
        }
        /// <summary>
        /// 根据鼠标位置更新光标样式
        /// </summary>
        /// <param name="point"></param>
        private void UpdateCursorIcon(CPF.Drawing.Point point)
        {
            // Works out the grip under the pointer and sets the matching cursor. The grip is
            // cleared first, so leaving every grip gives None.
            SetActiveSizeGrip(SizeGrip.None);
            // Grip squares are checked before the interior, so a corner square that lies inside
            // the selection resizes instead of moving.
            foreach (var pair in GetSizeGripRects())
            {
                if (pair.Value.Contains(new System.Drawing.Point((int)point.X, (int)point.Y)))
                {
                    SetActiveSizeGrip(pair.Key);
                    break;
                }
            }
            // Inside the selection but on no grip, the whole selection moves.
            if (GetActiveSizeGrip() == SizeGrip.None)
            {
                if (GetSelectionRect().Contains(point))
                {
                    SetActiveSizeGrip(SizeGrip.All);
                }
            }
            // Opposite corners share a cursor, and so do opposite edges.
            switch (GetActiveSizeGrip())
            {
                case SizeGrip.TopLeft:
                case SizeGrip.BottomRight:
                    this.Cursor = (Cursor)Cursors.TopLeftCorner;
                    break;
                case SizeGrip.TopRight:
                case SizeGrip.BottomLeft:
                    this.Cursor = (Cursor)Cursors.TopRightCorner;
                    break;
                case SizeGrip.Top:
                case SizeGrip.Bottom:
                    this.Cursor = (Cursor)Cursors.Cross;
                    break;
                case SizeGrip.Left:
                case SizeGrip.Right:
                    this.Cursor = (Cursor)Cursors.RightSide;
                    break;
                case SizeGrip.All:
                    this.Cursor = (Cursor)Cursors.SizeAll;
                    break;
                default:
                    this.Cursor = SelectCursor;
                    break;
            }
        }
        /// <summary>
        /// 字号选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onDrawTestFont_MouseClick(object sender, EventArgs e)
        {
            // Maps the combo index to the text font size: 0 gives 12, 1 gives 17, and any other
            // index gives 22.
            ComboBox thermojectComboBox = (ComboBox)sender;
            var thermojectOBJ = thermojectComboBox.SelectedItems;

            if (thermojectComboBox.SelectedIndex == 0)
            {
                drawLineSize = 12;
            }
            else if (thermojectComboBox.SelectedIndex == 1)
            {
                drawLineSize = 17;
            }
            else
            {
                drawLineSize = 22;
            }
        }

        /// <summary>
        /// 拖动控制点调整或移动选区
        /// </summary>
        /// <param name="point"></param>
        private void ResizeSelection(CPF.Drawing.Point point)
        {
            // Starts from selectRectTemp, the last rectangle before normalizing, and from
            // mouseStartPos, the point of the previous move. Each call applies only the change
            // since the last move.
            System.Drawing.Rectangle rect = selectRectTemp;
            int left = rect.Left;
            int top = rect.Top;
            int right = rect.Right;
            int bottom = rect.Bottom;
            bool moved = false;
            switch (GetActiveSizeGrip())
            {
                case SizeGrip.All:
                    // Moving shifts the rectangle by the pointer's step. From a (100,100,200,100)
                    // base, a step from (150,150) to (160,145) gives (110,95,200,100).
                    rect.Offset((int)point.X - (int)mouseStartPos.X, (int)point.Y - (int)mouseStartPos.Y);
                    moved = true;
                    break;
                case SizeGrip.TopLeft:
                    left = (int)point.X;
                    top = (int)point.Y;
                    break;
                case SizeGrip.TopRight:
                    right = (int)point.X;
                    top = (int)point.Y;
                    break;
                case SizeGrip.BottomLeft:
                    left = (int)point.X;
                    bottom = (int)point.Y;
                    break;
                case SizeGrip.BottomRight:
                    right = (int)point.X;
                    bottom = (int)point.Y;
                    break;
                case SizeGrip.Top:
                    top = (int)point.Y;
                    break;
                case SizeGrip.Bottom:
                    bottom = (int)point.Y;
                    break;
                case SizeGrip.Left:
                    left = (int)point.X;
                    break;
                case SizeGrip.Right:
                    right = (int)point.X;
                    break;
            }
            // When an edge or corner is dragged, the rectangle is rebuilt from the four edges.
            // Dragging the left edge past the right edge gives a negative width here. It is kept
            // for the next step, and the selection gets the normalized rectangle.
            if (!moved)
            {
                rect.X = left;
                rect.Y = top;
                rect.Width = right - left;
                rect.Height = bottom - top;
            }
            // The next move measures from this point, and the base keeps any edge that crossed
            // over.
            mouseStartPos = point;
            selectRectTemp = rect;
            // Dragging the Right grip of (100,100,200,100) to X 50 gives width -50 in the base,
            // and the selection becomes (50,100,50,100).
            rect = ConvertToPositiveRectangle(rect);
            SetSelectionRect(new Rect(rect.X, rect.Y, rect.Width, rect.Height));
        }

        /// <summary>
        /// Turns a rectangle with a negative width or height into a positive one with the same
        /// corners. Each size becomes at least 1.
        /// </summary>
        private System.Drawing.Rectangle ConvertToPositiveRectangle(System.Drawing.Rectangle rectangle)
        {
            System.Drawing.Rectangle rect = rectangle;
            // Min of the two edges picks the real left and top. For example, (300,200,-100,-50)
            // becomes (200,150,100,50).
            int left = Math.Min(rect.X, rect.Right);
            int top = Math.Min(rect.Y, rect.Bottom);
            rect.X = left;
            rect.Y = top;
            // A zero width or height becomes 1, so a click without a drag still gives a 1x1
            // rectangle.
            rect.Width = Math.Max(1, Math.Abs(rect.Width));
            rect.Height = Math.Max(1, Math.Abs(rect.Height));
            return rect;
        }

        private Rect MouseMoveCordinates(CPF.Drawing.Point point)
        {
            // The raw rectangle keeps the drag direction, so its width or height may be negative
            // while the user drags up or left. The release that fixes the region normalizes this
            // field before ResizeSelection starts from it.
            selectRectTemp = System.Drawing.Rectangle.FromLTRB((int)mouseStartPos.X, (int)mouseStartPos.Y, (int)point.X, (int)point.Y);
            // The normalized copy is returned as the visible selection, and the raw one stays in
            // selectRectTemp.
            System.Drawing.Rectangle rect = ConvertToPositiveRectangle(selectRectTemp);
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Also clears the text, so anything that needs the typed text must read it first.
        /// </summary>
        private void HiddenTextBox()
        {
            txtInput.Visibility = Visibility.Collapsed;
            txtInput.Text = string.Empty;
        }

        /// <summary>
        /// Collapses the toolbar, turns off the active tool and hides the colour panel. OnMouseDown
        /// calls it before a grip drag, so drawing stops during a move.
        /// </summary>
        private void HiddenDrawToolBar()
        {
            pnlDrawTool.Visibility = Visibility.Collapsed;
            drawLineState = DrawStyle.None;
            hideOldToolbar();
        }

        /// <summary>
        /// 隐藏颜色面板
        /// </summary>
        private void hideOldToolbar()
        {
            if (pnlCanvasInput.Visibility == Visibility.Visible)
            {
                pnlCanvasInput.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 生成选区的控制点区域
        /// </summary>
        private void CreateDrawLineDic()
        {
            // Builds eight 5x5 grip squares centred on the corners and edge midpoints of the
            // selection.
            var rect = GetSelectionRect();
            int left = (int)rect.X;
            int top = (int)rect.Y;
            // Despite their names, right and bottom hold the horizontal and vertical midpoints.
            // For (100,100,200,100) they are 200 and 150.
            int right = left + (int)rect.Width / 2;
            int bottom = top + (int)rect.Height / 2;
            Dictionary<SizeGrip, System.Drawing.Rectangle> dics = GetSizeGripRects();
            // Clearing first keeps the Add calls below from meeting an existing key.
            dics.Clear();
            // Offsetting by 2 centres each square on its point. With the example above, TopLeft is
            // (98,98,5,5) and Right is (298,148,5,5).
            dics.Add(SizeGrip.TopLeft, new System.Drawing.Rectangle(left - 2, top - 2, 5, 5));
            dics.Add(SizeGrip.TopRight, new System.Drawing.Rectangle((int)rect.Right - 2, top - 2, 5, 5));
            dics.Add(SizeGrip.BottomLeft, new System.Drawing.Rectangle(left - 2, (int)rect.Bottom - 2, 5, 5));
            dics.Add(SizeGrip.BottomRight, new System.Drawing.Rectangle((int)rect.Right - 2, (int)rect.Bottom - 2, 5, 5));
            dics.Add(SizeGrip.Top, new System.Drawing.Rectangle(right - 2, top - 2, 5, 5));
            dics.Add(SizeGrip.Bottom, new System.Drawing.Rectangle(right - 2, (int)rect.Bottom - 2, 5, 5));
            dics.Add(SizeGrip.Left, new System.Drawing.Rectangle(left - 2, bottom - 2, 5, 5));
            dics.Add(SizeGrip.Right, new System.Drawing.Rectangle((int)rect.Right - 2, bottom - 2, 5, 5));
        }

        private void ShowToolBar(Boolean Show)
        {
        }

        private void TxtInput_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 截取选区图像并完成截图
        /// </summary>
        private void CopyToClipboard()
        {
            // Selections below 18 px in either direction show a message and close the window.
            if (GetSelectionRect().Width < 18 || GetSelectionRect().Height < 18)
            {
                UiResources.ShowMessage(StringDecryptor.GetStringAt(28382), StringDecryptor.GetStringAt(1522));
                screen.Close();
            }
            else
            {
                // The saved image is the selection itself. For example, a 200x100 selection gives a
                // 200x100 bitmap taken from (X, Y).
                Bitmap bit = new Bitmap((int)GetSelectionRect().Width, (int)GetSelectionRect().Height);
                // Copies the selected area from a fresh screenshot into the bitmap. The target is
                // at 0,0 and the source is at the selection's X and Y, at the same size.
                DrawingContext g1 = DrawingContext.FromBitmap(bit);
                Bitmap img = screen.Screen.Screenshot();
                g1.DrawImage(img, new Rect(0, 0, bit.Width, bit.Height), new Rect(GetSelectionRect().X, GetSelectionRect().Y, bit.Width, bit.Height), 1f);
                g1.Dispose();
                // The window receives the bitmap and a result string before it closes.
                screen.cutBit = bit;
                screen.DialogResult = StringDecryptor.GetStringAt(26650);
                screen.Close();
            }
        }

        /// <summary>
        /// 显示颜色面板
        /// </summary>
        private void ShowColorPanel()
        {
            // Opens the colour panel for the tool just chosen. It reads currPageName, so the click
            // handler sets that name first.
            pnlCanvasInput.Visibility = Visibility.Visible;
            // The size combo shows only for the tool whose tag selects DrawStyle.Text in
            // pnlAction_MouseClick. Other tools show the colour border instead.
            if (currPageName != StringDecryptor.GetStringAt(4876))
            {
                cboLineStyle.Visibility = Visibility.Collapsed;
                sizeBorder.Visibility = Visibility.Visible;
            }
            else
            {
                cboLineStyle.Visibility = Visibility.Visible;
                sizeBorder.Visibility = Visibility.Collapsed;
            }
            PlaceColorPanel();
            // Picking a tool drops any grip left from hovering, so the next press draws instead of
            // resizing.
            if (GetActiveSizeGrip() != SizeGrip.None)
            {
                SetActiveSizeGrip(SizeGrip.None);
            }
        }

        /// <summary>
        /// 根据工具栏位置放置颜色面板
        /// </summary>
        private void PlaceColorPanel()
        {
            int left = 0;
            int top = 0;
            // Starts from the toolbar's screen position and size.
            CPF.Drawing.Point location = pnlDrawTool.PointToScreen(new CPF.Drawing.Point(0, 0));
            CPF.Drawing.Size size = new CPF.Drawing.Size((int)pnlDrawTool.Width.Value, (int)pnlDrawTool.Height.Value);
            Rect toolRect = new Rect(location, size);
            // Top and BottomUp put the panel 2 px above the toolbar, and Bottom puts it 2 px
            // below. For a Bottom toolbar at Y 302 and 40 px tall, the panel goes at 344.
            switch (toolbarDockStyle)
            {
                case DrawToolsDockStyle.Top:
                case DrawToolsDockStyle.BottomUp:
                    left = (int)toolRect.X;
                    top = (int)(toolRect.Y - pnlCanvasInput.Height.Value - 2f);
                    break;
                case DrawToolsDockStyle.Bottom:
                    left = (int)toolRect.X;
                    top = (int)toolRect.Bottom + 2;
                    break;
            }
            pnlCanvasInput.Margin = string.Format(StringDecryptor.GetStringAt(28352), left, top);
            pnlCanvasInput.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// True for five looked-up tags. The same five strings select the five drawing tools in
        /// pnlAction_MouseClick.
        /// </summary>
        private bool IsPresetColorTag(string tag)
        {
            return tag == StringDecryptor.GetStringAt(4528)
                || tag == StringDecryptor.GetStringAt(7584)
                || tag == StringDecryptor.GetStringAt(4876)
                || tag == StringDecryptor.GetStringAt(6070)
                || tag == StringDecryptor.GetStringAt(8558);
        }

        /// <summary>
        /// Shows the hover mark on a colour button. A repeat enter on the same button does nothing.
        /// </summary>
        void BrushTool_MouseEnter(object sender, MouseEventArgs e)
        {
            Button currentBtt = (Button)sender;
            string tag = currentBtt.Tag.ToString();
            Border colorMark = (Border)currentBtt.Content;
            if (tag == oldDrawIcon)
                return;
            colorMark.Visibility = Visibility.Visible;
            // Other tags get a light gray framed mark, and the hover is recorded under the
            // looked-up 6000 string instead of the tag.
            if (IsPresetColorTag(tag))
            {
                oldDrawIcon = tag;
            }
            else
            {
                colorMark.Background = CPF.Drawing.Color.FromRgb(227, 227, 227);
                colorMark.BorderThickness = new Thickness(1);
                oldDrawIcon = StringDecryptor.GetStringAt(6000);
            }
        }

        /// <summary>
        /// 设置当前选择的画笔颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BrushTool_MouseClick(object sender, MouseEventArgs e)
        {
            // Selects a colour. The mark moves from the old button to the new one, and the
            // button's background becomes the pen colour through the colour border.
            Button currentBtt = (Button)sender;
            string tag = currentBtt.Tag.ToString();
            //只要是当前点击的按钮则不进行操作
            if (tag == oldLineSizeTableIcon)
                return;
            // bttCurrentDrawLineDic is never null here, because OnInitialized sets it to the first
            // colour button.
            Border oldMark = (Border)bttCurrentDrawLineDic.Content;
            oldMark.Visibility = Visibility.Collapsed;
            Border colorMark = (Border)currentBtt.Content;
            colorMark.Visibility = Visibility.Visible;
            if (IsPresetColorTag(tag))
            {
                oldLineSizeTableIcon = tag;
            }
            else
            {
                oldLineSizeTableIcon = StringDecryptor.GetStringAt(6000);
            }
            // selBrush and the text box colour read this border, so the new colour applies to the
            // next stroke or text.
            sizeBorder.Background = currentBtt.Background;
            bttCurrentDrawLineDic = currentBtt;
            oldDrawIcon = string.Empty;
        }

        /// <summary>
        /// Hides the hover mark when the pointer leaves, except on the selected colour, whose mark
        /// must stay.
        /// </summary>
        void BrushTool_MouseLeave(object sender, MouseEventArgs e)
        {
            Button currentBtt = (Button)sender;
            string tag = currentBtt.Tag.ToString();
            // The selected colour keeps its mark, so leaving it changes nothing.
            if (bttCurrentDrawLineDic.Tag.ToString() == tag)
                return;
            Border colorMark = (Border)currentBtt.Content;
            colorMark.Visibility = Visibility.Collapsed;
            // For tags outside the preset five, a selected button with the looked-up 6000 tag is
            // redrawn with a white background and a 1 px border.
            if (!IsPresetColorTag(tag))
            {
                if (bttCurrentDrawLineDic.Tag.ToString() == StringDecryptor.GetStringAt(6000))
                {
                    bttCurrentDrawLineDic.BorderThickness = new Thickness(1);
                    bttCurrentDrawLineDic.Background = CPF.Drawing.Color.White;
                }
            }
            oldLineSizeTableIcon = string.Empty;
            oldDrawIcon = string.Empty;
        }

        /// <summary>
        /// Shows the hover image of a toolbar button. Buttons already hovered or selected are
        /// skipped, so their image is not replaced.
        /// </summary>
        void pnlAction_MouseEnter(object sender, MouseEventArgs e)
        {
            Button currentButton = (Button)sender;
            var computeIcpnName = currentButton.Tag.ToString();
            // oldPageName guards against repeat enters, and currPageName keeps the selected image
            // in place.
            if (computeIcpnName == oldPageName || computeIcpnName == currPageName)
                return;
            Picture pic = currentButton.Content as Picture;
            if (computeIcpnName == StringDecryptor.GetStringAt(4528))
            {
                pic.Source = StringDecryptor.GetStringAt(28428);
                oldPageName = StringDecryptor.GetStringAt(4528);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(7584))
            {
                pic.Source = StringDecryptor.GetStringAt(28548);
                oldPageName = StringDecryptor.GetStringAt(7584);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(4876))
            {
                pic.Source = StringDecryptor.GetStringAt(28670);
                oldPageName = StringDecryptor.GetStringAt(4876);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(6070))
            {
                pic.Source = StringDecryptor.GetStringAt(28790);
                oldPageName = StringDecryptor.GetStringAt(6070);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(8558))
            {
                pic.Source = StringDecryptor.GetStringAt(28912);
                oldPageName = StringDecryptor.GetStringAt(8558);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(6000))
            {
                pic.Source = StringDecryptor.GetStringAt(27464);
                oldPageName = StringDecryptor.GetStringAt(6000);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(28422))
            {
                pic.Source = StringDecryptor.GetStringAt(29030);
                oldPageName = StringDecryptor.GetStringAt(28422);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(16930))
            {
                pic.Source = StringDecryptor.GetStringAt(27726);
                oldPageName = StringDecryptor.GetStringAt(16930);
            }
            else
            {
                // Any other tag gets the last hover image, and oldPageName is recorded under a
                // separate looked-up string.
                pic.Source = StringDecryptor.GetStringAt(27864);
                oldPageName = StringDecryptor.GetStringAt(29158);
            }
        }

        /// <summary>
        /// Runs a toolbar button. It can switch tool, undo, save, cancel or finish. It is async
        /// void because saving waits on the file dialog.
        /// </summary>
        async void pnlAction_MouseClick(object sender, MouseEventArgs e)
        {
            Button currentButton = (Button)sender;
            var computeIcpnName = currentButton.Tag.ToString();
            //只要是当前点击的按钮则不进行操作
            if (computeIcpnName == currPageName && currPageName != StringDecryptor.GetStringAt(6000))
                return;
            // The previous button gets its normal image back. The mapping matches the images given
            // in CreateToolButton.
            if (bttarrow != null)
            {
                Picture oldPic = bttarrow.Content as Picture;
                string oldName = currPageName;
                if (oldName == StringDecryptor.GetStringAt(4528))
                {
                    oldPic.Source = StringDecryptor.GetStringAt(26780);
                }
                else if (oldName == StringDecryptor.GetStringAt(7584))
                {
                    oldPic.Source = StringDecryptor.GetStringAt(26918);
                }
                else if (oldName == StringDecryptor.GetStringAt(4876))
                {
                    oldPic.Source = StringDecryptor.GetStringAt(27056);
                }
                else if (oldName == StringDecryptor.GetStringAt(6070))
                {
                    oldPic.Source = StringDecryptor.GetStringAt(27194);
                }
                else if (oldName == StringDecryptor.GetStringAt(8558))
                {
                    oldPic.Source = StringDecryptor.GetStringAt(27330);
                }
                else if (oldName == StringDecryptor.GetStringAt(28422))
                {
                    oldPic.Source = StringDecryptor.GetStringAt(27600);
                }
            }
            Picture pic = currentButton.Content as Picture;
            // The five tool branches set currPageName before ShowColorPanel, which reads it to
            // choose between the size combo and the colour border. Each branch then sets
            // drawLineState.
            if (computeIcpnName == StringDecryptor.GetStringAt(4528))
            {
                pic.Source = StringDecryptor.GetStringAt(51058);
                currPageName = StringDecryptor.GetStringAt(4528);
                ShowColorPanel();
                drawLineState = DrawStyle.Rectangle;
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(7584))
            {
                pic.Source = StringDecryptor.GetStringAt(51178);
                currPageName = StringDecryptor.GetStringAt(7584);
                ShowColorPanel();
                drawLineState = DrawStyle.Ellipse;
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(4876))
            {
                pic.Source = StringDecryptor.GetStringAt(51300);
                currPageName = StringDecryptor.GetStringAt(4876);
                ShowColorPanel();
                drawLineState = DrawStyle.Text;
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(6070))
            {
                pic.Source = StringDecryptor.GetStringAt(51420);
                currPageName = StringDecryptor.GetStringAt(6070);
                ShowColorPanel();
                drawLineState = DrawStyle.Arrow;
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(8558))
            {
                pic.Source = StringDecryptor.GetStringAt(51542);
                currPageName = StringDecryptor.GetStringAt(8558);
                ShowColorPanel();
                drawLineState = DrawStyle.Line;
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(6000))
            {
                pic.Source = StringDecryptor.GetStringAt(27464);
                currPageName = StringDecryptor.GetStringAt(6000);
                // The undo branch skips the test at the top, so repeated clicks keep removing
                // operations.
                hideOldToolbar();
                OnUndoESCKeyDown();
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(28422))
            {
                // The save branch first checks that the selection is big enough.
                var captureRect = GetSelectionRect();
                // Saving follows the same 18 px minimum as finishing the capture.
                if (captureRect.Width < 18 || captureRect.Height < 18)
                {
                    //截图小于18不允许截图
                    UiResources.ShowMessage(StringDecryptor.GetStringAt(28382), StringDecryptor.GetStringAt(1522));
                    AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(51660));
                    screen.DialogResult = StringDecryptor.GetStringAt(26666);
                    AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(51674));
                    screen.Close();
                    AvatarCache.GetLogger().LogWithTime(StringDecryptor.GetStringAt(51688));
                    return;
                }
                // The selection frame and grips stop painting before the dialog opens. A cancelled
                // dialog returns with them still hidden and the window still open.
                isDrawLine = false;
                InvalidateArrange();
                pic.Source = StringDecryptor.GetStringAt(51702);
                currPageName = StringDecryptor.GetStringAt(28422);
                hideOldToolbar();
                // ConfigureAwait(true) keeps the code after the dialog, which draws, saves and
                // closes the window, on the UI thread. The file name is the current tick count, so
                // repeated saves get different default names.
                string filePath = await ResourceDialogs.ShowSaveFileDialog((Window)this.Root, StringDecryptor.GetStringAt(30586), DateTime.Now.Ticks.ToString() + StringDecryptor.GetStringAt(912)).ConfigureAwait(true);
                if (string.IsNullOrEmpty(filePath))
                    return;
                // The selected area is copied from a fresh screenshot, the same way as in
                // CopyToClipboard, and written to the chosen path.
                Bitmap bit = new Bitmap((int)GetSelectionRect().Width, (int)GetSelectionRect().Height);
                // 左上角所在的坐标点
                DrawingContext g1 = DrawingContext.FromBitmap(bit);
                Bitmap img = screen.Screen.Screenshot();
                g1.DrawImage(img, new Rect(0, 0, bit.Width, bit.Height), new Rect(GetSelectionRect().X, GetSelectionRect().Y, bit.Width, bit.Height), 1f);
                g1.Dispose();
                ControlExtensions.SaveToFile(bit, filePath);
                screen.DialogResult = StringDecryptor.GetStringAt(26666);
                screen.Close();
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(16930))
            {
                // This branch closes through CloseWindow instead of Close, with no bitmap and no
                // result set.
                screen.CloseWindow();
            }
            else
            {
                // Any other tag, the last button, hides the frame and the colour panel and ends
                // through CopyToClipboard.
                isDrawLine = false;
                InvalidateArrange();
                hideOldToolbar();
                CopyToClipboard();
            }
            // Hover state is cleared, and this button becomes the one whose image is put back on
            // the next click.
            oldPageName = string.Empty;
            bttarrow = currentButton;
        }

        /// <summary>
        /// Puts back a toolbar button's normal image when the pointer leaves, unless it is the
        /// selected button. The images are the ones CreateToolButton assigned.
        /// </summary>
        void pnlAction_MouseLeave(object sender, MouseEventArgs e)
        {
            Button currentButton = (Button)sender;
            var computeIcpnName = currentButton.Tag.ToString();
            // The selected button keeps its selected image.
            if (computeIcpnName == currPageName)
                return;
            Picture pic = currentButton.Content as Picture;
            if (computeIcpnName == StringDecryptor.GetStringAt(4528))
            {
                pic.Source = StringDecryptor.GetStringAt(26780);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(7584))
            {
                pic.Source = StringDecryptor.GetStringAt(26918);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(4876))
            {
                pic.Source = StringDecryptor.GetStringAt(27056);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(6070))
            {
                pic.Source = StringDecryptor.GetStringAt(27194);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(8558))
            {
                pic.Source = StringDecryptor.GetStringAt(27330);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(6000))
            {
                pic.Source = StringDecryptor.GetStringAt(27464);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(28422))
            {
                pic.Source = StringDecryptor.GetStringAt(27600);
            }
            else if (computeIcpnName == StringDecryptor.GetStringAt(16930))
            {
                pic.Source = StringDecryptor.GetStringAt(27726);
            }
            else
            {
                pic.Source = StringDecryptor.GetStringAt(27864);
            }
            oldPageName = string.Empty;
        }
    }
}
