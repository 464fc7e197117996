/*
 * Shows an XQueryDataSource's parameters as name/value rows. It is kept in step with the source by
 * CheckParams, which runs on each XQueryChanged and whenever XQDS is assigned. Edited values go
 * straight to SetParam. Deleting a row removes every "[#key#]" marker from the query text instead
 * of calling the source.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;

using Wintellect.PowerCollections;

namespace qualenix {
	public class XQDSParamControl : QualenixControl {
		private XQueryDataSource xqds;
		public XQueryDataSource XQDS {
			get { return xqds; }
			set {
				// Only XQueryChanged is observed; Changed is not.
				if(xqds != null)
					xqds.XQueryChanged -= this.XQChanged;
				xqds = value;
				if(xqds != null)
					xqds.XQueryChanged += this.XQChanged;
				this.CheckParams();
			}
		}
		private string XQText {
			get { return xqds == null ? null : xqds.XQuery; }
			set { if(xqds != null) xqds.XQuery = value; }
		}

		public XQDSParamControl() {
			InitializeComponent();
		}

		/// <summary>
		/// A null source leaves the tree as it is. Otherwise the rows are reconciled against the
		/// source's keys: matching rows get refreshed values, stale rows go, and new keys are
		/// appended. For example, rows {a,b} against params {b,c}: a is removed, b refreshed, and c
		/// appended.
		/// </summary>
		public void CheckParams() {
			if(xqds == null)
				return;
			try {
				this.treeParam.BeginUpdate();
				var newNames = new Set<string>();
				foreach(xmlNode node in XQDS.Params) {
					string key = ((xmlElement)node).GetAttribute("key");
					if(!newNames.Contains(key))
						newNames.Add(key);
				}
				Set<TreeListNode> forRemove = new Set<TreeListNode>();
				foreach(TreeListNode nd in treeParam.Nodes) {
					// Rows are matched by column 0's display text.
					string key = nd.GetDisplayText(0);
					if(newNames.Contains(key)) {
						newNames.Remove(key);
						nd.SetValue(1, XQDS.GetParam(key));
					} else {
						// Removal waits until after the loop, since changing Nodes while
						// enumerating it would break the enumeration.
						forRemove.Add(nd);
					}
				}
				foreach(TreeListNode nd in forRemove) {
					this.treeParam.Nodes.Remove(nd);
				}

				foreach(string name in newNames) {
					TreeListNode nd = this.treeParam.AppendNode(null, null);
					nd.SetValue(0, name);
					nd.SetValue(1, XQDS.GetParam(name));
				}
			} finally {
				this.treeParam.EndUpdate();
			}
		}

		void XQChanged(string xquery, bool error) {
			CheckParams();
		}

		#region TreeParam events
		private void treeParam_CellValueChanged(object sender, CellValueChangedEventArgs e) {
			// The edited value is passed on as an object, unconverted.
			if(xqds != null)
				XQDS.SetParam((string)e.Node.GetValue(0), e.Value);
		}
		private void treeParam_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(e.Button != MouseButtons.Right)
				return;

			TreeList tl = treeParam;
			TreeListHitInfo hitInfo = tl.CalcHitInfo(e.Location);
			TreeListNode nd = hitInfo.Node != null ? hitInfo.Node : null;
			// The menu opens only on a right click over a row.
			if(nd == null) return;
			
			TreeListMenu tlMenu = new TreeListMenu(sender as TreeList);

			DXMenuItem mi = new DXMenuItem("Удалить", this.RemoveParam_Click, Images.GetImage(Icons.Delete)) { Tag = nd };
			tlMenu.Items.Add(mi);

			tlMenu.Show(e.Location);
		}
		private void RemoveParam_Click(object sender, EventArgs e) {
			if(string.IsNullOrEmpty(this.XQText))
				return;

			DXMenuItem mi = sender as DXMenuItem;
			if(mi == null)
				return;
			TreeListNode nd = mi.Tag as TreeListNode;
			if(nd == null)
				return;
			string key = (string)nd.GetValue(0);
			// Removes every exact "[#key#]" occurrence. The row itself disappears when the changed
			// text triggers CheckParams.
			this.XQText = XQText.Replace("[#" + key + "#]", string.Empty);
		}
		#endregion

		#region Component Designer generated code
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraTreeList.TreeList treeParam;
		private DevExpress.XtraTreeList.Columns.TreeListColumn columnParamName;
		private DevExpress.XtraTreeList.Columns.TreeListColumn columnParamValue;

		/// <summary>
		/// Unhooks the handler; the source is disposed only when components is non-null.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && xqds != null)
				xqds.XQueryChanged -= this.XQChanged;
			if(disposing && components != null) {
				components.Dispose();
				if(xqds != null) {
					xqds.Dispose();
					xqds = null;
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.treeParam = new DevExpress.XtraTreeList.TreeList();
			this.columnParamName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.columnParamValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			((System.ComponentModel.ISupportInitialize)(this.treeParam)).BeginInit();
			this.SuspendLayout();
			// 
			// treeParam
			// 
			this.treeParam.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.treeParam.ColumnPanelRowHeight = 22;
			this.treeParam.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.columnParamName,
            this.columnParamValue});
			this.treeParam.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeParam.Location = new System.Drawing.Point(0, 0);
			this.treeParam.LookAndFeel.SkinName = "Caramel";
			this.treeParam.LookAndFeel.UseDefaultLookAndFeel = false;
			this.treeParam.Name = "treeParam";
			this.treeParam.OptionsView.ShowIndicator = false;
			this.treeParam.OptionsView.ShowRoot = false;
			this.treeParam.RowHeight = 18;
			this.treeParam.Size = new System.Drawing.Size(525, 417);
			this.treeParam.TabIndex = 12;
			this.treeParam.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.None;
			this.treeParam.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeParam_MouseDown);
			this.treeParam.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeParam_CellValueChanged);
			// 
			// columnParamName
			// 
			this.columnParamName.AppearanceHeader.Options.UseTextOptions = true;
			this.columnParamName.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.columnParamName.Caption = "Параметр";
			this.columnParamName.FieldName = "Name";
			this.columnParamName.Name = "columnParamName";
			this.columnParamName.OptionsColumn.AllowEdit = false;
			this.columnParamName.OptionsColumn.AllowMove = false;
			this.columnParamName.OptionsColumn.AllowSize = false;
			this.columnParamName.OptionsColumn.AllowSort = false;
			this.columnParamName.OptionsColumn.ReadOnly = true;
			this.columnParamName.SortOrder = System.Windows.Forms.SortOrder.Ascending;
			this.columnParamName.Visible = true;
			this.columnParamName.VisibleIndex = 0;
			// 
			// columnParamValue
			// 
			this.columnParamValue.AppearanceHeader.Options.UseTextOptions = true;
			this.columnParamValue.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.columnParamValue.Caption = "Значение";
			this.columnParamValue.FieldName = "Value";
			this.columnParamValue.Name = "columnParamValue";
			this.columnParamValue.OptionsColumn.AllowMove = false;
			this.columnParamValue.OptionsColumn.AllowSize = false;
			this.columnParamValue.OptionsColumn.AllowSort = false;
			this.columnParamValue.Visible = true;
			this.columnParamValue.VisibleIndex = 1;
			// 
			// XQDSParamControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.treeParam);
			this.Name = "XQDSParamControl";
			this.Size = new System.Drawing.Size(525, 417);
			((System.ComponentModel.ISupportInitialize)(this.treeParam)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
