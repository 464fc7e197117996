// Stand-in for the DevExpress library (DevExpress.Utils.Drawing, .Controls, .Win), written from the
// callers' usage in 004/005: a graphics wrapper, border painters and drawing arguments.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils.Drawing
{
    public enum ProgressAnimationMode { Default, Cycle, PingPong }
    public enum ObjectState { Normal = 0, Hot = 1, Pressed = 2, Disabled = 4, Selected = 8 }

    /// <summary>A Graphics with the drawing calls editors and lists use.</summary>
    public class GraphicsCache : IDisposable
    {
        private readonly Dictionary<Color, SolidBrush> brushes = new Dictionary<Color, SolidBrush>();

        public GraphicsCache(Graphics graphics) { Graphics = graphics; }
        public GraphicsCache(PaintEventArgs e) : this(e.Graphics) { }

        public Graphics Graphics { get; private set; }

        public Brush GetSolidBrush(Color color)
        {
            SolidBrush brush;
            if (!brushes.TryGetValue(color, out brush)) brushes[color] = brush = new SolidBrush(color);
            return brush;
        }

        public void FillRectangle(Brush brush, Rectangle rect) { Graphics.FillRectangle(brush, rect); }
        public void FillRectangle(Brush brush, RectangleF rect) { Graphics.FillRectangle(brush, rect); }
        public void FillRectangle(Color color, Rectangle rect) { Graphics.FillRectangle(GetSolidBrush(color), rect); }
        public void DrawRectangle(Pen pen, Rectangle rect) { Graphics.DrawRectangle(pen, rect); }
        public void DrawImage(Image image, Rectangle rect) { Graphics.DrawImage(image, rect); }
        public void DrawString(string text, Font font, Brush brush, Rectangle rect, StringFormat format)
        {
            Graphics.DrawString(text, font, brush, rect, format);
        }
        public void DrawString(string text, Font font, Brush brush, RectangleF rect, StringFormat format)
        {
            Graphics.DrawString(text, font, brush, rect, format);
        }
        public SizeF CalcTextSize(string text, Font font, StringFormat format, int maxWidth)
        {
            return Graphics.MeasureString(text ?? string.Empty, font, maxWidth, format);
        }

        public void Dispose()
        {
            foreach (SolidBrush brush in brushes.Values) brush.Dispose();
            brushes.Clear();
        }
    }

    /// <summary>What a painter draws: bounds, state and graphics.</summary>
    public class ObjectInfoArgs
    {
        public ObjectInfoArgs() { }
        public ObjectInfoArgs(GraphicsCache cache) { Cache = cache; }
        public GraphicsCache Cache { get; set; }
        public Graphics Graphics { get { return Cache != null ? Cache.Graphics : null; } }
        public Rectangle Bounds { get; set; }
        public ObjectState State { get; set; }
    }

    public class BorderObjectInfoArgs : ObjectInfoArgs
    {
        public BorderObjectInfoArgs() { }
        public BorderObjectInfoArgs(GraphicsCache cache) : base(cache) { }
        public AppearanceObject Appearance { get; set; }
    }

    /// <summary>Row indicator cell arguments: the image list and index of the row's image.</summary>
    public class IndicatorObjectInfoArgs : ObjectInfoArgs
    {
        public IndicatorObjectInfoArgs() { ImageIndex = -1; }
        public object ImageCollection { get; set; }
        public int ImageIndex { get; set; }
        public string DisplayText { get; set; }
        public bool IsRowIndicator { get; set; }
    }

    /// <summary>Draws an object; the base class draws nothing.</summary>
    public class ObjectPainter
    {
        public virtual void DrawObject(ObjectInfoArgs e) { }
        public virtual Rectangle GetObjectClientRectangle(ObjectInfoArgs e) { return e.Bounds; }
    }

    /// <summary>A one-pixel flat border.</summary>
    public class BorderPainter : ObjectPainter
    {
        public virtual int BorderWidth { get { return 1; } }

        public override void DrawObject(ObjectInfoArgs e)
        {
            if (e.Graphics == null || BorderWidth == 0) return;
            Rectangle r = e.Bounds;
            r.Width--; r.Height--;
            e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
        }

        public override Rectangle GetObjectClientRectangle(ObjectInfoArgs e)
        {
            Rectangle r = e.Bounds;
            r.Inflate(-BorderWidth, -BorderWidth);
            return r;
        }
    }

    /// <summary>No border: the client rectangle is the whole bounds.</summary>
    public class EmptyBorderPainter : BorderPainter
    {
        public override int BorderWidth { get { return 0; } }
    }

    /// <summary>A sunken three-dimensional border two pixels wide.</summary>
    public class Border3DSunkenPainter : BorderPainter
    {
        public override int BorderWidth { get { return 2; } }
        public override void DrawObject(ObjectInfoArgs e)
        {
            if (e.Graphics != null) ControlPaint.DrawBorder3D(e.Graphics, e.Bounds, Border3DStyle.Sunken);
        }
    }
}

namespace DevExpress.Utils.Controls
{
    /// <summary>Size limits a control gives the layout containers that hold it.</summary>
    public interface IXtraResizableControl
    {
        Size MinSize { get; }
    }
}

namespace DevExpress.Utils.Win
{
    /// <summary>An editor with a popup window (the window is null while closed).</summary>
    public interface IPopupControl
    {
        Form PopupWindow { get; }
    }
}
