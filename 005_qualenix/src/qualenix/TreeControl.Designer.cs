namespace qualenix
{
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;
	using DevExpress.XtraBars;
	using DevExpress.XtraTreeList.Columns;
	using DevExpress.XtraTreeList.Nodes;
	using DevExpress.XtraTreeList.ViewInfo;
	using DevExpress.XtraVerticalGrid.Events;
	using DevExpress.XtraVerticalGrid.Rows;

	#region TreeControl object
	public partial class TreeControl : DataSetViewControl
	{
		private DevExpress.XtraTreeList.TreeList treeList;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripMain;
		private System.Windows.Forms.ToolStripMenuItem tsmiPrint;
		private System.Windows.Forms.ToolStripMenuItem tsmiUp;
		private System.Windows.Forms.ToolStripMenuItem tsmiExpand;
		private System.Windows.Forms.ToolStripSeparator cmSeparator;
		private System.Windows.Forms.ToolStripMenuItem tsmiExportInXLS;
		private System.Windows.Forms.ToolStripMenuItem tsmiView;
		private System.Windows.Forms.ToolStripMenuItem tsmiSaveForAll;
		private System.Windows.Forms.ToolStripMenuItem tsmiParameters;
		private System.Windows.Forms.ToolStrip toolStripMain;
		private System.Windows.Forms.ToolStripSeparator tsSeparator;
		private System.Windows.Forms.ToolStripButton tbFind;
		private System.Windows.Forms.ToolStripButton tbUp;
		private System.Windows.Forms.ToolStripButton tbExpand;
		private System.Windows.Forms.ToolStripButton tbCollapse;
		private System.Windows.Forms.Timer timerReload;
		private DevExpress.XtraEditors.PanelControl pnlFilter;
		private System.Windows.Forms.Label lbFilter;
		private DevExpress.XtraEditors.SimpleButton btnBackFilter;
		private DevExpress.XtraEditors.SimpleButton btnCloseFilter;
		private System.Windows.Forms.Label lbCancelFilter;
		private System.Windows.Forms.ToolStripMenuItem tsmiSearch;

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.treeList = new DevExpress.XtraTreeList.TreeList();
			this.contextMenuStripMain = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmiPrint = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiExpand = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiUp = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiExportInXLS = new System.Windows.Forms.ToolStripMenuItem();
			this.cmSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.tsmiView = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiParameters = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiSaveForAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSearch = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMain = new System.Windows.Forms.ToolStrip();
			this.tsSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.tbFind = new System.Windows.Forms.ToolStripButton();
			this.tbUp = new System.Windows.Forms.ToolStripButton();
			this.tbExpand = new System.Windows.Forms.ToolStripButton();
			this.tbCollapse = new System.Windows.Forms.ToolStripButton();
			this.timerReload = new System.Windows.Forms.Timer(this.components);
			this.pnlFilter = new DevExpress.XtraEditors.PanelControl();
			this.lbFilter = new System.Windows.Forms.Label();
			this.btnBackFilter = new DevExpress.XtraEditors.SimpleButton();
			this.lbCancelFilter = new System.Windows.Forms.Label();
			this.btnCloseFilter = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
			this.contextMenuStripMain.SuspendLayout();
			this.toolStripMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pnlFilter)).BeginInit();
			this.pnlFilter.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeList
			// 
			this.treeList.AllowDrop = true;
			this.treeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.treeList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeList.KeyFieldName = "oid";
			this.treeList.Location = new System.Drawing.Point(0, 25);
			this.treeList.LookAndFeel.SkinName = "Caramel";
			this.treeList.LookAndFeel.UseDefaultLookAndFeel = false;
			this.treeList.Name = "treeList";
			this.treeList.OptionsBehavior.AllowExpandOnDblClick = false;
			this.treeList.OptionsBehavior.AllowIncrementalSearch = true;
			this.treeList.OptionsBehavior.AutoNodeHeight = false;
			this.treeList.OptionsDragAndDrop.DragNodesMode = DevExpress.XtraTreeList.DragNodesMode.Multiple;
			this.treeList.OptionsBehavior.EnableFiltering = true;
			this.treeList.OptionsSelection.MultiSelect = true;
			this.treeList.OptionsView.AutoWidth = false;
			this.treeList.OptionsView.ShowSummaryFooter = true;
			this.treeList.ParentFieldName = "p";
			this.treeList.PreviewFieldName = "name";
			this.treeList.Size = new System.Drawing.Size(646, 376);
			this.treeList.TabIndex = 0;
			this.treeList.CustomDrawNodeIndicator += new DevExpress.XtraTreeList.CustomDrawNodeIndicatorEventHandler(this.OnTreeListCustomDrawNodeIndicator);
			this.treeList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeListMouseDown);
			this.treeList.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.OnTreeListCustomDrawNodeCell);
			this.treeList.SelectionChanged += new System.EventHandler(this.OnTreeListSelectionChanged);
			this.treeList.DragOver += new System.Windows.Forms.DragEventHandler(this.OnTreeListDragOver);
			this.treeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.OnTreeListFocusedNodeChanged);
			this.treeList.BeforeDragNode += new DevExpress.XtraTreeList.BeforeDragNodeEventHandler(this.OnTreeListBeforeDragNode);
			this.treeList.DoubleClick += new System.EventHandler(this.OnTreeListDoubleClick);
			this.treeList.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnTreeListDragDrop);
			// 
			// contextMenuStripMain
			// 
			this.contextMenuStripMain.Items.AddRange(new ToolStripItem[] 
            {
			    this.tsmiPrint,
			    this.tsmiExpand,
			    this.tsmiUp,
			    this.tsmiExportInXLS,
			    this.cmSeparator,
			    this.tsmiView,
                this.tsmiSearch});
			this.contextMenuStripMain.Name = "contextMenuStripMain";
			this.contextMenuStripMain.Size = new System.Drawing.Size(239, 98);
			this.contextMenuStripMain.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuStripMainOpening);
			// 
			// tsmiPrint
			// 
			this.tsmiPrint.Image = Images.getImage(16, Icons.C_PRINTER);
			this.tsmiPrint.ImageTransparentColor = System.Drawing.Color.Fuchsia;
			this.tsmiPrint.Name = "tsmiPrint";
			this.tsmiPrint.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.P)));
			this.tsmiPrint.Size = new System.Drawing.Size(238, 22);
			this.tsmiPrint.Text = "Печать выборки";
			this.tsmiPrint.Click += new System.EventHandler(this.OnPrintClick);
			// 
			// tsmiExpand
			// 
			this.tsmiExpand.Image = Images.getImage(16, Icons.C_TREE);
			this.tsmiExpand.ImageTransparentColor = System.Drawing.Color.Fuchsia;
			this.tsmiExpand.Name = "tsmiExpand";
			this.tsmiExpand.Size = new System.Drawing.Size(238, 22);
			this.tsmiExpand.Text = "Развернуть все";
			this.tsmiExpand.Click += new System.EventHandler(this.OnExpandClick);
			// 
			// tsmiUp
			// 
			this.tsmiUp.Image = Images.getImage(16, Icons.C_ARROW_NW);
			this.tsmiUp.ImageTransparentColor = System.Drawing.Color.Fuchsia;
			this.tsmiUp.Name = "tsmiUp";
			this.tsmiUp.Size = new System.Drawing.Size(238, 22);
			this.tsmiUp.Text = "Уровень вверх";
			this.tsmiUp.Click += new System.EventHandler(this.OnUpClick);
			// 
			// tsmiExportInXLS
			// 
			this.tsmiExportInXLS.Image = Images.getImage(16, Icons.C_SHEET_SHOW_ALL_DATA);
			this.tsmiExportInXLS.Name = "экспортВXLSToolStripMenuItem";
			this.tsmiExportInXLS.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
			this.tsmiExportInXLS.Size = new System.Drawing.Size(238, 22);
			this.tsmiExportInXLS.Text = "Экспорт в XLS";
			this.tsmiExportInXLS.Click += new System.EventHandler(this.OnExportInXLSClick);
			// 
			// cmSeparator
			// 
			this.cmSeparator.Name = "cmSeparator";
			this.cmSeparator.Size = new System.Drawing.Size(235, 6);
			// 
			// tsmiView
			// 
			this.tsmiView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			    this.tsmiParameters,
			    this.tsmiSaveForAll});
			this.tsmiView.Image = Images.getImage(16, Icons.C_TREE);
			this.tsmiView.ImageTransparentColor = System.Drawing.Color.Olive;
			this.tsmiView.Name = "tsmiView";
			this.tsmiView.Size = new System.Drawing.Size(238, 22);
			this.tsmiView.Text = "Вид";
			// 
			// tsmiParameters
			// 
			this.tsmiParameters.Image = Images.getImage(16, Icons.C_INSPECTORNODE);
			this.tsmiParameters.ImageTransparentColor = System.Drawing.Color.Olive;
			this.tsmiParameters.Name = "tsmiParameters";
			this.tsmiParameters.Size = new System.Drawing.Size(202, 22);
			this.tsmiParameters.Text = "Параметры...";
			this.tsmiParameters.Click += new System.EventHandler(this.OnParametersClick);
			// 
			// tsmiSaveForAll
			// 
			this.tsmiSaveForAll.Image = Images.getImage(16, Icons.C_SAVE);
			this.tsmiSaveForAll.Name = "tsmiSaveForAll";
			this.tsmiSaveForAll.Size = new System.Drawing.Size(202, 22);
			this.tsmiSaveForAll.Text = "Сохранить вид для всех";
			this.tsmiSaveForAll.Click += new System.EventHandler(this.OnSaveForAllClick);
            // 
            // tsmiSearch
            // 
            this.tsmiSearch.Image = Images.getImage(16, Icons.C_TXTBOX_REDUCED);
            this.tsmiSearch.Name = "tsmiSearch";
            this.tsmiSearch.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.tsmiSearch.Size = new System.Drawing.Size(238, 22);
            this.tsmiSearch.Text = "Поиск";
            this.tsmiSearch.Click += new System.EventHandler(this.OnFindClick);
			// 
			// toolStripMain
			// 
			this.toolStripMain.BackColor = System.Drawing.Color.Transparent;
			this.toolStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			    this.tsSeparator,
			    this.tbUp,
			    this.tbExpand,
			    this.tbCollapse,
			    this.tbFind});
			this.toolStripMain.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.toolStripMain.Location = new System.Drawing.Point(0, 0);
			this.toolStripMain.Name = "toolStrip1";
			this.toolStripMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStripMain.Size = new System.Drawing.Size(646, 25);
			this.toolStripMain.TabIndex = 36;
			this.toolStripMain.Text = "toolStripMain";
			// 
			// tsSeparator
			// 
			this.tsSeparator.Name = "tsSeparator";
			this.tsSeparator.Size = new System.Drawing.Size(6, 25);
			// 
			// tbFind
			// 
			this.tbFind.Image = Images.getImage(16, Icons.C_TXTBOX_REDUCED);
			this.tbFind.ImageTransparentColor = System.Drawing.Color.White;
			this.tbFind.Name = "tbFind";
			this.tbFind.Size = new System.Drawing.Size(62, 22);
			this.tbFind.Text = "Поиск";
			this.tbFind.ToolTipText = "Поиск по содержимому объектов";
			this.tbFind.Click += new System.EventHandler(this.OnFindClick);
			// 
			// tbUp
			// 
			this.tbUp.Image = Images.getImage(16, Icons.C_ARROW_NW);
			this.tbUp.ImageTransparentColor = System.Drawing.Color.White;
			this.tbUp.Name = "tbUp";
			this.tbUp.Size = new System.Drawing.Size(62, 22);
			this.tbUp.Text = "Уровень вверх";
			this.tbUp.ToolTipText = "Перейти на уровень выше";
			this.tbUp.Click += new System.EventHandler(this.OnUpClick);
			// 
			// tbExpand
			// 
			this.tbExpand.Image = Images.getImage(16, Icons.C_TREE);
			this.tbExpand.ImageTransparentColor = System.Drawing.Color.White;
			this.tbExpand.Name = "tbExpand";
			this.tbExpand.Size = new System.Drawing.Size(62, 22);
			this.tbExpand.Text = "Развернуть все";
			this.tbExpand.ToolTipText = "Развернуть все ветви дерева";
			this.tbExpand.Click += new System.EventHandler(this.OnExpandClick);
			// 
			// tbCollapse
			// 
			this.tbCollapse.Image = Images.getImage(16, Icons.C_TREE);
			this.tbCollapse.ImageTransparentColor = System.Drawing.Color.White;
			this.tbCollapse.Name = "tbCollapse";
			this.tbCollapse.Size = new System.Drawing.Size(62, 22);
			this.tbCollapse.Text = "Свернуть все";
			this.tbCollapse.ToolTipText = "Свернуть все ветви дерева";
			this.tbCollapse.Click += new System.EventHandler(this.OnCollapseClick);
			// 
			// timerReload
			// 
			this.timerReload.Interval = 200;
			this.timerReload.Tick += new System.EventHandler(this.OnTimerReloadTick);
			// 
			// pnlFilter
			// 
			this.pnlFilter.Controls.Add(this.lbFilter);
			this.pnlFilter.Controls.Add(this.btnBackFilter);
			this.pnlFilter.Controls.Add(this.lbCancelFilter);
			this.pnlFilter.Controls.Add(this.btnCloseFilter);
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlFilter.Location = new System.Drawing.Point(0, 401);
			this.pnlFilter.LookAndFeel.SkinName = "Caramel";
			this.pnlFilter.LookAndFeel.UseDefaultLookAndFeel = false;
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(646, 21);
			this.pnlFilter.TabIndex = 38;
			this.pnlFilter.Visible = false;
			// 
			// lbFilter
			// 
			this.lbFilter.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
			this.lbFilter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbFilter.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lbFilter.ForeColor = System.Drawing.Color.Black;
			this.lbFilter.Location = new System.Drawing.Point(20, 2);
			this.lbFilter.Name = "lbFilter";
			this.lbFilter.Padding = new System.Windows.Forms.Padding(4, 1, 1, 1);
			this.lbFilter.Size = new System.Drawing.Size(530, 17);
			this.lbFilter.TabIndex = 37;
			this.lbFilter.Text = "Фильтр";
			// 
			// btnBackFilter
			// 
			this.btnBackFilter.AllowFocus = false;
			this.btnBackFilter.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnBackFilter.Dock = System.Windows.Forms.DockStyle.Left;
			this.btnBackFilter.Image = Images.getImage(16, Icons.C_ARROW_LEFT);
			this.btnBackFilter.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
			this.btnBackFilter.Location = new System.Drawing.Point(2, 2);
			this.btnBackFilter.LookAndFeel.SkinName = "Caramel";
			this.btnBackFilter.LookAndFeel.UseDefaultLookAndFeel = false;
			this.btnBackFilter.Name = "btnBackFilter";
			this.btnBackFilter.Size = new System.Drawing.Size(18, 17);
			this.btnBackFilter.TabIndex = 38;
			this.btnBackFilter.Click += new System.EventHandler(this.OnBackFilterClick);
			// 
			// lbCancelFilter
			// 
			this.lbCancelFilter.AutoSize = true;
			this.lbCancelFilter.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
			this.lbCancelFilter.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lbCancelFilter.Dock = System.Windows.Forms.DockStyle.Right;
			this.lbCancelFilter.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lbCancelFilter.ForeColor = System.Drawing.Color.Black;
			this.lbCancelFilter.Location = new System.Drawing.Point(550, 2);
			this.lbCancelFilter.Name = "lbCancelFilter";
			this.lbCancelFilter.Padding = new System.Windows.Forms.Padding(2);
			this.lbCancelFilter.Size = new System.Drawing.Size(76, 17);
			this.lbCancelFilter.TabIndex = 40;
			this.lbCancelFilter.Text = "Отмена (Esc)";
			// 
			// btnCloseFilter
			// 
			this.btnCloseFilter.AllowFocus = false;
			this.btnCloseFilter.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCloseFilter.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnCloseFilter.Image = Images.getImage(16, Icons.C_DELETE);
			this.btnCloseFilter.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
			this.btnCloseFilter.Location = new System.Drawing.Point(626, 2);
			this.btnCloseFilter.LookAndFeel.SkinName = "Caramel";
			this.btnCloseFilter.LookAndFeel.UseDefaultLookAndFeel = false;
			this.btnCloseFilter.Name = "btnCloseFilter";
			this.btnCloseFilter.Size = new System.Drawing.Size(18, 17);
			this.btnCloseFilter.TabIndex = 39;
			this.btnCloseFilter.Click += new System.EventHandler(this.btnCloseFilter_Click);
			// 
			// qualenix.TreeControl
			// 
			this.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.Appearance.Options.UseBackColor = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ContextMenuStrip = this.contextMenuStripMain;
			this.Controls.Add(this.treeList);
			this.Controls.Add(this.toolStripMain);
			this.Controls.Add(this.pnlFilter);
			this.LookAndFeel.SkinName = "Caramel";
			this.LookAndFeel.UseDefaultLookAndFeel = false;
			this.Name = "TreeControl";
			this.Size = new System.Drawing.Size(646, 422);
			this.VisibleChanged += new System.EventHandler(this.TreeControl_VisibleChanged);
			this.OnChangePack += new PackEvent(this.TreeControl_OnChangePack);
			this.OnActivateControl += new ActivateControlEvent(this.TreeControl_OnActivateControl);
			this.Controls.SetChildIndex(this.pnlFilter, 0);
			this.Controls.SetChildIndex(this.toolStripMain, 0);
			this.Controls.SetChildIndex(this.treeList, 0);
			((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
			this.contextMenuStripMain.ResumeLayout(false);
			this.toolStripMain.ResumeLayout(false);
			this.toolStripMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pnlFilter)).EndInit();
			this.pnlFilter.ResumeLayout(false);
			this.pnlFilter.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
	#endregion
}
