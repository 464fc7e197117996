/*
 * MainInit supplies the commands and editor support that the application offers for its items:
 * classes, objects, fields, hosts, queries and lists. Each command is a public method marked with
 * attributes for run context, access level, icon and shortcut. Most commands are paired by name
 * with a protected state_ method that sets State's Visible, Enabled, DisplayName or Description
 * for that command. Commands read the inherited context members RunItem, Class, Object,
 * ObjectList, DataField, Field and Host. GetColumnControl builds DevExpress grid editors whose
 * handlers locate the focused row's xmlElement through GetRowElement and write the user's choice
 * back into it. GetXML routes a file name by extension through Common.FileExtMap to the MainInit
 * instances registered for that extension.
 */
namespace qualenix {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Forms;

    using qualenix.Attributes;
    using qualenix.core;
    using ixreTra;
    using ixreTra.Views;

    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Layout;
    using DevExpress.XtraTreeList;

    using Microsoft.Win32;

    /// <summary>
    /// The command methods below all work on the same inherited context: RunItem, Class, Object,
    /// ObjectList, DataField, Field and Host. None of them takes that context as a parameter, so
    /// the caller must set it before invoking a command.
    /// </summary>
    public class MainInit : CoreInit
    {
        /// <summary>
        /// fi must not be null. Only its full path is handed to Common.RunServiceFile, and whatever
        /// that call returns is passed back unchanged.
        /// </summary>
        public object RunServiceFile(System.IO.FileInfo fi)
        {
            return Common.RunServiceFile(fi.FullName);
        }

        public string GetDataFieldValue()
        {
            return null;
        }

        /// <summary>
        /// Resolves in two stages: first the editor that raised the event is mapped to the focused
        /// row element, then that element is mapped to a business Object by its oid. If either
        /// stage yields null, the method returns null and does not throw.
        /// </summary>
        protected Object GetRowObject(object sender)
        {
            if (sender == null)
            {
                return null;
            }
            xmlElement el = GetRowElement(sender);
            if (el == null)
            {
                return null;
            }
            return GetRowObject(el);
        }

        /// <summary>
        /// Finds the XML row behind an in-place editor, either a BaseEdit or a RepositoryItem
        /// reached through its OwnerEdit. If the editor's parent is a TreeList, the focused node's
        /// data record is used. If the parent is a GridControl, the focused row of its focused
        /// LayoutView or GridView is used. Any other parent, view type or non-xmlElement row gives
        /// null. Any exception raised while resolving is swallowed and also gives null.
        /// </summary>
        protected xmlElement GetRowElement(object sender)
        {

            try
            {
                //Получаем родительский контрол для инциализации сортировки
                BaseEdit ctrl = sender as BaseEdit;
                if (ctrl == null)
                {
                    // A repository item is the shared template behind the cell editors. Its
                    // OwnerEdit is the editor instance using it at the moment, so an item that no
                    // editor is using leaves ctrl null and ends the method with null.
                    RepositoryItem f = sender as RepositoryItem;
                    if (f != null)
                    {
                        ctrl = f.OwnerEdit;
                    }
                }
                if (ctrl == null)
                {
                    return null;
                }
                // During in-place editing the editor is parented to the TreeList or GridControl
                // that hosts it, so that container's focused node or row is the record being
                // edited.
                if (ctrl.Parent is TreeList)
                {
                    var treeList = ctrl.Parent as TreeList;
                    return treeList.GetDataRecordByNode(treeList.FocusedNode) as xmlElement;
                }

                if (ctrl.Parent is GridControl)
                {
                    // A grid may show detail views, so FocusedView is read instead of MainView.
                    // This picks the view the user is actually working in. No focused view means
                    // no row.
                    BaseView view = (ctrl.Parent as GridControl).FocusedView;
                    if (view == null)
                    {
                        return null;
                    }

                    // Both view types take the focused row handle and return the bound record. The
                    // as-cast turns any row object that is not an xmlElement into null.
                    if (view is LayoutView)
                    {
                        return (view as LayoutView).GetRow((view as LayoutView).FocusedRowHandle) as xmlElement;
                    }
                    if (view is GridView)
                    {
                        return (view as GridView).GetRow((view as GridView).FocusedRowHandle) as xmlElement; ;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Stores value on the focused row as a string attribute named by name, converting it with
        /// Utils.ObjectToString. If no row can be resolved from sender, nothing is written and no
        /// error is raised.
        /// </summary>
        public void SetRowValue(object sender, string name, object value)
        {
            xmlElement el = GetRowElement(sender);
            if (el != null)
            {
                el.SetAttribute(name, Utils.ObjectToString(value));
            }
        }

        /// <summary>
        /// el must not be null. The row's own oid is used first. If that is null or empty and the
        /// owning document has a root, the root's oid is used instead. For example, a nested row
        /// element with no oid maps to the object whose XML document contains it. The resulting
        /// string is then resolved by Class.GetObject.
        /// </summary>
        protected Object GetRowObject(xmlElement el)
        {
            string oid = el.GetAttribute("oid");
            if (string.IsNullOrEmpty(oid) && el.OwnerDocument.DocumentElement != null)
            {
                oid = el.OwnerDocument.DocumentElement.GetAttribute("oid");
            }
            return Class.GetObject(oid);
        }

        protected virtual void state_(){}

        /// <summary>
        /// Получает значение по умолчанию для текущего поля
        /// </summary>
        /// <returns></returns>
        public virtual string GetDefaultFieldValue()
        {
            return null;
        }

        #region Link methodes

        /// <summary>
        /// Устанавливает значение ссылочного поля объекта
        /// </summary>
        /// <param name="link">Ссылочное поле</param>
        public virtual void Link(Item link)
        {
            // Without a DataField the call does nothing. Otherwise the link is written into the
            // XML Root of the object that owns the field. Restore(true) is then called on that
            // same object, after the write.
            if (DataField != null)
            {
                DataField.setLink(DataField.Object.Root, link);
                DataField.Object.Restore(true);
            }
        }

        #endregion

        /// <summary>
        /// Returns a new ItemList built from the current Class on every call.
        /// </summary>
        public virtual ItemList GetTypeClassList()
        {
            return new ItemList(Class);
        }

        /// <summary>
        /// By default Start does nothing and Stop returns false. Both are virtual and carry the
        /// SystemMethod marker, so derived modules can supply their own behaviour.
        /// </summary>
        [ModifieresAttribute(MethodArea.SystemMethod)]
        public virtual void Start() { }

        [ModifieresAttribute(MethodArea.SystemMethod)]
        public virtual bool Stop()
        {
            return false;
        }

        /// <summary>
        /// A table field is wrapped in a new TableField on every call, so two calls never return
        /// the same instance. A non-table field is returned as it is.
        /// </summary>
        public virtual Field OverrideField()
        {
            if (Field.Table)
            {
                return new TableField(Field);
            }
            return Field;
        }

        /// <summary>
        /// Gets a DataSet from the current RunItem, filtered by a pack mask. With no RunItem the
        /// result is null, and no default is substituted.
        /// </summary>
        [RunContextAttribute(ItemType.ItemList |
                             ItemType.Domain | ItemType.Class | ItemType.Object)]
        [UseListAttribute(true)]
        [ActiveAttribute(false)]
        public virtual DataSet GetDataSet(string PackMask)
        {
            Item run_item = RunItem;
            if (run_item == null)
            {
                return null;
            }
            // Both null and empty masks are replaced by "*" before the call. Callers can therefore
            // pass nothing and still get the unfiltered set.
            if (string.IsNullOrEmpty(PackMask))
            {
                PackMask = "*";
            }
            return run_item.GetDataSet(PackMask);
        }

        public virtual Class OverrideClass()
        {
            return Class;
        }

        public virtual Object OverrideObject()
        {
            return Object;
        }

        /// <summary>
        /// Chooses the property descriptor from the lower-cased field name. "date" and "update" get
        /// a DateFieldDescriptor. "user", "author" and "owner" get a UserFieldDescriptor. All other
        /// names get a StringFieldDescriptor. For example, a field named "Author" lowers to
        /// "author" and becomes a user field. A name like "UpdateDate" matches none of them and is
        /// treated as a string.
        /// </summary>
        public virtual PropertyDescriptor GetFieldDescriptor()
        {
            string lname = Field.Name.ToLower();
            if (lname == "date" || lname == "update")
            {
                return new DateFieldDescriptor(Field);
            }
            if (lname == "user" || lname == "author" || lname == "owner")
            {
                return new UserFieldDescriptor(Field);
            }
            return new StringFieldDescriptor(Field);
        }

        [DisplayName("Таблица")]
        [IconAttribute(Icons.Table)]
        [MethodType(MethodType.Output | MethodType.Runable)]
        public virtual Control GetTableControl()
        {
            return null;
        }

        /// <summary>
        /// The integer result of the five-button dialog is cast straight to JoinMode. JoinObjects
        /// treats the first button of a dialog as 1, so here the first button yields (JoinMode)1,
        /// the second (JoinMode)2, and so on. Reordering or inserting buttons therefore changes
        /// which join mode each label selects.
        /// </summary>
        private static JoinMode ShowJoinModeDialog()
        {
            return (JoinMode)Dialog.ShowDialog("Как выбрать основной объект?\n(тот к которому будут присоединены остальные)",
                                                            new DialogButton("Любой", "Все объекты будут присоединены к первому попавшемуся"),
                                                            new DialogButton("Самый старый", "Все объекты будут присоединены к первому созданному объекту по времени"),
                                                            new DialogButton("Самый новый", "Все объекты будут присоединены к последнему созданному объекту по времени"),
                                                            new DialogButton("Самый свежий", "Все объекты будут присоединены к объекту который менялся позже всех"),
                                                            new DialogButton("Самый большой", "Все объекты будут присоединены к объекту имеющему наибольшее наполнение данными"));

        }

        /// <summary>
        /// Merges the selected objects of the current class. The user can merge the whole
        /// ObjectList into one object. Alternatively, the user can pick grouping fields, have
        /// XQuery find objects that share those field values, and merge each chosen group
        /// separately. In both paths ShowJoinModeDialog decides which object the others are joined
        /// to.
        /// </summary>
        [RunContextAttribute(ItemType.ObjectList)]
        [DisplayName("Объединить объекты")]
        [ShortNameAttribute("Объединить")]
        [IconAttribute(Icons.Linking)]
        [AccessLevelAttribute(AccessLevel.RW)]
        [ViewContextAttribute(ItemType.Class)]
        [ViewMode(ViewModes.Search)]
        [IgnoreAbstract(true)]
        [ActiveAttribute(true)]
        [UseList(true)]
        public void JoinObjects()
        {
            // This throws instead of returning quietly. state_JoinObjects hides the command for
            // lists of one or fewer objects, so normally this line is reached only when the method
            // is called directly.
            if (ObjectList.Count <= 1)
            {
                throw new Exception("Для объединения необходимо не менее двух объектов.");
            }

            JoinMode mode;

            // Button 1 merges everything at once and button 2 groups first. Any other result, such
            // as a closed dialog, matches no case and leaves the objects untouched.
            switch (Dialog.ShowDialog("Выберите режим объединения",
                                      new DialogButton("Все в один", "Все объекты будут объединениы в один."),
                                      new DialogButton("Сгруппировать", "Объекты перед объединением будут сгруппированы по значениям полей.")))
            {
                case 1: // Все в одно
                    {
                        mode = ShowJoinModeDialog();
                        Class.JoinObjects(ObjectList, mode);
                    }
                    break;
                case 2: // Сгуппированные
                    {
                        //Диалог выбора поля по которому группировать
                        var fields = Dialog.ShowCheckBox(Class.Fields, "Выберите поля для группировки");
                        // A cancelled field dialog, or one with nothing checked, ends the command
                        // without merging.
                        if (fields == null || fields.Length == 0)
                        {
                            return;
                        }

                        //Загрузка объекта
                        xmlDocument doc = new xmlDocument();
                        // The selected objects are serialized by Class.LoadObjectsXml and parsed
                        // into doc. If parsing fails, the command aborts.
                        if (!doc.LoadXML(Class.LoadObjectsXml(ObjectList)))
                        {
                            return;
                        }

                        //Запрос дубликатов
                        const string  xq =
                          "element X \r\n" + 
                          "{ \r\n" + 
                          "for $a in //OBJECT \r\n" +
                          "let $g := string-join((#GROUP#), '; ') \r\n" + 
                          "group by $g\r\n" +
                          "return (if ($g != '' and count($a) > 1) then (element g {attribute v{$g[1]}, for $b in $a return element O {$b/@oid}}) else nil)\r\n" + 
                          "}";

                        // The query template groups every OBJECT element by its chosen field
                        // values joined with "; ". The then-branch is taken only for non-empty
                        // keys shared by more than one OBJECT. It emits a g element carrying the
                        // key in attribute v and one O element with the member's oid per object.
                        // The loop below fills the #GROUP# placeholder. For example, fields with
                        // FullPath NAME and CITY/CODE give "$a/NAME, $a/CITY/CODE", so the key
                        // becomes something like "Smith; 12".
                        string group = string.Empty;

                        foreach (Field field in fields)
                        {
                            // The comma is added only before the second and later paths, so the
                            // template never receives a leading comma.
                            if (!string.IsNullOrEmpty(group))
                            {
                                group += ", ";
                            }
                            group += "$a/" + field.FullPath;
                        }

                        //Подставляем поля для группировки
                        var xq_group = xq.Replace("#GROUP#", group);

                        //Выполняем запрос
                        var xmlGroupData = doc.XQuery(xq_group);

                        //Загружаем результаты чтобы получить результирующий XML
                        if (!doc.LoadXML(xmlGroupData))
                        {
                            // The grouping result replaces the objects' XML in doc, so every later
                            // query and SelectNodes call works on the g elements, not the original
                            // objects.
                            return;
                        }

                        //Выбираем ноды для работы
                        var nodes = doc.SelectNodes("//g");
                        // If no g element exists, no combination of the chosen fields occurs in
                        // two or more objects, so there is nothing to merge.
                        if (nodes == null || nodes.Count == 0)
                        {
                            return;
                        }

                        // Получаем уникальный разделитель
                        string sep = "#@$&|;\n";
                        // groundList collects the display labels "key [count]", one per g element.
                        // For example, a group keyed "Smith; 12" with three members gives "Smith;
                        // 12 [3]".
                        List<object> groundList = new List<object>();

                        // The separator is found by trial. The labels are joined with the first
                        // candidate character and split back. If the number of pieces equals the
                        // number of g nodes, no label contains that character and the loop stops.
                        // Otherwise the character is removed and the next one is tried. For
                        // example, a key containing '#' splits into one extra piece, so '@' is
                        // tried next. After all seven candidates are used up, sep is empty and the
                        // loop ends with the last split it made.
                        while (groundList.Count != nodes.Count && sep.Length > 0)
                        {
                            groundList.Clear();
                            var separator = sep[0];
                            var xml = doc.XQuery("string-join(//g/concat(@v, ' [', count(O),']'), '" + separator + "')");
                            groundList.AddRange(xml.Split(separator));
                            sep = sep.Remove(0, 1);
                        }

                        if (groundList.Count == 0)
                        {
                            return;
                        }
                        
                        // Sorting uses the default string comparison, so groups appear in the
                        // dialog ordered by their label text, not in query order.
                        groundList.Sort();

                        //Выбор групп для объединения
                        var ground = Dialog.ShowCheckBox(groundList.ToArray(), "Выберите значения для объединения", groundList.ToArray());
                        // A cancelled dialog, or one with no groups checked, ends the command
                        // before any object is changed.
                        if (ground == null || ground.Length == 0)
                        {
                            return;
                        }

                        //Формируем список значений для объединения
                        var selectedValues = new List<string>();
                        // Each chosen label is cut at its first " [" to recover the plain key. For
                        // example, "Smith; 12 [3]" becomes "Smith; 12", which is then compared
                        // with each g element's v attribute.
                        foreach (string t in ground)
                        {
                            var index = t.IndexOf(" [");//Удаляем количество (вспомогательная информация)
                            var value = t.Substring(0, index);
                            selectedValues.Add(value);
                        }

                        // The join mode is asked once and applied to every selected group.
                        mode = ShowJoinModeDialog();

                        // The progress range is the number of selected keys. Each g element whose
                        // key was selected advances one step. If Step returns false, the remaining
                        // groups are skipped. Each group gets a fresh ObjectList of the class
                        // filled with its members' oids, is merged on its own, and the list is
                        // disposed once its join finishes.
                        using (Progress prog = new Progress(selectedValues.Count, "Объединение объектов"))
                        {
                            foreach (xmlElement el in nodes)
                            {
                                var attr = el.GetAttribute("v");
                                if (selectedValues.Contains(attr))
                                {
                                    using (var oList = new ObjectList(Class))
                                    {
                                        if (!prog.Step(attr))
                                        {
                                            break;
                                        }
                                        foreach (xmlElement xoe in el.ChildElements)
                                        {
                                            oList.Add(xoe.GetAttribute("oid"));
                                        }
                                        Class.JoinObjects(oList, mode);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Visible only for a list of more than one object whose access level is above read-only.
        /// Shown alongside the throw in JoinObjects, this keeps the command out of reach for single
        /// selections.
        /// </summary>
        protected void state_JoinObjects()
        {
            State.Visible = ObjectList != null && ObjectList.Count > 1 && ObjectList.AccessLevel > AccessLevel.R;
        }

        /// <summary>
        /// Создает объект по обратной ссылке
        /// </summary>
        /// <returns></returns>
        [DisplayName("Создать и прикрепить")]
        [ShortNameAttribute("Создать")]
        [ActiveAttribute(false)]
        [Browsable(false)]
        [MethodTypeAttribute(MethodType.DataNormalize)]
        public virtual Object CreateAndLink()
        {
            // Without a DataField the object is created in the current Class. Otherwise it is
            // created in the class the field links to. While the candidate has more than one
            // RWC-accessible child class, the user picks from the RWC children of fieldClass.
            // Choosing a class with no subclasses ends the selection. A cancelled pick returns
            // null.
            Class fieldClass = DataField == null ? Class : DataField.LinkClass;
            Class target = fieldClass;

            Object res = null;

            try
            {
                while (target.ChildsByAccess(AccessLevel.RWC).Count > 1)
                {
                    target = (Class)Dialog.ShowSelectBox(fieldClass.ChildsByAccess(AccessLevel.RWC), "Выберите конечный класс для создания объекта");
                    if (target == null)
                    {
                        return null;
                    }
                    if (target.Classes.Count == 0)
                    {
                        break;
                    }
                }

                // Abstract targets raise an exception. The catch below reports it, and the method
                // returns res, which is still null at this point.
                if (target.IsAbstract)
                {
                    throw new Exception("Нельзя создать объект в абстрактном классе!");
                }
                
                // The new object is created with fieldClass as its first argument and true as the
                // second, whichever subclass was chosen. A null result means creation did not
                // happen, and null is returned.
                res = target.CreateObject(fieldClass, true);
                if (res == null)
                {
                    return null;
                }

                Class linkClass = null;
                // Sets up the back-link. For each data field of the new object that has a
                // TypeClass, the class owning the current DataField and its ancestors (followed
                // through Class) are compared by Id with that TypeClass. The first match sets that
                // field on the new object to point at the current DataField's Object, and the
                // search stops. For example, creating a Customer from an Order's customer field
                // fills the new Customer's Order-typed field with the current Order.
                if (DataField != null)
                {
                    foreach (DataField f in res.DataFields)
                    {
                        if (f.TypeClass != null)
                        {
                            linkClass = DataField.Class;
                        }
                        while (linkClass != null)
                        {
                            if (f.TypeClass.Id == linkClass.Id)
                            {
                                break;
                            }
                            linkClass = linkClass.Class;
                        }
                        if (linkClass != null)
                        {
                            DataField fld = res.GetDataField(f.Name);
                            if (fld == null)
                            {
                                break;
                            }
                            fld.setLink(res.Root, DataField.Object);
                            break;
                        }
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                // Errors are shown to the user instead of propagating. If the failure came after
                // the object was created, the created object is still returned.
                Messages.showException(e, "При создании объекта");
            }
            return res;
        }

        [DisplayName("Создать объект")]
        [ShortNameAttribute("Новый")]
        [ActiveAttribute(true)]
        [Description("Создать новый объект в классе")]
        [ShortCut(Keys.Enter | Keys.Space | Keys.Control)]
        [RunContextAttribute(ItemType.Class | ItemType.ClassList)]
        [ViewContextAttribute(ItemType.Class)]
        [IgnoreAbstractAttribute(true)]
        [IconAttribute(Icons.NewObject, Icons.Plus)]
        [AccessLevelAttribute(AccessLevel.RWC)]
        [ViewMode(ViewModes.Search)]
        [Category("Main")]
        [MethodTypeAttribute(MethodType.Input)]
        [UseList(true)]
        [SortIndex(-1000)]
        public virtual Item CreateObject()
        {
            // Collects the concrete candidates. These are the start class itself when it has no
            // child classes, plus each RWC-accessible child without child classes. With exactly
            // one candidate, that class is used without asking. With none, target stays the start
            // class and the abstract check below decides.
            Class target = DataField == null ? Class : DataField.LinkClass;
            Class destination = target;
            ItemList mixedClasses = new ItemList();
            if (!target.HasChildClasses)
            {
                mixedClasses.Add(target);
            }
            foreach (Class o in target.ChildsByAccess(AccessLevel.RWC))
            {
                if (!o.HasChildClasses)
                {
                    mixedClasses.Add(o);
                }
            }
            if (mixedClasses.Count == 1)
            {
                target = mixedClasses[0] as Class;
                if (target == null)
                    throw new Exception("Класс не определён");
            }

            Object res = null;

            try
            {
                // Each round shows a single-choice list with sorting and search turned off, and
                // keeps the initial class focused. Cancelling returns null. Choosing a class
                // without subclasses ends the loop. Otherwise the list is replaced by that class's
                // RWC children and the dialog repeats one level lower.
                while (mixedClasses.Count > 1)
                {
                    using (CheckBoxControl sl = new CheckBoxControl())
                    {
                        sl.UseSearch = false;
                        sl.UseSort = false;
                        sl.CheckMode = false;
                        sl.IgnoreSingleLevels = true;
                        sl.Init(mixedClasses.Sorted);
                        sl.SetFocusItem(destination);
                        sl.Text = "Выберите класс для создания объекта '" + target.Label + "'";
                        if (sl.ShowDialogForm() != DialogResult.OK)
                        {
                            return null;
                        }
                        target = sl.FocusedValue as Class;
                    }
                    if (target == null)
                        return null;
                    if (target.Classes.Count == 0)
                        break;
                    mixedClasses = target.ChildsByAccess(AccessLevel.RWC);
                }

                if (target.IsAbstract)
                {
                    throw new Exception("Нельзя создать объект в абстрактном классе!");
                }
                // An object is created only when the chosen class's OnCreateObject equals
                // "CreateObject". For any other value res stays null and the method returns null
                // without creating anything.
                if (target.OnCreateObject == "CreateObject")
                {
                    res = target.CreateObject(Class, true);
                    if (res == null)
                    {
                        return null;
                    }
                    // The new object is opened with Run, except when the command runs from a
                    // DataField and the object is already stored (InBase). x holds whatever Run
                    // returns.
                    object x=null;
                    if (!(RunItem is DataField) || !res.InBase)
                         x=res.Run();

                    // When creating for a DataField, the call blocks until the editor form opened
                    // by Run is hidden. It polls every 10 ms and pumps the message queue so the
                    // form stays responsive. Afterwards, an object the user never stored is
                    // discarded, so the field only receives an object that exists in the base.
                    if (DataField != null && x!=null)
                    {
                        while ((x as Form).Visible)
                        {
                            Thread.Sleep(10);
                            Application.DoEvents();
                        }
                        if (!res.InBase)
                            res = null;
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                Messages.showException(e, "При создании объекта");
            }
            return res;
        }

        protected void state_CreateObject()
        {
            // Visible when the class itself allows at least RWC. It is also visible when the class
            // has a Parent on the same Host that allows at least RWC. The >= comparisons rely on
            // the numeric order of AccessLevel values.
            State.Visible = Class != null && (Class.AccessLevel >= AccessLevel.RWC || (Class.Parent != null && Class.Parent.Host == Host && Class.Parent.AccessLevel >= AccessLevel.RWC));
        }

        [DisplayName("Создать объект (копия)")]
        [ShortNameAttribute("Копия")]
        [ActiveAttribute(true)]
        [Category("Main")]
        [IconAttribute(Icons.Copy, Icons.Plus)]
        [Description("Создать копию выбранного объекта")]
        [ShortCut(Keys.C | Keys.Shift | Keys.Control)]
        [RunContext(ItemType.ObjectList | ItemType.Object)]
        [ViewContextAttribute(ItemType.ObjectList)]
        [IgnoreAbstract(true)]
        [AccessLevelAttribute(AccessLevel.RWC)]
        [ViewMode(ViewModes.Search)]
        [SortIndex(-500)]
        public virtual Object CreateObjectCopy()
        {
            // Copies the current Object into a chosen class. Starting from Class, the user is
            // asked for a subclass for as long as the current choice still has subclasses. A null
            // choice cancels and returns null.
            Object object_orig = Object;
            Object res = null;
            try
            {
                Class c = Class;
                if (c.Classes.Count > 0)
                {
                    while (c != null && c.Classes.Count > 0)
                    {
                        if (c.IsAbstract && c.Classes.Count == 0)
                        { throw new Exception("Невозможно создать объект в абстрактном классе!"); }
                        if (c.Classes.Count > 0)
                        {
                            c = Dialog.SelectClass(new SelectMode(c));
                        }
                    }
                }
                if (c == null)
                {
                    return null;
                }
                // The copy is built from the original object and then stripped of its ro and clr
                // root attributes and of every SYSTEM and SERVICES node. The stripping happens
                // inside an UpdateObject scope, which is disposed when the removals are done.
                res = c.CreateObject(object_orig);
                if (res == null)
                {
                    return null;
                }

                using (new UpdateObject(res))
                {
                    res.Root.RemoveAttribute("ro");
                    res.Root.RemoveAttribute("clr");
                    res.Root.RemoveNodes("//SYSTEM");
                    res.Root.RemoveNodes("//SERVICES");
                }
            }
            catch (Exception e)
            {
                Messages.showException(e, "При создании копии объекта");
            }
            finally
            {
                // Because this runs in finally, any copy that was created is opened, even when an
                // exception was reported after creation.
                if (res != null)
                {
                    res.Run();
                }
            }
            return res;
        }

        /// <summary>
        /// Without a RunItem the state is left as it is. The command is shown in Search view or
        /// whenever a single object is the run item. It is enabled only for a single object
        /// readable at level R or above.
        /// </summary>
        protected void state_CreateObjectCopy()
        {
            if (RunItem == null)
            {
                return;
            }
            State.Visible = State.Source == ViewModes.Search || RunItem is Object;
            State.Enabled = RunItem is Object && RunItem.AccessLevel >= AccessLevel.R;
        }
        
        [DisplayName("Перейти к родителю")]
        [ShortNameAttribute("Родитель")]
        [IconAttribute(Icons.GoBack)]
        [ViewMode(ViewModes.Search)]
        [RunContext(ItemType.List | ItemType.Domain | ItemType.Host | ItemType.Class | ItemType.Object)]
        [ActiveAttribute(true)]
        [UseList(false)]
        [Category("Main")]
        [SortIndex(-100)]
        public void OpenParent()
        {
            // Opens the item's Parent if it has one. Otherwise it opens the Owner. With neither,
            // nothing happens.
            Item i = RunItem;
            if (i == null) return;
            if (i.Parent != null)
                i.Parent.Run();
            else if (i.Owner != null)
                i.Owner.Run();
        }

        /// <summary>
        /// Visibility depends only on Parent, although OpenParent itself would also fall back to
        /// Owner.
        /// </summary>
        protected void state_OpenParent()
        {
            Item i = RunItem;
            State.Visible = i != null && i.Parent != null;
        }

        /// <summary>
        /// Метод открывает объект списка, при условии, что объект в списке существует
        /// </summary>
        /// <returns>возвращает Object - указатель на объект который был открыт</returns>
        [DisplayName("Открыть")]
        [ShortNameAttribute("Открыть")]
        [IconAttribute(Icons.Open)]
        [MethodTypeAttribute(MethodType.Input | MethodType.Runable)]
        [ViewMode(ViewModes.Search)]
        [IgnoreAbstract(true)]
        [ActiveAttribute(true)]
        [UseList(false)]
        [Category("Main")]
        [SortIndex(-100)]
        public virtual object Open()
        {
            return null;
        }

        [RunContext(ItemType.Host)]
        [IconAttribute(Icons.ChangeSuportHost, Icons.Lock)]
        [DisplayName("Назначить основным сервером")]
        [ActiveAttribute(true)]
        public void SetSuportHost()
        {
            // Nothing happens when there is no host or when the host already has IsSupport set.
            // After the user confirms, the flag is set, the host's connection is reset, change
            // listeners are notified, and the application is restarted through Common.Restart, in
            // that order.
            if (Host == null || Host.IsSupport) return;
            if(!Dialog.Confirm("Назначить основной сервер '"+ Host.DisplayLabel +"'?")) return;

            Host.IsSupport = true;
            Host.Connection.Reset();
            Host.FireOnChange();

            Common.Restart();
        }

        protected void state_SetSuportHost()
        {
            // Shown and enabled together, and only for an active host that is not yet marked
            // IsSupport.
            State.Enabled = State.Visible = Host != null && Host.Active && !Host.IsSupport;
        }

        // Создать xq обобщенный метод
        [RunContextAttribute(ItemType.Class | ItemType.XQuery)]
        [ViewContextAttribute(ItemType.Class | ItemType.XQuery)]
        [DisplayName("Создать запрос")]
        [ViewMode(ViewModes.Search)]
        [AccessLevelAttribute(AccessLevel.Admin)]
        [ActiveAttribute(true)]
        [Browsable(false)]
        [IconAttribute(Icons.CloneObject, Icons.Plus)]
        [Category("Администратор")]
        public void CreateXQuery()
        {
            // Asks for a name and creates the query next to any existing ones. Under an XQuery run
            // item it becomes a child query. Otherwise it is added to the current Class. A name
            // that is already taken shows a warning and nothing is created. A cancelled input does
            // nothing.
            string s;
            if (Dialog.InputString("Введите имя запроса", null, out s))
            {
                var n = s;
                XQuery xq = RunItem as XQuery;
                if (xq != null)
                {
                    if (!HasXQWithName(s, xq.Childs))
                    {
                        xq.CreateXQuery(n);
                    }
                }
                else if (!HasXQWithName(s, Class.XQueries))
                {
                    Class.CreateXQuery(n);
                }
            }
        }
        /// <summary>
        /// The comparison ignores case, so "Sales" and "SALES" count as the same name. Every
        /// element of list is cast to XQuery, so the list must contain only queries. The warning is
        /// shown here, and the caller only decides whether to skip creation.
        /// </summary>
        private static bool HasXQWithName(string res, ItemList list)
        {
            foreach (XQuery xq in list)
            {
                if (res.Equals(xq.Name, StringComparison.OrdinalIgnoreCase))
                {
                    Messages.ShowDialogMessage("Запрос с таким именем уже существует", "Внимание");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With an XQuery run item, the label switches to the child-query wording, and the command
        /// is shown and enabled unless that query is a system query. For every other run item the
        /// command is hidden.
        /// </summary>
        protected void state_CreateXQuery()
        {
            if (RunItem is XQuery)
            {
                State.DisplayName = "Создать подзапрос";
                State.Visible = State.Enabled = !((RunItem as XQuery).IsSystem);
            }
            else
            {
                State.Visible = false;
            }
        }

        [RunContextAttribute(ItemType.Field | ItemType.DataField)]
        [DisplayName("Установить значение поля")]
        [Browsable(false)]
        [ActiveAttribute(false)]
        public virtual void SetFieldValue()
        {

        }

        [RunContext(ItemType.Field)]
        [DisplayName("Установить значение поля")]
        [Browsable(false)]
        [ActiveAttribute(false)]
        public virtual void setValue(xmlElement data_root, object value)
        {
            // Ignored when there is no DataField. Otherwise the value is written into data_root
            // through the DataField.
            if (DataField == null)
            {
                return;
            }
            DataField.setValue(data_root, value);
        }

        #region Controls

        public virtual Control GetFieldControl()
        {
            return null;
        }

        /// <summary>
        /// Chooses the grid cell editor for the current field. DataField is preferred over Field. A
        /// field hidden on the grid gets no editor. A table field with an empty XValue gets a
        /// calculator editor. A field with a value list gets a memo combo box. A field inside a
        /// table gets a single-line text editor. Everything else gets a multi-line memo editor.
        /// </summary>
        public virtual object GetColumnControl()
        {
            Field field = DataField != null ? DataField : Field;
            if (field.HideOnGrid)
            {
                return null;
            }
            if (field.Table && field.XValue.Length == 0)
            {
                // Hiding the first button removes the dropdown calculator, leaving a plain numeric
                // input.
                var res = new RepositoryItemCalcEdit();
                res.Buttons[0].Visible = false;
                return res;
            }
            else if (field.ValueList.Length > 0)
            {

                RepositoryItemMemoComboBox res = new RepositoryItemMemoComboBox();
                // The list is rebuilt every time the popup opens, so a DataField whose values
                // depend on the current row shows the values for the row being edited, not the row
                // focused when the column was built.
                res.QueryPopUp += delegate(object sender, CancelEventArgs e)
                {
                    LoadFieldList(sender);
                };
                // Fires for either the shared repository item or a live editor. Only the live
                // editor branch (mbox set) changes XML. The displayed text is stored in the row
                // attribute named after the field. Then the first value-list entry whose part
                // after '=' equals the selection has the part before '=' stored as the key
                // attribute of the element ForceElement returns for that field name. For example,
                // with entries "1=Yes" and "2=No", choosing "No" stores "No" and key "2". An entry
                // without '=' serves as both its own key and display text.
                res.SelectedValueChanged += delegate(object sender, EventArgs e)
                                                {
                                                    MemoComboBoxEdit mbox= null;
                                                    RepositoryItemMemoComboBox rbox = null;
                                                    if (sender is RepositoryItemMemoComboBox)
                                                        rbox = sender as RepositoryItemMemoComboBox;
                                                    else
                                                        if (sender is MemoComboBoxEdit)
                                                        {
                                                            mbox = sender as MemoComboBoxEdit;
                                                            rbox = mbox.Properties;
                                                        }
                                                    if (rbox == null)
                                                        return;

                                                    var currentField = rbox.Tag as Field;
                                                    // Изменяем XML при изменении значения (вид отображаемого значения берется из XML , отображаемое значение - вычисляется)
                                                    if (mbox != null)
                                                        {
                                                            xmlElement rowEl = GetRowElement(sender);
                                                            if (rowEl == null)
                                                            {
                                                                return;
                                                            }
                                                            rowEl.SetAttribute(currentField.Name, mbox.SelectedItem);
                                                            foreach (string valueItem in currentField.GetValueList())
                                                            {
                                                                if (valueItem.Trim().Length==0)
                                                                    continue;
                                                                string key=valueItem;
                                                                string val=valueItem;
                                                                int sn=valueItem.IndexOf('=');
                                                                if (sn > 0)
                                                                {
                                                                    val = val.Substring(sn+1);
                                                                    key = key.Substring(0, sn);
                                                                }
                                                                 if (key.Length==0)
                                                                        continue;
                                                                if (val != (string)mbox.SelectedItem)
                                                                    continue;
                                                                var el = rowEl.ForceElement(currentField.Name);
                                                                if (el == null)
                                                                    break;
                                                                el.SetAttribute("key", key);
                                                                break;
                                                            }

                                                        }
                                                };
                // Shows the display text for a stored value by looking it up in the field's
                // ValuesMap. A null value, or one missing from the map, keeps its default text.
                // The field is found through Tag, either on the repository item directly or
                // through the editor's Properties.
                res.CustomDisplayText += delegate(object sender, CustomDisplayTextEventArgs e)
                {
                    Field currentField;
                    RepositoryItemMemoComboBox rbox = sender as RepositoryItemMemoComboBox;
                    if (rbox != null)
                        currentField = rbox.Tag as Field;
                    else
                        currentField = (sender as MemoComboBoxEdit).Properties.Tag as Field;
                    string val;
                    if (e.Value != null && currentField.ValuesMap.TryGetValue((string)e.Value, out val))
                    {
                        e.DisplayText = val;
                    }
                };
                // Tag must hold the field before the handlers run, because all three handlers and
                // LoadFieldList read the field from it. Typing is allowed only when the field
                // allows editing its value list. Otherwise the user can only pick an entry. The
                // list is loaded once here and again on every popup.
                res.DropDownRows = 20;
                res.Tag = field;
                res.TextEditStyle = field.EditValueList ? TextEditStyles.Standard : TextEditStyles.DisableTextEditor;
                LoadFieldList(res);
                return res;
            }
            else if (field.InTable)
            {
                return new RepositoryItemTextEdit();
            }
            else
            {
                return new RepositoryItemMemoEdit();
            }
        }

        /// <summary>
        /// Fills the combo box from either the repository item or the editor's Properties. A
        /// DataField in Tag gets the list for the current row through getValueList. A plain Field
        /// uses its own GetValueList. Each entry is shown as the text after its first '=', so
        /// "2=No" appears as "No" and "Plain" appears unchanged. Any exception is swallowed,
        /// leaving the list as filled so far.
        /// </summary>
        private void LoadFieldList(object sender)
        {
            try
            {
                RepositoryItemMemoComboBox repos = sender as RepositoryItemMemoComboBox;
                if (repos == null)
                {
                    MemoComboBoxEdit cediotr = sender as MemoComboBoxEdit;
                    if (cediotr != null)
                    {
                        repos = cediotr.Properties;
                    }
                }

                // Грузим список значений
                DataField field = repos.Tag as DataField;
                Field plainField = repos.Tag as Field;
                // EndUpdate sits in finally so the item never stays in update mode, even when
                // reading the value list throws.
                repos.BeginUpdate();
                try
                {
                    repos.Items.Clear();
                    // Because a DataField is also a Field, this one test covers both kinds of Tag.
                    // The choice between row-specific and plain values is made in the next line.
                    if (plainField != null)
                    {
                        string[] values = field != null ? field.getValueList(GetRowElement(sender)) : plainField.GetValueList();
                        foreach (string value in values)
                        {
                            var sepS = value.IndexOf('=');
                            var valueDisplayed = (sepS >= 0) ? value.Substring(sepS + 1) : value;
                            repos.Items.Add(valueDisplayed);
                        }
                    }
                }
                finally
                {
                    repos.EndUpdate();
                }
            }
            catch
            {
            }
        }

        // Value
        public virtual bool ControlButtonClick(xmlElement el)
        {
            return false;
        }
       
        public virtual ViewControl ClassControl()
        {
            return null;
        }

        [DisplayName("Редактор объекта")]
        [IgnoreAbstract(true)]
        [IconAttribute(Icons.ObjectEditor)]
        [MethodTypeAttribute(MethodType.View)]
        [RunContext(ItemType.Class | ItemType.Object)]
        public virtual ViewControl ObjectView()
        {
            return null;
        }

        /// <summary>
        /// Метод возвращает контрол-обработчик для файла по переданному расширению
        /// </summary>
        /// <param name="ext">расширение файла</param>
        /// <returns>контрол обработчик</returns>
        protected internal virtual QualenixControl GetRunFileControl(string ext)
        {
            // Matches exact extension strings including the dot, so the caller must pass the
            // lower-case form; ".XML" would fall through. Each call creates a new control. An
            // unknown extension returns null.
            switch (ext)
            {
                case ".bak":
                case ".xml":
                case ".oml":
                case ".xqi":
                case ".ocl":
                    return new XmlControl();
                case ".xq":
                case ".xqds":
                    return new XQExplorer();
                case ".oxd":
                    return new DataViewControl();
            }
            return null;
        }

        /// <summary>
        /// метод загружает xml из указанного уаесурса
        /// </summary>
        /// <param name="file_name"></param>
        /// <returns></returns>
        protected internal virtual xmlDocument GetXML(string file_name)
        {
            // An empty name throws before the try block, so that exception reaches the caller.
            // Every error raised inside the try is shown to the user instead, and the method then
            // returns null.
            if (string.IsNullOrEmpty(file_name))
                throw new QualenixException("Не задано имя файла.");
            {
                try
                {
                    xmlDocument res = new xmlDocument();
                    // Names starting with "http" or "www" are fetched by the XQuery doc()
                    // function, not read from disk. Single quotes are doubled to keep the string
                    // literal valid, so a name containing O'Neil is written into the query as
                    // O''Neil. A page that does not yield an XML document with a root is disposed
                    // and reported.
                    if (file_name.StartsWith("http") || file_name.StartsWith("www"))
                    {
                        string val = "doc('" + file_name.Replace("'", "''") + "')";
                        string xml = res.XQuery(val);
                        if (!res.LoadXML(xml) || res.Root == null)
                        {
                            res.Dispose();
                            res = null;
                            throw new QualenixException("Не удалось преобразовать страницу '" + file_name + "'");

                        }
                        return res;
                    }
                    // A local file must exist. If its lower-cased extension is registered in
                    // Common.FileExtMap, the registered handlers decide how it is loaded.
                    // Otherwise it is loaded directly.
                    if (!System.IO.File.Exists(file_name))
                        throw new System.IO.FileNotFoundException("Указанный файл не найден", file_name);
                    System.IO.FileInfo fi = new System.IO.FileInfo(file_name);
                    if (Common.FileExtMap.ContainsKey(fi.Extension.ToLower()))
                    {
                        var mList = Common.FileExtMap[fi.Extension.ToLower()];
                        // With several handlers, the user picks one by its Context.Runable label.
                        // Handlers that are not MainInit, that lack a context or runable, or whose
                        // label is already listed are skipped, so the first handler with each
                        // label wins. If this instance is picked, the file is loaded here.
                        // Otherwise the picked handler's GetXML is used, and a document without a
                        // root counts as failure. A cancelled pick falls through to the null
                        // return.
                        if (mList.Count > 1)
                        {
                            // Если по данному расширению зарегистрировано больше одного обработчика предложим выбрать
                            Dictionary<string, MainInit> oMap = new Dictionary<string, MainInit>();
                            foreach (CoreInit mInit in mList)
                            {
                                MainInit init = mInit as MainInit;
                                if (init == null || init.Context == null || init.Context.Runable == null || oMap.ContainsKey(init.Context.Runable.Label))
                                    continue;
                                oMap.Add(init.Context.Runable.Label, (MainInit)mInit);
                            }
                            // Show
                            object oSel = Dialog.ShowSelectBox(oMap, "Выберите модуль для запуска");
                            if (oSel != null)
                            {
                                if (((KeyValuePair<string, MainInit>)oSel).Value == this)
                                {
                                    res.Load(file_name);
                                    return res;
                                }
                                xmlDocument oRes = ((KeyValuePair<string, MainInit>)oSel).Value.GetXML(file_name);
                                if (oRes != null && oRes.Root != null)
                                    return oRes;
                            }
                        }
                        else
                            foreach (CoreInit mInit in mList)
                            {
                                // With one handler or none, the list is walked in order. Reaching
                                // this instance loads the file directly. Any other MainInit is
                                // asked through its own GetXML, and the first result with a root
                                // is returned.
                                MainInit mi = mInit as MainInit;
                                if (mi == null)
                                    continue;

                                if (mi == this)
                                {
                                    res.Load(file_name);
                                    return res;
                                }
                                xmlDocument resDoc = mi.GetXML(file_name);
                                if (resDoc != null && resDoc.Root != null)
                                    return resDoc;
                            }
                    }
                    else
                    {
                        res.Load(file_name);
                        return res;
                    }
                }
                catch (Exception e)
                {
                    Messages.ShowException(e);
                }
            }
            return null;
        }

        /// <summary>
        /// «Регистрирует модуль» как обработчик для заданного расщирения
        /// </summary>
        /// <param name="ext"></param>
        protected internal void RegFileExt(params string[] ext)
        {
            // Passes this instance and the given extensions to Common.RegFileExtention. The params
            // form lets one call register several extensions.
            Common.RegFileExtention(this, ext);
        }

        /// <summary>
        /// Метод позволяет найти объект по заданему фильтру
        /// </summary>
        /// <returns></returns>
        [DisplayName("Найти объект")]
        [Description("Находит объект в списке")]
        [AccessLevelAttribute(AccessLevel.R)]
        [IconAttribute(Icons.ObjectSearch)]
        [RunContext(ItemType.DataField | ItemType.Field)]
        [MethodTypeAttribute(MethodType.Input | MethodType.Runable)]
        public virtual Item SearchObject()
        {
            // A DataField that sits inside a table allows selecting several objects. Any other
            // DataField allows a single object. Without a DataField, the selection is drawn from
            // the current Class.
            if (DataField != null && DataField.InTable)
                return Dialog.SelectObjects(new SelectMode(DataField));
            if (DataField != null)
                return Dialog.SelectObject(new SelectMode(DataField));
            else
                return Dialog.SelectObject(new SelectMode(Class));
        }

        public virtual Item SelectObject()
        {
            return null;
        }

        public void RunFile(string FileName)
        {
            Common.RunFile(FileName);
        }

        /// <summary>
        /// Starts a BackgroundWorker whose DoWork handler schedules Method on the main
        /// synchronization context. With a delay of zero the method is posted once. With a positive
        /// delay it is posted repeatedly, for example about every 500 ms for a delay of 500, and
        /// the loop has no exit.
        /// </summary>
        protected void CreateAsyncProcess(SimpleMethod Method, int delay)
        {
            AsyncStruct str = new AsyncStruct { method = Method, dalay = delay };
            var bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            bw.RunWorkerAsync(str);
        }

        /// <summary>
        /// Post queues the callback asynchronously, so Method always runs on the main UI thread and
        /// never on this worker thread. Thread.Sleep treats a delay of -1 as an infinite wait, so
        /// the method is posted once and the worker then sleeps for good. Other negative delays
        /// make Sleep throw.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            AsyncStruct str = (AsyncStruct)e.Argument;
            SendOrPostCallback cb = delegate(object meth)
                                        {
                                            str.method();
                                        };
            if (str.dalay == 0)
            {
                Utils.MainSynchronizationContext.Post(cb, null);
                return;
            }
            while (true)
            {
                Utils.MainSynchronizationContext.Post(cb, null);
                Application.DoEvents();
                Thread.Sleep(str.dalay);
            }
        }

        #endregion

        protected internal void ShowMessage(string s)
        {
            Messages.showMessage(s);
        }

        protected internal void ShowException(Exception ex)
        {
            Messages.showException(ex);
        }

        /// <summary>
        /// ctrl must not be null, because its AccessibleName is read before the form is opened.
        /// </summary>
        protected internal Form ShowForm(Control ctrl)
        {
            return Common.OpenForm(ctrl, ctrl.AccessibleName);
        }

        protected internal DialogResult ShowDialog(Control ctrl)
        {
            return Dialog.ShowDialog(ctrl);
        }

        [DisplayName("Учетные записи")]
        [AccessLevel(AccessLevel.Admin)]
        [RunContext(ItemType.Host)]
        [Category("SYSTEM")]
        [IconAttribute(Icons.Contact)]
        [ActiveAttribute(true)]
        public void ShowOwners()
        {
            // Opens a system class found by a fixed path on the current host. Any failure is
            // swallowed and the command silently does nothing, whether Host is null, the class is
            // not found, or the cast fails.
            try
            {
                ((Class)Host.FindClass("/D:SYSTEM/C:000000000000040")).Run();
            }
            catch { }
        }

        protected void state_ShowOwners()
        {
            // All host administration commands share IsHostAdmin for their visibility.
            State.Visible = IsHostAdmin(Host);
        }

        /// <summary>
        /// Requires a non-null, active host whose access level is exactly Admin. This is an
        /// equality test, not an ordering comparison.
        /// </summary>
        static bool IsHostAdmin(Host h)
        {
            return h != null && h.Active && h.AccessLevel == AccessLevel.Admin;
        }
        [DisplayName("Лицензии")]
        [AccessLevel(AccessLevel.Admin)]
        [RunContext(ItemType.Host)]
        [Category("SYSTEM")]
        [IconAttribute(Icons.License)]
        [ActiveAttribute(true)]
        public void ShowLicense()
        {
            // Same pattern as ShowOwners with a different fixed class path. Failures are
            // swallowed.
            try
            {
                ((Class)Host.FindClass("/D:SYSTEM/C:000000000000030")).Run();
            }
            catch { }
        }

        protected void state_ShowLicense()
        {
            State.Visible = IsHostAdmin(Host);
        }

        [DisplayName("Список подключений")]
        [AccessLevel(AccessLevel.Admin)]
        [RunContext(ItemType.Host)]
        [Category("SYSTEM")]
        [IconAttribute(Icons.SourceLink)]
        [ActiveAttribute(true)]
        public void ShowSources()
        {
            // Same pattern as ShowOwners with a different fixed class path. Failures are
            // swallowed.
            try
            {
                ((Class)Host.FindClass("/D:SYSTEM/C:000000000000010")).Run();
            }
            catch { }
        }

        protected void state_ShowSources()
        {
            State.Visible = IsHostAdmin(Host); 
        }

        /// <summary>
        /// Возвращает выбранный класс дочернего элемента
        /// </summary>
        /// <returns></returns>
        [DisplayName("Получить дочерний класс")]
        [Description("Метод предлагает выбрать дочерний класс, возвращает указатель на него")]
        public Class GetChildClass()
        {
            // A class without subclasses returns null without opening the dialog. Otherwise the
            // user's choice, which may be null, is returned.
            if (Class.Classes.Count == 0)
            {
                return null;
            }
            return Dialog.SelectClass(new SelectMode(Class));
        }

        /// <summary>
        /// Возвращает контрол в котором можно отобразить классы
        /// </summary>
        /// <returns></returns>
        [DisplayName("Получить структуру полей класса")]
        [Description("Метод возвращает указатель на контрол")]
        public Control GetClassFieldTree()
        {
            // Each call builds a new ClassFieldTree for the current Class.
            return new ClassFieldTree(Class);
        }

        [RunContext(ItemType.Host)]
        [DisplayName("Включить")]
        [IconAttribute("NetComp")]
        [ActiveAttribute(true)]
        public void HostActivate()
        {
            // Flips the connection state. Host must be set, which state_HostActivate ensures by
            // hiding the command when it is null.
            Host.Active = !Host.Active;
        }

        protected void state_HostActivate()
        {
            // The label and icon follow the current state. An active host offers disconnecting and
            // an inactive one offers connecting. The command is always enabled and visible
            // whenever a host exists.
            if (Host != null && Host.Active)
            {
                State.DisplayName = "Отключитьcя от  сервера";
                State.IconIndex = Images.GetImageIndex(Icons.Disconnect);
            }
            else
            {
                State.DisplayName = "Подключиться к серверу";
                State.IconIndex = Images.GetImageIndex(Icons.Connect);
            }
            State.Visible = Host != null;
            State.Enabled = true;
        }

        [RunContext(ItemType.Host)]
        [ShortName("Перезапуск")]
        [DisplayName("Перезапустить сервер")]
        [IconAttribute(Icons.Update)]
        [ActiveAttribute(true)]
        public void RestartHost()
        {
            // Host must not be null. Visibility is limited to active admin hosts by
            // state_RestartHost.
            Host.Restart(true);
        }

        protected void state_RestartHost()
        {
            State.Visible = IsHostAdmin(Host);
        }

        [DisplayName("Удалить")]
        [ShortName("Удалить")]
        [Description("Удаляет выбранный элемент")]
        [AccessLevelAttribute(AccessLevel.RWCD)]
        [IconAttribute(Icons.Delete)]
        [ActiveAttribute(true)]
        [UseList(true)]
        [ViewMode(ViewModes.ChildList | ViewModes.Search | ViewModes.Tree | ViewModes.Grid)]
        [ShortCut(Keys.Delete)]
        [Category("Main")]
        [ExcludeViewContext(ItemType.ObjectList)]
        public void Remove()
        {
            // Does nothing when the method context marks this command inactive, or when there is
            // no run item. Otherwise removal is delegated to an ActionRemove over the run item,
            // run in dialog mode and disposed afterwards.
            if (Context != null && Context.Method != null && !Context.Method.Active)
            {
                return;
            }

            Item ritem = RunItem;
            if (ritem == null)
            {
                return;
            }

            using (ixreTra.ActionRemove action = new ixreTra.ActionRemove(ritem))
            {
                action.Run(ActionDialog.dialog);
            }
        }

        /// <summary>
        /// A list run item is always shown with the plural label. A single item is shown in Search
        /// view or when it can be removed, with a label built from its lower-cased type label. An
        /// object stays enabled only if it was already enabled and is not read-only. Other single
        /// items are disabled in Search view. The description copies the final label.
        /// </summary>
        protected void state_Remove()
        {
            Item ritem = RunItem;
            if (ritem == null)
            {
                return;
            }
            if (ritem.IsList)
            {
                State.Visible = true;
                State.DisplayName = "Удалить выбранные элементы";
            }
            else
            {
                State.Visible = State.Source == ViewModes.Search || ritem.CanRemove;
                State.DisplayName = "Удалить " + ritem.TypeLabel.ToLower();
            }
            
            Object obj = ritem as Object;
            if (obj != null)
            {
                State.Enabled = State.Enabled && ! obj.ReadOnly;
            }
            else
            {
                State.Enabled = State.Source != ViewModes.Search || ritem.IsList;
            }
            State.Description = State.DisplayName;
        }

        #region methodes

        [AccessLevel(AccessLevel.Admin)]
        [ActiveAttribute(true)]
        [Category("Security")]
        [DisplayName("Роль")]
        [IconAttribute(Icons.User)]
        [RunContext(ItemType.DomainSolution)]
        [UseInPart(ItemType.RootPart)]
        public void SetSolutionRole()
        {
            // Applies only to a DomainSolution run item. A null InputBox result cancels. Any other
            // text, including an empty one, becomes the role and is saved immediately.
            DomainSolution ds = RunItem as DomainSolution;
            if (ds == null) return;

            string res = Dialog.InputBox("Введите название роли", ds.Role);
            if (res == null) return;
            ds.Role = res;
            ((Item)ds).Save();
        }

        [AccessLevel(AccessLevel.Admin)]
        [ActiveAttribute(true)]
        [Category("Security")]
        [DisplayName("Права")]
        [IconAttribute(Icons.IdentityObject)]
        [RunContext(ItemType.ClassView | ItemType.List)]
        public void SetViewAccess()
        {
            // Offers six access levels in a fixed order for a ClassView run item. A null selection
            // leaves the access unchanged. Otherwise the selection is unboxed to AccessLevel and
            // assigned.
            List<AccessLevel> accessLevel = new List<AccessLevel>();
            accessLevel.Add(AccessLevel.R);
            accessLevel.Add(AccessLevel.RW);
            accessLevel.Add(AccessLevel.RWC);
            accessLevel.Add(AccessLevel.RWCD);
            accessLevel.Add(AccessLevel.Admin);
            accessLevel.Add(AccessLevel.None);

            ClassView rit = RunItem as ClassView;
            if (rit == null) return;

            object ch = Dialog.ShowSelectBox(accessLevel, "Выберите уровень доступа", false, rit.Access);

            if (ch == null) return;
            rit.Access = (AccessLevel)ch;
        }

        protected void state_SetViewAccess()
        {
            Item i = RunItem;
            State.Visible = i != null && i.ItemType == ItemType.ClassView;
        }

        [AccessLevel(AccessLevel.Admin)]
        [ActiveAttribute(true)]
        [Category("Security")]
        [DisplayName("Спрятать ссылку")]
        [IconAttribute(Icons.Lock)]
        [RunContext(ItemType.ClassView | ItemType.List)]
        [UseList(true)]
        public void HideLink()
        {
            // A list takes its new value from its first item. The opposite of that item's Hide is
            // applied to every item, so a mixed selection becomes uniform. For example, if the
            // first item is hidden and the rest are shown, all become shown. Every item must be a
            // ClassView because of the cast. A single ClassView is simply toggled.
            Item i = RunItem;
            if (i == null) return;
            ClassView cv;
            if (i.IsList)
            {
                ItemList list = i as ItemList;
                if (list == null || list.Count <= 0)
                    return;

                cv = list[0] as ClassView;
                if (cv != null)
                {
                    bool b = !cv.Hide;
                    foreach (object item in list)
                    {
                        ((ClassView)item).Hide = b;
                    }
                }

            }
            else
            {
                cv = i as ClassView;
                if (cv != null)
                    cv.Hide = !cv.Hide;
            }
        }

        /// <summary>
        /// The label follows the Hide state of the run item, or of the first item in a list, and
        /// offers the opposite action. An empty list, or an item that is not a ClassView, hides the
        /// command.
        /// </summary>
        protected void state_HideLink()
        {
            Item i = RunItem;
            if (i == null) return;

            ClassView cv;
            if (i.IsList)
            {
                ItemList list = i as ItemList;
                if (list == null || list.Count <= 0)
                {
                    State.Visible = false;
                    return;
                }

                cv = list[0] as ClassView;
            }
            else
                cv = i as ClassView;
            
            if (cv != null)
                State.DisplayName = cv.Hide ? "Показать ссылку" : "Спрятать ссылку";
            else
                State.Visible = false;

        }
        /// <summary>
        /// Метод для обновления представления родительского объекта (любого)
        /// </summary>
        /// <returns></returns>
        [AccessLevel(AccessLevel.Admin)]
        [ActiveAttribute(true)]
        [Category("Администратор")]
        [DisplayName("Обновить")]
        [IconAttribute(Icons.Update)]
        [ShortCut(Keys.F5)]
        [SortIndex(-70)]
        public void RefreshItem()
        {
            // Reset runs before FireOnChange, so listeners notified by FireOnChange read the item
            // after it has been reset. Without a run item nothing happens.
            Item r = RunItem;
            if (r != null)
            {
                r.Reset();
                r.FireOnChange();
            }
        }

        /// <summary>
        /// метод перемещения либо копирования объектов
        /// </summary>
        [RunContextAttribute(ItemType.ObjectList | ItemType.Object)]
        [ViewContext(ItemType.Class)]
        [DisplayName("Копировать/переместить объект(ы)")]
        [ShortNameAttribute("Копировать")]
        [IconAttribute(Icons.NewObject, Icons.UserConfirm)]
        [ViewMode(ViewModes.Search)]
        [ActiveAttribute(true)]
        [Category("Main")]
        [AccessLevelAttribute(AccessLevel.RWCD)]
        [UseList(true)]
        public void MoveObject()
        {
            // Делаем коприрование и перемещение одним методом
            bool move = false;
            // Copying and moving share one flow. Button 1 copies and button 2 moves. Any other
            // result aborts before classes are chosen. The whole ObjectList is then copied or
            // moved into each selected class in turn, and a cancelled class selection ends the
            // command.
            string copyText = "Копировать";
            string moveText = "Переместить";

            switch (Dialog.ShowDialog("Выберите действие", copyText, moveText))
            {
                case 1: move = false; break;
                case 2: move = true; break;
                default: return;
            }

            ItemList classes;
            if (!Dialog.selectDataClasses(Class, out classes))
                return;

            foreach (Class c in classes)
            {
                if (move)
                    ObjectList.MoveTo(c);
                else
                    ObjectList.CopyTo(c);
            }
        }

        protected void state_MoveObject()
        {
            state_visible_objects();
        }

        #endregion

        [RunContext(ItemType.List | ItemType.Object | ItemType.Class | ItemType.XQuery | ItemType.DataSet)]
        [DisplayName("XML")]
        [Description("Показать XML")]
        [AccessLevel(AccessLevel.Admin)]
        [ShortCut(Keys.F12)]
        [IgnoreAbstract(false)]
        [MethodType(MethodType.View)]
        [IconAttribute(Icons.XML)]
        public ViewControl ShowXml()
        {
            // Without a run item no view is built. Otherwise a new XmlControl is created for the
            // current Control and the item.
            Item i = RunItem;
            if (i == null)
            {
                return null;
            }
            return new XmlControl(Control, i);
        }

        [RunContext(ItemType.Class | ItemType.Host | ItemType.Domain | ItemType.List)]
        [AccessLevel(AccessLevel.Admin)]
        [ActiveAttribute(true)]
        [Category("Администратор")]
        [DisplayName("Открыть папку")]
        [IconAttribute(Icons.OpenFolder, Icons.OpenFolderClass)]
        [ShortCut(Keys.Control | Keys.O)]
        [SortIndex(-80)]
        public void OpenFolder()
        {
            // Opens the folder that matches the run item's type. Domain-like, list, task and
            // object-list items use the domain class folder. An object uses its own folder. A host
            // uses the folder chosen below. Every other type uses the current class folder.
            Item item = RunItem;
            if (item == null)
            {
                return;
            }
            switch (item.ItemType)
            {
                case ItemType.Tree:
                case ItemType.Domain:
                case ItemType.HostList:
                case ItemType.Task:
                case ItemType.TaskList:
                case ItemType.DomainList:
                // The combined flag value is matched exactly, so only an item whose ItemType is
                // precisely Definition together with Domain takes this branch.
                case ItemType.Definition | ItemType.Domain:
                case ItemType.ObjectList:
                    FolderShow.show(Domain.Class.Dir);
                    break;
                case ItemType.Host:
                    {
                        string path;
                        // A local host uses the path attribute of the ROOT object in a fixed
                        // system class of the local host, and returns if that host or its System
                        // is missing. A remote host uses the first existing cache folder named
                        // after its Id. The candidates are the all-users settings path, then the
                        // application directory, then the user settings path. The last candidate
                        // is used even if it does not exist. For example, host Id 7 gives
                        // caches\h.7 under each base.
                        if (Host.IsLocal)
                        {
                            Host h = Connection.LocalHost;
                            if (h == null || h.System == null)
                            {
                                return;
                            }
                            path = h.System.GetClass("000000000000010").FindObjectByName("ROOT").Root.GetAttribute("path");
                        }
                        else
                        {
                            path = INI.AllSettingsPath + "caches\\h." + Host.Id;
                            if (!System.IO.Directory.Exists(path))
                            {
                                path = System.AppDomain.CurrentDomain.BaseDirectory + "caches\\h." + Host.Id;
                                if (!System.IO.Directory.Exists(path))
                                {
                                    path = INI.UserSettingsPath + "caches\\h." + Host.Id;
                                }
                            }
                        }

                        System.Diagnostics.Process.Start("explorer", path);
                        break;
                    }
                case ItemType.Object:
                    Object obj = Object;
                    if (obj != null)
                    {
                        FolderShow.show((obj).Dir);
                    }
                    break;
                default:
                    FolderShow.show(Class.Dir);
                    break;
            }
        }

        [RunContext(ItemType.Field | ItemType.Class)]
        [ViewContextAttribute(ItemType.Class)]
        [DisplayName("Переименовать")]
        [IconAttribute("Edit")]
        [ShortCut(Keys.F2)]
        [SortIndex(-90)]
        [AccessLevel(AccessLevel.Admin)]
        [ActiveAttribute(true)]
        [Category("Администратор")]
        public void Rename()
        {
            // The dialog starts with the current name. Only a confirmed input renames the item,
            // and a cancel leaves it untouched.
            Item item =  RunItem;
            if (item == null)
            {
                return;
            }
            string name = item.Name;
            if (Dialog.InputString("Введите новое имя", name, out name))
            {
                item.Rename(name);
            }
        }

        /// <summary>
        /// For a field run item, the command is shown only when the context Field is not inherited
        /// and its class has Admin access. For a class run item, it is shown only for a class
        /// without a Parent that has Admin access. Other item types keep their state as it is.
        /// </summary>
        protected void state_Rename()
        {
            Item item = RunItem;
            if (item == null)
            {
                return;
            }
            Field field = item as Field;
            if (field != null)
            {
                State.Enabled = State.Visible = Field != null && !Field.IsInherited && Class != null && Class.AccessLevel == AccessLevel.Admin;
            }
            else
            {
                Class cl = item as Class;
                if (cl != null)
                {
                    State.Enabled = State.Visible = Class != null && Class.Parent == null && Class.AccessLevel == AccessLevel.Admin;
                }
            }
        }

        #region Field methodes

        /// <summary>
        /// Передвигает поле вверх
        /// </summary>
        [RunContext(ItemType.Field)]
        [DisplayName("Выше")]
        [Description("Переместить поле выше")]
        [ShortCut(Keys.Up | Keys.Control)]
        [IconAttribute("Up")]
        [ActiveAttribute(true)]
        public void FieldUp()
        {
            // Field must not be null. Moving is allowed only for fields state_FieldUp shows and
            // enables.
            Field.moveUp();
        }

        protected void state_FieldUp()
        {
            // Enabled is first reset to true so a stale disable does not persist. A top field or a
            // field with a Parent is then disabled with an explanation. Because of the else, a top
            // field keeps the top-field message.
            State.Enabled = true;
            if (Field != null)
            {
                State.Visible = !Field.IsInherited && Field.AccessLevel == AccessLevel.Admin;
                if (Field.topField)
                {
                    State.Enabled = false;
                    State.Description = "Невозможно переместить поле выше";
                }
                else if (Field.Parent != null)
                {
                    State.Enabled = false;
                    State.Description = "Невозможно переместить наследное поле";
                }
            }
        }

        /// <summary>
        /// Передвигает поле вниз
        /// </summary>
        [RunContext(ItemType.Field)]
        [DisplayName("Ниже")]
        [Description("Переместить поле ниже")]
        [ShortCut(Keys.Back | Keys.Space | Keys.Control)]
        [IconAttribute("Down")]
        [ActiveAttribute(true)]
        public void FieldDown()
        {
            // Field must not be null. Moving is allowed only for fields state_FieldDown shows and
            // enables.
            Field.moveDown();
        }

        protected void state_FieldDown()
        {
            // Enabled is reset first, as in state_FieldUp. Here the two checks are independent, so
            // when a bottom field also has a Parent, the inherited-field description is the one
            // left.
            State.Enabled = true;
            if (Field != null)
            {
                State.Visible = !Field.IsInherited && Field.AccessLevel == AccessLevel.Admin;
                if (Field.bottomField)
                {
                    State.Enabled = false;
                    State.Description = "Невозможно переместить поле ниже";
                }
                if (Field.Parent != null)
                {
                    State.Enabled = false;
                    State.Description = "Невозможно переместить наследное поле";
                }
            }
        }

        [RunContext(ItemType.Field)]
        [ShortNameAttribute("Создать влож.")]
        [DisplayName("Создать вложенное поле")]
        [ShortCut(Keys.Enter | Keys.Space | Keys.Control)]
        [IconAttribute(Icons.NewField, Icons.Plus)]
        [ActiveAttribute(true)]
        public void CreateSubField()
        {
            // A confirmed field description creates a sub-field under the current Field in its
            // class, with false passed as the third argument. A cancelled dialog creates nothing.
            FieldDescription fd;
            if (Dialog.CreateField(out fd))
            {
                Field.Class.CreateField(Field, fd, false);
            }
        }
        #endregion

        public virtual Control GetLogFieldControl()
        {
            // Returns a log control only when the run item is a Field. For any other run item it
            // returns null.
            Field fieldClass = RunItem as Field;
            if (fieldClass == null)
            {
                return null;
            }
            return new LogFieldControl(fieldClass);
        }   
    }
}
