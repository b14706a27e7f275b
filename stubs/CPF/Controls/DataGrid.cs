// Stand-in for CPF's data grid (CPF is a UI framework served by no registry): columns with their
// bindings and templates, a header per column from its template, a row per item. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CPF.Controls
{
    public enum DataGridSelectionMode
    {
        Single,
        Extended,
    }

    public struct DataGridLength
    {
        public DataGridLength(float value)
        {
            Value = value;
        }

        public float Value { get; private set; }

        public static implicit operator DataGridLength(float value) { return new DataGridLength(value); }

        public static implicit operator DataGridLength(string s)
        {
            float v;
            return float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? new DataGridLength(v) : new DataGridLength(0);
        }
    }

    public class DataGridBinding
    {
        public DataGridBinding() { }

        public DataGridBinding(string sourcePropertyName, BindingMode bindingMode = BindingMode.OneWay)
        {
            SourcePropertyName = sourcePropertyName;
            BindingMode = bindingMode;
        }

        public string SourcePropertyName { get; set; }
        public BindingMode BindingMode { get; set; }
        public Func<object, object> Convert { get; set; }
        public Func<object, object> ConvertBack { get; set; }
    }

    public abstract class DataGridColumn : CpfObject
    {
        public DataGridBinding Binding { get { return GetValue<DataGridBinding>(); } set { SetValue(value); } }
        public DataGridLength Width { get { return GetValue<DataGridLength>(); } set { SetValue(value); } }
        public UIElementTemplate<DataGridColumnTemplate> HeaderTemplate { get { return GetValue<UIElementTemplate<DataGridColumnTemplate>>(); } set { SetValue(value); } }
        public object Header { get { return GetValue<object>(); } set { SetValue(value); } }
        public object Tag { get { return GetValue<object>(); } set { SetValue(value); } }
        [PropertyMetadata(true)]
        public bool CanUserResize { get { return GetValue<bool>(); } set { SetValue(value); } }
        public DataGrid DataGridOwner { get; internal set; }
    }

    public class DataGridTemplateColumn : DataGridColumn
    {
        public UIElementTemplate<DataGridCellTemplate> CellTemplate { get { return GetValue<UIElementTemplate<DataGridCellTemplate>>(); } set { SetValue(value); } }
    }

    public class DataGridCellTemplate : Control
    {
        public DataGridCell Cell { get; internal set; }

        public void Error(Binding binding, object value, Exception e) { }

        public Func<object, object> Convert(Func<object, object> func) { return func; }

        public Func<object, object> ConvertBack(Func<object, object> func) { return func; }
    }

    public class DataGridColumnTemplate : ContentControl
    {
        public DataGridColumn Column { get; internal set; }

        public void ThumbDragDelta(CpfObject sender, object data) { }
    }

    public class DataGridCell : Control
    {
        public DataGridColumn Column { get; internal set; }
        public DataGridRow Row { get; internal set; }
    }

    public class DataGridRow : Control
    {
        public DataGrid DataGridOwner { get; internal set; }
        public int Index { get { return GetValue<int>(); } set { SetValue(value); } }
        public bool IsSelected { get { return GetValue<bool>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// Rows are made from the items as in any items control, but no row gets cells: no column's
    /// CellTemplate or Binding is applied to an item, whereas CPF's grid fills each row with a cell
    /// per column.
    /// </summary>
    public class DataGrid : MultiSelector<DataGridRow>
    {
        private Collection<DataGridColumn> columns;

        public Collection<DataGridColumn> Columns
        {
            get
            {
                if (columns == null) columns = new Collection<DataGridColumn>();
                foreach (DataGridColumn c in columns) c.DataGridOwner = this;
                return columns;
            }
            set { columns = value; }
        }

        public DataGridSelectionMode SelectionMode { get { return GetValue<DataGridSelectionMode>(); } set { SetValue(value); } }

        /// <summary>Makes each column's header from its HeaderTemplate, with the column and its Header as Content.</summary>
        protected override void InitializeComponent()
        {
            foreach (DataGridColumn c in Columns)
            {
                if (c.HeaderTemplate == null) continue;
                DataGridColumnTemplate header = c.HeaderTemplate.CreateElement();
                header.Column = c;
                header.Content = c.Header;
                Children.Add(header);
            }
        }
    }
}
