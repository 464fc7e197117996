using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace qualenix
{
    /// <summary>
    /// Дерево хоста, домена, папки или класса. Children are read from the model when a node is
    /// first expanded (Host.Parts, Domain.Domains and Classes, Class.Classes and Fields, Dir.Files);
    /// until then a node that may have children holds one empty placeholder node.
    /// </summary>
    public class ClassTree : QualenixControl
    {
        #region Variables
        public TreeList treeList1;
        private TreeListColumn colName;
        private ToolStrip toolStrip1;
        private ToolStripButton tbUp;
        private ToolStripButton tbReload;
        private ContextMenuStrip contextMenu;
        private System.ComponentModel.IContainer components;

        private Item _root_item;
        private ItemList _root_list;
        private ClassTreeMode _tree_mode = ClassTreeMode.Navigate;
        private bool _use_up;
        private bool _show_header;
        private bool _select_lock;

        /// <summary>
        /// Items whose Changed event the tree listens to, one per node that shows them.
        /// </summary>
        private readonly List<Item> _watched = new List<Item>();
        #endregion

        #region Events
        /// <summary>
        /// Выбор узла: the sender is the item of the focused node.
        /// </summary>
        public event SenderOnly OnSelect;

        /// <summary>
        /// Several nodes are selected: the sender is the focused node's item.
        /// </summary>
        public event ItemEvent MultiSelect;

        /// <summary>
        /// An item shown in the tree has changed; its children have been read again.
        /// </summary>
        public event ItemEvent OnItemChanged;
        #endregion

        #region Constructors
        public ClassTree()
        {
            InitializeComponent();
            treeList1.SelectImageList = Images.ImageList;
            tbUp.ImageIndex = Images.GetImageIndex(Icons.GoBack);
            tbReload.ImageIndex = Images.GetImageIndex(Icons.Update);
            toolStrip1.ImageList = Images.ImageList;
            SetControls();
        }

        public ClassTree(Item root)
            : this(root, ClassTreeMode.Navigate)
        {
        }

        public ClassTree(Item root, ClassTreeMode mode)
            : this()
        {
            TreeMode = mode;
            ViewContext = root;
            CreateTree(root);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Панель инструментов дерева
        /// </summary>
        [Browsable(false)]
        public ToolStrip ToolStrip
        {
            get { return toolStrip1; }
        }

        /// <summary>
        /// Контекстное меню дерева, built for the focused item by LoadMenu
        /// </summary>
        [Browsable(false)]
        public ContextMenuStrip DefaultContextMenu
        {
            get { return contextMenu; }
        }

        /// <summary>
        /// Корень дерева: the item whose children are shown (or the item itself with UseRoot)
        /// </summary>
        [Browsable(false)]
        public Item RootItem
        {
            get { return _root_item; }
        }

        public ClassTreeMode TreeMode
        {
            get { return _tree_mode; }
            set { _tree_mode = value; }
        }

        /// <summary>
        /// The mode without the UseRoot flag.
        /// </summary>
        private ClassTreeMode BaseMode
        {
            get { return _tree_mode & ~ClassTreeMode.UseRoot; }
        }

        /// <summary>
        /// What a dragged node carries; by default its item (the main window and its desktop take items).
        /// </summary>
        public DragMode DragMode { get; set; } = DragMode.Object;

        /// <summary>
        /// Класс, поля которого показывает дерево полей (UpdateFIELDS)
        /// </summary>
        [Browsable(false)]
        public Class RootClass { get; set; }

        /// <summary>
        /// Контекст, в котором строится меню узлов; the focused item itself when null.
        /// </summary>
        [Browsable(false)]
        public Item ContextItem { get; set; }

        /// <summary>
        /// The item a link in the tree was opened from; it is shown as a node above the root.
        /// </summary>
        [Browsable(false)]
        public Item LinkRoot { get; set; }

        /// <summary>
        /// Сколько уровней раскрыть при построении дерева
        /// </summary>
        public int Deep { get; set; }

        public bool ShowClasses { get; set; } = true;
        public bool ShowClassItems { get; set; } = true;
        public bool ShowFields { get; set; }
        public bool ShowStaticFields { get; set; }
        public bool ShowDetailsFields { get; set; }
        public bool ShowHiddenClasses { get; set; }
        public bool ShowInherits { get; set; }

        /// <summary>
        /// Child hosts of a host are left out of the tree.
        /// </summary>
        public bool IgnoreChildHosts { get; set; }

        /// <summary>
        /// Режим выбора: a double click does not open the item.
        /// </summary>
        public bool SelMode { get; set; }

        /// <summary>
        /// Показать кнопку перехода к родителю корня
        /// </summary>
        public bool UseUp
        {
            get { return _use_up; }
            set
            {
                _use_up = value;
                SetControls();
            }
        }

        public bool UseCheckBox
        {
            get { return treeList1.OptionsView.ShowCheckBoxes; }
            set { treeList1.OptionsView.ShowCheckBoxes = value; }
        }

        public bool ShowHeader
        {
            get { return _show_header; }
            set { _show_header = treeList1.OptionsView.ShowColumns = value; }
        }

        [Browsable(false)]
        public TreeListNode FocusedNode
        {
            get { return treeList1.FocusedNode; }
            set { treeList1.FocusedNode = value; }
        }

        [Browsable(false)]
        public TreeListColumn FocusedColumn
        {
            get { return treeList1.FocusedColumn; }
            set { treeList1.FocusedColumn = value; }
        }

        /// <summary>
        /// Элемент выбранного узла
        /// </summary>
        [Browsable(false)]
        public Item SelectedItem
        {
            get { return treeList1.FocusedNode == null ? null : treeList1.FocusedNode.Tag as Item; }
            set
            {
                if (value == null)
                    treeList1.FocusedNode = null;
                else
                    SetFocusItem(value);
            }
        }

        /// <summary>
        /// Класс выбранного узла: the item itself when it is a class, else the class it belongs to
        /// </summary>
        [Browsable(false)]
        public Class SelectedClass
        {
            get
            {
                Item item = SelectedItem;
                if (item == null) return null;
                return (item as Class) ?? item.Class;
            }
        }

        /// <summary>
        /// Полный путь выбранного элемента (e.g. a field's "items/@product")
        /// </summary>
        [Browsable(false)]
        public string SelectedFullPath
        {
            get { return SelectedItem == null ? string.Empty : SelectedItem.FullPath; }
        }

        /// <summary>
        /// Отмеченные элементы (UseCheckBox)
        /// </summary>
        [Browsable(false)]
        public ItemList CheckedItems
        {
            get
            {
                ItemList res = new ItemList();
                foreach (TreeListNode node in AllNodes(treeList1.Nodes))
                    if (node.Checked && node.Tag is Item)
                        res.Add((Item)node.Tag);
                return res;
            }
        }

        /// <summary>
        /// Число узлов с элементами (placeholders not counted)
        /// </summary>
        [Browsable(false)]
        public int AllNodesCount
        {
            get
            {
                int count = 0;
                foreach (TreeListNode node in AllNodes(treeList1.Nodes))
                    if (node.Tag != null) count++;
                return count;
            }
        }

        public override System.Windows.Forms.ImageList ImageList
        {
            get { return base.ImageList; }
            set
            {
                base.ImageList = value;
                treeList1.SelectImageList = value;
            }
        }

        public override bool Ok_Enabled
        {
            get { return UseCheckBox ? CheckedItems.Count > 0 : SelectedItem != null; }
        }
        #endregion

        #region Building
        /// <summary>
        /// Строит дерево элемента: its children as top nodes, or the item itself with UseRoot.
        /// </summary>
        public void CreateTree(Item root)
        {
            _root_item = root;
            _root_list = null;
            treeList1.BeginUpdate();
            try
            {
                ClearNodes();
                if (root != null)
                {
                    if (LinkRoot != null && LinkRoot != root)
                        AddNode(LinkRoot, null, false);
                    if ((_tree_mode & ClassTreeMode.UseRoot) == ClassTreeMode.UseRoot)
                        AddNode(root, null, true).Expanded = true;
                    else
                    {
                        // The configured class or the folder is no node, yet its children are the top nodes: it is watched too.
                        if (BaseMode == ClassTreeMode.ClassConfig || root is Dir)
                            Watch(root);
                        AddChildren(root, null);
                    }
                    ExpandLevels(treeList1.Nodes, Deep);
                }
            }
            finally
            {
                treeList1.EndUpdate();
            }
            SetControls();
        }

        /// <summary>
        /// Строит дерево из списка: one node per item, without children.
        /// </summary>
        public void CreateTree(ItemList items)
        {
            _root_item = null;
            _root_list = items;
            treeList1.BeginUpdate();
            try
            {
                ClearNodes();
                if (items != null)
                    foreach (Item item in items)
                        AddNode(item, null, false);
            }
            finally
            {
                treeList1.EndUpdate();
            }
            SetControls();
        }

        /// <summary>
        /// Поля класса RootClass as top nodes (node == null), or the sub-fields of the node's
        /// field. In OnlyFields mode every field node is opened.
        /// </summary>
        public void UpdateFIELDS(TreeListNode node)
        {
            if (node == null)
            {
                ClearNodes();
                _root_item = RootClass;
                if (RootClass == null) return;
                foreach (Item field in GetFields(RootClass))
                    AddNode(field, null, true);
                if (BaseMode == ClassTreeMode.OnlyFields)
                    foreach (TreeListNode n in treeList1.Nodes)
                        n.ExpandAll();
            }
            else
                LoadChildren(node);
        }

        /// <summary>
        /// Перечитать дерево
        /// </summary>
        public override void Reload()
        {
            Item selected = SelectedItem;
            if (BaseMode == ClassTreeMode.OnlyFields && RootClass != null)
                UpdateFIELDS(null);
            else if (_root_list != null)
                CreateTree(_root_list);
            else
                CreateTree(_root_item);
            if (selected != null)
                SetFocusItem(selected);
        }

        private TreeListNode AddNode(Item item, TreeListNode parent, bool with_children)
        {
            // A list is the configurator's [METHODS] section (its own label is only its count).
            TreeListNode node = treeList1.AppendNode(new object[] { item is ItemList ? "[METHODS]" : item.Label }, parent, item);
            node.ImageIndex = node.SelectImageIndex = item.ImageIndex;
            // An empty node stands for the children until the node is first opened.
            if (with_children && MayHaveChildren(item))
                treeList1.AppendNode(null, node);
            Watch(item);
            return node;
        }

        private void Watch(Item item)
        {
            // The item itself: items count as equal by name (File.Equals), and one read again is a new item of that name.
            if (_watched.Exists(w => ReferenceEquals(w, item))) return;
            item.Changed += Item_Changed;
            _watched.Add(item);
        }

        private void ClearNodes()
        {
            foreach (Item item in _watched)
                item.Changed -= Item_Changed;
            _watched.Clear();
            treeList1.ClearNodes();
        }

        private static bool IsPlaceholder(TreeListNode node)
        {
            return node.Nodes.Count == 1 && node.Nodes[0].Tag == null;
        }

        /// <summary>
        /// Replaces the node's children by the item's current children.
        /// </summary>
        private void LoadChildren(TreeListNode node)
        {
            Item item = node.Tag as Item;
            List<object> before = new List<object>();
            foreach (TreeListNode n in AllNodes(node.Nodes))
                before.Add(n.Tag);
            node.Nodes.Clear();
            if (item != null)
                using (new WaitCursor())
                    AddChildren(item, node);
            // An item that no node shows any more (one read again is a new item) is no longer watched.
            List<object> shown = new List<object>();
            foreach (TreeListNode n in AllNodes(treeList1.Nodes))
                shown.Add(n.Tag);
            foreach (object gone in before)
                if (gone is Item && !shown.Exists(t => ReferenceEquals(t, gone)) && _watched.RemoveAll(w => ReferenceEquals(w, gone)) > 0)
                    ((Item)gone).Changed -= Item_Changed;
        }

        /// <summary>
        /// Adds the item's children under the node; in the configurator a class has its [METHODS] section after them, the
        /// list of its methods (a list is no element of another list).
        /// </summary>
        private void AddChildren(Item item, TreeListNode node)
        {
            foreach (Item child in GetChildren(item))
                AddNode(child, node, true);
            if (item is Class && BaseMode == ClassTreeMode.ClassConfig)
                AddNode(((Class)item).Methods, node, true);
        }

        private void ExpandLevels(TreeListNodes nodes, int levels)
        {
            if (levels <= 0) return;
            foreach (TreeListNode node in nodes)
            {
                node.Expanded = true;
                ExpandLevels(node.Nodes, levels - 1);
            }
        }

        private bool MayHaveChildren(Item item)
        {
            if (item is Host || item is Domain || item is Connection || item is Dir)
                return true;
            if (item is Class)
                return ShowClasses || ShowFields || ShowClassItems || BaseMode != ClassTreeMode.Navigate;
            if (item is Field)
                return ((Field)item).Fields.Count > 0;
            if (item is ItemList)
                return ((ItemList)item).Count > 0;
            if (item is XQuery)
                return item.Childs.Count > 0;
            return false;
        }

        /// <summary>
        /// Children of an item as the tree shows them in its mode.
        /// </summary>
        protected virtual ItemList GetChildren(Item item)
        {
            ItemList res = new ItemList();
            try
            {
                ClassTreeMode mode = BaseMode;
                if (item is Connection)
                    res.AddRange(((Connection)item).Hosts);
                else if (item is Host)
                {
                    Host host = (Host)item;
                    res.AddRange(host.Parts);
                    if (!IgnoreChildHosts)
                        res.AddRange(host.Hosts);
                }
                else if (item is Domain)
                {
                    Domain domain = (Domain)item;
                    AddVisible(res, domain.Domains);
                    if (ShowClasses || mode != ClassTreeMode.Navigate)
                        AddVisible(res, domain.Classes);
                }
                else if (item is Class)
                {
                    Class cls = (Class)item;
                    if (mode == ClassTreeMode.OnlyFields)
                        return GetFields(cls);
                    if (ShowClasses || mode != ClassTreeMode.Navigate)
                        AddVisible(res, cls.Classes);
                    if (ShowFields || mode == ClassTreeMode.ClassConfig)
                        res.AddRange(GetFields(cls));
                    if (ShowClassItems)
                        res.AddRange(cls.XQueries);
                }
                else if (item is Field)
                    res.AddRange(((Field)item).Fields);
                else if (item is ItemList)
                    res.AddRange((ItemList)item);
                else if (item is XQuery)
                    res.AddRange(item.Childs);
                else if (item is Dir)
                    res.AddRange(((Dir)item).Files);
            }
            catch (Exception e)
            {
                Messages.showException(e);
            }
            return res;
        }

        private ItemList GetFields(Class cls)
        {
            ItemList res = new ItemList();
            res.AddRange(cls.Fields);
            if (ShowStaticFields)
                res.AddRange(cls.StaticFields);
            if (ShowDetailsFields)
                res.AddRange(cls.DetailsFields);
            return res;
        }

        /// <summary>
        /// Adds the items, leaving out those marked hidden (Hide="True") unless ShowHiddenClasses.
        /// </summary>
        private void AddVisible(ItemList res, ItemList items)
        {
            foreach (Item item in items)
            {
                if (!ShowHiddenClasses && string.Equals(item.GetAttrValue("Hide"), "True", StringComparison.OrdinalIgnoreCase))
                    continue;
                res.Add(item);
            }
        }
        #endregion

        #region Finding
        private static IEnumerable<TreeListNode> AllNodes(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                yield return node;
                foreach (TreeListNode child in AllNodes(node.Nodes))
                    yield return child;
            }
        }

        private static bool SameItem(Item a, Item b)
        {
            if (a == null || b == null) return false;
            return a == b || (a.GetType() == b.GetType() && a.Id == b.Id && a.Id != null);
        }

        private TreeListNode FindLoaded(Item item)
        {
            foreach (TreeListNode node in AllNodes(treeList1.Nodes))
                if (SameItem(node.Tag as Item, item))
                    return node;
            return null;
        }

        /// <summary>
        /// Узел элемента. A node not yet loaded is found by opening the nodes of the item's owners,
        /// from the nearest one that the tree already shows.
        /// </summary>
        public TreeListNode FindNode(Item item)
        {
            if (item == null) return null;
            TreeListNode node = FindLoaded(item);
            if (node != null) return node;

            // The owners of the item, nearest first, up to one the tree shows.
            List<Item> path = new List<Item>();
            TreeListNode found = null;
            for (Item owner = item.Owner; owner != null && path.Count < 64; owner = owner.Owner)
            {
                found = FindLoaded(owner);
                if (found != null) break;
                path.Add(owner);
            }
            if (found == null) return null;

            // Down from that node: an owner the tree does not show (e.g. a domain's root class) is
            // passed over.
            for (int i = path.Count - 1; i >= -1; i--)
            {
                Item next = i < 0 ? item : path[i];
                if (IsPlaceholder(found))
                    LoadChildren(found);
                foreach (TreeListNode n in found.Nodes)
                    if (SameItem(n.Tag as Item, next))
                    {
                        found = n;
                        break;
                    }
            }
            return SameItem(found.Tag as Item, item) ? found : null;
        }

        /// <summary>
        /// Раскрыть узел и показать его
        /// </summary>
        public void ExpandNode(TreeListNode node)
        {
            if (node == null) return;
            for (TreeListNode p = node.ParentNode; p != null; p = p.ParentNode)
                p.Expanded = true;
            node.Expanded = true;
        }

        /// <summary>
        /// Раскрыть дерево до элемента; focus its node when focus is set.
        /// </summary>
        public TreeListNode ExpandByItem(Item item, bool focus)
        {
            TreeListNode node = FindNode(item);
            if (node == null) return null;
            for (TreeListNode p = node.ParentNode; p != null; p = p.ParentNode)
                p.Expanded = true;
            if (focus)
                treeList1.FocusedNode = node;
            return node;
        }

        public void SetFocusItem(Item item)
        {
            ExpandByItem(item, true);
        }

        /// <summary>
        /// Focuses the item's node and closes every node that does not lead to it.
        /// </summary>
        public void SetFocusItemAndCollapseOther(Item item)
        {
            TreeListNode node = FindNode(item);
            treeList1.CollapseAll();
            if (node == null) return;
            ExpandNode(node.ParentNode);
            treeList1.FocusedNode = node;
        }

        /// <summary>
        /// Число узлов с элементами среди данных и их раскрытых детей
        /// </summary>
        public int VisibleNodeCount(TreeListNodes nodes)
        {
            int count = 0;
            foreach (TreeListNode node in nodes)
            {
                if (node.Tag == null) continue;
                count++;
                if (node.Expanded)
                    count += VisibleNodeCount(node.Nodes);
            }
            return count;
        }
        #endregion

        #region Menu
        /// <summary>
        /// Строит контекстное меню для выбранного элемента из его методов.
        /// </summary>
        public void LoadMenu()
        {
            contextMenu.Items.Clear();
            contextMenu.ImageList = ImageList;
            Item item = SelectedItem;
            if (item != null)
                Menus.CreateMenuItems(contextMenu.Items, item, ContextItem);
            // Built for a tree without the keyboard (the configurator mirrors them on its toolbar), the entries keep no keys.
            if (!treeList1.ContainsFocus)
                foreach (ToolStripItem entry in contextMenu.Items)
                    if (entry is ToolStripMenuItem) ((ToolStripMenuItem)entry).ShortcutKeys = Keys.None;
        }

        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            LoadMenu();
            e.Cancel = contextMenu.Items.Count == 0;
        }

        // The entries' keys act on the tree's item only while the tree has the keyboard: Mono runs a closed menu's
        // shortcuts wherever the keyboard is in the window, before a list's own key handler. So they are built for the
        // selected node when the tree gets the keyboard or its selection changes there, and go when it loses it.
        private void treeList1_GotFocus(object sender, EventArgs e)
        {
            LoadMenu();
        }

        private void treeList1_LostFocus(object sender, EventArgs e)
        {
            contextMenu.Items.Clear();
        }
        #endregion

        #region Events
        protected override void SetControls()
        {
            if (toolStrip1 != null)
            {
                Item up = _root_item == null ? null : _root_item.Owner;
                tbUp.Visible = _use_up && up != null;
                tbReload.Enabled = _root_item != null || _root_list != null || RootClass != null;
            }
            base.SetControls();
        }

        private void treeList1_BeforeExpand(object sender, BeforeExpandEventArgs e)
        {
            if (IsPlaceholder(e.Node))
                LoadChildren(e.Node);
        }

        private void treeList1_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            if (treeList1.ContainsFocus)
                LoadMenu();
            if (_select_lock || e.Node == null || !(e.Node.Tag is Item)) return;
            _select_lock = true;
            try
            {
                if (OnSelect != null)
                    OnSelect(e.Node.Tag);
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }
            finally
            {
                _select_lock = false;
            }
            SetControls();
        }

        private void treeList1_SelectionChanged(object sender, EventArgs e)
        {
            if (treeList1.Selection.Count > 1 && MultiSelect != null)
                MultiSelect(SelectedItem);
        }

        private void treeList1_DoubleClick(object sender, EventArgs e)
        {
            Item item = SelectedItem;
            if (item == null || SelMode) return;
            // In a dialog a double click chooses the item; elsewhere it opens it.
            Form form = FindForm();
            if (form != null && form.Modal)
            {
                if (Ok_Enabled) form.DialogResult = DialogResult.OK;
                return;
            }
            try
            {
                item.Run(this);
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }
        }

        private void treeList1_BeforeDragNode(object sender, BeforeDragNodeEventArgs e)
        {
            Item item = e.Node.Tag as Item;
            if (DragMode == DragMode.Node) return;
            e.CanDrag = false;
            object data = null;
            if (item != null)
                switch (DragMode)
                {
                    case DragMode.Object: data = item; break;
                    case DragMode.Path: data = item is ClassItem ? ((ClassItem)item).Path : item.FullPath; break;
                    case DragMode.FieldPath: data = item.FullPath; break;
                    case DragMode.Name: data = item.Name; break;
                    case DragMode.Label: data = item.Label; break;
                    case DragMode.FullName: data = item.FullName; break;
                    case DragMode.FullLabel: data = item.FullLabel; break;
                }
            if (data != null)
                treeList1.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
        }

        private void Item_Changed(Item sender)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new ItemEvent(Item_Changed), sender);
                return;
            }
            // The configured class's (or the folder's) children are the top nodes: the tree is built again and the opened nodes opened again.
            // The class is no node: neither a change of a node nor the rebuild's focus is told, so the
            // configurator keeps what it shows.
            if (sender == _root_item && (_tree_mode == ClassTreeMode.ClassConfig || sender is Dir))
            {
                List<string> opened = new List<string>();
                foreach (TreeListNode node in AllNodes(treeList1.Nodes))
                    if (node.Expanded && node.Tag is Item)
                        opened.Add(((Item)node.Tag).FullPath);
                bool locked = _select_lock;
                _select_lock = true;
                try
                {
                    Reload();
                    foreach (TreeListNode node in AllNodes(treeList1.Nodes))
                        if (node.Tag is Item && opened.Contains(((Item)node.Tag).FullPath))
                            node.Expanded = true;
                }
                finally
                {
                    _select_lock = locked;
                }
                return;
            }
            // Nodes already opened (an empty one too) are read again; closed ones read the new children when opened.
            foreach (TreeListNode node in new List<TreeListNode>(AllNodes(treeList1.Nodes)))
                if (node.Tag == sender && (node.Nodes.Count > 0 || node.Expanded) && !IsPlaceholder(node))
                {
                    bool expanded = node.Expanded;
                    LoadChildren(node);
                    node.Expanded = expanded;
                }
            if (OnItemChanged != null)
                OnItemChanged(sender);
        }

        private void tbUp_Click(object sender, EventArgs e)
        {
            if (_root_item == null || _root_item.Owner == null) return;
            Item old_root = _root_item;
            CreateTree(_root_item.Owner);
            SetFocusItem(old_root);
        }

        private void tbReload_Click(object sender, EventArgs e)
        {
            Reload();
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing)
            {
                try
                {
                    ClearNodes();
                    OnSelect = null;
                    MultiSelect = null;
                    OnItemChanged = null;
                }
                catch { }
            }
            base.Dispose(disposing);
            if (disposing && components != null)
                components.Dispose();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.treeList1 = new DevExpress.XtraTreeList.TreeList();
            this.colName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tbUp = new System.Windows.Forms.ToolStripButton();
            this.tbReload = new System.Windows.Forms.ToolStripButton();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeList1
            // 
            this.treeList1.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] { this.colName });
            this.treeList1.ContextMenuStrip = this.contextMenu;
            this.treeList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeList1.Name = "treeList1";
            this.treeList1.OptionsBehavior.Editable = false;
            this.treeList1.OptionsView.ShowColumns = false;
            this.treeList1.OptionsView.ShowIndicator = false;
            this.treeList1.OptionsDragAndDrop.DragNodesMode = DevExpress.XtraTreeList.DragNodesMode.Single;
            this.treeList1.TabIndex = 1;
            this.treeList1.BeforeExpand += new DevExpress.XtraTreeList.BeforeExpandEventHandler(this.treeList1_BeforeExpand);
            this.treeList1.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList1_FocusedNodeChanged);
            this.treeList1.SelectionChanged += new System.EventHandler(this.treeList1_SelectionChanged);
            this.treeList1.BeforeDragNode += new DevExpress.XtraTreeList.BeforeDragNodeEventHandler(this.treeList1_BeforeDragNode);
            this.treeList1.DoubleClick += new System.EventHandler(this.treeList1_DoubleClick);
            this.treeList1.GotFocus += new System.EventHandler(this.treeList1_GotFocus);
            this.treeList1.LostFocus += new System.EventHandler(this.treeList1_LostFocus);
            // 
            // colName
            // 
            this.colName.Caption = "Имя";
            this.colName.FieldName = "Name";
            this.colName.Name = "colName";
            this.colName.Visible = true;
            this.colName.VisibleIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tbUp, this.tbReload });
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            // 
            // tbUp
            // 
            this.tbUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbUp.Name = "tbUp";
            this.tbUp.Text = "Вверх";
            this.tbUp.Click += new System.EventHandler(this.tbUp_Click);
            // 
            // tbReload
            // 
            this.tbReload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbReload.Name = "tbReload";
            this.tbReload.Text = "Обновить";
            this.tbReload.Click += new System.EventHandler(this.tbReload_Click);
            // 
            // contextMenu
            // 
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // ClassTree
            // 
            this.Controls.Add(this.treeList1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ClassTree";
            this.Size = new System.Drawing.Size(308, 297);
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
