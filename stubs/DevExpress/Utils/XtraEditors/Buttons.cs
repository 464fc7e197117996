// Stand-in for the DevExpress library (DevExpress.XtraEditors labels and buttons), written from the
// callers' usage in 004/005: LabelControl over Label, SimpleButton and DropDownButton over Button.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
    public enum ImageLocation { Default, TopCenter, TopLeft, TopRight, MiddleCenter, MiddleLeft, MiddleRight, BottomCenter, BottomLeft, BottomRight }
    public enum DropDownArrowStyle { Default, Hide, Show, SplitButton }

    /// <summary>The one ToolTip the stand-in controls share for their ToolTip strings.</summary>
    internal static class SharedToolTip
    {
        private static ToolTip toolTip;
        public static void Set(Control control, string text)
        {
            if (toolTip == null) toolTip = new ToolTip();
            toolTip.SetToolTip(control, text);
        }
    }

    /// <summary>
    /// A label. With AllowHtmlString its text may hold tags (&lt;b&gt;, &lt;color=...&gt;, ...): they are
    /// not drawn. AutoSizeMode Horizontal grows the width, Vertical the height at the given width.
    /// </summary>
    public class LabelControl : Label, ISupportLookAndFeel
    {
        private static readonly Regex Tags = new Regex("<[^<>]*>");
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;
        private LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;
        private BorderStyles borderStyle = BorderStyles.Default;
        private bool allowHtmlString;
        private string toolTip;

        public LabelControl()
        {
            lookAndFeel = new UserLookAndFeel(this);
            appearance.Changed += delegate { ApplyAppearance(); };
            AutoSize = true;
            base.BorderStyle = System.Windows.Forms.BorderStyle.None;
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
        /// <summary>
        /// StyleController is only stored and changes nothing here, unlike DevExpress, where a
        /// style controller supplies the control's appearance and border.
        /// </summary>
        public object StyleController { get; set; }

        public bool AllowHtmlString { get { return allowHtmlString; } set { allowHtmlString = value; Invalidate(); } }

        public string ToolTip { get { return toolTip; } set { toolTip = value; SharedToolTip.Set(this, value); } }

        public new BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; base.BorderStyle = value == BorderStyles.Default || value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : Borders.ToWinForms(value); }
        }

        public LabelAutoSizeMode AutoSizeMode
        {
            get { return autoSizeMode; }
            set
            {
                autoSizeMode = value;
                AutoSize = value == LabelAutoSizeMode.Default || value == LabelAutoSizeMode.Horizontal;
                FitHeight();
            }
        }

        /// <summary>The text as drawn (without tags when AllowHtmlString).</summary>
        protected string DrawnText { get { return allowHtmlString ? Tags.Replace(Text ?? string.Empty, string.Empty) : Text; } }

        private void ApplyAppearance()
        {
            appearance.ApplyTo(this);
            if (appearance.Options.UseTextOptions) TextAlign = appearance.TextOptions.ToContentAlignment();
            if (appearance.Image != null) { Image = appearance.Image; ImageAlign = appearance.ImageAlign; }
            FitHeight();
        }

        /// <summary>In Vertical mode the height follows the wrapped text at the current width.</summary>
        private void FitHeight()
        {
            if (autoSizeMode != LabelAutoSizeMode.Vertical || Width <= 0) return;
            Size size = TextRenderer.MeasureText(DrawnText, Font, new Size(Width - Padding.Horizontal, int.MaxValue), TextFormatFlags.WordBreak);
            int height = size.Height + Padding.Vertical;
            if (height < MinimumSize.Height) height = MinimumSize.Height;
            if (Height != height) Height = height;
        }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); FitHeight(); }
        protected override void OnResize(EventArgs e) { base.OnResize(e); FitHeight(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitHeight(); }

        public override Size GetPreferredSize(Size proposedSize)
        {
            if (!allowHtmlString) return base.GetPreferredSize(proposedSize);
            Size size = TextRenderer.MeasureText(DrawnText, Font);
            return new Size(size.Width + Padding.Horizontal, size.Height + Padding.Vertical);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!allowHtmlString) { base.OnPaint(e); return; }
            Rectangle r = new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            if (Image != null) e.Graphics.DrawImage(Image, r.Location);
            TextRenderer.DrawText(e.Graphics, DrawnText, Font, r, Enabled ? ForeColor : SystemColors.GrayText, Flags(TextAlign) | TextFormatFlags.WordBreak);
        }

        private static TextFormatFlags Flags(ContentAlignment align)
        {
            TextFormatFlags flags = TextFormatFlags.Default;
            int a = (int)align;
            if ((a & 0x444) != 0) flags |= TextFormatFlags.Right;
            else if ((a & 0x222) != 0) flags |= TextFormatFlags.HorizontalCenter;
            if ((a & 0x700) != 0) flags |= TextFormatFlags.Bottom;
            else if ((a & 0x070) != 0) flags |= TextFormatFlags.VerticalCenter;
            return flags;
        }
    }

    /// <summary>The image of a button: an image (or an index into an image list) and where it sits.</summary>
    public class SimpleButtonImageOptions
    {
        private readonly SimpleButton owner;
        private ImageLocation location = ImageLocation.Default;
        internal SimpleButtonImageOptions(SimpleButton owner) { this.owner = owner; }

        public Image Image { get { return owner.Image; } set { owner.Image = value; } }
        public int ImageIndex { get { return owner.ImageIndex; } set { owner.ImageIndex = value; } }
        public ImageList ImageList { get { return owner.ImageList; } set { owner.ImageList = value; } }
        /// <summary>
        /// Images takes only an ImageList here, and an ImageCollection or any other value leaves
        /// the button with no list. DevExpress also accepts an ImageCollection.
        /// </summary>
        public object Images { get { return owner.ImageList; } set { owner.ImageList = value as ImageList; } }
        public ImageLocation Location { get { return location; } set { location = value; owner.PlaceImage(value); } }
    }

    /// <summary>A push button with appearance, an image location and a tool tip.</summary>
    public class SimpleButton : Button, ISupportLookAndFeel
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly UserLookAndFeel lookAndFeel;
        private readonly SimpleButtonImageOptions imageOptions;
        private bool allowFocus = true;
        private string toolTip;

        public SimpleButton()
        {
            lookAndFeel = new UserLookAndFeel(this);
            imageOptions = new SimpleButtonImageOptions(this);
            appearance.Attach(this);
            UseVisualStyleBackColor = true;
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
        public SimpleButtonImageOptions ImageOptions { get { return imageOptions; } }
        public ImageLocation ImageLocation { get { return imageOptions.Location; } set { imageOptions.Location = value; } }
        /// <summary>
        /// As on LabelControl, StyleController is only stored and has no effect in this stub.
        /// </summary>
        public object StyleController { get; set; }

        /// <summary>False: the button takes no focus when clicked or tabbed to.</summary>
        public bool AllowFocus
        {
            get { return allowFocus; }
            set { allowFocus = value; SetStyle(ControlStyles.Selectable, value); TabStop = value; }
        }

        public string ToolTip { get { return toolTip; } set { toolTip = value; SharedToolTip.Set(this, value); } }

        /// <summary>
        /// TopLeft, TopRight, BottomLeft and BottomRight fall to the default branch here and put
        /// the image at the middle left, before the text. DevExpress places the image at those
        /// corners.
        /// </summary>
        internal void PlaceImage(ImageLocation location)
        {
            switch (location)
            {
                case ImageLocation.TopCenter: ImageAlign = ContentAlignment.TopCenter; TextImageRelation = TextImageRelation.ImageAboveText; break;
                case ImageLocation.MiddleLeft: ImageAlign = ContentAlignment.MiddleLeft; TextImageRelation = TextImageRelation.ImageBeforeText; break;
                case ImageLocation.MiddleRight: ImageAlign = ContentAlignment.MiddleRight; TextImageRelation = TextImageRelation.TextBeforeImage; break;
                case ImageLocation.BottomCenter: ImageAlign = ContentAlignment.BottomCenter; TextImageRelation = TextImageRelation.TextAboveImage; break;
                case ImageLocation.MiddleCenter: ImageAlign = ContentAlignment.MiddleCenter; TextImageRelation = TextImageRelation.Overlay; break;
                default: ImageAlign = ContentAlignment.MiddleLeft; TextImageRelation = TextImageRelation.ImageBeforeText; break;
            }
        }
    }

    /// <summary>A button with an arrow part at its right: a click there raises ArrowButtonClick instead of Click.</summary>
    public class DropDownButton : SimpleButton
    {
        private const int ArrowWidth = 16;
        private DropDownArrowStyle arrowStyle = DropDownArrowStyle.Default;
        private bool pressedOnArrow;

        public DropDownArrowStyle DropDownArrowStyle { get { return arrowStyle; } set { arrowStyle = value; Invalidate(); } }

        /// <summary>A control or menu that the arrow opens.</summary>
        public object DropDownControl { get; set; }

        public event EventHandler ArrowButtonClick;

        private bool HasArrow { get { return arrowStyle == DropDownArrowStyle.Show || arrowStyle == DropDownArrowStyle.SplitButton || (arrowStyle == DropDownArrowStyle.Default && DropDownControl != null); } }
        private Rectangle ArrowBounds { get { return new Rectangle(Width - ArrowWidth, 0, ArrowWidth, Height); } }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            pressedOnArrow = HasArrow && ArrowBounds.Contains(e.Location);
            base.OnMouseDown(e);
        }

        protected override void OnClick(EventArgs e)
        {
            if (pressedOnArrow)
            {
                pressedOnArrow = false;
                OnArrowButtonClick(EventArgs.Empty);
                return;
            }
            base.OnClick(e);
        }

        protected virtual void OnArrowButtonClick(EventArgs e)
        {
            if (ArrowButtonClick != null) ArrowButtonClick(this, e);
            // Only a ContextMenuStrip is opened here. A DevExpress popup menu or popup container
            // set as DropDownControl stays closed in this stub, while DevExpress opens it from the
            // arrow.
            var menu = DropDownControl as ContextMenuStrip;
            if (menu != null) menu.Show(this, 0, Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!HasArrow) return;
            Rectangle r = ArrowBounds;
            e.Graphics.DrawLine(SystemPens.ControlDark, r.Left, 4, r.Left, Height - 5);
            int cx = r.Left + r.Width / 2, cy = Height / 2;
            e.Graphics.FillPolygon(Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText,
                new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) });
        }
    }
}
