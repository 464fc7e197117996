/*
 * Shows every class of a domain solution in an editable tree grid where each class has an access
 * level and a hidden flag, and tracks which classes now differ from their starting values. The
 * constructor builds an XML document with a METADATA block describing three columns and a DATA
 * block with one ROW per class, binds it to the tree through a DataSet, then sets up columns and
 * node check states. The original values of each class are kept in OldValues, and the combo-box
 * and check-box handlers write an edit to every selected node. Each edit then adds, updates or
 * removes that class's entry in ChangeList, which callers read to get the net changes.
 */
namespace cyroVel.Dialogs
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using DevExpress.Data;
	using DevExpress.Utils;
	using DevExpress.XtraBars;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Repository;
	using DevExpress.XtraTreeList;
	using DevExpress.XtraTreeList.Columns;
	using DevExpress.XtraTreeList.Nodes;

	using ixreTra.Views;

	using ContentAlignment = System.Drawing.ContentAlignment;

	public class SecurityControl : XtraUserControl
	{
		#region Fields

		private IContainer components;

		#region TreeList

		private TreeList treeList1;

		#endregion

		public qualenix.DomainSolution RootItem;
		private qualenix.DataSet TreeDataSet;
		private qualenix.xmlDocument SourceDoc;

		/// <summary>
		/// One entry per class, taken in the constructor; the handlers only read these entries, so
		/// they stay the baseline for comparison.
		/// </summary>
		private List<Changes> OldValues = new List<Changes>();
		private List<Changes> NewValues = new List<Changes>();
		/// <summary>
		/// Holds only classes whose current access or hidden value differs from the baseline,
		/// carrying both current values; an entry is dropped once both values match the baseline
		/// again.
		/// </summary>
		public List<Changes> ChangeList = new List<Changes>();

		#endregion

		#region Instance Constructor/Destructor

		public SecurityControl()
		{
			this.InitializeComponent();
		}

		public SecurityControl(qualenix.DomainSolution run)
			: this()
		{
			this.RootItem = run;
			this.SourceDoc = new qualenix.xmlDocument();
			// Starts from an empty DATASET root; if no root results, the constructor returns early
			// and the tree is never bound.
			this.SourceDoc.LoadXML("<DATASET/>");
			if (this.SourceDoc.Root == null) return;
			var meta_root = this.SourceDoc.Root.CreateChildElement("METADATA");
			if (meta_root == null) return;
			// FIELD elements map a column field name to its caption and image index, and are
			// looked up by name when the columns are configured below.
			this.TryCreateFieldElement(meta_root, "class", "Класс", qualenix.Icons.Class);
			this.TryCreateFieldElement(meta_root, "access", "Уровень доступа", qualenix.Icons.Key);
			this.TryCreateFieldElement(meta_root, "hidden", "Спрятать", qualenix.Icons.agt_hide);

			foreach (ClassView view in run.AllClasses)
			{
				// ForceElement reuses one DATA element, so all rows share the same parent.
				var element = this.SourceDoc.Root.ForceElement("DATA");
				if (element != null)
					element = element.CreateChildElement("ROW");
				if (element != null)
				{
					element.SetAttribute("id", view.FullId);
					element.SetAttribute("access", view.Access);
					element.SetAttribute("image", view.ImageIndex);
					element.SetAttribute("class", view.Label);
					element.SetAttribute("hidden", view.Hide);

				}

				Changes changes = new Changes();
				changes.Id = view.FullId;
				changes.Access = view.Access;
				changes.Hide = view.Hide;
				// The baseline entry is recorded even if the row element could not be created.
				this.OldValues.Add(changes);
			}

			this.treeList1.OptionsSelection.MultiSelect = true;

			this.treeList1.BeginUpdate();
			this.treeList1.Columns.Clear();
			this.TreeDataSet = new qualenix.DataSet(this.SourceDoc.Root);
			this.treeList1.DataSource = this.TreeDataSet;
			this.TreeDataSet.DataReload();
			this.TreeDataSet.RaiseListChangedEvents = false;

			// The columns exist only after binding and DataReload, so this loop must run after
			// them.
			foreach (TreeListColumn col in this.treeList1.Columns)
			{
				col.OptionsColumn.AllowMove = false;
				col.OptionsColumn.AllowMoveToCustomizationForm = false;
				col.OptionsColumn.AllowSort = false;
				switch (col.FieldName)
				{
					case "class":
						col.Visible = true;
						col.Fixed = FixedStyle.Left;
						col.OptionsColumn.ReadOnly = true;
						col.OptionsColumn.AllowEdit = false;
						col.MinWidth = 200;
						break;
					case "access":
						col.Visible = true;
						col.MinWidth = 50;
						col.ColumnEdit = new RepositoryItemComboBox();
						RepositoryItemComboBox editor = col.ColumnEdit as RepositoryItemComboBox;
						// The items are enum values, so EditValue.ToString() in the handler yields
						// a name that Enum.Parse accepts.
						editor.Items.AddRange(Enum.GetValues(typeof(qualenix.AccessLevel)));
						editor.SelectedValueChanged += this.editor_SelectedValueChanged;
						break;
					case "hidden":
						col.ColumnEdit = new RepositoryItemCheckEdit();
						RepositoryItemCheckEdit editor2 = col.ColumnEdit as RepositoryItemCheckEdit;
						editor2.AllowGrayed = false;
						// The cell stores the text True or False rather than a bool.
						editor2.ValueChecked = "True";
						editor2.ValueUnchecked = "False";
						editor2.NullStyle = DevExpress.XtraEditors.Controls.StyleIndeterminate.Inactive;
						editor2.CheckStateChanged += this.SecurityControl_CheckStateChanged;
						break;
					default:
						break;
				}

				qualenix.xmlElement field = meta_root.SelectElement("FIELD[@Name='" + col.FieldName + "']") as qualenix.xmlElement;
				if (field != null)
				{
					int imageIndex;
					// If the Image attribute does not parse, the index stays 0.
					int.TryParse(field.GetAttribute("Image"), out imageIndex);
					col.ImageIndex = imageIndex;
					col.Caption = field.GetAttribute("Label");
				}

			}

			this.treeList1.ExpandAll();
			this.treeList1.EndUpdate();
			// Only the top-level node collection is walked.
			this.SetCheckNode(this.treeList1.Nodes);

		}
		private qualenix.xmlElement TryCreateFieldElement(qualenix.xmlElement meta_root, string name, string label, qualenix.Icons icon)
		{
			var el = meta_root.CreateChildElement("FIELD");
			if (el != null)
			{
				el.SetAttribute("Name", name);
				el.SetAttribute("Label", label);
				el.SetAttribute("Image", qualenix.Images.GetImageIndex(icon));
			}
			return el;
		}

		void editor_SelectedValueChanged(object sender, EventArgs e)
		{
			ComboBoxEdit editor = sender as ComboBoxEdit;
			// Applies the chosen level to every selected node, not just the edited one; a node
			// without an XML record ends the whole loop via return.
			foreach (TreeListNode node in this.treeList1.Selection)
			{
				var el = this.treeList1.GetDataRecordByNode(node) as qualenix.xmlElement;
				if (el == null) return;
				el.SetAttribute("access", editor.EditValue.ToString());

				Changes change = this.OldValues.Find(x => x.Id == el.GetAttribute("id"));

				qualenix.AccessLevel acc = (qualenix.AccessLevel)Enum.Parse(typeof(qualenix.AccessLevel), el.GetAttribute("access"));
				bool hide = el.GetBool("hidden");
				// Example: a class starts with level A and hidden false. Picking B adds an entry
				// holding B and false; picking A again matches the baseline and removes the entry.
				if (change.Hide == hide && change.Access == acc)
				{
					// If no entry exists, Find returns null and Remove does nothing.
					change = this.ChangeList.Find(x => x.Id == change.Id);
					this.ChangeList.Remove(change);
				}
				else
				{
					Changes change2 = this.ChangeList.Find(x => x.Id == change.Id);
					if (change2 != null)
					{
						change2.Access = acc;
					}
					else
					{
						change2 = new Changes();
						change2.Id = change.Id;
						change2.Access = acc;
						// Keeps the original Hide value, because an earlier hide edit would
						// already have created an entry.
						change2.Hide = change.Hide;
						this.ChangeList.Add(change2);

					}

				}

				treeList1.EndCurrentEdit();
			}

		}

		void SecurityControl_CheckStateChanged(object sender, EventArgs e)
		{
			CheckEdit editor = sender as CheckEdit;
			foreach (TreeListNode node in this.treeList1.Selection)
			{
				// Forces indeterminate nodes to Checked before the record is updated.
				if (node.CheckState == CheckState.Indeterminate)
				{
					node.CheckState = CheckState.Checked;
				}
				var el = this.treeList1.GetDataRecordByNode(node) as qualenix.xmlElement;
				if (el == null) return;
				// Every selected node takes the edited box's state, and the comparison below
				// mirrors the access handler.
				el.SetAttribute("hidden", editor.Checked);

				Changes change = this.OldValues.Find(x => x.Id == el.GetAttribute("id"));


				bool hide = el.GetBool("hidden");
				qualenix.AccessLevel acc = (qualenix.AccessLevel)Enum.Parse(typeof(qualenix.AccessLevel), el.GetAttribute("access"));
				if (change.Hide == hide && change.Access == acc)
				{
					change = this.ChangeList.Find(x => x.Id == change.Id);
					this.ChangeList.Remove(change);
				}
				else
				{
					Changes change2 = this.ChangeList.Find(x => x.Id == change.Id);
					if (change2 != null)
					{
						change2.Hide = hide;
					}
					else
					{
						change2 = new Changes();
						change2.Id = change.Id;
						// Keeps the original access level, because an earlier access edit would
						// already have created an entry.
						change2.Access = change.Access;
						change2.Hide = hide;
						this.ChangeList.Add(change2);
					}
				}
				treeList1.EndCurrentEdit();

			}
		}


		private void SetCheckNode(TreeListNodes nodes)
		{
			foreach (TreeListNode node in nodes)
			{
				qualenix.xmlElement el = node.TreeList.GetDataRecordByNode(node) as qualenix.xmlElement;
				// The node check state mirrors the row's hidden attribute.
				node.Checked = el.GetBool("hidden");
				node.CheckState = node.Checked ? CheckState.Checked : CheckState.Unchecked;
				node.Tag = RootItem;
				// Every node gets the root item as its Tag and the root's image, so all rows share
				// one icon.
				node.ImageIndex = node.SelectImageIndex = (node.Tag as qualenix.Item).ImageIndex;
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Repeated calls after disposal do nothing.
			if (base.IsDisposed) return;
			if (disposing)
			{
				// The data set and document are released before base disposal; any exception here
				// is swallowed so base disposal still runs.
				try
				{
					qualenix.Services.Visual.ClearBeforeBase(this);

					if (this.TreeDataSet != null)
					{
						this.TreeDataSet.Dispose();
						this.TreeDataSet = null;
					}

					if (this.SourceDoc != null)
					{
						this.SourceDoc.Dispose();
						this.SourceDoc = null;
					}
				}
				catch
				{
				}
			}

			base.Dispose(disposing);

			if (disposing)
			{
				qualenix.Services.Visual.ClearAfterBase(this);

				if (components != null)
				{
					components.Dispose();
				}
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.treeList1 = new DevExpress.XtraTreeList.TreeList();
			((System.ComponentModel.ISupportInitialize)(this.treeList1)).BeginInit();
			this.SuspendLayout();
			// 
			// treeList1
			// 
			this.treeList1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeList1.Location = new System.Drawing.Point(0, 0);
			this.treeList1.Name = "treeList1";
			this.treeList1.Size = new System.Drawing.Size(638, 344);
			this.treeList1.TabIndex = 0;
			// 
			// SecurityControl
			// 
			this.Controls.Add(this.treeList1);
			this.Name = "SecurityControl";
			this.Size = new System.Drawing.Size(638, 344);
			((System.ComponentModel.ISupportInitialize)(this.treeList1)).EndInit();
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Used both for the baseline snapshot and for change records: a class id with its access
		/// level and hidden flag.
		/// </summary>
		public class Changes
		{
			public string Id;
			public qualenix.AccessLevel Access;
			public bool Hide;
		}
		#endregion
	}
}
