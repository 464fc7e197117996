/*
 * Client-side proxy for one server host in a connection, backed by a remote host object. Most
 * properties read the remote side once and cache the result in fields. These are tri-state ints
 * for booleans, and null or Undefined for objects. The private Reset(goal) clears those caches so
 * the next access re-queries. Server events drive reconnection: they reset the host and its
 * children, fire OnActivate or OnDeactivate, and then raise the change notification. Related
 * hosts, parts, domains and classes are wrapped through ItemFactory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using telveTor.Branding;

namespace qualenix
{
    public class Host : StructureItem
    {
        public override string FullLabel { get { return Label; } }
        #region Private members
        [System.ComponentModel.DefaultValue(false)]
        internal bool IsStarting { get; private set; }

        #region служебные переменные
        /// <summary>
        /// Lazy caches. Each is null until first read and is filled from RemoteHost. Dispose
        /// releases the lists and sets them to null.
        /// </summary>
        private ItemList _public_methods;
        private ItemList _hosts;
        private ItemList _parts;
        private ItemList _starts;
        private Host _support_host;
        private string _support_id;
        private Domain _domain;
        private Domain _develope;
        private Domain _work;
        private readonly Connection _connection;
        private Dir appdir;
        private Dir _dir;

        private Branding _hostBranding;
        #endregion

        internal override ItemList PublicMethods
        {
            get
            {
                // Collects the public instance methods of every class the remote host lists as
                // public. Ids that do not resolve to a Class are skipped. The list is unique by
                // Name.
                if (_public_methods == null)
                {
                    _public_methods = new ItemList(UniqueType.Name);
                    if (RemoteHost.Publics != null)
                    {
                        foreach (string class_id in RemoteHost.Publics)
                        {
                            Class cls = ItemFactory.findStorageItem(this, class_id) as Class;
                            if (cls != null && cls.InstMethods != null)
                            {
                                foreach (Method m in cls.InstMethods)
                                {
                                    if (m.Modifier == MethodArea.Public)
                                        _public_methods.Add(m, false);
                                }
                            }
                        }
                    }
                }
                return _public_methods;
            }
        }
        public Branding Branding
        {
            get
            {
                if (_hostBranding == null)
                {
                    // Resolved once per host id and kept for the lifetime of this object.
                    _hostBranding = Branding.GetBrandingByHostId(Id);
                }
                return _hostBranding;
            }
        }
        private talriZa.QUALENIXHost.AbilityExtensionFlags _ability_extention = talriZa.QUALENIXHost.AbilityExtensionFlags.Undefined;
        public talriZa.QUALENIXHost.AbilityExtensionFlags AbilityExtension
        {
            get
            {
                // Undefined acts as the "not yet read" marker. Reset(ResetGoal.All) restores it so
                // the flags are fetched again.
                if (_ability_extention == talriZa.QUALENIXHost.AbilityExtensionFlags.Undefined)
                {
                    _ability_extention = RemoteHost.AbilityExtension;
                }
                return _ability_extention;
            }
        }
        /// <summary>
        /// Uses the host's own connection when the field is set, otherwise the one inherited from
        /// the base item.
        /// </summary>
        public override Connection Connection { get { return _connection == null ? base.Connection : _connection; } }
        
        #endregion
        #region Public members
        
        /// <summary>
        /// Возвращает тип объекта
        /// </summary>
        public override qualenix.ItemType ItemType { get { return ItemType.Host; } }

        /// <summary>
        /// Возвращает системный идентификатор хоста
        /// </summary>
       [System.ComponentModel.Browsable(false)]
        public string SSID { get { return RemoteHost.SSID; } }
        
        [System.ComponentModel.Browsable(false)]
        public ItemList Organizations { get { return Work.FindConfigItems(".//D[@t='ORGANIZATION' or @t='BASE']"); } }
        public override System.Drawing.Color ForeColor
        {
            get { return !OnLine ? global::System.Drawing.Color.Silver : base.ForeColor;  }
        }

        public override string Version
        {
            get
            {
                if (_version == null)
                {
                    // While offline, the method returns "?" without caching it, so a later call
                    // made once the host is online still reads the real version.
                    if (!OnLine)
                        return "?";
                    // The app directory is reset first, so the file listing and the library
                    // version are fresh. A missing library is cached as an empty string.
                    AppDir.Reset();
                    File odalib = AppDir.GetFile("qualenixLib.dll");
                    _version = odalib != null ? odalib.Version : string.Empty;
                }
                return _version;
            }
        }

        /// <summary>
        /// Список наследуемых решений
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ItemList InheritingSolutions
        {
            get
            {
                // The list is unique by Id, so a solution reachable through several hosts appears
                // once.
                ItemList l = new ItemList(UniqueType.Id);
                l.AddRange(Domain.InheritingSolutions);
                // With a support host, its solutions are added only while it is online. Without
                // one, the solutions of every other online host in Hosts are added.
                if (SupportHost != null)
                {
                    if (SupportHost.OnLine)
                        l.AddRange(SupportHost.InheritingSolutions);
                }
                else
                {
                    // если ВС работает без BS то используем все включённые хосты
                    foreach (Host o in Hosts)
                        if (o.OnLine && o.Id != Id)
                            l.AddRange(o.Domain.InheritingSolutions);    
                }
                return l;
            }
        }
        internal Class DetailsClass { get { return System == null ? null : System.GetClass("ORG_DETAILS"); } }
        public override bool CanRemove { get { return false; } }

        public HostStates HostState
        {
            get
            {
                // Off when not connected, Ready when connected but inactive, and On only when both
                // are true.
                if (!Connected) return HostStates.Off;
                else if (!Active) return HostStates.Ready;
                else return HostStates.On;
            }
        }

        #region версия 2

        #region Объекты
        public string IP { get { return RemoteHost.Address; } }
        public string WebPort { get {  return RemoteHost.WebPort.ToString(); } }
        public string HTML { get { return "http://" + IP; } }

        #region Объекты
        /// <summary>
        /// Возвращает идентификатор центрального хоста
        /// </summary>
        private string SupportId
        {
            get
            {
                // A null result is not cached, so the remote id is asked for again on the next
                // call.
                return _support_id == null
                    ? (_support_id = RemoteHost.SupportID)
                    : _support_id;
            }
        }
        public Host SupportHost
        {
            get
            {
                // As with SupportId, a host lookup that returns null is repeated on each access.
                return _support_host == null
                    ? (_support_host = Connection.FindHost(SupportId))
                    : _support_host;
            }
        }

        /// <summary>
        /// Возвращает список хостов используемых данным
        /// </summary>
        public ItemList Hosts
        {
            get
            {
                if (_hosts == null)
                {
                    // Each remote host is wrapped through ItemFactory.ForceItem. This list is not
                    // unique-keyed.
                    _hosts = new ItemList();
                    if (RemoteHost.Hosts != null)
                        foreach (talriZa.QUALENIXHost h in RemoteHost.Hosts)
                            _hosts.Add(ItemFactory.ForceItem(this, h) as Host);
                }
                return _hosts;
            }
        } 

        [Obsolete("Будет удалено", false)]
        public Object HostObject { get { return ItemFactory.ForceItem(this, RemoteHost.Object) as Object; } }
        #endregion
        #region Административные данные и вспомогательные функции
        /// <summary>
        /// Возвращает список ролей
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override ItemList AllRoles { get { return Domain.AllRoles; } }

        public string TrafficIn { get { return Utils.ByteSizeToString(RemoteHost.TrafficIn); } }
        public string TrafficOut { get { return Utils.ByteSizeToString(RemoteHost.TrafficOut); } }
        /// <summary>
        /// The sum of inbound and outbound traffic, cast to int. The string forms above use the
        /// byte-size formatter instead.
        /// </summary>
        public int Traffic { get { return (int)(RemoteHost.TrafficIn + RemoteHost.TrafficOut); } }
        public int TrIn { get { return (int)RemoteHost.TrafficIn; } }
        public int TrOut { get { return (int)RemoteHost.TrafficOut; } }

        /// <summary>
        /// Tri-state cache: -1 means not yet read, 0 means false, 1 means true. Reset does not
        /// clear this one.
        /// </summary>
        private int _is_local = -1;

        #endregion

        #endregion

        internal talriZa.QUALENIXHost RemoteHost { get { return RemoteItem as talriZa.QUALENIXHost; } }

        #region Объекты
        /// <summary>
        /// Возвращает список частей на хосте
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ItemList Parts
        {
            get
            {
                if (_parts == null)
                {
                    // The list is unique by Id. The remote part list is disposed by the using
                    // block once every part has been wrapped.
                    _parts = new ItemList(UniqueType.Id);
                    if (RemoteHost != null)
                    {
                        using (talriZa.QUALENIXItemList pl = RemoteHost.Parts)
                        {
                            if (pl != null)
                            {
                                foreach (talriZa.QUALENIXDomain p in pl)
                                    _parts.Add(ItemFactory.getStorageItem(p));
                            }
                        }
                    }
                }
                return _parts;
            }
            set 
            {
                if (_parts != value)
                    _parts = value;
            }
        }

        public override Item Owner
        {
            // The owner is the support host when one exists, otherwise the connection. The cast to
            // Item lets the ?? operator combine the two types. The result is cached in _owner.
            get { return _owner ?? (_owner = (Item)SupportHost ?? Connection); }
        }

        [System.ComponentModel.Browsable(false)]
        public override ItemList AllClasses
        {
            get
            {
                ItemList l = new ItemList();
                // Parts are only walked while online, so an offline host reports no classes.
                if (OnLine)
                    foreach (Part p in Parts)
                        l.AddRange(p.AllClasses);
                return l;
            }
        }

        public override Domain Domain { get { return _domain == null ? _domain = ItemFactory.getStorageItem(RemoteHost.Domain) as Domain : _domain; } }
        /// <summary>
        /// Возвращает объект системного домена хоста
        /// </summary>

        private Part _system;
        public Part System { get { return _system == null ? _system = ItemFactory.getStorageItem(RemoteHost.System) as Part : _system; } }
        /// <summary>
        /// Возвращает объект домена разработки хоста
        /// </summary>
        public Domain Develope
        {
            get 
            {
                // Looked up by a fixed id inside the host domain and cached. Reset does not clear
                // _develope or _work.
                return _develope ?? (_develope = Domain.FindDomain("D:DEVELOPE"));
            }
        }
        /// <summary>
        /// Возвращает объект рабочего домена хоста
        /// </summary>
        public Domain Work
        {
            get
            {
                return _work ?? (_work = Domain.FindDomain("D:WORK"));
            }
        }
        public override Class Class
        {
            get
            {
                return Domain == null ? null : Domain.Class;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public override ItemList Classes
        {
            get
            {
                ItemList l = new ItemList();
                foreach (Domain d in Domains)
                    l.AddRange(d.Classes);
                return l;
            }
        }
        public ItemList Starts
        {
            get
            {
                if (_starts == null)
                {
                    // Keeps only classes from the remote start list that resolve to a Class, have
                    // their Start flag set and have a binary.
                    _starts = new ItemList(UniqueType.Id);
                    talriZa.QUALENIXStringsList sl = RemoteHost.Starts;
                    if (sl != null)
                        foreach (string str in sl)
                        {
                            Class cls = ItemFactory.findStorageItem(this, str) as Class;
                            if (cls != null && cls.Start && cls.HasBin)
                                _starts.Add(cls, false);
                        }
                }
                return _starts;
            }
        }
        #endregion
        #region GetSet
        [System.ComponentModel.Browsable(false)]
        public bool IsLocal { get { if (_is_local < 0) _is_local = RemoteHost.isLocal ? 1 : 0; return _is_local == 1; } }

        private int _connected = -1;
        [System.ComponentModel.Browsable(false)]
        public bool Connected { get {
            // Same tri-state cache as _is_local. Reset(ResetGoal.All) sets it back to -1.
            if (_connected < 0) _connected = RemoteHost.Connected ? 1 : 0 ;
            return _connected == 1;
            } 
        }

        private int _active = -1;

        [System.ComponentModel.Browsable(false)]
        public bool OnLine { get { return Active && Connected; } }
        public bool Active
        {
            get { 
                if (_active < 0) 
                    _active = RemoteHost.Active ? 1 : 0;
                return _active == 1;
            }
            set 
            {
                // Reading Active first may query the remote side. An unchanged value is neither
                // sent to the server nor cached again.
                if (value == Active) return;
                RemoteHost.Active = value;
                _active = value ? 1 : 0;
            }
        }
        public bool IsSupport
        {
            get
            {
                return RemoteHost.IsSupport;
            }
            set
            {
                RemoteHost.IsSupport = value;
                // Setting true also registers this host as the connection's support host. Setting
                // false only updates the remote flag.
                if (value)
                    Connection.SupportHost = this;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public override int ImageIndex
        {
            get
            {
                // The support marker is layered onto every state icon. For example, active and
                // connected gives BYB for the current host and BGB for others. Inactive but
                // connected gives BY. Any other state, including active but disconnected, gives
                // BB.
                Icons i = IsSupport ? Icons.BBG : Icons.None;
                if(Active)
                {
                    if(Connected)
                    {
                        Icons ico = Connection.CurrentHost == this ? Icons.BYB : Icons.BGB;
                        return Images.GetImageIndex(ico, i);
                    }
                }
                else 
                    if (Connected) return Images.GetImageIndex(Icons.BY, i);
                return Images.GetImageIndex(Icons.BB, i);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Dir AppDir
        {
            get
            {
                if (appdir == null)
                    appdir = new Dir(RemoteHost.RootFolder, this, null);
                return appdir;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public override int SortIndex
        {
            get
            {
                // Localhost gets the smallest value, then the support host. Remaining hosts are
                // ordered On (-100), Ready (-95), then Off (-90).
                if (Name.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                    return -10000;
                if (RemoteHost.IsSupport)
                    return -1000;
                switch (HostState)
                {
                    case HostStates.On:
                        return -100;
                    case HostStates.Ready:
                        return -95;
                    default:
                        return -90;
                }
            }
        }
        /// <summary>
        /// Local hosts get an empty context id. Remote ones get "h+" followed by the context name.
        /// The value is computed once.
        /// </summary>
        public override string ContextId { get { return _context_id ?? (_context_id = IsLocal ? String.Empty : "h+" + ContextName); } }
        public override string FullPath { get { return Types.getPrefix(this) + ":" + Id; } }

        public override string RestAPI { get { return HTML; } }

        [System.ComponentModel.DefaultValue(false)]
        internal bool IsReconnect { get; private set; }

        #endregion

        public override Dir Dir
        {
            get
            {
                return _dir ?? (_dir = new Dir(RemoteHost.RootFolder, this, null));
            }
        }
        #endregion

        public override void Dispose()
        {
            // Each cached list is disposed and then set to null, so a later access would rebuild
            // it instead of using a disposed list.
            if (_public_methods != null)
            {
                _public_methods.Dispose();
                _public_methods = null;
            }
            if (_hosts != null)
            {
                _hosts.Dispose();
                _hosts = null;
            }
            if (_starts != null)
            {
                _starts.Dispose();
                _starts = null;
            }
            if (_parts != null)
            {
                _parts.Dispose();
                _parts = null;
            }
            base.Dispose();
        }

        protected override string additionToString()
        {
            StringBuilder str = new StringBuilder(1024);
            if (OnLine)
            {
                string ver;
                // Trims the last version component. For example, "3.2.1" has its last dot at index
                // 3 and becomes "3.2", giving " {3.2}". Without a dot, the short version number is
                // used instead, and 0 produces no suffix.
                int i = Version.LastIndexOf('.');
                if (i > 0)
                    ver = Version.Substring(0, i);
                else
                {
                    int v = Utils.GetShortVersion(Version);
                    ver = (v == 0 ? String.Empty : v.ToString());
                }

                if (!String.IsNullOrEmpty(ver))
                {
                    str.Append(" {");
                    str.Append(ver);
                    str.Append('}');
                }
                // The count of assigned admins is appended only for the connection's current host,
                // and only when the viewer is an admin.
                if (this == Connection.CurrentHost && AccessLevel == AccessLevel.Admin)
                {
                    ItemList l = GetUsers(talriZa.QUALENIXItem.UsersTypes.Assigned);
                    if (l != null && l.Count > 0)
                    {
                        str.Append(" (");
                        str.Append(l.Count);
                        str.Append(" адмн.)");
                    }
                }
            }
            return str.ToString();
        }
        public override ItemList FindItems(string id)
        {
            // Combines the base search results with the results from every part on this host.
            ItemList l = base.FindItems(id);
            foreach (Part p in Parts)
                l.AddRange(p.FindItems(id));
            return l;
        }
        public bool CheckLicense(Class cls)
        {
            return RemoteHost.CheckLicense(cls.Id);
        }
        public override void Reset()
        {
            Reset(ResetDepth.Self, ResetGoal.All);
        }
        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            // The base item is reset at Self depth only. Children are handled here instead. Childs
            // resets the hosts and roles one level. AllChilds resets the hosts, all roles and the
            // domain recursively with the same depth.
            base.Reset(ResetDepth.Self, goal);
            Reset(goal);
            switch (depth)
            {
                case ResetDepth.Childs:
                    ItemList lc = new ItemList(Hosts);
                    lc.AddRange(Roles);
                    foreach (Item c in lc)
                        c.Reset(ResetDepth.Self, goal);
                    break;
                case ResetDepth.AllChilds:
                    ItemList l = new ItemList(Hosts);
                    l.AddRange(AllRoles);
                    // _domain was cleared by Reset(goal), so this re-fetches the domain from
                    // storage before resetting it.
                    l.Add(Domain);
                    foreach (Item i in l)
                        i.Reset(depth, goal);
                    break;
            }
        }

        private void Reset(ResetGoal goal)
        {
            if (goal == ResetGoal.All)
            {
                // Clears every remote-backed cache so the next read goes back to the server. The
                // domain and system part are reset before their references are dropped.
                _active = _connected = -1;
                _support_id = null;
                _support_host = null;
                if(_domain != null)
                    _domain.Reset();
                if(_system != null)
                    _system.Reset();
                _hosts = null;
                _domain = null;
                _system = null;
                _starts = null;
                _ability_extention = talriZa.QUALENIXHost.AbilityExtensionFlags.Undefined;
            }
        }
        /// <summary>
        /// Генерирует новый уникальный идентификатор указанное кол-во раз для создания нового объекта
        /// </summary>
        /// <param name="count">Кол-во запрашиваемых OID</param>
        /// <returns>Массив новых OID</returns>
        public string[] GenerateOID(int count)
        {
            // Without a remote host, this returns an empty array. Otherwise the remote list is
            // copied to an array and then disposed.
            if (RemoteHost == null) return new string[0];
            using (talriZa.QUALENIXStringsList l = RemoteHost.GenerateID(count))
            {
                return l.ToArray();
            }
        }
        /// <summary>
        /// Генерирует новый уникальный идентификатор для создания нового объекта
        /// </summary>
        /// <returns>Новый OID</returns>
        public string GenerateOID()
        {
            if (RemoteHost == null) return string.Empty;
            return RemoteHost.GenerateID();
        }
        /// <summary>
        /// Запрашивает перезагрузку сервера
        /// </summary>
        /// <param name="force">Если true то выставляется атрибут принудительного (не)переподключения для клиентов (@f="1"). Если false то игнорируется</param>
        public void Restart(bool force)
        {
            // Non-admin callers get a silent no-op.
            if (AccessLevel != AccessLevel.Admin)
                return;
            RemoteHost.Restart(force);
        }
        /// <summary>
        /// Сохранить изменения
        /// </summary>
        /// <returns>true в любом случае</returns>
        public override bool Save()
        {
            // Saves every domain of this host, then the domains of all other hosts in the
            // connection. The result is true whatever happens.
            foreach (Domain dm in Domains)
                dm.Save();
            foreach (Host h in Connection.Hosts)
                if (h != this)
                    foreach (Domain dm in h.Domains)
                        dm.Save();
            return true;
        }
        /// <summary>
        /// Возвращает результат сравнения с другим объектом
        /// </summary>
        /// <param name="obj">Сравниваемый объект</param>
        /// <returns>0 если объект не того типа</returns>
        public override int CompareTo(object obj)
        {
            Host h = obj as Host;
            // Compares the online flag text plus the label. "False" sorts before "True", so an
            // offline host compares lower than an online one, and ties are broken by label.
            return h == null ? 0 : (OnLine.ToString() + Label).CompareTo(h.OnLine.ToString() + h.Label);
        }
        #endregion
        #region Конструкторы и деструкторы
        public Host(talriZa.QUALENIXHost h, Item own) : base(h, own) { }
        #endregion
        #region Methods
        public event HostEvent OnActivate;
        public event HostEvent OnDeactivate;

        /// <summary>
        /// Mode codes carried as the first element of a server event's object array.
        /// </summary>
        private enum HostEventMode : int
        {
            OldReconnect = -1,
            Reconnect = 0,
            UpdateCores = 1
        }

        protected override void ServerEvent(object event_info)
        {
            HostEventMode mode;
            // A null payload counts as a plain reconnect. Otherwise the first array element is
            // cast to the mode.
            if (event_info != null)
                mode = (HostEventMode)((object[])event_info)[0];
            else
                mode = HostEventMode.Reconnect;
            // Only the two reconnect modes are handled. UpdateCores events pass through without
            // any action.
            if ((mode == HostEventMode.OldReconnect) || (mode == HostEventMode.Reconnect))
            {
                // Caches are cleared first, so the OnLine check below reads fresh state from the
                // server.
                Reset(ResetDepth.Childs, ResetGoal.All);
                if (OnLine)
                {
                    IsReconnect = true;
                    if (OnActivate != null)
                        OnActivate(this);
                    Messages.showMessage(MessageType.Status, Label + ": ВКЛ.");
                }
                else
                {
                    // Going offline during startup clears the starting flag and fires
                    // OnDeactivate. Going offline after a reconnect, with a non-empty connection
                    // token, closes the whole application.
                    if (IsStarting)
                    {
                        IsStarting = false;
                        if (OnDeactivate != null)
                            OnDeactivate(this);
                        Messages.showMessage(MessageType.Status, Label + ": ВЫКЛ.");
                    }
                    else if (IsReconnect && Connection.Token != null && Connection.Token.Length > 0)
                        global::System.Windows.Forms.Application.Exit();
                }
                // The base handler and the change notification run for both the online and the
                // offline outcome.
                base.ServerEvent(event_info);
                FireOnChange();
            }
        }
        #endregion
    }
}
