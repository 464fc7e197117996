/*
 * Paints a DevExpress label with TextRenderer and never calls the base painting. OnPaint builds
 * one rectangle inside the padding and maps the appearance's alignment to flags through Flags. It
 * then draws a shadow pass before the main pass. GetPreferredSize adds the pixel that the shadow
 * offset needs, so an auto-sized label leaves room for it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace qualenix
{
    /// <summary>
    /// Метка с тенью: текст рисуется дважды - цветом тени со сдвигом на пиксель вправо-вниз и
    /// поверх него своим цветом, так что подпись читается на любом фоне рабочего стола.
    /// </summary>
    public class ShadowLabel : LabelControl
    {
        private Color _shadowColor = Color.Black;

        public ShadowLabel()
        {
            // A transparent BackColor is accepted only with SupportsTransparentBackColor, and the
            // double buffer keeps the two text passes from flickering.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
        }

        [DefaultValue(typeof(Color), "Black")]
        public Color ShadowColor
        {
            get { return _shadowColor; }
            set
            {
                // An equal value returns early so that setting it again does not repaint.
                if (_shadowColor == value) return;
                _shadowColor = value;
                Invalidate();
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size size = base.GetPreferredSize(proposedSize);
            // Example: a base size of 80×16 becomes 81×17, and the extra column and row hold the
            // shadow.
            return new Size(size.Width + 1, size.Height + 1);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The rectangle is one pixel narrower and shorter than the padded area, so the copy
            // shifted by (1,1) still ends inside it. For example, an 81×17 client with no padding
            // gives 80×16 at (0,0), and the shadow then spans (1,1) to (81,17).
            Rectangle r = new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal - 1,
                ClientSize.Height - Padding.Vertical - 1);
            TextFormatFlags flags = Flags(Appearance.TextOptions.HAlignment, Appearance.TextOptions.VAlignment);
            string text = DrawnText;
            r.Offset(1, 1);
            TextRenderer.DrawText(e.Graphics, text, Font, r, ShadowColor, flags);
            // Shifting back restores the unshifted rectangle, and the main pass, drawn second,
            // lies over the shadow.
            r.Offset(-1, -1);
            TextRenderer.DrawText(e.Graphics, text, Font, r, Enabled ? ForeColor : SystemColors.GrayText, flags);
        }

        private static TextFormatFlags Flags(DevExpress.Utils.HorzAlignment h, DevExpress.Utils.VertAlignment v)
        {
            // NoPrefix draws ampersands literally instead of as mnemonic underlines. Near and
            // Default add no flag, which TextRenderer treats as left and top because those flags
            // are zero.
            TextFormatFlags flags = TextFormatFlags.NoPrefix;
            if (h == DevExpress.Utils.HorzAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
            else if (h == DevExpress.Utils.HorzAlignment.Far) flags |= TextFormatFlags.Right;
            if (v == DevExpress.Utils.VertAlignment.Bottom) flags |= TextFormatFlags.Bottom;
            else if (v == DevExpress.Utils.VertAlignment.Center) flags |= TextFormatFlags.VerticalCenter;
            return flags;
        }
    }
}
