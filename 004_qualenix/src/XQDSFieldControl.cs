/*
 * Lists the fields of an XQueryDataSource in a four-column tree (name, label, type, format) and
 * lets the user add, remove and edit them through a right-click menu and cell edits. When the
 * query text contains "<METADATA>", fields live as FIELD elements inside that text and are parsed
 * and rewritten with regular expressions. Otherwise they go through the source's own field API
 * (Fields, GetField, SetField, RemoveField). The source's XQueryChanged and Changed events both
 * call CheckFields, which resyncs the tree. Assigning XQDS moves both handlers to the new source
 * and resyncs at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Data;
using Wintellect.PowerCollections;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Menu;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.Utils.Menu;
using DevExpress.XtraTreeList.Columns;

namespace qualenix {
	public class XQDSFieldControl : QualenixControl {
		private XQueryDataSource xqds;
		public XQueryDataSource XQDS {
			get { return xqds; }
			set {
				// Unhook the old source first, so it no longer drives this tree once another
				// source is shown.
				if(xqds != null) {
					xqds.XQueryChanged -= this.XQChanged;
					xqds.Changed -= this.xqds_Changed;
				}
				xqds = value;
				if(xqds != null) {
					xqds.XQueryChanged += this.XQChanged;
					xqds.Changed += this.xqds_Changed;
				}

				// With a null source this clears the tree.
				this.CheckFields();
			}
		}

		/// <summary>
		/// Template for the element start: string.Format puts the escaped name into {0}. Each
		/// attribute part below has an empty alternative, so it may be absent but must appear in
		/// the order Label, Type, Format before "/&gt;". The groups n, l, t and f keep each part's
		/// full text. For example, &lt;FIELD Name='a' Label='A'/&gt; gives l=" Label='A'" and empty
		/// t and f.
		/// </summary>
		private const string FIELD_NAME   = @"(?<n><FIELD\s+?Name=['""]{0}['""])";
		private const string FIELD_LABEL  = @"(?<l>\s*?Label=['""](?<label>.*?)['""]|)";
		private const string FIELD_TYPE   = @"(?<t>\s*?Type=['""](?<type>.*?)['""]|)";
		private const string FIELD_FORMAT = @"(?<f>\s*?Format=['""](?<format>.*?)['""]|)\/>";

		/// <summary>
		/// Null without a source, and assignments are dropped then.
		/// </summary>
		private string XQText {
			get { return xqds == null ? null : xqds.XQuery; }
			set { if(xqds != null) xqds.XQuery = value; }
		}

		public XQDSFieldControl() {
			InitializeComponent();
		}

		void XQChanged(string xquery, bool error) {
			CheckFields();
		}
		void xqds_Changed(XQueryDataSource xqueryDataSource) {
			CheckFields();
		}

		public void CheckFields() {
			if(xqds == null) {
				treeField.Nodes.Clear();
				return;
			}
			try {
				string definition = XQText;
				// Schema mode: nodes are only appended for keys not yet shown. Existing rows are
				// neither updated nor removed unless the field list is empty, in which case the
				// tree is cleared.
				if(definition != null && !definition.Contains("<METADATA>") && xqds.Fields != null) {
					treeField.BeginUpdate();
					if(xqds.Fields.Count == 0)
						treeField.Nodes.Clear();

					foreach(xmlElement element in xqds.Fields) {
						string name = element.Get("key");
						if(treeField.FindNodeByFieldValue("name", name) == null) {
							treeField.AppendNode(new object[] { name, element.Get("label"), element.Get("type"), element.Get("format") }, null);
						}
					}
					// The return still runs the finally block, so EndUpdate pairs with the
					// BeginUpdate above.
					return;
				}

				// Every name found in the text; rows whose name is missing here are dropped
				// afterwards.
				Set<string> names = new Set<string>();
				// Same shape as the constants, but the name is captured (.+?) instead of fixed.
				Regex fieldRegex = new Regex(@"<FIELD\s+?Name=['""](?<name>.+?)['""](\s*?Label=['""](?<label>.*?)['""]|)(\s*?Type=['""](?<type>.*?)['""]|)(\s*?Format=['""](?<format>.*?)['""]|)\/>");
				// A null definition yields no matches, so names stays empty and every row is
				// removed below. This path is also taken when the text lacks METADATA but Fields
				// is null.
				treeField.BeginUpdate();
				if(definition != null) {
					foreach(Match match in fieldRegex.Matches(definition)) {
						string name   = match.Groups["name"]  .Value;
						if(string.IsNullOrEmpty(name))
							continue;
						string label  = match.Groups["label"] .Value;
						string type   = match.Groups["type"]  .Value;
						string format = match.Groups["format"].Value;
						
						names.Add(name);
						// Reuse the row for a name that is already shown, so values update in
						// place. If the text has duplicate names, the last match wins.
						TreeListNode nd = treeField.FindNodeByFieldValue("name", name);
						if(nd == null)
							nd = treeField.AppendNode(null, null);
						
						nd.SetValue(0, name);
						nd.SetValue(1, label);
						nd.SetValue(2, type);
						nd.SetValue(3, format);
					}
				}
				// Collected first and removed afterwards, because the query enumerates
				// treeField.Nodes lazily and removing during that enumeration would change the
				// collection.
				Set<TreeListNode> forRemove = new Set<TreeListNode>();
				foreach(TreeListNode nd in from nd in Enumerable.Cast<TreeListNode>(treeField.Nodes) select new { nd, key = (string)nd.GetValue(0) } into item
									where !names.Contains(item.key) select item.nd) {
					forRemove.Add(nd);
				}
				foreach(TreeListNode nd in forRemove)
					treeField.Nodes.Remove(nd);
			} finally {
				treeField.EndUpdate();
			}
		}

		/// <summary>
		/// In METADATA mode, Regex.Replace deletes every FIELD element with this name from the
		/// text. The tree row is left for the next CheckFields.
		/// </summary>
		private void RemoveField(string name) {
			// если нет тэга METADATA, то считаю это схемой
			if(XQText == null || !XQText.Contains("<METADATA>")) {
				XQDS.RemoveField(name);
				treeField.Nodes.Remove(treeField.FindNodeByFieldValue("name", name));
				return;
			}
			string definition = XQText;
			
			// Escaping makes characters such as '.' in the name match literally.
			string regex = string.Format(FIELD_NAME, Regex.Escape(name)) + FIELD_LABEL + FIELD_TYPE + FIELD_FORMAT;
			definition = Regex.Replace(definition, regex, string.Empty);
			
			XQText = definition;
		}
		private void AddField(string field) {
			if(!Regex.IsMatch(field, @"\w+?")) {
				Messages.ShowPopupMessage("Имя поля может содержать только буквенные символы");
				return;
			}
			
			// если нет тэга METADATA, то считаю это схемой
			int index = XQText == null ? -1 : XQText.IndexOf("</METADATA");
			if(index > 0 && XQText != null) {
				string regex = string.Format(FIELD_NAME, Regex.Escape(field)) + FIELD_LABEL + FIELD_TYPE + FIELD_FORMAT;
				if(Regex.IsMatch(XQText, regex)) {
					Messages.ShowPopupMessage("Поле с именем '" + field + "' уже существует.");
					return;
				}
				XQText = XQText.Insert(index, "\t<FIELD Name='" + field + "'/>\r\n");
			} else if(XQDS != null) {
				if(XQDS.GetField(field) != null) {
					Messages.ShowPopupMessage("Поле с именем '" + field + "' уже существует.");
					return;
				}
				XQDS.SetField(field, "key", field);
			}
		}

		private void AddField() {
			string field = Dialog.InputBox("Введите название поля");
			if(string.IsNullOrEmpty(field))
				return;

			AddField(field);
		}
		/// <summary>
		/// Offers only DataSet field names not yet shown. Each checked name goes through AddField,
		/// so the same validation and duplicate checks apply.
		/// </summary>
		private void AddFields() {
			using(ShowWait()) {
				Application.DoEvents();
				DataSet ds = XQDS.DataSet;
				List<string> keys = new List<string>();
				foreach(Item item in ds.Fields) {
					if(treeField.FindNodeByFieldValue("name", item.Name) == null)
						keys.Add(item.Name);
				}
				if(keys.Count == 0) {
					Messages.ShowPopupMessage("Все поля уже добавлены");
					return;
				}
				object[] fnames = Dialog.ShowCheckBox(keys, "Выберите поля для настройки");
				if(fnames != null) {
					foreach(string field in fnames) {
						AddField(field);
					}
				}
			}
		}

		/// <summary>
		/// key is the field name; name is the edited column's FieldName. In METADATA mode the
		/// element is rebuilt from its captured parts with the edited attribute replaced. For
		/// example, setting type "int" on &lt;FIELD Name='a' Label='A'/&gt; gives &lt;FIELD
		/// Name='a' Label='A' Type='int'/&gt;. An empty value drops the attribute.
		/// </summary>
		private void UpdateField(string key, string name, string value) {
			string definition = XQText;
			// если нет тэга METADATA, то считаю это схемой
			if(definition == null || !definition.Contains("<METADATA>")) {
				XQDS.SetField(key, name, value);
				return;
			}

			string elementOpen;
			string attr;
			Match match;
			elementOpen = string.Format(FIELD_NAME, Regex.Escape(key));
			attr = elementOpen + FIELD_LABEL + FIELD_TYPE + FIELD_FORMAT;
			match = Regex.Match(definition, attr);

			elementOpen = match.Groups["n"].Value;
			string label  = match.Groups["l"].Value;
			string type   = match.Groups["t"].Value;
			string format = match.Groups["f"].Value;

			bool isFiled = !string.IsNullOrEmpty(value);

			// Only the first letter picks the attribute. The name column is not editable, so any
			// other letter leaves the element unchanged.
			switch(name[0]) {
				case 'l':
					label = isFiled ? " Label='" + value + "'" : string.Empty;
					break;
				case 't':
					type = isFiled ? " Type='" + value + "'" : string.Empty;
					break;
				case 'f':
					format = isFiled ? " Format='" + value + "'" : string.Empty;
					break;
			}
			string element = elementOpen + label + type + format + @"/>";
			// The evaluator inserts element literally; as a plain replacement string, a '$' in a
			// value would be read as a group reference.
			definition = Regex.Replace(definition, attr, m => element);

			XQText = definition;
		}

		void AddField_Click (object sender, EventArgs e) { AddField(); }
		void AddFields_Click(object sender, EventArgs e) { AddFields(); }

		private void RemoveField_Click(object sender, EventArgs e) {
			DXMenuItem mi = sender as DXMenuItem;
			if(mi == null)
				return;
			TreeListNode nd = mi.Tag as TreeListNode;
			if(nd == null)
				return;
			string key = (string)nd.GetValue(0);
			RemoveField(key);
		}
		/// <summary>
		/// The menu is built anew on each right click. "Remove" is added only when the click hits a
		/// row, and that row travels in the item's Tag to RemoveField_Click.
		/// </summary>
		private void treeField_MouseDown(object sender, MouseEventArgs e) {
			if(e.Button != MouseButtons.Right)
				return;

			TreeListMenu tlMenu = new TreeListMenu(sender as TreeList);

			tlMenu.Items.Add(new DXMenuItem("Добавить", AddField_Click, Images.GetImage(Icons.Add)));
			tlMenu.Items.Add(new DXMenuItem("Выбрать поля", AddFields_Click, Images.GetImage(Icons.AddFolder)));

			TreeListNode nd = treeField.CalcHitInfo(e.Location).Node != null ? treeField.CalcHitInfo(e.Location).Node : null;
			if(nd != null) {
				DXMenuItem mi = new DXMenuItem("Удалить", RemoveField_Click, Images.GetImage(Icons.Delete)) {
					Tag = nd
				};
				tlMenu.Items.Add(mi);
			}

			tlMenu.Show(e.Location);
		}

		private void treeField_CellValueChanged(object sender, CellValueChangedEventArgs e) {
			UpdateField((string)e.Node.GetValue(0), e.Column.FieldName, (string)e.Value);
			return;
		}

		#region Component Designer generated code
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraTreeList.TreeList treeField;
		private DevExpress.XtraTreeList.Columns.TreeListColumn columnFieldName;
		private DevExpress.XtraTreeList.Columns.TreeListColumn columnFieldLabel;
		private DevExpress.XtraTreeList.Columns.TreeListColumn columnFieldType;
		private DevExpress.XtraTreeList.Columns.TreeListColumn columnFieldFormat;

		/// <summary>
		/// Unhooks both handlers so the source stops calling this control. The source itself is
		/// disposed and cleared only when components is non-null.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && xqds != null) {
				xqds.XQueryChanged -= this.XQChanged;
				xqds.Changed -= this.xqds_Changed;
			}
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
			this.treeField = new DevExpress.XtraTreeList.TreeList();
			this.columnFieldName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.columnFieldLabel = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.columnFieldType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.columnFieldFormat = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			((System.ComponentModel.ISupportInitialize)(this.treeField)).BeginInit();
			this.SuspendLayout();
			// 
			// treeField
			// 
			this.treeField.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.treeField.ColumnPanelRowHeight = 22;
			this.treeField.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.columnFieldName,
            this.columnFieldLabel,
            this.columnFieldType,
            this.columnFieldFormat});
			this.treeField.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeField.Location = new System.Drawing.Point(0, 0);
			this.treeField.LookAndFeel.SkinName = "Caramel";
			this.treeField.LookAndFeel.UseDefaultLookAndFeel = false;
			this.treeField.Name = "treeField";
			this.treeField.OptionsView.ShowIndicator = false;
			this.treeField.OptionsView.ShowRoot = false;
			this.treeField.RowHeight = 18;
			this.treeField.Size = new System.Drawing.Size(563, 440);
			this.treeField.TabIndex = 13;
			this.treeField.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.None;
			this.treeField.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeField_MouseDown);
			this.treeField.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeField_CellValueChanged);
			// 
			// columnFieldName
			// 
			this.columnFieldName.AppearanceCell.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.columnFieldName.AppearanceCell.Options.UseFont = true;
			this.columnFieldName.AppearanceHeader.Options.UseTextOptions = true;
			this.columnFieldName.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.columnFieldName.Caption = " Имя поля";
			this.columnFieldName.FieldName = "name";
			this.columnFieldName.Fixed = DevExpress.XtraTreeList.Columns.FixedStyle.Left;
			this.columnFieldName.Name = "columnFieldName";
			this.columnFieldName.OptionsColumn.AllowEdit = false;
			this.columnFieldName.OptionsColumn.AllowMove = false;
			this.columnFieldName.OptionsColumn.ReadOnly = true;
			this.columnFieldName.SortOrder = System.Windows.Forms.SortOrder.Ascending;
			this.columnFieldName.Visible = true;
			this.columnFieldName.VisibleIndex = 0;
			// 
			// columnFieldLabel
			// 
			this.columnFieldLabel.AppearanceHeader.Options.UseTextOptions = true;
			this.columnFieldLabel.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.columnFieldLabel.Caption = "Заголовок";
			this.columnFieldLabel.FieldName = "label";
			this.columnFieldLabel.Name = "columnFieldLabel";
			this.columnFieldLabel.OptionsColumn.AllowMove = false;
			this.columnFieldLabel.Visible = true;
			this.columnFieldLabel.VisibleIndex = 1;
			// 
			// columnFieldType
			// 
			this.columnFieldType.AppearanceHeader.Options.UseTextOptions = true;
			this.columnFieldType.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.columnFieldType.Caption = "Тип";
			this.columnFieldType.FieldName = "type";
			this.columnFieldType.Name = "columnFieldType";
			this.columnFieldType.OptionsColumn.AllowMove = false;
			this.columnFieldType.Visible = true;
			this.columnFieldType.VisibleIndex = 2;
			// 
			// columnFieldFormat
			// 
			this.columnFieldFormat.AppearanceHeader.Options.UseTextOptions = true;
			this.columnFieldFormat.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.columnFieldFormat.Caption = "Формат";
			this.columnFieldFormat.FieldName = "format";
			this.columnFieldFormat.Name = "columnFieldFormat";
			this.columnFieldFormat.OptionsColumn.AllowMove = false;
			this.columnFieldFormat.Visible = true;
			this.columnFieldFormat.VisibleIndex = 3;
			// 
			// XQDSFieldControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.treeField);
			this.Name = "XQDSFieldControl";
			this.Size = new System.Drawing.Size(563, 440);
			((System.ComponentModel.ISupportInitialize)(this.treeField)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
