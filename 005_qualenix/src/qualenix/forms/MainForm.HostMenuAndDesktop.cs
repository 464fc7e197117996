/*
 * Builds and updates the main window's host menu, status statistics, MDI window lists, desktop
 * icons, drag-and-drop targets and ribbon shortcut buttons, and saves settings on close. Host
 * submenus are rebuilt from Connection.Hosts by CreateHostMenuItem, and each host's check item and
 * its RemoteEvent handler keep them in step afterwards. CheckStatistics pushes memory, traffic,
 * log and version figures as StatMessage entries and posts a version check at most once a minute.
 * Drops on the icon desktop become desktop icons, and drops on the ribbon become bar buttons that
 * are persisted through BarButtonsIni. MainForm_FormClosing saves window, ribbon, panel and nav
 * bar state into MainIni before the connection is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraNavBar;
using telveTor.Branding;

namespace qualenix.forms
{
	public partial class MainForm : DevExpress.XtraBars.Ribbon.RibbonForm, IMainForm
	{
		private void ci_CheckedChanged(object sender, ItemClickEventArgs e)
		{
			// The check item carries its Host in Tag, as set up by CreateHostMenuItem, so the
			// toggle goes straight to Host.Active.
			BarCheckItem ci = (BarCheckItem)sender;
			Host host = ci.Tag as Host;
			host.Active = ci.Checked;
			// Pending window messages are pumped and the thread pauses briefly before the caption
			// changes, so work triggered by the Active change can run first.
			Application.DoEvents();
			Thread.Sleep(100);
			// The caption names the action a click would take: "Выкл." while the host is active,
			// "Вкл." while it is not.
			ci.Caption = ci.Checked ? "Выкл." : "Вкл.";
		}

		internal static bool CheckFiles()
		{
			DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath);
			// Only files in the startup folder whose names begin with "~" are collected.
			FileInfo[] files = dirInfo.GetFiles("~*");
			StringBuilder sb = new StringBuilder(files.Length * 100);
			foreach (FileInfo fileInfo in files)
			{
				if (sb.Length > 0) { sb.Append(Environment.NewLine); }
				sb.Append(fileInfo.Name);
			}
			// Returns false with no message when no such file exists; otherwise the names, one per
			// line, are shown in a popup and true is returned.
			if (sb.Length == 0) { return false; }
			Messages.ShowPopupMessage("Обнаружены не обновленные системные файлы " + Branding.GlobalBranding.FormHeaderShort + ": <b>" + sb + "</b>" +
									  "<color=red><b>Желательно перезапустить программу!</b></color>" + "\r\n" +
									  "<size=8><b>Внимание!</b> <color=gray> Если Вы уже делали это только что, закройте программу, затем, в диспетчере задач найдите и удалите процессы <b>qualenix.exe</b>, <b>talriZa.exe</b>, <b>devenv.exe</b> (Visual Studio). После этого снова запустите программу</color>.");
			return true;
		}

		/// <summary>
		/// Ведение логов на сервере
		/// </summary>
		private void CheckLogs()
		{
			// Flips the server log toggle and redraws the statistics, so the log entry's text and
			// colour follow the new state at once.
			tbServerLog.Checked = !tbServerLog.Checked;
			CheckStatistics();
		}

		/// <summary>
		/// Вывод статистики
		/// </summary>
		internal void CheckStatistics()
		{
			// Skips all work before the window handle exists or after disposal, because later
			// steps call BeginInvoke, which needs a live handle.
			if (!IsHandleCreated || IsDisposed) return;

			ShowStatistics(new StatMessage("Items=Количество созданных элементов", ItemFactory.Connection.RegisteredCount));
			ShowStatistics(new StatMessage("Methods=Количество созданных методов", ItemFactory.Connection.MethodCount));

			StatMessage smLog;
			if (tbServerLog.Checked)
			{
				// While logging is on, the value shown is the time elapsed since logStartDate, and
				// clicking the entry calls CheckLogs again.
				var timeString = Utils.TimeSpanToString(DateTime.Now - logStartDate);
				smLog = new StatMessage("Логи=Включена запись логов операций сервера, нажмите, что бы посмотреть", timeString, CheckLogs, Color.Lime);
			}
			else
			{
				smLog = new StatMessage("Логи=Включить запись логов сервера", "откл.", CheckLogs, Color.Gray);
			}
			ShowStatistics(smLog);

			#region WorkingSet - оперативная память

			long workingSet = Process.GetCurrentProcess().VirtualMemorySize64;
			long privateBytes = Process.GetCurrentProcess().PrivateMemorySize64;
			string memoryUsage;
			Color color;
			// When the virtual size is not above private bytes, memory is reported as "FULL" in
			// red. Otherwise the colour ratio is (private − virtual/5) / (virtual − private); for
			// example virtual 10 GB and private 4 GB give (4 − 2) / 6 ≈ 0.33.
			if (workingSet <= privateBytes)
			{
				memoryUsage = "FULL";
				color = Color.Red;
			}
			else
			{
				memoryUsage = Utils.ByteSizeToString(privateBytes);
				color = Utils.PercentToColor((privateBytes - workingSet / 5f) / (workingSet - privateBytes), Color.Lime, Color.Red);
			}
			var workingSetStr = "Память=Оперативная память, выделенная для работы " + Branding.GlobalBranding.FormHeaderShort + "\n" +
								"Всего доступно: " + Utils.ByteSizeToString(workingSet);
			ShowStatistics(new StatMessage(workingSetStr, memoryUsage, (Item)null, color));

			#endregion

			#region Трафик входящий
			int trafficIn = 0, trafficOut = 0;
			// Local hosts are left out, so only traffic to and from remote hosts is summed.
			foreach (Host host in Connection.Hosts)
			{
				if (host.IsLocal) continue;
				trafficIn += host.TrIn;
				trafficOut += host.TrOut;
			}

			var deltSpan = DateTime.Now - Common.StartTime;
			// divider grows with the minutes since Common.StartTime but cancels in the ratio, so
			// trafficPercent is trafficIn / 10,000,000; for example 5,000,000 bytes gives 0.5.
			var divider = ((float)deltSpan.TotalMinutes + 1) / 60;
			var maxTraffic = 10000000 * divider;
			var trafficPercent = trafficIn * divider / maxTraffic;

			// Traffic entries are shown only above 1000 bytes, so small totals add no entry.
			if (trafficIn > 1000)
			{
				var trafffic = Utils.ByteSizeToString(trafficIn);
				color = Utils.PercentToColor(trafficPercent, Color.Lime, Color.Red);
				ShowStatistics(new StatMessage("Трафик вх.=Входящий трафик", trafffic, ShowTraffic, color));
			}
			#endregion

			#region Трафик исходящий
			maxTraffic = 1000000 * divider;
			// Here the ratio reduces to trafficOut / 1,000,000, so outgoing traffic reaches red
			// ten times sooner than incoming.
			trafficPercent = trafficOut * divider / maxTraffic;
			if (trafficOut > 1000)
			{
				var trafffic = Utils.ByteSizeToString(trafficOut);
				color = Utils.PercentToColor(trafficPercent, Color.Lime, Color.Red);
				ShowStatistics(new StatMessage("Трафик исх.=Исходящий трафик", trafffic, ShowTraffic, color));
			}
			#endregion

			// Throttles the version check to once a minute; DateTime.MinValue means no check has
			// run yet.
			if (checkVersionDate != DateTime.MinValue && (DateTime.Now - checkVersionDate) < TimeSpan.FromMinutes(1)) return;
			// The check is posted to the UI thread, and the timestamp is stored before it runs, so
			// further calls within the minute skip it.
			BeginInvoke(new Action(() => { CheckVersion(); Common.CheckModulesVersion(); }));
			checkVersionDate = DateTime.Now;
		}

		private void CheckVersion()
		{
			// Without an online support host there is nothing to compare against, so no
			// compatibility entry is shown.
			if (Connection.SupportHost == null || !Connection.SupportHost.OnLine)
			{
				return;
			}

			var matchVers = 0;
			string[] files = MAIN_FILES.Split(';');
			int totalVer = files.Length;
			foreach (var file in files)
			{
				// A file matches when its local version is at least the support host's version. A
				// file missing locally reads as 0 and fails whenever the support version is
				// positive.
				if (LocalVersion64(file) >= SupportVersion64(file))
				{
					matchVers++;
				}
				else
				{
					Messages.OutingMessage(file, "НЕСОВМЕСТИМ");
				}
			}


			// The share of matching files becomes a percentage; for example 3 of 4 files gives 75%
			// in red, and only 100% turns green.
			var totalPercent = totalVer != 0 ? (float)matchVers / totalVer : 1;
			var message = "Ядро=Совместимость ядра " + Branding.GlobalBranding.FormHeaderShort + " " + totalPercent.ToString("##0%");
			var valueString = totalPercent.ToString("##0%");
			var color = totalPercent == 1 ? Color.Lime : Color.Red;
			Messages.ShowStatistics(new StatMessage(message, valueString, ShowCheckVersion, color));

			var bitModeStr = Platform.is32Bit ? "32 бит" : "64 бит";
			Messages.ShowStatistics(new StatMessage("Режим=Режим работы клиента " + Branding.GlobalBranding.FormHeaderShort, bitModeStr));


		}

		private void ClearForm()
		{
			// Each cached ToolStrip is disposed before the map is emptied, so no toolbar stays
			// alive once its entry is gone.
			foreach (ToolStrip ts in toolBarMap.Values)
			{
				ts.Dispose();
			}
			toolBarMap.Clear();
		}

		private void CloseGroup_Click(object sender, EventArgs e)
		{
			// The menu item's Tag holds the group key that DropDown_Opening and FormTypeMap use
			// for this window type.
			string id = (string)((ToolStripMenuItem)sender).Tag;
			foreach (var f in MdiChildren)
			{
				// The icon desktop is never closed by a group close.
				if (f == IconForm) continue;
				var of = f as QualenixForm;
				// QualenixForm children are grouped by ControlType, and other forms by their CLR
				// type name.
				var fType = of != null ? of.ControlType : f.GetType().ToString();
				if (fType != id) continue;

				f.Close();
			}
			UpdateFormBar();
		}

		private void CommandItem_Click(object sender, EventArgs e)
		{
			ToolStripItem mi = (ToolStripItem)sender;
			CommandContext = mi.Tag as Item;
		}

		private void contextMenuStrip1_Closing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			ToolStripDropDownMenu menu = (ToolStripDropDownMenu)sender;
			// When ItemClicked has stored a CheckOnClick item in Tag, the menu stays open, so
			// several options can be ticked in a row. Tag is cleared on every closing, so the next
			// close goes through.
			if (menu.Tag != null && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
			{
				e.Cancel = true;
			}
			menu.Tag = null;
		}

		private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ToolStripDropDownMenu menu = (ToolStripDropDownMenu)sender;
			menu.Tag = null;
			ToolStripMenuItem mi = e.ClickedItem as ToolStripMenuItem;
			if (mi == null || !mi.CheckOnClick) { return; }
			menu.Tag = mi;
		}

		private void Connection_Changed(Item sender)
		{
			// Mirrors the connection's current host and fires its change event so that dependent
			// views refresh.
			CurrentHost = Connection.CurrentHost;
			if (CurrentHost != null)
				CurrentHost.FireOnChange();
		}

		public void CreateIcon(Item item)
		{
			// Uses the fixed screen point (400, 200) as the drop position.
			CreateIcon(item, new Point(400, 200));
		}

		public void CreateIcon(Item item, Point point)
		{
			try
			{
				// point is in screen coordinates and is converted to the icon desktop's client
				// coordinates.
				var p = IconForm.PointToClient(point);
				// Any previous selection is cleared so the new icon ends up as the only selected
				// one.
				IconForm.ClearSelection();
				IconControl ic = new IconControl(item, p);
				ic.Selected = true;
			}
			catch (Exception ex)
			{
				Messages.showException(ex, "При создании ярлыка");
			}
		}

		private void CreateHostMenuItem()
		{
			// The popup is rebuilt from scratch in a BeginUpdate/EndUpdate pair, so it redraws
			// once at the end.
			chooseHostPopupMenu.BeginUpdate();
			chooseHostPopupMenu.ItemLinks.Clear();

			// beginGr puts the group separator before whichever optional item comes first,
			// depending on which branding flags are set.
			bool beginGr = true;
			if (Branding.GlobalBranding.ShowAddConnect)
			{
				chooseHostPopupMenu.ItemLinks.Add(tbAddConnect, beginGr);
				beginGr = false;
			}

			if (Branding.GlobalBranding.ShowConnections)
			{
				chooseHostPopupMenu.ItemLinks.Add(biConnections, beginGr);
				beginGr = false;
			}

			if (Branding.GlobalBranding.ShowOwners)
			{
				chooseHostPopupMenu.ItemLinks.Add(biOwners, beginGr);
			}

			chooseHostPopupMenu.ItemLinks.Add(biLicense);
			chooseHostPopupMenu.ItemLinks.Add(miOpenFile, true);
			chooseHostPopupMenu.ItemLinks.Add(miExit);

			// menuCount records how many fixed items exist before any host entries are added.
			menuCount = chooseHostPopupMenu.ItemLinks.Count;

			foreach (Host host in Connection.Hosts.Sorted)
			{
				// The handler is detached here and attached again at the end, so repeated rebuilds
				// never subscribe it twice.
				host.RemoteEvent -= Host_RemoteEvent;

				var ext = FindHostEdit(host);
				BarCheckItem ci;

				if (ext == null)
				{
					ext = new BarSubItem { Tag = host };

					ext.BeginUpdate();

					var fontSize = ext.Appearance.Font.Size;
					// The optional large-font setting scales the submenu font by 1.5.
					if (Common.CheckParam("Рабочий стол/Крупный шрифт", false)) fontSize *= 1.5f;

					ext.Appearance.Font = new Font(ext.Appearance.Font.FontFamily, fontSize);

					// The index Count − menuCount always points at the first fixed item, so each
					// host is inserted just before it. With 6 fixed items the first host goes in
					// at index 0, and the second goes before index 1, just after the first host,
					// which keeps the sorted order at the top of the menu.
					var l = chooseHostPopupMenu.ItemLinks[chooseHostPopupMenu.ItemLinks.Count - menuCount];
					l.Data = host;
					chooseHostPopupMenu.InsertItem(l, ext);

					ext.Manager.Images = Images.ImageList;

					ci = new BarCheckItem
					{
						Tag = host,
						CloseSubMenuOnClick = false
					};
					ci.BeginUpdate();
					// The CheckedChanged handler stays detached while Checked is set below, so
					// filling the menu does not toggle Host.Active.
					ci.CheckedChanged -= ci_CheckedChanged;
					ext.ItemLinks.Add(ci);
				}
				else
				{
					ci = (BarCheckItem)ext.ItemLinks[0].Item;
					ci.CheckedChanged -= ci_CheckedChanged;
				}

				ci.Checked = host.Active;
				ci.Caption = ci.Checked ? "Выкл." : "Вкл.";
				ci.Enabled = host.Connected;
				// The on/off item exists only for connected hosts. Otherwise it is hidden and
				// disabled.
				ci.Visibility = host.Connected ? BarItemVisibility.Always : BarItemVisibility.Never;

				ext.Caption = host.Label;
				ext.ImageIndex = host.ImageIndex;
				ext.ItemClickFireMode = BarItemEventFireMode.Immediate;
				// The current host's entry is shown bold, and disconnected hosts are shown grey.
				var fStyle = ((host == CurrentHost) ? FontStyle.Bold : FontStyle.Regular);
				ext.Appearance.Font = new Font(ext.Appearance.Font, fStyle);
				ext.Appearance.ForeColor = host.Connected ? Color.Black : Color.Gray;

				ci.EndUpdate();
				ext.EndUpdate();

				ext.ItemPress -= edit_ItemClick;
				ext.ItemPress += edit_ItemClick;

				host.RemoteEvent += Host_RemoteEvent;
				ci.CheckedChanged += ci_CheckedChanged;
			}
			chooseHostPopupMenu.EndUpdate();
		}

		internal bool CreateLocalHost(string file_name, string label)
		{
			if (string.IsNullOrEmpty(label)) label = "LocalHost";
			// Fails at once on an empty file name or when the source cannot be created. An empty
			// label falls back to "LocalHost".
			if (string.IsNullOrEmpty(file_name) || !Connection.CreateSource(label, file_name)) return false;

			// Ждем, пока нас не добавят
			DateTime st = DateTime.Now;
			// Calls Reset and pumps messages until the local host appears. After more than one
			// minute it gives up and returns false.
			while (Connection.LocalHost == null)
			{
				Connection.Reset();

				if ((DateTime.Now - st).TotalMinutes > 1) return false;
				Application.DoEvents();
			}
			CurrentHost = Connection.LocalHost;
			return true;
		}

		/// <summary>
		/// Для прозрачности у контролов-тулбаров для формы
		/// </summary>
		private void ctrl_BackColorChanged(object sender, EventArgs e)
		{
			((Control)sender).BackColor = Color.Transparent;
		}

		protected override void Dispose(bool disposing)
		{
			// The visual service is cleared once before and once after base disposal, and
			// container components are disposed last.
			if (disposing) Services.Visual.ClearBeforeBase(this);
			if (_ini != null) _ini.Dispose();

			if (cbSearchProgressBar != null) cbSearchProgressBar.Dispose();
			if (barLinksGroup != null) barLinksGroup.Dispose();
			if (barButtonsMap != null) barButtonsMap.Dispose();
			if (_barButtonsIni != null) _barButtonsIni.Dispose();
			if (barAndDockingController != null) barAndDockingController.Dispose();
			base.Dispose(disposing);
			if (disposing) Services.Visual.ClearAfterBase(this);
			if (disposing && (components != null)) { components.Dispose(); }
		}

		private void dockManager1_ActivePanelChanged(object sender, DevExpress.XtraBars.Docking.ActivePanelChangedEventArgs e)
		{
			SetDockPanels();
		}

		private void dockManager1_ClosedPanel(object sender, DevExpress.XtraBars.Docking.DockPanelEventArgs e)
		{
			Messages.ClearStatus();
			SetControls();
		}

		private void DropDown_Opening(object sender, CancelEventArgs e)
		{
			try
			{
				var menu = (ToolStripDropDownMenu)sender;
				// The menu's Tag holds the group key into FormTypeMap.
				var id = (string)menu.Tag;
				List<Form> found = new List<Form>();
				bool next = true;
				// Removing an item while a foreach runs over menu.Items would throw, so the scan
				// stops after each removal and restarts until a full pass removes nothing.
				while (next)
				{
					next = false;
					foreach (ToolStripItem ti in menu.Items)
					{
						ti.Font = new Font(ti.Font, FontStyle.Regular);
						if (ti.Tag != null && ti.Tag is Form)
						{
							Form f = ti.Tag as Form;
							// Items for forms still in the group are refreshed (title, 16×16 icon,
							// bold if active) and remembered in found. Items for forms no longer
							// in the group are removed.
							if (FormTypeMap.ContainsKey(id) && FormTypeMap[id].Contains(f))
							{
								ti.Text = f.Text;
								ti.Image = new Bitmap(f.Icon.ToBitmap(), new Size(16, 16));
								if (f == ActiveMdiChild) ti.Font = new Font(ti.Font, FontStyle.Bold);
								found.Add(f);
							}
							else
							{
								menu.Items.Remove(ti);
								next = true;
								break;
							}
						}
					}
				}

				List<Form> fl;
				if (FormTypeMap.TryGetValue(id, out fl))
				{
					foreach (Form f in fl)
					{
						// Adds an item for each form in the group that the menu does not list yet.
						if (found.Contains(f)) continue;
						ToolStripItem ti = menu.Items.Add(f.Text);
						ti.Tag = f;
						ti.Image = new Bitmap(f.Icon.ToBitmap(), new Size(16, 16));
						ti.Click += FormItem_Click;
						FontStyle fStyle = ((f == ActiveMdiChild) ? FontStyle.Bold : FontStyle.Regular);
						ti.Font = new Font(ti.Font, fStyle);
					}
				}
				// With only two items, or when the group key is unknown, the last item is clicked
				// directly and the drop-down is not shown. Any exception in this handler is
				// swallowed.
				if (menu.Items.Count == 2 || !FormTypeMap.ContainsKey(id))
				{
					menu.Items[menu.Items.Count - 1].PerformClick();
					e.Cancel = true;
				}
			}
			catch
			{
			}
		}

		private void edit_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			// Open menus are closed first. Clicking a disconnected host does nothing, and clicking
			// a connected one activates it and makes it current.
			chooseHostPopupMenu.Manager.CloseMenus();
			Host h = e.Item.Tag as Host;
			if (!h.Connected) return;
			h.Active = true;
			CurrentHost = h;
		}

		private void FillCommandRecents()
		{
			ttbCmd.Items.Clear();
			foreach (var r in MainIni.GetRecent("COMMAND_RECENT"))
			{
				ttbCmd.Items.Add(r);
			}
		}

		private void FillRecents()
		{
			cbSeach.Items.BeginUpdate();
			try
			{
				cbSeach.Items.Clear();
				foreach (string r in MainIni.GetRecent("RECENT"))
					cbSeach.Items.Add(r);
			}
			finally
			{
				cbSeach.Items.EndUpdate();
			}
		}

		internal bool Find(string p, Action<Item> onItemRunAction)
		{
			if (string.IsNullOrEmpty(p)) return false;

			// Empty input returns false without a search.
			var s = Utils.SupposeItemId(p);
			// An item's id (typed parts, X:...) or number (an OID) is looked up directly; any other single part, a ShortId
			// too, is a word for the search over the servers.
			if (s == Utils.SupposeItemIdResult.Error || s == Utils.SupposeItemIdResult.ShortId && p.IndexOf(':') < 0 && !Utils.IsOID(p)) return false;

			// With no callback the search runs on the calling thread. With a callback it runs on a
			// background thread at lowest priority, and Find returns before the search ends.
			if (onItemRunAction == null)
				Common.Find(p);
			else
				new Thread(() => Common.Find(p, onItemRunAction, false)) { Priority = ThreadPriority.Lowest, IsBackground = true }.Start();

			// Only accepted queries reach the recent list, and the search box's drop-down is
			// refilled from it right away.
			MainIni.AddRecent("RECENT", p);
			FillRecents();
			return true;
		}
		internal bool Find(string p)
		{
			return Find(p, null);
		}

		private BarSubItem FindHostEdit(Host h)
		{
			// Host entries are found by comparing the Host reference stored in each submenu's Tag;
			// null means the host has no entry yet.
			foreach (BarItemLink l in chooseHostPopupMenu.ItemLinks)
			{
				var e = l.Item as BarSubItem;
				if (e != null && ((e.Tag as Host) == h)) return e;
			}
			return null;
		}

		private void FormItem_Click(object sender, EventArgs e)
		{
			Form f = ((ToolStripItem)sender).Tag as Form;
			f.Activate();
			f.BringToFront();
			// A minimized window is restored after activation.
			if (f.WindowState == FormWindowState.Minimized) f.WindowState = FormWindowState.Normal;
			SetControls();
		}

		private void Host_RemoteEvent(Item sender)
		{
			// Hosts without a menu entry are ignored. Otherwise only the icon and the bold/regular
			// style are refreshed, not the whole menu.
			var ext = FindHostEdit(sender as Host);
			if (ext != null)
			{
				ext.ImageIndex = sender.ImageIndex;
				var fStyle = (sender == CurrentHost) ? FontStyle.Bold : FontStyle.Regular;
				ext.Appearance.Font = new Font(ext.Font, fStyle);
			}
		}

		private void Home()
		{
			IconForm.Activate();
			IconForm.BringToFront();
			SetControls();
		}

		private void IconForm_BackColorChanged(object sender, EventArgs e)
		{
			foreach (DevExpress.XtraBars.Ribbon.RibbonPageCategory cat in ribbonControl.PageCategories)
			{
				// Every ribbon page category takes on the desktop's background colour.
				cat.Color = IconForm.BackColor;
			}
		}

		private void InitIconForm()
		{
			// Runs only once; later calls keep the existing desktop.
			if (IconForm != null) return;
			IconForm = new IconForm();

			IconForm.MdiParent = this;
			IconForm.Dock = DockStyle.Fill;
			IconForm.CreateIcons();

			IconForm.BackColorChanged += IconForm_BackColorChanged;
		}

		public static string LocalVersion(string file_name)
		{
			// Returns an empty string when the name is empty or the file is unknown in the
			// application folder.
			if (!string.IsNullOrEmpty(file_name) && Connection.AppDir.Files.ContainsKey(file_name))
				return (Connection.AppDir.Files[file_name] as File).Version;
			else
				return string.Empty;
		}

		private static long LocalVersion64(string file_name)
		{
			if (!string.IsNullOrEmpty(file_name) && Connection.AppDir.Files.ContainsKey(file_name))
				return (Connection.AppDir.Files[file_name] as File).Ver64;
			else
				return 0;
		}


		private void MainDockPanel_ClosingPanel(object sender, DevExpress.XtraBars.Docking.DockPanelCancelEventArgs e)
		{
			// Only panels with a close button are affected: the panel is hidden and the close is
			// cancelled, so it can be shown again.
			if (e.Panel.Options.ShowCloseButton)
			{
				// А вообще, вроде как он уже должен был не быть видим, но, почему то нет (14.4.15)
				e.Panel.HideImmediately();
				e.Cancel = true;
			}
		}

		private void MainForm_DragDrop(object sender, DragEventArgs e)
		{
			// Drops are accepted only while the icon desktop is the active child.
			if (ActiveMdiChild != IconForm) return;
			// Each data format is checked in turn, so one drop may be handled for more than one
			// format.
			foreach (string format in e.Data.GetFormats())
			{
				object oData = e.Data.GetData(format);
				if (oData != null)
				{
					if (oData is IconControl)
					{
						IconControl ic = (IconControl)oData;
						DropItem(ic.Item, e);

					}
					else if (oData is ObjectList)
					{
						ObjectList l = (ObjectList)oData;
						// Icons from an object list are spread out horizontally 20 px apart; for
						// example a drop at X = 100 places them at 100, 120, 140.
						int delt = e.X;
						foreach (string id in l)
						{
							CreateIcon(l.Class.GetObject(id), new Point(delt, e.Y));
							delt += 20;
						}
					}
					else if (oData is Item)
					{
						DropItem(oData as Item, e);
					}
				}
			}
		}

		private void DropItem(Item i, DragEventArgs e)
		{
			if (i == null) return;

			// A drop inside the ribbon area creates a bar button, with only one per item FullId; a
			// drop anywhere else creates a desktop icon at the drop point.
			if (ribbonControl.ClientRectangle.Contains(ribbonControl.PointToClient(new Point(e.X, e.Y))))
			{
				if (barButtonsMap[i.FullId] == null) { AddBarButton(i); }
				else { Messages.ShowPopupMessage("Ярлык для \"" + i.Name + "\" уже создан."); }
			}
			else
			{
				CreateIcon(i, new Point(e.X, e.Y));
			}
		}

		private void AddBarButton(Item i)
		{
			if (i == null) return;

			// Removing before adding keeps one map entry per item, and the button is persisted
			// under "Buttons" keyed by FullId.
			barButtonsMap.Remove(i);
			barButtonsMap.Add(i);
			BarButtonLinkGroup grp = new BarButtonLinkGroup(i);
			grp.ItemButton.ItemClick += barButton_ItemClick;
			grp.CloseButton.ItemClick += closeButton_ItemClick;
			barLinksGroup.ItemLinks.Add(grp);
			BarButtonsIni.Write("Buttons", i.FullId, i.Name);
		}

		private void closeButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			var grp = e.Item.Tag as BarButtonLinkGroup;
			if (grp != null)
			{
				var item = grp.Context;
				if (item != null)
				{
					// The item is removed from the map and from the ini file, so the button does
					// not come back after a restart.
					barButtonsMap.Remove(item);
					BarButtonsIni.Remove("Buttons", item.FullId);
				}
				grp.ItemLinks.Clear();
				grp.Dispose();
			}
		}

		private void barButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
		{
			((Item)e.Item.Tag).Run();
		}

		private void MainForm_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// The effect starts as None, so anything that is not an Item, an IconControl or an
				// IconControl array is refused.
				e.Effect = DragDropEffects.None;
				if (ActiveMdiChild != IconForm) return;
				foreach (string format in e.Data.GetFormats())
				{
					object od = e.Data.GetData(format);
					if (od is Item || od is IconControl || ((od is Array) && (od as Array).GetType().GetElementType() == typeof(IconControl)))
					{
						e.Effect = e.AllowedEffect;
					}
				}
			}
			catch
			{
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The confirmation dialog is skipped during a program shutdown or when the setting is
			// off.
			if (!Common.ShutDown && Common.CheckParam("При закрытии/Показывать диалог при закрытии") && !Dialog.Confirm("Вы действительно хотите закрыть программу?"))
			{
				e.Cancel = true;
				return;
			}

			#region Сохраняем настройки
			#region FIX 7.8.14 это должно было сделать само закрытие контролов (родитель), но, почему то не случилось
			// Errors while closing the solution are ignored, so they cannot stop the rest of the
			// shutdown.
			try { Solution.CloseAll(); }
			catch { }
			#endregion
			try
			{
				// lockClose cancels the close, but nav bar groups are still saved, because that
				// part runs either way; the connection is disposed only when the close goes on.
				e.Cancel = lockClose;
				if (!e.Cancel)
				{
					if (IconForm != null)
					{
						IconForm.Dispose();
					}
					
					#region Настройки ленты;
					MainIni.Write("SETTINGS", "ToolbarLocation", (int)ribbonControl.ToolbarLocation);
					#endregion;

					SavePanelIni(MainDockPanel);
					SavePanelIni(RightDockPanel);

					#region Закрытие всех дочек;
					// n starts at the number of children and bounds the loop. If children keep
					// refusing to close, the close is cancelled once n drops below 0; for example
					// with 3 children this happens after 4 attempts.
					var n = MdiChildren.Length;
					while (MdiChildren.Length != 0)
					{
						if (n < 0)
						{
							e.Cancel = true;
							return;
						}
						MdiChildren[0].Close();
						n--;
					}
					#endregion;

					#region Состояние окна;
					MainIni.Write("MainForm", "WS", (int)WindowState);
					// The size and position are saved only in the Normal state, so a maximized or
					// minimized window keeps its last normal bounds.
					if (WindowState == FormWindowState.Normal)
					{
						MainIni.Write("MainForm", "W", Width);
						MainIni.Write("MainForm", "H", Height);
						MainIni.Write("MainForm", "L", Left);
						MainIni.Write("MainForm", "T", Top);
					}
					#endregion;

					#region Вкладка меню;
					if (ribbonControl.SelectedPage != null)
						MainIni.Write("SETTINGS", "SelectedPage", ribbonControl.SelectedPage.Text);
					#endregion;
				}

				#region Боковые вкладки;
				if (MainNavBar.ActiveGroup != null)
					MainIni.Write("SETTINGS", "MainNavBar.NavControl", MainNavBar.ActiveGroup.Caption);

				if (InfoNavBar.ActiveGroup != null)
					MainIni.Write("SETTINGS", "InfoNavBar.NavControl", InfoNavBar.ActiveGroup.Caption);
				#endregion;

				if (!e.Cancel) Connection.Dispose();
				#endregion;
			}
			catch { }

			// The ini file is saved even when the close was cancelled or an error was swallowed
			// above.
			MainIni.Save();
			Application.DoEvents();
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			PrepareDebug();
			// PrepareForm is posted to the message queue, so it runs after Load has returned.
			BeginInvoke(new Action(PrepareForm));
		}

		private void MainForm_Shown(object sender, System.EventArgs e)
		{
			ribbonControl.SendToBack();
			// Просигнализируем о том, что ядро требует перезагрузки
			if (Common.CheckParam("Сообщения/Предлагать перезагрузку при обновлении ядра", false)) CheckFiles();
			// The statistics background worker starts only once the window is first shown.
			bwStatistics.RunWorkerAsync();
		}

		private void MainForm_MdiChildActivate(object sender, System.EventArgs e)
		{
			// Mirrors the active MDI child and refreshes the controls that depend on it.
			ActiveQualenixForm = ActiveMdiChild;
			SetControls();
		}
	}
}
