// Stand-in for the DevExpress WinForms tree list (DevExpress.XtraTreeList.TreeList), written from the way 004/005 call it.
// The tree list keeps its own nodes (unbound, or built from a data source by KeyFieldName/ParentFieldName) and
// shows them in a hosted TreeView: a node's text is its value in the first visible column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList
{
    public class TreeList : Control, ISupportInitialize, ISupportLookAndFeel
    {
        internal readonly TreeView View;
        private readonly Panel header;
        private readonly Dictionary<TreeListColumn, string> autoFilters = new Dictionary<TreeListColumn, string>();
        private readonly HashSet<TreeListNode> hiddenByFilter = new HashSet<TreeListNode>();
        private object dataSource;
        private IBindingList boundList;
        private PropertyDescriptorCollection properties;
        private string keyFieldName = string.Empty;
        private string parentFieldName = string.Empty;
        private TreeListNode focusedNode;
        private TreeListColumn focusedColumn;
        private BorderStyles borderStyle;
        private LineStyle treeLineStyle = LineStyle.Percent50;
        private int nextId;
        private int updateCount;
        private bool syncing;
        private bool doubleClicked;
        private bool building;
        private bool rebuildPending;
        private bool textsDirty;

        public TreeList()
        {
            View = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            Controls.Add(View);
            header = new Panel { Dock = DockStyle.Top, Visible = false };
            header.Paint += OnHeaderPaint;
            Controls.Add(header);
            Nodes = new TreeListNodes(this, null);
            Columns = new TreeListColumnCollection(this);
            Selection = new TreeListMultiSelection(this);
            OptionsView = new TreeListOptionsView(ApplyOptions);
            OptionsBehavior = new TreeListOptionsBehavior(ApplyOptions);
            OptionsSelection = new TreeListOptionsSelection();
            OptionsDragAndDrop = new TreeListOptionsDragAndDrop();
            OptionsLayout = new TreeListOptionsLayout();
            OptionsMenu = new TreeListOptionsMenu();
            OptionsNavigation = new TreeListOptionsNavigation();
            Appearance = new TreeListAppearanceCollection();
            LookAndFeel = new UserLookAndFeel(this);
            RepositoryItems = new RepositoryItemCollection();
            FilterConditions = new FilterConditionCollection(this);
            ViewInfo = new TreeListViewInfo(this);
            HookView();
            ApplyOptions();
        }

        #region Hosted TreeView

        private void HookView()
        {
            View.BeforeExpand += (s, e) =>
            {
                var node = e.Node.Tag as TreeListNode;
                if (syncing || node == null)
                    return;
                if (!RaiseBeforeExpand(node))
                    e.Cancel = true;
                else
                    node.SetExpandedState(true);
            };
            View.BeforeCollapse += (s, e) =>
            {
                var node = e.Node.Tag as TreeListNode;
                if (syncing || node == null)
                    return;
                if (!RaiseBeforeCollapse(node))
                    e.Cancel = true;
                else
                    node.SetExpandedState(false);
            };
            View.AfterSelect += (s, e) =>
            {
                var node = e.Node != null ? e.Node.Tag as TreeListNode : null;
                if (syncing || node == null)
                    return;
                if (OptionsSelection.MultiSelect && (ModifierKeys & Keys.Control) != 0)
                    Selection.Add(node);
                else
                    Selection.Set(node);
                SetFocusedNode(node);
            };
            View.AfterCheck += (s, e) =>
            {
                var node = e.Node.Tag as TreeListNode;
                if (syncing || node == null)
                    return;
                OnUserCheck(node, e.Node.Checked);
            };
            View.ItemDrag += (s, e) =>
            {
                // The pressed node (focused on the press); Mono gives the node under the pointer once it has moved.
                var node = (View.SelectedNode ?? (TreeNode)e.Item).Tag as TreeListNode;
                if (node == null || OptionsDragAndDrop.DragNodesMode == DragNodesMode.None)
                    return;
                var args = new BeforeDragNodeEventArgs(node);
                BeforeDragNode?.Invoke(this, args);
                if (args.CanDrag)
                    DoDragDrop(node, DragDropEffects.Move);
            };
            View.BeforeLabelEdit += (s, e) =>
            {
                TreeListColumn column = FirstVisibleColumn();
                if (column == null || column.ReadOnly || !OptionsBehavior.Editable)
                    e.CancelEdit = true;
            };
            View.AfterLabelEdit += (s, e) =>
            {
                var node = e.Node.Tag as TreeListNode;
                TreeListColumn column = FirstVisibleColumn();
                if (e.Label == null || node == null || column == null)
                    return;
                var args = new CellValueChangedEventArgs(node, column, e.Label);
                CellValueChanging?.Invoke(this, args);
                node.SetValue(column, e.Label);
                CellValueChanged?.Invoke(this, args);
            };
            // The tree list's own mouse, key, focus loss and drag events come from the hosted TreeView.
            View.Click += (s, e) => OnClick(e);
            // A double click is told once the button is up and the view has let the mouse go: a handler that opens a
            // window and waits for it (ShowWaitForm) would otherwise leave every later click to the tree.
            View.DoubleClick += (s, e) => doubleClicked = true;
            View.MouseClick += (s, e) => OnMouseClick(ToTreeList(e));
            View.MouseDown += (s, e) =>
            {
                OnCellMouseDown(e);
                OnMouseDown(ToTreeList(e));
            };
            View.MouseUp += (s, e) =>
            {
                OnMouseUp(ToTreeList(e));
                if (!doubleClicked)
                    return;
                doubleClicked = false;
                BeginInvoke(new Action(() => OnDoubleClick(EventArgs.Empty)));
            };
            View.MouseMove += (s, e) => OnMouseMove(ToTreeList(e));
            View.KeyDown += (s, e) => OnKeyDown(e);
            View.KeyUp += (s, e) => OnKeyUp(e);
            View.KeyPress += (s, e) => OnKeyPress(e);
            View.GotFocus += (s, e) => OnGotFocus(e);
            View.LostFocus += (s, e) => OnLostFocus(e);
            View.DragEnter += (s, e) => OnDragEnter(e);
            View.DragOver += (s, e) => OnDragOver(e);
            View.DragDrop += (s, e) => OnDragDrop(e);
            View.DragLeave += (s, e) => OnDragLeave(e);
            View.DrawNode += OnViewDrawNode;
            View.Resize += (s, e) => OnColumnLayoutChanged();
            // The TreeView tells nothing of scrolling: the top row is checked after what can scroll it.
            View.MouseWheel += (s, e) => CheckTopNode();
            View.KeyUp += (s, e) => CheckTopNode();
            View.AfterExpand += (s, e) => CheckTopNode();
            View.AfterCollapse += (s, e) => CheckTopNode();
            View.AfterSelect += (s, e) => CheckTopNode();
        }

        private TreeNode lastTopNode;

        /// <summary>Mouse events of the TreeView in the tree list's coordinates (the TreeView sits inside the Padding).</summary>
        private MouseEventArgs ToTreeList(MouseEventArgs e)
        {
            return new MouseEventArgs(e.Button, e.Clicks, e.X + View.Left, e.Y + View.Top, e.Delta);
        }

        /// <summary>The TreeView's node in the row at a point of the tree list (anywhere in the row, as a tree list's rows span it).</summary>
        internal TreeNode ViewNodeAt(Point pt)
        {
            return RowNodeAt(pt.Y - View.Top);
        }

        private TreeNode RowNodeAt(int y)
        {
            for (TreeNode n = View.TopNode; n != null; n = n.NextVisibleNode)
            {
                Rectangle bounds = n.Bounds;
                if (y < bounds.Top)
                    return null;
                if (y < bounds.Bottom)
                    return n;
            }
            return null;
        }

        private void CheckTopNode()
        {
            if (View.TopNode == lastTopNode)
                return;
            lastTopNode = View.TopNode;
            TopVisibleNodeIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyOptions()
        {
            if (View == null || OptionsView == null || OptionsBehavior == null)
                return;
            bool checkBoxes = View.CheckBoxes;
            syncing = true;
            try
            {
                View.CheckBoxes = OptionsView.ShowCheckBoxes;
                // Mono's TreeView closes every node as it drops its check boxes: they open again as the nodes are.
                if (checkBoxes && !View.CheckBoxes)
                    foreach (TreeNode viewNode in View.Nodes)
                        ApplyExpanded(viewNode);
            }
            finally { syncing = false; }
            View.ShowPlusMinus = OptionsView.ShowButtons;
            View.ShowRootLines = OptionsView.ShowRoot;
            // Every LineStyle but None gives the TreeView's one kind of line here, while
            // DevExpress draws Solid, Dark, Light, Percent50 and the other styles each in its own
            // way.
            View.ShowLines = treeLineStyle != LineStyle.None;
            View.LabelEdit = OptionsBehavior.Editable;
            if (Columns != null)
                UpdateDrawMode();
        }

        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; View.AllowDrop = value; }
        }

        public override ContextMenuStrip ContextMenuStrip
        {
            get { return base.ContextMenuStrip; }
            set { base.ContextMenuStrip = value; View.ContextMenuStrip = value; }
        }

        #endregion

        #region Properties

        public TreeListNodes Nodes { get; private set; }
        public TreeListColumnCollection Columns { get; private set; }
        public TreeListMultiSelection Selection { get; private set; }
        public TreeListOptionsView OptionsView { get; private set; }
        public TreeListOptionsBehavior OptionsBehavior { get; private set; }
        public TreeListOptionsSelection OptionsSelection { get; private set; }
        public TreeListOptionsDragAndDrop OptionsDragAndDrop { get; private set; }
        public TreeListOptionsLayout OptionsLayout { get; private set; }
        public TreeListOptionsMenu OptionsMenu { get; private set; }
        public TreeListOptionsNavigation OptionsNavigation { get; private set; }
        public TreeListAppearanceCollection Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public RepositoryItemCollection RepositoryItems { get; private set; }
        public FilterConditionCollection FilterConditions { get; private set; }
        public TreeListViewInfo ViewInfo { get; private set; }

        public int ColumnPanelRowHeight { get; set; }
        /// <summary>
        /// PreviewFieldName, ShowButtonMode, VertScrollVisibility and ColumnsImageList are only
        /// stored in this stub. DevExpress uses them for preview text under the rows, for when
        /// editor buttons show, for the vertical scroll bar and for header images.
        /// </summary>
        public string PreviewFieldName { get; set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public ScrollVisibility VertScrollVisibility { get; set; }
        public ImageList ColumnsImageList { get; set; }

        public BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                // Every style but NoBorder becomes a single line here, while DevExpress draws each
                // BorderStyles value in its own way.
                View.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        public LineStyle TreeLineStyle
        {
            get { return treeLineStyle; }
            set { treeLineStyle = value; ApplyOptions(); }
        }

        public int RowHeight
        {
            get { return View.ItemHeight; }
            set { if (value > 0) View.ItemHeight = value; }
        }

        public int TreeLevelWidth { get { return View.Indent; } }

        public ImageList SelectImageList
        {
            get { return View.ImageList; }
            set { View.ImageList = value; }
        }

        public ImageList StateImageList
        {
            get { return View.StateImageList; }
            set { View.StateImageList = value; }
        }

        public string KeyFieldName
        {
            get { return keyFieldName; }
            set { keyFieldName = value ?? string.Empty; Rebind(); }
        }

        public string ParentFieldName
        {
            get { return parentFieldName; }
            set { parentFieldName = value ?? string.Empty; Rebind(); }
        }

        /// <summary>A list (IList, IListSource, ITypedList) whose records become nodes, linked by KeyFieldName and ParentFieldName.</summary>
        [DefaultValue(null)]
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                if (boundList != null)
                    boundList.ListChanged -= OnListChanged;
                dataSource = value;
                properties = null;
                boundList = value != null ? ListBindingHelper.GetList(value) as IBindingList : null;
                if (boundList != null)
                    boundList.ListChanged += OnListChanged;
                if (value == null)
                    ClearNodes();
                else
                {
                    // The columns are there at once (code sets them up before EndUpdate); the nodes may wait for EndUpdate.
                    if (Columns.Count == 0)
                        PopulateColumns();
                    Rebind();
                }
            }
        }

        public int AllNodesCount { get { return AllNodes().Count(); } }

        public int VisibleNodesCount { get { return VisibleViewNodes().Count(); } }

        public int TopVisibleNodeIndex
        {
            get { return View.TopNode != null ? VisibleViewNodes().TakeWhile(n => n != View.TopNode).Count() : 0; }
        }

        #endregion

        #region Events

        public event BeforeExpandEventHandler BeforeExpand;
        public event BeforeCollapseEventHandler BeforeCollapse;
        public event BeforeDragNodeEventHandler BeforeDragNode;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event FocusedColumnChangedEventHandler FocusedColumnChanged;
        public event NodeEventHandler AfterCheckNode;
        public event CellValueChangedEventHandler CellValueChanging;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event CustomRowFilterEventHandler CustomRowFilter;
        public event EventHandler SelectionChanged;
        public event EventHandler TopVisibleNodeIndexChanged;

        /// <summary>The TreeView draws the check boxes itself, and the tree list has no indicator column: these two are not raised.</summary>
        public event CustomDrawNodeCheckBoxEventHandler CustomDrawNodeCheckBox;
        /// <summary>
        /// DevExpress raises both as it paints each node's check box and indicator cell, so
        /// handlers can draw them.
        /// </summary>
        public event CustomDrawNodeIndicatorEventHandler CustomDrawNodeIndicator;

        /// <summary>Raised when a node is shown or its images change: a handler may choose the image (SelectImageIndex).</summary>
        public event CustomDrawNodeImagesEventHandler CustomDrawNodeImages;

        /// <summary>The node's image index in SelectImageList, as CustomDrawNodeImages handlers choose it.</summary>
        private void ApplyImages(TreeNode viewNode, TreeListNode node)
        {
            int image = node.ImageIndex;
            int selectImage = node.SelectImageIndex >= 0 ? node.SelectImageIndex : node.ImageIndex;
            if (CustomDrawNodeImages != null)
            {
                var args = new CustomDrawNodeImagesEventArgs(node, selectImage) { StateImageIndex = node.StateImageIndex };
                CustomDrawNodeImages(this, args);
                if (args.SelectImageIndex != selectImage)
                    image = selectImage = args.SelectImageIndex;
            }
            viewNode.ImageIndex = image;
            viewNode.SelectedImageIndex = selectImage;
            // A StateImageIndex that a CustomDrawNodeImages handler sets is not read back here;
            // only its SelectImageIndex counts. DevExpress applies both.
            viewNode.StateImageIndex = node.StateImageIndex;
        }
        private CustomDrawNodeCellEventHandler customDrawNodeCell;

        /// <summary>Raised as the TreeView paints a node's cells (the first visible column is the node's text, the others
        /// follow in their columns): handlers set the appearance or the text, or paint the cell themselves and set Handled.</summary>
        public event CustomDrawNodeCellEventHandler CustomDrawNodeCell
        {
            add
            {
                customDrawNodeCell += value;
                UpdateDrawMode();
            }
            remove
            {
                customDrawNodeCell -= value;
                UpdateDrawMode();
            }
        }

        /// <summary>The visible columns with their left edge and width; with AutoWidth they share the client width.</summary>
        private List<KeyValuePair<TreeListColumn, Rectangle>> ColumnLayout()
        {
            List<TreeListColumn> visible = Columns.Where(c => c.Visible).OrderBy(c => c.RawVisibleIndex).ToList();
            int total = visible.Sum(c => Math.Max(c.Width, c.MinWidth));
            int client = View.ClientSize.Width;
            var result = new List<KeyValuePair<TreeListColumn, Rectangle>>();
            int x = 0;
            foreach (TreeListColumn column in visible)
            {
                int width = Math.Max(column.Width, column.MinWidth);
                if (OptionsView.AutoWidth && total > 0 && client > 0)
                    width = column == visible[visible.Count - 1] ? client - x : width * client / total;
                result.Add(new KeyValuePair<TreeListColumn, Rectangle>(column, new Rectangle(x, 0, width, 0)));
                x += width;
            }
            return result;
        }

        /// <summary>The TreeView paints the nodes itself, unless there are more columns to show or handlers to ask.</summary>
        private void UpdateDrawMode()
        {
            int visible = Columns.Count(c => c.Visible);
            View.DrawMode = customDrawNodeCell != null || visible > 1 ? TreeViewDrawMode.OwnerDrawText : TreeViewDrawMode.Normal;
            // The header is painted with system colors and never with a column's AppearanceHeader,
            // and it stays hidden with a single visible column. DevExpress shows the column panel
            // whenever ShowColumns is set.
            header.Visible = OptionsView.ShowColumns && visible > 1;
            header.Height = Math.Max(ColumnPanelRowHeight, Font.Height + 6);
            header.Invalidate();
            View.Invalidate();
        }

        /// <summary>A press of any button on a row focuses its node (the menu and a drag take the focused node); a click
        /// focuses the cell's column; a click in a focused row's editable cell of a column with a ColumnEdit opens that
        /// item's editor on the cell, and a check editor's value turns over at once.</summary>
        private void OnCellMouseDown(MouseEventArgs e)
        {
            CloseEditor(false);
            TreeNode viewNode = RowNodeAt(e.Y);
            bool wasFocused = viewNode != null && View.SelectedNode == viewNode;
            // The TreeView itself selects only on a left click on the text, and not before a drag under Mono.
            if (viewNode != null && !wasFocused && e.X >= viewNode.Bounds.Left)
                View.SelectedNode = viewNode;
            if (e.Button != MouseButtons.Left)
                return;
            List<KeyValuePair<TreeListColumn, Rectangle>> layout = ColumnLayout();
            int index = layout.FindLastIndex(c => c.Value.X <= e.X);
            // A click in the first column never opens its ColumnEdit here, because that column's
            // text is edited as the TreeView's label. DevExpress opens a column's in-place editor
            // in any cell.
            if (index <= 0 || viewNode == null)
            {
                if (index == 0 && viewNode != null)
                    FocusedColumn = layout[0].Key;
                return;
            }
            TreeListColumn column = layout[index].Key;
            FocusedColumn = column;
            var node = viewNode.Tag as TreeListNode;
            // As an in-place editor: the click that focuses the row only focuses it.
            if (node == null || column.ColumnEdit == null || !wasFocused || !OptionsBehavior.Editable || column.ReadOnly)
                return;
            ShowEditor(node, column, new Rectangle(layout[index].Value.X, viewNode.Bounds.Top, layout[index].Value.Width, viewNode.Bounds.Height));
            var box = editor.InnerControl as CheckBox;
            if (box == null)
                return;
            box.CheckState = box.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
            CloseEditor(false);
        }

        private BaseEdit editor;
        private TreeListNode editorNode;
        private TreeListColumn editorColumn;
        private bool editorModified;

        /// <summary>Puts the editor the column's repository item builds over the cell, with the cell's value. The item's
        /// events reach its handlers with this editor as sender; the user's changes raise CellValueChanging, and reach the
        /// node when the editor is posted or closed (Enter, another cell, focus leaving it); Escape drops them.</summary>
        private void ShowEditor(TreeListNode node, TreeListColumn column, Rectangle bounds)
        {
            BaseEdit shown = editor = column.ColumnEdit.CreateEditor();
            editorNode = node;
            editorColumn = column;
            editorModified = false;
            editor.EditValue = node.GetValue(column);
            editor.EditValueChanged += OnEditorValueChanged;
            editor.Bounds = bounds;
            Control inner = editor.InnerControl ?? editor;
            inner.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
                    BeginInvoke(new Action(() => { if (editor == shown) CloseEditor(e.KeyCode == Keys.Escape); }));
            };
            editor.Leave += (s, e) => BeginInvoke(new Action(() => { if (editor == shown) CloseEditor(false); }));
            View.Controls.Add(editor);
            inner.Focus();
        }

        private void OnEditorValueChanged(object sender, EventArgs e)
        {
            if (sender != editor)
                return;
            editorModified = true;
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(editorNode, editorColumn, editor.EditValue));
        }

        /// <summary>Posts the open editor's value (unless cancelled) and takes the editor away.</summary>
        private void CloseEditor(bool cancel)
        {
            BaseEdit closing = editor;
            if (closing == null)
                return;
            if (!cancel)
                PostEditor();
            editor = null;
            closing.EditValueChanged -= OnEditorValueChanged;
            bool focused = closing.ContainsFocus;
            View.Controls.Remove(closing);
            closing.Dispose();
            if (focused)
                View.Focus();
            View.Invalidate();
        }

        private void OnHeaderPaint(object sender, PaintEventArgs e)
        {
            foreach (var cell in ColumnLayout())
            {
                var bounds = new Rectangle(cell.Value.X, 0, cell.Value.Width, header.Height);
                ControlPaint.DrawButton(e.Graphics, bounds, ButtonState.Flat);
                TextRenderer.DrawText(e.Graphics, cell.Key.Caption, Font, bounds, SystemColors.ControlText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            }
        }

        private void OnViewDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var node = e.Node.Tag as TreeListNode;
            if (node == null || e.Bounds.Width <= 0 || e.Bounds.Height <= 0)
            {
                e.DrawDefault = true;
                return;
            }
            bool focused = (e.State & TreeNodeStates.Selected) != 0;
            List<KeyValuePair<TreeListColumn, Rectangle>> layout = ColumnLayout();
            if (layout.Count == 0)
            {
                e.DrawDefault = true;
                return;
            }
            for (int i = 0; i < layout.Count; i++)
            {
                TreeListColumn column = layout[i].Key;
                // The first column's cell starts at the node's text; the others stand in their columns.
                int left = i == 0 ? e.Bounds.Left : layout[i].Value.X;
                int right = i + 1 < layout.Count ? layout[i + 1].Value.X : Math.Max(View.ClientSize.Width, e.Bounds.Right);
                // A single column's text may run past the node's bounds; with more columns each text stays in its column.
                int width = layout.Count == 1 ? Math.Max(right - left, e.Bounds.Width) : right - left;
                if (width <= 0)
                    continue;
                var bounds = new Rectangle(left, e.Bounds.Top, width, e.Bounds.Height);
                DrawCell(e.Graphics, bounds, node, column, i == 0 ? e.Node.Text : node.GetDisplayText(column), focused, layout.Count == 1);
            }
        }

        private void DrawCell(Graphics graphics, Rectangle bounds, TreeListNode node, TreeListColumn column, string text, bool focused, bool overflow)
        {
            // Colors come only from the system colors, the TreeView and the column's
            // AppearanceCell here; the tree list's Appearance and LookAndFeel are not applied,
            // unlike DevExpress.
            var appearance = new AppearanceObject
            {
                BackColor = focused ? SystemColors.Highlight : View.BackColor,
                ForeColor = focused ? SystemColors.HighlightText : View.ForeColor,
                Font = node.ViewNode != null && node.ViewNode.NodeFont != null ? node.ViewNode.NodeFont : View.Font,
            };
            if (!focused && column.AppearanceCell.Options.UseBackColor)
                appearance.BackColor = column.AppearanceCell.BackColor;
            if (!focused && column.AppearanceCell.Options.UseForeColor)
                appearance.ForeColor = column.AppearanceCell.ForeColor;
            if (column.AppearanceCell.Options.UseFont)
                appearance.Font = column.AppearanceCell.Font;
            object value = node.GetValue(column);
            var args = new CustomDrawNodeCellEventArgs(graphics, bounds, appearance, node, column, value, text, focused);
            if (customDrawNodeCell != null)
                customDrawNodeCell(this, args);
            if (args.Handled)
                return;
            using (var brush = new SolidBrush(appearance.BackColor))
                graphics.FillRectangle(brush, bounds);
            var check = column.ColumnEdit as RepositoryItemCheckEdit;
            if (check != null)
            {
                int size = Math.Min(13, bounds.Height - 2);
                var box = new Rectangle(bounds.Left + (bounds.Width - size) / 2, bounds.Top + (bounds.Height - size) / 2, size, size);
                CheckState state = check.GetCheckState(value);
                ControlPaint.DrawCheckBox(graphics, box, state == CheckState.Checked ? ButtonState.Checked | ButtonState.Flat
                    : state == CheckState.Indeterminate ? ButtonState.Checked | ButtonState.Inactive | ButtonState.Flat : ButtonState.Flat);
                return;
            }
            TextRenderer.DrawText(graphics, args.CellText, appearance.Font, bounds, appearance.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix
                | (overflow ? TextFormatFlags.NoClipping : TextFormatFlags.EndEllipsis));
        }

        internal bool RaiseBeforeExpand(TreeListNode node)
        {
            var args = new BeforeExpandEventArgs(node);
            BeforeExpand?.Invoke(this, args);
            return args.CanExpand;
        }

        internal bool RaiseBeforeCollapse(TreeListNode node)
        {
            var args = new BeforeCollapseEventArgs(node);
            BeforeCollapse?.Invoke(this, args);
            return args.CanCollapse;
        }

        #endregion

        #region Updates

        public void BeginUpdate()
        {
            if (updateCount++ == 0)
                View.BeginUpdate();
        }

        public void EndUpdate()
        {
            if (updateCount == 0 || --updateCount > 0)
                return;
            if (rebuildPending)
                RebuildFromData();
            if (textsDirty)
                RefreshTexts();
            SortView();
            View.EndUpdate();
            if (focusedNode == null && Nodes.Count > 0)
                SetFocusedNode(Nodes[0]);
        }

        public void BeginUnboundLoad() { BeginUpdate(); }

        public void EndUnboundLoad() { EndUpdate(); }

        void ISupportInitialize.BeginInit() { BeginUpdate(); }

        void ISupportInitialize.EndInit() { EndUpdate(); }

        /// <summary>Builds the nodes of the data source now.</summary>
        public void ForceInitialize()
        {
            if (rebuildPending && updateCount == 0)
                RebuildFromData();
        }

        #endregion

        #region Nodes

        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            // The node exists only in the tree here, even when a data source is bound, and the
            // next rebuild from the data drops it. In bound mode DevExpress also adds a record to
            // the data source.
            var node = new TreeListNode(this, nextId++, null);
            var values = nodeData as object[];
            if (values != null)
                for (int i = 0; i < values.Length; i++)
                    node.SetRawValue(i, values[i]);
            else if (nodeData != null)
                node.SetRawValue(0, nodeData);
            (parentNode != null ? parentNode.Nodes : Nodes).Attach(node);
            return node;
        }

        public TreeListNode AppendNode(object nodeData, int parentNodeId)
        {
            return AppendNode(nodeData, parentNodeId < 0 ? null : FindNodeByID(parentNodeId));
        }

        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, object tag)
        {
            TreeListNode node = AppendNode(nodeData, parentNode);
            node.Tag = tag;
            return node;
        }

        public void DeleteNode(TreeListNode node)
        {
            // Only the node goes here, even when the tree is bound. In bound mode DevExpress also
            // removes the node's record from the data source.
            if (node != null && node.Owner != null)
                node.Owner.Remove(node);
        }

        /// <summary>Moves a node (with its children) under another node, or to the root when destination is null.</summary>
        public void MoveNode(TreeListNode node, TreeListNode destination)
        {
            if (node == null || node == destination || (destination != null && destination.HasAsParent(node)))
                return;
            if (node.Owner != null)
                node.Owner.Remove(node);
            (destination != null ? destination.Nodes : Nodes).Attach(node);
        }

        public void ClearNodes()
        {
            Nodes.Clear();
            nextId = 0;
        }

        public void ExpandAll()
        {
            BeginUpdate();
            try { Nodes.ExpandAll(); }
            finally { EndUpdate(); }
        }

        public void CollapseAll()
        {
            BeginUpdate();
            try
            {
                foreach (TreeListNode node in AllNodes().ToList())
                    node.Expanded = false;
            }
            finally { EndUpdate(); }
        }

        internal IEnumerable<TreeListNode> AllNodes()
        {
            var stack = new Stack<TreeListNode>(Nodes.Reverse());
            while (stack.Count > 0)
            {
                TreeListNode node = stack.Pop();
                yield return node;
                foreach (TreeListNode child in node.Nodes.Reverse())
                    stack.Push(child);
            }
        }

        private IEnumerable<TreeNode> VisibleViewNodes()
        {
            for (TreeNode n = View.Nodes.Count > 0 ? View.Nodes[0] : null; n != null; n = n.NextVisibleNode)
                yield return n;
        }

        public TreeListNode FindNodeByID(int nodeId)
        {
            return AllNodes().FirstOrDefault(n => n.Id == nodeId);
        }

        /// <summary>The first node whose value in the field equals the value (compared as text when the types differ).</summary>
        public TreeListNode FindNodeByFieldValue(string fieldName, object value)
        {
            foreach (TreeListNode node in AllNodes())
            {
                object v = node.GetValue(fieldName);
                if (Equals(v, value) || (v != null && value != null && Convert.ToString(v) == Convert.ToString(value)))
                    return node;
            }
            return null;
        }

        public TreeListNode GetNodeByVisibleIndex(int visibleIndex)
        {
            TreeNode viewNode = visibleIndex >= 0 ? VisibleViewNodes().Skip(visibleIndex).FirstOrDefault() : null;
            return viewNode != null ? viewNode.Tag as TreeListNode : null;
        }

        public object GetDataRecordByNode(TreeListNode node)
        {
            return node != null ? node.Record : null;
        }

        public TreeListHitInfo CalcHitInfo(Point pt)
        {
            TreeNode viewNode = ViewNodeAt(pt);
            var node = viewNode != null ? viewNode.Tag as TreeListNode : null;
            // The column is always the first visible one here, wherever the point lies across the
            // row. DevExpress reports the column under the point along with the part of the tree
            // list hit.
            return new TreeListHitInfo(node, node != null ? FirstVisibleColumn() : null);
        }

        internal void OnNodeAttached(TreeListNode node)
        {
            if (building)
                return;
            TreeListNode parent = node.ParentNode;
            TreeNodeCollection target = parent == null ? View.Nodes : parent.ViewNode != null ? parent.ViewNode.Nodes : null;
            if (target != null)
            {
                syncing = true;
                try
                {
                    TreeNode viewNode = CreateViewNode(node);
                    target.Add(viewNode);
                    ApplyExpanded(viewNode);
                    if (parent != null && parent.Expanded && !parent.ViewNode.IsExpanded)
                        parent.ViewNode.Expand();
                }
                finally { syncing = false; }
            }
            if (focusedNode == null && parent == null && updateCount == 0)
                SetFocusedNode(node);
        }

        internal void OnNodeDetached(TreeListNode node)
        {
            if (node.ViewNode != null)
            {
                syncing = true;
                try { node.ViewNode.Remove(); }
                finally { syncing = false; }
            }
            var gone = new HashSet<TreeListNode> { node };
            var stack = new Stack<TreeListNode>(node.Nodes);
            while (stack.Count > 0)
            {
                TreeListNode n = stack.Pop();
                gone.Add(n);
                foreach (TreeListNode child in n.Nodes)
                    stack.Push(child);
            }
            foreach (TreeListNode n in gone)
            {
                n.ViewNode = null;
                if (Selection.Contains(n))
                    Selection.Remove(n);
            }
            if (focusedNode != null && gone.Contains(focusedNode) && clearing > 0)
                focusLost = true;
            else if (focusedNode != null && gone.Contains(focusedNode))
            {
                TreeListNode next = node.NextNode ?? node.PrevNode ?? node.ParentNode;
                if (next == null && Nodes.Count > 0 && Nodes[0] != node)
                    next = Nodes[0];
                SetFocusedNode(next);
            }
        }

        private int clearing;
        private bool focusLost;
        private bool clearingLocksView;

        /// <summary>Nodes cleared together: the focus moves once, at the end.</summary>
        internal void BeginClear()
        {
            if (clearing++ == 0 && updateCount == 0)
            {
                clearingLocksView = true;
                View.BeginUpdate();
            }
        }

        internal void EndClear(TreeListNode parent)
        {
            if (--clearing > 0)
                return;
            if (clearingLocksView)
            {
                clearingLocksView = false;
                View.EndUpdate();
            }
            if (!focusLost)
                return;
            focusLost = false;
            SetFocusedNode(parent ?? Nodes.FirstNode);
        }

        private TreeNode CreateViewNode(TreeListNode node)
        {
            var viewNode = new TreeNode(NodeText(node))
            {
                Tag = node,
                Checked = node.CheckState != CheckState.Unchecked,
            };
            ApplyImages(viewNode, node);
            node.ViewNode = viewNode;
            foreach (TreeListNode child in node.Nodes)
                if (!hiddenByFilter.Contains(child))
                    viewNode.Nodes.Add(CreateViewNode(child));
            return viewNode;
        }

        /// <summary>Opens the shown nodes whose model is expanded (a TreeNode opens only once it is in a TreeView).</summary>
        private void ApplyExpanded(TreeNode viewNode)
        {
            var node = (TreeListNode)viewNode.Tag;
            if (node.Expanded && viewNode.Nodes.Count > 0)
                viewNode.Expand();
            foreach (TreeNode child in viewNode.Nodes)
                ApplyExpanded(child);
        }

        internal TreeListColumn FirstVisibleColumn()
        {
            return Columns.Where(c => c.Visible).OrderBy(c => c.RawVisibleIndex).FirstOrDefault();
        }

        private string NodeText(TreeListNode node)
        {
            TreeListColumn column = FirstVisibleColumn();
            return column != null ? node.GetDisplayText(column) : node.GetDisplayText(0);
        }

        internal void OnNodeValueChanged(TreeListNode node)
        {
            if (node.ViewNode != null)
                node.ViewNode.Text = NodeText(node);
        }

        internal void OnColumnLayoutChanged()
        {
            header.Invalidate();
            View.Invalidate();
        }

        internal void OnColumnsChanged()
        {
            UpdateDrawMode();
            if (updateCount > 0)
                textsDirty = true;
            else
                RefreshTexts();
        }

        private void RefreshTexts()
        {
            textsDirty = false;
            foreach (TreeListNode node in AllNodes())
                OnNodeValueChanged(node);
        }

        internal void SyncExpanded(TreeListNode node)
        {
            if (node.ViewNode == null)
                return;
            syncing = true;
            try
            {
                if (node.Expanded)
                    node.ViewNode.Expand();
                else
                    node.ViewNode.Collapse();
            }
            finally { syncing = false; }
        }

        internal void SyncChecked(TreeListNode node)
        {
            if (node.ViewNode == null)
                return;
            syncing = true;
            try { node.ViewNode.Checked = node.CheckState != CheckState.Unchecked; }
            finally { syncing = false; }
        }

        internal void SyncImages(TreeListNode node)
        {
            if (node.ViewNode != null)
                ApplyImages(node.ViewNode, node);
        }

        internal void SyncSelected(TreeListNode node)
        {
            if (node.ViewNode != null)
                node.ViewNode.BackColor = OptionsSelection.MultiSelect && Selection.Contains(node) ? SystemColors.GradientInactiveCaption : Color.Empty;
        }

        internal void OnSelectionChanged(TreeListNode node)
        {
            if (node != null)
                SyncSelected(node);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A check by the user: with recursive checking it goes down to the children and up to the parents.</summary>
        private void OnUserCheck(TreeListNode node, bool isChecked)
        {
            node.CheckState = isChecked ? CheckState.Checked : CheckState.Unchecked;
            if (OptionsBehavior.AllowRecursiveNodeChecking)
            {
                foreach (TreeListNode child in node.Nodes)
                    SetCheckRecursive(child, node.CheckState);
                for (TreeListNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    int count = parent.Nodes.Count(n => n.CheckState == CheckState.Checked);
                    parent.CheckState = count == parent.Nodes.Count ? CheckState.Checked
                        : count == 0 && parent.Nodes.All(n => n.CheckState == CheckState.Unchecked) ? CheckState.Unchecked
                        : OptionsBehavior.AllowIndeterminateCheckState ? CheckState.Indeterminate : CheckState.Checked;
                }
            }
            AfterCheckNode?.Invoke(this, new NodeEventArgs(node));
        }

        private static void SetCheckRecursive(TreeListNode node, CheckState state)
        {
            node.CheckState = state;
            foreach (TreeListNode child in node.Nodes)
                SetCheckRecursive(child, state);
        }

        #endregion

        #region Focus

        public TreeListNode FocusedNode
        {
            get { return focusedNode; }
            set
            {
                if (value != null && !OptionsSelection.MultiSelect)
                    Selection.Set(value);
                SetFocusedNode(value);
            }
        }

        private void SetFocusedNode(TreeListNode node)
        {
            if (node == focusedNode)
                return;
            TreeListNode old = focusedNode;
            focusedNode = node;
            syncing = true;
            try { View.SelectedNode = node != null ? node.ViewNode : null; }
            finally { syncing = false; }
            if (node != null && Selection.Count == 0)
                Selection.Set(node);
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
        }

        public TreeListColumn FocusedColumn
        {
            get { return focusedColumn ?? FirstVisibleColumn(); }
            set
            {
                TreeListColumn old = FocusedColumn;
                focusedColumn = value;
                if (old != value)
                    FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs(old, value));
            }
        }

        public string GetFocusedRowCellDisplayText(TreeListColumn column)
        {
            return focusedNode != null ? focusedNode.GetDisplayText(column) : string.Empty;
        }

        /// <summary>Ends an edit of a node's text, or gives the cell the value changed in its editor, so the value reaches the node.</summary>
        public void PostEditor()
        {
            if (View.SelectedNode != null && View.SelectedNode.IsEditing)
                View.SelectedNode.EndEdit(false);
            if (editor == null || !editorModified)
                return;
            editorModified = false;
            editorNode.SetValue(editorColumn, editor.EditValue);
            View.Invalidate();
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(editorNode, editorColumn, editor.EditValue));
        }

        public void EndCurrentEdit() { PostEditor(); }

        #endregion

        #region Data binding

        internal PropertyDescriptor FindProperty(string fieldName)
        {
            if (dataSource == null || string.IsNullOrEmpty(fieldName))
                return null;
            if (properties == null)
                properties = ListBindingHelper.GetListItemProperties(dataSource);
            return properties.Find(fieldName, false);
        }

        private void Rebind()
        {
            if (dataSource == null)
                return;
            rebuildPending = true;
            if (updateCount == 0)
                RebuildFromData();
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && !rebuildPending)
            {
                TreeListNode node = FindNodeByID(e.NewIndex);
                if (node != null)
                {
                    OnNodeValueChanged(node);
                    return;
                }
            }
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted
                || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
                properties = null;
            Rebind();
        }

        /// <summary>Reads the data source again (a bound list may have changed without telling) and repaints.</summary>
        public override void Refresh()
        {
            if (dataSource != null && updateCount == 0)
                RebuildFromData();
            base.Refresh();
        }

        /// <summary>Makes one column for each property of the data source's records.</summary>
        public void PopulateColumns()
        {
            BeginUpdate();
            try
            {
                Columns.Clear();
                if (dataSource == null)
                    return;
                int index = 0;
                foreach (PropertyDescriptor pd in ListBindingHelper.GetListItemProperties(dataSource))
                {
                    var column = new TreeListColumn { FieldName = pd.Name, Caption = pd.DisplayName, Name = "col" + pd.Name };
                    Columns.Add(column);
                    if (pd.IsBrowsable && pd.Name != keyFieldName && pd.Name != parentFieldName)
                        column.VisibleIndex = index++;
                }
            }
            finally { EndUpdate(); }
        }

        /// <summary>Builds the nodes from the data source's records again, keeping which keys were expanded and focused.</summary>
        private void RebuildFromData()
        {
            rebuildPending = false;
            properties = null;
            IList list = dataSource != null ? ListBindingHelper.GetList(dataSource) as IList : null;
            if (list == null)
                return;
            if (Columns.Count == 0)
                PopulateColumns();
            PropertyDescriptor keyProperty = FindProperty(keyFieldName);
            PropertyDescriptor parentProperty = FindProperty(parentFieldName);
            var expandedKeys = new HashSet<object>(AllNodes().Where(n => n.Expanded && n.Record != null && keyProperty != null)
                .Select(n => keyProperty.GetValue(n.Record)).Where(k => k != null));
            object focusedKey = focusedNode != null && focusedNode.Record != null && keyProperty != null ? keyProperty.GetValue(focusedNode.Record) : null;

            building = true;
            TreeListNode newFocus = null;
            focusedNode = null;
            try
            {
                Nodes.Clear();
                hiddenByFilter.Clear();
                var byKey = new Dictionary<object, TreeListNode>();
                var created = new List<TreeListNode>();
                for (int i = 0; i < list.Count; i++)
                {
                    var node = new TreeListNode(this, i, null) { Record = list[i] };
                    created.Add(node);
                    object key = keyProperty != null ? keyProperty.GetValue(list[i]) : null;
                    if (key != null && !byKey.ContainsKey(key))
                        byKey.Add(key, node);
                    if (key != null && expandedKeys.Contains(key))
                        node.SetExpandedState(true);
                    if (focusedKey != null && Equals(key, focusedKey))
                        newFocus = node;
                }
                foreach (TreeListNode node in created)
                {
                    object parentKey = parentProperty != null ? parentProperty.GetValue(node.Record) : null;
                    TreeListNode parent;
                    if (parentKey != null && byKey.TryGetValue(parentKey, out parent) && parent != node)
                        parent.Nodes.Attach(node);
                    else
                        Nodes.Attach(node);
                }
                nextId = list.Count;
            }
            finally { building = false; }
            focusedNode = null;
            Selection.Clear();
            RebuildView();
            SetFocusedNode(newFocus ?? Nodes.FirstNode);
        }

        /// <summary>Shows the nodes that pass the filter in the TreeView again.</summary>
        private void RebuildView()
        {
            syncing = true;
            View.BeginUpdate();
            try
            {
                View.Nodes.Clear();
                foreach (TreeListNode node in AllNodes())
                    node.ViewNode = null;
                foreach (TreeListNode node in Nodes)
                    if (!hiddenByFilter.Contains(node))
                        View.Nodes.Add(CreateViewNode(node));
                foreach (TreeNode viewNode in View.Nodes)
                    ApplyExpanded(viewNode);
                if (focusedNode != null)
                    View.SelectedNode = focusedNode.ViewNode;
            }
            finally
            {
                View.EndUpdate();
                syncing = false;
            }
            SortView();
        }

        #endregion

        #region Sorting and filtering

        internal void OnSortChanged()
        {
            if (updateCount == 0)
                SortView();
        }

        /// <summary>Orders sibling nodes by the first column that has a sort order (CustomColumnSort decides for Custom sort mode).</summary>
        private void SortView()
        {
            // Only the first column in the collection that has a sort order is used here;
            // DevExpress sorts by each sorted column in turn.
            TreeListColumn column = Columns.FirstOrDefault(c => c.SortOrder != SortOrder.None);
            // When no column has a sort order the view is left as it is, so the last sort stays.
            // DevExpress shows the nodes in data order again.
            if (column == null)
                return;
            View.TreeViewNodeSorter = new NodeComparer(this, column);
            syncing = true;
            try { View.Sort(); }
            finally { syncing = false; }
        }

        private sealed class NodeComparer : IComparer
        {
            private readonly TreeList treeList;
            private readonly TreeListColumn column;

            public NodeComparer(TreeList treeList, TreeListColumn column)
            {
                this.treeList = treeList;
                this.column = column;
            }

            public int Compare(object x, object y)
            {
                var n1 = ((TreeNode)x).Tag as TreeListNode;
                var n2 = ((TreeNode)y).Tag as TreeListNode;
                if (n1 == null || n2 == null)
                    return 0;
                // Cells are compared as display text in the current culture here, so a value of 10
                // sorts before 9. By default DevExpress compares the cell values themselves.
                int result = string.Compare(n1.GetDisplayText(column), n2.GetDisplayText(column), StringComparison.CurrentCulture);
                if (column.SortOrder == SortOrder.Descending)
                    result = -result;
                // A custom sort's handler gives the final order (its result already counts the sort order).
                if (column.SortMode == DevExpress.XtraGrid.ColumnSortMode.Custom && treeList.CustomColumnSort != null)
                {
                    var args = new CustomColumnSortEventArgs(n1, n2, column, column.SortOrder, result);
                    treeList.CustomColumnSort(treeList, args);
                    result = args.Result;
                }
                return result;
            }
        }

        /// <summary>Sets (or, with an empty value, clears) the filter value of a column: nodes whose text contains it stay shown.</summary>
        public void SetAutoFilterValue(TreeListColumn column, object value, AutoFilterCondition condition)
        {
            if (column == null)
                return;
            // The condition argument is ignored here, so every value is matched as a
            // case-insensitive substring. DevExpress applies the given condition; with Equals, for
            // example, the whole text must match.
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
                autoFilters.Remove(column);
            else
                autoFilters[column] = text;
            ApplyFilter();
        }

        /// <summary>Hides the nodes that fail the filter; a node stays shown while one of its children is shown.
        /// Parents are asked before their children.</summary>
        internal void ApplyFilter()
        {
            hiddenByFilter.Clear();
            if (FilterConditions.Count > 0 || autoFilters.Count > 0)
                foreach (TreeListNode node in Nodes)
                    FilterNode(node);
            RebuildView();
        }

        private bool FilterNode(TreeListNode node)
        {
            bool fits = FilterConditions.All(c => c.Fits(node))
                && autoFilters.All(f => node.GetDisplayText(f.Key).IndexOf(f.Value, StringComparison.CurrentCultureIgnoreCase) >= 0);
            bool visible = fits;
            if (CustomRowFilter != null)
            {
                var args = new CustomRowFilterEventArgs(node, fits);
                CustomRowFilter(this, args);
                if (args.Handled)
                    visible = args.Visible;
            }
            bool childShown = false;
            foreach (TreeListNode child in node.Nodes)
                childShown |= FilterNode(child);
            if (!visible && !childShown)
                hiddenByFilter.Add(node);
            return visible || childShown;
        }

        #endregion

        #region Layout and printing

        /// <summary>Writes the columns' visibility, order and widths to an XML file.</summary>
        public void SaveLayoutToXml(string xmlFile)
        {
            // The file holds only these Column elements, so it is not in the layout format
            // DevExpress writes, and neither can read the other's files.
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("TreeListLayout");
            doc.AppendChild(root);
            foreach (TreeListColumn column in Columns)
            {
                XmlElement el = doc.CreateElement("Column");
                el.SetAttribute("FieldName", column.FieldName);
                el.SetAttribute("VisibleIndex", column.VisibleIndex.ToString());
                el.SetAttribute("Width", column.Width.ToString());
                root.AppendChild(el);
            }
            doc.Save(xmlFile);
        }

        /// <summary>Reads back what SaveLayoutToXml wrote, for the columns that still exist.</summary>
        public void RestoreLayoutFromXml(string xmlFile)
        {
            var doc = new XmlDocument();
            doc.Load(xmlFile);
            BeginUpdate();
            try
            {
                foreach (XmlElement el in doc.DocumentElement.SelectNodes("Column"))
                {
                    TreeListColumn column = Columns[el.GetAttribute("FieldName")];
                    if (column == null)
                        continue;
                    column.VisibleIndex = int.Parse(el.GetAttribute("VisibleIndex"));
                    column.Width = int.Parse(el.GetAttribute("Width"));
                }
            }
            finally { EndUpdate(); }
        }

        /// <summary>Shows a print preview of the shown nodes, indented by level.</summary>
        public void ShowPrintPreview()
        {
            // Only each shown row's node text is printed here, indented by level. DevExpress
            // prints every visible column through its printing library.
            List<TreeNode> rows = VisibleViewNodes().ToList();
            int next = 0;
            using (var document = new PrintDocument())
            using (var dialog = new PrintPreviewDialog { Document = document })
            {
                document.BeginPrint += (s, e) => next = 0;
                document.PrintPage += (s, e) =>
                {
                    float y = e.MarginBounds.Top;
                    float height = Font.GetHeight(e.Graphics);
                    for (; next < rows.Count && y + height <= e.MarginBounds.Bottom; next++, y += height)
                        e.Graphics.DrawString(rows[next].Text, Font, Brushes.Black, e.MarginBounds.Left + rows[next].Level * View.Indent, y);
                    e.HasMorePages = next < rows.Count;
                };
                dialog.ShowDialog(FindForm());
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && boundList != null)
            {
                boundList.ListChanged -= OnListChanged;
                boundList = null;
            }
            base.Dispose(disposing);
        }
    }
}
