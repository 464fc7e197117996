// Stand-in for the DevExpress library (DevExpress.XtraWaitForm, DevExpress.XtraSplashScreen),
// written from the callers' usage in 004/005: a panel that shows a running wait indicator with a
// caption and a description, and a manager that shows a splash form until its owner form is shown.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraWaitForm
{
    /// <summary>A wait indicator (a turning ring of dots) with a caption and a description beside it.</summary>
    public class ProgressPanel : Panel
    {
        private readonly AppearanceObject appearance = new AppearanceObject();
        private readonly Timer timer = new Timer { Interval = 100 };
        private BorderStyles borderStyle = BorderStyles.Default;
        private string caption = "Please Wait", description = "Loading ...";
        private bool showCaption = true, showDescription = true;
        private ContentAlignment contentAlignment = ContentAlignment.MiddleLeft;
        private int phase;

        public ProgressPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
            appearance.Changed += delegate { Invalidate(); };
            BarAnimationElementThickness = 5;
            timer.Tick += delegate { phase = (phase + 1) % 8; Invalidate(); };
            Size = new Size(246, 66);
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public string Caption { get { return caption; } set { caption = value; Invalidate(); } }
        public string Description { get { return description; } set { description = value; Invalidate(); } }
        public bool ShowCaption { get { return showCaption; } set { showCaption = value; Invalidate(); } }
        public bool ShowDescription { get { return showDescription; } set { showDescription = value; Invalidate(); } }
        public int ImageHorzOffset { get; set; }
        public int BarAnimationElementThickness { get; set; }
        public ContentAlignment ContentAlignment { get { return contentAlignment; } set { contentAlignment = value; Invalidate(); } }

        public new BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; base.BorderStyle = value == BorderStyles.NoBorder || value == BorderStyles.Default ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            timer.Enabled = Visible && !IsDisposed;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            timer.Enabled = Visible;
        }

        /// <summary>The appearance's back colour, when used, wins over the panel's own.</summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty)
                using (var brush = new SolidBrush(appearance.BackColor)) e.Graphics.FillRectangle(brush, ClientRectangle);
            else base.OnPaintBackground(e);
        }

        private Color TextColor { get { return appearance.Options.UseForeColor && !appearance.ForeColor.IsEmpty ? appearance.ForeColor : ForeColor; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            const int ring = 28;
            Font font = appearance.Options.UseFont ? appearance.Font : Font;
            Font captionFont = new Font(font.FontFamily, font.Size + 2, FontStyle.Regular);
            string text2 = showDescription ? description ?? string.Empty : string.Empty;
            Size s1 = showCaption ? TextRenderer.MeasureText(caption ?? string.Empty, captionFont) : Size.Empty;
            Size s2 = TextRenderer.MeasureText(text2, font);
            int width = ring + 10 + Math.Max(s1.Width, s2.Width), height = Math.Max(ring, s1.Height + s2.Height);
            int h = (int)contentAlignment;
            int x = (h & 0x111) != 0 ? 8 : (h & 0x444) != 0 ? ClientSize.Width - width - 8 : (ClientSize.Width - width) / 2;
            int y = (ClientSize.Height - height) / 2;
            x += ImageHorzOffset;
            int cx = x + ring / 2, cy = y + height / 2;
            // The indicator is always a ring of eight dots in the system highlight colour, unlike
            // DevExpress, which draws it from the current skin.
            for (int i = 0; i < 8; i++)
            {
                double angle = Math.PI * 2 * i / 8;
                int alpha = 40 + 215 * ((i - phase + 8) % 8) / 7;
                int d = Math.Max(3, BarAnimationElementThickness);
                using (var brush = new SolidBrush(Color.FromArgb(alpha, SystemColors.Highlight)))
                    e.Graphics.FillEllipse(brush, cx + (int)(Math.Cos(angle) * (ring / 2 - d)) - d / 2, cy + (int)(Math.Sin(angle) * (ring / 2 - d)) - d / 2, d, d);
            }
            int tx = x + ring + 10, ty = y + (height - s1.Height - s2.Height) / 2;
            if (showCaption) TextRenderer.DrawText(e.Graphics, caption, captionFont, new Point(tx, ty), TextColor);
            TextRenderer.DrawText(e.Graphics, text2, font, new Point(tx, ty + s1.Height), TextColor);
            captionFont.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraSplashScreen
{
    /// <summary>A start-up splash form: borderless, centred on the screen.</summary>
    public class SplashScreen : XtraForm
    {
        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }
    }

    /// <summary>
    /// Shows a splash form (of the given type) when created for a form, and closes it once that form
    /// is shown (or disposed without being shown).
    /// </summary>
    public class SplashScreenManager : Component
    {
        private Form splash;

        public SplashScreenManager() { }

        /// <summary>
        /// useFadeIn and useFadeOut are only stored, so the splash appears and closes at once. It
        /// is also created and shown on the calling thread, so it paints once through Update and
        /// then stays frozen while that thread is busy. DevExpress fades the splash when these
        /// flags are true and runs it on a thread of its own, so there it keeps painting.
        /// </summary>
        public SplashScreenManager(Form parentForm, Type splashFormType, bool useFadeIn, bool useFadeOut)
        {
            ParentForm = parentForm;
            SplashFormType = splashFormType;
            UseFadeIn = useFadeIn;
            UseFadeOut = useFadeOut;
            if (splashFormType != null && typeof(Form).IsAssignableFrom(splashFormType))
            {
                ShowSplash();
                if (parentForm != null)
                {
                    parentForm.Shown += delegate { CloseSplash(); };
                    parentForm.Disposed += delegate { CloseSplash(); };
                }
            }
        }

        public Form ParentForm { get; private set; }
        public Type SplashFormType { get; private set; }
        public bool UseFadeIn { get; private set; }
        public bool UseFadeOut { get; private set; }
        public bool IsSplashFormVisible { get { return splash != null && splash.Visible; } }

        public void ShowSplash()
        {
            if (IsSplashFormVisible) return;
            splash = (Form)Activator.CreateInstance(SplashFormType);
            splash.Show();
            splash.Update();
        }

        public void CloseSplash()
        {
            if (splash == null) return;
            splash.Close();
            splash.Dispose();
            splash = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) CloseSplash();
            base.Dispose(disposing);
        }
    }
}
