/*
 * Gives the client a view of a remote structure node, caching data derived from its remote item:
 * method categories, available and assigned user lists, accessible classes, the root XML with a
 * hash taken at load time, and the parsed configuration document. Each cache is built on first
 * read and dropped by Reset, so the next read rebuilds it from the remote side. Hierarchy queries
 * are XPath-style strings passed to RemoteItem.FindConfigItems. The constructor subscribes to
 * remote updates and registers with the Connection, and Dispose undoes both. The file also defines
 * an exception for items that already exist and a field type that stands for a whole class.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using talriZa;
using SoftFluent;

#endregion

namespace qualenix
{
    public class StructureItem : QualenixItem
    {
        #region variable

        /// <summary>
        /// Lazy caches filled on first read; Reset sets them to null so the next read rebuilds
        /// them.
        /// </summary>
        private ItemList _method_categories;
        private ItemList _available_users;
        private ItemList _assigned_users;
        private ItemList _accesible_classes;
        /// <summary>
        /// Stays -1 unless a derived type assigns it; ShortVersion returns it unchanged.
        /// </summary>
        protected int _short_version = -1;
        protected bool _check_parent;
        /// <summary>
        /// Hash of the root as it was when loaded; IsChanged compares the current root hash against
        /// it.
        /// </summary>
        private Int128 _root_hash = Int128.Zero;
        private xmlDocument _configDoc;

        [Browsable(false)]
        public ItemList MethodCategories
        {
            get
            {
                // Methods are grouped by the first segment of their category path, e.g.
                // "SYSTEM/Main" goes into group "SYSTEM"; methods with an empty category are left
                // out.
                if (_method_categories == null)
                {
                    Dictionary<string, ItemCategory> temp = new Dictionary<string, ItemCategory>();
                    foreach (Method meth in Methods)
                        if (meth != null && !string.IsNullOrEmpty(meth.Category))
                        {
                            // Hidden methods in "SYSTEM/Main" are skipped, while browsable ones in
                            // that category still count.
                            if (!meth.Browsable && meth.Category == "SYSTEM/Main")
                                continue;
                            string catname = meth.Category.Split('/')[0];
                            ItemCategory cat;
                            if (!temp.TryGetValue(catname, out cat))
                            {
                                // A group takes its Source from the first method that creates it.
                                cat = new ItemCategory(catname, meth.Source, 0);
                                temp.Add(catname, cat);
                            }
                            cat.Items.Add(meth);
                        }
                    _method_categories = new ItemList();
                    foreach (ItemCategory cat in temp.Values)
                        _method_categories.Add(cat);
                }
                return _method_categories;
            }
        }

        private ItemList AvailableUsers
        {
            get
            {
                if (_available_users == null)
                    _available_users = GetUsersItemList(QUALENIXItem.UsersTypes.Available);
                return _available_users;
            }
        }

        /// <summary>
        /// Wraps each remote user as a client item through ItemFactory.ForceItem, in a list keyed
        /// by Id; the remote user collection is disposed once copied.
        /// </summary>
        private ItemList GetUsersItemList(QUALENIXItem.UsersTypes available)
        {
            ItemList temp = new ItemList(UniqueType.Id);
            using (var users = RemoteItem.GetUsers(available))
            {
                foreach (QUALENIXUser item in users)
                    temp.Add(ItemFactory.ForceItem(this, item));
            }
            return temp;
        }

        private ItemList AssignedUsers
        {
            get
            {
                if (_assigned_users == null)
                    _assigned_users = GetUsersItemList(QUALENIXItem.UsersTypes.Assigned);
                return _assigned_users;
            }
        }

        /// <summary>
        /// True only when the owning part is a work, system, root or public part; false when there
        /// is no part.
        /// </summary>
        protected internal virtual bool isUseInherits
        {
            get
            {
                if (Part == null)
                    return false;
                return Part.ItemType == ItemType.WorkPart ||
                       Part.ItemType == ItemType.SysPart ||
                       Part.ItemType == ItemType.RootPart ||
                       Part.ItemType == ItemType.PublicPart;
            }
        }

        [Browsable(false)]
        public virtual bool IsAdmin => AccessLevel == AccessLevel.Admin;

        /// <summary>
        /// Any access level with a numeric value above zero counts as accessible, and IsVisible
        /// uses the same test.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsAccessible => (int)AccessLevel > 0;

        [Browsable(false)]
        public virtual bool IsVisible => IsAccessible;

        [Browsable(false)]
        public virtual ItemList AccesibleClasses
        {
            get
            {
                // Built once from Classes, keeping only accessible ones, with both lists locked
                // while copying; Reset and Dispose clear and dispose it under the same lock.
                if (_accesible_classes == null)
                {
                    _accesible_classes = new ItemList();
                    lock (_accesible_classes)
                    {
                        ItemList temp = Classes;
                        if (temp != null)
                            lock (temp)
                                foreach (Class cls in temp)
                                    if (cls.IsAccessible)
                                        _accesible_classes.Add(cls);
                    }
                }
                return _accesible_classes;
            }
        }

        [Browsable(false)]
        public virtual int ShortVersion => _short_version;

        [Category("Статус")]
        [ReadOnly(true)]
        [DisplayName("Дата изменения")]
        public virtual DateTime Update
        {
            get => GetDateTimeAttrValue("Update");
            set => SetAttrValue("Update", value);
        }

        public virtual bool IsSystem => false;

        public override AccessLevel AccessLevel => base.AccessLevel;

        // иерархии
        [Browsable(false)]
        public virtual ItemList Domains => FindConfigItems("D");
        [Browsable(false)]
        public virtual ItemList AllDomains => FindConfigItems(".//D");
        [Browsable(false)]
        public virtual ItemList AllSolutions => FindConfigItems(".//D[not(D)][@t='SOLUTION']");
        /// <summary>
        /// Always empty at this level.
        /// </summary>
        [Browsable(false)]
        public virtual ItemList AllClasses => ItemList.Empty;

        [Browsable(false)]
        public override xmlElement Root
        {
            get
            {
                if (IsDisposed)
                    return null;
                // The root is loaded from XmlDoc on demand, and its hash is stored at that moment
                // so later edits can be detected; if the document or its root is missing, null is
                // returned and nothing is cached.
                if (_root == null || _root.IsNull)
                {
                    xmlDocument doc = XmlDoc;
                    if (doc == null || doc.Root == null)
                        return null;
                    _root = doc.Root;
                    _root_hash = _root.Hash128;
                }
                return _root;
            }
            set
            {
                _root = value;
            }
        }

        /// <summary>
        /// Reports a change when the root can't be loaded or its current hash differs from the
        /// stored one; a disposed item never reports changes.
        /// </summary>
        [Browsable(false)]
        public override bool IsChanged => !IsDisposed && (Root == null || Root.Hash128 != RootHash);

        protected Int128 RootHash
        {
            get
            {
                // A zero hash means none has been taken yet; if a root exists, its current hash is
                // taken and kept from then on.
                if (_root_hash == Int128.Zero)
                {
                    if (_root == null)
                        return Int128.Zero;
                    if (_root_hash != _root.Hash128)
                        _root_hash = _root.Hash128;
                }
                return _root_hash;
            }
            set
            {
                if (RootHash == value) return;
                _root_hash = value;
            }
        }

        [Browsable(false)]
        public virtual string ConfigXML => Command("get_config");

        [Browsable(false)]
        public xmlDocument ConfigDoc
        {
            get
            {
                // Parsed once from the "get_config" command result; Reset drops the reference so
                // the next read runs the command again.
                if (_configDoc == null)
                {
                    _configDoc = new xmlDocument();
                    _configDoc.LoadXML(ConfigXML);
                }
                return _configDoc;
            }
        }


        protected internal virtual ItemList InternalMethods
        {
            get
            {
                // Inherited from the base item unless there is no base or the base is a Part, in
                // which case there are none.
                if (Base != null && !(Base is Part))
                    return Base.InternalMethods;
                return null;
            }
        }

        public override ItemList Methods
        {
            get
            {
                // Keyed by name and filled from private, protected, internal and public methods,
                // then the connection's methods, in that order; how repeated names are resolved is
                // up to ItemList.AddMethods.
                if (_methods == null)
                {
                    _methods = new ItemList(UniqueType.Name);
                    _methods.AddMethods(this, PrivateMethods);
                    _methods.AddMethods(this, ProtectedMethods);
                    _methods.AddMethods(this, InternalMethods);
                    _methods.AddMethods(this, PublicMethods);
                    _methods.AddMethods(this, Connection.Methods);
                }
                return _methods;
            }
        }

        #endregion


        protected StructureItem()
        {
        }

        public StructureItem(QUALENIXItem item_, Item own)
            : base(item_, own)
        {
            // Items without a remote counterpart are neither subscribed to updates nor registered
            // with the connection.
            if (RemoteItem != null)
            {
                RemoteItem.OnUpdate += OnRemoteEvent;
                Connection.RegisterItem(this);
            }
        }

        #region dispose

        public override void Dispose()
        {
            // A second call does nothing, so the unregistering and unsubscribing run only once.
            if (IsDisposed)
                return;
            Connection.UnregisterItem(this);
            if (_method_categories != null)
                _method_categories.Dispose();
            if (_available_users != null)
                _available_users.Dispose();
            if (_assigned_users != null)
                _assigned_users.Dispose();
            // Locked because AccesibleClasses builds this list under the same lock.
            if (_accesible_classes != null)
                lock (_accesible_classes)
                {
                    _accesible_classes.Clear();
                    _accesible_classes.Dispose();
                    _accesible_classes = null;
                }
            if (_configDoc != null)
                _configDoc.Dispose();
            if (RemoteItem != null)
                RemoteItem.OnUpdate -= OnRemoteEvent;
            base.Dispose();
        }

        #endregion

        #region client methods

        #region users

        /// <summary>
        /// Unknown user types get the shared empty list instead of an error.
        /// </summary>
        public ItemList GetUsers(QUALENIXItem.UsersTypes type)
        {
            switch (type)
            {
                case QUALENIXItem.UsersTypes.Available:
                    return AvailableUsers;
                case QUALENIXItem.UsersTypes.Assigned:
                    return AssignedUsers;
                default:
                    return ItemList.Empty;
            }
        }


        public User GetUser(string userid)
        {
            // Looks for the user among this item's available users, then asks the enclosing domain
            // (unless this is a Host), then the Host; null if none of them knows the id.
            User user = GetUsers(QUALENIXItem.UsersTypes.Available)[userid] as User;
            if (user == null && Domain != null && !(this is Host))
                user = Domain.GetUser(userid);
            if (user == null && this != Host)
                user = Host.GetUser(userid);
            return user;
        }

        #endregion

        #region create

        public Class CreateChildClass(string name)
        {
            // The child is created under this item if it is a class, otherwise under its owning
            // class; a missing class or empty name yields null.
            Class cls = this as Class ?? Class;
            if (cls == null || string.IsNullOrEmpty(name))
                return null;

            // Double quotes become single quotes, so My "A" is sent as My 'A'.
            name = name.Replace('"', '\'');
            QUALENIXClass item_ = cls.RemoteClass.CreateClass(name);
            if (item_ == null)
                throw new Exception("Can't create child! cls == null!");
            if (!item_.Validate)
                throw new Exception(item_.error);

            // The cached class list is discarded so that Classes is rebuilt and includes the new
            // child.
            if (_classes != null)
                lock (_classes)
                {
                    _classes.Clear();
                    _classes.Dispose();
                    _classes = null;
                }

            NewSubItem = ItemFactory.ForceItem(this, item_);
            var ncls = NewSubItem as Class;
            if (ncls == null)
                return null;
            // Reading RootHash stores the hash of the new class's loaded root if none was stored
            // yet.
            Int128 hash128 = ncls.RootHash;
            // When this item is its domain's own node, the domain is also told about the new item.
            if (Domain != null && Id == Domain.Id)
                Domain.NewSubItem = NewSubItem;
            Reset();
            return ncls;
        }


        public virtual Class ForceServiceClass(Class service_slc, AccessLevel need_access)
        {
            // Returns the service class from the storage domain's modules by Id, but only when the
            // current user's access to it is at least need_access.
            Class getModuleAsClass(StorageDomain storageDomain)
            {
                Class mslc = storageDomain.Modules[service_slc.Id] as Class;
                if (mslc != null && mslc.AccessLevel >= need_access)
                    return mslc;
                return null;
            }

            if (service_slc == null)
                throw new QualenixException("Не указан исходный сервисный класс", this);
            Domain dom = this as Domain ?? Domain;

            // Parts and developer domains search only their own modules; any other domain walks up
            // its chain of parent domains and checks each organization it passes, throwing when
            // none has the class with enough access.
            if ((dom.ItemType & ItemType.Part) != 0)
            {
                Class mslc = getModuleAsClass(dom as Part);
                if (mslc != null)
                    return mslc;
            }
            else if (dom.ItemType == ItemType.Developer)
            {
                Class mslc = getModuleAsClass(dom as DomainDeveloper);
                if (mslc != null)
                    return mslc;
            }
            else do
            {
                if (dom.ItemType == ItemType.Organization)
                {
                    Class mslc = getModuleAsClass(dom as DomainOrganization);
                    if (mslc != null)
                        return mslc;
                }
                dom = dom.Domain;
            }
            while (dom != null);

            throw new QualenixException("Не найден сервисный класс '" + service_slc.Label + "'", this);
        }

        public bool DevelopmentMode
        {
            get
            {
                // Это тупо проверка равенства Id базы разработки в классах с Id базы разработки в домене
                if (this is StorageDomain || this is Part) // Партиции и домены хранилища нет смысла в режим разработки переводить.
                    return false;
                // Development mode also passes down from the owner: if the owner is in development
                // mode, so is this item.
                StructureItem parent = Owner as StructureItem;
                return Base != null && (Base.Id == OriginBaseId || parent != null && parent.DevelopmentMode);
            }
        }

        public string OriginBaseId
        {
            get
            {
                // Only the last 15 characters are compared; a 20-character value yields characters
                // 6 to 20, and shorter values are returned whole.
                string res = GetAttrValue("sys:origin-base");
                if (res.Length < 15) return res;
                return res.Substring(res.Length - 15);
            }
        }

        #endregion

        #endregion

        #region methods


        /// <summary>
        /// Only the two user caches are cleared; the next GetUsers call fetches them again.
        /// </summary>
        public void ResetUserLists()
        {
            _available_users = null;
            _assigned_users = null;
        }

        public override void Reset()
        {
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            // The base reset is always run at Self depth whatever depth is requested, and then
            // this class's caches are cleared.
            base.Reset(ResetDepth.Self, goal);
            Reset(goal);
        }

        private void Reset(ResetGoal goal)
        {
            _access_level = AccessLevel.Undefined;
            _available_users = null;
            _assigned_users = null;
            _methods = null;
            _method_categories = null;
            if (_accesible_classes != null)
                lock (_accesible_classes)
                {
                    _accesible_classes.Clear();
                    _accesible_classes.Dispose();
                    _accesible_classes = null;
                }
            _configDoc = null;
        }


        public QualenixItem CopyTo(QualenixItem dest, Dictionary<Item, xmlElement> dictionary, Progress par_progress)
        {
            if (dest == null)
                return null;
            QualenixItem odadest = null;
            // Without a selection dictionary the item is copied with mode Заменить and no file
            // list; with one, only items present in it are copied directly.
            if (dictionary == null)
                odadest = CopyTo(dest, null, DataCopyMode.Заменить);
            else
            {
                xmlElement elem;
                if (dictionary.TryGetValue(this, out elem))
                {
                    DataCopyMode mode = (DataCopyMode)elem.GetEnum("data", typeof(DataCopyMode));
                    // Collects the names of attributes whose value is 'True', other than Checked;
                    // an element with Checked='True' a='True' b='False' gives ["a"].
                    string[] children = elem.XQuery("string-join(@*[name() != 'Checked'][. = 'True']/name(), '|')").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    odadest = CopyTo(dest, children, mode);
                }
            }
            // When nothing was copied directly, children go under the matching item in the
            // destination found by prefix and Id, or under the destination itself.
            if (odadest == null)
            {
                odadest = dest.FindItem(Types.getPrefix(this) + ":" + Id);
                if (odadest == null)
                    odadest = dest;
            }
            // Classes are copied first, then domains; a false result from Step stops that loop.
            using (Progress prog = new Progress(Domains.Count + Classes.Count, "Copy StructureItem " + DisplayLabel, par_progress, Icons.Copy))
            {
                foreach (Class item in Classes)
                {
                    if (!prog.Step(item))
                        break;
                    item.CopyTo(odadest, dictionary, prog);
                }
                foreach (Domain dom in Domains)
                {
                    if (!prog.Step(dom))
                        break;
                    // Domains whose Id starts with "0" are not copied.
                    if (!dom.Id.StartsWith("0", StringComparison.Ordinal))
                        dom.CopyTo(odadest, dictionary, prog);
                }
            }
            return odadest;
        }


        /// <summary>
        /// Checks only that a destination exists and that the user is Admin there; at this level it
        /// copies nothing and returns null, so the caller falls back to looking up the destination
        /// item.
        /// </summary>
        public virtual QualenixItem CopyTo(QualenixItem dest, string[] files, DataCopyMode mode)
        {
            if (dest == null)
                throw new Exception("Не указано назначение для копирования!");
            if (dest.AccessLevel != AccessLevel.Admin)
                throw new Exception("Недостаточно прав для операции в '" + dest.DisplayLabel + "'!");
            return null;
        }

        public virtual Item MoveTo(Item dest)
        {
            (this as Class ?? Class).ChangeOwner(dest);
            return this;
        }

        public virtual StructureItem InheritTo(StructureItem dest)
        {
            // Inheritance runs from the destination's class, not from this item.
            return dest.Class.InheritToEx(dest, true);
        }

        public ItemList FindConfigItems(string xq)
        {
            // Results are unique by full Id; an item with no remote counterpart yields an empty
            // list.
            ItemList items = new ItemList(UniqueType.FullId);
            if (RemoteItem == null)
                return items;
            using (QUALENIXItemList binary = RemoteItem.FindConfigItems(xq))
                foreach (QUALENIXItem item_ in binary)
                    items.Add(ItemFactory.getStorageItem(item_));
            return items;
        }

        public virtual ItemList getChilds(ItemType item_type, Deep deep)
        {
            string entity_filter = "*";
            // Near gives "./" for direct children; any other depth gives ".//" for all
            // descendants.
            string open_tag = deep == Deep.Near ? "/" : "//";

            // Only Base changes the filter; every other type keeps "*". Near with Base gives
            // "./D[@t='ORGANIZATION' or @t='BASE']".
            switch (item_type)
            {
                case ItemType.All:
                case ItemType.None:
                case ItemType.Connection:
                case ItemType.Host:
                case ItemType.DomainView: break;
                case ItemType.Base: entity_filter = "D[@t='ORGANIZATION' or @t='BASE']"; break;
                case ItemType.Developer:
                case ItemType.Organization:
                case ItemType.DomainUser:
                case ItemType.WorkPart:
                case ItemType.DevPart:
                case ItemType.SysPart:
                case ItemType.ArcPart:
                case ItemType.RootPart:
                case ItemType.PublicPart:
                case ItemType.Part:
                case ItemType.Category:
                case ItemType.Class:
                case ItemType.ClassView:
                case ItemType.View:
                case ItemType.Object:
                case ItemType.Method:
                case ItemType.Component:
                case ItemType.Role:
                case ItemType.Dir:
                case ItemType.File:
                case ItemType.Domain:
                case ItemType.XQuery:
                case ItemType.Structure:
                case ItemType.Item:
                case ItemType.Field:
                case ItemType.Index:
                case ItemType.User:
                case ItemType.Module:
                case ItemType.Solution:
                case ItemType.Config:
                default: break;
            }
            string op = "." + open_tag + entity_filter;
            return FindConfigItems(op);
        }

        public ICollection FindItems(ItemType t)
        {
            string prefix = Types.getPrefix(t);
            string type = Types.getType(t);
            // Always searches all descendants; a prefix P with type T gives ".//P[@t='T']", and
            // without a type just ".//P".
            string op = ".//" + prefix;
            if (!string.IsNullOrEmpty(type))
                op += "[@t='" + type + "']";
            return FindConfigItems(op);
        }

        public ItemList addClasses(CreateItemStructure str)
        {
            // Each source class is inherited into this item before the named class, if any, is
            // created.
            ItemList result = new ItemList();
            if (str.sources != null)
                foreach (Class cls in str.sources)
                    result.Add(cls.InheritTo(this));
            if (!string.IsNullOrEmpty(str.name))
                result.Add(CreateChildClass(str.name));
            return result;
        }

        public ItemList addDomains(CreateItemStructure str)
        {
            ItemList result = new ItemList();
            if (str.sources != null)
                foreach (Class item in str.sources)
                    result.Add(item.InheritTo(this));
            if (!string.IsNullOrEmpty(str.name))
            {
                // New domains of a named kind are created only when this item is a Domain; other
                // types or non-domain items add nothing for the name.
                Domain dom = this as Domain;
                if (dom != null)
                    switch (str.type)
                    {
                        case ItemType.Config:
                            result.Add(dom.CreateConfiguration(str.name));
                            break;
                        case ItemType.Module:
                            result.Add(dom.CreateModule(str.name));
                            break;
                        case ItemType.Solution:
                            result.Add(dom.CreateSolution(str.name));
                            break;
                        case ItemType.Organization:
                            result.Add(dom.CreateOrganization(str.name));
                            break;
                        case ItemType.Developer:
                            result.Add(dom.CreateDeveloper(str.name));
                            break;
                        case ItemType.Executable:
                            result.Add(dom.CreateExecutableDomain(str.name));
                            break;
                        default:
                            break;
                    }
            }
            // Each new item's owner is reset and notified so that its cached lists reflect the new
            // child.
            foreach (Item item in result)
            {
                item.Owner.Reset();
                item.Owner.FireOnChange();
            }
            return result;
        }

        public bool AddUsers(ItemList users)
        {
            // Returns false without a list or remote item; the cached user lists are not refreshed
            // here, and ResetUserLists clears them.
            if (users == null || RemoteItem == null)
                return false;
            return RemoteItem.AddUsers(users);
        }

        public bool RemoveUsers(ItemList users)
        {
            if (users == null || RemoteItem == null)
                return false;
            return RemoteItem.RemoveUsers(users);
        }

        #endregion
    }

    /// <summary>
    /// Shown as a popup error with a message saying the context already contains the existing item.
    /// </summary>
    public class ExistException : QualenixException
    {
        public override MessageType MessageType => MessageType.PopupError;

        public ExistException(Item context, Item existing) : base(context.Description + " уже содержит " + existing.Description, context)
        {
        }
    }
    
    /// <summary>
    /// Помогает показать абстрактные классы
    /// </summary>
    sealed class AbstractClassField : Field
    {
        /// <summary>
        /// Class given at construction; when null, TypeClass falls back to the owner if that is a
        /// class.
        /// </summary>
        readonly Class type_source;
        public override xmlElement Root => base.Root;

        /// <summary>
        /// Type, Necessary, Name and Label are derived from the class and their setters ignore
        /// assigned values.
        /// </summary>
        public override string Type
        {
            get { return TypeClass.DisplayLabel; }
            set { }
        }

        public override Class TypeClass
        {
            get
            {
                if (type_source != null)
                    return type_source;
                return Owner as Class;
            }
            set { _type_class = value; }
        }

        public override string Necessary
        {
            get { return string.Empty; }
            set { }
        }

        public override string Name
        {
            // The field name is the class name passed through Utils.CorrectFieldName.
            get { return Utils.CorrectFieldName(TypeClass.Name); }
            set { }
        }

        public override string Label
        {
            get { return TypeClass.Label; }
            set { }
        }

        public AbstractClassField(Item owner, Class cls)
        {
            _owner = owner;
            _type_class = type_source = cls;
        }
    }
}
