/*
 * A dialog that lets the user pick one version from a list in a combo box, with the given latest
 * version preselected. Confirm stores the selection's text and sets DialogResult true, Cancel sets
 * it false, and the title-bar button closes the window. The constructor must call
 * InitializeComponent before touching cbxVersion, since that field is only found by name after the
 * layout is built.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using CPF;
using CPF.Drawing;
using CPF.Controls;
using CPF.Platform;
using BaseWindows;

#pragma warning disable 109

namespace ItemPicking
{
    /// <summary>
    /// 更新窗口
    /// </summary>
    internal class ItemPickerDialog : FocusingWindow
    {
        private ComboBox cbxVersion;
        private string latestVersion;
        /// <summary>
        /// Stays null unless Confirm is pressed, and also when nothing is selected.
        /// </summary>
        private string updateRes = null;
        //针对最前面按钮的效果处理
        private Picture b_TopButton;
        /// <summary>
        /// Keeps the layout from being built twice if InitializeComponent runs again.
        /// </summary>
        private volatile bool isInitialized = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSelectedValue() => updateRes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ItemPickerDialog(string _latestVersion, List<string> _versionList)
        {
            InitializeComponent();
            this.latestVersion = _latestVersion;
            //初始化数据
            cbxVersion.Items = _versionList;
            cbxVersion.SelectedValue = latestVersion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            this.CommandContext = this;

            if (isInitialized) return;
            isInitialized = true;
            //窗体布局
            this.Title = "更新";
            this.Width = 320;
            this.Height = 136;
            this.Background = null;
            this.BorderFill = Color.FromRgb(212, 212, 212);
            this.BorderThickness = 1;
            this.BorderType = BorderType.BorderThickness;

            Children.Add(new Panel
            {
                ClipToBounds = true,
                Background = Color.FromRgb(212, 212, 212),
                MarginRight = 0,
                Width = 320,
                Height = 320,
                Children =
                    {
                        new Panel()
                        {
                            Height = 30,
                            Width = 320,
                            Background = "win_bg",
                            MarginTop = 0,
                            Children =
                            {
                                new TextBlock { Text = "更新", MarginLeft = 6,  Foreground = Color.White },
                                new Button
                                {
                                    MarginTop = 0,
                                    Name = "btn_close",
                                    PresenterFor = this,
                                    MarginRight = 0,
                                    Classes = "win_close",
                                    Width = 28,
                                    Height = 28,
                                    ToolTip = "关闭",
                                    Commands =
                                    {
                                        {"background","#E77878" },
                                        {"foreground","white" },
                                        {"pointer_press","btn_close_Click" }
                                    },
                                    Content=new Picture
                                    {
                                        Name="TopButton",
                                        PresenterFor=this,
                                        Width=20,
                                        Height=20,
                                        Source= "/res/top/close.png"
                                    }
                                }
                            },
                            Commands =
                            {
                                { "pointer_press", new Action<CpfObject, object>((pc, e) => DragMove())}
                            }
                        },
                        new Panel
                        {
                            Width=320,
                            Height=106,
                            MarginBottom=0,
                            Background=Color.White,
                            Children = {
                                new TextBlock{
                                     MarginLeft = 20,
                                      MarginTop = 11,
                                      Text = "选择需要更新的版本:",
                                },
                                new ComboBox
                                {
                                    Name = "cbxVersion",
                                    PresenterFor = this,
                                    MarginLeft = 20,
                                    MarginTop = 33,
                                    Width = 280,
                                    Height = 28,
                                    BorderThickness=1,
                                    BorderType=BorderType.BorderThickness,
                                    BorderFill="#D4D4D4"
                                },
                                new Button
                                {
                                    Classes = "bengreen",
                                    MarginLeft = 161,
                                    MarginTop = 72,
                                    Width = 64,
                                    Height = 26,
                                    BorderFill = "#FF2289FF",
                                    BorderThickness = 1,
                                    BorderType = BorderType.BorderThickness,
                                    Content = "取消",
                                    Background = Color.White,
                                    Commands = {
                                        { "pointer_press", new Action<CpfObject, object>((pc, e) => DialogResult=false)}
                                    }
                                },
                                new Button
                                {
                                    Classes = "bengreen",
                                    MarginLeft = 232,
                                    MarginTop = 72,
                                    Width = 64,
                                    Height = 26,
                                   BorderFill = "#FF2289FF",
                                    BorderThickness = 1,
                                    BorderType = BorderType.BorderThickness,
                                    Content = "确定",
                                    Background = Color.White,
                                    Commands = {
                                        { "pointer_press", new Action<CpfObject, object>((pc, e) =>
                                        {
                                            this.updateRes = this.cbxVersion.SelectedValue?.ToString();
                                            this.DialogResult=true;
                                        })}
                                    }
                                },
                            }
                        }
                    }
            });

            //载入样式表
            this.LoadStyleFile(string.Format(Config.UICodeFolder + @"main.css"));

            if (!DesignMode)
            {
                cbxVersion = this.FindPresenterByName<ComboBox>("cbxVersion");
                b_TopButton = this.FindPresenterByName<Picture>("TopButton");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void btn_close_Click()
        {
            this.Close();
        }

        //针对最前面按钮的效果处理
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonEnter()
        {
            // b_TopButton is only looked up outside design mode, so it is null there.
            b_TopButton.Source = "/res/top/close2.png";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TopButtonLeave()
        {
            b_TopButton.Source = "/res/top/close.png";
        }
    }
}
