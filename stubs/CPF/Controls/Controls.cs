// Stand-in for CPF's controls (CPF is a UI framework and renderer served by no registry): each
// control keeps its values and children; InitializeComponent and OnInitialized run once, when
// the control's window is shown. Nothing is drawn.
using System;
using System.Collections.Generic;
using CPF.Drawing;
using CPF.Input;

namespace CPF.Controls
{
    public enum BorderType
    {
        BorderThickness,
        BorderStroke,
        BoxShadow,
        Inside,
        Line,
        Round,
        Normal,
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill,
    }

    public enum StretchDirection
    {
        Both,
        UpOnly,
        DownOnly,
    }

    public enum ScrollBarVisibility
    {
        Auto,
        Visible,
        Hidden,
        Disabled,
    }

    public enum Orientation
    {
        Horizontal,
        Vertical,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch,
    }

    public class Control : UIElement
    {
        public const string BackgroundProperty = nameof(Background);

        public event EventHandler Initialized;

        public bool IsInitialized { get; internal set; }

        public ViewFill Background { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public ViewFill BorderFill { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public ViewFill Foreground { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public Thickness BorderThickness { get { return GetValue<Thickness>(); } set { SetValue(value); } }
        public BorderType BorderType { get { return GetValue<BorderType>(); } set { SetValue(value); } }
        public Stroke BorderStroke { get { return GetValue<Stroke>(); } set { SetValue(value); } }
        public CornerRadius CornerRadius { get { return GetValue<CornerRadius>(); } set { SetValue(value); } }
        [PropertyMetadata(12f)]
        public float FontSize { get { return GetValue<float>(); } set { SetValue(value); } }
        public string FontFamily { get { return GetValue<string>(); } set { SetValue(value); } }
        public FontStyles FontStyle { get { return GetValue<FontStyles>(); } set { SetValue(value); } }
        public TextDecoration TextDecoration { get { return GetValue<TextDecoration>(); } set { SetValue(value); } }
        public Thickness Padding { get { return GetValue<Thickness>(); } set { SetValue(value); } }

        /// <summary>A binding to a property of this control, for the parts its template makes.</summary>
        protected BindingDescribe TemplateBinding(string propertyName)
        {
            return new BindingDescribe(propertyName) { Source = this };
        }

        /// <summary>Builds the control's own parts. Called once, when the control's window is shown.</summary>
        protected virtual void InitializeComponent() { }

        protected virtual void OnInitialized()
        {
            EventHandler h = Initialized;
            if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing in this stub ever calls OnRender, so overrides never run. CPF calls it whenever
        /// the control is rendered.
        /// </summary>
        protected virtual void OnRender(DrawingContext dc) { }

        internal override void InitializeTree()
        {
            if (!IsInitialized)
            {
                IsInitialized = true;
                InitializeComponent();
                base.InitializeTree();
                OnInitialized();
                return;
            }
            base.InitializeTree();
        }
    }

    public class ContentControl : Control
    {
        public const string ContentProperty = nameof(Content);
        public const string ContentTemplateProperty = nameof(ContentTemplate);

        /// <summary>How the content is shown; kept, not applied, as nothing is drawn.</summary>
        public UIElementTemplate<UIElement> ContentTemplate { get { return GetValue<UIElementTemplate<UIElement>>(); } set { SetValue(value); } }
        public UIElementTemplate<UIElement> Template { get { return GetValue<UIElementTemplate<UIElement>>(); } set { SetValue(value); } }

        public object Content
        {
            get { return GetValue<object>(); }
            set
            {
                UIElement old = GetValue<object>() as UIElement;
                if (old != null) old.Parent.Children.Remove(old);
                SetValue(value);
                UIElement e = value as UIElement;
                if (e != null) PlaceContent(e);
            }
        }

        /// <summary>Where the template puts the content: here, among the control's children.</summary>
        protected virtual void PlaceContent(UIElement content)
        {
            Children.Add(content);
        }
    }

    public abstract class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click { add { AddHandler(nameof(Click), value); } remove { RemoveHandler(nameof(Click), value); } }

        /// <summary>A click: the mouse pressed and released on the button.</summary>
        public void PerformClick()
        {
            if (!IsEnabled) return;
            OnMouseDown(new MouseButtonEventArgs(MouseButton.Left));
            OnMouseUp(new MouseButtonEventArgs(MouseButton.Left));
            RaiseEvent(new RoutedEventArgs(this), nameof(Click));
        }
    }

    public class Button : ButtonBase
    {
    }

    public class ToggleButton : ButtonBase
    {
        public event EventHandler Checked { add { AddHandler(nameof(Checked), value); } remove { RemoveHandler(nameof(Checked), value); } }
        public event EventHandler Unchecked { add { AddHandler(nameof(Unchecked), value); } remove { RemoveHandler(nameof(Unchecked), value); } }

        [PropertyMetadata(false)]
        public bool? IsChecked
        {
            get { return GetValue<bool?>(); }
            set
            {
                bool? old = IsChecked;
                SetValue(value);
                if (old == value) return;
                if (value == true) RaiseEvent(EventArgs.Empty, nameof(Checked));
                else RaiseEvent(EventArgs.Empty, nameof(Unchecked));
            }
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    /// <summary>A click checks it; once checked, the others of its GroupName in its tree are unchecked.</summary>
    public class RadioButton : ToggleButton
    {
        public RadioButton()
        {
            Click += (s, e) => IsChecked = true;
            Checked += (s, e) =>
            {
                if (string.IsNullOrEmpty(GroupName)) return;
                UIElement top = this;
                while (top.Parent != null) top = top.Parent;
                foreach (RadioButton other in top.Find<RadioButton>())
                {
                    if (other != this && other.GroupName == GroupName) other.IsChecked = false;
                }
            };
        }

        public string GroupName { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    public class TextBlock : UIElement
    {
        public const string TextProperty = nameof(Text);

        public string Text { get { return GetValue<string>(); } set { SetValue(value); } }
        [PropertyMetadata(12f)]
        public float FontSize { get { return GetValue<float>(); } set { SetValue(value); } }
        public ViewFill Foreground { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public ViewFill Background { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public TextTrimming TextTrimming { get { return GetValue<TextTrimming>(); } set { SetValue(value); } }
        public string FontFamily { get { return GetValue<string>(); } set { SetValue(value); } }
        public FontStyles FontStyle { get { return GetValue<FontStyles>(); } set { SetValue(value); } }
        public VerticalAlignment VerticalAlignment { get { return GetValue<VerticalAlignment>(); } set { SetValue(value); } }
        public TextAlignment TextAlignment { get { return GetValue<TextAlignment>(); } set { SetValue(value); } }
    }

    /// <summary>Shows its Source: an image path, an Image or a Bitmap. A missing file shows nothing.</summary>
    public class Picture : UIElement
    {
        public const string SourceProperty = nameof(Source);

        public object Source { get { return GetValue<object>(); } set { SetValue(value); } }
        public Stretch Stretch { get { return GetValue<Stretch>(); } set { SetValue(value); } }
        public StretchDirection StretchDirection { get { return GetValue<StretchDirection>(); } set { SetValue(value); } }
    }

    public class Panel : UIElement
    {
        public ViewFill Background { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public ViewFill BorderFill { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public Thickness BorderThickness { get { return GetValue<Thickness>(); } set { SetValue(value); } }
        public BorderType BorderType { get { return GetValue<BorderType>(); } set { SetValue(value); } }
        public CornerRadius CornerRadius { get { return GetValue<CornerRadius>(); } set { SetValue(value); } }
    }

    public class WrapPanel : Panel
    {
        public Orientation Orientation { get { return GetValue<Orientation>(); } set { SetValue(value); } }
    }

    public class StackPanel : Panel
    {
        [PropertyMetadata(Orientation.Vertical)]
        public Orientation Orientation { get { return GetValue<Orientation>(); } set { SetValue(value); } }
    }

    public class Border : UIElement
    {
        public UIElement Child
        {
            get { return GetValue<UIElement>(); }
            set
            {
                UIElement old = Child;
                if (old != null) Children.Remove(old);
                SetValue(value);
                if (value != null) Children.Add(value);
            }
        }

        public ViewFill Background { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public ViewFill BorderFill { get { return GetValue<ViewFill>(); } set { SetValue(value); } }
        public Thickness BorderThickness { get { return GetValue<Thickness>(); } set { SetValue(value); } }
        public BorderType BorderType { get { return GetValue<BorderType>(); } set { SetValue(value); } }
        public Stroke BorderStroke { get { return GetValue<Stroke>(); } set { SetValue(value); } }
        public CornerRadius CornerRadius { get { return GetValue<CornerRadius>(); } set { SetValue(value); } }
        public byte ShadowBlur { get { return GetValue<byte>(); } set { SetValue(value); } }
        public Color ShadowColor { get { return GetValue<Color>(); } set { SetValue(value); } }
        public Thickness Padding { get { return GetValue<Thickness>(); } set { SetValue(value); } }
    }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return GetValue<ScrollBarVisibility>(); } set { SetValue(value); } }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return GetValue<ScrollBarVisibility>(); } set { SetValue(value); } }
        public float VerticalScrollBarValue { get { return GetValue<float>(); } set { SetValue(value); } }
        public float HorizontalScrollBarValue { get { return GetValue<float>(); } set { SetValue(value); } }
        public float VerticalOffset { get { return GetValue<float>(); } set { SetValue(value); } }
        public float HorizontalOffset { get { return GetValue<float>(); } set { SetValue(value); } }

        public float ExtentHeight { get { return GetValue<float>(); } set { SetValue(value); } }
        public float ViewportHeight { get { return GetValue<float>(); } set { SetValue(value); } }

        /// <summary>
        /// Does nothing in this stub: no offset or scroll bar value changes. CPF's scroll viewer
        /// scrolls its content to the end.
        /// </summary>
        public void ScrollToEnd() { }

        /// <summary>
        /// Does nothing in this stub either. CPF scrolls back to the top.
        /// </summary>
        public void ScrollToTop() { }

        /// <summary>CPF's template: a grid holding the content and, second, the vertical scroll bar.</summary>
        protected override void PlaceContent(UIElement content)
        {
            if (Children.Count == 0)
            {
                Children.Add(new Grid { Children = { new ScrollBar() } });
            }
            GetChildren()[0].Children.Insert(0, content);
        }
    }

    /// <summary>
    /// The part of a text box that shows its text. It holds the caret, a Line, in the layers the
    /// callers walk down to it (the scroll viewer's grid, this view, text layer, line); nothing measures the text, so the
    /// caret stays at the view's origin.
    /// </summary>
    public class TextBoxView : UIElement
    {
        public TextBoxView()
        {
            Children.Add(new Panel { Children = { new Panel { Children = { new CPF.Shapes.Line() } } } });
        }
    }

    /// <summary>A text box whose text is its document: typed or inserted text becomes characters at the caret, and the text is the document's characters.</summary>
    public class TextBox : Control
    {
        private TextBoxView view;
        private bool syncing;

        public TextBox()
        {
            Document.Children.CollectionChanged += (s, e) => { if (!syncing) SetText(DocumentText(), false); };
        }

        public event EventHandler TextChanged { add { AddHandler(nameof(TextChanged), value); } remove { RemoveHandler(nameof(TextChanged), value); } }

        public string Text
        {
            get { return GetValue<string>() ?? ""; }
            set { SetText(value ?? "", true); }
        }

        private void SetText(string value, bool toDocument)
        {
            string old = Text;
            SetValue(value, nameof(Text));
            if (toDocument && DocumentText() != value)
            {
                syncing = true;
                Document.Children.Clear();
                foreach (char c in value) Document.Children.Add(new CPF.Documents.DocumentChar(c));
                syncing = false;
                CaretIndex.Clear();
                CaretIndex.Add((uint)Document.Children.Count);
            }
            if (old != value) RaiseEvent(EventArgs.Empty, nameof(TextChanged));
        }

        private string DocumentText()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (CPF.Documents.IDocumentElement e in Document.Children)
            {
                CPF.Documents.DocumentChar c = e as CPF.Documents.DocumentChar;
                if (c != null) text.Append(c.Char);
            }
            return text.ToString();
        }

        protected TextBoxView TextBoxView { get { return view ?? (view = new TextBoxView()); } }

        public CPF.Documents.Document Document { get; } = new CPF.Documents.Document();

        /// <summary>The caret position, as indexes into the document.</summary>
        public IList<uint> CaretIndex { get; } = new List<uint>();

        /// <summary>Nothing is drawn, so no selection is kept.</summary>
        public void SelectAll()
        {
        }

        /// <summary>
        /// The index argument is ignored in this stub: the image always goes through Document.Add.
        /// CPF's text box uses the index to choose where the image goes.
        /// </summary>
        public void InsertImage(object img, int index = -1)
        {
            Document.Add(new CPF.Documents.InlineUIContainer { UIElement = new Picture { Source = img } });
        }

        public bool AcceptsReturn { get { return GetValue<bool>(); } set { SetValue(value); } }
        public uint MaxLength { get { return GetValue<uint>(); } set { SetValue(value); } }
        public bool WordWarp { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsReadOnly { get { return GetValue<bool>(); } set { SetValue(value); } }
        public char PasswordChar { get { return GetValue<char>(); } set { SetValue(value); } }
        public bool IsInputMethodEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsAllowPasteImage { get { return GetValue<bool>(); } set { SetValue(value); } }
        public ScrollBarVisibility VScrollBarVisibility { get { return GetValue<ScrollBarVisibility>(); } set { SetValue(value); } }
        public ScrollBarVisibility HScrollBarVisibility { get { return GetValue<ScrollBarVisibility>(); } set { SetValue(value); } }
        public float VerticalScrollBarValue { get { return GetValue<float>(); } set { SetValue(value); } }
        public float HorizontalScrollBarValue { get { return GetValue<float>(); } set { SetValue(value); } }

        /// <summary>Typed text: the TextInput handlers run first and may refuse it by setting Handled.</summary>
        protected internal override void OnTextInput(TextInputEventArgs e)
        {
            base.OnTextInput(e);
            if (!e.Handled && !IsReadOnly) InsertText(e.Text);
        }

        /// <summary>Inserts the characters at the document index (at the caret, or the end, when out of range); the caret moves after them.</summary>
        public void InsertText(string text, int index = -1, short styleId = -1)
        {
            if (index < 0 || index > Document.Children.Count) index = CaretIndex.Count > 0 && CaretIndex[0] <= Document.Children.Count ? (int)CaretIndex[0] : Document.Children.Count;
            foreach (char c in text ?? "") Document.Children.Insert(index++, new CPF.Documents.DocumentChar(c));
            CaretIndex.Clear();
            CaretIndex.Add((uint)index);
        }

        /// <summary>
        /// Does nothing in this stub. CPF scrolls the text box to the end of its content.
        /// </summary>
        public void ScrollToEnd() { }

        /// <summary>
        /// Does nothing in this stub, and the caret is never measured. CPF scrolls until the caret
        /// is in view.
        /// </summary>
        public void ScrollToCaret() { }

        /// <summary>The template: a scroll viewer holding the view.</summary>
        protected override void InitializeComponent()
        {
            Children.Add(new ScrollViewer { Content = TextBoxView });
        }
    }
}
