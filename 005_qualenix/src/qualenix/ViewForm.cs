/*
 * Shows an Item's views as tab pages in a DevExpress tab control, with a class tree in the left
 * panel of a split container and a view toolbar above the tabs. The constructor sets RootContext
 * and startContext, an optional start view and, in CatalogExtended mode, a selection panel under
 * the tabs; Init then tags the main page and builds the tree. On Load, LoadView passes
 * startContext to AddItemView, which chooses a view method through GetView, reuses an open page
 * through ContainsView, or runs the item into a page tagged with a CallStruct and records the
 * method name in ItemsViewMap. CloseView and CloseTabPage remove pages and their names, and
 * SetControls refreshes titles, header widths, toolbar and tree panel after each change. Splitter
 * state is kept per RootContext type in the "ViewForm" INI, and tab header placement in an INI
 * named after the form.
 */
using System;
using System.Windows.Forms;
using qualenix.Services;
using System.ComponentModel;
using DevExpress.XtraEditors;
using Wintellect.PowerCollections;
using System.Collections.Generic;
using System.Drawing;
using telveTor.Branding;
using DevExpress.XtraTab;
using DevExpress.XtraTab.ViewInfo;
using DevExpress.Utils;

namespace qualenix
{

    public partial class ViewForm : QualenixForm, IViewForm
    {

        #region Fields and Properties

        /// <summary>
        /// Decoded view method names: AddItemView adds one entry per page it fills and CloseTabPage
        /// removes the first equal entry. ContainsView looks pages up here by substring.
        /// </summary>
        internal List<String> ItemsViewMap = new List<String>();

        /// <summary>
        /// Backing field of DefaultView. AddItemView resets it to empty in its finally block, so a
        /// requested view applies to one load only.
        /// </summary>
        private String def_view = string.Empty;

        /// <summary>
        /// Set to true once SetCustomNavigationControl has installed a control; every later call to
        /// it then returns at once.
        /// </summary>
        private bool lock_update_navigation = false;

        /// <summary>
        /// True while AddItemView is running, so a nested AddItemView call (for example from code
        /// run inside item.Run) returns without loading.
        /// </summary>
        private bool LockLoading = false;

        public override QualenixControl ActiveQualenixControl
        {
            get => base.ActiveQualenixControl;
            set
            {
                // Assigning the control that is already active does nothing; any other value
                // refreshes the form through SetControls.
                if (ActiveQualenixControl == value) return;

                base.ActiveQualenixControl = value;
                SetControls();
            }
        }

        /// <summary>
        /// Height left for the tab area. With the designer sizes, 394 client height minus the 30 px
        /// service panel minus the 36 px toolbar gives 328, the tab control's height.
        /// </summary>
        public int ClientHeight => this.ClientSize.Height - this.pnlService.Height - this.toolBar1.Height;

        /// <summary>
        /// When no control is active, the literal "ActiveQualenixControl" is returned.
        /// </summary>
        public override string ControlType => (ActiveQualenixControl == null ? "ActiveQualenixControl" :
                                               ActiveQualenixControl.ControlType);

        /// <summary>
        /// Вид, который должен будет загрузиться при первом Showe
        /// </summary>
        internal string DefaultView
        {
            get => def_view;
            set
            {
                // A repeated value does nothing. Each new non-empty value appends "_" and the
                // value to AccessibleName, so "ViewForm" with "ObjectView" becomes
                // "ViewForm_ObjectView"; an empty value leaves AccessibleName unchanged.
                if (def_view == value) return;
                def_view = value;
                if (value.Length > 0)
                    AccessibleName += "_" + value;
            }
        }

        /// <summary>
        /// Доп панель, отображаемая под конртолом
        /// </summary>
        public Control ExtendedControl
        {
            get
            {
                // The extended panel is found by its AccessibleName "Extended" among Panel2's
                // children; without one the getter returns null.
                foreach (Control c in splitContainerControl1.Panel2.Controls)
                    if (c.AccessibleName != "Extended")
                        continue;
                    else return c;

                return null;
            }
            set
            {
                // Setting the current panel again does nothing. Otherwise the first
                // "ExtendedSplitter" and the old panel are disposed before the new pair is added.
                if (value == ExtendedControl) return;

                if (ExtendedControl != null)
                {
                    foreach (Control c in splitContainerControl1.Panel2.Controls)
                        if (c.AccessibleName == "ExtendedSplitter")
                        {
                            c.Dispose();
                            break;
                        }

                    ExtendedControl.Dispose();
                }

                var splitter = new SplitterControl();
                splitter.AccessibleName = "ExtendedSplitter";

                splitter.Dock = DockStyle.Bottom;
                splitter.SendToBack();

                // The splitter is added first and value last, and value is then sent to the back,
                // so value docks first along the bottom edge and the splitter docks just above it,
                // between the panel and the tab area.
                splitContainerControl1.Panel2.Controls.Add(splitter);
                splitContainerControl1.Panel2.Controls.Add(value);

                value.AccessibleName = "Extended";
                value.Dock = DockStyle.Bottom;
                value.SendToBack();
            }
        }

        public override int ImageIndex
        {
            get
            {
                // -1 when no view control is active.
                if (ViewControl == null) return -1;
                else return ViewControl.ImageIndex;
            }
        }

        public override Item ResultItem
        {
            get
            {
                // While a selection panel exists the getter returns its ObjectList, and a value
                // set through the setter is only seen when SelectionControl is null.
                return SelectionControl == null
                    ? base.ResultItem
                    : SelectionControl.ObjectList;
            }
            set { base.ResultItem = value; }
        }

        internal bool ShowToolButtons
        {
            // Write-only: forwarded to the toolbar, which decides which buttons to show.
            set { toolBar1.ShowToolButtons = value; }
        }

        public ViewMode ViewMode
        {
            get => _view_mode;
            set
            {
                // A plain stored value; the constructor sets it before the selection panel is
                // chosen.
                if (_view_mode == value) return;

                _view_mode = value;

            }
        }


        /// <summary>
        /// Запрет на открытие
        /// </summary>
        public bool CancelOpen { get; set; }

        /// <summary>
        /// Название текущей вкладки
        /// </summary>
        public string CurrentViewName
        {
            get
            {
                // Every page filled by AddItemView, and the main page from InitializeControls,
                // carries a CallStruct in Tag; a page without one yields an empty name.
                var p = xtraTabControl.SelectedTabPage;
                if (p != null && p.Tag != null) return ((CallStruct)p.Tag).method_name;
                return string.Empty;
            }
        }

        /// <summary>
        /// These explicit IViewForm members forward to the class members, so callers through the
        /// interface get the same guards and side effects.
        /// </summary>
        bool IViewForm.ShowToolBar
        {
            set { toolBar1.Visible = value; }
            get { return toolBar1.Visible; }
        }

        QualenixControl IViewForm.ActiveQualenixControl
        {
            get => this.ActiveQualenixControl;
            set => this.ActiveQualenixControl = value;
        }

        string IViewForm.DefaultView
        {
            get => this.DefaultView;
            set => this.DefaultView = value;
        }

        /// <summary>
        /// The view passed to the constructor; unlike DefaultView it is not reset after the first
        /// load.
        /// </summary>
        string IViewForm.StartView => startView;

        /// <summary>
        /// PageControl is the same tab control as xtraTabControl, assigned in the parameterless
        /// constructor.
        /// </summary>
        int IViewForm.PageCount => PageControl.TabPages.Count;

        ViewMode IViewForm.ViewMode => ViewMode;

        Item IViewForm.ResultItem
        {
            get => ResultItem;
            set => ResultItem = value;
        }

        Item IViewForm.StartContext
        {
            get => startContext;
            set => startContext = value;
        }

        Control IViewForm.ExtendedControl
        {
            get => ExtendedControl;
            set => ExtendedControl = value;
        }

        /// <summary>
        /// Holds the splitter settings, one INI section per RootContext type name; FormClosing
        /// writes them and LoadSplitContainerSettings reads them.
        /// </summary>
        protected INI ini = new INI("ViewForm");

        #endregion



        #region Initialisation

        public ViewForm()
        {
            if (DesignMode) return;
            try
            {
                // InitializeComponent has to run first because LoadTabHeaderSettings sets the tab
                // control and disables one of the context menu buttons.
                this.InitializeComponent();
                this.LoadTabHeaderSettings();
                this.PageControl = this.xtraTabControl;
                this.xtraTabControl.Images = this.ImageList;
            }
            catch (Exception ex)
            {
                // Exceptions are shown, not rethrown, so construction finishes even when setup
                // fails part way.
                Messages.showException(ex);
            }
        }

        /// <summary>
        /// Opens with GetView's choice of view in ViewMode.Default.
        /// </summary>
        public ViewForm(Item item) : this(item, string.Empty) { }

        public ViewForm(Item item, string def_view, ViewMode mode) : this()
        {
            if (DesignMode) return;

            // this() has already built the controls, so the mode, contexts and panels here are set
            // on a complete form.
            this.ViewMode = mode;
            startContext = RootContext = item;
            // A class item is its own StartClass; any other item uses its Class.
            StartClass = item as Class ?? item.Class;

            // Blank or whitespace views are ignored; otherwise the name is kept both as startView
            // and as the DefaultView for the first load.
            if (!string.IsNullOrWhiteSpace(def_view))
                this.startView = DefaultView = def_view;

            // In CatalogExtended mode a SelectionControl for the class becomes the extended panel
            // at the bottom of Panel2; ResultItem and AddSelection then use it.
            if (mode == ViewMode.CatalogExtended && StartClass != null)
            {
                SelectionControl = new SelectionControl(StartClass);
                ExtendedControl = this.SelectionControl;
            }

            this.Icon = Images.GetIcon(RootContext.ImageIndex);
            Text = RootContext.DisplayLabel;
            // This replaces AccessibleName, including any suffix the DefaultView setter appended
            // above. ViewMode.Default with type label "T" and class Id "7" gives "Default_T7".
            AccessibleName = (ViewMode + "_" + RootContext.TypeLabel +
                              (StartClass != null ? StartClass.Id : string.Empty));

            // Init needs RootContext, which is set above, to build the tree.
            Init();
        }

        public ViewForm(Item item, string def_view) : this(item, def_view, ViewMode.Default) { }

        #endregion



        #region Methods

        #region public

        public bool ContainsView(Item item, string method)
        {
            // An open page matches when its Runable is this same item and the method name found
            // for it in ItemsViewMap equals method exactly. A match is also selected, so a true
            // result brings that page to the front.
            if (item == null) return false;

            foreach (XtraTabPage page in xtraTabControl.TabPages)
            {
                if (page.Tag == null) continue;
                CallStruct cst = (CallStruct)page.Tag;
                // Pages tagged by InitializeControls have a null Runable and are never matched.
                if (cst.Runable == null) continue;
                // Find returns the first entry that contains the page's name as a substring, so
                // the result depends on the order of ItemsViewMap.
                string m = ItemsViewMap.Find(x => x.Contains(cst.method_name));

                if (string.IsNullOrEmpty(m)) continue;
                if (method != m) continue;
                if (cst.Runable != item) continue;

                xtraTabControl.SelectedTabPage = page;
                return true;
            }

            return false;
        }

        public string GetView(Item item)
        {
            string default_view_method = DefaultView;

            Class item_as_class = item as Class;
            // The first three branches apply only when no DefaultView was requested. Abstract
            // classes always take GetDefaultView's choice, before firstOpenedView is looked at.
            if (string.IsNullOrEmpty(default_view_method) &&
                item_as_class != null && item_as_class.IsAbstract)
                default_view_method = GetDefaultView(item);


            else if (string.IsNullOrEmpty(default_view_method) && firstOpenedView != null &&
                     item.ItemType == firstOpenedView.Type)
                default_view_method = firstOpenedView.View;

            else if (string.IsNullOrEmpty(default_view_method))
            {
                // Поиск подходящего вида по умочанию
                default_view_method = GetDefaultView(item);

                // The default view is dropped, and an empty string returned, when the item has no
                // such method or the method's AccessLevel value is greater than the item's.
                var method = item.FindMethod(default_view_method);
                if (method == null || (int)method.AccessLevel > (int)item.AccessLevel)
                    return string.Empty;
            }
            else if (item.FindMethod(default_view_method) == null)
            {
                // Проверка надичия запрошщенного вида
                StructureItem si = item as StructureItem;
                // The requested view does not exist on the item, so a StructureItem falls back to
                // its own DefaultView; any other item keeps the requested name.
                if (si != null) default_view_method = si.DefaultView;
            }

            return default_view_method;
        }

        public void AddItemView(Item item, string view_method)
        {
            if (DesignMode) return;
            if (IsDisposed) return;
            // A hidden form that already shows a view does not load more views.
            if (Visible == false && ViewControl != null) return;
            if (LockLoading) return;

            if (item == null)
            {
                item = RootContext;
                if (item == null) return;
            }

            // GetView may return an empty string, which is then passed on to ContainsView and
            // item.Run.
            if (string.IsNullOrEmpty(view_method)) view_method = this.GetView(item);

            // An already open page for this item and view is selected instead of loaded again.
            if (ContainsView(item, view_method)) return;

            try
            {
                using (new WaitCursor())
                {
                    LockLoading = true;

                    // Это нужно для того чтобы можно было стартануть с view, отличного от default
                    XtraTabPage resultTabPage;
                    // Если эта функция первый раз вызывается из Функции LoadView, то значит мы открываем первый раз форму.
                    // Поэтому строка не будет верезаписывать главную вкладку.
                    if (xtraTabControl.SelectedTabPage.Text == "Main") resultTabPage = xtraTabControl.SelectedTabPage;
                    else if (startContext != null) resultTabPage = new XtraTabPage();
                    else resultTabPage = xtraTabControl.SelectedTabPage;

                    resultTabPage.Controls.Clear();
                    resultTabPage.Tooltip = item.Name;

                    // Objects are restored before running, so the view is built from their
                    // restored state.
                    if (item is Object obj) obj.Restore();
                    var res = item.Run(resultTabPage, view_method);
                    if (res is QualenixControl c)
                    {
                        c = (QualenixControl)res;
                        c.Dock = DockStyle.Fill;
                        c.Visible = true;
                    }
                    else
                    {
                        // If the requested view does not produce a QualenixControl, the grid view
                        // is opened on the same page instead. Its result is cast without a check.
                        view_method = "GridControl";
                        res = item.Run(resultTabPage, view_method);
                        c = (QualenixControl)res;
                    }

                    // From here on the decoded name is used for firstOpenedView, the page name,
                    // the CallStruct and ItemsViewMap.
                    view_method = Utils.DecodeMethodName(view_method);

                    // Only the first view loaded in this form is remembered; GetView reuses it for
                    // later items of the same ItemType.
                    if (this.firstOpenedView == null)
                        this.firstOpenedView = new ItemAndView { Type = item.ItemType, View = view_method };

                    resultTabPage.AccessibleName = view_method;
                    resultTabPage.Text = c.Text.Trim();
                    c.BringToFront();
                    resultTabPage.PageVisible = true;

                    // Only a new page is added; the main page or a reused selected page is already
                    // in the tab control.
                    if (PageControl != null && PageControl.SelectedTabPage != resultTabPage)
                        PageControl.TabPages.Add(resultTabPage);

                    CallStruct cst = new CallStruct
                    {
                        method_name = view_method,
                        Runable = item,
                        before_page = resultTabPage
                    };
                    resultTabPage.Tag = cst;
                    resultTabPage.ImageIndex = item.ImageIndex;

                    xtraTabControl.SelectedTabPage = resultTabPage;

                    ItemsViewMap.Add(view_method);
                    // Setting the active control also runs SetControls through the property
                    // setter.
                    ActiveQualenixControl = c;
                }
            }
            catch (Exception ex)
            {
                Messages.showException(ex, "При загрузке визуального интерфейса");
            }
            finally
            {
                //Обнуляем все параметры, которые были внесены в функции до вызова этой.
                DefaultView = string.Empty;
                // The finally block runs on success, failure and early exit alike, clearing
                // DefaultView, syncing the toolbar contexts and releasing LockLoading.
                Common.ResetWaitCursor();
                toolBar1.ViewContext = toolBar1.RunContext =
                    base.ViewContext;
                SetControls();
                LockLoading = false;
            }
        }

        public void AddSelection(Object obj)
        {
            // A collapsed selection panel of height 0 is given 100 px, so added objects can be
            // seen.
            if (this.SelectionControl.Height == 0) this.SelectionControl.Height = 100;
            SelectionControl.AddObject(obj);
        }

        protected override bool CheckSave(bool check_dialog_result)
        {
            // A form with a single page uses the base save check. Otherwise every page but the
            // last is closed with force, and a page that stays open cancels the check. The last
            // page then uses the base save check.
            if (xtraTabControl.TabPages.Count == 1) return base.CheckSave(check_dialog_result);
            while (xtraTabControl.TabPages.Count > 1)
            {
                int count = xtraTabControl.TabPages.Count;
                // Each round force-closes the selected page, so even the first page can go. If the
                // count does not change, the page stayed open (for example its control refused to
                // save) and the check fails. With 3 pages, two rounds leave 1 page, which then
                // uses the base check.
                CloseView(xtraTabControl.SelectedTabPage, true);
                if (xtraTabControl.TabPages.Count == count) return false;
            }

            return base.CheckSave(check_dialog_result);
        }

        #region Trees

        private void classTree1_OnSelect(object sender)
        {
            // A tree selection opens that item's default view; senders that are not Items become
            // null, which ShowItem ignores.
            ShowItem(sender as Item);
        }

        private void ClearTabs(bool IgnoreMain)
        {
            // Pages to close, as a set so no page is queued twice.
            Set<XtraTabPage> tabPages = new Set<XtraTabPage>();
            Dictionary<QualenixControl, XtraTabPage> qualenixControls = new Dictionary<QualenixControl, XtraTabPage>();

            // обошли все вкладки
            var firstPage = xtraTabControl.TabPages[0];
            foreach (XtraTabPage page in xtraTabControl.TabPages)
            {
                if (IgnoreMain && page == firstPage)
                    continue;
                if (page.Controls.Count > 0)
                {
                    QualenixControl c = page.Controls[0] as QualenixControl;
                    // Only pages whose first control shows an enabled Save button are held back
                    // for saving; all other pages are queued at once.
                    if (c != null && (c.Save_Visible && c.Save_Enabled))
                    {
                        qualenixControls.Add(c, page); // нашли контролы с кнопкой сохранить
                        continue;
                    }
                }
                tabPages.Add(page); // нашли страницы без сохраняемых контролов QualenixControl
            }

            if (qualenixControls.Count == 1)
            {
                // найдена только одна страница
                foreach (QualenixControl control in qualenixControls.Keys)
                {
                    // A single savable page asks its own save question; if that fails, the whole
                    // clear stops and no page is closed.
                    if (control.CheckSave(true))
                    {
                        control.Close();
                        tabPages.Add(qualenixControls[control]);
                    }
                    else return;
                }
            }
            else if (qualenixControls.Count > 1)
            {
                // найдено больше одного сохраняемого окна, выводим диалог
                Set<object> resultQualenixControls = new Set<object>();
                foreach (QualenixControl control in qualenixControls.Keys) resultQualenixControls.Add(control);
                object[] qualenixControlsToSave = (object[])Dialog.ShowCheckBox(resultQualenixControls, "Сохранить изменения?",
                                                                            resultQualenixControls);
                // A null result from the dialog cancels the whole clear.
                if (qualenixControlsToSave == null) return;

                foreach (QualenixControl c in qualenixControlsToSave)
                {
                    c.Save();
                    // DoEvents lets each save finish its UI work before the next one starts.
                    System.Windows.Forms.Application.DoEvents();
                }
                //Вычисляем страницу для закрытия по QualenixControl
                foreach (QualenixControl c in resultQualenixControls)
                    if (c != null)
                        tabPages.Add(qualenixControls[c]);
            }

            xtraTabControl.BeginUpdate();
            try
            {
                //Закрывем все вкладки кроме Main
                if (!IgnoreMain && tabPages.Count != xtraTabControl.TabPages.Count) tabPages.Remove(xtraTabControl.TabPages[0]);
                foreach (XtraTabPage page in tabPages)
                {
                    xtraTabControl.TabPages.Remove(page);
                    // Removed pages are disposed with their controls; BeginUpdate and EndUpdate
                    // batch the redraw for all removals.
                    qualenix.Services.Visual.ClearAndDispose(page);
                }
            }
            finally
            {
                xtraTabControl.EndUpdate();
            }
        }

        internal void CloseView(XtraTabPage page, bool force)
        {
            // Closing the last remaining page closes the whole form instead.
            if (xtraTabControl.TabPages.Count < 2)
                Close();
            else CloseTabPage(page, force);
        }

        private void CreateTree()
        {
            if (RootContext == null) return;
            // Only a StructureItem root gets a tree.
            if (!(RootContext is StructureItem)) return;
            ItemList nodes = new ItemList(UniqueType.Default);

            if (RootContext.ItemType == ItemType.Class && RootContext.Base != null)
            {
                var c = RootContext as Class;
                if (c == null) return;
                //Показываем сначала Организационную иерархию
                ItemList links = ((StructureItem)c.Base).FindConfigItems("./D[@t='ORGANIZATION' or @t='BASE']/C//C[@i='" +
                                                                         RootContext.Id + "']");
                //Добавляем все базовые классы
                List<Item> classes = new List<Item>();
                // Climbs the class chain while the parent class has fields and an AccessLevel
                // value above 1. For C1 whose parent C2 qualifies and whose grandparent C3 has no
                // fields, C1 is added in the loop and C2 after it, giving [C1, C2].
                while (c != null && (c.Class != null && c.Class.Fields.Count > 0 && ((int)c.Class.AccessLevel > 1)))
                {
                    classes.Add(c);
                    c = c.Class;
                }

                classes.Add(c);
                Item[] items = classes.ToArray();

                // The chain is added from its top down, followed by each class that references the
                // root in the organization or base sections.
                for (int i = items.Length - 1; i >= 0; i--)
                    nodes.Add(items[i]);

                foreach (Class cl in links.Sorted) nodes.Add(new ClassInBase(cl));
            }
            else
            {
                nodes.Add(RootContext);
                if (classTree1 != null) classTree1.ImageList = Images.ImageList32;
            }

            // The tree is built from the sorted node list.
            var realNodes = new ItemList(nodes.Sorted);

            if (classTree1 != null)
            {
                classTree1.CreateTree(realNodes);
                classTree1.SetFocusItem(RootContext);

                //Скрываем левую плашку
                if (classTree1.Parent != null && classTree1.AllNodesCount < 2) this.splitContainerControl1.PanelVisibility = SplitPanelVisibility.Panel2;

                // With fewer than 2 nodes the tree has nothing to navigate, so it is hidden and
                // the split container shows only the tab panel.
                classTree1.Visible = classTree1.AllNodesCount > 1;
            }
        }

        /// <summary>
        /// Показать левое навигационное дерево
        /// </summary>
        public void ShowTree()
        {
            // Clearing the lock lets LoadSplitContainerSettings apply the stored settings again on
            // the next visibility change.
            this._splitSettingsLock = false;
            this.splitContainerControl1.Collapsed = false;
        }

        /// <summary>
        /// Скрыть левое навигационное дерево
        /// </summary>
        public void HideTree()
        {
            // The lock keeps LoadSplitContainerSettings from reopening the tree from stored
            // settings.
            this._splitSettingsLock = true;
            this.splitContainerControl1.Collapsed = true;
        }

        #endregion //trees

        protected void Init()
        {
            toolBar1.ViewContext = base.ViewContext;

            // The main page is tagged before any view is loaded, so CurrentViewName and toolbar
            // clicks have a CallStruct to read.
            InitializeControls(DefaultView);

            CreateTree();

            //Для объекта скрываем левую плашку
            if (RootContext is Object)
                splitContainerControl1.PanelVisibility = SplitPanelVisibility.Panel2;

            xtraTabControl.BringToFront();
        }

        private void LoadSplitContainerSettings()
        {
            // Skipped after HideTree, so a tree hidden in code stays hidden.
            if (_splitSettingsLock) return;

            var key = RootContext.GetType().ToString();

            this.splitContainerControl1.SplitterPosition = ini.ReadInt(key, "SplitterPosition", this.splitContainerControl1.SplitterPosition);

            // A stored collapsed state wins and the branding setting is not read.
            if (ini.ReadBool(key, "Collapsed", false)) { this.splitContainerControl1.Collapsed = true; return; }

            var forceHidePanel = telveTor.Branding.Branding.GlobalBranding.HideNavPanel;
            // Without a stored collapse, a non-empty branding value decides; text that does not
            // parse as a bool leaves hide false, which expands the panel.
            if (string.IsNullOrEmpty(forceHidePanel)) return;
            bool.TryParse(forceHidePanel, out bool hide);
            this.splitContainerControl1.Collapsed = hide;
        }

        public void AddItemView(QualenixItem item)
        {
            // Opens the item with its own DefaultView instead of GetView's choice.
            AddItemView((Item)item, item.DefaultView);
        }

        private void InitializeControls(string DefaultControlMethod)
        {
            Common.SetStyle(this);
            //конрол создается в Run запускаемого объекта
            //Устанавливаем только структуру, чтобы можно было запустить AddContol по ключу в визуальном объекте без упоминания
            //имени контрола в функции AddControl
            CallStruct cst = new CallStruct
            {
                method_name = DefaultControlMethod,
                before_page = xtraTabControl.SelectedTabPage,
                Runable = null
            };
            // Runable is null on this tag, so ContainsView skips the main page, and a toolbar
            // click on it passes null to AddItemView, which uses RootContext.
            xtraTabControl.SelectedTabPage.Tag = cst;
        }

        public void LoadView()
        {
            if (IsDisposed) return;
            // Does nothing on a disposed form or before the window handle exists.
            if (!IsHandleCreated) return;
            ShowItem(null);
        }

        public void LoadView(Item item)
        {
            // An empty view name lets AddItemView ask GetView, and a null item falls back to
            // RootContext.
            AddItemView(item, string.Empty);
        }

        /// <summary>
        /// Вид, который загружается автоматически
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static string GetDefaultView(Item item)
        {
            string default_view_method;
            // For an object the view comes from its class: ViewObject once it is stored in the
            // base, CreateViewObject before that. A name the item does not have becomes
            // "ObjectView".
            if (item is Object obj)
            {
                default_view_method = obj.InBase ? item.Class.ViewObject : item.Class.CreateViewObject;
                default_view_method = Utils.DecodeMethodName(default_view_method);

                if (!item.Methods.ContainsKey(default_view_method))
                    default_view_method = "ObjectView";
            }
            else if (item is Class c)
            {
                default_view_method = Utils.DecodeMethodName(c.ViewClass);

                // A class view the item lacks becomes "ClassControl". An abstract class whose
                // "ClassControl" Method has no Source uses "ClassConfig" instead.
                if (!item.Methods.ContainsKey(default_view_method))
                    default_view_method = "ClassControl";
                else if (item.Methods[default_view_method] as Method != null &&
                    (item.Methods[default_view_method] as Method).Source == null &&
                    c.IsAbstract && default_view_method == "ClassControl")
                    default_view_method = "ClassConfig";
            }
            else default_view_method = ((StructureItem)item).DefaultView;

            return default_view_method;
        }

        #endregion

        public override void SetControls()
        {
            if (IsDisposed) return;
            if (DesignMode) return;
            if (!IsHandleCreated) return;

            // A form with a single page is drawn in the "PropertyView" paint style.
            if (xtraTabControl.SelectedTabPage != null && xtraTabControl.TabPages.Count < 2)
                xtraTabControl.PaintStyleName = "PropertyView";


            toolBar1.BackColor = Color.Transparent;
            base.SetControls();

            foreach (XtraTabPage page in xtraTabControl.TabPages)
            {
                foreach (Control c in page.Controls)
                {
                    QualenixControl control = c as QualenixControl;
                    if (control != null)
                    {
                        // A control whose text equals the form title labels its page with its
                        // ControlType; otherwise an untitled page takes the control text cut to 20
                        // characters.
                        if (c.Text == this.Text) page.Text = control.ControlType;
                        else if (page.Text.Length == 0) page.Text = Utils.TextCut(c.Text, 20);
                        page.ImageIndex = control.ImageIndex;
                        break;
                    }
                }

                // Headers whose text measures wider than 200 px are capped at 200; 0 lets the tab
                // size itself.
                if (page.CreateGraphics().MeasureString(page.Text, page.Font).Width > 200)
                    page.TabPageWidth = 200;
                else
                    page.TabPageWidth = 0;
            }

            // Tab headers show only with two or more pages; the context menu's Opening handler
            // also depends on this.
            xtraTabControl.ShowTabHeader = (xtraTabControl.TabPages.Count > 1 ? DefaultBoolean.True : DefaultBoolean.False);
            ShowToolButtons = (ViewControl == null || ViewControl.ShowStandartToolButtons);

            toolBar1.ViewContext = base.ViewContext;
            toolBar1.RunContext = base.RunContext;
            toolBar1.SetControls();

            // The tree panel stays visible when the tree has been disposed (a custom navigator
            // replaced it) or has more than one node.
            splitContainerControl1.Panel1.Visible = classTree1.IsDisposed || classTree1.AllNodesCount > 1;
            this.Text = RootContext.DisplayLabel;
        }


        /// <summary>
        /// Навигатор представления с возможностью задать произвольный контрол. Если контрола нет - тогда будет использоваться
        /// древовидный классовый поиск
        /// </summary>
        /// <param name="ctrl"></param>
        public void SetCustomNavigationControl(Control ctrl)
        {
            try
            {
                //Если навигатор уже задан, то нельзя его изменять
                if (lock_update_navigation) return;

                //Это для случая если мы вызываем функцию до создания контрола
                if (ViewContext == null) return;

                //контрол уже установлен
                var panel = splitContainerControl1.Panel1;
                // A control with no parent is ignored, so only a control that already sits
                // somewhere is moved into the left panel.
                if (panel.Controls.Count > 0 && panel.Controls[0] == ctrl) return;
                if (ctrl == null || ctrl.Parent == null) return;

                //Удаляем все прошлые контролы

                foreach (var c in splitContainerControl1.Panel1.Controls)
                    ((Control)c).Dispose();
                // The old controls, which may include classTree1, are disposed; SetControls then
                // keeps Panel1 visible because the tree reports IsDisposed.
                splitContainerControl1.Panel1.Controls.Clear();
                splitContainerControl1.Collapsed = false;
                ctrl.Dock = DockStyle.Fill;
                splitContainerControl1.Panel1.Controls.Add(ctrl);
                ctrl.Visible = true;
                //Восстанавливаем отображение левой плашки
                splitContainerControl1.PanelVisibility = SplitPanelVisibility.Both;
                //Запрещаем автоматическое обновление дерева процесса
                lock_update_navigation = true;
                //Делаем видимой левую плашку
                splitContainerControl1.Panel1.Visible = true;
            }
            finally
            {
                // Runs on every path, including the early returns above.
                SetControls();
            }
        }


        public void ShowItem(Item i)
        {
            if (DesignMode) return;
            if (i == null) return;
            // Categories do not open views.
            if (i is ItemCategory) return;
            AddItemView(i, String.Empty);
        }

        private void splitContainerControl1_SplitGroupPanelCollapsed(object sender, SplitGroupPanelCollapsedEventArgs e)
        {
            // Re-expanding the tree panel rebuilds the tree.
            if (!e.Collapsed) CreateTree();
        }

        #region Events

        /// <summary>
        /// Срабатывает когда необходимо перейти на другую вкладку объекта
        /// </summary>
        public event SimpleEvent OnTabChange;

        private void toolBar1_OnViewClick(string method)
        {
            // The view clicked on the toolbar opens for the item of the selected page; on the main
            // page before any load that item is null and becomes RootContext.
            CallStruct cst = (CallStruct)xtraTabControl.SelectedTabPage.Tag;
            AddItemView(cst.Runable, method);
        }

        private void ViewForm_Activated(object sender, EventArgs e)
        {
            SetControls();
        }

        private void ViewForm_ControlAdded(object sender, ControlEventArgs e)
        {
            if (DesignMode) return;
            // A newly added child is brought to the front, then the active view control is placed
            // above it.
            e.Control.BringToFront();
            if (ViewControl != null) ViewControl.BringToFront();
        }

        private void ViewForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Если обе панели видны и есть RootContext
            if (this.splitContainerControl1.PanelVisibility == SplitPanelVisibility.Both && RootContext != null)
            {
                var key = RootContext.GetType().ToString();
                this.ini.Write(key, "SplitterPosition", this.splitContainerControl1.SplitterPosition);
                this.ini.Write(key, "Collapsed", this.splitContainerControl1.Collapsed);
            }
        }

        private void ViewForm_Load(object sender, EventArgs e)
        {
            if (DesignMode) return;
            // startView has already been placed in DefaultView by the constructor, so this first
            // load uses it.
            LoadView(startContext);
            this.xtraTabControl.BringToFront();
        }

        private void ViewForm_VisibleChanged(object sender, EventArgs e)
        {
            Control c = sender as Control;
            if (c == null || DesignMode) return;

            // Stored navigation settings are applied on every visibility change, both when showing
            // and when hiding.
            if (RootContext != null)
            {
                //Загружаем параметры панели навигации
                LoadSplitContainerSettings();
            }
            if (c.Visible) Common.SetStyle(this);
        }

        public void UpdateToolBar(ToolStrip ToolBar)
        {
            if (IsDisposed) return;
            toolBar1.Update(ToolBar);
            SetControls();
        }
        #endregion

        #region PageMethods
        private void CloseTabPage(XtraTabPage page, bool force)
        {
            try
            {
                //Закрываем все вкладки
                if (page == null)
                {
                    // A null page closes all pages except the first one.
                    ClearTabs(true);
                    return;
                }
                //Удяляем из привязки методов
                if (page.Tag != null)
                {
                    CallStruct cst = (CallStruct)page.Tag;
                    // Removes the first ItemsViewMap entry equal to the page's method name.
                    ItemsViewMap.Remove(cst.method_name);
                }
                int page_index = xtraTabControl.TabPages.IndexOf(page);

                //Главную вкладку можно закрыть только с принудительно
                if (!force && page_index == 0) return;

                if (page.Controls.Count > 0)
                {
                    QualenixControl c = page.Controls[0] as QualenixControl;
                    if (c != null)
                    {
                        // The page's control can refuse to close, for example when its save check
                        // fails.
                        if (!c.CheckSave(false)) return;
                        c.Close();
                    }
                }
                try
                {
                    if (page_index == xtraTabControl.SelectedTabPageIndex)
                    {
                        // Closing the selected page selects the one after it, or the one before it
                        // when it is the last page.
                        if (xtraTabControl.TabPages.Count > page_index + 1) xtraTabControl.SelectedTabPageIndex += 1;
                        else xtraTabControl.SelectedTabPageIndex -= 1;
                    }

                    xtraTabControl.TabPages.Remove(page);
                }
                catch { }

                // The page is disposed even if its removal from the tab control threw.
                qualenix.Services.Visual.ClearAndDispose(page);
            }
            finally
            {
                SetControls();
            }
        }

        private void xtraTabControl1_TabMiddleClick(object sender, PageEventArgs e)
        {
            XtraTabPage page = e.Page as XtraTabPage;
            if (page == null) return;
            // Middle clicks close without force, so the first page cannot be closed this way.
            CloseTabPage(page, false);
        }

        private void xtraTabControl1_CloseButtonClick(object sender, EventArgs e)
        {
            ClosePageButtonEventArgs args = e as ClosePageButtonEventArgs;
            if (args == null) return;

            XtraTabPage page = args.Page as XtraTabPage;
            CloseTabPage(page, false);
        }

        private void xtraTabControl1_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            if (DesignMode) return;
            if (e.Page == null) return;
            //Поиск первого QualenixControl
            foreach (Control c in e.Page.Controls)
                if (c is QualenixControl)
                {
                    // The first QualenixControl on the new page becomes active, which refreshes
                    // the form through the property setter.
                    this.ActiveQualenixControl = c as QualenixControl;
                    break;
                }
            //Если это страница Browse, тогда выделяем ее на ClassTree
            if (!(e.Page.Tag is null) && e.Page.Tag is CallStruct)
            {
                // OnSelect is detached while the tree focus moves, so that focus change does not
                // run classTree1_OnSelect and open another view.
                classTree1.OnSelect -= new SenderOnly(classTree1_OnSelect);
                classTree1.SetFocusItemAndCollapseOther(ViewContext);
                classTree1.OnSelect += new SenderOnly(classTree1_OnSelect);
            }
            //Вызываем событие смены страницы
            SimpleEvent simpleEvent = OnTabChange;
            if (simpleEvent != null) simpleEvent();
        }

        private string startView;
        private Item startContext;
        private ViewMode _view_mode;
        /// <summary>
        /// The class of the start item, or the item itself when it is a class; used for the
        /// selection panel and AccessibleName.
        /// </summary>
        private Class StartClass;
        protected internal SelectionControl SelectionControl;
        /// <summary>
        /// Type and view name of the first view loaded; set once by AddItemView and read by
        /// GetView.
        /// </summary>
        private ItemAndView firstOpenedView;
        /// <summary>
        /// Set by HideTree and cleared by ShowTree; while set, stored splitter settings are not
        /// applied.
        /// </summary>
        private bool _splitSettingsLock;

        private void OnChangeHeaderLocationClick(object sender, EventArgs e)
        {
            if (sender == null || !(sender is ToolStripButton)) return;
            ToolStripButton clickedButtonItem = (ToolStripButton)sender;
            // Each location button carries its TabHeaderLocation in Tag, set in the designer.
            if (clickedButtonItem.Tag != null && clickedButtonItem.Tag is TabHeaderLocation)
            {
                TabHeaderLocation location = (TabHeaderLocation)clickedButtonItem.Tag;
                xtraTabControl.HeaderLocation = location;
                SaveTabHeaderSettings(location);
                // All four menu items are buttons. Every button is enabled again, then the one for
                // the current location is disabled, so only other locations can be picked.
                foreach (ToolStripButton item in tabControlContextMenu.Items)
                    item.Enabled = true;

                clickedButtonItem.Enabled = false;
            }
        }

        private void LoadTabHeaderSettings()
        {
            // The INI is named after the form (Name, "ViewForm" after InitializeComponent); a
            // missing value defaults to Top.
            using (INI iniSettingsTab = new INI(this.Name))
            {
                TabHeaderLocation location = (TabHeaderLocation)iniSettingsTab.ReadInt("XtraTabControl", "HeaderLocation", (int)TabHeaderLocation.Top);
                xtraTabControl.HeaderLocation = location;
                ToolStripButton activeLocationButton = FindMenuButtonByTag(location);
                // Disables the menu button for the loaded location, as a click on it would.
                if (activeLocationButton != null)
                    activeLocationButton.Enabled = false;
            }
        }

        private ToolStripButton FindMenuButtonByTag(TabHeaderLocation location)
        {
            // Returns the first menu button whose Tag equals the location, or null.
            foreach (var item in tabControlContextMenu.Items)
                if ((item as ToolStripButton).Tag != null && (item as ToolStripButton).Tag is TabHeaderLocation && (TabHeaderLocation)(item as ToolStripButton).Tag == location)
                    return item as ToolStripButton;
            return null;
        }

        private void SaveTabHeaderSettings(TabHeaderLocation location)
        {
            using (INI iniSettingsTab = new INI(this.Name))
            {
                // Stored as an int, the form LoadTabHeaderSettings reads back.
                iniSettingsTab.Write("XtraTabControl", "HeaderLocation", (int)location);
            }

        }

        private void tabControlContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Without tab headers, when there is a single page, the menu does not open.
            if (xtraTabControl.ShowTabHeader != DefaultBoolean.True)
            {
                e.Cancel = true;
                return;
            }
            ContextMenuStrip cms = sender as ContextMenuStrip;
            var cmsPoint = new System.Drawing.Point(cms.Left, cms.Top);

            // The menu opens only near the header strip: within 160 px of the left or right edge
            // for side headers and within 20 px of the top or bottom for horizontal ones. With Top
            // headers, a point at client y 15 opens it and y 50 cancels it.
            switch (xtraTabControl.HeaderLocation)
            {
                case TabHeaderLocation.Left:
                    cmsPoint = xtraTabControl.PointToClient(cmsPoint);
                    e.Cancel = cmsPoint.X > 160;
                    break;
                case TabHeaderLocation.Right:
                    e.Cancel = xtraTabControl.Width - cmsPoint.X > 160;
                    break;
                case TabHeaderLocation.Top:
                    cmsPoint = xtraTabControl.PointToClient(cmsPoint);
                    e.Cancel = cmsPoint.Y > 20;
                    break;
                case TabHeaderLocation.Bottom:
                    e.Cancel = xtraTabControl.Height - cmsPoint.Y > 20;
                    break;
            }
        }
        #endregion //pagemethods

        #endregion // Methods

        #region IViewForm


        bool IViewForm.containsView(string p, Item item)
        {
            return ContainsView(item, p);
        }

        void IViewForm.closeView(int p)
        {
            // Closes by page index and without force, so index 0 stays open unless it is the last
            // page, which closes the form.
            CloseView(PageControl.TabPages[p], false);
        }

        void IViewForm.ClearToolBar(ToolStrip tool_bar)
        {
            toolBar1.Clear(tool_bar);
        }

        void IViewForm.Reload()
        {
            // The base reload runs before the view is loaded again.
            base.Reload();
            LoadView();
        }

        void IViewForm.loadView()
        {
            LoadView();
        }

        void IViewForm.loadView(Item i)
        {
            LoadView(i);
        }

        void IViewForm.UpdateToolBar(ToolStrip tool_bar)
        {
            UpdateToolBar(tool_bar);
        }

        Item IViewForm.getRunContext()
        {
            return base.RunContext;
        }

        void IViewForm.AddSelection(Object CurrentObject)
        {
            AddSelection(CurrentObject);
        }

        void IViewForm.updateNavigator(Control ctrl)
        {
            SetCustomNavigationControl(ctrl);
        }

        void IViewForm.AddControl(string name, QualenixControl qualenixControl)
        {
            AddControl(name, qualenixControl);
        }

        event SimpleEvent IViewForm.OnTabChange
        {
            add { OnTabChange += value; }
            remove { OnTabChange -= value; }
        }

        void IViewForm.AddItemView(Item item, string Text)
        {
            AddItemView(item, Text);
        }

        #endregion

        private class ItemAndView
        {
            /// <summary>
            /// ItemType of the first view's item, compared in GetView.
            /// </summary>
            public ItemType Type { get; set; }

            public string View { get; set; }

        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns at once.
            if (IsDisposed) return;
            if (disposing)
            {
                try
                {
                    // Child controls are cleared and disposed before base.Dispose; any exception
                    // is swallowed so base.Dispose still runs.
                    qualenix.Services.Visual.ClearBeforeBase(this);
                    qualenix.Services.Visual.ClearAndDispose(PageControl);
                    qualenix.Services.Visual.ClearAndDispose(ExtendedControl);
                    qualenix.Services.Visual.ClearAndDispose(toolBar1);
                    qualenix.Services.Visual.ClearAndDispose(classTree1);
                    qualenix.Services.Visual.ClearAndDispose(splitContainerControl1.Panel1);
                    qualenix.Services.Visual.ClearAndDispose(splitContainerControl1.Panel2);
                    qualenix.Services.Visual.ClearAndDispose(splitContainerControl1);
                    qualenix.Services.Visual.ClearAndDispose(xtraTabControl.TabPages);
                    qualenix.Services.Visual.ClearAndDispose(xtraTabControl);
                    qualenix.Services.Visual.ClearAndDispose(tabMainPage);

                    if (tabControlContextMenu != null)
                    {
                        // The Opening handler is detached before the menu is disposed.
                        tabControlContextMenu.Opening -= new CancelEventHandler(tabControlContextMenu_Opening);
                        qualenix.Services.Visual.ClearAndDispose(tabControlContextMenu);
                    }
                    qualenix.Services.Visual.ClearAndDispose(SelectionControl);
                }
                catch { }
            }
            // References are dropped only after base.Dispose, and components, which owns the
            // context menu, is disposed last.
            base.Dispose(disposing);
            if (disposing)
            {
                if (ini != null) { this.ini.Dispose(); ini = null; }
                StartClass = null;
                startContext = null;
                classTree1 = null;
                toolBar1 = null;

                if (ItemsViewMap != null) ItemsViewMap.Clear();
                ItemsViewMap = null;

                def_view = null;
                startContext = null;
                StartClass = null;
                firstOpenedView = null;
                OnTabChange = null;
                qualenix.Services.Visual.ClearAfterBase(this);
                if (components != null) components.Dispose();
            }
        }

        #endregion
    }
}
