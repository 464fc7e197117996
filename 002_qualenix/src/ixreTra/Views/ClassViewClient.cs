/*
 * Presents a class as a link inside a domain. The view pairs an optional source class with a LINK
 * element under the domain root's LINKS node, and it stores label, access, hiding and removal as
 * attributes of that element. The source is either passed in or found lazily from the link's id
 * attributes. Most display and remote properties delegate to the source and fall back to error
 * colours and icons when it is missing. Setters create the link on demand and persist through
 * SaveDomain. Handlers hooked in InitEvents are released in Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using qualenix;
using talriZa;

namespace ixreTra.Views
{
    public class ClassViewClient: ClassView
    {
        /// <summary>
        /// Builds a view from an existing link element. The source is resolved lazily by the Source
        /// getter, which InitEvents already triggers through SourceClass.
        /// </summary>
        public ClassViewClient(xmlElement el, StructureItem owner)
        {
            _owner = owner;
            LinkRoot = el;
            InitEvents();
        }

        /// <summary>
        /// Builds a view for a known source. LinkRoot stays unset here; the owner's Classes getter
        /// attaches it, or SetLinkRoot does when a setting is written.
        /// </summary>
        public ClassViewClient(StructureItem src, StructureItem owner)
        {
            _source = src;
            _owner = owner;
            InitEvents();
        }

        /// <summary>
        /// Source-class events are hooked only if a source class is resolved at this moment.
        /// Dispose removes the same handlers, so the two lists must stay in step.
        /// </summary>
        private void InitEvents()
        {
            Domain.Changed += domain_Changed;
            if (SourceClass != null)
            {
                SourceClass.OnServerEvent += sourceClass_OnServerEvent;
                SourceClass.OnChangeClass += sourceClass_OnChangeClass;
                SourceClass.OnChangeData += sourceClass_OnChangeData;
                SourceClass.OnNewObject += sourceClass_OnNewObject;
                SourceClass.BeforeSave += sourceClass_BeforeSave;
                SourceClass.OnReload += sourceClass_OnReload;
            }
        }

        public override bool IsAdmin
        {
            get
            {
                // Without a source, admin rights follow the base's access level.
                if (Source == null)
                    return Base.AccessLevel == qualenix.AccessLevel.Admin;
                return Source.IsAdmin;
            }
        }

        public override string Label
        {
            get
            {
                // The label is cached once it is non-empty. An empty value is read again on each
                // call: from the link when one is attached, else from the source.
                if (string.IsNullOrEmpty(_label))
                    _label = (LinkRoot != null) ? LinkRoot.GetAttribute("Label") : Source.Label;

                return _label;
            }
            set
            {
                // Writing needs a link element, so one is created if absent before the attribute
                // is set and the domain is saved.
                SetLinkRoot(true);
                LinkRoot.SetAttribute("Label", value);
                _label = value;
                SaveDomain();
            }
        }
        public override QUALENIXItem RemoteItem
        {
            get
            {
                if(Source==null)
                    return base.RemoteItem;
                return Source.RemoteItem;
            }
            protected set
            {
                base.RemoteItem = value;
            }
        }
        
        public override bool Removed
        {
            get
            {
                // No link means the view was never marked removed. A disposed link counts as
                // removed.
                if (LinkRoot == null)
                    return false;
                if (LinkRoot.IsDisposed)
                    return true;

                return LinkRoot.GetBool("removed");
            }
            set
            {
                // Creates the link if needed, with the search flag off, so the removed flag can be
                // stored.
                SetLinkRoot(true, false);
                LinkRoot.SetAttribute("removed", value);
                SaveDomain();
            }
        }

        internal xmlElement LinkRoot
        {
            get { return _link_root; }
            set { _link_root = value; }
        }

        private Class SourceClass
        {
            get { return Source as Class; }
        }

        public override StructureItem Source
        {
            get
            {
                // Lookup runs only while no source is cached and a live link exists. A miss leaves
                // _source null, so the lookup is retried on the next call.
                if (_source == null && LinkRoot != null && !LinkRoot.IsDisposed)
                {
                    var xq = LinkRoot.XQuery(_id_xq);
                    // Longer values are cut to the 15 characters after the last "C:". For example,
                    // "X/C:ABCDEFGHIJKLMNO" gives "ABCDEFGHIJKLMNO".
                    if (xq.Length > 15)
                    {
                        int i = xq.LastIndexOf("C:");
                        if(i> -1)
                            xq = xq.Substring(i + 2, 15);
                    }

                    // Finds a C element with that id, nested either under another C or under a D
                    // whose t attribute is not ORGANIZATION, BASE, SOLUTION or WORKPLACE. Only the
                    // first hit is used, and only if it is a StructureItem.
                    ItemList found = Base.FindConfigItems("./(C//C, D[@t != 'ORGANIZATION' and @t != 'BASE' and @t != 'SOLUTION' and @t != 'WORKPLACE']//C)[@i='" + xq + "']");
                    if (found.Count > 0)
                        _source = found[0] as StructureItem;
                }
                return _source;
            }
        }
        public override qualenix.AccessLevel AccessLevel
        {
            get
            {
                // Reads the _source field directly, so an unresolved source falls through to the
                // admin check.
                if (_source != null)
                    return _source.AccessLevel;
                if (IsAdmin)
                    return qualenix.AccessLevel.Admin;
                return qualenix.AccessLevel.None;
            }
        }
        [DisplayName(@"Права доступа")]
        [Category(@"Безопасность")]
        public override qualenix.AccessLevel Access
        {
            get
            {
                var owner = Owner as ClassViewClient;
                // Without a live link, the view inherits its owner view's access, or None when the
                // owner is not a client view.
                if (LinkRoot == null || LinkRoot.IsDisposed)
                    return (owner == null) ? qualenix.AccessLevel.None : owner.Access;
                // The attribute is read as a number first. Zero or below is read again as an enum
                // name, so both numeric and named forms are accepted.
                var access = (int)(AccessLevel)LinkRoot.GetInt("Access");
                if (access <= 0)
                    access = (int)(qualenix.AccessLevel)LinkRoot.GetEnum("Access", typeof(qualenix.AccessLevel));
                    
                // A level below the owner's is raised by writing the owner's level through the
                // setter, which also saves the domain.
                if (owner != null && access < (int)owner.Access)
                    Access = owner.Access;
                
                return (qualenix.AccessLevel)access;
            }
            set
            {
                SetLinkRoot(true);
                // The numeric form is always stored.
                LinkRoot.SetAttribute("Access", (int)value);
                SaveDomain();
            }
        }

        [DisplayName(@"Скрывать")]
        public override bool Hide
        {
            // A view with no live link counts as hidden.
            get { return LinkRoot == null || LinkRoot.IsDisposed || LinkRoot.GetBool("Hide"); }
            set
            {
                SetLinkRoot(true);
                LinkRoot.SetAttribute("Hide", value);
                SaveDomain();
            }
        }

        public override Item Parent
        {
            get { return SourceClass; }
        }
        public override QUALENIXClass RemoteClass
        {
            get
            {
                 if(SourceClass==null)
                    return base.RemoteClass;
                 return SourceClass.RemoteClass;
            }
        }
        public override string Id
        {
            get
            {
                // The id is cached on first read, taken from the source or else extracted from the
                // link.
                if (_id == null)
                    _id = (Source != null) ? Source.Id : LinkRoot.extractId(); 
                return _id;
            }
        }
        public override Color ForeColor
        {
            get
            {
                // Red marks an unresolved source and gray marks a hidden view.
                if (Source == null)
                    return Color.Red;
                if (Hide)
                    return Color.Gray;
                return Source.ForeColor;
            }
        }
        public override ItemList Methods
        {
            get            {
                // The method list is built once and kept until Dispose. Without a source, only
                // Remove, HideLink and SetViewAccess from the base list are offered.
                if (_mt == null)
                {
                    _mt = new ItemList(UniqueType.Name);

                    if (Source == null)
                    {
                        var mt = base.Methods;
                        _mt.Add(mt["Remove"]);
                        _mt.Add(mt["HideLink"]);
                        _mt.Add(mt["SetViewAccess"]);
                    }
                    else
                    {
                        _mt.AddMethods(this, Source.Methods);
                    }
                }
                return _mt;
            }
        }
        public override int ImageIndex
        {
            get
            {
                // Shows the class icon with a small error overlay when the source is unresolved.
                if (Source == null)
                    return Images.GetImageIndex(Icons.Class, Icons.SmallError);
                return Source.ImageIndex;
            }
        }

        public override int ObjectCount
        {
            get
            {
                // Without a source the count is zero, and without a filter the source's total is
                // used. With a filter, the count index's count attributes are summed; text that
                // fails to parse yields zero.
                if (SourceClass == null)
                {
                    _object_count = 0;
                }
                else if (string.IsNullOrEmpty(Filter))
                    _object_count = SourceClass.ObjectCount;
                else
                    int.TryParse(SourceClass.GetIndex(XQMode.Count).XQuery("sum(//@count)"), out _object_count);
                return _object_count;
            }
        }

        public override ItemType ItemType
        {
            get { return ItemType.ClassView; }
        }
        public override string TypeLabel
        {
            get { return @"Ссылка"; }
        }
        public override string FullId
        {
            // For example, owner FullId "D1" and Id "ABC" give "D1/C:ABC".
            get { return Owner.FullId + "/C:" + Id; }
        }
        public override Item Owner
        {
            get
            {
                if (_owner == null)
                    return base.Owner;
                return _owner;
            }
        }
        public override ItemList AccesibleClasses
        {
            get
            {
                // Built once from Classes, keeping children whose Access is R or higher. Reset
                // with goal All and Dispose discard it, so it is rebuilt on the next read.
                if (_accesible_classes == null)
                {
                    _accesible_classes = new ItemList();
                    lock (_accesible_classes)
                    {
                        ItemList all = Classes;
                        if (all != null)
                        {
                            lock (all)
                            {
                                foreach (ClassViewClient cls in all)
                                {
                                    if (cls.Access >= AccessLevel.R)
                                        _accesible_classes.Add(cls);
                                }
                            }
                        }
                    }
                }
                return _accesible_classes;
            }
        }
        public override ItemList Classes
        {
            get
            {
                // Each call builds fresh child views for the source's classes, attaches the link
                // that matches each child's id, and registers every kept view with this item.
                if (Source != null)
                {
                    var items = new ItemList(UniqueType.FullId);
                    foreach (Class cls in Source.Classes)
                    {
                        var view = new ClassViewClient(cls, this);
                        var link = FindLink(view.Id);
                        var removed = false;
                        if (link != null)
                        {
                            // Children whose link is flagged removed are left out and not
                            // registered; they are disposed at once, which unhooks their event
                            // handlers.
                            removed = link.GetBool("removed");
                            view.LinkRoot = link;
                        }
                        if (!removed)
                        {
                            items.Add(view);
                            RegisterItem(view);
                        }
                        else
                            view.Dispose();
                    }
                    return items;
                }
                return ItemList.Empty;
            }
        }
        public override string getServerXML()
        {
            if (LinkRoot == null)
            {
                // Looks the link up without creating one. If there is still none, a minimal CLASS
                // element with the escaped name, the escaped label and the id is returned.
                SetLinkRoot();
                if (LinkRoot == null)
                    return "<CLASS Name='" + System.Security.SecurityElement.Escape(Name) + "' Label='" + System.Security.SecurityElement.Escape(Label) + "' ClassId='" + Id + "'></CLASS>";
            }
            String xml;
            var el_cls = LinkRoot.SelectElement("CLASS");
            // A CLASS child stored in the link is returned as is. Otherwise one is built from the
            // link's Name, Label and extracted id.
            if (el_cls != null)
                xml = el_cls.XML;
            else
            {
                var name = LinkRoot.GetAttribute("Name");
                var lbl = LinkRoot.GetAttribute("Label");
                var id = LinkRoot.extractId();
                xml = "<CLASS Name='" + System.Security.SecurityElement.Escape(name) + "' Label='" + System.Security.SecurityElement.Escape(lbl) + "' ClassId='" + id+ "'></CLASS>";
            }
            // An empty result throws, naming the view and appending the remote class error when
            // there is one.
            if (string.IsNullOrEmpty(xml))
            {
                var msg = "Ошибка при загрузке xml класса " + DisplayLabel;
                var err = RemoteClass.error;
                if (!string.IsNullOrEmpty(err))
                    msg += ": " + err;
                throw new Exception(msg);
            }
            return xml;
        }
        public override QualenixItem CopyTo(QualenixItem dest, string[] files, DataCopyMode mode)
        {
            return null;
        }
        public override string ToString()
        {
            // Non-admins see only the label. Admins see the label and access, plus the object
            // count when branding allows it, e.g. "Orders < R > (12)".
            if (Owner.Base.AccessLevel != qualenix.AccessLevel.Admin)
                return Label;
            if (!Host.Branding.ShowObjectCount)
                return Label + @" < " + Access;
            return Label + @" < " + Access + @" > (" + ObjectCount.ToString() + @")";
        }
        /// <summary>
        /// Saves the domain's class, which holds the links, then raises Saved, resets caches and
        /// fires the change event. It returns the save result.
        /// </summary>
        public bool SaveDomain()
        {
            var result = Domain.Class.Save();
            if (Saved != null)
                Saved(this);
            Reset();
            FireOnChange();
            return result;
        }
        public override bool Save()
        {
            // An unchanged view returns false without writing anything.
            if(!IsChanged)
                return false;
            // Creates the link if needed, then replaces its CLASS child with the cleared class
            // XML.
            if(LinkRoot==null)
                SetLinkRoot(true, false);
            if(Root!=null && LinkRoot!=null && !LinkRoot.IsDisposed)
            {
                var xml = ClearClassXml();
                LinkRoot.RemoveNodes("CLASS");
                xmlElement el_cls = new xmlDocument(xml).SelectElement("CLASS");
                LinkRoot.AppendChild(el_cls);
            }
            // After the domain is saved, _root is cleared and Root is read again to record its
            // hash. The same notifications as in SaveDomain follow.
            var result = Domain.Class.Save();
            _root = null;
            RootHash = Root.Hash128;
            if(Saved!=null)
                Saved(this);
            Reset();
            FireOnChange();
            return result;
        }
        /// <summary>
        /// Walks the class element depth first. For each element, it removes every LINK in the
        /// domain root whose id equals that element's i attribute, so links to nested classes go
        /// too.
        /// </summary>
        private void RemoveLink(xmlElement elem)
        {
            foreach(xmlElement e in elem.ChildElements)
                RemoveLink(e);
            var id = elem.GetAttribute("i");
            Domain.Root.RemoveNodes("LINKS/LINK[@id='" + id + "']");
        }
        public override bool Remove()
        {
            // Under another class view, the link is only flagged removed, which makes the owner's
            // Classes skip it. At top level, the link and links to the source class's nested
            // classes are deleted and the view is disposed. Both paths unregister from the owner
            // and save.
            if(Owner.ItemType == ItemType.ClassView)
                Removed = true;
            else
            {
                if (Source == null)
                {
                    // remove link without class
                    LinkRoot.Remove();
                }
                else
                {
                    // Copies the source config's C element with this id into its own document so
                    // its nested classes can be walked.
                    var cls = new xmlDocument(SourceClass.ConfigDoc.XQuery("//C[@i='" + Id + "']")).SelectElement("C[@i='" + Id + "']");
                    if (cls != null)
                        RemoveLink(cls);
                    LinkRoot.Remove();
                }
                Dispose();
            }
            Owner.UnregisterItem(this);
            return SaveDomain();
        }
        public override void Reset()
        {
            Reset(ResetDepth.Self, ResetGoal.All);
        }
        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            // Clears this view's own cache first. Childs then resets methods and child classes one
            // level deep with Self, while AllChilds passes the depth on recursively.
            Reset(goal);
            base.Reset(depth, goal);
            if (depth == ResetDepth.Childs)
            {
                var items = new ItemList(Methods);
                items.AddRange(Classes);
                foreach (var item in items)
                    item.Reset(ResetDepth.Self, goal);
            }
            else if (depth == ResetDepth.AllChilds)
            {
                var items = new ItemList(Methods);
                items.AddRange(Classes);
                foreach (var item in items)
                    item.Reset(depth, goal);
            }
        }
        private void Reset(ResetGoal goal)
        {
            // Only the All goal drops the accessible-class cache, and it does so under that list's
            // lock.
            if (goal == qualenix.ResetGoal.All && _accesible_classes != null)
            {
                lock (_accesible_classes)
                {
                    _accesible_classes.Clear();
                    _accesible_classes.Dispose();
                    _accesible_classes = null;
                }
            }
        }
        private void SetLinkRoot()
        {
           SetLinkRoot(false);
        }
        private void SetLinkRoot(bool createView)
        {
            SetLinkRoot(createView, true);
        }
        private void SetLinkRoot(bool createView, bool useSearch)
        {
            // When no link is found and createView is set, the domain creates a view for the
            // source class with the current access and search flag, and the lookup is repeated.
            LinkRoot = FindLink(Id);
            if (LinkRoot == null & createView)
            {
                Domain.CreateView(SourceClass, Access, useSearch); 
                LinkRoot = FindLink(Id);
            }
        }
        internal xmlElement FindLink(string _id)
        {
            // Matches only LINK elements directly under LINKS whose id attribute equals the given
            // value.
            return Domain.Root.SelectElement("LINKS/LINK[@id='" + _id + "']");
        }
        
        public override void Dispose()
        {
            // A second call returns at once. Cached lists are released under their locks, and
            // domain and source handlers are unhooked before the base disposes.
            if (IsDisposed) return;

            if (_mt != null)
            {
                _mt.Dispose();
                _mt = null;
            }
            if (_accesible_classes != null)
            {
                lock (_accesible_classes)
                {
                    _accesible_classes.Clear();
                    _accesible_classes.Dispose();
                    _accesible_classes = null;
                }
            }
            var domain = Domain;
            if (domain != null)
                domain.Changed -= domain_Changed;
            var src = SourceClass;
            if (src != null)
            {
                src.OnServerEvent -= sourceClass_OnServerEvent;
                src.OnChangeClass -= sourceClass_OnChangeClass;
                src.OnChangeData -= sourceClass_OnChangeData;
                src.OnNewObject -= sourceClass_OnNewObject;
                src.BeforeSave -= sourceClass_BeforeSave;
                src.OnReload -= sourceClass_OnReload;
            }
            base.Dispose();
        }

        #region Event handlers

        private void sourceClass_OnChangeClass(Class sender)
        {
            // A class change on the source reloads the class from the server, clears caches and
            // notifies listeners.
            ReloadClassFromServer();
            Reset();
            FireOnChange();
        }
        private void domain_Changed(Item sender)
        {
            // A domain change re-reads the link without creating one.
            SetLinkRoot();
        }
        private void sourceClass_OnReload(Class sender)
        {
            // Source events are re-raised with this view as sender; new-object events pass the
            // object itself.
            if (OnReload != null)
                OnReload(this);
        }
        private void sourceClass_BeforeSave(Class sender)
        {
            if (BeforeSave != null)
                BeforeSave(this);
        }
        private void sourceClass_OnNewObject(qualenix.Object sender)
        {
            if (OnNewObject != null)
                OnNewObject(sender);
        }
        private void sourceClass_OnChangeData(Class sender)
        {
            if (OnChangeData != null)
                OnChangeData(this);
        }
        void sourceClass_OnServerEvent(object mode)
        {
            // Server events are forwarded with the second flag set to true.
            ServerEvent(mode, true);
        }

        #endregion

        /// <summary>
        /// Listeners of these events receive the view rather than the source class.
        /// </summary>
        public event ClassEvent Saved;
        public event ClassEvent OnChangeData;
        public event ObjectEvent OnNewObject;
        public event ClassEvent BeforeSave;
        internal event ClassEvent OnReload;
        
        ItemList _mt;
        xmlElement _link_root;
        StructureItem _source;
        string _label;
        ItemList _accesible_classes;
        /// <summary>
        /// Selects as a string the first present attribute among _link, link, _cid, cid, _id and
        /// ClassId.
        /// </summary>
        static XQueryCompiled _id_xq = XQueryCompiled.CreateForSelect("string((@_link, @link, @_cid, @cid, @_id, @ClassId)[1])");

        public override Index GetIndex(string name, string pack, string xq, string user_mask)
        {
            // When the view's level-one index query differs from the source class's, the name gets
            // the domain id and a backslash prefix, e.g. "main" in domain "D1" becomes "D1\main",
            // so the view keeps its own index.
            string sc_xq = SourceClass.GetIndexXQuery(1);
            string my_xq = GetIndexXQuery(1);
            string full_name = (sc_xq != my_xq) ? (Domain.Id + "\\" + name) : name;
            return base.GetIndex(full_name, pack, xq, user_mask);
        }
    }
}
