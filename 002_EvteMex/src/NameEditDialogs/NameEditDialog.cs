/*
 * Shows a borderless dialog that asks for a folder name, either to create one or to rename an
 * existing one. The constructor keeps the label and the starting name. InitializeComponent builds
 * the title bar, text box and buttons once, then looks up the text box by its name "Path". Confirm
 * reads that box and sets DialogResult, which GetEnteredName's caller can check before reading the
 * name.
 */
using BaseWindows;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Shapes;
using CPF.Styling;
using Dialogs3;
using Imaging;
using System.Runtime.CompilerServices;
using Button = CPF.Controls.Button;
using Panel = CPF.Controls.Panel;
using TextBox = CPF.Controls.TextBox;
using Thickness = CPF.Thickness;

namespace NameEditDialogs
{
    // 无边框对话框
    class NameEditDialog : FocusingWindow
    {
        private TextBox nameTextBox;

        private string initialName; // 初始值
        private string enteredName;
        private string itemLabel; // 提示信息
        private bool isCreating;
        private volatile bool initialized;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetEnteredName() => enteredName;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NameEditDialog(string label = "名称", string name = null)
        {
            initialName = "";
            enteredName = "";
            itemLabel = "";
            isCreating = false;
            initialized = false;
            itemLabel = label;
            // A null or empty name means creating; initialName then stays "", so confirming an
            // empty box counts as unchanged.
            if (string.IsNullOrEmpty(name))
            {
                isCreating = true;
            }
            else
            {
                isCreating = false;
                initialName = name;
                ControlExtensions.SelectAllText(nameTextBox);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            ViewFill viewFill = Color.White;
            ViewFill viewFill2 = Color.Black;
            base.Title = isCreating ? "创建文件夹 " + itemLabel : "编辑文件夹名称 " + itemLabel;
            Width = 320f;
            Height = 136f;
            base.Background = null;
            UIElementCollection children = base.Children;
            Panel panel = new Panel
            {
                BorderFill = Color.Blue
            };
            float num = 2f; float arg = 2f; float arg2 = 2f; float arg3 = 2f;
            panel.BorderThickness = new CPF.Thickness(num, arg, arg2, arg3);
            panel.BorderType = BorderType.BorderThickness;
            panel.ClipToBounds = true;
            panel.Background = Color.White;
            panel.MarginRight = 0f;
            panel.Width = 320f;
            panel.Height = 320f;
            UIElementCollection children2 = panel.Children;
            Panel panel2 = new Panel();
            panel2.Height = 30f;
            panel2.Width = 320f;
            panel2.Background = Color.Blue;
            panel2.MarginTop = 0f;
            panel2.Children.Add(new Picture
            {
                MarginTop = 0f,
                MarginLeft = 0f,
                Width = 24f,
                Height = 24f,
                Source = "btImage"
            });
            panel2.Children.Add(new TextBlock
            {
                MarginTop = 4f,
                MarginLeft = 24f,
                Text = base.Title
            });
            UIElementCollection children3 = panel2.Children;
            Panel panel3 = new Panel
            {
                MarginRight = 3f,
                MarginTop = -3f,
                Name = "btRun",
                ToolTip = "关闭",
                Width = 30f,
                Height = 30f
            };
            UIElementCollection children4 = panel3.Children;
            CPF.Shapes.Line line = new CPF.Shapes.Line
            {
                MarginTop = 8f,
                MarginLeft = 8f
            };
            float num2 = 1f; float endY = 1f;
            line.StartPoint = new CPF.Drawing.Point(num2, endY);
            float num3 = 14f; float endY2 = 13f;
            line.EndPoint = new CPF.Drawing.Point(num3, endY2);
            line.StrokeStyle = "Solid";
            line.IsAntiAlias = true;
            line.StrokeFill = viewFill;
            children4.Add(line);
            UIElementCollection children5 = panel3.Children;
            CPF.Shapes.Line line2 = new CPF.Shapes.Line
            {
                MarginTop = 8f,
                MarginLeft = 8f
            };
            float num4 = 14f; float endY3 = 1f;
            line2.StartPoint = new CPF.Drawing.Point(num4, endY3);
            float num5 = 1f; float endY4 = 13f;
            line2.EndPoint = new CPF.Drawing.Point(num5, endY4);
            line2.StrokeStyle = "Solid";
            line2.IsAntiAlias = true;
            line2.StrokeFill = viewFill;
            children5.Add(line2);
            panel3.Commands.Add("Click", CloseButton_SetResult);
            panel3.Commands.Add("Click", CloseButton_Close);
            panel3.Triggers.Add(new Trigger("IsMouseOver", Relation.Me, null)
            {
                Setters = 
                {
                    { "Background", viewFill2 }
                }
            });
            children3.Add(panel3);
            panel2.Commands.Add("Click", TitleBar_DragMove);
            children2.Add(panel2);
            UIElementCollection children6 = panel.Children;
            Panel panel4 = new Panel
            {
                Width = 320f,
                Height = 106f,
                MarginBottom = 0f,
                Background = Color.White
            };
            panel4.Children.Add(new TextBlock
            {
                MarginLeft = 20f,
                MarginTop = 11f,
                Text = string.Format("请输入 {0} 名称：", itemLabel)
            });
            UIElementCollection children7 = panel4.Children;
            CPF.Controls.TextBox textBox = new CPF.Controls.TextBox
            {
                Classes = "normalInput",
                Name = "Path",
                PresenterFor = this,
                Text = initialName,
                MarginLeft = 20f,
                MarginTop = 33f,
                Width = 280f,
                Height = 28,
                BorderFill = viewFill2
            };
            float num6 = 1f; float arg4 = 1f; float arg5 = 1f; float arg6 = 1f;
            textBox.BorderThickness = new CPF.Thickness(num6, arg4, arg5, arg6);
            textBox.BorderType = BorderType.BorderThickness;
            children7.Add(textBox);
            UIElementCollection children8 = panel4.Children;
            CPF.Controls.Button button = new CPF.Controls.Button();
            button.Classes = "blueButton";
            button.MarginLeft = 161f;
            button.MarginTop = 72f;
            button.Width = 64f;
            button.Height = 26f;
            button.BorderFill = viewFill2;
            float num7 = 1f; float arg7 = 1f; float arg8 = 1f; float arg9 = 1f;
            button.BorderThickness = new CPF.Thickness(num7, arg7, arg8, arg9);
            button.BorderType = BorderType.BorderThickness;
            button.Content = "确定";
            button.Background = viewFill;
            button.Commands.Add("Click", ConfirmCommand);
            children8.Add(button);
            UIElementCollection children9 = panel4.Children;
            CPF.Controls.Button button2 = new CPF.Controls.Button();
            button2.Classes = "blueButton";
            button2.MarginLeft = 232f;
            button2.MarginTop = 72f;
            button2.Width = 64f;
            button2.Height = 26f;
            button2.BorderFill = viewFill2;
            float num8 = 1f; float arg10 = 1f; float arg11 = 1f; float arg12 = 1f;
            button2.BorderThickness = new CPF.Thickness(num8, arg10, arg11, arg12);
            button2.BorderType = BorderType.BorderThickness;
            button2.Content = "取消";
            button2.Background = viewFill;
            button2.Commands.Add("Click", CancelCommand);
            children9.Add(button2);
            children6.Add(panel4);
            children.Add(panel);
            LoadStyleFile(string.Format("Styles\\{0}.css", "Main"), false);
            if (!base.DesignMode)
            {
                nameTextBox = FindPresenterByName<CPF.Controls.TextBox>("Path");
                // The box exists only from here on: the name to edit is selected now.
                ControlExtensions.SelectAllText(nameTextBox);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Confirm()
        {
            // Example: " a/b " trims to "a/b" and gets the message with DialogResult left unset;
            // an unchanged name such as "docs" gives false.
            enteredName = nameTextBox.Text.Trim();
            if (enteredName == initialName)
            {
                base.DialogResult = false;
            }
            else
            {
                if (!enteredName.Contains("\\") && !enteredName.Contains("/"))
                {
                    base.DialogResult = true;
                    return;
                }
                Notifier.ShowMessage("名称中不能包含 \\ 或 /");
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Cancel()
        {
            base.DialogResult = false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseButton_SetResult(CpfObject e, object g)
        {
            base.DialogResult = false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CloseButton_Close(CpfObject e, object g)
        {
            ((RoutedEventArgs)(g as MouseButtonEventArgs)).Handled = true;
            Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TitleBar_DragMove(CpfObject e, object g)
        {
            DragMove();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelCommand(CpfObject e, object g)
        {
            Cancel();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfirmCommand(CpfObject e, object g)
        {
            Confirm();
        }
    }
}
