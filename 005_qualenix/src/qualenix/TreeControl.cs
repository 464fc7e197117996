/*
 * Shows a class's records as a DevExpress tree list, with stacked search filters, drag-and-drop
 * reparenting, saved layouts and custom cell painting. Reload asks the Class for a data set by
 * mask, binds it to treeList and sets up each column from its Field. It then calls LoadSettings so
 * the saved layout is applied on top of that setup. Layout is saved through SaveSettings before
 * every reload except the first, and again on Close. Reloads are deferred through timerReload,
 * which Init, visibility changes and pack changes restart. Focus and selection changes go through
 * SetControls and raise OnChangeSelected with RunContext.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using qualenix.Services;

namespace qualenix
{
    public partial class TreeControl : DataSetViewControl
    {
        #region Struct
        /// <summary>
        /// One saved search state, pushed by OnFindClick before a new condition is added. It holds
        /// the bound data set, the FindString expression and the find_string label.
        /// OnBackFilterClick pops it and restores all three.
        /// </summary>
        private struct FilterStruct
        {
            internal DataSet DataSet;
            internal string Label;
            internal string Filter;
        }
        #endregion
        /// <summary>
        /// Raised from both focus and selection changes, always with RunContext as the argument.
        /// </summary>
        public event ItemEvent OnChangeSelected;
        /// <summary>
        /// When it has subscribers, RunEnter calls it instead of running the current object. The
        /// List and MultiSelect view modes are checked before it.
        /// </summary>
        public event SenderOnly OnMyDoubleClick;

        #region Variable
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Parses each record's "clr" attribute into the indicator colour in
        /// OnTreeListCustomDrawNodeIndicator.
        /// </summary>
        private System.Drawing.ColorConverter ColorConvert = new System.Drawing.ColorConverter();

        /// <summary>
        /// The data set currently bound to treeList. Reload and OnBackFilterClick unsubscribe its
        /// three events before replacing it, so a replaced set no longer calls into this control.
        /// </summary>
        private DataSet MyDataSet;

        /// <summary>
        /// Combined filter expression: each search is wrapped in parentheses and joined with " И ",
        /// so searching a and then b gives "(a) И (b)". When it is non-empty, Reload queries with
        /// mask "*".
        /// </summary>
        private string FindString = "";
        /// <summary>
        /// Display form of the same searches, quoted and joined, for example "'a' И 'b'".
        /// SetControls writes it into lbFilter.
        /// </summary>
        private string find_string = "";
        /// <summary>
        /// Stack of earlier search states. Its count decides whether pnlFilter and btnBackFilter
        /// are shown.
        /// </summary>
        private List<FilterStruct> FilterList = new List<FilterStruct>();

        /// <summary>
        /// Chooses where SaveSettings writes and where LoadSettings reads. Both reset it to User
        /// after use, so a Class setting applies to one call only.
        /// </summary>
        private SettingsPlace settings_mode = 0;

        /// <summary>
        /// Keeps BeginUpdate and EndUpdate paired across the data set's BeforeUpdate and
        /// AfterUpdate notifications. A repeated BeforeUpdate does not nest another BeginUpdate.
        /// </summary>
        private bool updating = false;
        /// <summary>
        /// Nodes that passed the default filter during an extended search. CustomRowFilter also
        /// shows their descendants.
        /// </summary>
        private List<DevExpress.XtraTreeList.Nodes.TreeListNode> listNode = new List<DevExpress.XtraTreeList.Nodes.TreeListNode>();
        /// <summary>
        /// Turns on the extended filter behaviour in CustomRowFilter. It is set by the
        /// extended-filter commands and cleared by timerExtFind.
        /// </summary>
        private bool isExtFind = false;
        /// <summary>
        /// Created by SaveSettings only when nodes are visible. LoadSettings restores it if it
        /// exists.
        /// </summary>
        private TreeListViewState treeListViewState;
        #endregion

        #region Properties
        public override string ControlType
        {
            get
            {
                return "Дерево";
            }
        }
        public override int ImageIndex
        {
            get
            {
                return Images.GetImageIndex(Icons.C_TREE);
            }
        }
        /// <summary>
        /// Resolves the focused record to an object. The class is taken from FindClass on the
        /// record. If that class is the ViewContext's parent, ViewContext itself is used instead.
        /// If the result is still null or the parent, this.Class is used. Any exception returns
        /// null.
        /// </summary>
        public Object CurrentObject
        {
            get
            {
                try
                {
                    if ((xmlElement)this.CurElement == null)
                    {
                        return null;
                    }
                    Class tempCls = this.ViewContext.FindClass(this.CurElement, false);

                    if (this.ViewContext.Parent == tempCls) tempCls = this.ViewContext as Class;

                    if (tempCls == null || this.ViewContext.Parent == tempCls) tempCls = this.Class;
                    
                    if (tempCls == null) 
                        return null;

                    return tempCls.FindObject(this.CurElement);
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Data record of the focused node, or null when no node is focused.
        /// </summary>
        public xmlElement CurElement
        {
            get
            {
                if (this.treeList.FocusedNode == null) return null;
                return (xmlElement)this.treeList.GetDataRecordByNode(this.treeList.FocusedNode);
            }
        }
        /// <summary>
        /// With two or more selected nodes this is the selection list. Otherwise it is the current
        /// object, or the Class when no object resolves.
        /// </summary>
        public override Item RunContext
        {
            get
            {
                if (this.treeList.Selection.Count > 1)
                    return this.SelectedList;

                if (this.CurrentObject != null)
                    return this.CurrentObject;
                else
                    return this.Class;
            }
        }
        /// <summary>
        /// Builds a list over this.Class from every selected node, adding each record's oid with
        /// its class resolved the same way as CurrentObject, but without the fallback to
        /// this.Class. An empty selection gives an empty list.
        /// </summary>
        public ObjectList SelectedList
        {
            get
            {
                ObjectList List = new ObjectList(this.Class);
                if (this.treeList != null && this.treeList.Selection != null && this.treeList.Selection.Count > 0)
                    foreach (DevExpress.XtraTreeList.Nodes.TreeListNode Node in treeList.Selection)
                    {
                        xmlElement xmlNode = (xmlElement)this.treeList.GetDataRecordByNode(Node);
                        if ((xmlNode)xmlNode != null)
                        {
                            Class tempCls = this.ViewContext.FindClass(xmlNode, false);
                            if (this.ViewContext.Parent == tempCls) tempCls = this.ViewContext as Class;
                            List.Add(tempCls, xmlNode.GetAttribute("oid"));
                        }
                    }
                return List;
            }
        }
        #endregion

        /// <summary>
        /// Set on each right click in OnTreeListMouseDown: true when the click missed every row, so
        /// OnContextMenuStripMainOpening cancels the menu. It starts true.
        /// </summary>
        bool menuCancel = true;
        /// <summary>
        /// The first Reload skips saving the layout, since nothing has been loaded into the tree
        /// yet.
        /// </summary>
        bool isFirstLoad = true;

        /// <summary>
        /// Limits the extended filter to a 3-second window after it is started.
        /// </summary>
        private System.Windows.Forms.Timer timerExtFind = new System.Windows.Forms.Timer();

        /// <summary>
        /// BoldFont keeps the control's font size, multiplied by 1.5 when the large-font parameter
        /// is on (for example 8.25 becomes 12.375). It is used for names of nodes that have
        /// children.
        /// </summary>
        public TreeControl()
        {
            InitializeComponent();

            float f = this.Font.Size;

            if (Common.CheckParam("Рабочий стол/Крупный шрифт", false))
                f *= 1.5f;

            this.BoldFont = new System.Drawing.Font(this.Font.FontFamily,
                                                    f,
                                                    System.Drawing.FontStyle.Bold);

            // Clears the designer's placeholder text; SetControls fills the label later.
            this.lbFilter.Text = string.Empty;
        }

        #region Constructors
        /// <summary>
        /// Calls Init first, because the Load handler reads this.Class to set menu access and adds
        /// the extra menu items and toolbar button.
        /// </summary>
        public TreeControl(Control parent, Class cls) : this()
        {
            this.Init(parent, cls);

            this.Load += delegate(object s0, EventArgs e0)
            {
                #region Меню для клиентов

                // Renames the designer item; its click still goes to OnSaveForAllClick, which
                // saves with User placement.
                this.tsmiSaveForAll.Text = "Сохранить вид локально";

                ToolStripMenuItem tsmSaveForAll0 = new ToolStripMenuItem
                {
                    Image = Images.getImage(16, Icons.C_REFRESH),
                    Text  = "Обновить вид локально",
                    ToolTipText = "F5",
                    Enabled     = this.Class.AccessLevel == AccessLevel.Admin
                };
                // Reloads the layout from user placement, falling back to the class copy when the
                // user file is missing.
                tsmSaveForAll0.Click += delegate (object s, EventArgs e)
                {
                    this.settings_mode = SettingsPlace.User;
                    this.LoadSettings();
                };
                this.tsmiView.DropDownItems.Add(tsmSaveForAll0);
                #endregion

                #region Только для супер - администраторов
                // Saving to the server is enabled only for Admin access.
                ToolStripMenuItem tsmSaveForAll1 = new ToolStripMenuItem
                {
                    Image = Images.getImage(16, Icons.C_SAVE),
                    Text  = "Сохранить вид на сервере",
                    ToolTipText = "ctrl + alt + F5 (только для admin)",
                    Enabled     = this.Class.AccessLevel == AccessLevel.Admin
                };
                // Class mode makes the next SaveSettings write to class placement; SaveSettings
                // then resets the mode to User.
                tsmSaveForAll1.Click += delegate (object s, EventArgs e)
                {
                    this.settings_mode = SettingsPlace.Class;
                    this.SaveSettings();
                };
                this.tsmiView.DropDownItems.Add(tsmSaveForAll1);

                // Unlike the save item, loading from the server has no access check.
                ToolStripMenuItem tsmSaveForAll2 = new ToolStripMenuItem
                {
                    Image = Images.getImage(16, Icons.C_REFRESH),
                    Text  = "Загрузить вид с сервера",
                    ToolTipText = "ctrl + shift + F5"
                };
                tsmSaveForAll2.Click += delegate (object s, EventArgs e)
                {
                    this.settings_mode = SettingsPlace.Class;
                    this.LoadSettings();
                };
                this.tsmiView.DropDownItems.Add(tsmSaveForAll2);
                #endregion

                #region SearchExt

                // Takes effect only while isExtFind is set. A node that passes the default filter
                // is recorded and shown. Any other node is shown if one of the recorded nodes is
                // its ancestor. Nodes matching neither rule are left to the default filter.
                treeList.CustomRowFilter += (s, e) =>
                {
                    if (this.isExtFind == false) return;

                    if (e.IsFitDefaultFilter)
                    {
                        this.listNode.Add(e.Node);
                        e.Visible = true;
                        e.Handled = true;
                        return;
                    }
                    foreach (DevExpress.XtraTreeList.Nodes.TreeListNode tmpNode in this.listNode)
                    {
                        if (e.Node.HasAsParent(tmpNode))
                        {
                            e.Visible = true;
                            e.Handled = true;
                            return;
                        }
                    }
                };

                // The extended filter stays active for 3000 ms after it starts.
                this.timerExtFind.Interval = 3000;
                // One-shot: the first tick stops the timer and turns the extended filter off.
                this.timerExtFind.Tick += (s, e) =>
                {
                    this.timerExtFind.Stop();
                    this.isExtFind = false;
                };

                ToolStripButton extFind = new ToolStripButton
                {
                    Image = Images.getImage(16, Icons.C_SEARCH),
                    ImageTransparentColor = System.Drawing.Color.White,
                    Size = new System.Drawing.Size(62, 22),
                    Text = "Фильтр",
                    ToolTipText = "Расширенный фильтр с показом дочерних узлов"
                };
                // Same steps as startExtFilter, run from the toolbar button.
                extFind.Click += (s, e) =>
                {
                    this.listNode = new List<DevExpress.XtraTreeList.Nodes.TreeListNode>();
                    this.timerExtFind.Start();
                    this.isExtFind = true;
                    this.treeList.FilterConditions.Add(new DevExpress.XtraTreeList.FilterCondition(DevExpress.XtraTreeList.FilterConditionEnum.Equal, this.treeList.FocusedColumn, "*"));
                };
                this.toolStripMain.Items.Add(extFind);

                ToolStripMenuItem setFilter = new ToolStripMenuItem
                {
                    Image = Images.getImage(16, Icons.C_SEARCH),
                    Text  = "Фильтр по значению ячейки"
                };
                // Filters the focused column to the focused cell's value.
                setFilter.Click += (s, e)=> 
                {
                    this.setAutoFilter();
                };
                this.contextMenuStripMain.Items.Add(setFilter);

                ToolStripMenuItem setUserPropery = new ToolStripMenuItem
                {
                    Image = Images.getImage(16, Icons.C_SEARCH),
                    Text  = "Расширенный фильтр по значению ячейки"
                };
                // Filters by the cell value, then starts the extended filter so descendants of
                // matching nodes also stay visible.
                setUserPropery.Click += (s, e)=> 
                {
                    this.setAutoFilter();
                    this.startExtFilter();
                    
                };
                this.contextMenuStripMain.Items.Add(setUserPropery);
                
                
                #endregion
            };
        }

        /// <summary>
        /// Clears any auto-filter on the focused column, then reads the focused cell's display text
        /// and sets it as that column's filter value. For example, a cell showing "42" filters the
        /// column to 42.
        /// </summary>
        void setAutoFilter() 
        {
            this.treeList.SetAutoFilterValue(this.treeList.FocusedColumn, "", DevExpress.XtraTreeList.Columns.AutoFilterCondition.Default);
            var value = this.treeList.GetFocusedRowCellDisplayText(this.treeList.FocusedColumn);
            this.treeList.SetAutoFilterValue(this.treeList.FocusedColumn, value, DevExpress.XtraTreeList.Columns.AutoFilterCondition.Default);
        }
        /// <summary>
        /// Starts with an empty match list, starts the 3-second window and sets isExtFind. It then
        /// adds a filter condition on the focused column, so matches gathered during this filtering
        /// pass are the ones used.
        /// </summary>
        void startExtFilter() 
        {
            this.listNode = new List<DevExpress.XtraTreeList.Nodes.TreeListNode>();
            this.timerExtFind.Start();
            this.isExtFind = true;
            this.treeList.FilterConditions.Add(new DevExpress.XtraTreeList.FilterCondition(DevExpress.XtraTreeList.FilterConditionEnum.Equal, this.treeList.FocusedColumn, "*"));
        }
        #endregion

        #region Overrided Methods
        /// <summary>
        /// Saves the user layout after the base close.
        /// </summary>
        public override void Close()
        {
            base.Close();
            this.settings_mode = SettingsPlace.User;
            this.SaveSettings();
        }
        /// <summary>
        /// Hooks new-object creation so new objects get the focused object as parent. Starts
        /// timerReload, so the first Reload runs on its 200 ms tick instead of during construction.
        /// </summary>
        protected override void Init(Control parent, Item runable)
        {
            base.Init(parent, runable);
            this.Text = this.Class.Name;

            this.Class.OnNewObject += new ObjectEvent(this.Class_OnNewObject);

            this.timerReload.Start();
        }
        /// <summary>
        /// Rebuilds the view from a freshly fetched data set. A disposed control is skipped. All
        /// changes run between BeginUpdate and EndUpdate, with EndUpdate in finally so it happens
        /// even when an exception is thrown.
        /// </summary>
        public override void Reload()
        {
            if (this.IsDisposed)
                return;

            // Saves the current layout before the tree is rebound, so the reloaded view can
            // restore it.
            if (this.isFirstLoad == false)
            {
                this.settings_mode = SettingsPlace.User;
                this.SaveSettings();
            }

            this.isFirstLoad = false;

            // Greys the filter label until SetControls sets its found or not-found colour.
            this.lbFilter.ForeColor = Common.ForeColorInactive;

            this.treeList.BeginUpdate();
            try
            {
                // Unsubscribes from the old data set so it stops sending update and add
                // notifications here.
                if (MyDataSet != null)
                {
                    this.MyDataSet.BeforeUpdate -= new SimpleEvent(this.MyDataSet_BeforeUpdate);
                    this.MyDataSet.AfterUpdate -= new SimpleEvent(this.MyDataSet_AfterUpdate);
                    this.MyDataSet.OnAddNew -= new NodeEvent(this.MyDataSet_OnAddNew);
                }

                // With an active search the whole class is queried with "*" and narrowed by
                // FindString. Otherwise the pack mask is used.
                string mask = String.IsNullOrEmpty(this.FindString) ? this.PackMask : "*";

                this.MyDataSet = this.Class.GetDataSet(XQMode.ByMask, mask, this.UserMask, true);
                this.MyDataSet.Filter = this.FindString;
                this.treeList.DataSource = this.MyDataSet;

                this.MyDataSet.BeforeUpdate += new SimpleEvent(this.MyDataSet_BeforeUpdate);
                this.MyDataSet.AfterUpdate += new SimpleEvent(this.MyDataSet_AfterUpdate);
                this.MyDataSet.OnAddNew += new NodeEvent(this.MyDataSet_OnAddNew);

                // Sets every column read-only and configures each one from the matching Field.
                // Columns without a Field are left unchanged.
                foreach (DevExpress.XtraTreeList.Columns.TreeListColumn Col in this.treeList.Columns)
                {
                    Col.OptionsColumn.AllowEdit = false;
                    Field f = this.Class.GetField(Col.FieldName);

                    if (f != null)
                    {
                        if (f.Name == "name")
                        {
                            Col.AppearanceCell.BackColor = System.Drawing.Color.WhiteSmoke;
                            Col.Fixed = DevExpress.XtraTreeList.Columns.FixedStyle.Left;
                        }

                        // The Field is kept in Tag so handlers can reach column metadata.
                        Col.FieldName = f.Name;
                        Col.Tag = f;
                        if (!String.IsNullOrEmpty(f.Label))
                            Col.Caption = f.Label;

                        // for memo display not always Console Text
                        if (f.Table)
                            Col.ColumnEdit = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
                        else
                        {
                            // Asks the field for its own column editor. Any exception falls back
                            // to a plain text editor.
                            try { Col.ColumnEdit = (DevExpress.XtraEditors.Repository.RepositoryItem)f.Run(this, "GetColumnControl", new object[0]); }
                            catch
                            {
                                Col.ColumnEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
                            }
                        }

                        if (Col.ColumnEdit != null)
                        {
                            // A column is marked read-only and drawn grey when its type class is
                            // abstract and has fields.
                            Col.ColumnEdit.ReadOnly = f.TypeClass != null && f.TypeClass.Fields.Count > 0 && f.TypeClass.IsAbstract;

                            if (Col.ColumnEdit.ReadOnly)
                            {
                                Col.ColumnEdit.Appearance.BackColor = System.Drawing.Color.WhiteSmoke;
                                Col.ColumnEdit.Appearance.ForeColor = System.Drawing.Color.Gray;
                            }

                            Col.Visible = true;
                        }
                    }
                }

                // Runs after column setup, so the restored layout overrides the defaults set
                // above.
                this.LoadSettings();

                // After the layout is restored, the name column always gets count summaries, a
                // left fixed position and width 200. Every other column is unfixed, whatever the
                // saved layout said.
                foreach (DevExpress.XtraTreeList.Columns.TreeListColumn Col in this.treeList.Columns)
                {
                    if (Col.FieldName == "name")
                    {
                        Col.RowFooterSummary = DevExpress.XtraTreeList.SummaryItemType.Count;
                        Col.SummaryFooter = DevExpress.XtraTreeList.SummaryItemType.Count;
                        Col.Fixed = DevExpress.XtraTreeList.Columns.FixedStyle.Left;
                        Col.MinWidth = 100;
                        Col.OptionsColumn.AllowSort = true;
                        Col.Width = 200;
                    }
                    else
                        Col.Fixed = DevExpress.XtraTreeList.Columns.FixedStyle.None;
                }
            }
            finally
            {
                this.treeList.EndUpdate();

                // A tree with a single root node is opened one level.
                if (this.treeList.Nodes.Count == 1)
                    this.treeList.Nodes[0].Expanded = true;
            }
        }
        /// <summary>
        /// Source choice: holding Ctrl+Shift, or Class mode, reads the class copy. Otherwise the
        /// user copy is read, falling back to the class copy when it is missing. If the document
        /// has a root, the layout is restored and FocusedNodeId is read. Every exception is
        /// swallowed.
        /// </summary>
        protected override void LoadSettings()
        {
            try
            {
                System.IO.FileInfo fi;

                if (ModifierKeys == (Keys.Shift | Keys.Control) || this.settings_mode == SettingsPlace.Class)
                {
                    fi = INI.loadSettings(this.Class,
                                          @"Structure\Structure.xml",
                                          SettingsPlace.Class);
                }
                else
                {
                    fi = INI.loadSettings(this.Class,
                                      @"Structure\Structure.xml",
                                      SettingsPlace.User);

                    if (fi == null || !fi.Exists)
                        fi = INI.loadSettings(this.Class,
                                          @"Structure\Structure.xml",
                                          SettingsPlace.Class);
                }

                // Resets to User so a Class load affects only this call.
                this.settings_mode = SettingsPlace.User;

                int focusedNodeId = 0;
                if (fi != null && fi.Exists)
                {
                    using (xmlDocument Doc = new xmlDocument())
                    {
                        Doc.Load(fi.FullName);

                        if ((xmlNode)Doc.Root != null)
                        {
                            using (XmlSettings settings = new XmlSettings(fi.FullName))
                            {
                                // The layout is restored from a temp copy written by Doc.Save,
                                // while FocusedNodeId is read from the original file.
                                fi = new System.IO.FileInfo(TempFiles.GetTempFileName(".xml"));

                                if (Doc.Save(fi.FullName))
                                    this.treeList.RestoreLayoutFromXml(fi.FullName);

                                focusedNodeId = settings.GetInt("FocusedNodeId", 0);
                            }
                        }
                    }
                }

                // Ten rounds of a 10 ms sleep plus DoEvents, about 100 ms in all, let pending
                // messages run before focus is restored.
                int intPause = 10;
                for (; intPause > 0; intPause--)
                {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                }

                // With no saved id this looks up node id 0.
                this.treeList.FocusedNode = this.treeList.FindNodeByID(focusedNodeId);

                if (this.treeListViewState != null)
                    this.treeListViewState.LoadState();

                this.treeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes the layout to a temp file and adds AutoWidth, ShowIndicator and FocusedNodeId. It
        /// captures the view state when nodes are visible, then stores the file under the chosen
        /// placement. Every exception is swallowed.
        /// </summary>
        protected override void SaveSettings()
        {
            try
            {
                if (this.Class == null) return;

                string fileName = TempFiles.GetTempFileName("xml");

                // Stores all options in the layout, not only the column layout.
                this.treeList.OptionsLayout.StoreAllOptions = true;
                this.treeList.SaveLayoutToXml(fileName);

                using (XmlSettings settings = new XmlSettings(fileName))
                {
                    settings.Set("AutoWidth", this.treeList.OptionsView.AutoWidth);
                    settings.Set("ShowIndicator", this.treeList.OptionsView.ShowIndicator);
                    // Stores 0 when no node is focused, the same default LoadSettings uses.
                    settings.Set("FocusedNodeId", this.treeList.FocusedNode != null ? this.treeList.FocusedNode.Id : 0);
                }

                // The tree is initialised before the view-state snapshot is taken.
                if (this.treeList.VisibleNodesCount > 0)
                {
                    this.treeList.ForceInitialize();
                    this.treeListViewState = new TreeListViewState(this.treeList);
                    this.treeListViewState.SaveState();
                }

                // Holding Ctrl+Alt with Admin access sends this save to class placement.
                if (ModifierKeys == (Keys.Control | Keys.Alt) && this.Class.AccessLevel == AccessLevel.Admin)
                    this.settings_mode = SettingsPlace.Class;

            
                INI.saveSettings(this.Class, fileName,
                                 @"Structure\Structure.xml",
                                 this.settings_mode);

                // Resets the mode so the next save goes to user placement again.
                this.settings_mode = SettingsPlace.User;
            }
            catch
            {
            }
        }
        /// <summary>
        /// The filter panel shows once any search state is stacked. The back button needs two or
        /// more states, because the first state is the unfiltered view, which the close button
        /// restores.
        /// </summary>
        protected override void SetControls()
        {
            base.SetControls();

            if (this.treeList.Nodes.Count == 1)
                this.treeList.Nodes[0].Expanded = true;

            this.pnlFilter.Visible = this.FilterList.Count > 0;
            this.btnBackFilter.Visible = this.FilterList.Count > 1;
            this.btnCloseFilter.Visible = true;

            this.treeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;

            this.lbFilter.Text = this.find_string;
            // Example: find_string "'a'" with 5 records gives "Найдено: 'a' (5)" in green. With 0
            // records the "Не найдено" prefix is used in red.
            if (this.pnlFilter.Visible && this.MyDataSet != null)
            {
                if (this.MyDataSet.Count > 0)
                {
                    this.lbFilter.Text = "Найдено: " + 
                                         this.lbFilter.Text + " (" + this.MyDataSet.Count.ToString() + ")";
                    this.lbFilter.ForeColor = System.Drawing.Color.Green;
                }
                else
                {
                    this.lbFilter.Text = "Не найдено: " + this.lbFilter.Text;
                    this.lbFilter.ForeColor = System.Drawing.Color.Red;
                }
            }
        }
        #endregion

        #region - - = RunEnter = - -
        /// <summary>
        /// Saves layouts, then acts on the focused object depending on the view mode. In List mode
        /// it becomes the dialog result and the form is hidden with OK. In MultiSelect mode it is
        /// added to the selection. Otherwise OnMyDoubleClick is raised, or the object is run.
        /// Exceptions are swallowed.
        /// </summary>
        private void RunEnter()
        {
            try
            {
                if (this.treeList.FocusedNode == null) return;

                this.settings_mode = SettingsPlace.User;
                this.SaveSettings();
                Common.SaveFormLayout(this.HostForm);

                object tag = this.treeList.FocusedColumn.Tag;

                if (this.ViewForm != null && this.ViewForm.ViewMode == ViewMode.List && this.CurrentObject != null)
                {
                    this.ViewForm.ResultItem = this.CurrentObject;

                    this.FindForm().DialogResult = DialogResult.OK;
                    this.FindForm().Hide();
                    return;
                }
                
           

                if (this.ViewForm != null && this.ViewForm.ViewMode == ViewMode.MultiSelect && this.CurrentObject != null)
                {
                    this.ViewForm.AddSelection(this.CurrentObject);
                    return;
                }

                if (this.OnMyDoubleClick != null)
                    this.OnMyDoubleClick(this);
                else if (this.CurrentObject != null)
                    this.CurrentObject.Run();
            }
            catch
            {
            }
        }
        #endregion

        #region Class Events
        /// <summary>
        /// A new object in the class gets the current object as its parent whenever at least one
        /// node is selected.
        /// </summary>
        private void Class_OnNewObject(Object sender)
        {
            if (this.treeList.Selection.Count > 0)
                sender.setParent(this.CurrentObject);
        }
        #endregion

        #region - - = TreeList Events = - -

        /// <summary>
        /// Refreshes the controls and makes the focused object the form's result.
        /// </summary>
        private void OnTreeListFocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            this.SetControls();
            this.ViewForm.ResultItem = this.CurrentObject;

            if (this.OnChangeSelected != null)
                this.OnChangeSelected(this.RunContext);
        }
        private void OnTreeListDoubleClick(object sender, EventArgs e)
        {
            this.RunEnter();
        }

        /// <summary>
        /// Applies three colour rules, in order: read-only rows, negative decimals and bold names
        /// of nodes with children. A later rule can override an earlier one's colours.
        /// </summary>
        private void OnTreeListCustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            try
            {
                xmlElement xmlNode = (xmlElement)this.treeList.GetDataRecordByNode(e.Node);

                #region Выделение выбранной записи, доступной только для просмотра
                // Applies to the focused cell, or to any cell on a row other than the focused row.
                // Records with "ro" get the control's background colour, at alpha 200 when
                // focused.
                if (e.Focused || e.Node != this.treeList.FocusedNode)
                {
                    if ((xmlNode)xmlNode != null && xmlNode.GetBool("ro"))
                    {
                        e.Appearance.BackColor = this.BackColor;

                        if (e.Focused)
                            e.Appearance.BackColor = System.Drawing.Color.FromArgb(200, e.Appearance.BackColor);

                        // Dark backgrounds get white text. For example, RGB 100,100,100 sums to
                        // 300, which is below 500. On lighter backgrounds the text becomes the
                        // inactive colour if it is the column default, or else the same colour at
                        // alpha 100.
                        if (e.Appearance.BackColor.R + e.Appearance.BackColor.G + e.Appearance.BackColor.B < 500)
                            e.Appearance.ForeColor = System.Drawing.Color.White;
                        else
                            if (e.Appearance.ForeColor == e.Column.AppearanceCell.ForeColor)
                                e.Appearance.ForeColor = Common.ForeColorInactive;
                            else
                                e.Appearance.ForeColor = System.Drawing.Color.FromArgb(100, e.Appearance.ForeColor);
                    }
                }
                #endregion

                #region Выделение отрицательных денежных значений
                // Negative decimal cells get red text, with a yellow background when focused.
                if (e.Column.ColumnType == typeof(decimal) && e.CellValue != null && (Decimal)e.CellValue < 0)
                {
                    e.Appearance.ForeColor = System.Drawing.Color.Red;

                    if (e.Focused)
                        e.Appearance.BackColor = System.Drawing.Color.Yellow;
                }
                #endregion
                
                #region Выделение жирным шрифтом 'name' при наличии вложенных записей
                // Name cells are bold when the node has children. Their text is black unless the
                // cell is focused.
                if (e.Node != null && e.Column.FieldName == "name")
                {
                    if (e.Node.HasChildren)
                        e.Appearance.Font = this.BoldFont;

                    if (!e.Focused)
                        e.Appearance.ForeColor = System.Drawing.Color.Black;
                }
                #endregion
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the row indicator with the record's "clr" colour, or black when that value does
        /// not parse. The fill is inset 2 px at the sides and 1 px at the top, so 20×18 bounds at
        /// 0,0 give a rectangle at 2,1 sized 16×15. Any image is centred on top. Records without
        /// "clr" keep default drawing.
        /// </summary>
        private void OnTreeListCustomDrawNodeIndicator(object sender, DevExpress.XtraTreeList.CustomDrawNodeIndicatorEventArgs e)
        {
            try
            {
                if (e.Node == null) return;
                if (!e.IsNodeIndicator) return;

                xmlElement xmlNode = (xmlElement)this.treeList.GetDataRecordByNode(e.Node);

                if ((xmlNode)xmlNode == null) return;

                string strBrush = xmlNode.GetAttribute("clr");

                if (strBrush.Length > 0)
                {
                    System.Drawing.Color color = System.Drawing.Color.Black;
                    try
                    {
                        color = (System.Drawing.Color)this.ColorConvert.ConvertFromString(strBrush);
                    }
                    catch
                    {
                    }

                    System.Drawing.SolidBrush brBackground = Utils.getSolidBrush(color);

                    int w = e.Bounds.Width - 4;
                    int h = e.Bounds.Height - 3;
                    int x = e.Bounds.Location.X + 2;
                    int y = e.Bounds.Location.Y + 1;

                    e.Painter.DrawObject(e.ObjectArgs);
                    e.Graphics.FillRectangle(brBackground, new System.Drawing.Rectangle(x, y, w, h));
                    if (e.ImageIndex > -1)
                    {
                        DevExpress.Utils.ImageCollection imageCollection = (e.ObjectArgs as DevExpress.Utils.Drawing.IndicatorObjectInfoArgs).ImageCollection as DevExpress.Utils.ImageCollection;

                        w = imageCollection.ImageSize.Width;
                        h = imageCollection.ImageSize.Height;
                        x = e.Bounds.Location.X + (e.Bounds.Width - w) / 2;
                        y = e.Bounds.Location.Y + (e.Bounds.Height - h) / 2;


                        e.Graphics.DrawImage(imageCollection.Images[e.ImageIndex], new System.Drawing.Rectangle(x, y, w, h));
                    }

                    e.Handled = true;
                }
            }
            catch
            {
            }
        }
        #endregion
        #region - - = DragDrop = - -
        /// <summary>
        /// The Copy effect is set only when the numeric access level is above 2. Other drops leave
        /// the effect unchanged, and DragDrop then returns early.
        /// </summary>
        private void OnTreeListDragOver(object sender, DragEventArgs e)
        {
            if ((int)this.Class.AccessLevel > 2)
                e.Effect = DragDropEffects.Copy;
        }
        /// <summary>
        /// Replaces the tree's own node drag with a drag of SelectedList. DragDrop reads it back
        /// with the "qualenix.ObjectList" format.
        /// </summary>
        private void OnTreeListBeforeDragNode(object sender, DevExpress.XtraTreeList.BeforeDragNodeEventArgs e)
        {
            try
            {
                e.CanDrag = false;

                this.treeList.DoDragDrop(this.SelectedList, DragDropEffects.All);
            }
            catch
            {
            }
        }
        /// <summary>
        /// A drop on empty space, after confirmation, removes each object's parent element and
        /// attribute and saves it. A drop on a node makes each object a child of that node. When a
        /// progress step returns false, the remaining objects are skipped.
        /// </summary>
        private void OnTreeListDragDrop(object sender, DragEventArgs e)
        {
            if (e.Effect != DragDropEffects.Copy) return;

            ObjectList MoveList = e.Data.GetData("qualenix.ObjectList") as ObjectList;

            if (MoveList == null) return;

            DevExpress.XtraTreeList.ViewInfo.RowInfo nodeInfo = this.treeList.ViewInfo.GetRowInfoByPoint(this.treeList.PointToClient(new System.Drawing.Point(e.X, e.Y)));

            if (nodeInfo == null)
            {
                if (!Dialog.Confirm("Отменить подчинение?")) return;

                using (Progress p = new Progress(MoveList.Count, "Подчинение"))
                    foreach (string id in MoveList)
                    {
                        if (!p.Step()) return;
                        Object ItemObject = this.Class.GetObject(id);
                        ItemObject.Root.RemoveNodes("parent");
                        ItemObject.Root.RemoveNodes("@parent");
                        ItemObject.Save(true);
                    }

                return;
            }

            Object DestObject = this.NodeToObject(nodeInfo.Node);

            if (DestObject == null)
                throw new Exception("DestObject == null");

            if (Dialog.Confirm("Сделать объекты '" + MoveList.Count.ToString() + "' подчиненными '" + DestObject.Label + "'?"))
                using (Progress p = new Progress(MoveList.Count, "Подчинение"))
                    foreach (string id in MoveList)
                    {
                        if (!p.Step()) return;
                        Object ItemObject = this.Class.GetObject(id);

                        // An object is not placed under itself or under one of its own descendants.
                        bool isAncestor = false;
                        // Walks from the target node up to the root. Dragging A onto its
                        // grandchild C checks C, then B, then A, finds A's oid and skips A.
                        for (DevExpress.XtraTreeList.Nodes.TreeListNode n = nodeInfo.Node; n != null && !isAncestor; n = n.ParentNode)
                        {
                            xmlElement rec = (xmlElement)this.treeList.GetDataRecordByNode(n);
                            isAncestor = (xmlNode)rec != null && rec.GetAttribute("oid") == ItemObject.Id;
                        }
                        if (isAncestor) continue;

                        // The parent edits are made inside an UpdateObject scope, then the object
                        // is saved.
                        using (new UpdateObject(ItemObject))
                        {
                            ItemObject.Root.RemoveNodes("parent");
                            // The parent attribute holds the target's label, and the parent
                            // element's link holds its id relative to the class.
                            ItemObject.Root.SetAttribute("parent", DestObject.Label);
                            ItemObject.Root.ForceElement("parent").SetAttribute("link", ItemObject.Class.GetRelativeId(DestObject));
                        }

                        ItemObject.Save(true);
                    }
        }
        /// <summary>
        /// Returns null if the record cannot be resolved to an object.
        /// </summary>
        private Object NodeToObject(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {
            try
            {
                return this.Class.FindObject((xmlElement)this.treeList.GetDataRecordByNode(node));
            }
            catch
            {
                return null;
            }
        }

        #endregion
        #region - - = ToolStripMain Events = - -
        private void OnPrintClick(object sender, EventArgs e)
        {
            this.treeList.ShowPrintPreview();
        }
        private void OnExpandClick(object sender, EventArgs e)
        {
            if (this.IsDisposed) return;

            this.treeList.ExpandAll();
        }
        private void OnUpClick(object sender, EventArgs e)
        {
            if (this.IsDisposed) return;

            if (this.treeList.FocusedNode != null && this.treeList.FocusedNode.ParentNode != null)
                this.treeList.FocusedNode = this.treeList.FocusedNode.ParentNode;
        }
        private void OnParametersClick(object sender, EventArgs e)
        {
            Common.ShowProperty(this.treeList);
        }
        /// <summary>
        /// Writes the data set's XML to a temp .xls file, only when an XML document exists, then
        /// opens that file.
        /// </summary>
        private void OnExportInXLSClick(object sender, EventArgs e)
        {
            string fn = TempFiles.GetTempFileName("xls");
            if ((xmlNode)MyDataSet.XmlDoc != null)
                MyDataSet.XmlDoc.Save(fn);

            Common.RunApp(fn);
        }
        /// <summary>
        /// Saves the layout to user placement.
        /// </summary>
        private void OnSaveForAllClick(object sender, EventArgs e)
        {
            this.settings_mode = SettingsPlace.User;
            this.SaveSettings();
        }
        #endregion

        private void TreeControl_OnActivateControl(QualenixForm host_horm)
        {
            this.UpdateToolBar(this.toolStripMain);
        }
        /// <summary>
        /// Restarts the reload timer only when the control becomes visible before any data set has
        /// been loaded.
        /// </summary>
        private void TreeControl_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible || this.MyDataSet != null) return;

            this.timerReload.Stop();
            this.timerReload.Start();
        }
        /// <summary>
        /// One-shot: each start of the timer gives a single Reload.
        /// </summary>
        private void OnTimerReloadTick(object sender, EventArgs e)
        {
            this.timerReload.Stop();
            this.Reload();
        }

        /// <summary>
        /// Empty input cancels the search. Otherwise the current state is pushed (only when a data
        /// set exists), the new condition is appended to both strings, and the view is reloaded.
        /// </summary>
        private void OnFindClick(object sender, EventArgs e)
        {
            string Filter = Dialog.InputBox("<b><size=10>Найти в классе...</size></b>\n" +
                                            "<color=gray>" + this.ViewContext.DisplayLabel, "");

            if (String.IsNullOrEmpty(Filter)) return;

            if (this.MyDataSet != null)
            {
                FilterStruct fs;
                fs.DataSet = this.MyDataSet;
                fs.Filter = this.FindString;
                fs.Label = this.find_string;
                this.FilterList.Add(fs);
            }

            if (this.find_string.Length > 0)
                this.find_string += " И ";

            this.find_string = this.find_string + "'" + Filter + "'";

            if (this.FindString.Length > 0)
                this.FindString += " И ";

            this.FindString = this.FindString + "(" + Filter + ")";

            this.Reload();
        }
        private void OnCollapseClick(object sender, EventArgs e)
        {
            if (this.IsDisposed) return;

            this.treeList.CollapseAll();
        }
        /// <summary>
        /// Returns to the previous data set without querying again, moving the event subscriptions
        /// over to it. It needs a stacked entry; the button is shown only when at least two exist.
        /// </summary>
        private void OnBackFilterClick(object sender, EventArgs e)
        {
            this.MyDataSet.OnAddNew -= new NodeEvent(MyDataSet_OnAddNew);
            this.MyDataSet.BeforeUpdate -= new SimpleEvent(this.MyDataSet_BeforeUpdate);
            this.MyDataSet.AfterUpdate -= new SimpleEvent(this.MyDataSet_AfterUpdate);

            FilterStruct fs = this.FilterList[this.FilterList.Count - 1];

            this.MyDataSet = fs.DataSet;
            this.FindString = fs.Filter;
            this.find_string = fs.Label;

            this.FilterList.RemoveAt(this.FilterList.Count - 1);

            this.treeList.DataSource = this.MyDataSet;

            this.MyDataSet.OnAddNew += new NodeEvent(MyDataSet_OnAddNew);
            this.MyDataSet.BeforeUpdate += new SimpleEvent(this.MyDataSet_BeforeUpdate);
            this.MyDataSet.AfterUpdate += new SimpleEvent(this.MyDataSet_AfterUpdate);

            this.SetControls();
        }

        /// <summary>
        /// Reacts only to the added record whose oid matches the class's NewSubItem. It clears
        /// NewSubItem so this happens once, then focuses and selects that node.
        /// </summary>
        private void MyDataSet_OnAddNew(xmlNode node)
        {
            try
            {
                xmlElement xmlNode = node as xmlElement;

                if ((xmlNode)xmlNode == null) return;
                if (this.Class == null) return;
                if (this.Class.NewSubItem == null) return;

                string id = xmlNode.GetAttribute("oid");

                if (String.IsNullOrEmpty(id)) return;
                if (this.Class.NewSubItem.Id != id) return;

                this.Class.NewSubItem = null;

                this.treeList.Refresh();
                Application.DoEvents();

                this.treeList.Selection.Clear();
                // Only root-level nodes are scanned for the new oid.
                foreach (DevExpress.XtraTreeList.Nodes.TreeListNode Node in this.treeList.Nodes)
                    if ((string)Node.GetValue("oid") == id)
                    {
                        this.treeList.FocusedNode = Node;
                        break;
                    }

                if (this.treeList.FocusedNode != null)
                    this.treeList.Selection.Add(this.treeList.FocusedNode);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Ends the update started by BeforeUpdate and refreshes the controls. Without an open
        /// update it does nothing.
        /// </summary>
        private void MyDataSet_AfterUpdate()
        {
            if (!this.updating) return;

            this.updating = false;
            this.treeList.EndUpdate();
            SetControls();
        }
        /// <summary>
        /// Starts one tree update per batch; repeated BeforeUpdate calls are ignored until
        /// AfterUpdate runs.
        /// </summary>
        private void MyDataSet_BeforeUpdate()
        {
            if (this.updating) return;

            this.updating = true;
            this.treeList.BeginUpdate();
        }
        /// <summary>
        /// Drops all stacked searches and reloads the unfiltered view.
        /// </summary>
        private void btnCloseFilter_Click(object sender, EventArgs e)
        {
            this.FilterList.Clear();
            this.FindString = "";
            this.find_string = "";
            this.Reload();
        }

        /// <summary>
        /// Same handling as a focus change, so selection changes also update the result and notify
        /// listeners.
        /// </summary>
        private void OnTreeListSelectionChanged(object sender, EventArgs e)
        {
            SetControls();
            this.ViewForm.ResultItem = this.CurrentObject;

            if (this.OnChangeSelected != null)
                this.OnChangeSelected(this.RunContext);
        }

        /// <summary>
        /// Restarting the timer means pack changes less than 200 ms apart produce a single Reload.
        /// </summary>
        private void TreeControl_OnChangePack(object sender, string Pack)
        {
            timerReload.Stop();
            timerReload.Start();
        }

        /// <summary>
        /// A left click outside any row clears the selection and the focus. A right click records
        /// whether it missed every row, for the context menu check.
        /// </summary>
        private void OnTreeListMouseDown(object sender, MouseEventArgs e)
        {
            DevExpress.XtraTreeList.ViewInfo.RowInfo nodeInfo = this.treeList.ViewInfo.GetRowInfoByPoint(new System.Drawing.Point(e.X, e.Y));

            if (e.Button == MouseButtons.Left && nodeInfo == null)
            {
                this.treeList.Selection.Clear();
                this.treeList.FocusedNode = null;
            }
         
            if (e.Button == MouseButtons.Right)
            {
                
                this.menuCancel = nodeInfo == null;
            }
        }

        /// <summary>
        /// Отменить вывод context menu, если нет выбранной строки
        /// </summary>
        private void OnContextMenuStripMainOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = this.menuCancel;
        }
    }
}
