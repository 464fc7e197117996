/*
 * Provides a configurator view: a class tree on the left and a property grid on the right, with
 * toolbars that switch between an object, its run context, and its properties or events. A
 * selection in the tree arrives at ClassTree_Select or ClassTree_MultiSelect, which map it to the
 * object to edit and fill the MainType and MoreType buttons. These then call MainType_Click, which
 * only stores the chosen object in timer.Tag and starts the timer. The real work runs later in
 * OnTimerTick: it rebuilds the tree toolbar from the tree's context menu, picks the properties or
 * the events object, loads it into the grid and calls SetControls. Rapid selections therefore stop
 * the pending tick, so only the last one is shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using DevExpress.XtraNavBar;
using DevExpress.XtraVerticalGrid.Rows;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraVerticalGrid.Events;

using System.Drawing;

namespace qualenix
{
    public partial class ConfigControl : ViewControl
    {
        #region Constructors
        /// <summary>
        /// конструктор по умолчанию 
        /// </summary>
        public ConfigControl()
        {
            InitializeComponent();
            // The chained assignment gives the grid and the main strip the same ImageList, so
            // ImageIndex values taken from items match in both.
            propertyGridControl.ImageList = tsConfigMain.ImageList = ImageList;
        }
        /// <summary>
        /// конструктор
        /// </summary>
        public ConfigControl(Control parent, StructureItem item) : this()
        {
            // The chained this() has already run InitializeComponent, so Init can use the tree and
            // the toolbars.
            Init(parent, item);
        }
        #endregion
        #region Properties
        /// <summary>
        /// true если нужно выводить кнопку "сохранить"
        /// </summary>
        public override bool Save_Visible
        {
            // Only classes at Admin access level get a save button.
            get { return Class != null && Class.AccessLevel == AccessLevel.Admin; }
        }
        /// <summary>
        /// true если кнопка "сохранить" активна
        /// </summary>
        public override bool Save_Enabled
        {
            get {

                // Save stays disabled until the loaded class reports a change.
                return Class != null && Class.IsChanged;
            }
        }
        /// <summary>
        /// тип контрола
        /// </summary>
        public override string ControlType
        {
            get { return "Конфигуратор"; }
        }
        /// <summary>
        /// индекс иконки
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                // Maps the configure icon to its index in the shared image list.
                return Images.GetImageIndex(Icons.configure_index);
            }
        }
        /// <summary>
        /// true, если показываются события
        /// </summary>
        private bool UseEvents { get; set; }
        #endregion
        #region Получение  и установка свойств
        /// <summary>
        /// контекст для запуска
        /// </summary>
        public override Item RunContext
        {
            // The tree's selected item is the run context; ClassTree_Select compares new
            // selections against it.
            get { return classTree.SelectedItem; }
        }
        #endregion
        #region Init
        /// <summary>
        /// инициализация
        /// </summary>
        protected override void Init(Control parent, Item runable)
        {
            Messages.ShowToolTip("В разделе конфигуратора <b><color=magenta>[METHODS]</b></color> появились дополнительные узлы с различными типами методов, которыми Вы сможете управлять\n<size=8>(в небольших пределах)");
            base.Init(parent, runable);
            try
            {
                // The tree mode must be set before CreateTree so the tree is built for class
                // configuration.
                classTree.TreeMode = ClassTreeMode.ClassConfig;

                ViewContext = runable;
                classTree.CreateTree(ViewContext);
                tsConfigMain.ImageList = ImageList;

                this.Text = "Настройка [" + ViewContext.Name + "]";
                // This first visibility is only provisional; SetControls later also requires the
                // parent class to be at Admin level.
                btnAbove.Visible = ViewContext.Class != null;

                // The node count is checked first, so Nodes[0] is only read when the tree has a
                // visible node.
                if (classTree.VisibleNodeCount(classTree.treeList1.Nodes) > 0)
                {
                    classTree.treeList1.FocusedNode = classTree.treeList1.Nodes[0];
                    if (classTree.treeList1.FocusedNode != null && classTree.treeList1.FocusedNode.Nodes.Count > 0)
                    {

                        // Expands the first child of the first root. The Count check above keeps
                        // Nodes[0].Nodes[0] in range.
                        classTree.treeList1.Nodes[0].Nodes[0].Expanded = true;
                    }
                }

                tsConfigTree.ImageList = ImageList;

                // Pushes the view context through the normal selection path, so the toolbars and
                // grid get filled just as for a user click.
                ClassTree_Select(ViewContext); //обновление интерфейса
            }
            catch (Exception e)
            {
                Messages.showException(e);
            }
            finally
            {
                // The change handler is attached in finally, so it is present even if building the
                // tree throws; Dispose detaches it again.
                classTree.OnItemChanged += new ItemEvent(СlassTree_ItemChanged);
            }
        }

        /// <summary>
        /// обновление состояний контроллов
        /// </summary>
        protected override void SetControls()
        {
            try
            {
                base.SetControls();
                // The up button is shown only when the edited class has a parent class at Admin
                // level; its tooltip then names that parent.
                if (Class.Class != null && Class.Class.AccessLevel == AccessLevel.Admin)
                {
                    btnAbove.Visible = true;
                    btnAbove.ToolTipText = Class.Class.Name;
                }
                else
                {
                    btnAbove.Visible = false;
                }

                //проверяю является ли свойство наследованным
                ClassItem cItem = (propertyGridControl.SelectedObject as ClassItem);
                if (cItem != null)
                {
                    // An inherited, locked ClassItem makes the grid read-only.
                    // CustomDrawRowValueCell then greys all compared values.
                    propertyGridControl.OptionsBehavior.Editable = !cItem.Lock;
                }
                // This check runs after the ClassItem one, so a Class selection always ends up
                // editable.
                if (propertyGridControl.SelectedObject is Class)
                {
                    propertyGridControl.OptionsBehavior.Editable = true;
                }
            }
            catch (Exception e)
            {
                Messages.showException(e);
            }
        }
        #endregion
        #region Интерфейсные методы
        /// <summary>
        /// закрытие
        /// </summary>
        public override void Close()
        {
            if (Class != null)
            {
                // Reloading from the server and then calling Reset happens before base.Close,
                // while the class is still reachable here.
                Class.ReloadClassFromServer();
                Class.Reset();
            }
            base.Close();
        }
        /// <summary>
        /// сохранение
        /// </summary>
        public override void Save()
        {
            try
            {
                ViewContext.Save();//сохранение
                // SetControls runs again after saving so the save and up buttons reflect the saved
                // state.
                SetControls();
            }
            catch (Exception e)
            {
                Messages.showException(e);
            }
        }
        #endregion
        //=====  events  ======================
        #region ClassTree_Select(sender,e)  - выбор в классе из ClassTree
        /// <summary>
        /// cобытие выбора нового класса
        /// </summary>
        private void ClassTree_Select(object sender)
        {
            // Stopping the timer first drops any tick still pending from an earlier selection;
            // disposed controls and null senders end the call here.
            timer.Stop();
            if (IsDisposed) return;
            if (sender == null) return;

            try
            {
                Item item = sender as Item;
                if (item == null)
                {
                    // The sender may also be a tree node, whose Tag holds the Item.
                    TreeListNode n = sender as TreeListNode;
                    if (n != null)
                    {
                        item = n.Tag as Item;
                    }
                }
                if (item != null)
                {
                    // Turns helper nodes into the object that is really edited. Classes and fields
                    // use their Upgrade objects, a DomainView uses its Source, and the domain
                    // grouping nodes use the domain's Class. A type mismatch is reported under
                    // "ErrorSelect" before the cast.
                    switch (item.ItemType)
                    {
                        case ItemType.Class:
                            if (!(item is Class)) Messages.OutingMessage("upgradeItem.ItemType: " + item.ItemType + ", upgradeItem is Class = " + (item is Class), "ErrorSelect");
                            item = (item as Class).UpgradeClass; break;
                        case ItemType.Field:
                            if (!(item is Field)) Messages.OutingMessage("upgradeItem.ItemType: " + item.ItemType + ", upgradeItem is Field = " + (item is Field), "ErrorSelect");
                            item = (item as Field).UpgradeField; break;
                        case ItemType.DomainView:
                            if (!(item is ixreTra.Views.DomainView)) Messages.OutingMessage("upgradeItem.ItemType: " + item.ItemType + ", upgradeItem is DomainView = " + (item is ixreTra.Views.DomainView), "ErrorSelect");
                            item = (item as ixreTra.Views.DomainView).Source; break;
                        case ItemType.Block:
                        case ItemType.DomainStruct_constants:
                        case ItemType.Domain_methods:
                        case ItemType.Domain_static_methods:
                        case ItemType.Domain_events:
                        case ItemType.Domain_settings:
                            if (!(item is Domain)) Messages.OutingMessage("upgradeItem.ItemType: " + item.ItemType + ", upgradeItem is Domain = " + (item is Domain), "ErrorSelect");
                            item = (item as Domain).Class; break;
                    }

                    // An item with the same runtime type as the run context is dropped, so only
                    // the run context is shown and no second button appears.
                    if (RunContext != null && item.GetType() == RunContext.GetType()) item = null;
                }

                MainType.Visible = true;
                // With a run context and a different item, MainType holds the item and MoreType
                // the run context. Without such an item, MainType alone holds the run context.
                if (RunContext != null)
                {
                    if (item != null)
                    {
                        ObjLabel.Text = item.Label + ": ";
                        MainType.Text = item.GetType().ToString();
                        MainType.ImageIndex = item.ImageIndex;
                        MainType.Tag = item;

                        MoreType.Tag = RunContext;
                        MoreType.Text = RunContext.GetType().ToString();
                        MoreType.Visible = true;
                        tbEvents.Visible = true;
                    }
                    else
                    {
                        ObjLabel.Text = RunContext.Label + ": ";
                        MainType.Text = RunContext.GetType().ToString();
                        MainType.ImageIndex = RunContext.ImageIndex;
                        MainType.Tag = RunContext;
                        MoreType.Visible = false;
                        tbEvents.Visible = true;
                    }
                }
                else
                {
                    // Without a run context the sender's own text is shown, with no icon (index
                    // -1) and no events toggle.
                    ObjLabel.Text = MainType.Text = sender.ToString();
                    MainType.ImageIndex = -1;
                    MainType.Tag = sender;
                    MoreType.Visible = false;
                    tbEvents.Visible = false;
                }
                // The grid is not filled here. MainType_Click only queues MainType.Tag for the
                // next timer tick.
                MainType_Click(MainType.Tag, null);
            }
            catch (Exception e)
            {
                Messages.showException(e);
            }
        }
        /// <summary>
        /// обработка множественного выбора
        /// </summary>
        /// <param name="sender"></param>
        private void ClassTree_MultiSelect(Item sender)
        {
            timer.Stop();
            if (IsDisposed) return;

            try
            {
                // The tree's selected item takes precedence over the item passed in; the extra
                // button and the events toggle are hidden for multi-selection.
                Item item = RunContext ?? sender;
                if (item != null)
                {
                    MainType.Tag = item;
                    ObjLabel.Text = item + ": ";
                    MainType.Text = item.GetType().ToString();
                }
                MoreType.Visible = false;
                tbEvents.Visible = false;
                MainType_Click(MainType.Tag, null);
            }
            catch (Exception e)
            {
                Messages.showException(e);
            }
        }
        #endregion
        #region СlassTree_ItemChanged - событие изменения объекта модели
        /// <summary>
        /// событие об изменении Item-а в дереве
        /// </summary>
        private void СlassTree_ItemChanged(Item item)
        {
            try
            {
                SuspendLayout();

                // Finds the focused item again inside the changed item. A Class resolves it by
                // full path, any other item by name in its Fields. With no focused node, sItem
                // stays null and ClassTree_Select returns at once.
                Item sItem = classTree.FocusedNode != null ? (classTree.FocusedNode.Tag as Item) : null;
                if (sItem != null)
                {
                    Class c = item as Class;
                    sItem = c != null ? c.GetFieldByPath(sItem.FullPath) : item.Fields[sItem.Name];
                }
                ClassTree_Select(sItem);
            }
            catch (Exception e)
            {
                Messages.showException(e);
            }
            finally
            {
                ResumeLayout(false);
                PerformLayout();
            }
        }
        #endregion
        #region ConfigControl_OnActivateControl - изменение контролла

        private void ConfigControl_OnActivateControl(QualenixForm form)
        {
            // Each time the control is activated, the main strip is handed to UpdateToolBar.
            UpdateToolBar(tsConfigMain);
        }
        #endregion
        #region свойства
        //=====  PropertyGrid  ================
        private void propertyGridControl_CustomDrawRowValueCell(object sender, CustomDrawRowValueCellEventArgs e)
        {
            try
            {
                // Category rows and non-Item selections keep their default colour.
                if (e.Row == null || e.Row is CategoryRow)
                {
                    return;
                }

                Item item1 = (propertyGridControl.SelectedObject as Item);
                if (item1 == null)
                {
                    return;
                }

                // Collects the values to compare against: the item's parent and, for a Field, the
                // field with the same name in its class's TypeClass. That makes zero to two
                // entries.
                List<Item> items = new List<Item>();
                var parent1 = item1.Parent;
                if (parent1 != null)
                {
                    items.Add(parent1);
                }

                var class1 = item1.Class;
                if (class1 != null)
                {
                    var class2 = class1.TypeClass;
                    if (class2 != null)
                    {
                        if (item1 is Field)
                        {
                            var field = class2.Fields[item1.Name];
                            if (field != null)
                            {
                                items.Add(field);
                            }
                        }
                    }
                }

                foreach (Item item2 in items)
                {
                    // A read-only grid greys the cell and stops comparing.
                    if (!propertyGridControl.OptionsBehavior.Editable)
                    {
                        e.Appearance.ForeColor = Color.Gray;
                        return;
                    }

                    // The row's FieldName is looked up by reflection on both objects. Only
                    // properties declared by public, visible types are compared.
                    PropertyInfo p1 = item1.GetType().GetProperty(e.Row.Properties.FieldName);
                    if (p1 != null)
                    {
                        if (p1.DeclaringType.IsPublic && p1.DeclaringType.IsVisible)
                        {
                            PropertyInfo p2 = item2.GetType().GetProperty(e.Row.Properties.FieldName);
                            if (p2 != null)
                            {
                                if (p2.DeclaringType.IsPublic && p2.DeclaringType.IsVisible)
                                {
                                    object o1 = p1.GetValue(item1, null);
                                    if (o1 != null)
                                    {
                                        object o2 = p2.GetValue(item2, null);
                                        // Values are compared by their strings; a null value on
                                        // the compared item counts as an empty string. For
                                        // example, a value of 10 on both the field and its parent
                                        // gives "10" == "10", a match.
                                        String v1 = o1.ToString(), v2 = o2 != null ? o2.ToString() : String.Empty;
                                        if (v1 == v2 || o1 == o2)
                                        {
                                            // When both share a host, the colour is magenta if the
                                            // item's parent class differs from the other item's
                                            // class, otherwise blue. Red from an earlier entry is
                                            // kept. A different host paints red and ends the loop.
                                            if (item1.Host == item2.Host && e.Appearance.ForeColor != Color.Red)
                                            {
                                                e.Appearance.ForeColor = item1.Class != null && item1.Class.Class != item2.Class ? Color.Magenta : Color.Blue;
                                            }
                                            else
                                            {
                                                e.Appearance.ForeColor = Color.Red;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Messages.showException(ee);
            }
        }
        private void propertyGridControl_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            try
            {
                // SetControls runs first so the editable state matches the new row before the
                // description is written.
                SetControls();
                if (e.Row == null || e.Row is CategoryRow)
                {
                    // Category rows and an empty focus show the legend for the blue, magenta and
                    // red colours used by CustomDrawRowValueCell.
                    labelDesciption.Text = "Значения <color=blue>синего цвета</color> наследованы от верхнего класса" +
                        "\nЗначения <color=magenta>фиолетового цвета</color> наследованы от класса текущего хоста" +
                        "\nЗначения <color=red>красного цвета</color> наследованы от класса удаленного хоста";
                }
                else
                {
                    labelDesciption.Text = "<b>" + e.Row.Properties.Caption + "</b>";
                    if (propertyGridControl.SelectedObject != null)
                    {
                        // A real row shows its caption in bold, followed by the first
                        // DescriptionAttribute on the matching property of the selected object, if
                        // one exists.
                        PropertyInfo p = propertyGridControl.SelectedObject.GetType().GetProperty(e.Row.Properties.FieldName);
                        if (p != null)
                        {
                            object[] attributes = p.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);
                            if (attributes.Length > 0)
                            {
                                labelDesciption.Text += "\n" + (attributes[0] as System.ComponentModel.DescriptionAttribute).Description;
                            }
                        }
                    }
                }

                if (labelDesciption.Text.Length == 0 && propertyGridControl.SelectedObject != null)
                {
                    Item item = propertyGridControl.SelectedObject as Item;
                    if (item != null && item.Hint.Length > 0)
                    {
                        labelDesciption.Text = "<b>" + item.Hint;
                    }
                }
            }
            catch (Exception ee)
            {
                Messages.showException(ee);
            }
        }
        #endregion
        #region ToolStrip
        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping at the start makes each Start produce one tick, so repeated selections
                // are collapsed into a single refresh.
                timer.Stop();
                if (IsDisposed || propertyGridControl.IsDisposed || timer.Tag == null) return;
                SuspendLayout();

                object item = timer.Tag;

                //обновить дерево конфигуратора
                tsConfigTree.Items.Clear();
                tsConfigTree.AutoSize = false;
                // The tree toolbar is cleared and rebuilt on every tick from the context menu that
                // LoadMenu prepares.
                classTree.LoadMenu();

                tbEvents.Visible = item is IEventHandler;

                if (!(item is Class))
                {
                    foreach (ToolStripItem menuItem in classTree.DefaultContextMenu.Items)
                    {
                        // Mirrors context-menu entries into image-only buttons, skipping blank
                        // text, null tags and integer tags. Class selections get no mirrored
                        // buttons.
                        if (menuItem.Text != null && menuItem.Tag != null && !(menuItem.Tag is Int32)
                            && !String.IsNullOrWhiteSpace(menuItem.Text))
                        {
                            // A RunableStruct tag labels the button with the method's ShortName;
                            // any other text is shortened by Utils.TextCut to 6.
                            var tsmi = new ToolStripButton(
                                (menuItem.Tag is RunableStruct) ? ((RunableStruct)menuItem.Tag).Method.ShortName : Utils.TextCut(menuItem.Text, 6))
                            {
                                Tag = menuItem,
                                ToolTipText = menuItem.Text,
                                Enabled = menuItem.Enabled,
                                DisplayStyle = ToolStripItemDisplayStyle.Image,
                                ImageIndex = menuItem.ImageIndex
                            };

                            tsConfigTree.Items.Add(tsmi);
                            // tb_Click forwards the click to the original menu item, so both run
                            // the same handler.
                            tsmi.Click += new EventHandler(tb_Click);
                        }
                    }
                }

                // In events mode an Item that has a non-null Events object shows that object
                // instead of itself. A non-Item switches the view back to properties, and
                // tbProps_Click then restarts the timer for another tick.
                if (UseEvents)
                {
                    if (item is Item)
                    {
                        IEventHandler m = item as IEventHandler; // event handlers
                        if (m != null && m.Events != null)
                        {
                            item = m.Events;
                        }
                    }
                    else
                    {
                        tbProps.PerformClick();
                    }
                }

                //проверка на тот же объект - что бы не перерисовывать
                if (item != null && propertyGridControl.SelectedObject != null && item.GetType() == propertyGridControl.SelectedObject.GetType())
                {
                    // Returns early when the same object, or an equal ClassItem, is already shown,
                    // so the grid is not redrawn; finally still resumes layout.
                    if ((propertyGridControl.SelectedObject as Item) == item) return;
                    if (item is ClassItem && object.Equals(propertyGridControl.SelectedObject as ClassItem, item as ClassItem)) return;
                }

                //обновление панели свойств
                if (item != null)
                {
                    // An ItemList empties the grid instead of being shown.
                    propertyGridControl.SelectedObject = (item is ItemList) ? null
                        : (object)item;
                }
                SetControls();
            }
            catch (Exception ex)
            {
                Messages.showException(ex);
            }
            finally
            {
                ResumeLayout(false);
                PerformLayout();
            }
        }
        private void MainType_Click(object sender, EventArgs e)
        {
            if (MainType != null)
            {
                MainType.Checked = true;
                MoreType.Checked = false;
                // The selected object is passed to OnTimerTick through timer.Tag. ClassTree_Select
                // also calls this method directly, with the tag as sender and null arguments.
                timer.Tag = MainType.Tag;
            }
            timer.Start();
        }

        private void MoreType_Click(object sender, EventArgs e)
        {
            if (MoreType != null)
            {
                MainType.Checked = false;
                MoreType.Checked = true;
                // Same as MainType_Click, but queues the run context held by MoreType.
                timer.Tag = MoreType.Tag;
            }
            timer.Start();
        }

        private void tb_Click(object sender, EventArgs e)
        {
            ((sender as ToolStripButton).Tag as ToolStripItem).PerformClick();
        }
        #endregion
        #region кнопки
        private void btnAbove_Click(object sender, EventArgs e)
        {
            // With no parent class the button does nothing. Otherwise the parent class is asked to
            // run its "ShowClassConfig" method with no arguments.
            if (Class.Class == null) return;
            (Class.Class).Run("ShowClassConfig", new object[0]);
        }
        #endregion

        private void tbEvents_Click(object sender, EventArgs e)
        {
            // The events and properties buttons are set as an exclusive pair here, even though
            // each is CheckOnClick.
            tbProps.Checked = false;
            tbEvents.Checked = true;
            UseEvents = true;
            // Restarting the timer redraws the object already in timer.Tag in the new mode.
            timer.Start();
        }

        private void tbProps_Click(object sender, EventArgs e)
        {
            tbEvents.Checked = false;
            tbProps.Checked = true;
            // Clears events mode; the next tick shows the plain properties of the queued object.
            UseEvents = false;
            timer.Start();
        }
    }
}
