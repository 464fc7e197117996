/*
 * Holds a rectangle with rounded corners in unscaled units and turns it into a GraphicsPath for a
 * given offset and scale.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace cyroVel.Controls
{
    public class RoundRectangle
    {
        public float Left
        {
            get;
            set;
        }
        public float Top
        {
            get;
            set;
        }
        public float Width
        {
            get;
            set;
        }
        public float Height
        {
            get;
            set;
        }
        public float Radius
        {
            get;
            set;
        }
        public RoundRectangle(float Left, float Top, float Width, float Height, float Radius)
        {
            this.Left = Left;
            this.Top = Top;
            this.Width = Width;
            this.Height = Height;
            this.Radius = Radius;
        }
        public RoundRectangle(RectangleF Rectangle, float Radius) : this(Rectangle.Location.X, Rectangle.Location.Y, Rectangle.Width, Rectangle.Height, Radius)
        {

        }

        public GraphicsPath getPath(float dX, float dY, float scale)
        {
            GraphicsPath p = new GraphicsPath();

            float left = dX + this.Left * scale;
            float top = dY + this.Top * scale;
            float width = this.Width * scale, height = this.Height * scale;
            // The radius is capped at half the shorter unscaled side and then scaled. It serves as
            // the size of each corner arc's bounding box, so the visible corner curve is half of
            // it. Example: 100 by 20 with radius 8 keeps 8; with radius 30 it becomes 10.
            float radius = Math.Min(Radius, Math.Min(this.Width, this.Height) / 2f) * scale;
            // Very small radii fall back to a plain rectangle.
            if (radius < 0.1f)
            {
                p.AddRectangle(new RectangleF(left, top, width, height));
            }
            else {
                // Corners are added clockwise from the top-left, and CloseAllFigures joins them
                // with straight edges.
                p.AddArc(left, top, radius, radius, -180, 90);
                p.AddArc(left + width - radius, top, radius, radius, -90, 90);
                p.AddArc(left + width - radius, top + height - radius, radius, radius, 0, 90);
                p.AddArc(left, top + height - radius, radius, radius, 90, 90);
                p.CloseAllFigures();
            }
            return p;
        }
        public GraphicsPath getPath()
        {
            return getPath(0, 0, 1);
        }
    }
}
