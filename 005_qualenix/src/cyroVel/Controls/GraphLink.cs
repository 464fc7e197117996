/*
 * Draws a connection between two graph nodes as a polyline with optional end decorations and a
 * centred title label. Both ends are resolved on every read: a hidden node is replaced by its
 * nearest visible ancestor, so a link to a collapsed child attaches to the collapsed parent.
 * getTrack asks each node for a port, lets the caps add bend points and maps everything through
 * the offset and scale. paintTo then draws the line, either the caps or round dots at the ends,
 * and the title. Cap subclasses decide both the bend point near their end and how that end is
 * drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace cyroVel.Controls
{
    public class GraphLink
    {
        /// <summary>
        /// The nodes exactly as set; the In and Out getters may return an ancestor instead.
        /// </summary>
        private GraphNode _in = null;
        private GraphNode _out = null;

        public string Title
        {
            get;
            set;
        }
        public string Hint
        {
            get;
            set;
        }
        public Color Color
        {
            get;
            set;
        }
        public GraphNode In
        {
            // Climbs Parent until a visible node is found. If no node on the chain is visible the
            // result is null, which isVisibled and getTrack treat as a missing end.
            get
            {
                if (_in == null)
                {
                    return null;
                }
                GraphNode result = _in;
                while (result != null && !result.Visible)
                {
                    result = result.Parent;
                }
                return result;
            }
            set
            {
                _in = value;
            }
        }
        public GraphNode Out
        {
            get
            {
                if (_out == null)
                {
                    return null;
                }
                GraphNode result = _out;
                while (result != null && !result.Visible)
                {
                    result = result.Parent;
                }
                return result;
            }
            set
            {   
                _out = value;
            }
        }
        public Cap StartCap
        {
            get;
            set;
        }
        public Cap EndCap
        {
            get;
            set;
        }
        public List<RectangleF> Constraints
        {
            get;
            private set;
        }
        public GraphLink(GraphNode In, GraphNode Out, string Title, string Hint, Cap StartCap, Cap EndCap, Color Color)
        {
            this.In = In;
            this.Out = Out;
            this.Title = Title;
            this.Hint = Hint;
            this.Color = Color;
            Constraints = new List<RectangleF>();
            this.StartCap = StartCap;
            this.EndCap = EndCap;
        }
        /// <summary>
        /// Without caps, both ends get round dots and the line runs straight between the two ports.
        /// </summary>
        public GraphLink(GraphNode In, GraphNode Out, string Title) : this(In, Out, Title, null, null, null, Color.Black)
        {
        }

        /// <summary>
        /// A link with a missing end reports hidden, and getTrack then returns no points. A link
        /// whose two ends fold into the same visible ancestor is hidden.
        /// </summary>
        public bool isVisibled()
        {
            GraphNode inNode = In;
            GraphNode outNode = Out;
            if (inNode == null || outNode == null)
            {
                return false;
            }
            return inNode != outNode && inNode.Visible && outNode.Visible;
        }
        /// <summary>
        /// Returns two to four points in screen space: the in port, the start cap's pull, the end
        /// cap's pull, then the out port, each as dX + value * scale. An empty array comes back
        /// when either end is missing.
        /// </summary>
        public PointF[] getTrack(float dX, float dY, float scale)
        {
            List<PointF> track = new List<PointF>();

            if(In == null || Out == null)
            {
                return track.ToArray();
            }

            Rectangle inbounds = In.AbsoluteBounds;
            Rectangle outbounds = Out.AbsoluteBounds;

            Point inCenter = new Point(inbounds.X + inbounds.Width / 2, inbounds.Y + inbounds.Height / 2);
            Point outCenter = new Point(outbounds.X + outbounds.Width / 2, outbounds.Y + outbounds.Height / 2);
            // Midpoint of the two centres; the in node picks the port that faces this point.
            int centerX = inCenter.X + (outCenter.X - inCenter.X) / 2;
            int centerY = inCenter.Y + (outCenter.Y - inCenter.Y) / 2;
            // Ports come back relative to each node's top-left corner, hence the additions below.
            // The out port is chosen to face the in port's absolute position, so it has to be
            // computed second.
            Point inPlug = In.getLinkPort(centerX, centerY, true);
            Point outPlug = Out.getLinkPort(inbounds.X + inPlug.X, inbounds.Y + inPlug.Y, true);

            Point inPt = new Point(inbounds.X + inPlug.X, inbounds.Y + inPlug.Y);
            Point outPt = new Point(outbounds.X + outPlug.X, outbounds.Y + outPlug.Y);

            Point startPull = new Point(inPt.X, inPt.Y);
            Point endPull = new Point(outPt.X, outPt.Y);


            // A cap's pull is a bend point near its end. The base Cap returns the port itself,
            // which the checks below then drop.
            if (StartCap != null)
            {
                startPull = StartCap.getPull(outPt, inPt, inbounds);
            }
            if (EndCap != null)
            {
                endPull = EndCap.getPull(inPt, outPt, outbounds);
            }

            //Точка входа
            track.Add(new PointF(dX + inPt.X * scale, dY + inPt.Y * scale));
            // The pull is added only when the sum of its X and Y offsets from the port is nonzero.
            if (inPt.X - startPull.X + inPt.Y - startPull.Y != 0)
            {
                track.Add(new PointF(dX + startPull.X * scale, dY + startPull.Y * scale));
            }
            if (outPt.X - endPull.X + outPt.Y - endPull.Y != 0)
            {
                track.Add(new PointF(dX + endPull.X * scale, dY + endPull.Y * scale));
            }
            //Точка выхода
            track.Add(new PointF(dX + outPt.X * scale, dY + outPt.Y * scale));

            return track.ToArray();
        }
        public void paintTo(Graphics g, float dX, float dY, float scale)
        {
            paintTo(g, dX, dY, scale, false);
        }
        /// <summary>
        /// With highlight, a 7-px halo in the link colour blended 80% toward white is drawn first,
        /// then the 3-px line over it; without highlight only a 1-px line is drawn. A hidden link
        /// draws nothing.
        /// </summary>
        public void paintTo(Graphics g, float dX, float dY, float scale, bool highlight)
        {
            if (!isVisibled())
            {
                return;
            }
            
            PointF[] track = getTrack(dX, dY, scale);
         
            float width = (highlight) ? 3 : 1;
            if (highlight)
            {
                Color hilightColor = Tools.centerColor(Color, Color.White, 0.8f);
                paintTo(g, dX, dY, track, new Style(hilightColor, hilightColor, width + 4), scale);
            }
            paintTo(g, dX, dY, track, new Style(Color, Color.White, width), scale);

               
        }
        private void paintTo(Graphics g, float dX, float dY, PointF[] track, Style style, float scale)
        {
            // The title centre is the midpoint of the two middle track points: the segment
            // midpoint for two points, the point between the pulls for four, and a point on the
            // first segment for three. This needs at least two points, which the isVisibled check
            // in the public paintTo ensures.
            PointF center = new PointF(track[track.Length / 2 - 1].X + (track[track.Length / 2].X - track[track.Length / 2 - 1].X) / 2,
                track[track.Length / 2 - 1].Y + (track[track.Length / 2].Y - track[track.Length / 2 - 1].Y) / 2);

            // The font scales with zoom, and Tools.drawString skips it once it drops below 2
            // units.
            Font font = new Font(SystemFonts.DefaultFont.FontFamily, (SystemFonts.DefaultFont.Size - 1) * scale);
            // The unscaled title size is measured on the first paint and reused, scaled,
            // afterwards; a later change to Title keeps the first size.
            if (titleSize == SizeF.Empty)
            {
                titleSize = g.MeasureString(Title, new Font(SystemFonts.DefaultFont.FontFamily, SystemFonts.DefaultFont.Size - 1));
            }
            RectangleF titleRect = new RectangleF(center.X - titleSize.Width * scale / 2, center.Y - titleSize.Height * scale / 2, titleSize.Width * scale, titleSize.Height * scale);


            Pen pen = new Pen(style.BackgroundColor, style.Width);
           
            pen.LineJoin = LineJoin.Round;
            pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            g.DrawLines(pen, track);

            if (StartCap == null)
            {
                float edge = style.Width / 2;
                // With no cap, a dot of diameter width + 4 is centred on the endpoint: edge is
                // half the width, so the dot's corner sits width/2 + 2 to the left of and above
                // the point.
                g.FillEllipse(new SolidBrush(style.BackgroundColor), track[0].X - edge - 2, track[0].Y - edge - 2, style.Width + 4, style.Width + 4);
            }
            else
            {
                // Caps receive the neighbouring point first and the endpoint second, which gives
                // them the direction the line arrives from.
                StartCap.paintTo(g, track[1], track[0], style, scale);
            }
            if (EndCap == null)
            {
                float edge = style.Width / 2;
                g.FillEllipse(new SolidBrush(style.BackgroundColor), track[track.Length - 1].X - edge - 2, track[track.Length - 1].Y - edge - 2, style.Width + 4, style.Width + 4);
            }
            else
            {
                EndCap.paintTo(g, track[track.Length - 2], track[track.Length - 1], style, scale);
            }
            // The label is drawn last, over the line, on a rounded box in the line colour.
            Tools.drawString(g, Title, font, new SolidBrush(style.ForegroundColor), titleRect, new SolidBrush(style.BackgroundColor), pen);
        }

        private SizeF titleSize = SizeF.Empty;
        public class Style
        {
            public Color BackgroundColor
            {
                get;
                set;
            }
            public Color ForegroundColor
            {
                get;
                set;
            }
            public float Width
            {
                get;
                set;
            }
            public Style(Color BackgroundColor, Color ForegroundColor, float Width)
            {
                this.BackgroundColor = BackgroundColor;
                this.ForegroundColor = ForegroundColor;
                this.Width = Width;
            }
        }

        /// <summary>
        /// Base for end decorations; getPull defaults to the port itself, which means no bend
        /// point.
        /// </summary>
        public abstract class Cap
        {
            public abstract void paintTo(Graphics g, PointF from, PointF to, Style style, float scale);
            public virtual Point getPull(Point from, Point to, Rectangle bounds)
            {
                return to;
            }
        }
        public class LabelCap : Cap, IDisposable
        {
            public string Hint
            {
                get;
                set;
            }
            public Font HintFont
            {
                get;
                set;
            }
            public LabelCap(string Hint)
            {
                this.Hint = Hint;
                HintFont = new Font("Verdana", SystemFonts.DefaultFont.Size, FontStyle.Bold);
            }

            private SizeF bufferedHintSize = SizeF.Empty;
            /// <summary>
            /// Moves the bend 15 px out from whichever side of the node the port sits on. If the
            /// port's Y lies within the box, the port is on the left or right side and the pull
            /// goes sideways; otherwise it goes up or down. Example: box (0,0,100,40) and port
            /// (100,20): Y is inside and dx is 50, so the pull is (115,20).
            /// </summary>
            public override Point getPull(Point from, Point to, Rectangle bounds)
            {
                double dx = to.X - (bounds.X + bounds.Width / 2), dy = to.Y - (bounds.Y + bounds.Height / 2);
                if (bounds.Y <= to.Y && to.Y < bounds.Bottom)
                {
                    return new Point((dx < 0) ? bounds.X - 15 : bounds.Right + 15, to.Y);
                }
                return new Point(to.X, (dy < 0) ? bounds.Y - 15 : bounds.Bottom + 15);
            }
            public override void paintTo(Graphics g, PointF from, PointF to, Style style, float scale)
            {
                // The hint size is measured once at the unscaled font and cached; the label is
                // then centred on the endpoint.
                if (bufferedHintSize == SizeF.Empty)
                {
                    bufferedHintSize = g.MeasureString(Hint, HintFont);
                }
                Font font = new Font(HintFont.FontFamily, HintFont.Size * scale, HintFont.Style);
                int width = (int)(bufferedHintSize.Width * scale), height = (int)(bufferedHintSize.Height * scale);
                RectangleF titleRect = new RectangleF(to.X - width / 2, to.Y- height / 2, width, height);
                Tools.drawString(g, Hint, font, new SolidBrush(style.ForegroundColor), titleRect, new SolidBrush(style.BackgroundColor), new Pen(style.BackgroundColor, style.Width));
            }
            public void Dispose()
            {
                if (HintFont != null)
                {
                    HintFont.Dispose();
                }
            }
        }
        public class ArrowCap : Cap
        {
            public enum Directs
            {
                Normal,
                Revers,
            }
            public Directs Direct
            {
                get;
                set;
            }
            public float Edge
            {
                get;
                set;
            }
            public float Thick
            {
                get;
                set;
            }
            /// <summary>
            /// Edge is how far back from the tip, along the line, the barbs end, and Thick is the
            /// distance between the two barb ends; the defaults are 8 and 14.
            /// </summary>
            public ArrowCap(Directs direct, float edge, float thick)
            {
                Direct = direct;
                Edge = edge;
                Thick = thick;
            }
            public ArrowCap(Directs direct) : this(direct, 8, 14)
            {

            }
            public ArrowCap() : this(Directs.Normal)
            {

            }
            public override void paintTo(Graphics g, PointF from, PointF to, Style style, float scale)
            {
                // Scaled sizes never fall below half the nominal ones, so at scale 0.25 an edge of
                // 8 stays 4. Both barbs are stroked from the tip.
                PointF[] slants = calculateSlants(from, to, Math.Max(this.Edge / 2f, this.Edge * scale), Math.Max(this.Thick / 2f, this.Thick * scale));

                Pen pen = new Pen(style.BackgroundColor, style.Width);
                pen.LineJoin = LineJoin.Round;
                pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                g.DrawLine(pen, to, slants[0]);
                g.DrawLine(pen, to, slants[1]);
            }

            private static PointF[] calculateSlants(PointF from, PointF to, float edge, float thick)
            {
                return calculateSlants(from.X, from.Y, to.X, to.Y, edge, thick);
            }
            /// <summary>
            /// (cos,sin) is the unit direction from from to to, b is the point edge units back from
            /// the tip relative to from, and o is the unit normal (ay,-ax)/length. The barbs sit
            /// thick/2 on either side of b. Example: from (0,0), to (20,0), edge 8 and thick 14
            /// give b (12,0), o (0,-1) and barbs at (12,-7) and (12,7). Equal points give a length
            /// of 0 and NaN coordinates.
            /// </summary>
            private static PointF[] calculateSlants(float fromX, float fromY, float toX, float toY, float edge, float thick)
            {
                float ax = (toX - fromX);
                float ay = (toY - fromY);
                float ar = (float)Math.Sqrt(Math.Pow(ax, 2) + Math.Pow(ay, 2));
                float cos = ax / ar;
                float sin = ay / ar;

                float bx = (ax - (cos * edge));
                float by = (ay - (sin * edge));

                float ox = (toY - fromY) / ar;
                float oy = (fromX - toX) / ar;

                float hypH = thick / 2;

                float p0x = bx + ox * hypH;
                float p0y = by + oy * hypH;

                float p1x = bx + ox * -hypH;
                float p1y = by + oy * -hypH;
                return new PointF[] {
                    new PointF(fromX + p0x, fromY + p0y),
                    new PointF(fromX + p1x, fromY + p1y),
                };

            }
        }
    }
}
