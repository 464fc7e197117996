/*
 * Shows a message as a one-line ticker in a borderless, topmost window that does not take focus.
 * The message constructor places a label just past the right edge, then a one-shot timer starts a
 * blocking loop that slides the label left a pixel at a time until it has fully left, and the form
 * then closes itself. Clicking the label or the form closes it early. Dispose wraps the base
 * disposal with Services.Visual calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using qualenix;
using qualenix.Services;

using DevExpress.XtraEditors;
using System.Runtime.InteropServices;

namespace qualenix
{
    public class RunabelForm : System.Windows.Forms.Form
    {
        private LabelControl Label;
        [DllImport("User32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Extended style bit ORed into CreateParams so the window is created topmost.
        /// </summary>
        private const int WS_EX_TOPMOST = 0x00000008;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= WS_EX_TOPMOST;
                return createParams;
            }
        }

        protected override bool ShowWithoutActivation
        {
            get
            {
                // Returning true lets the ticker appear without taking focus from the active
                // window.
                return true;
            }
        }

        public RunabelForm()
        {
            InitializeComponent();
            this.Width = Screen.PrimaryScreen.WorkingArea.Width;
            this.Height = 30;
            this.AutoSize = true;
            this.Top = 32;
            this.Left = 0;
            // Using the back color as the transparency key makes the form background see-through,
            // so only the label text shows.
            this.TransparencyKey = this.BackColor;
            this.AllowTransparency = true;
            this.Dock = DockStyle.Top;
        }
        public RunabelForm(qualenix.QualenixMessage msg)
            : this()
        {
            try
            {
                Label = new DevExpress.XtraEditors.LabelControl();
                Label.Click += new EventHandler(Label_Click);
                this.Click += new EventHandler(Label_Click);
                Label.Top = 0 ; 
                Label.Parent = this;

                float f = 9;
                // The large-fonts setting scales the 9-point size by 1.5, giving 13.5 points.
                if (Common.CheckParam("Крупные окна/шрифты вывода", false))
                    f = f * 1.5f;

                Label.Font = new Font(this.Font.FontFamily, f);

                this.Dock = DockStyle.Fill;
                this.Width = Common.MainForm.Width - 100;

                this.Anchor = ((AnchorStyles.Left | AnchorStyles.Right));

                Label.AllowHtmlString = true;
                // CRLF, CR, LF and <br> each become two spaces so the message stays on one line;
                // CRLF is replaced first, so it yields two spaces rather than four.
                Label.Text = "<size 9>" + msg.Text.Replace("\r\n", "  ").Replace("\r", "  ").Replace("\n", "  ").Replace("<br>", "  ");
                // Starting at Left = Width puts the label just outside the right edge, so it
                // scrolls in.
                Label.Left = this.Width;
                this.Height = Label.Height; 
                Label.BringToFront();
                System.Windows.Forms.Timer tm;
                tm = new System.Windows.Forms.Timer();
                // The timer only defers scrolling until after construction; its handler stops and
                // disposes it on the first tick.
                tm.Interval = 10;
                tm.Tick += new EventHandler(tm_Tick);
                tm.Start();
            }
            catch { }
            
        }

        private void Label_Click(object sender, EventArgs e)
        {
            this.FindForm().Close();
        }

        void tm_Tick(object sender, EventArgs e)
        {
            try
            {
                this.Top = 35;
                (sender as System.Windows.Forms.Timer).Stop();
                (sender as System.Windows.Forms.Timer).Tick -= new System.EventHandler(tm_Tick);
                (sender as System.Windows.Forms.Timer).Dispose();

                // Stops when the label's right edge reaches x = 0; a 400-pixel label starting at
                // Left 1000 takes 1400 steps of 20 ms, about 28 seconds, while DoEvents keeps
                // clicks and painting working.
                while (Label.Width + Label.Left != 0)
                {
                    Label.Left = Label.Left - 1;
                    System.Threading.Thread.Sleep(20);
                    Application.DoEvents();
                }
            }
            finally
            {
                // Closes the form even if the scroll throws.
                this.Close();
            }
        }

      
        

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // Later calls after disposal return at once.
            if (this.IsDisposed) return;

            if (disposing)
            {
                //участие в отслеживании существования
                try
                {
                    // Exceptions here are swallowed so base disposal still runs.
                    Services.Visual.ClearBeforeBase(this);
                }
                catch { }
            }

            base.Dispose(disposing);


            if (disposing)
            {
                //участие в отслеживании существования
                Services.Visual.ClearAfterBase(this);
            }
        }
        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RunabelForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "RunabelForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "RunabelForm";
            this.ResumeLayout(false);

        }
    }
}
