/*
 * Draws a tree of GraphNode under an invisible Root. The drawing is scaled by ScaleFactor and
 * shifted by the scroll position: first every visible node, then the links of the whole tree on
 * top. Hit testing turns client points into model coordinates with toModel, then finds the deepest
 * visible node and the header button under that point. OnMouseDown toggles expansion, performs an
 * action, or records a press. OnMouseMove turns a recorded press into a move of a top-level node
 * or a drag of a nested one. A drag carries a NodeDrag, and dropTarget picks the nearest
 * drop-accepting node under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace cyroVel.Controls
{
    /// <summary>
    /// Диаграмма: рисует узлы модели (Root - невидимый корень, его узлы расставляются сами) и
    /// связи между ними. Щелчок по кнопке заголовка раскрывает узел или выполняет действие;
    /// узел верхнего уровня двигается мышью, вложенный (AllowDrag) уносится перетаскиванием -
    /// на другой узел с AllowDrop или за пределы диаграммы (данные - DefaultDropData). Колесо
    /// мыши с Ctrl меняет масштаб.
    /// </summary>
    public class GraphControl : ScrollableControl
    {
        /// <summary>
        /// Outline width of the highlighted node, in pixels. Other nodes get a 1 px outline.
        /// </summary>
        private const int HIGHLIGHT_WIDTH = 3;
        private readonly ToolTip toolTip = new ToolTip();
        private GraphNode _highlight;
        private float _scale = 1f;

        // перетаскивание
        private GraphNode pressedNode;
        /// <summary>
        /// Client point of the press. Each move computes its offset from this point and from
        /// pressedLocation, not from the previous move, so rounding never accumulates.
        /// </summary>
        private Point pressedPoint;
        /// <summary>
        /// The pressed node's Location at the moment of the press.
        /// </summary>
        private Point pressedLocation;
        /// <summary>
        /// Becomes true once the mouse passes the move threshold. After that, small movements also
        /// move the node.
        /// </summary>
        private bool moving;

        public GraphControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            AutoScroll = true;
            AllowDrop = true;
            Root = new AutoArragedGraphNode { Expanded = true };
            // Zero label size gives Root no header and no header buttons. Root itself is never
            // painted, since OnPaint starts from its children.
            Root.Label.Height = 0;
            Root.Label.Width = 0;
            // Keeps top-level nodes 10 model units from the diagram's edge.
            Root.Padding = new Padding(10);
            Root.ShadowColor = Color.Empty;
        }

        public GraphNode Root { get; private set; }

        /// <summary>
        /// Выделенный узел (и его связи): рамка толще, предки раскрыты.
        /// </summary>
        public GraphNode HighlihtNode
        {
            get { return _highlight; }
            set
            {
                _highlight = value;
                // Starts at the parent, so the highlighted node's own Expanded state is left as it
                // was.
                for (GraphNode node = value != null ? value.Parent : null; node != null; node = node.Parent)
                    node.Expanded = true;
                if (value != null)
                {
                    Rectangle r = Scale(value.AbsoluteBounds);
                    // The scroll size is updated before scrolling, so the new position lies within
                    // the scroll area.
                    updateScrollSize();
                    // Scrolls to a 20 px margin above and left of the node. For a node at model
                    // (300,150) at scale 2, r starts at (600,300) and the view scrolls to
                    // (580,280). Nodes near the edge clamp to 0.
                    AutoScrollPosition = new Point(Math.Max(0, r.X - 20), Math.Max(0, r.Y - 20));
                }
                Invalidate();
            }
        }

        public float ScaleFactor
        {
            get { return _scale; }
            set
            {
                _scale = Tools.between(0.2f, value, 4f);
                Invalidate();
            }
        }

        #region Painting

        private Rectangle Scale(Rectangle r)
        {
            // The casts truncate, so at fractional scales edges can shift by a pixel.
            return new Rectangle((int)(r.X * _scale), (int)(r.Y * _scale), (int)(r.Width * _scale), (int)(r.Height * _scale));
        }

        private void updateScrollSize()
        {
            Size size = Root.Bounds;
            // Adds a 20 px margin. A 500x300 root at scale 1.5 gives a minimum size of 770x470.
            AutoScrollMinSize = new Size((int)(size.Width * _scale) + 20, (int)(size.Height * _scale) + 20);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Recomputed on every paint, so moved, expanded or rescaled nodes change the scroll
            // area without extra calls.
            updateScrollSize();
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // AutoScrollPosition is zero or negative, so adding it moves the drawing up and left
            // as the user scrolls.
            float dX = AutoScrollPosition.X, dY = AutoScrollPosition.Y;
            foreach (GraphNode node in Root.Nodes) paintNode(g, node, dX, dY);
            // Links are drawn after all nodes, so they lie on top. They are gathered from the
            // whole tree, including nodes inside collapsed parents.
            foreach (GraphLink link in allLinks(Root, new List<GraphLink>()))
            {
                // A link is drawn highlighted when either of its ends is the highlighted node.
                bool highlight = _highlight != null && (link.In == _highlight || link.Out == _highlight);
                link.paintTo(g, dX, dY, _scale, highlight);
            }
        }

        private static List<GraphLink> allLinks(GraphNode node, List<GraphLink> links)
        {
            // The node's own links are added before its children's, so Root's links come first.
            links.AddRange(node.Links);
            foreach (GraphNode child in node.Nodes) allLinks(child, links);
            return links;
        }

        private void paintNode(Graphics g, GraphNode node, float dX, float dY)
        {
            Rectangle abs = node.AbsoluteBounds;
            RectangleF r = new RectangleF(dX + abs.X * _scale, dY + abs.Y * _scale, abs.Width * _scale, abs.Height * _scale);
            // Rounded nodes get a corner radius of 12 model units, which is scaled with the rest
            // of the path.
            float radius = node.Round ? 12 : 0;
            if (node.ShadowColor != Color.Empty && node.ShadowColor.A > 0)
            {
                // The shadow is the same shape moved 3 model units right and down. It is drawn
                // first, so the node covers all of it but the offset.
                using (GraphicsPath shadow = new RoundRectangle(abs.X + 3, abs.Y + 3, abs.Width, abs.Height, radius).getPath(dX, dY, _scale))
                using (Brush brush = new SolidBrush(node.ShadowColor))
                    g.FillPath(brush, shadow);
            }
            using (GraphicsPath path = new RoundRectangle(abs.X, abs.Y, abs.Width, abs.Height, radius).getPath(dX, dY, _scale))
            {
                using (Brush brush = new SolidBrush(node.BackgroundColor))
                    g.FillPath(brush, path);
                bool highlight = node == _highlight;
                using (Pen pen = new Pen(highlight ? Color.OrangeRed : Tools.centerColor(node.BackgroundColor, Color.Black, 0.5f), highlight ? HIGHLIGHT_WIDTH : 1))
                    g.DrawPath(pen, path);
            }

            // заголовок: значок, подпись; справа действия и кнопка раскрытия
            float x = r.X + node.Padding.Left * _scale;
            float y = r.Y + node.Padding.Top * _scale;
            float glyph = GraphNode.GLYPH_SIZE * _scale;
            // A node with zero label height draws no header, neither icon, title nor buttons, but
            // its children are still painted below.
            if (node.Label.Height > 0)
            {
                if (node.Icon != null)
                {
                    g.DrawImage(node.Icon, x, y, glyph, glyph);
                    // The title starts after the icon plus a 4-unit gap. Without an icon it starts
                    // at the padding edge.
                    x += glyph + 4 * _scale;
                }
                if (!string.IsNullOrEmpty(node.Title))
                {
                    // The font size follows the scale, and the floor of 1 keeps it positive. A new
                    // font is created for each titled node on every paint.
                    using (Font font = new Font(SystemFonts.DefaultFont.FontFamily, Math.Max(1f, SystemFonts.DefaultFont.Size * _scale)))
                    using (Brush brush = new SolidBrush(node.TitleColor))
                        Tools.drawString(g, node.Title, font, brush, x, y);
                }
                foreach (KeyValuePair<object, Rectangle> part in headerParts(node))
                {
                    Rectangle p = part.Value;
                    RectangleF pr = new RectangleF(dX + p.X * _scale, dY + p.Y * _scale, p.Width * _scale, p.Height * _scale);
                    GraphAction action = part.Key as GraphAction;
                    // An action draws only its image. An action without an image is invisible but
                    // still takes clicks in its slot.
                    if (action != null)
                    {
                        if (action.Image != null) g.DrawImage(action.Image, pr);
                        continue;
                    }
                    // The remaining part is the expand button: a box inset 3 units, a horizontal
                    // bar, and a vertical bar that turns it into a plus while the node is
                    // collapsed.
                    using (Pen pen = new Pen(Color.DimGray))
                    {
                        g.DrawRectangle(pen, pr.X + 3 * _scale, pr.Y + 3 * _scale, pr.Width - 6 * _scale, pr.Height - 6 * _scale);
                        float cy = pr.Y + pr.Height / 2, cx = pr.X + pr.Width / 2;
                        g.DrawLine(pen, pr.X + 5 * _scale, cy, pr.Right - 5 * _scale, cy);
                        if (!node.Expanded) g.DrawLine(pen, cx, pr.Y + 5 * _scale, cx, pr.Bottom - 5 * _scale);
                    }
                }
            }
            // Children of a collapsed node are not drawn. nodeAt skips them the same way, so
            // hidden nodes can't be clicked.
            if (!node.Expanded) return;
            foreach (GraphNode child in node.Nodes) paintNode(g, child, dX, dY);
        }

        /// <summary>
        /// Кнопки заголовка в координатах модели: действия и (последней) кнопка раскрытия.
        /// </summary>
        private static List<KeyValuePair<object, Rectangle>> headerParts(GraphNode node)
        {
            var parts = new List<KeyValuePair<object, Rectangle>>();
            // Headerless nodes, such as Root, get no buttons, so partAt never finds one on them.
            if (node.Label.Height == 0) return parts;
            Rectangle abs = node.AbsoluteBounds;
            // Slots are laid out right to left from the inner right edge, one glyph square each
            // with a 2-unit gap. With glyph size G, the expand button takes the rightmost slot and
            // the first visible action starts G+2 further left.
            int x = abs.Right - node.Padding.Right - GraphNode.GLYPH_SIZE;
            int y = abs.Y + node.Padding.Top;
            // The expand button appears when the node has children or when its ExpandNodeAction is
            // marked visible. Otherwise actions start in the rightmost slot.
            if (node.Nodes.Count > 0 || node.ExpandNodeAction.Visible)
            {
                parts.Add(new KeyValuePair<object, Rectangle>(node.ExpandNodeAction, new Rectangle(x, y, GraphNode.GLYPH_SIZE, GraphNode.GLYPH_SIZE)));
                x -= GraphNode.GLYPH_SIZE + 2;
            }
            foreach (GraphAction action in node.Actions)
            {
                if (!action.Visible) continue;
                parts.Add(new KeyValuePair<object, Rectangle>(action, new Rectangle(x, y, GraphNode.GLYPH_SIZE, GraphNode.GLYPH_SIZE)));
                x -= GraphNode.GLYPH_SIZE + 2;
            }
            return parts;
        }

        #endregion

        #region Hit test

        private Point toModel(Point client)
        {
            // Undoes painting in reverse: the scroll offset first, then the scale. A click at
            // (100,50) with scroll (-200,0) and scale 2 gives model point (150,25).
            return new Point((int)((client.X - AutoScrollPosition.X) / _scale), (int)((client.Y - AutoScrollPosition.Y) / _scale));
        }

        /// <summary>
        /// Самый глубокий видимый узел под точкой модели (корень модели не считается).
        /// </summary>
        public GraphNode getNodeAt(Point model)
        {
            return nodeAt(Root, model);
        }

        private static GraphNode nodeAt(GraphNode node, Point model)
        {
            if (node.Expanded)
            {
                // Children are tested before their parent, so the deepest node wins. They are
                // tested from last to first, so the one painted on top wins where siblings
                // overlap.
                for (int i = node.Nodes.Count - 1; i >= 0; i--)
                {
                    GraphNode res = nodeAt(node.Nodes[i], model);
                    if (res != null) return res;
                }
            }
            // Root itself is never returned, so empty space gives null.
            if (node.Parent == null) return null;
            // A collapsed node still catches the point over its own bounds.
            return node.AbsoluteBounds.Contains(model) ? node : null;
        }

        private static object partAt(GraphNode node, Point model)
        {
            foreach (KeyValuePair<object, Rectangle> part in headerParts(node))
                if (part.Value.Contains(model)) return part.Key;
            return null;
        }

        #endregion

        #region Mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Takes focus on any button, so later keyboard and wheel input comes to this control.
            Focus();
            if (e.Button != MouseButtons.Left) return;
            Point model = toModel(e.Location);
            GraphNode node = getNodeAt(model);
            if (node == null) return;
            object part = partAt(node, model);
            // Pressing the expand button only toggles Expanded and prepares no drag.
            if (part == node.ExpandNodeAction)
            {
                node.Expanded = !node.Expanded;
                Invalidate();
                return;
            }
            GraphAction action = part as GraphAction;
            if (action != null)
            {
                action.perform(node);
                Invalidate();
                return;
            }
            // A press anywhere else on a node is only recorded. Nothing moves until OnMouseMove
            // passes the threshold.
            pressedNode = node;
            pressedPoint = e.Location;
            pressedLocation = node.Location;
            moving = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (pressedNode == null || e.Button != MouseButtons.Left)
            {
                // Without a held left-button press, movement only updates the tooltip.
                showHint(e.Location);
                return;
            }
            // Offsets are converted to model units, so the node follows the cursor at any scale.
            // At scale 2, moving 10 px right gives dx = 5.
            int dx = (int)((e.X - pressedPoint.X) / _scale), dy = (int)((e.Y - pressedPoint.Y) / _scale);
            // The threshold is |dx| + |dy| of 4 model units, so a plain click never shifts the
            // node. At scale 1, a move of (2,1) is ignored and (3,1) starts moving.
            if (!moving && Math.Abs(dx) + Math.Abs(dy) < 4) return;
            moving = true;
            if (pressedNode.Parent == Root)
            {
                // узел верхнего уровня двигается по диаграмме
                pressedNode.Location = new Point(Math.Max(0, pressedLocation.X + dx), Math.Max(0, pressedLocation.Y + dy));
                // Root.autosize is called after every step, before repainting, so the root's
                // bounds, which OnPaint uses for the scroll size, follow the moved node.
                Root.autosize();
                Invalidate();
            }
            else if (pressedNode.AllowDrag)
            {
                GraphNode node = pressedNode;
                // pressedNode is cleared before the drag starts, so mouse events after it can't
                // start a second drag or move the node.
                pressedNode = null;
                // Both Move and Copy are offered to outside targets. Inside this control,
                // OnDragOver only ever sets Move.
                DoDragDrop(new DataObject(new NodeDrag(node, node.DefaultDropData)), DragDropEffects.Move | DragDropEffects.Copy);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            pressedNode = null;
            moving = false;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) != 0)
            {
                // Each wheel notch multiplies or divides the scale by 1.1, e.g. 1 to 1.1 to 1.21.
                // The base handler is skipped, so zooming does not scroll.
                ScaleFactor *= e.Delta > 0 ? 1.1f : 1 / 1.1f;
                return;
            }
            base.OnMouseWheel(e);
        }

        private void showHint(Point client)
        {
            Point model = toModel(client);
            GraphNode node = getNodeAt(model);
            string hint = null;
            if (node != null)
            {
                object part = partAt(node, model);
                GraphAction action = part as GraphAction;
                // An action's hint wins over its slot. Anywhere else on the node the label's hint
                // text is shown, and no hint clears the tooltip.
                if (action != null) hint = action.Hint;
                else if (node.LabelNodeAction.Hint != null) hint = node.LabelNodeAction.Hint.Text;
            }
            // Compares with null taken as empty, so the tooltip is set only when its text changes,
            // not on every mouse move.
            if (toolTip.GetToolTip(this) != (hint ?? string.Empty)) toolTip.SetToolTip(this, hint);
        }

        #endregion

        #region Drag & drop

        /// <summary>
        /// Перетаскиваемый узел и данные, которые он уносит за пределы диаграммы.
        /// </summary>
        private sealed class NodeDrag : IDataObject
        {
            private readonly GraphNode node;
            private readonly object data;

            public NodeDrag(GraphNode node, object data)
            {
                this.node = node;
                // Without DefaultDropData the node itself is the data, and it is offered under one
                // format only.
                this.data = data ?? node;
            }

            public object GetData(string format, bool autoConvert) { return GetData(format); }
            public object GetData(Type format) { return GetData(format.FullName); }
            public object GetData(string format)
            {
                // The GraphNode format always yields the node, so drop handling in this control
                // finds it whatever data it carries.
                if (format == typeof(GraphNode).FullName) return node;
                // Otherwise only the exact full type name of the data matches. autoConvert is
                // ignored, and the SetData calls below do nothing.
                return format == data.GetType().FullName ? data : null;
            }
            public bool GetDataPresent(string format, bool autoConvert) { return GetData(format) != null; }
            public bool GetDataPresent(Type format) { return GetData(format) != null; }
            public bool GetDataPresent(string format) { return GetData(format) != null; }
            public string[] GetFormats(bool autoConvert) { return GetFormats(); }
            public string[] GetFormats()
            {
                // The data's own type comes first, followed by the GraphNode format.
                return data == node ? new[] { typeof(GraphNode).FullName } : new[] { data.GetType().FullName, typeof(GraphNode).FullName };
            }
            public void SetData(string format, bool autoConvert, object data) { }
            public void SetData(string format, object data) { }
            public void SetData(Type format, object data) { }
            public void SetData(object data) { }
        }

        private GraphNode dropTarget(DragEventArgs e, out GraphNode dragged)
        {
            dragged = e.Data.GetData(typeof(GraphNode).FullName) as GraphNode;
            // Only a node whose Root is this control's Root gets a target. A drag from another
            // diagram, or one carrying no node, gets null.
            if (dragged == null || dragged.Root != Root) return null;
            GraphNode target = getNodeAt(toModel(PointToClient(new Point(e.X, e.Y))));
            while (target != null && !target.AllowDrop) target = target.Parent;
            // Empty space, or a branch with no accepting node, falls back to Root when Root allows
            // drops.
            if (target == null && Root.AllowDrop) target = Root;
            // A node dropped onto itself gets no target.
            return target == dragged ? null : target;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            GraphNode dragged;
            // Move while a target exists, otherwise None, which refuses the drop.
            e.Effect = dropTarget(e, out dragged) != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            GraphNode dragged;
            GraphNode target = dropTarget(e, out dragged);
            if (target == null) return;
            // The target is found again at drop time by the same rules as in OnDragOver, so the
            // drop lands where the last feedback pointed.
            dragged.dropNodeTo(target);
            Invalidate();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The tooltip is created by this control and is disposed with it.
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
