// Stand-in for CPF's item controls (CPF is a UI framework served by no registry): an items
// control makes one element per item (from its ItemTemplate, with the item as DataContext) in
// its ItemsHost, and remakes them when the item list changes; a list box's ItemsHost sits in the
// scroll viewer of its template; a tree's item elements hold the item's own items
// (ItemsMemberPath). Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CPF.Drawing;

namespace CPF.Controls
{
    public enum SelectionMode
    {
        Single,
        Multiple,
        Extended,
    }

    public enum PlacementMode
    {
        Mouse,
        Margin,
        Padding,
        Bottom,
        Right,
    }

    public enum Dock
    {
        Left,
        Top,
        Right,
        Bottom,
    }
}

// CPF keeps its templates in its own namespace.
namespace CPF
{
    using CPF.Controls;

    /// <summary>Makes an element: from a type, or by handing on an element given as the template.</summary>
    public class UIElementTemplate
    {
        private readonly Type type;
        private readonly UIElement element;

        public UIElementTemplate(Type type)
        {
            this.type = type;
        }

        public UIElementTemplate(UIElement element)
        {
            this.element = element;
        }

        /// <summary>A new element of the type, or a copy of the element given (its values and commands).</summary>
        public UIElement CreateElement()
        {
            if (element == null) return (UIElement)Activator.CreateInstance(type, true);
            UIElement copy = (UIElement)Activator.CreateInstance(element.GetType(), true);
            copy.CopyFrom(element);
            return copy;
        }

        public static implicit operator UIElementTemplate(Type type) { return new UIElementTemplate(type); }
    }

    public class UIElementTemplate<T> : UIElementTemplate where T : UIElement
    {
        public UIElementTemplate(Type type) : base(type) { }

        public UIElementTemplate(T element) : base(element) { }

        public new T CreateElement() { return (T)base.CreateElement(); }

        public static implicit operator UIElementTemplate<T>(Type type) { return new UIElementTemplate<T>(type); }
        public static implicit operator UIElementTemplate<T>(T element) { return new UIElementTemplate<T>(element); }
    }
}

namespace CPF.Controls
{
    /// <summary>The item controls' property names, for Bind.</summary>
    public static class ItemsControl
    {
        public const string ItemsProperty = "Items";
    }

    public abstract class ItemsControl<T> : Control where T : UIElement
    {
        private Panel itemsHost;
        private INotifyCollectionChanged watched;

        public IList Items
        {
            get
            {
                IList l = GetValue<IList>();
                if (l == null)
                {
                    l = new Collection<object>();
                    Items = l;
                }
                return l;
            }
            set
            {
                if (watched != null) watched.CollectionChanged -= OnItemsChanged;
                if (value != null && value.IsFixedSize)
                {
                    // An array set as the items becomes a list of them, to which items may be added.
                    Collection<object> copy = new Collection<object>();
                    copy.AddRange(value.Cast<object>());
                    value = copy;
                }
                SetValue(value);
                watched = value as INotifyCollectionChanged;
                if (watched != null) watched.CollectionChanged += OnItemsChanged;
                MakeItems();
            }
        }

        public UIElementTemplate<T> ItemTemplate { get { return GetValue<UIElementTemplate<T>>(); } set { SetValue(value); MakeItems(); } }
        public UIElementTemplate<Panel> ItemsPanel { get { return GetValue<UIElementTemplate<Panel>>() ?? new UIElementTemplate<Panel>(typeof(StackPanel)); } set { SetValue(value); } }
        public string DisplayMemberPath { get { return GetValue<string>(); } set { SetValue(value); } }

        /// <summary>The panel that holds the item elements.</summary>
        public Panel ItemsHost
        {
            get
            {
                MakeItemsHost();
                return itemsHost;
            }
        }

        protected void MakeItemsHost()
        {
            if (itemsHost == null)
            {
                itemsHost = ItemsPanel.CreateElement();
                PlaceItemsHost(itemsHost);
            }
        }

        /// <summary>Puts the items panel into the control's template: by default it is the control's child.</summary>
        protected virtual void PlaceItemsHost(Panel host)
        {
            Children.Add(host);
        }

        /// <summary>The element made for each item, in order.</summary>
        public IEnumerable<T> ItemElements()
        {
            return ItemsHost.Children.OfType<T>();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MakeItems();
        }

        protected virtual T CreateItemElement()
        {
            UIElementTemplate<T> t = ItemTemplate;
            return t != null ? t.CreateElement() : (T)Activator.CreateInstance(typeof(T), true);
        }

        /// <summary>Called for each element made for an item, once its DataContext is the item.</summary>
        protected virtual void PrepareItemElement(T element, object item) { }

        private void MakeItems()
        {
            IList items = GetValue<IList>(nameof(Items));
            Panel host = ItemsHost;
            host.Children.Clear();
            if (items == null) return;
            foreach (object item in items)
            {
                T e = item as T;
                if (e == null)
                {
                    e = CreateItemElement();
                    e.DataContext = item;
                    PrepareItemElement(e, item);
                    ContentControl cc = e as ContentControl;
                    if (cc != null && DisplayMemberPath != null) cc.Content = PropertyAccess.Get(item, DisplayMemberPath);
                }
                host.Children.Add(e);
            }
        }
    }

    public abstract class MultiSelector<T> : ItemsControl<T> where T : UIElement
    {
        public event EventHandler SelectionChanged { add { AddHandler(nameof(SelectionChanged), value); } remove { RemoveHandler(nameof(SelectionChanged), value); } }

        public Collection<int> SelectedIndexs { get; } = new Collection<int>();

        [PropertyMetadata(-1)]
        public int SelectedIndex
        {
            get { return SelectedIndexs.Count > 0 ? SelectedIndexs[0] : -1; }
            // Only the index list changes here; no item element's IsSelected is set, whereas CPF
            // also marks the selected item's element as selected.
            set
            {
                SelectedIndexs.Clear();
                if (value >= 0) SelectedIndexs.Add(value);
                SetValue(value);
                RaiseEvent(EventArgs.Empty, nameof(SelectionChanged));
            }
        }

        public IEnumerable<object> SelectedItems
        {
            get
            {
                IList items = Items;
                return SelectedIndexs.Where(i => i >= 0 && i < items.Count).Select(i => items[i]).ToList();
            }
        }

        public object SelectedValue
        {
            get { return SelectedItems.FirstOrDefault(); }
            set
            {
                IList items = Items;
                SelectedIndex = items.IndexOf(value);
            }
        }
    }

    public class ListBox : MultiSelector<ListBoxItem>
    {
        public ListBox()
        {
            // The template is there from the start, as CPF's is once the control is made.
            MakeItemsHost();
        }

        /// <summary>CPF's list box template: a scroll viewer holding the items panel.</summary>
        protected override void PlaceItemsHost(Panel host)
        {
            Children.Add(new ScrollViewer { Content = host });
        }

        public SelectionMode SelectionMode { get { return GetValue<SelectionMode>(); } set { SetValue(value); } }
        /// <summary>
        /// The flag changes nothing in this stub: an element is made for every item either way,
        /// whereas CPF, with virtualizing on, makes elements only for the items in view.
        /// </summary>
        public bool IsVirtualizing { get { return GetValue<bool>(); } set { SetValue(value); } }
    }

    public class ListBoxItem : ContentControl
    {
        public bool IsSelected { get { return GetValue<bool>(); } set { SetValue(value); } }
    }

    public class ComboBox : ListBox
    {
        private Panel dropDownPanel;

        public Panel DropDownPanel { get { return dropDownPanel ?? (dropDownPanel = new Panel()); } private set { dropDownPanel = value; } }

        public string SelectedValueConvert(object data) { return data == null ? "" : data.ToString(); }

        public string SelectedItemsToText(object data) { return data == null ? "" : data.ToString(); }

        public void TextBoxTextToSelectValue(CpfObject sender, object e) { }
    }

    public class MenuItem : ItemsControl<MenuItem>
    {
        public object Header { get { return GetValue<object>(); } set { SetValue(value); } }
        public object Icon { get { return GetValue<object>(); } set { SetValue(value); } }
        public UIElementTemplate<UIElement> IconTemplate { get { return GetValue<UIElementTemplate<UIElement>>(); } set { SetValue(value); } }
        public Panel PopupPanel { get { return ItemsHost; } }
    }

    public class ContextMenu : ItemsControl<MenuItem>
    {
        /// <summary>Opened, the menu builds itself once, as a window does when it is shown.</summary>
        public bool IsOpen
        {
            get { return GetValue<bool>(); }
            // Opening builds the menu's elements but shows nothing, and Placement, PlacementTarget
            // and the popup margins go unused, whereas CPF opens the menu in a popup placed by
            // them.
            set
            {
                SetValue(value);
                if (value) InitializeTree();
            }
        }
        public UIElement PlacementTarget { get { return GetValue<UIElement>(); } set { SetValue(value); } }
        public PlacementMode Placement { get { return GetValue<PlacementMode>(); } set { SetValue(value); } }
        public FloatField PopupMarginLeft { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        public FloatField PopupMarginTop { get { return GetValue<FloatField>(); } set { SetValue(value); } }
        public FloatField PopupMarginBottm { get { return GetValue<FloatField>(); } set { SetValue(value); } }
    }

    public class TreeViewItem : ItemsControl<TreeViewItem>
    {
        public bool IsExpanded { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsSelected { get { return GetValue<bool>(); } set { SetValue(value); } }
        public string ItemsMemberPath { get { return GetValue<string>(); } set { SetValue(value); } }
        public object Header { get { return GetValue<object>(); } set { SetValue(value); } }

        /// <summary>Selects this item and clears the selection of the others in its tree.</summary>
        public void SingleSelect()
        {
            TreeView tree = null;
            for (UIElement e = Parent; e != null && tree == null; e = e.Parent) tree = e as TreeView;
            if (tree != null)
            {
                foreach (TreeViewItem i in tree.AllItems()) i.IsSelected = false;
                tree.SetSelected(this);
            }
            IsSelected = true;
        }

        public void ExpandSubtree()
        {
            IsExpanded = true;
            foreach (TreeViewItem i in ItemElements()) i.ExpandSubtree();
        }

        protected override void PrepareItemElement(TreeViewItem element, object item)
        {
            Nest(element, item, ItemsMemberPath, ItemTemplate);
        }

        /// <summary>An item's element holds the item's own items (its property named by ItemsMemberPath), made with the same template.</summary>
        internal static void Nest(TreeViewItem element, object item, string path, UIElementTemplate<TreeViewItem> template)
        {
            IList items = string.IsNullOrEmpty(path) ? null : PropertyAccess.Get(item, path) as IList;
            if (items == null) return;
            element.ItemsMemberPath = path;
            if (element.ItemTemplate == null) element.ItemTemplate = template;
            element.Items = items;
        }
    }

    public class TreeView : ItemsControl<TreeViewItem>
    {
        public string ItemsMemberPath { get { return GetValue<string>(); } set { SetValue(value); } }
        public UIElementTemplate<ContentTemplate> HeaderTemplate { get { return GetValue<UIElementTemplate<ContentTemplate>>(); } set { SetValue(value); } }
        public TreeViewItem SelectedItem { get; private set; }
        public object SelectedValue { get; private set; }

        internal void SetSelected(TreeViewItem item)
        {
            SelectedItem = item;
            SelectedValue = item == null ? null : item.DataContext;
        }

        /// <summary>Every item of the tree, depth first.</summary>
        public IEnumerable<TreeViewItem> AllItems()
        {
            return Find<TreeViewItem>();
        }

        protected override void PrepareItemElement(TreeViewItem element, object item)
        {
            TreeViewItem.Nest(element, item, ItemsMemberPath, ItemTemplate);
        }
    }

    public class ContentTemplate : Control
    {
    }

    public class TreeViewContentTemplate : ContentTemplate
    {
        public TreeViewItem TreeViewItem { get { return GetValue<TreeViewItem>(); } set { SetValue(value); } }
    }

    public class TabItem : ContentControl
    {
        public const string HeaderProperty = nameof(Header);
        public const string HeaderTemplateProperty = nameof(HeaderTemplate);

        public object Header { get { return GetValue<object>(); } set { SetValue(value); } }
        public UIElementTemplate<UIElement> HeaderTemplate { get { return GetValue<UIElementTemplate<UIElement>>(); } set { SetValue(value); } }
    }

    public class TabControl : Control
    {
        private Collection<TabItem> items;

        public Collection<TabItem> Items
        {
            get { return items ?? (items = new Collection<TabItem>()); }
            set { items = value; }
        }

        protected virtual void OnSwitch(TabItem oldItem, TabItem newItem) { }
    }

    public class Decorator : Control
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
    }

    public class VirtualizationPresenter<T> : Decorator where T : UIElement
    {
    }

    public class Thumb : Decorator
    {
    }

    public abstract class RangeBase : Control
    {
        public double Maximum { get { return GetValue<double>(); } set { SetValue(value); } }
        public double Minimum { get { return GetValue<double>(); } set { SetValue(value); } }
        public double Value { get { return GetValue<double>(); } set { SetValue(value); } }
    }

    public class ProgressBar : RangeBase
    {
    }

    public class ScrollBar : RangeBase
    {
    }

    public class Switch : ToggleButton
    {
    }

    /// <summary>A tray icon; there is no tray.</summary>
    public class NotifyIcon : CpfObject
    {
        /// <summary>There is no tray to click here, so nothing raises it.</summary>
        public event EventHandler Click;

        public bool Visible { get { return GetValue<bool>(); } set { SetValue(value); } }
        public string Text { get { return GetValue<string>(); } set { SetValue(value); } }
        public Image Icon { get { return GetValue<Image>(); } set { SetValue(value); } }
    }
}
