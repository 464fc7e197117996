// Stand-in for the DevExpress WinForms tree list options, hit info and menu (DevExpress.XtraTreeList.*), written from the way 004/005 use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public enum DragNodesMode { None, Single, Multiple }

    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }

    public enum FilterConditionEnum { None, Equal, NotEqual, Like, NotLike, Greater, Less }

    public enum LineStyle { None, Percent50, Dark, Solid }

    public enum ScrollVisibility { Never, Always, Auto }

    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }

    public enum SummaryItemType { None, Sum, Min, Max, Count, Average, Custom }

    /// <summary>Options whose change the tree list shows at once.</summary>
    public abstract class TreeListOptionsBase
    {
        private readonly Action changed;

        internal TreeListOptionsBase(Action changed) { this.changed = changed; }

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            changed();
        }
    }

    public class TreeListOptionsView : TreeListOptionsBase
    {
        private bool showCheckBoxes;
        private bool showButtons = true;
        private bool showRoot = true;
        private bool showIndicator = true;
        private bool showColumns = true;

        internal TreeListOptionsView(Action changed) : base(changed) { }

        public bool ShowCheckBoxes { get { return showCheckBoxes; } set { Set(ref showCheckBoxes, value); } }
        public bool ShowButtons { get { return showButtons; } set { Set(ref showButtons, value); } }
        public bool ShowRoot { get { return showRoot; } set { Set(ref showRoot, value); } }
        public bool ShowIndicator { get { return showIndicator; } set { Set(ref showIndicator, value); } }
        public bool ShowColumns { get { return showColumns; } set { Set(ref showColumns, value); } }
        /// <summary>
        /// From here down, the options only store their value and never call the changed callback.
        /// Unlike the DevExpress options, which update the tree list when they change, setting them
        /// here has no visible effect until something else repaints.
        /// </summary>
        public bool AutoWidth { get; set; } = true;
        public bool EnableAppearanceOddRow { get; set; }
        public bool ExpandButtonCentered { get; set; } = true;
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
        public bool ShowIndentAsRowStyle { get; set; }
        public bool ShowSummaryFooter { get; set; }
    }

    public class TreeListOptionsBehavior : TreeListOptionsBase
    {
        private bool editable = true;

        internal TreeListOptionsBehavior(Action changed) : base(changed) { }

        public bool Editable { get { return editable; } set { Set(ref editable, value); } }
        public bool AllowExpandOnDblClick { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; }
        public bool AllowIndeterminateCheckState { get; set; }
        public bool AllowRecursiveNodeChecking { get; set; }
        public bool AutoNodeHeight { get; set; } = true;
        public bool CloseEditorOnLostFocus { get; set; } = true;
        public bool EnableFiltering { get; set; }
        public bool KeepSelectedOnClick { get; set; } = true;
        public bool ShowEditorOnMouseUp { get; set; }
        public bool SmartMouseHover { get; set; } = true;
    }

    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool UseIndicatorForSelection { get; set; }
    }

    public class TreeListOptionsDragAndDrop
    {
        public DragNodesMode DragNodesMode { get; set; }
    }

    public class TreeListOptionsLayout
    {
        public bool StoreAllOptions { get; set; }
    }

    public class TreeListOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
    }

    public class TreeListOptionsNavigation
    {
        public bool AutoFocusNewNode { get; set; }
        public bool EnterMovesNextColumn { get; set; }
    }

    public class TreeListAppearanceCollection
    {
        public AppearanceObject Empty { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
    }

    /// <summary>The selected nodes (several when OptionsSelection.MultiSelect is on).</summary>
    public class TreeListMultiSelection : IEnumerable<TreeListNode>
    {
        private readonly TreeList treeList;
        private readonly List<TreeListNode> nodes = new List<TreeListNode>();

        internal TreeListMultiSelection(TreeList treeList) { this.treeList = treeList; }

        public int Count { get { return nodes.Count; } }

        public TreeListNode this[int index] { get { return nodes[index]; } }

        public bool Contains(TreeListNode node) { return nodes.Contains(node); }

        public void Add(TreeListNode node)
        {
            if (node == null || nodes.Contains(node))
                return;
            if (!treeList.OptionsSelection.MultiSelect)
                ClearCore();
            nodes.Add(node);
            treeList.OnSelectionChanged(node);
        }

        public void Remove(TreeListNode node)
        {
            if (nodes.Remove(node))
                treeList.OnSelectionChanged(node);
        }

        public void Clear()
        {
            if (nodes.Count == 0)
                return;
            ClearCore();
            treeList.OnSelectionChanged(null);
        }

        private void ClearCore()
        {
            TreeListNode[] old = nodes.ToArray();
            nodes.Clear();
            foreach (TreeListNode node in old)
                treeList.SyncSelected(node);
        }

        internal void Set(TreeListNode node)
        {
            if (nodes.Count == 1 && nodes[0] == node)
                return;
            ClearCore();
            if (node != null)
                nodes.Add(node);
            treeList.OnSelectionChanged(node);
        }

        public IEnumerator<TreeListNode> GetEnumerator() { return nodes.ToArray().AsEnumerable().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A filter condition: the column's display text compared with a value ("*" matches any text).</summary>
    public class FilterCondition
    {
        public FilterCondition(FilterConditionEnum condition, TreeListColumn column, object value1)
        {
            Condition = condition;
            Column = column;
            Value1 = value1;
        }

        public FilterConditionEnum Condition { get; private set; }
        public TreeListColumn Column { get; private set; }
        public object Value1 { get; private set; }

        internal bool Fits(TreeListNode node)
        {
            string text = node.GetDisplayText(Column);
            string value = Convert.ToString(Value1) ?? string.Empty;
            bool equal = value == "*" || string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
            switch (Condition)
            {
                case FilterConditionEnum.Equal: return equal;
                case FilterConditionEnum.NotEqual: return !equal;
                case FilterConditionEnum.Like: return value == "*" || text.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
                case FilterConditionEnum.NotLike: return text.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) < 0;
                // None, Greater and Less pass every node in this stub. DevExpress compares the
                // cell value with Value1 for Greater and Less, so such filters hide nothing here.
                default: return true;
            }
        }
    }

    /// <summary>The tree's filter conditions; each change filters the nodes again.</summary>
    public class FilterConditionCollection : IEnumerable<FilterCondition>
    {
        private readonly TreeList treeList;
        private readonly List<FilterCondition> items = new List<FilterCondition>();

        internal FilterConditionCollection(TreeList treeList) { this.treeList = treeList; }

        public int Count { get { return items.Count; } }

        public void Add(FilterCondition condition)
        {
            items.Add(condition);
            treeList.ApplyFilter();
        }

        public void Clear()
        {
            items.Clear();
            treeList.ApplyFilter();
        }

        public IEnumerator<FilterCondition> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>What lies under a point of a tree list.</summary>
    public class TreeListHitInfo
    {
        /// <summary>
        /// Holds only the node and column under the point. The DevExpress hit info also reports
        /// which part of the control was hit (its HitInfoType), which this stub lacks.
        /// </summary>
        internal TreeListHitInfo(TreeListNode node, TreeListColumn column)
        {
            Node = node;
            Column = column;
        }

        public TreeListNode Node { get; private set; }
        public TreeListColumn Column { get; private set; }
    }
}

namespace DevExpress.XtraTreeList.ViewInfo
{
    /// <summary>The row a node is shown in.</summary>
    public class RowInfo
    {
        internal RowInfo(TreeListNode node, Rectangle bounds)
        {
            Node = node;
            Bounds = bounds;
        }

        public TreeListNode Node { get; private set; }
        public Rectangle Bounds { get; private set; }
    }

    /// <summary>Where the tree list shows its rows.</summary>
    public class TreeListViewInfo
    {
        private readonly TreeList treeList;

        internal TreeListViewInfo(TreeList treeList) { this.treeList = treeList; }

        /// <summary>The row at a point of the tree list, null over empty space.</summary>
        public RowInfo GetRowInfoByPoint(Point pt)
        {
            TreeNode viewNode = treeList.ViewNodeAt(pt);
            TreeListNode node = viewNode != null ? viewNode.Tag as TreeListNode : null;
            return node != null ? new RowInfo(node, viewNode.Bounds) : null;
        }
    }
}

namespace DevExpress.XtraTreeList.Menu
{
    /// <summary>A context menu of DXMenuItems shown over a tree list.</summary>
    public class TreeListMenu
    {
        private readonly TreeList treeList;

        public TreeListMenu(TreeList treeList) { this.treeList = treeList; }

        public List<DXMenuItem> Items { get; } = new List<DXMenuItem>();

        public void Show(Point pt)
        {
            var strip = new ContextMenuStrip();
            foreach (DXMenuItem item in Items)
                strip.Items.Add(item.CreateToolStripItem());
            strip.Closed += (s, e) => treeList.BeginInvoke(new Action(strip.Dispose));
            strip.Show(treeList, pt);
        }
    }
}
