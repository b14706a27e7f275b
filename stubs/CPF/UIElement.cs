// Stand-in for CPF (served by no registry): the element tree. Children, Parent and Root, names
// that a presenter finds, named events that also run the element's Commands. Layout is only the
// values that are set; nothing is measured or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using CPF.Controls;
using CPF.Drawing;
using CPF.Input;

namespace CPF
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed,
    }

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { }

        public RoutedEventArgs(object source)
        {
            OriginalSource = source;
        }

        public bool Handled { get; set; }
        public object OriginalSource { get; set; }
    }

    public class Visual : CpfObject
    {
        public bool ClipToBounds { get { return GetValue<bool>(); } set { SetValue(value); } }
    }

    public class UIElement : Visual
    {
        private UIElementCollection children;
        private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();
        private readonly Dictionary<string, List<UIElement>> presenters = new Dictionary<string, List<UIElement>>();
        private UIElement registeredWith;

        public UIElement Parent { get; internal set; }

        internal override CpfObject InheritanceParent { get { return Parent; } }

        /// <summary>The top of the tree this element is in (a window once it is added to one).</summary>
        public View Root
        {
            get
            {
                UIElement e = this;
                while (e.Parent != null) e = e.Parent;
                return e as View;
            }
        }

        public UIElementCollection Children { get { return children ?? (children = new UIElementCollection(this)); } }

        public IReadOnlyList<UIElement> GetChildren()
        {
            return children == null ? (IReadOnlyList<UIElement>)new UIElement[0] : children.ToList();
        }

        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); Register(); }
        }

        /// <summary>The element that finds this one by its Name with FindPresenterByName.</summary>
        public UIElement PresenterFor
        {
            get { return GetValue<UIElement>(); }
            set { SetValue(value); Register(); }
        }

        private void Register()
        {
            if (registeredWith != null) registeredWith.Unregister(this);
            registeredWith = null;
            UIElement p = PresenterFor;
            string n = Name;
            if (p == null || string.IsNullOrEmpty(n)) return;
            List<UIElement> list;
            if (!p.presenters.TryGetValue(n, out list)) p.presenters[n] = list = new List<UIElement>();
            list.Add(this);
            registeredWith = p;
        }

        private void Unregister(UIElement e)
        {
            foreach (List<UIElement> list in presenters.Values) list.Remove(e);
        }

        /// <summary>The element of type T that named itself for this presenter; null when none has the name.</summary>
        public T FindPresenterByName<T>(string name) where T : UIElement
        {
            List<UIElement> list;
            if (name == null || !presenters.TryGetValue(name, out list)) return null;
            foreach (UIElement e in list)
            {
                if (e is T) return (T)e;
            }
            return null;
        }

        /// <summary>Every descendant of type T, depth first.</summary>
        public IEnumerable<T> Find<T>() where T : UIElement
        {
            if (children == null) yield break;
            foreach (UIElement c in children.ToList())
            {
                if (c is T) yield return (T)c;
                foreach (T d in c.Find<T>()) yield return d;
            }
        }

        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField Width { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField Height { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MarginTop { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MarginLeft { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MarginRight { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MarginBottom { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MaxWidth { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MaxHeight { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MinWidth { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        [PropertyMetadata(typeof(FloatField), "Auto")]
        public FloatField MinHeight { get { return GetValue<FloatField>(); } set { SetValue(value); } }

        public ThicknessField Margin
        {
            get { return new ThicknessField(MarginLeft, MarginTop, MarginRight, MarginBottom); }
            set { MarginLeft = value.Left; MarginTop = value.Top; MarginRight = value.Right; MarginBottom = value.Bottom; }
        }

        public SizeField Size
        {
            get { return new SizeField(Width, Height); }
            set { Width = value.Width; Height = value.Height; }
        }

        public Visibility Visibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }
        public Classes Classes { get { return GetValue<Classes>(); } set { SetValue(value); } }
        public Cursor Cursor { get { return GetValue<Cursor>(); } set { SetValue(value); } }
        public object ToolTip { get { return GetValue<object>(); } set { SetValue(value); } }
        public bool IsAntiAlias { get { return GetValue<bool>(); } set { SetValue(value); } }
        [PropertyMetadata(true)]
        public bool Focusable { get { return GetValue<bool>(); } set { SetValue(value); } }
        [PropertyMetadata(true)]
        public bool IsEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        [PropertyMetadata(true)]
        public bool IsHitTestVisible { get { return GetValue<bool>(); } set { SetValue(value); } }
        public object Tag { get { return GetValue<object>(); } set { SetValue(value); } }
        public int ZIndex { get { return GetValue<int>(); } set { SetValue(value); } }
        public Controls.ContextMenu ContextMenu { get { return GetValue<Controls.ContextMenu>(); } set { SetValue(value); } }
        public PointField RenderTransformOrigin { get { return GetValue<PointField>(); } set { SetValue(value); } }
        public Transform RenderTransform { get { return GetValue<Transform>(); } set { SetValue(value); } }
        public Rect RenderBounds { get { return new Rect(new Point(), ActualSize); } }
        private Triggers triggers;
        public Triggers Triggers { get { return triggers ?? (triggers = new Triggers()); } }
        public bool AllowDrop { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsFocused { get { return GetValue<bool>(); } private set { SetValue(value); } }
        public bool IsMouseOver { get { return GetValue<bool>(); } private set { SetValue(value); } }
        public const string IsMouseOverProperty = nameof(IsMouseOver);
        /// <summary>The pointer (the mouse) is over the element.</summary>
        public bool IsPointerOver { get { return IsMouseOver; } }

        /// <summary>The size the element has: its set width and height, 0 where they are not numbers.</summary>
        public Size ActualSize
        {
            get { return new Size(Width.Unit == Unit.Default ? Width.Value : 0, Height.Unit == Unit.Default ? Height.Value : 0); }
            // The setter ignores its value, unlike CPF, where ActualSize is the size that layout
            // gives the element.
            protected set { }
        }

        /// <summary>Nothing is drawn: designers are never running.</summary>
        public bool DesignMode { get { return false; } }

        /// <summary>
        /// Always returns true, even when Focusable or IsEnabled is false. It only swaps the
        /// IsFocused flags with the root's FocusedElement and raises no GotFocus or LostFocus,
        /// unlike CPF, where focusing raises those events.
        /// </summary>
        public bool Focus()
        {
            View root = Root;
            if (root != null && root.FocusedElement != null) root.FocusedElement.IsFocused = false;
            IsFocused = true;
            if (root != null) root.FocusedElement = this;
            return true;
        }

        /// <summary>
        /// Does nothing in this stub, unlike CPF, where it asks for the element to be redrawn.
        /// </summary>
        public void Invalidate() { }

        /// <summary>Queues the action onto the UI loop.</summary>
        public void BeginInvoke(Action action)
        {
            CPF.Threading.Dispatcher.MainThread.BeginInvoke(action);
        }

        /// <summary>
        /// Does nothing in this stub, unlike CPF, where it asks for the element to be arranged
        /// again.
        /// </summary>
        public void InvalidateArrange() { }

        /// <summary>
        /// Captures nothing and always reports success, unlike CPF, where the element gets the
        /// mouse input until the capture is released.
        /// </summary>
        public virtual bool CaptureMouse() { return true; }

        /// <summary>
        /// Does nothing, since CaptureMouse captures nothing here.
        /// </summary>
        public virtual void ReleaseMouseCapture() { }

        /// <summary>
        /// Gives the point back unchanged, unlike CPF, where it is converted from element to screen
        /// coordinates.
        /// </summary>
        public Point PointToScreen(Point point) { return point; }

        /// <summary>
        /// Gives the point back unchanged, unlike CPF, where it is converted from element to view
        /// coordinates.
        /// </summary>
        public Point PointToView(Point point) { return point; }

        public Point TransformPoint(Point point) { return point; }

        // Named events: each also runs the Commands bound to its name.
        public event EventHandler<MouseButtonEventArgs> MouseDown { add { AddHandler(nameof(MouseDown), value); } remove { RemoveHandler(nameof(MouseDown), value); } }
        public event EventHandler<MouseButtonEventArgs> MouseUp { add { AddHandler(nameof(MouseUp), value); } remove { RemoveHandler(nameof(MouseUp), value); } }
        public event EventHandler<MouseEventArgs> MouseEnter { add { AddHandler(nameof(MouseEnter), value); } remove { RemoveHandler(nameof(MouseEnter), value); } }
        public event EventHandler<MouseEventArgs> MouseLeave { add { AddHandler(nameof(MouseLeave), value); } remove { RemoveHandler(nameof(MouseLeave), value); } }
        public event EventHandler<MouseWheelEventArgs> MouseWheel { add { AddHandler(nameof(MouseWheel), value); } remove { RemoveHandler(nameof(MouseWheel), value); } }
        public event EventHandler<TextInputEventArgs> TextInput { add { AddHandler(nameof(TextInput), value); } remove { RemoveHandler(nameof(TextInput), value); } }
        public event EventHandler<KeyEventArgs> KeyDown { add { AddHandler(nameof(KeyDown), value); } remove { RemoveHandler(nameof(KeyDown), value); } }
        public event EventHandler<KeyEventArgs> KeyUp { add { AddHandler(nameof(KeyUp), value); } remove { RemoveHandler(nameof(KeyUp), value); } }
        public event EventHandler<RoutedEventArgs> LostFocus { add { AddHandler(nameof(LostFocus), value); } remove { RemoveHandler(nameof(LostFocus), value); } }
        public event EventHandler<RoutedEventArgs> GotFocus { add { AddHandler(nameof(GotFocus), value); } remove { RemoveHandler(nameof(GotFocus), value); } }
        public event EventHandler DesiredSizeChanged { add { AddHandler(nameof(DesiredSizeChanged), value); } remove { RemoveHandler(nameof(DesiredSizeChanged), value); } }
        public event EventHandler<DragEventArgs> DragOver { add { AddHandler(nameof(DragOver), value); } remove { RemoveHandler(nameof(DragOver), value); } }
        public event EventHandler DragLeave { add { AddHandler(nameof(DragLeave), value); } remove { RemoveHandler(nameof(DragLeave), value); } }

        protected void AddHandler(string name, Delegate handler)
        {
            Delegate d;
            handlers.TryGetValue(name, out d);
            handlers[name] = Delegate.Combine(d, handler);
        }

        protected void RemoveHandler(string name, Delegate handler)
        {
            Delegate d;
            if (handlers.TryGetValue(name, out d)) handlers[name] = Delegate.Remove(d, handler);
        }

        /// <summary>Raises the named event: its handlers, then the Commands bound to the name.</summary>
        public void RaiseEvent(EventArgs e, string eventName)
        {
            Delegate d;
            if (handlers.TryGetValue(eventName, out d) && d != null) d.DynamicInvoke(this, e);
            Commands.Invoke(eventName, e);
        }

        /// <summary>A press: MouseDown, then the callers' MouseLeftButtonDown or MouseRightButtonDown for that button.</summary>
        protected internal virtual void OnMouseDown(MouseButtonEventArgs e)
        {
            RaiseEvent(e, nameof(MouseDown));
            if (e.MouseButton == MouseButton.Left) RaiseEvent(e, "MouseLeftButtonDown");
            if (e.MouseButton == MouseButton.Right) RaiseEvent(e, "MouseRightButtonDown");
        }
        protected internal virtual void OnMouseUp(MouseButtonEventArgs e) { RaiseEvent(e, nameof(MouseUp)); }
        protected internal virtual void OnPreviewMouseUp(MouseButtonEventArgs e) { }
        protected internal virtual void OnMouseMove(MouseEventArgs e) { RaiseEvent(e, "MouseMove"); }
        protected internal virtual void OnMouseEnter(MouseEventArgs e) { IsMouseOver = true; RaiseEvent(e, nameof(MouseEnter)); }
        protected internal virtual void OnMouseLeave(MouseEventArgs e) { IsMouseOver = false; RaiseEvent(e, nameof(MouseLeave)); }
        protected internal virtual void OnDoubleClick(RoutedEventArgs e) { RaiseEvent(e, "DoubleClick"); }
        protected internal virtual void OnKeyUp(KeyEventArgs e) { RaiseEvent(e, nameof(KeyUp)); }
        protected internal virtual void OnKeyDown(KeyEventArgs e) { RaiseEvent(e, nameof(KeyDown)); }
        protected internal virtual void OnTextInput(TextInputEventArgs e) { RaiseEvent(e, nameof(TextInput)); }

        /// <summary>Called when the element enters a tree; controls build themselves there once the tree is shown.</summary>
        internal virtual void OnAttached()
        {
            OnInheritedContextChanged();
            View root = Root;
            if (root != null && root.IsInitialized) InitializeTree();
        }

        internal override void OnInheritedContextChanged()
        {
            base.OnInheritedContextChanged();
            if (children != null)
            {
                foreach (UIElement c in children.ToList()) c.OnInheritedContextChanged();
            }
        }

        /// <summary>Initializes each control of this subtree that is not yet initialized.</summary>
        internal virtual void InitializeTree()
        {
            if (children != null)
            {
                foreach (UIElement c in children.ToList()) c.InitializeTree();
            }
        }
    }

    public class UIElementCollection : IEnumerable<UIElement>
    {
        private readonly UIElement owner;
        private readonly List<UIElement> items = new List<UIElement>();

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        public int Count { get { return items.Count; } }

        public UIElement this[int index]
        {
            get { return items[index]; }
            set { RemoveAt(index); Insert(index, value); }
        }

        public T Add<T>(T visual) where T : UIElement
        {
            Insert(items.Count, visual);
            return visual;
        }

        public void Insert(int index, UIElement element)
        {
            if (element.Parent != null && element.Parent != owner) element.Parent.Children.Remove(element);
            items.Insert(index, element);
            element.Parent = owner;
            element.OnAttached();
        }

        public void Remove(UIElement value)
        {
            if (items.Remove(value)) value.Parent = null;
        }

        public void RemoveAt(int index)
        {
            Remove(items[index]);
        }

        public void Clear()
        {
            foreach (UIElement e in items.ToArray()) Remove(e);
        }

        public bool Contains(UIElement e)
        {
            return items.Contains(e);
        }

        public int IndexOf(UIElement e)
        {
            return items.IndexOf(e);
        }

        internal List<UIElement> ToList()
        {
            return new List<UIElement>(items);
        }

        public IEnumerator<UIElement> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>Style class names; styling does nothing more.</summary>
    public class Classes
    {
        private readonly string text;

        public Classes(string text)
        {
            this.text = text;
        }

        public static implicit operator Classes(string text)
        {
            return new Classes(text);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public enum Cursors
    {
        Arrow,
        Hand,
        Wait,
        No,
        SizeWestEast,
        SizeNorthSouth,
        SizeAll,
        Ibeam,
        TopLeftCorner,
        TopRightCorner,
        BottomLeftCorner,
        BottomRightCorner,
        Cross,
        RightSide,
        LeftSide,
        Default,
    }

    public class Cursor
    {
        public Cursor(Cursors type)
        {
            Type = type;
        }

        public Cursors Type { get; private set; }

        public static implicit operator Cursor(Cursors type)
        {
            return new Cursor(type);
        }
    }
}
