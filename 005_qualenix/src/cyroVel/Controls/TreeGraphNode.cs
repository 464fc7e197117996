/*
 * Lays nodes out as a tree list. The topmost node of a chain of TreeGraphNode parents keeps its
 * own position, size, rounding and shadow. Every node below it sits at x 0, stacked under the
 * visible siblings before it, and is at least as wide as its parent's inner width. A child's size
 * change widens the root, and expanding, reparenting or adding children resets the siblings'
 * positions and resizes up the chain.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace cyroVel.Controls
{
    public class TreeGraphNode : GraphNode
    {
        /// <summary>
        /// Cached top offset; -1 marks it unset, and non-root nodes refresh it on every read of
        /// Top.
        /// </summary>
        private int _top = -1;

        public TreeGraphNode(Bitmap Icon, string Title, Color Color) : base(Icon, Title, Color)
        {
            // Rows start at 100 by 20.
            Label.Width = 100;
            Label.Height =20;
            Bounds = new Size(100, 20);
        }
        public TreeGraphNode() : this(null, null, Color.Silver)
        {

        }

        /// <summary>
        /// 0 means not yet known, 1 means root and 2 means not root; it is cleared whenever the
        /// parent changes.
        /// </summary>
        private byte _isRoot = 0x00;
        /// <summary>
        /// Sums the heights of the visible siblings listed before this node. Example: visible
        /// siblings of height 20, 20 and 40 ahead of it put it at 80. If this node is hidden it
        /// never matches, so all visible siblings are summed.
        /// </summary>
        private int getTopPosition()
        {
            if (Parent == null)
            {
                return 0;
            }

            int top = 0;
            foreach (GraphNode node in Parent.Nodes)
            {
                if (node.Visible)
                {
                    if (node == (object)this)
                    {
                        break;
                    }
                    top += node.Bounds.Height;
                }
            }
            return top;
        }
        /// <summary>
        /// Climbs while the parent is a TreeGraphNode; the first node without such a parent is the
        /// root.
        /// </summary>
        private TreeGraphNode getTreeRoot()
        {
            TreeGraphNode result = this;
            while (result.Parent is TreeGraphNode)
            {
                result = result.Parent as TreeGraphNode;
            }
            return result;
        }

        public bool IsTreeRoot
        {
            get
            {
                if (_isRoot != 0)
                {
                    return (_isRoot == 1);
                }
                bool isRoot = getTreeRoot() == (object)this;
                _isRoot = (isRoot) ? ((byte)0x01) : ((byte)0x02);
                return isRoot;
            }
        }
        /// <summary>
        /// Fixed by role, and the setter ignores values. The root gets 10 on the left and 4 on the
        /// other sides; other nodes get only 10 on the left, which indents each level.
        /// </summary>
        public override Padding Padding
        {
            get
            {
                if (IsTreeRoot)
                {
                    return new Padding(10, 4, 4, 4);
                }
                return new Padding(10, 0, 0, 0);
            }
            set
            {

            }
        }
        public override bool Round
        {
            get
            {
                if (IsTreeRoot)
                {
                    return base.Round;
                }
                return false;
            }
            set
            {
                base.Round = value;
            }
        }
        public override Color ShadowColor
        {
            get
            {
                if (IsTreeRoot)
                {
                    return base.ShadowColor;
                }
                return Color.Empty;
            }
            set
            {
                base.ShadowColor = value;
            }
        }

        private int Top
        {
            get
            {
                if (!IsTreeRoot)
                {
                    _top = getTopPosition();
                }
                return _top;
            }
        }
        public override Point Location
        {
            get
            {
                if (IsTreeRoot)
                {
                    return base.Location;
                }
                return new Point(0, Top);
            }
            set
            {
                base.Location = value;
            }
        }
        public override Size Bounds
        {
            get
            {
                // Non-root nodes grow to the parent's width minus its horizontal padding and never
                // shrink. Under a root 200 wide with padding 10+4 a child is at least 186; under a
                // non-root parent it is at least the parent's width minus 10. The getter writes
                // the widened size into base.
                if (!IsTreeRoot)
                {
                    int width = Parent.Bounds.Width - Parent.Padding.Horizontal;
                    if (base.Bounds.Width < width)
                    {
                        base.Bounds = new Size(width, base.Bounds.Height);
                    }
                }
                return base.Bounds;
            }
            set
            {
                if (IsTreeRoot)
                {
                    base.Bounds = value;
                }
                else
                {
                    TreeGraphNode root = getTreeRoot();
                    Size rootBounds = root.Bounds;
                    // Widens the root by the width change, never narrowing it, before storing the
                    // new size.
                    root.Bounds = new Size(Math.Max(rootBounds.Width, rootBounds.Width + (value.Width - base.Bounds.Width)), rootBounds.Height);
                    base.Bounds = value;
                }
            }
        }
        public override Point getLinkPort(int shipX, int shipY, bool absolute)
        {
            Point result = base.getLinkPort(shipX, shipY, absolute);
            // Ports sit at half the label height, and an X strictly inside the box snaps to the
            // nearer side edge.
            result.Y = Label.Height / 2;
            if (0 < result.X)
            {
                if (result.X < Bounds.Width)
                {
                    result.X = (result.X < Bounds.Width / 2) ? 0 : Bounds.Width;
                }
            }
            return result;
        }
        /// <summary>
        /// Clears the cached tops of all tree siblings and resizes each of them, then this node,
        /// then every TreeGraphNode ancestor, so sizes settle from the bottom up.
        /// </summary>
        private void reset()
        {

            if (Parent is TreeGraphNode)
            {
                foreach (GraphNode node in Parent.Nodes)
                {
                    TreeGraphNode tgn = node as TreeGraphNode;
                    if (tgn != null) {
                        tgn._top = -1;
                        tgn.autosize();
                    }
                }

            }
            autosize();
            for (GraphNode node = Parent; node is TreeGraphNode; node = node.Parent)
            {
                node.autosize();
            }
        }
        protected override void OnExpandNode()
        {
            base.OnExpandNode();
            reset();
        }
        protected override void OnParentChanged(ParentChangeEventArgs Args)
        {
            // Cleared first so the next IsTreeRoot read recomputes against the new parent; the old
            // tree parent is then resized without this node.
            _isRoot = 0;
            base.OnParentChanged(Args);
            if (Args.LastParent is TreeGraphNode)
            {
                Args.LastParent.autosize();
            }
            autosize();
        }
        protected override void OnAddedNode(GraphNode node)
        {
            base.OnAddedNode(node);

            reset();
        }
        protected override void OnHierarchyBoundsChanged()
        {
            base.OnHierarchyBoundsChanged();
            autosize();
        }
    }
}
