/*
 * Builds the application's main ribbon window. It turns menu requests into DevExpress ribbon items
 * and tracks the active form, the command context and the current host. AddRibbonButton hands off
 * to AddRibbonItem, which either puts a new item on the toolbar, page header or status bar, or
 * goes through AddBarItem to find or create a category, page and group for it. CreateBarItem
 * builds each item, and the delegate stored in the item's Tag is later run by the shared
 * OnItemClick handler. Setting CurrentHost updates the shared Connection, reloads, saves the host
 * id and rewrites the window title using the text read from Version.cfg. Skin and host choices are
 * persisted through a lazily created INI object, and several setters end with SetControls so the
 * UI reflects the new state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.ViewInfo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraGrid.Views.Layout.ViewInfo;
using DevExpress.XtraNavBar;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using qualenix;
using qualenix.Attributes;
using System.ComponentModel;
using telveTor.Branding;

namespace qualenix.forms
{
    public partial class MainForm : RibbonForm, IMainForm
    {
        #region vars

        /// <summary>
        /// Backing field for the static Instance property; it holds null until something assigns
        /// it.
        /// </summary>
        private static MainForm instance;

        /// <summary>
        /// Список файлов для фонового обновления Win-приложения
        /// </summary>
        private const string MAIN_FILES = "talriZa.exe;qualenixLib.dll;talriZa64.exe;qualenixUpdater.exe";
        /// <summary>
        /// Change this through ActiveQualenixForm so that SetControls runs on each real change.
        /// </summary>
        private Form activeForm;
        private ClassTree classTree;
        private readonly SynchronizationContext context;
        /// <summary>
        /// Explicit command context; while it is null, the CommandContext property returns the
        /// shared Connection instead.
        /// </summary>
        private Item commandContext;
        /// <summary>
        /// Host last applied by the CurrentHost setter; it stays null until the first non-null host
        /// is assigned.
        /// </summary>
        private Host currentHost;
        private bool InUpdate;
        private bool is3d;
        private bool isLargeFont;
        //Признак того, что неудается залогиниться и форму нельзя закрывать
        private bool lockClose;
        private DateTime logStartDate;
        private int menuCount;
        private readonly MessageMonitor messageControl;
        private BackgroundWorker runableMessageBackWorker;
        private string searchString;
        private int selectedNavGroupIndex;
        /// <summary>
        /// Full path of Version.cfg, filled in by VersionFromSettings on its first read attempt.
        /// </summary>
        private string versionFileSettings;
        /// <summary>
        /// Cached text of Version.cfg. It stays null while the file is missing or unreadable, so
        /// every later read tries the file again.
        /// </summary>
        private string versionFromSettings;
        private string activeHostId = string.Empty;      // код активного хоста
        private int step_calls;

        public static MainForm Instance
        {
            // Plain read of the static field, with no lazy creation, so callers must allow for
            // null.
            get { return instance; }
        }

        #endregion

        /// <summary>
        /// Icon form that is refreshed when Is3D or LargeFont changes and hidden by FullScreenMode
        /// while the window resizes; every use here checks it for null.
        /// </summary>
        public IconForm IconForm { get; internal set; }

        /// <summary>
        /// Passes a null token on to the single-argument constructor.
        /// </summary>
        public MainForm() : this(null)
        {
        }

        /// <summary>
        /// Passes the token on with null as the second argument.
        /// </summary>
        public MainForm(string token) : this(token, null)
        {
        }

        // Добавить элемент в меню
        internal BarItem AddBarItem(string categoryName, string pageName, string groupName, string itemText, BarItemType itemType)
        {
            // Walks the ribbon path category, page, group by exact caption text, creating each
            // missing level. It returns an existing item whose link caption equals itemText, or a
            // new item of itemType appended to the group. Example: a call for page "Main", group
            // "Tools", text "Run" reuses those page and group if present, and once the caller has
            // captioned the first item "Run", a repeat call returns that item instead of adding
            // another. Any exception is shown to the user and null is returned.
            try
            {
                // Page and group names are required; throwing here routes the empty case to the
                // catch block, so the caller gets null after the error message.
                if (string.IsNullOrEmpty(pageName))
                    throw new Exception("Не указано название страницы");
                if (string.IsNullOrEmpty(groupName))
                    throw new Exception("Не указано название группы");
                RibbonPageCategory category = null;
                // An empty categoryName means the ribbon's default category; a non-empty one is
                // looked up by text and created on first use.
                if (!String.IsNullOrEmpty(categoryName))
                {
                    foreach (RibbonPageCategory item in ribbonControl.PageCategories)
                    {
                        if (item.Text != categoryName) continue;
                        category = item;
                        break;
                    }
                    if (category == null)
                    {
                        category = new RibbonPageCategory {Text = categoryName};
                        ribbonControl.PageCategories.Add(category);
                    }
                }
                if (category == null)
                    category = ribbonControl.DefaultPageCategory;

                RibbonPage page = null;
                foreach (RibbonPage item in category.Pages)
                {
                    if (item.Text != pageName) continue;
                    page = item;
                    break;
                }
                if (page == null)
                {
                    page = new RibbonPage(pageName);
                    category.Pages.Add(page);
                }

                RibbonPageGroup group = null;
                foreach (RibbonPageGroup item in page.Groups)
                {
                    if (item.Text != groupName) continue;
                    group = item;
                    break;
                }
                if (group == null)
                {
                    // New groups keep their full caption text and show no caption button.
                    group = new RibbonPageGroup(groupName) {AllowTextClipping = false, ShowCaptionButton = false};
                    page.Groups.Add(group);
                }

                // An empty itemText turns off reuse, so each such call appends a fresh item to the
                // group.
                if (!string.IsNullOrEmpty(itemText))
                    foreach (BarItemLink item in @group.ItemLinks)
                    {
                        if (item.Caption != itemText) continue;
                        return item.Item;
                    }

                BarItem barItem = CreateBarItem(itemType);
                group.ItemLinks.Add(barItem);
                return barItem;
            }
            catch (Exception ex)
            {
                Messages.showException(ex, "При создании элемента меню");
                return null;
            }
        }

        // Создать кнопку
        internal object AddRibbonButton(Item item, SimpleEvent func, ButtonPlace Place)
        {
            // Without a delegate no button is created. When an Item is supplied and creation
            // succeeds, the button is also recorded in buttonMap against that item.
            if (func == null) return null;
            var button = AddRibbonItem(BarItemType.Button, func, item, Place);
            if (item != null && button != null)
                buttonMap.Add((BarItem)button, item);
            return button;
        }

        internal object AddRibbonItem(BarItemType ItemType, SimpleEvent func, Item item, ButtonPlace Place)
        {
            // Places the item by Place. Toolbar, PageHeader and StatusBar each get a newly created
            // item, None creates nothing and ends in null, and any other value goes through
            // AddBarItem using the item's host, owner and domain labels as category, page and
            // group names. Any exception makes the method return null.
            try
            {
                if (func == null || IsDisposed)
                    return null;

                string hostName = string.Empty;
                string ownerName = string.Empty;
                string applicationName = string.Empty;
                string name = string.Empty;

                // With a null item all four names stay empty, so the default branch passes an
                // empty page name, AddBarItem reports it and this method returns null.
                if (item != null)
                {
                    name = item.Label;
                    if (item.Domain != null) applicationName = item.Domain.Label;
                    if (item.Owner != null) ownerName = item.Owner.Label;
                    if (item.Host != null) hostName = item.Host.Label;
                }

                BarItem barItem = null;
                // Example for the default branch: an item labelled "Run" whose host, owner and
                // domain labels are H, O and D lands in category H, page O, group D, and is then
                // captioned "Run".
                switch (Place)
                {
                    case ButtonPlace.Toolbar:
                        barItem = CreateBarItem(ItemType);
                        ribbonControl.Toolbar.ItemLinks.Add(barItem);
                        break;
                    case ButtonPlace.PageHeader:
                        barItem = CreateBarItem(ItemType);
                        ribbonControl.PageHeaderItemLinks.Add(barItem);
                        break;
                    case ButtonPlace.StatusBar:
                        barItem = CreateBarItem(ItemType);
                        // Status bar items are right-aligned and inserted at index 0, so each new
                        // one appears before the items added earlier.
                        if (barItem != null) barItem.Alignment = BarItemLinkAlignment.Right;
                        ribbonControl.StatusBar.ItemLinks.Insert(0, barItem);
                        break;
                    case ButtonPlace.None:
                        break;
                    default:
                        barItem = AddBarItem(hostName, ownerName, applicationName, name, ItemType);
                        break;
                }
                if (barItem != null)
                {
                    // The item's label, image and display label are applied first; attributes on
                    // the delegate's method can override them further down.
                    barItem.Caption = name;
                    if (item != null)
                    {
                        barItem.Glyph = Images.GetImage16(item.ImageIndex);
                        barItem.Hint = item.DisplayLabel;
                    }
                    // A non-null Tag means AddBarItem returned an item that is already wired. That
                    // item is returned as is, keeping its first delegate and skipping the
                    // attribute step, so OnItemClick is never attached twice.
                    if (barItem.Tag != null) 
                        return barItem;
                    barItem.ItemClick += OnItemClick;
                    barItem.Tag = func;
                }
                else
                {
                    return null;
                }
                // иконка
                object[] attributes = func.Method.GetCustomAttributes(typeof(IconAttribute), true);
                // Each attribute read here overrides a value from the item: IconAttribute replaces
                // the glyph, DisplayName the caption, Description the hint, and Category sets the
                // toolbar category. Only the first attribute of each kind is used, and inherited
                // attributes count.
                if (attributes.Length != 0)
                    barItem.Glyph = Images.GetImage16((attributes[0] as IconAttribute).ImageIndex);
                // отображаемое имя
                attributes = func.Method.GetCustomAttributes(typeof(DisplayNameAttribute), true);
                if (attributes.Length != 0)
                    barItem.Caption = (attributes[0] as DisplayNameAttribute).DisplayName;
                // описание
                attributes = func.Method.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attributes.Length != 0)
                    barItem.Hint = (attributes[0] as DescriptionAttribute).Description;
                // категория на панели инструментов
                attributes = func.Method.GetCustomAttributes(typeof(CategoryAttribute), true);
                if (attributes.Length != 0)
                    barItem.Category = new BarManagerCategory((attributes[0] as CategoryAttribute).Category);
                return barItem;
            }
            catch
            {
                return null;
            }
        }

        // добавить кнопку в панели
        internal BarItem AddToolBarItem(string itemText, BarItemType itemType)
        {
            // Appends a new captioned item to the ribbon toolbar without a click handler or Tag.
            // It returns null for a type that CreateBarItem does not handle.
            var barItem = CreateBarItem(itemType);
            if (barItem == null) return null;
            barItem.Caption = itemText;
            ribbonControl.Toolbar.ItemLinks.Add(barItem);
            return  barItem;
        }

        private static BarItem CreateBarItem(BarItemType itemType)
        {
            // Maps each BarItemType to a new DevExpress item. Editor kinds become a BarEditItem
            // carrying a newly created repository editor, so every call yields its own editor.
            // Unlisted values return null, which callers treat as failure.
            BarItem barItem = null;

            switch (itemType)
            {
                case BarItemType.Button: { barItem = new BarButtonItem(); break; }
                case BarItemType.Check: { barItem = new BarCheckItem(); break; }
                case BarItemType.SubItem: { barItem = new BarSubItem(); break; }
                case BarItemType.Static: { barItem = new BarStaticItem(); break; }
                case BarItemType.ButtonContainer: { barItem = new BarLinkContainerItem(); break; }
                case BarItemType.ListButton: { barItem = new BarListItem(); break; }
                case BarItemType.InRibbonGalleryButton: { barItem = new RibbonGalleryBarItem(); break; }
                case BarItemType.ButtonGroup: { barItem = new BarButtonGroup(); break; }
                case BarItemType.ProgressBar: { barItem = new BarEditItem {Edit = new RepositoryItemProgressBar()}; break; }
                case BarItemType.DateEdit: { barItem = new BarEditItem {Edit = new RepositoryItemDateEdit()}; break; }
                case BarItemType.TimeEdit: { barItem = new BarEditItem {Edit = new RepositoryItemTimeEdit()}; break; }
                case BarItemType.GridLookUpEdit: { barItem = new BarEditItem {Edit = new RepositoryItemGridLookUpEdit()}; break; }
                case BarItemType.TextEdit: { barItem = new BarEditItem {Edit = new RepositoryItemTextEdit()}; break; }
                case BarItemType.ComboBoxEdit: { barItem = new BarEditItem {Edit = new RepositoryItemComboBox()}; break; }
                case BarItemType.CheckEdit: { barItem = new BarEditItem {Edit = new RepositoryItemCheckEdit()}; break; }
                case BarItemType.SpinEdit: { barItem = new BarEditItem {Edit = new RepositoryItemSpinEdit()}; break; }
                case BarItemType.ImageComboBoxEdit: { barItem = new BarEditItem {Edit = new RepositoryItemImageComboBox()}; break; }
                case BarItemType.MRUEdit: { barItem = new BarEditItem {Edit = new RepositoryItemMRUEdit()}; break; }
                case BarItemType.PictureEdit: { barItem = new BarEditItem {Edit = new RepositoryItemPictureEdit()}; break; }
                case BarItemType.MemoEdit: { barItem = new BarEditItem {Edit = new RepositoryItemMemoEdit()}; break; }
                case BarItemType.RadioGroup: { barItem = new BarEditItem {Edit = new RepositoryItemRadioGroup()}; break; }
                case BarItemType.HyperLinkEdit: { barItem = new BarEditItem {Edit = new RepositoryItemHyperLinkEdit()}; break; }
                case BarItemType.PopupContainerEdit: { barItem = new BarEditItem {Edit = new RepositoryItemPopupContainerEdit()}; break; }
                case BarItemType.ImageEdit: { barItem = new BarEditItem {Edit = new RepositoryItemImageEdit()}; break; }
                case BarItemType.MemoExEdit: { barItem = new BarEditItem {Edit = new RepositoryItemMemoExEdit()}; break; }
                case BarItemType.MarqueeProgressBar: { barItem = new BarEditItem {Edit = new RepositoryItemMarqueeProgressBar()}; break; }
                case BarItemType.CalcEdit: { barItem = new BarEditItem {Edit = new RepositoryItemCalcEdit()}; break; }
                case BarItemType.ColorEdit: { barItem = new BarEditItem {Edit = new RepositoryItemColorEdit()}; break; }
                case BarItemType.LookUpEdit: { barItem = new BarEditItem {Edit = new RepositoryItemLookUpEdit()}; break; }
                case BarItemType.TrackBar: { barItem = new BarEditItem {Edit = new RepositoryItemTrackBar()}; break; }
                case BarItemType.RangeTrackBar: { barItem = new BarEditItem {Edit = new RepositoryItemRangeTrackBar()}; break; }
                case BarItemType.FontEdit: { barItem = new BarEditItem {Edit = new RepositoryItemFontEdit()}; break; }
                case BarItemType.ZoomTrackBar: { barItem = new BarEditItem {Edit = new RepositoryItemZoomTrackBar()}; break; }
                case BarItemType.CheckedComboBoxEdit: { barItem = new BarEditItem {Edit = new RepositoryItemCheckedComboBoxEdit()}; break; }
                default: return null;
            }
            return barItem;
        }

        /// <summary>
        /// Обработчик для всех кнопок меню из панели инструментов
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Данные события нажатия кнопки</param>
        private void OnItemClick(object sender, ItemClickEventArgs e)
        {
            // All items wired in AddRibbonItem share this handler. The delegate to run is read
            // back from the clicked item's Tag, and items whose Tag is not a SimpleEvent are
            // ignored.
            var func = e.Item.Tag as SimpleEvent;
            if (func == null) return;
            func();
        }

        internal Form ActiveQualenixForm
        {
            get { return activeForm; }
            set
            {
                // Assigning the form that is already active does nothing, so SetControls runs only
                // on a real change.
                if (activeForm == value) return;
                activeForm = value;
                SetControls();
            }
        }

        internal BarAndDockingController BarAndDockingController
        {
            get { return barAndDockingController; }
        }

        private Item CommandContext
        {
            // Reading this after assigning null therefore gives the connection rather than null.
            get { return commandContext ?? Connection; }
            set
            {
                commandContext = value;
                // The connection shows only its label; any other item shows "TypeLabel: Label",
                // e.g. type label Table and label Orders give "Table: Orders".
                tbCmdContext.Text = CommandContext is Connection
                                        ? CommandContext.Label
                                        : CommandContext.TypeLabel + ": " + CommandContext.Label;
                tbCmdContext.ImageIndex = CommandContext.ImageIndex;
                SetCmdSize();
                // The drop-down keeps a history of contexts. If an entry tagged with this context
                // already exists, the setter stops here; otherwise it appends an entry with the
                // display label, the full id as tooltip, the image and a CommandItem_Click
                // handler.
                foreach (ToolStripItem item in tbCmdContext.DropDown.Items)
                    if ((item.Tag as Item) == CommandContext) return;
                tbCmdContext.DropDown.ImageList = ImageList;
                var button = tbCmdContext.DropDown.Items.Add(CommandContext.DisplayLabel);
                button.Tag = CommandContext;
                button.ToolTipText = CommandContext.FullId;
                button.ImageIndex = CommandContext.ImageIndex;
                button.Click += CommandItem_Click;
            }
        }

        public static Connection Connection
        {
            // Reads Common.Connection on every access; nothing is cached in this form.
            get { return Common.Connection; }
        }

        private Host CurrentHost
        {
            get { return currentHost; }
            set
            {
                try
                {
                    // Null and the host already applied are ignored, so reassigning the same host
                    // neither reloads nor rewrites settings.
                    if (currentHost == value || value == null) return;
                    using (new WaitCursor())
                    {
                        // установить в соединении
                        Connection.CurrentHost = value;
                        // Removing before adding keeps a single Connection_Changed subscription on
                        // the connection, however many times the host changes.
                        Connection.Changed -= Connection_Changed;
                        Connection.Changed += Connection_Changed;
                        currentHost = value;
                        // применить
                        ReloadQualenix(currentHost);
                        // запомнить хост
                        MainIni.Write("SETTINGS", "ActiveHost", value.Id);
                        // The fixed-version flag is decided once, on the first host change while
                        // it is still Default. Version.cfg text of "last" or "suport", or a
                        // missing or empty file, means not fixed, and any other text means fixed.
                        // The text is compared exactly as read, with no trimming, so "last"
                        // followed by a line break counts as fixed.
                        if (isVersionFixed == DefaultBoolean.Default)
                        {
                            string v = VersionFromSettings;
                            isVersionFixed =
                                v == "last" || v == "suport" || string.IsNullOrEmpty(v)   ? DefaultBoolean.False : DefaultBoolean.True;
                        }
                        // The title opens a parenthesis after the version, and both branches close
                        // it before the host label; the fixed branch adds its note before the
                        // closing parenthesis.
                        var tittle = $@"{telveTor.Branding.Branding.GlobalBranding.FormHeader} ({Utils.MajorVersion}.{Utils.ShortVersion}";
                        if (isVersionFixed == DefaultBoolean.True) 
                            Text = $@"{tittle} - ФИКСИРОВАНА): {Connection.CurrentHost.Label}";
                        else 
                            Text = $@"{tittle}): {currentHost.Label}";
                        SetControls();
                    }
                }
                catch 
                {
                }
            }
        }

        private string VersionFromSettings
        {
            get
            {
                // Path and contents are fetched only while the cache is null. A missing or
                // unreadable file leaves it null, so callers must handle null and later reads
                // retry.
                if (versionFromSettings == null)
                {
                    versionFileSettings = Utils.AppPath.PathCombine("Version.cfg");
                    try
                    {
                        if (new FileInfo(versionFileSettings).Exists)
                        {
                            using (var sr = System.IO.File.OpenText(versionFileSettings))
                                versionFromSettings = sr.ReadToEnd();
                        }
                    }
                    catch 
                    {
                    }
                }
                return versionFromSettings;
            }
        }

        private Dictionary<string, List<Form>> FormTypeMap
        {
            get
            {
                // The map is rebuilt on every access from visible MDI children, leaving out the
                // icon form. QualenixForm windows are grouped by ControlType, others by their .NET
                // type name. Forms with an empty type are skipped.
                var formTypeMap = new Dictionary<string, List<Form>>();
                foreach (Form form in MdiChildren)
                {
                    if (form == IconForm) continue;
                    if (!form.Visible) continue;
                    var qualenixForm = form as QualenixForm;
                    string type;
                    if (qualenixForm != null)
                    {
                        type = qualenixForm.ControlType;
                    }
                    else
                    {
                        type = form.GetType().ToString();
                    }
                    if (string.IsNullOrEmpty(type)) continue;
                    if (!formTypeMap.ContainsKey(type))
                        formTypeMap.Add(type, new List<Form>());
                    formTypeMap[type].Add(form);
                }
                return formTypeMap;
            }
        }

        internal bool FullScreenMode
        {
            get { return miFullScreen.Checked; }

            set
            {
                // The icon form is hidden during the resize and shown again in the finally block,
                // together with SetControls and BringToFront, even if a step throws.
                if (IconForm != null)
                    IconForm.Visible = false;
                try
                {
                    miFullScreen.Checked = value;
                    if (miFullScreen.Checked)
                    {
                        if (FormBorderStyle != FormBorderStyle.None)
                            FormBorderStyle = FormBorderStyle.None;
                        // Leaving the maximized state first lets the explicit bounds below take
                        // effect. The window then covers the primary screen's full bounds, not
                        // only its working area, whichever screen it was on.
                        if (WindowState != FormWindowState.Normal)
                            WindowState = FormWindowState.Normal;
                        Top = 0;
                        Left = 0;
                        Height = Screen.PrimaryScreen.Bounds.Height;
                        Width = Screen.PrimaryScreen.Bounds.Width;
                    }
                    else
                    {
                        // Leaving full screen restores a sizable border and maximizes the window
                        // rather than returning to its earlier bounds.
                        if (FormBorderStyle != FormBorderStyle.Sizable)
                            FormBorderStyle = FormBorderStyle.Sizable;
                        if (WindowState != FormWindowState.Maximized)
                            WindowState = FormWindowState.Maximized;
                    }
                    // The ribbon is hidden only while full screen is on.
                    ribbonControl.Visible = !miFullScreen.Checked;
                }
                finally
                {
                    SetControls();
                    BringToFront();
                    if (IconForm != null)
                        IconForm.Visible = true;
                }
            }
        }

        internal bool Is3D
        {
            get { return is3d; }
            set
            {
                // There is no check for an unchanged value, so every assignment makes the icon
                // form rebuild its icons.
                is3d = value;
                if (IconForm != null) IconForm.ResetIcons();
            }
        }

        private static ImageList ImageList
        {
            get
            {
                // Picks Images.ImageList32 when the parameter passed to Common.CheckParam is on,
                // and Images.ImageList otherwise. The parameter defaults to false and is re-read
                // on every access.
                return Common.CheckParam(@"Вид/Крупные иконки в проводнике", false)
                           ? Images.ImageList32 :
                             Images.ImageList;
            }
        }

        private INI MainIni
        {
            // The INI object is created on first use and reused afterwards.
            get { return _ini ?? (_ini = new INI(@"form\Main")); }
        }

        internal bool LargeFont
        {
            get { return isLargeFont; }
            
            set 
            {
                // Like Is3D, every assignment makes the icon form rebuild its icons.
                isLargeFont = value;
                if (IconForm != null) IconForm.ResetIcons();
            }

        }

        internal RibbonStatusBar RibbonStatusBar
        {
            get { return ribbonStatusBar; }
        }


        public Queue<QualenixMessage> RunableMessagesQueue
        {
            // Returns the queue itself, so callers enqueue and dequeue on the same instance this
            // form holds.
            get { return runableMessagesQueue; }
        }

        internal string SkinName
        {
            get { return barAndDockingController.LookAndFeel.SkinName; }
            set
            {
                // Compares with the controller's skin, the same value the getter returns, so
                // setting the current skin again does nothing.
                if (barAndDockingController.LookAndFeel.SkinName == value) return;

                // This special value clears the skin name on both the form and the controller and
                // switches both to the flat default look and feel instead of a skin.
                if (value == "Без стиля")
                {
                    LookAndFeel.SkinName = string.Empty;
                    barAndDockingController.LookAndFeel.SkinName = string.Empty;
                    LookAndFeel.Style = LookAndFeelStyle.Flat;
                    barAndDockingController.LookAndFeel.Style = LookAndFeelStyle.Flat;
                    LookAndFeel.UseDefaultLookAndFeel = true;
                    barAndDockingController.LookAndFeel.UseDefaultLookAndFeel = true;
                }
                else
                {
                    LookAndFeel.SkinName = value;
                    barAndDockingController.LookAndFeel.SkinName = value;
                    LookAndFeel.Style = LookAndFeelStyle.Skin;
                    LookAndFeel.UseDefaultLookAndFeel = false;
                    barAndDockingController.LookAndFeel.UseDefaultLookAndFeel = false;
                }
                // Pending messages are processed before every open form is restyled through
                // Common.SetStyle. The form is then repainted with its children, and the chosen
                // name, including the special value, is saved under SETTINGS/Skin.
                Application.DoEvents();
                foreach (Form form in Application.OpenForms)
                {
                    Common.SetStyle(form);
                }
                Invalidate(true);
                MainIni.Write("SETTINGS", "Skin", value);
            }
        }

        internal SynchronizationContext SynchronizationContext
        {
            get { return context; }
        }

        public ClassTree ClassTree
        {
            get { return classTree; }
        }

        #region Consts

        /// <summary>
        /// Это сообщение определяет расширенный тип информационного сообщения 
        /// (WM_COPYDATA), содержащее информацию для передачи процессу. 
        /// </summary>
        private const int WM_COPYDATA = 0x4A;
        private const int DEFAULT_CEF_PORT = 20480;
        private const string CLASS_OWNERS_PATH = "/H:localhost/D:SYSTEM/C:000000000000040";
        private const string CLASS_CONNECTIONS_PATH = "/H:localhost/D:SYSTEM/C:000000000000010";
        private const string CLASS_LICENSES_PATH = "/H:localhost/D:SYSTEM/C:000000000000030";

        #endregion

        #region INI

        private INI _barButtonsIni;

        private INI _ini;

        private INI BarButtonsIni
        {
            // Created lazily on first use, like MainIni, but with its own INI name.
            get { return _barButtonsIni ?? (_barButtonsIni = new INI("BarButtonsINI")); }
        }

        #endregion

        #region Controls

        private IContainer components;
        private ContextMenuStrip contextMenuToolStrip;
        private ToolStripMenuItem miFullScreen;
        private ContextMenuStrip contextMenuToolStripForms;
        private ContextMenuStrip contextMenuNotify;
        private RibbonControl ribbonControl;
        private BarStaticItem StatusLabel;
        private DevExpress.XtraBars.PopupMenu chooseHostPopupMenu;
        private BarButtonItem miExit;
        private BarAndDockingController barAndDockingController;
        private DockManager dockManager1;
        private DockPanel MainDockPanel;
        private ControlContainer MainContainer;
        private ToolStripMenuItem miLogout;
        private RibbonStatusBar ribbonStatusBar;
        private ToolStripMenuItem miQuit;
        private System.Windows.Forms.NotifyIcon notifyIconLORRATRO;
        private BarEditItem biSeach;
        private RepositoryItemComboBox cbSeach;
        private BarSubItem biChooseHost;
        private BarSubItem UserMenu;
        private BarButtonItem miEditPassport;
        private BarCheckItem miAutologin;
        private BarButtonItem miCreateNewPassport;
        private BarButtonItem miRestorePass;
        private BarButtonItem miConfirmPassport;
        private BarButtonItem miChangeUser;
        private BarButtonItem miHide;
        private BarSubItem miSertMenu;
        private BarButtonItem miSavePass;
        private BarButtonItem miLoadPass;
        private BarButtonItem miOpenFile;
        private ToolStripMenuItem miFolders;
        private ToolStripMenuItem miOpenAppFolder;
        private ToolStripMenuItem miOpenPersonalFolder;
        private NavBarControl navBarInfo;
        private ToolStripMenuItem miOpenSystemFolder;
        private ToolStripMenuItem miTraffic;
        private ToolStrip tsCmddRow;
        private ToolStripButton tbCmdClose;
        private ToolStripMenuItem miCommand;
        private ToolStripSplitButton tbCmdContext;
        internal ToolStrip tsForms;
        private ToolStripButton tbFormsClose;
        private System.Windows.Forms.Panel MessagePanel;
        private BarButtonItem tbMessages;
        private BarButtonItem tbErrors;
        private DockPanel RightDockPanel;
        private ControlContainer InfoContainer;
        private NavBarControl InfoNavBar;
        private NavBarControl MainNavBar;
        private AutoHideContainer hideContainerRight;
        private ToolStripButton tbCmdRun;
        private BarListItem tbStyles;
        private ToolStripComboBox ttbCmd;
        private BarButtonItem biConnections;
        private BarButtonItem biOwners;
        private BarButtonItem biLicense;
        private ToolStripSeparator miSplit2;
        private BarButtonItem tbAddConnect;
        private ToolStripMenuItem miTitle;
        private System.Windows.Forms.Splitter splitter2;
        private BarButtonItem miSendPass;
        private ToolStripMenuItem miSettings;
        private ToolStripMenuItem miClearCache;
        private ToolStripMenuItem miClearUserCache;
        private ToolStripMenuItem miClearSystemCache;
        private ToolStripMenuItem miClearBinCache;
        private ToolStripMenuItem miAutoStart;
        private ToolStripMenuItem miPreferences;
        private ToolStripMenuItem tbServerLog;
        private ToolStripSplitButton tbWorkTable;
        private BarButtonItem miChangePass;
        private ToolStripMenuItem miLocalBasePath;
        private BarButtonItem btnHome;
        private ToolStripMenuItem miTempFolder;
        private ToolStripMenuItem miVersion;
        private ToolStripMenuItem miFolderWithModules;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripTextBox ttbContent;
        private ToolStripButton menuBtnContentServerCall;
        private ToolStripSeparator toolStripSeparator1;
        private BarButtonItem menuBtnGoToLORRATRO;
        private BarButtonItem barBtnHome;
        private ToolStripMenuItem miFinding;
        private BackgroundWorker bwStatistics;
        private BarEditItem btnTasks;
        private RepositoryItemProgressBar mainProgressBar;
        private BarButtonItem btnStop;
        private ToolStripMenuItem miLayoutCascade;
        private ToolStripMenuItem miLayoutVertical;
        private ToolStripMenuItem miLayoutHorizontal;

        #endregion
    }
}
