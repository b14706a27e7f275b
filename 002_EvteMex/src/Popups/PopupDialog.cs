/*
 * Shows a message popup over a window and defines a button that places its text beside an icon.
 * PopupDialog's constructor adds a full-size overlay and then itself to the owner window and
 * animates both in. Close runs the reverse animations, whose completion callbacks remove the two
 * controls. IconButton shows text left or right of an image presenter.
 */
using CPF;
using CPF.Animation;
using CPF.Controls;
using CPF.Design;
using IconControls;
using EvteMex.Flat.Linux.Controls;
using Resources;
using System;
using System.Linq.Expressions;

namespace Popups
{
    [DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    internal class PopupDialog : Control
    {
        private string message;

        private Window ownerWindow;

        private Control overlay;

        public PopupDialog(Window window, string message)
        {
            this.message = message;
             ownerWindow = window;
             overlay = new Control
            {
                Size = SizeField.Fill,
                ZIndex = 100,
                Background = (ViewFill)StringDecryptor.GetStringAt(34774)
            };
             window.Children.Add(overlay);
             window.Children.Add(this);
             overlay.TransitionValue((Control e) => e.Background, (ViewFill)StringDecryptor.GetStringAt(34802), TimeSpan.FromSeconds(0.3), null, AnimateMode.Linear);
             // Slides the dialog down to a top margin of 100 over 0.3 seconds with an ease-out
             // curve, while the overlay fill fades at the same time.
             this.TransitionValue((PopupDialog e) => e.MarginTop, (FloatField)100, TimeSpan.FromSeconds(0.3), new PowerEase(), AnimateMode.EaseOut);
            overlay.MouseDown += Overlay_MouseDown;           
        }

        /// <summary>
        /// Pressing the overlay drags the owner window; it does not close the popup.
        /// </summary>
        private void Overlay_MouseDown(object sender, CPF.Input.MouseButtonEventArgs e)
        {
            ownerWindow.DragMove();
        }

        protected override void InitializeComponent()
        {
            base.IsAntiAlias = true;
            base.CornerRadius = (CornerRadius)StringDecryptor.GetStringAt(20780);
            MarginTop = 0;
            Height = 164.8f;
            Width = 275.2f;
            base.Background = (ViewFill)StringDecryptor.GetStringAt(3522);
            base.ZIndex = 100;
            base.Children.Add(new TextBlock
            {
                MarginRight = 9f,
                MarginTop = 8.1f,
                Text = string.Empty,
                FontSize = 18f,
                Classes = ("NoInnerPadding"),
                Commands = 
                {
                    {
                       
                        "Close",
                        new Action<CpfObject, object>(CloseText_Command)
                    }
                },
                Triggers = 
                {
                    {
                         
                        StringDecryptor.GetStringAt(7590),
                        Relation.Me,
                        null,
                        (StringDecryptor.GetStringAt(34870), (object)StringDecryptor.GetStringAt(34894))
                    }
                }
            });

            base.Children.Add(new IconButton
            {
                MarginRight = 86.3f,
                MarginBottom = 10.1f,
                Content = "登录",
                Width = 54.3f,
                Height = 25.9f,
                Commands = 
                {
                    {
                         
                        "Click",
                        new Action<CpfObject, object>(LoginButton_Click)
                    }
                }
            });
            base.Children.Add(new IconButton
            {
                MarginBottom = 10.1f,
                MarginRight = 21.1f,
                Classes = ("Error"),
                Content = "退出",
                Width = 53.5f,
                Height = 25.9f,
                Commands = 
                {
                    {
                         
                        "Click",
                        new Action<CpfObject, object>(ExitButton_Click)
                    }
                }
            });
            base.Children.Add(new TextBlock
            {
                FontSize = 14f,
                Text = message
            });
            base.Children.Add(new TextBlock
            {
                FontSize = 16f,
                MarginLeft = 12.6f,
                MarginTop = 9.6f,
                Text = "服务器说:"
            });
        }

        /// <summary>
        /// Each animation removes its own control when it finishes, so the overlay and the dialog
        /// leave the window separately after 0.3 seconds.
        /// </summary>
        public void Close()
        {
            overlay.TransitionValue((Control e) => e.Background, (ViewFill)StringDecryptor.GetStringAt(34936), TimeSpan.FromSeconds(0.3), null, AnimateMode.Linear, new Action(RemoveOverlay));

            this.TransitionValue((PopupDialog e) => e.MarginTop, (FloatField)(-100), TimeSpan.FromSeconds(0.3), new PowerEase(), AnimateMode.EaseIn, RemoveSelf);
        }

        private void CloseText_Command(CpfObject sender, object e)
        {
            Close();
        }

        private void LoginButton_Click(CpfObject sender, object e)
        {
            Close();
        }

        private void ExitButton_Click(CpfObject sender, object e)
        {
            Close();
        }

        private void RemoveOverlay()
        {
            ownerWindow.Children.Remove(overlay);
        }

        private void RemoveSelf()
        {
            ownerWindow.Children.Remove(this);
        }
    }
}

namespace IconControls
{
    internal class IconButton : Button
    {
        /// <summary>
        /// Both text blocks bind to this button's Text. The IconPostion converters show at most one
        /// of them: Left shows the text before the 16x16 image, and Right shows it after.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = 
                {
                    new TextBlock
                    {
                        Classes = ("primary"),
                        Bindings = 
                        {
                            {
                                 
                                "Visibility",
                                "IconPostion",
                                this,
                                BindingMode.OneWay,
                                (IconPostion position) => position == IconPostion.Left ? Visibility.Visible : Visibility.Collapsed
                            },
                            {
                               "Text",
                                "Text",
                                this,
                                BindingMode.OneWay
                            }
                        }
                    },
                    new Border
                    {
                        Name = "Image",
                        Height = 16,
                        Width = 16,
                        BorderFill = null,
                        PresenterFor = this
                    },
                    new TextBlock
                    {
                        Classes = ("primary"),
                        Bindings = 
                        {
                            {
                                 
                                "Visibility",
                                "IconPostion",
                                this,
                                BindingMode.OneWay,
                                (IconPostion position) => position == IconPostion.Right ? Visibility.Visible : Visibility.Collapsed
                            },
                            {
                               "Text",
                                "Text",
                                this,
                                BindingMode.OneWay
                            }
                        }
                    }
                }
            });
        }

        public IconPostion IconPostion
        {
            get { return GetValue<IconPostion>("IconPostion"); }
            set { SetValue<IconPostion>(value, "IconPostion"); }
        }
        public string Text
        {
            get { return GetValue<string>("Text"); }
            set { SetValue<string>(value, "Text"); }
        }
    }
}
