/*
 * Shows the profile of one contact or one group and lets the user edit a contact's comment name or
 * a group's name in place. InitializeComponent builds the layout in code and looks up the named
 * parts into fields, so it must run before ShowUser or ShowGroup fills them. Clicking the comment
 * text swaps it for a text box, and losing focus commits the edit to the session and to any open
 * chat session or group box. CreateTimeLabel.Tag holds the shown unit's ID for the edit, chat and
 * announcement handlers. editStarted and announceEditing let Panel_MouseDown skip one focus
 * change.
 */
using CPF;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;
using CPF.Linux;
using CPF.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TalkBase;

namespace ChatInfo.Views
{
    /// <summary>
    /// The designer stylesheet applies at design time; at run time every size, margin and colour is
    /// set in InitializeComponent.
    /// </summary>
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux/Stylesheet1.css")]
    internal class ChatInfoPanel : Control {
        
        private TextBlock nameText;
        
        /// <summary>
        /// Text shows a user's ID or a group's formatted creation time, and Tag always holds the
        /// unit ID; code that needs the ID reads Tag, except AddFriendButton_Click.
        /// </summary>
        internal TextBlock CreateTimeLabel;
        
        private TextBlock phoneText;
        
        private TextBox commentBox;
        
        private TextBlock orgLabel;
        
        private TextBlock positionText;
        
        private TextBlock positionLabel;
        
        private TextBlock signatureText;
        
        private TextBlock phoneLabel;
        
        private TextBlock idLabel;
        
        private TextBlock orgText;
        
        private TextBlock commentLabel;
        
        private Button addFriendButton;
        
        /// <summary>
        /// Starts true in the constructor and is recomputed by every ShowUser call, from the friend
        /// list and then from the current user's IsFriend.
        /// </summary>
        internal bool IsFriend2;
        
        private Picture headImage;
        
        private Grid contentGrid;
        
        private TextBlock commentText;
        
        private Button sendButton;
        
        private Border commentBorder;
        
        private Panel detailPanel;
        
        /// <summary>
        /// The content grid is built collapsed; the first Show call makes it visible and sets this
        /// flag, and nothing sets it back.
        /// </summary>
        private bool contentShown;
        
        /// <summary>
        /// Set when an inline edit begins, so that the next mouse-down on the panel only clears it
        /// instead of moving focus away from the new text box.
        /// </summary>
        private bool editStarted;
        
        /// <summary>
        /// The text before an edit; CommentBox_LostFocus compares the trimmed input with it to skip
        /// unchanged commits, and puts it back when a group name is cleared.
        /// </summary>
        private string originalComment;
        
        private bool hasComment;
        
        private string orgFullName;
        
        private bool creatorIsCurrentUser;
        
        /// <summary>
        /// Gates SignatureText_Click, so the announcement editor opens only for a group.
        /// </summary>
        private bool isGroup;
        
        /// <summary>
        /// Set when the announcement editor opens; the next panel mouse-down clears it without
        /// taking focus to the head image.
        /// </summary>
        private bool announceEditing;
        
        private bool isSelf;

        /// <summary>
        /// Taken from the group most recently shown; CommentText_MouseDown refuses group-name edits
        /// when it is false.
        /// </summary>
        private bool isCreator;

        /// <summary>
        /// The root grid has two rows (the first 360 high) and three columns (the middle 370 wide),
        /// and the collapsed info grid sits in row 0, column 1. The info grid holds a title row, a
        /// signature 36 down, the head picture and a vertical stack 98 down. That stack contains a
        /// bordered panel of label/value pairs and a button row. Pairs sit 18, 51, 84, 115 and 146
        /// from the top, with values indented 84. Each named part is registered with PresenterFor
        /// and then fetched into its field by the same name key. Handlers are attached last, after
        /// commentBox and commentText are found.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            this.MouseDown += new System.EventHandler<CPF.Input.MouseButtonEventArgs>(this.Panel_MouseDown);
            this.CommandContext = this;
            CPF.UIElementCollection rootChildren = this.Children;
            CPF.Controls.Grid rootGrid = new CPF.Controls.Grid();
            rootGrid.RowDefinitions.Add(new CPF.Controls.RowDefinition());
            ((CPF.Controls.RowDefinition)(rootGrid.RowDefinitions[0])).Height = ((CPF.Controls.GridLength)(360));
            rootGrid.RowDefinitions.Add(new CPF.Controls.RowDefinition());
            rootGrid.ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition());
            rootGrid.ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition());
            ((CPF.Controls.ColumnDefinition)(rootGrid.ColumnDefinitions[1])).Width = ((CPF.Controls.GridLength)(370));
            rootGrid.ColumnDefinitions.Add(new CPF.Controls.ColumnDefinition());
            CPF.UIElementCollection rootGridChildren = ((CPF.Controls.Panel)(rootGrid)).Children;
            CPF.Controls.Grid infoGrid = new CPF.Controls.Grid();
            infoGrid.Name = Resources.StringDecryptor.GetStringAt(45286);
            infoGrid.Visibility = CPF.Visibility.Collapsed;
            infoGrid.PresenterFor = this;
            infoGrid.Size = CPF.SizeField.Fill;
            infoGrid.Background = CPF.Drawing.Color.FromRgb(245, 245, 245);
            infoGrid.Attacheds.Add<int>(CPF.Controls.Grid.RowIndex, (0));
            infoGrid.Attacheds.Add<int>(CPF.Controls.Grid.ColumnIndex, (1));
            CPF.UIElementCollection infoChildren = ((CPF.Controls.Panel)(infoGrid)).Children;
            CPF.Controls.WrapPanel titlePanel = new CPF.Controls.WrapPanel();
            titlePanel.MarginTop = ((CPF.FloatField)(0));
            titlePanel.MarginLeft = ((CPF.FloatField)(0));
            titlePanel.Height = ((CPF.FloatField)(18));
            CPF.UIElementCollection titleChildren = ((CPF.Controls.Panel)(titlePanel)).Children;
            CPF.Controls.TextBlock nameBlock = new CPF.Controls.TextBlock();
            nameBlock.Name = Resources.StringDecryptor.GetStringAt(45314);
            nameBlock.PresenterFor = this;
            nameBlock.MarginTop = ((CPF.FloatField)(0));
            nameBlock.MarginLeft = ((CPF.FloatField)(0));
            nameBlock.FontSize = ((float)(18));
            nameBlock.Height = ((CPF.FloatField)(20));
            nameBlock.MaxWidth = ((CPF.FloatField)(210));
            nameBlock.TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis;
            titleChildren.Add<CPF.Controls.TextBlock>(nameBlock);
            CPF.Controls.Picture badgePicture = new CPF.Controls.Picture();
            badgePicture.IsAntiAlias = true;
            badgePicture.Width = ((CPF.FloatField)(18));
            badgePicture.Height = ((CPF.FloatField)(18));
            badgePicture.MarginLeft = ((CPF.FloatField)(12));
            badgePicture.MarginTop = ((CPF.FloatField)(2));
            badgePicture.Source = Resources.StringDecryptor.GetStringAt(45334);
            badgePicture.Stretch = CPF.Controls.Stretch.Fill;
            titleChildren.Add<CPF.Controls.Picture>(badgePicture);
            infoChildren.Add<CPF.Controls.WrapPanel>(titlePanel);
            CPF.UIElementCollection signatureParent = ((CPF.Controls.Panel)(infoGrid)).Children;
            CPF.Controls.TextBlock signatureBlock = new CPF.Controls.TextBlock();
            signatureBlock.TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis;
            signatureBlock.Width = ((CPF.FloatField)(290));
            signatureBlock.Height = ((CPF.FloatField)(50));
            signatureBlock.Name = Resources.StringDecryptor.GetStringAt(45454);
            signatureBlock.PresenterFor = this;
            signatureBlock.MarginTop = ((CPF.FloatField)(36));
            signatureBlock.MarginLeft = ((CPF.FloatField)(0));
            signatureBlock.FontSize = ((float)(14));
            signatureBlock.Foreground = CPF.Drawing.Color.FromRgb(153, 153, 153);
            signatureBlock.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), new System.Action<CPF.CpfObject, object>(this.SignatureText_Click));
            signatureParent.Add<CPF.Controls.TextBlock>(signatureBlock);
            CPF.Controls.Picture headPicture = new CPF.Controls.Picture();
            headPicture.Name = Resources.StringDecryptor.GetStringAt(45476);
            headPicture.PresenterFor = this;
            headPicture.Width = ((CPF.FloatField)(62));
            headPicture.Height = ((CPF.FloatField)(62));
            headPicture.MarginTop = ((CPF.FloatField)(0));
            headPicture.MarginRight = ((CPF.FloatField)(0));
            headPicture.Stretch = CPF.Controls.Stretch.Fill;
            infoChildren.Add<CPF.Controls.Picture>(headPicture);
            CPF.UIElementCollection detailParent = ((CPF.Controls.Panel)(infoGrid)).Children;
            CPF.Controls.StackPanel detailStack = new CPF.Controls.StackPanel();
            detailStack.MarginTop = ((CPF.FloatField)(98));
            detailStack.Orientation = CPF.Controls.Orientation.Vertical;
            CPF.UIElementCollection detailStackChildren = ((CPF.Controls.Panel)(detailStack)).Children;
            CPF.Controls.Panel detailBox = new CPF.Controls.Panel();
            detailBox.Name = Resources.StringDecryptor.GetStringAt(45494);
            detailBox.PresenterFor = this;
            detailBox.Width = ((CPF.FloatField)(370));
            detailBox.BorderThickness = Resources.StringDecryptor.GetStringAt(31564);
            detailBox.BorderFill = CPF.Drawing.Color.FromRgb(231, 231, 231);
            detailBox.BorderType = CPF.Controls.BorderType.BorderThickness;
            CPF.UIElementCollection detailChildren = ((CPF.Controls.Panel)(detailBox)).Children;
            CPF.Controls.TextBlock commentLabelBlock = new CPF.Controls.TextBlock();
            commentLabelBlock.Text = Resources.StringDecryptor.GetStringAt(45516);
            commentLabelBlock.MarginTop = ((CPF.FloatField)(18));
            commentLabelBlock.MarginLeft = ((CPF.FloatField)(0));
            commentLabelBlock.FontSize = ((float)(14));
            commentLabelBlock.Name = Resources.StringDecryptor.GetStringAt(45524);
            commentLabelBlock.PresenterFor = this;
            commentLabelBlock.Foreground = CPF.Drawing.Color.FromRgb(153, 153, 153);
            detailChildren.Add<CPF.Controls.TextBlock>(commentLabelBlock);
            CPF.Controls.Border commentFrame = new CPF.Controls.Border();
            commentFrame.Classes = Resources.StringDecryptor.GetStringAt(45540);
            commentFrame.Name = Resources.StringDecryptor.GetStringAt(45558);
            commentFrame.PresenterFor = this;
            commentFrame.MarginTop = ((CPF.FloatField)(18));
            commentFrame.MarginLeft = ((CPF.FloatField)(84));
            commentFrame.BorderFill = CPF.Drawing.Color.FromRgb(184, 196, 209);
            commentFrame.BorderThickness = Resources.StringDecryptor.GetStringAt(34936);
            commentFrame.BorderType = CPF.Controls.BorderType.BorderThickness;
            CPF.Controls.TextBlock commentBlock = new CPF.Controls.TextBlock();
            commentBlock.Name = Resources.StringDecryptor.GetStringAt(45580);
            commentBlock.PresenterFor = this;
            commentBlock.MarginLeft = ((CPF.FloatField)(0));
            commentBlock.FontSize = ((float)(14));
            commentBlock.Width = ((CPF.FloatField)(300));
            commentBlock.Height = ((CPF.FloatField)(20));
            commentBlock.TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis;
            commentFrame.Child = commentBlock;
            detailChildren.Add<CPF.Controls.Border>(commentFrame);
            CPF.Controls.TextBox commentTextBox = new CPF.Controls.TextBox();
            commentTextBox.Classes = Resources.StringDecryptor.GetStringAt(45602);
            commentTextBox.Name = Resources.StringDecryptor.GetStringAt(45630);
            commentTextBox.PresenterFor = this;
            commentTextBox.AcceptsReturn = false;
            commentTextBox.Visibility = CPF.Visibility.Collapsed;
            commentTextBox.MarginTop = ((CPF.FloatField)(18));
            commentTextBox.MarginLeft = ((CPF.FloatField)(84));
            commentTextBox.BorderFill = CPF.Drawing.Color.FromRgb(184, 196, 209);
            commentTextBox.BorderThickness = Resources.StringDecryptor.GetStringAt(34936);
            commentTextBox.BorderType = CPF.Controls.BorderType.BorderThickness;
            commentTextBox.FontSize = ((float)(14));
            commentTextBox.Width = ((CPF.FloatField)(300));
            commentTextBox.Height = ((CPF.FloatField)(20));
            detailChildren.Add<CPF.Controls.TextBox>(commentTextBox);
            CPF.Controls.TextBlock idLabelBlock = new CPF.Controls.TextBlock();
            idLabelBlock.Name = Resources.StringDecryptor.GetStringAt(45658);
            idLabelBlock.PresenterFor = this;
            idLabelBlock.Text = Resources.StringDecryptor.GetStringAt(14214);
            idLabelBlock.MarginTop = ((CPF.FloatField)(51));
            idLabelBlock.MarginLeft = ((CPF.FloatField)(0));
            idLabelBlock.FontSize = ((float)(14));
            idLabelBlock.Foreground = CPF.Drawing.Color.FromRgb(153, 153, 153);
            detailChildren.Add<CPF.Controls.TextBlock>(idLabelBlock);
            CPF.Controls.TextBlock idBlock = new CPF.Controls.TextBlock();
            idBlock.Name = Resources.StringDecryptor.GetStringAt(45670);
            idBlock.PresenterFor = this;
            idBlock.MarginTop = ((CPF.FloatField)(51));
            idBlock.MarginLeft = ((CPF.FloatField)(84));
            idBlock.FontSize = ((float)(14));
            idBlock.Tag = string.Empty;
            detailChildren.Add<CPF.Controls.TextBlock>(idBlock);
            CPF.Controls.TextBlock phoneLabelBlock = new CPF.Controls.TextBlock();
            phoneLabelBlock.Name = Resources.StringDecryptor.GetStringAt(45678);
            phoneLabelBlock.PresenterFor = this;
            phoneLabelBlock.Text = Resources.StringDecryptor.GetStringAt(45696);
            phoneLabelBlock.MarginTop = ((CPF.FloatField)(84));
            phoneLabelBlock.MarginLeft = ((CPF.FloatField)(0));
            phoneLabelBlock.MarginBottom = ((CPF.FloatField)(20));
            phoneLabelBlock.FontSize = ((float)(14));
            phoneLabelBlock.Foreground = CPF.Drawing.Color.FromRgb(153, 153, 153);
            detailChildren.Add<CPF.Controls.TextBlock>(phoneLabelBlock);
            CPF.Controls.TextBlock phoneBlock = new CPF.Controls.TextBlock();
            phoneBlock.Name = Resources.StringDecryptor.GetStringAt(45704);
            phoneBlock.PresenterFor = this;
            phoneBlock.MarginTop = ((CPF.FloatField)(84));
            phoneBlock.MarginLeft = ((CPF.FloatField)(84));
            phoneBlock.MarginBottom = ((CPF.FloatField)(20));
            phoneBlock.FontSize = ((float)(14));
            phoneBlock.MaxWidth = ((CPF.FloatField)(260));
            phoneBlock.TextTrimming = CPF.Drawing.TextTrimming.CharacterEllipsis;
            detailChildren.Add<CPF.Controls.TextBlock>(phoneBlock);
            CPF.Controls.TextBlock orgLabelBlock = new CPF.Controls.TextBlock();
            orgLabelBlock.Name = Resources.StringDecryptor.GetStringAt(45718);
            orgLabelBlock.PresenterFor = this;
            orgLabelBlock.Text = Resources.StringDecryptor.GetStringAt(45748);
            orgLabelBlock.MarginTop = ((CPF.FloatField)(115));
            orgLabelBlock.MarginLeft = ((CPF.FloatField)(0));
            orgLabelBlock.MarginBottom = ((CPF.FloatField)(20));
            orgLabelBlock.FontSize = ((float)(14));
            orgLabelBlock.Foreground = CPF.Drawing.Color.FromRgb(153, 153, 153);
            detailChildren.Add<CPF.Controls.TextBlock>(orgLabelBlock);
            CPF.Controls.TextBlock orgBlock = new CPF.Controls.TextBlock();
            orgBlock.Name = Resources.StringDecryptor.GetStringAt(45756);
            orgBlock.PresenterFor = this;
            orgBlock.MarginTop = ((CPF.FloatField)(115));
            orgBlock.MarginBottom = ((CPF.FloatField)(20));
            orgBlock.MarginLeft = ((CPF.FloatField)(84));
            orgBlock.FontSize = ((float)(14));
            detailChildren.Add<CPF.Controls.TextBlock>(orgBlock);
            CPF.Controls.TextBlock positionLabelBlock = new CPF.Controls.TextBlock();
            positionLabelBlock.Name = Resources.StringDecryptor.GetStringAt(45778);
            positionLabelBlock.PresenterFor = this;
            positionLabelBlock.Text = Resources.StringDecryptor.GetStringAt(45802);
            positionLabelBlock.MarginTop = ((CPF.FloatField)(146));
            positionLabelBlock.MarginLeft = ((CPF.FloatField)(0));
            positionLabelBlock.MarginBottom = ((CPF.FloatField)(20));
            positionLabelBlock.FontSize = ((float)(14));
            positionLabelBlock.Foreground = CPF.Drawing.Color.FromRgb(153, 153, 153);
            detailChildren.Add<CPF.Controls.TextBlock>(positionLabelBlock);
            CPF.Controls.TextBlock positionBlock = new CPF.Controls.TextBlock();
            positionBlock.Name = Resources.StringDecryptor.GetStringAt(45810);
            positionBlock.PresenterFor = this;
            positionBlock.MarginTop = ((CPF.FloatField)(146));
            positionBlock.MarginBottom = ((CPF.FloatField)(20));
            positionBlock.MarginLeft = ((CPF.FloatField)(84));
            positionBlock.FontSize = ((float)(14));
            detailChildren.Add<CPF.Controls.TextBlock>(positionBlock);
            detailStackChildren.Add<CPF.Controls.Panel>(detailBox);
            CPF.UIElementCollection buttonParent = ((CPF.Controls.Panel)(detailStack)).Children;
            CPF.Controls.StackPanel buttonStack = new CPF.Controls.StackPanel();
            buttonStack.Orientation = CPF.Controls.Orientation.Horizontal;
            buttonStack.MarginTop = ((CPF.FloatField)(20));
            CPF.UIElementCollection buttonChildren = ((CPF.Controls.Panel)(buttonStack)).Children;
            CPF.Controls.Button friendButton = new CPF.Controls.Button();
            friendButton.Name = Resources.StringDecryptor.GetStringAt(6550);
            friendButton.PresenterFor = this;
            friendButton.Classes = Resources.StringDecryptor.GetStringAt(41154);
            friendButton.Visibility = CPF.Visibility.Collapsed;
            friendButton.FontSize = ((float)(14));
            friendButton.Width = ((CPF.FloatField)(140));
            friendButton.Height = ((CPF.FloatField)(36));
            friendButton.Content = Resources.StringDecryptor.GetStringAt(21264);
            friendButton.MarginRight = ((CPF.FloatField)(20));
            friendButton.Foreground = CPF.Drawing.Color.FromRgb(153, 153, 153);
            friendButton.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), new System.Action<CPF.CpfObject, object>(this.AddFriendButton_Click));
            buttonChildren.Add<CPF.Controls.Button>(friendButton);
            CPF.UIElementCollection sendButtonParent = ((CPF.Controls.Panel)(buttonStack)).Children;
            CPF.Controls.Button sendButtonControl = new CPF.Controls.Button();
            sendButtonControl.Name = Resources.StringDecryptor.GetStringAt(45840);
            sendButtonControl.PresenterFor = this;
            sendButtonControl.Classes = Resources.StringDecryptor.GetStringAt(6100);
            sendButtonControl.FontSize = ((float)(14));
            sendButtonControl.Width = ((CPF.FloatField)(140));
            sendButtonControl.Height = ((CPF.FloatField)(36));
            sendButtonControl.Background = CPF.Drawing.Color.FromRgb(26, 173, 25);
            sendButtonControl.Content = Resources.StringDecryptor.GetStringAt(21160);
            sendButtonControl.Foreground = Resources.StringDecryptor.GetStringAt(3522);
            sendButtonControl.Commands.Add(Resources.StringDecryptor.GetStringAt(3344), new System.Action<CPF.CpfObject, object>(this.SendButton_Click));
            sendButtonParent.Add<CPF.Controls.Button>(sendButtonControl);
            detailStackChildren.Add<CPF.Controls.StackPanel>(buttonStack);
            detailParent.Add<CPF.Controls.StackPanel>(detailStack);
            rootGridChildren.Add<CPF.Controls.Grid>(infoGrid);
            rootGrid.Size = CPF.SizeField.Fill;
            rootChildren.Add<CPF.Controls.Grid>(rootGrid);
            this.contentGrid = this.FindPresenterByName<CPF.Controls.Grid>(Resources.StringDecryptor.GetStringAt(45286));
            this.commentBox = this.FindPresenterByName<CPF.Controls.TextBox>(Resources.StringDecryptor.GetStringAt(45630));
            this.nameText = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45314));
            this.CreateTimeLabel = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45670));
            this.phoneText = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45704));
            this.commentBox = this.FindPresenterByName<CPF.Controls.TextBox>(Resources.StringDecryptor.GetStringAt(45630));
            this.idLabel = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45658));
            this.signatureText = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45454));
            this.headImage = this.FindPresenterByName<CPF.Controls.Picture>(Resources.StringDecryptor.GetStringAt(45476));
            this.commentText = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45580));
            this.commentLabel = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45524));
            this.orgText = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45756));
            this.commentBorder = this.FindPresenterByName<CPF.Controls.Border>(Resources.StringDecryptor.GetStringAt(45558));
            this.addFriendButton = this.FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(6550));
            this.sendButton = this.FindPresenterByName<CPF.Controls.Button>(Resources.StringDecryptor.GetStringAt(45840));
            this.phoneLabel = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45678));
            this.positionLabel = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45778));
            this.positionText = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45810));
            this.orgLabel = this.FindPresenterByName<CPF.Controls.TextBlock>(Resources.StringDecryptor.GetStringAt(45718));
            this.detailPanel = this.FindPresenterByName<CPF.Controls.Panel>(Resources.StringDecryptor.GetStringAt(45494));
            this.commentBox.LostFocus += new System.EventHandler<CPF.RoutedEventArgs>(this.CommentBox_LostFocus);
            this.commentBox.KeyDown += new System.EventHandler<CPF.Input.KeyEventArgs>(this.CommentBox_KeyDown);
            this.commentText.MouseDown += new System.EventHandler<CPF.Input.MouseButtonEventArgs>(this.CommentText_MouseDown);
        }
        
        /// <summary>
        /// AcceptsReturn is false, so Enter commits instead of adding a line: focusing nameText
        /// takes focus from the box and fires CommentBox_LostFocus.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CommentBox_KeyDown(object sender, CPF.Input.KeyEventArgs args)
        {
            if ((args.Key == CPF.Input.Keys.Enter))
            {
                this.nameText.Focus();
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue, CPF.PropertyMetadataAttribute attribute)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue, attribute);
        }
        
        /// <summary>
        /// Starts an inline edit: the bordered text is hidden, and the text box, preloaded with the
        /// current text, takes its place with the caret at the end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CommentText_MouseDown(object sender, CPF.Input.MouseEventArgs args)
        {
            // These are the texts ShowUser puts here for the current user and for a non-friend who
            // is not a group item; neither can be edited.
            if (((this.commentText.Text == Resources.StringDecryptor.GetStringAt(45860)) 
                        || (this.commentText.Text == Resources.StringDecryptor.GetStringAt(45890))))
            {
                return;
            }
            // With the group label showing, only the group's creator may rename it.
            if (((this.commentLabel.Text == Resources.StringDecryptor.GetStringAt(5332)) 
                        && (isCreator == false)))
            {
                return;
            }
            // Recorded before the box is shown, so CommentBox_LostFocus can tell whether anything
            // changed.
            this.originalComment = this.commentText.Text;
            this.commentBox.Text = this.originalComment;
            this.editStarted = true;
            // While editing, the box shows only a 1-wide bottom border.
            this.commentBox.BorderThickness = new CPF.Thickness((0), (0), (0), (1));
            this.commentBorder.Visibility = CPF.Visibility.Collapsed;
            this.commentBox.Visibility = CPF.Visibility.Visible;
            // This is the placeholder for a friend with no comment name, so the box starts empty
            // rather than holding the placeholder as text.
            if ((this.commentText.Text == Resources.StringDecryptor.GetStringAt(45912)))
            {
                this.commentBox.Text = string.Empty;
            }
            this.commentBox.ScrollToEnd();
            Imaging.ControlExtensions.FocusEnd(this.commentBox);
        }
        
        /// <summary>
        /// A mouse-down anywhere on the panel ends an edit by moving focus to the head image, which
        /// fires CommentBox_LostFocus, unless one of the two skip flags is set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Panel_MouseDown(object sender, CPF.Input.MouseButtonEventArgs args)
        {
            if ((this.editStarted == false))
            {
                CPF.Drawing.Point location = args.Location;
                // The hit rectangle uses the box's actual size, placed at the view position of the
                // fixed point (-312, -62) in the box's own coordinates.
                CPF.Drawing.Point boxOrigin = this.commentBox.PointToView(new CPF.Drawing.Point((-312), (-62)));
                if (((new CPF.Drawing.Rect(boxOrigin, this.commentBox.ActualSize).Contains(location) == false) 
                            && (this.announceEditing == false)))
                {
                    this.headImage.Focus();
                }
                // Clears the flag, so only the first mouse-down after opening the announcement
                // editor is skipped.
                if ((this.announceEditing == true))
                {
                    this.announceEditing = (this.announceEditing != true);
                }
            }
            else
            {
                // The first mouse-down after an edit starts is consumed here, so the box keeps
                // focus.
                this.editStarted = false;
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CommentBox_LostFocus(object sender, CPF.RoutedEventArgs args)
        {
            // The id is read from the label's Tag, where ShowUser and ShowGroup both put it (the
            // Text holds a group's formatted creation time).
            string id = this.CreateTimeLabel.Tag.ToString();
            // Input is trimmed first, so input of only spaces counts as empty and takes the
            // clearing branch.
            string newName = this.commentBox.Text.Trim();
            string commentName = newName;
            this.commentBorder.Visibility = CPF.Visibility.Visible;
            this.commentBox.Visibility = CPF.Visibility.Collapsed;
            // For a user, empty input clears the comment name in the session and shows the
            // placeholder; open chat sessions and group boxes are left as they are in this case.
            if (string.IsNullOrEmpty(newName))
            {
                if ((this.commentLabel.Text != Resources.StringDecryptor.GetStringAt(5332)))
                {
                    Client2.AppServices.GetChatContext().Session().ChangeUnitCommentName2(id, commentName);
                    this.commentText.Text = Resources.StringDecryptor.GetStringAt(45912);
                }
                else
                {
                    // An empty group name is not sent: the baseline is kept, and commentText still
                    // shows the old name.
                    newName = this.originalComment;
                    commentName = null;
                }
            }
            else
            {
                // Unchanged input sends nothing and updates nothing.
                if ((this.originalComment != newName))
                {
                    if ((this.commentLabel.Text != Resources.StringDecryptor.GetStringAt(5332)))
                    {
                        Client2.AppServices.GetChatContext().Session().ChangeUnitCommentName2(id, commentName);
                        // The cached display name for this ID is dropped after the new comment
                        // name is sent.
                        ChatRegistry.ChatSessionCache.DisplayNameCache.RemoveDisplayName(id);
                    }
                    else
                    {
                        EvteMex.CydebexGroup group = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(id.Trim(), false);
                        // If the group cannot be loaded, the method returns with the box already
                        // hidden and commentText unchanged.
                        if ((group == null))
                        {
                            return;
                        }
                        // Only the name changes; the group's current announcement is sent back as
                        // it is.
                        Client2.AppServices.GetChatContext().Session().ChangeGroupInfo(group.ID, commentName, group.Announce);
                        this.nameText.Text = commentName;
                    }
                    // An open chat session and a group box may both exist for the ID; each one
                    // found gets the new name.
                    bool hasSession = ChatRegistry.ChatSessionCache.HasChatSession(id);
                    bool hasGroupBox = ChatRegistry.ChatSessionCache.HasGroupBox(id);
                    if ((hasSession == true))
                    {
                        ChatSessions.ChatSession session = ChatRegistry.ChatSessionCache.FindChatSession(id);
                        // Without a built name block, only the model's CommentName changes; with
                        // one, the block's text changes and its width is set to the text measured
                        // at size 18.
                        if ((session.nameBlock == null))
                        {
                            session.user.CommentName = newName;
                        }
                        else
                        {
                            session.nameBlock.Text = newName;
                            session.nameBlock.Width = TextUtilities.TextMeasurer.MeasureText(newName, new CPF.Drawing.Font(Resources.StringDecryptor.GetStringAt(1692), ((float)(18)), CPF.Drawing.FontStyles.Regular), (0)).Width;
                        }
                    }
                    if ((hasGroupBox == true))
                    {
                        EvteMex.Flat.Linux.Controls.FlatChatGroupBox groupBox = ChatRegistry.ChatSessionCache.FindGroupBox(id);
                        if ((groupBox.nameBlock == null))
                        {
                            groupBox.group.CommentName = newName;
                        }
                        else
                        {
                            groupBox.nameBlock.Text = newName;
                            groupBox.nameBlock.Width = TextUtilities.TextMeasurer.MeasureText(newName, new CPF.Drawing.Font(Resources.StringDecryptor.GetStringAt(1692), ((float)(18)), CPF.Drawing.FontStyles.Regular), (0)).Width;
                        }
                    }
                    // The committed text becomes the baseline for the next edit.
                    this.originalComment = newName;
                    this.commentText.Text = newName;
                }
            }
        }
        
        /// <summary>
        /// The organization and position label/value rows are always shown or hidden together.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetOrgRowsVisible(bool visible)
        {
            if ((visible == true))
            {
                this.positionText.Visibility = CPF.Visibility.Visible;
                this.positionLabel.Visibility = CPF.Visibility.Visible;
                this.orgText.Visibility = CPF.Visibility.Visible;
                this.orgLabel.Visibility = CPF.Visibility.Visible;
            }
            else
            {
                this.positionLabel.Visibility = CPF.Visibility.Collapsed;
                this.positionText.Visibility = CPF.Visibility.Collapsed;
                this.orgText.Visibility = CPF.Visibility.Collapsed;
                this.orgLabel.Visibility = CPF.Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Resets the panel from any previous group display, then fills it for a contact. Groups
        /// reached as member items (by their Tag) take a group branch with group labels. The org
        /// rows follow the configuration only when the user comment label is showing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void ShowUser(Contacts.MemberItem item)
        {
            // A contact comment name is limited to 10 characters; the group branch raises this to
            // 20.
            this.commentBox.MaxLength = ((uint)(10));
            // A group shown before leaves its labels and mode: the user labels the layout starts
            // with come back, and the group branch below sets the group ones again.
            this.isGroup = false;
            this.idLabel.Text = Resources.StringDecryptor.GetStringAt(14214);
            this.commentLabel.Text = Resources.StringDecryptor.GetStringAt(45516);
            this.phoneLabel.Text = Resources.StringDecryptor.GetStringAt(45696);
            this.orgLabel.Text = Resources.StringDecryptor.GetStringAt(45748);
            if ((this.Visibility == CPF.Visibility.Collapsed))
            {
                this.Visibility = CPF.Visibility.Visible;
            }
            if ((this.addFriendButton.Visibility == CPF.Visibility.Visible))
            {
                this.addFriendButton.Visibility = CPF.Visibility.Collapsed;
            }
            // Puts the default send caption back if a different caption is still on the button.
            if ((this.sendButton.Content == Resources.StringDecryptor.GetStringAt(45928)))
            {
                this.sendButton.Content = Resources.StringDecryptor.GetStringAt(21160);
            }
            // Both fields are cleared before the branches below, so no text from a previous
            // display is left behind.
            this.isSelf = (item.ID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
            this.commentBox.Text = string.Empty;
            this.commentText.Text = string.Empty;
            if ((this.contentShown == false))
            {
                this.contentGrid.Visibility = CPF.Visibility.Visible;
                this.contentShown = true;
            }
            Contacts.MemberItem member = item;
            this.nameText.Text = member.Name;
            // The name block is sized to the measured width of the name at font size 18, and its
            // MaxWidth of 210 still caps it, with an ellipsis.
            this.nameText.Width = TextUtilities.TextMeasurer.MeasureText(item.Name, new CPF.Drawing.Font(Resources.StringDecryptor.GetStringAt(1692), ((float)(18)), CPF.Drawing.FontStyles.Regular), (0)).Width;
            this.signatureText.Text = member.Signature;
            this.orgFullName = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(member.OrgID);
            this.orgText.Text = this.orgFullName;
            this.CreateTimeLabel.Text = member.ID;
            this.CreateTimeLabel.Tag = member.ID;
            // The member ID must resolve through FindUnit, because IsUser is read without a null
            // check.
            TalkBase.IUnit unit = Client2.AppServices.GetChatContext().GetTalkDirectory().FindUnit(member.ID);
            if (unit.IsUser)
            {
                string phone = member.Phone;
                this.phoneText.Text = phone;
            }
            this.headImage.Source = member.HeadImage;
            // The friend ID list is checked first; only if it lacks the ID is the current user's
            // IsFriend asked.
            System.Collections.Generic.List<string> friendIDs = Client2.AppServices.GetChatContext().GetTalkDirectory().GetSelf().GetAllFriendList();
            this.IsFriend2 = friendIDs.Contains(item.ID);
            if ((this.IsFriend2 == false))
            {
                EvteMex.CydebexUser currentUser = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
                this.IsFriend2 = currentUser.IsFriend(item.ID);
            }
            if ((this.IsFriend2 == true))
            {
                // A friend with no comment name gets the placeholder text, which
                // CommentText_MouseDown treats as empty when editing starts.
                if (string.IsNullOrEmpty(item.CommentName))
                {
                    this.commentText.Text = Resources.StringDecryptor.GetStringAt(45912);
                    this.hasComment = false;
                }
                else
                {
                    this.commentBox.Text = item.CommentName;
                    this.commentText.Text = item.CommentName;
                }
                if ((this.addFriendButton.Visibility == CPF.Visibility.Visible))
                {
                    this.addFriendButton.Visibility = CPF.Visibility.Collapsed;
                }
                this.commentBox.IsReadOnly = false;
                this.positionText.Text = member.Position;
            }
            else
            {
                // For a non-friend there are three cases: the current user, an ordinary non-friend
                // (which shows the add-friend button), or an item whose Tag is one of the two
                // group tags.
                if ((item.ID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID))
                {
                    this.commentText.Text = Resources.StringDecryptor.GetStringAt(45890);
                    this.commentBox.Text = Resources.StringDecryptor.GetStringAt(45890);
                }
                else if (((item.Tag != Resources.StringDecryptor.GetStringAt(20634)) 
                            && (item.Tag != Resources.StringDecryptor.GetStringAt(20648))))
                {
                    this.commentText.Text = Resources.StringDecryptor.GetStringAt(45860);
                    this.commentBox.Text = Resources.StringDecryptor.GetStringAt(45860);
                    this.addFriendButton.Visibility = CPF.Visibility.Visible;
                }
                else
                {
                    this.commentBox.MaxLength = ((uint)(20));
                    EvteMex.CydebexGroup group = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(item.ID, false);
                    this.isGroup = true;
                    this.idLabel.Text = Resources.StringDecryptor.GetStringAt(45940);
                    this.commentLabel.Text = Resources.StringDecryptor.GetStringAt(5332);
                    // Only Text is replaced with the creation time; Tag keeps the item ID set
                    // above, for the handlers that need it.
                    this.CreateTimeLabel.Text = group.CreateTime.ToString(Resources.StringDecryptor.GetStringAt(1244));
                    this.commentText.Text = item.Name;
                    this.commentBox.Text = item.Name;
                    // Whether the current user is in the group picks the button caption, and
                    // LoadRecentMessageAsync checks that caption to choose between opening the
                    // chat and the join dialog.
                    bool isMember = group.MemberList.Contains(Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
                    if ((isMember == true))
                    {
                        this.sendButton.Content = Resources.StringDecryptor.GetStringAt(21160);
                    }
                    else
                    {
                        this.sendButton.Content = Resources.StringDecryptor.GetStringAt(45952);
                    }
                    if ((group != null))
                    {
                        this.isCreator = (group.CreatorID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
                    }
                    if ((isCreator == false))
                    {
                        this.commentBox.IsReadOnly = false;
                    }
                    this.ShowAnnouncement(group);
                    this.phoneLabel.Text = Resources.StringDecryptor.GetStringAt(43044);
                    this.orgLabel.Text = Resources.StringDecryptor.GetStringAt(45962);
                    this.orgText.Text = item.OrgFullName;
                    this.phoneText.Text = item.Phone;
                }
                this.hasComment = false;
                // Items with this Tag get a read-only box; every other non-friend item gets a
                // writable one.
                if ((item.Tag == Resources.StringDecryptor.GetStringAt(20648)))
                {
                    this.commentBox.IsReadOnly = true;
                }
                else
                {
                    this.commentBox.IsReadOnly = false;
                }
            }
            // This is the baseline for the next edit, taken after the branches have set the final
            // text.
            this.originalComment = this.commentText.Text;
            // The user comment label means a contact layout, so the org rows follow the OrgEnabled
            // option; group layouts always hide them.
            if ((this.commentLabel.Text == Resources.StringDecryptor.GetStringAt(45516)))
            {
                this.positionText.Text = member.Position;
                this.SetOrgRowsVisible(Configuration.AppConfiguration.Options.OrgEnabled);
            }
            else
            {
                this.SetOrgRowsVisible(false);
            }
        }
        
        /// <summary>
        /// Fills the panel for a group. The phone row becomes the creator's name and the org row
        /// the member count, and the signature area holds the announcement. The Tag keeps the group
        /// ID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void ShowGroup(EvteMex.CydebexGroup group)
        {
            this.commentBox.MaxLength = ((uint)(20));
            if ((this.Visibility == CPF.Visibility.Collapsed))
            {
                this.Visibility = CPF.Visibility.Visible;
            }
            // Creator status here is taken against the chat context's account ID, while ShowUser
            // compares with the engine's current user ID.
            this.isCreator = (group.CreatorID == Client2.AppServices.GetChatContext().AccountId());
            this.isGroup = true;
            this.idLabel.Text = Resources.StringDecryptor.GetStringAt(45940);
            this.commentLabel.Text = Resources.StringDecryptor.GetStringAt(5332);
            if ((isCreator == false))
            {
                this.commentBox.IsReadOnly = false;
            }
            // The comment label is disabled for a group.
            this.commentLabel.IsEnabled = false;
            this.phoneLabel.Text = Resources.StringDecryptor.GetStringAt(43044);
            this.orgLabel.Text = Resources.StringDecryptor.GetStringAt(45962);
            this.nameText.Text = group.Name;
            this.nameText.Width = TextUtilities.TextMeasurer.MeasureText(group.Name, new CPF.Drawing.Font(Resources.StringDecryptor.GetStringAt(1692), ((float)(18)), CPF.Drawing.FontStyles.Regular), (0)).Width;
            this.ShowAnnouncement(group);
            // The signature is clickable for groups, since SignatureText_Click opens the
            // announcement editor.
            this.signatureText.Cursor = CPF.Cursors.Hand;
            this.CreateTimeLabel.Text = group.CreateTime.ToString(Resources.StringDecryptor.GetStringAt(1244));
            this.CreateTimeLabel.Tag = group.ID;
            bool isMember = group.MemberList.Contains(Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
            if ((isMember == true))
            {
                this.sendButton.Content = Resources.StringDecryptor.GetStringAt(21160);
            }
            else
            {
                this.sendButton.Content = Resources.StringDecryptor.GetStringAt(45952);
            }
            // The creator ID must resolve to a unit, because its Name is read without a null
            // check.
            TalkBase.IUnit creator = Client2.AppServices.GetChatContext().GetTalkDirectory().FindUnit(group.CreatorID);
            this.creatorIsCurrentUser = (group.CreatorID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID);
            this.phoneText.Text = creator.Name;
            this.orgText.Text = group.MemberList.Count.ToString();
            this.headImage.Source = Resources.StringDecryptor.GetStringAt(12012);
            if ((this.contentShown == false))
            {
                this.contentGrid.Visibility = CPF.Visibility.Visible;
                this.contentShown = true;
            }
            // The editable text is the group name, which CommentBox_LostFocus sends as the new
            // name.
            this.commentText.Text = group.Name;
            this.originalComment = this.commentBox.Text;
            this.SetOrgRowsVisible(false);
        }
        
        /// <summary>
        /// With no announcement, the member count is shown with a fixed suffix; for example, 5
        /// members gives "5" followed by that suffix.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void ShowAnnouncement(EvteMex.CydebexGroup group)
        {
            if (string.IsNullOrEmpty(group.Announce))
            {
                this.signatureText.Text = group.MemberList.Count.ToString() + Resources.StringDecryptor.GetStringAt(29266);
            }
            else
            {
                this.signatureText.Text = group.Announce;
            }
        }
        
        /// <summary>
        /// Hands LoadRecentMessageAsync and the ID to DelegateRunner.RunAction1 instead of calling
        /// it directly; an empty ID means the shown unit's ID from the Tag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void LoadRecentMessage(string defaultID = "")
        {
            Invocation.DelegateRunner.RunAction1<string>(new System.Action<string>(this.LoadRecentMessageAsync), defaultID);
        }
        
        /// <summary>
        /// This method is async void, so its caller cannot await it or catch its exceptions.
        /// </summary>
        internal async void LoadRecentMessageAsync(string defaultID = "")
        {
            // The non-member caption means the user is not in the group: a join dialog is shown
            // instead, and no chat opens.
            if ((this.sendButton.Content == Resources.StringDecryptor.GetStringAt(45952)))
            {
                EvteMex.CydebexGroup group = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrLoadGroup(this.CreateTimeLabel.Tag.ToString(), false);
                GroupJoinDialogs.GroupJoinDialog joinDialog = new GroupJoinDialogs.GroupJoinDialog(group);
                System.Threading.Tasks.Task<object> dialogTask = Imaging.ControlExtensions.ShowDialogCentered(joinDialog, Login.LoginWindow.mainWin);
                await dialogTask.ConfigureAwait(true);
                // The dialog result is converted to bool; true shows a tip.
                if (System.Convert.ToBoolean(dialogTask.Result))
                {
                    Dialogs3.Notifier.ShowTip(Resources.StringDecryptor.GetStringAt(2822), Resources.StringDecryptor.GetStringAt(50876));
                }
                return;
            }
            string unitID;
            if ((string.IsNullOrEmpty(defaultID) == true))
            {
                unitID = this.CreateTimeLabel.Tag.ToString();
            }
            else
            {
                unitID = defaultID;
            }
            // An ID that resolves to no unit ends the method quietly.
            TalkBase.IUnit unit = Client2.AppServices.GetChatContext().GetTalkDirectory().FindUnit(unitID);
            if ((unit == null))
            {
                return;
            }
            ChatRecords2.ChatSummary summary = this.ToListItem(unit);
            TalkBase.ChatRecordPage page = this.GetChatRecordPage2(unit);
            if (((page != null) && (page.Content.Count > 0)))
            {
                // Only the newest record is used: type 0 takes its content, types 1 and 2 take
                // fixed texts, and any other type keeps the summary's own LastWords.
                TalkBase.ChatMessageRecord record = page.Content[0];
                if ((record.ChatMessageType == 0))
                {
                    summary.LastWords = record.ContentString;
                }
                if ((record.ChatMessageType == 1))
                {
                    summary.LastWords = Resources.StringDecryptor.GetStringAt(1012);
                }
                if ((record.ChatMessageType == 2))
                {
                    summary.LastWords = Resources.StringDecryptor.GetStringAt(52);
                }
            }
            // An empty SpeakTime is filled with the current local time.
            if ((string.IsNullOrEmpty(summary.SpeakTime) == true))
            {
                summary.SpeakTime = System.DateTime.Now.ToString(Resources.StringDecryptor.GetStringAt(1024));
            }
            // If the ID resolves to a user, a user chat opens; otherwise a group chat opens with
            // the same summary.
            EvteMex.CydebexUser user = Client2.AppServices.GetChatContext().GetTalkDirectory().GetUser(unitID);
            EvteMex.Flat.Linux.Views.MainWindow mainWindow = Login.LoginWindow.mainWin;
            if ((user != null))
            {
                mainWindow.OpenUserChat(summary, true);
            }
            else
            {
                mainWindow.OpenGroupChat(summary, true);
            }
        }
        
        /// <summary>
        /// A user unit gives a user summary and a group unit a group summary; a null unit or any
        /// other type gives null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal ChatRecords2.ChatSummary ToListItem(TalkBase.IUnit unit)
        {
            if ((unit == null))
            {
                return null;
            }
            if (unit.IsUser)
            {
                return new ChatRecords2.ChatSummary(((EvteMex.CydebexUser)(unit)));
            }
            else
            {
                if ((unit.UnitType == TalkBase.UnitType.Group))
                {
                    return new ChatRecords2.ChatSummary(((EvteMex.CydebexGroup)(unit)));
                }
            }
            return null;
        }
        
        /// <summary>
        /// Group records are looked up by group ID alone; a contact's records by the account ID and
        /// the contact ID together, with the same extra arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal TalkBase.ChatRecordPage GetChatRecordPage2(TalkBase.IUnit unit)
        {
            TalkBase.ChatRecordPage page = null;
            if ((unit.UnitType == TalkBase.UnitType.Group))
            {
                page = this.ChatRecordGetter.GetGroupChatRecordPage(TalkBase.ChatRecordTimeScope.All, unit.ID, 1, 0);
            }
            else
            {
                page = this.ChatRecordGetter.GetChatRecordPage(TalkBase.ChatRecordTimeScope.All, Client2.AppServices.GetChatContext().AccountId(), unit.ID, 1, 0);
            }
            return page;
        }
        
        /// <summary>
        /// Fetched from the chat context on each access; nothing is cached here.
        /// </summary>
        private TalkBase.IChatRecordGetter ChatRecordGetter
        {
            get
            {
                return Client2.AppServices.GetChatContext().ChatRecordGetter();
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StartChat(string id)
        {
            ChatStart.FriendChatLauncher.StartChat(Login.LoginWindow.mainWin, Client2.AppServices.GetChatContext(), id);
        }
        
        /// <summary>
        /// These defaults hold until the first Show call; after that, ShowUser and ShowGroup set
        /// each of these fields.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChatInfoPanel()
        {
            this.IsFriend2 = true;
            this.editStarted = false;
            this.originalComment = string.Empty;
            this.hasComment = true;
            this.isGroup = false;
        }
        
        /// <summary>
        /// The editor is shown topmost and then focused; announceEditing makes the next panel
        /// mouse-down skip the focus change.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SignatureText_Click(CPF.CpfObject sender, object parameter)
        {
            if ((this.isGroup == true))
            {
                this.announceEditing = true;
                // ShowGroup keeps the group ID in the label's Tag (its Text is the creation time).
                EvteMex.Flat.Linux.Views.EditGroupAnnouce editWindow = new EvteMex.Flat.Linux.Views.EditGroupAnnouce(this.CreateTimeLabel.Tag.ToString());
                Imaging.ControlExtensions.ShowTopmost(editWindow);
                editWindow.Focus();
            }
        }
        
        /// <summary>
        /// Passes the label's Text; in ShowUser's non-friend branch, where this button becomes
        /// visible, that Text is the member ID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddFriendButton_Click(CPF.CpfObject sender, object parameter)
        {
            this.StartChat(this.CreateTimeLabel.Text);
        }
        
        /// <summary>
        /// The empty ID makes LoadRecentMessageAsync use the ID stored in CreateTimeLabel.Tag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SendButton_Click(CPF.CpfObject sender, object parameter)
        {
            this.LoadRecentMessage("");
        }
    }
}
