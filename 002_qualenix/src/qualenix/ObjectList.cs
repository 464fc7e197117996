using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace qualenix
{
    /// <summary>
    /// Список идентификаторов (oid) объектов класса: контекст запуска метода над несколькими
    /// объектами. Объект может принадлежать и подклассу, тогда его класс запоминается вместе с
    /// oid.
    /// </summary>
    public class ObjectList : Item, IEnumerable<string>
    {
        private readonly List<string> _oids = new List<string>();

        private readonly Dictionary<string, Class> _classes = new Dictionary<string, Class>();

        private readonly Dictionary<string, string> _packs = new Dictionary<string, string>();

        public ObjectList()
        {
        }

        public ObjectList(Class cls) : base(cls)
        {
            _class = cls;
        }

        public ObjectList(Object obj) : this(obj != null ? obj.Class : null)
        {
            if (obj != null) Add(obj.oid);
        }

        public ObjectList(Class cls, string[] oids) : this(cls)
        {
            AddRange(oids);
        }

        /// <summary>
        /// The objects of the list; the class is the first object's.
        /// </summary>
        public ObjectList(ItemList objects) : this()
        {
            foreach (Item item in objects)
            {
                Object obj = item as Object;
                if (obj == null) continue;
                if (_class == null)
                {
                    _class = obj.Class;
                    _owner = obj.Class;
                }
                Add(obj.Class, obj.oid);
            }
        }

        public override ItemType ItemType
        {
            get { return ItemType.ObjectList; }
        }

        public override string Name
        {
            get { return Class != null ? Class.Name : string.Empty; }
            set { }
        }

        public override string Label
        {
            get { return (Class != null ? Class.Label : string.Empty) + " [" + Count + "]"; }
            set { }
        }

        public override int ImageIndex
        {
            get { return Images.GetImageIndex(Icons.Objects); }
        }

        public override AccessLevel AccessLevel
        {
            get { return Class != null ? Class.AccessLevel : AccessLevel.None; }
        }

        public int Count
        {
            get { return _oids.Count; }
        }

        public string this[int index]
        {
            get { return _oids[index]; }
        }

        /// <summary>
        /// The oids separated by spaces, as the server takes a list of objects.
        /// </summary>
        [Browsable(false)]
        public string Text
        {
            get { return string.Join(" ", _oids); }
        }

        /// <summary>
        /// The objects themselves, each got from its own class.
        /// </summary>
        [Browsable(false)]
        public ItemList Objects
        {
            get
            {
                var list = new ItemList(UniqueType.FullId);
                foreach (string oid in _oids)
                {
                    Class cls = ClassOf(oid);
                    if (cls != null)
                        list.Add(cls.GetObject(oid));
                }
                return list;
            }
        }

        /// <summary>
        /// The class of the object with this oid: the one it was added with, else the list's.
        /// </summary>
        public Class ClassOf(string oid)
        {
            Class cls;
            return _classes.TryGetValue(oid, out cls) && cls != null ? cls : Class;
        }

        /// <summary>
        /// The pack of a list got by getList.
        /// </summary>
        public string Pack { get; private set; }

        /// <summary>
        /// The packs the objects were added from, each once, in the order of addition.
        /// </summary>
        public string[] Keys
        {
            get
            {
                var keys = new List<string>();
                foreach (string oid in _oids)
                {
                    string pack = PackOf(oid);
                    if (!keys.Contains(pack)) keys.Add(pack);
                }
                return keys.ToArray();
            }
        }

        private string PackOf(string oid)
        {
            string pack;
            return _packs.TryGetValue(oid, out pack) ? pack : string.Empty;
        }

        /// <summary>
        /// The objects of one pack.
        /// </summary>
        public ObjectList getList(string key)
        {
            var list = new ObjectList(Class) { Pack = key };
            foreach (string oid in _oids)
                if (PackOf(oid) == key)
                    list.Add(_classes[oid], key, oid);
            return list;
        }

        /// <summary>
        /// The XML of the objects of the list (OBJECTS/OBJECT), read from the server.
        /// </summary>
        public string LoadObjectsXml()
        {
            return Class != null ? Class.LoadObjectsXml(this) : string.Empty;
        }

        public void SaveObjects(xmlDocument doc)
        {
            if (Class != null) Class.SaveObjects(doc);
        }

        public bool Contains(string oid)
        {
            return _classes.ContainsKey(oid);
        }

        /// <summary>
        /// An oid already in the list is not added twice.
        /// </summary>
        public void Add(string oid)
        {
            Add(null, oid);
        }

        public void Add(Class cls, string oid)
        {
            if (string.IsNullOrEmpty(oid) || _classes.ContainsKey(oid)) return;
            _oids.Add(oid);
            _classes.Add(oid, cls);
        }

        public void Add(Class cls, string pack, string oid)
        {
            Add(cls, oid);
            if (!string.IsNullOrEmpty(oid)) _packs[oid] = pack ?? string.Empty;
        }

        public void AddRange(IEnumerable<string> oids)
        {
            if (oids == null) return;
            foreach (string oid in oids)
                Add(oid);
        }

        public void Remove(string oid)
        {
            if (_classes.Remove(oid))
                _oids.Remove(oid);
            _packs.Remove(oid);
        }

        public void Clear()
        {
            _oids.Clear();
            _classes.Clear();
            _packs.Clear();
        }

        /// <summary>
        /// Moves every object of the list into the class on the server.
        /// </summary>
        public void MoveTo(Class cls)
        {
            Transfer(cls, true);
        }

        /// <summary>
        /// Copies every object of the list into the class on the server.
        /// </summary>
        public void CopyTo(Class cls)
        {
            Transfer(cls, false);
        }

        private void Transfer(Class cls, bool move)
        {
            if (cls == null || cls.RemoteClass == null) return;
            foreach (Item item in Objects)
            {
                Object obj = item as Object;
                if (obj == null || obj.RemoteObject == null) continue;
                using (var result = move ? obj.RemoteObject.MoveTo(cls.RemoteClass) : obj.RemoteObject.CopyTo(cls.RemoteClass))
                    if (result == null || !result.Validate)
                        throw new QualenixException(obj.RemoteObject.error, obj);
            }
        }

        public string[] ToArray()
        {
            return _oids.ToArray();
        }

        public IEnumerator<string> GetEnumerator()
        {
            return _oids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _oids.GetEnumerator();
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            Clear();
            base.Dispose();
        }
    }
}
