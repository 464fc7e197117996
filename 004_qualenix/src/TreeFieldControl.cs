/*
 * Edits a repeating child element of an XML record as a DevExpress tree, with an optional detail
 * panel that hosts an ObjectControl for the focused row. Reload builds a DataSet in tree mode over
 * Root and binds it to the TreeList, which links rows through their "id" and "parent" attributes,
 * then sets up columns from the field's subfields. The add, sub-node and delete commands change
 * the XML under Root directly, then refresh through the DataSet or SetValue. The DataSet's
 * BeforeUpdate and AfterUpdate events save and restore the focused row and column around each
 * refresh. The detail layout and tree size are loaded from per-field local settings when the
 * control is built and saved again in Close.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

#endregion

namespace qualenix
{
    public class TreeFieldControl : QualenixFieldControl
    {
        /// <summary>
        /// Rebuilt by every Reload; this control subscribes to its update and add events and
        /// unsubscribes before replacing it or in Close.
        /// </summary>
        public DataSet DataSet;
        public xmlDocument XmlDoc;

        /// <summary>
        /// Set by the add and sub-node commands and read on the next timer tick, which creates a
        /// top-level row when false and a child of the focused row when true.
        /// </summary>
        bool create_child;

        /// <summary>
        /// Nesting depth of DataSet updates: BeforeUpdate raises it and AfterUpdate lowers it, so
        /// only the outermost pair saves and restores focus.
        /// </summary>
        int updating;
        /// <summary>
        /// "id" of the row focused before an update; the focused-node handler also compares against
        /// it to skip reloading the detail form when focus lands on the same row again.
        /// </summary>
        string _last_id;
        /// <summary>
        /// Created on first use by ReloadSubForm and afterwards only rebound to each newly focused
        /// element.
        /// </summary>
        ObjectControl sub_control;
        /// <summary>
        /// Column focused when the outermost update began, put back when it ends.
        /// </summary>
        TreeListColumn col;
        /// <summary>
        /// Cache behind the TableField property.
        /// </summary>
        TableField _table_field;

        #region ======================= PROPERTIES =====================

        /// <summary>
        /// Where the detail panel sits; loaded by LoadView, changed by ChangeDetails, saved by
        /// SaveView and read by SetControls to dock the tree, splitter and panel.
        /// </summary>
        DetailMode DetailMode { get; set; }

        public override bool TextVisible
        {
            get { return false; }
        }

        public override TextPos TextPosition
        {
            get { return TextPos.Top; }
        }

        public override xmlElement Root
        {
            get { return base.Root; }
            // Null or empty values are ignored, so the previous root and tree stay in place. The
            // DataSet root is swapped between BeginUpdate and EndUpdate so the tree repaints once,
            // and the detail form is then rebound to the focused row.
            set
            {
                if (value == null || value.IsNull)
                    return;
                base.Root = value;

                if (DataSet != null)
                {
                    treeList.BeginUpdate();
                    DataSet.DataRoot = value;
                    treeList.EndUpdate();
                }

                ReloadSubForm();
            }
        }

        public xmlElement CurElement
        {
            // Returns the record bound to the focused node, or null when no node has focus;
            // ReloadSubForm and OnCreateRecordTick both depend on that null.
            get
            {
                if (treeList.FocusedNode == null) return null;
                return (xmlElement) treeList.GetDataRecordByNode(treeList.FocusedNode);
            }
        }

        Color bc
        {
            // Background for read-only cells: the parent form's color when the control sits on a
            // form, otherwise the control's own.
            get
            {
                var f = FindForm();
                return f != null ? f.BackColor : BackColor;
            }
        }

        TableField TableField
        {
            // Resolves once and caches: the field's UpgradeField when it is a TableField,
            // otherwise a new TableField wrapping Field. With no Field it returns null without
            // caching, so a later call tries again.
            get
            {
                if (_table_field == null)
                {
                    if (Field == null)
                        return null;
                    _table_field = Field.UpgradeField as TableField;
                    if (_table_field == null)
                        _table_field = new TableField(Field);
                }
                return _table_field;
            }
        }

        #endregion

        #region ======================= SYSTEM METHODS =====================

        public TreeFieldControl()
        {
            InitializeComponent();

            // Bold font used for parent nodes in the name column; a Common parameter scales it by
            // 1.5, e.g. 8.25 pt becomes 12.375 pt.
            var fs_size = Font.Size;

            if (Common.CheckParam("Рабочий стол/Крупный шрифт", false))
                fs_size = fs_size * 1.5f;

            BoldFont = new Font(Font.FontFamily, fs_size, FontStyle.Bold);
            
            UseStyles = true;

            // The context menu and the tool strip share one image list, the larger one when a
            // Common parameter is set; OnTreeFieldControlVisibleChanged repeats this choice
            // whenever visibility changes.
            contextMenuStripMain.ImageList 
                = toolStripMain.ImageList 
                    = Common.CheckParam("Вид/Крупные иконки в проводнике", false)
                        ? Images.ImageList32
                        : Images.ImageList;

            // These three items get composite images built from two icons each.
            tbAddSubNode.ImageIndex = Images.GetImageIndex(new[] { Icons.Arrow, Icons.Add });
            tbDelBranch.ImageIndex = Images.GetImageIndex(JoinImageMode.Bottom, new[] { Icons.Arrow, Icons.Remove });
            miDelBranch.ImageIndex = Images.GetImageIndex(JoinImageMode.Bottom, new[] { Icons.Arrow, Icons.Remove });
        }

        public TreeFieldControl(DataField fld)
            : this()
        {
            // Init binds the field, LoadView restores DetailMode and sizes, and the switch then
            // checks the matching detail menu item. When the loaded mode already equals that
            // item's tag, ChangeDetails only updates the check marks and returns before layout;
            // changeSize is false so the restored tree size is kept.
            Init(fld);
            treeList.AccessibleName = "TAB." + Class.Id + "." + DataField.Path;
            LoadView();

            switch (DetailMode)
            {
                case DetailMode.Bottom:
                    ChangeDetails(tsmiDetailDown, false);
                    break;
                case DetailMode.Right:
                    ChangeDetails(tsmiDetailRight, false);
                    break;
                case DetailMode.None:
                    ChangeDetails(tsmiHideDetail, false);
                    break;
            }
        }

        #endregion

        #region ======================= EVENTS =====================

        void LoadView()
        {
            // The settings file is named per field so several tree fields of one class keep
            // separate layouts; SaveView builds the same name.
            var name = Field != null ? "TreeDetails_" + Field.Name + ".xml" : "TreeDetails.xml";

            // With no saved file the designer defaults stay in place.
            var f = INI.loadSettings(Class, name, SettingsPlace.Local);
            if (f == null)
                return;

            using (var settings = new XmlSettings(f.FullName))
            {
                var tmp_file = TempFiles.GetTempFileName("xml");
                if (settings.Root.Name == "XtraSerializer")
                    settings.Root.OwnerDocument.Save(tmp_file);

                // Missing keys fall back to no detail panel and a third of the control's size,
                // e.g. a 600 by 431 control gives a 200 by 143 tree.
                DetailMode = (DetailMode) settings.GetInt("Details", (int) DetailMode.None);
                treeList.Width = settings.GetInt("DetailsWidth", Width/3);
                treeList.Height = settings.GetInt("DetailsHeight", Height/3);
            }
        }

        void SaveView()
        {
            // Settings are written to a temporary file first and then handed to INI.saveSettings
            // under the name LoadView reads.
            var tmp_file = TempFiles.GetTempFileName("xml");
            using (var settings = new XmlSettings(tmp_file))
            {
                settings.Set("Details", (int) DetailMode);
                if(DetailMode == DetailMode.None)
                {
                    settings.Set("DetailsWidth", treeList.Width / 3);
                    settings.Set("DetailsHeight", treeList.Height / 3);
                }
                else
                {
                    settings.Set("DetailsWidth", treeList.Width);
                    settings.Set("DetailsHeight", treeList.Height);
                }

            }

            var name = Field != null ? "TreeDetails_" + Field.Name + ".xml" : "TreeDetails.xml";
            INI.saveSettings(Class, tmp_file, name, SettingsPlace.Local);
        }

        #endregion

        #region ======================= OTHER METHODS =====================

        /// <summary>
        /// Depth-first search that checks each node before its children and returns the first node
        /// whose bound record is data, or null. DataSet_OnAddNew relies on it to focus a new row at
        /// any depth.
        /// </summary>
        TreeListNode FindNodeByData(xmlNode data, TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                if ((treeList.GetDataRecordByNode(node) as xmlNode) == data)
                    return node;
                TreeListNode res = FindNodeByData(data, node.Nodes);
                if (res != null)
                    return res;
            }
            return null;
        }

        public override void Close()
        {
            // Unsubscribing stops the DataSet from calling into this control after it closes; the
            // view is saved last so DetailMode and tree size are persisted.
            if (DataSet != null)
            {
                DataSet.BeforeUpdate -= DataSet_BeforeUpdate;
                DataSet.AfterUpdate -= DataSet_AfterUpdate;
                DataSet.OnAddNew -= DataSet_OnAddNew;
            }
            treeList.DataSource = null;
            SaveView();
        }

        public override void Reload()
        {
            var fld = DataField;

            treeList.BeginUpdate();

            // Handlers on the old DataSet are removed before it is replaced, so only the new one
            // raises events here.
            if (DataSet != null)
            {
                DataSet.BeforeUpdate -= DataSet_BeforeUpdate;
                DataSet.AfterUpdate -= DataSet_AfterUpdate;
                DataSet.OnAddNew -= DataSet_OnAddNew;
            }

            // Every child element without an "id" gets one, since the tree uses "id" as key and
            // "parent" as parent key; a row lacking an id could not be linked to children.
            if (Root != null)
            {
                foreach (xmlNode el in Root.SelectNodes(fld.Name + "[not(@id)]"))
                    ((xmlElement) el).SetID();
            }

            // Detaching the source and clearing columns before binding means the columns come only
            // from the new DataSet.
            treeList.DataSource = null;
            treeList.Columns.Clear();

            DataSet = new DataSet(fld)
                          {
                              DataRoot = Root,
                              TreeMode = true
                          };
            DataSet.DataReload();

            DataSet.BeforeUpdate += DataSet_BeforeUpdate;
            DataSet.AfterUpdate += DataSet_AfterUpdate;
            DataSet.OnAddNew += DataSet_OnAddNew;
            treeList.DataSource = DataSet;
           
            // A field with no subfields ends the update here and skips column setup and
            // SetControls; each return path has to call EndUpdate to balance the BeginUpdate
            // above.
            if(fld.Fields.Count == 0)
            {
                treeList.EndUpdate();
                return;
            }

            // For a concrete type class only the first column is set up, with the field's own
            // editor and the class name as caption; otherwise PrepareGrid configures every column
            // from the subfields.
            if (fld.TypeClass != null && !fld.TypeClass.IsAbstract)
            {
                var col = treeList.Columns[0];
                col.ColumnEdit = (RepositoryItem)fld.Run("GetColumnControl");
                col.Caption = fld.TypeClass != null ? fld.TypeClass.Name : "Наим.";
                col.Tag = fld;
            }
            else
                PrepareGrid(treeList, fld);

            treeList.EndUpdate();

            SetControls();
        }

        void DataSet_OnAddNew(xmlNode node)
        {
            // Refresh comes first so the new record has a node; the recursive search then focuses
            // it wherever it sits and expands its subtree.
            treeList.Refresh();
            treeList.Selection.Clear();
            treeList.FocusedNode = FindNodeByData(node, treeList.Nodes);
            if (treeList.FocusedNode != null)
                treeList.FocusedNode.ExpandAll();
        }

        protected override void SetValue()
        {
            // Nothing to refresh until the tool strip is parented and a root is bound.
            if (toolStripMain.Parent == null || Root == null)
                return;
            toolStripMain.BackColor = Color.Transparent;
            SetControls();
        }

        protected override void SetControls()
        {
            base.SetControls();
            if (IsDisposed || TableField == null)
                return;

            SetControls(treeList);

            treeList.OptionsBehavior.Editable = true;
            // Each edit command shows only when the control is editable and the TableField doesn't
            // lock that action; each menu item and its tool button share visibility.
            miDelRow.Visible = tbDelRow.Visible = !ReadOnly && !TableField.LockDelete;
            miDelBranch.Visible = tbDelBranch.Visible = !ReadOnly && !TableField.LockDeleteBranch;
            tbAddSubNode.Visible = miAddRow.Visible = tbAddRow.Visible = !ReadOnly && !TableField.LockAdd;

            // The separator shows only while at least one of the add or delete-row buttons is
            // visible.
            tsSeparator.Visible = tbDelRow.Visible || tbAddRow.Visible || tbAddSubNode.Visible;

            treeList.OptionsView.ShowIndicator = false;

            // Menu items follow the enabled state of the matching tool buttons.
            miDelBranch.Enabled = tbDelBranch.Enabled;
            miDelRow.Enabled = tbDelRow.Enabled;

            // A column bound to a DataField turns read-only when that field is read-only for its
            // object's root or the whole control is read-only; read-only cells get the form
            // background and the inactive text color, editable cells drop both overrides. Fields
            // hidden on the grid hide their columns.
            if (Root != null)
                if (Field != null)
                    foreach (TreeListColumn col in treeList.Columns)
                    {
                        var fld = DataField.Fields[col.FieldName] as DataField;
                        if (fld != null)
                        {
                            col.OptionsFilter.AllowFilter = false;
                            if (fld.GetReadOnly(fld.Object.Root) || ReadOnly)
                            {
                                col.OptionsColumn.ReadOnly = true;
                                col.AppearanceCell.BackColor = bc;
                                col.AppearanceCell.ForeColor = Common.ForeColorInactive;
                                col.AppearanceCell.Options.UseBackColor = true;
                                col.AppearanceCell.Options.UseForeColor = true;
                            }
                            else
                            {
                                col.OptionsColumn.ReadOnly = false;
                                col.AppearanceCell.Options.UseBackColor = false;
                                col.AppearanceCell.Options.UseForeColor = false;
                            }
                            col.Visible = !fld.HideOnGrid;
                            col.OptionsColumn.AllowEdit = !col.ReadOnly;
                        }
                    }

            // Tool strip items tagged with a Field follow the visibility of the column with that
            // field's name.
            foreach (ToolStripItem sti in toolStripMain.Items)
            {
                if (sti.Tag != null)
                {
                    var fld = sti.Tag as Field;
                    sti.Visible = treeList.Columns[fld.Name].Visible;
                }
            }

            // Tree and splitter dock to the same edge and the editor panel is brought to the
            // front; WinForms docks the front-most control last, so the Fill-docked panel takes
            // the space the tree and splitter leave. Without a detail mode the tree fills the
            // control.
            switch (DetailMode)
            {
                case DetailMode.Bottom:
                    splitter.Dock = DockStyle.Top;
                    treeList.Dock = DockStyle.Top;

                    pnlEditor.BringToFront();
                    break;
                case DetailMode.Right:
                    splitter.Dock = DockStyle.Left;
                    treeList.Dock = DockStyle.Left;

                    pnlEditor.BringToFront();

                    break;
                default:
                    treeList.Dock = DockStyle.Fill;
                    break;
            }

            bool visible = (DetailMode != DetailMode.None);
            pnlEditor.Visible = visible;
            splitter.Visible = visible;
            //навешиваем условия на кнопку добавить вложенную
            tbAddSubNode.Enabled = miAddRow.Enabled && treeList.FocusedNode != null;
        }

        /// <summary>
        /// Greys the header and footer text in read-only mode and applies the same per-column
        /// read-only rules as SetControls, without touching filtering or AllowEdit.
        /// </summary>
        void SetControls(TreeList treeList)
        {
            if (treeList == null || IsDisposed)
                return;

            if (ReadOnly)
            {
                treeList.Appearance.HeaderPanel.ForeColor = Common.ForeColorInactive;
                treeList.Appearance.HeaderPanel.Options.UseForeColor = true;
                treeList.Appearance.FooterPanel.ForeColor = Common.ForeColorInactive;
                treeList.Appearance.FooterPanel.Options.UseForeColor = true;
            }
            else
            {
                treeList.Appearance.HeaderPanel.Options.UseForeColor = false;
                treeList.Appearance.FooterPanel.Options.UseForeColor = false;
            }

            if (Root != null)
                if (Field != null)
                    foreach (TreeListColumn col in treeList.Columns)
                    {
                        var fld = DataField.Fields[col.FieldName] as DataField;
                        if (fld != null)
                        {
                            if (fld.GetReadOnly(fld.Object.Root) || ReadOnly)
                            {
                                col.OptionsColumn.ReadOnly = true;
                                col.AppearanceCell.BackColor = bc;
                                col.AppearanceCell.ForeColor = Common.ForeColorInactive;
                                col.AppearanceCell.Options.UseBackColor = true;
                                col.AppearanceCell.Options.UseForeColor = true;
                            }
                            else
                            {
                                col.OptionsColumn.ReadOnly = false;
                                col.AppearanceCell.Options.UseBackColor = false;
                                col.AppearanceCell.Options.UseForeColor = false;
                            }
                            col.Visible = !fld.HideOnGrid;
                        }
                    }
        }

        /// <summary>
        /// Configures each column from the DataField of the same name in owner_field; columns with
        /// no matching DataField keep only the centered header.
        /// </summary>
        void PrepareGrid(TreeList gv, DataField owner_field)
        {
            if (gv == null || owner_field == null)
                return;

            foreach (TreeListColumn col in gv.Columns)
            {
                col.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

                var fld = owner_field.Fields[col.FieldName] as DataField;
                if (fld != null)
                {
                    col.OptionsColumn.AllowSort = false;
                    // The "name" column is always shown, sorted ascending in code, at least 150 px
                    // wide and pinned to the left, while user sorting stays off.
                    if (fld.Name == "name")
                    {
                        col.Visible = true;
                        col.SortOrder = SortOrder.Ascending;
                        col.OptionsColumn.AllowSort = false;
                        col.MinWidth = 150;
                        col.Fixed = FixedStyle.Left;
                    }
                    // A required field, meaning Necessary is non-empty and not "False", gets a red
                    // header.
                    if (fld.Necessary.Length > 0 && fld.Necessary != "False")
                        col.AppearanceHeader.ForeColor = Color.Red;

                    if (fld.TypeClass == null)
                    {
                        var c = Class.Domain.Class;
                    }
                    col.Caption = fld.Label;
                    // The editor comes from running the field's "GetColumnControl" action; when
                    // there is one, the cells use its font.
                    col.ColumnEdit = (RepositoryItem) fld.Run("GetColumnControl");
                    col.Tag = fld;

                    if (col.ColumnEdit != null)
                        col.AppearanceCell.Font = col.ColumnEdit.Appearance.Font;
                }
            }
        }

        /// <summary>
        /// Deletes a subtree post-order, handling children before their parent. With MarkOnDel the
        /// element is renamed with a "del." prefix, e.g. "row" becomes "del.row", instead of being
        /// removed from the XML.
        /// </summary>
        void ClearNodes(TreeListNodes nodes)
        {
            if (nodes == null || nodes.Count == 0)
                return;
            TableField fld = TableField;
            if (fld == null)
                return;
            foreach (TreeListNode tln in nodes)
            {
                ClearNodes(tln.Nodes);
                var el = (xmlElement) treeList.GetDataRecordByNode(tln);
                if (fld.MarkOnDel)
                    el.Name = "del." + el.Name;
                else
                    el.Remove();
            }
        }

        #endregion

        #region ============ SYNC SUB FORM ============

        void ReloadSubForm()
        {
            // Returns with no detail mode, or when the control is neither created nor visible; &&
            // binds tighter than ||.
            if (DetailMode == DetailMode.None || !Created && !Visible)
                return;
            // With no focused row the editor is hidden rather than cleared.
            if (CurElement == null)
            {
                if (sub_control != null)
                    sub_control.Visible = false;
                return;
            }
            pnlEditor.ForeColor = ForeColor;
            // Built once: the panel is emptied and the new ObjectControl fills it; splitter and
            // panel are brought forward again so the panel keeps the space left beside the tree.
            if (sub_control == null)
            {
                sub_control = new ObjectControl(DataField);
                sub_control.Padding = new Padding(0);
                sub_control.Dock = DockStyle.Fill;
                pnlEditor.Controls.Clear();
                sub_control.Parent = pnlEditor;
                sub_control.Show();
                splitter.BringToFront();
                pnlEditor.BringToFront();
            }
            // Later calls only rebind the editor's root to the focused element.
            sub_control.Root = CurElement;
            sub_control.Visible = true;
            SetControls();
        }

        void DataSet_AfterUpdate()
        {
            // Only the outermost AfterUpdate, when the depth drops back to 0, restores focus. With
            // two nested updates: Before 0→1 saves, Before 1→2 skips, After 2→1 returns, After 1→0
            // reselects the row with the saved "id" and refocuses the saved column.
            updating--;
            if (updating > 0)
                return;

            TreeListNode node = treeList.FindNodeByFieldValue("id", _last_id);
            if (node != null)
                node.Selected = true;

            treeList.FocusedColumn = col;
        }

        void DataSet_BeforeUpdate()
        {
            // Focus is captured only at the first level, so nested updates can't overwrite it with
            // the state seen inside the outer update.
            updating++;
            if (updating <= 1)
            {
                col = treeList.FocusedColumn;
                if (treeList.FocusedNode != null)
                {
                    var el = treeList.GetDataRecordByNode(treeList.FocusedNode) as xmlElement;
                    if (el != null && !el.IsNull)
                        _last_id = el.GetAttribute("id");
                }

            }
        }

        #endregion

        #region ============ ACTION METHODS ============

        /// <summary>
        /// Commits the cell being edited and leaves creation to the 10 ms timer; create_child false
        /// means the new row gets no "parent" and sits at the top level.
        /// </summary>
        void tbAdd_Click(object sender, EventArgs e)
        {
            create_child = false;
            treeList.PostEditor();

            tmCreateRecord.Start();
        }

        void OnTreeFieldControlVisibleChanged(object sender, EventArgs e)
        {
            // Re-reads the icon-size parameter so a change to it takes effect the next time
            // visibility changes.
            contextMenuStripMain.ImageList 
                = toolStripMain.ImageList 
                    = Common.CheckParam("Вид/Крупные иконки в проводнике", false)
                        ? Images.ImageList32
                        : Images.ImageList;

        }

        /// <summary>
        /// Deletes the selected rows, or the focused row when at most one is selected, after a
        /// confirmation. Children of the deleted rows are not touched here, unlike the branch
        /// command.
        /// </summary>
        void OnDelRowButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (TableField == null)
                    throw new Exception("TableField == null");

                // Edits happen inside an UpdateObject scope on the control's Object with
                // recalculation turned on.
                using (var upd = new UpdateObject(Object))
                {
                    upd.UseRecalc = true;

                    var to_del = new List<xmlElement>();
                    if (treeList.Selection.Count > 1)
                    {
                        if (MessageBox.Show("Удалить строки (" + treeList.Selection.Count + ")?", DataSet.Name,
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                            return;
                        foreach (TreeListNode node in treeList.Selection)
                            to_del.Add((xmlElement) treeList.GetDataRecordByNode(node));
                    }
                    else
                    {
                        if (MessageBox.Show("Удалить текущую строку?", DataSet.Name, MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question) != DialogResult.Yes)
                            return;
                        to_del.Add((xmlElement) treeList.GetDataRecordByNode(treeList.FocusedNode));
                    }
                    if (to_del.Count == 0)
                        return;
                    // The finally block refreshes the controls and clears the selection even when
                    // a removal throws; the exception then reaches the outer handler and is shown.
                    try
                    {
                        foreach (xmlNode el in to_del)
                            if (TableField.MarkOnDel)
                                el.Name = "del." + el.Name;
                            else
                                el.Remove();
                    }
                    finally
                    {
                        SetValue();
                        treeList.Selection.Clear();
                    }

                }
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }

        }

        /// <summary>
        /// Deletes each selected node together with its whole subtree, children first through
        /// ClearNodes, after a confirmation worded by the selection count.
        /// </summary>
        void OnDelBranchButtonClick(object sender, EventArgs e)
        {
            try
            {
                TableField fld = TableField;
                if (fld == null)
                    throw new Exception("TableField == null");

                using (var upd = new UpdateObject(Object))
                {
                    upd.UseRecalc = true;

                    if (treeList.Selection.Count > 1)
                    {
                        if (MessageBox.Show("Удалить ветки (" + treeList.Selection.Count + ")?", DataSet.Name,
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                            return;
                    }
                    else
                    {
                        if (MessageBox.Show("Удалить текущую ветку?", DataSet.Name, MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question) != DialogResult.Yes)
                            return;
                    }
                    foreach (TreeListNode node in treeList.Selection)
                    {
                        ClearNodes(node.Nodes);
                        var el = (xmlElement) treeList.GetDataRecordByNode(node);
                        // Same mark-or-remove rule as ClearNodes.
                        if (fld.MarkOnDel)
                            el.Name = "del." + el.Name;
                        else
                            el.Remove();
                    }
                    SetValue();
                    treeList.Selection.Clear();
                }
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }
        }

        /// <summary>
        /// Creates one row under Root. The tree hierarchy comes only from the "parent" attribute,
        /// which matches ParentFieldName, and never from XML nesting. The timer is stopped first so
        /// each click creates exactly one row. A nested row is not created when no row is focused,
        /// since CurElement then returns null. An empty OID also aborts the creation without any message.
        /// </summary>
        void OnCreateRecordTick(object sender, EventArgs e)
        {
            tmCreateRecord.Stop();

            if (treeList.DataSource == null)
                return;

            xmlElement parent_node = CurElement;
            if (parent_node == null && create_child)
                return;

            try
            {
                FindForm().Focus();

                // Any open cell edit is committed and the selection cleared before the new row
                // appears.
                treeList.PostEditor();
                treeList.Selection.Clear();

                string oid = Object.Host.GenerateOID();
                if (string.IsNullOrEmpty(oid))
                    return;

                // The element is created under Root with the field's element name and receives a
                // fresh id, which is the tree's key field.
                var new_node = (xmlElement) Root.CreateChildElement(DataField.Name);
                if (new_node == null)
                    throw new Exception("el == null");
                new_node.SetAttribute("id", oid);

                if (create_child)
                {
                    // A parent without an id gets one here so the child's "parent" attribute has
                    // something to refer to.
                    string parent_id = parent_node.GetAttribute("id");

                    if (string.IsNullOrEmpty(parent_id))
                    {
                        parent_id = Object.Host.GenerateOID();
                        parent_node.SetAttribute("id", parent_id);
                    }
                    new_node.SetAttribute("parent", parent_id);
                }

                // UpdateDataSet refreshes the DataSet so the tree shows the new row.
                DataSet.UpdateDataSet();
            }
            catch (Exception ex)
            {
                Messages.ShowException(ex);
            }
            finally
            {
                // Runs in every case, including the early return on an empty OID, so buttons,
                // painting and focus are always refreshed.
                SetControls();
                treeList.Invalidate();
                treeList.Focus();
            }
        }

        void TableControl_BackColorChanged(object sender, EventArgs e)
        {
            // The tool strip follows the control's back color; SetValue later sets it back to
            // transparent.
            toolStripMain.BackColor = BackColor;
            SetControls();
        }

        void OnTableControlVisibleChanged(object sender, EventArgs e)
        {
            // Each time the control becomes visible the DataSet is rebuilt from Root; hiding does
            // nothing. This handler runs before OnTreeFieldControlVisibleChanged, which is
            // registered after it.
            if (!Visible)
                return;
            Reload();
            SetControls();
        }

        void OnTreeListSelectionChanged(object sender, EventArgs e)
        {
            // IsSelected is cleared on every record in the DataSet and then set on the selected
            // nodes' records, so the flags mirror the tree selection.
            foreach (xmlElement xel in DataSet)
                xel.IsSelected = false;
            foreach (TreeListNode tln in treeList.Selection)
            {
                var el = (xmlElement) treeList.GetDataRecordByNode(tln);
                if (el != null)
                    el.IsSelected = true;
            }
            SetControls();
        }

        void OnAddSubNodeClick(object sender, EventArgs e)
        {
            // Same as adding a row, but the tick creates a child of the focused row.
            create_child = true;
            treeList.PostEditor();

            tmCreateRecord.Start();
        }

        void OnTreeListFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            if (e.Node == null)
                return;

            // The detail form and controls refresh only when focus moves to a row with a different
            // id; because BeforeUpdate also records _last_id, refocusing the same row after an
            // update doesn't reload it.
            string current_id = (treeList.GetDataRecordByNode(e.Node) as xmlElement).GetAttribute("id");
            if (current_id == _last_id)
                return;

            SetControls();
            _last_id = current_id;
            ReloadSubForm();
        }

        void OnSettingsButtonClick(object sender, EventArgs e)
        {
            Common.ShowProperty(treeList);
        }

        void OnExpandButtonClick(object sender, EventArgs e)
        {
            treeList.ExpandAll();
        }

        void OnCollapseButtonClick(object sender, EventArgs e)
        {
            treeList.CollapseAll();
        }

        void OnTreeListCustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            try
            {
                //если в ячейке есть имя типа decimal и значение в этой ячейке
                //является типом decimal и оно меньше нуля, 
                //то шрифт будет красным.
                if (e.Column.ColumnType == typeof(decimal) && e.CellValue != null && e.CellValue is decimal && (decimal)e.CellValue < 0)
                    e.Appearance.ForeColor = Color.Red;
                // Parent nodes show their name cell in BoldFont.
                if (e.Node != null && e.Node.HasChildren && e.Column.FieldName == "name")
                    e.Appearance.Font = BoldFont;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks sitem as the only checked detail item, then takes DetailMode from its Tag ("0",
        /// "1" or "2" in the designer; an unparsable Tag gives 0). An unchanged mode stops here.
        /// With changeSize the tree becomes two thirds of the control, e.g. 600 by 431 gives 400 by
        /// 288, before docking and the detail form are updated.
        /// </summary>
        void ChangeDetails(ToolStripMenuItem sitem, bool changeSize)
        {
            if (sitem == null)
                return;

            sitem.Checked = true;

            foreach (ToolStripMenuItem item in tbDetail.DropDown.Items)
                if (sitem != item)
                    item.Checked = false;

            DetailMode newMode;
            int tmp;
            int.TryParse(sitem.Tag.ToString(), out tmp);
            newMode = (DetailMode) tmp;

            if (DetailMode == newMode)
                return;
            DetailMode = newMode;
            if (changeSize)
                treeList.Size = new Size(Width - Width/3, Height - Height/3);
            SetControls();
            ReloadSubForm();
        }

        void OnHideDetailClick(object sender, EventArgs e)
        {
            // All three detail menu items share this handler; the clicked item decides the mode.
            ChangeDetails(sender as ToolStripMenuItem, true);
        }

        #endregion

        #region ============ DISPOSE ============

        protected override void Dispose(bool disposing)
        {
            // Keeps a second Dispose call from repeating the cleanup.
            if (IsDisposed)
                return;

            if (disposing)
            {
                Services.Visual.ClearBeforeBase(this);

                // The timer is stopped so no create tick runs on a disposed control; the DataSet
                // and tool strip are released before the base class disposes the child controls.
                if (tmCreateRecord != null)
                    tmCreateRecord.Stop();

                if (DataSet != null)
                    DataSet.Dispose();

                if(toolStripMain != null)
                    Services.Visual.ClearAndDispose(toolStripMain);
            }


            base.Dispose(disposing);

            if (disposing)
            {
                // Designer components, including the timer and the context menu, are disposed
                // last.
                Services.Visual.ClearAfterBase(this);
                if (components != null) components.Dispose();
            }
        }

        #endregion

        #region ============ AUTO GENERATED ============

        IContainer components;
        ToolStripButton tbAddRow;
        ToolStripMenuItem miAddRow;
        ToolStripMenuItem miDelRow;
        ToolStripMenuItem miDelBranch;
        public ToolStrip toolStripMain;
        public ToolStripButton tbDelRow;
        public ToolStripButton tbDelBranch;
        public ContextMenuStrip contextMenuStripMain;
        /// <summary>
        /// Started by both add commands; its tick handler creates the row.
        /// </summary>
        Timer tmCreateRecord;
        TreeList treeList;
        ToolStripButton tbAddSubNode;
        ToolStripSeparator tsmiSeparator;
        ToolStripMenuItem miSettings;
        ToolStripSeparator tsSeparator;
        ToolStripButton toolBtnExpand;
        ToolStripButton toolBtnCollapse;
        Panel pnlEditor;
        ToolStripSplitButton tbDetail;
        ToolStripMenuItem tsmiHideDetail;
        ToolStripMenuItem tsmiDetailDown;
        ToolStripMenuItem tsmiDetailRight;
        Splitter splitter;

        /// <summary>
        /// The tree takes its hierarchy from flat rows via KeyFieldName "id" and ParentFieldName
        /// "parent". The detail items' Tags feed ChangeDetails. The tool strip is added last so it
        /// docks at the top before the tree, splitter and fill panel.
        /// </summary>
        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeFieldControl));
            this.contextMenuStripMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miAddRow = new System.Windows.Forms.ToolStripMenuItem();
            this.miDelRow = new System.Windows.Forms.ToolStripMenuItem();
            this.miDelBranch = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMain = new System.Windows.Forms.ToolStrip();
            this.tbAddRow = new System.Windows.Forms.ToolStripButton();
            this.tbAddSubNode = new System.Windows.Forms.ToolStripButton();
            this.tbDelRow = new System.Windows.Forms.ToolStripButton();
            this.tbDelBranch = new System.Windows.Forms.ToolStripButton();
            this.tsSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolBtnExpand = new System.Windows.Forms.ToolStripButton();
            this.toolBtnCollapse = new System.Windows.Forms.ToolStripButton();
            this.tbDetail = new System.Windows.Forms.ToolStripSplitButton();
            this.tsmiHideDetail = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiDetailDown = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiDetailRight = new System.Windows.Forms.ToolStripMenuItem();
            this.tmCreateRecord = new System.Windows.Forms.Timer(this.components);
            this.treeList = new DevExpress.XtraTreeList.TreeList();
            this.pnlEditor = new System.Windows.Forms.Panel();
            this.splitter = new System.Windows.Forms.Splitter();
            this.contextMenuStripMain.SuspendLayout();
            this.toolStripMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuStripMain
            // 
            this.contextMenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAddRow,
            this.miDelRow,
            this.miDelBranch,
            this.tsmiSeparator,
            this.miSettings});
            this.contextMenuStripMain.Name = "contextMenuStrip1";
            this.contextMenuStripMain.Size = new System.Drawing.Size(216, 76);
            // 
            // miAddRow
            // 
            this.miAddRow.Image = ((System.Drawing.Image)(resources.GetObject("miAddRow.Image")));
            this.miAddRow.Name = "miAddRow";
            this.miAddRow.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Insert)));
            this.miAddRow.Size = new System.Drawing.Size(215, 22);
            this.miAddRow.Text = "Добавить строку";
            this.miAddRow.Click += new System.EventHandler(this.tbAdd_Click);
            // 
            // miDelRow
            // 
            this.miDelRow.Image = ((System.Drawing.Image)(resources.GetObject("miDelRow.Image")));
            this.miDelRow.Name = "miDelRow";
            this.miDelRow.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Delete)));
            this.miDelRow.Size = new System.Drawing.Size(215, 22);
            this.miDelRow.Text = "Удалить строку";
            this.miDelRow.Click += new System.EventHandler(this.OnDelRowButtonClick);
            // 
            // miDelBranch
            // 
            this.miDelBranch.Image = ((System.Drawing.Image)(resources.GetObject("miDelBranch.Image")));
            this.miDelBranch.Name = "miDelBranch";
            this.miDelBranch.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Delete)));
            this.miDelBranch.Size = new System.Drawing.Size(215, 22);
            this.miDelBranch.Text = "Удалить ветку";
            this.miDelBranch.Click += new System.EventHandler(this.OnDelBranchButtonClick);
            // 
            // tsmiSeparator
            // 
            this.tsmiSeparator.Name = "tsmiSeparator";
            this.tsmiSeparator.Size = new System.Drawing.Size(212, 6);
            // 
            // miSettings
            // 
            this.miSettings.Name = "miSettings";
            this.miSettings.Size = new System.Drawing.Size(215, 22);
            this.miSettings.Text = "Дизайн...";
            this.miSettings.Click += new System.EventHandler(this.OnSettingsButtonClick);
            // 
            // toolStripMain
            // 
            this.toolStripMain.BackColor = System.Drawing.Color.Transparent;
            this.toolStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbAddRow,
            this.tbAddSubNode,
            this.tbDelRow,
            this.tbDelBranch,
            this.tsSeparator,
            this.toolBtnExpand,
            this.toolBtnCollapse,
            this.tbDetail});
            this.toolStripMain.Location = new System.Drawing.Point(0, 0);
            this.toolStripMain.Name = "toolStripMain";
            this.toolStripMain.Size = new System.Drawing.Size(600, 25);
            this.toolStripMain.TabIndex = 1;
            this.toolStripMain.Text = "toolStripMain";
            // 
            // tbAddRow
            // 
            this.tbAddRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbAddRow.Image = ((System.Drawing.Image)(resources.GetObject("tbAddRow.Image")));
            this.tbAddRow.ImageTransparentColor = System.Drawing.Color.White;
            this.tbAddRow.Name = "tbAddRow";
            this.tbAddRow.Size = new System.Drawing.Size(23, 22);
            this.tbAddRow.Text = "Добавить";
            this.tbAddRow.Click += new System.EventHandler(this.tbAdd_Click);
            // 
            // tbAddSubNode
            // 
            this.tbAddSubNode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbAddSubNode.Image = ((System.Drawing.Image)(resources.GetObject("tbAddSubNode.Image")));
            this.tbAddSubNode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbAddSubNode.Name = "tbAddSubNode";
            this.tbAddSubNode.Size = new System.Drawing.Size(23, 22);
            this.tbAddSubNode.Text = "Добавить вложенную";
            this.tbAddSubNode.Click += new System.EventHandler(this.OnAddSubNodeClick);
            // 
            // tbDelRow
            // 
            this.tbDelRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbDelRow.Image = ((System.Drawing.Image)(resources.GetObject("tbDelRow.Image")));
            this.tbDelRow.ImageTransparentColor = System.Drawing.Color.White;
            this.tbDelRow.Name = "tbDelRow";
            this.tbDelRow.Size = new System.Drawing.Size(23, 22);
            this.tbDelRow.Text = "Удалить строку";
            this.tbDelRow.Click += new System.EventHandler(this.OnDelRowButtonClick);
            // 
            // tbDelBranch
            // 
            this.tbDelBranch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbDelBranch.Image = ((System.Drawing.Image)(resources.GetObject("tbDelBranch.Image")));
            this.tbDelBranch.ImageTransparentColor = System.Drawing.Color.White;
            this.tbDelBranch.Name = "tbDelBranch";
            this.tbDelBranch.Size = new System.Drawing.Size(23, 22);
            this.tbDelBranch.Text = "Удалить ветку";
            this.tbDelBranch.Click += new System.EventHandler(this.OnDelBranchButtonClick);
            // 
            // tsSeparator
            // 
            this.tsSeparator.Name = "tsSeparator";
            this.tsSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // toolBtnExpand
            // 
            this.toolBtnExpand.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnExpand.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnExpand.Image")));
            this.toolBtnExpand.ImageTransparentColor = System.Drawing.Color.White;
            this.toolBtnExpand.Name = "toolBtnExpand";
            this.toolBtnExpand.Size = new System.Drawing.Size(23, 22);
            this.toolBtnExpand.Text = "Развернуть";
            this.toolBtnExpand.Click += new System.EventHandler(this.OnExpandButtonClick);
            // 
            // toolBtnCollapse
            // 
            this.toolBtnCollapse.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnCollapse.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnCollapse.Image")));
            this.toolBtnCollapse.ImageTransparentColor = System.Drawing.Color.White;
            this.toolBtnCollapse.Name = "toolBtnCollapse";
            this.toolBtnCollapse.Size = new System.Drawing.Size(23, 22);
            this.toolBtnCollapse.Text = "Свернуть";
            this.toolBtnCollapse.Click += new System.EventHandler(this.OnCollapseButtonClick);
            // 
            // tbDetail
            // 
            this.tbDetail.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbDetail.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbDetail.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiHideDetail,
            this.tsmiDetailDown,
            this.tsmiDetailRight});
            this.tbDetail.Image = ((System.Drawing.Image)(resources.GetObject("tbDetail.Image")));
            this.tbDetail.ImageTransparentColor = System.Drawing.Color.Olive;
            this.tbDetail.Name = "tbDetail";
            this.tbDetail.Size = new System.Drawing.Size(32, 22);
            this.tbDetail.Text = "Детализация";
            // 
            // tsmiHideDetail
            // 
            this.tsmiHideDetail.Checked = true;
            this.tsmiHideDetail.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiHideDetail.Name = "tsmiHideDetail";
            this.tsmiHideDetail.Size = new System.Drawing.Size(114, 22);
            this.tsmiHideDetail.Tag = "0";
            this.tsmiHideDetail.Text = "Нет";
            this.tsmiHideDetail.Click += new System.EventHandler(this.OnHideDetailClick);
            // 
            // tsmiDetailDown
            // 
            this.tsmiDetailDown.Name = "tsmiDetailDown";
            this.tsmiDetailDown.Size = new System.Drawing.Size(114, 22);
            this.tsmiDetailDown.Tag = "1";
            this.tsmiDetailDown.Text = "Снизу";
            this.tsmiDetailDown.Click += new System.EventHandler(this.OnHideDetailClick);
            // 
            // tsmiDetailRight
            // 
            this.tsmiDetailRight.Name = "tsmiDetailRight";
            this.tsmiDetailRight.Size = new System.Drawing.Size(114, 22);
            this.tsmiDetailRight.Tag = "2";
            this.tsmiDetailRight.Text = "Справа";
            this.tsmiDetailRight.Click += new System.EventHandler(this.OnHideDetailClick);
            // 
            // tmCreateRecord
            // 
            this.tmCreateRecord.Interval = 10;
            this.tmCreateRecord.Tick += new System.EventHandler(this.OnCreateRecordTick);
            // 
            // treeList
            // 
            this.treeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.treeList.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeList.KeyFieldName = "id";
            this.treeList.Location = new System.Drawing.Point(0, 25);
            this.treeList.LookAndFeel.SkinName = "Caramel";
            this.treeList.LookAndFeel.UseDefaultLookAndFeel = false;
            this.treeList.Name = "treeList";
            this.treeList.OptionsNavigation.EnterMovesNextColumn = true;
            this.treeList.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.treeList.ParentFieldName = "parent";
            this.treeList.Size = new System.Drawing.Size(434, 406);
            this.treeList.TabIndex = 12;
            this.treeList.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.OnTreeListCustomDrawNodeCell);
            this.treeList.SelectionChanged += new System.EventHandler(this.OnTreeListSelectionChanged);
            this.treeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.OnTreeListFocusedNodeChanged);
            // 
            // pnlEditor
            // 
            this.pnlEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlEditor.Location = new System.Drawing.Point(439, 25);
            this.pnlEditor.MinimumSize = new System.Drawing.Size(50, 50);
            this.pnlEditor.Name = "pnlEditor";
            this.pnlEditor.Size = new System.Drawing.Size(161, 406);
            this.pnlEditor.TabIndex = 13;
            // 
            // splitter
            // 
            this.splitter.Location = new System.Drawing.Point(434, 25);
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(5, 406);
            this.splitter.TabIndex = 14;
            this.splitter.TabStop = false;
            // 
            // TreeFieldControl
            // 
            this.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenuStripMain;
            this.Controls.Add(this.pnlEditor);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.treeList);
            this.Controls.Add(this.toolStripMain);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.MinimumSize = new System.Drawing.Size(10, 4);
            this.Name = "TreeFieldControl";
            this.Size = new System.Drawing.Size(600, 431);
            this.VisibleChanged += new System.EventHandler(this.OnTableControlVisibleChanged);
            this.BackColorChanged += new System.EventHandler(this.TableControl_BackColorChanged);
            this.VisibleChanged += new System.EventHandler(this.OnTreeFieldControlVisibleChanged);
            this.contextMenuStripMain.ResumeLayout(false);
            this.toolStripMain.ResumeLayout(false);
            this.toolStripMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
