/*
 * Lets the user pick a supplied entry or type a new one: typing filters the list by prefix, and
 * Enter or double-click closes the hosting form with OK so the caller reads Result.
 */
namespace qualenix
{
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;

	public class AddListControl : QualenixControl
	{
		/// <summary>
		/// Each assignment appends to both the list box and the filter source, so entries
		/// accumulate.
		/// </summary>
		public string[] List {set {listBox1.Items.AddRange(value); list.AddRange(value);}}
		List<string> list = new List<string>();

		public string Result {
			get {
				try	{
					// Typed text wins when nothing is selected, or when text exists and the list
					// lacks focus.
					if ((listBox1.SelectedItem == null) || (((textEdit1.Text.Length > 0) && !listBox1.Focused))) {
						return textEdit1.Text.Trim();
					}
					return (string) listBox1.SelectedItem;
				}
				catch {
					return	string.Empty;
				}
			}
		}
		public AddListControl()
		{
			InitializeComponent();
		}

		void ListBox1DoubleClick(object sender, EventArgs e)
		{
			Form f = FindForm();
			f.DialogResult = DialogResult.OK;
			f.Close();
		}

		void TextEdit1KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) {
				Form f = FindForm();
				f.DialogResult = DialogResult.OK;
				f.Close();
			}
		}

		void TextEdit1TextChanged(object sender, EventArgs e)
		{
			listBox1.BeginUpdate();
			try	{
				listBox1.Items.Clear();
				// Case is ignored: "ab" keeps "Abc" but drops "xab"; empty text keeps every entry.
				var q = textEdit1.Text.ToLower();
				foreach (string s in list) {
					if (s.StartsWith(q, StringComparison.OrdinalIgnoreCase)) {
						listBox1.Items.Add(s);
					}
				}
			}
			finally {
				listBox1.EndUpdate();
			}
		}
		#region Dispose
		protected override void Dispose(bool disposing)
		{
			// Makes repeated Dispose calls do nothing.
			if (IsDisposed)
				return;

			base.Dispose(disposing);
			

			if (disposing && (components != null))
			{
				components.Dispose();
			}


		}
		#endregion
		
		#region Component Designer generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListBox listBox1;
		private DevExpress.XtraEditors.TextEdit textEdit1;
		private DevExpress.XtraEditors.PanelControl panelControl1;

		private void InitializeComponent() {
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.textEdit1 = new DevExpress.XtraEditors.TextEdit();
			this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
			((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox1.FormattingEnabled = true;
			this.listBox1.IntegralHeight = false;
			this.listBox1.Location = new System.Drawing.Point(0, 30);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(365, 120);
			this.listBox1.TabIndex = 1;
			this.listBox1.DoubleClick += new System.EventHandler(this.ListBox1DoubleClick);
			// 
			// textEdit1
			// 
			this.textEdit1.Dock = System.Windows.Forms.DockStyle.Top;
			this.textEdit1.Location = new System.Drawing.Point(0, 0);
			this.textEdit1.Name = "textEdit1";
			this.textEdit1.Size = new System.Drawing.Size(365, 20);
			this.textEdit1.TabIndex = 0;
			this.textEdit1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextEdit1KeyDown);
			this.textEdit1.TextChanged += new System.EventHandler(this.TextEdit1TextChanged);
			// 
			// panelControl1
			// 
			this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelControl1.Location = new System.Drawing.Point(0, 20);
			this.panelControl1.Name = "panelControl1";
			this.panelControl1.Size = new System.Drawing.Size(365, 10);
			this.panelControl1.TabIndex = 6;
			// 
			// AddListControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.panelControl1);
			this.Controls.Add(this.textEdit1);
			this.MinimumSize = new System.Drawing.Size(200, 150);
			this.Name = "AddListControl";
			this.Size = new System.Drawing.Size(365, 150);
			((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
