/*
 * Previews a file by holding several viewer controls, one per tab page, and loading the file into
 * the selected viewer after a short timer delay. On becoming visible it picks the tab saved for
 * the file's extension in an INI store, and Close writes the selected viewer's ControlType back
 * there. The tab strip shows only when there are two or more viewers, and the bottom panel becomes
 * the service panel on activation. Each tab switch restarts the timer. The tick parents and loads
 * a viewer once, shows only the selected one and makes it the host's active control.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace qualenix
{
    /// <summary>
    /// Контрол предварительного просмотра файлов, если расширение новое, то надо
    /// унаследоваться от него
    /// </summary>
    internal class RunFileControl : QualenixControl
    {
        INI ini;

        public RunFileControl()
        {
            InitializeComponent();

            // Disposed in Dispose.
            ini = new INI(this);

            // Removes the designer's placeholder pages, so only viewers added through
            // AddFileControl remain. The icon size follows the checked setting.
            xtraTabControl1.TabPages.Clear();
            xtraTabControl1.Images = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? qualenix.Images.ImageList32 : qualenix.Images.ImageList;
        }

        public RunFileControl(string file_name) : this () 
        {
            // The path becomes both the caption and FileName.
            Text = FileName = file_name;
        }

        /// <summary>
        /// Сохранить настройки при закрытии
        /// </summary>
        public override void Close()
        {
            base.Close();

            // Stored under section CONTROL and keyed by extension. RunFileControl_VisibleChanged
            // reads it back.
            if (SelectedControl != null)
                ini.Write("CONTROL", Ext, SelectedControl.ControlType);
        }

        /// <summary>
        /// Save is always offered. The selected viewer does the saving.
        /// </summary>
        public override bool Save_Visible
        {
            get
            {
                return true;
            }
        }

        public override void Save()
        {
            if (SelectedControl != null)
                SelectedControl.Save();
        }

        public override int ImageIndex
        {
            get 
            { 
                // The icon follows the file's extension.
                return Images.GetExtIndex(FileName); 
            }
        }

        QualenixControl SelectedControl
        {
            get
            {
                // Each tab's Tag holds its viewer. Null when no tab is selected.
                if (xtraTabControl1.SelectedTabPage != null)
                    return xtraTabControl1.SelectedTabPage.Tag as QualenixControl;

                return null;
            }
        }

        internal void AddFileControl(QualenixControl control)
        {
            if (control == null)
                return;

            // The viewer stays hidden and unparented until timer1_Tick loads it. Its ControlType
            // becomes the tab text that the saved choice is matched against.
            control.Dock = System.Windows.Forms.DockStyle.Fill;
            control.Visible = false;
            
            DevExpress.XtraTab.XtraTabPage tab = new DevExpress.XtraTab.XtraTabPage();

            tab.Text = control.ControlType;
            tab.ImageIndex = control.ImageIndex;
            tab.Tag = control;
            control.OnContentChanged += new SimpleEvent(control_OnContentChanged);

            xtraTabControl1.TabPages.Add(tab);
        }

        void RunFileControl_OnActivateControl(QualenixForm host_horm)
        {
            // The bottom panel, holding the tabs and the open button, fills the host's service
            // area.
            UpdateServicePanel(panelControl1, DockStyle.Fill);

            if(HostForm != null)
                HostForm.FormClosing += new FormClosingEventHandler(HostForm_FormClosing);
        }
        
        void HostForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the host always reports OK.
            HostForm.DialogResult = DialogResult.OK;
        }
        
        string Ext
        {
            get
            {
                // For example "C:\docs\Report.PDF" gives ".pdf". An empty name gives "?".
                if (FileName.Length > 0)
                {
                    FileInfo fi = new FileInfo(FileName);
                    return fi.Extension.ToLower();
                }
                return "?";
            }
        }

        void control_OnContentChanged()
        {
            SetControls();
        }

        void simpleButton2_Click(object sender, EventArgs e)
        {
            Common.RunApp(FileName);
        }

        private void xtraTabControl1_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            // Ignored before a file is set, while hidden, or without a host form.
            if (FileName == null || !Visible || HostForm == null)
                return;
                        
            LoadFile();

            QualenixControl contr = this.SelectedControl;
            if (contr != null)
                HostForm.ActiveQualenixControl = contr;

            SetControls();
        }

        protected override void SetControls()
        {
            base.SetControls();

            if (!Visible)
                return;

            // A single viewer needs no tab strip.
            xtraTabControl1.Visible = xtraTabControl1.TabPages.Count > 1;
                        
        }

        private void RunFileControl_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible && FileName != null && xtraTabControl1.TabPages.Count > 0)
            {
                SetControls();
                if (xtraTabControl1.TabPages.Count == 1)
                    xtraTabControl1.SelectedTabPageIndex = 0;
                else
                {
                    // Выбор ранее сохраненого варианта просмотра
                    foreach (DevExpress.XtraTab.XtraTabPage tp in xtraTabControl1.TabPages)
                    {
                        // The default is the first tab's text, so the first tab wins when nothing
                        // is saved. When no tab matches, the selection is left unchanged.
                        if (tp.Text == ini.ReadString("CONTROL", Ext, xtraTabControl1.TabPages[0].Text))
                        {
                            xtraTabControl1.SelectedTabPage = tp;
                            break;
                        }
                    }
                }

                // The file is loaded on the timer tick, not here.
                LoadFile();

                // The open button shows the file's own icon.
                simpleButton2.ImageList = ImageList;
                simpleButton2.ImageIndex = ImageIndex;

                simpleButton2.ToolTip = "Открыть файл '" + FileName + "' средствами Windows";
            }
            SetControls();
        }

        void LoadFile()
        {
            // Stop then Start restarts the countdown, so rapid tab switches produce one load after
            // the last switch. The designer leaves Interval at the WinForms default of 100 ms.
            timer1.Stop();
            timer1.Start();
        }

        private void xtraTabControl1_SelectedPageChanging(object sender, DevExpress.XtraTab.TabPageChangingEventArgs e)
        {
            SetControls();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each Start yield exactly one tick.
            timer1.Stop();

            if (!Visible)
                return;
         
            QualenixControl contr = SelectedControl;

            if (contr == null)
                return;

            try
            {
                // A viewer with a parent has already been loaded. Each viewer reads the file at
                // most once, and later switches only change visibility. The viewer is parented
                // before loading, so it can find its host form and a window handle while it reads
                // the file.
                if (contr.Parent == null)
                {
                    contr.Parent = this;
                    contr.LoadFile(FileName);
                }
            }
            finally
            {
                // Runs even when loading throws. Only the selected tab's viewer stays visible. It
                // relies on every tab's Tag being a QualenixControl.
                foreach (DevExpress.XtraTab.XtraTabPage t in xtraTabControl1.TabPages)
                    (t.Tag as QualenixControl).Visible = xtraTabControl1.SelectedTabPage == t;

                HostForm.ActiveQualenixControl = contr;
            }
        }
        
                #region[ Dispose and Component design ]

        #region[ DESIGNER ]
        protected override void Dispose(bool disposing)
        {
            // Cleanup errors are swallowed so that base.Dispose still runs.
            if (IsDisposed) return;

            if (disposing)
            {
                try
                {

                    Services.Visual.ClearBeforeBase(this);

                    if (ini != null)
                    {
                        ini.Dispose();
                        ini = null;
                    }

                }
                catch { }
            }
            base.Dispose(disposing);
            if (disposing)
            {
            
                Services.Visual.ClearAfterBase(this);

                if  (components != null) 
                     components.Dispose();
            }
        }


        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage1;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage2;
        private DevExpress.XtraEditors.SimpleButton simpleButton1;
        private DevExpress.XtraEditors.SimpleButton simpleButton2;
        private Timer timer1;
        

        /// <summary>
        /// Designer layout. The two placeholder pages are removed in the constructor, and
        /// simpleButton1 is created but never added to Controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPage1 = new DevExpress.XtraTab.XtraTabPage();
            this.xtraTabPage2 = new DevExpress.XtraTab.XtraTabPage();
            this.simpleButton2 = new DevExpress.XtraEditors.SimpleButton();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).BeginInit();
            this.xtraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.xtraTabControl1);
            this.panelControl1.Controls.Add(this.simpleButton2);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl1.Location = new System.Drawing.Point(0, 374);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Padding = new System.Windows.Forms.Padding(4);
            this.panelControl1.Size = new System.Drawing.Size(834, 51);
            this.panelControl1.TabIndex = 1;
            // 
            // xtraTabControl1
            // 
            this.xtraTabControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.xtraTabControl1.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Bottom;
            this.xtraTabControl1.Location = new System.Drawing.Point(4, 4);
            this.xtraTabControl1.Name = "xtraTabControl1";
            this.xtraTabControl1.SelectedTabPage = this.xtraTabPage1;
            this.xtraTabControl1.Size = new System.Drawing.Size(742, 25);
            this.xtraTabControl1.TabIndex = 1;
            this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPage1,
            this.xtraTabPage2});
            this.xtraTabControl1.SelectedPageChanging += new DevExpress.XtraTab.TabPageChangingEventHandler(this.xtraTabControl1_SelectedPageChanging);
            this.xtraTabControl1.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.xtraTabControl1_SelectedPageChanged);
            // 
            // xtraTabPage1
            // 
            this.xtraTabPage1.Name = "xtraTabPage1";
            this.xtraTabPage1.Size = new System.Drawing.Size(736, 0);
            this.xtraTabPage1.Text = "xtraTabPage1";
            // 
            // xtraTabPage2
            // 
            this.xtraTabPage2.Name = "xtraTabPage2";
            this.xtraTabPage2.Size = new System.Drawing.Size(736, 0);
            this.xtraTabPage2.Text = "xtraTabPage2";
            // 
            // simpleButton2
            // 
            this.simpleButton2.Dock = System.Windows.Forms.DockStyle.Right;
            this.simpleButton2.Location = new System.Drawing.Point(746, 4);
            this.simpleButton2.Name = "simpleButton2";
            this.simpleButton2.Size = new System.Drawing.Size(84, 43);
            this.simpleButton2.TabIndex = 2;
            this.simpleButton2.Text = "Открыть";
            this.simpleButton2.Visible = false;
            this.simpleButton2.Click += new System.EventHandler(this.simpleButton2_Click);
            // 
            // simpleButton1
            // 
            this.simpleButton1.Dock = System.Windows.Forms.DockStyle.Right;
            this.simpleButton1.Location = new System.Drawing.Point(675, 0);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(75, 0);
            this.simpleButton1.TabIndex = 2;
            this.simpleButton1.Text = "simpleButton1";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // RunFileControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControl1);
            this.Name = "RunFileControl";
            this.Size = new System.Drawing.Size(834, 425);
            this.VisibleChanged += new System.EventHandler(this.RunFileControl_VisibleChanged);
            this.OnActivateControl += new ActivateControlEvent(this.RunFileControl_OnActivateControl);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).EndInit();
            this.xtraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion
    }

}
