/*
 * Shows an item and its chain of owners as an expandable tree, with a property grid beside it. On
 * load, one root row is added for each item from the view context up through its owners, and each
 * row gets an empty placeholder child so its expand button appears. Expanding a row throws away
 * its children and rebuilds them from the item's current data. The parent row and the support-host
 * row carry their own Item and placeholder, so they can be expanded in turn. Focusing a row passes
 * its Tag to the property grid, and a test button opens a window with a graph of the current class
 * and an SQL schema tab.
 */
namespace qualenix.Visual.Controls.Service {
    using DevExpress.Utils.Drawing;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Columns;
    using DevExpress.XtraTreeList.Nodes;
    using cyroVel.Controls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    public class InfoControl : QualenixControl {
        /// <summary>
        /// Builds the graph model for the test window from the owner, parent and type relations of
        /// one item.
        /// </summary>
        internal class Master {
            /// <summary>
            /// Collects owner chains for the target, for each chain member's Parent and for each
            /// Class member's TypeClass, and turns every collected item into a node. It then draws
            /// green "type" and blue "parent" links between nodes that both exist, and highlights
            /// the target's node.
            /// </summary>
            internal static GraphControl createInheritModel(Item target) {
                GraphControl graphControl = new GraphControl();
                graphControl.Dock = DockStyle.Fill;
                GraphNode root = graphControl.Root;

                List<Item> itemList = new List<Item>();
                // The target's own chain, ordered from the topmost owner down to the target, is
                // the backbone the other chains attach to.
                List<Item> vectors = getOwnerVector(target);
                itemList.AddRange(vectors);
                // Maps a chain member to its Parent; each pair later becomes a blue "parent" link,
                // and the Parent's owner chain is added so that both ends can get nodes.
                Dictionary<Item, Item> dictionary = new Dictionary<Item, Item>();
                foreach (Item item in vectors) {
                    if (item.Parent != null) {
                        dictionary.Add(item, item.Parent);
                        itemList.AddRange(getOwnerVector(item.Parent));
                    }
                }
                // Maps a Class chain member to its TypeClass for the green "type" links, again
                // pulling in the type's owner chain.
                Dictionary<Item, Item> dictionary2 = new Dictionary<Item, Item>();
                foreach (Item item2 in vectors) {
                    Class class2;
                    if ((item2 is Class) && ((class2 = (item2 as Class).TypeClass) != null)) {
                        dictionary2.Add(item2, class2);
                        itemList.AddRange(getOwnerVector(class2));
                    }
                }
                List<GraphLink> links = new List<GraphLink>();
                // Nodes must exist before any link is made, because links are resolved through
                // getNodeByEmbed and a pair is silently dropped when either end has no node.
                appendVectorsTo(root, itemList, links);
                root.getNodeByEmbed(target);
                root.getNodeByEmbed((target as Class).TypeClass);
                foreach (KeyValuePair<Item, Item> pair in dictionary2) {
                    GraphNode nodeByEmbed = root.getNodeByEmbed(pair.Key);
                    GraphNode node = root.getNodeByEmbed(pair.Value);
                    if ((nodeByEmbed != null) && (node != null)) {
                        GraphLink link = new GraphLink(nodeByEmbed, node, "type", null, null, new GraphLink.ArrowCap(), Color.Green);
                        graphControl.Root.addLink(link);
                    }
                }
                foreach (KeyValuePair<Item, Item> pair2 in dictionary) {
                    GraphNode node3 = root.getNodeByEmbed(pair2.Key);
                    GraphNode node4 = root.getNodeByEmbed(pair2.Value);
                    if ((node3 != null) && (node4 != null)) {
                        GraphLink link2 = new GraphLink(node3, node4, "parent", null, null, new GraphLink.ArrowCap(), Color.Blue);
                        graphControl.Root.addLink(link2);
                    }
                }
                foreach (GraphLink link3 in links) {
                    graphControl.Root.addLink(link3);
                }
                graphControl.HighlihtNode = root.getNodeByEmbed(target);
                return graphControl;
            }

            /// <summary>
            /// Walks Owner links upward and inserts at the front, so the list runs from the top
            /// owner to the target. For example, method M owned by class C, which is owned by
            /// partition P, gives [P, C, M], and a target with no owner gives a one-item list.
            /// </summary>
            private static List<Item> getOwnerVector(Item target) {
                List<Item> list = new List<Item>();
                for (Item item = target; item != null; item = item.Owner) {
                    list.Insert(0, item);
                }
                return list;
            }

            /// <summary>
            /// The node keeps the item in Embed, which is how getNodeByEmbed later finds it.
            /// </summary>
            private static GraphNode createNodeFromItem(Item item) {
                return new AutoArragedGraphNode(Images.GetImage(item.ImageIndex), item.Label, getColorByItem(item)) { Embed = item };
            }

            /// <summary>
            /// Picks a fill colour by item type; any type not listed falls back to WhiteSmoke.
            /// </summary>
            private static Color getColorByItem(Item item) {
                switch (item.ItemType) {
                    case (ItemType.Partition):
                        return Color.FromArgb(0xe9, 0x73, 0xec);

                    case (ItemType.Enum):
                        return Color.FromArgb(240, 240, 0x72);

                    case (ItemType.Form):
                        return Color.GreenYellow;

                    case (ItemType.Class):
                        return Color.BlueViolet;

                    case (ItemType.Class_Type):
                        return Color.Orange;

                    case (ItemType.Method):
                        return Color.PaleGreen;
                }
                return Color.WhiteSmoke;
            }

            /// <summary>
            /// Adds one action that shows the icon and label for the item's type, and starts the
            /// node expanded.
            /// </summary>
            private static GraphNode createClassNodeFromItem(Item item) {
                GraphNode node = createNodeFromItem(item);
                node.addAction(new GraphAction(Images.GetImage(Types.getIcon(item.ItemType)), null, Types.getLabel(item.ItemType)));
                node.Expanded = true;
                return node;
            }

            /// <summary>
            /// The items are added to an ItemList built with UniqueType.Path and placed in that
            /// list's order. Each item is attached under the node embedding its Owner, or under the
            /// graph root when no such node exists. Because chains run root-first, an owner's node
            /// is normally created before its children look for it.
            /// </summary>
            private static GraphNode appendVectorsTo(GraphNode root, List<Item> vectors, List<GraphLink> links) {
                ItemList list = new ItemList(UniqueType.Path);
                foreach (Item item in vectors) {
                    list.Add(item);
                }
                foreach (Item item2 in list) {
                    GraphNode node = root.getNodeByEmbed(item2.Owner);
                    GraphNode node2 = createClassNodeFromItem(item2);
                    GraphNode node3 = (node == null) ? root : node;
                    node3.addNode(node2);
                }
                return root;
            }
        }

        private IContainer components;
        private TreeList treeList;
        private TreeListColumn colParam;
        private TreeListColumn colValue;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
        private DevExpress.XtraVerticalGrid.PropertyGridControl propertyGridControl;
        private DevExpress.XtraEditors.PanelControl pnlTest;
        private DevExpress.XtraEditors.SimpleButton btnTest;

        /// <summary>
        /// When the context is a QualenixItem, its ContextId is appended in brackets, for example
        /// "Title [42]".
        /// </summary>
        public override string Text {
            // A null view context, or one that is not a QualenixItem, leaves the text unchanged.
            get {
                if (ViewContext == null) {
                    return base.Text;
                }
                QualenixItem viewContext = ViewContext as QualenixItem;
                if (viewContext != null) {
                    string format = "{0} [{1}]";
                    object[] args = { base.Text, viewContext.ContextId };
                    return string.Format(format, args);
                }
                return base.Text;
            }
            set { 
                base.Text = value;

            }
        }

        public override Item RunContext {
            // Exposes the focused row's item only when its access level is Admin; description rows
            // have no Item tag and give null.
            get {
                if (treeList.FocusedNode == null) {
                    return null;
                }
                Item tag = treeList.FocusedNode.Tag as Item;
                if ((tag != null) && (tag.AccessLevel == AccessLevel.Admin)) {
                    return tag;
                }
                return null;
            }
        }

        public override bool Save_Visible {
            get { return false; }
        }

        public override bool Save_Enabled {
            // Save_Visible is always false, so && short-circuits and RunContext.IsChanged is never
            // read, even when RunContext is null.
            get { return (Save_Visible && RunContext.IsChanged); }
        }

        /// <summary>
        /// Column headers are hidden because item rows are painted across both columns by the
        /// custom draw handler. The settings flag checked here chooses between the 32-pixel and the
        /// normal image list.
        /// </summary>
        public InfoControl() {
            this.InitializeComponent();
            treeList.OptionsView.ShowColumns = false;
            treeList.SelectImageList = Common.CheckParam("Вид/Крупные иконки в проводнике") ? Images.ImageList32 : Images.ImageList;
        }

        public InfoControl(Item item) : this() {
            this.ViewContext = item;
        }

        /// <summary>
        /// Saves only an Item stored in the tree's own Tag, not the focused row's item; with no
        /// such Item nothing happens.
        /// </summary>
        public override void Save() {
            if (treeList == null) {
                return;
            }
            Item tag = treeList.Tag as Item;
            if (tag != null) {
                tag.Save();
            }
        }

        /// <summary>
        /// Fills an item row with its detail rows. Rows that hold an Item get a null placeholder
        /// child so they stay expandable, while value rows from CreateNode have no Tag and no
        /// children. Fields with empty values are skipped by CreateNode.
        /// </summary>
        private TreeListNode CreateItemDescription(TreeListNode node) {
            Item item = node.Tag as Item;
            if(item.Parent!=null) {
                // The parent row is tagged with the parent Item, so expanding it runs this method
                // again for the parent.
                TreeListNode text = treeList.AppendNode(item.Parent, node);
                text.SetValue(0, "parent: " + item.Parent.Label + " (" + item.Parent.AccessLevel.ToString() + ")");
                text.ImageIndex = text.SelectImageIndex = item.Parent.ImageIndex;
                text.Tag = item.Parent;
                TreeListNode node2 = treeList.AppendNode(null, text);
            }
            // Only QualenixItem carries a ContextId.
            if(item is QualenixItem) {
                this.CreateNode("ContextId",(item as QualenixItem).ContextId,Icons.None,node);
                
            }
            this.CreateNode("Type", item.TypeLabel, Icons.None, node);
            this.CreateNode("Name", item.Name, Icons.None, node);
            this.CreateNode("Label", item.Label, Icons.None, node);            
            this.CreateNode("Id", item.Id, Icons.None, node);
            this.CreateNode("FullId", item.FullId, Icons.None, node);
            this.CreateNode("FullLabel", item.FullLabel, Icons.None, node);            
            
            // RestAPI is listed for every item; WebId only for Class and Object, with version and
            // method count added for classes.
            this.CreateNode("RestAPI", item.RestAPI , Icons.NetworkProtocol, node);
            if(item is Class) {
                this.CreateNode("WebId", item.WebId, Icons.NetworkProtocol, node);
                this.CreateNode("Version", (item as Class).Version, Icons.None, node);
                this.CreateNode("Methods",item.Methods.Count.ToString(),Icons.Functions,node);
            } else if(item is Object) {
                this.CreateNode("WebId", item.WebId, Icons.NetworkProtocol, node);
            }

                          

            Host host = item as Host;
            if (host != null) {
                // The application directory is reset before its files are read, and both GetFile
                // and the mask searches below follow that call.
                host.AppDir.Reset();
                File file4 = host.AppDir.GetFile("qualenixLib.dll");
                if (file4 != null) {
                    
                    this.CreateNode("qualenixLib.dll", file4.Version + " (" + file4.DateUpdate.ToString() + ")", Icons.DLL, node);
                }
                this.CreateNode("IP", host.IP, Icons.None, node);
                // Only files that report a non-empty Version are listed, so the CreateNode result
                // used here is never null.
                foreach (File file in host.AppDir.FindFilesByMask("*qualenix*")) {
                    if (!string.IsNullOrEmpty(file.Version)) {
                        TreeListNode node4 = this.CreateNode(file.Name, file.Version, Icons.None, node);                        
                        node4.ImageIndex = node4.SelectImageIndex = file.ImageIndex;                        
                    }
                }
                foreach (File file2 in host.AppDir.FindFilesByMask("fastxmlparser*")) {
                    if (!string.IsNullOrEmpty(file2.Version)) {
                        TreeListNode node5 = this.CreateNode(file2.Name, file2.Version, Icons.None, node);                        
                        node5.ImageIndex = node5.SelectImageIndex = file2.ImageIndex;                        
                    }
                }
                // The support host gets an expandable row like the parent row, so its own details
                // load on demand.
                Host supportHost = host.SupportHost;
                if (supportHost != null) {                    
                    TreeListNode node6 = treeList.AppendNode(supportHost, node);
                    node6.SetValue(0, "Support: " + supportHost.Label + " (" + supportHost.AccessLevel.ToString() + ")");
                    node6.ImageIndex = node6.SelectImageIndex = supportHost.ImageIndex;
                    node6.Tag = supportHost;
                    TreeListNode node7 = treeList.AppendNode(null, node6);
                }
            }
            StructureItem item2 = item as StructureItem;
            if (item2 == null) {
                return node;
            }
            // Only structure items reach this point; an empty document ends the method without
            // count rows.
            using (xmlDocument document = new xmlDocument()) {
                string qXML = item2.ConfigXML;
                document.LoadXML(qXML);
                if (document.Root == null) {
                    return node;
                }
                string str2 = document.XQuery("count(./(C//C, //D[@i != '000000000000000']/C//C))");
                // XQuery returns the count as a string, so a zero count is detected by comparing
                // with "0".
                if (str2 != "0") {
                    this.CreateNode("Кол-во классов", str2, Icons.Ok, node);
                }
                str2 = document.Root.XQuery("count(.//D)");
                if (str2 != "0") {
                    this.CreateNode("Кол-во доменов", str2, Icons.Class, node);
                }
            }
            return node;
        }

        /// <summary>
        /// Appends a value row: column 0 holds the parameter name with a trailing space, since that
        /// column is right-aligned next to the value. Column 1 holds the value.
        /// </summary>
        private TreeListNode CreateNode(string param, string value, Icons icons, TreeListNode parent_node) {
            // Returns null without adding a row when a child would have an empty value; a root row
            // is still created in that case.
            if ((parent_node != null) && string.IsNullOrEmpty(value)) {
                return null;
            }
            TreeListNode node = treeList.AppendNode(value, parent_node);
            node.SetValue(0, param + " ");
            node.SetValue(1, value);
            node.SelectImageIndex = node.ImageIndex = Images.GetImageIndex(icons);
            return node;
        }

        private void OnSplitContainerControlSizeChanged(object sender, EventArgs e) {
            // Keeps the splitter at the middle, for example at 274 for a width of 548.
            this.splitContainerControl.SplitterPosition = this.splitContainerControl.Width / 2;
        }

        protected override void SetControls() {
            base.SetControls();
            // The tree is editable only while a row without a Tag is focused. Such rows are the
            // value rows, which allows the clipboard button editor to be used there.
            this.treeList.OptionsBehavior.Editable = this.IsNodeHasTag(this.treeList.FocusedNode);
            if (!base.Visible) {
                return;
            }
            this.UpdateServicePanel(this.pnlTest, DockStyle.Fill);
        }

        /// <summary>
        /// Returns true only for a non-null node whose Tag is null.
        /// </summary>
        private bool IsNodeHasTag(TreeListNode node) {
            return ((node != null) && (node.Tag == null));
        }

        /// <summary>
        /// Builds the root-row caption. For example, type label "Class", label "Orders", access
        /// level Admin and Id 42 give "class: Orders (Admin) - 42".
        /// </summary>
        private static string GetLabel(Item item) {
            StringBuilder builder = new StringBuilder(item.TypeLabel.ToLower());
            builder.Append(": ");
            builder.Append(item.Label);
            builder.Append(" (");
            builder.Append(item.AccessLevel.ToString());
            builder.Append(") - ");
            builder.Append(item.Id);
            return builder.ToString();
        }

        private void repositoryItemButtonEdit1_ButtonClick(object sender, ButtonPressedEventArgs e) {
            // Copies the focused row's value column to the clipboard without keeping it after
            // exit, retrying up to 3 times, 20 ms apart.
            Clipboard.SetDataObject(this.treeList.FocusedNode.GetValue(1), false, 3, 20);
        }

        private void OnTreeListBeforeCollapse(object sender, BeforeCollapseEventArgs e) {
        }

        /// <summary>
        /// Rows with children are the item rows. Their first cell is painted bold across the full
        /// control width, starting after the indent. For example, at level 0 with a tree level
        /// width of 18, painting starts at x = 38.
        /// </summary>
        private void OnTreeListCustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e) {
            if (e.Node.HasChildren) {
                if (e.Column.VisibleIndex == 0) {
                    int num = ((e.Node.Level + 1) * this.treeList.TreeLevelWidth) + 20;
                    RectangleF layoutRectangle = new RectangleF((float)num, e.Bounds.Top, (float)(base.Width - num), (float)(e.Bounds.Height - 1));
                    e.Graphics.FillRectangle(new SolidBrush(e.Appearance.BackColor), layoutRectangle);
                    RectangleF textRect = new RectangleF((float)num, (float)(e.Bounds.Top + 2), (float)(base.Width - num), (float)e.Bounds.Height);
                    float size = 10f;
                    // The bold font grows from 10 to 15 points when the large-font setting is on.
                    if (Common.CheckParam("Рабочий стол/Крупный шрифт")) {
                       size *= 1.5f; 
                    }
                    Font font = new Font(this.Font.FontFamily, size, FontStyle.Bold);
                    e.Graphics.DrawString((string)e.CellValue, font, new SolidBrush(e.Appearance.ForeColor), textRect);
                }
                // Default painting is suppressed for every cell of such a row, so the value cell
                // stays blank instead of overdrawing the wide caption.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilding on each expand replaces the placeholder child and shows the item's current
        /// state. The update bracket repaints the tree once after all rows are added.
        /// </summary>
        private void OnTreeListBeforeExpand(object sender, BeforeExpandEventArgs e) {
            this.treeList.BeginUpdate();
            e.Node.Nodes.Clear();
            this.CreateItemDescription(e.Node);
            this.treeList.EndUpdate();
        }

        /// <summary>
        /// SetControls runs first so that editability follows the new row. The grid is cleared
        /// before the new Tag is set, so value rows show an empty grid. The finally block ends the
        /// data update even on the early return.
        /// </summary>
        private void OnTreeListFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e) {
            try {
                this.SetControls();
                this.propertyGridControl.BeginDataUpdate();
                this.propertyGridControl.SelectedObject = null;
                this.propertyGridControl.Rows.Clear();
                if (e.Node == null) {
                    return;
                }
                this.propertyGridControl.SelectedObject = e.Node.Tag;
            } finally {
                this.propertyGridControl.EndDataUpdate();
            }
        }

        protected override void Dispose(bool disposing) {
            // Guards against disposing twice. A failure in the pre-base cleanup is swallowed so
            // that base disposal still runs.
            if (base.IsDisposed) {
                return;
            }
            if (disposing) {
                try {
                    qualenix.Services.Visual.ClearBeforeBase(this);
                } catch {
                }
            }
            base.Dispose(disposing);
            if (disposing) {
                qualenix.Services.Visual.ClearAfterBase(this);
                if (this.components != null) {
                    this.components.Dispose();
                }
            }
        }

        private void OnInfoControlLoad(object sender, EventArgs e) {
            // The first root row is the view context itself, followed by its owner, that owner's
            // owner and so on up the chain.
            for (Item item2 = base.ViewContext; item2 != null; item2 = item2.Owner) {
                TreeListNode node = treeList.AppendNode(item2, null);
                string label = GetLabel(item2);
                node.SetValue(0, label);
                node.SelectImageIndex = node.ImageIndex = item2.ImageIndex;
                node.Tag = item2;
                TreeListNode node2 = treeList.AppendNode(null, node);
            }
            // Clearing focus first makes the next assignment a real change, so FocusedNodeChanged
            // fires even if the first row was already focused.
            this.treeList.FocusedNode = null;
            this.treeList.FocusedNode = this.treeList.Nodes[0];
        }

        private void OnInfoControlVisibleChanged(object sender, EventArgs e) {
            // Rereads the icon-size setting each time the control becomes visible, so a change
            // takes effect on the next show.
            if (!base.DesignMode && base.Visible) {
                this.treeList.SelectImageList = Common.CheckParam("Вид/Крупные иконки в проводнике") ? Images.ImageList32 : Images.ImageList;
            }
        }

        /// <summary>
        /// Does nothing without a current class; otherwise shows the class graph in one tab and its
        /// SQL schema in another, in a separate window.
        /// </summary>
        private void OnTestClick(object sender, EventArgs e) {
            if (this.Class == null) {
                return;
            }
            Form form = new Form();
            TabControl control = new TabControl();
            GraphControl control2 = InfoControl.Master.createInheritModel(this.Class);
            control2.Dock = DockStyle.Fill;
            SQLShemeControl control3 = new SQLShemeControl();
            control3.TargetItem = this.Class;
            control3.Dock = DockStyle.Fill;
            cyroVel.Controls.GraphBox box = new cyroVel.Controls.GraphBox();
            box.Model = control2;
            box.Dock = DockStyle.Fill;
            TabPage page = new TabPage("Архитектура");
            page.Controls.Add(box);
            TabPage page2 = new TabPage("SQL");
            page2.Controls.Add(control3);
            control.TabPages.Add(page);
            control.TabPages.Add(page2);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            // The size of 1000 by 700 is applied after the window has been shown.
            form.Size = new Size(0x3e8, 700);
        }

        /// <summary>
        /// Lays out the tree and the test panel in the left half of a split container and the
        /// property grid in the right half, and wires the tree, split container, load and
        /// visibility handlers.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InfoControl));
            this.treeList = new TreeList();
            this.colParam = new TreeListColumn();
            this.colValue = new TreeListColumn();
            this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
            this.propertyGridControl = new DevExpress.XtraVerticalGrid.PropertyGridControl();
            this.pnlTest = new DevExpress.XtraEditors.PanelControl();
            this.btnTest = new DevExpress.XtraEditors.SimpleButton();
            ((ISupportInitialize)this.treeList).BeginInit();
            ((ISupportInitialize)this.splitContainerControl).BeginInit();
            this.splitContainerControl.SuspendLayout();
            ((ISupportInitialize)this.propertyGridControl).BeginInit();
            ((ISupportInitialize)this.pnlTest).BeginInit();
            this.pnlTest.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeList
            // 
            this.treeList.Appearance.Empty.BackColor = Color.WhiteSmoke;
            this.treeList.Appearance.Empty.Options.UseBackColor = true;
            this.treeList.BorderStyle = BorderStyles.NoBorder;
            this.treeList.Columns.AddRange(new TreeListColumn[] { this.colParam, this.colValue });
            this.treeList.Dock = DockStyle.Fill;
            this.treeList.Location = new Point(0, 0);
            this.treeList.Name = "treeList";
            this.treeList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.treeList.OptionsSelection.UseIndicatorForSelection = true;
            this.treeList.OptionsView.EnableAppearanceOddRow = true;
            this.treeList.OptionsView.FocusRectStyle = DrawFocusRectStyle.None;
            this.treeList.OptionsView.ShowHorzLines = false;
            this.treeList.OptionsView.ShowIndicator = false;
            this.treeList.OptionsView.ShowVertLines = false;
            this.treeList.ShowButtonMode = ShowButtonModeEnum.ShowAlways;
            this.treeList.Size = new Size(354, 266);
            this.treeList.TabIndex = 0;
            this.treeList.CustomDrawNodeCell += new CustomDrawNodeCellEventHandler(this.OnTreeListCustomDrawNodeCell);
            this.treeList.FocusedNodeChanged += new FocusedNodeChangedEventHandler(this.OnTreeListFocusedNodeChanged);
            this.treeList.BeforeCollapse += new BeforeCollapseEventHandler(this.OnTreeListBeforeCollapse);
            this.treeList.BeforeExpand += new BeforeExpandEventHandler(this.OnTreeListBeforeExpand);
            // 
            // colParam
            // 
            this.colParam.AppearanceCell.BackColor = Color.WhiteSmoke;
            this.colParam.AppearanceCell.ForeColor = Color.Gray;
            this.colParam.AppearanceCell.Options.UseBackColor = true;
            this.colParam.AppearanceCell.Options.UseForeColor = true;
            this.colParam.AppearanceCell.Options.UseTextOptions = true;
            this.colParam.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.colParam.Caption = "Параметр";
            this.colParam.FieldName = "Параметр";
            this.colParam.Name = "colParam";
            this.colParam.OptionsColumn.AllowEdit = false;
            this.colParam.OptionsColumn.AllowFocus = false;
            this.colParam.OptionsColumn.AllowMove = false;
            this.colParam.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.colParam.OptionsColumn.AllowSize = false;
            this.colParam.OptionsColumn.AllowSort = false;
            this.colParam.OptionsColumn.FixedWidth = true;
            this.colParam.OptionsColumn.ReadOnly = true;
            this.colParam.Visible = true;
            this.colParam.VisibleIndex = 0;
            this.colParam.Width = 150;
            // 
            // colValue
            // 
            this.colValue.Caption = "Значение";
            this.colValue.FieldName = "Значение";
            this.colValue.Name = "colValue";
            this.colValue.OptionsColumn.AllowMove = false;
            this.colValue.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.colValue.OptionsColumn.AllowSize = false;
            this.colValue.OptionsColumn.AllowSort = false;
            this.colValue.OptionsColumn.ReadOnly = true;
            this.colValue.Visible = true;
            this.colValue.VisibleIndex = 1;
            this.colValue.Width = 168;
            // 
            // splitContainerControl
            // 
            this.splitContainerControl.Dock = DockStyle.Fill;
            this.splitContainerControl.Location = new Point(0, 0);
            this.splitContainerControl.Name = "splitContainerControl";
            this.splitContainerControl.Panel1.Controls.Add(this.pnlTest);
            this.splitContainerControl.Panel1.Controls.Add(this.treeList);
            this.splitContainerControl.Panel1.Text = "Panel1";
            this.splitContainerControl.Panel2.Controls.Add(this.propertyGridControl);
            this.splitContainerControl.Panel2.Text = "Panel2";
            this.splitContainerControl.Size = new Size(548, 266);
            this.splitContainerControl.SplitterPosition = 354;
            this.splitContainerControl.TabIndex = 1;
            this.splitContainerControl.Text = "splitContainerControl";
            this.splitContainerControl.SizeChanged += new EventHandler(this.OnSplitContainerControlSizeChanged);
            // 
            // propertyGridControl
            // 
            this.propertyGridControl.Dock = DockStyle.Fill;
            this.propertyGridControl.Location = new Point(0, 0);
            this.propertyGridControl.Name = "propertyGridControl";
            this.propertyGridControl.Size = new Size(189, 266);
            this.propertyGridControl.TabIndex = 0;
            // 
            // pnlTest
            // 
            this.pnlTest.Controls.Add(this.btnTest);
            this.pnlTest.Location = new Point(84, 207);
            this.pnlTest.Name = "pnlTest";
            this.pnlTest.Size = new Size(200, 100);
            this.pnlTest.TabIndex = 1;
            // 
            // btnTest
            // 
            this.btnTest.Dock = DockStyle.Fill;
            this.btnTest.Location = new Point(2, 2);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new Size(196, 96);
            this.btnTest.TabIndex = 0;
            this.btnTest.Text = "Test";
            this.btnTest.Click += new EventHandler(this.OnTestClick);
            // 
            // InfoControl
            // 
            this.Appearance.BackColor = Color.Transparent;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "InfoControl";
            this.Size = new Size(548, 266);
            this.Load += new EventHandler(this.OnInfoControlLoad);
            this.VisibleChanged += new EventHandler(this.OnInfoControlVisibleChanged);
            ((ISupportInitialize)this.treeList).EndInit();
            ((ISupportInitialize)this.splitContainerControl).EndInit();
            this.splitContainerControl.ResumeLayout(false);
            ((ISupportInitialize)this.propertyGridControl).EndInit();
            ((ISupportInitialize)this.pnlTest).EndInit();
            this.pnlTest.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
