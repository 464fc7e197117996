/*
 * Static drawing helpers shared by the graph controls: text drawing that skips tiny fonts, a
 * rounded label background, range clamping, linear colour blending, and rendering a text symbol
 * into a tightly fitted, tinted bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace cyroVel.Controls
{
    class Tools
    {
        internal static void drawString(Graphics g, string text, Font font, Brush brush, float x, float y, StringFormat format)
        {
            // Fonts below 2 units are skipped, which drops text at very small zoom levels.
            if (font.Size < 2) { return; }
            g.DrawString(text, font, brush, x, y, format);
        }
        internal static void drawString(Graphics g, string text, Font font, Brush brush, float x, float y)
        {
            if (font.Size < 2) { return; }
            g.DrawString(text, font, brush, x, y);
        }
        internal static void drawString(Graphics g, string text, Font font, Brush brush, RectangleF bounds, Brush rectangleBrush, Pen rectanglePen)
        {
            // The box is widened by one pixel on each side and given a fixed radius of 8; the text
            // is then drawn at the bounds' top-left corner.
            RoundRectangle rect = new RoundRectangle(bounds.X - 1, bounds.Y, bounds.Width + 2, bounds.Height, 8);
            g.FillPath(rectangleBrush, rect.getPath());
            drawString(g, text, font, brush, bounds.X, bounds.Y);

        }
        

        /// <summary>
        /// Clamps value into the range between left and right, whichever of the two is larger; for
        /// example, between(255, 300, 0) is 255.
        /// </summary>
        internal static float between(float left, float value, float right)
        {
            float a, b;
            if (left < right)
            {
                a = left;
                b = right;
            }
            else {
                a = right;
                b = left;
            }
            if (value < a)
            {
                return a;
            }
            if (b < value)
            {
                return b;
            }
            return value;
        }
        internal static int between(int left, int value, int right)
        {
            return (int)between((float)left, value, right);
        }
       
        /// <summary>
        /// Linear interpolation truncated toward zero; factor 0 gives A and factor 1 gives B.
        /// </summary>
        internal static int centerValue(int A, int B, float factor)
        {
            return (int)(A + (B - A) * factor);
        }
        /// <summary>
        /// Blends each ARGB channel separately and clamps it to 0..255, so factors outside 0..1
        /// still give valid colours. Example: black toward white at 0.8 gives 204 in R, G and B,
        /// with alpha 255.
        /// </summary>
        internal static Color centerColor(Color A, Color B, float factor)
        {
            int a = centerValue(A.A, B.A, factor);
            int r = centerValue(A.R, B.R, factor);
            int g = centerValue(A.G, B.G, factor);
            int b = centerValue(A.B, B.B, factor);
            
            return Color.FromArgb(between(0, a, 255), between(0, r, 255), between(0, g, 255), between(0, b, 255));
        }
        internal static Bitmap createGlyph(int width, int height, Font font, System.Drawing.Color color, string symbol)
        {
            return createGlyph(width, height, font.FontFamily, font.Style, color, symbol);
        }
        internal static Bitmap createGlyph(int width, int height, FontFamily fontFamily, FontStyle fontStyle, Color color, string symbol)
        {
            // The symbol is drawn at double size so it has room, and the glyph bitmap starts
            // empty.
            Bitmap bitmap = new Bitmap(width * 2, height * 2, PixelFormat.Format32bppArgb);
            Bitmap glyph = new Bitmap(width, height, PixelFormat.Format32bppArgb);
           
            // The font size is height - 2, in points.
            Font f = new Font(fontFamily, height - 2, fontStyle);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                SizeF size = g.MeasureString(symbol, f);
                g.FillRectangle(Brushes.Black, 0, 0, bitmap.Width, bitmap.Height);
                g.DrawString(symbol, f, Brushes.White, (bitmap.Width - size.Width) / 2, (bitmap.Height - size.Height) / 2);
            }
            // Finds the box of inked pixels by looking for any nonzero red, since the symbol is
            // drawn white on black.
            int left = bitmap.Width;
            int top = bitmap.Height;
            int right = 0;
            int bottom = 0;
            for(int x = 0; x < bitmap.Width; x++)
            {
                for(int y = 0; y < bitmap.Height; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (c.R != 0)
                    {
                        if(x < left)
                        {
                            left = x;
                        }
                        if(y < top)
                        {
                            top = y;
                        }
                        if(right < x)
                        {
                            right = x;
                        }
                        if(bottom < y)
                        {
                            bottom = y;
                        }
                    }
                }
            }
            // A blank result or one only a single pixel wide or tall leaves the glyph empty.
            if(left >= right || top >= bottom)
            {
                return glyph;
            }
            Rectangle bounds = new Rectangle(left, top, right - left, bottom - top);
            // Each axis is capped at the glyph size on its own, so the ink is only ever shrunk,
            // never enlarged. Example: ink 30 by 10 in a 20 by 20 glyph is sampled every 1.5 px
            // across, fills 20 by 10 and is offset 5 px down.
            int verticalStep = Math.Min(bounds.Width, glyph.Width);
            int horizontalStep = Math.Min(bounds.Height, glyph.Height);
            int dX = (glyph.Width - verticalStep) / 2;
            int dY = (glyph.Height -  horizontalStep) / 2;
            for(int nX = 0; nX < verticalStep; nX++)
            {
                for(int nY = 0; nY < horizontalStep; nY++)
                {
                    int x = bounds.Left + ((int)((nX) * ((float)bounds.Width / (float)verticalStep)));
                    int y = bounds.Top + ((int)(nY * ((float)bounds.Height / (float)horizontalStep)));
                    Color c = bitmap.GetPixel(x, y);
             
                    // The red level becomes the alpha of the requested colour, so antialiased
                    // edges keep partial transparency.
                    glyph.SetPixel(dX + nX, dY + nY, Color.FromArgb(c.R, color));
                }
            }
            return glyph;
        }
    }
}
