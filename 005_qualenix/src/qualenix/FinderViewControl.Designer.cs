namespace qualenix
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;

    partial class FinderViewControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components;

        private ContextMenuStrip contextMenuEmpty;
        private GridControl gridControl1;
        private ToolStrip toolStripSearch;
        private ToolStripTextBox tsTextBoxFind;
        private ToolStripButton btSearch;
        private ToolStripSeparator toolStripSeparator1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuEmpty = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSearch = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsTextBoxFind = new System.Windows.Forms.ToolStripTextBox();
            this.btSearch = new System.Windows.Forms.ToolStripButton();
            this.gridControl1 = new GridControl();
            this.toolStripSearch.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuEmpty
            // 
            this.contextMenuEmpty.Enabled = false;
            this.contextMenuEmpty.Name = "contextMenuEmpty";
            this.contextMenuEmpty.Size = new System.Drawing.Size(61, 4);
            // 
            // toolStripSearch
            // 
            this.toolStripSearch.BackColor = System.Drawing.Color.Transparent;
            this.toolStripSearch.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSearch.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.tsTextBoxFind,
            this.btSearch});
            this.toolStripSearch.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStripSearch.Location = new System.Drawing.Point(0, 0);
            this.toolStripSearch.Name = "toolStripSearch";
            this.toolStripSearch.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripSearch.Size = new System.Drawing.Size(604, 25);
            this.toolStripSearch.TabIndex = 22;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsTextBoxFind
            // 
            this.tsTextBoxFind.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tsTextBoxFind.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.tsTextBoxFind.ForeColor = System.Drawing.Color.Gray;
            this.tsTextBoxFind.Name = "tsTextBoxFind";
            this.tsTextBoxFind.Size = new System.Drawing.Size(200, 25);
            this.tsTextBoxFind.TextBox.MinimumSize = this.tsTextBoxFind.Size; // Mono sizes a tool strip text box to its text
            this.tsTextBoxFind.Text = EMPTY_TEXT;
            this.tsTextBoxFind.ToolTipText = "Введите критерий поиска";
            this.tsTextBoxFind.Leave += new System.EventHandler(this.tsTextBoxFind_Leave);
            this.tsTextBoxFind.Enter += new System.EventHandler(this.tsTextBoxFind_Enter);
            this.tsTextBoxFind.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tsTextBoxFind_KeyUp);
            this.tsTextBoxFind.TextChanged += new System.EventHandler(this.tsTextBoxFind_TextChanged);
            // 
            // btSearch
            // 
            this.btSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btSearch.Image = global::cyroVel.Properties.Resources.lense_32_0;
            this.btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(23, 22);
            this.btSearch.Text = "Найти";
            this.btSearch.ToolTipText = "Поиск по содержимому объектов";
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // gridControl1
            // 
            this.gridControl1.AllowMultiSelect = true;
            this.gridControl1.Appearance.BackColor = System.Drawing.Color.White;
            this.gridControl1.Appearance.Options.UseBackColor = true;
            this.gridControl1.DataSource = null;
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Filter = "";
            this.gridControl1.Location = new System.Drawing.Point(0, 25);
            this.gridControl1.LookAndFeel.SkinName = "Caramel";
            this.gridControl1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.gridControl1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.PackContext = null;
            this.gridControl1.PackMask = "";
            this.gridControl1.ReadOnly = false;
            this.gridControl1.Root = null;
            this.gridControl1.Service_Visible = false;
            this.gridControl1.ShowStandartToolButtons = true;
            this.gridControl1.Size = new System.Drawing.Size(604, 380);
            this.gridControl1.TabIndex = 7;
            this.gridControl1.TabStop = true;
            this.gridControl1.UserMask = "";
            this.gridControl1.ViewContext = null;
            this.gridControl1.Visible = false;
            this.gridControl1.OnChangeSelected += new qualenix.ItemEvent(this.gridControl1_OnChangeSelected);
            // 
            // FinderViewControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenuEmpty;
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.toolStripSearch);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "FinderViewControl";
            this.OnActivateControl += new qualenix.ActivateControlEvent(this.FinderViewControl_OnActivateControl);
            this.Load += new System.EventHandler(this.FinderViewControl_Load);
            this.toolStripSearch.ResumeLayout(false);
            this.toolStripSearch.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
