// Stand-in for the DevExpress WinForms tree list events (DevExpress.XtraTreeList), written from the way 004/005 handle them.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node) { Node = node; }

        public TreeListNode Node { get; private set; }
    }

    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);

    /// <summary>Raised before a node opens; a handler may fill the node's children here (lazy loading).</summary>
    public class BeforeExpandEventArgs : NodeEventArgs
    {
        public BeforeExpandEventArgs(TreeListNode node) : base(node) { CanExpand = true; }

        public bool CanExpand { get; set; }
    }

    public delegate void BeforeCollapseEventHandler(object sender, BeforeCollapseEventArgs e);

    public class BeforeCollapseEventArgs : NodeEventArgs
    {
        public BeforeCollapseEventArgs(TreeListNode node) : base(node) { CanCollapse = true; }

        public bool CanCollapse { get; set; }
    }

    public delegate void BeforeDragNodeEventHandler(object sender, BeforeDragNodeEventArgs e);

    public class BeforeDragNodeEventArgs : NodeEventArgs
    {
        public BeforeDragNodeEventArgs(TreeListNode node) : base(node) { CanDrag = true; }

        public bool CanDrag { get; set; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class FocusedNodeChangedEventArgs : NodeEventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) : base(node) { OldNode = oldNode; }

        public TreeListNode OldNode { get; private set; }
    }

    public delegate void FocusedColumnChangedEventHandler(object sender, FocusedColumnChangedEventArgs e);

    public class FocusedColumnChangedEventArgs : EventArgs
    {
        public FocusedColumnChangedEventArgs(TreeListColumn oldColumn, TreeListColumn column)
        {
            OldColumn = oldColumn;
            Column = column;
        }

        public TreeListColumn OldColumn { get; private set; }
        public TreeListColumn Column { get; private set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    /// <summary>A cell edited by the user (CellValueChanging before, CellValueChanged after the value is stored).</summary>
    public class CellValueChangedEventArgs : NodeEventArgs
    {
        public CellValueChangedEventArgs(TreeListNode node, TreeListColumn column, object value) : base(node)
        {
            Column = column;
            Value = value;
        }

        public TreeListColumn Column { get; private set; }
        public object Value { get; private set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    /// <summary>Compares two sibling nodes for a column whose SortMode is Custom.</summary>
    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(TreeListNode node1, TreeListNode node2, TreeListColumn column, SortOrder sortOrder, int result)
        {
            Node1 = node1;
            Node2 = node2;
            Column = column;
            SortOrder = sortOrder;
            Result = result;
        }

        public TreeListNode Node1 { get; private set; }
        public TreeListNode Node2 { get; private set; }
        public TreeListColumn Column { get; private set; }
        public SortOrder SortOrder { get; private set; }
        public int Result { get; set; }
    }

    public delegate void CustomRowFilterEventHandler(object sender, CustomRowFilterEventArgs e);

    /// <summary>Decides whether a node passes the filter; IsFitDefaultFilter is the tree's own answer.</summary>
    public class CustomRowFilterEventArgs : NodeEventArgs
    {
        public CustomRowFilterEventArgs(TreeListNode node, bool isFitDefaultFilter) : base(node)
        {
            IsFitDefaultFilter = isFitDefaultFilter;
            Visible = isFitDefaultFilter;
        }

        public bool IsFitDefaultFilter { get; private set; }
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);

    /// <summary>Painting of one cell (the stand-in's TreeView paints nodes itself and does not raise it).</summary>
    public class CustomDrawNodeCellEventArgs : NodeEventArgs
    {
        public CustomDrawNodeCellEventArgs(Graphics graphics, Rectangle bounds, AppearanceObject appearance, TreeListNode node, TreeListColumn column, object cellValue, string cellText, bool focused)
            : base(node)
        {
            Graphics = graphics;
            Bounds = bounds;
            Appearance = appearance;
            Column = column;
            CellValue = cellValue;
            CellText = cellText;
            Focused = focused;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public TreeListColumn Column { get; private set; }
        public object CellValue { get; private set; }
        public string CellText { get; set; }
        public bool Focused { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawNodeCheckBoxEventHandler(object sender, CustomDrawNodeCheckBoxEventArgs e);

    public class CustomDrawNodeCheckBoxEventArgs : NodeEventArgs
    {
        public CustomDrawNodeCheckBoxEventArgs(Graphics graphics, Rectangle bounds, TreeListNode node) : base(node)
        {
            Graphics = graphics;
            Bounds = bounds;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawNodeImagesEventHandler(object sender, CustomDrawNodeImagesEventArgs e);

    public class CustomDrawNodeImagesEventArgs : NodeEventArgs
    {
        public CustomDrawNodeImagesEventArgs(TreeListNode node, int selectImageIndex) : base(node)
        {
            SelectImageIndex = selectImageIndex;
        }

        public int SelectImageIndex { get; set; }
        public int StateImageIndex { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawNodeIndicatorEventHandler(object sender, CustomDrawNodeIndicatorEventArgs e);

    public class CustomDrawNodeIndicatorEventArgs : NodeEventArgs
    {
        public CustomDrawNodeIndicatorEventArgs(Graphics graphics, Rectangle bounds, TreeListNode node, object objectArgs, int imageIndex, bool isNodeIndicator)
            : base(node)
        {
            Graphics = graphics;
            Bounds = bounds;
            ObjectArgs = objectArgs;
            ImageIndex = imageIndex;
            IsNodeIndicator = isNodeIndicator;
            Painter = new TreeListIndicatorPainter();
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public object ObjectArgs { get; private set; }
        public int ImageIndex { get; private set; }
        public bool IsNodeIndicator { get; private set; }
        public TreeListIndicatorPainter Painter { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>Paints the default look of an indicator cell.</summary>
    public class TreeListIndicatorPainter
    {
        /// <summary>
        /// Draws nothing in this stub, whereas the DevExpress indicator painter paints the default
        /// indicator cell for the given ObjectArgs. A handler that calls DrawObject and then sets
        /// Handled leaves the cell blank here.
        /// </summary>
        public void DrawObject(object objectArgs) { }
    }
}
