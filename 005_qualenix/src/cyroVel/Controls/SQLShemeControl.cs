/*
 * A WinForms designer for SQL query schemes. The top pane shows a class and its fields as a graph.
 * Dragging a field into the bottom table adds it as a query column, and a toolbar button turns
 * those columns into SQL text. The nested Master class builds the graph nodes, and every node it
 * builds stores an SQLField that points back to its Item. ItemAgregate is the table's drop handler
 * and decides what each new column holds. The SQL button reads those columns through the
 * getQueryFields overloads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using cyroVel.Controls;
using qualenix;

using cyroVel.Controls.SQL;

namespace cyroVel.Controls
{
    /// <summary>
    /// Hosts a GraphBox in the top panel and an SQLShemeTable in the bottom panel. Setting
    /// TargetItem rebuilds the graph, and the table fills as the user drags fields into it.
    /// </summary>
    public class SQLShemeControl : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Holds the last assigned item even when it is not a Class and the graph was left
        /// unchanged.
        /// </summary>
        private Item _targetItem = null;
        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer1;

        /// <summary>
        /// Assigning any value stores it first, then rebuilds the graph if the value is a Class.
        /// Any other value, including null, leaves the current model untouched.
        /// </summary>
        public Item TargetItem
        {
            get
            {
                return _targetItem;
            }
            set
            {
                _targetItem = value;
                setTragetItem(_targetItem);
            }
        }

        /// <summary>
        /// Gives direct access to the graph model. setTragetItem replaces this model each time a
        /// Class is assigned.
        /// </summary>
        public GraphControl GraphControl
        {
            get
            {
                return _graphBox.Model;
            }
            set
            {
                _graphBox.Model = value;
            }
        }

        /// <summary>
        /// The field initializers run before the constructor body, so the constructor can wire
        /// these three objects after InitializeComponent.
        /// </summary>
        private GraphBox _graphBox = new GraphBox();

        private SQLShemeTable _table = new SQLShemeTable();
        private ItemAgregate _itemAgregate = new ItemAgregate();

        /// <summary>
        /// Puts the graph in Panel1 and the table in Panel2. InitializeComponent fixes Panel2, so
        /// resizing the control grows or shrinks only the graph.
        /// </summary>
        public SQLShemeControl()
        {
            InitializeComponent();

            _graphBox.Search += _graphBox_Search;
            _graphBox.Dock = DockStyle.Fill;
            splitContainer1.Panel1.Controls.Add(_graphBox);

            // Each of the six ItemAgregate properties becomes a table row, so every dropped column
            // gets one cell per property.
            foreach (SQLShemeTable.Property property in _itemAgregate.Properties)
            {
                _table.addProperty(property);
            }

            // Registers the aggregate as the table's drop handler, so dropped SQLField objects
            // become columns through createColumnFrom.
            _table.DragDropAgregates.Add(_itemAgregate);

            _table.Dock = DockStyle.Fill;

            splitContainer1.Panel2.Padding = new Padding(10);
            splitContainer1.Panel2.Controls.Add(_table);

            splitContainer1.Panel2MinSize = 160;

            System.Windows.Forms.Button viewSQLQueryButton = new System.Windows.Forms.Button();
            viewSQLQueryButton.Text = "Показать SQL-запрос";
            viewSQLQueryButton.Click += viewSQLQuery_Click;
            viewSQLQueryButton.AutoSize = true;
            _graphBox.TollBar.addControl(viewSQLQueryButton);
        }

        /// <summary>
        /// Opens a new non-modal 500x400 window each time it is clicked, holding a multiline text
        /// box with the generated SQL.
        /// </summary>
        void viewSQLQuery_Click(object sender, EventArgs e)
        {
            TextBox sqlEdit = new TextBox();
            sqlEdit.Multiline = true;

            // Passes four things to the builder. The first is every column field, with property
            // null and value null so no filter applies. The second is the fields whose Visible
            // cell (property index 3) equals true. The third maps each field to its Criterion cell
            // (index 4). The last is a new SQLFieldComposer. These indexes depend on the array
            // order in ItemAgregate.
            sqlEdit.Text = SQLConstructor.createSQLQuery(
                TargetItem, 
                getQueryFields(null, null), 
                getQueryFields(_itemAgregate.Properties[3], true),
                getQueryFields(_itemAgregate.Properties[4]),
                new SQLFieldComposer()
            );
            sqlEdit.Dock = DockStyle.Fill;
            new Form{Controls = { sqlEdit }, Size= new Size(500,400) }.Show();
        }

        /// <summary>
        /// Graph search handler. Default is set first, so nodes with no Item fall back to the box's
        /// default matching. Nodes that do map to an Item match when the typed text appears
        /// anywhere in the item's Id. For example, searching "Cust" matches the Id "OrderCustomer".
        /// </summary>
        void _graphBox_Search(GraphBox Sender, GraphBox.SearchEventArgs Args)
        {
            Args.Default = true;

            Item item = Master.getItem(Args.Node);

            if (item == null)
            {
                return;
            }

            String sequence = Args.Data.ToString();

            if (item.Id.IndexOf(sequence) > -1)
            {
                Args.IsEquals = true;
            }
        }

        /// <summary>
        /// Builds a fresh model whose root holds the class node from parseClass. It then finds the
        /// node whose item equals the target and moves that node's table-type fields out into
        /// separate blocks.
        /// </summary>
        private void setTragetItem(Item targetItem)
        {
            Class classs = targetItem as Class;
            
            if(classs == null)
            {
                return;
            }

            _graphBox.Model = new GraphControl();
            _graphBox.Model.Root.addNode(Master.parseClass(classs, 1));

            // Nodes are compared by the Item recovered from their embedded SQLField, not by title.
            GraphNode current = _graphBox.Model.Root.getNode(targetItem, (object a, GraphNode b) => { return Master.getItem(b) == a;});
            if (current != null)
            {
                Master.expandTableFields(current);
            }

            // Lets fields be dropped onto the graph's root area. Moved nodes rely on this when
            // they become standalone table blocks.
            _graphBox.Model.Root.AllowDrop = true;
        }

        /// <summary>
        /// Finds a node by name. Nodes with an item compare the item's Label, or its Id when the
        /// Label is empty. Nodes without an item compare their own title.
        /// </summary>
        GraphNode getNodeByTableName(String name)
        {
            return _graphBox.Model.Root.getNode(name, (object o, GraphNode n) =>
            {
                var item = Master.getItem(n);
                if (item == null)
                {
                    return n.Title.Equals(o.ToString());
                }

                return (String.IsNullOrEmpty(item.Label) ? item.Id : item.Label).Equals(o.ToString());
            });
        }

        /// <summary>
        /// Maps each distinct column field to its cell value for the given property. A missing cell
        /// gives null. A null property gives null for every field. Duplicate fields keep the first
        /// column's value.
        /// </summary>
        private Dictionary<SQLField, object> getQueryFields(SQLShemeTable.Property property)
        {
            Dictionary<SQLField, object> list = new Dictionary<SQLField, object>();

            foreach (SQLShemeTable.Column column in _table.DataSource.Items)
            {
                SQLField field = column.Embed as SQLField;
                if (field != null && !list.ContainsKey(field))
                {
                    list.Add(field, property != null ? column.getItem(property)?.Value : null);
                }
            }

            return list;
        }
        
        /// <summary>
        /// Lists distinct column fields in table order. With a property, a field is kept only if
        /// its cell for that property exists and equals value; a null value keeps only null cells.
        /// With no property, every field is kept.
        /// </summary>
        private List<SQLField> getQueryFields(SQLShemeTable.Property property, object value)
        {
            List<SQLField> list = new List<SQLField>();

            foreach (SQLShemeTable.Column column in _table.DataSource.Items)
            {
                SQLField field = column.Embed as SQLField;
                if (field != null)
                {
                    if (property != null)
                    {
                        SQLShemeTable.Cell cell = column.getItem(property);
                        if(cell == null)
                        {
                            continue;
                        }
                        // Equals is used rather than ==, so a boxed true from a Boolean cell
                        // matches the boxed true passed in by the SQL button.
                        if(value == null ? cell.Value != null : !value.Equals(cell.Value))
                        {
                            continue;
                        }
                    }
                    if (!list.Contains(field))
                    {
                        list.Add(field);
                    }
                }
            }

            return list;
        }

        protected override void Dispose(bool disposing)
        {
            // Returns early once the control is disposed, so a second Dispose call does nothing.
            if (IsDisposed)
            {
                return;
            }

            base.Dispose(disposing);

            if (disposing && components != null)
            {
                components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Size = new System.Drawing.Size(474, 326);
            this.splitContainer1.SplitterDistance = 180;
            this.splitContainer1.TabIndex = 3;
            // 
            // SQLShemeControl
            // 
            this.Controls.Add(this.splitContainer1);
            this.Name = "SQLShemeControl";
            this.Size = new System.Drawing.Size(474, 326);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Static helpers that turn Items into graph nodes. Each node's Embed is an SQLField whose
        /// Current pair carries the Item, and getItem reads it back from there. System and key
        /// nodes carry a null item, so getItem returns null for them.
        /// </summary>
        public class Master
        {
            public static Color ROOT_FIELD_COLOR = Color.FromArgb(173, 221, 252);
            
            /// <summary>
            /// Tables, variables and logs each get their own fill colour. Every other item type,
            /// fields included, gets WhiteSmoke.
            /// </summary>
            public static Color getBackgroundColorByItem(Item item)
            {
                switch (item.ItemType)
                {
                    case ItemType.TABLE: return Color.FromArgb(233, 115, 236);
                    case ItemType.VARIABLE: return Color.FromArgb(240, 240, 114);
                    case ItemType.LOG: return Color.GreenYellow;

                    default: return Color.WhiteSmoke;         
                }
            }

            /// <summary>
            /// Fields are coloured by relation in this order. LimeGreen if the field name exists in
            /// the class's TypeClass. Black if the field has no parent. Blue for the same host and
            /// the same class as the parent. Magenta for the same host but a different class. Red
            /// for a different host. All other items keep their own ForeColor.
            /// </summary>
            public static Color getForegroundColorByItem(Item item)
            {
                if (item.ItemType == ItemType.FIELD)
                {
                    Field field = item as Field;

                    if(field == null)
                    {
                        return item.ForeColor;
                    }

                    if(field.Class.TypeClass != null && field.Class.TypeClass.Fields.ContainsKey(field.Name))
                    {
                        return Color.LimeGreen;
                    }

                    if(field.Parent == null)
                    {
                        return Color.Black;
                    }

                    if (field.Host == field.Parent.Host)
                    {
                        if (field.Class.Class == field.Parent.Class)
                        {
                            return Color.Blue;
                        }

                        return Color.Magenta;
                    }
                    return Color.Red;
                }
                return item.ForeColor;
            }

            /// <summary>
            /// The processor builds the visual node. The embedded SQLField is also set as the
            /// default drag data, so dragging the node into the table hands ItemAgregate an
            /// SQLField.
            /// </summary>
            public static GraphNode createNodeByItem(Item item, Func<Item, GraphNode> processor)
            {
                GraphNode node = processor(item);
                node.Embed = createSQLFieldByItem(item);
                node.DefaultDropData = node.Embed;

                return node;
            }

            public static GraphNode createFieldNodeByItem(Item item)
            {
                GraphNode node = createNodeByItem(
                    item,
                    (Item A) => 
                    {
                        return new TreeGraphNode
                        (
                            qualenix.Images.GetImage(A.ImageIndex),
                            A.Label,
                            getBackgroundColorByItem(A)
                        );
                    }
                );
                // The title colour is applied only to field-style nodes. Class nodes keep the
                // constructor's default.
                node.TitleColor = getForegroundColorByItem(item); ;

                return node;
            }
            public static GraphNode createClassNodeByItem(Item item)
            {
                return createNodeByItem(
                    item,
                    (Item A) =>
                    {
                        return new AutoArragedGraphNode
                        (
                            qualenix.Images.GetImage(A.ImageIndex),
                            A.Label,
                            getBackgroundColorByItem(A)
                        );
                    }
                );
            }
            /// <summary>
            /// Fields become tree nodes. Every other item type becomes an auto-arranged node.
            /// </summary>
            public static GraphNode createNodeByItem(Item item)
            {
                switch (item.ItemType)
                {
                    case ItemType.FIELD: return createFieldNodeByItem(item);

                    default: return createClassNodeByItem(item);
                }
            }

            /// <summary>
            /// The pair's title is the item's Label, or its Id when the Label is empty, and the
            /// pair keeps the item itself as its payload.
            /// </summary>
            public static SQLFieldPair createSQLFieldPairByItem(Item item)
            {
                return new SQLFieldPair(String.IsNullOrEmpty(item.Label) ? item.Id : item.Label, item);
            }

            /// <summary>
            /// The owner pair comes from item.Owner and the current pair from item. Table columns
            /// show these as the table and field names.
            /// </summary>
            public static SQLField createSQLFieldByItem(Item item)
            {
                return new SQLField(createSQLFieldPairByItem(item.Owner), createSQLFieldPairByItem(item));
            }

            /// <summary>
            /// Compares exact attribute types, so subclasses of the requested attribute are not
            /// found.
            /// </summary>
            private static object getAttribute(System.Reflection.PropertyInfo propertyInfo, Type attributeClass) => Array.Find<object>(propertyInfo.GetCustomAttributes(true), a => a.GetType().Equals(attributeClass));

            private static String getDisplayNameAttribute(System.Reflection.PropertyInfo propertyInfo, String defaultValue)
            {
                object attribute = getAttribute(propertyInfo, typeof(System.ComponentModel.DisplayNameAttribute));

                return attribute == null ? defaultValue : (attribute as System.ComponentModel.DisplayNameAttribute).DisplayName;
            }

            /// <summary>
            /// Builds the class's field root. First comes an optional "Static fields" group, added
            /// only when static fields exist. Then a "System fields" group is built by reflecting
            /// over the runtime type of SystemFields. Finally an "Object identifier" key node is
            /// inserted at index 0 so it appears first.
            /// </summary>
            private static GraphNode createFieldsRootNode(Class target)
            {
                GraphNode node = createFieldNodeByItem(target);

                ItemList staticFields = target.StaticFields;

                if (staticFields.Count > 0)
                {
                    TreeGraphNode staticTreeNode = new TreeGraphNode(null, "Статические поля", Color.Silver);

                    foreach (object item in staticFields)
                    {
                        GraphNode fieldNode = createFieldNodeByItem((Field)item);
                        fieldNode.AllowDrag = true;

                        staticTreeNode.addNode(fieldNode);
                    }

                    node.addNode(staticTreeNode);
                }

                TreeGraphNode systemTreeNode = new TreeGraphNode(null, "Системные поля", Color.Silver);
               
                foreach (System.Reflection.PropertyInfo propertyInfo in (target.SystemFields as object).GetType().GetProperties())
                {
                    propertyInfo.GetCustomAttributes(true);
                    // The label comes from the property's DisplayName attribute if it has one,
                    // otherwise from the property name.
                    String label = getDisplayNameAttribute(propertyInfo, propertyInfo.Name);

                    GraphNode fieldNode = new TreeGraphNode(null, label, Color.White);
                    // The current pair has no item, so getItem returns null for system fields.
                    // They can be dragged into the table but are never expanded.
                    fieldNode.Embed = new SQLField(createSQLFieldPairByItem(target), new SQLFieldPair(label, null));
                    fieldNode.AllowDrag = true;
                    systemTreeNode.addNode(fieldNode);
                    
                }

                node.addNode(systemTreeNode);

                node.addNode(0, createKeyNode(
                    new SQLField(createSQLFieldPairByItem(target), new SQLFieldPair("ObjectId", null)),
                    "Идентификатор объекта"
                ));
                node.Expanded = true;

                return node;
            }

            /// <summary>
            /// Moves each node to its graph root, where it appears as its own table block.
            /// </summary>
            private static void expandLever(List<GraphNode> nodes)
            {
                foreach (GraphNode node in nodes)
                {
                    node.dropNodeTo(node.Root);
                }
            }

            /// <summary>
            /// Collects child field nodes that are tables, skipping one that is the parent's own
            /// item, and only then moves them. The loop over node.Nodes is finished before any
            /// dropNodeTo call runs.
            /// </summary>
            public static void expandTableFields(GraphNode node)
            {
                List<GraphNode> nodes = new List<GraphNode>();
                foreach(GraphNode subNode in node.Nodes)
                {
                    Field field = getItem(subNode) as Field;
                    if(field != null && field.Table && field != getItem(node))
                    {
                        nodes.Add(subNode);
                    }
                    
                }
                expandLever(nodes);
            }

            /// <summary>
            /// Builds a silver, draggable key node titled with the field's current pair. Its drag
            /// data is the field itself, so it can be dropped into the table as a column.
            /// </summary>
            private static GraphNode createKeyNode(SQLField field, String Hint)
            {
                GraphNode node = new TreeGraphNode(
                    null, field.Current.Title, Color.Silver
                );
                // Base glyph font size is 10, or 15 when the large-font desktop setting is on (10
                // × 1.5).
                float size = 10;

                if (Common.CheckParam("Рабочий стол/Крупный шрифт", false))
                {
                    size *= 1.5f;
                }
                node.setGlyhp(new Size(48, 48), new Font("Wingdings 2", size, FontStyle.Bold), Color.Gray, "á");

                node.Embed = field;
                node.AllowDrag = true;
                node.DefaultDropData = node.Embed;

                if (Hint != null)
                {
                    node.LabelNodeAction.Hint = new GraphHint(Hint);
                }

                return node;
            }

            /// <summary>
            /// Makes a nested or table field expandable and movable. It attaches one-shot handlers
            /// that load child fields lazily on first expand. On the first move away from a parent
            /// it leaves a copy behind and adds key links. The node also gets an "Open as table"
            /// action.
            /// </summary>
            private static void assignExpandEvents(GraphNode node)
            {
                node.BackgroundColor = ROOT_FIELD_COLOR;
                node.ExpandNodeAction.Visible = true;
                node.AllowDrag = true;
                // Drag data here is a two-element array rather than an SQLField.
                // ItemAgregate.isApprove accepts only SQLField, so the table rejects it.
                node.DefaultDropData = new object[2] { node, node.Embed };

                GraphNode.ExpandNodeDelegate expandRoot = null;
               
                expandRoot = (GraphNode Sender) =>
                {
                    // Collapsing does nothing; fields load only when the node opens.
                    if (!Sender.Expanded)
                    {
                        return;
                    }

                    Item item = getItem(Sender);
                    if(Sender.Nodes.Count > 0 || item == null)
                    {
                        // Корень с корнем по дефолту содержит два рута, в одном количество полей, во втором они сами
                        // Если их так много, то не работаем
                        if (Sender.Nodes.Count != 2 || getItem(Sender.Nodes[0]) != null || getItem(Sender.Nodes[1]) != null)
                        {
                            return;
                        }
                    }

                    // Unsubscribes after the first real load, so later expands do not add the
                    // fields twice. If the item has no fields, nothing is added but the handler is
                    // still removed.
                    List<GraphNode> fields = getFieldsList(item);

                    if (fields != null)
                    {
                        Sender.addNodes(fields);
                    }

                    Sender.ExpandNode -= expandRoot;

                    expandTableFields(Sender);
                };
                node.ExpandNode += expandRoot;

                GraphNode.ParentChangeDelegate parentChanging = null;

                // Runs on the first move away from an existing parent. The copy is created before
                // the Field check, but it is added to the old parent only for fields.
                parentChanging = (GraphNode Sender, GraphNode.ParentChangeEventArgs Args) =>
                {
                    if (Args.LastParent == null)
                    {
                        return;
                    }

                    // Дублируем корень отца
                    GraphNode locale = createFieldNodeByItem(getItem(Sender));
                    locale.AllowDrag = true;
                    locale.DefaultDropData = locale.Embed;

                    Field field = getItem(Sender) as Field;
                    if(field == null)
                    {
                        return;
                    }

                    // The copy takes the moved node's former index, so the old parent keeps its
                    // layout.
                    Args.LastParent.addNode(Args.LastParent.getNodeIndex(Sender), locale);

                    // Создаём для него вертикальный список полей: Id и ParentId
                    GraphNode childNode = createKeyNode(
                        new SQLField(createSQLFieldPairByItem(field), new SQLFieldPair(locale.Title + "Id", null)),
                        null
                    );

                    // Both inserts use index 0, so the final order is "Id" and then "<Title>Id".
                    // For a copy titled "Order", the second key is "OrderId".
                    Sender.addNode(0, childNode);
                    Sender.addNode(0, createKeyNode(
                        new SQLField(createSQLFieldPairByItem(field), new SQLFieldPair("Id", null)),
                        "Идентификатор записи"
                    ));

                    // Связываем вертикальный список по ключу с дубликатом
                    // Добавляем связ 
                    Args.NewParent.addLink(new GraphLink(locale, childNode, null, null,
                        new GraphLink.LabelCap("1"),
                        new GraphLink.LabelCap(field.Table ? "∞" : "1"),
                        Color.Black
                    ));
                    Sender.ParentChanging -= parentChanging;
                };
                node.ParentChanging += parentChanging;
                GraphNode.ParentChangeDelegate parentChanged = null;

                // When the new parent is not a tree node, the node is fixed in place and opened.
                // The handler is removed after the first move from a non-null parent either way.
                parentChanged = (GraphNode Sender, GraphNode.ParentChangeEventArgs Args) =>
                {
                    if (Args.LastParent == null)
                    {
                        return;
                    }
                    if (!(Args.NewParent is TreeGraphNode))
                    {
                       Sender.AllowDrag = false;
                       Sender.Expanded = true;
                       Sender.ParentChanged -= parentChanged;
                    }
                    
                    Sender.ParentChanged -= parentChanged;

                };
                node.ParentChanged += parentChanged;

                // The action drops the node onto the graph root, the same move expandLever
                // performs.
                GraphAction expandAction = new GraphAction(new Font("Webdings", 10), Color.Black, "2", "Открыть как таблицу");

                expandAction.ActionPerformed += (GraphAction Sender, GraphNode Node) =>
                {
                    Node.dropNodeTo(Node.Root);
                };

                node.addAction(expandAction);

                GraphNode.DropDelegate drop = null;
                // On drop, the target container is the root node whose item is the dropped item's
                // Base. After the first drop the expand action and this handler are removed.
                drop = (GraphNode Sender, GraphNode.DropEventArgs Args) =>
                {
                    Item current = getItem(Sender);

                    Args.Accept = current != null;

                    Args.Container = Sender.Root.getNode(current.Base, (object a, GraphNode b) => { return getItem(b) == a; });

                    Sender.removeAction(expandAction);
                    Sender.Drop -= drop;
                };
                node.Drop += drop;
            }

            /// <summary>
            /// Returns null rather than an empty list for a null item or an item with no fields.
            /// Callers check for null before adding nodes.
            /// </summary>
            private static List<GraphNode> getFieldsList(Item item)
            {
                if (item == null)
                {
                    return null;
                }
                ItemList fields = item.Fields;

                if (fields.Count == 0)
                {
                    return null;
                }

                List<GraphNode> nodes = new List<GraphNode>();

                foreach (Field field in fields)
                {
                    GraphNode node = createNodeByItem(field);
                    node.AllowDrag = true;
                    // Only fields with sub-fields or table fields get expand and move behaviour.
                    // Plain fields are only draggable.
                    if (field.Fields.Count > 0 || field.Table)
                    {
                        assignExpandEvents(node);
                    }
                    nodes.Add(node);
                }
                return nodes;
            }

            /// <summary>
            /// Builds a field node with its direct child fields attached at once. When there are
            /// children, it gets the root-field colour.
            /// </summary>
            private static GraphNode parseField(Field item)
            {
                GraphNode node = createFieldNodeByItem(item);

                List<GraphNode> list = getFieldsList(item);

                if (list == null)
                {
                    return node;
                }

                node.BackgroundColor = ROOT_FIELD_COLOR;
                node.addNodes(list);
                return node;
            }

            /// <summary>
            /// The top node is built from item.Base. Under it sits the class's field root, holding
            /// key, static and system groups followed by regular fields, with both levels expanded.
            /// A null class gives null.
            /// </summary>
            public static GraphNode parseClass(Class item, int Depth)
            {
                if (item == null)
                {
                    return null;
                }

                GraphNode root = createClassNodeByItem(item.Base);
                
                GraphNode staticFieldsNode = createFieldsRootNode(item);

                List<GraphNode> fieldsList = getFieldsList(item);

                if(fieldsList != null)
                {
                    staticFieldsNode.addNodes(fieldsList);
                }

                root.addNode(staticFieldsNode);

                staticFieldsNode.Expanded = true;

                root.AllowDrop = true;

                root.Expanded = true;

                return root;
            }
            /// <summary>
            /// Reverses the embedding done by createSQLFieldByItem. It returns null for a null
            /// node, for a node without an SQLField, and for system or key fields whose current
            /// pair has no item.
            /// </summary>
            public static Item getItem(GraphNode node)
            {
                if (node == null)
                {
                    return null;
                }

                SQLField field = node.Embed as SQLField;
                if (field == null)
                {
                    return null;
                }

                return field.Current.Embed as Item;
            }
        }

        /// <summary>
        /// Table drop handler. It accepts only SQLField data and fills every new column with
        /// defaults for the six properties.
        /// </summary>
        public class ItemAgregate : SQLShemeTable.DragDropAgregate
        {
            public SQLShemeTable.Property[] Properties { get; private set; }

            public ItemAgregate()
            {
                // Order matters because callers index into this array. The properties are: 0
                // Field, 1 Table, 2 Sort (ascending or descending), 3 Visible (Boolean), 4
                // Criterion, 5 "or". The SQL button reads indexes 3 and 4.
                Properties = new SQLShemeTable.Property[]{
                    new SQLShemeTable.Property("Поле"),
                    new SQLShemeTable.Property("Таблица"), // fieldOwner
                    new SQLShemeTable.Property("Сортировка", new string[]{ "Прямая", "Обратная" }),
                    new SQLShemeTable.Property("Видимый", SQLShemeTable.Types.Boolean),
                    new SQLShemeTable.Property("Критерий"),
                    new SQLShemeTable.Property("или")
                };
            }

            public override bool isApprove(SQLShemeTable container, object data)
            {
                return data is SQLField;
            }

            public override SQLShemeTable.Column createColumnFrom(SQLShemeTable container, object data)
            {
                SQLField field = data as SQLField;
                if (field == null)
                {
                    return null;
                }
                // The column's Embed is the dropped field, which getQueryFields later reads back
                // from each column.
                SQLShemeTable.Column column = new SQLShemeTable.Column { Embed = field };
                column.setItem(new SQLShemeTable.Cell(Properties[0], field.Current.Title));
                column.setItem(new SQLShemeTable.Cell(Properties[1], (field.Owner).Title));
                column.setItem(new SQLShemeTable.Cell(Properties[2], "Прямая"));
                // New columns start visible, with Direct sort and empty criterion and "or" cells.
                column.setItem(new SQLShemeTable.Cell(Properties[3], true));
                column.setItem(new SQLShemeTable.Cell(Properties[4], ""));
                column.setItem(new SQLShemeTable.Cell(Properties[5], ""));
                
                return column;
            }
        }
    }
}
