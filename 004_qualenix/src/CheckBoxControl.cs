/*
 * Shows a flat collection of values as a DevExpress TreeList of check boxes, or as a focus-only
 * picker when CheckMode is off, builds the hierarchy from each value's path string, and reports
 * checked values through Result. Init, Add, RemoveItems and the search box all lead to Reload,
 * which clears the tree and node_map and rebuilds nodes for each value through CreateNode and
 * CreateNextNode, reusing group nodes by their accumulated path key. Check states flow down
 * through CheckDown and up to untagged group nodes through CheckUp, and GetResult gathers checked
 * tagged nodes. BeginUpdate and EndUpdate form a counted pair; only the outermost EndUpdate ends
 * the unbound load and calls SetControls, which refreshes the button panel, search panel and
 * status text. A node's initial check comes from ExistList, else the INI section, else
 * before_result, which carries selections across a search rebuild.
 */
namespace qualenix {
  using System;
  using System.ComponentModel;
  using System.Collections;
  using System.Collections.Generic;
  using DevExpress.XtraEditors.Repository;
  using DevExpress.XtraTreeList.Columns;
  using DevExpress.Utils;
  using DevExpress.XtraEditors.ViewInfo;
  using DevExpress.XtraGrid;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Data;
  using DevExpress.LookAndFeel;
  using DevExpress.XtraEditors;
  using DevExpress.XtraTreeList;
  using DevExpress.XtraTreeList.ViewInfo;
  using DevExpress.XtraTreeList.Nodes;
  using DevExpress.XtraEditors.Repository;
    using System.Text;

  public class CheckBoxControl : QualenixControl {
    /// <summary>
    /// Pairs a group node with the Item resolved for its path prefix; node_map stores these so
    /// later values with the same prefix attach to the existing node instead of creating another
    /// one.
    /// </summary>
    private struct NodeStr {
      internal TreeListNode node;
      internal Item item;
    }

    /// <summary>
    /// Raised from treeList_FocusedNodeChanged with the focused node's Tag, which is null for group
    /// nodes.
    /// </summary>
    [Category("LORRATRO")]
    public event SenderOnly OnSelect;

    /// <summary>
    /// Raised with the toggled node after a single check change, or with null after select-all,
    /// clear-all or invert.
    /// </summary>
    [Category("LORRATRO")]
    public event SenderOnly OnCheck;

    /// <summary>
    /// Receives FocusedValue cast to Item, so the argument is null when the focused node holds a
    /// non-Item value or is a group.
    /// </summary>
    [Category("LORRATRO")]
    public event ItemEvent OnItemDoubleClick;



    /// <summary>
    /// Read in treeList_Click: when false, a click on the row text does not toggle the node but
    /// still runs propagation and OnCheck.
    /// </summary>
    private bool _checkOnSelect = true;

    private bool _groupByOwner = true;

    private bool _hideCommonTreeNode = true;

    /// <summary>
    /// Together with CheckMode decides whether BtnPanel is shown in SetControls.
    /// </summary>
    private bool _UseGroupCheck = true;

    private bool _check_mode = true;

    private bool _use_sort = true;

    private bool _use_search = true;

    /// <summary>
    /// Set by SetFocusItem; the cell drawer bolds the node whose Tag is this same reference.
    /// </summary>
    private object InFocusedItem;

    /// <summary>
    /// Lower-cased, trimmed search text captured at the start of each Reload; CreateNode matches it
    /// case-insensitively against each value's string.
    /// </summary>
    private string filter = string.Empty;

    /// <summary>
    /// Rebuilt from the tree on every read of Result.
    /// </summary>
    internal List<object> CheckedList = new List<object>();

    private bool _ext_mode;

    /// <summary>
    /// True while Reload builds nodes; focus-change handling and the lower half of SetControls are
    /// skipped meanwhile.
    /// </summary>
    private bool IsLoading;

    /// <summary>
    /// Polled inside Reload's loops; Reload resets it to false on entry.
    /// </summary>
    private bool stop;

    private bool search;

    /// <summary>
    /// Copy of the preselected values; when non-empty it alone decides initial checks, and Result
    /// returns it when the host form was closed without OK.
    /// </summary>
    private List<object> ExistList = new List<object>();

    /// <summary>
    /// ToString of each value checked just before the latest search edit, so a rebuild can keep
    /// those values checked and visible.
    /// </summary>
    private List<string> before_result = new List<string>();

    /// <summary>
    /// Keyed by the slash-joined path prefix of a group node; cleared on each Reload so keys never
    /// point at deleted nodes.
    /// </summary>
    private Dictionary<string, NodeStr> node_map = new Dictionary<string, NodeStr>();

    /// <summary>
    /// Set in Reload once any value is an Item; Ok_Enabled then requires the focused node to hold
    /// an Item.
    /// </summary>
    private bool has_item;

    private bool _HideCheckedOnFilter;

    /// <summary>
    /// Image index for group nodes whose path part matches no Item in the owner chain.
    /// </summary>
    private int LineImage;

    /// <summary>
    /// Nesting depth of BeginUpdate calls; zero means no bulk update is open.
    /// </summary>
    private int _update_count;

    /// <summary>
    /// Created lazily through the INI property.
    /// </summary>
    private INI _ini;

    /// <summary>
    /// Source values the tree is built from; null until a Reload receives a list.
    /// </summary>
    public List<object> ValueList;

    private System.ComponentModel.IContainer components;

    private DevExpress.XtraEditors.SimpleButton btNotAll;

    private DevExpress.XtraEditors.SimpleButton btAll;

    private DevExpress.XtraEditors.PanelControl splitButtonPanel1;

    private DevExpress.XtraEditors.SimpleButton tbInvert;

    private DevExpress.XtraEditors.PanelControl splitButtonPanel2;

    private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn;

    private DevExpress.XtraEditors.PanelControl searchPanel;

    private DevExpress.XtraEditors.LabelControl searchLabel;

    private DevExpress.XtraEditors.TextEdit searchTextEdit;

    private System.Windows.Forms.ContextMenuStrip contextMenuStrip;

    private System.Windows.Forms.ToolStripMenuItem выбратьВсеToolStripMenuItem;

    private System.Windows.Forms.ToolStripMenuItem очиститьВсеToolStripMenuItem;

    private System.Windows.Forms.ToolStripMenuItem инвертироватьToolStripMenuItem;

    public DevExpress.XtraEditors.PanelControl BtnPanel;

    public DevExpress.XtraTreeList.TreeList Tree;

    private DevExpress.XtraEditors.LabelControl statusLabel;

    internal DevExpress.XtraEditors.LabelControl labelLocation;

    public bool HideCheckedOnFilter {
      get {
        return this._HideCheckedOnFilter;
      }
      set {
        this._HideCheckedOnFilter = value;
      }
    }

    /// <summary>
    /// True when any top-level node has children; deeper levels are not inspected.
    /// </summary>
    private bool HasChilds {
      get {
        foreach (TreeListNode item in Tree.Nodes) {
          if (item.HasChildren) {
            return true;
          }
        }

        return false;
      }
    }

    public bool CheckOnSelect {
      get {
        return this._checkOnSelect;
      }
      set {
        this._checkOnSelect = value;
      }
    }

    [Browsable(false)]
    public bool GroupByOwner {
      get {
        return this._groupByOwner;
      }
      set {
        this._groupByOwner = value;
      }
    }

    /// <summary>
    /// Early return keeps the scroll handler subscription in step with the label's visibility, so
    /// repeated sets do not add or remove it twice.
    /// </summary>
    [Browsable(false)]
    public bool HeaderVisible {
      get {
        return this.labelLocation.Visible;
      }

      set {
        if (this.labelLocation.Visible == value) {
          return;
        }

        if (value) {
          this.Tree.TopVisibleNodeIndexChanged += new System.EventHandler(this.Tree_TopVisibleNodeIndexChanged);
        } else {
          this.Tree.TopVisibleNodeIndexChanged -= new System.EventHandler(this.Tree_TopVisibleNodeIndexChanged);
        }

        this.labelLocation.Visible = value;
      }
    }

    public int ItemCount {
      get {
        if (this.ValueList == null) {
          return 0;
        }

        return ValueList.Count;
      }
    }

    [Browsable(false)]
    public int NodesCount { get { return Tree.Nodes.Count; }}

    [Browsable(false)]
    public int AllNodesCount { get { return Tree.AllNodesCount; }}

    [DefaultValue(true)]
    public bool HideCommonTreeNode {
      get {
        return this._hideCommonTreeNode;
      }
      set {
        this._hideCommonTreeNode = value;
      }
    }

    public TreeListNodes Nodes { get { return Tree.Nodes; }}

    /// <summary>
    /// Group nodes carry no Tag, so focusing one yields null here.
    /// </summary>
    public object FocusedValue {
      get {
        if (Tree.FocusedNode != null) {
          return this.Tree.FocusedNode.Tag;
        }

        return null;
      }
    }

    /// <summary>
    /// Created only when AccessibleName is non-empty; otherwise null, and Result and CreateNode
    /// skip saving and restoring checks.
    /// </summary>
    private INI INI {
      get {
        if ((_ini == null) && (this.AccessibleName != null) &&
            (this.AccessibleName.Length > 0)) {
          _ini = new INI("GroupBoxControl", this.AccessibleName);
        }

        return _ini;
      }
    }

    /// <summary>
    /// Turning it on adds a second gray memo column that CreateNode fills with Item.Hint; for a
    /// control width of 300 that column gets 300 - 100 = 200 pixels. Turning it off removes the
    /// column.
    /// </summary>
    internal bool ExtendedMode {
      get {
        return _ext_mode;
      }

      set {
        if (_ext_mode == value) {
          return;
        }

        _ext_mode = value;
        BeginUpdate();
        try {
          if (_ext_mode && (Tree.Columns.Count == 1)) {
            Tree.Columns[0].MinWidth = 200;
            TreeListColumn col_hint = Tree.Columns.Add();
            col_hint.Visible = true;
            col_hint.AppearanceCell.ForeColor = Color.Gray;
            col_hint.ColumnEdit = new RepositoryItemMemoEdit();
            Tree.OptionsView.ShowHorzLines = true;
            Tree.ExpandAll();
            Tree.Columns[1].Width = this.Width - (this.Width / 3);
          }

          if (!_ext_mode && (this.Tree.Columns.Count > 1)) {
            this.Tree.Columns.RemoveAt(1);
          }
        } finally {
          EndUpdate();
        }
      }
    }

    /// <summary>
    /// True when nodes exist below the roots, e.g. 3 roots and 5 nodes in total; Reload uses it for
    /// ShowRoot.
    /// </summary>
    private bool HasChildLevels {
      get {
        return !(Tree.Nodes.Count == Tree.AllNodesCount);
      }
    }

    /// <summary>
    /// With no host form, a visible form, or a form closed with OK, rebuilds CheckedList from the
    /// tree and overwrites the INI "CHECK" section with it; if the form closed with any other
    /// result, the original ExistList is returned instead.
    /// </summary>
    [Browsable(false)]
    public object[] Result {
      get {
        if ((HostForm == null) ||
            (HostForm.Visible || (HostForm.DialogResult == DialogResult.OK))) {
          CheckedList.Clear();
          GetResult(Tree.Nodes);
          if (INI != null) {
            INI.ClearSection("CHECK");
            foreach (object s in CheckedList) {
              INI.Write("CHECK", s, true);
            }
          }

          return CheckedList.ToArray();
        } else {
          return ExistList.ToArray();
        }
      }
    }

    /// <summary>
    /// The setter calls SetControls so BtnPanel appears or hides at once.
    /// </summary>
    [Category("LORRATRO")]
    [DisplayName("Показать групповой переключатель")]
    [Browsable(true)]
    public bool UseGroupCheck {
      get {
        return this._UseGroupCheck;
      }
      set {
        this._UseGroupCheck = value;
        SetControls();
      }
    }

    /// <summary>
    /// Switching to picker mode expands nodes so leaves are reachable; with 200 or more nodes only
    /// the roots and the first root's whole subtree are expanded, limiting the cost.
    /// </summary>
    [Category("LORRATRO")]
    [DisplayName("Режим переключения")]
    [DefaultValue(true)]
    public bool CheckMode {
      get {
        return this._check_mode;
      }
      set {
        this._check_mode = value;
        BeginUpdate();
        try {
          if (!this._check_mode) {
            if (AllNodesCount < 200) {
              Tree.ExpandAll();
            } else {
              foreach (TreeListNode node in Tree.Nodes) {
                node.Expanded = true;
              }

              Tree.Nodes[0].ExpandAll();
            }
          }
        } finally {
          EndUpdate();
        }
      }
    }

    /// <summary>
    /// When set, Reload's finally block runs ClearSingleLevels to flatten chains of lone group
    /// nodes.
    /// </summary>
    [Category("LORRATRO")]
    [DisplayName("Пропускать одиночные узлы")]
    public bool IgnoreSingleLevels { get; set; }

    [Category("LORRATRO")]
    [DisplayName("Автосортировка")]
    [DefaultValue(true)]
    public bool UseSort {
      get {
        return this._use_sort;
      }
      set {
        this._use_sort = value;
      }
    }

    /// <summary>
    /// The getter reports false whenever ValueList has fewer than 30 values, whatever was stored;
    /// 30 is also Reload's threshold for expanding everything.
    /// </summary>
    [Category("LORRATRO")]
    [DisplayName("Строка поиска")]
    [DefaultValue(true)]
    public virtual bool UseSearch {
      get {
        if ((ValueList != null) && (ValueList.Count < 30)) {
          return false;
        }

        return this._use_search;
      }
      set {
        this._use_search = value;
        if (searchPanel != null) {
          this.searchPanel.Visible = (this.Visible && this._use_search);
        }
      }
    }

    /// <summary>
    /// Only in active picker mode does OK need a focused node, and when the list holds Items that
    /// node must hold an Item rather than be a group.
    /// </summary>
    public override bool Ok_Enabled { get {
      if (IsActive && !CheckMode) {
        if (Tree.FocusedNode == null) {
          return false;
        }
        
        if (has_item && !(Tree.FocusedNode.Tag is Item)) {
          return false;
        }
      }

      return true;
    }}

    [Category("LORRATRO")]
    [DisplayName("Переключать при фокусе")]
    [DefaultValue(true)]
    public bool CheckByFocus {
      get;
      set;
    }

    public bool isUpdating {
      get {
        return _update_count != 0;
      }
    }

    /// <summary>
    /// Forwards to the tree option; InitializeComponent turns it on.
    /// </summary>
    public bool AllowIndeterminateCheckState {
      get {
        return Tree.OptionsBehavior.AllowIndeterminateCheckState;
      }

      set {
        Tree.OptionsBehavior.AllowIndeterminateCheckState = value;
      }
    }

    public bool AllowRecursiveNodeChecking {
      get {
        return Tree.OptionsBehavior.AllowRecursiveNodeChecking;
      }

      set {
        Tree.OptionsBehavior.AllowRecursiveNodeChecking = value;
      }
    }

    /// <summary>
    /// CheckByFocus is set before InitializeComponent; the image lists follow the large-icon
    /// setting and are read again in CheckBoxControl_VisibleChanged.
    /// </summary>
    public CheckBoxControl() {
      CheckByFocus = true;

      InitializeComponent();
	  Tree.SelectImageList = Tree.StateImageList = (Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList);
    }

    public CheckBoxControl(ICollection item_list, ICollection exist_list) : this() {
      this.Init(item_list, exist_list);
    }

    /// <summary>
    /// AccessibleName is set before Init so the INI property can already build its store when
    /// CreateNode asks for saved checks.
    /// </summary>
    public CheckBoxControl(ICollection item_list, string acc_name) : this() {
      this.AccessibleName = acc_name;
      this.Init(item_list, null);
    }

    public CheckBoxControl(ICollection list) : this(list, string.Empty) { }

    /// <summary>
    /// Wrapped in the update pair so SetControls runs once after the tree is emptied and updates
    /// the status text.
    /// </summary>
    public void Clear() {
      BeginUpdate();
      try {
        if (node_map != null) {
          node_map.Clear();
        }

        if (ValueList != null) {
          ValueList.Clear();
        }

        if (CheckedList != null) {
          CheckedList.Clear();
        }

        if (ExistList != null) {
          ExistList.Clear();
        }

        Tree.ClearNodes();
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// Focus is cleared when no node holds the object.
    /// </summary>
    public void FocusItem(object obj) {
      Tree.FocusedNode = FindNode(Tree.Nodes, obj);
    }

    /// <summary>
    /// Depth-first search comparing Tag by reference; a match returned from a nested call is
    /// dropped when its Id is negative, while a match at this level returns at once.
    /// </summary>
    private TreeListNode FindNode(TreeListNodes nodes, object obj) {
      TreeListNode result = null;
      foreach (TreeListNode node in nodes) {
        if ((node.Tag != null) && (node.Tag == obj)) {
          return node;
        }

        result = FindNode(node.Nodes, obj);
        if (result != null) {
          break;
        }
      }

      if ((result != null) && (result.Id < 0)) {
        result = null;
      }

      return result;
    }

    /// <summary>
    /// Copies exist_list, so later changes to the caller's collection do not affect initial checks
    /// or the cancel result of Result.
    /// </summary>
    public void Init(ICollection item_list, ICollection exist_list) {
      ExistList.Clear();
      if (exist_list != null) {
        foreach (object obj in exist_list) {
          ExistList.Add(obj);
        }
      }

      Init(item_list);
    }

    /// <summary>
    /// Dropping ValueList makes Reload rebuild it from item_list instead of reusing the old values.
    /// </summary>
    public void Init(ICollection item_list) {
      if (ValueList != null) {
        ValueList.Clear();
        ValueList = null;
      }

      stop = true;
      Reload(item_list);
    }

    /// <summary>
    /// Merges only values not already present; when ValueList is null, Reload builds it from
    /// item_list.
    /// </summary>
    public void Add(ICollection item_list) {
      if (ValueList != null) {
        foreach (object item in item_list) {
          if (!ValueList.Contains(item)) {
            ValueList.Add(item);
          }
        }
      }

      Reload(item_list);
    }

    public void RemoveItems(ICollection item_list) {
      foreach (object item in item_list) {
        ValueList.Remove(item);
      }

      Reload(item_list);
    }

    /// <summary>
    /// Rebuilds the whole tree from ValueList; every exit, including the early returns when stop is
    /// set, passes through the finally block that restores focus, expansion, sorting and the update
    /// count.
    /// </summary>
    private void Reload(ICollection item_list) {
      if (IsDisposed) {
        return;
      }

      stop = false;
      BeginUpdate();
      // item_list is copied only when no ValueList exists; otherwise the existing ValueList is
      // rebuilt and item_list is not read.
      if (((item_list != null) && (ValueList == null))) {
        ValueList = new List<object>();
        foreach (object item in item_list) {
          ValueList.Add(item);
        }
      }

      LineImage = Images.GetImageIndex(Icons.empty);
      try {
        IsLoading = true;
        filter = searchTextEdit.Text.ToLower().Trim();
        search = filter.Length > 0;
        // Column sorting is off while nodes are appended and switched back on near the end when
        // UseSort is set.
        treeListColumn.OptionsColumn.AllowSort = false;
        treeListColumn.SortOrder = System.Windows.Forms.SortOrder.None;
        Tree.Nodes.Clear();
        node_map.Clear();
        using (new WaitCursor()) {
          // Only non-Item IComparable values are pre-sorted; Items are ordered later by
          // Tree_CustomColumnSort using SortIndex.
          if ((ValueList.Count > 0) && !(ValueList[0] is Item) &&
              (ValueList[0] is IComparable) && this.UseSort) {
            ValueList.Sort();
          }

          foreach (object v in ValueList) {
            if (stop) {
              return;
            }

            if (v is Item) {
              has_item = true;
              break;
            }
          }

          lock (ValueList) {
            foreach (object item in ValueList) {
              if (stop) {
                return;
              }

              this.CreateNode(item);
            }
          }
        }

        // Lifts the children of a lone untagged root to the top level and deletes it, repeating
        // while a lone untagged root remains; for values "A/B/x" and "A/B/y", A and then B are
        // removed, leaving x and y as roots.
        if (GroupByOwner && this.HideCommonTreeNode) {
          while ((Tree.Nodes.Count == 1) && (Tree.Nodes[0].Tag == null)) {
            TreeListNode node = Tree.Nodes[0];
            while (node.Nodes.Count > 0) {
              Tree.MoveNode((TreeListNode)node.Nodes[0], null);
            }

            Tree.DeleteNode((TreeListNode)node);
          }
        }
      } finally {
        if (IgnoreSingleLevels) {
          ClearSingleLevels(Tree.Nodes);
        }

        // With a single root, or in picker mode, roots are expanded; a lone Item root gets its
        // Owner appended in brackets, which the cell drawer paints gray.
        if ((Tree.Nodes.Count == 1) || !CheckMode) {
          foreach (TreeListNode node in Tree.Nodes) {
            node.Expanded = true;
            if ((Tree.Nodes.Count == 1) && (node.Tag != null) && (node.Tag is Item) && ((node.Tag as Item).Owner != null)) {
              node.SetValue(0, node.GetDisplayText(0) + " [" + (node.Tag as Item).Owner + "]");
            }
          }
        }

        // Searching, or fewer than 30 values, shows the whole tree expanded.
        if ((searchTextEdit.Text.Length > 0) || (ValueList.Count < 30)) {
          Tree.ExpandAll();
        }

        Tree.FocusedNode = null;
        IsLoading = false;
        searchTextEdit.Enabled = true;
        if (UseSort) {
          treeListColumn.SortOrder = System.Windows.Forms.SortOrder.Ascending;
        }

        Tree.OptionsView.ShowRoot = HasChildLevels;
        EndUpdate();
      }
    }

    /// <summary>
    /// Recurses first into a lone child, then removes a lone untagged node with at most one child
    /// by moving that child to the node's parent, or to the top level at the root. Example: a lone
    /// group G holding only x leaves x in G's place. Finally it recurses into every remaining node
    /// at this level.
    /// </summary>
    private void ClearSingleLevels(TreeListNodes nodes) {
      if (nodes.Count == 1) {
        ClearSingleLevels(nodes[0].Nodes);
      }

      List<TreeListNode> del_nodes = new List<TreeListNode>();
      if (nodes.Count == 1) {
        foreach (TreeListNode node in nodes) {
          if ((node.Tag == null) && (node.Nodes.Count <= 1)) {
            del_nodes.Add(node);
          }
        }
      }

      BeginUpdate();
      try {
        foreach (TreeListNode node in del_nodes) {
          while (node.Nodes.Count > 0) {
            Tree.MoveNode((TreeListNode)node.Nodes[0],
                               node.ParentNode);
          }

          if (node.ParentNode == null) {
            Tree.Nodes.Remove(node);
          } else {
            node.ParentNode.Nodes.Remove(node);
          }
        }

        foreach (TreeListNode node in nodes) {
          ClearSingleLevels(node.Nodes);
        }
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// Depth-first; only tagged nodes count, so checked group nodes never reach CheckedList.
    /// </summary>
    private void GetResult(TreeListNodes Nodes) {
      foreach (TreeListNode node in Nodes) {
        if ((node.Tag != null) &&
            (node.CheckState == CheckState.Checked)) {
          CheckedList.Add(node.Tag);
        }

        GetResult(node.Nodes);
      }
    }

    /// <summary>
    /// Indeterminate as the target means invert each tagged node; Check propagates only where the
    /// state really changed, and ancestors of every checked node are expanded so the selection
    /// stays visible.
    /// </summary>
    private void SetState(TreeListNodes Nodes, CheckState state) {
      if (Nodes.Count == 0) {
        return;
      }

      BeginUpdate();
      try {
        foreach (TreeListNode node in Nodes) {
          if (node.Tag != null) {
            CheckState stt = node.CheckState;
            if (state == CheckState.Indeterminate) {
              node.Checked = !node.Checked;
            } else {
              node.CheckState = state;
            }

            if (stt != node.CheckState) {
              Check(node);
            }
          }

          SetState(node.Nodes, state);
          if (node.Checked) {
            ParentExpand(node);
          }
        }
      } finally {
        EndUpdate();
      }
    }

    private void ParentExpand(TreeListNode n) {
      BeginUpdate();
      try {
        while (n != null) {
          n.Expanded = true;
          n = n.ParentNode;
        }
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// Counts leaves and tagged inner nodes as selectable entries; group G holding a checked tagged
    /// a and an unchecked b gives all = 2 and checked = 1, and G itself is not counted.
    /// </summary>
    private void getTreeCheckStatus(TreeListNodes nodes,
        ref int allLastNodesCount,
        ref int checkLastNodesCount) {
      if (nodes == null) {
        return;
      }

      foreach (TreeListNode node in nodes) {
        if (node != null) {
          if ((node.Nodes.Count == 0) || (node.Tag != null)) {
            allLastNodesCount++;
            if (node.CheckState == CheckState.Checked) {
              checkLastNodesCount++;
            }
          }

          if (node.Nodes.Count != 0) {
            this.getTreeCheckStatus(node.Nodes, ref allLastNodesCount, ref checkLastNodesCount);
          }
        }
      }
    }

    /// <summary>
    /// Returns while an update is open; the outermost EndUpdate calls it again, so the panels and
    /// status are refreshed once per bulk change.
    /// </summary>
    protected override void SetControls() {
      if (isUpdating) {
        return;
      }

      base.SetControls();
      BtnPanel.Visible = (CheckMode && UseGroupCheck);
      if (IsLoading) {
        return;
      }

      Tree.OptionsView.ShowCheckBoxes = CheckMode;
      Tree.OptionsView.FocusRectStyle = (!CheckMode ? DrawFocusRectStyle.RowFocus :
                                         DrawFocusRectStyle.None);
      searchPanel.Visible = (Visible && UseSearch && (ValueList != null));
      if (searchPanel.Visible) {
        this.searchTextEdit.Focus();
      }

      // Status reads "all selected" with the total when every counted entry is checked, otherwise
      // "checked of total", or an empty-list text when nothing is counted.
      int allLastNodesCount = 0;
      int checkLastNodesCount = 0;
      this.getTreeCheckStatus(Tree.Nodes, ref allLastNodesCount, ref checkLastNodesCount);
      if (allLastNodesCount == 0) {
        statusLabel.Text = "Список пуст";
      } else {
        if (checkLastNodesCount == allLastNodesCount) {
          statusLabel.Text = "Выбраны все (<b>" + allLastNodesCount.ToString() + "</b>)";
        } else {
          statusLabel.Text = "Выбрано: <b>" + checkLastNodesCount.ToString() + "</b>  из " + allLastNodesCount.ToString();
        }
      }

      if (IsLoading) {
        return;
      }

      if (this.searchTextEdit.Visible) {
        this.searchTextEdit.Focus();
      }
    }

    /// <summary>
    /// Children are updated before ancestors so CheckUp aggregates the already changed child
    /// states.
    /// </summary>
    private void Check(TreeListNode node) {
      BeginUpdate();
      try {
        CheckDown(node); CheckUp(node);
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// Recomputes only untagged ancestors; each checked child adds 2 and each indeterminate one
    /// adds 1. With 3 children, 2 checked and 1 unchecked give 4 of 6, so Indeterminate; all
    /// checked give 6, so Checked. Tagged ancestors keep their own state, but the walk continues
    /// above them.
    /// </summary>
    private void CheckUp(TreeListNode node) {
      for (TreeListNode n = node.ParentNode; n != null; n = n.ParentNode) {
        if (n.Tag == null) {
          int key = 0;
          foreach (TreeListNode child in n.Nodes) {
            if (child.CheckState == CheckState.Checked) {
              key += 2;
            } else if (child.CheckState == CheckState.Indeterminate) {
              key++;
            }
          }

          if (key == 0) {
            n.CheckState = CheckState.Unchecked;
          } else if (key == (n.Nodes.Count * 2)) {
            n.CheckState = CheckState.Checked;
          } else {
            n.CheckState = CheckState.Indeterminate;
          }
        }
      }
    }

    /// <summary>
    /// Stops at leaves and at an unchecked tagged node, so unchecking an item leaves its children
    /// as they are, while an unchecked group still clears its subtree.
    /// </summary>
    private void CheckDown(TreeListNode node) {
      if (((node.CheckState == CheckState.Unchecked) && (node.Tag != null)) ||
          (!node.HasChildren)) {
        return;
      }

      foreach (TreeListNode child in node.Nodes) {
        child.CheckState = node.CheckState;
        CheckDown(child);
      }
    }

    /// <summary>
    /// With no focus the first root is focused; at the top PrevVisibleNode is null, which clears
    /// focus.
    /// </summary>
    internal void Up() {
      BeginUpdate();
      try {
        Tree.OptionsSelection.EnableAppearanceFocusedRow = true;
        Tree.Focus();
        Tree.FocusedNode = Tree.FocusedNode == null ? Tree.Nodes[0] :
                           Tree.FocusedNode.PrevVisibleNode;
      } finally {
        EndUpdate();
      }
    }

    internal void Down() {
      BeginUpdate();
      try {
        Tree.OptionsSelection.EnableAppearanceFocusedRow = true;
        Tree.Focus();
        Tree.FocusedNode = Tree.FocusedNode == null ? Tree.Nodes[0] :
                           Tree.FocusedNode.NextVisibleNode;
      } finally {
        EndUpdate();
      }
    }

    public void ExpandAll() {
      Tree.ExpandAll();
    }

    public void CollapsAll() {
      Tree.CollapseAll();
    }

    /// <summary>
    /// Matches with Equals, unlike FindNode's reference comparison, and takes the first match in
    /// depth-first order.
    /// </summary>
    public void SetFocusItem(object sender) {
      InFocusedItem = sender;
      if (sender == null) {
        Tree.FocusedNode = null;
        return;
      }

      foreach (TreeListNode node in GetAllNodes(null)) {
        if ((node != null) && (node.Tag != null) &&
            node.Tag.Equals(sender)) {
          Tree.FocusedNode = node;
          break;
        }
      }
      return;
    }

    /// <summary>
    /// Returns nodes in pre-order: each node followed by its whole subtree.
    /// </summary>
    private TreeListNode[] GetAllNodes(TreeListNode root) {
      TreeListNodes nodes = (((root == null)) ? Tree.Nodes : root.Nodes);
      List<TreeListNode> list = new List<TreeListNode>();
      foreach (TreeListNode node in nodes) {
        list.Add(node);
        list.AddRange(GetAllNodes(node));
      }

      return list.ToArray();
    }

    public void ExpandFocusedNode() {
      if (Tree.FocusedNode != null) {
        Tree.FocusedNode.ExpandAll();
      }
    }

    /// <summary>
    /// Deletes nodes of Items missing from itemList, then refills ValueList in itemList order,
    /// creating nodes for new Items and refreshing the value and state image of nodes that exist.
    /// </summary>
    public void Update(ItemList itemList) {
      BeginUpdate();
      try {
        if (ValueList != null) {
          foreach (object cur_obj in ValueList) {
            Item item = cur_obj as Item;
            if ((item != null) && !itemList.Contains(item)) {
              TreeListNode node = FindNode(Tree.Nodes, item);
              if (node != null) {
                Tree.DeleteNode(node);
              }
            }
          }

          ValueList.Clear();
        }

        foreach (Item cur_item in itemList) {
          if (ValueList == null) {
            ValueList = new List<object>();
          }

          ValueList.Add(cur_item);
          TreeListNode c_node = FindNode(Tree.Nodes, cur_item);
          if ((c_node == null) || (c_node.TreeList == null)) {
            this.CreateNode(cur_item);
          } else {
            c_node.SetValue(0, cur_item);
            if ((cur_item is Object) && (cur_item.ForeColor != System.Drawing.Color.White)) {
              c_node.StateImageIndex = Images.GetImageIndex(cur_item.ForeColor);
            }
          }
        }
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// Returns the node that becomes the parent for the next path part. An empty key always appends
    /// a new node; otherwise an existing node for the key is reused, or a new one is created and
    /// labelled with the first Item in i's owner chain whose Id ends the part, taking its image and
    /// becoming root_item.
    /// </summary>
    private TreeListNode CreateNextNode(TreeListNode node, string key, string part, Item i, ref Item root_item) {
      TreeListNode new_node;
      if (key.Length == 0) {
        new_node = Tree.AppendNode(part, node);
      } else {
        NodeStr node_str;
        if (node_map.TryGetValue(key, out node_str)) {
          new_node = node_str.node;
        } else {
          new_node = Tree.AppendNode(part, node);
          int idx = this.LineImage;
          new_node.SetValue(0, part);
          if (i != null) {
            while ((i != null) &&
                   (string.IsNullOrEmpty(i.Id) || !part.EndsWith(i.Id))) {
              i = i.Owner;
            }

            if (i != null) {
              new_node.SetValue(0, i);
              try {
                idx = i.ImageIndex;
              } catch { }

              root_item = i;
            }
          }

          new_node.ImageIndex = new_node.SelectImageIndex = idx;
          NodeStr n;
          n.node = new_node;
          n.item = root_item;
          node_map.Add(key, n);
        }
      }

      // A node not attached to a tree is not adopted, so the previous parent is kept.
      if ((new_node != null) && (new_node.TreeList != null)) {
        node = new_node;
      }

      return node;
    }

    /// <summary>
    /// Places one value in the tree: filters it by the search text, derives its path string, walks
    /// or creates one node per path part, then tags the last node and sets its initial check.
    /// </summary>
    private void CreateNode(object s) {
      TreeListNode node = null;
      string str = s.ToString();
      Item root_item = Common.Connection;
      int img;
      // A value not containing the filter is skipped unless its last backslash-separated segment
      // is in before_result and HideCheckedOnFilter is off.
      if (search) {
        string[] pp = str.Split(new char[]{'\\'});
        string obj_label = pp[pp.Length - 1];
        if (str.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) {
          if (!before_result.Contains(obj_label) || this.HideCheckedOnFilter) {
            return;
          }
        }
      }

      Item i = s as Item;
      Object obj = s as Object;
      if (i != null) {
        str = i.FullPath.Replace("qualenix://", string.Empty).Replace("@", string.Empty);
      } else if (obj != null) {
        // Prefixes each ancestor's id so the value nests under its parents; with Id 5 and parent
        // Id 3, "O:5" becomes "O:3/O:5". The walk stops when an object is its own parent.
        while (obj.TreeParent != null) {
          str = str.Replace("O:" + obj.Id, "O:" + obj.TreeParent.Id + "/O:" + obj.Id);
          if (obj == obj.TreeParent) {
            break;
          }

          obj = obj.TreeParent;
        }
      }

      // Backslashes count as separators too; "a\b/c" yields keys "a", "a/b" and "a/b/c", one node
      // per part.
      if (GroupByOwner) {
        string key = string.Empty;
        foreach (string part in str.Replace('\\', '/').Split(new char[]{'/'})) {
          if (key.Length > 0) {
            key += "/";
          }

          key += part;
          node = CreateNextNode(node, key, part, i, ref root_item);
        }
      } else {
        // Without grouping the key is the text after the last "/" that precedes "D", so "x/Dy"
        // gives "Dy"; with no "/D" the whole string is used.
        string key = str.Substring(str.LastIndexOf("/D") + 1);
        node = CreateNextNode(node, key, key, i, ref root_item);
      }

      if (node != null) {
        node.Tag = s;
        if (i != null) {
          try {
            node.SelectImageIndex = node.ImageIndex = img = i.ImageIndex;
            if ((obj != null) && (i.ForeColor != System.Drawing.Color.White)) {
              node.StateImageIndex = Images.GetImageIndex(i.ForeColor);
            }

            node.SetValue(0, s);
          } catch { }

          if (this.ExtendedMode) {
            node.SetValue(1, i.Hint);
          }
        }

        // Initial check priority: ExistList when it has entries, else the saved INI flag, which is
        // also propagated through Check, else membership in before_result.
        if (ExistList.Count > 0) {
          if (ExistList.Contains(s)) {
            node.CheckState = CheckState.Checked;
          }
        } else if ((this.INI != null) && this.INI.ReadBool("CHECK", s)) {
          node.CheckState = CheckState.Checked;
          Check(node);
        } else if (before_result.Contains(s.ToString())) {
          node.CheckState = CheckState.Checked;
        }

        // Ancestors of a checked node are expanded so preselected values are visible on opening.
        if (node.Checked) {
          while (node != null) {
            node.Expanded = true;
            node = node.ParentNode;
          }
        }
      }
    }

    /// <summary>
    /// Only the first call of a nested pair begins the unbound load.
    /// </summary>
    public void BeginUpdate() {
      if (this._update_count++ == 0) {
        this.Tree.BeginUnboundLoad();
      }
    }

    /// <summary>
    /// Only the call that brings the count back to zero ends the load and refreshes the controls.
    /// </summary>
    public void EndUpdate() {
      if (--_update_count == 0) {
        Tree.EndUnboundLoad();
        this.SetControls();
      }
    }

    /// <summary>
    /// Setting the text fires searchTextEdit_TextChanged, which rebuilds the tree with the filter.
    /// </summary>
    internal void FindValue(string p) {
      this.searchTextEdit.Text = p;
    }

    /// <summary>
    /// Shared by all three panel buttons to keep them square at the panel's height.
    /// </summary>
    private void btAll_Resize(object sender, EventArgs e) {
      (sender as SimpleButton).Width = (sender as SimpleButton).Height;
    }

    /// <summary>
    /// Also bound to the first context menu entry; OnCheck receives null to mark a bulk change.
    /// </summary>
    private void btAll_Click(object sender, EventArgs e) {
      BeginUpdate();
      try {
        SetState(Tree.Nodes, CheckState.Checked);
        if (OnCheck != null) {
          OnCheck(null);
        }
      } finally {
        EndUpdate();
      }
    }

    private void btNotAll_Click(object sender, EventArgs e) {
      BeginUpdate();
      try {
        SetState(Tree.Nodes, CheckState.Unchecked);
        if (OnCheck != null) {
          OnCheck(null);
        }
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// Passing Indeterminate makes SetState invert each tagged node instead of setting a fixed
    /// state.
    /// </summary>
    private void tbInvert_Click(object sender, EventArgs e) {
      BeginUpdate();
      try {
        SetState(Tree.Nodes, CheckState.Indeterminate);
        if (OnCheck != null) {
          OnCheck(null);
        }
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// An indeterminate state reached by a click is turned into Checked before propagation, so the
    /// user only sees checked and unchecked on tagged nodes.
    /// </summary>
    private void treeList_AfterCheckNode(object sender, NodeEventArgs e) {
      if (e.Node.CheckState == CheckState.Indeterminate) {
        e.Node.CheckState = CheckState.Checked;
      }

      Check(e.Node);
      if (OnCheck != null) {
        OnCheck(e.Node);
      }
    }

    /// <summary>
    /// Draws column 0 text by hand. Up to a ':' is bold; '(' and '[' start a gray run ending at ')'
    /// or ']'; text between '{' and '}' is green when it ends with Utils.ShortVersion, otherwise
    /// red, and the braces are not drawn. Selected rows keep the base color, and each run advances
    /// by its measured width plus 2 pixels. "Name: x (y)" draws "Name:" bold, " x " plain and "(y)"
    /// gray.
    /// </summary>
    private void treeList_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e) {
      if (e.Column.VisibleIndex > 0) {
        return;
      }

      if (e.Node.Tag != null) {
        Color baseColor;
        if (e.Node.Checked || ((this.InFocusedItem != null) && (e.Node.Tag == InFocusedItem))) {
          float size = 8.5f;
          if (Common.CheckParam("Рабочий стол/Крупный шрифт", false)) {
            size = size * 1.5f;
          }

          e.Appearance.Font = new Font(e.Appearance.Font.FontFamily, size, FontStyle.Bold);
        } else if (_check_mode && !e.Focused && !e.Node.Focused) {
          e.Appearance.ForeColor = Color.Black;
        }

        if (e.Node.Tag is Item) {
          if (e.Node.HasChildren) {
            e.Appearance.Font = BoldFont;
          } else if (e.Node.Tag is Class) {
            Class cls = e.Node.Tag as Class;
            // The count uses "#,###" formatting, so 12345 shows as "12,345" with the culture's
            // separator; zero is not appended.
            if (cls.Host.Branding.ShowObjectCount) {
              int cnt = cls.ObjectCount;
              if (cnt > 0) {
                e.CellText = e.CellText + " (" + cnt.ToString("#,###") + ")";
              }
            }
          }
        }

        baseColor = e.Appearance.ForeColor;

        if (e.Column.VisibleIndex == 0) {
          int th = (int)e.Graphics.MeasureString("A", e.Appearance.Font).Height;
          int yy = e.Bounds.Top + ((e.Bounds.Height - th) / 2);
          e.Graphics.FillRectangle(Utils.getSolidBrush(e.Appearance.BackColor), e.Bounds);
          StringBuilder s = new StringBuilder();
          Font font = e.Appearance.Font;
          Color cl = baseColor;
          int left = e.Bounds.Left;

          foreach (char c in e.CellText.ToCharArray()) {
            switch (c) {
              case ':':
                s.Append(c); e.Graphics.DrawString(s.ToString(), BoldFont, Utils.getSolidBrush(cl), left, yy);
                left += 2 + (int)e.Graphics.MeasureString(s.ToString(), BoldFont).Width;
                font = e.Appearance.Font;
                cl = baseColor;
                s = new StringBuilder();
                break;
              case '(':
                e.Graphics.DrawString(s.ToString(), font, Utils.getSolidBrush(cl), left, yy);
                left += 2 + (int)e.Graphics.MeasureString(s.ToString(), font).Width;
                if (!e.Node.Selected) {
                  cl = Color.Gray;
                }

                s = new StringBuilder("("); break;
              case ')':
              case ']':
                s.Append(c); e.Graphics.DrawString(s.ToString(), font, Utils.getSolidBrush(cl), left, yy);
                left += 2 + (int)e.Graphics.MeasureString(s.ToString(), font).Width;
                font = e.Appearance.Font;
                cl = baseColor;
                s = new StringBuilder();
                break;
              case '[':
                e.Graphics.DrawString(s.ToString(), font, Utils.getSolidBrush(cl), left, yy);
                left += 2 + (int)e.Graphics.MeasureString(s.ToString(), font).Width;
                if (!e.Node.Selected) {
                  cl = Color.Gray;
                }

                s = new StringBuilder("["); break;
              case '{':
                e.Graphics.DrawString(s.ToString(), font, Utils.getSolidBrush(cl), left, yy);
                left += 2 + (int)e.Graphics.MeasureString(s.ToString(), font).Width;
                if (!e.Node.Selected) {
                  cl = Color.Red;
                }

                s = new StringBuilder(); break;
              case '}':
                if (!e.Node.Selected) {
                  cl = s.ToString().EndsWith(Utils.ShortVersion.ToString()) ? Color.Green : Color.Red;
                }

                e.Graphics.DrawString(s.ToString(), font, Utils.getSolidBrush(cl), left, yy);
                left += 2 + (int)e.Graphics.MeasureString(s.ToString(), font).Width;
                font = e.Appearance.Font;
                cl = baseColor;
                s = new StringBuilder();
                break;
              default:
                s.Append(c);
                break;
            }
          }

          e.Graphics.DrawString(s.ToString(), font, Utils.getSolidBrush(cl), left, yy);
          e.Handled = true;
        }
      } else {
        if (!e.Focused) {
          e.Appearance.ForeColor = Color.Gray;
        }
      }
    }

    /// <summary>
    /// Outside a host form that directly parents this control, the double click is passed on as
    /// OnItemDoubleClick; in picker mode inside such a form it closes the form with OK.
    /// </summary>
    private void treeList_DoubleClick(object sender, EventArgs e) {
      if ((HostForm == null) || (HostForm != this.Parent)) {
        if (OnItemDoubleClick != null) {
          OnItemDoubleClick(FocusedValue as Item);
        }
      } else if (!CheckMode && (Tree.FocusedNode != null) && (Tree.FocusedNode.Tag != null)) {
        // A double click left of TreeLevelWidth * (Level + 2) on a parent node is over its indent
        // and expand button and is ignored; with a width of 18 at level 1 that is below 54 pixels.
        if (Tree.FocusedNode.HasChildren && ((e as MouseEventArgs).X < (Tree.TreeLevelWidth * (Tree.FocusedNode.Level + 2)))) {
          return;
        }

        HostForm.DialogResult = DialogResult.OK;
        HostForm.Close();
      }
    }

    /// <summary>
    /// Ignored while loading; otherwise refreshes the controls, keeps the selection to the focused
    /// node, and passes its Tag to OnSelect.
    /// </summary>
    private void treeList_FocusedNodeChanged(object sender,
        FocusedNodeChangedEventArgs e) {
      if (IsLoading || IsDisposed) {
        return;
      }

      SetControls();
      SenderOnly handler = OnSelect;
      if (handler == null) {
        return;
      }

      try {
        if (Visible && (Tree.Selection != null) &&
            (Tree.Selection.Count > 1)) {
          Tree.Selection.Clear();
        }

        if ((Tree.Selection != null) && (e.Node != null)) {
          Tree.Selection.Add(e.Node);
        }
      } catch { }

      object arg = (Tree.FocusedNode == null ? null : Tree.FocusedNode.Tag);
      handler(arg);
    }

    /// <summary>
    /// In check mode with CheckByFocus, a click on the row text toggles the node; clicks left of
    /// TreeLevelWidth * (Level + 2) fall on the indent or check box area and are left to the tree.
    /// Exceptions are swallowed.
    /// </summary>
    private void treeList_Click(object sender, EventArgs e) {
      try {
        if (this.CheckMode && this.CheckByFocus) {
          MouseEventArgs ex = e as MouseEventArgs;
          if (ex == null) {
            return;
          }

          RowInfo info = Tree.ViewInfo.GetRowInfoByPoint(ex.Location);
          if (info == null) {
            return;
          }

          TreeListNode node = info.Node;
          if (ex.Location.X < (Tree.TreeLevelWidth * (node.Level + 2))) {
            return;
          }

          if (_checkOnSelect) {
            node.Checked = !node.Checked;
          }

          Check(node);
          if (OnCheck != null) {
            OnCheck(node);
          }
        }
      } catch { }
    }

    /// <summary>
    /// Snapshots the current checks into before_result before rebuilding, so CreateNode can keep
    /// them checked and visible under the new filter; reading Result also rewrites the INI section.
    /// </summary>
    private void searchTextEdit_TextChanged(object sender, EventArgs e) {
      if (IsDisposed) {
        return;
      }

      before_result.Clear();
      foreach (object result_item in this.Result) {
        before_result.Add(result_item.ToString());
      }

      Reload(this.Result);
    }

    /// <summary>
    /// Arrows move focus through the tree without leaving the search box, Space toggles the focused
    /// node, Return raises OnItemDoubleClick, and any other key clears focus.
    /// </summary>
    private void searchTextEdit_KeyDown(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.Down) {
        Down(); e.Handled = true; return;
      } else if (e.KeyCode == Keys.Up) {
        Up(); e.Handled = true; return;
      } else if ((e.KeyCode == Keys.Space) &&
                 (Tree.FocusedNode != null)) {
        Tree.FocusedNode.Checked = !Tree.FocusedNode.Checked;
        SetControls();
        e.Handled = true;
        return;
      } else if (e.KeyCode == Keys.Return) {
        if (OnItemDoubleClick != null) {
          OnItemDoubleClick(FocusedValue as Item);
        }

        return;
      } else {
        Tree.FocusedNode = null;
      }
    }

    /// <summary>
    /// Keeps the hint column at half the control width, e.g. 150 pixels at 300.
    /// </summary>
    private void treeList_SizeChanged(object sender, EventArgs e) {
      if (ExtendedMode) {
        Tree.Columns[1].Width = this.Width - (this.Width / 2);
        SetControls();
      }
    }

    /// <summary>
    /// Wrapped in the update pair so SetControls runs once afterwards.
    /// </summary>
    private void CheckBoxControl_OnActivateControl(QualenixForm host_horm) {
      BeginUpdate();
      try {
        UpdateServicePanel(BtnPanel, DockStyle.Fill);
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// Reads the large-icon setting again each time the control is shown, so a changed setting
    /// takes effect.
    /// </summary>
    private void CheckBoxControl_VisibleChanged(object sender, EventArgs e) {
      if (!Visible) {
        return;
      }

	  Tree.SelectImageList = Tree.StateImageList = (Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList);
      BeginUpdate();
      try {
        if (searchPanel.Visible) {
          this.searchTextEdit.Focus();
        }
      } finally {
        EndUpdate();
      }
    }

    /// <summary>
    /// In check mode the designer entries stay; otherwise the menu is rebuilt from the focused
    /// Item, and opening is cancelled when it yields no entries.
    /// </summary>
    private void contextMenuStrip_Opening(object sender, CancelEventArgs e) {
      if (CheckMode) {
        return;
      }

      qualenix.Services.Visual.ClearAndDispose(this.contextMenuStrip.Items);
      contextMenuStrip.Items.Clear();
      Item item = this.FocusedValue as Item;
      if (item == null) {
        return;
      }

      Menus.CreateMenuItems(contextMenuStrip.Items, item, item);
      if (e != null) {
        e.Cancel = contextMenuStrip.Items.Count == 0;
      }
    }

    /// <summary>
    /// The tree's own node dragging is turned off and a WinForms drag of the node's Tag starts
    /// instead; group nodes without a Tag do not drag.
    /// </summary>
    private void treeList_BeforeDragNode(object sender, BeforeDragNodeEventArgs e) {
      try {
        e.CanDrag = false;
        object data = e.Node.Tag;
        if (data == null) {
          return;
        }

        this.Tree.DoDragDrop(data, DragDropEffects.All);
      } catch { }
    }

    /// <summary>
    /// Drag event coordinates are in screen space, so they are converted to tree client coordinates
    /// before hit-testing.
    /// </summary>
    private RowInfo GetRowInfoByPoint(int x, int y) {
      return this.Tree.ViewInfo.GetRowInfoByPoint(this.Tree.PointToClient(new System.Drawing.Point(x, y)));
    }

    /// <summary>
    /// A drop is allowed on empty space or on a row holding an Item.
    /// </summary>
    private void treeList_DragOver(object sender, DragEventArgs e) {
      RowInfo ri = GetRowInfoByPoint(e.X, e.Y);
      e.Effect = ((ri == null) || (ri.Node.Tag is Item)) ? DragDropEffects.All :
                 DragDropEffects.None;
    }

    /// <summary>
    /// For each data format holding an Object, a drop on empty space detaches it from its parent
    /// and a drop on an Object makes it that object's child; each needs confirmation and is saved
    /// at once. A drop on the dragged object's own child is skipped.
    /// </summary>
    private void treeList_DragDrop(object sender, DragEventArgs e) {
      if (e.Effect == DragDropEffects.None) {
        return;
      }

      Item dest = null;
      RowInfo ri = GetRowInfoByPoint(e.X, e.Y);
      if (ri != null) {
        dest = ri.Node.Tag as Item;
      }

      foreach (string format in e.Data.GetFormats()) {
        object data = e.Data.GetData(format);
        Object child = data as Object;
        if (child != null) {
          Object parent = dest as Object;
          if (dest == null) {
            if (child.Parent != null) {
              if (!Dialog.Confirm("Вынести '" + child.Label + "' из под родителя '" + child.Parent.Label +
                                  "'?")) {
                continue;
              }

              child.setParent(null);
              child.Save();
            }
          } else if (parent != null) {
            string message = "Сделать '" + child.Label + "' дочерним от '" + dest.Label + "'?";
            if ((parent.Parent == data) || !Dialog.Confirm(message)) {
              continue;
            }

            child.setParent(parent); child.Save();
          }

          e.Effect = DragDropEffects.Move;
        }
      }
    }

    private void searchTextEdit_KeyPress(object sender, KeyPressEventArgs e) {
      if ((e.KeyChar == ' ') && (Tree.FocusedNode != null)) {
        e.Handled = true;
      }
    }

    /// <summary>
    /// A left press focuses the row under the cursor at once, or clears focus on empty space.
    /// </summary>
    private void treeList_MouseDown(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.Left) {
        this.Tree.Focus();
        DevExpress.XtraTreeList.ViewInfo.RowInfo ri = this.Tree.ViewInfo.GetRowInfoByPoint(new Point(e.X, e.Y));
        Tree.FocusedNode = ri == null ? null : ri.Node;
      }
    }

    /// <summary>
    /// Untagged group nodes get a gray horizontal dash instead of a check box.
    /// </summary>
    private void treeList_CustomDrawNodeCheckBox(object sender, CustomDrawNodeCheckBoxEventArgs e) {
      if (e.Node.Tag == null) {
        var p = new System.Drawing.Pen(Utils.getSolidBrush(Color.Gray));
        int l = e.Bounds.Left + 2, t = e.Bounds.Top + (e.Bounds.Height / 2);
        int r = e.Bounds.Right - 2;
        e.Graphics.DrawLine(p, l, t, r, t);
        e.Handled = true;
        p.Dispose();
      }
    }

    private void treeList_KeyDown(object sender, KeyEventArgs e) {
      if ((e.KeyCode == Keys.Return) && (OnItemDoubleClick != null)) {
        OnItemDoubleClick(FocusedValue as Item);
      }
    }

    /// <summary>
    /// Builds a breadcrumb of the top visible row's ancestors; with ancestors A then B it shows
    /// "A/B:".
    /// </summary>
    private void Tree_TopVisibleNodeIndexChanged(object sender, EventArgs e) {
      labelLocation.Text = " ";
      TreeListNode top = Tree.GetNodeByVisibleIndex(Tree.TopVisibleNodeIndex);
      TreeListNode pnode = top == null ? null : top.ParentNode;
      while (pnode != null) {
        labelLocation.Text = labelLocation.Text == " " ? pnode.GetDisplayText(0) + ":" : pnode.GetDisplayText(0) + "/" + labelLocation.Text;
        pnode = pnode.ParentNode;
      }
    }

    /// <summary>
    /// Orders two Item rows by SortIndex, lower first when ascending; with equal indexes or
    /// non-Item rows e.Result is left unchanged.
    /// </summary>
    private void Tree_CustomColumnSort(object sender, CustomColumnSortEventArgs e) {
      var first = e.Node1.GetValue(0) as Item;
      var second = e.Node2.GetValue(0) as Item;
      if ((first == null) || (second == null)) {
        return;
      }

      if (first.SortIndex == second.SortIndex) {
        return;
      } else if (first.SortIndex < second.SortIndex) {
        e.Result = (e.SortOrder == System.Windows.Forms.SortOrder.Ascending) ? -1 : 1;
      } else {
        e.Result = (e.SortOrder == System.Windows.Forms.SortOrder.Ascending) ? 1 : -1;
      }
    }

    /// <summary>
    /// Returns early if already disposed; errors during pre-base cleanup are swallowed so base
    /// disposal still runs.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (this.IsDisposed) {
        return;
      }

      if (disposing) {
        try {
          qualenix.Services.Visual.ClearBeforeBase(this);
          if (_ini != null) {
            _ini.Dispose(); _ini = null;
          }
        } catch { }
      }

      base.Dispose(disposing);
      if (disposing) {
        qualenix.Services.Visual.ClearAfterBase(this);
        if (components != null) {
          components.Dispose();
        }
      }
    }

    /// <summary>
    /// Builds the child controls and wires every tree, button, search box and menu handler used
    /// above, including the scroll handler that HeaderVisible later adds or removes.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckBoxControl));
      this.BtnPanel = new DevExpress.XtraEditors.PanelControl();
      this.statusLabel = new DevExpress.XtraEditors.LabelControl();
      this.tbInvert = new DevExpress.XtraEditors.SimpleButton();
      this.splitButtonPanel2 = new DevExpress.XtraEditors.PanelControl();
      this.btNotAll = new DevExpress.XtraEditors.SimpleButton();
      this.splitButtonPanel1 = new DevExpress.XtraEditors.PanelControl();
      this.btAll = new DevExpress.XtraEditors.SimpleButton();
      this.Tree = new DevExpress.XtraTreeList.TreeList();
      this.treeListColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
      this.searchPanel = new DevExpress.XtraEditors.PanelControl();
      this.searchTextEdit = new DevExpress.XtraEditors.TextEdit();
      this.searchLabel = new DevExpress.XtraEditors.LabelControl();
      this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.выбратьВсеToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.очиститьВсеToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.инвертироватьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.labelLocation = new DevExpress.XtraEditors.LabelControl();
      ((System.ComponentModel.ISupportInitialize)(this.BtnPanel)).BeginInit();
      this.BtnPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitButtonPanel2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.splitButtonPanel1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.Tree)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.searchPanel)).BeginInit();
      this.searchPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.searchTextEdit.Properties)).BeginInit();
      this.contextMenuStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // BtnPanel
      // 
      this.BtnPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.BtnPanel.Controls.Add(this.statusLabel);
      this.BtnPanel.Controls.Add(this.tbInvert);
      this.BtnPanel.Controls.Add(this.splitButtonPanel2);
      this.BtnPanel.Controls.Add(this.btNotAll);
      this.BtnPanel.Controls.Add(this.splitButtonPanel1);
      this.BtnPanel.Controls.Add(this.btAll);
      this.BtnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.BtnPanel.Location = new System.Drawing.Point(5, 172);
      this.BtnPanel.LookAndFeel.SkinName = "Caramel";
      this.BtnPanel.Name = "BtnPanel";
      this.BtnPanel.Padding = new System.Windows.Forms.Padding(0, 0, 7, 0);
      this.BtnPanel.Size = new System.Drawing.Size(295, 30);
      this.BtnPanel.TabIndex = 1;
      // 
      // statusLabel
      // 
      this.statusLabel.AllowHtmlString = true;
      this.statusLabel.Location = new System.Drawing.Point(110, 9);
      this.statusLabel.Name = "statusLabel";
      this.statusLabel.Size = new System.Drawing.Size(28, 13);
      this.statusLabel.TabIndex = 6;
      this.statusLabel.Text = "label2";
      // 
      // tbInvert
      // 
      this.tbInvert.Dock = System.Windows.Forms.DockStyle.Left;
      this.tbInvert.Image = ((System.Drawing.Image)(resources.GetObject("tbInvert.Image")));
      this.tbInvert.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
      this.tbInvert.Location = new System.Drawing.Point(64, 0);
      this.tbInvert.Name = "tbInvert";
      this.tbInvert.Size = new System.Drawing.Size(31, 30);
      this.tbInvert.TabIndex = 3;
      this.tbInvert.TabStop = true;
      this.tbInvert.ToolTip = "Инвертировать";
      this.tbInvert.Click += new System.EventHandler(this.tbInvert_Click);
      this.tbInvert.Resize += new System.EventHandler(this.btAll_Resize);
      // 
      // splitButtonPanel2
      // 
      this.splitButtonPanel2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.splitButtonPanel2.Dock = System.Windows.Forms.DockStyle.Left;
      this.splitButtonPanel2.Location = new System.Drawing.Point(61, 0);
      this.splitButtonPanel2.Name = "splitButtonPanel2";
      this.splitButtonPanel2.Size = new System.Drawing.Size(3, 30);
      this.splitButtonPanel2.TabIndex = 4;
      // 
      // btNotAll
      // 
      this.btNotAll.Dock = System.Windows.Forms.DockStyle.Left;
      this.btNotAll.Image = ((System.Drawing.Image)(resources.GetObject("btNotAll.Image")));
      this.btNotAll.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
      this.btNotAll.Location = new System.Drawing.Point(30, 0);
      this.btNotAll.Name = "btNotAll";
      this.btNotAll.Size = new System.Drawing.Size(31, 30);
      this.btNotAll.TabIndex = 1;
      this.btNotAll.TabStop = true;
      this.btNotAll.ToolTip = "Очистить все";
      this.btNotAll.Click += new System.EventHandler(this.btNotAll_Click);
      this.btNotAll.Resize += new System.EventHandler(this.btAll_Resize);
      // 
      // splitButtonPanel1
      // 
      this.splitButtonPanel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.splitButtonPanel1.Dock = System.Windows.Forms.DockStyle.Left;
      this.splitButtonPanel1.Location = new System.Drawing.Point(27, 0);
      this.splitButtonPanel1.Name = "splitButtonPanel1";
      this.splitButtonPanel1.Size = new System.Drawing.Size(3, 30);
      this.splitButtonPanel1.TabIndex = 2;
      // 
      // btAll
      // 
      this.btAll.Dock = System.Windows.Forms.DockStyle.Left;
      this.btAll.Image = ((System.Drawing.Image)(resources.GetObject("btAll.Image")));
      this.btAll.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
      this.btAll.Location = new System.Drawing.Point(0, 0);
      this.btAll.Name = "btAll";
      this.btAll.Size = new System.Drawing.Size(27, 30);
      this.btAll.TabIndex = 0;
      this.btAll.TabStop = true;
      this.btAll.ToolTip = "Выбрать все";
      this.btAll.Click += new System.EventHandler(this.btAll_Click);
      this.btAll.Resize += new System.EventHandler(this.btAll_Resize);
      // 
      // Tree
      // 
      this.Tree.AllowDrop = true;
      this.Tree.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.Tree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn});
      this.Tree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Tree.Location = new System.Drawing.Point(5, 52);
      this.Tree.Name = "Tree";
      this.Tree.OptionsBehavior.AllowExpandOnDblClick = false;
      this.Tree.OptionsBehavior.AllowIndeterminateCheckState = true;
      this.Tree.OptionsBehavior.AllowRecursiveNodeChecking = true;
      this.Tree.OptionsDragAndDrop.DragNodesMode = DevExpress.XtraTreeList.DragNodesMode.Multiple;
      this.Tree.OptionsBehavior.Editable = false;
      this.Tree.OptionsBehavior.SmartMouseHover = false;
      this.Tree.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.Tree.OptionsView.ExpandButtonCentered = false;
      this.Tree.OptionsView.ShowCheckBoxes = true;
      this.Tree.OptionsView.ShowColumns = false;
      this.Tree.OptionsView.FocusRectStyle = DevExpress.XtraTreeList.DrawFocusRectStyle.None;
      this.Tree.OptionsView.ShowHorzLines = false;
      this.Tree.OptionsView.ShowIndentAsRowStyle = true;
      this.Tree.OptionsView.ShowIndicator = false;
      this.Tree.OptionsView.ShowRoot = false;
      this.Tree.OptionsView.ShowVertLines = false;
      this.Tree.Padding = new System.Windows.Forms.Padding(4);
      this.Tree.Size = new System.Drawing.Size(295, 120);
      this.Tree.TabIndex = 3;
      this.Tree.TopVisibleNodeIndexChanged += new System.EventHandler(this.Tree_TopVisibleNodeIndexChanged);
      this.Tree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseDown);
      this.Tree.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.treeList_CustomDrawNodeCell);
      this.Tree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeList_KeyDown);
      this.Tree.DragOver += new System.Windows.Forms.DragEventHandler(this.treeList_DragOver);
      this.Tree.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList_FocusedNodeChanged);
      this.Tree.BeforeDragNode += new DevExpress.XtraTreeList.BeforeDragNodeEventHandler(this.treeList_BeforeDragNode);
      this.Tree.SizeChanged += new System.EventHandler(this.treeList_SizeChanged);
      this.Tree.DoubleClick += new System.EventHandler(this.treeList_DoubleClick);
      this.Tree.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeList_DragDrop);
      this.Tree.CustomDrawNodeCheckBox += new DevExpress.XtraTreeList.CustomDrawNodeCheckBoxEventHandler(this.treeList_CustomDrawNodeCheckBox);
      this.Tree.Click += new System.EventHandler(this.treeList_Click);
      this.Tree.AfterCheckNode += new DevExpress.XtraTreeList.NodeEventHandler(this.treeList_AfterCheckNode);
      this.Tree.CustomColumnSort += new DevExpress.XtraTreeList.CustomColumnSortEventHandler(this.Tree_CustomColumnSort);
      // 
      // treeListColumn
      // 
      this.treeListColumn.Caption = "treeListColumn1";
      this.treeListColumn.FieldName = "treeListColumn";
      this.treeListColumn.MinWidth = 32;
      this.treeListColumn.Name = "treeListColumn";
      this.treeListColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
      this.treeListColumn.SortOrder = System.Windows.Forms.SortOrder.Ascending;
      this.treeListColumn.Visible = true;
      this.treeListColumn.VisibleIndex = 0;
      this.treeListColumn.Width = 91;
      // 
      // searchPanel
      // 
      this.searchPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.searchPanel.Controls.Add(this.searchTextEdit);
      this.searchPanel.Controls.Add(this.searchLabel);
      this.searchPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.searchPanel.Location = new System.Drawing.Point(5, 0);
      this.searchPanel.Name = "searchPanel";
      this.searchPanel.Padding = new System.Windows.Forms.Padding(5);
      this.searchPanel.Size = new System.Drawing.Size(295, 30);
      this.searchPanel.TabIndex = 6;
      // 
      // searchTextEdit
      // 
      this.searchTextEdit.Dock = System.Windows.Forms.DockStyle.Fill;
      this.searchTextEdit.Location = new System.Drawing.Point(45, 5);
      this.searchTextEdit.Name = "searchTextEdit";
      this.searchTextEdit.Properties.EditValueChangedDelay = 300;
      this.searchTextEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
      this.searchTextEdit.Size = new System.Drawing.Size(245, 20);
      this.searchTextEdit.TabIndex = 1;
      this.searchTextEdit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.searchTextEdit_KeyPress);
      this.searchTextEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.searchTextEdit_KeyDown);
      this.searchTextEdit.TextChanged += new System.EventHandler(this.searchTextEdit_TextChanged);
      // 
      // searchLabel
      // 
      this.searchLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
      this.searchLabel.Dock = System.Windows.Forms.DockStyle.Left;
      this.searchLabel.Location = new System.Drawing.Point(5, 5);
      this.searchLabel.Name = "searchLabel";
      this.searchLabel.Size = new System.Drawing.Size(40, 20);
      this.searchLabel.TabIndex = 0;
      this.searchLabel.Text = "Найти";
      // 
      // contextMenuStrip
      // 
      this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.выбратьВсеToolStripMenuItem,
            this.очиститьВсеToolStripMenuItem,
            this.инвертироватьToolStripMenuItem});
      this.contextMenuStrip.Name = "contextMenuStrip1";
      this.contextMenuStrip.Size = new System.Drawing.Size(196, 70);
      this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
      // 
      // выбратьВсеToolStripMenuItem
      // 
      this.выбратьВсеToolStripMenuItem.Name = "выбратьВсеToolStripMenuItem";
      this.выбратьВсеToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
      this.выбратьВсеToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
      this.выбратьВсеToolStripMenuItem.Text = "Выбрать все";
      this.выбратьВсеToolStripMenuItem.Click += new System.EventHandler(this.btAll_Click);
      // 
      // очиститьВсеToolStripMenuItem
      // 
      this.очиститьВсеToolStripMenuItem.Name = "очиститьВсеToolStripMenuItem";
      this.очиститьВсеToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
      this.очиститьВсеToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
      this.очиститьВсеToolStripMenuItem.Text = "Очистить все";
      this.очиститьВсеToolStripMenuItem.Click += new System.EventHandler(this.btNotAll_Click);
      // 
      // инвертироватьToolStripMenuItem
      // 
      this.инвертироватьToolStripMenuItem.Name = "инвертироватьToolStripMenuItem";
      this.инвертироватьToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
      this.инвертироватьToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
      this.инвертироватьToolStripMenuItem.Text = "Инвертировать";
      this.инвертироватьToolStripMenuItem.Click += new System.EventHandler(this.tbInvert_Click);
      // 
      // labelLocation
      // 
      this.labelLocation.Appearance.BackColor = System.Drawing.Color.White;
      this.labelLocation.Appearance.Font = new System.Drawing.Font("Tahoma", 10F, (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline));
      this.labelLocation.Appearance.ForeColor = System.Drawing.Color.Gray;
      this.labelLocation.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
      this.labelLocation.Dock = System.Windows.Forms.DockStyle.Top;
      this.labelLocation.Location = new System.Drawing.Point(5, 30);
      this.labelLocation.Name = "labelLocation";
      this.labelLocation.Padding = new System.Windows.Forms.Padding(3);
      this.labelLocation.Size = new System.Drawing.Size(295, 22);
      this.labelLocation.TabIndex = 7;
      this.labelLocation.Text = " ";
      // 
      // CheckBoxControl
      // 
      this.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.Appearance.Options.UseBackColor = true;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ContextMenuStrip = this.contextMenuStrip;
      this.Controls.Add(this.Tree);
      this.Controls.Add(this.BtnPanel);
      this.Controls.Add(this.labelLocation);
      this.Controls.Add(this.searchPanel);
      this.LookAndFeel.SkinName = "Caramel";
      this.LookAndFeel.UseDefaultLookAndFeel = false;
      this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.Name = "CheckBoxControl";
      this.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
      this.Size = new System.Drawing.Size(300, 202);
      this.VisibleChanged += new System.EventHandler(this.CheckBoxControl_VisibleChanged);
      this.OnActivateControl += new ActivateControlEvent(this.CheckBoxControl_OnActivateControl);
      ((System.ComponentModel.ISupportInitialize)(this.BtnPanel)).EndInit();
      this.BtnPanel.ResumeLayout(false);
      this.BtnPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitButtonPanel2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.splitButtonPanel1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.Tree)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.searchPanel)).EndInit();
      this.searchPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.searchTextEdit.Properties)).EndInit();
      this.contextMenuStrip.ResumeLayout(false);
      this.ResumeLayout(false);
    }

  }
}
