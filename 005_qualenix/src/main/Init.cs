/*
 * Exposes the commands for the item the user is working on: desktop, object pickers, open and web
 * links, list, tree and history views, security and user assignment, and file-store actions. Each
 * public method carries attributes that give its menu text, icon, category, shortcut, access level
 * and the item types it applies to, and it works on the context members inherited from MainInit
 * (RunItem, Class, Field, DataField, Domain, Host, Control). Methods named state_ plus a command
 * name set the State properties (visibility, enabled, label, icon) that go with that command. Most
 * commands either return a control or form for the caller to host, or open a dialog and, only on
 * OK, write the user's changes back to the item.
 */
using System;
using System.Windows.Forms;
using ixreTra;
using ixreTra.Views;
using qualenix;
using qualenix.Attributes;
using System.ComponentModel;
using qualenix.Visual.Grid;
using cyroVel.Dialogs;
using System.Drawing;
using System.Collections.Generic;
using QWhale.Editor;


namespace main
{
    /// <summary>
    /// Command set for the main module; each member reads its context (RunItem, Class, Field,
    /// DataField, Domain, Host, Control) from the MainInit base rather than from parameters.
    /// </summary>
    public class Init : MainInit
    {
        #region workTable Methods
 
        /// <summary>
        /// Returns the desktop control built over the hosting Control and the current RunItem, for
        /// the item types listed in RunContext.
        /// </summary>
        [DisplayName("Рабочий стол"),  
        MethodType(MethodType.ShowControl), 
        RunContext(ItemType.Host | ItemType.File | ItemType.FileStore | ItemType.Domain | ItemType.ClassDesigner | ItemType.XQuery | ItemType.Dir ) 
        ]
        public ViewControl WorkTableControl()
        {
            // The check comes before construction so the desktop control is never created without
            // an item.
            if (RunItem == null) throw new Exception("RunItem == null");
            return new WorkTableControl(Control, RunItem);
        }
        #endregion
 
        #region SelectObject

        /// <summary>
        /// Команда вызвана для поля класса (в том числе поля данных объекта).
        /// </summary>
        private bool IsField { get { return Field != null; } }

        /// <summary>
        /// Команда вызвана для поля данных объекта.
        /// </summary>
        private bool IsDataField { get { return DataField != null; } }
 
        /// <summary>
        /// Opens a picker over a class and returns what the user chose: an ObjectList from a
        /// multi-select form for a data field placed in a table, or a single qualenix.Object from a
        /// modal form otherwise. Null means nothing was chosen, the form refused to open, or the
        /// dialog did not end with OK.
        /// </summary>
        [DisplayName("Выбрать объект")]
        [Description("Выбирает объект из таблицы")]
        [AccessLevel(AccessLevel.RWC)]
        [RunContext(ItemType.Field | ItemType.StaticField | ItemType.DataField)]
        [Icon(Icons.OpenItem, Icons.SelectObject)]
        [MethodType(MethodType.Select)]
        public override qualenix.Item SelectObject()
        {
            // For a data field the picker lists the field's linked class, not the class the
            // command runs in; for any other field it uses Class.
            Class selClass = IsDataField ? DataField.LinkClass : Class;

            // A quantity column is turned on only for a field whose owner's table description has
            // a non-empty QttField; when IsField is false the && stops evaluation, so no
            // TableField is built.
            bool useQtt = IsField && new TableField(Field.Owner as Field).QttField.Length > 0;
 
            // A data field placed in a table gets a multi-select form and returns an ObjectList.
            // Every other field gets a single-object modal form and returns one qualenix.Object.
            if (IsDataField && (DataField as Field).InTable)
            {
                // The using block disposes the form on every exit, including the returns inside
                // it.
                using (ViewForm SelectionForm = new ViewForm(selClass, selClass.DefaultView, ViewMode.Selection))
                {
                    // CancelOpen is checked before any handler is attached, so a form that refused
                    // to open is disposed without being shown and the caller gets null.
                    if (SelectionForm.CancelOpen)
                        return null;
                    ObjectList res = null;
 
                    // The handler records ResultItem as the form closes; after an OK the code
                    // falls back to reading ResultItem directly if the handler left res null.
                    SelectionForm.FormClosing += delegate(object s, FormClosingEventArgs e) { res = SelectionForm.ResultItem as ObjectList; };
                    SelectionForm.Text += " (выберите несколько объектов)";
                    SelectionForm.SelectionControl.UseQtt = useQtt;
                    // Only OK returns a list; any other dialog result drops out of the using block
                    // to the final return null.
                    if (SelectionForm.ShowWaitForm() == DialogResult.OK)
                    { 
                        // If ResultItem is not an ObjectList both reads give null, and null is
                        // returned even though the user pressed OK.
                        if (res == null)
                            res = SelectionForm.ResultItem as ObjectList;
                        return res;
                    }

                } 
            }
            else
            {
                // Single-object branch: the same class and default view, opened in Modal mode.
                using (ViewForm SelectForm = new ViewForm(selClass, selClass.DefaultView, ViewMode.Modal))
                {
                    if (SelectForm.CancelOpen)
                        return null;
                    SelectForm.Text += " (выберите объект)";
                    qualenix.Object res = null;
                    // As in the multi-select branch, the result is taken at closing time, with a
                    // direct read of ResultItem after OK as the fallback.
                    SelectForm.FormClosing += delegate(object s, FormClosingEventArgs e) { res = SelectForm.ResultItem as qualenix.Object; };
                    if (SelectForm.ShowWaitForm() == DialogResult.OK)
                    {
                        if (res == null)
                            res = SelectForm.ResultItem as qualenix.Object;
                        // An OK with no object selected closes the form and returns null, which
                        // the caller cannot tell apart from a cancel.
                        if (res == null)
                        {
                            SelectForm.Close();
                            return null;
                        }
                        // Recalc is called on the chosen object before it is handed back.
                        res.Recalc();
                        SelectForm.Close();
                        return res;
                    }
                }
            }
            // Reached after a non-OK result in either branch.
            return null;
        }
        #endregion
 
        #region ShowHostWeb
        /// <summary>
        /// Admin-only command that opens a class tree over the host application's "web" directory,
        /// titled with the host label; it does nothing when that directory is absent.
        /// </summary>
        [RunContext(ItemType.Host)]
        [AccessLevel(AccessLevel.Admin)]
        [Active(true)]
        public void ShowHostWeb()
        {
            Dir webDir = Host.AppDir.GetDir("web");
            if (webDir == null) return;
            ClassTree ct = new ClassTree(webDir);
            ct.Text = "Web сервера \"" + Host.DisplayLabel + "\"";
            ShowForm(ct);
        }
        #endregion
 
        #region ShowHostLog
        [Active(true)]
        [AccessLevel(AccessLevel.Admin)]
        [DisplayName("Открыть логи"), 
        RunContext(ItemType.Host),
        ViewMode(ViewModes.Global),
        Category("Security"),
        Icon(Icons.Log)
        ]

        public void ShowHostLog()
        {
            // Same pattern as ShowHostWeb, but for the "logs" directory, with its own window
            // title.
            Dir logDir = Host.AppDir.GetDir("logs");
            if (logDir == null) return;
            ClassTree ct = new ClassTree(logDir);
            ct.Text = "Логи сервера \"" + Host.DisplayLabel + "\"";
            ShowForm(ct);
        }
        #endregion

        #region Open
        /// <summary>
        /// Opens the current RunItem in the way that suits its ItemType, such as a view form, a
        /// class tree, an editor, a folder or a file, or by running another named command on the
        /// item. It returns the shown form or control, or null when the work is done in place or
        /// the type is not handled.
        /// </summary>
        [DisplayName("Открыть"),
        ShortName("Открыть"),
        MethodType(MethodType.Open),
        Icon(Icons.Open),
        ViewMode(ViewModes.Window),
        IgnoreAbstract(true),
        Active(true),
        UseList(false),
        Category("Main"),
        SortIndex(-100),
        ExcludeViewContext(ItemType.Object)
        ]
        public override object Open()
        {
            Item item = RunItem;
            if (item == null)
                throw new Exception("RunItem == null");
            // The view-permission check applies only to ClassItem instances; other item types pass
            // through here whatever their AccessLevel.
            if (item is ClassItem && item.AccessLevel < AccessLevel.P)
                throw new Exception("Нет прав на просмотр '" + item.Label + "'!!!");

            // Walks up from Control through its parents to the first ViewForm, which may be
            // Control itself; null if none is found before the top of the chain.
            ViewForm qualenixForm = null;
            Control parent = Control;
            while (parent != null && qualenixForm == null)
            {
                qualenixForm = parent as ViewForm;
                parent = parent.Parent;
            }

            switch (item.ItemType)
            {
                // Outside a ViewForm an object opens in a new form; inside one the existing form
                // reloads with the item, and the method returns null.
                case ItemType.Object: // Объект
                    {
                        if (qualenixForm == null)
                            return ShowForm(new ViewForm(item));
                        else
                            qualenixForm.LoadView(item);
                    }
                    break;
                case ItemType.Class:
                case ItemType.ClassDesigner:
                    {
                        // An abstract class with static fields opens through the ShowStatic
                        // command, which is run by name, instead of through a view over the class
                        // itself.
                        if (Class.IsAbstract && Class.StaticFields.Count > 0)
                            return (Class.Run("ShowStatic") as Form);
                        ViewForm form = new ViewForm(Class);
                        // A form whose CancelOpen is set is never shown, and null is returned.
                        return form.CancelOpen ? (Form)null : (ShowForm(form));
                    }
                case ItemType.Host: //  Хост
                    {
                        // The three choices map to cases 1, 2 and 3 in the order listed; any other
                        // return value from the dialog returns null.
                        int sel = Dialog.ShowDialog("Открыть хост '" + Host.Label + "'",
                            new string[] { "От имени текущего пользователя", "Выбрать другого пользователя", "WEB" });
                        switch (sel)
                        {
                            case 1:
                                {
                                    ClassTree ct = new ClassTree(Host);
                                    ct.Text = Host.DisplayLabel;
                                    return ShowForm(ct);
                                }
                            case 2:
                                {
                                    // Logs in on a new connection and looks up the host with the
                                    // same Id there; a failed login or an unknown host returns
                                    // null.
                                    Connection connection = new Connection(true, true);
                                    if (!connection.Login())
                                        return null;
                                    Host host = connection.Hosts[Host.Id] as Host;
                                    if (host == null)
                                        return null;
                                    ClassTree ct = new ClassTree(host);
                                    ct.Text = host.DisplayLabel;
                                    // When the new connection has a user object, its name is
                                    // appended to the title, giving "<host label> [<user name>]".
                                    if (connection.UserObject != null)
                                        ct.Text += " [" + ((Item)connection.UserObject).Name + "]";
                                    return ShowForm(ct);
                                }
                            case 3:
                                {
                                    Common.RunApp("http://" + Host.IP + ":" + Host.WebPort);
                                } break;
                            default:
                                {
                                    return null;
                                }
                        }
                    } break;
                // With a data-field context this returns an ObjectControl over it; otherwise it
                // returns whatever running the field's type class gives; if neither applies it
                // falls through to null.
                case ItemType.DataField: // Поле
                    {
                        if (IsDataField)
                            return new ObjectControl(DataField);
                        else if (Field.TypeClass != null)
                            return Field.TypeClass.Run();
                    } break;
                // Directories are shown through FolderShow, and the method returns null.
                case ItemType.Dir:// Каталог
                    {
                        Dir dir = item as Dir;
                        if (dir != null)
                            FolderShow.show(dir);
                    } break;
                case ItemType.File: // Файл
                    {
                        // Uses the selection in ItemList, not RunItem: each selected item is cast
                        // to File, loaded, and passed to RunFile. Nothing happens when ItemList is
                        // null.
                        if (ItemList != null)
                            foreach (Item file in ItemList)
                                Common.RunFile((file as File).Load());
                    } break;
                // Opens the query text in an editor; only an OK writes the edited text back to
                // xq.XQ, and the result is null either way.
                case ItemType.XQuery: // XQuery
                    {
                        XQuery xq = item as XQuery;
                        if (xq == null)
                            return null;
                        XQExplorer xExp = new XQExplorer(xq) { AccessibleName = "XQUERY.EDITOR", XQText = xq.XQ };
                        if (xExp.ShowWaitForm("XQuery: " + item.Label) == DialogResult.OK)
                            xq.XQ = xExp.XQText;
                        return null;
                    }
                // File stores are opened by running their OpenStore command by name.
                case ItemType.FileStore: // Хранилище файлов
                    {
                        item.Run("OpenStore");
                    } break;
                // These item types all run the command named "OpenSequrity" on the item; the name
                // is passed exactly as written.
                case ItemType.Storage:
                case ItemType.WorkPlace:
                case ItemType.Workbench:
                case ItemType.DomSolution:
                case ItemType.Group:
                    {
                        item.Run("OpenSequrity");
                    }
                    break;
                // These item types do not open themselves: each shows a view form over the current
                // Domain.
                case ItemType.StaticField:
                case ItemType.Method:
                case ItemType.Index:
                case ItemType.Link:
                case ItemType.Menu:
                case ItemType.Domain:
                case ItemType.DomView:
                    {
                        return ShowForm(new ViewForm(Domain));
                    }
            }
            // Reached when an item was handled in place, and for item types with no case above.
            return null;
        }
 
        /// <summary>
        /// Visible only when there is a RunItem that is a Host or has at least P access. Enabled
        /// when the command comes from a menu or when RunItem is not the item already shown
        /// (ViewItem). The label becomes, for example, "Открыть &lt;type label&gt; '&lt;item label
        /// cut to 50 characters&gt;'".
        /// </summary>
        protected void state_Open()
        {
            State.Visible = RunItem != null &&
               (RunItem is Host || RunItem.AccessLevel >= AccessLevel.P);
            State.Enabled = State.Source == ViewModes.Menu || RunItem != ViewItem;
            // Returns after Visible and Enabled are set, so with no RunItem the icon and label are
            // left unchanged.
            if (RunItem == null)
                return;
            State.IconIndex = RunItem.ImageIndex;
            State.DisplayName = "Открыть " + RunItem.TypeLabel.ToLower() + " '" + Utils.TextLimit(RunItem.Label, 50) + "'";
            State.Description = State.DisplayName;
        }

        #endregion
 
        #region OpenWeb
        /// <summary>
        /// Copies the item's WebId to the clipboard and opens it with RunApp. An object is replaced
        /// by its class first, so both the link and the permission check refer to the class.
        /// </summary>
        [DisplayName("Web"), ShortName("Web"),
        Description("Скопировать и открыть ссылку"),
        Icon(Icons.Link),
        IgnoreAbstract(true),
        Active(true),
        Category("Web")
        ]
        public object OpenWeb()
        {
            if (RunItem == null)
                throw new Exception("RunItem == null");
            Item item = RunItem;
            if (item is qualenix.Object)
            {
                item = RunItem.Class;
                // The exception text names "run" while the value checked is the object's Class.
                if (item == null) throw new Exception("run == null");
            }
            if (item.AccessLevel < AccessLevel.P)
                throw new Exception("Нет прав на просмотр '" + item.Label + "'!!!");

            // The clipboard is filled before the link is opened, so the link is still copied if
            // RunApp fails.
            Clipboard.SetText(item.WebId);
            Common.RunApp(item.WebId);
            return null;
        }

        /// <summary>
        /// Uses the same visibility rule as state_Open, but leaves Enabled and the label unchanged.
        /// </summary>
        protected void state_OpenWeb()
        {
            State.Visible = RunItem != null &&
                (RunItem is Host || RunItem.AccessLevel >= AccessLevel.P);
        }
        #endregion

        #region Class Configuration
 
        /// <summary>
        /// Admin command on F4 that opens the "ClassConfig" view in a window. The ClassConfig
        /// command further down shares the F4 shortcut and short name, but applies to other item
        /// types and returns a control instead of a form.
        /// </summary>
        [DisplayName("Настройка"),
        Description("Открыть конфигуратор для выбранного класса"),
        Category("Администратор"),
        Icon(Icons.Properties),
        RunContext(ItemType.Host | ItemType.File | ItemType.FileStore | ItemType.Domain | ItemType.ClassDesigner |
        ItemType.XQuery | ItemType.Dir | ItemType.Class),
        ViewContext(ItemType.ClassAll),
        ActiveAttribute(true),
        AccessLevel(AccessLevel.Admin),
        SortIndex(-100), ShortCut(Keys.F4)
        , ShortName("Конфигуратор")    // отображается в списке меню без описания контекста
        ]
        public Form ShowClassConfig()
        {
            // Configures RunItem when it is a StructureItem, and falls back to the context Class
            // otherwise.
            return ShowForm(new ViewForm(RunItem as StructureItem ?? Class, "ClassConfig", ViewMode.Window));
        }
        #endregion

        #region ListControl
 
        /// <summary>
        /// Hands the class's object-list control over to GridControl, so both entry points build
        /// the same grid.
        /// </summary>
        [RunContext(ItemType.Class | ItemType.DataField)]
        [ViewContext(ItemType.Class)]
        [DisplayName("Список объектов")]
        [Active(true) /* это активный метод */ ]
        [Icon(Icons.List)]
        [Browsable(false) /* этот метод не отображается в конфигураторе - т.к. он только для привязки другого контрола */ ]
        [Category("Список объектов") /* использовать методы этой категории в панели */ ]
        [MethodType(MethodType.ShowControl /*  этот метод возвращает контрол */ )]
        public override ViewControl ClassControl()
        {
            return GridControl();
        }

        /// <summary>
        /// For a data-field context the grid shows the field's type class and loads the rows linked
        /// to the field's owning object; otherwise it is a grid over Class, and no linked load is
        /// done here.
        /// </summary>
        public ViewControl GridControl()
        {
            DataField dataField = RunItem as DataField;
            Class dataClass = dataField != null ? dataField.TypeClass : Class;
            GridControl gridControl = new GridControl(Control, dataClass);
            if (dataField != null)
                gridControl.LoadLinkedGrid(dataClass, dataField.Object);
            return gridControl;
        }

        #endregion
 
        #region TreeControl
        /// <summary>
        /// Tree view of a class, or of a data field's type class, on F8.
        /// </summary>
        [RunContext(ItemType.Class | ItemType.DataField)]
        [ViewContext(ItemType.Class)]
        [DisplayName("Дерево объектов")]
        [ShortCut(Keys.F8)]
        [IgnoreAbstract(true)]
        [Icon(Icons.TreeList, Icons.TreeView)]
        [Active(true) /* это активный метод */ ]
        [Category("Список объектов")]
        [MethodType(MethodType.ShowControl /*  этот метод возвращает контрол */ )]
        public ViewControl TreeControl()
        {
            DataField dataField = RunItem as DataField;
            Class dataClass = dataField != null ? dataField.TypeClass : Class;
            // A class with no fields gets no tree; null is returned instead of a control.
            if (dataClass.Fields.Count == 0)
                return null;
            return new TreeControl(Control, dataClass);
        }
 
        #endregion

        #region objectHistory
        /// <summary>
        /// History of a single object; the true argument is the only difference from ObjectsHistory
        /// below.
        /// </summary>
        [DisplayName("История объекта"),
        ShortName("История"), Active(true), Category("Информация"), Icon(Icons.Calendar),
        Description("Показать историю изменений объекта"),
        RunContext(ItemType.Object),
        ViewContext(ItemType.Object),
        AccessLevel(AccessLevel.RW),
        MethodType(MethodType.ShowControl/*  этот метод возвращает контрол */)]
        public qualenix.ViewControl ShowObjectHistory()
        {
            return new ObjectHistoryControl(Control, RunItem, true);
        }
        #endregion
 
        #region ObjectsHistory
        /// <summary>
        /// Class-level history, built with the same control as ShowObjectHistory but passing false.
        /// </summary>
        [DisplayName("История объектов"),
        Description("Показать историю изменений объектов"),
        RunContext(ItemType.Class | ItemType.DataField),
        ViewContext(ItemType.Class),
        AccessLevel(AccessLevel.RW),
        Icon(Icons.Calendar),
        Active(true),
        Category("Информация"),
        MethodType(MethodType.ShowControl/*  этот метод возвращает контрол */)]
        public qualenix.ViewControl ObjectsHistory()
        {
            return new ObjectHistoryControl(Control, RunItem, false);
        }
 
        #endregion

        #region ClassData
        /// <summary>
        /// Opens the data shared by the whole context: a domain's details object when RunItem is a
        /// Domain, otherwise the class's static object.
        /// </summary>
        [RunContext(ItemType.ClassAll)]
        [DisplayName("Общие данные"),// отображается в списке меню с описанием контекста
        Description("Данные, общие для всех объектов класса (статический объект)"), // отображается в списке команд всплывающей подсказкой
        Icon(Icons.OpenItem),
        Active(true), // это активный метод
        Category("Main")
        ]
        public Form ShowStatic()
        {
            // The cast to Item gives both branches of the conditional a common type.
            return Common.OpenForm(new ViewForm((Item)(RunItem is Domain ? Domain.DetailsObject : Class.StaticObject)));
        }
        /// <summary>
        /// Organisation and developer domains show this command only to domain administrators,
        /// relabelled as organisation details. Every other context shows it only when the class has
        /// at least one static field, labelled as class parameters.
        /// </summary>
        private void state_ShowStatic()
        {
            // For these domains a non-admin gets the command hidden and disabled, and its label is
            // left unchanged.
            if (RunItem is DomainOrganization || RunItem is DomainDeveloper)
            {
                State.Enabled = State.Visible = Domain.AccessLevel == AccessLevel.Admin;
                if (State.Visible)
                {
                    State.DisplayName = "Реквизиты организации";
                    State.IconIndex = Images.GetImageIndex(Icons.OrgStaff);
                    return;
                }
            }
            else
            {
                State.Enabled = State.Visible = Class != null && Class.StaticFields != null && Class.StaticFields.Count > 0;

                if (State.Visible)
                {

                    State.DisplayName = "Параметры класса";
                    // The icon index is derived from the ListFields icon with the ColorCenter join
                    // mode.
                    State.IconIndex = Images.GetImageIndex(
                        JoinImageMode.ColorCenter, Images.GetImageIndex(Icons.ListFields));
                }
            }
        }
        #endregion

        #region CreateElement
 
        /// <summary>
        /// Runs the create action for RunItem, passing ActionDialog.dialog as the dialog callback.
        /// </summary>
        [DisplayName("Создать элемент"),// отображается в списке команд всплывающей подсказкой
        Description("Создать дочерний элемент от выбранного контекста"),
        RunContext(ItemType.Menu | ItemType.ClassDesigner),
        AccessLevel(AccessLevel.Admin),
        Icon(Icons.Add, Icons.Class),
        Active(true),
        Category("deploy")
        ]
        public void CreateElement()
        {
            ActionCreate action = new ActionCreate(RunItem);
            action.Run(new ActionDialogMethod(ActionDialog.dialog));
        }
        /// <summary>
        /// Hides the command for ClassDesigner items, even though ClassDesigner is in its
        /// RunContext; with no RunItem the state is left unchanged.
        /// </summary>
        private void status_CreateElement()
        {
            if (RunItem != null)
                State.Visible = !(RunItem.ItemType == ItemType.ClassDesigner);
        }
        #endregion

        #region ShowBackup
        /// <summary>
        /// Admin view of the archive of changes for a class or data field, on Alt+H.
        /// </summary>
        [DisplayName("История класса"),
        Description("Просмотр архива изменений"),
        RunContext(ItemType.Class | ItemType.DataField),
        ViewContext(ItemType.Class),
        AccessLevel(AccessLevel.Admin),
        Icon(Icons.Calendar),
        Active(true), // это активный метод
        Category("Информация"),
        ShortCut(Keys.H | Keys.Alt),
        MethodType(MethodType.ShowControl/*  этот метод возвращает контрол */)]
        public qualenix.ViewControl ShowBackup()
        {
            return new BackupControl(Control, RunItem);
        }
        #endregion

        #region ItemInfo
 
        /// <summary>
        /// On F1 this copies the context's FullId to the clipboard, writes it to the output under
        /// "Info", and opens the info control. All steps sit in a try with an empty catch, so any
        /// exception ends the command with no message.
        /// </summary>
        [Active(true), // это активный метод
        DisplayName("Инфо..."),
        Category("Информация"),
        Icon(Icons.Info),
        ShortCut(Keys.F1)
        ]
        public void ItemInfo()
        {
            try
            {
                // This throw is caught by the empty catch below, so a missing RunItem ends the
                // command before the tooltip is shown.
                if (RunItem == null)
                    throw new Exception("RunItem == null");

                Messages.ShowToolTip("При вызове метода <b>\"Инфо...\"</b> идентификатор <b><color=blue>FullId</color></b> контекста автоматически попадает в буфер обмена");
                Clipboard.SetText(RunItem.FullId);
                Messages.OutingMessage(RunItem.FullId, "Info");

                new qualenix.Visual.Controls.Service.InfoControl(RunItem).ShowForm();
            }
            catch { };
        }

        /// <summary>
        /// Hidden on Ctrl+F1: only copies FullId, with no tooltip, output or info window, and does
        /// nothing when there is no RunItem.
        /// </summary>
        [Browsable(false), ShortCut(Keys.F1 | Keys.Control), Icon(Icons.Info),
        DisplayName("Копировать путь..."),
        Category("Информация"),
        Active(false)
        ]
        public void CopyItemId()
        {
            if (RunItem != null)
                Clipboard.SetText(RunItem.FullId);
        }
        #endregion
 
        #region ClassConfig
        /// <summary>
        /// Returns the configurator as a control for menus and class designers, using RunItem when
        /// it is a StructureItem and Class otherwise.
        /// </summary>
        [DisplayName("Настройка"), // отображается в списке меню с описанием контекста
        Description("Открыть конфигуратор для выбранного класса"),// отображается в списке команд всплывающей подсказкой
        RunContext(ItemType.Menu | ItemType.ClassDesigner),
        ShortCut(Keys.F4),
        Icon(Icons.Find, Icons.Properties),
        AccessLevel(AccessLevel.Admin),
        IgnoreAbstract(false),
        ShortName("Конфигуратор"), // отображается в списке меню без описания контекста
        MethodType(MethodType.ShowControl/*  этот метод возвращает контрол */)]
        public ViewControl ClassConfig()
        {
            return new ConfigControl(Control, RunItem as StructureItem ?? Class);
        }
 
        #endregion
 
        #region StructureObjects
 
        /// <summary>
        /// Virtual, so a derived module can supply its own structure control for a class.
        /// </summary>
        [RunContext(ItemType.Class)]
        [DisplayName("Структура объектов"),
        Icon(Icons.TreeList),
        Active(true),
        Category("Список объектов"),
        MethodType(MethodType.ShowControl/*  этот метод возвращает контрол */)]
        public virtual ViewControl StructureControl()
        {
            return new ObjectStructureControl(Control, Class);
        }
        #endregion
 
 
        #region SetSecurity
        /// <summary>
        /// Lets an admin edit, in one dialog, both per-class access and hide flags and the user
        /// list of a domain solution. Nothing is written unless the dialog ends with OK.
        /// </summary>
        [DisplayName("Безопасность"), Active(true),
        RunContext(ItemType.Domain),
        AccessLevel(AccessLevel.Admin),
        Icon(Icons.Remove),
        Category("Security")]
        public void SetSecurity()
        {
            if (RunItem == null || RunItem.Host == null)
                return;
            // Any Domain that is not a DomainSolution leaves the command with no effect.
            DomainSolution domainSolution = RunItem as DomainSolution;
            if (domainSolution == null)
                return;
 
            // The solution's user lists are reset before the user picker, which is built over
            // Domain, is created.
            domainSolution.ResetUserLists();
            AssignUserControl usersControl = new AssignUserControl(Domain);
            usersControl.Dock = DockStyle.Top;
            SecurityControl securityControl = new SecurityControl(domainSolution);
            securityControl.Dock = DockStyle.Fill;
            securityControl.BringToFront();
            // Docking follows z-order, so bringing the Fill control to the front makes it dock
            // last and take the space left under the top-docked user control.
            QualenixForm sf = new QualenixForm() 
             {
                Controls = { securityControl, usersControl }
            };
            securityControl.BringToFront();
            sf.WindowState = FormWindowState.Normal;
            
            sf.StartPosition = FormStartPosition.CenterScreen;
            // The minimum size is the wider control's width by the sum of both heights plus 30: a
            // 600x400 security control and a 500x150 user control give 600x580.
            int width = (securityControl.Width > usersControl.Width ? securityControl.Width : usersControl.Width);
            int height = (securityControl.Height + usersControl.Height + 30);
            sf.MinimumSize = new Size(width, height);
            sf.MaximumSize = new Size(SystemInformation.PrimaryMonitorSize.Width, SystemInformation.PrimaryMonitorSize.Height);
            // The starting size is a third of the primary screen width by half its height plus 30,
            // so 1920x1080 gives 640x570. WinForms raises it to MinimumSize if that is larger.
            width = SystemInformation.PrimaryMonitorSize.Width / 3;
            height = SystemInformation.PrimaryMonitorSize.Height / 2 + 30;
            sf.Size = new Size(width, height);
            if (sf.ShowDialog() == DialogResult.OK)
            {
                // Each change is matched by Id to a ClassView in AllClasses; unmatched Ids are
                // skipped, a property is assigned only when it differs, and the solution is saved
                // once after the loop.
                foreach (SecurityControl.Changes ch in securityControl.ChangeList)
                {
                    ClassView clView = domainSolution.AllClasses[ch.Id] as ClassView;
                    if (clView != null)
                    {
                        if (clView.Access != ch.Access)
                            clView.Access = ch.Access;
                        if (clView.Hide != ch.Hide)
                            clView.Hide = ch.Hide;
                    }
                }
                ((Item)domainSolution).Save();
 
                // Additions and removals are applied only when non-empty; then the solution is
                // reset, raises its change event, and its base's user lists are reset.
                ItemList addition, removed;
                addition = usersControl.AddItemsList;
                removed = usersControl.RemoveItemsList;
                if (addition.Count > 0)
                    domainSolution.AddUsers(addition);
                if (removed.Count > 0)
                    domainSolution.RemoveUsers(removed);
                ((Item)domainSolution).Reset();
                ((Item)domainSolution).FireOnChange();
                ((StructureItem)((Item)domainSolution).Base).ResetUserLists();
            }
        }
        /// <summary>
        /// Only a DomainSolution shows this command, although RunContext admits any Domain.
        /// </summary>
        protected void state_SetSecurity()
        {
            State.Visible = RunItem is DomainSolution;
        }

        #endregion

        #region SetUsers

        /// <summary>
        /// Assigns users to a structure item. A DomView is resolved to its Source first, and the
        /// user lists are reset on the storage domain that owns the item.
        /// </summary>
        [DisplayName("Назначить пользователей"),
        Active(true), RunContext(ItemType.Domain | ItemType.Workbench | ItemType.Storage | ItemType.DomView | ItemType.Class | ItemType.StaticField),
        UseInPart(ItemType.WorkPart),
        AccessLevel(AccessLevel.Admin),
        Icon(Icons.SecurityRights),
        Category("Security")]
        public void SetUsers()
        {
            if (RunItem == null || RunItem.Host == null)
                return;

            // A DomView edits the item it views; any other RunItem must itself be a StructureItem,
            // or the command stops.
            StructureItem structureItem = RunItem.ItemType == ItemType.DomView
                ? (RunItem as DomainView).Source : RunItem as StructureItem;
           
           
            if (structureItem == null)
                return;
            // The item serves as its own storage domain when it is a StorageDomain; otherwise its
            // Base is used.
            StorageDomain storageDomain = structureItem as StorageDomain ??structureItem.Base;
            if (storageDomain == null)
                return;
            storageDomain.ResetUserLists();
            AssignUserControl usersControl = new AssignUserControl(Domain);
            if (Dialog.ShowDialog(usersControl, structureItem.DisplayLabel) == DialogResult.OK)
            {
                // The item is reset both before and after the user changes, then it raises its
                // change event and its base's user lists are reset.
                structureItem.Reset();
                ItemList addition, removed;
                addition = usersControl.AddItemsList;
                removed = usersControl.RemoveItemsList;
                if (addition.Count > 0)
                    structureItem.AddUsers(addition);
                if (removed.Count > 0)
                    structureItem.RemoveUsers(removed);
                structureItem.Reset();
                structureItem.FireOnChange();
                ((StructureItem)structureItem.Base).ResetUserLists();
                // The view itself is refreshed too, so whatever shows the DomView sees the change.
                if (RunItem.ItemType == ItemType.DomView)
                {
                    RunItem.Reset();
                    RunItem.FireOnChange();
                }
            }
        }
        #endregion

        #region SetupBranding
        /// <summary>
        /// Opens the branding setup for the host; RunItem is cast to Host without a type check.
        /// </summary>
        [DisplayName("Настроить брендинг"), 
        Active(true), AccessLevel(AccessLevel.Admin), Category("Security"),
        Icon(Icons.BrandName),
        RunContext(ItemType.Host)]
        public void SetupBranding()
        {
            if (RunItem == null)
                return;
            Common.OpenForm(new SetupBrandingControl(RunItem as Host));
        }
        #endregion

        #region SetAdmins
        /// <summary>
        /// Like SetUsers, but the picker is built over the item itself instead of the Domain, and
        /// after the changes it is RunItem that is reset and raises the change event.
        /// </summary>
        [DisplayName("Назначить администраторов"),
        Active(true), 
        RunContext(ItemType.Workbench | ItemType.Storage | ItemType.Class | ItemType.StaticField | ItemType.Files), 
        AccessLevel(AccessLevel.Admin),
        Icon(Icons.SecurityRights),
        Category("Security")]
        public void SetAdmins()
        {
            if (RunItem == null || RunItem.Host == null)
                return;
            StructureItem structureItem = RunItem as StructureItem;
            if (structureItem == null)
                return;
            structureItem.ResetUserLists();
            AssignUserControl usersControl = new AssignUserControl(structureItem);
            if (Dialog.ShowDialog(usersControl, RunItem.DisplayLabel) == DialogResult.OK)
            {
                structureItem.Reset();
                ItemList addition, removed;
                addition = usersControl.AddItemsList;
                removed = usersControl.RemoveItemsList;
                if (addition.Count > 0)
                    structureItem.AddUsers(addition);
                if (removed.Count > 0)
                    structureItem.RemoveUsers(removed);
                RunItem.Reset();
                RunItem.FireOnChange();
            }
        }
        #endregion

        #region SetUserToWorkplace
        /// <summary>
        /// Opens the user-to-workplace control in assignment mode (false); the user lists are reset
        /// first.
        /// </summary>
        [DisplayName("Назначить пользователя на рабочие места"),
        Active(true),
        RunContext(ItemType.Workbench | ItemType.Workbench2 | ItemType.WorkPlace2),
        AccessLevel(AccessLevel.Admin),
        Icon(Icons.People, Icons.OrgStaff),
        Category("Security")]
        public void SetUserToWorkplace()
        {
            if (RunItem == null || RunItem.Host == null)
                return;
            StructureItem structureItem = RunItem as StructureItem;
            if (structureItem == null)
                return;
            structureItem.ResetUserLists();
            Common.OpenForm(new UserToWorkplaceControl(structureItem,false));
        }
        #endregion

        #region SetClassToDomain
        /// <summary>
        /// Opens the same control as SetUserToWorkplace but with true, and without resetting user
        /// lists.
        /// </summary>
        [DisplayName("Наследовать класс/рабочее место в организации"),
        Active(true),
        RunContext(ItemType.Workbench | ItemType.Workbench2 | ItemType.WorkPlace2),
        AccessLevel(AccessLevel.Admin),
        Icon(Icons.People, Icons.ClassToDomain),
        Category("Администратор")]
        public void SetClassToDomain()
        {
            if (RunItem == null || RunItem.Host == null)
                return;
            StructureItem structureItem = RunItem as StructureItem;
            if (structureItem == null)
                return;

            Common.OpenForm(new UserToWorkplaceControl(structureItem, true));
        }
        #endregion

        #region GetListControl
        /// <summary>
        /// Field display variant: a list control over the current data field.
        /// </summary>
        [MethodType(MethodType.ShowField)]
        [DisplayName("Список"), Icon(Icons.List)]
        public Control GetListControl()
        {
            return new ListFieldControl(RunItem as DataField);
        }
        #endregion

        #region GetTreeControl
        /// <summary>
        /// Field display variant: a tree control over the current data field.
        /// </summary>
        [MethodType(MethodType.ShowField)]
        [DisplayName("Дерево"), Icon(Icons.TreeList)]
        public Control GetTreeControl()
        {
            return new TreeFieldControl(RunItem as DataField);
        }
        #endregion

        #region GetTableControl
        /// <summary>
        /// A table field can name another display method in its TabControl setting; for a data
        /// field that method is run by name and its result is used as the control. For example, a
        /// TabControl of "GetListControl" returns the list control. Otherwise a TableControl is
        /// built.
        /// </summary>
        [MethodType(MethodType.ShowField)]
        [DisplayName("Таблица"), Icon(Icons.Table)]
        public override Control GetTableControl()
        {
            TableField table = new TableField(Field);
            // The Contains check stops this method from running itself again by name when
            // TabControl names GetTableControl.
            if (!table.TabControl.Contains("GetTableControl") && IsDataField)
            {
                return DataField.Run(table.TabControl) as Control;    
            }
            return new TableControl(RunItem as DataField);

        }
        #endregion

        #region GetFieldControl
        /// <summary>
        /// Chooses the editor for a data field: nothing when there is no data field or the field is
        /// hidden on edit, the table display for table fields, a string editor for a field with no
        /// sub-fields, and a structure editor otherwise.
        /// </summary>
        public override Control GetFieldControl()
        {
            if (!IsDataField || DataField.GetHideOnEdit(null))
                return null;
            if (Field.Table)
                return GetTableControl();
            DataField dataField = RunItem as DataField;
            if (dataField == null)
                return null;
            if (Field.Fields.Count == 0)
                return new StringControl(dataField);
            return new StructControl(dataField);
        }
        #endregion

        #region ObjectView
        /// <summary>
        /// Editor for the current object, hosted in the given Control.
        /// </summary>
        [RunContext(ItemType.Object)]
        [DisplayName("Редактор объекта"), IgnoreAbstract(true), Icon(Icons.OpenItem)]
        [MethodType(MethodType.ShowControl)]
        public override ViewControl ObjectView()
        {
            return new ObjectControl(Control, Object);
        }
        #endregion

        #region FileStore
 
        /// <summary>
        /// Uploads the files chosen in a multi-select dialog into the current folder, or into the
        /// folder that holds the current file; other item types upload nothing.
        /// </summary>
        [RunContext(ItemType.File | ItemType.Dir)]
        [DisplayName("Добавить файл(ы)"),
        Icon("SaveBlue"),
        Active(true)
        ]
        public void AddFile()
        {
            using (OpenFileDialog open_dialog = new OpenFileDialog())
            {
                open_dialog.Multiselect = true;    // Включить возможность выбора нескольких файлов для загрузки в хранилище 
                open_dialog.Title = "Выберите файл для загрузки";
                if (open_dialog.ShowDialog(Common.MainForm) != DialogResult.OK)
                    return;
 
                if (RunItem is Dir)
                    (RunItem as Dir).AddFiles(open_dialog.FileNames);
                else if (RunItem is File)
                    (RunItem as File).Dir.AddFiles(open_dialog.FileNames);
            }
 
 
        }

        /// <summary>
        /// Asks for a folder name, corrects it for use as a file name, and rejects it if a
        /// subfolder with the corrected name already exists. A null name from the input box ends
        /// the command.
        /// </summary>
        [RunContext(ItemType.Dir)]
        [DisplayName("Создать папку"),
        Icon(Icons.NewFolder, Icons.Add),
        Active(true)
        ]
        public void CreateFolder()
        {
            Dir fstore = RunItem as Dir;
            if (fstore == null)
                return;
            string name = Dialog.InputBox("Введите имя папки");
            if (name == null)
                return;
            name = Utils.CorrectFileName(name);
            if (fstore.Dirs.ContainsKey(name))
                throw new Exception("Такая папка уже есть!");
            // No direct folder-creation call is made: a one-line placeholder file is saved at
            // name\tmp.tmp and then removed again, after which FireOnChange is raised.
            string tmp_file = TempFiles.GetTempFileName("tmp");
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(tmp_file))
            {
                // Write(bool) puts the text "True" into the placeholder, so the file is not empty.
                sw.Write(true);
            }
            fstore.SaveFile(tmp_file, name + "\\tmp.tmp");
            fstore.RemoveFile(name + "\\tmp.tmp");
            fstore.FireOnChange();
        }
 
        /// <summary>
        /// Copies a local folder to the server as a new subfolder named after the last segment of
        /// the chosen path.
        /// </summary>
        [RunContext(ItemType.Dir)]
        [DisplayName("Добавить папку..."),
        Icon(Icons.NewFolder, Icons.From),
        Active(true)
        ]
        public void AddFolder()
        {
            Dir fstore = RunItem as Dir;
            if (fstore == null)
                return;
            using (FolderBrowserDialog openDialog = new FolderBrowserDialog())
            {
                if (openDialog.ShowDialog() != DialogResult.OK)
                    return;
                string folder = openDialog.SelectedPath;
                if (folder == null)
                    return;
                // Keeps the text after the last backslash, so a path ending in \data\reports gives
                // "reports"; with no backslash, LastIndexOf returns -1 and the whole string is
                // kept.
                folder = folder.Substring(folder.LastIndexOf('\\') + 1);
                if (fstore.Dirs.ContainsKey(folder))
                    throw new Exception("Такая папка уже есть!");
                System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(openDialog.SelectedPath);
                // The subfolder is created under the DirectoryInfo name; the contents are uploaded
                // with FolderToServer and the change is raised only when AddNewFolder returns a
                // folder.
                Dir newFolder = fstore.AddNewFolder(d.Name);
                if (newFolder != null)
                {
                    newFolder.FolderToServer(d, false);
                    fstore.FireOnChange();
                }
            }
        }
        #endregion

    }
 
}
