/*
 * Builds the main ribbon window at start-up and handles its first-level commands. The constructor
 * logs in through Connection and disposes the form if login fails. It then picks the active host,
 * chooses a global branding with fallbacks, and sets up controls, skins, the message panel and the
 * progress display. Navigation-bar panels are added per Class and recorded in controlList, so the
 * main and info variants add each class's panel once. Auto-start runs each host class's Start
 * method and records its id in startedList, which the statistics counter and the auto-start
 * manager dialog share. Event handlers add data-source connections, change the password and search
 * across hosts.
 */
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.Skins;
using FastColoredTextBoxNS;
using cyroVel.AsyncSearch;
using cyroVel.SystemForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;
using Branding = telveTor.Branding;


namespace qualenix.forms {
	/// <summary> Главная форма программы (класс MainForm) </summary>
	public partial class MainForm : DevExpress.XtraBars.Ribbon.RibbonForm, IMainForm {
		#region constructor
		/// <summary>
		/// Any exception during construction is caught at the end and shown, so the form can be
		/// left partly initialised. A failed login disposes the form and returns before
		/// InitializeComponent runs.
		/// </summary>
		public MainForm(string token, string[] args) {
			try {
				int port = DEFAULT_CEF_PORT;

				// Starting from DEFAULT_CEF_PORT, the do-while rescans every active TCP listener
				// after each increment until none holds port. For example, if the default port and
				// the next one are both listening, port ends two above the default. Any failure
				// while reading listeners is swallowed and leaves the current value.
				try {
					System.Net.NetworkInformation.IPGlobalProperties ipG = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
					if (ipG != null) {
						System.Net.IPEndPoint[] endPoints = ipG.GetActiveTcpListeners();
						if ((endPoints != null) && (endPoints.Length > 0)) {
							bool next = false;
							do {
								next = true;
								foreach (System.Net.IPEndPoint endPoint in endPoints) {
									if (endPoint.Port == port) {
										++port;
										next = false;
										break;
									}
								}
							}
							while (!next);
						}
					}
				}
				catch { }
				// The captured context belongs to the thread running the constructor;
				// AutoStartHost later posts Start calls through it.
				Utils.MainSynchronizationContext = context = System.Threading.SynchronizationContext.Current;
				Common.checkServerProcess();
				searchString = token;
				// Login is skipped in the designer. A false result disposes the form and returns,
				// so nothing below runs.
				if (!DesignMode) { if (!Connection.Login(args)) { Dispose(); return; } }
				if (args != null) {
					foreach (string str in args) {
						// Only an argument that splits into exactly two parts on '=' sets
						// activeHostId. A later matching argument overwrites an earlier one, and a
						// value containing another '=' is ignored.
						if (str.StartsWith("active-host-id")) {
							string[] strs = str.Split('=');
							if (strs.Length == 2) { activeHostId = strs[1]; }
						}
					}
				}

				// When no argument supplied an id, the ini ActiveHost entry is used, defaulting to
				// localhost.
				if (string.IsNullOrEmpty(activeHostId)) {
					activeHostId = MainIni.ReadString("SETTINGS", "ActiveHost", "localhost");
				}
				// A missing host is reported, but construction continues and the fallback branding
				// below is tried.
				Host host = (Connection.Hosts[activeHostId] as Host);
				if (host != null) {
					Branding.Branding.GlobalBranding = host.Branding;
				}
				else {
					Messages.showException(new Exception("Не удалось найти сервер " + activeHostId + "\nactive-host-id"));
				}
				// Fallback order: the active host's branding, then the local host's or, without a
				// local host, the branding of the server item's owner host, then the support
				// host's. Each later step runs only while branding is still null or not loaded.
				if ((Branding.Branding.GlobalBranding == null) || (!Branding.Branding.GlobalBranding.isLoaded)) {
					if (Connection.LocalHost != null)
					{
						Branding.Branding.GlobalBranding = Connection.LocalHost.Branding;
					}
					else if (Connection.ServerItem != null && !string.IsNullOrEmpty(Connection.ServerItem.HostOwnerId))
					{
						Branding.Branding.GlobalBranding = Branding.Branding.GetBrandingByHostId(Connection.ServerItem.HostOwnerId);
					}
					if ((Branding.Branding.GlobalBranding == null) || (!Branding.Branding.GlobalBranding.isLoaded)) {
						if (Connection.SupportHost != null)
						{
							Branding.Branding.GlobalBranding = Connection.SupportHost.Branding;
						}
					}
				}

				InitializeComponent();
				SetAllControlsEnable(false);
				// The extra skins assembly is loaded from the application folder by reflection and
				// its Register method is invoked. Any failure, such as a missing file, is
				// swallowed and also skips the three SkinManager calls, so the form starts without
				// them.
				if (Common.CheckParam(@"Вид/Использовать дополнительные стили", true)) {
					try {
						System.Reflection.Assembly asBS = System.Reflection.Assembly.LoadFile(Utils.AppPath + "DevExpress.BonusSkins.v18.1.dll");
						if (asBS != null) { 
							object obj = asBS.CreateInstance("DevExpress.UserSkins.BonusSkins");
							if (obj != null)
								obj.GetType().GetMethod("Register").Invoke(obj, null);
						}
						SkinManager.EnableFormSkins();
						SkinManager.EnableFormSkinsIfNotVista();
						SkinManager.EnableMdiFormSkins();
					}
					catch { }
				}
				Common.Mode = CoreMode.Main;
				// The monitor is parented to MessagePanel and its state changes go to
				// MessageControl_OnChangeState. The panel and both its pages are hidden further
				// down.
				MessageMonitor messageControl = new MessageMonitor();
				messageControl.Parent = this.MessagePanel;
				this.messageControl = messageControl;
				this.messageControl.OnChangeState += new SimpleEvent(this.MessageControl_OnChangeState);
				this.UserMenu.ImageIndex = Images.GetImageIndex(Icons.account);
				this.barBtnHome.ImageIndex = Images.GetImageIndex(Icons.home);
				this.btnStop.ImageIndex = Images.getIndex(Icons.gear_stop);
				Common.SetAddIn();
				Common.Mode = CoreMode.Main;
				// The title is the branding header plus the short version. It dereferences
				// GlobalBranding, so if every fallback left branding null, construction ends in
				// the outer catch here.
				Text = Branding.Branding.GlobalBranding.FormHeader + " (" + Utils.ShortVersion + ")";
				{
					// An icon that cannot be loaded is reported and start-up continues. The
					// server-button bitmap below is not wrapped, so its failure propagates to the
					// constructor's outer catch.
					string iconPath = Branding.Branding.GlobalBranding.AppIconPath;
					if (!string.IsNullOrEmpty(iconPath))
					{
						try
						{
							Icon iconOrder = new Icon(iconPath);
							this.notifyIconLORRATRO.Icon = iconOrder;
						}
						catch (Exception ex)
						{
							Messages.showException(ex);
						}
					}
					if (!string.IsNullOrEmpty(Branding.Branding.GlobalBranding.ServerButtonPath))
					{
						Bitmap image = new Bitmap(Branding.Branding.GlobalBranding.ServerButtonPath);
						ribbonControl.ApplicationIcon = image;
					}
				}
				MessagePanel.Visible = false;
				messageControl.PageErrors.PageVisible = false;
				messageControl.PageMessages.PageVisible = false;

				this.MessagePanel.Visible = false;
				this.splitter2.Visible = false;
				this.tsCmddRow.Visible = false;
				// menuCount records how many links the host popup menu has at this point in
				// construction.
				this.menuCount = chooseHostPopupMenu.ItemLinks.Count;
				(this.cbSeach as DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit).ButtonClick += cbSeach_ButtonClick;
				cbSeach.KeyDown += cbSeach_KeyDown;

				FillRecents();
				// Common receives this form as its synchronization object and main form, and the
				// static instance is set only after the controls above exist.
				Common.SynchronizeObject = this;
				ribbonControl.Minimized = true;
				Common.MainForm = this;

				instance = this;
				// The saved skin name falls back to the branding's form skin.
				SkinName = MainIni.ReadString("SETTINGS", "Skin", Branding.Branding.GlobalBranding.FormSkin);
				tbServerLog.Checked = Common.CheckParam("При загрузке/Включить запись логов сервера", false);
				DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation loc = (DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation)MainIni.ReadInt("SETTINGS", "ToolbarLocation", (int)ribbonControl.ToolbarLocation);
				ribbonControl.ToolbarLocation = loc;
				
				tbStyles.Strings.Clear();
				// The no-style entry takes slot 0, so each skin's index follows it. Clicking the
				// entry whose name equals SkinName applies the saved skin.
				tbStyles.Strings.Add("Без стиля");

				foreach (SkinContainer skin in SkinManager.Default.Skins) {
					int idx = tbStyles.Strings.Add(skin.SkinName);
					if (skin.SkinName == SkinName) { tbStyles.ItemLinks[idx].Item.PerformClick(); }
				}
				// The caption shows the current task text plus '+N' for the remaining tasks; for
				// example, task_count 3 gives 'text+2'. The stop and tasks buttons are shown only
				// while task_count > 0 and are touched only when their visibility actually
				// changes. Application.DoEvents lets the UI repaint while the work runs.
				ProgressMonitorControl.OnStep += delegate(string text, int step, int task_count) {
					btnTasks.Caption = text;
					if (task_count > 1) btnTasks.Caption += "+" + (task_count - 1).ToString();
					btnTasks.EditValue = step;
					BarItemVisibility visibility = (task_count > 0) ? BarItemVisibility.Always : BarItemVisibility.Never;
					if (visibility != btnStop.Visibility) { btnStop.Visibility = btnTasks.Visibility = visibility; }
					step_calls++;
					Application.DoEvents();
				};
				SetControls();
				CommandContext = Connection;
			}
			catch (Exception ex) { Messages.showException(ex, "При создании главной формы"); }
		}
		#endregion constructor

		#region private
		private readonly Dictionary<BarItem, Item> buttonMap = new Dictionary<BarItem, Item>();
		private DevExpress.Utils.DefaultBoolean isVersionFixed = DevExpress.Utils.DefaultBoolean.Default;
		private DateTime checkVersionDate = DateTime.MinValue;
		/// <summary>
		/// Holds keys of the form 'classId:MainControl' and 'classId:InfoControl'. It marks panels
		/// that were already added, so repeat calls are ignored.
		/// </summary>
		private readonly List<string> controlList = new List<string>();
		private readonly Dictionary<string, ToolStripDropDownButton> formBarMap = new Dictionary<string, ToolStripDropDownButton>();
		private readonly Dictionary<Form, ToolStripButton> btnFormMap = new Dictionary<Form, ToolStripButton>();
		private readonly Queue<QualenixMessage> runableMessagesQueue = new Queue<QualenixMessage>();
		/// <summary>
		/// Ids of classes whose Start has been run. It prevents a second Start and feeds the
		/// started/total counter.
		/// </summary>
		private readonly List<string> startedList = new List<string>();
		private readonly Dictionary<String, ToolStrip> toolBarMap = new Dictionary<string, ToolStrip>();
		/// <summary>
		/// This marquee editor replaces the search editor while a search runs.
		/// </summary>
		private DevExpress.XtraEditors.Repository.RepositoryItemMarqueeProgressBar cbSearchProgressBar = new DevExpress.XtraEditors.Repository.RepositoryItemMarqueeProgressBar();
		private BarButtonGroup barLinksGroup = new BarButtonGroup();
		private ItemList barButtonsMap = new ItemList(UniqueType.Id);
		/// <summary> Добавляет панель компонента </summary> 
		internal void AddControlPanel(Class cls, Control control) {
			if ((cls == null) || (control == null)) { return; }
			string text = cls.Host.IsLocal ? cls.Label : cls.Host.Name + "." + cls.Label;
			AddNavBarGroup(MainNavBar, control, text, cls.ImageIndex);
		}

		/// <summary>
		/// The group is added on the UI thread via BeginInvoke. The duplicate check runs there as
		/// well, so two queued calls for one class add one group. When ctrl is given, it is wrapped
		/// in a QualenixControl stored in group.Tag, and the status set here is cleared only on
		/// that path.
		/// </summary>
		internal void AddControlPanel(Class cls, Control panel, Control ctrl) {
			if ((cls == null) || (panel == null)) { return; }
			Messages.Status("Загрузка панели '" + cls.FullLabel + "'");
			BeginInvoke(new Action(delegate {
				if (controlList.Contains(cls.Id + ":MainControl")) { return; }
				controlList.Add(cls.Id + ":MainControl");
				string text = Utils.ClearLabel(cls.Label);
				DevExpress.XtraNavBar.NavBarGroup group = AddNavBarGroup(MainNavBar, panel, text, cls.ImageIndex);
				if (ctrl == null) return;
				QualenixControl panelControl = new QualenixControl();

				panelControl.Controls.Add(ctrl);
				ctrl.Dock = DockStyle.Fill;
				group.Tag = panelControl;
				Common.SetStyle(panelControl);
				Messages.ClearStatus();
				// The handler is attached before BackColor is set to Transparent, so that change
				// itself raises ctrl_BackColorChanged.
				ctrl.BackColorChanged += ctrl_BackColorChanged;
				ctrl.BackColor = Color.Transparent;
			}));
		}

		/// <summary>
		/// Runs synchronously and targets InfoNavBar. It shares controlList but uses the
		/// ':InfoControl' suffix, so one class can have both a main panel and an info panel.
		/// </summary>
		internal void AddInfoControl(Class cls, Control ctrl) {
			if ((cls == null) || (ctrl == null)) { return; }
			if (controlList.Contains(cls.Id + ":InfoControl")) { return; }
			Messages.Status("Загрузка панели '" + cls.FullLabel + "'");
			controlList.Add(cls.Id + ":InfoControl");
			string text = cls.Label;
			AddNavBarGroup(InfoNavBar, ctrl, text, cls.ImageIndex);
		}

		/// <summary>
		/// Places control in a new control-container group between BeginUpdate and EndUpdate. It
		/// links control.Tag to the group so the two handlers below can reach it. Returns null for
		/// a null control or when any exception is thrown.
		/// </summary>
		internal DevExpress.XtraNavBar.NavBarGroup AddNavBarGroup(DevExpress.XtraNavBar.NavBarControl navBar, Control control, string text, int Icon) {
			if (control == null) { return null; }
			Common.SetStyle(control);
			try {
				navBar.BeginUpdate();
				navBar.SmallImages = ImageList;
				navBar.LargeImages = Images.ImageList;
				DevExpress.XtraNavBar.NavBarGroup group = navBar.Groups.Add();
				group.Visible = true;
				group.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.ControlContainer;
				group.Caption = text;
				group.SmallImageIndex = Icon;
				group.SmallImage = (Image)Images.getImage(Icon);

				group.ControlContainer.Controls.Add(control);

				group.GroupCaptionUseImage = DevExpress.XtraNavBar.NavBarImage.Large;
				group.SmallImageIndex = Icon;
				control.Dock = DockStyle.Fill;
				// The control starts hidden. When its visibility changes,
				// NavBarGroupControl_VisibleChanged sets the owning group visible.
				control.Visible = false;
				control.Tag = group;
				control.VisibleChanged += NavBarGroupControl_VisibleChanged;
				control.TextChanged += NavBarGroupControl_TextChanged;
				navBar.EndUpdate();
				return group;
			}
			catch { return null; }
		}

		/// <summary>
		/// Keeps the group caption equal to the control's Text, using the Tag set in
		/// AddNavBarGroup.
		/// </summary>
		private void NavBarGroupControl_TextChanged(object sender, EventArgs e) {
			Control ctrl = (Control)sender;
			(ctrl.Tag as DevExpress.XtraNavBar.NavBarGroup).Caption = ctrl.Text;
		}

		private void NavBarGroupControl_VisibleChanged(object sender, EventArgs e) {
			((Control)sender).Tag.As<DevExpress.XtraNavBar.NavBarGroup>().Visible = true;
		}

		/// <summary>
		/// Each message is queued and then a run of the queue is attempted at once.
		/// </summary>
		internal void AddRunableMessage(QualenixMessage msg) {
			RunableMessagesQueue.Enqueue(msg);
			RunableMessageRun();
		}

		/// <summary>
		/// Classes are selected in sorted order, then each Start is posted to the main
		/// synchronization context rather than called directly. The Starts therefore run when that
		/// context processes its queue, after the Progress scope has already closed.
		/// </summary>
		private void AutoStartHost(Host h) {
			if (h == null) { return; }
			using (ItemList autoStarts = new ItemList()) {
				foreach (Class cls in h.Starts.Sorted) {

					// A class auto-starts when its AUTOEXEC ini entry is true. If the entry is
					// absent, the branding default decides. Launch and system auto-start classes
					// are always passed on.
					if (Common.AutoExecIni.ReadBool("AUTOEXEC", cls.Id, Branding.Branding.GlobalBranding.IsAutoExecClass(cls.Id)) || StartsRegardless(cls)) {
						autoStarts.Add(cls);
					}
				}
				using (new Progress(autoStarts.Count, "Старт")) {
					foreach (Class startCls in autoStarts) {
						// startCls is passed as the post state, so each callback receives its own
						// class.
						Utils.MainSynchronizationContext.Post(delegate(object state) {
							AutoStart(h, state as Class);
						}, startCls);
					}
				}
			}
		}

		/// <summary>
		/// When the main host is offline, only its support host is started now, and
		/// OnActivateMainHost is subscribed for the main host's activation. An online main host
		/// with no start classes is Reset before its classes are started.
		/// </summary>
		private void AutoStart() {
			if (Connection.MainHost == null) { return; }
			Messages.Status("Подготовка: " + Connection.MainHost.FullLabel);
			if (!Connection.MainHost.OnLine) {
				AutoStartHost(Connection.MainHost.SupportHost);
				Connection.MainHost.OnActivate += OnActivateMainHost;
				return;
			}
			if (Connection.MainHost.Starts.Count == 0) {
				Connection.MainHost.Reset();
			}
			AutoStartHost(Connection.MainHost);
		}

		/// <summary>
		/// Returns without starting when the class is already in startedList, or when auto-exec is
		/// off and Start is not a Launch method. Because of operator precedence, both cases are
		/// overridden when Start is a system auto-start method.
		/// </summary>
		private void AutoStart(Host h, Class cls) {
			try {
				Method start = cls.FindMethod("Start");
				if ((start == null) || (startedList.Contains(cls.Id) ||
					(!MainForm.IsAllowAutoExec(cls.Id) && (start.Modifier != MethodArea.Launch))) &&
					!start.IsSystemAutoStart) { return; }
				// The id is recorded before Run, so a Start that throws is not retried; its
				// exception is swallowed.
				startedList.Add(cls.Id);
				try {
					DateTime dt = DateTime.Now;
					cls.Run("Start");
					// Elapsed time around cls.Run is reported only when the start-report setting
					// is on.
					if (!Common.CheckParam("Сообщения/Сообщать о запуске модуля", false)) { return; }
					TimeSpan period = DateTime.Now - dt;
					Messages.OutingMessage("Started: " + cls.DisplayLabel + " (" + cls.FullId + ") - " + Utils.TimeSpanToString(period), "Приложения");
				}
				catch { }
			}
			finally {
				// The finally block refreshes the counter even after an early return. For example,
				// 3 started of 4 gives '3/4' and a colour from PercentToColor for 0.75 between red
				// and lime. Clicking the statistic opens AutoSrartManager.
				int total = h.Starts.Count;
				string value = startedList.Count + "/" + total;
				Color color = Utils.PercentToColor((float)startedList.Count / (float)total, Color.Red, Color.Lime);

				Messages.ShowStatistics(new StatMessage("Приложения=Установленные приложения", value,
					new SimpleMethod(AutoSrartManager), color));
			}
		}

		/// <summary>
		/// Performs the same AUTOEXEC lookup that AutoStartHost and AutoSrartManager do inline.
		/// </summary>
		private static bool IsAllowAutoExec(string cid) {
			bool isAE = Branding.Branding.GlobalBranding.IsAutoExecClass(cid);
			return Common.AutoExecIni.ReadBool("AUTOEXEC", cid, isAE);
		}

		/// <summary>
		/// Launch and system auto-start classes start regardless of the user's choice.
		/// </summary>
		private static bool StartsRegardless(Class cls) {
			Method start = cls.FindMethod("Start");
			return (start != null) && ((start.Modifier == MethodArea.Launch) || start.IsSystemAutoStart);
		}

		/// <summary>
		/// Lists only classes whose Start is neither Launch nor system auto-start, and pre-checks
		/// those with auto-exec on. A null dialog result changes nothing. Otherwise every class not
		/// started regardless, including any without a Start method, gets its AUTOEXEC entry
		/// written and is started or stopped to match. Panels and controls are then refreshed.
		/// </summary>
		private void AutoSrartManager() {
			if (Connection.MainHost == null) { return; }
			ItemList selected = new ItemList();
			ItemList avaliable = new ItemList();
			foreach (Class cls in Connection.MainHost.Starts) {
				Method start = cls.FindMethod("Start");
				if ((start == null) || (start.Modifier == MethodArea.Launch) || start.IsSystemAutoStart) {
					continue;
				}
				avaliable.Add(cls);
				if (!Common.AutoExecIni.ReadBool("AUTOEXEC", cls.Id, Branding.Branding.GlobalBranding.IsAutoExecClass(cls.Id))) { continue; }
				selected.Add(cls);
			}
			ICollection res = Dialog.ShowCheckBox(avaliable.Sorted, "Управление установкой и запуском приложений", selected, true) as ICollection;
			if (res == null) { return; }
			// The checked items are copied into an ItemList built with UniqueType.PathId, and
			// membership is tested against that list.
			avaliable = new ItemList(UniqueType.PathId);
			avaliable.AddRange(res);
			foreach (Class cls in Connection.MainHost.Starts) {
				if (StartsRegardless(cls)) { continue; }
				if (avaliable.Contains(cls)) {
					Common.AutoExecIni.Write("AUTOEXEC", cls.Id, true);
					AutoStart(Connection.MainHost, cls);
				}
				else {
					Common.AutoExecIni.Write("AUTOEXEC", cls.Id, false);
					AutoStop(cls);
				}
			}
			RestorePanels();
			SetControls();
		}

		/// <summary>
		/// Only a class in startedList is stopped, and it leaves the list only when Stop returns
		/// true. If a main host exists, the counter is refreshed in finally whatever the outcome.
		/// </summary>
		private void AutoStop(Class cls) {
			try {
				if (!startedList.Contains(cls.Id)) { return; }
				if (cls.Run("Stop").As<bool>()) {
					startedList.Remove(cls.Id);
					if (Common.CheckParam("Сообщения/Сообщать о запуске модуля", false)) {
						Messages.OutingMessage("Stoped: " + cls.DisplayLabel + " (" + cls.FullId + ")", "Приложения");
					}
				}
			}
			finally {
				if (Connection.MainHost != null) {
					string value = startedList.Count + "/" + Connection.MainHost.Starts.Count;
					Color color = Utils.PercentToColor((float)startedList.Count / (float)Connection.MainHost.Starts.Count,
						Color.Red, Color.Lime);
					Messages.ShowStatistics(new StatMessage("Приложения=Установленные приложения", value,
						new SimpleMethod(AutoSrartManager), color));
				}
			}
		}
		#endregion private

		#region event handlers
		private void miExit_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			Close();
		}

		/// <summary>
		/// The four buttons lead to the cases 1 to 4 handled in AddConnectionDialogButtonClick.
		/// </summary>
		private void tbAddConnect_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			DialogButton button1 = new DialogButton("На моем компьютере",
				"Для создания новой или подключения существующей локальной базы данных\nнужно указать папку на диске.", Images.GetImageIndex(Icons.folder));
			DialogButton button2 = new DialogButton("В локальной сети",
				"Будет произведен автоматический поиск доступных сеерверов " + Branding.Branding.GlobalBranding.FormHeaderShort + " в локальной сети", Images.GetImageIndex(Icons.network_workgroup));
			DialogButton button3 = new DialogButton("В глобальной сети",
				"Будет предоставлен список серверов " + Branding.Branding.GlobalBranding.FormHeaderShort + ", доступных в сети 'Интернет'", Images.GetImageIndex(Icons.network_internet));
			DialogButton button4 = new DialogButton("По IP",
				"Введите IP адрес сервера вручную", Images.GetImageIndex(Icons.network_lan));
			Dialog.ShowButtonsDialog("<b>Добавить новое подключение к источнику данных</b>\n<color=Gray>выберите один из способов подключения",
				tbAddConnect.ImageIndex, AddConnectionDialogButtonClick, button1, button2, button3, button4);
		}

		/// <summary>
		/// Collects address-to-label pairs, then creates one source per pair and resets the
		/// connection. Case 1 returns after CreateLocalHost without that loop. A cancelled dialog
		/// also returns without a reset.
		/// </summary>
		private void AddConnectionDialogButtonClick(object button, int res) {
			Dictionary<string, string> addresses = new Dictionary<string, string>();
			switch (res) {
				case 1:
					FolderBrowserDialog diag = new FolderBrowserDialog();
					diag.RootFolder = Environment.SpecialFolder.MyComputer;
					diag.Description = @"Выберите папку для хранения данных " + Branding.Branding.GlobalBranding.FormHeaderShort;
					if (diag.ShowDialog(this) != DialogResult.OK) { return; }
					string path = diag.SelectedPath;
					DirectoryInfo dir = new DirectoryInfo(diag.SelectedPath);
					// With no local host yet, the database gets a fixed root-domain owner name.
					// Otherwise the user is asked, with the folder name as the default.
					string owner = (Connection.LocalHost == null) ? "Корневой домен" : Dialog.InputBox("Введите название базы данных", dir.Name);
					CreateLocalHost(path, owner);
					return;
				case 2:
					// The server item returns the found servers as XML, and XName sets each
					// entry's display text via an XPath concat of owner, net and ip. Only servers
					// whose id is not already in Connection.Hosts are offered. If none remain, a
					// message is shown and an exception is thrown.
					if (Connection.ServerItem == null) { throw new QualenixException("Connection.ServerItem == null"); }
					using (xmlDocument doc = new xmlDocument()) {
						doc.LoadXML(Connection.ServerItem.FindServers());
						doc.XName = @"concat(@owner,' (',@net,', ip ',@ip, ')')";
						List<xmlElement> res1 = new List<xmlElement>();
						if (doc.Root != null) {
							foreach (xmlElement server in doc.Root.ChildElements) {
								string id = server.GetAttribute("id");
								if (Connection.Hosts[id] == null) {
									res1.Add(server);
								}
							}
						}
						if (res1.Count == 0) {
							Messages.ShowDialogMessage(@"В локальной сети не найдены новые активные севрера " + Branding.Branding.GlobalBranding.FormHeaderShort, @"Ошибка!");
							throw new QualenixException("В локальной сети не найдены новые активные севрера " + Branding.Branding.GlobalBranding.FormHeaderShort);
						}
						ICollection servers = Dialog.ShowCheckBox(res1, "Выберите сервер(ы)") as ICollection;
						if (servers == null) { return; }
						foreach (xmlElement server in servers) {
							path = server.GetValue("ip");
							owner = server.GetValue("owner");
							// Dictionary.Add throws on a repeated key, so two selected servers
							// with the same ip end this case with an exception.
							addresses.Add(path, owner);
						}
					}
					break;
				case 3:
					ItemList avaliableObjects = new ItemList();

					foreach (Object so in Connection.FindClass("H:000000000000000/D:*/C:ServerList").ObjectList.Objects) {
						string newIp = so.GetValue("IP");
						foreach (Host h in Connection.Hosts) {
							if (newIp.StartsWith(h.IP + @":")) { newIp = null; break; }
						}
						if (newIp != null) {
							avaliableObjects.Add(so);
						}
					}
					if (avaliableObjects.Count == 0) {
						throw new QualenixException("В глобальной сети не найдены новые активные севрера " + Branding.Branding.GlobalBranding.FormHeaderShort);						
					}
					ICollection result = Dialog.ShowCheckBox(avaliableObjects, "Выберите сервер") as ICollection;
					if (result == null) { return; }
					foreach (Object so in result) {
						path = so.GetValue("IP");
						owner = so.Label;
						addresses.Add(path, owner);
					}
					break;
				case 4:
					// The typed text serves as both key and label.
					path = Dialog.InputBox("Введите IP или DNS-имя сервера (<ip или dns>[:порт]) " + Branding.Branding.GlobalBranding.FormHeaderShort);
					if (!string.IsNullOrEmpty(path)) {
						addresses.Add(path, path);
					}
					break;
			}
			foreach (string key in addresses.Keys) {
				string value = addresses[key];
				// An empty label falls back to the address; CreateSource takes the label first and
				// the address second.
				if (string.IsNullOrEmpty(value)) { value = key; }
				Connection.CreateSource(value, key);
			}
			Common.Connection.Reset();
		}

		/// <summary>
		/// Repeats the dialog until the first two answers match, and returns if it is cancelled.
		/// vals[2] is passed as the old password and vals[1] as the new one.
		/// </summary>
		private void miChangePass_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			string[] labels = new string[] { "Подтвердите пароль", "Введите новый пароль", @"Введите старый пароль" };
			string[] vals;
			string np;
			string cp;
			do {
				vals = Dialog.InputBox(labels, null);
				if (vals == null) { return; }
				cp = vals[0];
				np = vals[1];
			} while (!cp.Equals(np));
			Connection.ChangePassword(vals[2], np);
		}

		private void StatusLabel_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			Home();
		}

		private void biLicense_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			try {
				Class licenses = Connection.FindClass(CLASS_LICENSES_PATH);
				// Having no licence objects is raised as an exception and shown through the same
				// catch as any other error.
				if (licenses.ObjectCount == 0) { throw new System.Runtime.InteropServices.ExternalException(@"У вас нет лицензий!"); }
				licenses.Run();
			}
			catch (Exception ex) { Messages.showException(ex); }
		}

		private void biConnections_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			try {
				((Item)Connection.FindItem(CLASS_CONNECTIONS_PATH)).Run();
			}
			catch (Exception ex) { Messages.showException(ex); }
		}

		private void biOwners_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			try {
				((Item)Connection.FindItem(CLASS_OWNERS_PATH)).Run();
			}
			catch (Exception ex) { Messages.showException(ex); }
		}

		private void OnHomeItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
			Common.RunApp(@"www.vendor.example");
		}

		/// <summary>
		/// Runs until the form is disposed, calling CheckStatistics every 10 seconds while the form
		/// is visible. While hidden, it re-checks Visible without sleeping.
		/// </summary>
		private void bwStatistics_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
			while (!IsDisposed) {
				if (!Visible) { continue; }
				System.Threading.Thread.Sleep(10000);
				CheckStatistics();
			}
		}

		#region поиск по всем серверам
		/// <summary>
		/// Replaces the search editor with a marquee bar and disables it, then calls Find with a
		/// callback. The callback runs the found item's default method and restores the editor on
		/// the UI thread. If Find returns false or forceAsyncSearch is set, a popup also searches
		/// the current host, its support-host chain and then all hosts, and the pattern is saved to
		/// recents. An empty pattern returns before anything changes.
		/// </summary>
		private void beginSearchOnHosts(ComboBoxEdit sender, string pattern, bool forceAsyncSearch) {
			if (string.IsNullOrEmpty(pattern)) { return; }
			biSeach.Edit = cbSearchProgressBar;
			biSeach.Enabled = false;
			cbSearchProgressBar.Stopped = false;

			bool connIsWar = Find(pattern, (item) => {
				Method method = null;
				if (item != null) { method = item.FindMethod(item.DefaultMethodName); }
				BeginInvoke(new Action(delegate {
					if (method != null) { item.Run(null, method); }
					biSeach.Edit = cbSeach;
					biSeach.EditValue = null;
					biSeach.Enabled = true;
					cbSearchProgressBar.Stopped = true;
				}));
			});
			if (forceAsyncSearch || (!connIsWar)) {
				// The popup sits at the form location plus the box bounds, shifted 8 pixels right,
				// and takes the box's size.
				AsyncSearchPopupForm popup = new AsyncSearchPopupForm(new Rectangle(Location.X + sender.Bounds.X + 8,
						Location.Y + sender.Bounds.Y, sender.Width, sender.Height));
				ItemList avaliable = new ItemList();
				Host host = Common.Connection.CurrentHost;
				while (host != null) {
					avaliable.Add(host);
					host = host.SupportHost;
				}
				avaliable.AddRange(Common.Connection.Hosts);

				popup.beginSearch(avaliable, pattern, 1f, new Action(delegate {

					biSeach.Edit = cbSeach;
					biSeach.EditValue = null;
					biSeach.Enabled = true;
					cbSearchProgressBar.Stopped = true;

				}));
				MainIni.AddRecent("RECENT", pattern);
				FillRecents();
			}
		}
		#endregion

		private void item_AfterCallMethod(Item sender, MethodEventArgs Args) {

		}

		/// <summary>
		/// Only the glyph button acts. An Item value is run directly; otherwise the text is
		/// searched and the box is cleared.
		/// </summary>
		private void cbSeach_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e) {
			if ((e.Button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph) && (sender is ComboBoxEdit)) {
				ComboBoxEdit cbe = (ComboBoxEdit)sender;

				Item item = (cbe.EditValue as Item);
				if (item != null) { item.Run(); }
				else {
					beginSearchOnHosts(cbe, cbe.EditValue as string, false);
					cbe.SelectedItem = null;
					cbe.EditValue = null;

				}
			}
		}
		/// <summary>
		/// Return searches the typed text without forcing the popup, then clears the box.
		/// </summary>
		private void cbSeach_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return) {
				ComboBoxEdit cbe = (ComboBoxEdit)sender;
				beginSearchOnHosts(cbe, cbe.EditValue as string, false);
				cbe.SelectedItem = null;
				cbe.EditValue = null;
			}

		}


		#endregion event handlers
	}
}
