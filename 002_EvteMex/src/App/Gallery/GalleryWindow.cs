/*
 * Builds a window with a grey title bar, a close button and a scroll viewer that wraps an
 * organization tree control. Outside design mode, InitializeComponent then finds the tree and the
 * close button's picture by name and loads the organizations. The handlers below close the window,
 * swap the close picture and drag the window.
 */
using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;

namespace App.Gallery
{
	internal class GalleryWindow : Window
	{
		/// <summary>
		/// Filled by a name lookup only outside design mode, so it stays null in the designer.
		/// </summary>
		OrgTree.OrgTreeControl orgTree;
		CPF.Controls.Picture closeImage;
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void InitializeComponent()
		{
			this.Icon = Assets.AvatarCache.GetStatusIconSheet();
			this.Title = (Resources.StringDecryptor.GetStringAt(49492));
			this.Width = 445F;
			this.Height = 583F;
			this.Background = null;
			this.CommandContext = this;
			CPF.UIElementCollection windowChildren = this.Children;
			Panel rootPanel = new Panel();
			rootPanel.BorderFill = Color.FromRgb(212, 212, 212);
			rootPanel.BorderThickness = new Thickness(1F);
			rootPanel.BorderType = BorderType.BorderThickness;
			rootPanel.ClipToBounds = true;
			rootPanel.Background = Resources.StringDecryptor.GetStringAt(3522);
			rootPanel.MarginRight = 0F;
			rootPanel.Width = Resources.StringDecryptor.GetStringAt(3154);
			rootPanel.Height = Resources.StringDecryptor.GetStringAt(3154);
			CPF.UIElementCollection rootChildren = rootPanel.Children;
			Panel titleBar = new Panel();
			titleBar.Height = 30F;
			titleBar.Width = Resources.StringDecryptor.GetStringAt(3154);
			titleBar.Background = Color.FromRgb(212, 212, 212);
			titleBar.MarginTop = 0F;
			titleBar.Children.Add<TextBlock>(new TextBlock { 
				MarginLeft = 6F, 
				Text = Resources.StringDecryptor.GetStringAt(49492), 
				Foreground = Color.White
			});
			CPF.UIElementCollection titleBarChildren = titleBar.Children;
			Button closeButton = new Button();
			closeButton.MarginTop = 0F;
			closeButton.Name = Resources.StringDecryptor.GetStringAt(3184);
			closeButton.PresenterFor = this;
			closeButton.MarginRight = 0F;
			closeButton.Classes = (Resources.StringDecryptor.GetStringAt(16708));
			closeButton.Width = 28F;
			closeButton.Height = 28F;
			closeButton.ToolTip = (Resources.StringDecryptor.GetStringAt(3224));
			closeButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3232), Resources.StringDecryptor.GetStringAt(3256), null);
			closeButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3288), Resources.StringDecryptor.GetStringAt(3312), null);
			closeButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), Resources.StringDecryptor.GetStringAt(46886), null);
			closeButton.Content = new CPF.Controls.Picture { 
				Name = Resources.StringDecryptor.GetStringAt(3400), 
				PresenterFor = this, 
				Width = 20F, 
				Height = 20F, 
				Source = Resources.StringDecryptor.GetStringAt(3428)
			};
			titleBarChildren.Add<Button>(closeButton);
			titleBar.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), new Action<CpfObject, object>(this.DragWindow));
			rootChildren.Add<Panel>(titleBar);
			CPF.UIElementCollection rootContentChildren = rootPanel.Children;
			ScrollViewer scrollViewer = new ScrollViewer();
			scrollViewer.Width = 430F;
			scrollViewer.Height = 536F;
			scrollViewer.MarginTop = 38F;
			scrollViewer.Background = (Resources.StringDecryptor.GetStringAt(3522));
			scrollViewer.BorderFill = (Resources.StringDecryptor.GetStringAt(7364));
			scrollViewer.BorderThickness = new Thickness( 
				2F, 
				2F, 
				2F, 
				2F
			);
			scrollViewer.BorderType = BorderType.BorderThickness;
			ScrollViewer scrollHost = scrollViewer;
			WrapPanel wrapPanel = new WrapPanel();
			wrapPanel.PresenterFor = this;
			wrapPanel.Width = 420F;
			wrapPanel.Height = 500F;
			wrapPanel.Background = (Resources.StringDecryptor.GetStringAt(3522));
			CPF.UIElementCollection wrapPanelChildren = wrapPanel.Children;
			OrgTree.OrgTreeControl orgTreeControl = new OrgTree.OrgTreeControl();
			orgTreeControl.MarginLeft = 5F;
			orgTreeControl.MarginTop = 5F;
			orgTreeControl.Width = 410F;
			orgTreeControl.Height = 490F;
			orgTreeControl.Name = (Resources.StringDecryptor.GetStringAt(17592));
			orgTreeControl.PresenterFor = this;
			orgTreeControl.SetContextMenuEnabled(true);
			orgTreeControl.Size = SizeField.Fill;
			wrapPanelChildren.Add<OrgTree.OrgTreeControl>(orgTreeControl);
			scrollHost.Content = wrapPanel;
			rootContentChildren.Add<ScrollViewer>(scrollViewer);
			windowChildren.Add<Panel>(rootPanel);
			this.LoadStyleFile(string.Format((Resources.StringDecryptor.GetStringAt(4634)), (Resources.StringDecryptor.GetStringAt(3834))));
			if(!this.DesignMode)
			{
				this.orgTree = (this.FindPresenterByName<OrgTree.OrgTreeControl>(Resources.StringDecryptor.GetStringAt(17592)));
				this.closeImage = (this.FindPresenterByName<CPF.Controls.Picture>(Resources.StringDecryptor.GetStringAt(3400)));
				this.orgTree.LoadOrganizations(false);
			}
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void Btn_close_Click()
		{
			this.Close();
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void TopButtonEnter()
		{
			// Swaps the close picture's image; TopButtonLeave restores the one set in
			// InitializeComponent.
			this.closeImage.Source = (Resources.StringDecryptor.GetStringAt(3886));
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void TopButtonLeave()
		{
			this.closeImage.Source = (Resources.StringDecryptor.GetStringAt(3428));
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public GalleryWindow()
		{
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void DragWindow(CpfObject sender, object args)
		{
			// Runs from the title bar command registered in InitializeComponent.
			this.DragMove();
		}
	}
}
