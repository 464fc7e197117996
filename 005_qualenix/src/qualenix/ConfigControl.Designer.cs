namespace qualenix
{
    partial class ConfigControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                if (this.timer != null)
                {
                    this.timer.Stop();
                }

                if (this.classTree != null)
                {
                    this.classTree.OnItemChanged -= new ItemEvent(СlassTree_ItemChanged);
                    this.classTree.MultiSelect -= new ItemEvent(ClassTree_MultiSelect);
                    this.classTree.OnSelect -= new SenderOnly(this.ClassTree_Select);
                    this.classTree.Dispose();
                    this.classTree = null;
                }

                if (this.tsConfigMain != null)
                {
                    Services.Visual.ClearAndDispose(this.tsConfigMain);
                }

                if (this.tsConfigTree != null)
                {
                    Services.Visual.ClearAndDispose(this.tsConfigTree);
                }

                if (this.toolStrip != null)
                {
                    Services.Visual.ClearAndDispose(this.toolStrip);
                }
            }
            base.Dispose(disposing);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigControl));
            this.tsConfigMain = new System.Windows.Forms.ToolStrip();
            this.btnAbove = new System.Windows.Forms.ToolStripButton();
            this.tsConfigTree = new System.Windows.Forms.ToolStrip();
            this.propertyGridControl = new DevExpress.XtraVerticalGrid.PropertyGridControl();
            this.classTree = new qualenix.ClassTree();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.tbProps = new System.Windows.Forms.ToolStripButton();
            this.tbEvents = new System.Windows.Forms.ToolStripButton();
            this.ObjLabel = new System.Windows.Forms.ToolStripLabel();
            this.MainType = new System.Windows.Forms.ToolStripButton();
            this.MoreType = new System.Windows.Forms.ToolStripButton();
            this.panelClassTree = new DevExpress.XtraEditors.PanelControl();
            this.splitterControl = new DevExpress.XtraEditors.SplitterControl();
            this.panelPropertyGrid = new DevExpress.XtraEditors.PanelControl();
            this.labelDesciption = new DevExpress.XtraEditors.LabelControl();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.tsConfigMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.propertyGridControl)).BeginInit();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelClassTree)).BeginInit();
            this.panelClassTree.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelPropertyGrid)).BeginInit();
            this.panelPropertyGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsConfigMain
            // 
            this.tsConfigMain.BackColor = System.Drawing.Color.Transparent;
            this.tsConfigMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsConfigMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAbove});
            this.tsConfigMain.Location = new System.Drawing.Point(0, 0);
            this.tsConfigMain.Name = "tsConfigMain";
            this.tsConfigMain.Size = new System.Drawing.Size(931, 25);
            this.tsConfigMain.TabIndex = 3;
            this.tsConfigMain.Text = "toolStrip";
            // 
            // btnAbove
            // 
            this.btnAbove.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnAbove.Image = ((System.Drawing.Image)(resources.GetObject("btnAbove.Image")));
            this.btnAbove.ImageTransparentColor = System.Drawing.Color.White;
            this.btnAbove.Name = "btnAbove";
            this.btnAbove.Size = new System.Drawing.Size(60, 22);
            this.btnAbove.Text = "Выше";
            this.btnAbove.Click += new System.EventHandler(this.btnAbove_Click);
            // 
            // tsConfigTree
            // 
            this.tsConfigTree.BackColor = System.Drawing.Color.Transparent;
            this.tsConfigTree.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsConfigTree.Location = new System.Drawing.Point(0, 0);
            this.tsConfigTree.Name = "tsConfigTree";
            this.tsConfigTree.Size = new System.Drawing.Size(307, 25);
            this.tsConfigTree.TabIndex = 3;
            this.tsConfigTree.Text = "toolStrip2";
            // 
            // propertyGridControl
            // 
            this.propertyGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridControl.Location = new System.Drawing.Point(0, 39);
            this.propertyGridControl.Name = "propertyGridControl";
            this.propertyGridControl.OptionsBehavior.ResizeRowHeaders = false;
            this.propertyGridControl.OptionsBehavior.ResizeRowValues = false;
            this.propertyGridControl.OptionsBehavior.UseEnterAsTab = true;
            this.propertyGridControl.OptionsView.AutoScaleBands = true;
            this.propertyGridControl.Size = new System.Drawing.Size(619, 470);
            this.propertyGridControl.TabIndex = 11;
            this.propertyGridControl.FocusedRowChanged += new DevExpress.XtraVerticalGrid.Events.FocusedRowChangedEventHandler(this.propertyGridControl_FocusedRowChanged);
            this.propertyGridControl.CustomDrawRowValueCell += new DevExpress.XtraVerticalGrid.Events.CustomDrawRowValueCellEventHandler(this.propertyGridControl_CustomDrawRowValueCell);
            // 
            // classTree
            // 
            this.classTree.AccessibleName = "ClassTree";
            this.classTree.BackColor = System.Drawing.Color.Transparent;
            this.classTree.ContextItem = null;
            this.classTree.Deep = 0;
            this.classTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.classTree.FocusedColumn = null;
            this.classTree.FocusedNode = null;
            this.classTree.LinkRoot = null;
            this.classTree.Location = new System.Drawing.Point(0, 25);
            this.classTree.Name = "classTree";
            this.classTree.SelectedItem = null;
            this.classTree.ShowClasses = true;
            this.classTree.ShowClassItems = false;
            this.classTree.ShowDetailsFields = false;
            this.classTree.ShowFields = false;
            this.classTree.ShowHeader = false;
            this.classTree.ShowHiddenClasses = false;
            this.classTree.ShowInherits = false;
            this.classTree.ShowStaticFields = false;
            this.classTree.Size = new System.Drawing.Size(307, 534);
            this.classTree.TabIndex = 4;
            this.classTree.TabStop = false;
            this.classTree.TreeMode = qualenix.ClassTreeMode.Navigate;
            this.classTree.UseCheckBox = false;
            this.classTree.UseUp = false;
            this.classTree.ViewContext = null;
            this.classTree.OnSelect += new SenderOnly(this.ClassTree_Select);
            this.classTree.MultiSelect += new ItemEvent(this.ClassTree_MultiSelect);
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbProps,
            this.tbEvents,
            this.ObjLabel,
            this.MainType,
            this.MoreType});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(619, 39);
            this.toolStrip.TabIndex = 12;
            this.toolStrip.Text = "toolStrip";
            // 
            // tbProps
            // 
            this.tbProps.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbProps.Checked = true;
            this.tbProps.CheckOnClick = true;
            this.tbProps.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tbProps.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbProps.Image = ((System.Drawing.Image)(resources.GetObject("tbProps.Image")));
            this.tbProps.ImageTransparentColor = System.Drawing.Color.Red;
            this.tbProps.Name = "tbProps";
            this.tbProps.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.tbProps.Size = new System.Drawing.Size(36, 36);
            this.tbProps.Text = "Свойства";
            this.tbProps.Click += new System.EventHandler(this.tbProps_Click);
            // 
            // tbEvents
            // 
            this.tbEvents.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbEvents.CheckOnClick = true;
            this.tbEvents.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbEvents.Image = ((System.Drawing.Image)(resources.GetObject("tbEvents.Image")));
            this.tbEvents.ImageTransparentColor = System.Drawing.Color.White;
            this.tbEvents.Name = "tbEvents";
            this.tbEvents.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.tbEvents.Size = new System.Drawing.Size(36, 36);
            this.tbEvents.Text = "События";
            this.tbEvents.Click += new System.EventHandler(this.tbEvents_Click);
            // 
            // ObjLabel
            // 
            this.ObjLabel.Enabled = false;
            this.ObjLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.ObjLabel.Name = "ObjLabel";
            this.ObjLabel.Size = new System.Drawing.Size(55, 36);
            this.ObjLabel.Text = "ObjLabel";
            // 
            // MainType
            // 
            this.MainType.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.MainType.Image = ((System.Drawing.Image)(resources.GetObject("MainType.Image")));
            this.MainType.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.MainType.Name = "MainType";
            this.MainType.Size = new System.Drawing.Size(29, 36);
            this.MainType.Tag = "222";
            this.MainType.Text = "xxx";
            this.MainType.Click += new System.EventHandler(this.MainType_Click);
            // 
            // MoreType
            // 
            this.MoreType.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.MoreType.Image = ((System.Drawing.Image)(resources.GetObject("MoreType.Image")));
            this.MoreType.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.MoreType.Name = "MoreType";
            this.MoreType.Size = new System.Drawing.Size(29, 36);
            this.MoreType.Text = "yyy";
            this.MoreType.Click += new System.EventHandler(this.MoreType_Click);
            // 
            // panelClassTree
            // 
            this.panelClassTree.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelClassTree.Controls.Add(this.classTree);
            this.panelClassTree.Controls.Add(this.tsConfigTree);
            this.panelClassTree.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelClassTree.Location = new System.Drawing.Point(0, 25);
            this.panelClassTree.LookAndFeel.SkinName = "Caramel";
            this.panelClassTree.LookAndFeel.UseDefaultLookAndFeel = false;
            this.panelClassTree.Name = "panelClassTree";
            this.panelClassTree.Size = new System.Drawing.Size(307, 559);
            this.panelClassTree.TabIndex = 13;
            // 
            // splitterControl
            // 
            this.splitterControl.Location = new System.Drawing.Point(307, 25);
            this.splitterControl.Name = "splitterControl";
            this.splitterControl.Size = new System.Drawing.Size(5, 559);
            this.splitterControl.TabIndex = 14;
            this.splitterControl.TabStop = false;
            // 
            // panelPropertyGrid
            // 
            this.panelPropertyGrid.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelPropertyGrid.Controls.Add(this.propertyGridControl);
            this.panelPropertyGrid.Controls.Add(this.toolStrip);
            this.panelPropertyGrid.Controls.Add(this.labelDesciption);
            this.panelPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPropertyGrid.Location = new System.Drawing.Point(312, 25);
            this.panelPropertyGrid.Name = "panelPropertyGrid";
            this.panelPropertyGrid.Size = new System.Drawing.Size(619, 559);
            this.panelPropertyGrid.TabIndex = 15;
            // 
            // labelDesciption
            // 
            this.labelDesciption.AllowHtmlString = true;
            this.labelDesciption.Appearance.Font = new System.Drawing.Font("Tahoma", 10F);
            this.labelDesciption.Appearance.Options.UseFont = true;
            this.labelDesciption.Appearance.Options.UseTextOptions = true;
            this.labelDesciption.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.labelDesciption.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelDesciption.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelDesciption.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.labelDesciption.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelDesciption.Location = new System.Drawing.Point(0, 509);
            this.labelDesciption.MinimumSize = new System.Drawing.Size(0, 50);
            this.labelDesciption.Name = "labelDesciption";
            this.labelDesciption.Size = new System.Drawing.Size(619, 50);
            this.labelDesciption.TabIndex = 15;
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.OnTimerTick);
            // 
            // ConfigControl
            // 
            this.AccessibleName = "ConfigForm";
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelPropertyGrid);
            this.Controls.Add(this.splitterControl);
            this.Controls.Add(this.panelClassTree);
            this.Controls.Add(this.tsConfigMain);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "ConfigControl";
            this.Size = new System.Drawing.Size(931, 584);
            this.OnActivateControl += new ActivateControlEvent(this.ConfigControl_OnActivateControl);
            this.tsConfigMain.ResumeLayout(false);
            this.tsConfigMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.propertyGridControl)).EndInit();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelClassTree)).EndInit();
            this.panelClassTree.ResumeLayout(false);
            this.panelClassTree.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelPropertyGrid)).EndInit();
            this.panelPropertyGrid.ResumeLayout(false);
            this.panelPropertyGrid.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip tsConfigMain;
        private System.Windows.Forms.ToolStripButton btnAbove;
        private System.Windows.Forms.ToolStrip tsConfigTree;
        private DevExpress.XtraVerticalGrid.PropertyGridControl propertyGridControl;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton tbProps;
        private System.Windows.Forms.ToolStripButton tbEvents;
        private ClassTree classTree;
        private DevExpress.XtraEditors.PanelControl panelClassTree;
        private DevExpress.XtraEditors.SplitterControl splitterControl;
        private DevExpress.XtraEditors.PanelControl panelPropertyGrid;
        private DevExpress.XtraEditors.LabelControl labelDesciption;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.ToolStripButton MainType;
        private System.Windows.Forms.ToolStripLabel ObjLabel;
        private System.Windows.Forms.ToolStripButton MoreType;
    }
}
