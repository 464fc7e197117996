// Stand-in for the DevExpress alert windows (DevExpress.XtraBars.Alerter), written from the way 005's
// IconForm, MainForm and MessageMonitor use them: each message opens a small window at the bottom right of
// the screen that closes itself after a while and leaves the keyboard where it was; clicking its text raises
// AlertClick. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraBars.Alerter
{
    public enum AlertFormControlBoxPosition { Top, Right }
    public enum AlertFormDisplaySpeed { Slowest, Slow, Moderate, Fast, Fastest }
    public enum AlertFormShowingEffect { FadeIn, SlideHorizontal, SlideVertical, MoveHorizontal, MoveVertical }

    public class AlertInfo
    {
        public AlertInfo(string caption, string text) : this(caption, text, string.Empty, null, null) { }
        public AlertInfo(string caption, string text, string hotTrackedText, Image image, object tag)
        {
            Caption = caption; Text = text; HotTrackedText = hotTrackedText ?? string.Empty; Image = image; Tag = tag;
        }
        public string Caption { get; set; }
        public string Text { get; set; }
        public string HotTrackedText { get; set; }
        public Image Image { get; set; }
        public object Tag { get; set; }
    }

    public class AlertClickEventArgs : EventArgs
    {
        public AlertClickEventArgs(AlertInfo info, AlertForm form) { Info = info; AlertForm = form; }
        public AlertInfo Info { get; private set; }
        public AlertForm AlertForm { get; private set; }
    }
    public delegate void AlertClickEventHandler(object sender, AlertClickEventArgs e);

    public class AlertFormEventArgs : EventArgs
    {
        public AlertFormEventArgs(AlertForm form) { AlertForm = form; }
        public AlertForm AlertForm { get; private set; }
    }
    public delegate void AlertFormEventHandler(object sender, AlertFormEventArgs e);

    /// <summary>The window of one alert: caption, image and text; it closes itself after its display time.</summary>
    public class AlertFormCore : Form
    {
        public AlertFormCore(AlertInfo info) { AlertInfo = info; }
        public AlertInfo AlertInfo { get; private set; }
    }

    public class AlertForm : AlertFormCore
    {
        private readonly Timer timer = new Timer();

        internal AlertForm(AlertControl owner, AlertInfo info) : base(info)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Text = info.Caption;
            Size = new Size(320, 110);
            BackColor = SystemColors.Info;
            if (info.Image != null)
                Controls.Add(new PictureBox { Image = info.Image, SizeMode = PictureBoxSizeMode.CenterImage, Dock = DockStyle.Left, Width = 40 });
            string text = info.Text ?? string.Empty;
            if (owner.AllowHtmlText) text = Regex.Replace(text.Replace("<br>", "\n"), "<[^>]*>", string.Empty);
            var label = new LinkLabel { Text = text.Trim(), Dock = DockStyle.Fill, Padding = new Padding(4), LinkBehavior = LinkBehavior.HoverUnderline };
            label.LinkArea = new LinkArea(0, label.Text.Length);
            label.Click += (s, e) => owner.OnAlertClick(this);
            Controls.Add(label);
            label.BringToFront();
            timer.Interval = 2000 + 1500 * (int)(AlertFormDisplaySpeed.Fastest - owner.FormDisplaySpeed);
            timer.Tick += (s, e) => { timer.Stop(); AlertControl.KeepingTheKeyboard(Close); };
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override void OnShown(EventArgs e) { base.OnShown(e); timer.Start(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Shows alerts in small windows stacked upwards from the bottom right of the screen.</summary>
    public class AlertControl : Component
    {
        private readonly List<AlertForm> forms = new List<AlertForm>();

        public AlertControl() { LookAndFeel = new UserLookAndFeel(this); }
        public AlertControl(IContainer container) : this() { if (container != null) container.Add(this); }

        public UserLookAndFeel LookAndFeel { get; private set; }
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        public bool AllowHtmlText { get; set; }
        public bool AutoHeight { get; set; }
        public AlertFormControlBoxPosition ControlBoxPosition { get; set; }
        public AlertFormDisplaySpeed FormDisplaySpeed { get; set; } = AlertFormDisplaySpeed.Moderate;
        public AlertFormShowingEffect FormShowingEffect { get; set; }
        public int FormMaxCount { get; set; }
        public object Images { get; set; }

        public event AlertClickEventHandler AlertClick;
        public event AlertFormEventHandler BeforeFormShow;

        /// <summary>The alert windows open now, oldest first.</summary>
        public IList<AlertForm> AlertFormList { get { return forms.AsReadOnly(); } }

        public void Show(Form owner, string caption, string text, string hotTrackedText, Image image, object tag)
        {
            Show(owner, new AlertInfo(caption, text, hotTrackedText, image, tag));
        }

        public void Show(Form owner, AlertInfo info)
        {
            if (FormMaxCount > 0)
                while (forms.Count >= FormMaxCount) forms[0].Close();
            var form = new AlertForm(this, info);
            if (AppearanceCaption.Font != null) form.Font = AppearanceCaption.Font;
            form.FormClosed += (s, e) => { forms.Remove(form); form.Dispose(); };
            if (BeforeFormShow != null) BeforeFormShow(this, new AlertFormEventArgs(form));
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            int bottom = area.Bottom;
            foreach (var f in forms) bottom = Math.Min(bottom, f.Top);
            form.Location = new Point(area.Right - form.Width - 4, bottom - form.Height - 4);
            forms.Add(form);
            KeepingTheKeyboard(form.Show);
        }

        /// <summary>
        /// Shows or closes an alert and gives the keyboard back to the control that had it: an alert never takes it, but
        /// Mono gives a form it shows the keyboard (ShowWithoutActivation or not), and a click into the window that still
        /// has it does not take it back; its close of a window that is not active selects the active form's control again
        /// (for the main window, its active MDI child's).
        /// </summary>
        internal static void KeepingTheKeyboard(Action step)
        {
            Control focused = FocusedIn(Application.OpenForms);
            step();
            if (focused != null && !focused.IsDisposed) focused.Focus();
        }

        private static Control FocusedIn(System.Collections.IEnumerable controls)
        {
            foreach (Control c in controls)
                if (c.ContainsFocus) return c.Focused ? c : FocusedIn(c.Controls) ?? c;
            return null;
        }

        internal void OnAlertClick(AlertForm form)
        {
            if (AlertClick != null) AlertClick(this, new AlertClickEventArgs(form.AlertInfo, form));
        }
    }
}
