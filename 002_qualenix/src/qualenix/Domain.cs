/*
 * Wraps a remote domain object as a tree item whose content (XML root, label, directory, classes
 * and icon) comes from a root Class that is resolved lazily from the remote domain's RootClass.
 * Child domains, category groupings and module lists are built from the remote side on first read
 * and cached in fields. Reset clears these caches so the next read rebuilds them, and Dispose
 * releases them. The Create* methods ask the remote domain for a sub-domain of a given type
 * string, wrap the result through ItemFactory or a matching subclass, store it in NewSubItem and
 * usually reset. Links and role access are edited as elements of the root class XML and persisted
 * with Class.Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Xml.Linq;
using talriZa;

namespace qualenix {
    public class Domain : StructureItem {

        #region FIELDS

        /// <summary>
        /// Cache built by ClassCategories. Null means "not built yet"; Reset with goal All or
        /// Childs sets it back to null, and Dispose disposes it.
        /// </summary>
        private ItemList _class_categories;

        /// <summary>
        /// Cache built by DomainCategories. It follows the same null-means-rebuild rule as the
        /// class category cache.
        /// </summary>
        private ItemList _domain_categories;

        /// <summary>
        /// Wrapped child domains, filled from RemoteDomain.Domains on first read. Filling, clearing
        /// and disposing all lock on this list object itself.
        /// </summary>
        private ItemList _domains;

        /// <summary>
        /// Module classes collected by Modules. The list is keyed by FullId, and it is rebuilt
        /// after a Reset with goal All or Childs.
        /// </summary>
        private ItemList _modules;

        protected Host al;

        /// <summary>
        /// Holds the result of Class.GetObject(Id) once it is non-null.
        /// </summary>
        private Object _details_object;

        /// <summary>
        /// Once set, Admin returns this value without querying the XML again.
        /// </summary>
        private User _admin;

        /// <summary>
        /// Cached domain type. The Type getter fills it from RemoteItem.SubType, and the setter
        /// overwrites it.
        /// </summary>
        private string _type;

        /// <summary>
        /// getUnloadedLinkPaths hands out this list object itself, so changes made through the
        /// returned list are seen here.
        /// </summary>
        private List<string> unloadedLinks = new List<string>();

        #endregion

        #region PROPERTIES

        [Browsable(false)]
        public override bool IsVisible {
            // Visibility: an admin always sees the domain; otherwise it needs at least one
            // accessible class (when classes are shown) or one visible sub-domain. The check
            // recurses through the subtree and stops at the first visible child.
            get {
                if (AccessLevel == AccessLevel.Admin)
                    return true;
                if (ShowClasses && AccesibleClasses.Count > 0)
                    return true;
                foreach (Domain _sub_domain in Domains)
                    if (_sub_domain.IsVisible)
                        return true;
                return false;
            }
        }

        [Browsable(false)]
        public override bool IsSystem {
            get {
                // Three-state cache: -1 unknown, 1 system, 0 not system. The first read compares
                // Id with "SYSTEM" and stores 1 or 0. For example, Id "SYSTEM" stores 1 and
                // returns true, while any other Id stores 0 and returns false on every later read.
                return (_is_system < 0 ? _is_system = Id == "SYSTEM" ? 1 : 0 : _is_system) == 1;
            }
        }

        public override ItemType ItemType {
            get {
                return ItemType.Domain;
            }
        }

        #region Attributes

        protected internal virtual Boolean RootMode {
            get {
                return true;
            }
        }

        [Browsable(false)]
        public virtual Boolean ShowClasses {
            get {
                return true;
            }
        }
        #endregion

        #region Details

        [Browsable(false)]
        public Object DetailsObject {
            get {
                // The ?? only caches a non-null result, so a null from GetObject causes another
                // lookup on the next read.
                return _details_object ?? (_details_object = Class.GetObject(Id));
            }
        }
        #endregion
        #region Users

        public User Admin {
            get {
                // Looks up the admin id in the root XML with adm_xq; an empty string means none is
                // recorded here. If none is found, the owning domain's Admin is used, which
                // repeats the same search further up. The Domain != this check keeps a self-owned
                // domain from recursing into itself.
                if (_admin == null && Root != null) {
                    String _id = Root.XQuery(adm_xq);
                    if (_id.Length > 0)
                        _admin = GetUser(_id);
                }
                if (_admin == null && Domain != null && Domain != this)
                    _admin = Domain.Admin;
                return _admin;
            }
        }        
        #endregion        
        #region Structure :: Classes

        public override xmlElement Root {
            get {
                return Class == null ? null : Class.Root;
            }
            set {
                // The setter writes through to the root class, so it requires Class to be
                // non-null.
                Class.Root = value;
            }
        }

        /// <summary>
        /// Есть ли в этом объекте collectable- ссылки на другие объекты
        /// </summary>
        internal Boolean HasLinks {
            get {
                // True once the root XML holds at least one LINKS/LINK element; CreateView adds
                // such elements.
                return Class.Root != null && Class.Root.SelectSingleNode("LINKS/LINK") != null;
            }
        }

        /// <summary>
        /// Есть ли в этом объекте collectable- ссылки на другие объекты, отображаемые, в данный момент, 
        /// в дереве объектов - так как не указан атрибут Hide=True
        /// </summary>
        internal Boolean HasVisibleLinks {
            get {
                // A link counts as visible when Hide is absent or is anything but the exact string
                // 'True'. So Hide='true' in lower case still counts as visible.
                return Class.Root != null && Class.Root.SelectSingleNode("LINKS/LINK[not(@Hide) or @Hide!='True']") != null;
            }
        }

        [Browsable(false)]
        public ItemList ClassCategories {
            get {
                // Groups accessible classes by the first segment of their Category path. For
                // example, "Reports/Monthly" and "Reports/Daily" both go into one ItemCategory
                // named "Reports". Null or empty categories are skipped, and the grouping is
                // cached until a Reset clears it.
                if (_class_categories == null) {
                    Dictionary<string, ItemCategory> _temp_list = new Dictionary<String, ItemCategory>();

                    foreach (Item _item in new ItemList(AccesibleClasses))
                        if (_item != null && !String.IsNullOrEmpty(_item.Category)) {
                            String _key = _item.Category.Split('/')[0];
                            ItemCategory _content;
                            if (!_temp_list.TryGetValue(_key, out _content)) {
                                _content = new ItemCategory(_key, null, 0);
                                _temp_list.Add(_key, _content);
                            }
                            _content.Items.Add(_item);
                        }

                    _class_categories = new ItemList();
                    foreach (ItemCategory _item in _temp_list.Values)
                        _class_categories.Add(_item);
                }
                return _class_categories;
            }
        }

        [Browsable(false)]
        public ItemList DomainCategories {
            get {
                // Same grouping as ClassCategories, applied to the direct child domains by the
                // first segment of their Category.
                if (_domain_categories == null) {
                    Dictionary<string, ItemCategory> _temp_list = new Dictionary<String, ItemCategory>();

                    foreach (Item _item in new ItemList(Domains))
                        if (_item != null && !String.IsNullOrEmpty(_item.Category)) {
                            String _key = _item.Category.Split('/')[0];
                            ItemCategory _content;
                            if (!_temp_list.TryGetValue(_key, out _content)) {
                                _content = new ItemCategory(_key, null, 0);
                                _temp_list.Add(_key, _content);
                            }
                            _content.Items.Add(_item);
                        }
                    _domain_categories = new ItemList();
                    foreach (ItemCategory _item in _temp_list.Values)
                        _domain_categories.Add(_item);
                }
                return _domain_categories;
            }
        }

        internal virtual QUALENIXDomain RemoteDomain {
            get {
                // Null when RemoteItem is not a QUALENIXDomain; Class, State and the Domains build
                // depend on this value.
                return RemoteItem as QUALENIXDomain;
            }
        }

        public override Item Parent {
            get {
                // Always null here, so the parent overlay in ImageIndex is only drawn by a
                // subclass that overrides Parent.
                return null;
            }
        }

        #endregion
        #region Structure :: Class

        [Description("Корневой класс"), Category("Attributes"), Browsable(false)]
        public override Class Class {
            get {
                // Resolves the root class once through ItemFactory. When the item is disposed or
                // has no remote domain, it returns null without caching, so a later read tries
                // again.
                if (_class == null) {
                    if (IsDisposed || RemoteDomain == null)
                        return null;
                    _class = ItemFactory.getStorageItem(RemoteDomain.RootClass) as Class;
                }
                return _class;
            }
        }

        protected internal Boolean HasDomainsByThisType {
            get {
                // Compares exact runtime types, so a child whose class is derived from this one's
                // does not count. DomainUser uses this to choose a multi-user icon.
                foreach (Domain _dom in Domains)
                    if (_dom.GetType() == this.GetType())
                        return true;
                return false;
            }
        }

        #endregion

        #region Structure :: Classes

        [Browsable(false)]
        public override ItemList Classes {
            get {
                // Returns ItemList.Empty when no root class is available, so callers can enumerate
                // without a null check.
                return Class == null ? ItemList.Empty : Class.Classes;
            }
        }
        #endregion
        #region Structure :: Domains

        [Browsable(false)]
        public ItemList Solutions {
            get {
                // Builds a new list on each call, holding only direct children whose ItemType is
                // Solution.
                ItemList _result = new ItemList();
                foreach (Domain _domain in Domains)
                    if (_domain.ItemType == ItemType.Solution)
                        _result.Add(_domain);
                return _result;
            }
        }

        internal ItemList InheritingSolutions {
            get {
                // A child DomainSolution is included when its chain of owning domains, while it
                // passes only through DomainSolution or DomainDeveloper, reaches a
                // DomainDeveloper. Example: Developer > Solution A > Solution B; B's chain goes A
                // (solution, continue) and then Developer, so B is added. The search then recurses
                // into every child except organizations, and the list is unique by Id.
                ItemList _result = new ItemList(UniqueType.Id);

                using (new Progress(Domains.Count, Label))
                    foreach (Domain item in Domains) {
                        if (item is DomainSolution)
                            for (Domain _search_domain = item.Domain; _search_domain != null &&
                                (_search_domain is DomainDeveloper || _search_domain is DomainSolution); _search_domain = _search_domain.Domain) {
                                if (_search_domain is DomainDeveloper) {
                                    _result.Add(item);
                                    break;
                                }
                            }
                        if (!(item is DomainOrganization))
                            _result.AddRange(item.InheritingSolutions);
                    }
                return _result;
            }
        }

        [Browsable(false)]
        public override ItemList Domains {
            get {
                // Built once from the remote child list, which the using block disposes after
                // wrapping. A null remote list caches an empty ItemList, so the remote side is not
                // asked again until a Reset.
                if (_domains == null)
                    using (QUALENIXItemList items = RemoteDomain.Domains) {
                        _domains = new ItemList();
                        if (items != null)
                            lock (_domains)
                                foreach (QUALENIXDomain remoteDomain in items)
                                    _domains.Add(ItemFactory.getStorageItem(remoteDomain));
                    }
                return _domains;
            }
        }

        [Browsable(false)]
        public override ItemList AllClasses {
            get {
                // Collects, fresh on each call, the root classes, each class's recursive
                // AllClasses and every sub-domain's AllClasses. Each source list is locked while
                // it is read.
                ItemList _result = new ItemList();
                ItemList _classes_ = Classes;
                if (_classes_ != null)
                    lock (_classes_) {
                        _result.AddRange(_classes_);

                        foreach (Class _class in _classes_)
                            _result.AddRange(_class.AllClasses);
                    }

                ItemList _domains_ = Domains;
                if (_domains_ != null)
                    lock (_domains_)
                        foreach (Domain _domain in _domains_)
                            _result.AddRange(_domain.AllClasses);

                return _result;
            }
        }

        #endregion
        #region Structure :: Roles

        public override ItemList AllRoles {
            get {
                // Appends the roles of the owning domain, which in turn appends its own owner's
                // roles. Roles therefore accumulate upward to the top domain.
                ItemList _roles = base.AllRoles;
                if (Domain != null)
                    _roles.AddRange(Domain.AllRoles);
                return _roles;
            }
        }
        #endregion
        #region Behavior

        public override string DefaultView {
            get {
                return "WorkTableControl";
            }
        }

        public List<string> getUnloadedLinkPaths() {
            return unloadedLinks;
        }

        #endregion

        #region Other

        [Browsable(false)]
        public DomainState State {
            get {
                // Reports DomainState.None when there is no remote domain.
                return RemoteDomain == null ? DomainState.None : RemoteDomain.State;
            }
        }
        #endregion
        #endregion

        #region CONTENT
        public override Dir Dir { get { return Class == null ? null : Class.Dir; } }

        public override bool IsChanged { get { return Class.IsChanged; } }
        #endregion

        #region IMPLEMENT

        /// <summary>
        /// Тип домена
        /// </summary>
        [Editor("qualenix.AttributeEditors.DomainTypeEditor, qualenixLib", typeof(UITypeEditor))]
        public String Type {
            get {
                // The getter reads SubType once. The setter writes the "Type" attribute and
                // updates the cache, so later reads return the new value without asking the remote
                // item.
                return _type ?? (_type = RemoteItem.SubType);
            }
            set {
                SetAttrValue("Type", value);
                _type = value;
            }
        }

        [Browsable(false)]
        public override int ImageIndex {
            get {
                // Built once while _image_index is negative. The base image is the root class
                // icon, or the generic domain icon when there is none. A top-left overlay is blue
                // when the parent shares this host and red otherwise. The image is registered
                // under FullId.
                if (_image_index < 0)
                    using (ImageBuilder _builder = new ImageBuilder()) {
                        if (Class != null && Class.Icon != null)
                            _builder.AddImage(Class.Icon);
                        else _builder.AddImage(Icons.Domain);

                        if (Parent != null)
                            if (Parent.Host == Host)
                                _builder.AddImage(ixreTra.Properties.Resources.InBlue, JoinImageMode.TopLeft);
                            else _builder.AddImage(ixreTra.Properties.Resources.InRed, JoinImageMode.TopLeft);
                        _image_index = Images.GetImageIndex(FullId, _builder.Image);
                    }
                return _image_index;
            }
        }

        public override String Label {
            get {
                // Cached from the root class label, or from the base label when there is no class.
                // The setter writes to the same source and refreshes the cache.
                if (_label == null)
                    _label = Class == null ? base.Label : Class.Label;
                return _label;
            }
            set {
                if (Class == null)
                    base.Label = value;
                else
                    Class.Label = value;
                _label = value;
            }
        }

        public override xmlDocument XmlDoc {
            get {
                return Class.XmlDoc;
            }
            set {
                base.XmlDoc = value;
            }
        }

        /// <summary>
        /// Тип учетной записи пользователя в данном домене
        /// </summary>
        [DefaultValue(AccountType.Any)]
        public AccountType AccountType {
            get {
                // Stored as an attribute and read back as an enum, with AccountType.Any as the
                // declared default.
                return (AccountType)GetEnumAttrValue("AccountType", typeof(AccountType));
            }
            set {
                SetAttrValue("AccountType", value);
            }
        }
        #endregion

        #region INTERNAL
        internal ItemList Modules {
            get {
                // Looks only at direct children that are DomainModule. From each one it takes the
                // classes whose ClassInstance is non-null, keyed by FullId.
                if (_modules == null) {
                    _modules = new ItemList(UniqueType.FullId);
                    foreach (StructureItem _module in Domains)
                        if (_module is DomainModule)
                            foreach (Class _module_class in _module.Classes)
                                if (_module_class.ClassInstance != null)
                                    _modules.Add(_module_class);
                }
                return _modules;
            }
        }
        #endregion

        /// <summary>
        /// -1 means not yet computed; see IsSystem.
        /// </summary>
        private int _is_system = -1;

        public Domain(QUALENIXItem d, Item own) : base(d, own) {
        }
        public override ItemList FindItems(string id) {
            // Combines the base results, FindItem on this domain and a recursive FindItems on
            // every child domain.
            ItemList _result = base.FindItems(id);
            _result.Add(FindItem(id));
            foreach (StructureItem _item in Domains)
                _result.AddRange(_item.FindItems(id));
            return _result;
        }

        public ItemList FindById(string id, Boolean recursive) {
            ItemList _result = new ItemList();
            // Checks this domain first. With recursive set, it descends through every child
            // domain's FindById.
            _result.Add(FindItem(id));
            if (recursive)
                foreach (Domain d in Domains) {
                    _result.AddRange(d.FindById(id, recursive));
                }
            return _result;
        }

        public override Class FindClass(string path) {
            // A path equal to this domain's Id resolves to its root class; any other path goes to
            // the base lookup.
            return Id == path ? Class : base.FindClass(path);
        }

        public override QualenixItem CopyTo(QualenixItem dest, string[] files, DataCopyMode mode) {
            base.CopyTo(dest, files, mode);
            // When the Ids differ, the target is the domain with this Id under dest; otherwise
            // dest itself must be the target Domain.
            Domain _result = dest.Id != Id ? dest.FindDomain(Id) : dest as Domain;
            // A deep copy is used for solution, module and executable domains, or when the
            // destination part is the root or public part. Otherwise only the definition is
            // carried over.
            Boolean _deep_copy = this is DomainSolution || this is DomainModule || this is ExecutableDomain || dest.Part.ItemType == ItemType.RootPart || dest.Part.ItemType == ItemType.PublicPart;
            // создание исходного домена 
            if (_result == null) {
                // A deep copy creates the target from the full XML, and a shallow copy creates it
                // from the name only; both keep this domain's Type. Here dest must be a Domain, or
                // the call has no object to run on.
                _result = (dest as Domain).CreateDomain(_deep_copy ? XML : Name, Type);
                if (_result == null)
                    return null;
            }
            // передача файлов
            if (_deep_copy) {
                if (files != null)
                    foreach (string filename in files) {
                        // "class.ocl" stands for the root class definition and saves this domain's
                        // XML into the target class. Other names are copied on an exact match, or
                        // else the first file whose name starts with the given text, ignoring
                        // case, is copied. For example, "report" would copy "Report.xml".
                        if (filename == "class.ocl")
                            _result.Class.Save(XML);
                        else {
                            File _obj = Dir.Files[filename] as File;
                            if (_obj != null)
                                _obj.CopyTo(_result.Dir);
                            else foreach (File _file in Dir.Files)
                                    if (_file.Name.StartsWith(filename, StringComparison.OrdinalIgnoreCase)) {
                                        _file.CopyTo(_result.Dir);
                                        break;
                                    }
                        }
                    }
            }
            else if (files != null && files.Contains("class.ocl"))
                using (xmlDocument _xml = new xmlDocument(XML))
                    if (_xml.Root != null) {
                        // The ClassId is changed on a copy of the XML, and that copy is saved.
                        _xml.Root.SetAttribute("ClassId", _result.Id);
                        _result.Class.Save(_xml.Root.XML);
                    }
            return _result;
        }

        public Class CreateClass(String name) {
            // The new child class of the root class becomes NewSubItem. The cast yields null if
            // the created item is not a Class.
            NewSubItem = Class.CreateChildClass(name);
            return NewSubItem as Class;
        }

        internal Domain CreateOrganization(String name) {
            try {
                if (String.IsNullOrEmpty(name))
                    return null;
                QUALENIXDomain _result;
                // Uses the "BASE" creation type when the host has the BaseSupport flag, and
                // "ORGANIZATION" otherwise.
                String org_creation_mode = Host != null && (Host.AbilityExtension & QUALENIXHost.AbilityExtensionFlags.BaseSupport)==QUALENIXHost.AbilityExtensionFlags.BaseSupport ? "BASE" : "ORGANIZATION";
                _result = RemoteDomain.CreateDomain(name, org_creation_mode);
                if (_result == null)
                    throw new Exception(RemoteDomain.error);
                // Prefers the item built by ItemFactory and falls back to a plain
                // DomainOrganization. Reset then drops the cached Domains so the new child appears
                // on the next read.
                NewSubItem = ItemFactory.ForceItem(this, _result) ?? new DomainOrganization(_result, this);
                Reset();
                return NewSubItem as Domain;
            }
            catch (Exception e) {
                // Any failure, including a null remote result, is shown to the user and turns into
                // a null return.
                showException(e);
                return null;
            }
        }
  
        public Domain CreateDomain(String name) { 
            // An empty type string leaves the choice of kind to the remote CreateDomain.
            return CreateDomain(name, String.Empty);
        }
        public Domain CreateDomain(String name, String type ) {
            try {
                if (String.IsNullOrEmpty(name))
                    return null;
                QUALENIXDomain _result = RemoteDomain.CreateDomain(name, type);
                // Besides null, this overload also rejects a created domain whose Validate is
                // false. The remote error text becomes the exception message.
                if (_result == null || !_result.Validate)
                    throw new Exception(RemoteDomain.error);

                NewSubItem = ItemFactory.ForceItem(this, _result) ?? new Domain(_result, this);
                Reset();
                return NewSubItem as Domain;
            }
            catch (Exception e) {
                showException(e);
                return null;
            }
        }
        public Domain CreateSolution(String name) {
            try {
                if (String.IsNullOrEmpty(name))
                    return null;
                // Uses "WORKPLACE" when the host has WorkplaceSupport and "SOLUTION" otherwise.
                // The final cast returns null if the factory produced a type other than
                // DomainSolution.
                String sol_mode = Host != null && (Host.AbilityExtension & QUALENIXHost.AbilityExtensionFlags.WorkplaceSupport)==QUALENIXHost.AbilityExtensionFlags.WorkplaceSupport ? "WORKPLACE" : "SOLUTION";
                QUALENIXDomain _result = RemoteDomain.CreateDomain(name, sol_mode);
                if (_result == null)
                    throw new Exception(RemoteDomain.error);
                NewSubItem = ItemFactory.ForceItem(this, _result) ?? new DomainSolution(_result, this);
                Reset();
                return NewSubItem as DomainSolution;
            }
            catch (Exception e) {
                showException(e);
                return null;
            }
        }
        /// <summary>
        /// Shared by the executable and configuration creators: it turns a null remote result into
        /// an exception carrying the remote error.
        /// </summary>
        private QUALENIXDomain RemoteCreateDomain(String name, String type) {
            QUALENIXDomain _result = RemoteDomain.CreateDomain(name, type);
            if (_result == null)
                throw new Exception(RemoteDomain.error);
            return _result;
        }
        public Domain CreateExecutableDomain(String name) {
            // The name is checked before the try block, so an empty name returns null without
            // showing any error.
            if (String.IsNullOrEmpty(name))
                return null;
            try {
                QUALENIXDomain _result = RemoteCreateDomain(name, "EXECUTABLE");
                NewSubItem = ItemFactory.ForceItem(this, _result) ?? new ExecutableDomain(_result, this);
                Reset();
                return NewSubItem as ExecutableDomain;
            }
            catch (Exception e) {
                showException(e);
                return null;
            }
        }
        public Domain CreateConfiguration(String name) {
            if (String.IsNullOrEmpty(name))
                return null;
            try {
                QUALENIXDomain _result = RemoteCreateDomain(name, "CONFIGURATION");
                NewSubItem = ItemFactory.ForceItem(this, _result) ?? new DomainConfiguration(_result, this);
                Reset();
                return NewSubItem as DomainConfiguration;
            }
            catch (Exception e) {
                showException(e);
                return null;
            }
        }

        public override void Reset() {
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        public override void Reset(ResetDepth depth, ResetGoal goal) {
            // Order matters: the base item resets only itself, this domain then drops its own
            // caches, and only then are descendants collected. Because the cached child list is
            // cleared first, AllClasses rebuilds it from the remote side.
            base.Reset(ResetDepth.Self, goal);
            Reset(goal);

            switch (depth) {
                // Childs makes every descendant reset only itself. AllChilds passes the depth on,
                // so each descendant also walks its own subtree.
                case ResetDepth.Childs:
                    ItemList temp_list = new ItemList(AllClasses);
                    temp_list.AddRange(AllDomains);
                    temp_list.AddRange(AllRoles);
                    temp_list.AddRange(AllSolutions);
                    foreach (Item item in temp_list)
                        item.Reset(ResetDepth.Self, goal);
                    break;
                case ResetDepth.AllChilds:
                    temp_list = new ItemList(AllClasses);
                    temp_list.AddRange(AllDomains);
                    temp_list.AddRange(AllRoles);
                    temp_list.AddRange(AllSolutions);
                    foreach (Item item in temp_list)
                        item.Reset(depth, goal);
                    break;
            }
        }

        private void Reset(ResetGoal goal) {
            // The root class icon cache is cleared for every goal.
            if (Class != null)
                Class._icon = null;

            switch (goal) {
                // All and Childs differ only in whether _parent is cleared; Parent clears nothing
                // else.
                case ResetGoal.All:
                    if (_domains != null)
                        lock (_domains) {
                            _domains.Clear();
                            // Child domain items are removed from the list but not disposed here,
                            // unlike in Dispose.
                            _domains.Dispose();
                            _domains = null;
                        }
                    _modules = null;
                    _class_categories = null;
                    _domain_categories = null;
                    _parent = null;
                    break;
                case ResetGoal.Childs:
                    if (_domains != null)
                        lock (_domains) {
                            _domains.Clear();
                            _domains.Dispose();
                            _domains = null;
                        }
                    _modules = null;
                    _class_categories = null;
                    _domain_categories = null;
                    break;
                case ResetGoal.Parent:
                    _parent = null;
                    break;
            }
        }

        public override bool Save() {
            // A failed root class save returns false before any child is saved. Child save results
            // are ignored.
            if (!Class.Save())
                return false;
            foreach (Domain _domain in Domains)
                _domain.Save();
            Reset();
            FireOnChange();
            return true;
        }

        /// <summary>
        /// Найти класс, если он существует, - если не найден или не имеет доступа для наследования на данный домен, - создать новый класс, наследующий необходимый класс
        /// </summary>
        /// <param name="src_cls">Исходный класс</param>
        /// <param name="need_access">Необходимый уровень прав на использование класса</param>
        /// <returns> сам или созданный класс </returns>
        public Class ForceClass(Class src_cls, AccessLevel need_access) {
            // Delegates by the class Id; see the string overload.
            return ForceClass(src_cls.Id, need_access);
        }

        /// <summary>
        /// Найти класс, если он существует, - если не найден или не имеет доступа для наследования на данный домен, - создать новый класс, наследующий необходимый класс
        /// </summary>
        /// <param name="id">Идентификатор класса</param>
        /// <param name="need_access">Необходимый уровень прав на использование класса</param>
        /// <returns> сам или созданный класс </returns>
        public Class ForceClass(string id, AccessLevel need_access) {
            try {
                // First looks for the class with the needed access in this domain or its owners.
                Class _result = GetClass(id, need_access);
                if (_result == null) {
                    Class _parent_class = GetClass(id, true);
                    if (_parent_class == null)
                        throw new Exception("Не найден исходный класс для наследования!");

                    Domain _parent_domain = this;
                    // Walks up from this domain to the nearest organization, or to a domain where
                    // the user is admin, as the place to inherit the class into.
                    while (_parent_domain != null && !(_parent_domain is DomainOrganization) && _parent_domain.AccessLevel != AccessLevel.Admin)
                        _parent_domain = _parent_domain.Domain;
                    if (_parent_domain == null)
                        throw new Exception("Нет доступной базы для наследования класса!");

                    _parent_class.InheritTo(_parent_domain);
                }
                return _result;
            }
            catch (Exception e) {
                // Both "not found" cases become exceptions, which are shown to the user and turn
                // into a null return.
                showException(e);
                return null;
            }
        }

        public Class GetClass(string id, AccessLevel need_access) {
            Class _result = GetClass(id);
            // Falls back to the owning domain when the class is missing or its AccessLevel ranks
            // below need_access. At the top of the chain the result is null.
            if (_result == null || _result.AccessLevel < need_access)
                _result = Domain == null ? null : Domain.GetClass(id, need_access);
            return _result;
        }

        #region ROLE

        /// <summary>
        /// Compiled once per type. It yields the id of the first domain_admin under SECURITY, or an
        /// empty string when there is none.
        /// </summary>
        static readonly XQueryCompiled adm_xq = XQueryCompiled.CreateForXquery("string(SECURITY/domain_admin[1]/@id)");
        private static string GetRoleXPath(String roleId) {
            // Selects ROLE elements anywhere in the document that have a Role child whose link
            // attribute contains roleId as a substring.
            return "//ROLE[Role[contains(@link, '" + roleId + "')]]";
        }

        public void RemoveRole(Role role) {
            if (role == null || Class == null)
                return;
            String _xpath = GetRoleXPath(role.Id);
            // Removes every matching ROLE node and then saves the class.
            Class.Root.RemoveNodes(_xpath);
            Class.Save();
        }

        public void SetRoleAccess(Role role, AccessLevel acc) {
            if (role == null || Class == null)
                return;
            String _xpath = GetRoleXPath(role.Id);
            xmlElement _role = (xmlElement)Class.Root.SelectSingleNode(_xpath);
            if (_role == null)
                return;
            // Access is stored in attribute "A" as an integer, on the first matching node only;
            // GetRoleAccess casts it back.
            _role.SetAttribute("A", (Int32)acc);
            Class.Save();
        }

        public AccessLevel GetRoleAccess(Role role) {
            if (role == null || Class == null)
                return AccessLevel.None;
            String _xpath = GetRoleXPath(role.Id);
            xmlElement _role = (xmlElement)Class.Root.SelectSingleNode(_xpath);
            // AccessLevel.None stands for both "no such role entry" and "no role or class".
            return _role == null ? AccessLevel.None : (AccessLevel)_role.GetInt("A");
        }
        #endregion

        public override void Dispose() {
            // The IsDisposed guard makes repeated calls no-ops.
            if (IsDisposed)
                return;
            if (_class != null) {
                _class.Dispose();
                _class = null;
            }
            if (_class_categories != null) {
                _class_categories.Dispose();
                _class_categories = null;
            }
            if (_domain_categories != null) {
                _domain_categories.Dispose();
                _domain_categories = null;
            }
            if (_modules != null) {
                _modules.Dispose();
                _modules = null;
            }

            if (_domains != null)
                lock (_domains) {
                    // Unlike Reset, each child domain is disposed before the list itself is
                    // cleared and disposed.
                    foreach (Domain _item in _domains)
                        _item.Dispose();
                    _domains.Clear();
                    _domains.Dispose();
                    _domains = null;
                }
            base.Dispose();
        }

        public override bool Remove() {
            try {
                // A failed remote delete throws with the remote error text, which the catch block
                // shows.
                if (!RemoteDomain.Remove())
                    throw new Exception(RemoteDomain.error);

                // The owner is reset and notified before this item is disposed, so it rebuilds its
                // child list without this domain.
                if (Owner != null) {
                    Owner.Reset();
                    Owner.FireOnChange();
                }
                Dispose();
                return true;
            }
            catch (Exception e) {
                showException(e);
                return true;
            }
        }

        /// <summary>
        /// The first element of the object array passed to ServerEvent selects one of these values.
        /// </summary>
        enum DomainEventMode {
            None,
            Create,
            Delete,
            Update
        }

        internal Item CreateDeveloper( String name) {
            try {
                if (String.IsNullOrEmpty(name))
                    return null;
                QUALENIXDomain _result = RemoteDomain.CreateDomain(name, "DEVELOPER");
                if (_result == null)
                    throw new Exception(RemoteDomain.error);
                NewSubItem = ItemFactory.ForceItem(this, _result) ?? new DomainDeveloper(_result, this);
                // Fires a change on the new item, resets that item's owner and fires again,
                // instead of calling Reset on this domain.
                NewSubItem.FireOnChange();
                NewSubItem.Owner.Reset();
                NewSubItem.FireOnChange();
                return NewSubItem as Domain;
            }
            catch (Exception e) {
                showException(e);
                return null;
            }
        }

        internal Item CreateModule(String name) {
            try {
                if (String.IsNullOrEmpty(name))
                    return null;
                QUALENIXDomain _result = RemoteDomain.CreateDomain(name, "MODULE");
                if (_result == null)
                    throw new Exception(RemoteDomain.error);
                // Neither resets nor fires a change, so the cached Domains and Modules lists keep
                // their old content until a Reset.
                NewSubItem = ItemFactory.ForceItem(this, _result) ??  new DomainModule(_result, this);
                return NewSubItem;
            }
            catch (Exception e) {
                showException(e);
                return null;
            }
        }

        public Item CreateView(StructureItem source, AccessLevel accessLevel) {
            // Uses useSearch = true, so links to the source's owning classes also count as
            // existing.
            return CreateView(source, accessLevel, true);
        }

        internal Item CreateView(StructureItem source, AccessLevel accessLevel, Boolean useSearch) {
            if (source == null)
                return null;
            String _xpath = "LINK[@id='" + source.Id + "']";
            // Links live as LINK elements under the LINKS element of the root class XML.
            xmlElement _links = Class.Root.ForceElement("LINKS");
            if (_links == null)
                throw new Exception("links == null");
            xmlElement _view = _links.SelectElement(_xpath);

            // With useSearch, the owners of source are checked in turn while they are classes. For
            // example, if class C is owned by class B and a LINK for B exists, that link is the
            // match for C.
            if (_view == null && useSearch) {
                Item item = source;
                while (item != null && _view == null) {
                    // The walk stops at the first owner that is not a class, or once a link is found.
                    if (item.Owner.ItemType != ItemType.Class)
                        break;
                    item = item.Owner as Class;
                    if (item != null)
                        _view = _links.SelectElement("LINK[@id='" + item.Id + "']");
                }
            }
            if (_view != null) {
                // An existing link marked "removed" is restored by dropping the flag. A live link
                // throws an exception instead.
                if (_view.GetBool("removed"))
                    _view.RemoveAttribute("removed");
                else
                    throw new Exception("Cсылка на указанный элемент уже существует в домене '" + Label + "'.");
                Class.Save();
                Class.FireOnChange();
                Reset();
                FireOnChange();
                return source;
            }
            // ищем - есть ли родитель-база - в этом случае будет совпадение базы источника и этого домена == заняет меньше места в xml
            Boolean b_next = true;
            StorageDomain _base;
            // Walks this domain's chain of bases. b_next turns false as soon as one of them equals
            // source.Base, which also ends the loop.
            for (_base = Base; _base != null & b_next; b_next &= source.Base != _base, _base = _base.Base)
                ; ;

            // With a shared base, the short form prefix:id is stored; otherwise the source's full
            // path is stored.
            String _link = b_next ? source.FullPath : Types.getPrefix(source) + ":" + source.Id;
            _view = _links.CreateChildElement("LINK");
            if (_view != null) {
                _view.SetAttribute("link", _link);
                _view.SetAttribute("id", source.Id);
                _view.SetAttribute("Name", source.Name);
                _view.SetAttribute("Label", source.Label);
                // The access level is stored as an integer.
                _view.SetAttribute("Access", (int)accessLevel);
            }

            Class.Save();
            Class.FireOnChange();
            Reset();
            FireOnChange();
            return source;
        }

        protected override void ServerEvent(object mode) {
            // The mode argument is an object array whose first element is a DomainEventMode.
            switch ((DomainEventMode)((object[])mode)[0]) {
                case DomainEventMode.Create:
                    Reset();
                    Item _item;
                    // When this is the host's own domain, the host is notified instead of the
                    // domain.
                    if (this != Host.Domain)
                    {
                        _item = this;
                    }
                    else
                    {
                        _item = Host;
                    }
                    _item.FireOnChange();
                    break;
                case DomainEventMode.Delete:
                    // The owner is captured before Dispose so it can be notified after this item
                    // is released.
                    Item _owner = Owner;
                    if (_owner != null)
                        _owner.Reset();
                    Dispose();
                    if (_owner != null)
                        _owner.FireOnChange();
                    break;
                case DomainEventMode.Update:
                    FireOnChange();
                    break;
            }
            base.ServerEvent(mode);
        }

        public override Class GetClass(string path) {
            // A path that is a key of Classes resolves directly; otherwise the base lookup handles
            // it.
            return Classes.ContainsKey(path) ? Classes[path] as Class : base.GetClass(path);
        }
    }
}
