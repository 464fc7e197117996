namespace qualenix.controls
{
	partial class FindInBaseControl
	{
		/// <summary>
		/// Требуется переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Код, автоматически созданный конструктором компонентов

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindInBaseControl));
			this.checkBoxControl1 = new qualenix.CheckBoxControl();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.textEdit1 = new DevExpress.XtraEditors.TextEdit();
			this.btnUp = new DevExpress.XtraEditors.SimpleButton();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.btnFind = new DevExpress.XtraEditors.SimpleButton();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// checkBoxControl1
			// 
			this.checkBoxControl1.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.checkBoxControl1.Appearance.Options.UseBackColor = true;
			this.checkBoxControl1.CheckOnSelect = true;
			this.checkBoxControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.checkBoxControl1.GroupByOwner = true;
			this.checkBoxControl1.IgnoreSingleLevels = true;
			this.checkBoxControl1.Location = new System.Drawing.Point(0, 64);
			this.checkBoxControl1.LookAndFeel.SkinName = "Caramel";
			this.checkBoxControl1.LookAndFeel.UseDefaultLookAndFeel = false;
			this.checkBoxControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.checkBoxControl1.Name = "checkBoxControl1";
			this.checkBoxControl1.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.checkBoxControl1.Root = null;
			this.checkBoxControl1.Service_Visible = false;
			this.checkBoxControl1.Size = new System.Drawing.Size(454, 314);
			this.checkBoxControl1.TabIndex = 3;
			this.checkBoxControl1.TabStop = true;
			this.checkBoxControl1.UseGroupCheck = true;
			this.checkBoxControl1.ViewContext = null;
			this.checkBoxControl1.OnCheck += new qualenix.SenderOnly(this.checkBoxControl1_OnCheck);
			this.checkBoxControl1.OnSelect += new qualenix.SenderOnly(this.checkBoxControl1_OnSelect);
			this.checkBoxControl1.OnItemDoubleClick += new qualenix.ItemEvent(this.checkBoxControl1_OnItemDoubleClick);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Controls.Add(this.textEdit1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.btnUp, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.labelControl1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.btnFind, 1, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(454, 64);
			this.tableLayoutPanel1.TabIndex = 10;
			// 
			// textEdit1
			// 
			this.textEdit1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEdit1.Location = new System.Drawing.Point(3, 35);
			this.textEdit1.Name = "textEdit1";
			this.textEdit1.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 12F);
			this.textEdit1.Properties.Appearance.Options.UseFont = true;
			this.textEdit1.Properties.EditValueChangedDelay = 300;
			this.textEdit1.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Delayed;
			this.textEdit1.Properties.LookAndFeel.SkinName = "Caramel";
			this.textEdit1.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
			this.textEdit1.Properties.NullText = "Поиск...";
			this.textEdit1.Size = new System.Drawing.Size(418, 26);
			this.textEdit1.TabIndex = 9;
			this.textEdit1.EditValueChanged += new System.EventHandler(this.textEdit1_TextChanged);
			this.textEdit1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textEdit1_KeyDown_1);
			// 
			// btnUp
			// 
			this.btnUp.AllowFocus = false;
			this.btnUp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnUp.Image = global::qualenix.Properties.Resources.Up1;
			this.btnUp.Location = new System.Drawing.Point(427, 3);
			this.btnUp.Name = "btnUp";
			this.btnUp.Size = new System.Drawing.Size(24, 26);
			this.btnUp.TabIndex = 10;
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// labelControl1
			// 
			this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelControl1.Location = new System.Drawing.Point(3, 3);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(418, 26);
			this.labelControl1.TabIndex = 12;
			this.labelControl1.Text = "labelControl1";
			// 
			// btnFind
			// 
			this.btnFind.BackgroundImage = global::qualenix.Properties.Resources.lense_32_0;
			this.btnFind.Image = ((System.Drawing.Image)(resources.GetObject("btnFind.Image")));
			this.btnFind.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
			this.btnFind.Location = new System.Drawing.Point(427, 35);
			this.btnFind.Name = "btnFind";
			this.btnFind.Size = new System.Drawing.Size(24, 26);
			this.btnFind.TabIndex = 13;
			this.btnFind.Click += new System.EventHandler(this.simpleButton1_Click);
			// 
			// FindInBaseControl
			// 
			this.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.Appearance.Options.UseBackColor = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBoxControl1);
			this.Controls.Add(this.tableLayoutPanel1);
			this.LookAndFeel.SkinName = "Caramel";
			this.LookAndFeel.UseDefaultLookAndFeel = false;
			this.Name = "FindInBaseControl";
			this.Size = new System.Drawing.Size(454, 378);
			this.VisibleChanged += new System.EventHandler(this.CreateClassControl_VisibleChanged);
			this.OnActivateControl += new qualenix.ActivateControlEvent(this.CreateClassControl_OnActivateControl);
			this.Resize += new System.EventHandler(this.CreateClassControl_Resize);
			this.tableLayoutPanel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private CheckBoxControl checkBoxControl1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private DevExpress.XtraEditors.SimpleButton btnUp;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.TextEdit textEdit1;
		private DevExpress.XtraEditors.SimpleButton btnFind;

		#endregion
	}
}
