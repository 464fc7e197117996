namespace qualenix
{
    partial class ViewForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        # region Windows Form Designer generated code

        internal ViewToolBar toolBar1;
        private DevExpress.XtraTab.XtraTabPage tabMainPage;
        protected DevExpress.XtraTab.XtraTabControl xtraTabControl;
        private System.Windows.Forms.ContextMenuStrip tabControlContextMenu;
        private System.Windows.Forms.ToolStripButton setHeaderLocationTopMenuBtn;
        private System.Windows.Forms.ToolStripButton setHeaderLocationBottomMenuBtn;
        private System.Windows.Forms.ToolStripButton setHeaderLocationLeftMenuBtn;
        private System.Windows.Forms.ToolStripButton setHeaderLocationRightMenuBtn;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
        private ClassTree classTree1;

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewForm));
            this.toolBar1 = new qualenix.ViewToolBar();
            this.xtraTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabControlContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.setHeaderLocationTopMenuBtn = new System.Windows.Forms.ToolStripButton();
            this.setHeaderLocationBottomMenuBtn = new System.Windows.Forms.ToolStripButton();
            this.setHeaderLocationLeftMenuBtn = new System.Windows.Forms.ToolStripButton();
            this.setHeaderLocationRightMenuBtn = new System.Windows.Forms.ToolStripButton();
            this.tabMainPage = new DevExpress.XtraTab.XtraTabPage();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.classTree1 = new qualenix.ClassTree();
            ((System.ComponentModel.ISupportInitialize)(this.prvError)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.prvWarning)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl)).BeginInit();
            this.xtraTabControl.SuspendLayout();
            this.tabControlContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            this.splitContainerControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlService
            // 
            this.pnlService.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.pnlService.Appearance.Options.UseBackColor = true;
            this.pnlService.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlService.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.pnlService.LookAndFeel.SkinName = "Caramel";
            this.pnlService.LookAndFeel.UseDefaultLookAndFeel = false;
            this.pnlService.Size = new System.Drawing.Size(633, 30);
            // 
            // toolBar1
            // 
            this.toolBar1.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.toolBar1.Appearance.Options.UseBackColor = true;
            this.toolBar1.AutoSize = true;
            this.toolBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolBar1.Location = new System.Drawing.Point(0, 0);
            this.toolBar1.LookAndFeel.SkinName = "Caramel";
            this.toolBar1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.toolBar1.MinimumSize = new System.Drawing.Size(0, 36);
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.RunContext = null;
            this.toolBar1.Size = new System.Drawing.Size(524, 36);
            this.toolBar1.TabIndex = 8;
            this.toolBar1.ViewContext = null;
            this.toolBar1.OnViewClick += new TextEvent(this.toolBar1_OnViewClick);
            // 
            // xtraTabControl
            // 
            this.xtraTabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.xtraTabControl.Appearance.Options.UseBackColor = true;
            this.xtraTabControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.xtraTabControl.BorderStylePage = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.xtraTabControl.ClosePageButtonShowMode = DevExpress.XtraTab.ClosePageButtonShowMode.InActiveTabPageHeaderAndOnMouseHover;
            this.xtraTabControl.ContextMenuStrip = this.tabControlContextMenu;
            this.xtraTabControl.TabMiddleClickFiringMode = DevExpress.XtraTab.TabMiddleClickFiringMode.MouseDown;
            this.xtraTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraTabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Top;
            this.xtraTabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
            this.xtraTabControl.Location = new System.Drawing.Point(0, 36);
            this.xtraTabControl.LookAndFeel.SkinName = "Caramel";
            this.xtraTabControl.LookAndFeel.UseDefaultLookAndFeel = false;
            this.xtraTabControl.MultiLine = DevExpress.Utils.DefaultBoolean.False;
            this.xtraTabControl.Name = "xtraTabControl";
            this.xtraTabControl.SelectedTabPage = this.tabMainPage;
            this.xtraTabControl.Size = new System.Drawing.Size(524, 328);
            this.xtraTabControl.TabIndex = 9;
            this.xtraTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabMainPage});
            this.xtraTabControl.CloseButtonClick += new System.EventHandler(this.xtraTabControl1_CloseButtonClick);
            this.xtraTabControl.TabMiddleClick += new DevExpress.XtraTab.ViewInfo.PageEventHandler(this.xtraTabControl1_TabMiddleClick);
            this.xtraTabControl.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.xtraTabControl1_SelectedPageChanged);
            // 
            // tabControlContextMenu
            // 
            this.tabControlContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setHeaderLocationTopMenuBtn,
            this.setHeaderLocationBottomMenuBtn,
            this.setHeaderLocationLeftMenuBtn,
            this.setHeaderLocationRightMenuBtn});
            this.tabControlContextMenu.Name = "tabControlContextMenu";
            this.tabControlContextMenu.Size = new System.Drawing.Size(187, 114);
            this.tabControlContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.tabControlContextMenu_Opening);
            // 
            // setHeaderLocationTopMenuBtn
            // 
            this.setHeaderLocationTopMenuBtn.Name = "setHeaderLocationTopMenuBtn";
            this.setHeaderLocationTopMenuBtn.Size = new System.Drawing.Size(124, 19);
            this.setHeaderLocationTopMenuBtn.Tag = DevExpress.XtraTab.TabHeaderLocation.Top;
            this.setHeaderLocationTopMenuBtn.Text = "Расположить сверху";
            this.setHeaderLocationTopMenuBtn.Click += new System.EventHandler(this.OnChangeHeaderLocationClick);
            // 
            // setHeaderLocationBottomMenuBtn
            // 
            this.setHeaderLocationBottomMenuBtn.Name = "setHeaderLocationBottomMenuBtn";
            this.setHeaderLocationBottomMenuBtn.Size = new System.Drawing.Size(119, 19);
            this.setHeaderLocationBottomMenuBtn.Tag = DevExpress.XtraTab.TabHeaderLocation.Bottom;
            this.setHeaderLocationBottomMenuBtn.Text = "Расположить снизу";
            this.setHeaderLocationBottomMenuBtn.Click += new System.EventHandler(this.OnChangeHeaderLocationClick);
            // 
            // setHeaderLocationLeftMenuBtn
            // 
            this.setHeaderLocationLeftMenuBtn.Name = "setHeaderLocationLeftMenuBtn";
            this.setHeaderLocationLeftMenuBtn.Size = new System.Drawing.Size(119, 19);
            this.setHeaderLocationLeftMenuBtn.Tag = DevExpress.XtraTab.TabHeaderLocation.Left;
            this.setHeaderLocationLeftMenuBtn.Text = "Расположить слева";
            this.setHeaderLocationLeftMenuBtn.Click += new System.EventHandler(this.OnChangeHeaderLocationClick);
            // 
            // setHeaderLocationRightMenuBtn
            // 
            this.setHeaderLocationRightMenuBtn.Name = "setHeaderLocationRightMenuBtn";
            this.setHeaderLocationRightMenuBtn.Size = new System.Drawing.Size(126, 19);
            this.setHeaderLocationRightMenuBtn.Tag = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.setHeaderLocationRightMenuBtn.Text = "Расположить справа";
            this.setHeaderLocationRightMenuBtn.Click += new System.EventHandler(this.OnChangeHeaderLocationClick);

            // 
            // tabMainPage
            // 
            this.tabMainPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Window;
            this.tabMainPage.Appearance.PageClient.Options.UseBackColor = true;
            this.tabMainPage.Name = "tabMainPage";
            this.tabMainPage.ShowCloseButton = DevExpress.Utils.DefaultBoolean.False;
            this.tabMainPage.Size = new System.Drawing.Size(482, 322);
            this.tabMainPage.Text = "Main";
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainerControl1.Appearance.Options.UseBackColor = true;
            this.splitContainerControl1.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel1;
            this.splitContainerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl1.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl1.LookAndFeel.SkinName = "Caramel";
            this.splitContainerControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.splitContainerControl1.Name = "splitContainerControl1";
            this.splitContainerControl1.Panel1.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainerControl1.Panel1.Appearance.Options.UseBackColor = true;
            this.splitContainerControl1.Panel1.Controls.Add(this.classTree1);
            this.splitContainerControl1.Panel1.Text = "Panel1";
            this.splitContainerControl1.Panel2.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainerControl1.Panel2.Appearance.Options.UseBackColor = true;
            this.splitContainerControl1.Panel2.Controls.Add(this.xtraTabControl);
            this.splitContainerControl1.Panel2.Controls.Add(this.toolBar1);
            this.splitContainerControl1.Panel2.Text = "Panel2";
            this.splitContainerControl1.Size = new System.Drawing.Size(633, 364);
            this.splitContainerControl1.SplitterPosition = 104;
            this.splitContainerControl1.TabIndex = 12;
            this.splitContainerControl1.Text = "splitContainerControl1";
            this.splitContainerControl1.SplitGroupPanelCollapsed += new DevExpress.XtraEditors.SplitGroupPanelCollapsedEventHandler(this.splitContainerControl1_SplitGroupPanelCollapsed);
            // 
            // classTree1
            // 
            this.classTree1.AccessibleName = "ClassTree";
            this.classTree1.BackColor = System.Drawing.Color.Transparent;
            this.classTree1.ContextItem = null;
            this.classTree1.Deep = 0;
            this.classTree1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.classTree1.FocusedColumn = null;
            this.classTree1.FocusedNode = null;
            this.classTree1.LinkRoot = null;
            this.classTree1.Location = new System.Drawing.Point(0, 0);
            this.classTree1.Name = "classTree1";
            this.classTree1.SelectedItem = null;
            this.classTree1.ShowClasses = true;
            this.classTree1.ShowClassItems = false;
            this.classTree1.ShowDetailsFields = false;
            this.classTree1.ShowFields = false;
            this.classTree1.ShowHeader = false;
            this.classTree1.ShowHiddenClasses = false;
            this.classTree1.ShowInherits = false;
            this.classTree1.ShowStaticFields = false;
            this.classTree1.Size = new System.Drawing.Size(104, 364);
            this.classTree1.TabIndex = 6;
            this.classTree1.TabStop = false;
            this.classTree1.TreeMode = qualenix.ClassTreeMode.Selection;
            this.classTree1.UseCheckBox = false;
            this.classTree1.UseUp = false;
            this.classTree1.ViewContext = null;
            this.classTree1.OnSelect += new SenderOnly(this.classTree1_OnSelect);
            // 
            // ViewForm
            // 
            this.AccessibleName = "ViewForm";
            this.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(633, 394);
            this.Controls.Add(this.splitContainerControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "ViewForm";
            this.Text = telveTor.Branding.Branding.GlobalBranding.FormHeader;
            this.Load += new System.EventHandler(this.ViewForm_Load);
            this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.ViewForm_ControlAdded);
            this.Activated += new System.EventHandler(this.ViewForm_Activated);
            this.VisibleChanged += new System.EventHandler(this.ViewForm_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ViewForm_FormClosing);
            this.Controls.SetChildIndex(this.pnlService, 0);
            this.Controls.SetChildIndex(this.splitContainerControl1, 0);
            ((System.ComponentModel.ISupportInitialize)(this.prvError)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.prvWarning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl)).EndInit();
            this.xtraTabControl.ResumeLayout(false);
            this.tabControlContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            this.splitContainerControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
