using System.Collections.Generic;
using talriZa;
using ixreTra.Views;

namespace qualenix
{
    /// <summary>
    /// Реестр соединений и фабрика элементов: по дескриптору элемента сервера выдает уже
    /// известный элемент (по его FullId в реестре соединения) или создает обертку нужного
    /// класса по типу и подтипу элемента.
    /// </summary>
    public static class ItemFactory
    {
        private static readonly List<Connection> _connections = new List<Connection>();

        private static Connection _connection;

        private static Class _system_link_class;

        /// <summary>
        /// Идентификатор системного класса ссылок (методы полей-ссылок).
        /// </summary>
        internal const string SYSTEM_LINK_CLASS_PATH = "/D:SYSTEM/C:Link";

        public static List<Connection> Connections
        {
            get { return _connections; }
        }

        /// <summary>
        /// The current connection: the one set, else the first one open.
        /// </summary>
        public static Connection Connection
        {
            get
            {
                if (_connection != null && !_connection.IsDisposed && _connections.Contains(_connection))
                    return _connection;
                lock (_connections)
                    return _connections.Count > 0 ? _connections[0] : null;
            }
            set { _connection = value; }
        }

        /// <summary>
        /// Классы, которые в режиме отладки подменяются другими: id класса -> путь подменяющего.
        /// </summary>
        public static Dictionary<string, string> DebugClasses { get; set; }

        public static bool InDebug(string id)
        {
            Dictionary<string, string> map = DebugClasses;
            return map != null && !string.IsNullOrEmpty(id) && map.ContainsKey(id);
        }

        /// <summary>
        /// The SYSTEM class whose methods serve link fields of classes that have none of their own.
        /// </summary>
        public static Class SystemLinkClass
        {
            get
            {
                if (_system_link_class == null || _system_link_class.IsDisposed)
                {
                    Connection conn = Connection;
                    Host host = conn != null ? conn.MainHost : null;
                    _system_link_class = host != null ? host.FindClass(SYSTEM_LINK_CLASS_PATH) : null;
                }
                return _system_link_class;
            }
        }

        /// <summary>
        /// Every live item registered in the open connections.
        /// </summary>
        public static ItemList GetItems()
        {
            var list = new ItemList(UniqueType.FullId);
            lock (_connections)
                foreach (Connection conn in _connections)
                    foreach (Item item in conn.RegisteredItems)
                        list.Add(item, false);
            return list;
        }

        /// <summary>
        /// The item the server element stands for, with its owner found the same way.
        /// </summary>
        public static Item getStorageItem(QUALENIXItem item)
        {
            if (item == null) return null;
            Item found = FindRegistered(item);
            if (found != null) return found;
            QUALENIXItem remote_owner = item.Owner;
            Item owner = remote_owner != null ? getStorageItem(remote_owner) : null;
            return Create(item, owner ?? Connection);
        }

        /// <summary>
        /// Like getStorageItem, but under owner unless the server names another owner.
        /// </summary>
        public static Item ForceItem(Item owner, QUALENIXItem item)
        {
            if (item == null) return null;
            Item found = FindRegistered(item);
            if (found != null) return found;
            // Items kept by their owner only (the objects of a class).
            if (owner != null && owner.TryGetItem(Clean(item.FullId), out found) && !found.IsDisposed)
                return found;
            QUALENIXItem remote_owner = item.Owner;
            if (remote_owner != null && (owner == null || Clean(remote_owner.FullId) != owner.FullId))
            {
                Item real_owner = getStorageItem(remote_owner);
                if (real_owner != null) owner = real_owner;
            }
            return Create(item, owner ?? Connection);
        }

        /// <summary>
        /// An item by id or path from owner; a bare OID is taken as a class id.
        /// </summary>
        public static Item findStorageItem(Item owner, string id)
        {
            if (owner == null || string.IsNullOrEmpty(id)) return null;
            Item item = owner.FindItem(id);
            if (item == null && Utils.IsOID(id))
                item = owner.FindItem("C:" + id);
            return item;
        }

        /// <summary>
        /// The views (links) of the domain XML root: classes (ClassView) or domains (DomainView),
        /// told apart by the prefix of the last step of each link.
        /// </summary>
        public static ItemList CreateViews(xmlElement root, Item owner, ItemType type)
        {
            var list = new ItemList(UniqueType.FullId);
            StructureItem own = owner as StructureItem;
            if (root == null || own == null) return list;
            xmlNodeList links = root.SelectNodes("LINKS/LINK");
            if (links == null) return list;
            foreach (xmlNode node in links)
            {
                xmlElement el = node as xmlElement;
                if (el == null) continue;
                string link = el.GetAttribute("link");
                int slash = link.LastIndexOf('/');
                string step = slash >= 0 ? link.Substring(slash + 1) : link;
                string prefix = step.Length > 1 && step[1] == ':' ? step.Substring(0, 1) : string.Empty;
                if (type == ItemType.ClassView && prefix == Types.getPrefix(ItemType.Class))
                    list.Add(new ClassViewClient(el, own));
                else if (type == ItemType.DomainView && prefix == Types.getPrefix(ItemType.Domain))
                    list.Add(new DomainView(el, own));
            }
            return list;
        }

        private static string Clean(string full_id)
        {
            return (full_id ?? string.Empty).Replace("qualenix://", string.Empty);
        }

        private static Item FindRegistered(QUALENIXItem item)
        {
            string key = Clean(item.FullId);
            if (key.Length == 0) return null;
            lock (_connections)
                foreach (Connection conn in _connections)
                {
                    Item found;
                    if (conn.TryGetItem(key, out found) && !found.IsDisposed)
                        return found;
                }
            return null;
        }

        /// <summary>
        /// The wrapper for the server element's type; a domain's class comes from its subtype,
        /// and the domains directly under a host (or of subtype PART) are its parts.
        /// </summary>
        private static Item Create(QUALENIXItem item, Item owner)
        {
            if (item is QUALENIXHost) return new Host((QUALENIXHost)item, owner);
            if (item is QUALENIXClass) return new Class(item, owner);
            if (item is QUALENIXObject) return new Object((QUALENIXObject)item, owner as Class);
            if (item is QUALENIXFolder) return new Dir((QUALENIXFolder)item, owner, null);
            if (item is QUALENIXRole) return new Role((QUALENIXRole)item, owner);
            if (item is QUALENIXUser) return new User((QUALENIXUser)item, owner);
            if (item is QUALENIXIndex) return new Index(owner as Index, (QUALENIXIndex)item, item.Name, string.Empty);
            QUALENIXDomain domain = item as QUALENIXDomain;
            if (domain == null) return null;
            if (owner is Host) return new Part(domain, owner);
            if (item.Type == QUALENIXItem.ItemType.SOLUTION_ITEM) return new DomainSolution(domain, owner);
            switch (item.SubType.ToUpperInvariant())
            {
                case "PART":
                    return new Part(domain, owner);
                case "ORGANIZATION":
                case "BASE":
                    return new DomainOrganization(domain, owner);
                case "SOLUTION":
                case "WORKPLACE":
                    return new DomainSolution(domain, owner);
                case "CONFIGURATION":
                    return new DomainConfiguration(domain, owner);
                case "DEVELOPER":
                    return new DomainDeveloper(domain, owner);
                case "MODULE":
                    return new DomainModule(domain, owner);
                case "EXECUTABLE":
                    return new ExecutableDomain(domain, owner);
                case "USER":
                    return new DomainUser(domain, owner);
                default:
                    return new Domain(domain, owner);
            }
        }
    }
}
