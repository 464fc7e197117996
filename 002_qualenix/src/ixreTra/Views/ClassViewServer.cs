/*
 * A server-side class view that wraps a remote item and takes its source from the type class.
 * Settings are read from a LINK element found by id or cid anywhere under the domain's LINKS node.
 * Setters create the link when it is missing, skip the attribute write if it still cannot be
 * found, and then save the domain. Child views are built from the remote class's children. The
 * remote item's update event is hooked in the constructor and released in Dispose.
 */
using System.ComponentModel;
using System.Drawing;
using qualenix;
using talriZa;

namespace ixreTra.Views
{
    public class ClassViewServer : ClassView
    {
        private xmlElement _link_root;
        private QUALENIXItem _item;

        public override Color ForeColor
        {
            get
            {
                // Red marks a missing source and gray a hidden view; otherwise the base colour is
                // used.
                if (Source == null)
                    return Color.Red;
                if (Hide)
                    return Color.Gray;
                return base.ForeColor;
            }
        }
        public override QUALENIXItem RemoteItem
        {
            get { return _item; }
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
        public override StructureItem Source
        {
            get { return TypeClass; }
        }
        private Class SourceClass
        {
            get { return Source as Class; }
        }
        public override ItemType ItemType
        {
            get { return ItemType.ClassView; }
        }

        internal xmlElement LinkRoot
        {
            // Every read looks the link up again by Id.
            get { return FindLink(Id); }
            set { _link_root = value; }
        }
        [DisplayName(@"Скрывать")]
        public override bool Hide
        {
            get
            {
                // Without a live link, hiding follows the owner view, and an owner that is not a
                // class view counts as hidden.
                if (LinkRoot == null || LinkRoot.IsDisposed)
                {
                    var view = Owner as ClassView;
                    return view == null || view.Hide;
                }
                return LinkRoot.GetBool("Hide");
            }
            set
            {
                SetLinkRoot(true);
                var rt = LinkRoot;
                if (rt != null)
                    rt.SetAttribute("Hide", value);
                SaveDomain();
            }
        }
        public override bool Removed
        {
            get
            {
                // No link means not removed. A disposed link counts as removed.
                if (LinkRoot == null)
                    return false;
                if (LinkRoot.IsDisposed)
                    return true;

                return LinkRoot.GetBool("removed");
            }
            set
            {
                SetLinkRoot(true, false);
                if (LinkRoot != null)
                    LinkRoot.SetAttribute("removed", value);
                SaveDomain();
            }
        }
        [DisplayName(@"Права доступа")]
        [Category(@"Безопасность")]
        public override qualenix.AccessLevel Access
        {
            get
            {
                var owner = Owner as ClassViewServer;
                // Without a live link, the view inherits the owner's access. Attributes are
                // accepted as numbers or enum names, and a level below the owner's is raised
                // through the setter, which saves.
                if (LinkRoot == null || LinkRoot.IsDisposed)
                    return (owner==null) ? qualenix.AccessLevel.None : owner.Access;
                var access = (int)(AccessLevel)LinkRoot.GetInt("Access");
                if (access <= 0)
                    access = (int)(qualenix.AccessLevel)LinkRoot.GetEnum("Access", typeof(qualenix.AccessLevel));
                    
                if (owner != null && access < (int)owner.Access)
                    Access = owner.Access;
                
                return (qualenix.AccessLevel)access;
            }
            set
            {
                SetLinkRoot(true);
                if(LinkRoot!=null)
                    LinkRoot.SetAttribute("Access", (int)value);
                SaveDomain();
            }
        }

        public override ItemList Classes
        {
            get
            {
                var items = new ItemList(UniqueType.FullId);
                // Each call builds fresh child views from the remote class's children and attaches
                // each matching link. Children flagged removed are disposed and left out.
                var all = RemoteClass.Classes;
                if (all != null)
                {
                    foreach (QUALENIXItem cls in all)
                    {
                        var view = new ClassViewServer(cls, this);
                        var link = FindLink(view.Id);
                        var removed = false;
                        if (link != null)
                        {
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
                }
                return items;
            }
        }

        public ClassViewServer(QUALENIXItem item, Item owner)
        {
            _item = item;
            _owner = owner;
            // Only a non-null remote item is hooked and registered with the connection.
            if (_item != null)
            {
                _item.OnUpdate += OnRemoteEvent;
                Connection.RegisterItem(this);
            }
        }
        private void SetLinkRoot(bool createView)
        {
            SetLinkRoot(createView, true);
        }
        private void SetLinkRoot(bool createView, bool useSearch)
        {
            // When nothing is found and createView is set, a view is created for Source with the
            // current access, then the lookup is repeated.
            LinkRoot = FindLink(Id);
            if (LinkRoot == null & createView)
            {
                Domain.CreateView(Source, Access, useSearch); 
                LinkRoot = FindLink(Id);
            }
        }
        internal xmlElement FindLink(string _id)
        {
            // With no domain root there is nothing to search. The query matches a LINK at any
            // depth under LINKS by id or cid.
            if (Domain.Root == null)
                return null;
            return Domain.Root.SelectSingleNode("LINKS//LINK[@id='" + _id + "' or @cid='" + _id + "']") as xmlElement;
        }
        public bool SaveDomain()
        {
            // Unlike the client view, saving here raises no Saved event.
            var result = Domain.Class.Save();
            Reset();
            FireOnChange();
            return result;
        }
        public override string ToString()
        {
            // Non-admins see the label only. Admins also see the access, and the object count when
            // branding shows it.
            if (Owner.Base.AccessLevel != qualenix.AccessLevel.Admin)
                return Label;
            if (!Host.Branding.ShowObjectCount)
                return Label + @" < " + Access;
            return Label + @" < " + Access + @" > (" + ObjectCount.ToString() + @")";
        }
        public override void Dispose()
        {
            if (_item != null)
            {
                // Unhooks the update handler added in the constructor.
                _item.OnUpdate -= OnRemoteEvent;
            }
            base.Dispose();
        }
    }
}
