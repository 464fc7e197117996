/*
 * Paints a set of selectable items side by side or stacked into a cached bitmap, and tracks hover
 * and selection with the mouse. ChooserItemStyle supplies fonts and brushes, ChooserItem carries
 * each item's text, icon, tint, flags and listeners, and ChooserControl lays the items out, paints
 * them and hit-tests the pointer. Selected and hovered positions are held as item index × 10 plus
 * a part digit: 1 for the popup strip at the cell's right edge, 0 for the rest, and -10 for none.
 * Mouse and selection changes set the changed flag and call repaint, which rebuilds the bitmap and
 * copies it onto the control.
 */
namespace qualenix.Visual.Installer
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    /// <summary>
    /// Element bases offset style of view
    /// </summary>
    public class ChooserItemStyle : IDisposable
    {
        /// <summary>
        /// Title fonts use the default font family at the menu font size plus 2. Unselected titles
        /// are regular and the selected title is bold.
        /// </summary>
        public Font TitleDefaultFont = new Font(SystemFonts.DefaultFont.FontFamily, SystemFonts.MenuFont.Size + 2, FontStyle.Regular);
        public Font TitleSelectedFont = new Font(SystemFonts.DefaultFont.FontFamily, SystemFonts.MenuFont.Size + 2, FontStyle.Bold);
        public Font InfoFont = new Font(SystemFonts.DefaultFont.FontFamily, SystemFonts.MenuFont.Size, FontStyle.Regular);

        public Brush TitleDefaultText = SystemBrushes.ControlText;
        public Brush TitleSelectedText = SystemBrushes.ControlText;

        public Brush InfoText = Utils.getSolidBrush(Color.FromArgb(130, 100, 50));

        /// <summary>
        /// Black at alpha 100. paintItemTo turns it into the 4-pixel pen for the popup chevron.
        /// </summary>
        public Brush Button = Utils.getSolidBrush(Color.FromArgb(100, 0, 0, 0));

        /// <summary>
        /// Fill for a selected item whose tint is Color.Empty.
        /// </summary>
        public Brush SelectedHighlight = Utils.getSolidBrush(Color.FromArgb(100, 50, 150, 255));

        /// <summary>
        /// Translucent white laid over the hovered item, or only over its popup strip when the
        /// pointer is there.
        /// </summary>
        public Brush ActivedHighlight = Utils.getSolidBrush(Color.FromArgb(100, 255, 255, 255));

        /// <summary>
        /// Gives unselected enabled items a 5-pixel band of their fill colour along the bottom.
        /// </summary>
        public bool Underline = true;

        /// <summary>
        /// Makes createBufferedImage draw separator lines at the top and bottom edge of every
        /// visible cell.
        /// </summary>
        public bool AmountLine = true;

        public void Dispose()
        {
            if (TitleDefaultFont != null) TitleDefaultFont.Dispose();
            if (TitleSelectedFont != null) TitleSelectedFont.Dispose();
            if (InfoFont != null) InfoFont.Dispose();
        }
    }

    /// <summary>
    /// Element switcher (switcher of instances)
    /// </summary>
    public class ChooserItem
    {
        /// <summary>
        /// Called through onSelected each time the control's private setSelectedIndex picks this
        /// item. That happens on a mouse press and on setSelectedItem or setSelectedIndex.
        /// </summary>
        public interface ISelectionListener
        {
            void onSelected(Object sender, ChooserItem item);
        }

        /// <summary>
        /// Receives the item's cell bounds when the mouse is released on its popup strip. When the
        /// item is the control's only item, a release anywhere on it also counts.
        /// </summary>
        public interface IPupupListener
        {
            void onPupup(Object sender, ChooserItem item, Rectangle bounds);
        }

        /// <summary>
        /// Full gives a cell with icon and text that shares the free width. Icon gives a square
        /// cell as wide as the control is high, showing the icon only; in stacked layout the cell
        /// keeps the full width. Hide removes the item from layout, painting and hit testing.
        /// </summary>
        public enum ViewAux
        {
            Full,Icon,Hide
        }

        /// <summary>
        /// ArrowToRight paints the selection as a pentagon pointing right instead of a shaded
        /// rectangle.
        /// </summary>
        public enum Corner
        {
            Rectangle, ArrowToRight
        }

        private Bitmap icon;
        /// <summary>
        /// Grayscale copy of icon, built on the first getGrayscaleIcon call and reused after that.
        /// </summary>
        private Bitmap bufferedIcon;

        private String title;
        private String info;

        private ViewAux viewAux; // направляющая на экоанет

        /// <summary>
        /// Selection and underline tint. Color.Empty, the default when no icon supplies a tint,
        /// falls back to the style's SelectedHighlight.
        /// </summary>
        private Color embient;

        private Corner corner;

        /// <summary>
        /// Non-clickable items are skipped by hit testing, so the mouse can neither hover nor
        /// select them.
        /// </summary>
        private bool clickabled;

        /// <summary>
        /// Disabled items are also skipped by hit testing. They are drawn with a light gray fill, a
        /// grayscale icon, no underline and half-transparent text.
        /// </summary>
        private bool enabled;

        ISelectionListener selectedListener;

        IPupupListener pupupListener;

        public ChooserItem(Bitmap icon, String title, String info)
        {
            this.icon = icon;
            this.title = title;
            this.info = info;
            viewAux = ViewAux.Full;
            corner = Corner.Rectangle;
            clickabled = true;
            enabled = true;

            // The tint uses alpha 100 so the selection fill stays translucent over the background.
            if(icon != null)
                embient = getAvergedColor(icon, 100);
        }

        /// <summary>
        /// A null info makes the item a single-row cell with no hint text.
        /// </summary>
        public ChooserItem(Bitmap Icon, String title) : this(Icon, title, null) { }
        
        public String getTitle()
        {
            return title;
        }

        public void setTitle( String title)
        {
            this.title = title;
        }

        public String getInfo()
        {
            return info;
        }

        public void setInfo(String info)
        {
            this.info = info;
        }

        public ViewAux getViewAux()
        {
            return viewAux;
        }

        public void setViewAux(ViewAux viewAux)
        {
            this.viewAux = viewAux;
        }

        public Corner getCorner()
        {
            return corner;
        }

        public void setCorner(Corner corner)
        {
            this.corner = corner;
        }

        public void setClickabled(bool clickabled)
        {
            this.clickabled = clickabled;
        }

        public bool isClickabled()
        {
            return clickabled;
        }

        public void setEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool isEnabled()
        {
            return enabled;
        }

        public Color getEmbient()
        {
            return embient;
        }

        public void setEmbient(Color color)
        {
            embient = color;
        }

        public Bitmap getIcon()
        {
            return icon;
        }

        /// <summary>
        /// The gray level is the plain mean of the three channels and alpha is kept. For example,
        /// (200, 100, 0) at alpha 255 becomes (100, 100, 100) at alpha 255. Returns null when there
        /// is no icon.
        /// </summary>
        public Bitmap getGrayscaleIcon()
        {
            if(bufferedIcon != null)
                return bufferedIcon;

            Bitmap source = icon;
            if (source == null)
                return null;

            bufferedIcon = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);

            for(int x = 0; x < bufferedIcon.Width; x++)
                for (int y = 0; y < bufferedIcon.Height; y++)
                {
                    Color c = source.GetPixel(x, y);
                    int l = (c.R + c.G + c.B) / 3;
                    bufferedIcon.SetPixel(x, y, Color.FromArgb(c.A ,l, l, l));
                }

            return bufferedIcon;
        }

        // WARNING!!! в текущем consctructor инициализируется icon минуя sets
        public void setIcon(Bitmap icon, bool setEmbient)
        {
            this.icon = icon;
            // A null icon leaves the previous tint unchanged.
            if (icon != null)
                embient = getAvergedColor(icon, 100);
        }

        public void setSelectionListener(ISelectionListener listener)
        {
            this.selectedListener = listener;
        }

        public void setPupupListener(IPupupListener listener)
        {
            this.pupupListener = listener;
        }

        public IPupupListener getPupupListener( )
        {
            return pupupListener;
        }

        internal void onSelected(Object sender)
        {
            if (selectedListener != null)
                selectedListener.onSelected(sender, this);
        }

        internal void onPupup(Object sender, Rectangle bounds)
        {
            if (pupupListener != null)
                pupupListener.onPupup(sender, this, bounds);
        }

        /// <summary>
        /// Averages only pixels with alpha 200 or more that are clearly coloured, skipping
        /// near-grays whose channels all lie within 25 of each other. It then pushes each channel
        /// away from the mean by half its relative distance to strengthen the hue. Returns
        /// Color.Empty when no pixel qualifies.
        /// </summary>
        private Color getAvergedColor(Bitmap image, int alpha)
        {
            int r = 0, g = 0, b = 0, c = 0;
            for (int x = 0; x < image.Width; x ++)
                for (int y = 0; y < image.Height; y ++)
                {
                    Color clr = image.GetPixel(x, y);
                    if (clr.A < 200)
                        continue;

                    if (Math.Abs(clr.R - clr.G) < 25 && Math.Abs(clr.G - clr.B) < 25 && Math.Abs(clr.B - clr.R) < 25)
                        continue;

                    r += clr.R;
                    g += clr.G;
                    b += clr.B;
                    c ++;
                }

            if (c == 0) return Color.Empty;

            float fr = ((float)r) / c;
            float fg = ((float)g) / c;
            float fb = ((float)b) / c;
            // avg can't be zero here. Every counted pixel is non-gray, so at least one channel sum
            // is positive and the divisions below are defined.
            float avg = (fr + fg + fb) /3;

            // Example: means of (200, 100, 60) give avg 120. Red becomes 200 + 200 × 80/120 × 0.5
            // ≈ 266.7, clamped to 255; green becomes ≈ 91.7; blue becomes 60 − 15 = 45. The result
            // is (alpha, 255, 91, 45). A channel can drop by at most half, so it never goes
            // negative.
            fr += fr * ((fr - avg) / avg) * 0.5f;
            fg += fg * ((fg - avg) / avg) * 0.5f;
            fb += fb * ((fb - avg) / avg) * 0.5f;

            return Color.FromArgb(alpha, (int) Math.Min(255, fr), (int) Math.Min(255, fg), (int) Math.Min(255, fb));
        }
    }

    public class ChooserControl : Panel
    {
        private List<ChooserItem> items = new List<ChooserItem>();

        /// <summary>
        /// Layout direction. With ItemsDirect.Auto, isVertical decides from the aspect ratio on
        /// every call.
        /// </summary>
        private ItemsDirect itemDirect;

        private ChooserItemStyle itemStyle = new ChooserItemStyle();

        private Color backgroundColor = SystemColors.Control;

        /// <summary>
        /// Row height of each stacked cell. itemHintHeight is added for items that have info text.
        /// </summary>
        private int itemTitleHeight = 30;

        private int itemHintHeight = 15;

        /// <summary>
        /// Encoded as index × 10 + part. The initial -10 decodes to index -1, meaning nothing is
        /// selected.
        /// </summary>
        private int selectedItemIndex = -10;

        /// <summary>
        /// Hovered item and part, in the same encoding. Reset to -10 when the pointer leaves.
        /// </summary>
        private int actevedItemIndex = -10;

        /// <summary>
        /// Dirty flag read by repaint. It starts true and no code here clears it, so each repaint
        /// rebuilds the bitmap.
        /// </summary>
        private bool changed = true;

        private Bitmap bufferedImage;

        public ChooserControl() {
           
        }

        public void addItem(ChooserItem item)
        {
            // Null items are ignored. The control is marked dirty but not repainted, so a new item
            // appears on the next paint.
            if (item == null) return;

            items.Add(item);

            changed = true;
        }

        public void clear()
        {
            items.Clear();

            changed = true;
        }

        public ItemsDirect getItemDirect()
        {
            return itemDirect;
        }

        /// <summary>
        /// The setters for direction, style, background and title height neither mark the control
        /// dirty nor repaint it.
        /// </summary>
        public void setItemDirect(ItemsDirect itemDirect)
        {
            this.itemDirect = itemDirect;
        }

        public ChooserItemStyle getItemStyle()
        {
            return itemStyle;
        }

        public void setItemStyle(ChooserItemStyle itemStyle)
        {
            this.itemStyle = itemStyle;
        }

        public int getItemsCount()
        {
            return items.Count;
        }

        public ChooserItem getItem(int index)
        {
            // Throws for an index outside the list, unlike the private getItemByIndex.
            return items[index];
        }

        public Color getBackgroundColor()
        {
            return backgroundColor;
        }

        public void setBackgroundColor(Color color)
        {
            this.backgroundColor = color;
        }

        public int getItemTitleHeight()
        {
            return itemTitleHeight;
        }

        public void setItemTitleHeight(int height)
        {
            this.itemTitleHeight = height;
        }

        private bool isVertical()
        {
            // Auto picks stacked layout when width/height is under 1.5. A 100×100 control gives
            // 1.0, so vertical; 300×100 gives 3.0, so horizontal. A zero height gives infinity or
            // NaN, and both choose horizontal.
            if (itemDirect == ItemsDirect.Auto)
                return ((float)Width / (float)Height) < 1.5f;

            return itemDirect == ItemsDirect.Vertical;
        }

        private ChooserItem getItemByIndex(int Index)
        {
            // Returns null for out-of-range indexes, so the decoded 'none' value -1 maps to no
            // item.
            if (Index < 0 || items.Count <= Index)
                return null;
            return items[Index];
        }

        public ChooserItem getSelectedItem()
        {
            // Integer division drops the part digit: 21 gives item 2, and -10 gives -1.
            return getItemByIndex(selectedItemIndex / 10);
        }

        public void setSelectedItem(ChooserItem item)
        {
            // An item not in the list yields index -1, stored as -10. This clears the selection
            // without notifying anyone.
            setSelectedIndex(getItemIndex(item), 0);
        }

        private void setSelectedIndex(int index, int button)
        {
            // Example: item 2 with the popup part is stored as 21.
            selectedItemIndex = index * 10 + button;
            changed = true;
            // The view is redrawn before the listener runs, so the listener is notified after the
            // new selection is painted.
            repaint();
            ChooserItem Item = getItemByIndex(index);
            if (Item != null)
                Item.onSelected(this);
        }

        public void setSelectedIndex(int index)
        {
            setSelectedIndex(index, 0);
        }

        private int getItemIndex(ChooserItem current)
        {
            int index = 0;
            foreach (ChooserItem item in items)
            {
                if (item == current)
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// In stacked layout, visible items get full-width cells placed top to bottom. Otherwise,
        /// Icon items get square cells as wide as the control is high, and Full items share the
        /// remaining width equally, left to right. Hidden items get Rectangle.Empty.
        /// </summary>
        private System.Drawing.Rectangle getItemBounds(ChooserItem current)
        {
            if (current.getViewAux() == ChooserItem.ViewAux.Hide)
                return Rectangle.Empty;

            if (isVertical())
            {
                int y = 0;
                foreach (ChooserItem item in items)
                {
                    if (item.getViewAux() == ChooserItem.ViewAux.Hide)
                        continue;

                    int cellHeght = getItemTitleHeight() + (item.getInfo() == null ? 0 : itemHintHeight);

                    if (item == current)
                        return new Rectangle(0, y, Width, cellHeght);

                    y += cellHeght;
                }
            }

            int spaceWidth = 0;
            int scaleCount = 0;

            int imageButtonWidth = Height;

            foreach (ChooserItem item in items)
                if (item.getViewAux() != ChooserItem.ViewAux.Hide && item.getViewAux() != ChooserItem.ViewAux.Full)
                {
                    spaceWidth += imageButtonWidth;
                    scaleCount++;
                }

            // Example: a control of width 400 and height 40 with items Full, Icon, Full gives
            // spaceWidth 40 and scaleCount 1. Each Full cell is then 360 / 2 = 180 wide, and the
            // cells start at x 0, 180 and 220.
            float width = (Width - spaceWidth) / ((float)(items.Count - scaleCount));
            float x = 0;
            foreach (ChooserItem item in items)
            {
                float w = 0;
                switch (item.getViewAux())
                {
                    case ChooserItem.ViewAux.Full:
                        w = width;
                        break;
                    case ChooserItem.ViewAux.Icon:
                        w = imageButtonWidth;
                        break;
                    case ChooserItem.ViewAux.Hide:
                        continue;
                }
                if (current == item)
                    return new Rectangle((int)(Math.Round(x)), 0, (int)w, Height);
                x += w;
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Width of the popup strip at a cell's right edge. Hit testing, the hover highlight and
        /// chevron drawing all use it.
        /// </summary>
        static int BUTTON_SIZE = 24;

        /// <summary>
        /// Draws layers in order: selection fill, hover overlay, popup chevron, icon, then title
        /// and info text. Each later layer draws over the earlier ones.
        /// </summary>
        private static void paintItemTo(Graphics g, int x, int y, int width, int height, ChooserItem item, ChooserItemStyle style, bool selected, bool actived, bool button)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

            // The fill is the item's tint, or the style's SelectedHighlight when it has none, and
            // light gray when the item is disabled.
            Brush Embient = item.getEmbient() == Color.Empty ? style.SelectedHighlight : Utils.getSolidBrush(item.getEmbient());
            Brush Hihter = item.isEnabled() ? Embient : Utils.getSolidBrush(Color.LightGray);

            if (selected)
            {
                if (item.getCorner() != ChooserItem.Corner.ArrowToRight)
                {
                    g.FillRectangle(Hihter, x, y, width, height);

                    // The shading fades leftwards over width/8 columns, starting at alpha 15 on
                    // the right edge. A width of 160 gives 20 lines, and the column 10 pixels from
                    // the edge gets 15 − 7 = 8. Cells narrower than 8 pixels get no shading.
                    int shade = width / 8;
                    for (int i = 0; i < shade; i++)
                    {
                        Color clr = Color.FromArgb(15 - (int) (15f * ((float) i / (float) shade)), 0, 0, 0);
                        g.DrawLine(new Pen(clr), new Point(x + width - i, y), new Point(x + width - i, y + height));
                    }

                    g.DrawLine(new Pen(Color.FromArgb(30, 0, 0, 0)), new Point(x + width, y), new Point(x + width, y + height));
                    g.DrawLine(new Pen(Color.FromArgb(180, 255, 255, 255)), new Point(x, y), new Point(x + width, y));
                }
                else
                    g.FillPolygon(Hihter, new Point[] { 
                        new Point(x, y), 
                        new Point(x + width - (height / 5) * 2, y),
                        new Point(x + width, y + height / 2), 
                        new Point(x + width - (height / 5) * 2, y + height), 
                        new Point(x, y + height)
                    });
            }
            else if (style.Underline && item.isEnabled())
            {
                g.FillRectangle(Hihter, x, y + height - 5, width, 5);
            }

            if (actived)
            {
                if (item.isClickabled())
                {
                    // button comes from the hover encoding, so only the popup strip lights up
                    // while the pointer is over it.
                    if (!button)
                        g.FillRectangle(style.ActivedHighlight, x, y, width, height);
                    else
                        g.FillRectangle(style.ActivedHighlight, x + width - BUTTON_SIZE, y, BUTTON_SIZE, height);
                }
            }

            // The chevron shows only for items with a popup listener, and only while they are
            // selected or hovered.
            if (item.getPupupListener() != null && (selected || actived))
            {
                Pen pen = new Pen(style.Button);
                pen.Width = 4.0f;

                // With BUTTON_SIZE 24 this gives a V 12 pixels wide and 6 high. It starts 6 pixels
                // into the strip and is centred vertically.
                int fontSize = ((BUTTON_SIZE - 12) / 2) * 2;
                int halfFontSize = fontSize / 2;
                int iconX = x + width - BUTTON_SIZE + 6;
                int iconY = y + (height - halfFontSize) / 2;

                g.DrawLines(pen, new Point[] {
                    new Point(iconX + fontSize, iconY),
                    new Point(iconX + fontSize / 2, iconY + halfFontSize),
                    new Point(iconX, iconY) 
                });

                pen.Dispose();
            }

            // draw icons
            int ydelta = 8;
            // ydelta ends up as the text's left offset: 8 without an icon. With an icon, its left
            // margin equals its vertical margin and the text starts 10 pixels after it. A height
            // of 30 with a 16-pixel icon gives a 7-pixel margin and text at 33.
            Image icon = item.isEnabled() ? item.getIcon() : item.getGrayscaleIcon();
            if (icon != null)
            {
                ydelta = (height - icon.Width) / 2;
                g.DrawImage(icon, new Rectangle( x + ydelta, y + (height - icon.Height) / 2, icon.Width, icon.Height ));
                ydelta += icon.Width + 10;
            }

            // Icon-only items stop here, with no text.
            if (item.getViewAux() == ChooserItem.ViewAux.Icon) return;

            // draw text
            Font font = selected ? style.TitleSelectedFont : style.TitleDefaultFont;
            Brush brush = selected ? style.TitleSelectedText : style.TitleDefaultText;

            SizeF mesuare = g.MeasureString(item.getTitle(), font);

            Brush iBrush = style.InfoText;

            // Disabled items halve the alpha of the title and info brushes. Brushes that aren't
            // SolidBrush stay as they are.
            if (!item.isEnabled())
            {
                SolidBrush brus = brush as SolidBrush;
                if (brus != null)
                    brush = Utils.getSolidBrush(Color.FromArgb(brus.Color.A / 2, brus.Color.R, brus.Color.G, brus.Color.B));

                SolidBrush brus2 = iBrush as SolidBrush;
                if (brus2 != null)
                    iBrush = Utils.getSolidBrush(Color.FromArgb(brus2.Color.A / 2, brus2.Color.R, brus2.Color.G, brus2.Color.B));
            }

            // Without info, the title is centred vertically in the whole cell.
            if (item.getInfo() == null)
            {
                g.DrawString(item.getTitle(), font, brush, x + ydelta, y + (height - mesuare.Height) / 2);
            }
            else
            {
                SizeF infoMesuare = g.MeasureString(item.getInfo(), style.InfoFont);
                // With info, the title takes the top 3/5 and the hint the rest, each nudged 4
                // pixels towards the other. A 45-pixel cell splits into 27 and 18.
                int titleHeight = (int)(height / 5f * 3);
                int hintHeight = height - titleHeight;

                g.DrawString(item.getTitle(), font, brush, x + ydelta, y + ((titleHeight - mesuare.Height) / 2) + 4);
                g.DrawString(item.getInfo(), style.InfoFont, iBrush, x + ydelta + 2, (titleHeight) + y + (hintHeight - infoMesuare.Height) / 2 - 4);
            }
        }

        private void createBufferedImage(int width, int height)
        {
            // Skipped for zero or negative sizes, which leaves the old bitmap or none. The bitmap
            // is replaced only when the size changes. Each call repaints the background, a white
            // gradient over the top half, then every visible item.
            if (width <= 0 || height <= 0)
                return;

            if (bufferedImage == null || width != bufferedImage.Width || height != bufferedImage.Height)
            {
                bufferedImage = new Bitmap(width, height, PixelFormat.Format24bppRgb);

                changed = true;
            }

            Graphics graphics = Graphics.FromImage(bufferedImage);

            graphics.FillRectangle(new SolidBrush(backgroundColor), 0, 0, width, height);

            int halfWeight = height / 2;
            for (int i = 0; i < halfWeight; i++)
                graphics.DrawLine(new Pen(Utils.getSolidBrush(Color.FromArgb(255 - (255 / halfWeight) * i, 255, 255, 255))), 0, i, width, i);

	        foreach (ChooserItem item in items)
            {
                if (item.getViewAux() == ChooserItem.ViewAux.Hide)
                    continue;

                Rectangle r = getItemBounds(item);
	            // The part digit of the hover state is passed to every item, but paintItemTo uses
	            // it only for the hovered one.
	            paintItemTo(graphics, r.X, r.Y,r.Width, r.Height,
			        item, itemStyle, 
                    getItemByIndex(selectedItemIndex / 10) == item,
                    getItemByIndex(actevedItemIndex / 10) == item,
                    actevedItemIndex % 10 > 0);

                if (itemStyle.AmountLine)
                {
                    graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(200, 100, 100, 100))), r.X, r.Y, r.X + r.Width, r.Y);
                    graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(200, 255, 255, 255))), r.X, r.Y + 1, r.X + r.Width, r.Y + 1);

                    graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(200, 100, 100, 100))), r.X, r.Y + r.Height, r.X + r.Width, r.Y + r.Height);
                }
	        }

            graphics.Dispose();
        }

        private void repaint(Graphics g)
        {
	        // Rebuilds when dirty. If the control has no area yet, there is no bitmap and nothing
	        // is drawn.
	        if (changed)
		        createBufferedImage(Width, Height);

	        if (bufferedImage == null)
		        return;

	        g.DrawImage(bufferedImage, 0, 0);
        }

        public void repaint()
        {
	        // Draws straight to the screen outside the paint cycle, so state changes show at once.
	        Graphics graphics =CreateGraphics();
            repaint(graphics);
            graphics.Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {          
            repaint(e.Graphics);
        }

        private int getActiveItemIndex(int x, int y)
        {
            // Returns the encoded index of the first clickable, enabled, visible item under the
            // point, or -10. Cell edges are exclusive on the left and top and inclusive on the
            // right and bottom. Part 1 means the item has a popup listener and x lies within
            // BUTTON_SIZE of the right edge. For a cell at x 180 that is 180 wide, Right is 360,
            // so x 340 (past 336) hits the strip.
            foreach (ChooserItem item in items)
            {
                if (!item.isClickabled() || !item.isEnabled() || item.getViewAux() == ChooserItem.ViewAux.Hide) continue;

		        Rectangle r = getItemBounds(item);
		        if (r.X < x && x <= r.Right && r.Y < y && y <= r.Bottom)
		        {
                    int index = 0;
                    if (item.getPupupListener() != null && r.Right - BUTTON_SIZE < x)
                        index = 1;
                    return getItemIndex(item) * 10 + index;
		        }
	        }

	        return -10;
        }

        protected override void OnResize(EventArgs eventargs)
        {
            // The bitmap is rebuilt and shown at the new size before the base resize handling
            // runs.
            changed = true;
            repaint();
            base.OnResize(eventargs);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int index = getActiveItemIndex(e.X, e.Y);

            // Repaints only when the hovered item or part changes.
            if (actevedItemIndex != index)
            {
                actevedItemIndex = index;
                changed = true;
                repaint();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            int index = getActiveItemIndex(e.X, e.Y);
            // Acts only if the mouse is released over the same item and part as the current hover.
            // The popup fires for the strip part, or for any part when the control has exactly one
            // item.
            if (actevedItemIndex == index)
            {
                ChooserItem currentItem = getItemByIndex(index / 10);
                if (currentItem != null)
                {
                    if (index % 10 > 0 || items.Count == 1)
                        currentItem.onPupup(this, getItemBounds(currentItem));
                }

                changed = true;
                repaint();
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            int index = getActiveItemIndex(e.X, e.Y);

            // Selects on press when the encoded value differs. Pressing the popup strip of an item
            // selected at part 0 (20 → 21) therefore selects it again and notifies its listener.
            if (index >= 0 && selectedItemIndex != index)
            {
                setSelectedIndex(index / 10, index % 10);
            }

            base.OnMouseDown(e);
        }

	    protected override void OnMouseLeave(EventArgs e)
        {
		    // -10 is the 'no hover' value. The control repaints only if something was hovered.
		    if (actevedItemIndex != -10) {
                actevedItemIndex = -10;
			    changed = true;
			    repaint();
		    }
            base.OnMouseLeave(e);
	    }

        public override string ToString()
        {
            return base.ToString() + " count: " + items.Count.ToString(); 
        }
    }
}
