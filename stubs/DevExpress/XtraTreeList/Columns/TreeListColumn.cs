// Stand-in for the DevExpress WinForms tree list columns (DevExpress.XtraTreeList.Columns), written from the way 004/005 call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;

namespace DevExpress.XtraTreeList.Columns
{
    public enum FixedStyle { None, Left, Right }

    public enum AutoFilterCondition { Default, Like, Equals, Contains }

    /// <summary>A column of a tree list: a field of the data source, or a slot of the nodes' values.</summary>
    public class TreeListColumn : Component
    {
        private string fieldName = string.Empty;
        private string caption;
        private bool visible;
        private int visibleIndex = -1;
        private SortOrder sortOrder;

        public TreeListColumn()
        {
            AppearanceCell = new AppearanceObject();
            AppearanceHeader = new AppearanceObject();
            OptionsColumn = new TreeListOptionsColumn();
            OptionsFilter = new TreeListOptionsColumnFilter();
            Width = 75;
            MinWidth = 20;
            ImageIndex = -1;
        }

        public TreeList TreeList { get; internal set; }

        /// <summary>The column's position in the tree list's Columns (the slot of unbound node values).</summary>
        public int AbsoluteIndex { get { return TreeList != null ? TreeList.Columns.IndexOf(this) : -1; } }

        public string Name { get; set; }

        public object Tag { get; set; }

        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value ?? string.Empty; Changed(); }
        }

        public string Caption
        {
            get { return string.IsNullOrEmpty(caption) ? fieldName : caption; }
            set { caption = value; LayoutChanged(); }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                if (visible && TreeList != null)
                    visibleIndex = TreeList.Columns.Count(c => c != this && c.Visible);
                Changed();
            }
        }

        /// <summary>Position among the visible columns; -1 hides the column.</summary>
        public int VisibleIndex
        {
            get { return visible ? visibleIndex : -1; }
            set
            {
                // Other columns keep their indices here, so two columns can share one, and
                // ColumnLayout's stable OrderBy then puts them in collection order. DevExpress
                // moves the column to that position and renumbers the others.
                visibleIndex = value;
                visible = value >= 0;
                Changed();
            }
        }

        internal int RawVisibleIndex { get { return visibleIndex; } }

        private int width;
        private int minWidth;

        public int Width { get { return width; } set { width = value; LayoutChanged(); } }
        public int MinWidth { get { return minWidth; } set { minWidth = value; LayoutChanged(); } }
        /// <summary>
        /// Fixed, ImageIndex, SummaryFooter and RowFooterSummary only hold their values in this
        /// stub. DevExpress uses them to pin the column to an edge, to show a header image and to
        /// compute footer summaries.
        /// </summary>
        public FixedStyle Fixed { get; set; }
        public int ImageIndex { get; set; }
        public ColumnSortMode SortMode { get; set; }

        public SortOrder SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; if (TreeList != null) TreeList.OnSortChanged(); }
        }

        public SummaryItemType SummaryFooter { get; set; }
        public SummaryItemType RowFooterSummary { get; set; }

        private RepositoryItem columnEdit;

        public RepositoryItem ColumnEdit
        {
            get { return columnEdit; }
            set { columnEdit = value; Changed(); }
        }

        public AppearanceObject AppearanceCell { get; private set; }
        public AppearanceObject AppearanceHeader { get; private set; }
        public TreeListOptionsColumn OptionsColumn { get; private set; }
        public TreeListOptionsColumnFilter OptionsFilter { get; private set; }

        public bool ReadOnly
        {
            get { return OptionsColumn.ReadOnly || !OptionsColumn.AllowEdit || (ColumnEdit != null && ColumnEdit.ReadOnly); }
        }

        /// <summary>The type of the column's values, from the data source's property descriptor.</summary>
        public Type ColumnType
        {
            get
            {
                PropertyDescriptor pd = TreeList != null ? TreeList.FindProperty(fieldName) : null;
                return pd != null ? pd.PropertyType : typeof(object);
            }
        }

        private void LayoutChanged()
        {
            if (TreeList != null)
                TreeList.OnColumnLayoutChanged();
        }

        private void Changed()
        {
            if (TreeList != null)
                TreeList.OnColumnsChanged();
        }
    }

    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowMoveToCustomizationForm { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowInCustomizationForm { get; set; } = true;
    }

    public class TreeListOptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
    }

    /// <summary>The columns of a tree list, by index or by field name.</summary>
    public class TreeListColumnCollection : IEnumerable<TreeListColumn>
    {
        private readonly TreeList treeList;
        private readonly List<TreeListColumn> columns = new List<TreeListColumn>();

        internal TreeListColumnCollection(TreeList treeList) { this.treeList = treeList; }

        public int Count { get { return columns.Count; } }

        public TreeListColumn this[int index] { get { return columns[index]; } }

        /// <summary>The column with this field name (or component name), null when there is none.</summary>
        public TreeListColumn this[string fieldName]
        {
            get
            {
                return columns.FirstOrDefault(c => c.FieldName == fieldName)
                    ?? columns.FirstOrDefault(c => c.Name == fieldName);
            }
        }

        public int IndexOf(TreeListColumn column) { return columns.IndexOf(column); }

        /// <summary>Adds a new visible column.</summary>
        public TreeListColumn Add()
        {
            var column = new TreeListColumn();
            Add(column);
            // In DevExpress a column added this way stays hidden until its Visible or VisibleIndex
            // is set; here it is shown at once.
            column.Visible = true;
            return column;
        }

        public void Add(TreeListColumn column)
        {
            if (columns.Contains(column))
                return;
            columns.Add(column);
            column.TreeList = treeList;
            treeList.OnColumnsChanged();
        }

        public void AddRange(TreeListColumn[] items)
        {
            foreach (TreeListColumn column in items)
                Add(column);
        }

        public void RemoveAt(int index)
        {
            columns[index].TreeList = null;
            columns.RemoveAt(index);
            treeList.OnColumnsChanged();
        }

        public void Clear()
        {
            foreach (TreeListColumn column in columns)
                column.TreeList = null;
            columns.Clear();
            treeList.OnColumnsChanged();
        }

        public IEnumerator<TreeListColumn> GetEnumerator() { return columns.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
