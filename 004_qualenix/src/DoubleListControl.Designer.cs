namespace qualenix
{
  partial class DoubleListControl
  {
    private System.ComponentModel.IContainer components;
    public CheckBoxControl AvailableTree;
    public CheckBoxControl AssignedTree;
    public DevExpress.XtraEditors.SimpleButton unsetItem;
    public DevExpress.XtraEditors.SimpleButton setItem;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    public System.Windows.Forms.TableLayoutPanel ButtonsCollectionLayoutControl;

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.AvailableTree = new CheckBoxControl();
      this.AssignedTree = new CheckBoxControl();
      this.unsetItem = new DevExpress.XtraEditors.SimpleButton();
      this.setItem = new DevExpress.XtraEditors.SimpleButton();
      this.ButtonsCollectionLayoutControl = new System.Windows.Forms.TableLayoutPanel();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.ButtonsCollectionLayoutControl.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // AvailableTree
      // 
      this.AvailableTree.Appearance.BackColor = System.Drawing.SystemColors.Control;
      this.AvailableTree.Appearance.Options.UseBackColor = true;
      this.AvailableTree.CheckOnSelect = true;
      this.AvailableTree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.AvailableTree.GroupByOwner = false;
      this.AvailableTree.HeaderVisible = true;
      this.AvailableTree.IgnoreSingleLevels = false;
      this.AvailableTree.Location = new System.Drawing.Point(298, 4);
      this.AvailableTree.LookAndFeel.SkinName = "Caramel";
      this.AvailableTree.LookAndFeel.UseDefaultLookAndFeel = false;
      this.AvailableTree.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.AvailableTree.Name = "AvailableTree";
      this.AvailableTree.Padding = new System.Windows.Forms.Padding(5, 5, 5, 0);
      this.AvailableTree.Root = null;
      this.AvailableTree.Service_Visible = false;
      this.AvailableTree.Size = new System.Drawing.Size(239, 305);
      this.AvailableTree.TabIndex = 27;
      this.AvailableTree.UseGroupCheck = false;
      this.AvailableTree.ViewContext = null;
      this.AvailableTree.OnCheck += new SenderOnly(this.AvailableTree_OnCheck);
      // 
      // AssignedTree
      // 
      this.AssignedTree.Appearance.BackColor = System.Drawing.SystemColors.Control;
      this.AssignedTree.Appearance.Options.UseBackColor = true;
      this.AssignedTree.CheckOnSelect = true;
      this.AssignedTree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.AssignedTree.GroupByOwner = false;
      this.AssignedTree.HeaderVisible = true;
      this.AssignedTree.IgnoreSingleLevels = false;
      this.AssignedTree.Location = new System.Drawing.Point(3, 4);
      this.AssignedTree.LookAndFeel.SkinName = "Caramel";
      this.AssignedTree.LookAndFeel.UseDefaultLookAndFeel = false;
      this.AssignedTree.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.AssignedTree.Name = "AssignedTree";
      this.AssignedTree.Padding = new System.Windows.Forms.Padding(5, 5, 5, 0);
      this.AssignedTree.Root = null;
      this.AssignedTree.Service_Visible = false;
      this.AssignedTree.Size = new System.Drawing.Size(239, 305);
      this.AssignedTree.TabIndex = 26;
      this.AssignedTree.UseGroupCheck = false;
      this.AssignedTree.ViewContext = null;
      this.AssignedTree.OnCheck += new SenderOnly(this.AssignedTree_OnCheck);
      // 
      // unsetItem
      // 
      this.unsetItem.AllowFocus = false;
      this.unsetItem.Dock = System.Windows.Forms.DockStyle.Fill;
      this.unsetItem.ImageOptions.Image = global::qualenix.Properties.Resources.Right;
      this.unsetItem.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleLeft;
      this.unsetItem.Location = new System.Drawing.Point(3, 53);
      this.unsetItem.Name = "unsetItem";
      this.unsetItem.Size = new System.Drawing.Size(38, 44);
      this.unsetItem.TabIndex = 22;
      this.unsetItem.Click += new System.EventHandler(this.unsetItem_Click);
      // 
      // setItem
      // 
      this.setItem.AllowFocus = false;
      this.setItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.setItem.Dock = System.Windows.Forms.DockStyle.Fill;
      this.setItem.ImageOptions.Image = global::qualenix.Properties.Resources.Left;
      this.setItem.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleLeft;
      this.setItem.Location = new System.Drawing.Point(3, 3);
      this.setItem.Name = "setItem";
      this.setItem.Size = new System.Drawing.Size(38, 44);
      this.setItem.TabIndex = 21;
      this.setItem.Click += new System.EventHandler(this.setItem_Click);
      // 
      // ButtonsCollectionLayoutControl
      // 
      this.ButtonsCollectionLayoutControl.ColumnCount = 1;
      this.ButtonsCollectionLayoutControl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.ButtonsCollectionLayoutControl.Controls.Add(this.unsetItem, 0, 1);
      this.ButtonsCollectionLayoutControl.Controls.Add(this.setItem, 0, 0);
      this.ButtonsCollectionLayoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ButtonsCollectionLayoutControl.Location = new System.Drawing.Point(248, 3);
      this.ButtonsCollectionLayoutControl.Name = "ButtonsCollectionLayoutControl";
      this.ButtonsCollectionLayoutControl.RowCount = 3;
      this.ButtonsCollectionLayoutControl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
      this.ButtonsCollectionLayoutControl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
      this.ButtonsCollectionLayoutControl.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.ButtonsCollectionLayoutControl.Size = new System.Drawing.Size(44, 307);
      this.ButtonsCollectionLayoutControl.TabIndex = 23;
      // 
      // tableLayoutPanel2
      // 
      this.tableLayoutPanel2.ColumnCount = 3;
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel2.Controls.Add(this.AssignedTree, 0, 0);
      this.tableLayoutPanel2.Controls.Add(this.AvailableTree, 2, 0);
      this.tableLayoutPanel2.Controls.Add(this.ButtonsCollectionLayoutControl, 1, 0);
      this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      this.tableLayoutPanel2.RowCount = 1;
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel2.Size = new System.Drawing.Size(540, 313);
      this.tableLayoutPanel2.TabIndex = 25;
      // 
      // DoubleListControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tableLayoutPanel2);
      this.LookAndFeel.SkinName = "Caramel";
      this.LookAndFeel.UseDefaultLookAndFeel = false;
      this.MinimumSize = new System.Drawing.Size(200, 100);
      this.Name = "DoubleListControl";
      this.Size = new System.Drawing.Size(540, 313);
      this.SizeChanged += new System.EventHandler(this.DoubleListControl_SizeChanged);
      this.ButtonsCollectionLayoutControl.ResumeLayout(false);
      this.tableLayoutPanel2.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
