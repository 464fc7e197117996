/*
 * Shows a searchable list of objects of one class, so the user can pick one or several or ask to
 * create a new one. Typing in the find box restarts a 300 ms timer, and its tick runs FillList.
 * FillList builds an XQuery filter from the typed words and any draft attributes, queries the
 * class and then its parent classes, and loads the matches into the check box list behind a
 * leading create entry. ResObject reads the choice back, while double-click and the create actions
 * close the host form. Splitter state is read from INI settings on becoming visible and written
 * back in Close.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList;
using System.Collections;

namespace qualenix
{
	public class NameListControl : ViewControl
	{
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.PanelControl panelFind;
		private DevExpress.XtraEditors.ButtonEdit buttonEditFind;
        private DevExpress.XtraEditors.LabelControl labelFind;
		private Timer timerFillList;
		private string DefLav = null;
		/// <summary>
		/// When set, each field of Class whose value in this object is non-empty and not "0" adds a
		/// contains() condition in GenerateFilter.
		/// </summary>
		private qualenix.Object draft;
		private ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem menuItmCreate;
		private DevExpress.XtraEditors.PanelControl panelCreate;
		public DevExpress.XtraEditors.SimpleButton btnCreate;
        private CheckBoxControl checkBoxControl;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
		/// <summary>
		/// Stops FillList from running again while a fill is in progress; its finally block clears
		/// it.
		/// </summary>
		private bool lock_fill = false;

		public override bool Ok_Enabled { get { return checkBoxControl.Ok_Enabled; } }
		public string SearchValue
		{
			get { return buttonEditFind.Text.Trim(); }
			// Setting the text raises TextChanged, which restarts the refill timer.
			set { buttonEditFind.Text = value; }
		}

		[Browsable(false)]
		public qualenix.Item ResObject
		{
			get
			{
				// Any exception while reading the selection yields null.
				try
				{
					qualenix.Object res = null;
                    ICollection resList = checkBoxControl.Result;
					// Two or more checked items come back as one ObjectList. When nothing is
					// checked, or the single checked item is not a qualenix.Object, the focused
					// row is returned instead.
					if (resList.Count > 0)
					{
						using (qualenix.ItemList items = new qualenix.ItemList())
						{
                            foreach (qualenix.Item item in resList)
								items.Add(item);

							if (items.Count == 0)
								return null;
							else if (items.Count == 1)
								res = items[0] as qualenix.Object;
							else 
								return new qualenix.ObjectList(items);
						}
					}

					if (res == null)
						res = checkBoxControl.FocusedValue as qualenix.Object;

					return res;
				}
				catch { return null; }
			}
		}

		internal bool MultiSelect
		{
			set { checkBoxControl.CheckMode = value; }
		}

		public NameListControl()
		{
			InitializeComponent();
			checkBoxControl.UseSearch = false;
		}

		public NameListControl(System.Windows.Forms.Control parent, Class cls) : this() { Init(parent, cls); }

		public NameListControl(Class cls, string def) : this()
		{
			ViewContext = cls;
			DefLav = def;
			SearchValue = def;
			DefLav = null;

			Text = "Поиск объекта [" + cls.Label + "]";

			splitContainerControl.Collapsed = true;
			SetControls();
			// This fill runs at once; the timer started by setting SearchValue refills once more
			// when it ticks.
			FillList();
		}

		public override void Close()
		{
			// Saves splitter state under the class id, using the keys
			// NameListControl_VisibleChanged reads back.
			using (INI setting = new INI(this))
			{
				setting.Write(ViewContext.Id, "Collapsed", splitContainerControl.Collapsed);
				setting.Write(ViewContext.Id, "SplitterPosition", splitContainerControl.SplitterPosition);
			}

			base.Close();
		}

		private void CreateNew()
		{
			// Retry differs from the OK set on double-click, so the opener can tell a create
			// request from a pick.
			FindForm().DialogResult = System.Windows.Forms.DialogResult.Retry;
			FindForm().Close();
		}

		void FillList()
		{
			if (lock_fill) return;
			lock_fill = true;
			// The virtual create entry always comes first, so items.Count starts at 1.
			VirtualField virtualField = new VirtualField("!!!CREATE_NEW", "Создать новый...");
			virtualField.setImageIndex(Images.GetImageIndex(Icons.Create));
			ItemList items = new ItemList(UniqueType.Default);
			items.Add(virtualField, false);
			try
			{
				using (new WaitCursor())
				{
					string val = buttonEditFind.Text.Trim().ToLower();
					string filter = GenerateFilter(val);
					// subsequence keeps at most the first 100 matches, ordered by name, inside one
					// X element.
					string xQuery = "element X \r\n{ \r\n    subsequence( for $a in */*" + filter + "\r\n    order by $a/@name\r\n    return $a , 1, 100)\r\n}";
					// Climbs from Class through its parents while the access level is above 1 and
					// fewer than 100 items are gathered, running the same query on each level's
					// index.
					for (Class cls = (Class)Class; cls != null && (int)cls.AccessLevel > 1 && items.Count < 100; cls = cls.Parent as Class)
					{
						val = cls.GetIndex(XQMode.Default).XQuery(xQuery);
						// An empty answer or unparsable XML ends the fill without re-initialising
						// the list; finally still releases the lock.
						if (val.Length == 0) return;
						using (xmlDocument doc = new xmlDocument())
						{
							if (!doc.LoadXML(val) || doc.Root == null) 
								return;

							foreach (xmlElement child in doc.Root.ChildElements)
							{
								if (child.ToString().Trim().Length == 0)
									continue;
								items.Add(new qualenix.Object(child, cls), false);
								// Count includes the create entry, so adding stops at 101 items:
								// the entry plus 100 objects.
								if (items.Count > 100)
									break;
							}
						}
					}
					checkBoxControl.Init(items.Sorted, null);
					checkBoxControl.ExpandAll();
				}
			}
			finally
			{
				// When the side panel is collapsed, focus goes back to the find box so typing can
				// continue.
				if (splitContainerControl.Collapsed)
					buttonEditFind.Focus();

				lock_fill = false;
			}
		}

		private string GenerateFilter(string res)
		{
			string filter = "";
			// Words are joined with "and", and each must match name or oid. Example: "ab c" gives
			// (contains(...@name,'ab') or contains(...@oid,'ab')) and the same for 'c'. Quotes are
			// doubled for XQuery literals.
			foreach (string s in res.Split(' '))
			{
				if (s.Trim().Length == 0)
					continue;
				string word = s.Trim().Replace("'", "''");
				if (filter.Length > 0) filter += " and ";
				filter += "(contains(lower-case(@name), '" + word + "') or contains(lower-case(@oid), '" + word + "'))";
			}

			if (filter.Length > 0)
				filter = "(" + filter + ") ";

			if (draft != null)
			{
				foreach (Field field in ((Item)Class).Fields)
				{
					string val = draft.Root.GetAttribute(field.Name).ToLower();
					if (val.Length == 0 || val == "0")
						continue;
					if (filter.Length > 0) filter += " and ";
					filter += "contains(lower-case(@" + field.Name + "), '" + val.Replace("'", "''") + "')";
				}
			}

			// With no words and no draft values the predicate is empty, so the query matches every
			// element.
			if (filter.Length > 0)
				filter = "[" + filter + "]";

			return filter;
		}

        private void OnFindButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
			CreateNew();
		}

		private void buttonEdit1_TextChanged(object sender, EventArgs e)
		{
			// Each keystroke restarts the 300 ms wait, so only a pause in typing triggers a fill.
			timerFillList.Stop();
			timerFillList.Start();
		}

		private void OnTimerFillListTick(object sender, EventArgs e)
		{
			// Stopped first so a burst of typing produces a single fill.
			timerFillList.Stop();
			FillList();
		}

		private void OnCreateClick(object sender, EventArgs e)
		{
			CreateNew();
		}

		private void NameListControl_ParentChanged(object sender, EventArgs e)
		{
			SetControls();

			if (Parent == null) 
				return;
			UpdateServicePanel(panelCreate, System.Windows.Forms.DockStyle.Fill);
			// The create button shows only for access levels above 3.
			btnCreate.Visible = (int)this.Class.AccessLevel > 3;
		}

		private void NameListControl_VisibleChanged(object sender, EventArgs e)
		{
			if (HostForm == null) 
				return;

			HostForm.Text = Text;
			if (!Visible)
				return;

			using (INI setting = new INI(this))
			{
				// Defaults are a 200 pixel splitter and a collapsed panel.
				splitContainerControl.SplitterPosition = setting.ReadInt(ViewContext.Id, "SplitterPosition", 200);
				splitContainerControl.Collapsed = setting.ReadBool(ViewContext.Id, "Collapsed", true);
			}
		}

		protected override void SetControls()
		{
			base.SetControls();
			panelCreate.Visible = false;
		}

		private void OnCheckBoxItemDoubleClick(qualenix.Item sender)
		{
			FindForm().DialogResult = System.Windows.Forms.DialogResult.OK;
			FindForm().Close();
		}

		private void buttonEdit1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Arrow keys move through the list while the caret stays in the find box.
			if (e.KeyCode == System.Windows.Forms.Keys.Down)
				checkBoxControl.Down();
			else if (e.KeyCode == System.Windows.Forms.Keys.Up)
				checkBoxControl.Up();
		}

		private void buttonEdit1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			checkBoxControl.SetFocusItem(null);
		}

		protected override void Dispose(bool disposing)
		{
			// A second Dispose call returns at once; errors in the pre-base cleanup are swallowed
			// so base disposal still runs.
			if (IsDisposed) return;
			if (disposing)
			{
				try
				{
					qualenix.Services.Visual.ClearBeforeBase(this);

					draft = null;
				}
				catch { }
			}

			base.Dispose(disposing);

			if (disposing)
			{
				// Clears
				qualenix.Services.Visual.ClearAfterBase(this);
				if (components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NameListControl));
			this.panelFind = new DevExpress.XtraEditors.PanelControl();
			this.buttonEditFind = new DevExpress.XtraEditors.ButtonEdit();
			this.labelFind = new DevExpress.XtraEditors.LabelControl();
			this.timerFillList = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItmCreate = new System.Windows.Forms.ToolStripMenuItem();
			this.panelCreate = new DevExpress.XtraEditors.PanelControl();
			this.btnCreate = new DevExpress.XtraEditors.SimpleButton();
			this.checkBoxControl = new qualenix.CheckBoxControl();
			this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
			((System.ComponentModel.ISupportInitialize)(this.panelFind)).BeginInit();
			this.panelFind.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.buttonEditFind.Properties)).BeginInit();
			this.contextMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelCreate)).BeginInit();
			this.panelCreate.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
			this.splitContainerControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelFind
			// 
			this.panelFind.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelFind.Controls.Add(this.buttonEditFind);
			this.panelFind.Controls.Add(this.labelFind);
			this.panelFind.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelFind.Location = new System.Drawing.Point(0, 0);
			this.panelFind.LookAndFeel.SkinName = "Caramel";
			this.panelFind.LookAndFeel.UseDefaultLookAndFeel = false;
			this.panelFind.Name = "panelFind";
			this.panelFind.Padding = new System.Windows.Forms.Padding(5);
			this.panelFind.Size = new System.Drawing.Size(654, 30);
			this.panelFind.TabIndex = 0;
			// 
			// buttonEditFind
			// 
			this.buttonEditFind.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonEditFind.Location = new System.Drawing.Point(42, 5);
			this.buttonEditFind.Name = "buttonEditFind";
			this.buttonEditFind.Properties.LookAndFeel.SkinName = "Caramel";
			this.buttonEditFind.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
			this.buttonEditFind.Size = new System.Drawing.Size(607, 20);
			this.buttonEditFind.TabIndex = 1;
			this.buttonEditFind.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.OnFindButtonClick);
			this.buttonEditFind.KeyDown += new System.Windows.Forms.KeyEventHandler(this.buttonEdit1_KeyDown);
			this.buttonEditFind.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonEdit1_MouseDown);
			this.buttonEditFind.TextChanged += new System.EventHandler(this.buttonEdit1_TextChanged);
			// 
			// labelFind
			// 
			this.labelFind.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.labelFind.Dock = System.Windows.Forms.DockStyle.Left;
			this.labelFind.Location = new System.Drawing.Point(5, 5);
			this.labelFind.LookAndFeel.SkinName = "Caramel";
			this.labelFind.LookAndFeel.UseDefaultLookAndFeel = false;
			this.labelFind.Name = "labelFind";
			this.labelFind.Size = new System.Drawing.Size(37, 20);
			this.labelFind.TabIndex = 0;
			this.labelFind.Text = "Найти";
			// 
			// timerFillList
			// 
			this.timerFillList.Interval = 300;
			this.timerFillList.Tick += new System.EventHandler(this.OnTimerFillListTick);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItmCreate});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(135, 26);
			// 
			// menuItmCreate
			// 
			this.menuItmCreate.Name = "menuItmCreate";
			this.menuItmCreate.ShortcutKeys = System.Windows.Forms.Keys.Insert;
			this.menuItmCreate.Size = new System.Drawing.Size(134, 22);
			this.menuItmCreate.Text = "Новый";
			this.menuItmCreate.Click += new System.EventHandler(this.OnCreateClick);
			// 
			// panelCreate
			// 
			this.panelCreate.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelCreate.Controls.Add(this.btnCreate);
			this.panelCreate.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelCreate.Location = new System.Drawing.Point(0, 335);
			this.panelCreate.LookAndFeel.SkinName = "Caramel";
			this.panelCreate.LookAndFeel.UseDefaultLookAndFeel = false;
			this.panelCreate.Name = "panelCreate";
			this.panelCreate.Size = new System.Drawing.Size(654, 48);
			this.panelCreate.TabIndex = 11;
			// 
			// btnCreate
			// 
			this.btnCreate.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.btnCreate.Appearance.Options.UseFont = true;
			this.btnCreate.Dock = System.Windows.Forms.DockStyle.Left;
			this.btnCreate.Image = ((System.Drawing.Image)(resources.GetObject("btnCreate.Image")));
			this.btnCreate.Location = new System.Drawing.Point(0, 0);
			this.btnCreate.LookAndFeel.SkinName = "Caramel";
			this.btnCreate.LookAndFeel.UseDefaultLookAndFeel = false;
			this.btnCreate.Name = "btnCreate";
			this.btnCreate.Size = new System.Drawing.Size(86, 48);
			this.btnCreate.TabIndex = 4;
			this.btnCreate.TabStop = true;
			this.btnCreate.Text = "Новый";
			this.btnCreate.ToolTip = "Создать новый объект";
			this.btnCreate.Click += new System.EventHandler(this.OnCreateClick);
			// 
			// checkBoxControl
			// 
			this.checkBoxControl.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.checkBoxControl.Appearance.Options.UseBackColor = true;
			this.checkBoxControl.CheckOnSelect = true;
			this.checkBoxControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.checkBoxControl.GroupByOwner = true;
			this.checkBoxControl.IgnoreSingleLevels = false;
			this.checkBoxControl.Location = new System.Drawing.Point(0, 0);
			this.checkBoxControl.LookAndFeel.SkinName = "Caramel";
			this.checkBoxControl.LookAndFeel.UseDefaultLookAndFeel = false;
			this.checkBoxControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.checkBoxControl.MinimumSize = new System.Drawing.Size(260, 100);
			this.checkBoxControl.Name = "checkBoxControl";
			this.checkBoxControl.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.checkBoxControl.Root = null;
			this.checkBoxControl.Service_Visible = false;
			this.checkBoxControl.Size = new System.Drawing.Size(549, 305);
			this.checkBoxControl.TabIndex = 15;
			this.checkBoxControl.TabStop = true;
			this.checkBoxControl.UseGroupCheck = true;
			this.checkBoxControl.ViewContext = null;
			this.checkBoxControl.OnItemDoubleClick += new ItemEvent(this.OnCheckBoxItemDoubleClick);
			// 
			// splitContainerControl
			// 
			this.splitContainerControl.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel1;
			this.splitContainerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerControl.Location = new System.Drawing.Point(0, 30);
			this.splitContainerControl.Name = "splitContainerControl";
			this.splitContainerControl.Panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.splitContainerControl.Panel1.Text = "Panel1";
			this.splitContainerControl.Panel2.Controls.Add(this.checkBoxControl);
			this.splitContainerControl.Panel2.Text = "Panel2";
			this.splitContainerControl.Size = new System.Drawing.Size(654, 305);
			this.splitContainerControl.TabIndex = 16;
			this.splitContainerControl.Text = "splitContainerControl1";
			// 
			// NameListControl
			// 
			this.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.Appearance.Options.UseBackColor = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainerControl);
			this.Controls.Add(this.panelFind);
			this.Controls.Add(this.panelCreate);
			this.LookAndFeel.SkinName = "Caramel";
			this.LookAndFeel.UseDefaultLookAndFeel = false;
			this.MinimumSize = new System.Drawing.Size(300, 155);
			this.Name = "NameListControl";
			this.Size = new System.Drawing.Size(654, 383);
			this.VisibleChanged += new System.EventHandler(this.NameListControl_VisibleChanged);
			this.ParentChanged += new System.EventHandler(this.NameListControl_ParentChanged);
			((System.ComponentModel.ISupportInitialize)(this.panelFind)).EndInit();
			this.panelFind.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.buttonEditFind.Properties)).EndInit();
			this.contextMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.panelCreate)).EndInit();
			this.panelCreate.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
			this.splitContainerControl.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
