/*
 * Base node of an owner-linked item tree. Its attributes live in an XML element, and its identity
 * may come from a remote counterpart. Typed getters and setters read and write strings on Root.
 * Name, Label, FullId and similar values are resolved lazily from the remote item or the XML and
 * cached in fields, some of which Reset clears. Path lookups go through a per-item FindMap cache
 * and a weak-reference registry, then up the owner chain to the first item with a remote
 * counterpart. Named methods are found through the owner chain and run by RunMethod with an access
 * check; change events are debounced by a UI timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using talriZa;
using qualenix;
using Wintellect.PowerCollections;
using Timer = System.Windows.Forms.Timer;

namespace qualenix
{
    /// <summary>
    /// Subclasses supply most real behaviour by overriding the virtual members; this base class
    /// provides the attribute store, path resolution, method dispatch and cache handling they
    /// share.
    /// </summary>
    public class Item : IDisposable, IItem, IComparable, IUpdatable
    {
        /// <summary>
        /// Raised by BeginUpdate and lowered by EndUpdate(bool), with Interlocked in both places;
        /// Counter exposes the current value.
        /// </summary>
        protected internal Int32 upd_level;

        /// <summary>
        /// Reset with goal All or Childs sets this to null and Dispose releases it. The Childs
        /// getter of this class returns ItemList.Empty without reading the field.
        /// </summary>
        protected ItemList _childs;

        /// <summary>
        /// Reference count that is changed and read only through Interlocked, so AddUse, RemoveUse
        /// and GetUseCount can be called from several threads.
        /// </summary>
        Int32 _use_count;

        /// <summary>
        /// Undefined means "not resolved yet": the AccessLevel getter computes and stores a value,
        /// and Reset with goal All or Access puts Undefined back.
        /// </summary>
        protected volatile AccessLevel _access_level = AccessLevel.Undefined;

        /// <summary>
        /// Filled on first read of Class from the owner chain.
        /// </summary>
        internal Class _class;

        /// <summary>
        /// Reset sets this back to -1.
        /// </summary>
        protected internal volatile int _image_index = -1;

        /// <summary>
        /// Set by the constructor; Connection, Host, Domain, Class, FullId and Methods all walk
        /// upward through it.
        /// </summary>
        protected internal Item _owner;

        /// <summary>
        /// Parent returns this field; in this class only Reset assigns it, and then only to null.
        /// </summary>
        protected Item _parent;

        /// <summary>
        /// Cache behind Base; nothing in this class clears it once it is set.
        /// </summary>
        StorageDomain _base;

        /// <summary>
        /// XML element that stores this item's attributes. Root hides it after Dispose, but Name
        /// and Label read the field directly.
        /// </summary>
        protected xmlElement _root;

        internal String _label;

        private String _full_id;

        internal String _display_label;

        private String _rest_api;

        /// <summary>
        /// Maps a requested path to the FullId of the item it resolved to. An empty string records
        /// a known miss so FindItem can answer null without asking the remote side again.
        /// </summary>
        protected ConcurrentDictionary<String, String> _find_map;
        private ConcurrentDictionary<String, WeakReference> _item_map;
        protected static Set<string> ExcludeKeyList = new Set<string>(new[] { "Label", "ParentSrc" });

        protected ItemList _methods;

        protected Color _fore_color = Color.Transparent;

        /// <summary>
        /// Cleared only by the finalizer so Dispose can tell it was not called directly and skip
        /// GC.SuppressFinalize.
        /// </summary>
        private Boolean _isDirectCall = true;

        /// <summary>
        /// Set at the start of Dispose and read by IsDisposed; volatile so a write on one thread is
        /// seen by readers on others.
        /// </summary>
        private volatile Boolean _isDisposed;

        public Item NewSubItem;

        protected object _events;

        private QUALENIXItem _remoteItem;

        /// <summary>
        /// Created on the first FireOnChange that has subscribers and restarted on each later call,
        /// so a burst of calls yields a single Changed event.
        /// </summary>
        Timer change_timer;

        /// <summary>
        /// Счетчик изменений объекта
        /// </summary>
        [Browsable(false)]
        public Int32 Counter
        {
            get
            {
                // Stays above zero while BeginUpdate calls outnumber EndUpdate(bool) calls.
                return upd_level;
            }
        }

        internal void RegisterItem(Item item)
        {
            if (item == null)
            {
                return;
            }

            // The scheme is stripped so the key has the same form TryGetItem produces from a
            // lookup path.
            var fullID = item.FullId;
            var key = fullID.Replace("qualenix://", "");
            // GetOrAdd keeps the first entry for a key; registering a second item with the same
            // FullId leaves the old reference in place. ReplaceRegItem overwrites it instead.
            ItemMap.GetOrAdd(key, new WeakReference(item));
        }

        internal void ReplaceRegItem(Item item)
        {
            if (item == null)
            {
                return;
            }
            // Keyed by FullId as returned, which the base getter already returns without the
            // scheme; the update delegate always stores a new reference to the given item.
            ItemMap.AddOrUpdate(item.FullId, new WeakReference(item), (key, value) => new WeakReference(item));
        }

        internal void UnregisterItem(Item item)
        {
            if (item == null)
            {
                return;
            }

            // Keys are not recomputed from the item, so every entry is scanned. Entries that point
            // to this item or whose target has been collected are removed. ConcurrentDictionary
            // allows TryRemove while it is being enumerated.
            foreach (KeyValuePair<string, WeakReference> kv in ItemMap)
            {
                Item cachedItem = kv.Value.Target as Item;
                if (cachedItem == null || cachedItem == item)
                {
                    WeakReference oldRef;

                    ItemMap.TryRemove(kv.Key, out oldRef);
                }
            }
        }

        [Browsable(false)]
        public Int32 RegisteredCount
        {
            get
            {
                // Counts dead weak references too, until UnregisterItem purges them.
                return ItemMap.Count;
            }
        }

        /// <summary>
        /// The registered items that are still alive.
        /// </summary>
        internal IEnumerable<Item> RegisteredItems
        {
            get
            {
                // Lazy iterator; each target is read once, so an item collected mid-enumeration is
                // skipped instead of being yielded as null.
                foreach (KeyValuePair<string, WeakReference> kv in ItemMap)
                {
                    Item item = kv.Value.Target as Item;
                    if (item != null)
                        yield return item;
                }
            }
        }

        internal Boolean TryGetItem(String key, out Item item)
        {
            item = null;

            string key2 = key.Replace("qualenix://", String.Empty);

            WeakReference value;
            if (ItemMap.TryGetValue(key2, out value))
            {
                item = value.Target as Item;
            }

            // False both when the key is absent and when its entry's target has already been
            // collected.
            return item != null;
        }

        [Browsable(false)]
        public virtual ItemList Childs
        {
            get
            {
                return ItemList.Empty;
            }
        }

        public Int32 AddUse()
        {
            // Returns the count after the increment, so the first AddUse on a fresh item returns
            // 1.
            return Interlocked.Increment(ref _use_count);
        }

        public Int32 RemoveUse()
        {
            return Interlocked.Decrement(ref _use_count);
        }

        public Int32 GetUseCount()
        {
            // Adding zero through Interlocked gives an atomic read of the current count.
            return Interlocked.Add(ref _use_count, 0);
        }

        public Boolean IsUsed()
        {
            return GetUseCount() > 0;
        }

        [Browsable(false)]
        public virtual AccessLevel AccessLevel
        {
            get
            {
                // Order of resolution: the remote item's Access if there is a remote item,
                // otherwise the owner's level, otherwise None. The result is cached until Reset.
                if (_access_level == AccessLevel.Undefined)
                {
                    if (RemoteItem != null)
                    {
                        _access_level = RemoteItem.Access;
                    }
                    else if (Owner != null && !(Owner is Connection))
                    {
                        _access_level = Owner.AccessLevel;
                    }
                    else
                    {
                        _access_level = AccessLevel.None;
                    }
                }
                return _access_level;
            }
        }

        [Browsable(false)]
        public virtual Connection Connection
        {
            get
            {
                Connection r = this as Connection;
                // Walks up the owners until a Connection is reached. An item with no owner falls
                // back to ItemFactory.Connection, but a Connection with no owner returns itself.
                if (!(this is Connection))
                {
                    if (_owner == null)
                    {
                        return ItemFactory.Connection;
                    }
                    r = Owner.Connection;
                }
                return r;
            }
        }

        [Browsable(false)]
        public virtual Host Host
        {
            get
            {
                Host r = this as Host;
                // Returns the nearest Host, which is this item when it is a Host, or null when the
                // chain ends without one.
                if (!(this is Host))
                {
                    if (_owner == null)
                    {
                        return null;
                    }
                    r = Owner.Host;
                }
                return r;
            }
        }

        [Browsable(false)]
        public virtual Domain Domain
        {
            get
            {
                // Only strict ancestors count: a Domain item reports the Domain above it, not
                // itself.
                if (Owner == null)
                    return null;

                Domain d = Owner as Domain;
                if (d == null)
                {
                    // If the owner's nearest Domain is this very item, null is returned so an item
                    // is never reported as its own Domain.
                    if (Owner.Domain == this)
                        return null;

                    d = Owner.Domain;
                }
                return d;
            }
        }

        [Browsable(false)]
        public virtual Class Class
        {
            get
            {
                if (_class == null)
                {
                    // The nearest Class ancestor is cached on first use, or, for a file or
                    // folder, the class of the host reached first (its root domain's). No
                    // Reset goal clears _class, so moving an item under another class keeps the
                    // old value.
                    for (Item t = Owner; t != null; t = t.Owner)
                    {
                        if (t is Class || (t is Host && this is File))
                        {
                            _class = t as Class ?? t.Class;
                            break;
                        }
                    }
                }
                return _class;
            }
        }

        [Browsable(true), Category("Системные"), DisplayName("Родитель"), ReadOnly(false)]
        public virtual Item Parent
        {
            get
            {
                // Null unless a subclass sets _parent; Reset with goal All or Parent clears it.
                return _parent;
            }
        }

        /// <summary>
        /// Родитель
        /// </summary>
        [DisplayName("Предок"), ReadOnly(true), Category("Системные"), Browsable(false)]
        public virtual Item Owner
        {
            get
            {
                return _owner;
            }
        }

        [Browsable(false)]
        public virtual Int32 ImageIndex
        {
            get
            {
                // Fixed generic icon; subclasses override it to show their own.
                return Images.GetImageIndex(Icons.Qualenix);
            }
        }

        [Browsable(false)]
        public virtual Int32 SortIndex
        {
            get
            {
                // Same sort weight for every base item; subclasses override it to group kinds of
                // item.
                return 1;
            }
        }

        [Browsable(false)]
        public virtual xmlElement Root
        {
            get
            {
                // After Dispose the element is hidden, so every attribute read falls back to its
                // default and every write is dropped.
                if (IsDisposed)
                    return null;

                return _root;
            }
            set
            {
                _root = value;
            }
        }

        /// <summary>
        /// Значение атрибута по имени
        /// </summary>
        /// <param name="key">Имя атрибута</param>
        /// <returns></returns>
        public string GetAttrValue(string key)
        {
            // An empty string is the default, so a missing attribute and an empty one look the
            // same to callers.
            return GetAttrValue(key, String.Empty);
        }

        /// <summary>
        /// Значение атрибута по имени с умалчиваемым результатом
        /// </summary>
        /// <param name="key">Имя атрибута</param>
        /// <param name="def">Значение по умалчиванию</param>
        /// <returns></returns>
        protected internal virtual string GetAttrValue(string key, string def)
        {
            // Checks run in this order: disposed gives def, empty key gives the empty string (not
            // def), no root gives def, and an empty attribute value also gives def. For example,
            // with Hint="" the call GetAttrValue("Hint", "x") returns "x".
            if (IsDisposed)
                return def;

            if (String.IsNullOrEmpty(key))
                return String.Empty;

            if (Root == null)
                return def;

            var value = Root.GetAttribute(key);
            if (String.IsNullOrEmpty(value))
            {
                value = def;
            }
            return value;
        }

        protected internal int GetEnumAttrValue(string p, Type type)
        {
            // Zero is the default when the attribute is missing or does not parse.
            return this.GetEnumAttrValue(p, type, 0);
        }

        protected internal int GetEnumAttrValue(string p, Type type, int def)
        {
            string old = GetAttrValue(p);
            // Parsing of the raw string is left to Utils.GetEnumValue, which also receives the
            // fallback.
            return Utils.GetEnumValue(old, type, def);
        }

        protected internal bool GetBoolAttrValue(string p)
        {
            // A missing or unparsable attribute reads as false.
            return GetBoolAttrValue(p, false);
        }

        protected internal bool GetBoolAttrValue(string p, bool def)
        {
            var old = GetAttrValue(p);
            Boolean _value;
            // Boolean.TryParse accepts "true" or "false" in any letter case; values such as "1" or
            // "yes" fail and give def.
            if (Boolean.TryParse(old, out _value))
                return _value;
            return def;
        }

        protected internal int GetIntAttrValue(string p)
        {
            return this.GetIntAttrValue(p, 0);
        }

        protected internal int GetIntAttrValue(string p, int def)
        {
            var old = GetAttrValue(p);
            Int32 _value;
            // Int32.TryParse uses the current culture and integer styles, so "12.5" or an empty
            // value returns def.
            if (Int32.TryParse(old, out _value))
                return _value;
            return def;
        }

        protected internal float GetFloatAttrValue(string p)
        {
            return GetFloatAttrValue(p, 0);
        }

        protected internal float GetFloatAttrValue(string p, float def)
        {
            var old = GetAttrValue(p);
            // Single.TryParse follows the thread's current culture, so whether "1.5" parses
            // depends on that culture's decimal separator; a failure gives def.
            Single _value;
            if (Single.TryParse(old, out _value))
                return _value;
            return def;
        }

        protected internal DateTime GetDateTimeAttrValue(string key)
        {
            var v = GetAttrValue(key);
            DateTime d;
            // DateTime.MinValue marks a missing or unparsable date, since this overload has no
            // default parameter.
            if (!DateTime.TryParse(v, out d))
                d = DateTime.MinValue;
            return d;
        }

        /// <summary>
        /// Virtual items hold no links and return null. Otherwise the key is looked up on this
        /// item's XML as a child element or attribute. Failing that, the Parent chain is searched,
        /// then the Owner chain, except that a ClassItem does not consult its owner. The
        /// self-reference checks stop a parent or owner that points back to this item.
        /// </summary>
        protected virtual Item GetItemAttrValue(String key)
        {
            if (IsVirtual)
                return null;

            Item item = null;
            if( Root != null ) {
                item = FindItem(Root, key);
            }

            if (item == null)
            {
                if (Parent != null && Parent != this)
                {
                    item = Parent.GetItemAttrValue(key);
                }
                if (item == null && !(this is ClassItem))
                {
                    if (this.Owner != null && Owner != this)
                    {
                        item = this.Owner.GetItemAttrValue(key);
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Virtual items ignore writes. A ClassItem without XML gets its root created first. A null
        /// or empty value removes both the attribute and any child elements named key, so writing
        /// "" unsets the value rather than storing an empty attribute.
        /// </summary>
        protected internal virtual void SetAttrValue(String key, String value)
        {
            if (IsDisposed)
                return;

            if (!IsVirtual)
            {
                var cls = this as ClassItem;
                if (Root == null && cls != null)
                    cls.CreateRoot();

                if (Root == null)
                    return;

                if (String.IsNullOrEmpty(value))
                {
                    Root.RemoveAttribute(key);
                    Root.RemoveNodes(key);
                    return;
                }

                Root.SetAttribute(key, value);
            }
        }

        protected virtual String additionToString()
        {
            return String.Empty;
        }

        public override string ToString()
        {
            // Subclasses add detail through additionToString without overriding ToString itself.
            return Label + additionToString();
        }

        /// <summary>
        /// Called only when the argument's static type is not string; string arguments bind to the
        /// overload above. Arrays become indexed child elements, items become relative ids, and
        /// other values become strings. A null value is ignored and leaves the attribute as it was.
        /// </summary>
        protected internal void SetAttrValue(string key, object value)
        {
            if (IsVirtual || value == null)
                return;

            if (value is Array)
            {
                SetAttrArray(key, value as Array);
            }
            else if (value is Item)
            {
                SetItemAttrValue(key, value as Item);
            }
            else
            {
                SetAttrValue(key, Utils.ObjectToString(value));
            }

            // Reset with goal All drops the cached label, display label, find map and access
            // level, so the next reads reflect the new attribute.
            Reset();
        }

        protected void SetItemAttrValue(String key, Item item)
        {
            // A null item writes an empty string, which removes the attribute through the string
            // overload.
            String value = item == null ? String.Empty : GetRelativeId(item);
            SetAttrValue(key, value);
        }

        /// <summary>
        /// Полный Id или  относительный Id
        /// </summary>
        public virtual string GetRelativeId(Item item)
        {
            // Strips from the target's FullId any ancestor path of this item. Example: this
            // "H:a/D:b/C:c" and target "H:a/D:b/C:d/O:e". The first pass tries "H:a/D:b/C:c/" and
            // finds no match; the second removes "H:a/D:b/", leaving "C:d/O:e"; then cur is "H:a",
            // has no slash, and the loop ends. A target with no shared ancestor keeps its full id.
            if (item == null)
                return FullId;

            String ret = item.FullId;
            String cur = this.FullId;
            var idx = cur.LastIndexOf('/');
            while (idx > -1)
            {
                ret = ret.Replace(cur + "/", String.Empty);
                cur = cur.Substring(0, idx);
                idx = cur.LastIndexOf('/');
            }
            return ret;
        }

        protected void SetAttrArray(String key, Array values)
        {
            // The key "ATTR" is never written as an array, nor is an empty key; virtual items and
            // items without XML are skipped too.
            if (IsVirtual || String.IsNullOrEmpty(key) || key == "ATTR")
                return;

            if (Root == null)
                return;

            Int32 counter = 0;
            foreach (object rec in values)
            {
                counter = counter + 1;
                // Elements are addressed by position, key[1], key[2] and so on, with the counter
                // starting at 1.
                string elementName = key + "[" + counter.ToString() + "]";
                xmlElement oldElement = Root.SelectElement(elementName);
                // An existing element at that position is reused, so properties that are now null
                // keep their old attribute values.
                if (oldElement == null)
                {
                    oldElement = Root.CreateChildElement(key);
                    // The counter has already advanced, so a failed creation leaves a gap at that
                    // position instead of shifting later records.
                    if (oldElement == null)
                        continue;

                    oldElement.SetAttribute("Name", counter);
                }

                foreach (PropertyInfo pinfo in rec.GetType().GetProperties())
                {
                    // Type.IsPublic is false for nested types, so properties whose type is nested
                    // inside another class are skipped even when that type is nested public.
                    if (pinfo.CanRead && pinfo.PropertyType.IsPublic)
                    {
                        object value = pinfo.GetGetMethod().Invoke(rec, null);
                        if (value != null)
                            oldElement.SetAttribute(pinfo.Name, value.ToString());
                    }
                }
            }

            // Every element past the new length is removed. Shrinking from 5 to 2 removes key[3],
            // key[4] and key[5].
            xmlElement extra_element = Root.SelectElement(key + "[" + (values.Length + 1).ToString() + "]");
            while (extra_element != null)
            {
                extra_element.Remove();
                // The same position is queried again because removing an element moves the next
                // sibling into that position.
                extra_element = Root.SelectElement(key + "[" + (values.Length + 1).ToString() + "]");
            }
        }

        #region Id
        [Category("Системные"), DisplayName("Web"), Browsable(false)]
        public virtual string WebId
        {
            get
            {
                // Base items have no web address; subclasses that have one override this.
                return String.Empty;
            }
        }

        [Category("Системные"), DisplayName("Адрес"), Browsable(false)]
        public virtual String FullId
        {
            get
            {
                // Computed once and cached; no Reset goal clears it, so a later change of owner or
                // Id keeps the old value. The remote id wins when it is non-empty. Otherwise the
                // owner's id is extended by a type prefix and Id: with owner "H:1/D:2", prefix "C"
                // and Id "7", the result is "H:1/D:2/C:7".
                if (_full_id == null)
                {
                    if (RemoteItem != null && !String.IsNullOrEmpty(RemoteItem.FullId))
                        _full_id = RemoteItem.FullId;
                    else
                        _full_id = Owner != null ? Owner.FullId + "/" + Types.getPrefix(this) + ":" + this.Id : Types.getPrefix(this) + ":" + this.Id;

                    // The scheme is stripped so FullId values can be used as ItemMap and FindMap
                    // keys without normalising them again.
                    _full_id = _full_id.Replace("qualenix://", "");
                }

                return _full_id;
            }
        }

        [Category("Системные"), Browsable(true)]
        public virtual String RestAPI
        {
            get
            {
                // Placeholder text cached on first read; subclasses override it to give a real
                // address.
                return _rest_api ?? (_rest_api = "undefined");
            }
        }

        internal String _id;
        [Browsable(false)]
        public virtual String Id
        {
            get
            {
                // Remote Id first, otherwise Name; cached for the item's lifetime, so a later
                // rename does not change it.
                if (_id == null)
                    _id = RemoteItem != null ? RemoteItem.Id : Name;

                return _id;
            }
        }

        #endregion Id

        #region Label

        protected string _name;

        [Category("Main"), DisplayName("Имя"), ReadOnly(true)]
        public virtual string Name
        {
            get
            {
                // The remote name is preferred, then the "Name" system attribute of the XML. An
                // empty result is not cached, so the lookup is retried on each read.
                if (String.IsNullOrEmpty(_name))
                {
                    if (RemoteItem != null)
                        _name = RemoteItem.Name;

                    if (String.IsNullOrEmpty(_name))
                    {
                        if (_root != null)
                            _name = _root.getSystemAttribute("Name");
                    }
                }

                return _name;
            }
            set
            {
                // Writes the XML attribute as well; an empty value removes it, and the next read
                // falls back to the remote or XML name.
                _name = value;
                SetAttrValue("Name", value);
            }
        }

        [Category("Main"), DisplayName("Подпись")]
        public virtual string Label
        {
            get
            {
                // The remote label is used only when the item has no local XML. After that come
                // the "Label" attribute and then Name. The result is cached until Reset clears
                // _label.
                if (String.IsNullOrEmpty(_label))
                {
                    if (_root == null && RemoteItem != null)
                        _label = RemoteItem.Label;

                    if (String.IsNullOrEmpty(_label))
                    {
                        _label = GetAttrValue("Label");
                        if (String.IsNullOrEmpty(_label))
                            _label = Name;
                    }
                }

                return _label;
            }
            set
            {
                // The attribute is written first and Reset clears every display cache. _label is
                // then set after Reset so the value read next does not depend on resolving it
                // again; an empty value shows Name.
                SetAttrValue("Label", value);
                Reset();
                _label = String.IsNullOrEmpty(value) ? Name : value;
            }
        }

        #endregion Label

        #region Path

        [Browsable(false)]
        public virtual string FullPath
        {
            get
            {
                // The root path is "qualenix:/"; FindItem treats exactly that string as
                // unresolvable.
                if (Owner == null)
                    return "qualenix:/";

                return Owner.FullPath + "/" + Types.getPrefix(this) + ":" + this.Id;
            }
        }

        [Browsable(false)]
        public virtual string FullName
        {
            get
            {
                // Names are joined with "/" from the first item under the Connection down to this
                // one, for example "Dom/Cls/Obj"; the Connection's own name is left out.
                if (Owner != null && !(Owner is Connection))
                    return Owner.FullName + "/" + Name;

                return Name;
            }
        }

        [Browsable(false)]
        public virtual string FullLabel
        {
            get
            {
                // Same walk as FullName but with labels, so the result changes when any label in
                // the chain changes.
                if (Owner != null && !(Owner is Connection))
                    return Owner.FullLabel + "/" + Label;

                return Label;
            }
        }
        #endregion Path

        #region Data

        [Browsable(false)]
        public virtual string XML
        {
            get
            {
                // Empty when there is no XML, which includes every item after Dispose.
                if (Root != null)
                    return Root.XML;

                return String.Empty;
            }
        }
        #endregion Data

        [Browsable(false), DisplayName("Полный заголовок")]
        public virtual String DisplayLabel
        {
            get
            {
                // Built once from the owner chain and cached until Reset with goal All or Display.
                // The walk starts at the owner, stops at a Connection, and stops after the first
                // Host it adds. Part items, Domain-type items and items of the same ItemType as
                // the last one added are skipped.
                if (String.IsNullOrEmpty(_display_label))
                {
                    StringBuilder sb = new StringBuilder();

                    Item item = Owner;
                    ItemType last = ItemType.None;
                    while (item != null)
                    {
                        if (item is Connection)
                            break;

                        // The try/finally makes the continue below still advance to the next
                        // owner; without it a skipped item would loop forever.
                        try
                        {
                            if (item is Part || last == item.ItemType || item.ItemType == ItemType.Domain)
                                continue;

                            if (sb.Length > 0)
                                sb.Insert(0, '/');

                            String s = Utils.ClearLabel(item.Label);
                            if (!(item is Host) && !(item is DomainDeveloper) && !(item is Part))
                            {
                                // Words in non-Host, non-developer labels are each shortened by
                                // Utils.TextCut to 4 before the words are joined.
                                String sn = String.Empty;
                                var tokens = s.Split(' ');
                                foreach (var token in tokens)
                                {
                                    var cut = Utils.TextCut(token, 4);
                                    // A space goes between pieces unless the text so far already
                                    // ends with a period or a space.
                                    if (sn.Length > 0 && !sn.EndsWith(".", StringComparison.Ordinal) && !sn.EndsWith(" ", StringComparison.Ordinal))
                                        sn = sn + " ";
                                    sn = sn + cut;
                                }
                                s = sn;
                            }

                            sb.Insert(0, s);
                            last = item.ItemType;

                            if (item is Host)
                            {
                                break;
                            }
                        }
                        finally
                        {
                            item = item.Owner;
                        }
                    }

                    // The item's own cleaned label leads, and the ancestor path goes in brackets,
                    // for example "Order [HostLabel/ShortClassLabel]". With no ancestor text only
                    // the label remains.
                    if (Label != null)
                    {
                        String Lab = Utils.ClearLabel(Label);
                        if (sb.Length > 0)
                        {
                            sb.Insert(0, Lab + " [");
                            sb.Append(']');
                        }
                        else
                        {
                            sb.Append(Lab);
                        }
                    }
                    _display_label = sb.ToString();
                }

                return _display_label;
            }
        }

        public virtual int CompareTo(object obj)
        {
            // A non-Item argument compares as equal instead of throwing.
            Item item = obj as Item;
            if (item == null)
                return 0;

            // Ties on Label fall through to Name and then Id, all with culture-sensitive string
            // comparison; each compared value must be non-null.
            int r = this.Label.CompareTo(item.Label);
            if (r == 0)
            {
                r = this.Name.CompareTo(item.Name);
                if (r == 0)
                {
                    r = this.Id.CompareTo(item.Id);
                }
            }

            return r;
        }

        protected internal virtual ConcurrentDictionary<string, string> FindMap
        {
            get
            {
                // Created on first access. Reset with goal All or FindMap discards it, which
                // forgets cached hits and cached misses alike.
                if (_find_map == null)
                {
                    _find_map = new ConcurrentDictionary<string, string>();
                }
                return _find_map;
            }
        }

        [Browsable(false)]
        protected ConcurrentDictionary<string, WeakReference> ItemMap
        {
            get
            {
                // Dispose sets the field to null, so an access after Dispose creates a new, empty
                // registry.
                if (_item_map == null)
                {
                    _item_map = new ConcurrentDictionary<string, WeakReference>();
                }
                return _item_map;
            }
        }

        public Domain FindDomain(String path, bool anywhere)
        {
            if (string.IsNullOrEmpty(path)) return null;

            if (anywhere)
            {
                if (!path.StartsWith("/", StringComparison.Ordinal) && !path.Contains("D:"))
                    path = "/H:*/D:" + path;
                else if (!path.StartsWith("/", StringComparison.Ordinal))
                    path = "/H:*/" + path;
            }
            // Without anywhere, a bare name is prefixed with "D:". The lookup result is cast, so
            // any non-Domain item gives null.
            if (!path.Contains("D:"))
                path = "D:" + path;

            return FindItem(path) as Domain;
        }

        public Domain FindDomain(String path)
        {
            return FindDomain(path, false);
        }

        public virtual Class FindClass(String path)
        {
            return FindClass(path, false);
        }

        public Class FindClass(String path, bool anywhere)
        {
            if (path == null)
                return null;

            // A bare OID gets the "C:" prefix so it can be found as a path.
            if (Utils.IsOID(path) && !path.Contains("C:"))
                path = "C:" + path;

            Class result = FindItem(path) as Class;
            if (result == null)
            {
                // On failure, everything up to the last "C:" is dropped so only the class id is
                // searched again. For example, "X/C:abc" becomes "abc".
                var idx = path.LastIndexOf("C:",StringComparison.Ordinal);
                if (idx >= 0)
                {
                    path = path.Substring(idx + 2);
                }

                if (anywhere)
                {
                    path = "/H:*/D:*/C:" + path;
                    result = FindItem(path) as Class;
                }
                else
                {
                    var domain = this as Domain ?? this.Domain;
                    if (domain != null)
                    {
                        // Without anywhere, the id is placed under this item's FullId and the
                        // search goes through the domain, so the domain's cache and remote
                        // counterpart do the lookup.
                        path = FullId + "/C:" + path;
                        result = domain.FindItem(path) as Class;
                    }
                }
            }

            return result;
        }

        public Object FindObject(String path)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            Item result;
            // The registry is tried first, so an object already wrapped locally is found without a
            // remote call.
            TryGetItem(path, out result);
            if (result == null)
            {
                // A path equal to this item's Id becomes "O:" plus that Id. A relative name
                // without "O:" is placed under this item, so "123" becomes FullId + "/O:123".
                // Paths starting with "/" or already containing "O:" go to FindItem as they are.
                if (path == this.Id)
                    path = "O:" + path;
                else if (!path.StartsWith("/", StringComparison.Ordinal) && !path.Contains("O:"))
                    path = FullId + "/O:" + path;
                result = FindItem(path);
            }

            // Any non-Object result, such as a class found by the same path, gives null.
            return result as Object;
        }

        /// <summary>
        /// Найти дочерние элементы по id
        /// </summary>
        /// <param name="id">Имя, префикс или полный id</param>
        /// <returns>пустой список, если ничего не найдено</returns>
        public virtual ItemList  FindItems(string id)
        {
            // Base items have no children to search.
            return ItemList.Empty;
        }

        /// <summary>
        /// Заполнение DataSet объектами данного класса.
        /// </summary>
        /// <param name="PackMask">Названия полей. Указывать поля через запятую. Если в качестве параметра передается null, то в DataSet заполняется все поля, имеющиеся у данного класса.</param>
        public virtual DataSet GetDataSet(String PackMask)
        {
            // The field mask is ignored here; subclasses that build real data sets apply it.
            return GetDataSet();
        }
        public virtual DataSet GetDataSet()
        {
            DataSet result = new DataSet();
            return result;
        }

        #region finding

        public Item FindLinkedItem(xmlElement xml_element, ItemType finding_type, bool near)
        {
            if (xml_element == null)
                return null;
            //Checking for link
            string wish_full_id = xml_element.GetAttribute("link");

            if (string.IsNullOrEmpty(wish_full_id))
                return null;

            int idx;
            Item result = null;
            switch (finding_type)
            {
                case ItemType.Host:
                    // For a concrete host segment the link is cut just after it: the two-character
                    // prefix plus the next 15 characters are kept, and deeper segments are
                    // dropped. Wildcard "H:*" links are left whole.
                    if (wish_full_id.Contains("H:") && !wish_full_id.Contains("H:*"))
                    {
                        idx = wish_full_id.IndexOf("H:");
                        if (wish_full_id.Length >= idx + 17)
                        {
                            wish_full_id = wish_full_id.Substring(0, idx + 17);
                        }
                    }
                    break;

                case ItemType.Class:
                    // Same cut for a concrete class segment, so a link to an object under a class
                    // resolves to that class.
                    if (wish_full_id.Contains("C:") && !wish_full_id.Contains("C:*"))
                    {
                        idx = wish_full_id.IndexOf("C:");
                        if (wish_full_id.Length >= idx + 17)
                        {
                            wish_full_id = wish_full_id.Substring(0, idx + 17);
                        }
                    }
                    break;

                case ItemType.Object:
                    // The whole link is tried first. If that fails, the 15 characters after "O:"
                    // are used as an object id through FindObject.
                    result = this.FindItem(wish_full_id);
                    if (result == null)
                    {
                        idx = wish_full_id.IndexOf("O:");
                        if (idx >= 0 && wish_full_id.Length >= idx + 17)
                        {
                            string oid = wish_full_id.Substring(idx+2, 15);
                            result = FindObject(oid);
                        }
                    }
                    break;

                default:
                    // Any other type is handled only when it shares the Domain flag and the link
                    // has a concrete domain segment; everything else returns null at once.
                    if (((finding_type & ItemType.Domain) != 0) && wish_full_id.Contains("D:") && !wish_full_id.Contains("D:*"))
                    {
                        idx = wish_full_id.IndexOf("D:");
                        if (wish_full_id.Length >= idx + 17)
                        {
                            wish_full_id = wish_full_id.Substring(0, idx + 17);
                        }
                    }
                    else
                        return null;
                    break;
            }

            if (result == null)
                result = FindItem(wish_full_id);
            if (result == null || (!result.isType(finding_type)))
            {
                // A result of the wrong type is replaced by a lookup through this item's Domain,
                // which has its own cache and remote counterpart.
                if (Domain != null)
                    result = Domain.FindItem(wish_full_id);
            }
            if ((result != null) && result.isType(finding_type))
                return result;

            // With near set, only the matching segment itself is kept, for example "C:" plus its
            // 15 characters, so the item can be found even if the host or domain in the link does
            // not exist here.
            if (near)
            {
                switch (finding_type)
                {
                    case ItemType.Host:
                        if (wish_full_id.Contains("H:") && !wish_full_id.Contains("H:*"))
                        {
                            idx = wish_full_id.IndexOf("H:");
                            if (wish_full_id.Length >= idx + 17)
                            {
                                wish_full_id = wish_full_id.Substring(idx, 17);
                            }
                        }
                        break;

                    case ItemType.Class:
                        if (wish_full_id.Contains("C:") && !wish_full_id.Contains("C:*"))
                        {
                            idx = wish_full_id.IndexOf("C:");
                            if (wish_full_id.Length >= idx + 17)
                            {
                                wish_full_id = wish_full_id.Substring(idx, 17);
                            }
                        }
                        break;

                    default:
                        if (((finding_type & ItemType.Domain) != 0) && wish_full_id.Contains("D:") && !wish_full_id.Contains("D:*"))
                        {
                            idx = wish_full_id.IndexOf("D:");
                            if (wish_full_id.Length >= idx + 17)
                            {
                                wish_full_id = wish_full_id.Substring(idx, 17);
                            }
                        }
                        break;
                }
            }

            if (!wish_full_id.Contains("D:"))
                wish_full_id = "D:*/" + wish_full_id;

            if (!wish_full_id.Contains("H:"))
                wish_full_id = "H:*/" + wish_full_id;

            result = FindItem(wish_full_id);
            if (result != null && (result.isType(finding_type)))
                return result;

            return null;
        }

        Boolean isType(ItemType type)
        {
            // ItemType is a flag set: any shared bit matches, and None matches every item.
            return ((this.ItemType & type) != 0) || (type == ItemType.None);
        }

        public Item FindItem(xmlElement xml_element, ItemType finding_type, bool near)
        {
            if (xml_element == null)
                return null;

            // The XML is climbed until an element carrying the id attribute for the requested
            // level is found: hid for hosts, bid for the domain family, cid for classes, oid for
            // objects. Reaching an ancestor that is not an xmlElement ends the climb with null.
            switch (finding_type)
            {
                case ItemType.Host:
                    if (String.IsNullOrEmpty(xml_element.GetAttribute("hid")))
                        return FindItem(xml_element.ParentNode as xmlElement, finding_type, near);
                    break;
                case ItemType.Domain:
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
                    if (String.IsNullOrEmpty(xml_element.GetAttribute("bid")))
                        return FindItem(xml_element.ParentNode as xmlElement, finding_type, near);
                    break;
                case ItemType.Class:
                    if (String.IsNullOrEmpty(xml_element.GetAttribute("cid")))
                        return FindItem(xml_element.ParentNode as xmlElement, finding_type, near);
                    break;
                case ItemType.Object:
                    if (String.IsNullOrEmpty(xml_element.GetAttribute("oid")))
                        return FindItem(xml_element.ParentNode as xmlElement, finding_type, near);
                    break;
                default:
                    // finding_type is not implemented 
                    return null;
            }

            string host_id = xml_element.GetAttribute("hid");
            // An empty hid uses this item's own Host; a hid that finds nothing falls back to this
            // item's host context.
            Host host = host_id.Length > 0 ? Connection.FindHost(host_id) : Host;
            if (host == null)
            {
                // Если не нашли, то пробуем найти для текущего хоста
                host = this as Host ?? Host;
            }
            else
            {
                if (finding_type == ItemType.Host)
                    return host;
            }

            string domain_id = xml_element.GetAttribute("bid");

            Domain domain = Domain;

            if (!String.IsNullOrEmpty(domain_id))
                domain = (host != null) ? host.FindDomain(domain_id, near) : FindDomain(domain_id, near);

            if (domain == null)
            {
                // Если не нашли, то пробуем найти для текущего домена
                domain = this as Domain ?? Domain;
            }
            else
            {
                if (finding_type == ItemType.Domain)
                    return domain;
            }

            String cid = xml_element.GetAttribute("cid");

            Class cls;
            if (!string.IsNullOrEmpty(cid))
            {
                // The class is resolved through the chosen domain when there is one, so a bare
                // class id is looked up in that domain's context.
                cls = domain != null ? domain.FindClass(cid) : FindClass(cid);

                if (finding_type == ItemType.Class && cls != null)
                    return cls;
                   
            }
            else
                cls = null;
            if (cls == null)
            {
                // With no cid, or a cid that was not found, the class context of this item is
                // used.
                cls = this as Class ?? Class;
            }

            // Without any class context, the best higher-level match is returned: the domain named
            // by bid, then the host named by hid, then null. This happens even when an object was
            // requested.
            if (cls == null)
            {
                // Отдаем домен или хост
                if (!string.IsNullOrEmpty(domain_id))
                {
                    return host == null ? FindDomain(domain_id) : host.FindDomain(domain_id);
                }
                if (host_id.Length > 0)
                    return Connection.FindHost(host_id);
                return null;
            }

            String oid = xml_element.GetAttribute("oid");

            // A cid without an oid means the element points at the class itself, so the class is
            // returned even for an Object request.
            if (String.IsNullOrEmpty(oid) && !string.IsNullOrEmpty(cid))
                return cls;

            var wcls = this as Class;
            // When this item is a class, it is searched first, and cls only when it is a different
            // item.
            var obj = wcls != null ? wcls.GetObject(oid) : null;
            if (obj == null && this != cls)
                obj = cls.GetObject(oid);

            return obj;
        }

        public Item FindItem(xmlElement xml_element, ItemType finding_type)
        {
            return FindItem(xml_element, finding_type, false);
        }


        public Class FindClass(xmlElement xml_element, string attr_name)
        {
            return FindClass(xml_element, attr_name, false);
        }

        public Class FindClass(xmlElement xml_element, String attr_name, bool near)
        {
            if (xml_element == null)
                return null;

            // A child element named attr_name is preferred and resolved through its own id
            // attributes; otherwise the attribute value is treated as a path. The near flag is not
            // used in the attribute branch.
            xmlElement el = xml_element.SelectElement(attr_name);
            if (el != null)
                return FindClass(el, near);

            return FindClass(xml_element.GetAttribute(attr_name));
        }

        public Class FindClass(xmlElement xml_element, bool near)
        {
            Item item = FindItem(xml_element, ItemType.Class, near);
            // A domain or host returned by the XML lookup is turned into its class context through
            // item.Class.
            return item == null ? null : (item as Class ?? item.Class);
        }

        public Domain FindDomain(xmlElement xml_element, String attr_name)
        {
            if (xml_element == null)
                return null;

            xmlElement el = xml_element.SelectElement(attr_name);
            if (el != null)
                return FindDomain(el);

            return FindDomain(xml_element.GetAttribute(attr_name));
        }

        public Domain FindDomain(xmlElement xml_element)
        {
            Item item = FindItem(xml_element, ItemType.Domain);
            if (item != null && !(item is Domain))
            {
                // A non-Domain result is mapped to its enclosing domain.
                item = item.Domain;
            }
            return item as Domain;
        }

        public Item FindItem(xmlElement xml_element, String attr_name)
        {
            if (xml_element == null)
                return null;

            // As above, a child element is resolved by its attributes first, and only without one
            // is the attribute value used as a path.
            xmlElement el = xml_element.SelectElement(attr_name);
            if (el != null)
                return FindItem(el);

            return FindItem(xml_element.GetAttribute(attr_name));
        }

        public Item FindItem(xmlElement xml_element)
        {
            if (xml_element == null)
                return null;

            string path;
            // The first non-empty of these attributes wins and is used as a path even if that
            // lookup then fails. Only when all three are empty are oid, cid and bid tried, in that
            // order.
            var attrs = new[] { "_link", "link", "_id" };
            foreach (var a in attrs)
            {
                path = xml_element.GetAttribute(a);
                if (string.IsNullOrEmpty(path))
                    continue;
                return this.FindItem(path);
            }

            path = xml_element.GetAttribute("oid");
            if (!String.IsNullOrEmpty(path))
                return FindObject(path);

            path = xml_element.GetAttribute("cid");
            if (!String.IsNullOrEmpty(path))
                return FindClass(path);

            path = xml_element.GetAttribute("bid");
            if (!String.IsNullOrEmpty(path))
                return FindDomain(path);

            return null;
        }
        #endregion

        public Item FindExtendedItem(String path)
        {
            return FindExtendedItem(path, null);
        }

        public Item FindExtendedItem(String path, String pack)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            path = path.Trim();
            Item result = null;
            string rest = null;
            // Paths with no method, index or file segment are plain references and go straight to
            // FindItem.
            if (! (path.Contains("/M:") || path.Contains("/I:") || path.Contains("/F:")) )
            {
                // Получение прямых ссылок
                result = FindItem(path);
            }
            else
            {
                // Trailing segments are moved one at a time into rest until the remaining prefix
                // resolves. Example: for "H:1/D:2/C:3/I:idx|mask", "I:idx|mask" is moved off,
                // FindItem("H:1/D:2/C:3") finds the class, and GetIndex("idx", "mask", ...) gives
                // the result. If applying rest fails, the loop moves another segment off and tries
                // a shorter prefix.
                while (result == null && path.IndexOf('/') >= 0)
                {
                    int idx = path.LastIndexOf('/');
                    String last = path.Substring(idx + 1);
                    rest = rest == null ? last : last + '/' + rest;
                    path = path.Substring(0, path.LastIndexOf('/'));
                    Item current = FindItem(path);
                    if (current != null)
                    {
                        foreach (var part in rest.Split('/'))
                        {
                            // Each moved segment must contain ':'; the text before it picks the
                            // action and the text after is the name.
                            var type = part.Substring(0, part.IndexOf(':'));
                            var name = part.Substring(part.IndexOf(':') + 1);
                            switch (type)
                            {
                                case "M":
                                    // A method segment runs the method on the current item and
                                    // ends the search with null, so any later segments are
                                    // ignored.
                                    current.Run(name);
                                    return null;

                                case "F":
                                    if (current is Class)
                                    {
                                        var f = (current as Class).GetFile(name);
                                        result = f;
                                        current = f;
                                    }
                                    else if (current is Object)
                                    {
                                        var f = (current as Object).Dir.GetFile(name);
                                        result = f;
                                        current = f;
                                    }
                                    else
                                        current = null;
                                    break;

                                case "I":
                                    var cls = current as Class;
                                    if (cls != null)
                                    {
                                        String indexName = null;
                                        foreach (var pack_mask in name.Split('|'))
                                        {
                                            if (indexName == null)
                                                indexName = pack_mask;
                                            else if (String.IsNullOrEmpty(pack))
                                                pack = pack_mask;
                                        }
                                        current = cls.GetIndex(indexName, pack, String.Empty, String.Empty);
                                    }
                                    else
                                        current = null;
                                    break;

                                default:
                                    current = null;
                                    break;
                            }
                            // Setting result on a file segment stops the walk, so segments after a
                            // file are not applied.
                            if (current == null || result != null)
                                break;
                        }
                        result = current;
                    }
                }
            }

            return result;
        }

        public virtual QualenixItem FindItem(string path)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            // The root FullPath string names no item and is answered at once with null.
            if (path == "qualenix:/")
                return null;

            string result;
            if (FindMap.TryGetValue(path, out result))
            {
                // An empty cached value is a miss recorded while the host was online.
                if (String.IsNullOrEmpty(result))
                    return null;

                Item item;
                // A cached hit is returned only while the item is still registered here or on the
                // Connection; a collected item falls through to a fresh lookup.
                if (TryGetItem(result, out item) ||
                    Connection.TryGetItem(result, out item))
                    return item as QualenixItem;
            }

            // Items without a remote counterpart delegate upward, so the lookup is done by the
            // nearest ancestor that has one, and its FindMap holds the cache.
            if (RemoteItem == null && Owner != null)
                return Owner.FindItem(path);

            if (RemoteItem == null)
                return null;

            QUALENIXItem item2 = RemoteItem.FindItem(path);
            // The remote result is passed to ItemFactory.ForceItem with this item as context;
            // anything that is not a QualenixItem becomes null.
            QualenixItem result2 = ItemFactory.ForceItem(this as QualenixItem, item2) as QualenixItem;
            if (result2 == null && (this is Domain) && path.StartsWith("C:"))
            {
                // если не нашли, то возможно это класс "домена разработчика". Тогда смотрим в навигаторе
                string c = path.Substring(2);
                if (Utils.IsOID(c))
                {
                    // The fallback class lookup uses the storage domain's AllClasses, keyed by the
                    // id without "C:".
                    var storage = this as StorageDomain ?? Base;
                    if (storage != null)
                    {
                        result2 = storage.AllClasses[c] as QualenixItem;
                    }
                }
            }

            if (result2 != null)
            {
                // Внимание - Записываем результаты
                FindMap.TryAdd(result2.FullId, result2.FullId);
            }
            else if (Host != null && Host.OnLine)
            {
                // A miss is cached only while the host is online, so lookups that failed offline
                // are tried again later.
                FindMap.TryAdd(path, String.Empty);
            }

            return result2;
        }

        public virtual Class GetClass(string path)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            // Same as FindClass(path) except that empty paths are turned away first.
            return this.FindClass(path);
        }

        public virtual Class GetClass(string path, bool find_enywhere)
        {
            if (String.IsNullOrEmpty(path))
                return null;

            if (!path.Contains("C:"))
                path = "C:" + path;

            if (!path.Contains("D:"))
                path = "D:*/" + path;

            if (!path.Contains("H:"))
                path = "H:*/" + path;

            return FindClass(path, find_enywhere);
        }

        #region virtual

        [Browsable(false)]
        public virtual ItemType ItemType
        {
            get
            {
                // Subclasses return their own flag, which isType and DisplayLabel test.
                return ItemType.Item;
            }
        }

        [Browsable(false)]
        public virtual ItemList Methods
        {
            get
            {
                // Items share the method list of the nearest ancestor that overrides this getter;
                // a root item asks its Connection.
                if (Owner == null)
                {
                    return Connection.Methods;
                }
                else
                {
                    return Owner.Methods;
                }
            }
        }

        internal virtual ItemList PublicMethods
        {
            get
            {
                // Public methods are those of the item's host; without a host there are none.
                return Host == null ? null : Host.PublicMethods;
            }
        }

        internal virtual ItemList ProtectedMethods
        {
            get
            {
                return null;
            }
        }

        internal virtual ItemList PrivateMethods
        {
            get
            {
                return null;
            }
        }

        [Browsable(false)]
        public virtual bool IsList
        {
            get
            {
                return false;
            }
        }

        [Browsable(false)]
        public virtual ItemList Fields
        {
            get
            {
                // Field definitions come from the item's class; items outside any class have none.
                return Class == null ? ItemList.Empty : Class.Fields;
            }
        }

        [Browsable(false)]
        public virtual DataSet DataSet
        {
            get
            {
                // Cоздаем только при запросе, после того, как прочитан объект
                if (_ds == null)
                {
                    // Built through method dispatch ("GetDataSet" with "*"), not by calling the
                    // virtual GetDataSet directly. A result that is not a DataSet leaves the field
                    // null, so the next read tries again.
                    _ds = Run("GetDataSet", "*") as DataSet;
                }
                return _ds;
            }
            set
            {
                // The previous data set is disposed before it is replaced.
                if (_ds != null)
                {
                    _ds.Dispose();
                    _ds = null;
                }
                _ds = value;
            }
        }

        [Browsable(false)]
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        public virtual Method FindMethod(String name)
        {
            // Looked up in Methods, so the owner chain decides which methods an item has.
            return Methods.getMethod(name);
        }

        [Browsable(false)]
        public virtual string DefaultMethodName
        {
            get
            {
                // Run with no method name uses this name.
                return "Open";
            }
        }
        #endregion

        protected DataSet _ds;

        public void RunAsync()
        {
            RunAsync(this.DefaultMethodName);
        }
        /// <summary>
        /// The method runs on a BackgroundWorker thread with no control, so no forms are shown; Run
        /// reports its own failures and nothing comes back to the caller.
        /// </summary>
        public void RunAsync(String method)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerAsync(method);
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Run(e.Argument as String);
        }

        public virtual object Run()
        {
            return Run((Control)null);
        }

        public virtual object Run(Control ctrl)
        {
            return Run(ctrl, DefaultMethodName);
        }

        public virtual object Run(String method_name, params object[] param)
        {
            // A null name means the default method.
            return Run((Control)null, method_name ?? DefaultMethodName, param);
        }

        public virtual object Run(Method method, params object[] param)
        {
            return Run((Control)null, method, param);
        }

        public virtual object Run(Control ctrl, String method_name, params object[] param)
        {
            var method = this.FindMethod(method_name);
            // An unknown name quietly returns null here, while RunMethod with a name reports it as
            // an exception.
            if (method == null)
                return null;
            return Run(ctrl, method, param);
        }

        /// <summary>
        /// Запустить метод.
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="method"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual object Run(Control ctrl, Method method, params object[] param)
        {
            if (method == null)
                return null;
            // This item is both the item the method runs on and the calling context.
            return RunMethod(ctrl, this, method, param);
        }

        /// <summary>
        /// Запуск метода (если параметр ctrl == null, то метод запускается без генерации событий GUI. Формы не показываются)
        /// </summary>
        public object RunMethod(Control ctrl, Item runable, String method_name, params object[] param)
        {
            if (runable == null)
                return null;

            // A null name, or a blank one with no control and no parameters, runs runable's
            // default method instead.
            if (method_name == null || (method_name.Trim().Length == 0 && ctrl == null && param.Length == 0))
            {
                object o = runable.Run();
                return o;
            }

            try
            {
                // The method is looked up on this item, not on runable, so the caller's method
                // list decides what can be run on runable.
                var method = this.FindMethod(method_name);
                if (method == null)
                    throw new QualenixException("Попытка вызова несуществующего метода '" + method_name + "' в классе '" + Name + "'");

                return RunMethod(ctrl, runable, method, param);
            }
            catch (Exception exc)
            {
                // Any failure is reported through showException and the caller gets null.
                showException(exc);
            }
            return null;
        }

        public object RunMethod(Control ctrl, Item runable, Method method, params object[] param)
        {
            if (method == null || runable == null)
                return null;

            // An "Override..." method with no Source runs nothing and returns runable itself.
            if (method.Source == null && method.Name.StartsWith("Override"))
                return runable;

            try
            {
                // Compares enum values, so a method needing a higher level than the item grants is
                // refused. "Override..." methods bypass the check, "Start" is refused silently
                // with null, and any other method raises an error that is then reported.
                if (method.AccessLevel > runable.AccessLevel && !method.Name.StartsWith("Override"))
                {
                    if (method.Name == "Start")
                    {
                        return null;
                    }

                    throw new Exception("У вас недостаточно прав для выполнения метода '" + method.Name + "' в классе '" + Label + "'");
                }

                var changeOwner = false;
                object result;
                try
                {
                    // A method owned by another item is cloned with runable as its owner so the
                    // shared instance is not modified. The clone is disposed in finally even if
                    // Run throws.
                    if (method.Owner != null && method.Owner != runable)
                    {
                        method = method.Clone(runable);
                        changeOwner = true;
                    }

                    // The context ties together the method, the item it runs on, this calling item
                    // and the control; it is set on method.Init before Run so the method body can
                    // read it.
                    Context context = new Context(method, runable, this, ctrl);
                    method.Init.Context = context;
                    result = method.Run(param);
                }
                finally
                {
                    if (changeOwner)
                        method.Dispose();
                }

                return result;
            }
            catch (Exception exc)
            {
                try
                {
                    // The message is rebuilt from the inner exception when there is one and
                    // extended with the method signature, module name and source label.
                    StringBuilder sb = new StringBuilder(Utils.RestoreException(exc.InnerException ?? exc) + Environment.NewLine);
                    if (method != null && method.MethodInfo != null)
                    {
                        sb.Append(method.MethodInfo.ToString());
                        sb.Append("в модуле \"");
                        sb.Append(method.ModuleName);
                        sb.Append('"');
                        if (method.Source != null)
                        {
                            sb.Append("Источник \"");
                            sb.Append(method.Source.FullLabel);
                            sb.Append('"');
                        }
                    }
                    // Thrown into the inner catch right away, so the rebuilt exception goes
                    // through showException and nothing propagates to the caller.
                    throw new Exception(sb.ToString());
                }
                catch (Exception ex)
                {
                    showException(ex);
                }
            }
            return null;
        }

        public virtual MethodState State(Method method)
        {
            return State(null, method);
        }

        public virtual MethodState State(Item viewContext, Method method)
        {
            return State(viewContext, method, ViewModes.None);
        }

        public virtual MethodState State(Item viewContext, Method method, ViewModes source)
        {
            return State(viewContext, method, source, null);
        }

        public virtual MethodState State(Item viewContext, Method method, ViewModes source, Control ctrl)
        {
            if (method != null)
            {
                try
                {
                    // Only methods with CheckState are asked; all others get a default
                    // MethodState.
                    if (method.CheckState)
                    {
                        Context context = new Context(method, this, viewContext, ctrl);
                        context.State.Source = source;
                        try
                        {
                            method.InvokeState(context, null);
                        }
                        catch
                        {
                            // A failing state handler disables and hides the method instead of
                            // breaking menu building.
                            context.State.Enabled = false;
                            context.State.Visible = false;
                        }
                        return context.State;
                    }
                }
                catch { }
            }
            return new MethodState();
        }

        public virtual MethodState Drop(Method method)
        {
            return Drop(null, method);
        }

        public virtual MethodState Drop(Item viewContext, Method method)
        {
            return Drop(viewContext, method, ViewModes.None);
        }

        public virtual MethodState Drop(Item viewContext, Method method, ViewModes source)
        {
            return Drop(viewContext, method, source, null);
        }

        public virtual MethodState Drop(Item viewContext, Method method, ViewModes source, Control ctrl)
        {
            if (method != null)
            {
                try
                {
                    // Same pattern as State, but driven by CheckDrop and InvokeDrop for
                    // drag-and-drop targets.
                    if (method.CheckDrop)
                    {
                        Context context = new Context(method, this, viewContext, ctrl);
                        context.State.Source = source;
                        try
                        {
                            method.InvokeDrop(context, null);
                        }
                        catch
                        {
                            // A failing drop handler marks the drop as disabled and hidden.
                            context.State.Enabled = false;
                            context.State.Visible = false;
                        }
                        return context.State;
                    }
                }
                catch { }
            }
            return new MethodState();
        }

        protected xmlElement ForceNamedRoot(String part, String el_name)
        {
            if (Root == null)
            {
                // Only named items with an owner get XML. The element is forced under the nearest
                // Class owner's root, and owners in between take the same element as their own
                // root on the way down; el_name is passed along but only part is used.
                if (!String.IsNullOrEmpty(Name) && Owner != null)
                    _root = (Owner is Class && (Owner.Root != null)) ? Owner.Root.ForceElement(part) : Owner.ForceNamedRoot(part, el_name);
            }

            return Root;
        }

        /// <summary>
        /// Переопределяется в наследниках
        /// </summary>
        /// <param name="target"></param>
        /// <param name="mode"></param>
        public virtual void doDrop(Item target, ItemDropMode mode)
        {
        }

        public event ItemEvent Changed;

        public event ItemEvent RemoteEvent;

        public virtual void FireOnChange()
        {
            // Without subscribers no timer is created and nothing is queued.
            if (IsDisposed || Changed == null)
                return;

            if (change_timer == null)
            {
                // A System.Windows.Forms.Timer ticks on the thread that created it, which needs a
                // message loop.
                change_timer = new Timer { Interval = 100 };
                change_timer.Tick += change_timer_Tick;
            }
            // Restarting resets the 100 ms wait. Five calls 30 ms apart produce one Changed event
            // about 100 ms after the last call.
            change_timer.Stop();
            change_timer.Start();
        }

        void change_timer_Tick(object sender, EventArgs e)
        {
            (sender as Timer).Stop();
            ItemEvent change = Changed;
            if (change != null)
            {
                var dt = DateTime.Now;
                change(this);
                // The debug record takes the time taken before the handlers ran, so it covers
                // their duration.
                Utils.WriteDebug(dt, 1, DisplayLabel, "CHANGED");
            }
        }

        protected void OnRemoteEvent(int mode, string Params)
        {
            if (IsDisposed)
                return;

            // Posted to the main synchronization context so RemoteEvent handlers run on the UI
            // thread. The item itself travels as the third array element.
            Utils.MainSynchronizationContext.Post(ServerEvent1, new object[] { mode, Params, this });
        }

        protected void ServerEvent1(object mode)
        {
            if (mode != null)
            {
                Array arg = mode as Array;
                // A posted state whose third element is another item is dropped.
                if ((arg.Length > 2) && (arg.GetValue(2) as Item) != this)
                    return;
            }

            ServerEvent(mode);
        }

        protected virtual void ServerEvent(object mode)
        {
            // Handlers receive only the item; the mode and parameters are not passed on.
            ItemEvent change = RemoteEvent ;
            if( change != null) {
                change(this);
            }
        }

        public virtual void Reset()
        {
            // A full self reset drops every cached display and lookup value.
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        public virtual void Reset(ResetDepth depth, ResetGoal goal)
        {
            // The depth is ignored here, so only this item's own caches are cleared.
            Reset(goal);
        }

        void Reset(ResetGoal goal)
        {
            // No goal clears _full_id, _id, _name, _base or _ds, so those stay cached until
            // Dispose or a subclass resets them.
            switch (goal)
            {
                case ResetGoal.All:
                    {
                        _childs = null;
                        _fore_color = Color.Transparent;
                        _access_level = AccessLevel.Undefined;
                        _label = null;
                        _find_map = null;
                        _display_label = null;
                        _parent = null;
                        _image_index = -1;

                        break;
                    }
                case ResetGoal.Access:
                    {
                        _access_level = AccessLevel.Undefined;
                        break;
                    }

                case ResetGoal.Childs:
                    {
                        _childs = null;
                        break;
                    }
                case ResetGoal.Display:
                    {
                        _fore_color = Color.Transparent;
                        _label = null;
                        _display_label = null;
                        _image_index = -1;

                        break;
                    }

                case ResetGoal.FindMap:
                    {
                        _find_map = null; break;
                    }

                case ResetGoal.Parent:
                    {
                        _parent = null;
                        break;
                    }
            }
        }

        public String Command(String command)
        {
            return this.Command(command, null);
        }

        public string Command(string command, string param)
        {
            var result = String.Empty;

            if (RemoteItem == null)
            {
                // Without a remote counterpart the fixed text "error context" is returned instead
                // of throwing.
                result = "error context";
            }
            else
            {
                // An empty param uses the one-argument remote overload; an empty reply is turned
                // into "no result".
                result = String.IsNullOrEmpty(param)
                             ? RemoteItem.Command(command)
                             : RemoteItem.Command(command, param);
                if (String.IsNullOrEmpty(result))
                    result = "no result";
            }

            return result;
        }

        virtual public Boolean Save()
        {
            // Base items have nothing to persist, so this reports success.
            return true;
        }

        public Boolean ChildOf(Item item)
        {
            var result = false;

            // Only strict ancestors count: an item is not a child of itself, and a null argument
            // gives false.
            for (Item t = Owner; t != null; t = t.Owner)
            {
                if (t == item)
                    return true;
            }

            return result;
        }
        #region properties

        [Browsable(false)]
        public virtual String ItemKey
        {
            get
            {
                // FullId doubles as the key for collections of items.
                return FullId;
            }
        }

        [Browsable(false)]
        public virtual QUALENIXItem RemoteItem
        {
            get
            {
                return _remoteItem;
            }
            protected set
            {
                _remoteItem = value;
            }
        }

        /// <summary>
        /// Переопределить в наследниках
        /// </summary>
        [Browsable(false)]
        public virtual string Description
        {
            get
            {
                return ToString();
            }
        }

        [Browsable(false)]
        public virtual Color ForeColor
        {
            get
            {
                // Transparent means "not set": the first read turns it into Black, and Reset puts
                // Transparent back. Setting Transparent explicitly therefore reads back as Black.
                if (_fore_color == Color.Transparent)
                {
                    _fore_color = Color.Black;
                }
                return _fore_color;
            }
            set
            {
                _fore_color = value;
            }
        }

        protected string _category;

        [Category("Main"), DisplayName("Категория")]
        public virtual string Category
        {
            get
            {
                return _category ?? (_category = String.Empty);
            }
            set
            {
                // An empty value also clears the "Band" attribute. "Category" is then removed too,
                // because the string overload drops empty values.
                if (String.IsNullOrEmpty(value))
                    SetAttrValue("Band", value);
                SetAttrValue("Category", value);
                _category = value;
                // The UI hears of the change through the debounced Changed event.
                FireOnChange();
            }
        }

        [Browsable(false)]
        public virtual bool CanRemove
        {
            get
            {
                // Only items whose resolved access level is Admin can be removed.
                return (AccessLevel == AccessLevel.Admin);
            }
        }

        #endregion

        [Browsable(false)]
        public virtual bool IsChanged
        {
            get
            {
                // True when there is no XML root, which includes any item after Dispose.
                return Root == null;
            }
        }

        protected internal ItemList _classes;
        [Browsable(false)]
        public virtual ItemList Classes
        {
            get
            {
                // Not built here; subclasses fill _classes, and Dispose clears it under a lock.
                return _classes;
            }
        }

        [Browsable(false)]
        protected internal virtual bool IsVirtual
        {
            get
            {
                // Virtual items never write attributes and never resolve item links.
                return false;
            }
        }

        [Category("Main"), DisplayName("Описание"), Editor("qualenix.AttributeEditors.MemoTextEditor, qualenixLib", typeof(System.Drawing.Design.UITypeEditor))]
        public virtual String Hint
        {
            get
            {
                return GetAttrValue("Hint");
            }
            set
            {
                SetAttrValue("Hint", value);
            }
        }

        [Browsable(false)]
        public virtual string TypeLabel
        {
            get
            {
                // The label comes from the item type, not from the item itself.
                return Types.getLabel(this.ItemType);
            }
        }

        #region constructors

        protected Item()
            : base()
        {
        }

        public Item(Item owner)
            : this()
        {
            // The owner is fixed here, and Connection, FullId, AccessLevel and the other inherited
            // values are derived from it.
            _owner = owner;
        }

        ~Item()
        {
            // The flag tells Dispose that it is running from the finalizer, where calling
            // GC.SuppressFinalize is unnecessary.
            _isDirectCall = false;
            Dispose();
        }

        #endregion constructors

        public virtual void Dispose()
        {
            // Only the first call does any work.
            if (IsDisposed)
                return;

            // The flag is set before any cleanup, so Root, GetAttrValue and FireOnChange stop
            // working as soon as disposal starts and a re-entrant Dispose returns at once.
            _isDisposed = true;
            if (_isDirectCall)
            {
                GC.SuppressFinalize(this);
            }

            if (_childs != null)
            {
                _childs.Dispose();
                _childs = null;
            }

            if (_methods != null)
            {
                _methods.Dispose();
                _methods = null;
            }

            if (_classes != null)
            {
                // Locking on the list makes code that locks _classes wait until the list has been
                // emptied and released.
                lock (_classes)
                {
                    _classes.Clear();
                    _classes.Dispose();
                    _classes = null;
                }
            }

            if (change_timer != null)
            {
                change_timer.Stop();
                // Removing an equal delegate detaches the handler added in FireOnChange.
                change_timer.Tick -= new EventHandler(change_timer_Tick);
                change_timer.Dispose();
            }

            if (_item_map != null)
            {
                _item_map.Clear();
                _item_map = null;
            }

            if (_ds != null)
            {
                _ds.Dispose();
                _ds = null;
            }

            if (_childs != null)
            {
                _childs.Clear();
                _childs = null;
            }

            if (_find_map != null)
            {
                _find_map.Clear();
                _find_map = null;
            }

            if (_methods != null)
            {
                _methods.Clear();
                _methods = null;
            }

            // Getters that check RemoteItem fall back to local data or defaults after this.
            _remoteItem = null;
        }

        /// <summary>
        /// Обработчик исключений. Переопределяется в наследниках.
        /// </summary>
        /// <param name="exception">
        /// Исключение
        /// </param>
        protected internal void showException(System.Exception exception)
        {
            // The item is passed along so the message can name where the failure happened.
            Messages.showException(exception, this);
        }

        #region change name and label

        /// <summary>
        /// Base items cannot be renamed; subclasses override this.
        /// </summary>
        public virtual void Rename(String new_name)
        {
        }

        public virtual Boolean Remove()
        {
            // Removal of a base item is just disposal, and it reports false when the item was
            // already disposed.
            if (IsDisposed)
                return false;

            this.Dispose();
            return true;
        }

        public void setLink(xmlElement data_root, Item item, String name)
        {
            // Objects are linked through linkObject with "*", which copies the whole object's data
            // into the link element.
            if (item is Object)
            {
                this.linkObject(data_root, item as qualenix.Object, name, "*");
                return;
            }
            // For other items the old link is removed first; the element gets a relative link, and
            // a same-named attribute holds the item's Label.
            removeLink(data_root, name);
            xmlElement e = data_root.ForceElement(name);

            if (e != null)
                e.SetAttribute("link", this.GetRelativeId(item));
            data_root.SetAttribute(name, item.Label);
        }

        public static void removeLink(qualenix.xmlElement data_root, String name)
        {
            if (data_root == null)
                return;

            // Both the child elements and the attribute with this name are removed, because a link
            // is stored in both forms.
            data_root.RemoveNodes(name);
            data_root.RemoveAttribute(name);
        }

        public void linkObject(xmlElement data_root, Object linking_object, String name, String xq)
        {
            if (data_root == null || linking_object == null)
                return;
            // All edits happen inside one UpdateObject scope on the document, so they are grouped
            // as a single update.
            using (new UpdateObject(data_root.OwnerDocument))
            {
                removeLink(data_root, name);
                if (!String.IsNullOrEmpty(xq))
                {
                    xq = xq.Trim();
                }
                xmlElement el = null;
                if (!String.IsNullOrEmpty(xq))
                {
                    bool lfFullObject = false;
                    // Other queries are wrapped so their result becomes an OBJECT element: "@Name"
                    // becomes "element OBJECT { (@Name) }". "." and queries already starting with
                    // "element OBJECT" are used as they are.
                    if (!xq.Equals(".") && !xq.Equals("*") && (!xq.StartsWith("element OBJECT")))
                    {
                        xq = "element OBJECT { (" + xq + ") }";
                    }
                    else
                    {
                        if (xq.Equals("*"))
                        {
                            // "*" copies the whole object and marks it so bookkeeping attributes
                            // are removed below.
                            xq = ".";
                            lfFullObject = true;
                        }
                    }

                    String r = linking_object.Root.XQuery(xq);
                    if (!String.IsNullOrEmpty(linking_object.Root.Error))
                    {
                        // A query error is reported, but the method goes on and still writes the
                        // link.
                        Messages.showException(new Exception("Ошибка при получении данных из ссылки \"" + linking_object.DisplayLabel + "\" в поле \"" + name + "\"\nError: " + linking_object.Root.Error + "\nXQuery: " + xq));
                    }
                    if (!String.IsNullOrEmpty(r))
                    {
                        using (xmlDocument doc = new xmlDocument())
                        {
                            if (doc.LoadXML(r))
                            {
                                if (doc.Root != null)
                                {
                                    // The copied root is renamed to the field name, and STATIC and
                                    // DETAILS nodes are not copied.
                                    doc.Root.Name = name;
                                    doc.RemoveNodes("//(STATIC, DETAILS)");
                                    if (lfFullObject)
                                    {
                                        // A full copy drops the author, owner, user, update and
                                        // version attributes.
                                        doc.Root.RemoveNodes("@Author, @Owner, @user, @update, @Version");
                                    }

                                    el = data_root.AppendChild(doc.Root) as xmlElement;
                                }
                            }
                        }
                    }
                }
                if (el == null)
                {
                    // When the query gave nothing usable, an empty element is forced so the link
                    // can still be stored.
                    el = data_root.ForceElement(name);
                    if (el == null)
                        return;
                }

                el.SetAttribute("link", GetRelativeId(linking_object));
                // Unlike setLink, the shown text here is the linked object's Name, not its Label.
                data_root.SetAttribute(name, linking_object.Name);
            }
        }

        /// <summary>
        /// Начать групповую обработку (без перерисовывания)
        /// Для окончания групповой обработки вызвать EndUpdate()
        /// </summary>
        [Obsolete("Используйте using (UpdateObject)", true)]
        public virtual void BeginUpdate()
        {
            // Marked obsolete with error set to true, so any new call fails to compile;
            // UpdateObject scopes replace it.
            Interlocked.Increment(ref upd_level);
        }

        /// <summary>
        /// Закончить групповую обработку с перерисовкой если Counter != 0
        /// </summary>
        [Obsolete("Используйте using (UpdateObject)", true)]
        public virtual void EndUpdate()
        {
        }

        /// <summary>
        /// Закончить групповую обработку с перерисовкой если Counter != 0
        /// </summary>
        [Obsolete("Используйте using (UpdateObject)", true)]
        public virtual void EndUpdate(bool recalc)
        {
            // Only the outermost EndUpdate, the one that brings the counter to zero, resets the
            // caches and raises a debounced change.
            Interlocked.Decrement(ref upd_level);

            if (Counter > 0)
                return;

            Reset();
            FireOnChange();
        }

        #endregion change name and label

        public bool DoAction(ixreTra.Action action)
        {
            if (!action.IsValid)
                return false;

            return false;
        }

        [Browsable(false)]
        public virtual Part Part
        {
            get
            {
                // Self when this is a Part, otherwise the nearest Part ancestor, or null.
                return this as Part ?? (Owner != null ? Owner.Part : null);
            }
        }

        /// <summary>
        /// Хранилище
        /// </summary>
        [DisplayName("Хранилище"), ReadOnly(true), Category("Системные"), Browsable(false)]
        [System.Obsolete("Используйте Base", false)]
        public virtual StorageDomain Storage
        {
            get
            {
                // Kept as an alias; both names return the same cached storage domain.
                return Base;
            }
        }

        /// <summary>
        /// База данных
        /// </summary>
        [DisplayName("База данных"), ReadOnly(true), Category("Системные"), Browsable(false)]
        public virtual StorageDomain Base
        {
            get
            {
                // With no Domain, an error is shown on every call and the cached value, possibly
                // null, is returned.
                if (Domain == null)
                {
                    Messages.showException(new Exception("Domain == null for item " + FullId));
                    return _base;
                }
                // The domain itself when it is a StorageDomain, otherwise that domain's Base. The
                // value is cached, so later changes to the domain chain are not picked up.
                return _base ?? (_base = (Domain as StorageDomain ?? Domain.Base));
            }
        }
    }
}
