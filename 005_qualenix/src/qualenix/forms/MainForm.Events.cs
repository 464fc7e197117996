/*
 * Handles the main window's menu and ribbon commands, startup loading, navigation bar group
 * selection, typed command execution and the one-at-a-time display of queued runnable messages.
 * PrepareForm drives startup: it shows a wait panel, restores window and panel settings from
 * MainIni, builds the icon form, reloads the hosts, restores the active navigation groups, then
 * wires the connections classes and applies fonts. Most handlers end in SetControls, which queues
 * a single UpdateForm call through BeginInvoke and uses InUpdate to drop repeat requests until
 * that call has run. SelectGroup and SelectNavGroup share the selectedNavGroupIndex counter to
 * limit re-entry when setting an active group raises ActiveGroupChanged again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.ControlsContainer;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraNavBar;
using DevExpress.XtraNavBar.ViewInfo;
using DevExpress.XtraWaitForm;
using qualenix.Controls;
using telveTor;
using telveTor.Branding;

namespace qualenix.forms
{
	partial class MainForm
	{
        #region " Functions "		

		#region " Menu Button Event Functions "
		// Обработка сообщения об изменении состояния
		void MessageControl_OnChangeState() {
			// Every state change goes through SetControls, so a burst of notifications produces at
			// most one queued UpdateForm.
			SetControls();
		}		

		/// <summary>
		/// Обработка события на кнопке автоматического входа по учётной записи
		/// </summary>
		private void miAutologin_CheckedChanged(object sender, ItemClickEventArgs e)
		{
			// The checkbox value is written to Connection.AutoLogin and then read back, so the
			// checkbox shows whatever value the setter actually kept.
			Connection.AutoLogin = miAutologin.Checked;
			miAutologin.Checked = Connection.AutoLogin;

		}

		/// <summary>
        /// Обработка события на кнопке "Сменить пользователя"
		/// </summary>
		private void miChangeUser_ItemClick(object sender, ItemClickEventArgs e) {
			// If the user declines, nothing changes.
			if (!Dialog.Confirm("Сменить пользователя?")) {
				return;
			}
			
			// Both flags are set before Close, and the new instance of the same executable is
			// started only after Close returns.
			Connection.AutoLogin = false;
			Common.ShutDown = true;
			Close();
			Process.Start(Application.ExecutablePath);
		}

		/// <summary>
        /// Обработка события на кнопке
		/// </summary>
		private void mi_Click(object sender, EventArgs e) {
			// Tool strip items carry their target Item in Tag; a Tag that is not an Item turns the
			// click into a no-op through the null-conditional call.
			var item = ((ToolStripItem)sender).Tag as Item;
			item?.Run();
		}
		
		private void miConfirmPassport_ItemClick(object sender, ItemClickEventArgs e) {
			Messages.InWork();
		}

		// Создание нового сертификата
		private void miCreateNewPassport_ItemClick(object sender, ItemClickEventArgs e) {
			try {
				// Without a user object the click does nothing; a failure to create the object or
				// to cast it to Item is shown by Messages.showException.
				if (Connection.UserObject != null) {
					((Item)Connection.UserObject.Class.CreateObject()).Run();
				}
			} catch (Exception ex) {
				Messages.showException(ex);
			}
		}

		/// <summary>
		/// Обработка события на "Редактировать паспорт".
		/// Запуск элемента пользователя запустит режим редактирования.
		/// </summary>
		private void miEditPassport_ItemClick(object sender, ItemClickEventArgs e) {
			// Running the user object opens it for editing; with no user object the click is
			// ignored.
			if (Connection.UserObject != null) {
                Connection.UserObject.Run();
            }
		}

		/// <summary>
		/// Обработка развёртывания формы на весь экран
		/// </summary>
		private void OnFullScreenCheckedChanged(object sender, EventArgs e) {
			// The choice is stored under SETTINGS/FullScreen, which RestoreForm reads back into
			// miFullScreen at startup.
			FullScreenMode = miFullScreen.Checked;
			MainIni.Write("SETTINGS", "FullScreen", miFullScreen.Checked);
		}

		/// <summary>
        /// Обработка события на кнопке "Скрыть приложение"
		/// </summary>
		private void miHide_ItemClick(object sender, ItemClickEventArgs e) {
			// Hiding reuses the tray menu handler and passes null for both sender and arguments.
			открытьToolStripMenuItem_Click(null, null);
		}

		/// <summary>
		/// Обработка события на кнопке "Загрузить сертификат".
		/// Операция осуществляется для объекта авторизации или для активного
		/// объекта, который Connection определяет как UserObject.
		/// </summary>
		private void miLoadPassport_ItemClick(object sender, ItemClickEventArgs e) {
            try {
                // The dialog is disposed by the using block; its filter label is built from the
                // branding's short form header.
                using (var openFile = new OpenFileDialog { DefaultExt = ".ocr", Filter = "Файл сертификата "  + Branding.GlobalBranding.FormHeaderShort + "|*.ocr" })
                {
                    if (openFile.ShowDialog(this) != DialogResult.OK) {
                        return;
                    }
	                // The user object is checked only after a file has been chosen; the exception
	                // goes to the catch below and is shown there.
	                if (Connection.UserObject == null)
	                {
		                throw new ExternalException("Connection.UserObject == null");
	                }

                    // A fresh object of the user's class is loaded from the chosen file and saved;
                    // Load and Save report failure by returning false, which is turned into an
                    // exception here.
                    Object item = Connection.UserObject.Class.CreateObject();
                    if (!item.XmlDoc.Load(openFile.FileName)) {
                        throw new ExternalException("Не удалось загрузить сертификат!");
                    }

                    if (!item.Save()) {
                        throw new ExternalException("Не удалось активировать сертификат!");
                    }

                    // On success the change-user path runs: it asks for confirmation and restarts;
                    // if declined, the saved certificate stays and the session continues.
                    miChangeUser_ItemClick(sender, e);
                }
			} catch (Exception ex) {
                Messages.showException(ex);
            }
		}

		/// <summary>
        /// Обработка события на кнопке "Открыть файл"
		/// </summary>
		private void miOpenFile_ItemClick(object sender, ItemClickEventArgs e) {

			// Cancelling returns without action; the chosen path is handed to Common.RunFile.
			var openFileDialog1 = new OpenFileDialog {
				Filter = Common.FileFilters,
				AddExtension = true
			};
			if (openFileDialog1.ShowDialog() != DialogResult.OK) {
				return;
			}
			Common.RunFile(openFileDialog1.FileName);
		}
		
		private void miRestorePassport_ItemClick(object sender, ItemClickEventArgs e) {
			Messages.InWork();
		}

		/// <summary>
        /// Обработка события на кнопке "Сохранить сертификат".
		/// Операция осуществляется для объекта авторизации или для активного
		/// объекта, который Connection определяет как UserObject.
		/// </summary>
		private void miSavePassport_ItemClick(object sender, ItemClickEventArgs e)
		{
			try
			{
				// Two catch levels split the handling: dialog and XML save failures are shown in
				// full by the inner catch, while a missing user or a CheckNecessary failure
				// reaches the outer catch as a popup, after which the user object, if present, is
				// run.
				if (Connection.UserObject == null)
				{
					throw new Exception("Connection.UserObject == null");
				}

				// When CheckNecessary returns false, no dialog opens and nothing is saved here.
				if (Connection.UserObject.CheckNecessary()) {
					try {
						// The proposed file name is the user's Name plus ".ocr", for example
						// "Ivanov.ocr".
						using (var saveFile = new SaveFileDialog { DefaultExt = ".ocr", FileName = Connection.UserObject.Name + ".ocr" }) {
							if (saveFile.ShowDialog(this) != DialogResult.OK) {
								return;																
							}
                            if(!Connection.UserObject.XmlDoc.Save(saveFile.FileName)) {
                                throw new ExternalException("Не удалось сохранить сертификат!");
                            }
						}
					} catch (Exception ex) {
						Messages.showException(ex);
					}
				}
				
			} catch (Exception ex) {
				Messages.ShowPopupMessage(ex.Message, "Внимание!");
                Connection.UserObject?.Run();
            }
		}
		#endregion

		#region " Layout Functions "
		/// <summary>
		/// Отображение окон программы каскадом
		/// </summary>
		private void miLayoutCascade_Click(object sender, EventArgs e) {
			// LayoutMdi arranges only the MDI child windows of this form.
			LayoutMdi(MdiLayout.Cascade);
		}

		/// <summary>
		/// Отображение окон программы в вертикальной расстановке
		/// </summary>
		private void miLayoutVertical_Click(object sender, EventArgs e) {
			LayoutMdi(MdiLayout.TileVertical);
		}

		/// <summary>
        /// Отображение окон программы в горизонтальной расстановке
		/// </summary>
		private void miLayoutHorizontal_Click(object sender, EventArgs e)
		{
			LayoutMdi(MdiLayout.TileHorizontal);
		}
		#endregion

		#region " MainNavBar Events "
		/// <summary>
        /// Обработка событие на изменение активной группы в MainNavBar
		/// </summary>
		private void navBarControl1_ActiveGroupChanged(object sender, DevExpress.XtraNavBar.NavBarGroupEventArgs e) {
			// Both navigation bars route group changes through SelectGroup and its re-entry guard.
			SelectGroup(e.Group);
		}
		#endregion

		void OnActivateMainHost(Host sender)
		{
			// The handler unsubscribes itself first, so each subscription fires only once.
			sender.OnActivate -= OnActivateMainHost;
			if(Connection.MainHost != null) {
				Connection.MainHost.Reset();
			}
			AutoStart();
		}

		/// <summary>
        /// Обработка события на открытии меню выбора хоста.
		/// </summary>
		private void chooseHostPopupMenu_BeforePopup(object sender, CancelEventArgs e) {
			using (new WaitCursor())
			{
				// Any exception during the refresh is swallowed, so the popup still opens with
				// whatever changes were already made.
				try
				{
					// Removing a link invalidates the ItemLinks enumerator, so each removal breaks
					// out and restarts the scan; the loop ends after a full pass removes nothing.
					// With two stale hosts that takes three passes.
					var repeat = true;
					while (repeat) {
						repeat = false;
						foreach (BarItemLink link in chooseHostPopupMenu.ItemLinks)
						{
							// Only links tagged with a Host that Connection.Hosts no longer
							// contains are removed; untagged links and links with other tags stay.
							if (link.Item.Tag != null && link.Item.Tag is Host && !Connection.Hosts.Contains((Item) (link.Item.Tag as Host)))
							{
								chooseHostPopupMenu.ItemLinks.Remove(link);
								repeat = true;
								break;
							}
						}
					}

					// Host entries are added after the stale ones are removed.
					CreateHostMenuItem();

					// Each icon is copied from its class; if a class is not found, that item keeps
					// its current image.
					var cls = Connection.FindClass(CLASS_OWNERS_PATH);
					if (cls != null) {
						biOwners.ImageIndex = cls.ImageIndex;
					}

					cls = Connection.FindClass(CLASS_CONNECTIONS_PATH);
					if (cls != null) {
						biConnections.ImageIndex = cls.ImageIndex;
					}

					// The license item is hidden on every popup whether or not its class is found;
					// SetIcons is where it is made visible.
					biLicense.Visibility = BarItemVisibility.Never;
					cls = Connection.FindClass(CLASS_LICENSES_PATH);
					if (cls != null) {
						biLicense.ImageIndex = cls.ImageIndex;
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
        /// Обработка события изменения данных в соединениях ip
		/// </summary>
		private void OnConnectionsChangeDataParam(Class cls, Dictionary<SourceStructure, UpdStructure> update) {
			// Any data change in a connections class resets the whole common connection, whichever
			// class or fields changed.
			Common.Connection.Reset();
		}


		/// <summary>
		/// подготовка режима выполнения с отладчиком
		/// </summary>
		private void PrepareDebug() {
			// Debug mode is entered only when AccessibleDescription contains "debug"; otherwise
			// nothing happens.
			if (AccessibleDescription == null || !AccessibleDescription.Contains("debug")) {
				return;
			}

			Common.Mode = CoreMode.Debug;			
			// The previous debug map is replaced each time.
			ItemFactory.DebugClasses = new Dictionary<string, string>();

			var keys = Common.DebugINI.ReadSection("DEBUG");

			foreach (var keyName in keys) {
			    // Each key is stored under the text after "/C:", e.g. "X/C:Y" maps "Y" to "X/C:Y";
			    // without "/C:" IndexOf gives -1, so the first two characters are dropped. A
			    // repeated suffix makes Add throw, and that exception is not caught in this
			    // method.
			    ItemFactory.DebugClasses.Add(keyName.Substring(keyName.IndexOf("/C:") + 3), keyName);
			}

			foreach (var keyName in keys) {
				try {
					// A second pass reports each key as OK or NOT_FOUND; the per-key try lets one
					// failing lookup leave the rest reported.
					var cls = Common.Connection.FindClass(keyName);
					if (cls != null) {
						Messages.OutingMessage("OK: " + keyName + " (" + cls.Label + ") v." + cls.ShortVersion, "DEBUG");
					} else {
						Messages.OutingMessage("NOT_FOUND: " + keyName, "DEBUG");
					}
				} catch (Exception ex) {
					Messages.showException(ex);
				}
			}
		}		

		/// <summary>
		/// На главной форме появляется информация о готовности ожидания выполнения процесса
		/// </summary>
		/// <param name="description">Описание выполняемого процесса</param>
		/// <returns></returns>
		protected ProgressPanel ShowWait(String description) {
            // The caller owns the returned panel and disposes it, as PrepareForm does with its
            // using block.
            ProgressPanel wPanel =  new ProgressPanel
		    {
		        BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat,
		        Caption = "Подождите",
		        Cursor = Cursors.WaitCursor,
		        Description = description,
		        Name = "progressPanel1",
		        ShowCaption = true,
		        TabStop = false,
		        Text = "progressPanel1",
		        BackColor = Color.Yellow,
		        ImageHorzOffset = 30
		    };
		    // The Appearance colour stays yellow, while the control's own BackColor is replaced by
		    // the form's colour after positioning.
		    wPanel.Appearance.BackColor = Color.Yellow;
			wPanel.Appearance.Options.UseBackColor = true;

			// Positioning also parents the panel to this form, which is what places it inside the
			// window.
			SetWaitPosition(wPanel);
		    wPanel.BackColor = BackColor;
			wPanel.Show();
			wPanel.BringToFront();
			return wPanel;
		}

		/// <summary>
		/// Расположения информационного окна о готовности ожидания выполнения процесса
		/// </summary>
		/// <param name="sender"></param>
		private void SetWaitPosition(ProgressPanel sender) {
			if (sender == null || sender.IsDisposed) {
				return;
			}
			// The panel is centred on the working area of the form's screen; with a 1920x1040 area
			// and a 300x100 panel, Top is 470 and Left is 810.
			Rectangle r = Screen.GetWorkingArea(this);
            sender.Top = (r.Height - sender.Height)/2;
            sender.Left = (r.Width - sender.Width)/2;
			sender.Parent = this;
		}

		/// <summary>
		/// Подготовка главной формы
		/// </summary>
		private void PrepareForm() {
			// The wait panel stays up for every loading step in this block and is disposed when it
			// ends.
			using (ShowWait("Идёт загрузка...")) {
				SetIcons();

				// Восстановление размера и расположения окна.
				RestoreForm();

				// IconForm has to exist before ReloadQualenix and the group restore, because
				// SelectGroup only activates controls when IconForm is not null.
				InitIconForm();
				IconForm.Show();
				ReloadQualenix();

				SetAllControlsEnable(true);
				SetUserMenu();

				// Every group is made visible, and the one whose caption matches the saved name
				// becomes active and is selected.
				var ln = MainIni.ReadString("SETTINGS", "MainNavBar.NavControl");
				
				try {
					// The loop runs over a copy of Groups, so it does not enumerate the live
					// collection while groups are activated.
					var list = new List<NavBarGroup>();
					foreach (NavBarGroup group in MainNavBar.Groups) {
						list.Add(group);
					}

					foreach (var group in list) {
						group.Visible = true;
						if (group.Caption == ln) {
							MainNavBar.ActiveGroup = group;
							SelectGroup(group);
						}
					}
				} catch {
				}

				// Same restore for the information bar, under its own key.
				ln = MainIni.ReadString("SETTINGS", "InfoNavBar.NavControl");
				
				try {
					var list = new List<NavBarGroup>();
					foreach (NavBarGroup group in InfoNavBar.Groups)
					{
						list.Add(group);
					}

					foreach (var group in list)
					{
						group.Visible = true;
						if (group.Caption == ln) {
							InfoNavBar.ActiveGroup = group;
							SelectGroup(group);
						}
					}
				}
				catch
				{
				}
				
				SetControls();
			}
			// A user whose Name still equals its oid is the case SetUserMenu labels as
			// registration; such a user is reset and run once the wait panel is gone.
			var user = Connection.UserObject;
			if (user != null)
			{
				if (user.Name == user.oid)
				{
					Connection.ResetUser();
					user.Run();
				}
			}

			// The link group is registered with the ribbon and placed first in the page header.
			ribbonControl.Items.Add(barLinksGroup);
			ribbonControl.PageHeaderItemLinks.Insert(0, barLinksGroup);

			// Each key in the Buttons section is resolved to an item and passed to AddBarButton.
			foreach (var key in BarButtonsIni.ReadSection("Buttons"))
			{
				var item = Connection.FindItem(key);
				AddBarButton(item);
			}

			var cCls = Connection.FindClass(CLASS_CONNECTIONS_PATH);
			if (cCls != null)
			{
				// Removing the handler before adding it keeps exactly one subscription per class
				// even if this code runs again.
				foreach (Class connectionsClass in cCls.Classes)
				{
					// Для обновления списка IP соединений. На старте, после загрузки списка с сервера.
					connectionsClass.OnChangeDataParam -= OnConnectionsChangeDataParam;
					connectionsClass.OnChangeDataParam += OnConnectionsChangeDataParam;
				}
			}

			// Установка крупного шрифта
			
		   var tbFontSize = LargeFont ? Font.Size * 1.5f : Font.Size;
		   // With LargeFont the size is multiplied by 1.5, e.g. 8.25 becomes 12.375; each new font
		   // keeps the control's own family and style.
		   var newFont = new Font(tbAddConnect.Appearance.Font.FontFamily, tbFontSize, tbAddConnect.Appearance.Font.Style);
		   tbAddConnect.Appearance.Font = newFont;
		   newFont = new Font(tbCmdClose.Font.FontFamily, tbFontSize, tbCmdClose.Font.Style);
		   tbCmdClose.Font = newFont;
		   newFont = new Font(tbCmdContext.Font.FontFamily, tbFontSize, tbCmdContext.Font.Style);
		   tbCmdContext.Font = newFont;
		   newFont = new Font(tbCmdRun.Font.FontFamily, tbFontSize, tbCmdRun.Font.Style);
		   tbCmdRun.Font = newFont;
		   newFont = new Font(tbCmdRun.Font.FontFamily, tbFontSize, tbCmdRun.Font.Style);
		   tbCmdRun.Font = newFont;
		}
		
		internal void SetAllControlsEnable(bool enable) {
			// Only the form, the main dock panel and the form's direct child controls are toggled.
			Enabled = enable;
			MainDockPanel.Enabled = enable;

			foreach (Control control in this.Controls) {
				control.Enabled = enable;				
			}
		}

		/// <summary>
        /// Перезагрузка ОДО
		/// </summary>
		internal void ReloadQualenix() {
			// lockClose stays set for the whole reload and is cleared in finally even when loading
			// throws.
			lockClose = true;
			try
			{
				// Pending window messages are processed before the form is cleared.
				Application.DoEvents();
				ClearForm();
				Messages.Status("Загрузка");
				var key = activeHostId;
				// The current host is looked up by activeHostId; the as cast yields null if that
				// entry is not a Host.
				Connection.CurrentHost = Connection.Hosts[key] as Host;
				CurrentHost = Connection.CurrentHost;

				// The parameter controls the ribbon's expand/collapse button and defaults to off.
				if (Common.CheckParam("При загрузке/Загрузка главного меню", false))
				{
					ribbonControl.ShowExpandCollapseButton = DefaultBoolean.True;
				}
				else
				{
					ribbonControl.ShowExpandCollapseButton = DefaultBoolean.False;
                }

                AutoStart();
				// Автозапуск поиска по строке составного запуска при загрузке
				if (searchString != null && searchString.Length > 0)
				{
					// The "odant:" prefix in the startup search string is rewritten to "qualenix:"
					// before searching. The string is then cleared so it runs only once.
					searchString = searchString.Replace("odant:", "qualenix:");
					Find(searchString);
					searchString = null;
				}
			}
			finally
			{
				// Status is cleared and controls refreshed on every exit path.
				Application.DoEvents();
				Messages.ClearStatus();
				SetControls();
				lockClose = false;
			}
		}

		private void ReloadQualenix(Host host) {
			try {
				// When there is more than one group, the first group becomes active even if host
				// is null.
				if (MainNavBar.Groups.Count > 1) {
					MainNavBar.ActiveGroup = MainNavBar.Groups[0];
				}

                if (host == null)
                    return;

				// The first call creates the tree and its "Проводник" group; later calls only
				// rebuild the existing tree for the new host.
				if (classTree == null)
				{
				    classTree = new ClassTree {
				        IgnoreChildHosts = true,
				        Dock = DockStyle.Fill,
				        Visible = false
				    };
				    classTree.CreateTree(host);
				    AddNavBarGroup(MainNavBar, classTree, "Проводник", Images.GetImageIndex(Icons.FormSync));
				}
				else {
					classTree.CreateTree(host);
				}

			} catch(Exception ex) {
				// Exceptions are shown instead of propagating.
				Messages.ShowException(ex);
			}
		}

		private void RestoreForm() {
			miFullScreen.Checked = MainIni.ReadBool("SETTINGS", "FullScreen");
			// Current bounds serve as defaults; the window state defaults to 2, which is
			// FormWindowState.Maximized.
			var w = MainIni.ReadInt("MainForm", "W", Width);
			var h = MainIni.ReadInt("MainForm", "H", Height);
			var l = MainIni.ReadInt("MainForm", "L", Left);
			var t = MainIni.ReadInt("MainForm", "T", Top);
			Bounds = new Rectangle(l, t, w, h);
			WindowState = (FormWindowState)MainIni.ReadInt("MainForm", "WS", 2);

			RestorePanels();
		}

		private void RestorePanels()
		{
			// LargeFont is read here, so RestoreForm must run before PrepareForm applies fonts.
			Is3D = Common.CheckParam("Рабочий стол/3D", false);
			LargeFont = Common.CheckParam("Рабочий стол/Крупный шрифт", false);

			if (Common.CheckParam("Рабочий стол/Навигационная панель"))
			{
				RestorePanelIni(MainDockPanel, true);
			}
			else {
				MainDockPanel.Visibility = DockVisibility.Hidden;
			}

			// The information panel's default comes from branding; the navigation panel has no
			// explicit default here.
			if (Common.CheckParam("Рабочий стол/Информационная панель", Branding.GlobalBranding.ShowInfoPanel))
			{
				RestorePanelIni(RightDockPanel, true);
			}
			else {
				RightDockPanel.Visibility = DockVisibility.Hidden;
			}

			// The ribbon is minimised, and may be minimised, unless "always open" is set.
			ribbonControl.Minimized = ribbonControl.AllowMinimizeRibbon = !Common.CheckParam("Главное меню/Всегда открыто", false);

			SetControls();
		}
		
		private void RestorePanelIni(DockPanel panel, bool alwaysVisible)
		{
			// Stored visibility defaults to AutoHide and is applied only when it differs from the
			// current value.
			var dv = (DockVisibility)MainIni.ReadInt("SETTINGS", panel.Name + ".Visibility", (int)DockVisibility.AutoHide);
			if (panel.Visibility != dv)
			{
				panel.Visibility = dv;
			}
			panel.Width = MainIni.ReadInt("SETTINGS", panel.Name + ".Width", panel.Width);
			// Both callers pass true, so a stored Hidden state is overridden and the panel is
			// shown.
			if (alwaysVisible && panel.Visibility == DockVisibility.Hidden)
			{
				panel.Show();
			}
		}

		#region " RunableMessage Functions "
		private void RunableMessageBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
			// The message form is shown from DoWork and kept alive by a DoEvents loop every 10 ms
			// until it or the main form is hidden.
			var form = new RunabelForm((QualenixMessage)e.Argument);
			form.Show();
			while (Visible && form.Visible) {
				System.Threading.Thread.Sleep(10);
				Application.DoEvents();
			}
		}

		private void RunableMessageBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
			// Clearing the worker reopens the gate in RunableMessageRun, which then starts the
			// next queued message.
			runableMessageBackWorker.Dispose();
			runableMessageBackWorker = null;
			Application.DoEvents();
			RunableMessageRun();
		}

		private void RunableMessageRun() {
			// At most one message runs at a time: a worker starts only while the form is visible,
			// the queue is non-empty and no worker exists; each completion dequeues the next one.
			if (Visible && RunableMessagesQueue.Count > 0 && runableMessageBackWorker == null) {
				runableMessageBackWorker = new BackgroundWorker();
				runableMessageBackWorker.DoWork += RunableMessageBackgroundWorker_DoWork;
				runableMessageBackWorker.RunWorkerCompleted += RunableMessageBackgroundWorker_RunWorkerCompleted;
				runableMessageBackWorker.RunWorkerAsync(RunableMessagesQueue.Dequeue());
			}
		}		
		#endregion

		#region " Command Functions "
		private void RunCommand(string p, bool mes) {
			// Runs the command without a parameter.
			RunCommand(p, null, mes);
		}

		private void RunCommand(string p, string param) {
			// Runs the command with output messages on.
			RunCommand(p, param, true);
		}		

		/// <summary>
		/// Выполнение команды в контексте результата выполнения предыдущей команды
		/// или в явно указанном контексте
		/// </summary>
		/// <param name="command"></param>
		/// <param name="param"></param>
		/// <param name="use_messages"></param>
		private void RunCommand(string command, string param, bool use_messages) {
			// Null or empty commands are ignored.
			if (string.IsNullOrEmpty(command)) {
				return;
			}

			command = command.Trim();
			if (!string.IsNullOrEmpty(param)) {
				param = param.Trim();
			}

			/* Сохранение в ini файле свойств и контекста выполнения команды 
			 * в формате
			 * хэш_команды=контекста_id<разделитель>текст_контекста
			 */
			if (ttbCmd.Visible && ttbCmd.Text.Length > 0) {
				// The command text goes into the recent list, and its context is stored under a
				// hash of the text as FullId|content.
				MainIni.AddRecent("COMMAND_RECENT", ttbCmd.Text);
				var hash = Utils.CorrectFieldName(Common.GetTextHash128(ttbCmd.Text));
				MainIni.Write("COMMAND_CONTEXT", hash, CommandContext.FullId + "|" + ttbContent.Text);
			}

			// Only the CommandContext call is timed.
			var w = new Stopwatch();
			w.Start();
			var result = string.IsNullOrEmpty(param)
				? CommandContext.Command(command)
				: CommandContext.Command(command, param);
			w.Stop();

			if (use_messages) {
				var span = Utils.TimeSpanToString(TimeSpan.FromMilliseconds(w.ElapsedMilliseconds));
				// The "no result" and "error context" markers are reported as size 0; any other
				// result reports its length, e.g. "abc" gives 3.
				var rsl_length = (result.Equals("no result") || result.Equals("error context")) ? 0 : result.Length;
				Messages.OutingMessage(CommandContext.DisplayLabel + " -> " + command + " (" + span + ")"
								+ " size: " + rsl_length + Environment.NewLine + result, "command");
			}

			SetControls();
			// Selecting all lets the next typed command replace the old text.
			ttbCmd.SelectAll();
		}

		// Команда выполняется с задержкой из условия намерения запустить другую команду
		private void run_tm_Tick(object sender, EventArgs e) {
			// The timer carries the command in Tag and is stopped and disposed before running, so
			// each timer fires only once.
			var tm = sender as System.Windows.Forms.Timer;
			var command = (string)tm.Tag;
			tm.Stop();
			tm.Dispose();
			Connection.Run(command);
		}		
		#endregion

		private void SavePanelIni(DockPanel panel) {			
			// These keys are the ones RestorePanelIni reads back.
			MainIni.Write("SETTINGS", panel.Name + ".Visibility", (int)panel.Visibility);
			MainIni.Write("SETTINGS", panel.Name + ".Width", panel.Width);
		}


		/// <summary>
		/// Выделение группы в одной из NavBar панелей
		/// </summary>
		/// <param name="group"></param>
		private void SelectGroup(NavBarGroup group) {
			// The counter allows one nested call: depth 0 and 1 proceed, depth 2 returns.
			// SelectNavGroup sets it to 1, so the ActiveGroupChanged it triggers still reaches
			// SelectGroup once.
			if (group == null || selectedNavGroupIndex > 1) {
				return;
			}
			selectedNavGroupIndex++;
			try {
				Control child = group.Tag as Control;
				// A group tagged with a control shows that control in IconForm; an untagged group
				// is passed on only when it is not in InfoNavBar.
				if (IconForm != null && child != null) {
					IconForm.SetActiveControl(child, group);
				}
				else if (IconForm != null && group.NavBar.Name != "InfoNavBar") {
					IconForm.SetActiveControl(null, group);
				}

				if (group.ControlContainer != null)
				{
					foreach (Control cnt in group.ControlContainer.Controls)
					{
						try
						{
							// Controls are made visible later through BeginInvoke, after the
							// current event finishes; errors are ignored.
							this.BeginInvoke(new Action(() =>
							{
								cnt.Visible = true;
							}));
						}
						catch
						{
						}
					}
				}
			} catch {
			}
			// The counter is restored on every path because all exceptions are caught above.
			selectedNavGroupIndex--;
		}

		internal void SelectNavGroup(object p) {
			if (selectedNavGroupIndex > 0) {
				return;
			}
			
			selectedNavGroupIndex++;
			// A non-group argument is ignored; null activates the first group with no Tag.
			if (p != null) {
				var group = p as NavBarGroup;
				if (group != null) {
					MainNavBar.ActiveGroup = group;
				}
			}
			else {
				foreach (NavBarGroup navBarGroup in MainNavBar.Groups) {
					if (navBarGroup.Tag == null) {
						MainNavBar.ActiveGroup = navBarGroup;
						break;
					}
				}
			}
			selectedNavGroupIndex--;
		}

		private void SetCmdSize() {
            // The command box gets the strip width minus the other items and 20 pixels of padding;
            // a 600-pixel strip with 150 pixels of other items leaves 430.
            int x = 20;
			foreach (ToolStripItem item in tsCmddRow.Items) {
			    if (item != ttbCmd) {
			        x += item.Width;
			    }
			}
			ttbCmd.Size = new Size(tsCmddRow.Width - x, ttbCmd.Height);
		}
		
		/// <summary>
		/// Ожидание выполнения процессов обновления вьюера и обновление вьюера, если окончание
		/// выполнения процессов обновления
		/// </summary>
		public void SetControls() {
			// BeginInvoke needs a window handle, so the call is skipped without one; InUpdate
			// stays set until the queued UpdateForm finishes, so repeated calls collapse into one.
			if (InUpdate || !Visible || IsDisposed || !IsHandleCreated) {
				return;
			}

			tsForms.BackColor = Color.Transparent;
			InUpdate = true;
			BeginInvoke(new Action(() =>{
				UpdateForm(); // Проверка готовности ОДО и корректировка режима отображения элементов формы в зависимости от статуса и режима.
				InUpdate = false;
			}));
		}

		private void SetDockPanels() {
			// Close buttons appear only on auto-hidden panels.
			RightDockPanel.Options.ShowCloseButton = RightDockPanel.Visibility == DockVisibility.AutoHide;
			MainDockPanel.Options.ShowCloseButton = MainDockPanel.Visibility == DockVisibility.AutoHide;
		}
		
		/// <summary>
		/// Установка пиктограмм
		/// </summary>
		private void SetIcons() {
			// If any lookup throws, the remaining assignments are skipped silently.
			try
			{
				tbMessages.ImageIndex = Images.GetImageIndex(Icons.FormMessage);
				tbErrors.ImageIndex = Images.GetImageIndex(Icons.FormErrors);
				tsCmddRow.ImageList = ImageList;
				tsForms.ImageList = ImageList;
				tbFormsClose.ImageIndex = Images.GetImageIndex(Icons.FormDelete);

				chooseHostPopupMenu.Manager.Images = ImageList;
				dockManager1.Images = ImageList;

				ribbonControl.Images = ImageList;
				miOpenFile.ImageIndex = Images.GetImageIndex(Icons.FormSubmit);
				miEditPassport.ImageIndex = Images.GetImageIndex(Icons.FormConnect, Icons.FormWindows);
				miCreateNewPassport.ImageIndex = Images.GetImageIndex(Icons.FormAdd, Icons.FormWindows);
				miConfirmPassport.ImageIndex = Images.GetImageIndex(Icons.FormUnlock);
				miChangeUser.ImageIndex = Images.GetImageIndex(Icons.FormDisconnect, Icons.FormWindows);
				miSavePass.ImageIndex = Images.GetImageIndex(Icons.FormInsert);
				miLoadPass.ImageIndex = Images.GetImageIndex(Icons.FormSubmit);
				miSertMenu.ImageIndex = Images.GetImageIndex(Icons.FormUnlock);
				miSendPass.ImageIndex = Images.GetImageIndex(Icons.FormPrivate, Icons.FormSubmit);
				miRestorePass.ImageIndex = Images.GetImageIndex(Icons.FormPrivate, Icons.FormAppend);
				btnHome.ImageIndex = Images.GetImageIndex(Icons.FormHome);
				miChangePass.ImageIndex = Images.GetImageIndex(Icons.FormPassword, Icons.FormWindows);
				tbAddConnect.ImageIndex = Images.GetImageIndex(Icons.FormTransfer, Icons.FormAdd);
				// The license item is made visible here; each host menu popup hides it again.
				biLicense.Visibility = BarItemVisibility.Always;
			}
			catch
			{
			}
		}
		
		private static void SetNavControl(NavBarControl NavBar) {
			// A large image list is assigned only if none is set yet.
			if (NavBar.LargeImages == null) {
				NavBar.LargeImages = Images.ImageList;
			}
			NavBar.NavigationPaneOverflowPanelUseSmallImages = false;
			NavBar.NavigationPaneMaxVisibleGroups = 0;

			// A single group hides the navigation pane overflow and splitter; with no groups only
			// the settings above apply.
			if (NavBar.Groups.Count == 1) {
				NavBar.Groups[0].NavigationPaneVisible = false;
				NavBar.OptionsNavPane.ShowOverflowPanel = false;
				NavBar.OptionsNavPane.ShowOverflowButton = false;
				NavBar.OptionsNavPane.ShowSplitter = false;
			} else if (NavBar.Groups.Count > 1) {
				foreach (NavBarGroup bar in NavBar.Groups) {
					bar.NavigationPaneVisible = true;
					// Large icons reuse each group's small image index.
					bar.LargeImageIndex = bar.SmallImageIndex;
				}
				NavBar.OptionsNavPane.ShowOverflowPanel = true;
			}
		}


		/// <summary>
		/// Установка сообщения о статусе в строке состояния
		/// </summary>
		/// <param name="caption">Описание элемента для которого необходимо отобразить статус</param>
		internal void SetStatusText(string caption) {
			// An empty caption shows "Готово"; an unchanged caption is not reassigned.
			if (string.IsNullOrEmpty(caption)) {
				caption = "Готово";
			}

			if (StatusLabel.Caption == caption) {
				return;
			}

			StatusLabel.Caption = caption;
		}
		
		/// <summary>
		/// Установка надписи и включения/выключения меню Пользователь в зависимости от режима работы ОДО
		/// </summary>
		private void SetUserMenu() {
            // Without a user, the menu shows the token login caption and is disabled.
            if (Connection.UserObject == null) {
                UserMenu.Caption = "Вход по токену";
                UserMenu.Enabled = false;
                return;
            }
			// A user without Root disables the menu but still gets a caption.
			if (Connection.UserObject.Root == null) {
				UserMenu.Enabled = false;
			}
			// When Name equals oid, the caption reads "Регистрация"; otherwise it is the user's
			// Name.
			string title = (Connection.UserObject.Name == Connection.UserObject.oid) ? "Регистрация" : Connection.UserObject.Name;
			UserMenu.Caption = title;
		}

		/// <summary>
		/// Проверка необходимости обновления клиента
		/// </summary>
		private void ShowCheckVersion()
		{
		}
		#endregion
	}
}
