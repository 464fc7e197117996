namespace qualenix {
    partial class ObjectControl {
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem miSettingForm;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel tlRecalcText;
        private System.Windows.Forms.ToolStripButton tbRecalc;
        private System.Windows.Forms.ToolStripButton tbDesign;
        private System.Windows.Forms.ToolStripSeparator tSep2;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton tbReset;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem normalSizeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fixSizeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem maxSizeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miDesignMode;
        private System.Windows.Forms.ToolStripLabel settingsLabel;
        private System.Windows.Forms.ToolStripButton changeIndentButton;
        private DevExpress.XtraEditors.LabelControl lbStatus;
        public DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private System.Windows.Forms.Timer timer1;
        private DevExpress.XtraEditors.XtraScrollableControl xtraScrollableControl1;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectControl));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDesignMode = new System.Windows.Forms.ToolStripMenuItem();
            this.miSettingForm = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.tlRecalcText = new System.Windows.Forms.ToolStripLabel();
            this.tbRecalc = new System.Windows.Forms.ToolStripButton();
            this.tbDesign = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.tbReset = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.normalSizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fixSizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.maxSizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsLabel = new System.Windows.Forms.ToolStripLabel();
            this.changeIndentButton = new System.Windows.Forms.ToolStripButton();
            this.lbStatus = new DevExpress.XtraEditors.LabelControl();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.xtraScrollableControl1 = new DevExpress.XtraEditors.XtraScrollableControl();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDesignMode,
            this.miSettingForm});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            // 
            // miDesignMode
            // 
            this.miDesignMode.BackColor = System.Drawing.Color.Silver;
            resources.ApplyResources(this.miDesignMode, "miDesignMode");
            this.miDesignMode.ForeColor = System.Drawing.Color.White;
            this.miDesignMode.Name = "miDesignMode";
            // 
            // miSettingForm
            // 
            this.miSettingForm.Name = "miSettingForm";
            resources.ApplyResources(this.miSettingForm, "miSettingForm");
            this.miSettingForm.Click += new System.EventHandler(this.miSettingForm_Click);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSep2,
            this.tbDesign,
            this.tbRecalc,
            this.tlRecalcText});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // tSep2
            // 
            this.tSep2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tSep2.Name = "tSep2";
            resources.ApplyResources(this.tSep2, "tSep2");
            // 
            // tbDesign
            // 
            this.tbDesign.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbDesign.CheckOnClick = true;
            this.tbDesign.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tbDesign, "tbDesign");
            this.tbDesign.Name = "tbDesign";
            this.tbDesign.CheckStateChanged += new System.EventHandler(this.tbDesign_CheckStateChanged);
            // 
            // tbRecalc
            // 
            this.tbRecalc.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbRecalc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tbRecalc, "tbRecalc");
            this.tbRecalc.Name = "tbRecalc";
            this.tbRecalc.Click += new System.EventHandler(this.tbRecalc_Click);
            // 
            // tlRecalcText
            // 
            this.tlRecalcText.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tlRecalcText.ForeColor = System.Drawing.Color.Red;
            this.tlRecalcText.Name = "tlRecalcText";
            resources.ApplyResources(this.tlRecalcText, "tlRecalcText");
            // 
            // toolStrip2
            // 
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbReset,
            this.toolStripDropDownButton1,
            this.settingsLabel,
            this.changeIndentButton});
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.toolStrip2_MouseDown);
            // 
            // tbReset
            // 
            this.tbReset.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbReset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tbReset, "tbReset");
            this.tbReset.Name = "tbReset";
            this.tbReset.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.tbReset.Click += new System.EventHandler(this.miReset_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.normalSizeMenuItem,
            this.fixSizeMenuItem,
            this.maxSizeMenuItem});
            resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripDropDownButton1.DropDownOpening += new System.EventHandler(this.toolStripDropDownButton1_DropDownOpening);
            // 
            // normalSizeMenuItem
            // 
            this.normalSizeMenuItem.Name = "normalSizeMenuItem";
            resources.ApplyResources(this.normalSizeMenuItem, "normalSizeMenuItem");
            this.normalSizeMenuItem.Tag = "0";
            this.normalSizeMenuItem.Click += new System.EventHandler(this.OnChangeSizeClick);
            // 
            // fixSizeMenuItem
            // 
            this.fixSizeMenuItem.Name = "fixSizeMenuItem";
            resources.ApplyResources(this.fixSizeMenuItem, "fixSizeMenuItem");
            this.fixSizeMenuItem.Tag = "1";
            this.fixSizeMenuItem.Click += new System.EventHandler(this.OnChangeSizeClick);
            // 
            // maxSizeMenuItem
            // 
            this.maxSizeMenuItem.Name = "maxSizeMenuItem";
            resources.ApplyResources(this.maxSizeMenuItem, "maxSizeMenuItem");
            this.maxSizeMenuItem.Tag = "2";
            this.maxSizeMenuItem.Click += new System.EventHandler(this.OnChangeSizeClick);
            // 
            // settingsLabel
            // 
            this.settingsLabel.Name = "settingsLabel";
            this.settingsLabel.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            resources.ApplyResources(this.settingsLabel, "settingsLabel");
            // 
            // changeIndentButton
            // 
            this.changeIndentButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.changeIndentButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.changeIndentButton, "changeIndentButton");
            this.changeIndentButton.Name = "changeIndentButton";
            this.changeIndentButton.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.changeIndentButton.Tag = "9";
            this.changeIndentButton.Click += new System.EventHandler(this.OnChangeIndentButtonClick);
            // 
            // lbStatus
            // 
            this.lbStatus.AllowHtmlString = true;
            this.lbStatus.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("lbStatus.Appearance.BackColor")));
            this.lbStatus.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("lbStatus.Appearance.ForeColor")));
            this.lbStatus.AutoEllipsis = true;
            resources.ApplyResources(this.lbStatus, "lbStatus");
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.StyleController = this.layoutControl1;
            // 
            // layoutControl1
            // 
            resources.ApplyResources(this.layoutControl1, "layoutControl1");
            this.layoutControl1.ContextMenuStrip = this.contextMenuStrip1;
            this.layoutControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(566, 2, 450, 350);
            this.layoutControl1.OptionsCustomizationForm.ShowLoadButton = false;
            this.layoutControl1.OptionsCustomizationForm.ShowPropertyGrid = true;
            this.layoutControl1.OptionsCustomizationForm.ShowSaveButton = false;
            this.layoutControl1.OptionsSerialization.DiscardOldItems = true;
            this.layoutControl1.OptionsSerialization.RestoreAppearanceItemCaption = true;
            this.layoutControl1.OptionsSerialization.RestoreAppearanceTabPage = true;
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.TabStop = true;
            this.layoutControl1.HideCustomization += new System.EventHandler(this.layoutControl1_HideCustomization);
            this.layoutControl1.ShowCustomization += new System.EventHandler(this.layoutControl1_ShowCustomization);
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.AppearanceGroup.BackColor = ((System.Drawing.Color)(resources.GetObject("layoutControlGroup1.AppearanceGroup.BackColor")));
            this.layoutControlGroup1.AppearanceGroup.Options.UseBackColor = true;
            resources.ApplyResources(this.layoutControlGroup1, "layoutControlGroup1");
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.OptionsItemText.TextToControlDistance = 1;
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 4);
            this.layoutControlGroup1.Size = new System.Drawing.Size(587, 303);
            this.layoutControlGroup1.Spacing = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 4);
            this.layoutControlGroup1.TextLocation = DevExpress.Utils.Locations.Default;
            this.layoutControlGroup1.TextVisible = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // xtraScrollableControl1
            // 
            resources.ApplyResources(this.xtraScrollableControl1, "xtraScrollableControl1");
            this.xtraScrollableControl1.Name = "xtraScrollableControl1";
            // 
            // ObjectControl
            // 
            this.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("ObjectControl.Appearance.BackColor")));
            this.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.layoutControl1);
            this.Controls.Add(this.xtraScrollableControl1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.lbStatus);
            this.DoubleBuffered = false;
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "ObjectControl";
            this.Load += new System.EventHandler(this.ObjectControl_Load);
            this.VisibleChanged += new System.EventHandler(this.ObjectControl_VisibleChanged);
            this.OnActivateControl += new ActivateControlEvent(this.ObjectControl_OnActivateControl);
            this.contextMenuStrip1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
