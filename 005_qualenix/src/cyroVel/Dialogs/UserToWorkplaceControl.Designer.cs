using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using qualenix;

namespace cyroVel.Dialogs
{
	partial class UserToWorkplaceControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        #region Component Designer generated code

		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
		private BarManager usersBarManager;
		private qualenix.CheckBoxControl usersList;
		private qualenix.CheckBoxControl wokplacesList;
		private DevExpress.XtraWaitForm.ProgressPanel progressPanel;
		private Bar usersToolBar;
		private BarDockControl barDockTop;
		private BarDockControl barDockBotom;
		private BarDockControl barDockLeft;
		private BarDockControl barDockRight;
		private BarHeaderItem biHeader;
		private BarButtonItem bbiUp;
		private BarButtonItem bbiDown;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
			splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
			usersList = new CheckBoxControl();
			wokplacesList = new CheckBoxControl();
			progressPanel = new DevExpress.XtraWaitForm.ProgressPanel();
			barDockLeft = new DevExpress.XtraBars.BarDockControl();
			usersBarManager = new DevExpress.XtraBars.BarManager(components);
			usersToolBar = new DevExpress.XtraBars.Bar();
			biHeader = new DevExpress.XtraBars.BarHeaderItem();
			bbiUp = new DevExpress.XtraBars.BarButtonItem();
			bbiDown = new DevExpress.XtraBars.BarButtonItem();
			barDockTop = new DevExpress.XtraBars.BarDockControl();
			barDockBotom = new DevExpress.XtraBars.BarDockControl();
			barDockRight = new DevExpress.XtraBars.BarDockControl();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
			this.splitContainerControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.usersBarManager)).BeginInit();
			this.SuspendLayout();
			// 
			// splitContainerControl
			// 
			this.splitContainerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerControl.Location = new System.Drawing.Point(0, 24);
			this.splitContainerControl.Name = "splitContainerControl";
			// 
			// splitContainerControl.Panel1
			// 
			this.splitContainerControl.Panel1.Controls.Add(this.usersList);
			// 
			// splitContainerControl.Panel2
			// 
			this.splitContainerControl.Panel2.Controls.Add(this.progressPanel);
			this.splitContainerControl.Panel2.Controls.Add(this.wokplacesList);
			this.splitContainerControl.Size = new System.Drawing.Size(800, 576);
			this.splitContainerControl.SplitterPosition = 350;
			this.splitContainerControl.TabIndex = 0;
			// 
			// usersList
			// 
			this.usersList.CheckMode = true;
			this.usersList.CheckOnSelect = true;
			this.usersList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.usersList.GroupByOwner = true;
			this.usersList.HeaderVisible = true;
			this.usersList.IgnoreSingleLevels = false;
			this.usersList.Location = new System.Drawing.Point(0, 0);
			this.usersList.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.usersList.Name = "usersList";
			this.usersList.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.usersList.Root = null;
			this.usersList.Service_Visible = false;
			this.usersList.Size = new System.Drawing.Size(200, 576);
			this.usersList.TabIndex = 0;
			this.usersList.UseGroupCheck = false;
			this.usersList.ViewContext = null;
			this.usersList.OnSelect += new SenderOnly(this.UsersList_OnSelect);
			// 
			// wokplacesList
			// 
			this.wokplacesList.AllowIndeterminateCheckState = false;
			this.wokplacesList.AllowRecursiveNodeChecking = false;
			this.wokplacesList.CheckOnSelect = true;
			this.wokplacesList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wokplacesList.GroupByOwner = true;
			this.wokplacesList.HeaderVisible = true;
			this.wokplacesList.HideCheckedOnFilter = true;
			this.wokplacesList.IgnoreSingleLevels = false;
			this.wokplacesList.Location = new System.Drawing.Point(0, 0);
			this.wokplacesList.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.wokplacesList.Name = "wokplacesList";
			this.wokplacesList.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.wokplacesList.Root = null;
			this.wokplacesList.Service_Visible = false;
			this.wokplacesList.Size = new System.Drawing.Size(595, 576);
			this.wokplacesList.TabIndex = 0;
			this.wokplacesList.UseGroupCheck = true;
			this.wokplacesList.ViewContext = null;
			this.wokplacesList.OnCheck += new SenderOnly(this.WokplacesList_OnCheck);
			// 
			// progressPanel
			// 
			this.progressPanel.BarAnimationElementThickness = 2;
			this.progressPanel.Caption = "Пожалуйста, подождите";
			this.progressPanel.ContentAlignment = ContentAlignment.MiddleCenter;
			this.progressPanel.Description = "Идёт загрузка...";
			this.progressPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressPanel.Location = new System.Drawing.Point(0, 0);
			this.progressPanel.Name = "progressPanel";
			this.progressPanel.Size = new System.Drawing.Size(595, 576);
			this.progressPanel.TabIndex = 1;
			this.progressPanel.Visible = false;
			// 
			// barDockLeft
			// 
			this.barDockLeft.CausesValidation = false;
			this.barDockLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.barDockLeft.Location = new System.Drawing.Point(0, 24);
			this.barDockLeft.Manager = this.usersBarManager;
			this.barDockLeft.Size = new System.Drawing.Size(0, 576);
			// 
			// usersBarManager
			// 
			this.usersBarManager.Bars.AddRange(new Bar[] {
            this.usersToolBar});
			this.usersBarManager.DockControls.Add(this.barDockTop);
			this.usersBarManager.DockControls.Add(this.barDockBotom);
			this.usersBarManager.DockControls.Add(this.barDockLeft);
			this.usersBarManager.DockControls.Add(this.barDockRight);
			this.usersBarManager.Form = this;
			this.usersBarManager.Items.AddRange(new BarItem[] {
            this.biHeader,
            this.bbiUp,
            this.bbiDown});
			this.usersBarManager.MainMenu = this.usersToolBar;
			this.usersBarManager.MaxItemId = 4;
			// 
			// usersToolBar
			// 
			this.usersToolBar.BarName = "Custom 2";
			this.usersToolBar.DockCol = 0;
			this.usersToolBar.DockRow = 0;
			this.usersToolBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.usersToolBar.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
            new LinkPersistInfo(this.biHeader),
            new LinkPersistInfo(this.bbiUp, true),
            new LinkPersistInfo(this.bbiDown)});
			this.usersToolBar.OptionsBar.AllowQuickCustomization = false;
			this.usersToolBar.OptionsBar.DrawBorder = false;
			this.usersToolBar.OptionsBar.DrawDragBorder = false;
			this.usersToolBar.OptionsBar.MultiLine = true;
			this.usersToolBar.OptionsBar.UseWholeRow = true;
			this.usersToolBar.Text = "Custom 2";
			// 
			// biHeader
			// 
			this.biHeader.Caption = "1";
			this.biHeader.Id = 1;
			this.biHeader.Name = "biHeader";
			// 
			// bbiUp
			// 
			this.bbiUp.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.bbiUp.Caption = "Вверх";
			this.bbiUp.Id = 2;
			this.bbiUp.ImageOptions.Image = global::cyroVel.Properties.Resources.Up1;
			this.bbiUp.Name = "bbiUp";
			this.bbiUp.ItemClick += new ItemClickEventHandler(this.OnUpClick);
			// 
			// bbiDown
			// 
			this.bbiDown.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
			this.bbiDown.Caption = "Вниз";
			this.bbiDown.Id = 3;
			this.bbiDown.ImageOptions.Image = global::cyroVel.Properties.Resources.Down1;
			this.bbiDown.Name = "bbiDown";
			this.bbiDown.ItemClick += new ItemClickEventHandler(this.OnDownClick);
			// 
			// barDockTop
			// 
			this.barDockTop.CausesValidation = false;
			this.barDockTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockTop.Location = new System.Drawing.Point(0, 0);
			this.barDockTop.Manager = this.usersBarManager;
			this.barDockTop.Size = new System.Drawing.Size(800, 24);
			// 
			// barDockBotom
			// 
			this.barDockBotom.CausesValidation = false;
			this.barDockBotom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barDockBotom.Location = new System.Drawing.Point(0, 600);
			this.barDockBotom.Manager = this.usersBarManager;
			this.barDockBotom.Size = new System.Drawing.Size(800, 0);
			// 
			// barDockRight
			// 
			this.barDockRight.CausesValidation = false;
			this.barDockRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.barDockRight.Location = new System.Drawing.Point(800, 24);
			this.barDockRight.Manager = this.usersBarManager;
			this.barDockRight.Size = new System.Drawing.Size(0, 576);
			// 
			// UserToWorkplaceControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainerControl);
			this.Controls.Add(this.barDockLeft);
			this.Controls.Add(this.barDockRight);
			this.Controls.Add(this.barDockBotom);
			this.Controls.Add(this.barDockTop);
			this.Name = "UserToWorkplaceControl";
			this.Size = new System.Drawing.Size(800, 600);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
			this.splitContainerControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.usersBarManager)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
