// Stand-in for the DevExpress WinForms grid columns (DevExpress.XtraGrid.Columns), written from the way 004/005 call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// Only Left has an effect in these stubs, where it freezes the hosted grid column. Right is
    /// treated like None, unlike DevExpress, which keeps such a column at the view's right edge.
    /// </summary>
    public enum FixedStyle { None, Left, Right }

    /// <summary>A column of a grid view: a field of the data source, shown when Visible.</summary>
    public class GridColumn : Component
    {
        private string caption;
        private string fieldName = string.Empty;
        private bool visible;
        private int visibleIndex = -1;
        private RepositoryItem columnEdit;
        private int width = 75;

        public GridColumn()
        {
            AppearanceCell = new AppearanceObject();
            AppearanceHeader = new AppearanceObject();
            OptionsColumn = new OptionsColumn(this);
        }

        /// <summary>The view the column belongs to.</summary>
        public ColumnView View { get; internal set; }

        public string Name { get; set; }

        public object Tag { get; set; }

        public string FieldName
        {
            get { return fieldName; }
            set { if (fieldName != (value ?? string.Empty)) { fieldName = value ?? string.Empty; Changed(); } }
        }

        public string Caption
        {
            get { return string.IsNullOrEmpty(caption) ? fieldName : caption; }
            set { if (caption != value) { caption = value; Changed(); } }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                if (View != null)
                    View.OnColumnVisibleChanged(this);
                else if (visible && visibleIndex < 0)
                    visibleIndex = 0;
                Changed();
            }
        }

        /// <summary>Position among the visible columns; -1 hides the column.</summary>
        public int VisibleIndex
        {
            get { return visible ? visibleIndex : -1; }
            set
            {
                visibleIndex = value;
                visible = value >= 0;
                Changed();
            }
        }

        internal int RawVisibleIndex { get { return visibleIndex; } set { visibleIndex = value; } }

        public int Width
        {
            get { return width; }
            set { if (width != value) { width = value; Changed(); } }
        }

        public int VisibleWidth { get { return visible ? width : 0; } }

        public FixedStyle Fixed { get; set; }

        public RepositoryItem ColumnEdit
        {
            get { return columnEdit; }
            set { if (columnEdit != value) { columnEdit = value; Changed(); } }
        }

        /// <summary>The editor used for the cells: the column's own, else none (plain text).</summary>
        public RepositoryItem RealColumnEdit { get { return columnEdit; } }

        public AppearanceObject AppearanceCell { get; private set; }

        /// <summary>
        /// Nothing in these stubs applies this appearance to the column header. In DevExpress its
        /// enabled options style the header.
        /// </summary>
        public AppearanceObject AppearanceHeader { get; private set; }

        public OptionsColumn OptionsColumn { get; private set; }

        /// <summary>A column is read-only when its options or its editor say so.</summary>
        public bool ReadOnly
        {
            get { return OptionsColumn.ReadOnly || !OptionsColumn.AllowEdit || (columnEdit != null && columnEdit.ReadOnly); }
        }

        /// <summary>The type of the field's values, from the data source's property descriptor.</summary>
        public Type ColumnType
        {
            get
            {
                PropertyDescriptor pd = View != null ? View.FindProperty(fieldName) : null;
                return pd != null ? pd.PropertyType : typeof(object);
            }
        }

        internal void Changed()
        {
            if (View != null)
                View.OnColumnChanged(this);
        }
    }

    public class OptionsColumn
    {
        private readonly GridColumn owner;
        private bool allowEdit = true;
        private bool readOnly;

        internal OptionsColumn(GridColumn owner) { this.owner = owner; }

        public bool AllowEdit
        {
            get { return allowEdit; }
            set { if (allowEdit != value) { allowEdit = value; owner.Changed(); } }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { if (readOnly != value) { readOnly = value; owner.Changed(); } }
        }

        /// <summary>
        /// AllowSize is only stored, and nothing in these stubs reads it. In DevExpress, setting it
        /// to false stops the user from resizing the column.
        /// </summary>
        public bool AllowSize { get; set; } = true;
    }

    /// <summary>The columns of a view, by index or by field name.</summary>
    public class GridColumnCollection : IEnumerable
    {
        private readonly ColumnView view;
        private readonly List<GridColumn> columns = new List<GridColumn>();

        internal GridColumnCollection(ColumnView view) { this.view = view; }

        public int Count { get { return columns.Count; } }

        public GridColumn this[int index] { get { return columns[index]; } }

        /// <summary>The column with this field name (or component name), null when there is none.</summary>
        public GridColumn this[string fieldName]
        {
            get
            {
                foreach (GridColumn column in columns)
                    if (column.FieldName == fieldName)
                        return column;
                foreach (GridColumn column in columns)
                    if (column.Name == fieldName)
                        return column;
                return null;
            }
        }

        public GridColumn ColumnByFieldName(string fieldName) { return this[fieldName]; }

        public void Add(GridColumn column)
        {
            if (columns.Contains(column))
                return;
            columns.Add(column);
            column.View = view;
            view.OnColumnsChanged();
        }

        public void AddRange(GridColumn[] items)
        {
            foreach (GridColumn column in items)
                Add(column);
        }

        public void Remove(GridColumn column)
        {
            if (columns.Remove(column))
            {
                column.View = null;
                view.OnColumnsChanged();
            }
        }

        public void Clear()
        {
            foreach (GridColumn column in columns)
                column.View = null;
            columns.Clear();
            view.OnColumnsChanged();
        }

        internal List<GridColumn> Items { get { return columns; } }

        public IEnumerator GetEnumerator() { return columns.GetEnumerator(); }
    }

    /// <summary>A column filter given by its filter string, e.g. "[name] = 'x'".</summary>
    public class ColumnFilterInfo
    {
        public ColumnFilterInfo() : this(string.Empty) { }

        public ColumnFilterInfo(string filterString)
        {
            FilterString = filterString ?? string.Empty;
        }

        public string FilterString { get; private set; }
    }
}
