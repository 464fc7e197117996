// Stand-in for the DevExpress WinForms tree list nodes (DevExpress.XtraTreeList.Nodes), written from the way 004/005 call them.
// A node holds one value per column (or, when the tree is bound, a record of the data source) and is shown
// by a TreeNode of the tree list's TreeView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        private readonly List<object> values = new List<object>();
        private CheckState checkState;
        private bool expanded;
        private int imageIndex;
        private int selectImageIndex;
        private int stateImageIndex = -1;
        internal TreeNode ViewNode;

        internal TreeListNode(TreeList treeList, int id, TreeListNodes owner)
        {
            TreeList = treeList;
            Id = id;
            Owner = owner;
            Nodes = new TreeListNodes(treeList, this);
        }

        public TreeList TreeList { get; private set; }

        /// <summary>The node's number in its tree (the record's index in the data source when the tree is bound).</summary>
        public int Id { get; internal set; }

        internal TreeListNodes Owner { get; set; }

        /// <summary>The record of the data source the node shows (bound trees only).</summary>
        internal object Record { get; set; }

        public object Tag { get; set; }

        public TreeListNodes Nodes { get; private set; }

        public TreeListNode ParentNode { get { return Owner != null ? Owner.ParentNode : null; } }

        public bool HasChildren { get { return Nodes.Count > 0; } }

        public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }

        public bool HasAsParent(TreeListNode node)
        {
            for (TreeListNode p = ParentNode; p != null; p = p.ParentNode)
                if (p == node)
                    return true;
            return false;
        }

        #region Values

        public object GetValue(TreeListColumn column)
        {
            if (column == null)
                return null;
            if (Record != null)
            {
                PropertyDescriptor pd = TreeList.FindProperty(column.FieldName);
                return pd != null ? pd.GetValue(Record) : null;
            }
            int index = column.AbsoluteIndex;
            return index >= 0 && index < values.Count ? values[index] : null;
        }

        public object GetValue(int columnIndex)
        {
            TreeListColumn column = columnIndex >= 0 && columnIndex < TreeList.Columns.Count ? TreeList.Columns[columnIndex] : null;
            if (column != null)
                return GetValue(column);
            return Record == null && columnIndex >= 0 && columnIndex < values.Count ? values[columnIndex] : null;
        }

        public object GetValue(string fieldName)
        {
            TreeListColumn column = TreeList.Columns[fieldName];
            if (column != null)
                return GetValue(column);
            PropertyDescriptor pd = Record != null ? TreeList.FindProperty(fieldName) : null;
            return pd != null ? pd.GetValue(Record) : null;
        }

        public void SetValue(TreeListColumn column, object value)
        {
            if (column == null)
                return;
            if (Record != null)
            {
                PropertyDescriptor pd = TreeList.FindProperty(column.FieldName);
                if (pd != null && !pd.IsReadOnly)
                    pd.SetValue(Record, value);
            }
            else
                SetRawValue(column.AbsoluteIndex, value);
            TreeList.OnNodeValueChanged(this);
        }

        public void SetValue(int columnIndex, object value)
        {
            if (columnIndex >= 0 && columnIndex < TreeList.Columns.Count)
                SetValue(TreeList.Columns[columnIndex], value);
            else if (Record == null && columnIndex >= 0)
            {
                SetRawValue(columnIndex, value);
                TreeList.OnNodeValueChanged(this);
            }
        }

        public void SetValue(string fieldName, object value)
        {
            SetValue(TreeList.Columns[fieldName], value);
        }

        internal void SetRawValue(int index, object value)
        {
            while (values.Count <= index)
                values.Add(null);
            values[index] = value;
        }

        /// <summary>The value in a column: a column, its index or its field name.</summary>
        public object this[object columnId]
        {
            get
            {
                if (columnId is TreeListColumn)
                    return GetValue((TreeListColumn)columnId);
                if (columnId is int)
                    return GetValue((int)columnId);
                return GetValue(Convert.ToString(columnId));
            }
            set
            {
                if (columnId is TreeListColumn)
                    SetValue((TreeListColumn)columnId, value);
                else if (columnId is int)
                    SetValue((int)columnId, value);
                else
                    SetValue(Convert.ToString(columnId), value);
            }
        }

        /// <summary>The text the column shows for the node: its editor's display text, else the value as text.</summary>
        public string GetDisplayText(TreeListColumn column)
        {
            object value = GetValue(column);
            if (column != null && column.ColumnEdit != null)
                return column.ColumnEdit.GetDisplayText(value);
            return Convert.ToString(value) ?? string.Empty;
        }

        public string GetDisplayText(int columnIndex)
        {
            if (columnIndex >= 0 && columnIndex < TreeList.Columns.Count)
                return GetDisplayText(TreeList.Columns[columnIndex]);
            return Convert.ToString(GetValue(columnIndex)) ?? string.Empty;
        }

        public string GetDisplayText(string fieldName)
        {
            TreeListColumn column = TreeList.Columns[fieldName];
            return column != null ? GetDisplayText(column) : Convert.ToString(GetValue(fieldName)) ?? string.Empty;
        }

        #endregion

        #region State

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded == value)
                    return;
                // Only BeforeExpand and BeforeCollapse are raised on this path; DevExpress also
                // raises AfterExpand or AfterCollapse once the node has changed.
                if (value ? !TreeList.RaiseBeforeExpand(this) : !TreeList.RaiseBeforeCollapse(this))
                    return;
                expanded = value;
                TreeList.SyncExpanded(this);
            }
        }

        /// <summary>Sets the state the TreeView reports, without raising events again.</summary>
        internal void SetExpandedState(bool value) { expanded = value; }

        public void ExpandAll()
        {
            Expanded = true;
            foreach (TreeListNode child in Nodes)
                child.ExpandAll();
        }

        public CheckState CheckState
        {
            get { return checkState; }
            set
            {
                checkState = value;
                TreeList.SyncChecked(this);
            }
        }

        public bool Checked
        {
            get { return checkState == CheckState.Checked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; TreeList.SyncImages(this); }
        }

        public int SelectImageIndex
        {
            get { return selectImageIndex; }
            set { selectImageIndex = value; TreeList.SyncImages(this); }
        }

        public int StateImageIndex
        {
            get { return stateImageIndex; }
            set { stateImageIndex = value; TreeList.SyncImages(this); }
        }

        public bool Selected
        {
            get { return TreeList.Selection.Contains(this); }
            set
            {
                if (value)
                    TreeList.Selection.Add(this);
                else
                    TreeList.Selection.Remove(this);
            }
        }

        public bool Focused { get { return TreeList.FocusedNode == this; } }

        #endregion

        #region Neighbours

        public TreeListNode NextNode
        {
            get
            {
                int index = Owner.IndexOf(this);
                return index + 1 < Owner.Count ? Owner[index + 1] : null;
            }
        }

        public TreeListNode PrevNode
        {
            get
            {
                int index = Owner.IndexOf(this);
                return index > 0 ? Owner[index - 1] : null;
            }
        }

        public TreeListNode NextVisibleNode
        {
            get
            {
                TreeNode next = ViewNode != null ? ViewNode.NextVisibleNode : null;
                return next != null ? next.Tag as TreeListNode : null;
            }
        }

        public TreeListNode PrevVisibleNode
        {
            get
            {
                TreeNode prev = ViewNode != null ? ViewNode.PrevVisibleNode : null;
                return prev != null ? prev.Tag as TreeListNode : null;
            }
        }

        #endregion
    }

    /// <summary>The row of the auto-filter (the stand-in shows none; only tested for).</summary>
    public class TreeListAutoFilterNode : TreeListNode
    {
        internal TreeListAutoFilterNode(TreeList treeList) : base(treeList, -1, null) { }
    }

    /// <summary>The child nodes of a node, or the root nodes of a tree list.</summary>
    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly List<TreeListNode> nodes = new List<TreeListNode>();

        internal TreeListNodes(TreeList treeList, TreeListNode parentNode)
        {
            TreeList = treeList;
            ParentNode = parentNode;
        }

        public TreeList TreeList { get; private set; }

        public TreeListNode ParentNode { get; private set; }

        public int Count { get { return nodes.Count; } }

        public TreeListNode this[int index] { get { return nodes[index]; } }

        public TreeListNode FirstNode { get { return nodes.Count > 0 ? nodes[0] : null; } }

        public TreeListNode LastNode { get { return nodes.Count > 0 ? nodes[nodes.Count - 1] : null; } }

        public int IndexOf(TreeListNode node) { return nodes.IndexOf(node); }

        internal void Attach(TreeListNode node)
        {
            nodes.Add(node);
            node.Owner = this;
            TreeList.OnNodeAttached(node);
        }

        public void Remove(TreeListNode node)
        {
            if (node == null || !nodes.Remove(node))
                return;
            TreeList.OnNodeDetached(node);
            node.Owner = null;
        }

        public void Clear()
        {
            TreeList.BeginClear();
            try
            {
                foreach (TreeListNode node in nodes.ToArray())
                    Remove(node);
            }
            finally { TreeList.EndClear(ParentNode); }
        }

        public void ExpandAll()
        {
            foreach (TreeListNode node in nodes.ToArray())
                node.ExpandAll();
        }

        public IEnumerator<TreeListNode> GetEnumerator() { return nodes.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
