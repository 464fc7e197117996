/*
 * Shows a domain through a link element held by its owner. The source item is found lazily by the
 * link's id, searching the base and then each further base in turn. Most display properties
 * delegate to the source, with an error colour and icon when it is missing. Child domains come
 * from the remote domain and are cached until Dispose. Removing the view deletes its link, drops
 * an emptied LINKS node and saves the owner.
 */
using System.ComponentModel;
using System.Drawing;
using qualenix;
using talriZa;
using ixreTra.Views;

namespace ixreTra.Views
{
    public class DomainView : DomainSolution
    {
        StructureItem _source;
        xmlElement LinkRoot;
        ItemList _domains;
        /// <summary>
        /// Selects as a string the first present attribute among _link, link, _cid, cid, _id and
        /// ClassId.
        /// </summary>
        static XQueryCompiled _id_xq = XQueryCompiled.CreateForSelect("string((@_link, @link, @_cid, @cid, @_id, @ClassId)[1])");

        public override int SortIndex
        {
            get
            {
               // Without a source the sort index is zero.
               if(Source == null)
                    return 0;
                return Source.SortIndex;            
            }
        }
        public override Color ForeColor
        {
            get
            {
                if (Source == null)
                    return Color.Red;
                return Source.ForeColor;
            }
        }
        public override Class Class
        {
            get
            {
                if (Source != null)
                    return Source.Class;
                // Without a source, the class is looked up from the base by the link's id.
                var cls = ((Item)Base).FindClass(LinkRoot.XQuery(_id_xq));
                if (cls != null)
                    return cls.Class;
                return null;
            }
        }
        public override string Label
        {
            get
            {
                if (Source != null)
                    return Source.Label;
                // A link with no attributes yields an empty label. The setter only forwards the
                // label to a resolved source.
                if(LinkRoot!=null && LinkRoot.Attributes.Count>0)
                    return LinkRoot.GetAttribute("Label");
                return string.Empty;
            }
            set
            {
                if (Source != null)
                    Source.Label = value;
            }
        }

        public override ItemList Classes
        {
            get
            {
                if (Source == null)
                    return ItemList.Empty;
                return Source.Classes; 
            }
        }
        public override int ImageIndex
        {
            get
            {
                if (Source == null)
                    return Images.GetImageIndex(Icons.Component, Icons.SmallError);
                return Source.ImageIndex;
            }
        }
        public override string Category
        {
            get
            {
                return Source == null ? base.Category : Source.Category;
            }
            set
            {
                base.Category = value;
            }
        }
        public override ItemType ItemType
        {
            get { return ItemType.DomainView; }
        }

        public override string Id
        {
            get
            {
                if (_id == null)
                    _id = (Source != null) ? Source.Id : LinkRoot.extractId();
                return _id;
            }
        }
        public StructureItem Source
        {
            get
            {
                // Walks from Base through each domain's own Base until the link's id resolves to a
                // StructureItem. A miss leaves _source null, so the walk repeats on the next call.
                if (_source == null)
                {
                    StorageDomain d = Base;
                 for (d = Base; d != null && _source == null; d = d.Base)
                    _source = d.FindItem(LinkRoot.XQuery(_id_xq)) as StructureItem;
                }
                return _source;
            }
        }
        internal override QUALENIXDomain RemoteDomain
        {
            get
            {
                if (Source == null)
                    return null;
                return Source.RemoteItem as QUALENIXDomain;
            }
        }
        public override ItemList Domains
        {
            get
            {
                // Built once by wrapping each remote child domain through ItemFactory. The remote
                // list is disposed by the using block after the copy.
                if (_domains == null)
                {
                    _domains = new ItemList();
                    if(RemoteDomain!=null)
                    {
                        using(var remotes=RemoteDomain.Domains)
                        {
                            if (remotes != null)
                            {
                                lock (_domains)
                                {
                                    foreach (QUALENIXDomain dom in remotes)
                                        _domains.Add(ItemFactory.getStorageItem(dom));
                                }
                            }
                        }
                    }
                }

                return _domains;
            }
        }
        public override bool IsVisible
        {
            get
            {

                // Admins always see the view. Others see it only inside a WorkPart, and only when
                // it has visible links or any child domain is visible.
                if (AccessLevel == AccessLevel.Admin)
                    return true;
                var p = Part;
                if (p != null && p.ItemType == ItemType.WorkPart)
                {
                    if (HasVisibleLinks)
                        return true;
                    foreach (Domain d in Domains)
                    {
                        if (d.IsVisible)
                            return true;
                    }
                }

                return false;
            }
        }

        public override ItemList AccesibleClasses
        {
            get
            {
                return Source.AccesibleClasses;
            }
        }

        /// <summary>
        /// Passes nulls to the base, then sets RemoteItem from RemoteDomain. That resolves the
        /// source through the link, so LinkRoot must be assigned first.
        /// </summary>
        public DomainView(xmlElement el, StructureItem owner): base(null, null)
        {
            LinkRoot = el;
            _owner = owner;
            RemoteItem = RemoteDomain;
        }
        /// <summary>
        /// Hands the source's remote domain and the owner to the base.
        /// </summary>
        public DomainView(StructureItem src, StructureItem owner): base(src.RemoteItem as QUALENIXDomain, owner)
        {
            _source = src;
        }

        public override string ToString()
        {
            if (Source == null)
                return Label;
            // Shows the source label followed by its domain and host labels, e.g. "Sales
            // (Main/Server1)".
            return Source.Label + @" (" + Source.Domain.Label + @"/" + Source.Host.Label + ")";
        }

        public override bool Save()
        {
            return base.Save();
        }
        public override bool Remove()
        {
            // Deletes the link, removes the LINKS node once it is empty, saves the owner and
            // notifies both owner and view. It always returns true.
            LinkRoot.Remove();
            var links = Owner.Root.SelectElement("LINKS");
            if (links != null && !links.HasChildNodes)
                links.Remove();
            Owner.Save();
            Owner.FireOnChange();
            Reset();
            FireOnChange();
            return true;
        }
        public override void Dispose()
        {
            // Releases the cached child domains under their lock before the base disposes.
            if (_domains != null)
            {
                lock (_domains)
                {
                    _domains.Clear();
                    _domains.Dispose();
                    _domains = null;
                }
            }
            base.Dispose();
        }
    }
}
