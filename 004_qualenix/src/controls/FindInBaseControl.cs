/*
 * Lets the user find existing items in a storage tree, starting from a context item and widening
 * the search upward when nothing turns up. Setting ViewContext starts a background query built
 * from CreatingType, and the query's results are appended to main_list. When a query adds nothing,
 * GoUp moves the context to its parent, and that new context starts another query. Typed text does
 * not re-query; it only filters the tree already loaded. The host reads the checked items through
 * Result, or reads NewName when nothing is checked.
 */
using DevExpress.XtraEditors;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;

namespace qualenix.controls
{
	public partial class FindInBaseControl : QualenixControl
	{
		/// <summary>
		/// Picks the query in XQ, so it must be set before ViewContext, whose setter starts the
		/// first query.
		/// </summary>
		ItemType CreatingType;

		/// <summary>
		/// Limits how far GoUp climbs: None never moves, Parents stops at a host boundary, and only
		/// Full moves on from a top-level item to its Connection.
		/// </summary>
		internal FindMode FindMode = FindMode.Full;

		/// <summary>
		/// Only the most recently started worker is kept; starting a new query cancels and drops
		/// one that is still busy.
		/// </summary>
		System.ComponentModel.BackgroundWorker bw;
		/// <summary>
		/// Collects results from every level visited and is never cleared while the control lives.
		/// It is set to null on dispose, and the completion handler checks for that.
		/// </summary>
		ItemList main_list = new ItemList();

		public FindInBaseControl()
		{
			InitializeComponent();

			checkBoxControl1.UseSearch = false;
			checkBoxControl1.labelLocation.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
			checkBoxControl1.labelLocation.AutoEllipsis = true;
			checkBoxControl1.labelLocation.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;

			checkBoxControl1.Tree.TopVisibleNodeIndexChanged += Tree_TopVisibleNodeIndexChanged;
		}


		/// <summary>
		/// CreatingType is assigned first because the ViewContext assignment immediately runs
		/// AddItems, which reads XQ.
		/// </summary>
		public FindInBaseControl(StructureItem context, ItemType creating_type)
			: this()
		{
			CreatingType = creating_type;
			ViewContext = context;
		}

		#region Override Method

		protected override void SetControls()
		{
			if (IsDisposed) return;

			btnUp.Enabled = ViewContext != null && (ViewContext.Base != null);

			if (ViewContext != null)
				labelControl1.Text = ViewContext.FullLabel;

			textEdit1.ForeColor = textEdit1.Visible ? System.Drawing.Color.Gray : System.Drawing.Color.Black;

			base.SetControls();
		}

		#endregion

		void SearchItems()
		{
			if (IsDisposed) return;

			// Matching is done inside checkBoxControl1 on the loaded items; the text is
			// lower-cased to line up with the lower-case() in the queries.
			checkBoxControl1.FindValue(textEdit1.Text.ToLower().Trim());
			SetControls();
		}


		#region Tree
		public override Item ViewContext
		{
			get
			{
				return base.ViewContext;
			}
			set
			{
				// Assigning the same context again does not re-run the query.
				if (value == ViewContext) return;

				base.ViewContext = value;

				AddItems(value);
			}
		}

		void AddItems(Item context)
		{
			if (context == null) return;

			// A Connection is not queried itself; each online host's domain is loaded in turn
			// instead.
			if (context is Connection)
			{
				foreach (Host h in (context as Connection).Hosts)
					if (h.OnLine) 
						AddItems(h.Domain);

				return;
			}

			// The placeholder is removed, so text typed in the box does not narrow this query.
			string xq = XQ.Replace("#VAL#", "");

			if (bw != null && bw.IsBusy)
			{
				bw.CancelAsync();

				bw.Dispose();
				bw = null;
			}

			bw = new System.ComponentModel.BackgroundWorker { WorkerSupportsCancellation = true };

			bw.DoWork += (s, a) =>
			{
				StorageDomain sd = a.Argument as StorageDomain;
				ItemList _list = new ItemList();

				_list.AddRange(sd.FindConfigItems(xq));

				a.Result = _list;
			};

			bw.RunWorkerCompleted += (s, a) =>
			{
				if (IsDisposed || main_list == null) return;

				if (a.Error != null)
				{
					Messages.showException(a.Error);
					return;
				}

				ItemList _list = a.Result as ItemList;

				int cnt = main_list.Count;
				
				main_list.AddRange(_list);

				// If this level added nothing, the search climbs one level. The resulting
				// ViewContext assignment re-enters AddItems, and this repeats until results appear
				// or GoUp stops.
				if (cnt < main_list.Count)
				{
					checkBoxControl1.Init(main_list);
					checkBoxControl1.ExpandAll();

					SetControls();
				}
				else
					GoUp();
			};

			bw.RunWorkerAsync(context);
		}

		/// <summary>
		/// Returns true when it stops at the top in a mode other than Full, or when disposed.
		/// Returns false when it will not move at all. Otherwise it returns whether the new context
		/// is a Connection.
		/// </summary>
		private bool GoUp()
		{
			if (IsDisposed) return true;

			if (FindMode == FindMode.None) return false;

			if (ViewContext.Base == null)
			{
				if (FindMode != FindMode.Full)
					return true;

				ViewContext = ViewContext.Connection;
			}
			else
			{
				if (FindMode == FindMode.Parents && ViewContext.Host != ViewContext.Base.Host)
					return false;

				ViewContext = ViewContext.Base;
			}

			return ViewContext is Connection;
		}

		public override Class Class { get { return checkBoxControl1.FocusedValue as Class; } }

		internal object FocusedValue { get { return checkBoxControl1.FocusedValue; } }

		internal bool CheckMode { get { return checkBoxControl1.CheckMode; } set { checkBoxControl1.CheckMode = value; } }

		internal object[] SourceList { get { return checkBoxControl1.Result; } }

		/// <summary>
		/// Builds a new list on every read, so callers may keep or change it freely.
		/// </summary>
		public ItemList Result
		{
			get 
			{
				ItemList _result = new ItemList();
				
				_result.AddRange(checkBoxControl1.Result);

				return _result;
			}
		}



		void Tree_TopVisibleNodeIndexChanged(object sender, EventArgs e)
		{
			checkBoxControl1.labelLocation.ToolTip = checkBoxControl1.labelLocation.Text;
		}


		string XQ
		{
			get
			{
				// Each query matches nodes whose lower-cased @l and @n together contain the value.
				// The cases differ in which D or C nodes are searched and in which @t types are
				// allowed or excluded.
				switch (CreatingType)
				{
					case ItemType.PROPERTY:
						return "(.,D[@t!='ORGANIZATION' and @t!='BASE' and @t!='SYSTEM'])/C//C[contains(lower-case(concat(@l,@n)), '#VAL#')]";

					case ItemType.MODULE:
						return "./D[@t='MODULE' and contains(lower-case(concat(@l,@n)), '#VAL#')]";

					case ItemType.SOLUTION:
						return "./(D, D[@t='SOLUTION']/D)[@t='SOLUTION' and contains(lower-case(concat(@l,@n)), '#VAL#')]";

					case ItemType.CONFIGURATION:
						return "./D[@t='CONFIGURATION' and contains(lower-case(concat(@l,@n)), '#VAL#')]";

					case ItemType.FORM:
					case ItemType.FORM_SIMPLE:
					case ItemType.FORM_FILTER:
					case ItemType.FORM_PERIOD:
					case ItemType.FORM_ACTIONS:
					case ItemType.FORM_SELECT:
						return "(D, D//D)[contains(lower-case(concat(@l,@n)), '#VAL#')]";

					case ItemType.DEVELOPER:
						return "(D, D[@t='DEVELOPER']//D)[@t='DEVELOPER' and contains(lower-case(concat(@l,@n)), '#VAL#')]";

					default: return string.Empty;
				}
			}
		}

		#endregion

		#region События

		private void textEdit1_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
					checkBoxControl1.Up();
					break;

				case Keys.Down:
					checkBoxControl1.Down();
					break;

				case Keys.Return:
					break;
			}
		}

		private void CreateClassControl_VisibleChanged(object sender, EventArgs e)
		{
			textEdit1.Focus();

			SetControls();
		}

		#endregion

		private void checkBoxControl1_OnSelect(object sender)
		{
			SetControls();
		}

		private void checkBoxControl1_OnItemDoubleClick(Item sender)
		{
			// A double-click counts only when the focused value is a Class. With no subscriber,
			// the host form closes with OK.
			if (Class == null) return;

			if (OnItemDoubleClick == null)
			{
				HostForm.DialogResult = DialogResult.OK;

				Close();
			}
			else
				OnItemDoubleClick(sender);
		}

		private void checkBoxControl1_OnCheck(object sender)
		{
			SetControls();
		}

		#region service

		private void CreateClassControl_OnActivateControl(QualenixForm host_horm)
		{
			SetControls();

			if (host_horm == null) return;

			// The tree's button panel is docked left before being handed to the host's service
			// panel.
			checkBoxControl1.BtnPanel.Dock = DockStyle.Left;
			checkBoxControl1.BtnPanel.SendToBack();
			checkBoxControl1.BtnPanel.AutoSize = true;

			UpdateServicePanel(checkBoxControl1.BtnPanel, DockStyle.Left);

			SetControls();
		}

		#endregion

		private void textEdit1_TextChanged(object sender, EventArgs e)
		{
			SearchItems();
		}

		private void CreateClassControl_Resize(object sender, EventArgs e)
		{
			// The layout is refreshed only while the tree is still empty.
			if (checkBoxControl1.AllNodesCount == 0)
				SetControls();
		}

		public override bool Ok_Enabled
		{
			get
			{
				// The text is not trimmed here, so text of only spaces enables OK while NewName
				// returns an empty string.
				return Result.Count > 0 || !String.IsNullOrEmpty(textEdit1.Text);
			}
		}

		public string NewName
		{
			get
			{
				// A typed name is offered only when nothing is checked; otherwise this returns
				// null.
				return Result.Count == 0 ? textEdit1.Text.Trim() : null;
			}
		}

		int MinHeight
		{
			get
			{
				// Adds the search box, the host's service panel and the host window's frame, where
				// the frame is Height minus ClientSize.Height.
				return textEdit1.Height + HostForm.pnlService.Height + HostForm.Height - HostForm.ClientSize.Height;
			}
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			SetControls();
		}


		public event ItemEvent OnItemDoubleClick;

		private void textEdit1_KeyDown_1(object sender, KeyEventArgs e)
		{
			// The textbox's own EditValueChanged runs the search after a 300 ms delay. Return
			// searches at once through the Find button.
			if (e.KeyCode == Keys.Down && checkBoxControl1.ItemCount > 0)
				checkBoxControl1.Focus();

			if (e.KeyCode == Keys.Return)
				btnFind.PerformClick();
		}

		private void btnUp_Click(object sender, EventArgs e)
		{
			GoUp();
		}

		private void simpleButton1_Click(object sender, EventArgs e)
		{
			SearchItems();
		}

		/// <summary>
		/// Освобождение ресурсов, занятых элементом управления
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				try
				{
					qualenix.Services.Visual.ClearBeforeBase(this);

					// Once main_list is set to null, a worker that finishes later sees the null
					// and does nothing.
					if (main_list != null)
					{
						main_list.Dispose();
						main_list = null;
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
					components.Dispose();
			}
		}
	}
}
