/*
 * Wraps one class record held on a server (RemoteClass) and gives the client its XML definition,
 * fields, methods, packs, indexes, objects, files and compiled module. When the definition XML is
 * loaded, the type class, parent and owning class are merged into the server XML
 * (RestoreClassXml). Before saving, content that matches those sources is stripped back out
 * (ClearClassXml). Most members are lazily cached in private fields, and Reset clears them; any
 * new cache must be cleared there too. Object recalculation builds XQuery update expressions from
 * the field tree and repeats them until the document hash stops changing. Server notifications
 * enter through ServerEvent and fan out to reloads, data listeners, pack listeners and open
 * indexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using qualenix.Attributes;
using qualenix.core;
using talriZa;
using SoftFluent;
using Wintellect.PowerCollections;

namespace qualenix
{
    //! \brief Класс, отвечающий за описание классов в системе
    [Editor("qualenix.AttributeEditors.SelectClassEditor, qualenixLib", typeof(UITypeEditor))]
    public class Class : StructureItem, IFieldOwner, IEventHandler
    {
        //! \brief Событие возникающее после сохранения класса
        [Browsable(true)]
        public event ClassEvent Saved;
        //! \brief Событие возникающее при изменении пакета в классе
        public event ClassPackEvent OnPackChange;
        //! \brief Событие возникающее при изменении данных
        public event ClassEvent OnChangeData;
        /*! \brief Событие возникающее при изменении данных в классе (с параметрами)
         * \param cls Класс, в котором изменяются объекты
         * \param update Словарь IDObject и IDClasses для объекта(ов), которые изменяются, а также типы изменений: 
         * * Create - Создание, Select - Выборка, Overwrite - Перезаписна (без создания), Local - Частичная выборка, Get - доступ к данным, Update - Убрана фреймворком, но доступна обработка
         */
        public event ChangeData OnChangeDataParam;
        /// <summary>
        /// Raised by ServerEvent for an Update notification, after the definition has been
        /// reloaded, indexes and packets dropped, and change events fired.
        /// </summary>
        public event ClassEvent OnChangeClass;
        /// <summary>
        /// Raised by the CreateObject overloads once the new object has defaults and has been
        /// recalculated, so handlers see computed values.
        /// </summary>
        public event ObjectEvent OnNewObject;
        /// <summary>
        /// Raised by Save only when IsChanged is true, before the author stamp, XML clearing and
        /// the server call. Handlers may still edit Root at this point.
        /// </summary>
        public event ClassEvent BeforeSave;
        /// <summary>
        /// Raised by ReloadClassFromServer after the root has been replaced and RootHash updated,
        /// but before child classes are reloaded.
        /// </summary>
        internal event ClassEvent OnReload;
        /// <summary>
        /// Invoked first in ServerEvent, before any mirroring to other instances or any dispatch on
        /// the event kind.
        /// </summary>
        internal event ServerMethod OnServerEvent;

        private const string CHANGE_SYMBOLS = "./\\[]*@$!?:={}()'\"|,";
        /// <summary>
        /// Space-delimited list. GetIndexXQuery tests " name " with the spaces around it, so "oid"
        /// matches but a field called "oi" does not. Fields with these names get no per-field
        /// attribute in the grid query.
        /// </summary>
        private const string EXEPTED_ATTRS = " oid cid bid ";// состоит из oid + валидных имен для QUALENIX

        #region --- Резервный словарь категорий QUALENIX ---
        /// <summary>
        /// Category captions for the property grid. Most [Category] attributes below use these
        /// constants; a few use literal strings instead.
        /// </summary>
        private const string PROPERTY_CATEGORY_INTERFACE="Интерфейс";
        private const string PROPERTY_CATEGORY_MAIN = "Main";
        private const string PROPERTY_CATEGORY_METHODS = "Методы";
        private const string PROPERTY_CATEGORY_SERVICES = "Сервисы";
        private const string PROPERTY_CATEGORY_DATA = "Данные";
        private const string PROPERTY_CATEGORY_PACKAGES = "Пакеты";
        private const string PROPERTY_CATEGORY_SYSTEM = "Системные";
        private const string PROPERTY_CATEGORY_UNLOAD_FROM_TABLES = "Выгрузка из таблиц";
        private const string PROPERTY_CATEGORY_BASIC_METHODS = "Базовые методы";
        #endregion

        #region --- Модс ---
        // ReSharper disable InconsistentNaming
        private XQueryCompiled _xq_comp_name;
        // ReSharper restore InconsistentNaming
        private readonly Dictionary<string, XQueryCompiled> _xq_comp_map =
            new Dictionary<string, XQueryCompiled>();
        /// <summary>
        /// Built on the first read of ProtectedMethods and kept until Dispose. Reset(goal) does not
        /// clear it.
        /// </summary>
        private ItemList _protected_methods;
        /// <summary>
        /// Built on the first read of PrivateMethods and kept until Dispose, like
        /// _protected_methods.
        /// </summary>
        private ItemList _private_methods;
        /// <summary>
        /// Package wrappers built from GetPacks(""). Reset and Dispose drop them.
        /// </summary>
        private ItemList _packages;
        /// <summary>
        /// Refilled by the Packets getter on every read. ServerEvent sets it to null on an Update
        /// notification.
        /// </summary>
        internal List<Pack> _packets;                   // массив Pack-ов для предоставления на выборку
        /// <summary>
        /// Set only by the copy constructor. When it is non-null, XmlDoc reads through to the
        /// source class instead of loading its own document.
        /// </summary>
        private readonly Class _sourceClass;
        /// <summary>
        /// null means not yet resolved, this means there is no replacement, and any other class
        /// means a replacement exists. isUpgradeUse forwards Reset and FireOnChange to that
        /// replacement.
        /// </summary>
        private Class _upgrade_class;
        /// <summary>
        /// Result of the TypeClass lookup. It is valid only together with _type_class_state.
        /// </summary>
        private Class _type_class;
        /// <summary>
        /// Starts at TYPE_CLASS_UNINITIALIZED (0), so a new instance resolves its type class on
        /// first read. Reset sets it back to that value.
        /// </summary>
        private TypeClassState _type_class_state;
        /// <summary>
        /// Author object looked up by AuthorId. CheckAuthor clears it so the next read fetches it
        /// again.
        /// </summary>
        private Object _author;
        /// <summary>
        /// Object whose oid equals the class Id. It is fetched only when static fields exist and is
        /// not cleared by Reset(goal).
        /// </summary>
        private Object _static = null;
        /// <summary>
        /// Remote root folder wrapper. Reset drops it.
        /// </summary>
        private Dir _dir;
        /// <summary>
        /// Created on first use by SystemFields. It holds no state beyond its owner reference.
        /// </summary>
        private ClassSystemFields _sys_fields;
        /// <summary>
        /// Lazily created by ClientClassEvents and cleared by Reset.
        /// </summary>
        private ClientClassEvents _client_events;
        /// <summary>
        /// Lazily created by ServerClassEvents and cleared by Reset.
        /// </summary>
        private ServerClassEvents _server_events;

        //! \brief Индексы для рузультатов xq-выражений, хранящихся в xml классе
        [Browsable(false)]
        public Dictionary<string, Index> IndexMap = new Dictionary<string, Index>();
        /// <summary>
        /// Weak references to Index objects keyed "name:pack". Indexes that nobody holds can be
        /// collected, and their entries are removed on the next lookup. The copy constructor shares
        /// the source's dictionary, so both instances see the same indexes.
        /// </summary>
        private Dictionary<string, WeakReference> _indexes = new Dictionary<string, WeakReference>();
        /// <summary>
        /// Tri-state cache for HasChildClasses. Reset puts it back to None.
        /// </summary>
        private StateBool _has_childs = StateBool.None;
        /// <summary>
        /// Public cache of the class icon. Reset clears it, and the Icon setter clears it on
        /// descendant classes so they inherit again.
        /// </summary>
        public Bitmap _icon = null;
        /// <summary>
        /// -1 means the count is unknown. ObjectCount fills it, and Reset and FireOnChangeData set
        /// it back to -1.
        /// </summary>
        protected int _object_count = -1;
        /// <summary>
        /// -1 unknown, 1 true, 0 false. It is computed once per instance by Overrible and is not
        /// cleared by Reset(goal).
        /// </summary>
        private int _overrible = -1;
        /// <summary>
        /// Cached Type string. Only the Type setter replaces it; Reset(goal) leaves it in place.
        /// </summary>
        private string _type;
        /// <summary>
        /// -1 means unknown. It is handled like _object_count but with the user-only count.
        /// </summary>
        private int _user_object_count = -1;
        /// <summary>
        /// -1 unknown, 1 true, 0 false. It is derived from a text search of the root XML and reset
        /// to -1 by Reset.
        /// </summary>
        private int _use_static_in_calc = -1;
        /// <summary>
        /// -1 unknown, 1 true, 0 false. Same scheme as _use_static_in_calc, but for "DETAILS/".
        /// </summary>
        private int _use_details_in_calc = -1;
        /// <summary>
        /// Tri-state cache for HasBin. Reset(goal) does not clear it.
        /// </summary>
        private StateBool _has_bin = StateBool.None;
        /// <summary>
        /// Tri-state cache for HasModule. Reset(goal) does not clear it.
        /// </summary>
        private StateBool _has_module = StateBool.None;
        /// <summary>
        /// Nesting depth of Reset(goal). Calls nested more than ten deep return without clearing
        /// anything.
        /// </summary>
        private int _is_reset;
        /// <summary>
        /// Set before the icon is loaded, so a missing or failing icon file is not retried until
        /// Reset or the Icon setter clears the flag.
        /// </summary>
        private bool _ico_file_is_checked = false;
        /// <summary>
        /// Guards _x_queries in XQueries, Reset and Dispose.
        /// </summary>
        private readonly object _xQuerysLock = new object();
        /// <summary>
        /// XPath union of the identity attributes that Clear and Restore use to pair an inheriting
        /// element with a source element. For each element, the first non-empty value that finds a
        /// match is used.
        /// </summary>
        private const string         GET_ID_ATTRS = "@sys:id, @id, @sys:name, @name, @Name";
        /// <summary>
        /// Cached XName expression. Reset clears it.
        /// </summary>
        private string _xname;
        /// <summary>
        /// Cached Fields list. Reset clears it; Dispose disposes it.
        /// </summary>
        private ItemList _fields;
        /// <summary>
        /// Cached XQueries list, created under _xQuerysLock and cleared by Reset.
        /// </summary>
        private ItemList _x_queries;
        /// <summary>
        /// StaticFields list instance. It is rescanned on every read and only set to null by Reset.
        /// </summary>
        private ItemList _static_fields;
        #endregion
        
        #region --- Ctors ---

        /// <summary>
        /// For derived types that set up their own state.
        /// </summary>
        protected Class()
        {
        }

        /// <summary>
        /// Binds the wrapper to a remote class record and an owning item through the base
        /// constructor.
        /// </summary>
        public Class(QUALENIXItem cls, Item own) : base(cls, own)
        {
        }

        /// <summary>
        /// Builds a view over another class. When src_cls is not null, the view shares its remote
        /// item, owner and index dictionary; when it is null, everything stays unset.
        /// </summary>
        public Class(Class src_cls)
        {
            _sourceClass = src_cls;
            if (src_cls != null)
            {
                RemoteItem = src_cls.RemoteItem;
                _owner = src_cls.Owner;
                _indexes = src_cls.Indexes; // если мы - ОС, тогда используем исходные индексы
            }
        }
        #endregion

        #region --- Overrided ---
        [Browsable(false)]
        public override int SortIndex
        {
            // Fixed sort weight used when ordering this item among its siblings.
            get { return -30; }
        }

        //! \brief Ограничение на length заголовка класса
        [Browsable(true)]
        [DefaultValue(10)]
        [Description("Установить максимальную длину заголовка")]
        [DisplayName("Длина заголовка")]
        public int DisplayLabelLength
        {
            get
            {
                // Without a root, or after disposal, the default of 10 is reported.
                if (Root == null || IsDisposed) return 10;
                var val = Root.GetAttribute("DisplayLabelLength");
                if (string.IsNullOrEmpty(val)) return 10;
                int res;
                // A value that is not numeric gives 0, which DisplayLabel treats as "no word
                // cutting".
                if (!int.TryParse(val, out res)) return 0;
                return res;
            }
            set
            {
                // Writes are ignored while there is no root or after disposal.
                if (Root != null && !IsDisposed)
                    Root.SetAttribute("DisplayLabelLength", value);
            }
        }

        public override string DisplayLabel
        {
            get
            {
                // The label is built once and reused while _display_label is non-empty.
                if (string.IsNullOrEmpty(_display_label))
                {
                    StringBuilder res = new StringBuilder();

                    // Walks up the owner chain from the nearest owner and prepends labels, so the
                    // outermost item ends up first. For owners Host, Module and Folder, with this
                    // class inside Folder, the result is "Host/Module/Folder".
                    Item i = Owner;
                    ItemType last_type = ItemType.None;
                    
                    // The walk ends at a Connection, or right after a Host label has been added.
                    while (i != null)
                    {
                        if (i is Connection) break;
                        try
                        { 

                            // A continue inside try still runs the finally block, so i moves to
                            // its owner even for skipped items. Parts, domains and consecutive
                            // items of the same type add nothing.
                            if (i is Part || last_type == i.ItemType || i.ItemType == ItemType.Domain) continue;
                            // Separator is inserted before the new label goes in at position 0, so
                            // "B" followed by "A" gives "A/B".
                            if (res.Length > 0) res.Insert(0, '/');
                            string label = Utils.ClearLabel(i.Label);

                            // Host and DomainDeveloper labels stay whole; other labels have each
                            // word cut.
                            if (!(i is Host) && !(i is DomainDeveloper) && !(i is Part))
                            {
                                string lb = string.Empty;
                                
                                foreach (string s in label.Split(' '))
                                {
                                    // Each space-separated word is shortened with Utils.TextCut to
                                    // DisplayLabelLength, unless that length is 0.
                                    string last = DisplayLabelLength == 0 ? s : Utils.TextCut(s, DisplayLabelLength);
                                    // No space is inserted after a word that already ends with '.'
                                    // or a space.
                                    if (lb.Length > 0 && !lb.EndsWith(".")&& !lb.EndsWith(" "))
                                        lb += " ";
                                    lb += last;
                                }
                                label = lb;
                            }
                            res.Insert(0, label);
                            last_type = i.ItemType;
                            if (i is Host) break;
                        }
                        finally
                        {
                            i = i.Owner;    
                        }
                    }
                    
                    // With a path the result is "Label [path]", for example "Invoice
                    // [Sales/Docs]"; without one it is just the cleared label.
                    if (Label != null)
                    {
                        string label = Utils.ClearLabel(Label);
                        if(res.Length > 0)
                        {
                            res.Insert(0, label + " [");
                            res.Append(']');
                        }
                        else
                        {
                            res.Append(label);
                        }
                    }

                    _display_label = res.ToString();
                }
                
                return _display_label;
            }
        }

        public override string ToString()
        {
            // The " {v.N}" suffix is added only for admins viewing a module domain class that has
            // a binary.
            if (Domain != null && Domain.ItemType == ItemType.Module && Domain.AccessLevel == AccessLevel.Admin && HasBin)
            {
                string ver = " {v." + ShortVersion.ToString() + "}";
                return base.ToString() + ver;
            }
            return base.ToString();
        }

        /// <summary>
        /// Lookup order is own or inherited methods first, then the type class, then the owning
        /// item, so own definitions win.
        /// </summary>
        public override Method FindMethod(string name)
        {
            Method m = base.FindMethod(name);
            if (m == null)
            {
                if (TypeClass != null)
                    m = TypeClass.FindMethod(name);
                if (m == null && Owner != null)
                    m = Owner.FindMethod(name);
            }
            return m;
        }

        /// <summary>
        /// Path resolution goes through the domain when there is one, so paths are relative to the
        /// domain rather than to this class.
        /// </summary>
        public override Class GetClass(string path)
        {
            if (Domain == null) return base.GetClass(path);
            return Domain.GetClass(path);
        }

        /// <summary>
        /// Same as the single-argument overload, passing find_enywhere on to the domain.
        /// </summary>
        public override Class GetClass(string path, bool find_enywhere)
        {
            if (Domain == null) return base.GetClass(path, find_enywhere);
            return ((Item) Domain).GetClass(path, find_enywhere);
        }
        
        #endregion

        #region --- protected ---

        /// <summary>
        /// Cached union of protected methods in the order type class, parent, owning class, then
        /// module instance methods marked Protected. The list is keyed by name (UniqueType.Name).
        /// </summary>
        internal override ItemList ProtectedMethods
        {
            get
            {
                if (_protected_methods == null)
                {
                    _protected_methods = new ItemList(UniqueType.Name);
                    if (TypeClass != null)
                        _protected_methods.AddRange(TypeClass.ProtectedMethods);
                    if (Parent != null)
                        _protected_methods.AddRange(((Class) Parent).ProtectedMethods);
                    // Class here is the owning class from the base item, which differs from
                    // Parent.
                    if (Class != null)
                        _protected_methods.AddRange(Class.ProtectedMethods);
                    if (InstMethods != null)
                        foreach (Method m in InstMethods)
                            if (m.Modifier == MethodArea.Protected)
                                _protected_methods.Add(m, true);
                }
                return _protected_methods;
            }
        }

        /// <summary>
        /// Cached list built from the sources below, followed by module instance methods marked
        /// Private, and keyed by name.
        /// </summary>
        internal override ItemList PrivateMethods
        {
            get
            {
                if (_private_methods == null)
                {
                    _private_methods = new ItemList(UniqueType.Name);
                    if (TypeClass != null)
                        _private_methods.AddRange(TypeClass.ProtectedMethods);
                    if (Parent != null)
                        _private_methods.AddRange(((Class) Parent).PrivateMethods);
                    if (InstMethods != null)
                        foreach (Method m in InstMethods)
                            if (m.Modifier == MethodArea.Private)
                                _private_methods.Add(m, true);
                }
                return _private_methods;
            }
        }

        /// <summary>
        /// Base methods extended with the type class's methods through AddMethods. The result is
        /// cached in _methods.
        /// </summary>
        public override ItemList Methods
        {
            get
            {
                if (_methods == null)
                {
                    _methods = base.Methods;
                    if (TypeClass != null)
                        _methods.AddMethods(this, TypeClass.Methods);
                }
                return _methods;
            }
        }

        internal XQueryCompiled XNameComp
        {
            get
            {
                if (_xq_comp_name == null && !string.IsNullOrEmpty(XName))
                {
                    string xq = "xs:string(" + XName + ")";
                    _xq_comp_name = XQueryCompiled.CreateForXquery(xq);
                }
                return _xq_comp_name;
            }
        }

        #endregion
        #region --- Public ---
        public override ItemType ItemType
        {
            get { return ItemType.Class; }
        }

        /// <summary>
        /// Flattens the class tree: all direct children first, then each child's own descendants.
        /// For A with children B and C, where B has D, the result is B, C, D.
        /// </summary>
        public override ItemList AllClasses
        {
            get
            {
                ItemList res = new ItemList();
                ItemList all = Classes;
                if (all != null)
                    lock (all)
                    {
                        res.AddRange(all);
                        foreach (Class c in all) res.AddRange(c.AllClasses);
                    }
                return res;
            }
        }

        public override string TypeLabel
        {
            get
            {
                // "Класс-модуль" is shown only when the remote class reports modules.
                if (!HasModule) return base.TypeLabel;
                return "Класс-модуль";
            }
        }

        [Browsable(false)]
        public object Events
        {
            // Backing field comes from the base item and is created on first read.
            get { return _events ?? (_events = new ClassEvents(this)); }
        }

        //! \brief Пакеты класса
        [Browsable(false)]
        public ItemList Pakages
        {
            // One Package wrapper per pack name returned for an empty user mask. Reset drops the
            // list, so it follows later pack changes.
            get
            {
                if (_packages == null)
                {
                    _packages = new ItemList();
                    foreach (string pack in GetPacks(string.Empty))
                        _packages.Add(new Package(pack, this));
                }
                return _packages;
            }
        }

        [Browsable(false)]
        public virtual bool HasChildClasses
        {
            get
            {
                // Not cached while RemoteClass is null; in that case it reports false and tries
                // again on the next read.
                if (_has_childs == StateBool.None && RemoteClass != null)
                    _has_childs = RemoteClass.HasChilds ? StateBool.True : StateBool.False;

                return _has_childs == StateBool.True;
            }
        }

        //! \brief Все поля класса, включая вложенные
        [Browsable(false)]
        public ItemList AllFields
        {
            // Each field is followed by its nested fields, depth-first. For field Lines with
            // subfield Qty, the list is Lines, Qty.
            get
            {
                ItemList res = new ItemList();
                ItemList flds = Fields;
                if (flds != null)
                    lock (flds)
                    {
                        foreach (Field f in flds)
                        {
                            res.Add(f);
                            res.AddRange(f.AllFields);
                        }
                    }
                return res;
            }
        }

        [Browsable(false)]
        public virtual QUALENIXClass RemoteClass
        {
            // Remote item cast to the class type; null when the remote item is of another kind.
            get { return RemoteItem as QUALENIXClass; }
        }

        [Browsable(false)]
        public bool IsLicenzed
        {
            get { return RemoteClass.Licensed; }
        }

        private bool Overrible
        {
            // True when the remote class carries the OverrideClass flag or when the parent or
            // owning class is overridable, so the flag passes down both chains.
            get
            {
                if (_overrible < 0)
                {
                    if (RemoteClass != null && RemoteClass.OverrideClass) _overrible = 1;
                    else if (Parent != null && ((Class) Parent).Overrible) _overrible = 1;
                    else if (Class != null && Class.Overrible) _overrible = 1;
                    else _overrible = 0;
                }
                return _overrible == 1;
            }
        }

        internal bool UseModule
        {
            // Not cached. A binary on this class, anywhere up the owning-class chain, or anywhere
            // up the parent chain counts.
            get
            {
                if (HasBin) return true;
                if (Class != null && Class.UseModule) return true;
                return Parent != null && ((Class) Parent).UseModule;
            }
        }

        private bool isUpgradeUse
        {
            // True only once UpgradeClass has resolved to a different class.
            get { return _upgrade_class != null && _upgrade_class != this; }
        }

        [Browsable(false)]
        public virtual Class UpgradeClass
        {
            get
            {
                // Replacement comes from the class's own OverrideClass method, and only outside
                // add-in mode, for non-domain classes, and when this type is the ixreTra one. Any
                // failure or null result caches the class itself, so the lookup runs once.
                if (_upgrade_class == null && Domain != null)
                {
                    // AddIn mode, the domain's own class and non-overridable classes are never
                    // replaced.
                    if (Connection.CoreMode != CoreMode.AddIn && Id != Domain.Id && Overrible &&
                        GetType().Assembly.GetName().Name == "ixreTra")
                    {
                        try
                        {
                            _upgrade_class = Run("OverrideClass") as Class;
                        }
                        catch
                        {
                        }
                    }
                    if (_upgrade_class == null)
                        _upgrade_class = this;
                }
                return _upgrade_class;
            }
        }

        [Browsable(false)]
        public virtual int ObjectCount
        {
            get
            {
                // A negative remote result stays in the field, so it is reported as 0 and asked
                // for again on the next read.
                if (_object_count < 0 && RemoteClass != null)
                    _object_count = RemoteClass.GetObjectCountByMask("*");
                // Unknown counts (still -1) are reported as 0.
                return _object_count >= 0 ? _object_count : 0;
            }
        }

        [Browsable(false)]
        public int UserObjectCount
        {
            get
            {
                // Same scheme as ObjectCount, passing false as the second argument of the remote
                // count.
                if (_user_object_count < 0 && RemoteClass != null)
                    _user_object_count = RemoteClass.GetObjectCountByMask("*", false);
                return _user_object_count >= 0 ? _user_object_count : 0;
            }
        }

        //! \brief Метод - обертка для быстрого индексирования переменных
        [Browsable(false)]
        public string[] GetValues(string expr)
        {
            // Any failure, including an empty expr or a failed index, gives an empty array.
            try
            {
                // предварительно убираем спец символы
                string e = expr;
                char[] cs = CHANGE_SYMBOLS.ToCharArray();
                for (int i = 0; i < cs.Length; i++) e = e.Replace(cs[i], '_');
                // For expr "@Type", e becomes "_Type"; it is used only as the index name
                // "Values\_Type".
                e = Utils.CorrectFileName(e);

                // Bare paths are anchored at objects: "@Type" becomes "//OBJECT/@Type".
                if (!expr.Contains("OBJECT")) expr = "//OBJECT/" + expr;
                // First pass: one V element per distinct value. Second pass (the union index):
                // non-empty v values sorted and joined by '|', for example "A|B|C".
                string xq =
                    "<x>{ for $a in distinct-values(" + expr + ") return <V v = '{$a}'/>  }</x>";
                Index i1 = GetUnionIndex("Values\\" + e, xq,
                                         "<X>{ string-join(( for $a in distinct-values(//*[@v!='']/@v) order by $a return $a ) , '|') }</X>");
                // No index (for example without a host) gives an empty array.
                if (i1 == null) return new string[0];
                i1.Delay = 0;
                string res = i1.XQuery("*/text()");
                // A query that yields no values returns "", which Split turns into a one-element
                // array holding "".
                return res.Split('|');
            }
            catch
            {
                return new string[0];
            }
        }

        [Browsable(false)]
        public override int ImageIndex
        {
            get
            {
                // -1 means not yet looked up. Reset and the Icon setter put it back to -1.
                if (_image_index < 0) _image_index = Images.GetClassImageIndex(this);
                return _image_index;
            }
        }

        [Browsable(false)]
        public override Dir Dir
        {
            get
            {
                // Created from the remote root folder on first use and cached until Reset.
                if (_dir == null && RemoteClass != null)
                {
                    _dir = new Dir(RemoteClass.RootFolder, this, null);
                }

                return _dir;
            }
        }

        public override string Category
        {
            get
            {
                // Computed once and kept in _category.
                if (_category == null)
                {
                    // The Category attribute is tried first, then the legacy Band attribute, then
                    // the owning class's category.
                    _category = GetAttrValue("Category").Trim();

                    if (string.IsNullOrEmpty(_category))
                        _category = GetAttrValue("Band").Trim(); // Обратная совместимость

                    if (string.IsNullOrEmpty(_category) && Class != null)
                        _category =  Class.Category; 

                    // Outside root and public parts, the "Классы/" prefix text is removed from the
                    // category path.
                    if (Domain.Part.ItemType != ItemType.RootPart &&
                        Domain.Part.ItemType != ItemType.PublicPart &&
                        !string.IsNullOrEmpty(_category))
                        _category = _category.Replace(@"Классы/", "");
                }
                return _category;
            }
            set { base.Category = value; }
        }

        //! \brief Web-сервис по умолчанию (переходный  список)
        [Category("Web")]
       [DisplayName("default-class-app")]
        public string WebDefaultClassApp
        {
            // This and the following Web* properties store plain strings under the attribute named
            // in DisplayName.
            get { return GetAttrValue("default-class-app"); }
            set { SetAttrValue("default-class-app", value); }
        }

        [Category(PROPERTY_CATEGORY_PACKAGES)]
        [DefaultValue(false), DisplayName("Скрывать количество объектов в пакетах")]
        public bool HidePackObjectsCount
        {
            // Plain boolean attribute with a default of false.
            get { return GetBoolAttrValue("HidePackObjectsCount"); }
            set { SetAttrValue("HidePackObjectsCount", value); }
        }


        //! \brief Web-форма по умолчанию (переходный список)
        [Category("Web")]
       [DisplayName("default-class-form")]
        public string WebDefaultClassForm
        {
            get { return GetAttrValue("default-class-form"); }
            set { SetAttrValue("default-class-form", value); }
        }

        //! \brief Web-представление по умолчанию (переходный список)
        [Category("Web")]
       [DisplayName("default-class-view")]
        public string WebDefaultClassView
        {
            get { return GetAttrValue("default-class-view"); }
            set { SetAttrValue("default-class-view", value); }
        }

        //! \brief Web-сервис по умолчанию (переходный список)
        [Category("Web")]
       [DisplayName("default-object-app")]
        public string WebDefaultObjectApp
        {
            get { return GetAttrValue("default-object-app"); }
            set { SetAttrValue("default-object-app", value); }
        }

        //! \brief Web-форма по умолчанию (переходный список)
        [Category("Web")]
        [DisplayName("default-object-form")]
        public string WebDefaultObjectForm
        {
            get { return GetAttrValue("default-object-form"); }
            set { SetAttrValue("default-object-form", value); }
        }

        //! \brief Web-представление по умолчанию (переходный список)
        [Category("Web")]
        [DisplayName("default-object-view")]
        public string WebDefaultObjectView
        {
            get { return GetAttrValue("default-object-view"); }
            set { SetAttrValue("default-object-view", value); }
        }

        [DefaultValue(false)]
        [DisplayName("Не пропускать событие на собственное изменение")]
        public bool UseMySaveEvents
        {
            // Plain boolean attribute, read and written as is.
            get { return GetBoolAttrValue("UseMySaveEvents"); }
            set { SetAttrValue("UseMySaveEvents", value); }
        }

        //! \brief Признак переопределения класса
        [Browsable(false)]
        public bool OverrideClass
        {
            // In AddIn mode, Save overwrites this from the module source whenever it finds
            // "OverrideClass()" there.
            get { return GetBoolAttrValue("OverrideClass"); }
            set { SetAttrValue("OverrideClass", value); }
        }

        //! \brief Признак переопределения полей класса
        [Browsable(false)]
        public bool OverrideField
        {
            // In AddIn mode, Save sets this from the module source ("OverrideField()").
            get { return GetBoolAttrValue("OverrideField"); }
            set { SetAttrValue("OverrideField", value); }
        }

        //! \brief Признак переопределения объекта класса
        [Browsable(false)]
        public bool OverrideObject
        {
            // In AddIn mode, Save sets this from the module source ("OverrideObject()").
            get { return GetBoolAttrValue("OverrideObject"); }
            set { SetAttrValue("OverrideObject", value); }
        }
        //! \brief Проверка на наличие бин-файла
        [Browsable(false)]
        public bool HasBin
        {
            get
            {
                // Computed once from the remote class and kept; Reset(goal) does not clear it.
                if (_has_bin == StateBool.None)
                    _has_bin = RemoteClass != null && RemoteClass.HasBin ? StateBool.True : StateBool.False;

                return _has_bin == StateBool.True;
            }
        }

        //! \brief Наличие модулей у класса
        [Browsable(false)]
        public bool HasModule
        {
            get
            {
                // Computed once from the remote class's module flag and kept, like HasBin.
                if (_has_module == StateBool.None)
                    _has_module = RemoteClass != null && RemoteClass.HasModules ? StateBool.True : StateBool.False;

                return _has_module == StateBool.True;
            }
        }

        public override xmlDocument XmlDoc
        {
            get
            {
                // A copy-constructed view always shows the source class's document.
                if (_sourceClass != null) return _sourceClass.XmlDoc;

                // The lock keeps two threads from building the document at the same time.
                lock (lockXmlDoc)
                {
                    if (_xml_doc == null && RemoteClass != null)
                        try
                        {
                            // base.XmlDoc creates and prepares the document that the restored XML
                            // is then loaded into.
                            _xml_doc = base.XmlDoc; // _xml_doc будет prepared

                            string str = getServerXML();
                            if (!string.IsNullOrEmpty(str))
                            {
                                Class clType;
                                // The restore is repeated while TypeClass differs before and after
                                // a pass, because the restored XML can change which type class is
                                // found, and the merge has to use the final one.
                                do
                                {
                                    //здесь XmlDoc уже prepared и в том числе не равно null
                                    clType = TypeClass;
                                    RestoreClassXmlDoc(str, _xml_doc);
                                } while (clType != TypeClass);

                                // Changes to the document from then on reset this class and raise
                                // a change, unless an update scope is open.
                                _xml_doc.OnXMLChanged += OwnerDocument_OnXMLChanged;
                            }
                            else _xml_doc = null;
                        }
                        catch
                        {
                            // Any failure also leaves null, so later reads retry instead of
                            // keeping a half-built document.
                            _xml_doc = null;
                        }

                    return _xml_doc;
                }
            }
            set
            {
                base.XmlDoc = value;
            }
        }

        //! \brief Подклассы
        [Browsable(false)]
        public override ItemList Classes
        {
            get
            {
                // Built once from the server's child list and then cached. Reset and Remove clear
                // and dispose it.
                if (_classes == null)
                {
                    _classes = new ItemList();
                    lock (_classes)
                        if (Domain != null && RemoteClass != null)
                        {
                            using (QUALENIXItemList cs = RemoteClass.Classes)
                            {
                                // A null remote list returns the empty list, and that empty list
                                // stays cached until Reset.
                                if (cs == null) return _classes;
                                foreach (QUALENIXClass ncl in cs)
                                {
                                    // ItemFactory supplies the shared wrapper for each remote
                                    // class, so the same class object is reused across lists.
                                    _classes.Add(ItemFactory.getStorageItem(ncl));
                                }
                            }
                        }
                }
                return _classes;
            }
        }

        [Browsable(false)]
        public virtual Dictionary<string, WeakReference> Indexes
        {
            // Shared with copy-constructed views.
            get { return _indexes; }
        }

        [Browsable(false)]
        public virtual Object StaticObject
        {
            get
            {
                // Fetched only when the class has static fields. The object's oid is the class Id.
                if (_static == null && IsHasStatic)
                {
                    _static = GetObject(Id);
                }
                return _static;
            }
        }

        private bool IsHasStatic
        {
            // StaticFields rescans the root on every read, so this check is not free.
            get { return (StaticFields.Count > 0); }
        }

        [Browsable(false)]
        public Object DetailsObject
        {
            get
            {
                // Details come from the base domain. A Part base, or no base at all, has none.
                if (Base == null || Base as Part != null) return null;
                return Base.DetailsObject;
            }
        }

        [Browsable(false)]
        public override string FullLabel
        {
            // Built recursively through owners with '/' separators; not cached.
            get { return Owner == null ? Label : Owner.FullLabel + '/' + Label; }
        }

        [Browsable(false)]
        public override bool IsSystem
        {
            get
            {
                // System status is inherited down the owning-class chain, then taken from the
                // part. A null part counts as not system.
                if (Id == "000000000000000" || Class != null && Class.IsSystem) return true;
                return Part == null ? false : Part.IsSystem;
            }
        }

        internal bool UseStaticInCalc
        {
            get
            {
                // Plain text test on the whole root XML: any occurrence of "STATIC/" counts. With
                // no root the value stays -1 and false is reported.
                if (_use_static_in_calc < 0 && Root != null)
                    if (Root.XML.Contains("STATIC/")) _use_static_in_calc = 1;
                    else _use_static_in_calc = 0;
                return _use_static_in_calc == 1;
            }
        }

        internal bool UseDetailsInCalc
        {
            get
            {
                // Same text test for "DETAILS/".
                if (_use_details_in_calc < 0 && Root != null)
                    if (Root.XML.Contains("DETAILS/")) _use_details_in_calc = 1;
                    else _use_details_in_calc = 0;
                return _use_details_in_calc == 1;
            }
        }

        public override Color ForeColor
        {
            get
            {
                // Concrete classes the user can read at level R or above use the base colour;
                // others are drawn in the fixed colour (150,100,100).
                if (IsAbstract || AccessLevel >= AccessLevel.R)
                    return base.ForeColor;
                else return Color.FromArgb(150, 100, 100);
            }
        }

        [Category(PROPERTY_CATEGORY_SERVICES)]
        [DefaultValue(false),DisplayName("Глобальный поиск")]
        public bool GlobalSearch
        {
            // Plain boolean attribute.
            get { return GetBoolAttrValue("GlobalSearch"); }
            set { SetAttrValue("GlobalSearch", value); }
        }
        

        [Category(PROPERTY_CATEGORY_INTERFACE)]
        [DefaultValue(AccessLevel.None),DisplayName("Права для показа поиска")]
        public AccessLevel ShowSerachAccess
        {
            // Stored as the enum's integer value, with AccessLevel.None when the attribute is
            // missing.
            get { return (AccessLevel)GetEnumAttrValue("ShowSerachAccess", typeof(AccessLevel), (int)AccessLevel.None); }
            set { SetAttrValue("ShowSerachAccess", (int)value); }
        }

        [Category(PROPERTY_CATEGORY_INTERFACE)]
        [DefaultValue(AccessLevel.None),DisplayName("Права для показа всех видов")]
        public AccessLevel ShowViewAccess
        {
            // Stored as an integer in the same way as ShowSerachAccess.
            get { return (AccessLevel)GetEnumAttrValue("ShowViewAccess", typeof(AccessLevel), (int)AccessLevel.None); }
            set { SetAttrValue("ShowViewAccess", (int)value); }
        }

        [Category(PROPERTY_CATEGORY_INTERFACE)]
        [DefaultValue(AccessLevel.None),DisplayName("Права для показа всех действий")]
        public AccessLevel ShowRunAccess
        {
            // Stored as an integer in the same way as ShowSerachAccess.
            get { return (AccessLevel)GetEnumAttrValue("ShowRunAccess", typeof(AccessLevel), (int)AccessLevel.None); }
            set { SetAttrValue("ShowRunAccess", (int)value); }
        }
        
        #region Атрибуты MAIN

        [Category(PROPERTY_CATEGORY_DATA)]
        [DisplayName("Проверка объекта")]
        [Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
        public string ValidateObject
        {
            // The object-wide part of CheckObjectXQuery; per-field Validate expressions are
            // appended after it.
            get { return GetAttrValue("ValidateObject"); }
            set { SetAttrValue("ValidateObject", value); }
        }
        
        [Category(PROPERTY_CATEGORY_MAIN)]
        [Description("XPath-фильтр для предоставления данных")]
        [DisplayName("Фильтр")]
        [Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof (UITypeEditor))]
        public virtual string Filter
        {
            // GetIndex places this text inside a PACK/OBJECT predicate whenever a query contains
            // that step.
            get { return GetAttrValue("Filter"); }
            set { SetAttrValue("Filter", value); }
        }

        [Category("Поиск")]
        [Description("Перечисление атрибутов в виде XPath")]
        [DisplayName("Атрибуты данных")]
        [Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof (UITypeEditor))]
        public virtual string SearchIndexFilter
        {
            // Plain attribute string.
            get { return GetAttrValue("SearchIndexFilter"); }
            set { SetAttrValue("SearchIndexFilter", value); }
        }

        [Category("Вид")]
        [DefaultValue(false), DisplayName("Использовать закладки")]
        public bool UseFolders
        {
            // Plain boolean attribute with an explicit default of false.
            get { return GetBoolAttrValue("UseFolders", false); }
            set { SetAttrValue("UseFolders", value); }
        }

        [Description( "Поле, являющееся датой актуальности объекта. " +
                      "Применяется для защиты от удаления. " + 
                      "Дата актуальности системы устанавливается в настройках сервера, например: lock_date='2010-31-12'")]
        [DisplayName("Поле даты")]
        [Editor("qualenix.AttributeEditors.SelectField, qualenixLib", typeof (UITypeEditor))]
        public string Actual
        {
            // Stores a field name as a plain string.
            get { return GetAttrValue("Actual"); }
            set { SetAttrValue("Actual", value); }
        }

        [Category(PROPERTY_CATEGORY_PACKAGES)]
        [DefaultValue(false),DisplayName("По пользователям")]
        public bool ByUser
        {
            // Plain boolean attribute.
            get { return GetBoolAttrValue("ByUser"); }
            set { SetAttrValue("ByUser", value); }
        }
        #endregion

        #region Атрибуты READ ONLY

        [Browsable(false)]
        [Category(PROPERTY_CATEGORY_SYSTEM), Description("Класс - родитель данного класса")]
        [DisplayName("Родитель")]
        [ReadOnly(true)]
        public override Item Parent
        {
            get
            {
                // No parent after disposal, or when isUseInherits is false.
                if (IsDisposed) return null;
                if(!isUseInherits) return null; 
                // The lookup runs once until Reset. _check_parent is set first, so a null result
                // is not retried.
                if (_parent == null && !_check_parent && RemoteClass != null)
                {
                    _check_parent = true;
                    _parent = ItemFactory.getStorageItem(RemoteClass.Parent) as Class;

                    if (_parent!=null)
                    {
                        // A parent that is this class, or whose parent is this class, is dropped,
                        // which breaks self and two-step cycles.
                        if (_parent == this || _parent.Parent == this)
                            _parent = null;
                    }
                }

                return _parent;
            }
        }

        [Browsable(false)]
        [Category(PROPERTY_CATEGORY_MAIN), Description("Иконка для класса")]
        [DisplayName("Иконка")]
        [Editor("qualenix.AttributeEditors.IconEditor, qualenixLib", typeof(UITypeEditor))]
        public Bitmap Icon
        {
            get
            {
                // Returns right away when an icon is cached, when the file was already checked, or
                // when there is no remote class.
                if (_icon != null || _ico_file_is_checked || RemoteClass == null) return _icon;
                try
                {
                    _ico_file_is_checked = true;
                    String p = RemoteClass.IconFile;
                    if (p.Length > 0 && new FileInfo(p).Exists)
                    {
                        // The file is copied into memory and the file stream is closed. The bitmap
                        // keeps the memory stream as its source.
                        MemoryStream ms = new MemoryStream();
                        using (FileStream fs = new FileStream(p, FileMode.Open, FileAccess.Read))
                            fs.CopyTo(ms);
                        
                        _icon = new Bitmap(ms);
                    }

                    // Fallback order is parent, then owning class, then type class.
                    if (_icon == null && Parent != null)
                        _icon = ((Class) Parent).Icon;

                    if (_icon == null && Class != null)
                        _icon = Class.Icon;

                    if (_icon == null && TypeClass != null)
                        _icon = TypeClass.Icon;
                }
                catch
                {
                }
                // Any failure is swallowed and returns whatever was loaded so far, often null.
                return _icon;
            }
            set
            {
                // Assigning the same bitmap again does nothing.
                if (_icon == value)
                {
                    return;
                }

                // нужно для обновления иконки в objView.cs
                _ico_file_is_checked = false;


                // для обновления иконки в зависимых классах
                using (new UpdateObject(this))
                {
                    try
                    {
                        // Old icon files with any extension are removed first, so only one Icon.*
                        // remains.
                        Dir.RemoveFile("Icon.*");

                        if (value != null)
                        {
                            string ext = Images.GetImageExt(value);
                            // The image is written to a temp file with its own extension and then
                            // uploaded as "Icon.<ext>".
                            string s = TempFiles.GetTempFileName(ext);

                            value.Save(s); // сохраняем иконку в темп

                            // A failed upload raises an exception carrying the remote error. The
                            // catch below swallows it, but the rest of the setter still runs.
                            if (!Dir.SaveFile(s, "Icon." + ext))
                                throw new Exception(RemoteClass.error);

                            Application.DoEvents();
                            Thread.Sleep(100);
                        }

                        Images.RemoveImage(this);
                    }
                    catch
                    {
                    }
                    
                    _icon = value;
                    _image_index = -1;
                    // The domain's own class changes the domain's image. Any other class clears
                    // cached icons on all descendants, so they pick up the new inherited icon.
                    if (Id == Domain.Id)
                    {
                        Images.RemoveImage(Domain.FullId);
                        Domain._image_index = -1;
                    }
                    else
                        foreach (Class c in AllClasses)
                        {
                            Images.RemoveImage(c);
                            c._icon = null;
                            c._image_index = -1;
                        }
                }

                // Reset clears _icon again, so the next read loads the uploaded file rather than
                // keeping the assigned bitmap.
                Reset();
                if (Id == Domain.Id && Domain.Owner != null)
                    Domain.Owner.FireOnChange();
                Domain.FireOnChange();
                FireOnChange();
            }
        }

        [Browsable(false)]
        [Category(PROPERTY_CATEGORY_METHODS), Description("Класс имеет дополнительные общие методы (public)")]
        [DisplayName("Общие методы")]
        [ReadOnly(true)]
        public bool Public
        {
            // In AddIn mode, Save sets this whenever the module source marks a method Public or
            // Internal.
            get { return GetBoolAttrValue("Public"); }
            set { SetAttrValue("Public", value); }
        }

        [Browsable(true)]
        [Category(PROPERTY_CATEGORY_PACKAGES)]
        [DisplayName("Настройка пакетов")]
        [Editor("qualenix.AttributeEditors.ArrayEditor, qualenixLib", typeof(UITypeEditor))]
        public virtual List<Pack> Packets
        {
            get
            {
                // The same list instance is cleared and refilled on every read, so a caller
                // holding it sees the contents change.
                if (_packets == null)
                    _packets = new List<Pack>();
                else _packets.Clear();

                if (Root != null)
                {
                    // Pack elements are grouped by Name, and only the first element for each name
                    // is kept.
                    foreach (xmlElement r in Root.SelectNodes(@"for $a in Pack group by $a/@Name return $a[1]"))
                    {
                        // содержание наименования?
                        if (r.GetAttribute("Name").Length < 10)
                        {
                            // This deletes the element from the class XML, which is a side effect
                            // of reading.
                            r.Remove();
                            continue;
                        }
                        // пустые поля
                        if (r.GetAttribute("Field").Length == 0)
                        {
                            r.Remove();
                            continue;
                        }

                        // создаем элемент в списке
                        Pack p = new Pack(this, r);
                        _packets.Add(p);
                    }
                    if (_packets.Count == 0)
                    {
                        // Fallback when no valid Pack elements exist: the legacy '|'-separated
                        // Pack attribute. "A|B| " gives two packs; blank entries are skipped.
                        string pk = GetAttrValue("Pack");
                        if (pk.Length > 0)
                        {
                            foreach (string s in pk.Split('|'))
                            {
                                string pack = s;
                                if (pack.Trim().Length > 0)
                                    _packets.Add(new Pack(this, pack));
                            }
                        }
                    }
                }

                return _packets;
            }
        }

        [Category("XQuery")]
        [Description("Здесь Вы можете описать (декларировать) общие функции, для дальнейшего использования в выражениях полей класса")]
        [DisplayName("Общие функции")]
        [Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
        public string XQDeclare
        {
            // Prepended to the grid, check, object and static queries and to XNode expressions, so
            // functions declared here are visible in all of them.
            get { return GetAttrValue("XQDeclare"); }
            set { SetAttrValue("XQDeclare", value); }
        }

        [Browsable(false)]
        [Category(PROPERTY_CATEGORY_SYSTEM), DisplayName("Автор")]
        public Object Author
        {
            get
            {
                // Looked up once and cached. CheckAuthor clears it.
                if (_author == null)
                {
                    // Without a host, an exception message is shown and the author stays null, so
                    // this repeats on every read.
                    if (Host == null)
                        Messages.showException(new Exception("Host == null for Class " + Label + " {" + FullId + "}"));
                    else
                        _author = Host.FindObject("/H:*/D:SYSTEM/C:000000000000020/O:" + AuthorId);
                }
                return _author;
            }
        }

        [Browsable(false)]
        public string AuthorId
        {
            // Raw author id attribute. CheckAuthor fills it on save.
            get { return GetAttrValue("Author"); }
            set { SetAttrValue("Author", value); }
        }


        [Browsable(false)]
        [Category(PROPERTY_CATEGORY_METHODS), DisplayName("События на клиенте")]
        public ClientClassEvents ClientClassEvents
        {
            // Created on first use and cleared by Reset.
            get { return _client_events ?? (_client_events = new ClientClassEvents(this)); }
        }

        [Browsable(false)]
        [Category(PROPERTY_CATEGORY_METHODS), DisplayName("События на сервере")]
        public ServerClassEvents ServerClassEvents
        {
            // Created on first use and cleared by Reset.
            get { return _server_events ?? (_server_events = new ServerClassEvents(this)); }
        }
        #endregion

        #region UNLOAD FROM TABLES

        [Category(PROPERTY_CATEGORY_UNLOAD_FROM_TABLES)]
        [DefaultValue(false)]
        [DisplayName("Запретить выгрузку всем")]
        public bool LockExport
        {
            // Plain boolean attribute with default false.
            get { return GetBoolAttrValue("LockExport", false); }
            set { SetAttrValue("LockExport", value); }
        }

        [Category(PROPERTY_CATEGORY_UNLOAD_FROM_TABLES)]
        [DefaultValue(false),Description("True - разрешает выгрузку данных из таблицы только администраторам.\n" +
            "False - разрешает всем пользователям, имеющим права как минимум на чтение")]
        [DisplayName("Разрешить только администраторам")]
        public bool LockFromUsers
        {
            // Plain boolean attribute with default false.
            get { return GetBoolAttrValue("LockFromUsers", false); }
            set { SetAttrValue("LockFromUsers", value); }
        }
        #endregion
        #endregion

        #region --- Recalc ---

        [Category(PROPERTY_CATEGORY_SERVICES), DefaultValue("False"),
         Description("Выражение для запрета автоматического пересчёта объекта.\n" +
                "Запрещает только когда результат выражение равен\"True\".\n" +
                "Добавляет дополнительные кнопки на форму объекта, если не равно \"False\".")]
        [DisplayName("Пересчёт объекта только перед сохранением")]
        [Editor("qualenix.AttributeEditors.TrueFalseEditor, qualenixLib", typeof(UITypeEditor))]
        public string RecalcOnlyAfterSave
        {
            // Cached with a default of "False". The setter updates both the cache and the
            // attribute; Reset does not clear the cache.
            get { return _recalc_only_after_save ?? (_recalc_only_after_save = GetAttrValue("RecalcOnlyAfterSave", "False")); }
            set
            {
                _recalc_only_after_save = value;
                SetAttrValue("RecalcOnlyAfterSave", value);
            }
        }

        private string _recalc_only_after_save;

        [Category(PROPERTY_CATEGORY_DATA), DefaultValue(false)]
        [DisplayName("Наследование статического объекта")]
        public bool InheritStatic
        {
            // Plain boolean attribute with default false.
            get { return GetBoolAttrValue("InheritStatic", false); }
            set { SetAttrValue("InheritStatic", value); }
        }

        [Category(PROPERTY_CATEGORY_DATA), DefaultValue(InterbaseDataMode.Агрегация),
         DisplayName("Межбазовая сборка данных")]
        public InterbaseDataMode InterbaseDataMode
        {
            get
            {
                // Stored as an English token with "Aggregation" as the default. Unknown tokens and
                // "None" both map to Нет.
                string mode = GetAttrValue("InterbaseDataMode", "Aggregation");

                InterbaseDataMode ret;
                if (mode == "None") ret = InterbaseDataMode.Нет;
                else if (mode == "Aggregation") ret = InterbaseDataMode.Агрегация;
                else if (mode == "Inheritance") ret = InterbaseDataMode.Наследование;
                else if (mode == "Mixed") ret = InterbaseDataMode.Комбинированное;
                else ret = InterbaseDataMode.Нет;

                return ret;
            }
            set
            {
                string set;
                // Maps each enum member back to its token; anything else is stored as "None".
                switch (value)
                {
                    case InterbaseDataMode.Агрегация:
                        set = "Aggregation";
                        break;
                    case InterbaseDataMode.Наследование:
                        set = "Inheritance";
                        break;
                    case InterbaseDataMode.Комбинированное:
                        set = "Mixed";
                        break;
                    default:
                        set = "None";
                        break;
                }
                SetAttrValue("InterbaseDataMode", set);
                // Reset and FireOnChange make cached queries and views pick up the new mode.
                Reset();
                FireOnChange();
            }
        }

        //! \brief Тип класса (ссылка на класс-тип в виде строки)
        [Category(PROPERTY_CATEGORY_MAIN), DisplayName("Тип")]
        [Editor("qualenix.AttributeEditors.TypeEditor, qualenixLib", typeof(UITypeEditor))]
        public virtual string Type
        {
            get
            {
                if (_type == null)
                {
                    // The server's SubType takes priority; the local Type attribute is used only
                    // when SubType is empty.
                    _type = RemoteClass != null ? RemoteClass.SubType : string.Empty;
                    if (string.IsNullOrEmpty(_type))
                        _type = GetAttrValue("Type").Trim();
                }
                return _type;
            }
            set
            {
                // The cache, the attribute and all derived caches are updated together, so
                // TypeClass resolves again.
                _type = value;
                SetAttrValue("Type", value);
                Reset();
                FireOnChange();
            }
        }

        //! \brief Ссылка на класс, являющийся типом данного класса
        //! \sa Type
        [Browsable(true)]
        [Category(PROPERTY_CATEGORY_MAIN), DisplayName("Тип (ссылка)"), ReadOnly(true)]
        [Description("Ссылка на класс, являющийся типом класса")]
        [Editor("qualenix.AttributeEditors.OpenItemClickEditor, qualenixLib", typeof(UITypeEditor))]
        public virtual Class TypeClass
        {
            get
            {
                // Negative outcomes are cached as states and answered immediately without a new
                // search.
                if (_type_class_state == TypeClassState.TYPE_CLASS_UNDEFINED ||
                    _type_class_state == TypeClassState.TYPE_CLASS_NOT_FOUND) return null;

                if (_type_class_state == TypeClassState.TYPE_CLASS_FOUND && _type_class != null) return _type_class;

                // если задан пустой тип
                if (string.IsNullOrEmpty(Type))
                {
                    _type_class = null;
                    _type_class_state = TypeClassState.TYPE_CLASS_UNDEFINED;
                    return null;
                }

                // The domain's own class never has a type class.
                if (Domain != null && Domain.Id == Id)
                {
                    _type_class = null;
                    _type_class_state = TypeClassState.TYPE_CLASS_UNDEFINED;
                    return null;
                }

                // Searched from the base domain with find-anywhere enabled.
                _type_class = Base.FindClass(Type, true);
                // если класс-тип - это сам класс
                if (Equals(_type_class)) _type_class = null;

                _type_class_state = _type_class != null
                                                ? TypeClassState.TYPE_CLASS_FOUND
                                                : TypeClassState.TYPE_CLASS_NOT_FOUND;

                return _type_class;
            }
        }

        [Browsable(false)]
        public override string ContextId
        {
            // Base.ContextId + "." + ContextName, built once and cached.
            get { return _context_id ?? (_context_id = Base.ContextId + "." + ContextName); }
        }

        /// <summary>
        /// Exposes five boolean flags stored as attributes of the SF child element of the class
        /// root. The property grid shows them as an expandable group.
        /// </summary>
        [ReadOnly(true), TypeConverter(typeof (ExpandableObjectConverter))]
        public class ClassSystemFields
        {
            private Class owner;
            private xmlElement Root
            {
                // Every access goes through ForceElement("SF"), so the flags always read and write
                // the same child element.
                get { return owner.Root.ForceElement("SF"); }
            }

            [DisplayName("Идентификатор")]
            public bool i
            {
                get
                {
                    xmlElement e = Root;
                    // A missing element or attribute reads as false.
                    return e != null && e.GetBool("i");
                }
                set
                {
                    xmlElement e = Root;
                    if (e != null) e.SetAttribute("i", value);
                }
            }

            [DisplayName("Имя")]
            public bool n
            {
                get
                {
                    xmlElement e = Root;
                    return e != null && e.GetBool("n");
                }
                set
                {
                    xmlElement e = Root;
                    if (e != null) e.SetAttribute("n", value);
                }
            }

            [DisplayName("Дата создания")]
            public bool d
            {
                get
                {
                    xmlElement e = Root;
                    return e != null && e.GetBool("d");
                }
                set
                {
                    xmlElement e = Root;
                    if (e != null) e.SetAttribute("d", value);
                }
            }

            [DisplayName("Дата изменения")]
            public bool u
            {
                get
                {
                    xmlElement e = Root;
                    return e != null && e.GetBool("u");
                }
                set
                {
                    xmlElement e = Root;
                    if (e != null) e.SetAttribute("u", value);
                }
            }

            [DisplayName("Автор")]
            public bool a
            {
                get
                {
                    xmlElement e = Root;
                    return e != null && e.GetBool("a");
                }
                set
                {
                    xmlElement e = Root;
                    if (e != null) e.SetAttribute("a", value);
                }
            }

            /// <summary>
            /// Holds only its owner; the flags are read from the owner's root each time.
            /// </summary>
            internal ClassSystemFields(Class cls)
            {
                owner = cls;
            }

            public override string ToString()
            {
                xmlElement r = Root;
                if (r == null) return string.Empty;
                // Names of the flags set to 'True', joined by spaces; for example "i n" when only
                // i and n are set.
                return r.XQuery(@"string-join(for $a in @*[. = 'True'] return $a/name(), ' ')");
            }
        }

        [Category("System"), DisplayName("Системные поля")]
        public ClassSystemFields SystemFields
        {
            // Created on first use and never cleared, since it holds no cached data.
            get { return _sys_fields ?? (_sys_fields = new ClassSystemFields(this)); }
        }

        [Category("Логирование значений объектов"), DefaultValue("False")]
        [DisplayName("Логирование")]
        [Editor("qualenix.AttributeEditors.TrueFalseEditor, qualenixLib", typeof(UITypeEditor))]
        public string Logging
        {
            // Stored as a string that defaults to "False".
            get { return GetAttrValue("Logging", "False"); }
            set { SetAttrValue("Logging", value); }
        }

        //! \brief Поиск классов, поля которых ссылаются на данный класс
        public ItemList SearchLinks()
        {
            // Scans every class in the domain for fields whose type class has this Id. Cancelling
            // the progress ends the scan early with partial results.
            ItemList res = new ItemList();
            string title = "Поиск связей для класса '" + Label + "'";
            using (Progress p = new Progress(Domain.AllClasses.Count, title))
                foreach (Class c in Domain.AllClasses)
                {
                    if (!p.Step()) break;
                    foreach (Field f in c.Fields)
                        if (f.TypeClass != null && f.TypeClass.Id == Id)
                            res.Add(c);
                }
            return res;
        }

        //! \brief Поиск поля по пути из имен, разделенных '/'
        public Field GetField(string name)
        {
            // Field path with segments separated by '/'. '@' signs are removed, so "@Lines/Qty" is
            // read as "Lines/Qty".
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Replace("@", string.Empty);
            ItemList flds = Fields;
            Field fld = null;
            foreach (string n in name.Split('/'))
            {
                // Any missing segment gives null.
                if (!flds.ContainsKey(n)) return null;
                fld = flds[n] as Field;
                // The next segment is looked up among the matched field's own subfields.
                if (fld != null) flds = fld.Fields;
            }
            return fld;
        }

        public void SetAccess(Role role, AccessLevel acc)
        {
            // Sent straight to the remote class.
            RemoteClass.SetAccees(role, acc);
        }

        public AccessLevel GetAccess(SecurityItem item)
        {
            // A missing item or remote class gives AccessLevel.None.
            if (item == null || RemoteClass == null) return AccessLevel.None;
            return RemoteClass.GetAccees(item);
        }

        public int GetPackObjectCount(string pack_mask, string user_mask)
        {
            // A disposed class reports 0 without asking the server.
            if (IsDisposed) return 0;
            return RemoteClass.GetObjectCountByMask(pack_mask, user_mask);
        }

        public int GetPackObjectCount(string pack_mask)
        {
            // An empty user mask is passed to the two-argument overload.
            return GetPackObjectCount(pack_mask, string.Empty);
        }

        //! \brief Поиск поля (в том числе статического) по пути
        public Field GetFieldByPath(string field_path)
        {
            // Like GetField, but the first segment may also be a static field. For "@Total/Sum",
            // "Total" is looked up and "Sum" is passed on to it.
            if (string.IsNullOrEmpty(field_path)) return null;
            field_path = field_path.Replace("@", string.Empty);

            string first;
            int pos = field_path.IndexOf('/');
            if (pos >= 0)
            {
                first = field_path.Substring(0, pos);
                field_path = field_path.Substring(pos + 1);
            }
            else
            {
                first = field_path;
                field_path = string.Empty;
            }

            Field fld = null;
            // Instance fields win over static fields that have the same name.
            if (Fields.ContainsKey(first))
                fld = Fields[first] as Field;
            else if (StaticFields.ContainsKey(first))
                fld = StaticFields[first] as Field;

            if (field_path.Length > 0 && fld != null)
                return fld.GetFieldByPath(field_path);
            return fld;
        }

        public override Item MoveTo(Item destination_item)
        {
            Class dest_cls;
            // Finds the class that becomes the new owner: for a host it is its domain's class, for
            // structural items their Class, and for a class the class itself. Any other type
            // throws.
            switch (destination_item.ItemType)
            {
                case ItemType.Host:
                    dest_cls = ((Host) destination_item).Domain.Class;
                    break;
                case ItemType.Developer:
                case ItemType.Module:
                case ItemType.Solution:
                case ItemType.Config:
                case ItemType.RootPart:
                case ItemType.Organization:
                case ItemType.WorkPart:
                case ItemType.DevPart:
                case ItemType.SysPart:
                case ItemType.ArcPart:
                case ItemType.Part:
                case ItemType.PublicPart:
                case ItemType.Domain:
                    dest_cls = destination_item.Class;
                    break;
                case ItemType.Class:
                    dest_cls = (Class) destination_item;
                    break;
                default:
                    throw new Exception("Перенос класса невозможен!");
            }

            Item res = this;
            // On the same host the server moves the class in place. Across hosts it is copied with
            // all its files in Заменить mode, and the copy is returned.
            if (Host == destination_item.Host)
                ChangeOwner(dest_cls);
            else
                res = CopyTo(dest_cls, Dir.Files.ToNames(), DataCopyMode.Заменить);

            destination_item.Reset();
            destination_item.FireOnChange();
            return res;
        }

        public void ReloadClassFromServer()
        {
            ReloadClassFromServer(true);
        }

        internal void ReloadClassFromServer(bool showProgress)
        {
            try
            {
                // AddIn mode and classes whose root was never loaded are skipped, so unopened
                // classes stay unloaded.
                if (Connection.CoreMode == CoreMode.AddIn || _root == null) return;
                using (xmlDocument doc = new xmlDocument())
                {
                    string serverXML = getServerXML();
                    if (string.IsNullOrEmpty(serverXML))
                    {
                        // Only admins see the load error; for others the reload simply stops.
                        if (AccessLevel == AccessLevel.Admin)
                        {
                            string mes = "Ошибка при загрузке xml класса " + DisplayLabel;
                            string err = RemoteClass.error;
                            if (!string.IsNullOrEmpty(err))
                                mes += ": " + err;

                            Messages.ShowException(new Exception(mes));
                        }
                        return;
                    }

                    // The update scope keeps OnXMLChanged from resetting the class while the root
                    // is being rewritten.
                    using (new UpdateObject(XmlDoc))
                    {
                        Class clType;
                        do
                        {
                            clType = TypeClass;
                            // Rebuilt into a scratch document first; if its hash matches the
                            // current root, nothing changes.
                            RestoreClassXmlDoc(serverXML, doc);

                            if (XmlDoc == null || XmlDoc.Root == null ||
                                doc.Root == null || doc.Hash128 == XmlDoc.Hash128) break;

                            // Attributes of the current root are cleared before UpdateFrom, so
                            // attributes removed on the server do not survive.
                            XmlDoc.Root.RemoveNodes("@*");
                            XmlDoc.Root.UpdateFrom(doc.Root, true);
                            _root = XmlDoc.Root;

                            // An empty label, or one equal to the owning class's label, is
                            // replaced by Name. A class called Orders that copied its owner's
                            // label ends up labelled Orders.
                            string label = string.IsNullOrEmpty(Label) || Class != null && Label == Class.Label
                                               ? Name
                                               : Label;

                            Root.SetAttribute("Label", label); // установка локального заголовка
                        } while (clType != TypeClass);
                    }
                }
                // RootHash records the reloaded state, which later change checks compare against.
                RootHash = Root != null ? Root.Hash128 : Int128.Zero;

                ClassEvent e1 = OnReload;
                if (e1 != null) e1(this);

                // Child classes whose root is loaded reload with progress hidden, so only the
                // outermost call shows a progress bar. A child with the same Id is skipped.
                using (ItemList cl = new ItemList(Classes))
                    if (cl != null && cl.Count > 0)
                        lock (cl)
                            if (showProgress)
                            {
                                string title = "Реконструкция класса '" + Label + "'";
                                using (
                                    Progress p = new Progress(cl.Count, title))
                                    foreach (
                                        Class c in cl.Cast<Class>().Where(c => c._root != null && c.Id != Id))
                                    {
                                        p.Step();
                                        c.ReloadClassFromServer(false);
                                    }
                            }
                            else
                                foreach (Class c in cl.Cast<Class>().Where(c => c._root != null && c.Id != Id))
                                    c.ReloadClassFromServer(false);

                FireOnChange();
            }
            catch (Exception ex)
            {
                // Errors are shown only to admins; for others they are swallowed.
                if (AccessLevel == AccessLevel.Admin)
                {
                    showException(ex);
                }
            }
        }

        public override void Rename(string new_name)
        {
            // An empty name or the current name does nothing.
            if (string.IsNullOrEmpty(new_name) || new_name.Equals(Name))
            {
                return;
            }

            SetAttrValue("Name", new_name);
            _name = new_name;
            // Saved at once. The owner is notified before this class.
            Save();

            Owner.FireOnChange();
            FireOnChange();
        }

        public override bool Save()
        {
            try
            {
                // In AddIn mode the class definition is derived from the module source before the
                // normal save.
                if (Connection.CoreMode == CoreMode.AddIn)
                {
                    Update = DateTime.Now;

                    if (HasModule)
                    {
                        // LoadFile gives a local path to modules\Init.cs, or an empty string when
                        // there is none.
                        string source_file = LoadFile(@"modules\Init.cs");

                        Dictionary<string, string> attr_map = new Dictionary<string, string>();

                        if (source_file.Length > 0)
                        {
                            using (var sr = new StreamReader(source_file, Encoding.GetEncoding("windows-1251")))
                            {
                                // The flags are cleared before the scan, so they reflect only what
                                // the current source contains.
                                Public = false;
                                Start = false;
                                OverrideClass = false;
                                OverrideField = false;
                                OverrideObject = false;

                                xmlElement m = Root.ForceElement("METHODS");
                                if (m == null) throw new Exception("METHODS_Root == null");
                                // All PUBLIC method entries are rebuilt from the source on every
                                // save.
                                m.RemoveNodes("PUBLIC");

                                bool on_read_modifiere = false;
                                string src = sr.ReadToEnd();
                                IEnumerable<string> rows = src.Split('\n');
                                // The scan runs line by line. Attribute lines fill attr_map, and
                                // the next public method line turns it into a PUBLIC element.
                                foreach (string row in rows)
                                {
                                    string trim_row = row.Trim();

                                    // Lines that start with // are ignored, so commented-out
                                    // markers do not count.
                                    if (trim_row.StartsWith("//")) continue;  // строка комментария

                                    #region Init()-class atributes MAIN
                                    // A line containing one of these call texts sets the matching
                                    // flag.
                                    if (trim_row.Contains("OverrideClass()")) OverrideClass = true;
                                    if (trim_row.Contains("OverrideField()")) OverrideField = true;
                                    if (trim_row.Contains("OverrideObject()")) OverrideObject = true;
                                    #endregion

                                    #region parse metod

                                    // method modifiere
                                    if (trim_row.StartsWith("[") && trim_row.EndsWith("]"))
                                    {
                                        // resolver parametres
                                        if (trim_row.Contains("Modifieres(MethodArea.Public)"))
                                        {
                                            // A Public or Internal modifier attribute starts
                                            // collecting attributes for the next method and also
                                            // marks the class Public.
                                            Public = true;
                                            on_read_modifiere = true;

                                            attr_map.Remove("Modifier");
                                            attr_map.Add("Modifier", "Public");
                                        }
                                        else if (trim_row.Contains("Modifieres(MethodArea.Internal)"))
                                        {
                                            Public = true;
                                            on_read_modifiere = true;

                                            attr_map.Remove("Modifier");
                                            attr_map.Add("Modifier", "Internal");
                                        }

                                        // Enum attributes are stored as comma-separated member
                                        // names; see ParseEnumString.
                                        AddEnumToAttrMap(trim_row, "AccessLevel", attr_map, typeof (AccessLevel));
                                        AddEnumToAttrMap(trim_row, "ViewMode", attr_map, typeof (ViewModes));
                                        AddEnumToAttrMap(trim_row, "MethodType", attr_map, typeof (MethodType));
                                        AddEnumToAttrMap(trim_row, "RunContext", attr_map, typeof (ItemType));
                                        AddEnumToAttrMap(trim_row, "ViewContext", attr_map, typeof (ItemType));
                                        AddEnumToAttrMap(trim_row, "ShortCut", attr_map, typeof (Keys));

                                        // Boolean attributes are stored as "True" or "False".
                                        AddBoolToAttrMap(trim_row, "Active", attr_map);
                                        AddBoolToAttrMap(trim_row, "Browsable", attr_map);
                                        AddBoolToAttrMap(trim_row, "IgnoreAbstract", attr_map);
                                        AddBoolToAttrMap(trim_row, "UseList", attr_map);

                                        // String attributes are stored as the quoted text.
                                        AddStringToAttrMap(trim_row, "DisplayName", attr_map);
                                        AddStringToAttrMap(trim_row, "ShortName", attr_map);
                                        AddStringToAttrMap(trim_row, "Category", attr_map);
                                        AddStringToAttrMap(trim_row, "Description", attr_map);
                                    }

                                    // The first public line containing "Start()" sets Start and
                                    // stops attribute collection for it.
                                    if (!Start && trim_row.Contains("Start()") && trim_row.StartsWith("public"))
                                    {
                                        on_read_modifiere = false;
                                        Start = true;
                                    }

                                    // method
                                    if (on_read_modifiere)
                                    {
                                        // skip private methods
                                        if (trim_row.StartsWith("private") ||
                                            trim_row.StartsWith("internal") ||
                                            trim_row.StartsWith("protected"))
                                        {
                                            // Attributes collected for a non-public method are
                                            // discarded.
                                            attr_map.Clear();
                                            continue;
                                        }

                                        // public methods
                                        if (trim_row.StartsWith("public") && trim_row.Contains("()"))
                                        {
                                            // Only parameterless public methods are recognised.
                                            // "public void Print() {" becomes "public void
                                            // Print()", and the name taken is "Print".
                                            trim_row = trim_row.Replace("{", "").Trim();
                                            on_read_modifiere = false;

                                            xmlElement e = m.CreateChildElement("PUBLIC");
                                            if (e == null) throw new Exception("e == null");
                                            string s = trim_row.Substring(trim_row.LastIndexOf(' ')).Replace("()", string.Empty).Trim();
                                            e.SetAttribute("Name", s);
                                            
                                            foreach(var kvp in attr_map)
                                                e.SetAttribute(kvp.Key, kvp.Value);

                                            // Methods in ServiceButton view mode are always
                                            // written as inactive.
                                            if(e.GetAttribute("ViewMode") == "ServiceButton")
                                                e.SetAttribute("Active", false);

                                            attr_map.Clear();
                                            // The method gets CheckState when the source text
                                            // contains "state_" followed by its name, for example
                                            // "state_Print".
                                            if (src.Contains("state_" + s)) e.SetAttribute("CheckState", true);
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a module, all the flags derived from the source are cleared.
                        OverrideClass = false;
                        Start = false;
                        Public = false;
                        OverrideField = false;
                        OverrideObject = false;
                    }
                }

                // An unchanged class makes no server call and raises no events.
                if (!IsChanged) return false;

                ClassEvent e1 = BeforeSave;
                if (e1 != null) e1(this);

                CheckAuthor();
                // Content inherited from the type, parent and owning class is removed before
                // sending, so only local differences are stored.
                string cls_xml = ClearClassXml();

                if (!RemoteClass.Save(cls_xml))
                {
                    string err = RemoteClass.error;
                    // A failed save with no error text returns false quietly. With error text it
                    // is thrown and then shown by the catch.
                    if (string.IsNullOrEmpty(err)) return false;
                    throw new Exception(err);
                }

                // сброс всех потомков
                Reset();
                // Descendants are reset so they rebuild their definitions from the newly saved
                // content.
                ItemList cls = AllClasses;
                if (cls != null)
                    lock (cls)
                    {
                        foreach (Class c in AllClasses) c.Reset();
                    }

                // Snapshot of the saved state.
                RootHash = Root.Hash128;
                e1 = Saved;
                if (e1 != null)
                {
                    e1(this);
                }

                // Reset again because Saved handlers may have filled caches from the state before
                // the save.
                Reset();
                
                // The base domain is preferred over the domain itself.
                Domain parent_domain = Base ?? Domain;
                if (parent_domain != null) parent_domain.Reset();

                FireOnChange();
                Owner.FireOnChange();
                return true;
            }
            catch (Exception ex)
            {
                // All failures are shown with this class as context, and false is returned.
                Messages.showException(ex, "При сохранении класса", this);
            }
            return false;
        }

        private static void AddStringToAttrMap(string row, string attrName, Dictionary<string, string> attrMap)
        {
            if (row.Contains(attrName))
            {
                // Takes the quoted argument that follows the attribute name. For
                // [DisplayName("Print")], r is "\"Print\")]" and Substring(1, 7 - 2) gives
                // "Print". If the name appears again, the later value replaces the earlier one.
                string r = row.Substring(row.IndexOf(attrName) + attrName.Length + 1);
                r = r.Substring(1, r.IndexOf(')') - 2);
                attrMap.Remove(attrName);
                attrMap.Add(attrName, r);
            }
        }

        private static void AddBoolToAttrMap(string row, string attrName, Dictionary<string, string> attrMap)
        {
            // The value is "True" when the row contains "(true)" anywhere and "False" otherwise.
            if (row.Contains(attrName))
            {
                attrMap.Remove(attrName);
                attrMap.Add(attrName, row.Contains("(true)") ? "True" : "False");
            }
        }

        private static void AddEnumToAttrMap(string row, string attrName, Dictionary<string, string> attrMap, Type type)
        {
            if (row.Contains(attrName))
            {
                attrMap.Remove(attrName);
                // The value is the list of enum member names found on the row.
                attrMap.Add(attrName, ParseEnumString(type, row));
            }
        }

        private static string ParseEnumString(Type type, string row)
        {
            // An empty row gives an empty string.
            if (string.IsNullOrEmpty(row)) return string.Empty;

            List<string> parseTokens = new List<string>();

            // Collects tokens of the form "Type.Member" that end at '|' or ')'. For
            // [RunContext(ItemType.Class | ItemType.Object)] it collects "ItemType.Class" and
            // "ItemType.Object".
            while (row.Contains(type.Name + "."))
            {
                int offset = row.IndexOf(type.Name);
                row = row.Remove(0, offset);

                offset = row.IndexOf('|');
                if (offset < 0) offset = row.IndexOf(')');
                // A token with no closing '|' or ')' ends the scan.
                if (offset < 0) break;

                string token = row.Substring(0, offset).Trim();
                if (!parseTokens.Contains(token)) parseTokens.Add(token);

                row = row.Remove(0, offset);
            }

            // Output lists the matching enum members in the order GetFields returns them, joined
            // by ','; for example "Class,Object". IsSpecialName excludes the enum's value__ field.
            FieldInfo[] fildes = type.GetFields();
            StringBuilder sb = new StringBuilder(fildes.Length*128);

            foreach (FieldInfo fi in fildes)
            {
                if (!fi.IsSpecialName && parseTokens.Contains(type.Name + "." + fi.Name))
                {
                    if (sb.Length > 0) sb.Append(',');

                    sb.Append(fi.Name);
                }
            }

            return sb.ToString();
        }

        public string ClearClassXml(string xml)
        {
            // если класс - ОС, тогда не удаляем поля 
            if (Base != null && Base.Id == "ROOT") return xml;

            // The XML is parsed into a separate document, so the live root is not changed.
            using (xmlDocument e = new xmlDocument(xml))
            {
                xmlElement src = e.Root;
                if (src == null)
                    throw new QualenixException("XML класса поврежден!", this);

                // Type class and parent are subtracted only when they live on the same host; the
                // owning class is always subtracted.
                if (TypeClass != null && TypeClass.Host == Host && TypeClass.Root != null)
                    ClearElementsPair(TypeClass.Root, src);

                if (Parent != null && Parent.Host == Host && Parent.Root != null)
                    ClearElementsPair(Parent.Root, src);

                if (Class != null && Class.Root != null)
                    ClearElementsPair(Class.Root, src);

                // !!! не удалять без согласования
                e.RemoveNodes("//(@i, @inherit)");
                // The XML that remains holds only what differs from the inherited sources.
                return e.XML;
            }
        }

        /// <summary>
        /// Serialises the element and passes it to the string overload.
        /// </summary>
        protected string ClearClassXml(xmlElement root)
        {
            return ClearClassXml(root.XML);
        }

        /// <summary>
        /// Pairs an element from an inherited source with the matching element in the XML being
        /// cleared.
        /// </summary>
        private struct ClearElementStruct
        {
            public xmlElement inheriting;
            public xmlElement source;
        }

        //! \brief Пробегает элементы сначала наследования, потом наследника,
        //! удаляет из наследника то, что совпадает с наследием.
        private void ClearElementsPair(xmlElement inheriting, xmlElement source)
        {
            // An explicit stack replaces recursion: matched child pairs are pushed and processed
            // later, depth-first.
            Stack<ClearElementStruct> stack = new Stack<ClearElementStruct>();

            ClearElementStruct curElem = new ClearElementStruct
            {
                inheriting = inheriting,
                source = source
            };

            stack.Push(curElem);
            
            while (stack.Count > 0)
            {
                curElem = stack.Pop();
                ClearElementsXml(curElem, stack);
            }
        }

        //! \brief Обработка для метода ClearElementsPair.
        private void ClearElementsXml(ClearElementStruct strct, Stack<ClearElementStruct> stack)
        {
            // сначала сравниваем атрибуты
            string attr_exp = strct.source.Name == "CLASS" ? 
                @"@*[not(contains('name|oid|cid|classid|ontimer|public|start|author|byuser|date|update|label|xname|type', lower-case(name())))]" :
                @"@*[not(contains('sys:id|id|sys:name|name|Name|inherit', name()))]";

            xmlNodeList inh_attrs = strct.inheriting.SelectNodes(attr_exp);
            foreach (xmlAttribute attr in inh_attrs)
            {
                // An attribute whose value equals the inherited value is removed from the source.
                if (attr.Value == strct.source.GetAttribute(attr.Name))
                    strct.source.RemoveAttribute(attr.Name);
            }

            // если элементы из наследника имеют id или name, то:
            // если находим в исходном элементе такой же элемент с таким же имененм, тогда
            // отправляем его на дальнейшую обработку в стэк

            // наследуемые элементы
            xmlNodeList inh_elems = strct.inheriting.SelectNodes("*[not(@inherit_mode = 'None')]");
            foreach (xmlElement ie in inh_elems)
            {
                xmlNodeList inhElemAttrs = ie.SelectNodes(GET_ID_ATTRS);

                if (inhElemAttrs.Count > 0)
                {
                    // элемент содержит атрибуты для сопоставления
                    foreach (xmlAttribute attr in inhElemAttrs)
                    {
                        if (string.IsNullOrEmpty(attr.Value)) continue;

                        // строим строку для поиска связного элемента
                        string elemExp = string.Concat(ie.Name, "[@", attr.Name, " = '", attr.Value, "']");

                        // пытаемся найти связный элемент
                        xmlElement similarElement = strct.source.SelectSingleNode(elemExp) as xmlElement;
                        if (similarElement == null) continue;

                        var elemStruct = new ClearElementStruct() {inheriting = ie, source = similarElement};
                        stack.Push(elemStruct);
                        // Only the first identity attribute that finds a match is used.
                        break; //знаем, что в стэк попадет элемент с первым попавшимся идентификатором
                    }
                }
                else    // атрибутов для сравнения на соответвие элементов у наследуемого элемента нет (например связи без крита)
                {
                    // здесь можно попытаться сравнить первые элементы
                    string elemExp = string.Concat(ie.Name, "[string-length(string((@sys:id, @id, @sys:name, @name, @Name))) <= 0]");
                    xmlNodeList elemList = strct.source.SelectNodes(elemExp);

                    if (elemList.Count > 0)
                    {
                        var elemStruct = new ClearElementStruct() {inheriting = ie, source = elemList[0] as xmlElement };
                        stack.Push(elemStruct);
                    }
                    elemList.Clear();
                }
                inhElemAttrs.Clear();
            } // foreach inheriting elements


            // The root CLASS element is kept even when it ends up empty.
            if (strct.source.Name != "CLASS") // корневой узел не удаляем
            {
                // если после обработки логического элемента структура стала пустой, тогда удаляем ее
                xmlElement curEl = strct.source;
                // Among attributes other than the identity ones and among child elements, a single
                // remaining node is the inherit marker itself. The element is then removed and its
                // parent is checked the same way.
                while (curEl != null &&
                       !string.IsNullOrWhiteSpace(curEl.GetAttribute("inherit")) &&
                       ((xmlNode)curEl).SelectNodes(@"@*[not(contains('sys:id|id|sys:name|name|Name|i', name()))], *").Count == 1)
                {
                    xmlElement tempElem = curEl;
                    curEl = ((xmlNode)curEl).ParentNode as xmlElement;
                    tempElem.Remove();
                }
            }
        }

        /// <summary>
        /// One queue entry for the restore pass. isRoot is true only for the top pair and protects
        /// the root's labels.
        /// </summary>
        private struct RestoreElementStruct
        {
            public xmlElement inheriting; //!< Элемент для наследования
            public xmlElement source;     //!< Исходный элемент, к которому применяется наследование
            public string inheritType;
            public bool isRoot;
        }

        protected string ClearClassXml()
        {
            // Clears the current document's root, as it is before sending to the server.
            return ClearClassXml(XmlDoc.Root);
        }
        
        public virtual string getServerXML()
        {
            // Without a remote class there is no server XML, so an exception is thrown.
            if (RemoteClass == null)
                throw new Exception("В классе " + DisplayLabel + " отсутствует RemoteClass");
            return RemoteClass.xml;
        }

        // заполняем поля класса из исходников иерархии
        protected void RestoreClassXmlDoc(string serverXML, xmlDocument doc)
        {
            // Restores the server XML into doc and throws with details on every failure, so
            // callers can treat a return as success.
            if (doc == null) throw new Exception("Параметр 'doc' в функции RestoreClassXmlDoc равен null (" + DisplayLabel + ")");

            string class_xml = RestoreClassXml(serverXML);
            if (string.IsNullOrEmpty(class_xml))
                throw new Exception("Ошибка в восстановлении xml класса (" + DisplayLabel + ")");

            if (!doc.LoadXML(class_xml))
            {
                string err = "Ошибка в загрузке восстановленого xml класса (" + DisplayLabel + ")";
                string derr = doc.Error;
                if (!string.IsNullOrEmpty(derr))
                    err += ": \r\n" + derr + "\r\nXML:\r\n" + class_xml;
                throw new Exception(err);
            }
            if (doc.Root == null)
                throw new Exception("Отсутствует корневой элемент при загрузке восстановленого xml класса (" + DisplayLabel + ")\r\n" + class_xml);
        }

        protected string RestoreClassXml(string serverXML)
        {
            // Nothing is merged without a domain, for the domain's own class (except in a
            // ComponentDomain), or in development mode.
            if (Domain == null) return serverXML;
            if ((Id == Domain.Id && !(Domain is ComponentDomain)) || DevelopmentMode) return serverXML; // нет необходимости восстанавливать домен 

            using (xmlDocument xmlDoc = new xmlDocument(serverXML))
            {
                // XML that does not parse is returned unchanged.
                if (xmlDoc.Root == null) return serverXML;

                // Large classes (more than 70 ATTR elements) write each merge stage to a debug
                // file.
                bool on_trace = xmlDoc.Root.SelectNodes("//ATTR").Count > 70;
                StringBuilder sb = new StringBuilder(); // для трейса

                if (on_trace)
                {
                    sb.Append(DateTime.Now.ToString("s"));
                    sb.AppendLine(": serverXML");
                    sb.AppendLine("---------------");
                    sb.AppendLine(serverXML);
                }

                xmlElement clsroot = xmlDoc.Root;

                if (clsroot == null) throw new QualenixException("XML класса поврежден!", this);

                var name = clsroot.GetAttribute("Name");
                var lb = clsroot.GetAttribute("Label");

                // An empty root label is taken from Name before merging, so inherited labels never
                // fill it.
                if (string.IsNullOrEmpty(lb))
                {
                    lb = name;
                    clsroot.SetAttribute("Label", lb);
                }

                // Merge order is type class, parent, owning class. Each merge fills only empty
                // attributes, so an earlier source wins over a later one.
                if (TypeClass != null)
                {
                    if (on_trace)
                    {
                        sb.AppendLine(Environment.NewLine);
                        sb.Append(DateTime.Now.ToString("s"));
                        sb.AppendLine(": TypeClass");
                        sb.AppendLine("---------------");
                        sb.AppendLine(TypeClass.Root.XML);
                    }
                    RestoreElementsPair(TypeClass.Root, clsroot, "type");
                    // The __i markers set during a merge are removed afterwards, so the next merge
                    // starts clean.
                    clsroot.RemoveNodes("//@__i");
                }

                if (Parent != null && Parent.Root != null)
                {
                    if (on_trace)
                    {
                        sb.AppendLine(Environment.NewLine);
                        sb.Append(DateTime.Now.ToString("s"));
                        sb.AppendLine(": Parent");
                        sb.AppendLine("---------------");
                        sb.AppendLine(Parent.Root.XML);
                    }
                    RestoreElementsPair(Parent.Root, clsroot, "parent");
                    // Markers from the parent merge are removed in the same way.
                    clsroot.RemoveNodes("//@__i");
                }

                if (Class != null)
                {
                    if (on_trace)
                    {
                        sb.AppendLine(Environment.NewLine);
                        sb.Append(DateTime.Now.ToString("s"));
                        sb.AppendLine(": Class");
                        sb.AppendLine("---------------");
                        sb.AppendLine(Class.Root.XML);
                    }
                    RestoreElementsPair(Class.Root, clsroot, "owner");
                    // Markers from the owning-class merge are removed in the same way.
                    clsroot.RemoveNodes("//@__i");
                }

                if (on_trace)
                {
                    sb.AppendLine(Environment.NewLine);
                    sb.Append(DateTime.Now.ToString("s"));
                    sb.AppendLine(": Restored XML");
                    sb.AppendLine("---------------");
                    sb.AppendLine(clsroot.XML);
                    Utils.WriteToDebugFile("restore-class-xml", sb.ToString());
                }

                // The merged XML, with inherit markers showing where each inherited part came
                // from.
                return clsroot.XML; 
            }
        }

        //! \brief Добавляем атрибуты и элементы иерархии в исходники текущей активной сборки.
        private void RestoreElementsPair(xmlElement inheriting, xmlElement source, string inheritType)
        {
            // A queue, so pairs are processed breadth-first, level by level.
            Queue<RestoreElementStruct> queue = new Queue<RestoreElementStruct>();

            RestoreElementStruct curElem = new RestoreElementStruct
            {
                inheriting = inheriting,
                source = source,
                inheritType = inheritType,
                isRoot = true
            };
            queue.Enqueue(curElem);

            while (queue.Count > 0)
            {
                curElem = queue.Dequeue();
                RestoreElementsXml(curElem, queue);
            }
        }

        //! \brief Обработка для метода RestoreElementsPair.
        //! Добавляет в очередь пары элементы<i>(inheriting,source)</i> для дальнейшей обработки.
        private void RestoreElementsXml(RestoreElementStruct strct, Queue<RestoreElementStruct> queue)
        {
            // наследование атрибутов
            foreach (xmlAttribute ia in strct.inheriting.Attributes)
            {
                // Root labels are copied only in the parent merge. The inherit attribute is never
                // copied, and existing non-blank values are never overwritten.
                if (!strct.isRoot ||
                    strct.inheritType == "parent" || 
                    (ia.Name != "Label" && ia.Name != "label" && ia.Name != "sys:label")) // запрет на замену лейблов для корневых элементов (кроме Class<-Class)
                    if (ia.Name != "inherit" && string.IsNullOrWhiteSpace(strct.source.GetAttribute(ia.Name)))
                        strct.source.SetAttribute(ia.Name, ia.Value);
            }

            // назначаем тип наследования
            if (string.IsNullOrWhiteSpace(strct.source.GetAttribute("inherit")))
                strct.source.SetAttribute("inherit", strct.inheritType);

            // наследуемые элементы
            xmlNodeList elems = strct.inheriting.SelectNodes("*[not(@inherit_mode = 'None')]");
            xmlNodeList notExistingNodes = new xmlNodeList();

            // для обработки в цикле
            xmlElement lastInsertedElement = null;
            
            foreach (xmlElement e in elems)
            {
                // получаем атрибуты в порядке: Id, Name
                xmlNodeList elemAttrs = e.SelectNodes(GET_ID_ATTRS);

                if (elemAttrs.Count > 0)
                {
                    // элемент может имеет наследуемые атрибуты --- сопоставляем их с исходником
                    bool elemExistInSource = false;
                    foreach (xmlAttribute attr in elemAttrs)
                    {
                        if (string.IsNullOrEmpty(attr.Value)) continue;
                        
                        // построение строки для поиска сопутствующего элемента
                        string findElem = string.Concat(e.Name,"[@", attr.Name, " = '", attr.Value, "']");

                        {
                            xmlElement notExistSource = strct.source.SelectSingleNode(findElem) as xmlElement;            
                            
                            // если в исходнике исходный элемент найден
                            if (notExistSource != null)
                            {
                                // отправляем на обработку пару элементов
                                // 2 параметров при вызове: e - из базового, srcElem - из текущего
                                lastInsertedElement = InsertElementSendToProcessing(strct.source, strct.inheritType, queue, lastInsertedElement, e, notExistSource);
                                
                                elemExistInSource = true;
                                break; // атрибуты на совпадение не проверяем (когда совпали первые попавшиеся, дальше не проверяем)
                            }
                        }
                    }

                    // если исходнике исходный элемент не найден
                    if (!elemExistInSource)
                    {
                        // An inherited element missing from the source is created empty and then
                        // filled from the queue.
                        xmlElement createdSourceElement = strct.source.CreateChildElement(e.Name);

                        // отправляем на обработку пару элементов
                        // 2 параметров при вызове: e - из базового, srcElem - из текущего
                        lastInsertedElement = InsertElementSendToProcessing(strct.source, strct.inheritType, queue, lastInsertedElement, e, createdSourceElement);
                    }
                }
                else // атрибутов для сравнения на соответвие элементов у наследуемого элемента нет (например связки без крита)
                {
                    // попытаемся сравнить первые элементы
                    string findElem = string.Concat(e.Name, "[string-length(string((@sys:id, @id, @sys:name, @name, @Name))) <= 0]");
                    // An element without identity is paired with the first anonymous same-named
                    // source element, which is created if there is none.
                    xmlNodeList sourceNodes = strct.source.SelectNodes(findElem);
                    xmlElement sourceElement = sourceNodes.Count <= 0 ? // если исходный элемент с пустыми аттрибутами не найден, тогда создаем его в исходнике
                        strct.source.CreateChildElement(e.Name) : sourceNodes[0] as xmlElement;

                    // отправляем на обработку пару элементов
                    // 2 параметров при вызове: e - из базового, srcElem - из текущего
                    lastInsertedElement = InsertElementSendToProcessing(strct.source, strct.inheritType, queue, lastInsertedElement, e, sourceElement);
                    sourceNodes.Clear();
                }
                elemAttrs.Clear();
            }// end foreach

            foreach (xmlElement e in notExistingNodes)
            {
                RestoreElementStruct element = new RestoreElementStruct
                {
                    inheriting = e,
                    source = strct.source.CreateChildElement(e.Name),
                    inheritType = strct.inheritType,
                    isRoot = false
                };
                queue.Enqueue(element);
            }

            elems.Clear();
            notExistingNodes.Clear();
        }

        /// <summary>
        /// Positions source among root's children and queues the pair. The first pair is moved
        /// before the current first child element, and each later pair goes right after the
        /// previous one. Inherited elements therefore lead in inheriting order, followed by the
        /// source's own extras.
        /// </summary>
        private static xmlElement InsertElementSendToProcessing(xmlElement root, string inheritType, Queue<RestoreElementStruct> queue, 
            xmlElement lastInsertedElement, xmlElement inheriting, xmlElement source)
        {
            if (lastInsertedElement == null)
            {
                xmlElement firstChildElem = root.SelectSingleNode("qualenix:first(*)") as xmlElement;
                if (firstChildElem != source)
                    source.InsertBefore(firstChildElem);
            }
            else if (lastInsertedElement.NextSibling != source)
            {
                source.InsertAfter(lastInsertedElement);
            }

            // Marks the element as touched during this merge. RestoreClassXml removes the markers
            // afterwards.
            source.SetAttribute("__i", "True");

            RestoreElementStruct element = new RestoreElementStruct
            {
                inheriting = inheriting,
                source = source,
                inheritType = inheritType,
                isRoot = false
            };
            queue.Enqueue(element);

            // Becomes lastInsertedElement for the next sibling.
            return source;
        }
        #endregion


        #region NEW - Object

        private void CheckAuthor()
        {
            // записывем в xml автора
            if (!IsDisposed)
                if (Connection.UserObject != null)
                    if (Root != null)
                        if (Root.GetAttribute("Author").Length != 15)
                            Root.SetAttribute("Author", Connection.UserObject.Id);

            // The cache is cleared so Author resolves the possibly new id.
            _author = null; // в следующий раз автора перегенерить
        }

        public string GetGridXQuery()
        {
            // XQDeclare, followed by "element x { ... }" around a depth-1 index query, so the grid
            // has object-level attributes only.
            StringBuilder res = new StringBuilder();
            if (!string.IsNullOrEmpty(XQDeclare))
            {
                res.Append(XQDeclare);
                res.Append("\n\n");
            }
            string index = GetIndexXQuery("*", 1, string.Empty);
            res.Append("element x {\r\n    ");
            res.Append(index);
            res.Append("\r\n}");
            
            return res.ToString();
        }

        public string GetIndexXQuery(int deep)
        {
            return GetIndexXQuery("*", deep);
        }

        public string GetIndexXQuery(string root, int deep)
        {
            return GetIndexXQuery(root, deep, string.Empty);
        }

        public string GetIndexXQuery(string root, int deep, string filter)
        {
            // Depth 0 ends the recursion with an empty string.
            if (deep == 0) return string.Empty;

            StringBuilder sb = new StringBuilder(64);

            // A filter "x" becomes "[x]" and is placed right after the group-by key.
            if(!string.IsNullOrWhiteSpace(filter))
                filter = "[" + filter + "]";

            // The variable name carries the depth; depth 3 nests $a2, then $a1.
            string appDepthVariable = "$a" + Math.Abs(deep);
            
            // The top level builds one O element per object; deeper levels copy nested elements.
            if (root == "*")
            {
                StringBuilder ex = new StringBuilder(128);
                // @clr and @ro are copied as raw attributes unless fields of those names exist.
                if (!Fields.ContainsKey("clr")) ex.Append(", @clr");
                if (!Fields.ContainsKey("ro")) ex.Append(", @ro");

                // формулирование exp занимает больше 90% всего времени обработки, реализовано только для первого уровня вложенности, не выделено в отд. метод для поддержки локализуемости переменных
                StringBuilder exp = new StringBuilder(128);
                StringBuilder fieldQueryPart = new StringBuilder(1024);

                StringBuilder sbFieldName = new StringBuilder("@name");
                // The name is chosen from @name, then XName, then the name field's expression.
                // With XName "@Title" this starts as "@name,(@Title)", and "[. != ''][1]" picks
                // the first non-empty value.
                if (!this.XName.Equals(sbFieldName.ToString()))
                {
                    sbFieldName.Append(",(");// это обязательное условие!!!! не удалять
                    sbFieldName.Append(this.XName);
                    sbFieldName.Append(')');
                }

                StringBuilder sbFieldOwner = new StringBuilder("@Owner");
                StringBuilder sbFieldView = new StringBuilder("@view");


                foreach (Field field in Fields)
                {
                    string n = field.Name;
                    string val = field.XValue;
                    
                    // The name, view and Owner fields add their expressions to combined sequences
                    // instead of getting their own attribute.
                    if (n == "name")
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            sbFieldName.Append(",(");// это обязательное условие!!!! не удалять
                            sbFieldName.Append(val);
                            sbFieldName.Append(')');
                        }
                        continue;
                        
                    }
                    if (n == "view")
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            sbFieldView.Append(",(");// это обязательное условие!!!! не удалять
                            sbFieldView.Append(val);
                            sbFieldView.Append(')');
                        }
                        continue;
                        
                    }
                    if (n == "Owner")
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            sbFieldOwner.Append(",(");// это обязательное условие!!!! не удалять
                            sbFieldOwner.Append(val);
                            sbFieldOwner.Append(')');
                        }
                        continue;
                        
                    }

                    // An empty expression, or one that is only a comment starting "(:", is treated
                    // as no expression.
                    if (val == null || val.StartsWith("(:", StringComparison.Ordinal))
                        val = string.Empty;

                    // Excluded names produce no per-field part.
                    if (EXEPTED_ATTRS.Contains(" " + n + " "))
                        continue;

                    int pos = ex.ToString().IndexOf(", @" + n + " ");

                    // Fields without an expression copy their stored attribute.
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        exp.Append(", @");
                        exp.Append(n);
                    }
                    else if (field.ReadOnly == "True" || pos >= 0 || field.Fields.Count > 0)
                    {
                        // атрибут открыт только для чтения
                        fieldQueryPart.Append(", \r\n            attribute ");
                        fieldQueryPart.Append(n);
                        fieldQueryPart.Append(" {$a/(");
                        fieldQueryPart.Append(val);
                        fieldQueryPart.Append(")[1]}");
                    }
                    else if (field.ReadOnly == "False")
                    {
                        // атрибут открыт для редактирования
                        fieldQueryPart.Append("\r\n            , attribute ");
                        fieldQueryPart.Append(n);
                        fieldQueryPart.Append(" {$a/(@");
                        fieldQueryPart.Append(n);
                        fieldQueryPart.Append("[. != ''] , (");
                        fieldQueryPart.Append(val);
                        fieldQueryPart.Append("))[1] }");
                    }
                    else
                    {
                        // атрибут открыт по условию ReadOnly
                        fieldQueryPart.Append(", \r\n            attribute ");
                        fieldQueryPart.Append(n);
                        fieldQueryPart.Append(" { if ($a/(");
                        fieldQueryPart.Append(field.ReadOnly);
                        fieldQueryPart.Append(")) then ($a/(");
                        fieldQueryPart.Append(val);
                        fieldQueryPart.Append(")[1]) else ($a/(@");
                        fieldQueryPart.Append(n);
                        fieldQueryPart.Append("[. != ''] , (");
                        fieldQueryPart.Append(val);
                        fieldQueryPart.Append(") )[1])   }");
                    }

                    ex = ex.Replace(", @" + n + " ", string.Empty);
                }

                // строим объединяющий запрос
                sb.Append("for $a in //PACK/OBJECT group by $a/@oid");
                sb.Append(filter);
                sb.Append(" \r\n\treturn \r\n    element O\r\n\t{\r\n\t\t");
                sb.Append("$a[1]/(@oid");
                sb.Append(ex);
                sb.Append(exp);
                sb.Append(')');
                sb.Append(fieldQueryPart);

                sb.Append(", \r\n            attribute name {$a[1]/(");
                sb.Append(sbFieldName);
                sb.Append(")[. != ''][1]}");
                // owner
                sb.Append(", \r\n            attribute Owner {$a[1]/(");
                sb.Append(sbFieldOwner);
                sb.Append(")[1]}");
                //view
                sb.Append(", attribute view {$a[1]/(");
                sb.Append(sbFieldView);
                sb.Append(")[1]}");

                // Nested content is added by recursing with root "$a" and depth one less.
                sb.Append(this.GetIndexXQuery("$a", deep - 1));
                sb.Append("\r\n\t}");
            }
            else
            {
                sb.Append(", ");
                // Negative depth returns bare nested nodes without element constructors, for
                // calculating details.
                if (deep < 0)
                {
                    // формирование запроса только для вычисления выраженя деталей
                    sb.Append("\r\n        for ");
                    sb.Append(appDepthVariable);
                    sb.Append(" in ");
                    sb.Append(root);
                    sb.Append("/*\r\n            return ");
                    sb.Append(appDepthVariable);
                }
                else
                {
                    sb.Append("\r\n        for ");
                    sb.Append(appDepthVariable);
                    sb.Append(" in ");
                    sb.Append(root);
                    sb.Append("/*\r\n            return element \r\n            {name(");
                    sb.Append(appDepthVariable);
                    // A line break separates the element name from its content.
                    sb.Append(")} \r\n  {");
                    sb.Append(appDepthVariable);
                    sb.Append("/@*");
                    sb.Append(this.GetIndexXQuery(appDepthVariable, deep - 1));
                    sb.Append('}');
                }
            }

            return sb.ToString();
        }

        //! \brief Поля владельца (класса или поля)
        private ItemList GetFeildsFromOwner(Item in_owner)
        {
            // A class or a field yields its fields; any other item yields null.
            Class cls = in_owner as Class;
            if (cls != null) return cls.Fields;
            Field fld = in_owner as Field;
            if (fld != null) return fld.Fields;
            return null;
        }

        //! \brief Построение XQ-выражения пересчета объекта
        private string GetObjectXQuery(Item in_owner, string par_var, int level)
        {
            // Newline plus tabs, used to indent the generated text by nesting level.
            string tab0 = "\n" + new string('\t', level);
            string tab1 = "\n" + new string('\t', level + 1);
            string tab2 = "\n" + new string('\t', level + 2);

            StringBuilder attrs = new StringBuilder();
            StringBuilder elems = new StringBuilder();
            StringBuilder childs = null;
            // The top level iterates OBJECT elements; nested levels iterate elements named after
            // the field.
            string var_name = "OBJECT";

            ItemList fields = GetFeildsFromOwner(in_owner);
            bool is_class = in_owner is Class;

            if (is_class && fields != null)
            {
                // A name field with an expression is computed, falling back to the stored @name;
                // otherwise XName is evaluated.
                if (fields.ContainsKey("name") && (fields["name"] as Field).XValue.Length > 0)
                {
                    Field name_fld = fields["name"] as Field;
                    if (name_fld != null)
                        attrs = new StringBuilder(tab2 + "attribute name { $OBJECT/(" + name_fld.XValue + ", @name)[. != ''][1] }");
                }
                else if (XName.Length > 0)
                    attrs = new StringBuilder(tab2 + "attribute name { $OBJECT/(" + XName + ") }");
            }
            else var_name = in_owner.Name;

            StringBuilder removed = new StringBuilder("@empty_field");

            if (fields != null)
                foreach (Field fld in fields)
                {
                    // The name field has already been handled above.
                    if (is_class && fld.Name == "name") continue;

                    string fname = fld.Name;
                    // Comment-only expressions are treated as empty, as in GetIndexXQuery.
                    string xval = fld.XValue == null || fld.XValue.StartsWith("(:", StringComparison.Ordinal)
                                      ? string.Empty
                                      : fld.XValue;
                    xval = xval.Trim();

                    // A table with subfields gets its expression result, or otherwise the row
                    // count: Lines with no expression gives "attribute Lines
                    // {count($OBJECT/Lines)}".
                    if (fld.Table && fld.Fields.Count > 0)
                    {
                        if (attrs.Length > 0) attrs.Append(',');
                        attrs.Append(tab2);
                        attrs.Append(xval.Length > 0 ? "attribute #FN# {$#V#/(#X#)} " : "attribute #FN# {count($#V#/#FN#)} ");
                    }
                    else
                    {
                        if (xval.Length > 0)
                        {
                            if (attrs.Length > 0) attrs.Append(',');
                            string read_only = fld.ReadOnly;
                            attrs.Append(tab2);
                            // "true" (any case), or having subfields, means the value is always
                            // computed. "false" keeps a stored non-empty value. Other text is a
                            // condition: the value is computed when the condition is true or the
                            // stored value is missing or empty.
                            if (read_only.Equals("true", StringComparison.OrdinalIgnoreCase) || fld.Fields.Count > 0)
                                attrs.Append("attribute #FN# {$#V#/(#X#)[1]} ");
                            else if (read_only.Equals("false", StringComparison.OrdinalIgnoreCase))
                                attrs.Append("attribute #FN# {$#V#/(@#FN#[. != ''], (#X#))[1]} ");
                            else
                            {
                                attrs.Append("attribute #FN# {if ($#V#/(");
                                attrs.Append(read_only);
                                attrs.Append(") or not($#V#/@#FN#) or $#V#/@#FN# = '') then $#V#/(#X#) else $#V#/@#FN#} ");
                            }
                        }

                        // Structural subfields get an empty container element when missing, so
                        // nested expressions have somewhere to insert.
                        if ((fld.TypeClass == null || fld.TypeClass.IsAbstract) && fld.Fields.Count > 0)
                        {
                            if (elems.Length > 0) elems.Append(',');
                            elems.Append(" if(not($#V#/#FN#)) then element #FN#{} else () ");
                        }
                    }

                    // The placeholders are replaced right away, so each field's #FN# and #X# take
                    // that field's name and expression.
                    attrs.Replace("#FN#", fname);
                    attrs.Replace("#X#", xval);
                    elems.Replace("#FN#", fname);

                    // вложенные поля
                    if ((fld.TypeClass == null || fld.TypeClass.IsAbstract) && fld.Fields.Count != 0)
                    {
                        string sub = GetObjectXQuery(fld, "$" + var_name + "/", level + 1);
                        if (!string.IsNullOrEmpty(sub))
                        {
                            if (childs == null) childs = new StringBuilder();
                            childs.Append(", \r\n");
                            childs.Append(sub);
                        }
                    }
                }

            // A level with nothing to compute contributes an empty string.
            if (attrs.Length == 0 && elems.Length == 0 && childs == null) return string.Empty;

            // At the top level #PV# is empty, giving "for $OBJECT in OBJECT". A nested field Lines
            // gives "for $Lines in $OBJECT/Lines".
            StringBuilder res = new StringBuilder(new string('\t', level) + "for $#V# in #PV##V#");
            res.Append(tab0);
            res.Append("return");
            res.Append(tab0);
            res.Append('(');
            res.Append(tab1);
            res.Append("insert nodes ");
            res.Append(tab1);
            res.Append('(');
            res.Append(attrs);
            if (attrs.Length > 0 && elems.Length > 0) res.Append(", ");
            res.Append(elems);
            res.Append(tab1);
            res.Append(')');
            res.Append(tab1);
            // Child expressions follow "into $V" inside the outer parentheses, separated by
            // commas.
            res.Append("into $#V##NEXT#");
            res.Append(tab0);
            res.Append(')');

            // #NEXT# takes the child expressions, #PV# the parent variable path and #V# this
            // level's variable.
            res.Replace("#NEXT#", childs != null ? childs.ToString() : string.Empty);
            res.Replace("#REMOVE#", "delete nodes $#V#/(" + removed + "),\r\n");
            res.Replace("#PV#", par_var);
            res.Replace("#V#", var_name);
            return res.ToString();
        }

        //! \brief Построение XQ-выражения пересчета статического объекта
        private string GetStaticXQuery(Item in_owner, string par_var, int level)
        {
            // Same structure as GetObjectXQuery, rooted at STATIC and using the class's static
            // fields at the top level.
            string tab0 = "\n" + new string('\t', level);
            string tab1 = tab0 + "\t";
            string tab2 = tab1 + "\t";

            StringBuilder attrs = new StringBuilder();
            StringBuilder elems = new StringBuilder();
            StringBuilder childs = null;
            string var_name = "STATIC";

            bool is_class = in_owner is Class;
            // At class level the static fields are used; below that, the field's own subfields.
            ItemList fields = is_class ? ((Class) in_owner).StaticFields : GetFeildsFromOwner(in_owner);

            // The name attribute is handled as in GetObjectXQuery, but uses $STATIC.
            if (is_class && fields != null)
            {
                Field name_fld = fields["name"] as Field;
                if (name_fld != null && name_fld.XValue.Length > 0)
                    attrs = new StringBuilder(tab2 + "attribute name { $STATIC/(" + name_fld.XValue + ", @name)[. != ''][1] }");
                else if (XName.Length > 0)
                    attrs = new StringBuilder(tab2 + "attribute name { $STATIC/(" + XName + ") }");
            }
            else var_name = in_owner.Name;

            StringBuilder removed = new StringBuilder("@empty_field");

            if (fields != null)
                foreach (Field fld in fields)
                {
                    if (is_class && fld.Name == "name") continue;

                    string fname = fld.Name;
                    string xval = fld.XValue == null || fld.XValue.StartsWith("(:", StringComparison.Ordinal)
                                      ? string.Empty
                                      : fld.XValue;
                    xval = xval.Trim();

                    // Table handling is the same as in the object query.
                    if (fld.Table && fld.Fields.Count > 0)
                    {
                        if (attrs.Length > 0) attrs.Append(',');
                        attrs.Append(tab2);
                        attrs.Append(xval.Length > 0 ? "attribute #FN# {$#V#/(#X#)} " : "attribute #FN# {count($#V#/#FN#)} ");
                    }
                    else
                    {
                        if (xval.Length > 0)
                        {
                            if (attrs.Length > 0) attrs.Append(',');
                            string read_only = fld.ReadOnly;
                            attrs.Append(tab2);
                            // The three ReadOnly modes are the same as in the object query.
                            if (read_only.Equals("true", StringComparison.OrdinalIgnoreCase) || fld.Fields.Count > 0)
                                attrs.Append("attribute #FN# {$#V#/(#X#)[1]} ");
                            else if (read_only.Equals("false", StringComparison.OrdinalIgnoreCase))
                                attrs.Append("attribute #FN# {$#V#/(@#FN#[. != ''], (#X#))[1]} ");
                            else
                            {
                                attrs.Append("attribute #FN# {if ($#V#/(");
                                attrs.Append(read_only);
                                attrs.Append(") or not($#V#/@#FN#) or $#V#/@#FN# = '') then $#V#/(#X#) else $#V#/@#FN#}");
                            }
                        }

                        if ((fld.TypeClass == null || fld.TypeClass.IsAbstract) && fld.Fields.Count > 0)
                        {
                            if (elems.Length > 0) elems.Append(',');
                            elems.Append(" if(not($#V#/#FN#)) then element #FN#{} else () ");
                        }
                    }

                    attrs.Replace("#FN#", fname);
                    attrs.Replace("#X#", xval);
                    elems.Replace("#FN#", fname);

                    // вложенные поля
                    if ((fld.TypeClass == null || fld.TypeClass.IsAbstract && !fld.Table) && fld.Fields.Count != 0)
                    {
                        string sub = GetStaticXQuery(fld, "$" + var_name + "/", level + 1);
                        if (!string.IsNullOrEmpty(sub))
                        {
                            if (childs == null) childs = new StringBuilder();
                            childs.Append(", \r\n");
                            childs.Append(sub);
                        }
                    }
                }

            // A level with nothing to compute contributes an empty string.
            if (attrs.Length == 0 && elems.Length == 0 && childs == null) return string.Empty;

            StringBuilder res = new StringBuilder(new string('\t', level) + "for $#V# in #PV##V#");
            res.Append(tab0);
            res.Append("return");
            res.Append(tab0);
            res.Append('(');
            res.Append(tab1);
            res.Append("insert nodes ");
            res.Append(tab1);
            res.Append('(');
            res.Append(attrs);
            if (attrs.Length > 0 && elems.Length > 0) res.Append(", ");
            res.Append(elems);
            res.Append(tab1);
            res.Append(')');
            res.Append(tab1);
            res.Append("into $#V##NEXT#");
            res.Append(tab0);
            res.Append(')');

            res.Replace("#NEXT#", childs != null ? childs.ToString() : string.Empty);
            res.Replace("#REMOVE#", "delete nodes $#V#/(" + removed + "),\r\n");
            res.Replace("#PV#", par_var);
            res.Replace("#V#", var_name);
            return res.ToString();
        }

        //! \brief Получение набора данных для данного класса
        public override DataSet GetDataSet(string packMask)
        {
            // An empty user mask is used.
            return GetDataSet(packMask, string.Empty);
        }

        public override DataSet GetDataSet()
        {
            // All packs ("*").
            return GetDataSet("*");
        }

        //! \brief Получение набора данных для данного класса
        public DataSet GetDataSet(string pack, string UserMask)
        {
            // Grid mode, with the index following server events.
            return GetDataSet(XQMode.Grid, pack, UserMask, true);
        }

        //! \brief Получение набора данных для данного класса
        public DataSet GetDataSet(XQMode mode, string pack, string userMask, bool useUpdate)
        {
            // The index is shared through Indexes, so use_events is set on the shared instance.
            Index ind = GetIndex(mode, pack, userMask);
            ind.use_events = useUpdate;
            return new DataSet(ind);
        }

        internal bool AllowIndexEvents {
            get
            {
                // True when any live, undisposed index wants events. Collected or disposed entries
                // are skipped.
                lock (Indexes)
                    foreach (WeakReference r in Indexes.Values)
                    {
                        Index ind = r.Target as Index;
                        if (ind == null || ind.IsDisposed || !ind.use_events) continue;
                        return true;
                    }
                return false;
            }
        }

        #region XQuery

        public XQuery CreateXQuery(string name)
        {
            try
            {
                // An empty name returns null without creating anything.
                if (string.IsNullOrEmpty(name)) return null;

                // The name is cleaned for use as a file name before the duplicate check.
                name = Utils.CorrectFileName(name);

                // The duplicate-name exception is caught below, shown, and null is returned.
                if (XQueries.ContainsKey(name)) throw new Exception("Запрос с таким именем уже есть!");
                using (new UpdateObject(this))
                {
                    // Created under an update scope so the XML change does not trigger Reset while
                    // the query is being added.
                    NewSubItem = new XQuery(Root.ForceNamedElement("XQUERY/XQ", name), this);
                }
                return NewSubItem as XQuery;
            }
            catch (Exception ex)
            {
                showException(ex);
                return null;
            }
        }

        public string XQuery(string Query, string PackMask)
        {
            // The query runs on the server pack matching the mask; an unknown pack gives "".
            var pack = RemoteClass.GetPack(PackMask);
            if (pack == null) return string.Empty;
            return pack.XQuery(Query);
        }

        public string XQuery(string Query)
        {
            // All packs.
            return XQuery(Query, "*");
        }

        #endregion

        public virtual bool Save(string p)
        {
            try
            {
                // Sends the given XML as it is: no clearing, events or reset, unlike Save().
                if (!RemoteClass.Save(p)) throw new Exception(RemoteClass.error);
                return true;
            }
            catch (Exception ex)
            {
                showException(ex);
                return false;
            }
        }

        //! \brief Производит поиск объектов по ключевым словам (текстам)
        public string[] Search(string search, string pack_mask, bool all_words)
        {
            // The server answers with a space-separated string, which is split with empty entries
            // dropped.
            string result = RemoteClass.Search(search, pack_mask, all_words);
            var res = result.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return res;
        }

        //! \brief Получение папки(ок) на сервере в слузае ее(них) отсутствия создает
        public Dir GetRemoteDir(string dirPath)
        {
            // Walks a '\'-separated path such as "data\files" from the class folder, creating
            // missing folders through the remote folder.
            Dir dir = Dir;

            foreach (string p in dirPath.Split('\\'))
            {
                Dir newDir = dir.Dirs[p] as Dir;
                if (newDir == null && dir.RemoteFolder != null)
                    newDir = new Dir(dir.RemoteFolder.GetFolder(p), dir, p);
                dir = newDir;
            }

            return dir;
        }

        //! \brief Полный сброс класса включая все внутренние элементы (объекты, методы, настройки)
        public override void Reset()
        {
            // Clears only this class's caches.
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            // The base item is reset at Self depth; children are handled below.
            base.Reset(ResetDepth.Self, goal);

            Reset(goal);
            if (depth == ResetDepth.Childs)
            {
                // Collecting children reads ProtectedMethods, Classes, Fields and the other lists
                // right after they were cleared, so they are rebuilt from the current XML.
                ItemList ch = new ItemList(ProtectedMethods);
                ch.AddRange(PrivateMethods);
                ItemList classes = Classes;
                if (classes != null) lock (classes) ch.AddRange(classes);
                ch.AddRange(Fields);
                ch.AddRange(Pakages);
                ch.Add(StaticObject);
                ch.AddRange(StaticFields);
                ch.Add(DetailsObject);
                ch.AddRange(DetailsFields);
                foreach (Item i in ch) i.Reset(ResetDepth.Self, goal);
            }
            else if (depth == ResetDepth.AllChilds)
            {
                // Same as Childs, but with all descendant classes and fields, and passing depth on
                // so the reset recurses.
                ItemList ch = new ItemList(ProtectedMethods);
                ch.AddRange(PrivateMethods);
                ItemList classes = AllClasses;
                if (classes != null) lock (classes) ch.AddRange(classes);
                ch.AddRange(AllFields);
                ch.AddRange(Pakages);
                ch.Add(StaticObject);
                ch.AddRange(StaticFields);
                ch.Add(DetailsObject);
                ch.AddRange(DetailsFields);
                foreach (Item i in ch) i.Reset(depth, goal);
            }
        }

        private void Reset(ResetGoal goal)
        {
            try
            {
                // Calls nested more than ten deep return without clearing; the finally block still
                // runs.
                if (_is_reset > 10) return;
                _is_reset++;

                // Compiled XNode expressions are dropped, since the definition may have changed.
                if (_xq_comp_map != null) lock (_xq_comp_map) _xq_comp_map.Clear();

                _icon = null;
                _ico_file_is_checked = false;
                Images.RemoveImage(this);
                _packs = null;

                _check_object_xq = null;
                _xq_comp_name = null;

                // Type class resolution starts again on the next TypeClass read.
                _type_class_state = TypeClassState.TYPE_CLASS_UNINITIALIZED;
                _type_class = null;
                _use_static_in_calc = -1;
                _use_details_in_calc = -1;
                _user_object_count = -1;
                _object_count = -1;
                _label = null;
                _bin_file = null;
                // None also means "not computed", so AbstractLevel recomputes on the next read.
                _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.None;

                // The child class list is disposed and rebuilt from the server on the next Classes
                // read. Errors are shown, not thrown.
                if (_classes != null) lock (_classes)
                        try
                        {
                            _classes.Clear();
                            _classes.Dispose();
                            _classes = null;
                        }
                        catch (Exception ex)
                        {
                            Messages.showException(ex, "Class.Reset.Classes", this);
                        }

                _xname = null;
                _has_childs = StateBool.None;

                // Taken under the lock that XQueries and Dispose use.
                lock (_xQuerysLock) _x_queries = null;

                _packages = null;
                _client_events = null;
                _server_events = null;
                _parent = null;
                _check_parent = false;
                _ico_file_is_checked = false;
                _fields = null;
                _static_fields = null;

                _object_xq = null;
                _image_index = -1;
                _dir = null;

                // A replacement class is reset together with this one.
                if (isUpgradeUse)
                    _upgrade_class.Reset();
            }
            finally
            {
                _is_reset--;
                // Resetting the domain's own class also resets the domain, even when the guard
                // returned early.
                if (Domain != null && Domain.Id == Id)
                    Domain.Reset();
            }
        }
        #endregion
        #region  --- OBJECTS ---

        //! \brief Переименование поля
        //! \param field Поле, которое надо переименовать (ВСЕ ID ПОЛУЧАЮТ ТО ЖЕ ИМЯ, ЧТО И ПОЛЕ)
        //! \param new_name Новое имя
        internal bool RenameField(Field field, string new_name)
        {
            // A null name returns false.
            if (new_name == null) return false;
            try
            {
                using (xmlDocument doc = new xmlDocument())
                {
                    // All objects of the class are loaded, rewritten and saved back as one XML.
                    doc.LoadXML(LoadObjectsXml());
                    if (doc.Root == null) throw new Exception("doc.Root == null");

                    // Attributes at the field's path are renamed first, for example "@Total".
                    foreach (xmlAttribute a in doc.Root.SelectNodes(field.Path))
                    {
                        a.Name = new_name;
                    }
                    // Then elements at the same path without '@' are renamed, for example "Total".
                    foreach (xmlElement e in doc.Root.SelectNodes(field.Path.Replace("@", string.Empty)))
                    {
                        e.Name = new_name;
                    }
                    SaveObjects(doc.XML);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors are shown and false is returned.
                showException(ex);
                return false;
            }
        }

        [Category(PROPERTY_CATEGORY_DATA), DefaultValue(false), DisplayName("История изменений")]
        public bool Backup
        {
            // Plain boolean attribute.
            get { return GetBoolAttrValue("Backup"); }
            set { SetAttrValue("Backup", value); }
        }

        //! \brief Колекция пакетов класса по маскам пользователей
        private Dictionary<string, string[]> _packs;

        internal DataSet GetDataSet(Object obj)
        {
            // Wraps a single object.
            return new DataSet(obj);
        }

        internal DataSet GetDataSet(ObjectList objectList)
        {
            // Wraps a given list of objects.
            return new DataSet(objectList);
        }

        [DisplayName("Подсказка для объекта")]
        [Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
        public string ObjectHint
        {
            // Stored under the short attribute name "oHint".
            get { return GetAttrValue("oHint"); }
            set { SetAttrValue("oHint", value); }
        }

        #endregion
        #region  --- REMOVE ---

        public override bool Remove()
        {
            try
            {
                // The server removes the class first; a failure throws before anything local
                // changes.
                if (!RemoteClass.Remove()) throw new Exception(RemoteClass.error);
                Dispose();

                if (Owner != null)
                {
                    // The owner's cached child list is disposed so it reloads without this class.
                    if (Owner._classes != null) lock (Owner._classes)
                        {
                            Owner._classes.Clear();
                            Owner._classes.Dispose();
                            Owner._classes = null;
                        }
                    // When the owner is the domain's class, the domain is notified instead.
                    if (Owner.Id == Domain.Id) Domain.FireOnChange();
                    else Owner.FireOnChange();
                }
                return true;
            }
            catch (Exception ex)
            {
                showException(ex);
                return false;
            }
        }

        #endregion
        #region --- NEW Class ---

        public StructureItem InheritToEx(StructureItem dest, bool recurcivity)
        {
            // System classes are never inherited; null is returned.
            if (IsSystem)
                return null;

            // The destination is reset first so the duplicate check sees current children.
            dest.Reset();
            if (dest.Classes.ContainsId(Id))
            {
                throw new ExistException(dest, this);
            }

            // A domain target uses its class; other targets must be classes.
            Class dest_class = dest is Domain ? dest.Class : dest as Class;

            QUALENIXClass ncl;
            if (dest_class != null)
            {
                // Name and Label are escaped before they are put into the XML.
                string s = "<CLASS ClassId=\"" + Id + "\" Name=\"" + System.Security.SecurityElement.Escape(Name) + "\" Label=\"" + System.Security.SecurityElement.Escape(Label) + "\" Author=\"" + AuthorId + "\" />";
                // Only a minimal CLASS element is sent: ClassId refers to this class, and Name,
                // Label and Author are copied.
                ncl = dest_class.RemoteClass.CreateClassByXML(s);
            }
            else ncl = null;
            
            if (ncl == null) throw new QualenixException("Невозможно создать класс");

            // The server's validation error is reported against the destination.
            if (!ncl.Validate) throw new QualenixException(ncl.error, dest);
            
            if (dest_class == null) throw new QualenixException("dest_class == null");

            dest_class.Reset();
            // The new wrapper is looked up after resetting, so the child list includes the new
            // class.
            Class res_cls = dest_class.Classes.getItem(ncl.FullId) as Class;

            // With recursion, each child class is inherited into the new class. Cancelling the
            // progress stops it.
            if (recurcivity && res_cls != null)
                using (Progress p = new Progress(Classes.Count, "Inherit class " + DisplayLabel))
                    foreach (Class c in Classes)
                    {
                        if (!p.Step(c)) break;
                        c.InheritTo(res_cls);
                    }

            dest_class.FireOnChange();
            return res_cls;
        }

        public override StructureItem InheritTo(StructureItem dest)
        {
            return InheritToEx(dest, true);
        }

        #endregion
        #region destructor
        public override void Dispose()
        {
            // A second call does nothing.
            if (IsDisposed) return;

            // Owned lists and compiled queries are disposed and their fields set to null, so later
            // reads rebuild or stay empty.
            if (_inst_methods != null)
            {
                _inst_methods.Dispose();
                _inst_methods = null;
            }

            if (_xq_comp_name!=null)
            {
                _xq_comp_name.Dispose();
                _xq_comp_name = null;
            }

            if (_protected_methods != null)
            {
                _protected_methods.Dispose();
                _protected_methods = null;
            }

            if (_private_methods != null)
            {
                _private_methods.Dispose();
                _private_methods = null;
            }
            if (_packages != null)
            {
                _packages.Dispose();
                _packages = null;
            }

            if (_fields != null)
            {
                _fields.Dispose();
                _fields = null;
            }

            lock (_xQuerysLock)
                if (_x_queries != null)
                {
                    _x_queries.Dispose();
                    _x_queries = null;
                }

            if (_static_fields != null)
            {
                _static_fields.Dispose();
                _static_fields = null;
            }

            if (_object_xq != null)
            {
                _object_xq.Dispose();
                _object_xq = null;
            }

            if (_static_xq != null)
            {
                _static_xq.Dispose();
                _static_xq = null;
            }

            if (_check_object_xq != null)
            {
                _check_object_xq.Dispose();
                _check_object_xq = null;
            }

            if (_classes != null)
                lock (_classes)
                    try
                    {
                        // Child classes are disposed as well. Errors are shown and do not stop
                        // disposal.
                        foreach (Class c in _classes)
                            c.Dispose();
                        _classes.Clear();
                        _classes.Dispose();
                        _classes = null;
                    }
                    catch (Exception ex)
                    {
                        Messages.showException(ex, "Class.Dispose.Classes", this);
                    }

            base.Dispose();
        }
        #endregion

        public override QualenixItem CopyTo(QualenixItem dest, string[] files, DataCopyMode mode)
        {
            // The base item is copied first, then class-specific files and data.
            base.CopyTo(dest, files, mode);

            Domain dest_domain = dest as Domain;
            Class dest_cls = dest as Class;

            // A domain target copies into its class; any other target copies into the target's
            // domain.
            if (dest_domain == null)
                dest_domain = dest.Domain;
            else dest_cls = dest_domain.Class;

            // If the target domain already has a class with this Id, it is reused; otherwise a
            // clone is created from this XML.
            Class nCls = dest_domain.FindClass(Id);
            if (nCls == null) // класса в целевом домене нет
            {
                nCls = dest_cls.CreateCloneClass(this);
                if (nCls == null)
                    return null;

                // если указанны файлы для копирования - все файлы класса копировать не нужно
                if (files == null || files.Length == 0)
                    foreach (File f in Dir.Files)
                    {
                        string fname = f.Name.ToLower();
                        if (Utils.no_copy_files.Contains(fname) || fname == "data") continue;
                        f.CopyTo(nCls.Dir);
                    }
            }

            List<string> Files = null;
            if (files != null) Files = new List<string>(files);

            // Backup, index and links folders are never copied.
            foreach (File f in Dir.Files)
            {
                string fname = f.Name.ToLower();
                if (fname == "backup" || fname == "index" || fname == "links") continue;

                // Names are lowercased and matched exactly, then by case-insensitive prefix. The
                // entry "modules" copies "modules.zip".
                if (Files != null && !Files.Contains(fname))
                {
                    // файл не найден - поиск "начинающегося с" в списке
                    bool ff = false;
                    foreach (string s in Files)
                    {
                        if (fname.StartsWith(s, StringComparison.OrdinalIgnoreCase))
                        {
                            ff = true;
                            break;
                        }
                    }
                    if (!ff) continue;
                }
                if (Utils.no_copy_files.Contains(fname) || fname == "data") continue;

                f.CopyTo(nCls.Dir);

                // Copying class.ocl also reloads the clone's definition from this class and saves
                // it.
                if (f.Name.Equals("class.ocl", StringComparison.OrdinalIgnoreCase))
                {
                    // A domain class keeps its own SECURITY elements; everything else is taken
                    // from this class.
                    if (nCls.Id == nCls.Domain.Id)
                    {
                        using (xmlDocument doc = new xmlDocument())
                        {
                            doc.LoadXML(XML); // parent XML
                            if (doc.Root != null)
                            {
                                doc.Root.RemoveNodes("SECURITY");
                                doc.Root.AppendList(nCls.Root.SelectNodes("SECURITY"));
                                nCls.XmlDoc.LoadXML(doc.XML);
                            }
                        }
                    }
                    else nCls.XmlDoc.LoadXML(XML);
                    nCls.Save();
                }
            }

            Dir dir = Dir.Files["data"] as Dir;
            Dir dirf = dir != null ? dir.Files["files"] as Dir : null;
            Dir trgDir = nCls.Dir.Files["data"] as Dir;

            Dir dir_files = nCls.Dir.GetDir("data/files");
            if (dir != null)
            {
                if (dirf != null)
                    dirf.Reset(ResetDepth.Self, ResetGoal.All);

                // Data copy depends on mode.
                switch (mode)
                {
                    case DataCopyMode.Обновить:
                    {
                        ObjectList trg_ptr = nCls.ObjectList;
                        // An empty target simply receives the whole data folder.
                        if (trg_ptr.Count == 0)
                        {
                            dir.CopyTo(nCls.Dir);
                        }
                        else
                        {
                            using (ObjectList flt1 = new ObjectList(this))
                            using (ObjectList flt2 = new ObjectList(this))
                            {
                                // Objects are split into those already in the target (flt1) and
                                // new ones (flt2).
                                foreach (string n in ObjectList)
                                {
                                    if (trg_ptr.Contains(n)) flt1.Add(n);
                                    else flt2.Add(n);
                                }

                                // скопировали новые объекты
                                if (flt2.Count > 0)
                                {
                                    string str = LoadObjectsXml(flt2);
                                    // сохранение string
                                    
                                    str = ReplaceBidToRoot(str);

                                    nCls.SaveObjects(str, true, false);
                                    
                                }

                                // обновили старые
                                if (flt1.Count > 0)
                                {
                                    using (xmlDocument xSrc = new xmlDocument())
                                    {
                                        // объекты, которые есть в src
                                        string src1 = LoadObjectsXml(flt1);
                                        // сохранение string
                                        src1 = ReplaceBidToRoot(src1);

                                        string trg1 = nCls.LoadObjectsXml(flt1);

                                        xSrc.LoadXML(src1);
                                        // Source copies come first, then target copies. The update
                                        // query keeps a source object only when its @update is
                                        // greater than the target's; the rest are not saved.
                                        xSrc.AppendXML(trg1);
                                        string s = xSrc.XQuery(_object_upd_xq);
                                        nCls.SaveObjects(s, true, false);
                                    }
                                }

                                // Per-object file folders are copied in full for Обновить.
                                if (dirf != null)
                                    foreach (Dir f in dirf.Dirs)
                                    {
                                        f.CopyTo(dir_files);
                                    }
                            }
                        }
                        break;
                    }
                    case DataCopyMode.Заменить:
                        // Заменить removes the target's data folder and copies this one in its
                        // place.
                        if (trgDir != null) trgDir.Remove();
                        dir.CopyTo(nCls.Dir);
                        break;
                    case DataCopyMode.Добавить:
                    {
                        var ptr = nCls.ObjectList;
                        if (ptr.Count == 0)
                        {
                            dir.CopyTo(nCls.Dir);
                        }
                        else
                        {
                            using (ObjectList src_ptr = new ObjectList(this))
                            {
                                foreach (string n in ObjectList)
                                {
                                    // Добавить keeps target objects and adds only oids the target
                                    // lacks.
                                    if (!ptr.Contains(n)) src_ptr.Add(n);
                                }

                                if (src_ptr.Count > 0)
                                {
                                    string str = LoadObjectsXml(src_ptr);
                                    // сохранение string
                                    str = ReplaceBidToRoot(str);

                                    nCls.SaveObjects(str, true, false);
                                    
                                    if (dirf != null)
                                        foreach (Dir f in dirf.Dirs)
                                        {
                                            // Only file folders named after added oids are copied.
                                            if (src_ptr.Contains(f.Name)) f.CopyTo(dir_files);
                                        }
                                }
                            }
                        }
                        break;
                    }
                }
            }
            // The clone is reset and notified so views show the copied data.
            nCls.Reset();
            nCls.FireOnChange();
            nCls.Owner.FireOnChange();
            return nCls;
        }

        private static string ReplaceBidToRoot(string xml)
        {
            using (xmlDocument xml_doc = new xmlDocument(xml))
            {
                // Sets bid to 'ROOT' on every top-level OBJECT.
                xml_doc.XQuery("for $o in OBJECTS/OBJECT \r\nreturn replace value of node $o/@bid with 'ROOT'");

                return xml_doc.XML;
            }
        }

        internal void ChangeOwner(Item dest_cls)
        {
            // A server failure throws with the remote error text.
            if (!RemoteClass.ChangeOwner(dest_cls.FullId))
                throw new QualenixException("Ошибка при перемещении класса:\r\n" + RemoteClass.error);
        }
        #region --- File ---

        internal File GetFile(string path)
        {
            // Resolved relative to the class folder.
            return Dir.GetFile(path);
        }
        #endregion
        #region --- Data Management ---

        //! \brief Объецинение объектов данного класса
        //! \param objectList Список объектов для объединения 
        public void JoinObjects(ObjectList objectList, JoinMode mode)
        {
            // Fewer than two objects, or JoinMode.None, does nothing.
            if (objectList == null || objectList.Count < 2 || mode == JoinMode.None) return;
            try
            {
                // Выбираем объект назначения исходя из даты первого объекта
                Object dst = null;
                using (Progress p = new Progress(objectList.Count, "Подготовка к объединению"))
                    foreach (string s in objectList)
                    {
                        p.Step(s);
                        Object o = GetObject(s);
                        if (o == null) continue;

                        // The first object found becomes the first candidate; later ones replace
                        // it according to mode.
                        if (dst == null)
                        {
                            dst = o;
                            if (dst == null) throw new Exception("Can't get object: " + s);
                            continue;
                        }
                        if (dst == o) continue;

                        switch (mode)
                        {
                            case JoinMode.FirstDate:
                                // FirstDate keeps the earliest @date; for example object B with an
                                // earlier date than A becomes the target.
                                if (dst.Root.GetDateTime("date") <= o.Root.GetDateTime("date")) continue;
                                dst = o;
                                break;
                            case JoinMode.LastDate:
                                if (dst.Root.GetDateTime("date") >= o.Root.GetDateTime("date")) continue;
                                dst = o;
                                break;
                            case JoinMode.LastUpdate:
                                System.DateTime dt = o.Update;
                                // LastUpdate prefers a newer Update time and falls back to the
                                // later @date.
                                if (dt > DateTime.MinValue && dst.Update < dt)
                                {
                                    dst = o;
                                    continue;
                                }
                                if (dst.Root.GetDateTime("date") >= o.Root.GetDateTime("date")) continue;
                                dst = o;
                                break;
                            case JoinMode.Size:
                                // Size keeps the object with the longest XML.
                                if (dst.Root.XML.Length >= o.Root.XML.Length) continue;
                                dst = o;
                                break;
                        }
                    }

                if (dst == null) throw new Exception("dst == null");
                
                using (Progress p = new Progress(objectList.Count - 1, "Объединение объектов"))
                {
                    // The target is removed from the caller's list, so the list afterwards holds
                    // only the merged-away objects.
                    objectList.Remove(dst.oid);
                    using (xmlDocument src = new xmlDocument())
                    {
                        if (!src.LoadXML(LoadObjectsXml(objectList))) return;
                        if (src.Root == null) return;
                        using (new UpdateObject(dst))
                            foreach (xmlElement e in src.Root.ChildNodes)
                            {
                                p.Step();
                                xmlElement new_node = e.CloneNode() as xmlElement;
                                if (new_node == null) throw new Exception("Can't clone node");
                                // Each other object is merged into the target field by field.
                                JoinObjectsXml(dst.Root, new_node, Fields, true);
                            }
                    }
                }
                // The target is saved before the others are deleted, so a failed save keeps every
                // object.
                if (!dst.Save()) throw new Exception("Не удалось сохранить объект после объединения!");

                // The merged objects are deleted with read-only ignored.
                DeleteObjects(objectList.ToArray(), true);
            }
            catch (Exception ex)
            {
                showException(ex);
            }
        }

        private void JoinObjectsXml(xmlElement target, xmlElement src, ItemList fields, bool replace_attrs)
        {
            // Nothing is merged when either side is null or there are no fields.
            if (target == null || src == null || fields == null || fields.Count == 0) return;
            foreach (Field fld in fields)
            {
                string path = fld.Name;
                if (fld.Table)
                {
                    // имена вложенных тегов и атрибутов в исходном и объединяющем объектах должны совпадать
                    xmlNodeList l = src.SelectNodes(path);
                    // Table rows from the source are appended to the target before duplicates are
                    // removed.
                    target.AppendList(l);

                    var tbl = fld as TableField;
                    if (tbl != null)
                    {
                        string key = tbl.KeyField.Replace("@", string.Empty);
                        string cnt = tbl.QttField.Replace("@", string.Empty);

                        // With both a key and a quantity field, rows are grouped by key and
                        // quantities summed. Rows (A, 2) and (A, 3) become one row (A, 5), keeping
                        // the first row's other attributes and children.
                        if (key.Length > 0 && cnt.Length > 0) // объединение по ключу с просуммированием
                        {
                            string x =
                                @" element X { for $a in " + path + " group by $a/@" + key + @" return element " + path + @" {
    attribute " + cnt + @" {sum($a/@" + cnt + @")} , 
    qualenix:first($a)/@*[name() != '" + cnt + @"'] , 
    qualenix:first($a/*)
 }}";
                            // The grouping runs over target, as in the other branch.
                            string tg = target.XQuery(x);
                            if (tg.Length > 0)
                            {
                                using (xmlDocument xTg = new xmlDocument())
                                {
                                    if (xTg.LoadXML(tg))
                                    {
                                        target.RemoveNodes(path);
                                        // дубликаты устранены
                                        if (xTg.Root != null)
                                            target.AppendList(xTg.Root.ChildNodes);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // объединение - исключение дублирования по всем аттрибутам
                            string x =
                                @" element X { for $a in " + path + @" group by string-join((for $b in $a/@* order by $b return $b), '|') return $a[1]}";
                            x = target.XQuery(x);
                            if (x.Length > 0)
                            {
                                using (xmlDocument xTg = new xmlDocument())
                                {
                                    if (xTg.LoadXML(x))
                                    {
                                        target.RemoveNodes(path);
                                        // дубликаты устранены
                                        if (xTg.Root != null)
                                            target.AppendList(xTg.Root.ChildNodes);
                                    }
                                }
                            }
                        }
                    }
                    // The row count is written to the attribute named after the table.
                    target.SetAttribute(path, target.SelectNodes(path).Count);
                    continue;
                }

                xmlElement e = src.SelectElement(path);
                if (e != null)
                {
                    xmlElement dest_elem = target.SelectElement(path);
                    // Missing structural elements are appended; existing ones are merged
                    // recursively with their subfields.
                    if (dest_elem == null) target.AppendChild(e);
                    else JoinObjectsXml(dest_elem, e, fld.Fields, replace_attrs);
                }

                if (!replace_attrs) continue;
                string attr = target.GetAttribute(path);
                // Attributes are filled only where the target's value is empty, so the target's
                // values win.
                if (string.IsNullOrEmpty(attr))
                {
                    attr = src.GetAttribute(path);
                    if (!string.IsNullOrEmpty(attr)) target.SetAttribute(path, attr);
                }
            }
        }
        #endregion

        public ItemList ChildsByAccess(AccessLevel accessLevel)
        {
            ItemList res = new ItemList();
            // This class always comes first, whatever its access level.
            res.Add(this);

            foreach (Class c in getChilds(ItemType.Class, Deep.All))
            {
                if (c.AccessLevel < accessLevel) continue;
                // From an organization domain, classes that live in solution domains are left out.
                if (Domain is DomainOrganization && c.Domain is DomainSolution) continue;
                res.Add(c);
            }
            return res;
        }

        #region --- Object ---
        public void RecalcObjectXML(xmlNode obj_doc)
        {
            // Public entry point for recalculating a bare XML node.
            RecalcObject(obj_doc);
        }

        internal void RecalcObject(object sender)
        {
            // Not forced, so an unchanged object is skipped.
            RecalcObject(sender, false);
        }

        internal void RecalcObject(object sender, bool forced)
        {
            List<CalcTimer> timer = new List<CalcTimer>();
            DateTime start = DateTime.Now;

            object docorobj = sender;
            if (docorobj == null) return;

            // Locking the sender serialises recalculations of the same object or node.
            lock (docorobj) // лочим объект
            {
                // определяем входной параметр - Object или XmlDocument
                Object o = docorobj as Object;
                xmlNode obj_xml = null;
                if (o != null)
                {
                    if (o.IsDisposed) return;
                    xmlElement calc_elem = o.Root;
                    if (calc_elem == null) return;
                    // Unless forced, an object whose root hash equals the hash after its last
                    // recalc is skipped.
                    if (!forced && o.recalc_hash == calc_elem.Hash128) return;
                    obj_xml = o.XmlDoc.Root;
                }
                else if (docorobj is xmlNode)
                    obj_xml = docorobj as xmlNode;
                else return;

                if (obj_xml == null) return;

                // Work happens on calc_doc, a copy of the document's content. The owner document
                // stays locked and inside an update scope until the result is copied back.
                using (xmlDocument calc_doc = new xmlDocument())
                    lock (obj_xml.OwnerDocument) // лочим лок. док-й в целях безопасности потока
                        using (new UpdateObject(obj_xml.OwnerDocument))
                        // весь документ не считается на обновление во время пересчета ЛОКАЛЬНОГО объекта
                        {
                            try
                            {
                                // ------ 1 часть - Подготовка ------
                                obj_xml.XQuery(_add_id);
                                if (obj_xml.Error.Length > 0)
                                    throw new QualenixException("Ошибка при подготовке пересчета объекта\n" + obj_xml.Error, "(: XQuery :)" + _add_id.Text, this);

                                // Pass budget: while (--cnt > 0) allows at most 99 passes.
                                int cnt = 100;
                                
                                // глобальный пересчет (напр., суммирование накопительной ведомости)
                                
                                if (obj_xml.OwnerDocument != null)
                                {
                                    // DocContext is copied so expressions see the same context
                                    // object.
                                    calc_doc.AppendList(obj_xml.OwnerDocument.ChildElements);
                                    calc_doc.DocContext = obj_xml.OwnerDocument.DocContext;// context object
                                }
                                if (calc_doc.Root == null)
                                    throw new Exception("calc_doc.Root == null");

                                // ------ 2 часть - XNode пересчет ------
                                // если требуется - удаление пересчитаных узлов

                                if (o == null || !o.IsStatic)
                                {
                                    // XNode attributes are read from the class definition XML, not
                                    // from the object.
                                    xmlNodeList xnode = Root.SelectNodes("//@XNode");
                                    if (xnode.Count > 0)
                                        while ((--cnt) > 0)
                                            if (!XQRecalc(calc_doc, sender as Item))
                                                break;

                                    foreach (xmlAttribute xn in xnode)
                                    {
                                        string xq_text = xn.Value;
                                        if (string.IsNullOrEmpty(xq_text)) continue;
                                        xmlElement xelem = xn.ParentElement;
                                        if (xelem == null) throw new Exception("ParentElement == null");
                                        XQueryCompiled path_xq = xelem.AbsolutePath;
                                        if (path_xq == null) throw new Exception("ParentElement.AbsolutePath == null");

                                        if (!string.IsNullOrEmpty(this.XQDeclare))
                                            xq_text = this.XQDeclare + "\n\n" + xq_text;

                                        CalcTimer ct = new CalcTimer {label = "XNode - " + xelem.GetAttribute("Label"), start = DateTime.Now};

                                        // Compiled expressions are cached per field path in
                                        // _xq_comp_map until Reset.
                                        string path = path_xq.Text + "/" + xelem.GetAttribute("Name");
                                        XQueryCompiled path_comp_xq;
                                        lock (_xq_comp_map)
                                            if (!_xq_comp_map.TryGetValue(path, out path_comp_xq))
                                            {
                                                path_comp_xq = XQueryCompiled.CreateForXquery(xq_text);
                                                _xq_comp_map.Add(path, path_comp_xq);
                                            }

                                        // An optional XNodeFilter selects which target elements
                                        // are rebuilt. XQDeclare is prepended to it only when it
                                        // is non-empty.
                                        string filter = xelem.GetAttribute("XNodeFilter");
                                        if (!string.IsNullOrEmpty(filter) && !string.IsNullOrEmpty(this.XQDeclare))
                                            filter = this.XQDeclare + "\n\n" + filter;

                                        // построение пути
                                        string sCalcPath = string.Empty;
                                        // Path from the enclosing ATTR names. ATTR Lines
                                        // containing ATTR Row containing this XNode gives
                                        // "Lines/Row"; a top-level XNode gives ".".
                                        for (xmlNode pe = xelem.ParentNode; pe != null; pe = pe.ParentNode)
                                        {
                                            if (!(pe is xmlElement) || pe.Name != "ATTR") break;
                                            xmlElement e = (xmlElement) pe;
                                            sCalcPath = !string.IsNullOrEmpty(sCalcPath) ? e.GetAttribute("Name") + "/" + sCalcPath : e.GetAttribute("Name");
                                        }

                                        if (string.IsNullOrEmpty(sCalcPath))
                                            sCalcPath = ".";

                                        foreach (xmlElement calc_path in calc_doc.Root.SelectNodes(sCalcPath))
                                        {
                                            string name = xelem.GetAttribute("Name");
                                            // A filter that returns "false" (any case) leaves that
                                            // element untouched.
                                            if (!string.IsNullOrEmpty(filter) && calc_path.XQuery(filter).Equals("false", StringComparison.OrdinalIgnoreCase))
                                                continue;

                                            string calc_res = calc_path.XQuery(path_comp_xq);

                                            // An empty result with an error throws; an empty
                                            // result without an error just removes the old nodes.
                                            if (string.IsNullOrEmpty(calc_res))
                                            {
                                                string calc_err = calc_path.Error;
                                                if (!string.IsNullOrEmpty(calc_err))
                                                    throw new QualenixException("Ошибка в конструкторе узла\n" + calc_err,
                                                                           "(: XQuery :)" + xq_text, sender as Item);
                                            }

                                            // Old child elements with this name are replaced by
                                            // the result, and each new node gets an id.
                                            calc_path.RemoveNodes(name);
                                            if (!string.IsNullOrEmpty(calc_res))
                                            {
                                                calc_path.InnerXml += calc_res;
                                                foreach (xmlNode crc in calc_path.SelectNodes(name))
                                                    ((xmlElement)crc).SetID();
                                            }
                                        }
                                        ct.end = DateTime.Now;
                                        timer.Add(ct);
                                    }
                                }

                                // ------ 3 часть - Обновление локальных и насл. объектов ------
                                CalcTimer ct2 = new CalcTimer {start = DateTime.Now};
                                // весь документ
                                cnt = 100;
                                // Recalc repeats until a pass leaves the hash unchanged. With two
                                // changing passes the loop breaks on the third, leaving cnt at 97.
                                while ((--cnt) > 0)
                                    if (!XQRecalc(calc_doc, sender as Item))
                                        break;

                                // cnt reaches 0 only when all 99 passes changed something, which
                                // is reported as a possible cycle.
                                if (cnt == 0)
                                    throw new Exception("Пересчет объекта не завершен!\n" +
                                                        "Возможно в выражениях встречаются циклические ссылки");
                                ct2.label = "Recalc (" + cnt + ")";
                                ct2.end = DateTime.Now;
                                timer.Add(ct2);

                                xmlElement o_root = obj_xml is xmlDocument ? (obj_xml as xmlDocument).Root : obj_xml as xmlElement;
                                if (o_root != null)
                                    if (cnt > 1 || o_root.Hash128 != calc_doc.Root.Hash128 || o_root.XML != calc_doc.Root.XML)
                                    {
                                        // если последний цикл дал изменения или на более раннем этапе было хоть одно изменение
                                        CalcTimer ct3 = new CalcTimer { label = "Update", start = DateTime.Now };
                                        xmlCommon.UpdateObjectXml(o_root, calc_doc.Root); // обновление локального объекта
                                        ct3.end = DateTime.Now;
                                        timer.Add(ct3);
                                    }

                                Utils.WriteDebug(start, 1, "(" + cnt.ToString() + " counts) - " + Label, "RECALC");

                                // удаляем атрибут __id
                                obj_xml.RemoveNodes("//@__id");
                            }
                            finally
                            {
                                // Runs even after errors, so a failing object is not recalculated
                                // again until it changes or is forced.
                                if (o != null) o.recalc_hash = o.Root.Hash128;
                            }
                        }
            }
        }

        static readonly XQueryCompiled _object_upd_xq = XQueryCompiled.CreateForXquery("element X \r\n            {\r\n                for $a in //OBJECT \r\n                group by $a/@oid \r\n                return \r\n                if($a[1]/@update > $a[2]/@update) \r\n                then $a[1] \r\n                else ()\r\n            }");

        //! \brief Расстановка атрибута __id перед пересчетом объекта
        private static readonly XQueryCompiled _add_id = XQueryCompiled.CreateForXquery("for $e at $i in //*\r\n            let $id := string($e/(@id,@oid,$i)[1])\r\n            return \r\n            if ($e/@__id) \r\n            then replace value of node $e/@__id with $id\r\n            else insert node attribute __id { $id } into $e");

        private bool XQRecalc(xmlNode obj_root, Item item)
        {
            try
            {
                // Without an item (a bare xmlNode was passed), false is returned, so recalc loops
                // stop on the first pass.
                if (item == null) return false;

                Object o = item as Object;

                // Static objects use the static query; all others use the object query.
                XQueryCompiled xq = o != null && o.IsStatic ? StaticXQuery : ObjectXQuery;
                if (xq == null) throw new QualenixException("Не удалось создать запрос", item);

                if (!xq.IsValidate())
                    throw new QualenixException("Ошибка в запросе пересчета объекта\n" + xq.Error, "(: XQuery :)" + xq.Text, item);

                Int128 hashBeforeCalc = obj_root.Hash128;
                obj_root.XQuery(xq);
                string err = obj_root.Error;
                if (!string.IsNullOrEmpty(err))
                {
                    err = Utils.CorrectXQueryError(err, xq.Text);
                    throw new QualenixException("Ошибка при пересчете объекта\n" + err, "(: XQuery :)" + xq.Text, item);
                }
                // The caller's convergence loop relies on this hash comparison.
                return hashBeforeCalc != obj_root.Hash128;
            }
            catch (Exception e)
            {
                // Errors are shown and reported as "no change", which ends the loop without the
                // cycle exception.
                showException(e);
                return false;
            }
        }
        
        #endregion
        #region --- Event ---
        public override void FireOnChange()
        {
            base.FireOnChange();
            // A replacement class is notified as well.
            if (isUpgradeUse)
                _upgrade_class.FireOnChange();
        }

        protected void FireOnChangeData()
        {
            // Counts and the FindOIDS cache are cleared because the data has changed.
            _user_object_count = -1;
            _object_count = -1;
            findOIDSMap.Clear();

            FireOnChange();

            ClassEvent ev = OnChangeData;
            if (ev != null) ev(this);

            // The data change propagates up the owning-class and parent chains, skipping abstract
            // classes.
            if (Class != null && !Class.IsAbstract)
            {
                Class.FireOnChangeData();
            }

            Class classParent = Parent as Class;
            if (classParent != null && !classParent.IsAbstract)
            {
                classParent.FireOnChangeData();
            }
        }

        //! \brief Обработка события изменения значений объектов повторяет обработку для FireOnChnge
        /*
         * \param cls Класс, в котором изменяются объекты
         * \param update Словарь IDObject и IDClasses для объекта(ов), которые изменяются, а также типы изменений: 
         * * Create - Создание, Select - Выборка, Overwrite - Перезаписна (без создания), Local - Частичная выборка, Get - доступ к данным, Update - Убрана фреймворком, но доступна обработка 
         */
        protected void FireOnChangeData(Class sender, Dictionary<SourceStructure, UpdStructure> dict)
        {
            ChangeData ev = OnChangeDataParam;
            if (ev != null) ev(sender, dict);
        }

        public Object FindObject( xmlElement xml_element ) {
		    // FindItem on the element, restricted to objects; a hit becomes LastObject.
		    Object obj = FindItem( xml_element, ItemType.Object ) as Object;
		    if ( obj != null)
			    LastObject = obj;
		    return obj;
	    }

        //! \brief Поиск объекта по имени атрибута (внутри класса)
        public Object FindObject(xmlElement xml_element, string attr_name)
        {
            // A missing element or attribute name gives null.
            if (xml_element == null || string.IsNullOrEmpty(attr_name)) return null;

            // The class is taken from the element and attribute when possible, otherwise this
            // class.
            Class cls = FindClass(xml_element, attr_name);
            if (cls == null) cls = this;

            xmlElement oElem = xml_element.SelectElement(attr_name);
            // First tries a child element named attr_name.
            Object obj = cls.FindObject(oElem);

            if (obj == null)
            {
                // Then treats the attribute's value as an object name, searched in the type class
                // of the field at that path.
                string obj_id = xml_element.GetAttribute(attr_name);
                if (obj_id.Trim().Length == 0)
                    return null;

                string path = xml_element.Path.Replace("/OBJECT", string.Empty);

                if (!path.EndsWith("/"))
                    path += "/";
                Field fld = cls.GetField(path + attr_name);
                if (fld != null && fld.TypeClass != null)
                    obj = fld.TypeClass.FindObjectByName(obj_id);
            }
            
            return obj;
        }

        #region --- Events ---

        private void OwnerDocument_OnXMLChanged(xmlDocument doc)
        {
            // Changes made inside an update scope (upd_level > 0) are ignored.
            if (upd_level > 0) return;
            Reset();
            FireOnChange();
        }

        protected override void ServerEvent(object mode)
        {
            // Not a mirrored call.
            ServerEvent(mode, false);
        }

        internal void ServerEvent(object mode, bool my)
        {
            // AddIn mode and hostless classes ignore server events.
            if (Connection.CoreMode == CoreMode.AddIn || Host == null) return;

            ServerMethod e = OnServerEvent;
            if (e != null) e(mode);

            // Servers without hierarchical updates send one event, so it is repeated to every
            // other live instance with the same Id. my=true stops them from forwarding it again.
            if (!my && (Host.AbilityExtension & QUALENIXHost.AbilityExtensionFlags.GenerateHierarchicalClassUpdates) == 0)
            {
                // если версия сервера не поддерживает иерархические события - рассылка по остальным экземплярам класса
                using (ItemList itms = ItemFactory.GetItems())
                    foreach (object v in itms)
                    {
                        Class item = ((Item) v) as Class;
                        if (item!=null && item.Id==Id && item != this) item.ServerEvent(mode, true);
                    }
                    
            }

            // mode is an object array: [0] holds the ClassEventMode code and [1] the event text.
            string event_data = (string)((object[])mode)[1];
            ClassEventMode event_mode = (ClassEventMode)(int)((object[])mode)[0];

            switch (event_mode)
            {
                case ClassEventMode.Create:
                    Reset();
                    if (Domain != null) Domain.FireOnChange();
                    FireOnChange();

                    break;
                case ClassEventMode.Update:
                    // Update reloads the definition from the server before caches, indexes and
                    // packets are dropped.
                    ReloadClassFromServer(false);
                    _indexes.Clear();
                    _packets = null;
                    Reset();
                    if (Domain != null) Domain.FireOnChange();
                    FireOnChange();

                    ClassEvent ev = OnChangeClass;
                    if (ev != null) ev(this);
                    break;
                case ClassEventMode.Delete:
                    // Delete disposes this wrapper and makes the owner reload its child list.
                    Dispose();

                    Reset();
                    if (Owner != null)
                    {
                        if (Owner._classes != null) lock (Owner._classes)
                            {
                                Owner._classes.Clear();
                                Owner._classes.Dispose();
                                Owner._classes = null;
                            }
                        if (Owner.Id == Domain.Id) Domain.FireOnChange();
                        else Owner.FireOnChange();
                    }
                    break;
                case ClassEventMode.PackCreate:
                    // Pack events carry the pack name in event_data.
                    NewPackChange(event_data, PackEventEnum.Create);
                    break;
                case ClassEventMode.PackDelete:
                    NewPackChange(event_data, PackEventEnum.Delete);
                    break;
                case ClassEventMode.ChangeData:
                    // Data changes reach the class's data listeners and return before base.ServerEvent.
                    FireOnChangeData();
                    return;
                case ClassEventMode.GroupOperation:
                    // Group operations are parsed on a background thread; the UI-facing
                    // notifications are posted back to the main synchronisation context.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e1) =>
                    {
                        ServerEventClass events = new ServerEventClass(new xmlDocument((string)e1.Argument), this);
                        NewEventsHandler(events);
                        e1.Result = events.EventMap;
                    };

                    bw.RunWorkerCompleted += (sender1, e1) =>
                    {
                        Utils.MainSynchronizationContext.Post(delegate(object result)
                        {
                            FireOnChangeData();
                            // Listeners receive both the plain data event and the per-object
                            // change map built by NewEventsHandler.
                            FireOnChangeData(this, result as Dictionary<SourceStructure, UpdStructure>);
                            Domain.FireOnChange();
                        }, e1.Result);
                    };

                    bw.RunWorkerAsync(event_data);
                    break;

                case ClassEventMode.Message:

                    // Non-empty messages are shown as errors.
                    if (!string.IsNullOrEmpty(event_data))
                        Messages.showMessage(MessageType.Error, event_data);

                    break;
            }

            // All cases except ChangeData continue to the base handler.
            base.ServerEvent(mode);
        }

        internal void NewPackChange(string data, PackEventEnum pack_action)
        {
            // The pack list cache is dropped so GetPacks asks the server again.
            _packs = null;
            ClassPackEvent e = OnPackChange;
            if (e != null) e(data, pack_action);

            // Propagation to the owning class stops at the domain's own class.
            if (Class != null && Class.Id != Domain.Id)
                Class.NewPackChange(data, pack_action);

            //хотя наследование не должно отступать от иерархии классов, но нужно не-допустить перебоев в обработке событий на клиенте
            if (Parent != null && Parent.Base != null && !(Parent.Base is Part))
                ((Class)Parent).NewPackChange(data, pack_action);
        }

        protected void UpdateIndexHandler(ServerEventClass server_events)
        {
            // если сервер не поддерживает "распространение иерархических событий" - отсылки на наследователя/тип
            if (Host == null || (Host.AbilityExtension & QUALENIXHost.AbilityExtensionFlags.EventPropagationSupport) == 0)
            {
                // обработка события у наследника ядра
                if (Class != null && Class.Id != Domain.Id && (int)Class.AccessLevel > 1)
                    Class.UpdateIndexHandler(server_events);

                // обработка события у класса, от которого мы наследуемся
                if (Parent != null && Parent.Base != null && !(Parent.Base is Part) && (int)Parent.AccessLevel > 1)
                    ((Class)Parent).UpdateIndexHandler(server_events);
            }

            // обработка события внутри текущей иерархии
            if (AllowIndexEvents)
            {
                // Each live index that wants events processes the event map itself.
                lock (Indexes)
                    foreach (WeakReference r in Indexes.Values)
                    {
                        Index ind = r.Target as Index;
                        if (ind == null || ind.IsDisposed || !ind.use_events) continue;
                        ind.NewEventsHandler(server_events);
                    }
            }
        }

        // наследуемые классы - нет обработки, только перерасчет индекса при изменении объекта
        protected void NewEventsHandler(ServerEventClass server_events)
        {
            // Only leaf classes reload individual objects; classes with children only update their
            // indexes.
            if (!HasChildClasses)
            {
                // актуализация объектов
                foreach (UpdStructure updStr in server_events.EventMap.Values)
                {
                    // только уникальные OID-ы
                    HashSet<string> oids = new HashSet<string>(updStr.cre.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Concat(updStr.upd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
                    if (oids.Count == 0) continue;

                    // обработка
                    foreach (WeakReference r in server_events.SourceClass.ItemMap.Values)
                    {
                        Object ob = r.Target as Object;

                        // пропускаем null-объекты
                        if (ob == null || ob.IsDisposed) continue;

                        // если идентификатор объекта есть в списке изменений -- отсылаем изменения
                        if (oids.Contains(ob.oid))
                        {
                            // Reloads are posted to the main synchronisation context, so objects
                            // bound to the UI are updated on the UI thread.
                            Utils.MainSynchronizationContext.Post(sender => (sender as Object).ReloadFromServer(), ob);
                        }
                    }
                }
            }

            // обработка индексов
            UpdateIndexHandler(server_events);
        }
        #endregion

        
        #endregion
        #region  --- TAG ----
        public Class CreateCloneClass(Class SrcClass)
        {
            // A null source returns null.
            if (SrcClass == null) return null;
            // If the domain already has a class with this Id, that class is returned unchanged.
            if (Domain.GetClass(SrcClass.Id) != null) return Domain.GetClass(SrcClass.Id);
            // The whole source document is sent, so the clone starts with the source's full
            // definition.
            QUALENIXClass res = RemoteClass.CreateClassByXML(SrcClass.Root.OwnerDocument.XML);

            if (res == null)
            {
                throw new Exception ("Can't create class by xml");
            }
            
            if (!res.Validate) throw new Exception(res.error);

            // ForceItem gives the factory's shared wrapper, which is then bound to the new remote
            // record and saved.
            Class cls = ItemFactory.ForceItem(this, res) as Class;

            if (cls == null)
            {
                throw new Exception("Can't force item in factory");
            }

            cls.RemoteItem = res;
            cls.Save();
            Reset();
            cls.FireOnChange();
            FireOnChange();
            return cls;
        }


        public Class CreateClassByXML(string xml) {
            // Creates a child class from raw XML, following the same steps as CreateCloneClass but
            // without the existing-class check.
            QUALENIXClass res = RemoteClass.CreateClassByXML(xml);
            if(res == null){
                throw new Exception("Can't create class by xml");
            }

            if (!res.Validate) throw new Exception(res.error);
            Class cls = ItemFactory.ForceItem(this, res) as Class;
            if (cls == null){
                throw new Exception("Can't force item in factory");
            }

            cls.RemoteItem = res;
            cls.Save();
            Reset();
            cls.FireOnChange();
            FireOnChange();
            return cls;
        }

#endregion
        #region --- Module ---

        //! \brief Получение сборки(Assembly) 
        //! используется только для класса, не для иерархии!!!
        private Assembly _assembly = null;
        private bool _checked_assembly;
        
        [Browsable(false)]
        public Assembly Assembly
        {
            get
            {
                // A loaded assembly is returned directly.
                if (_assembly != null) return _assembly;
                if (Connection.CoreMode == CoreMode.AddIn) return null; // для аддина - бин-файлы не требуются
                // In Debug mode, an assembly registered under this class Id is used.
                if (Connection.CoreMode == CoreMode.Debug &&
                    Connection.Assemblies.TryGetValue(Id, out _assembly)) return _assembly;
                // After one attempt, success or not, nothing more is loaded.
                if (_checked_assembly) return null;
                
                // Если у хоста нет связи, прекращаем загрузку сборки
                if (Host != null) _checked_assembly = Host.OnLine;

                // Если в режиме дебага чтение из репозитория - пробуем найти debug-класс
                if (Connection.CoreMode == CoreMode.Debug && ItemFactory.InDebug(Id))
                {
                    string debug_id;
                    if (ItemFactory.DebugClasses.TryGetValue(Id, out debug_id))
                    {
                        Class debug_cls = Connection.FindClass(debug_id);
                        if (debug_cls != null && debug_cls != this)
                        {
                            string dbg = "TRUE: " + DisplayLabel + " -> " + debug_cls.DisplayLabel;
                            Messages.showMessage(MessageType.Outing, dbg, "DEBUG");
                            _assembly = debug_cls.Assembly;
                            return _assembly;
                        }
                    }
                }

                // Without a binary on the server there is nothing to load.
                if (!HasBin) return null;

                // собираем бины
                DateTime start = DateTime.Now;
                try
                {
                    Dir bin = Dir.Files["bin"] as Dir;
                    if (bin==null) return _assembly;

                    //   2.1        dll-path
                    // min__short__specific_path___ref
                    int version = 0;
                    Dir ref_dir = null;
                    Dir res_dir = null;
                    Dir majorVerDir = null;
                    File f = null;

                    // Iterate through all directory in bin
                    foreach (File ef in bin.Files)
                    {
                        Dir d = ef as Dir;
                        if (d == null) continue;

                        // handle the "ref" directory seperately (later)
                        if (d.Name == "ref")
                        {
                            ref_dir = d;
                            continue;
                        }
                        // The highest numeric version at or below Utils.ShortVersion is chosen.
                        // With versions 3 and 5 and ShortVersion 4, version 3 is used.
                        if (d.Name == Utils.MajorVersion)
                        {
                            if (majorVerDir == null) majorVerDir = d;
                            int ventative_ver;
                            foreach (File ef2 in d.Files)
                                if (int.TryParse(ef2.Name, out ventative_ver))
                                    if (ventative_ver > version && ventative_ver <= Utils.ShortVersion)
                                    {
                                        version = ventative_ver;
                                        foreach (File ef3 in ((Dir)ef2).Files)
                                            if (ef3.Name == "res")
                                                res_dir = ef3 as Dir;
                                    }
                        }
                    }

                    int specific_ver = 0;
                    if (version > 0)
                    {
                        Dir default_dir = majorVerDir != null ?
                            majorVerDir.Files.getFile(version.ToString()) as Dir : bin.Files.getFile(version.ToString()) as Dir;

                        if (default_dir != null)
                        {
                            Dir current_dir = null;
                            // Within that version, the highest numeric subfolder that holds files
                            // is chosen. Non-numeric names count as 0, and without such folders
                            // the version folder itself is used.
                            foreach (Dir ch_dir in default_dir.Dirs)
                            {
                                if (ch_dir.FileCount >= 1)
                                {
                                    int tmp_vir;
                                    if (!int.TryParse(ch_dir.Name, out tmp_vir))
                                        tmp_vir = 0;

                                    if (current_dir == null || tmp_vir > specific_ver)
                                    {
                                        specific_ver = tmp_vir;
                                        current_dir = ch_dir;
                                    }
                                }
                            }

                            if (current_dir == null)
                                current_dir = default_dir;

                            foreach (File vf in current_dir.Files)
                            {
                                if (vf.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The loop takes the first .dll it meets and records the
                                    // version.
                                    if (f == null || vf.Name.IndexOf(Id, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        f = vf;
                                        _short_version = version;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (f == null) return null;

                    // Construct the relative path to save the dll from bin/ref
                    string relPath = string.Empty;
                    string local_path;

                    // if majorVer is used (old versions didn't use the majorVer directory)
                    if (majorVerDir != null)
                    {
                        // The local path mirrors the server layout, for example
                        // "<major>/3/2/<Name>".
                        local_path = specific_ver != 0
                            ? Path.Combine(majorVerDir.Name, _short_version.ToString(), specific_ver.ToString(), Utils.CorrectFileName(Name))
                            : Path.Combine(majorVerDir.Name, _short_version.ToString(), Utils.CorrectFileName(Name));
                    }
                    else // The old format
                    {
                        local_path = Path.Combine(_short_version.ToString(), Utils.CorrectFileName(Name));
                    }

                    //локальная загрузка сборки
                    foreach (string subpath in local_path.Split('\\'))
                        if (!string.IsNullOrWhiteSpace(subpath))
                            relPath = Path.Combine(relPath, Utils.CorrectFileName(subpath.Trim()));

                    // The local application bin folder is the target; without it nothing is
                    // loaded.
                    Dir landir = Connection.AppDir.GetDir("bin");
                    if (landir == null) return null;

                    Dir parent = landir.GetDir(relPath);
                    if (parent == null) return null;

                    // apply dependencies
                    if (ref_dir != null)
                    {
                        Dir refDir = landir.GetDir("ref");

                        if (refDir != null)
                        {
                            foreach (File sub_f in ref_dir.Files)
                            {
                                Dir sub = sub_f as Dir;
                                if (sub != null)
                                {
                                    foreach (File bin_f in sub.Files)
                                        UpdateRefFile(bin_f, refDir);
                                    continue;
                                }
                                UpdateRefFile(sub_f, refDir);
                            }
                        }
                    }

                    // apply resources
                    if (res_dir != null)
                    {
                        Utils.AppendPrivatePath(relPath);
                        foreach (File rs in res_dir.Files)
                            rs.CopyTo(parent);
                    }

                    // then make the path "refs"
                    Utils.AppendPrivatePath("bin\\ref");
                    // The module dll itself is loaded last, after its dependencies are in place.
                    UpdateBinFile(f, parent);
                }
                finally
                {
                    // Set even on failure, so a broken module is not downloaded again for this
                    // instance.
                    _checked_assembly = true; // если возникнет проблема при загрузке, то не будем грузить в следующий раз
                    Utils.WriteDebug(start, 10, DisplayLabel, "LOAD_MODULE");
                }
                return _assembly;
            }
        }

        //! \brief Текущая доступная версия домена (берется из сборки bin-файла)
        //! const в 8-ми битном формате  < 1.2.0.0> <s.nnnXXX>
        [Browsable(false)]
        public long BinVersion
        {
            get
            {
                // 0 when there is no binary or binary file.
                if (!HasBin || BinFile == null) return 0;
                return BinFile.Ver64;
            }
        }

        //! \brief Текущая (поддерживаемая серверной ОДЯ) максимально возможная версия ядра
        public override int ShortVersion
        {
            get
            {
                if (_short_version < 0)
                {
                    // Parsed from Version; a result of 0 falls back to the parent's short version.
                    _short_version = Utils.GetShortVersion(Version);
                    if (Parent != null && _short_version==0) _short_version = ((Class) Parent).ShortVersion;
                }
                return _short_version;
            }
        }

        //! \brief Версия BIN-файла
        public override string Version
        {
            get
            {
                // Without a binary, the Version attribute is used.
                if (!HasBin || BinFile == null) return GetAttrValue("Version");
                return BinFile.Version;
            }
        }
        #endregion
        #region --- private ---

        //! \brief Файл модуля (сборка класса)
        [Browsable(false)]
        [DisplayName("Модуль")]
        public File BinFile
        {
            get
            {
                if (_bin_file == null && HasBin)
                {
                    // In AddIn and Debug modes the file is located directly in the class's own bin
                    // folder, with the same version selection as Assembly.
                    if (Connection.CoreMode == CoreMode.AddIn || Connection.CoreMode == CoreMode.Debug)
                    {
                        Dir bindir = Dir.GetDir("bin");
                        if (bindir == null) return null;

                        int version = 0;
                        Dir vdir = bindir.Files[Utils.MajorVersion] as Dir ?? bindir;

                        foreach (File ef in vdir.Files)
                        {
                            int tmp_ver;
                            if (!int.TryParse(ef.Name, out tmp_ver)) continue;
                            if (tmp_ver > version && tmp_ver <= Utils.ShortVersion)
                                version = tmp_ver;
                        }

                        int specific_ver = 0;
                        if (version > 0)
                        {
                            Dir default_dir = vdir.Files.getFile(version.ToString()) as Dir;
                            if (default_dir != null)
                            {
                                Dir current_dir = null;
                                foreach (Dir ch_dir in default_dir.Dirs)
                                {
                                    if (ch_dir.FileCount >= 1)
                                    {
                                        int tmp_vir;
                                        if (!int.TryParse(ch_dir.Name, out tmp_vir))
                                            tmp_vir = 0;

                                        if (current_dir == null || tmp_vir > specific_ver)
                                        {
                                            specific_ver = tmp_vir;
                                            current_dir = ch_dir;
                                        }
                                    }
                                }

                                if (current_dir == null)
                                    current_dir = default_dir;

                                foreach (File vf in current_dir.Files)
                                {
                                    if (vf.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Here only a dll whose name contains the class Id is
                                        // accepted.
                                        if (vf.Name.IndexOf(Id, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            _bin_file = vf;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // In other modes, loading Assembly sets _bin_file as a side effect in
                        // UpdateBinFile.
                        if(!_checked_assembly)
                            _assembly = Assembly;
                    }
                }
                return _bin_file;
            }
            set { _bin_file = value; }
        }

        private core.CoreInit _class_instance = null;
        private bool _check_instance;

        internal CoreInit ClassInstance
        {
            get
            {
                #region --- class instance ---
                // Built once from the module.
                if (!_check_instance && _class_instance == null)
                {
                    DateTime dt = DateTime.Now;
                    if (Assembly != null)
                    {
                        _check_instance = true; // защита от повторного входа: конструктор Init может обратиться к загружаемому классу
                        try
                        {
                            // Expects a type called qualenix.Init in the module that derives from
                            // CoreInit.
                            _class_instance = Assembly.CreateInstance("qualenix.Init") as CoreInit;
                            if (_class_instance != null)
                            {
                                // The instance gets a context pointing at this class before it
                                // registers file extensions.
                                _class_instance.Context = new Context(null, this, null, null);
                                _class_instance.RegFileExt();
                            }
                        }
                        catch (Exception ex)
                        {
                            showException(ex);
                        }
                    }
                    // если класс пустой - ищем инит у родительского класса
                    if (_class_instance == null && Parent != null)
                        _class_instance = ((Class) Parent).ClassInstance;
                    else _check_instance = true; // редкая ситуация на открытии-закрытии объекта на дизайне

                    Utils.WriteDebug(dt, 100, DisplayLabel, "INSTANCE");
                }
                #endregion
                return _class_instance;
            }
        }

        #region Instance methods
        private ItemList _inst_methods;

        internal ItemList InstMethods
        {
            get
            {
                // Methods come from the module instance and are cached until Dispose.
                if (ClassInstance != null && _inst_methods == null)
                    _inst_methods = ClassInstance.GetMethods(this);

                return _inst_methods;
            }
        }
        #endregion

        private File _bin_file;

        private void UpdateBinFile(File file, Dir PrivateDir)
        {
            try
            {
                // Does nothing once an assembly is loaded or for files that are not dlls.
                if (_assembly != null ||  !file.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase)) return;

                DateTime start = DateTime.Now;

                string pth = string.Empty;
                
                // A local copy already loaded (found by path in Connection.Assemblies) is reused
                // without downloading.
                File exists = PrivateDir.GetFile(file.Name);
                if (exists != null)
                {
                    pth = exists.Load();
                    if (!string.IsNullOrEmpty(pth) && Connection.Assemblies.TryGetValue(pth, out _assembly))
                    {
                        _bin_file = exists;
                        return;
                    }
                }

                string lpth = file.Load();
                if (!string.IsNullOrEmpty(lpth))
                {
                    // The local copy is overwritten in Debug mode, when missing, or when its size
                    // or Ver64 differs.
                    if (Connection.CoreMode == CoreMode.Debug || exists == null ||
                        exists.Size != file.Size || file.Ver64 != exists.Ver64)
                        if (!PrivateDir.SaveFile(lpth))
                            Messages.OutingMessage("Ошибка в обновлении версии!", "Assembly");
                }

                exists = PrivateDir.GetFile(file.Name);
                if (exists == null) return;
                pth = exists.Load();
                if (string.IsNullOrEmpty(pth)) throw new QualenixException("Не найден файл: " + file.Name, file);

                _bin_file = exists;
                // Assemblies are loaded once per path and registered under the class Id in Debug
                // mode, or under the path otherwise.
                if (!Connection.Assemblies.TryGetValue(pth, out _assembly))
                {
                    _assembly = Assembly.LoadFile(pth);
                    if (_assembly != null)
                    {
                        string key = Connection.CoreMode == CoreMode.Debug ? Id : pth;
                        if (!Connection.Assemblies.ContainsKey(key)) Connection.Assemblies.Add(key, _assembly);
                    }
                }
                Utils.WriteDebug(start, 100, file.Name, "BIN-FILE");
            }
            catch (Exception ex)
            {
                // Errors are shown; _assembly then stays as it was.
                showException(ex);
            }
        }

        private void UpdateRefFile(File file, Dir ToDir)
        {
            // Folders and missing arguments are ignored.
            if (file == null || file is Dir || ToDir == null) return;

            Dir parent;
            string ver = file.Version;
            // Versioned files go into a subfolder named after the version.
            if (!string.IsNullOrEmpty(ver))
            {
                parent = ToDir.GetDir(ver);
                if (parent == null) return;
            }
            else
                parent = ToDir;
            
            Utils.AppendPrivatePath(parent.Path); // чтобы заработал эксепшн при загрузки длл-ки из ссылок
            
            DateTime ktmp = DateTime.Now;
            // An existing copy is looked for in the application folder, then in the target folder,
            // then in its subfolders.
            File exists = Connection.AppDir.GetFile(file.Name);
            if (exists == null)
            {
                exists = parent.GetFile(file.Name);
                if (exists == null)
                    // ищем во вложенных директориях
                    foreach (Dir sub in parent.Dirs)
                        if (sub.FileExists(file.Name))
                        {
                            exists = sub.GetFile(file.Name);
                            if (exists != null) break;
                        }
            }
            // The file is replaced when there is no copy, when it is unversioned (Ver64 < 1) and
            // newer by date, or when its Ver64 is higher; for example 5 against 4.
            if (exists == null || (file.Ver64 < 1 && file.DateUpdate > exists.DateUpdate) || (file.Ver64 > exists.Ver64))
            {
                if (!parent.SaveFile(file.Load())) return;
            }
            else file.LoadToCache(); // файлы не меняем, загружаем только в кэш

            Utils.WriteDebug(ktmp, 100, file.Name, "REF-FILE");
        }

        #endregion
        #region --- Controls ---
        //! \brief Вызывает метод отображения в соответствии с текущим режимом конфигуратора  
        //! <b>в параметрах (param) необходимо передавать 2 элемента и более, которые соответствуют определенным выражениям
        //! см. Binder - GetContextParameters</b>
        public override object Run(Control ctrl, string methodName, params object[] param)
        {
            // Runs the named method with this class as the run context.
            return RunMethod(ctrl, this, methodName, param);
        }

        //! \brief Вызывает метод отображения в соответствии с текущим режимом конфигуратора
        //! <b>в параметрах (param) необходимо передавать 2 элемента и более, которые соответствуют определенным выражениям
        //! см. Binder - GetContextParameters</b>
        public override object Run(Control ctrl, Method method, params object[] param)
        {
            // Same as the name-based overload, but with a Method object.
            return RunMethod(ctrl, this, method, param);
        }
        #endregion

        #region --- Attributes ---
        private XQueryCompiled _check_object_xq;

        //! \brief Проверка объекта перед сохранением
        [Browsable(false)]
        public XQueryCompiled CheckObjectXQuery
        {
            get
            {
                // Built once and cached until Reset or Dispose.
                if (_check_object_xq == null)
                {
                    StringBuilder sb = new StringBuilder(ValidateObject);
                    // Each field with a Validate expression adds a message part labelled with the
                    // field's Label, or its Name. A check on Sum yields "<b>Sum</b>: " followed by
                    // the expression's text.
                    foreach (xmlElement field in Root.SelectNodes(@"//ATTR[@Validate]"))
                    {
                        string expr = field.GetAttribute("Validate");
                        if (string.IsNullOrEmpty(expr)) continue;
                        if (sb.Length > 0) sb.Append(',');

                        string name = field.GetAttribute("Name");
                        string lb = field.GetAttribute("Label");
                        if (string.IsNullOrEmpty(lb))
                            lb = name;

                        sb.Append(" let $a := (");
                        sb.Append(expr);
                        sb.Append(") return ");
                        sb.Append(@" if($a) then concat('<b>");
                        sb.Append(lb);
                        sb.Append(@"</b>: ', $a ) else ()");
                    }
                    // With no checks at all, the query is the empty string literal ''.
                    if (sb.Length == 0) sb.Append(@"''");
                    else
                    {
                        // Messages are joined with '<br>', and XQDeclare is prepended.
                        sb = new StringBuilder("string-join((" + sb + "), '<br>')");
                        if(!string.IsNullOrEmpty(XQDeclare))
                            sb.Insert(0, XQDeclare + "\n\n");
                    }
                        
                    _check_object_xq = XQueryCompiled.CreateForXquery( sb.ToString() );
                }
                return _check_object_xq;
            }
        }


        private XQueryCompiled _object_xq;

        //! \brief Создание XQ-выражения пересчета объекта
        [Browsable(false)]
        public XQueryCompiled ObjectXQuery
        {
            get
            {
                if (_object_xq == null)
                {
                    // Built from the whole field tree and cached until Reset or Dispose.
                    string s = GetObjectXQuery(this, string.Empty, 0);
                    // XQDeclare is prepended only to a non-empty query.
                    if (!string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(XQDeclare))
                        s = XQDeclare + "\n\n" + s;

                    _object_xq = XQueryCompiled.CreateForXquery(s);
                }

                return _object_xq;
            }
        }

        private XQueryCompiled _static_xq;

        [Browsable(false)]
        public XQueryCompiled StaticXQuery
        {
            get
            {
                if (_static_xq == null)
                {
                    // Built once and cached; only Dispose clears it, Reset(goal) does not.
                    string s = GetStaticXQuery(this, string.Empty, 0);
                    if (!string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(XQDeclare))
                        s = XQDeclare + "\n\n" + s;

                    _static_xq = XQueryCompiled.CreateForXquery(s, true);
                }
                return _static_xq;
            }
        }
        #region --- ID ---
        [Browsable(false)]
        public ObjectList ObjectList
        {
            get
            {
                // Rebuilt on every read from the Names index. Each top-level element there is a
                // class group whose children carry oids.
                ObjectList l = new ObjectList(this);
                
                foreach (xmlElement ce in GetIndex(XQMode.Names).XmlDoc.ChildElements)
                {
                    Class cls;
                    
                    cls=Base.FindClass(ce);
                    
                    foreach (xmlElement oe in ce.ChildElements)
                        l.Add(cls, oe.GetAttribute("oid"));
                }
                return l;
            }
        }

        public virtual Object CreateObject(bool setDefault)
        {
            // The server creates the object; a null answer or one without XML gives null.
            QUALENIXObject rem_obj = RemoteClass.CreateObject(); // Вызов на сервнер - в QUALENIXObject - информация о вновь созданном объекте
            if (rem_obj == null || string.IsNullOrEmpty(rem_obj.xml)) return null;

            Object o = new Object(rem_obj, this);
            // Looks the new object up once; GetObject also makes it LastObject.
            GetObject(o.oid); // для того, чтобы исключить дальнейшее обращение к серверу за получением объекта
            o._in_base = false;
            o._owner = this;
            // Defaults are applied before recalc, so computed fields can use them.
            if (setDefault) o.SetDefaultValues();
            o.Recalc();

            // The client OnCreateObject method runs after recalc, then OnNewObject listeners are
            // raised.
            if (ClientClassEvents.OnCreateObject.Length != 0)
                o.Run(ClientClassEvents.OnCreateObject);

            ObjectEvent e = OnNewObject;
            if (e != null) e(o);
            NewSubItem = o;
            return o;
        }

        public virtual Object CreateObject(Class owner_class, bool setDefault)
        {
            // Like CreateObject(bool), but without the preliminary GetObject lookup or setting
            // _owner.
            QUALENIXObject rem_obj = RemoteClass.CreateObject();
            if (rem_obj == null || string.IsNullOrEmpty(rem_obj.xml)) return null;
            Object o = new Object(rem_obj, this) {_in_base = false};
            if (setDefault) o.SetDefaultValues();
            o.Recalc();

            if (ClientClassEvents.OnCreateObject.Length != 0)
                o.Run(ClientClassEvents.OnCreateObject);
            
            ObjectEvent e = OnNewObject;
            if (e != null) e(o);
            NewSubItem = o;
            return o;
        }

        public virtual Object CreateObject()
        {
            // Creates with defaults applied.
            return CreateObject(true);
        }

        public virtual Object CreateObject(Object cloneObject)
        {
            if (cloneObject == null) return null;
            // Clones by sending the source object's XML.
            return CreateObject(cloneObject.XML);
        }

        public virtual Object CreateObject(string xml)
        {
            // An empty XML falls back to a default new object.
            if (string.IsNullOrEmpty(xml)) return CreateObject();
            QUALENIXObject rem_obj = RemoteClass.CreateObjectByXML(xml);
            // Invalid XML gives null. No client OnCreateObject method runs on this path.
            if (rem_obj == null || !rem_obj.Validate) return null;
            Object o = new Object(rem_obj, this) {_in_base = false};
            o.Recalc();

            ObjectEvent e = OnNewObject;
            if (e != null) e(o);

            return o;
        }

        public void SetObjectDefaults(xmlDocument obj_doc)
        {
            // A document without a root element is left unchanged.
            if (obj_doc.DocumentElement == null) return;
            Set<Field> fld = new Set<Field>();
            foreach (Field f in Fields)
            {
                // Tables and fields without a non-blank Default are skipped.
                if (f.Table || string.IsNullOrWhiteSpace(f.Default)) continue;
                fld.Add(f);
            }

            if (fld.Count == 0) return;
            
            // вычисляем значения по умолчанию
            foreach (Field f in fld)
            {
                // Each Default is evaluated against the whole document; a non-empty result is set
                // on the root element.
                string s = obj_doc.XQuery(f.Default);
                if(!string.IsNullOrEmpty(s)) obj_doc.DocumentElement.SetAttribute(f.Name, s);
            }
        }

//! \brief Сохраняет все объекты переданые как xml заменяя все нынешние объекты
        public void SaveObjects(string xml)
        {
            // Not forced, asynchronous.
            SaveObjects(xml, false);
        }

        public void SaveObjects(string xml, bool isForce)
        {
            // Asynchronous.
            SaveObjects(xml, isForce, true);
        }

        public void SaveObjects(string xml, bool isForce, bool isAsync) {

            using (xmlDocument XmlDoc = new xmlDocument())
            {
                if (XmlDoc.LoadXML(xml))
                {
                    // STATIC and DETAILS elements are removed first, so static and details data
                    // are never saved through this path.
                    XmlDoc.RemoveNodes("//STATIC,//DETAILS");
                    RemoteClass.SaveObjects(XmlDoc.XML, isForce, isAsync);
                }
            }
        }

        public void SaveObjects(xmlDocument doc)
        {
            SaveObjects(doc, false);
        }

        public void SaveObjects(xmlDocument doc, bool IgnoreReadOnly)
        {
            // Sends the document's XML unchanged.
            if (doc != null && doc.Root != null)
                RemoteClass.SaveObjects(doc.XML, IgnoreReadOnly);
        }

        public string LoadObjectXml(string oid) {
		    // Looks up the object by "O:" plus the oid; a miss gives "".
		    QUALENIXObject o_cls = RemoteClass.FindItem( "O:" + oid ) as QUALENIXObject;
		    if ( o_cls == null ) 
                return string.Empty;
		    
            return o_cls.xml;
	    }

        public string LoadObjectsXml()
        {
            // Loads every object in the current ObjectList.
            return LoadObjectsXml(ObjectList);
        }

        public string LoadObjectsXml(ObjectList list) {
            string res = string.Empty;
            using (BackgroundWorker bw = new BackgroundWorker())
            {
                // The remote fetch runs on a worker thread.
                bw.DoWork += (sender, e) => {
                    e.Result = RemoteClass.GetObjectsList(((ObjectList)e.Argument).Text);
                };
                bw.RunWorkerCompleted+= (sender, e) => {
                     if (e.Error != null)
                	    showException(e.Error);
                    else
                        if (e.Cancelled)
                	        res = string.Empty;
                        else
                	        res = e.Result.ToString();
                };

                bw.RunWorkerAsync(list);
            
                // The caller waits here while the message loop keeps running, so the UI stays
                // responsive and the completion handler can run.
                while (bw.IsBusy) { Thread.Sleep(10); Application.DoEvents(); }
            }
            return res;
        }

        #endregion
        #region Object
		//! \brief Последний выбранный объект и его static (Init.CurObject)
		[Browsable(false)]
		public Object LastObject {
			get {
				// An explicitly set or remembered object is returned first.
				if (_last_object != null) return _last_object;
				// Otherwise the first FindMap entry that contains "O:" is used.
				foreach ( string l in FindMap.Values )
					if ( l.Contains( "O:" ) )
						return base.FindObject( l );
				
                // Then the last object of a child class.
                foreach( Class c in Classes ){
					Object o = c.LastObject;
					if ( o != null ) return o;
				}

                // When nothing is found, reading creates a new object with defaults on the server.
                return CreateObject( true );
			}
			set {
				// null and the current value are ignored.
				if ( _last_object == value || value == null ) return;
				_last_object = value;
			}
	    }

	    private Object _last_object;

	    #region ON_Select methods
	    [Browsable( false )]
	    public string[] ObjectNames
	    {
		    // Distinct @name, @Name and @nm values from the grid index, sorted and '#'-separated,
		    // then split and sorted again.
		    get { return GetObjectsName( names_xq ); }
	    }

	    private static readonly XQueryCompiled names_xq = XQueryCompiled.CreateForXquery(@"string-join(for $a in distinct-values(//*/(@name,@Name,@nm)) order by $a return  $a, '#')");

        [Browsable(false)]
		public string[] ObjectNamesExt {
			// "oid:name" pairs ordered by name.
			get{ return GetObjectsName( names_ex_xq ); }
		}

	    private static readonly XQueryCompiled names_ex_xq = XQueryCompiled.CreateForXquery(@"string-join(for $a in //* order by $a/@name return  concat($a/@oid,':',$a/@name), '#')");

	    private string[] GetObjectsName( XQueryCompiled xQuery ) {
			// An empty result gives a one-element array holding "".
			string[] names = GetIndex( XQMode.Grid ).XQuery( xQuery.Text ).Split( '#' );
			Array.Sort( names );
			return names;
		}
		#endregion
		//! \brief Получаем объект по OID.
		//! \param use_parent - искать ли объект-родитель в случае неудачи
		public Object GetObject( string oid, bool use_parent )
        {
            Object o = base.FindObject( oid );
			// Optionally continues up the parent chain.
			if ( o==null && use_parent && Parent!=null )
				o = ( (Class) Parent ).GetObject( oid, use_parent );
			// Only real objects (IsObject) become LastObject.
			if ( o != null && o.IsObject ) LastObject = o;
			return o;
        }

        public Object GetObject( string object_id ) {
			Object o = base.FindObject( object_id );
			if ( o != null && o.IsObject ) LastObject = o;
			return o;
        }

        #region FindObjects

        /// <summary>
        /// Weak cache of FindOIDS results keyed "filter:use_parent". FireOnChangeData clears it.
        /// </summary>
        private readonly Dictionary<string, WeakReference> findOIDSMap = new Dictionary<string, WeakReference>();

        //! \brief Коллекция OID объектов класса, отобранных по XPath
        public ObjectList FindOIDS(string filter, bool use_parent)
        {
            // For example "@Sum>0:False".
            string mapKey = filter + ":" + use_parent.ToString();
            WeakReference wr;
            // A cached list is returned only while something else still holds it.
            if (findOIDSMap.TryGetValue(mapKey, out wr))
            {
                ObjectList res = wr.Target as ObjectList;
                if (res != null) return res;
            }

            ObjectList list = new ObjectList(this);

            {
                QUALENIXStringsList crt_list = RemoteClass.FindOIDs(filter);
                if (crt_list != null) list.AddRange(crt_list);
            }

            Class classParent = Parent as Class;
            // Results from a non-abstract parent are appended when use_parent is set.
            if (use_parent && classParent != null && !(classParent.IsAbstract))
                list.AddRange(classParent.FindOIDS(filter, use_parent));
            
            
            // Remove before Add, so a stale entry for the key is replaced.
            findOIDSMap.Remove(mapKey);
            findOIDSMap.Add(mapKey, new WeakReference(list));

            return list;
        }

        public ObjectList FindOIDS(string filter)
        {
            return FindOIDS(filter, false);
        }
        #endregion
        //! \brief Возвращает первый найденный объект
        //! отобранный по указанному фильтру
        public Object FindObjectByFilter(string filter, bool use_parent)
        {
            // An empty filter gives null.
            if (string.IsNullOrEmpty(filter)) return null;
            Object res = null;
            foreach (string oid in FindOIDS(filter, use_parent))
            {
                // The first oid that resolves to an object wins.
                res = GetObject(oid, use_parent);
                if (res != null) break;
            }
            return res;
        }

        public Object FindObjectByFilter(string filter)
        {
            return FindObjectByFilter(filter, false);
        }

        public Object FindObjectByName(string name)
        {
            // Searches the Names index for the first V element with a matching name, then loads it
            // by oid. The name is escaped before it goes into the query.
            Index i = GetIndex(XQMode.Names);
            string xq = "string(qualenix:select(/*/V,'name','" + Utils.ReplaceBadXMLEscaping(name) + "','')[1]/@oid)";
            return GetObject(i.XQuery(xq));
        }

        public Object[] GetObjects(string filter)
        {
            // The list is copied to an array before it is disposed.
            using (ItemList l = FindObjectsByFilter(filter))
                return l.ToArray<Object>();
        }

        //! \brief Возвращает все объекты данного класса, отобранные по фильтру filter
        public ItemList FindObjectsByFilter(string filter)
        {
            return FindObjectsByFilter(filter, false);
        }

        public ItemList FindObjectsByFilter(string filter, bool use_parent)
        {
            ItemList l = new ItemList();
            ObjectList r = FindOIDS(filter, use_parent);
            lock (r)
            {
                // Each oid is resolved with the same use_parent setting.
                foreach (string oid in r) l.Add(GetObject(oid, use_parent));
            }
            return l;
        }

        //! \brief Удаление объекта
        public bool DeleteObject(string oid, bool IgnoreReadOnly)
        {
            try {
			    if ( !RemoteClass.DeleteObject( oid, IgnoreReadOnly ) ) throw new Exception( RemoteClass.error );
             
                    }
            catch ( Exception ex ) {
                // A "not found" error counts as success but returns before the OnDelete client
                // method.
                if (ex.Message.Contains("not found")) return true;

                showException( ex );
			    return false;
		    }
            // The client OnDelete method runs after a successful delete.
            if (ClientClassEvents.OnDelete.Length!=0)
                Run(ClientClassEvents.OnDelete);
            return true;
        }

        public bool DeleteObjects(IEnumerable<string> oids, bool IgnoreReadOnly, string pack) {
            try {
                StringBuilder s = new StringBuilder();
                // Oids are sent as one space-separated string, for example "A B ".
                foreach (string oid in oids) {
                    s.Append (oid);
                    s.Append (' ');
                }
			    if ( !RemoteClass.DeleteObject( s.ToString(), IgnoreReadOnly ) ) throw new Exception( RemoteClass.error );
             
                    }
            catch (Exception ex)
            {
                // "not found" counts as success.
                if (ex.Message.Contains("not found")) return true;
                
                showException( ex );
			    return false;
		    }
		    return true;
	    }

        public bool DeleteObjects(IEnumerable<string> oids, bool IgnoreReadOnly) {
            return DeleteObjects(oids, IgnoreReadOnly, "*");
        }

        //! \brief Удаление объектов по фильтру
        public bool DeleteObjectsBy(string xq_filter, bool IgnoreReadOnly) { 
            try {
			    if ( !RemoteClass.DeleteObjectBy( xq_filter, IgnoreReadOnly ) ) throw new Exception( RemoteClass.error );
             
                    }
            catch ( Exception ex ) {
                // "not found" counts as success.
                if (ex.Message.Contains("not found")) return true;
                
                showException( ex );
			    return false;
		    }
		    return true;
	    }

        public bool ClearData()
        {
            // An empty filter with read-only ignored.
            return DeleteObjectsBy(string.Empty, true);
        }

        //! \brief Парсить имя
        internal string xNameParse(xmlElement x)
        {
            try
            {
                // Any error evaluating XName on this element gives "".
                return x.XQuery(XName);
            }
            catch
            {// если такии атрибутов нет в данных
                return string.Empty;
            }
        }
        #endregion

        //! \brief Поля класса
        [Browsable(false)]
        public override ItemList Fields
        {
            get
            {
                if (_fields == null)
                {
                    // Built once, keyed by name, and cached until Reset.
                    _fields = new ItemList(UniqueType.Name);
                    lock(_fields)
                        if (Root != null)
                        {
                            // METADATA ATTR elements that carry @i come first, then the rest.
                            // Hidden fields and fields without a Name are skipped.
                            foreach (xmlElement root in Root.SelectNodes("METADATA/(ATTR[@i], ATTR[not(@i)])[string(@Hide) != 'True'][string(@Name) != '']"))
                            {
                                // The first element with a given name wins.
                                if (_fields.ContainsKey(root.GetAttribute("Name"))) continue;
                                
                                Field fld;
                                // List gives TableField, UseBase gives LogField, anything else a
                                // plain Field.
                                if (root.GetBool("List"))
                                    fld = new TableField(root, this);
                                else if (root.GetBool("UseBase")) 
                                    fld = new LogField(root, this);
                                else 
                                    fld = new Field(root, this);
                                _fields.Add(fld);
                            }
                        }
                }
                return _fields;
            }
        }
        
        public override string WebId
        {
            get
            {
                // Without a host there is no address, so "" is returned.
                if (Host == null) return string.Empty;

                // Segments H:, P: and B:, then M: for a module owner, and finally C: for this
                // class.
                string s = "H:" + Host.Id +
                           "/P:" + Part.Id +
                               "/B:" + Base.Id;
                if (Owner != null && Owner.ItemType == ItemType.Module)
                    s += "/M:" + Owner.Id;
	            s += "/C:" + Id;
	            
                // Host address, web port, /api/ path and the session id are combined into the
                // client navigator address.
                return Host.HTML + ":" + Host.WebPort + "/api/" + s + "/~/client/navigator/index.html?ssid=" + Host.SSID;
            }
        }

	    //! \brief Коллекция запросов
		[Browsable(false)]
		public ItemList XQueries {
			get {
				// Built once under the lock. A class without fields gets an empty list, which
				// stays cached until Reset.
				if (_x_queries == null) {
					_x_queries = new ItemList(UniqueType.Name);
				    lock(_xQuerysLock)
					if ( Fields.Count > 0 ) {
						string c;
						if ( !_x_queries.ContainsKey( "Count" ) ) {
							// Count: attributes of the first PACK plus the number of objects.
							c = "element COUNT\r\n    { \r\n\t    element P\r\n\t    {\r\n            PACK[1]/@*,\r\n\t\t    attribute count\r\n\t\t    {\r\n\t\t\t    count(PACK/OBJECT)\r\n\t\t    }\r\n\t    }\r\n    }";
							_x_queries.Add( new XQuery( XQMode.Count, this, c ) );
						}

						if ( !_x_queries.ContainsKey( "Pack" ) ) _x_queries.Add( new XQuery( XQMode.Pack, this, "*" ) );
						// Grid uses GetGridXQuery.
						if ( !_x_queries.ContainsKey( "Grid" ) ) _x_queries.Add( new XQuery( XQMode.Grid, this, GetGridXQuery() ) );

						// для дерева - вместо link - родитель объекта. (link - ссылка из линк-класса)
						if ( !_x_queries.ContainsKey( "Tree" ) ) {
							c = GetGridXQuery();
							// Tree is the grid query plus a p attribute: the parent's oid, or the
							// part of @link after "O:".
							c = c.Replace( "$a[1]/(@oid",
							               "attribute p {($a/parent/(@oid , substring-after(@link, 'O:')))[1]}, $a[1]/(@oid" );
							_x_queries.Add( new XQuery( XQMode.Tree, this, c ) );
						}

                        if (!_x_queries.ContainsKey("Object") && ObjectXQuery != null) _x_queries.Add(new XQuery(XQMode.Object, this, ObjectXQuery.Text));
                        if (!_x_queries.ContainsKey("Static") && StaticXQuery != null) _x_queries.Add(new XQuery(XQMode.Static, this, StaticXQuery.Text));

						if ( !_x_queries.ContainsKey( "Names" ) ) {
                            // Names: one V per object carrying its name (@name, or XName when
                            // empty) and its ids, sorted by name.
                            c = "element X {\r\n        for $a in //PACK/OBJECT\r\n        let $nm := $a/(if (@name != '') then @name else (" + XName +
                                "))\r\n        order by $nm\r\n        return element V {\r\n            attribute name {$nm },\r\n            $a/(@oid,@cid,@bid,@parent),\r\n            $a/parent\r\n        }\r\n    }";
							_x_queries.Add( new XQuery( XQMode.Names, this, c ) );
						}

						if ( !_x_queries.ContainsKey( "Links" ) ) {
							string s = "*";
							{
								foreach (xmlElement f in Root.SelectNodes("METADATA/ATTR//ATTR")) {
									if (!string.IsNullOrEmpty(f.GetAttribute("Type")) && !string.IsNullOrEmpty(f.GetAttribute("Name")) &&
									    f.GetAttribute("Type").Contains("C:")) {
										if (s.Length > 0) s += ", ";
										string s1 = f.Path;
										if (s1.Contains("/ATTR")) {
											s1 = s1.Remove(s1.IndexOf("/ATTR"), 5);
											while (s1.Contains("/ATTR")) {
												s += "*/";
												s1 = s1.Remove(s1.IndexOf("/ATTR"), 5);
											}
										}
										s += f.GetAttribute("Name");
									}
								}
                                c = "element X\r\n    {\r\n\t    for $a in qualenix:select(/*/OBJECT/(" + s +
                                    "), 'link')\r\n\t    let $oid := qualenix:right($a/@link, 15)\r\n\t    group by $oid\r\n\t    return element L\r\n\t    {\r\n\t\t    attribute lid {$oid[1]},\r\n\t\t    attribute oid\r\n\t\t    {\r\n\t\t\t    $a/ancestor::OBJECT/@oid\r\n\t\t    }\r\n\t    }\r\n    }";
                                _x_queries.Add(new XQuery(XQMode.Links, this, c));
							}
						}

						// User-defined XQUERY/XQ entries are added last and cannot replace the
						// built-in names.
						foreach ( xmlElement e in Root.SelectNodes( "XQUERY/XQ" ) )
							if ( !_x_queries.ContainsKey( e.GetAttribute( "Name" ) ) )
								_x_queries.Add( new XQuery( e, this ) );
					}
				}
				return _x_queries;
			}
		}

        //! \brief Статические поля класса
        [Browsable(false)]
        public ItemList StaticFields
        {
            get
            {
                if (_static_fields == null)
                {
                    // Unlike Fields, the root is rescanned on every read and only names not yet
                    // present are added.
                    _static_fields = new ItemList(UniqueType.Name);
                }
                if (Root != null)
                {
                    foreach (xmlElement root in Root.SelectNodes("STATIC/(ATTR[@i], ATTR[not(@i)])[string(@Hide) != 'True'][string(@Name) != '']"))
                    {
                        if (_static_fields.ContainsKey(root.GetAttribute("Name"))) continue;
                        Field fld;
                        if (root.GetBool("List"))
                            fld = new TableField(root, this);
                        else if (root.GetBool("UseBase")) 
                            fld = new LogField(root, this);
                        else 
                            fld = new Field(root, this);
                        // Fields created here are marked static.
                        fld.IsStatic = true;
                        _static_fields.Add(fld);
                    }
                }
                return _static_fields; 
            }
        }

        //! \brief Поля деталей
        [Browsable(false)]
        public ItemList DetailsFields
        {
            get
            {
                // Details fields belong to the host's details class; without one an empty list is
                // returned.
                if (Host.DetailsClass == null) return ItemList.Empty;
                return Host.DetailsClass.Fields;
            }
        }

        //! \brief Корневой элемент, содержащий поля класса
        [Browsable(false)]
        public xmlElement FieldsRoot
        {
            get
            {
            	// METADATA root, taken through ForceElement.
            	return Root.ForceElement("METADATA");
            }
	    }
        #endregion

        //! \brief Добавляет новое поле класса
        public Field CreateField(IFieldOwner owner, FieldDescription descr, bool stat)
        {
            try
            {
                // A disposed class or an empty name gives null.
                if (IsDisposed || string.IsNullOrEmpty(descr.Name))
                    return null;

                xmlElement root;
                if (owner is Class)
                {
                    // For a class owner, the field goes under STATIC or METADATA; for a field
                    // owner, under that field's element.
                    string r = stat ? "STATIC" : "METADATA";
                    root = ((Class)owner).Root.ForceElement(r);
                }
                else
                    root = ((Field)owner).RootForce;
                if (root == null) throw new Exception("root == null");

                // Проверяем совпадение ИД
                if (root.SelectNodes("ATTR[@Name='" + descr.Name + "']").Count > 0)
                    throw new Exception("Поле с таким именем уже есть!");

                using (new UpdateObject(this))
                {
                    // Создание поля
                    xmlElement fld = root.CreateElement("ATTR");
                    if(fld == null)
                        throw new Exception("Can't create element ATTR!");
                    fld.SetAttribute("Name", descr.Name);
                    fld.SetAttribute("Label", descr.Label);
                    // List, Type, Name and Label are written from the description.
                    fld.SetAttribute("List", descr.Table);
                    fld.SetAttribute("Type", descr.Type);

                    Field nfld = new Field(fld, this);
                    // The owner reads its fields again, as DeleteField has it.
                    ((Item)owner).Reset();
                    // The new field is published as NewSubItem.
                    NewSubItem = nfld;
                    return NewSubItem as Field;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown and null is returned.
                showException(ex);
                return null;
            }
        }

	    //! \brief Удаляет поле
	    //! \param field Удаляемое поле
	    public bool DeleteField( Field field ) {
		    try {
			    // A null field gives false.
			    if ( field == null ) return false;

			    Reset();
			    // Removed from subclasses first, then from this class's XML by the field's item
			    // path.
			    foreach ( Class c in Classes ) c.DeleteField( field );

			    Root.RemoveNodes( field.ItemPath );
			    // The owner and this class are reset so field lists are rebuilt.
			    field.Owner.Reset();
			    Reset();
			    FireOnChange();
			    return true;
		    }
		    catch ( Exception ex ) {
			    showException( ex );
			    return false;
		    }
	    }

	    //! \brief Список пакетов класса для маски пользователя
	    public string[] GetPacks( string user_mask ) {
		    // Cache keyed by user mask; Reset and NewPackChange drop it.
		    if ( _packs == null ) _packs = new Dictionary<string, string[]>();
		  
		    string[] pck;
            lock (_packs)
            {
                // A null mask is treated as "".
                if (user_mask == null) user_mask = string.Empty;
			    if ( _packs.TryGetValue( user_mask, out pck ) ) return pck;
                using (xmlDocument doc = new xmlDocument())
                    pck = doc.LoadXML(RemoteClass.GetPacks(user_mask)) && doc.Root != null ? doc.Root.XQuery(packs_xq).Split('|') : new string[0];
                _packs.Remove(user_mask);
                _packs.Add(user_mask, pck);
            }
		    return pck;
	    }

        private static readonly XQueryCompiled packs_xq = XQueryCompiled.CreateForXquery(@"string-join(for $a in */@Name order by $a return $a, '|')");

        public string LoadFile(string FileName)
	    {
		    // Delegates to the class folder.
		    return Dir.LoadFile( FileName );
	    }

	    public bool SaveFile( string SourceFileName, string RemoteFileName )
	    {
		    // Delegates to the class folder.
		    return Dir.SaveFile( SourceFileName, RemoteFileName );
	    }

	    //! \brief Открывает (или создает) папку по указаному пути и возвращает ее файлы
	    //! \param path указывается с учетом разделителя '\'
	    public ItemList GetFiles(string path)
	    {
		    // Opens the folder at path, creating it when missing; a null folder gives null.
		    Dir d = Dir.OpenOrCreateFolder( path );
		    if ( d == null ) return null;
		    return d.Files;
	    }

	    //! \brief Удаляет файл
	    internal bool DeleteFile(string rermote_file_name)
	    {
		    try
		    {
			    // Errors are shown and false is returned.
			    Dir.RemoveFile(rermote_file_name);
			    return true;
		    }
		    catch ( Exception ex ) {
			    showException( ex );
			    return false;
		    }
	    }

        public Index GetUnionIndex(string name, string xq1, string xq2)
	    {
		    // Base index over all packs with xq1; the union index named "Union" derives from it
		    // with xq2.
		    Index i = GetIndex(name, "*", xq1, string.Empty);
		    if ( i == null ) return null;
		    return i.GetIndexUnion( "Union", xq2 );
	    }

        public Index GetIndex(string name)
        {
            // All packs.
            return GetIndex(name, "*");
        }

        public Index GetIndex(string name, string pack, string xq)
        {
            return GetIndex(name, pack, xq, string.Empty);
        }

        public Index GetIndex(XQMode type)
        {
            // The mode name is used as the index name.
            return GetIndex(type.ToString(), "*");
        }

        public Index GetIndex(XQMode type, string pack)
        {
            return GetIndex(type.ToString(), pack, string.Empty, string.Empty);
        }
        public Index GetIndex(XQMode type, string pack, string user_mask)
        {
            return GetIndex(type.ToString(), pack, string.Empty, user_mask);
        }
        public Index GetIndex(string name, string pack)
        {
            return GetIndex(name, pack, string.Empty, string.Empty);
        }
        public Index GetIndex(int deep)
        {
            return GetIndex(deep, "*");
        }

        public Index GetIndex(int deep, string pack)
        {
            // Named "DS/level N" and built from GetIndexXQuery(N).
            return GetIndex("DS/level " + deep.ToString(), pack, GetIndexXQuery(deep));
        }
        
        public virtual Index GetIndex(string name, string pack, string xq, string user_mask)
		{
		    // Without a host there is no index.
		    if ( Host == null ) return null;

		    // An empty pack means all packs.
		    if ( string.IsNullOrEmpty( pack ) ) pack = "*";

			// для поиска объектов по именам - не выполним тяжелый запрос, а воспользуемся существующим индексом
			if ( string.IsNullOrEmpty( xq ) && XQueries != null && !XQueries.IsEmpty ) {
				string[] path = name.Replace( '/', '\\' ).Split( '\\' );
				if ( path.Length > 0 ) {
					System.Collections.IEnumerator PathEnumor = path.GetEnumerator();
					if ( PathEnumor != null && PathEnumor.MoveNext() && XQueries.ContainsKey( PathEnumor.Current as string ) ) {
						XQuery t = XQueries[ PathEnumor.Current as string ] as XQuery;
						while ( PathEnumor.MoveNext() ) {
							if ( t == null ) break;
							string n = PathEnumor.Current as string;
							if ( !string.IsNullOrEmpty( n ) )
								t = ( t.Childs != null && t.Childs.ContainsKey(n) ) ?  t.Childs[ n ] as XQuery : null;
						}
						if ( t != null ) return t.GetIndex( pack, user_mask);
					}
				}
			}

			// Only a null expression stops here; an empty one still creates an index.
			if ( xq == null ) return null;
                
			name = Utils.CorrectFileName(name);
			// Cache key "name:pack". A live entry is reused; a dead one is removed.
			string key = name + ":" + pack;
			WeakReference wr;
			lock (Indexes)
				if (Indexes.TryGetValue(key, out wr))
				{
					Index ind = wr.Target as Index;
					if (ind != null && !ind.IsDisposed)
						return ind;
					Indexes.Remove(key);
				}

			// библиотека не занимается предварительной подготовкой - xquery обязана отфильтровывать объекты,
			// которые не подходят под условия пакета
			if ( !string.IsNullOrWhiteSpace( Filter ) && xq.Contains( "PACK/OBJECT" ) )
				xq = xq.Replace( "PACK/OBJECT", "PACK/OBJECT[" + Filter + "]" );

			Index index = new Index( this, name, pack, xq, user_mask );
			// Stored as a weak reference, so the index lives only as long as callers hold it.
			lock (Indexes) {
				Indexes.Remove( key );
				Indexes.Add( key, new WeakReference( index ) );
			}

			return index;
		}

        [Browsable(false)]
        [Category(PROPERTY_CATEGORY_METHODS), DisplayName("Автостарт")]
        [ReadOnly(true)]
        public bool Start
        {
            // In AddIn mode, Save sets this from the module source.
            get { return GetBoolAttrValue("Start"); }
            set { SetAttrValue("Start", value); }
        }

	    //! \brief представление объекта по умолчанию
	    [Browsable( false ), Category(PROPERTY_CATEGORY_BASIC_METHODS), DefaultValue( "ObjectView" ), DisplayName( "Представление объекта" )]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ViewControl)]
        [ViewContext(ItemType.Object)]
	    public string ViewObject
	    {
		    // Defaults to "ObjectView".
		    get { return GetAttrValue( "ViewObject", "ObjectView" ); }
            set { SetAttrValue("ViewObject", value); }
	    }

	    //! \brief представление нового объекта по умолчанию
	    [Browsable( false ), Category(PROPERTY_CATEGORY_BASIC_METHODS), DefaultValue( "ObjectView" ), DisplayName( "Представление нового объекта" )]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ViewControl)]
        [ViewContext(ItemType.Object)]
	    public string CreateViewObject
	    {
		    // Defaults to "ObjectView".
		    get { return GetAttrValue( "CreateViewObject", "ObjectView" ); }
            set { SetAttrValue("CreateViewObject", value); }
	    }

	    //! \brief представление класса по умолчанию
	    [Browsable( false ), Category(PROPERTY_CATEGORY_BASIC_METHODS), DefaultValue( "ClassControl" ), DisplayName( "Представление класса" )]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ViewControl)]
        [ViewContext(ItemType.Class)]
	    public virtual string ViewClass
	    {
		    // Defaults to "ClassControl"; DefaultView checks that the method exists.
		    get { return GetAttrValue( "ViewClass", "ClassControl" ); }
            set { SetAttrValue("ViewClass", value); }
	    }

        //! \brief Выражение для построения имен объектов
        [Category(PROPERTY_CATEGORY_DATA), DisplayName("Конструктор имен")]
        [Description("XPath-выражение для имен объектов")]
        [Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
        public string XName
        {
            get
            {
                // Cached until Reset or the setter.
                if (_xname == null)
                {
                    _xname = GetAttrValue("XName");
                    if (string.IsNullOrEmpty(_xname))
                    {
                        // Without an attribute, the first field's full path is used, then "@name".
                        if (Fields.Count > 0)
                            _xname = Fields[0].FullPath;
                        if (string.IsNullOrEmpty(_xname))
                            _xname = "@name";
                    }
                }
                return _xname;
            }
            set
            {
                // Reset makes the name queries and XNameComp rebuild.
                SetAttrValue("XName", value);
                Reset();
                FireOnChange();
            }
        }

	    //! \brief вызов метода предоставления данных с передачей стандартного клиентского события
	    [Browsable( false ), Category(PROPERTY_CATEGORY_BASIC_METHODS), DisplayName( "Вызов объекта" ), DefaultValue("Open")]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ShowObject)]
	    public string CallObject
	    {
		    // Defaults to "Open".
		    get { return GetAttrValue( "CallObject", "Open" ); }
            set { SetAttrValue("CallObject", value); }
	    }

        [Browsable(false), Category(PROPERTY_CATEGORY_BASIC_METHODS), DisplayName("Вызов редактора"), DefaultValue("Open"),
         Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ShowObject)]
	    public string ObjectEditor
	    {
		    // Defaults to "Open".
		    get { return GetAttrValue( "ObjectEditor", "Open" ); }
            set { SetAttrValue("ObjectEditor", value); }
	    }

	    //! \brief представление класса по умолчанию
	    public override string DefaultView {
		    get {
			// Falls back to "GridControl" when ViewClass names no method.
			if ( FindMethod( ViewClass ) == null ) return "GridControl";
			    return ViewClass;
		    }
	    }

	    //! \brief Создание объекта после нажатия на кнопку "+" на интерфейсной панели
	    [DefaultValue( "Open" ), Browsable( false ), Category(PROPERTY_CATEGORY_BASIC_METHODS), DisplayName( "Вызов объекта после создания" ),
         Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.ShowObject)]
	    public string CreateObjectEditor
	    {
		    // Defaults to "Open".
		    get { return GetAttrValue( "CreateObjectEditor", "Open" ); }
            set { SetAttrValue("CreateObjectEditor", value); }
	    }

	    //! \brief Контрол, отображаемый по умолчанию в Init.OpenClass
	    public override string DefaultMethodName {
		    // Stored in the ClassMethod attribute and defaults to "Open".
		    get { return GetAttrValue( "ClassMethod", "Open" ); }
	    }

	    //! \brief Контрол, открываемый для создания нового объекта из формы класса (кнопка "+")
	    [DefaultValue( "CreateObject" ), Browsable( false ), Category(PROPERTY_CATEGORY_BASIC_METHODS), DisplayName( "Создание объекта" )]
        [Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
        [MethodType(MethodType.CreateObject)]
	    public string OnCreateObject
	    {
		    // Defaults to "CreateObject".
		    get { return GetAttrValue( "OnCreateObject", "CreateObject" ); }
            set { SetAttrValue("OnCreateObject", value); }
	    }

	    /// <summary>
	    /// None also means "not computed", so concrete classes recompute on every read.
	    /// </summary>
	    private talriZa.QUALENIXClass.AbstractLevelType _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.None;

	    internal talriZa.QUALENIXClass.AbstractLevelType AbstractLevel
        {
            get
            {
                // Abstract level merges with the parent, then the owning class, then the type
                // class. AbstractAttrTrue from either side wins. NoFields holds only when both
                // sides are NoFields; two concrete sides (None) stay None, any other combination
                // gives HasFields. The owning and type classes are looked at only while the
                // result is still NoFields.
                if (_abstract_level == talriZa.QUALENIXClass.AbstractLevelType.None && RemoteClass != null)
                {
                    _abstract_level = RemoteClass.AbstractLevel;
                    if (Parent != null)
                        if (((Class) Parent).AbstractLevel == talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue || _abstract_level == talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue)
                            _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue;
                        else if (((Class) Parent).AbstractLevel == talriZa.QUALENIXClass.AbstractLevelType.NoFields && _abstract_level == talriZa.QUALENIXClass.AbstractLevelType.NoFields)
                            _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.NoFields;
                        else if (((Class) Parent).AbstractLevel != talriZa.QUALENIXClass.AbstractLevelType.None || _abstract_level != talriZa.QUALENIXClass.AbstractLevelType.None)
                            _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.HasFields;

                    if (_abstract_level == talriZa.QUALENIXClass.AbstractLevelType.NoFields && Owner != null && Owner is Class && Class != null)
                        if (Class.AbstractLevel == talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue || _abstract_level == talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue)
                            _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue;
                        else if (Class.AbstractLevel == talriZa.QUALENIXClass.AbstractLevelType.NoFields && _abstract_level == talriZa.QUALENIXClass.AbstractLevelType.NoFields)
                            _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.NoFields;
                        else _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.HasFields;

                    if (_abstract_level == talriZa.QUALENIXClass.AbstractLevelType.NoFields && TypeClass != null)
                        if (TypeClass.AbstractLevel == talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue || _abstract_level == talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue)
                            _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.AbstractAttrTrue;
                        else if (TypeClass.AbstractLevel == talriZa.QUALENIXClass.AbstractLevelType.NoFields && _abstract_level == talriZa.QUALENIXClass.AbstractLevelType.NoFields)
                            _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.NoFields;
                        else _abstract_level = talriZa.QUALENIXClass.AbstractLevelType.HasFields;
                }
                return _abstract_level;
            }
        }

        public bool IsAbstract 
        {
            // Any level other than None, including NoFields, counts as abstract.
            get{return AbstractLevel != talriZa.QUALENIXClass.AbstractLevelType.None;}
        }
        
        //! \brief Abstract - признак того, что класс не содержит объектов и работа с ним не
        //! может быть произведена клиентской частью системы
        [Browsable(true)]
        [Category(PROPERTY_CATEGORY_MAIN), DisplayName( "Абстрактный класс" ), DefaultValue( false )]
        public bool Abstract
        {
            // An explicit attribute wins; otherwise the computed abstract level decides.
            get { return GetBoolAttrValue("Abstract", AbstractLevel != talriZa.QUALENIXClass.AbstractLevelType.None); }
            set { SetAttrValue("Abstract", value); }
        }

        [Category(PROPERTY_CATEGORY_DATA), Description("При создании новых объектов проверяет наличие идентичных объектов на основе XQ-выражения")]
        [DisplayName("Контроль двойников")]
        [Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
	    public string CheckOnCreate {
		    // Plain expression string.
		    get { return GetAttrValue( "CheckOnCreate" ); }
            set { SetAttrValue("CheckOnCreate", value); }
	    }

	    public string GetBackupFolders() {
		    // A missing remote class gives "".
		    if ( RemoteClass == null ) return string.Empty;
		    return RemoteClass.GetBackupFolders();
	    }

	    public string GetBackupInfo( string mask, talriZa.QUALENIXClass.BackupItems types ) {
		    // A missing remote class gives "".
		    if ( RemoteClass == null ) return string.Empty;
		    return RemoteClass.GetBackupInfo( mask, types );
	    }

	    public string GetBackupItemXML( string dir, talriZa.QUALENIXClass.BackupItems type, string id ) {
		    // A missing remote class gives "".
		    if ( RemoteClass == null ) return string.Empty;
		    return RemoteClass.GetBackupItemXML( dir, type, id );
	    }
        public string GetBackupItemXML( string dir, talriZa.QUALENIXClass.BackupItems type, IEnumerable<string> id ) {
		    // Same as the single-id overload for several ids.
		    if ( RemoteClass == null ) return string.Empty;
		    return RemoteClass.GetBackupItemXML( dir, type, id );
	    }

        //! \brief Делегат события изменения данных класса
        public delegate void ChangeData(Class cls, Dictionary<SourceStructure, UpdStructure> update);

        //! \brief Типы серверных событий класса
        private enum ClassEventMode
        {
            /// <summary>
            /// Matched against the integer in mode[0] of ServerEvent, so the numbering must stay as
            /// it is.
            /// </summary>
            None = 0,
            Create = 1,
            Update = 2,
            Delete = 3,
            PackCreate = 4,
            PackDelete = 5,
            ChangeData = 6,
            GroupOperation = 7,
            Message = 8,
        }

        //! \brief Состояние поиска класса-типа
        private enum TypeClassState
        {
            /// <summary>
            /// 0 is the default for a new instance, which makes TypeClass resolve on first read.
            /// </summary>
            TYPE_CLASS_UNINITIALIZED = 0,
            TYPE_CLASS_FOUND = 1,
            TYPE_CLASS_UNDEFINED = 2,
            TYPE_CLASS_NOT_FOUND = 3,
        }
    }

}
