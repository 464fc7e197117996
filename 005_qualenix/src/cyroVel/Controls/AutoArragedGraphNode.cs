/*
 * Keeps a node's children from overlapping. Whenever a child is added, each child in turn is
 * checked against the boxes already placed, and if it overlaps one it is moved to the nearest free
 * spot found by the nested Layout; the node then resizes itself. The same pass repeats up the
 * chain of parents of this type, so a grown child can push its own siblings aside. Layout is
 * filled with addRectangle in list order and read back with getRectangle, so earlier children keep
 * their places and later ones move around them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace cyroVel.Controls
{
    public class AutoArragedGraphNode : GraphNode
    {
        /// <summary>
        /// Backed by this class's own list, which autoplace walks in order.
        /// </summary>
        public override List<GraphNode> Nodes
        {
            get
            {
                return _nodes;
            }
        }
        private List<GraphNode> _nodes = new List<GraphNode>();
        public AutoArragedGraphNode(Bitmap Icon, string Title, Color Color) : base(Icon, Title, Color)
        {
        }

        public AutoArragedGraphNode() : this(null, null, Color.Silver)
        {

        }
        
        private static bool isIntersectsWith(Rectangle target, List<Rectangle> shapes)
        {
            foreach (Rectangle shape in shapes)
            {
                if (target.IntersectsWith(shape))
                {
                    return true;
                }
            }
            return false;
        }

        private static Padding BASE_PADDING = new Padding(40, 30, 40, 30);
        public class Layout
        {
            public enum ArrangeMode
            {
                None,
                Force,
                IfIntersect,
            }
            public Rectangle ClientBounds
            {
                get;
                set;
            }
            public Padding Padding
            {
                get;
                set;
            }
            public IEnumerable<Rectangle> Rectangles
            {
                get
                {
                    return _rectangles;
                }
            }


            /// <summary>
            /// Maps each caller object to its final rectangle. Dictionary.Add throws
            /// ArgumentException on a repeated key, so each object can be placed only once per
            /// Layout.
            /// </summary>
            private Dictionary<object, Rectangle> _items = new Dictionary<object, Rectangle>();
            /// <summary>
            /// Placed rectangles in insertion order; a new rectangle is tested only against these.
            /// </summary>
            private List<Rectangle> _rectangles = new List<Rectangle>();
            public Layout()
            {
                Padding = new Padding(40, 30, 40, 30);
            }
            /// <summary>
            /// None keeps the given position, Force always searches, and IfIntersect searches only
            /// when the rectangle overlaps one already placed. The rectangle, moved or not, is then
            /// recorded, so the order of calls decides which rectangle yields.
            /// </summary>
            public void addRectangle(Rectangle rectangle, object embed, ArrangeMode mode)
            {
                bool rearrage = false;
                switch (mode)
                {
                    case ArrangeMode.Force:
                        rearrage = true;
                        break;
                    case ArrangeMode.IfIntersect:
                        rearrage = isIntersectsWith(rectangle, _rectangles);
                        break;
                }
                if (rearrage)
                {
                    var point = findRectaglePoint(rectangle, ClientBounds, _rectangles, Padding).Location;
                    rectangle.X = point.X;
                    rectangle.Y = point.Y;
                }
                
                _rectangles.Add(rectangle);
                _items.Add(embed, rectangle);
            }
            public Rectangle getRectangle(object embed)
            {
                return _items[embed];
            }

            private static bool isIntersectsWith(Rectangle target, List<Rectangle> shapes)
            {
                foreach (Rectangle shape in shapes)
                {
                    if (target.IntersectsWith(shape))
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Candidate positions are the clip's corner plus three spots for every placed shape:
            /// to its right, below it and diagonally, each offset by the left or top padding.
            /// Example with padding 40,30, clip at (10,0) and a shape at (10,0,100,50): (10,0),
            /// (150,0), (10,80) and (150,80).
            /// </summary>
            private static List<Point> createPointVariables(Rectangle clip, List<Rectangle> shapes, Padding padding)
            {
                List<Point> points = new List<Point>();

                points.Add(clip.Location);

                foreach(Rectangle shape in shapes)
                {

                    int x = Math.Max(shape.Location.X, clip.Location.X);
                    int y = Math.Max(shape.Location.Y, clip.Location.Y);

                    points.Add(new Point(shape.Right + padding.Left, y));
                    points.Add(new Point(x, shape.Bottom + padding.Top));
                    points.Add(new Point(shape.Right + padding.Left, shape.Bottom + padding.Top));
                }

                return points;
            }
            /// <summary>
            /// Tries the target's own position and every candidate, nearest to the origin first,
            /// and returns the first target-sized box that overlaps no placed shape. If none fits,
            /// the box goes to the clip's top-right corner. Candidates are not checked against the
            /// clip's width or height.
            /// </summary>
            private static Rectangle findRectaglePoint(Rectangle target, Rectangle clip, List<Rectangle> shapes, Padding padding)
            {
                List<Point> points = createPointVariables(clip, shapes, padding);
                points.Insert(0, target.Location);

                points.Sort(delegate (Point x, Point y) {

                    // Distance with X halved and truncated to int, so horizontal offsets cost half
                    // as much as vertical ones. In the example above, (150,0) scores 75 and
                    // (10,80) scores 80, so the spot to the right is tried before the spot below.
                    // List.Sort is not stable, so points with equal scores come out in no fixed
                    // order.
                    int rx = ((int)(Math.Sqrt(Math.Pow(x.X / 2d, 2) + Math.Pow(x.Y, 2))));
                    int ry = ((int)(Math.Sqrt(Math.Pow(y.X / 2d, 2) + Math.Pow(y.Y, 2))));

                    if(rx == ry)
                    {
                        return 0;
                    }
                    else if(rx < ry)
                    {
                        return -1;
                    }
                    return 1;
                });

                foreach (Point p in points)
                {
                    Rectangle r = new Rectangle(p, target.Size);
                   
                    // Rectangle.IntersectsWith does not count shared edges as overlap, so boxes
                    // may touch.
                    if (!isIntersectsWith(r, shapes))
                    {
                        return r;
                       
                    }
                }
                
                return new Rectangle(clip.Right, clip.Top, target.Width, target.Height);
            }
        }

        private void autoplace(List<GraphNode> accountNodes)
        {
            Layout map = new Layout();

            // The clip starts at x 10 and takes this node's size; only its corner and right edge
            // feed the search.
            map.ClientBounds = new Rectangle(10, 0, Bounds.Width, Bounds.Height);
            

            foreach (GraphNode node in accountNodes)
            {
                // IfIntersect leaves a child where it is unless it overlaps a child placed before
                // it in the list.
                map.addRectangle(new Rectangle(node.Location.X, node.Location.Y, node.Bounds.Width, node.Bounds.Height), node, Layout.ArrangeMode.IfIntersect);

            }

            // Locations are written back only after every child has been placed, so moving one
            // child does not change what the Layout saw for the others.
            foreach (GraphNode node in accountNodes)
            {
                node.Location = map.getRectangle(node).Location;
            }
        }
       
        protected override void OnAddingNode(GraphNode Parent, AddingNodeEventArgs Args)
        {
            base.OnAddingNode(Parent, Args);
        }
        protected override void OnAddedNode(GraphNode node)
        {
            base.OnAddedNode(node);
           
            // Walks from this node up through parents of this same class and stops at the first
            // parent of another type. Each level re-places its own children and then resizes, so
            // growth spreads upward.
            for(GraphNode graphNode = this; graphNode != null; graphNode = graphNode.Parent as AutoArragedGraphNode)
            {
                autoplace(graphNode.Nodes);
                graphNode.autosize();
            }
        }
        protected override void OnHierarchyBoundsChanged()
        {
            base.OnHierarchyBoundsChanged();
            // Resizes to fit whenever bounds lower in the hierarchy change.
            autosize();
        }
    }
}
