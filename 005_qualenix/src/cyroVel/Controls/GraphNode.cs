using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace cyroVel.Controls
{
    /// <summary>
    /// Узел диаграммы: рамка с заголовком (значок, подпись, кнопка раскрытия, действия) и, когда
    /// узел раскрыт, вложенные узлы в его клиентской области. Location задаётся относительно
    /// клиентской области родителя (под заголовком, с отступом Padding), AbsoluteBounds - в
    /// координатах модели. Связи (GraphLink) хранит узел, к которому их добавили.
    /// </summary>
    public class GraphNode
    {
        #region Events

        public delegate void ExpandNodeDelegate(GraphNode Sender);
        public delegate void ParentChangeDelegate(GraphNode Sender, ParentChangeEventArgs Args);
        public delegate void DropDelegate(GraphNode Sender, DropEventArgs Args);

        /// <summary>
        /// Смена родителя: старый и новый родитель.
        /// </summary>
        public class ParentChangeEventArgs : EventArgs
        {
            public ParentChangeEventArgs(GraphNode lastParent, GraphNode newParent)
            {
                LastParent = lastParent;
                NewParent = newParent;
            }

            public GraphNode LastParent { get; private set; }
            public GraphNode NewParent { get; private set; }
        }

        /// <summary>
        /// Добавление вложенного узла; Cancel отменяет добавление.
        /// </summary>
        public class AddingNodeEventArgs : EventArgs
        {
            public AddingNodeEventArgs(GraphNode node)
            {
                Node = node;
            }

            public GraphNode Node { get; private set; }
            public bool Cancel { get; set; }
        }

        /// <summary>
        /// Перенос узла: Accept - принять перенос, Container - узел, который его примет.
        /// </summary>
        public class DropEventArgs : EventArgs
        {
            public DropEventArgs(GraphNode container)
            {
                Container = container;
                Accept = true;
            }

            public bool Accept { get; set; }
            public GraphNode Container { get; set; }
        }

        /// <summary>
        /// Часть заголовка узла: размер, видимость и подсказка.
        /// </summary>
        public class NodeAction
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public bool Visible { get; set; }
            public GraphHint Hint { get; set; }
        }

        public event ExpandNodeDelegate ExpandNode;
        public event ParentChangeDelegate ParentChanging;
        public event ParentChangeDelegate ParentChanged;
        public event DropDelegate Drop;

        #endregion

        internal const int GLYPH_SIZE = 16;
        private static readonly Font TitleFont = SystemFonts.DefaultFont;

        private readonly List<GraphNode> _nodes = new List<GraphNode>();
        private readonly List<GraphLink> _links = new List<GraphLink>();
        private readonly List<GraphAction> _actions = new List<GraphAction>();
        private GraphNode _parent;
        private Point _location;
        private Size _bounds;
        private bool _expanded;
        private bool _round = true;
        private Color _shadowColor = Color.FromArgb(80, Color.Black);
        private Padding _padding = new Padding(6, 4, 6, 6);

        public GraphNode(Bitmap Icon, string Title, Color Color)
        {
            this.Icon = Icon;
            this.Title = Title;
            BackgroundColor = Color;
            TitleColor = Color.Black;
            LabelNodeAction = new NodeAction { Height = 20, Visible = true };
            ExpandNodeAction = new NodeAction { Width = GLYPH_SIZE, Height = GLYPH_SIZE };
            measureLabel();
            autosize();
        }

        public GraphNode() : this(null, null, Color.Silver)
        {
        }

        #region Properties

        public Bitmap Icon { get; set; }

        public string Title { get; set; }

        public Color TitleColor { get; set; }

        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Произвольный объект, который узел изображает.
        /// </summary>
        public object Embed { get; set; }

        /// <summary>
        /// Что уносит перетаскивание узла за пределы диаграммы (по умолчанию - сам узел).
        /// </summary>
        public object DefaultDropData { get; set; }

        public bool AllowDrag { get; set; }

        public bool AllowDrop { get; set; }

        /// <summary>
        /// Заголовок узла (его размер - Label.Width x Label.Height).
        /// </summary>
        public NodeAction LabelNodeAction { get; private set; }

        public NodeAction Label
        {
            get { return LabelNodeAction; }
        }

        /// <summary>
        /// Кнопка раскрытия: видна, когда есть вложенные узлы или когда она включена явно
        /// (узлы подгружаются при раскрытии).
        /// </summary>
        public NodeAction ExpandNodeAction { get; private set; }

        public List<GraphAction> Actions
        {
            get { return _actions; }
        }

        public virtual List<GraphNode> Nodes
        {
            get { return _nodes; }
        }

        public List<GraphLink> Links
        {
            get { return _links; }
        }

        public GraphNode Parent
        {
            get { return _parent; }
        }

        public GraphNode Root
        {
            get
            {
                GraphNode node = this;
                while (node.Parent != null) node = node.Parent;
                return node;
            }
        }

        public virtual Padding Padding
        {
            get { return _padding; }
            set { _padding = value; }
        }

        public virtual bool Round
        {
            get { return _round; }
            set { _round = value; }
        }

        public virtual Color ShadowColor
        {
            get { return _shadowColor; }
            set { _shadowColor = value; }
        }

        public virtual Point Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public virtual Size Bounds
        {
            get { return _bounds; }
            set { _bounds = value; }
        }

        /// <summary>
        /// Узел виден, когда виден и раскрыт его родитель; корень виден всегда.
        /// </summary>
        public bool Visible
        {
            get { return Parent == null || (Parent.Visible && Parent.Expanded); }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                if (_expanded == value) return;
                _expanded = value;
                OnExpandNode();
                hierarchyBoundsChanged();
            }
        }

        /// <summary>
        /// Начало клиентской области (под заголовком) относительно узла.
        /// </summary>
        public Point ClientOrigin
        {
            get { return new Point(Padding.Left, Padding.Top + Label.Height); }
        }

        public Rectangle AbsoluteBounds
        {
            get
            {
                Point location = Location;
                if (Parent != null)
                {
                    Rectangle parent = Parent.AbsoluteBounds;
                    Point origin = Parent.ClientOrigin;
                    location.Offset(parent.X + origin.X, parent.Y + origin.Y);
                }
                return new Rectangle(location, Bounds);
            }
        }

        #endregion

        #region Hierarchy

        public void addNode(GraphNode node)
        {
            addNode(Nodes.Count, node);
        }

        public void addNodes(List<GraphNode> nodes)
        {
            foreach (GraphNode node in nodes) addNode(node);
        }

        /// <summary>
        /// Вставляет узел на место index; узел уходит от прежнего родителя (ParentChanging до
        /// ухода, ParentChanged после).
        /// </summary>
        public void addNode(int index, GraphNode node)
        {
            if (node == null || node == this) return;
            AddingNodeEventArgs args = new AddingNodeEventArgs(node);
            OnAddingNode(this, args);
            if (args.Cancel) return;

            GraphNode last = node.Parent;
            ParentChangeEventArgs change = new ParentChangeEventArgs(last, this);
            if (node.ParentChanging != null) node.ParentChanging(node, change);
            if (last != null)
            {
                int old = last.Nodes.IndexOf(node);
                last.Nodes.Remove(node);
                if (last == this && old < index) index--;
            }
            Nodes.Insert(Math.Max(0, Math.Min(index, Nodes.Count)), node);
            node._parent = this;
            node.OnParentChanged(change);
            OnAddedNode(node);
            if (last != null && last != this) last.hierarchyBoundsChanged();
            hierarchyBoundsChanged();
        }

        public int getNodeIndex(GraphNode node)
        {
            return Nodes.IndexOf(node);
        }

        /// <summary>
        /// Первый узел поддерева (начиная с этого), для которого equals(data, узел) истинно.
        /// </summary>
        public GraphNode getNode(object data, Func<object, GraphNode, bool> equals)
        {
            if (equals(data, this)) return this;
            foreach (GraphNode node in Nodes)
            {
                GraphNode res = node.getNode(data, equals);
                if (res != null) return res;
            }
            return null;
        }

        public GraphNode getNodeByEmbed(object embed)
        {
            if (embed == null) return null;
            return getNode(embed, (a, b) => a.Equals(b.Embed));
        }

        /// <summary>
        /// Переносит узел в target (или в узел, который назначит обработчик Drop), по возможности
        /// сохраняя его место на диаграмме. Возвращает false, если перенос не принят.
        /// </summary>
        public bool dropNodeTo(GraphNode target)
        {
            if (target == null) return false;
            DropEventArgs args = new DropEventArgs(target);
            if (Drop != null) Drop(this, args);
            GraphNode container = args.Container ?? target;
            if (!args.Accept || container == this || container.isChildOf(this)) return false;
            Rectangle abs = AbsoluteBounds;
            Rectangle to = container.AbsoluteBounds;
            Point origin = container.ClientOrigin;
            // место задаётся до добавления: контейнер, который сам расставляет узлы
            // (AutoArragedGraphNode), отодвинет узел от тех, что он накрыл бы
            Location = new Point(Math.Max(0, abs.X - to.X - origin.X), Math.Max(0, abs.Y - to.Y - origin.Y));
            container.addNode(this);
            container.hierarchyBoundsChanged();
            return true;
        }

        private bool isChildOf(GraphNode node)
        {
            for (GraphNode p = Parent; p != null; p = p.Parent)
                if (p == node) return true;
            return false;
        }

        public void addLink(GraphLink link)
        {
            if (link != null && !_links.Contains(link)) _links.Add(link);
        }

        public void addAction(GraphAction action)
        {
            if (action == null || _actions.Contains(action)) return;
            _actions.Add(action);
            measureLabel();
            autosize();
        }

        public void removeAction(GraphAction action)
        {
            if (!_actions.Remove(action)) return;
            measureLabel();
            autosize();
        }

        /// <summary>
        /// Значок узла - символ шрифта (например, ключ из Wingdings).
        /// </summary>
        public void setGlyhp(Size size, Font font, Color color, string symbol)
        {
            Icon = Tools.createGlyph(size.Width, size.Height, font, color, symbol);
            measureLabel();
            autosize();
        }

        #endregion

        #region Size

        /// <summary>
        /// Ширина заголовка: значок, подпись, кнопка раскрытия и действия.
        /// </summary>
        private void measureLabel()
        {
            int width = 4;
            if (Icon != null) width += GLYPH_SIZE + 4;
            if (!string.IsNullOrEmpty(Title)) width += TextRenderer.MeasureText(Title, TitleFont).Width + 4;
            width += (GLYPH_SIZE + 2) * (_actions.Count + 1);
            if (width > LabelNodeAction.Width) LabelNodeAction.Width = width;
        }

        /// <summary>
        /// Размер по заголовку и, у раскрытого узла, по вложенным узлам.
        /// </summary>
        public void autosize()
        {
            Padding padding = Padding;
            int width = padding.Horizontal + Label.Width;
            int height = padding.Vertical + Label.Height;
            if (Expanded)
            {
                foreach (GraphNode node in Nodes)
                {
                    Point location = node.Location;
                    Size size = node.Bounds;
                    width = Math.Max(width, padding.Horizontal + location.X + size.Width);
                    height = Math.Max(height, padding.Vertical + Label.Height + location.Y + size.Height);
                }
            }
            Bounds = new Size(width, height);
        }

        private void hierarchyBoundsChanged()
        {
            autosize();
            for (GraphNode node = Parent; node != null; node = node.Parent)
            {
                node.OnHierarchyBoundsChanged();
            }
        }

        /// <summary>
        /// Точка подключения связи на рамке узла - ближайшая к точке (shipX, shipY); absolute
        /// означает, что точка задана в координатах модели. Результат - относительно узла.
        /// </summary>
        public virtual Point getLinkPort(int shipX, int shipY, bool absolute)
        {
            if (absolute)
            {
                Rectangle abs = AbsoluteBounds;
                shipX -= abs.X;
                shipY -= abs.Y;
            }
            Size size = Bounds;
            int x = Tools.between(0, shipX, size.Width);
            int y = Tools.between(0, shipY, size.Height);
            if (x > 0 && x < size.Width && y > 0 && y < size.Height)
            {
                // точка внутри: к ближайшей стороне
                int left = x, right = size.Width - x, top = y, bottom = size.Height - y;
                int min = Math.Min(Math.Min(left, right), Math.Min(top, bottom));
                if (min == left) x = 0;
                else if (min == right) x = size.Width;
                else if (min == top) y = 0;
                else y = size.Height;
            }
            return new Point(x, y);
        }

        #endregion

        #region Overridables

        protected virtual void OnAddingNode(GraphNode Parent, AddingNodeEventArgs Args)
        {
        }

        protected virtual void OnAddedNode(GraphNode node)
        {
        }

        protected virtual void OnHierarchyBoundsChanged()
        {
            autosize();
        }

        protected virtual void OnExpandNode()
        {
            if (ExpandNode != null) ExpandNode(this);
        }

        protected virtual void OnParentChanged(ParentChangeEventArgs Args)
        {
            if (ParentChanged != null) ParentChanged(this, Args);
        }

        #endregion

        public override string ToString()
        {
            return Title ?? base.ToString();
        }
    }
}
