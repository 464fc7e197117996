namespace qualenix
{
    partial class WidgetControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenu;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WidgetControl));
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.noneToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.leftToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.rightToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.topToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.fillToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.frontToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.backToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnPosition = new System.Windows.Forms.ToolStripDropDownButton();
            this.noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.leftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.topToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fillToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.frontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bacToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainBar = new System.Windows.Forms.ToolStrip();
            this.btnClose = new System.Windows.Forms.ToolStripButton();
            this.btnView = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripLabel();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.contextMenu.SuspendLayout();
            this.mainBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem1,
            this.leftToolStripMenuItem1,
            this.rightToolStripMenuItem1,
            this.topToolStripMenuItem1,
            this.bottomToolStripMenuItem1,
            this.fillToolStripMenuItem1,
            this.toolStripSeparator2,
            this.frontToolStripMenuItem1,
            this.backToolStripMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(115, 186);
            this.contextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnPosition_DropDownItemClicked);
            // 
            // noneToolStripMenuItem1
            // 
            this.noneToolStripMenuItem1.Name = "noneToolStripMenuItem1";
            this.noneToolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.noneToolStripMenuItem1.Text = "None";
            // 
            // leftToolStripMenuItem1
            // 
            this.leftToolStripMenuItem1.Name = "leftToolStripMenuItem1";
            this.leftToolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.leftToolStripMenuItem1.Text = "Left";
            // 
            // rightToolStripMenuItem1
            // 
            this.rightToolStripMenuItem1.Name = "rightToolStripMenuItem1";
            this.rightToolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.rightToolStripMenuItem1.Text = "Right";
            // 
            // topToolStripMenuItem1
            // 
            this.topToolStripMenuItem1.Name = "topToolStripMenuItem1";
            this.topToolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.topToolStripMenuItem1.Text = "Top";
            // 
            // bottomToolStripMenuItem1
            // 
            this.bottomToolStripMenuItem1.Name = "bottomToolStripMenuItem1";
            this.bottomToolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.bottomToolStripMenuItem1.Text = "Bottom";
            // 
            // fillToolStripMenuItem1
            // 
            this.fillToolStripMenuItem1.Name = "fillToolStripMenuItem1";
            this.fillToolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.fillToolStripMenuItem1.Text = "Fill";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(111, 6);
            // 
            // frontToolStripMenuItem1
            // 
            this.frontToolStripMenuItem1.Name = "frontToolStripMenuItem1";
            this.frontToolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.frontToolStripMenuItem1.Text = "Front";
            // 
            // backToolStripMenuItem
            // 
            this.backToolStripMenuItem.Name = "backToolStripMenuItem";
            this.backToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.backToolStripMenuItem.Text = "Back";
            // 
            // btnPosition
            // 
            this.btnPosition.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnPosition.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem,
            this.leftToolStripMenuItem,
            this.rightToolStripMenuItem,
            this.topToolStripMenuItem,
            this.bottomToolStripMenuItem,
            this.fillToolStripMenuItem,
            this.toolStripSeparator1,
            this.frontToolStripMenuItem,
            this.bacToolStripMenuItem});
            this.btnPosition.Name = "btnPosition";
            this.btnPosition.Size = new System.Drawing.Size(85, 22);
            this.btnPosition.Text = "Положение";
            this.btnPosition.Visible = false;
            this.btnPosition.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnPosition_DropDownItemClicked);
            // 
            // noneToolStripMenuItem
            // 
            this.noneToolStripMenuItem.Name = "noneToolStripMenuItem";
            this.noneToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.noneToolStripMenuItem.Text = "None";
            // 
            // leftToolStripMenuItem
            // 
            this.leftToolStripMenuItem.Name = "leftToolStripMenuItem";
            this.leftToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.leftToolStripMenuItem.Text = "Left";
            // 
            // rightToolStripMenuItem
            // 
            this.rightToolStripMenuItem.Name = "rightToolStripMenuItem";
            this.rightToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.rightToolStripMenuItem.Text = "Right";
            // 
            // topToolStripMenuItem
            // 
            this.topToolStripMenuItem.Name = "topToolStripMenuItem";
            this.topToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.topToolStripMenuItem.Text = "Top";
            // 
            // bottomToolStripMenuItem
            // 
            this.bottomToolStripMenuItem.Name = "bottomToolStripMenuItem";
            this.bottomToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.bottomToolStripMenuItem.Text = "Bottom";
            // 
            // fillToolStripMenuItem
            // 
            this.fillToolStripMenuItem.Name = "fillToolStripMenuItem";
            this.fillToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.fillToolStripMenuItem.Text = "Fill";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(111, 6);
            // 
            // frontToolStripMenuItem
            // 
            this.frontToolStripMenuItem.Name = "frontToolStripMenuItem";
            this.frontToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.frontToolStripMenuItem.Text = "Front";
            // 
            // bacToolStripMenuItem
            // 
            this.bacToolStripMenuItem.Name = "bacToolStripMenuItem";
            this.bacToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
            this.bacToolStripMenuItem.Text = "Back";
            // 
            // mainBar
            // 
            this.mainBar.BackColor = System.Drawing.Color.Transparent;
            this.mainBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mainBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClose,
            this.btnView,
            this.toolStripButton1,
            this.btnPosition});
            this.mainBar.Location = new System.Drawing.Point(5, 5);
            this.mainBar.Name = "mainBar";
            this.mainBar.Size = new System.Drawing.Size(447, 25);
            this.mainBar.TabIndex = 2;
            this.mainBar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mainBar_MouseDown);
            // 
            // btnClose
            // 
            this.btnClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnClose.ForeColor = System.Drawing.Color.White;
            this.btnClose.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.Image")));
            this.btnClose.ImageTransparentColor = System.Drawing.Color.Olive;
            this.btnClose.Name = "btnClose";
            this.btnClose.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnClose.Size = new System.Drawing.Size(23, 22);
            this.btnClose.Click += new System.EventHandler(this.itemDelete_Click);
            // 
            // btnView
            // 
            this.btnView.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnView.ForeColor = System.Drawing.Color.Black;
            this.btnView.Name = "btnView";
            this.btnView.Size = new System.Drawing.Size(40, 22);
            this.btnView.Text = "Вид";
            this.btnView.DropDownOpening += new System.EventHandler(this.btnView_DropDownOpening);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(0, 22);
            // 
            // label1
            // 
            this.label1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new System.Drawing.Point(5, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Имя виджета";
            // 
            // WidgetControl
            // 
            this.AllowDrop = true;
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.ForeColor = System.Drawing.Color.Black;
            this.Appearance.Options.UseBackColor = true;
            this.Appearance.Options.UseForeColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ContextMenuStrip = this.contextMenu;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mainBar);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.MinimumSize = new System.Drawing.Size(100, 50);
            this.Name = "WidgetControl";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(457, 172);
            this.Load += new System.EventHandler(this.WidgetControl_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.WidgetControl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.WidgetControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.WidgetControl_MouseUp);
            this.contextMenu.ResumeLayout(false);
            this.mainBar.ResumeLayout(false);
            this.mainBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.ToolStrip mainBar;
        private System.Windows.Forms.ToolStripDropDownButton btnView;
        private System.Windows.Forms.ToolStripLabel toolStripButton1;
        private System.Windows.Forms.ToolStripMenuItem noneToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem leftToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem rightToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem topToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem bottomToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem fillToolStripMenuItem1;
        private System.Windows.Forms.ToolStripDropDownButton btnPosition;
        private System.Windows.Forms.ToolStripMenuItem noneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem leftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem topToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bottomToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fillToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem frontToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bacToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem frontToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem backToolStripMenuItem;
        private DevExpress.XtraEditors.LabelControl label1;
        private System.Windows.Forms.ToolStripButton btnClose;
    }
}
