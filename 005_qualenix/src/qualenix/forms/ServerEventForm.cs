/*
 * A Windows Forms window that stays hidden behind a tray icon and hosts a MessageMonitor while the
 * process handles server events. The token constructors switch Common to server mode, log in and
 * set up the server item's event methods, while the base constructor publishes the UI
 * SynchronizationContext through Utils. The init flag keeps the form hidden through its first Load
 * and Shown until the user opens it from the tray. Closing a visible form only hides it, but the
 * Close menu item hides first so that closing goes through.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using qualenix.Services;

namespace qualenix.forms
{
    /// <summary>
    /// Форма серверных событий (для обработки событий на сервере, разработки)
    /// </summary>
    public class ServerEventForm : Form
    {
        internal SynchronizationContext context;

        private IContainer components;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip notifyIconContextMenu;
        private ToolStripMenuItem showMenuItem;
        private ToolStripMenuItem hideMenuItem;
        private MessageMonitor messageMonitor;

        public ServerEventForm()
        {
            InitializeComponent();

            // Read after InitializeComponent, because creating the first WinForms control installs
            // the UI synchronization context on this thread.
            this.context = SynchronizationContext.Current;
            Utils.MainSynchronizationContext = this.context;
        }

        public ServerEventForm(string token): this(token, null)
        {
        }

        /// <summary>
        /// Этот конструктор вызывается при запуске сборки из под UNIX сервера
        /// </summary>
        public ServerEventForm(string token, string[] args): this()
        {
            Visible = false;

            Common.Connection.Token = token;
            Common.Mode = CoreMode.SERVER;

            // Server event methods are initialised only when login succeeds and a server item
            // exists.
            if (Common.Connection.Login(args))
                if (Common.Connection.ServerItem != null)
                {
                    Common.Connection.ServerItem.InitMethodsServerEvent();
                    CShell ashell = Common.Connection.LocalHost;
                }
        }

        private void SetVisible()
        {
            try
            {
                if (Visible)
                {
                    TopMost = true;
                    // Centres the form on the primary screen's work area: with a width of 1920 and
                    // the form's 864, Left is 528.
                    Left = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
                    Top = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
                    BringToFront();
                    WindowState = FormWindowState.Normal;
                    Activate();
                }
                else
                {
                    WindowState = FormWindowState.Minimized;
                    TopMost = false;
                }

                ShowInTaskbar = Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private bool init = false;
        private void OnFormLoad(object sender, EventArgs e)
        {
            if (!init)
            {
                Visible = false;
            }
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            if (!init)
            {
                Visible = false;
            }

            init = true;
            Left = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
            Top = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
        }

        private void OnFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (Visible)
            {
                Hide();
                // Cancelling keeps the form and its tray icon alive, while a hidden form closes
                // normally.
                e.Cancel = true;
            }
        }

        private void OnShowMenuItemClick(object sender, EventArgs e)
        {
            this.init = true;
            if (!Visible)
                Show();
            SetVisible();
        }

        private void OnHideMenuItemClick(object sender, EventArgs e)
        {
            // Hiding first makes Visible false, so the FormClosing handler does not cancel this
            // Close.
            this.Hide();
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return early, and errors from ClearBeforeBase are swallowed
            // so that base disposal still runs.
            if (this.IsDisposed)
                return;

            if (disposing)
            {
                try
                {
                    Services.Visual.ClearBeforeBase(this);
                }
                catch
                {
                }
            }
            base.Dispose(disposing);

            if (disposing)
            {
                Services.Visual.ClearAfterBase(this);

                if (components != null)
                {
                    components.Dispose();
                }
            }
        }

        /// <summary>
        /// The form starts minimised and out of the taskbar; double-clicking the tray icon reuses
        /// the Open menu handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ServerEventForm));
            this.notifyIcon = new NotifyIcon(this.components);
            this.notifyIconContextMenu = new ContextMenuStrip(this.components);
            this.showMenuItem = new ToolStripMenuItem();
            this.hideMenuItem = new ToolStripMenuItem();
            this.messageMonitor = new MessageMonitor();
            this.notifyIconContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.notifyIconContextMenu;
            this.notifyIcon.Icon = (Icon)resources.GetObject("notifyIcon1.Icon");
            this.notifyIcon.Text = "Обработка событий QUALENIX";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new EventHandler(this.OnShowMenuItemClick);
            // 
            // notifyIconContextMenu
            // 
            this.notifyIconContextMenu.Items.AddRange(new ToolStripItem[] { this.showMenuItem, this.hideMenuItem });
            this.notifyIconContextMenu.Name = "notifyIconContextMenu";
            this.notifyIconContextMenu.Size = new Size(125, 48);
            // 
            // showMenuItem
            // 
            this.showMenuItem.Name = "showMenuItem";
            this.showMenuItem.Size = new Size(152, 22);
            this.showMenuItem.Text = "Открыть...";
            this.showMenuItem.Click += new EventHandler(this.OnShowMenuItemClick);
            // 
            // hideMenuItem
            // 
            this.hideMenuItem.Name = "hideMenuItem";
            this.hideMenuItem.Size = new Size(152, 22);
            this.hideMenuItem.Text = "Закрыть";
            this.hideMenuItem.Click += new EventHandler(this.OnHideMenuItemClick);
            // 
            // ServerEventForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(864, 429);
            this.Controls.Add(this.messageMonitor);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "ServerEventForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "LORRATRO Event Console";
            this.WindowState = FormWindowState.Minimized;
            this.Load += new EventHandler(this.OnFormLoad);
            this.Shown += new EventHandler(this.OnFormShown);
            this.FormClosing += new FormClosingEventHandler(this.OnFormFormClosing);
            this.notifyIconContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
