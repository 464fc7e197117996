/*
 * Shows the backup history of an item in a grid, either for all objects or narrowed to one object,
 * and offers opening, comparing and restoring of the recorded versions. On load the control fills
 * a date-period picker from the backup folders and calls GetBackupInfo. That method fetches the
 * record XML for the period held in _date, wraps it in a HistoryDataSet and assigns it to
 * DataSource, and the OnChangeDataSource handler then pushes it into the grid. Each time the
 * grid's context menu opens, the items added last time are removed and new ones are added to suit
 * the selection. Each action handler reads the d, t, i, o, u and k attributes of the chosen rows
 * to fetch backup XML from the remote class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraTreeList;
using talriZa;

namespace qualenix
{
	public class ObjectHistoryControl : DataSetViewControl
	{
		/// <summary>
		/// Label shown in place of the grid when no records are found; it is created only by the
		/// three-argument constructor.
		/// </summary>
		private System.Windows.Forms.Label EmptyString;
		private ToolStrip _tsFilterDate;
		private ToolStripControlHost _tschFilterDateHost;
		private Item _item;
		/// <summary>
		/// Context menu items added on demand by ContextMenuStrip_Opening and taken off again by
		/// RemoveListeners; each stays null until first added.
		/// </summary>
		private ToolStripItem tsiCompare;
		private ToolStripItem tsiCompareBackup;
		private ToolStripItem tsiOpenBackup;
		private ToolStripItem tsiCompareWithCurrent;
		private ToolStripItem tsiRestoreFromHistory;
        /// <summary>
        /// True when the history is narrowed to one object: it picks the singular caption and
        /// empty-state text and makes GetBackupInfo drop the records of other objects.
        /// </summary>
        private bool _filtered;

		private System.ComponentModel.IContainer components;
		private DataViewControl dataViewControl1;

		public override int ImageIndex
		{
			get { return Images.GetImageIndex(Icons.History); }
		}

        public override string ControlType
        {
		    get { return _filtered ? "История объекта" : "История объектов" ; }
		}

		/// <summary>
		/// Period pattern passed to the server: the current year and month followed by an asterisk,
		/// replaced by whatever DatePeriodControl reports through datePeriodControl_OnChangeDate.
		/// </summary>
		private string _date = DateTime.Now.ToString("yyyy-MM*");

		public ObjectHistoryControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only stores state; the grid is filled later by the Load handler, which passes Parent and
		/// _item to base.Init.
		/// </summary>
		public ObjectHistoryControl(Control parent, Item item, bool filtered) : this()
		{
		    _filtered = filtered;
            string msg = _filtered ? "Изменений объекта не найдено" : "Изменений объектов не найдено";
		    EmptyString = new System.Windows.Forms.Label {Text = msg, Dock = DockStyle.Fill};
			_item = item;
			Parent = parent;
		}


		/// <summary>
		/// Reloads the grid for the current _date, asking only for Documents and Item records, and
		/// toggles between the grid and EmptyString; it runs on load and on every period change.
		/// </summary>
		private void GetBackupInfo()
		{
			using(ShowWait())
			{
				var xmlInfo = Class.RemoteClass.GetBackupInfo(_date, QUALENIXClass.BackupItems.Documents | QUALENIXClass.BackupItems.Item);
				if (xmlInfo.Length > 0)
				{
					var x = new xmlDocument();
					x.LoadXML(xmlInfo);
				    // In filtered mode the XQuery deletes every R row whose o attribute differs
				    // from the current Object's Id, so only that object's changes remain.
				    if(_filtered)
					    x.XQuery(@"let $nodes := for $R in ./DATASET/DATA/R
where /$R[@o != '" + Object.Id + @"']
return $R 
return delete nodes $nodes");

					var data = new HistoryDataSet(x.Root);
					AccessibleName = "History";
					data.Domain = _item.Domain;
				    data.Class = (_item as Class) ?? _item.Class;
				    
                    DataSource = data;
					
					PackContext = null;
					
					// A response that yields zero rows after filtering is treated like an empty
					// response: the grid is hidden and the placeholder label shown.
					if (DataSource.Count == 0)
					{
						dataViewControl1.Visible = false;
						Controls.Add(EmptyString);
						return;
					}

					if(!dataViewControl1.Visible)
						dataViewControl1.Visible = true;

					Controls.Remove(EmptyString);
				    return;
				}
                // Reached only when the server returned an empty string.
                dataViewControl1.Visible = false;
                Controls.Add(EmptyString);
			}
		}

		/// <summary>
		/// Detaches every dynamic menu item, so each opening of the menu starts from a clean list
		/// and handlers are never subscribed twice.
		/// </summary>
		private void RemoveListeners()
		{
			TryRemoveContextMenuItem(tsiCompare, tsiCompare_Click);
			TryRemoveContextMenuItem(tsiCompareBackup, tsiCompareBackup_Click);
			TryRemoveContextMenuItem(tsiCompareWithCurrent, tsiCompareWithCurrent_Click);
			TryRemoveContextMenuItem(tsiRestoreFromHistory, tsiRestoreFromHistory_Click);
			TryRemoveContextMenuItem(tsiOpenBackup, tsiOpenBackup_Click);
		}

		/// <summary>
		/// The Contains check makes this a no-op for items never added or already removed.
		/// </summary>
		private void TryRemoveContextMenuItem(ToolStripItem menuItem, EventHandler handler)
		{
			if (dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Contains(menuItem))
			{
				menuItem.Click -= handler;
				dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items.Remove(menuItem);
			}
		}

		/// <summary>
		/// Grid layout settings are saved before the base close runs.
		/// </summary>
		public override void Close()
		{
			dataViewControl1.gridToolBar1.SaveSettings();
			base.Close();
		}

		/// <summary>
		/// Asks for confirmation with a prompt matching the record kind, then writes the backed-up
		/// XML back.
		/// </summary>
		void tsiRestoreFromHistory_Click(object sender, EventArgs e)
		{
			if (dataViewControl1 == null) return;
			xmlElement node = dataViewControl1.FocusedElement;
			if (node == null) return;

			Class class2 = Class;
			if (class2 == null) return;

			string date = node.GetAttribute("d");
			string OID = node.GetAttribute("i");
			QUALENIXClass.BackupItems type = GetBackupType(node);
			using (var xml = new xmlDocument(class2.RemoteClass.GetBackupItemXML(date, type, OID)))
			{
				if (xml.Root == null)
				{
					Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
					return;
				}

				string message = "";
				switch (type)
				{
					case QUALENIXClass.BackupItems.Item:
						message = "Восстановить объект?";
						break;
					case QUALENIXClass.BackupItems.Class:
						message = "Восстановить структуру класса до выделенной?";
						break;
					case QUALENIXClass.BackupItems.Documents:
						message = "Восстановить структуру объекта до выделенной?";
						break;
				}

				if (!Dialog.Confirm(message)) return;
				// Item records are saved into a newly created object, Class records overwrite the
				// class itself, and Documents records overwrite the existing object found by its o
				// attribute, which is skipped when that object is not found.
				switch (type)
				{
					case QUALENIXClass.BackupItems.Item:
						Object o = class2.CreateObject();
						o.Save(xml.XML);
						break;
					case QUALENIXClass.BackupItems.Class:
						class2.Save(xml.XML);
						break;
					case QUALENIXClass.BackupItems.Documents:
						var ob = ((Item)class2).FindObject(node.GetAttribute("o"));
						if (ob != null)
							ob.Save(xml.XML);
						break;
				}
			}
			RemoveListeners();
		}

		/// <summary>
		/// Compares the first two selected rows; the menu offers this only when exactly two rows of
		/// the same kind are selected, with a matching o attribute for Documents.
		/// </summary>
		void tsiCompare_Click(object sender, EventArgs e)
		{
			if (dataViewControl1 == null) return;
			Class class2 = Class;
			if (class2 == null) return;

			var selected = (dataViewControl1.gridToolBar1.GridControl.FocusedView as BandedGridView).GetSelectedRows();
			xmlElement node1 = dataViewControl1.DataSet[selected[0]];
			if (node1 == null) return;
			xmlElement node2 = dataViewControl1.DataSet[selected[1]];
			if (node2 == null) return;

			string date = node1.GetAttribute("d");
			string time = GetLabelDateTime(date, node1.GetAttribute("t"));

			QUALENIXClass.BackupItems type = GetBackupType(node1);
			string OID = node1.GetAttribute("i");
			string user = node1.GetAttribute("u");
			// Users are looked up by the u attribute; a side label is set only when its user is
			// found.
			User u1 = ((StructureItem) ((Item)class2).Host).GetUser(user);

			var remoteObj = class2.RemoteClass.GetBackupObject(date, type, OID);
			if (remoteObj == null) return;
			var obj1 = new Object(remoteObj, Class);

			date = node2.GetAttribute("d");
			string time2 = GetLabelDateTime(date, node2.GetAttribute("t"));

			type = GetBackupType(node2);
			OID = node2.GetAttribute("i");
			user = node2.GetAttribute("u");
			User u2 = ((StructureItem)((Item)class2).Host).GetUser(user);
			remoteObj = class2.RemoteClass.GetBackupObject(date, type, OID);
			if (remoteObj == null) return;
			var obj2 = new Object(remoteObj, Class);

			var co = new ObjectsComparer(obj1, obj2) {ShowLeftButton = true, ShowRightButton = true};
			if (u1 != null)
				co.LeftLabel = GetComparerLabel(u1, time, obj1.Root.GetAttribute("version"));
			if (u2 != null)
				co.RightLabel = GetComparerLabel(u2, time2, obj2.Root.GetAttribute("version"));
            co.Text = "Сравнение изменений " + class2.DisplayLabel;
			co.ShowForm();
			RemoveListeners();
		}

		/// <summary>
		/// Only the first ten characters of the day are joined with the time, so any suffix on d is
		/// ignored. DateTime.Parse throws when the result is not a valid date and time, and the
		/// output has day.month.year order with an unpadded hour.
		/// </summary>
		private static string GetLabelDateTime(string day, string time)
		{
			return DateTime.Parse(day.Substring(0, 10) + " " + time).ToString("dd.MM.yyyy H:mm:ss");
		}

		/// <summary>
		/// Compares the focused record with the latest earlier record of the same kind and object
		/// that falls inside the loaded period.
		/// </summary>
		void tsiCompareBackup_Click(object sender, EventArgs e)
		{
			if (dataViewControl1 == null)
				return;

			xmlElement node1 = dataViewControl1.FocusedElement;
			if (node1 == null)
				return;
			Class class2 = Class;
			if (class2 == null)
				return;

			string date1 = node1.GetAttribute("d");
			string OID = node1.GetAttribute("o");
			string time1 = node1.GetAttribute("t");
			string time1P = GetLabelDateTime(date1, time1);
			QUALENIXClass.BackupItems type = GetBackupType(node1);
			string docID1 = node1.GetAttribute("i");
			string user = node1.GetAttribute("u");
			User u1 = ((StructureItem)((Item)class2).Host).GetUser(user);

			using (var xml1 = new xmlDocument(class2.RemoteClass.GetBackupItemXML(date1, type, docID1)))
			{
				if (xml1.Root == null)
				{
					Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
					return;
				}

				var remoteObj1 = Class.RemoteClass.GetBackupObject(date1, type, docID1);
				if (remoteObj1 == null)
					return;
				var obj1 = new Object(remoteObj1, Class);
				// Fetches the record list for the current period, restricted to this record kind.
				using (var info = new xmlDocument(class2.RemoteClass.GetBackupInfo(_date, type)))
				{
					// Keeps rows with the same k and o that are strictly earlier: on the same day
					// with a smaller t, or on an earlier day. If several remain, the latest day
					// wins and then the latest time. For example, earlier rows at day A 10:00, day
					// B 09:00 and day B 11:00, with B later than A, give day B 11:00. The values
					// are compared as text, so the formats must sort in time order.
					string query = @"let $d := DATASET/DATA/R[@k='" + ((int) type) + @"' and @o='" + OID + @"'
    and ((@d='" + date1 + @"' and @t < '" + time1 + @"') or @d<'" + date1 + @"')]
return
	if (count($d) <= 1)
	then $d
	else (
		let $maxD := max($d/string(@d))
		let $m := $d[@d = $maxD]
		return
			if (count($m) <= 1)
			then $m
			else (
				let $maxT := max($m/string(@t))
				return $m[@t = $maxT]
			)
	)";

					var xmlDoc = info.XQuery(query);
					var xml = new xmlDocument(xmlDoc);
					// No earlier record in the period gives a popup instead of a comparison.
					if (String.IsNullOrEmpty(xmlDoc) || xml.Root == null)
					{
						Messages.ShowPopupMessage("Предыдущих изменений за указанный период не найдено.");
						return;
					}

					string date2 = xml.Root.GetAttribute("d");
					string docID2 = xml.Root.GetAttribute("i");
					string time2P;

					using (var xml2 = new xmlDocument(class2.RemoteClass.GetBackupItemXML(date2, type, docID2)))
					using (var xmlTime = new xmlDocument(info.XQuery("DATASET/DATA/R[@k='" + ((int)type) + @"' and @d='" + date2 + @"'and @i='" + docID2 + @"']")))
					{
						// Builds a day-T-time string from the first ten characters of d and from
						// t, then reformats it for the label.
						var user2 = xmlTime.Root.XQuery("concat(qualenix:left(@d, 10), 'T', @t)");
						time2P = DateTime.Parse(user2).ToString("dd.MM.yyyy H:mm:ss");
						user = xmlTime.Root.GetAttribute("u");
						User u2 = ((StructureItem) ((Item) class2).Host).GetUser(user);

						if (string.IsNullOrEmpty(time2P) || xml2.Root == null)
						{
							Messages.ShowPopupMessage("Предыдущих изменений за указанный период не найдено.");
							return;
						}

						remoteObj1 = class2.RemoteClass.GetBackupObject(date2, type, docID2);
						if (remoteObj1 == null) return;
						var obj2 = new Object(remoteObj1, Class);
						// The earlier version goes on the right and the focused one on the left.
						var co = new ObjectsComparer(obj1, obj2) {ShowLeftButton = true, ShowRightButton = true};
						if (u1 != null)
							co.LeftLabel = GetComparerLabel(u1, time1P, xml1.Root.GetAttribute("version"));

						if (u2 != null)
							co.RightLabel = GetComparerLabel(u2, time2P, xml2.Root.GetAttribute("version"));
					    co.Text = "Сравнение изменений от " + date1 + " " + node1.GetAttribute("t") + " " + class2.DisplayLabel;
						co.ShowForm();
						RemoveListeners();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Builds the three-line side label showing who made the change, its date and its version.
		/// </summary>
		private static string GetComparerLabel(User user, string label, string version)
		{
			return "Изменил: " + user.DisplayLabel + @"
Дата: " + label + @"
Версия: " + version;
		}

		/// <summary>
		/// Opening reuses the double-click path, which shows the focused record.
		/// </summary>
		void tsiOpenBackup_Click(object sender, EventArgs e)
		{
			BackupControl_DoubleClick(dataViewControl1, EventArgs.Empty);
		}

		/// <summary>
		/// Compares the focused record with the live object or class; both Item and Documents
		/// records map to a document.
		/// </summary>
		void tsiCompareWithCurrent_Click(object sender, EventArgs e)
		{
			if (dataViewControl1 == null) return;
			xmlElement node1 = dataViewControl1.FocusedElement;

			if (node1 == null) return;
			Class class2 = Class;
			if (class2 == null) return;

			string date1 = node1.GetAttribute("d");
			string time1 = GetLabelDateTime(date1, node1.GetAttribute("t"));

			var type = GetBackupType(node1);
			ItemType backupType;
			switch (type)
			{
				case QUALENIXClass.BackupItems.Item:
				case QUALENIXClass.BackupItems.Documents:
					backupType = ItemType.Document;
					break;
				case QUALENIXClass.BackupItems.Class:
					backupType = ItemType.Class;
					break;
				default:
					backupType = ItemType.Unknown;
					break;
			}

			string docID = node1.GetAttribute("i");
			string user = node1.GetAttribute("u");
			User u1 = ((StructureItem)((Item)class2).Host).GetUser(user);

			using (var xml1 = new xmlDocument(class2.RemoteClass.GetBackupItemXML(date1, type, docID)))
			{
				if (xml1.Root == null)
				{
					Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
					return;
				}

				xmlDocument curr;
				if (backupType == ItemType.Document)
				{
					// The live object is found by the oid attribute of the backup root, not by the
					// row's o attribute.
					var currObj = Class.GetObject(xml1.Root.GetAttribute("oid"));
					
					if (currObj != null)
						curr = new xmlDocument(((QUALENIXObject) currObj.RemoteItem).xml);
					else
					{
						Messages.showException(new Exception("Объект не найден. Возможно, он был удалён."));
						return;
					}
				}
				else
					curr = ((QualenixItem) Class).XmlDoc;

				if (curr.Root == null)
				    return;
                
				// Equal version and update attributes mean the backup matches the live state, so
				// no comparison is shown.
				if (curr.Root.GetAttribute("version") == xml1.Root.GetAttribute("version") && curr.Root.GetAttribute("update") == xml1.Root.GetAttribute("update"))
				{
					Messages.ShowPopupMessage("Данная версия является текущей.");
					return;
				}

				var remoteObj1 = Class.RemoteClass.GetBackupObject(date1, type, docID);
				// Unlike the other handlers, a missing backup object here throws instead of
				// returning quietly.
				if (remoteObj1 == null)
					throw new Exception("Не найден объект для сравнения");
				var obj1 = new Object(remoteObj1, Class);
				var obj2 = new Object(curr.Root, Class);

				// The right side shows the live state, so only the left side offers its button.
				var co = new ObjectsComparer(obj1, obj2) {ShowLeftButton = true, ShowRightButton = false};
				if (u1 != null)
					co.LeftLabel = GetComparerLabel(u1, time1, xml1.Root.GetAttribute("version"));
				co.RightLabel = @"Текущее состояние
Дата: " + DateTime.Now.ToString("dd.MM.yyyy H:mm:ss") + @"
Версия: " + curr.Root.GetAttribute("version");

				co.Text = "Сравнение изменений от " + date1 + " " + node1.GetAttribute("t") + " " + class2.DisplayLabel;
				co.ShowForm();

				RemoveListeners();
			}
		}

		/// <summary>
		/// Runs once on load: initialises the base, loads records, builds the date-picker toolbar
		/// and wires the grid events.
		/// </summary>
		void BackupControl_Load(object sender, EventArgs e)
		{
			using(ShowWait())
			{
				base.Init(Parent, _item);

				_tsFilterDate = new ToolStrip();

				using (var availDates = new xmlDocument(Class.GetBackupFolders()))
				{
					// Available backup dates come from the backup folders' non-empty d attributes,
					// joined by spaces and split back into a list.
					List<string> listDates = new List<string>(availDates.XQuery("DATASET/DATA/R[(@d!='')]/string(@d)").Split(' '));

					// Records are loaded before the picker exists, so the first load uses the
					// default _date.
					GetBackupInfo();

					var panel = new Panel();

					// Компонент для фильтра даты
					var dateCtrl = new DatePeriodControl(listDates, _date);
					dateCtrl.OnChangeDate += datePeriodControl_OnChangeDate;
					panel.Controls.Add(dateCtrl);

					_tschFilterDateHost = new ToolStripHostControlPack(panel);
					_tsFilterDate.Items.Add(_tschFilterDateHost);

					VisiblePackPanels(true);

					dataViewControl1.OnRowDoubleClick += dataViewControl1_OnRowDoubleClick;
					dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Opening += ContextMenuStrip_Opening;

					UpdateToolBar(_tsFilterDate);
				}
			    
                UpdateServicePanel(dataViewControl1.gridToolBar1, DockStyle.Fill);
			}
		}

		/// <summary>
		/// Reattaches the date toolbar and grid toolbar each time this control becomes active in
		/// the host form.
		/// </summary>
		void BackupControl_OnActivateControl(QualenixForm host_horm)
		{
			UpdateToolBar(_tsFilterDate);
			UpdateServicePanel(dataViewControl1.gridToolBar1, DockStyle.Fill);
		}

		/// <summary>
		/// Pushes the new data set into the grid and makes every column editor read-only, routing
		/// its double-click to the open action.
		/// </summary>
		private void BackupControl_OnChangeDataSource()
		{
			dataViewControl1.DataSet = DataSource;
			
			var grid = dataViewControl1.gridToolBar1.GridControl;
			if (grid == null)
				return;

			var gridView = grid.FocusedView as BandedGridView;
			if (gridView == null)
				return;

            foreach (BandedGridColumn column in gridView.Columns)
			{
				var editor = column.RealColumnEdit;
				
				if (editor == null)
					continue;

				// Unsubscribing first keeps one handler per editor, since this runs on every
				// data-source change.
				editor.DoubleClick -= ColumnEdit_DoubleClick;
				editor.DoubleClick += ColumnEdit_DoubleClick;
				editor.ReadOnly = true;
			}
		}

		private void ColumnEdit_DoubleClick(object sender, EventArgs e)
		{
			BackupControl_DoubleClick(dataViewControl1, EventArgs.Empty);
		}

		void dataViewControl1_OnRowDoubleClick(object sender, params object[] param)
		{
			BackupControl_DoubleClick(dataViewControl1, EventArgs.Empty);
		}

		/// <summary>
		/// Opens the focused record: XML records are shown in an XML viewer titled by kind, and
		/// Directory records are loaded as files and run.
		/// </summary>
		private void BackupControl_DoubleClick(object sender, EventArgs e)
		{
			if (dataViewControl1 == null)
				return;

			xmlElement node = dataViewControl1.FocusedElement;
			if (node == null)
				return;

			Class class2 = Class;
			if (class2 == null)
				return;

			string date = node.GetAttribute("d");
			QUALENIXClass.BackupItems type = GetBackupType(node);

			string OID = node.GetAttribute("i");
			string text = class2.RemoteClass.GetBackupItemXML(date, type, OID);
			// Directory records may have no XML text, since their content is a file.
			if (string.IsNullOrEmpty(text) && type != QUALENIXClass.BackupItems.Directory)
			{
				Messages.showException(new Exception("Выбранное изменение не найдено. Возможно, оно было удалено"));
				return;
			}
			string titleMsg = " от " + date + " " + node.GetAttribute("t") + " " + class2.DisplayLabel;
			// Each XML kind prefixes its own wording to the title and then falls through to the
			// shared ShowXml call.
			switch (type)
			{
				case QUALENIXClass.BackupItems.Class:
					titleMsg = "Класса" + titleMsg;
					goto default;
				case QUALENIXClass.BackupItems.Documents:
					titleMsg = "Измененного объекта '" + node.GetAttribute("o") + "'" + titleMsg;
					goto default;
				case QUALENIXClass.BackupItems.Item:
					titleMsg = "Удаленного объекта '" + node.GetAttribute("o") + "'" + titleMsg;
					goto default;
				case QUALENIXClass.BackupItems.Directory:
					var name = node.GetAttribute("n");
					// The file path is the record day and the n attribute, resolved under the
					// class's backup directory.
					var file = new File(date + "\\" + name, ((QualenixItem)class2).Dir["backup"] as Dir);
					Common.RunApp(((QualenixItem)file).Dir.LoadFile(file.Name));
					break;                    
				default:
					Common.ShowXml(text, titleMsg);
					break;
			}
		}

		/// <summary>
		/// Changing the period reloads the grid right away.
		/// </summary>
		private void datePeriodControl_OnChangeDate(string date)
		{
			_date = date;
			GetBackupInfo();
		}

		/// <summary>
		/// Rebuilds the dynamic menu items for the current selection, after first removing the
		/// previous set.
		/// </summary>
		void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			RemoveListeners();

			if (dataViewControl1 == null)
				return;
			var gridView = dataViewControl1.gridToolBar1.GridControl.FocusedView as BandedGridView;

			if (gridView == null)
				return;

			var items = dataViewControl1.gridToolBar1.GridControl.ContextMenuStrip.Items;

			QUALENIXClass.BackupItems type = QUALENIXClass.BackupItems.None;
			int selectedCount = gridView.SelectedRowsCount;

			// With two rows only a comparison can be offered, and only for Documents of the same
			// object or for two Class records.
			if (selectedCount == 2)
			{
				var selected = gridView.GetSelectedRows();
				xmlElement node1 = dataViewControl1.DataSet[selected[0]];
				if (node1 == null) return;
				xmlElement node2 = dataViewControl1.DataSet[selected[1]];
				if (node2 == null) return;

				type = GetBackupType(node1);
				var type2 = GetBackupType(node2);
				if (type == type2)
				{
					if (type == QUALENIXClass.BackupItems.Documents)
					{
						if (node1.GetAttribute("o") == node2.GetAttribute("o"))
						{
							tsiCompare = items.Add("Сравнить выделенные документы");
							tsiCompare.Click += tsiCompare_Click;
						}
					}
					else if (type == QUALENIXClass.BackupItems.Class)
					{
						tsiCompare = items.Add("Сравнить выделенные документы");
						tsiCompare.Click += tsiCompare_Click;
					}
				}

				return;
			}

			// With one row the type stays None when no row is focused, so the open and compare
			// items appear without any restore item.
			if (selectedCount == 1)
			{
				var focused = dataViewControl1.FocusedElement;
				if (focused != null)
					type = GetBackupType(focused);

				tsiOpenBackup = items.Add("Открыть");
				tsiOpenBackup.Click += tsiOpenBackup_Click;

				//не показываем для директорий
				if (type != QUALENIXClass.BackupItems.Directory)
				{
					tsiCompareBackup = items.Add("Сравнить с предыдущей версией");
					tsiCompareBackup.Click += tsiCompareBackup_Click;

					tsiCompareWithCurrent = items.Add("Сравнить с текущей версией");
					tsiCompareWithCurrent.Click += tsiCompareWithCurrent_Click;

					switch (type)
					{
						case QUALENIXClass.BackupItems.Class:
							tsiRestoreFromHistory = items.Add("Восстановить структуру класса");
							tsiRestoreFromHistory.Click += tsiRestoreFromHistory_Click;

							break;
						case QUALENIXClass.BackupItems.Item:
							tsiRestoreFromHistory = items.Add("Восстановить объект");
							tsiRestoreFromHistory.Click += tsiRestoreFromHistory_Click;

							break;
						case QUALENIXClass.BackupItems.Documents:
							tsiRestoreFromHistory = items.Add("Восстановить структуру объекта");
							tsiRestoreFromHistory.Click += tsiRestoreFromHistory_Click;

							break;
					}
				}
			}
		}

		/// <summary>
		/// The k attribute holds the numeric record kind; int.Parse throws when it is missing or
		/// not a number.
		/// </summary>
		static QUALENIXClass.BackupItems GetBackupType(xmlElement node)
		{
			int type = int.Parse(node.GetAttribute("k"));
			return (QUALENIXClass.BackupItems)type;
		}

		/// <summary>
		/// Returns early when already disposed, then releases the menu items, toolbar host and
		/// toolbar before the base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				_item = null;

                if (tsiCompare != null)
                    _tsFilterDate.Items.Clear();

				if (tsiCompare != null)
					tsiCompare.Dispose();
				tsiCompare = null;

				if (tsiCompareBackup != null)
					tsiCompareBackup.Dispose();
				tsiCompareBackup = null;

				if (tsiCompareWithCurrent != null)
					tsiCompareWithCurrent.Dispose();
				tsiCompareWithCurrent = null;

				if (tsiRestoreFromHistory != null)
					tsiRestoreFromHistory.Dispose();
				tsiRestoreFromHistory = null;

				if (_tschFilterDateHost != null)
					_tschFilterDateHost.Dispose();
				_tschFilterDateHost = null;

				if (_tsFilterDate != null)
					_tsFilterDate.Dispose();
				_tsFilterDate = null;
			}

			base.Dispose(disposing);

			if (disposing && (components != null))
				components.Dispose();
		}
	
		/// <summary>
		/// Adds the grid filling the control and wires the Load, OnActivateControl and
		/// OnChangeDataSource handlers that drive the rest of the class.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.dataViewControl1 = new qualenix.DataViewControl();
			this.SuspendLayout();
			// 
			// dataViewControl1
			// 
			this.dataViewControl1.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.dataViewControl1.Appearance.Options.UseBackColor = true;
			this.dataViewControl1.DataSet = null;
			this.dataViewControl1.DataSource = null;
			this.dataViewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataViewControl1.Location = new System.Drawing.Point(0, 0);
			this.dataViewControl1.LookAndFeel.SkinName = "Caramel";
			this.dataViewControl1.LookAndFeel.UseDefaultLookAndFeel = false;
			this.dataViewControl1.Margin = new System.Windows.Forms.Padding(2);
			this.dataViewControl1.Name = "dataViewControl1";
			this.dataViewControl1.PackContext = null;
			this.dataViewControl1.PackMask = null;
			this.dataViewControl1.ReadOnly = false;
			this.dataViewControl1.Service_Visible = false;
			this.dataViewControl1.ShowStandartToolButtons = true;
			this.dataViewControl1.Size = new System.Drawing.Size(574, 376);
			this.dataViewControl1.TabIndex = 0;
			this.dataViewControl1.TabStop = false;
			this.dataViewControl1.ViewContext = null;
			// 
			// BackupControl
			// 
			this.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.Appearance.Options.UseBackColor = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dataViewControl1);
			this.LookAndFeel.SkinName = "Caramel";
			this.LookAndFeel.UseDefaultLookAndFeel = false;
			this.Name = "BackupControl";
			this.Load += new System.EventHandler(this.BackupControl_Load);
			this.OnActivateControl += new qualenix.ActivateControlEvent(this.BackupControl_OnActivateControl);
			this.OnChangeDataSource += new qualenix.SimpleEvent(this.BackupControl_OnChangeDataSource);
			this.Controls.SetChildIndex(this.dataViewControl1, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
