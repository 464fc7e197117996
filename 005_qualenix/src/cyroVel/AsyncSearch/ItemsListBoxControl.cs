/*
 * Owner-draws each search-result row of a DevExpress list box: a gray bracketed tail of the item's
 * (or its base item's) display label, the item label below it in a larger black font with matches
 * of Highlight painted yellow behind it, a 32px image, a type icon and label at top right, a lock
 * icon for restricted items and a bottom separator line. While drawing it grows PreferWidth to fit
 * the widest label seen. Scrolls of the inner vertical scrollbar are re-raised through its own
 * Scroll event. A press on a selected row followed by enough mouse moves starts dragging that
 * row's Item.
 */
using DevExpress.XtraEditors;
using qualenix;
using cyroVel.Tasks.Runnables;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace cyroVel.AsyncSearch
{
    class ItemsListBoxControl : ListBoxControl
    {
        /// <summary>
        /// Loaded once for the class and reused for every row whose access level is below R.
        /// </summary>
        private static System.Drawing.Bitmap LOCK_ICON_16 = qualenix.Images.GetImage16(Images.GetImageIndex(Icons.LOCK));

        /// <summary>
        /// Text to mark in each label; null or empty turns marking off.
        /// </summary>
        public string Highlight { get; set; }
        private int _preferWidth;
        /// <summary>
        /// Only ever grows: each drawn row raises it to that label's width plus margins, and
        /// nothing here lowers it.
        /// </summary>
        public int PreferWidth
        {
            get
            {
                return _preferWidth;
            }
            private set
            {
                _preferWidth = value;
            }
        }

        public ItemsListBoxControl()
            : base()
        {
            // Fixed 40px rows hold the 32px image, the small top line and the larger label line.
            ItemHeight = 40;
            this.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.ComponentListControl_DrawItem);

            // If the second child control is a DevExpress vertical scrollbar, its scrolls are
            // forwarded; otherwise Scroll is never raised.
            DevExpress.XtraEditors.VScrollBar sp = Controls[1] as DevExpress.XtraEditors.VScrollBar;
            if (sp != null)
                sp.Scroll += vScroll_Scroll;
        }

        private void vScroll_Scroll(object sender, ScrollEventArgs e)
        {
            if (Scroll != null)
                Scroll(this, e);
        }
        public delegate void ScrollDelegate(object Sender, ScrollEventArgs e);
        public event ScrollDelegate Scroll;

        /// <summary>
        /// Paints the whole row itself and sets Handled, so the default item drawing is skipped.
        /// </summary>
        private void ComponentListControl_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            Item item = (e.Item as Source).Item;
            if (item == null)
                return;

            // Trailing spaces are measured so prefix widths that end in spaces still place
            // highlights correctly.
            e.Appearance.GetStringFormat().FormatFlags = System.Drawing.StringFormatFlags.MeasureTrailingSpaces;

            e.Cache.FillRectangle(
                new System.Drawing.SolidBrush(e.Appearance.BackColor),
                e.Bounds);

            string borderStr = item.Base == null ? item.DisplayLabel : ((Item)item.Base).DisplayLabel;

            string headerStr = item.Label;
            // Only the part from the first '[' onward is shown, e.g. "Name [X]" gives "[X]"; with
            // no '[' the whole label is shown.
            int idx = borderStr.IndexOf('[');
            e.Cache.DrawString(
                borderStr.Substring(idx < 0 ? 0 : idx),
                e.Appearance.Font,
                Brushes.Gray,
                new Rectangle(40 + e.Bounds.X, e.Bounds.Y + 4, e.Bounds.Width - 40, 18),
                e.Appearance.GetStringFormat());

            // The label font is 4pt larger than the row font, and half as large again when that
            // parameter is set.
            float ff = e.Appearance.Font.Size + 4;
            if (Common.CheckParam("Рабочий стол/Крупный шрифт"))
                ff *= 1.5f;
            Font fnt = new Font(e.Appearance.Font.FontFamily, ff);
            // для подсветки тескта (поиска)
            if (!string.IsNullOrEmpty(Highlight))
            {
                SizeF a = e.Graphics.MeasureString(Highlight, fnt, 0, e.Appearance.GetStringFormat());
                int tPos = 0;
                // Marks every match without overlap: Highlight "ab" in "abcab" finds 0 then 3, and
                // tPos goes 2 then 5, ending the loop.
                while (tPos < headerStr.Length) // для каждого вхождения
                {
                    int fnd = headerStr.IndexOf(Highlight, tPos, StringComparison.CurrentCultureIgnoreCase);
                    if (fnd == -1)
                        break;

                    SizeF b = e.Graphics.MeasureString(headerStr.Substring(0, fnd), fnt, 0, e.Appearance.GetStringFormat());
                    // The yellow box starts at the measured width of the text before the match and
                    // is as wide as Highlight alone.
                    e.Cache.FillRectangle(Brushes.Yellow, new RectangleF(40 + e.Bounds.X + b.Width - 1, e.Bounds.Y + 18, a.Width, a.Height));

                    tPos = fnd + Highlight.Length;
                }
            }

            float fPos = 0;
            // Draws the label one character at a time, moving right by each character's measured
            // width, so the glyphs sit over the yellow boxes painted before them.
            for (int i = 0; i < headerStr.Length; i++)
            {
                string sChar = headerStr[i].ToString();
                SizeF sz = e.Graphics.MeasureString(sChar, fnt, 0, e.Appearance.GetStringFormat());
                e.Cache.DrawString(
                    sChar,
                    fnt,
                    Brushes.Black,
                    new Rectangle(40 + e.Bounds.X + (int)fPos, e.Bounds.Y + 18, e.Bounds.Width - 40 - (int)fPos, e.Bounds.Height - 20),
                    e.Appearance.GetStringFormat());

                fPos = fPos + sz.Width;
            }

            SizeF sf = e.Graphics.MeasureString(headerStr, fnt);
            // Adds the 40px left image column and 30px spare, e.g. a 200px label makes PreferWidth
            // at least 270.
            PreferWidth = Math.Max(_preferWidth, (int)sf.Width + 40 + 30);

            if (((int)item.ImageIndex) != -1)
            {
                System.Drawing.Bitmap bmp = Images.GetImage32(((int)item.ImageIndex));
                e.Graphics.DrawImage(bmp, new Rectangle(e.Bounds.X + 4, e.Bounds.Y + 4, 32, 32));
            }


            System.Drawing.Bitmap bmpT = Images.GetImage16(Types.getIcon(item.ItemType));
            string typeLabel = Types.getLabel(item.ItemType);
            SizeF sfT = e.Graphics.MeasureString(typeLabel, e.Appearance.Font);
            // Right-aligns the type icon and label: with X 0, width 400 and a 50px label, tX is
            // 400-50-5-16-3 = 326, the text starts at 345 and a lock icon would go at 308.
            int tX = e.Bounds.X + e.Bounds.Width - (int)sfT.Width - 5 - 16 - 3;
            if (bmpT != null)
                e.Graphics.DrawImage(bmpT, new Rectangle(tX, e.Bounds.Y + 4, 16, 16));
            e.Cache.DrawString(
                typeLabel,
                e.Appearance.Font,
                Brushes.Gray,
                new Rectangle(tX + 16 + 3, e.Bounds.Y + 4, e.Bounds.Width - 40, 18),
                e.Appearance.GetStringFormat());

            if (item.AccessLevel < AccessLevel.R)
            {
                e.Graphics.DrawImage(LOCK_ICON_16, new Rectangle(tX - 18, e.Bounds.Y + 4, 16, 16));
            }

            e.Graphics.DrawLine(
                      Pens.Silver,
                      e.Bounds.X,
                      e.Bounds.Y + e.Bounds.Height - 1,
                      e.Bounds.X + e.Bounds.Width,
                      e.Bounds.Y + e.Bounds.Height - 1);

            e.Handled = true;
        }


        /// <summary>
        /// Item under the last mouse press; non-null means a drag may still start.
        /// </summary>
        private Item dropedObject = null;
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dropedObject = null;
        }

        /// <summary>
        /// Counts mouse moves since the press: it reaches 6 after six moves and the seventh move
        /// starts the drag.
        /// </summary>
        private int dragGate = 0;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            dragGate = 0;
            dropedObject = SelectedItem == null ? null : ((Source)SelectedItem).Item;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dropedObject != null)
            {
                if (dragGate > 5)
                {
                    // DoDragDrop blocks until the drop ends; clearing afterwards keeps further
                    // moves from starting another drag.
                    DoDragDrop(dropedObject, DragDropEffects.All);

                    dropedObject = null;
                }
                else
                    dragGate++;
            }
        }
    }
}
