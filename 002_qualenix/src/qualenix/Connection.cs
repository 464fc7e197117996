/*
 * Represents the root of the item tree for one session with a remote server, treating RemoteItem
 * as a talriZa.talriZa and exposing hosts, the current user, methods and runnable paths. Login
 * creates and authenticates the remote item, and until it succeeds most members return null, false
 * or an empty list because ServerItem is null. Hosts, the support host, the current host, the user
 * object and the autologin flag are cached in fields, and Reset and Logout clear them so the next
 * read rebuilds them from the server. Construction adds the instance to ItemFactory.Connections
 * and Logout removes it. Path helpers split strings that contain an "H:" host token and walk from
 * hosts through domains and classes to objects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Dynamic;
using System.Threading;
using System.Diagnostics;
using System.Linq;

namespace qualenix
{
    public class Connection : QualenixItem
    {
        /// <summary>
        /// Changed by IncMethodCount and DecMethodCount; volatile so reads on other threads see the
        /// latest write.
        /// </summary>
        public volatile int MethodCount = 0;

        [DefaultValue(true)]
        public bool Async { get; internal set; }

        /// <summary>
        /// Null before Login succeeds, after Logout, and whenever RemoteItem is not a
        /// talriZa.talriZa.
        /// </summary>
        public talriZa.talriZa ServerItem
        {
            get { return RemoteItem as talriZa.talriZa; }
        }

        #region login, logout for localhost

        /// <summary>
        /// The server logout runs first, then the local caches are cleared, then the connection is
        /// unregistered. RemoteItem is dropped last, so later ServerItem reads return null. Does
        /// nothing when not logged in.
        /// </summary>
        public void Logout()
        {
            if (ServerItem == null) return;
            ServerItem.Logout();

            ItemMap.Clear();
            // Setting _autologin to -1 marks it unknown, so the next AutoLogin read asks the
            // server again.
            _hosts = null; _support_host = null; _current_host = null; _user = null; _autologin = -1;
            ItemFactory.Connections.Remove(this);
            RemoteItem = null;
        }
        #endregion

        #region Hosts management
        ItemList _hosts = null;
        private Dictionary<string, Assembly> _assembies;
        protected Host _support_host = null;
        public ItemList Hosts
        {
            get
            {
                // The list is rebuilt when it is null or empty, so an empty answer from the server
                // is not cached and is asked for again on every read.
                if (_hosts == null || _hosts.Count <= 0)
                {
                    _hosts = new ItemList();
                    if (ServerItem != null)
                    {
                        talriZa.QUALENIXItemList list = ServerItem.Hosts;
                        if (list != null)
                        {
                            foreach (talriZa.QUALENIXHost host in list)
                            {
                                // Each server host is wrapped through ItemFactory.getStorageItem
                                // before it is stored.
                                _hosts.Add(ItemFactory.getStorageItem(host));
                            }
                        }
                    }
                }
                return _hosts;
            }
        }
        /// <summary>
        /// Returns the first host in Hosts order whose IsLocal is true, or null if there is none.
        /// </summary>
        public Host LocalHost
        {
            get
            {
                foreach (Host host in Hosts)
                {
                    if (host.IsLocal)
                        return host;
                }
                return null;
            }
        }
        /// <summary>
        /// Picks the local host first, then the support host, then the first online host, and
        /// returns null when none of these exists.
        /// </summary>
        public Host MainHost
        {
            get
            {
                if (LocalHost != null) return LocalHost;
                if (SupportHost != null) return SupportHost;
                foreach (Host host in Hosts)
                {
                    if (host.OnLine)
                        return host;
                }
                return null;
            }
        }
        /// <summary>
        /// Looks only at items already registered in ItemMap and does not query the server.
        /// </summary>
        public bool CheckItem(string FullId)
        {
            return ItemMap.ContainsKey(FullId);
        }
        public Item GetItem(string FullId)
        {
            qualenix.Item item;
            if (TryGetItem(FullId, out item)) return item;
            return null;
        }
        #endregion

        public CoreMode CoreMode { get; set; }

        public string Token { get; set; }

        [DefaultValue(true)]
        public bool Visible { get; private set; }
        readonly bool _show_login;

        /// <summary>
        /// Keyed by simple assembly name plus ".dll", for example "System.Core.dll". The map is
        /// built once from the assemblies loaded at the first read, and when two assemblies share a
        /// name the first one enumerated is kept.
        /// </summary>
        internal Dictionary<string, Assembly> Assemblies
        {
            get
            {
                if (_assembies == null)
                {
                    _assembies = new Dictionary<string, Assembly>();
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        string name = assembly.GetName().Name + ".dll";
                        if (!_assembies.ContainsKey(name))
                            _assembies.Add(name, assembly);
                    }
                }
                return _assembies;
            }
        }

        public override ItemType ItemType { get { return ItemType.Connection; } }

        public Connection()
        {
            // CoreMode is read before any caller can set it, so this sees the enum's default
            // value. The handler sends unhandled UI-thread exceptions to showException.
            if (CoreMode != CoreMode.Debug)
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            ItemFactory.Connections.Add(this);
        }
        public Connection(bool visible, bool login)
            : this()
        {
            // The this() call has already registered the connection before these two values are
            // stored.
            _show_login = login;
            Visible = visible;
        }

        public override string Label
        {
            get
            {
                // The getter always derives the label from the global branding, falling back to a
                // fixed text when no branding is set.
                if (telveTor.Branding.Branding.GlobalBranding == null)
                    return "ODANT";
                return telveTor.Branding.Branding.GlobalBranding.FormHeader;
            }
            set
            {
                base.Label = value;
            }
        }

        protected override void ServerEvent(object mode)
        {
            // A server notification is passed to the connection itself and then to every host in
            // Hosts, which may rebuild the host list first.
            FireOnChange();
            foreach (Host host in Hosts)
            {
                host.FireOnChange();
            }
        }

        public Host SupportHost
        {
            get
            {
                // A missing support host is not cached, so the scan over Hosts repeats on each
                // read until one is found.
                if (_support_host == null)
                {
                    foreach (Host host in Hosts)
                    {
                        if (host.RemoteHost.IsSupport)
                        { _support_host = host; break; }
                    }
                }
                return _support_host;
            }
            internal set { _support_host = value; }
        }
        protected Host _current_host = null;
        public Host CurrentHost
        {
            get
            {
                // Resolution order: the server's CurrentHostId, then the support host, then the
                // first host. The chosen id is written back to the server. Reset clears the field
                // so the next read resolves the host again.
                if (_current_host == null && ServerItem != null)
                {
                    // определяем текущий хост
                    _current_host = FindHost(ServerItem.CurrentHostId);
                    // если текущий хост не задан, то берем службу поддержки
                    if (_current_host == null) _current_host = SupportHost;
                    if (_current_host == null && !Hosts.IsEmpty)
                        _current_host = Hosts[0] as Host;
                    if (_current_host != null &&  ServerItem != null)
                        ServerItem.CurrentHostId = _current_host.Id;
                }

                return _current_host;
            }
            set
            {
                _current_host = value;
                if (ServerItem != null && value != null)
                    ServerItem.CurrentHostId = value.Id;
            }
        }
        public ItemList AllHosts
        {
            get
            {
                // Returns a new list on each read that holds only the hosts whose OnLine is true.
                ItemList res = new ItemList();
                foreach (Host host in Hosts)
                {
                    if (host.OnLine) res.Add(host);
                }
                return res;
            }
        }
        public qualenix.core.CoreInit MainInit
        {
            get
            {
                // Tries main.Init from Utils.MainAssembly first, and otherwise qualenix.MainInit
                // from LibAssembly. If creation fails the result stays null and is tried again on
                // the next read.
                if (_init == null)
                {
                    if (Utils.MainAssembly != null)
                        _init = Utils.MainAssembly.CreateInstance("main.Init") as qualenix.core.CoreInit;
                    else if (Utils.LibAssembly != null)
                        _init = Utils.LibAssembly.CreateInstance("qualenix.MainInit") as qualenix.core.CoreInit;
                }
                return _init;
            }
        }

        /// <summary>
        /// Three states: -1 means not yet read, 0 means off, 1 means on.
        /// </summary>
        int _autologin = -1;
        public bool AutoLogin
        {
            get
            {
                if (ServerItem == null) return false;
                if (_autologin < 0)
                    _autologin = ServerItem.AutoLogin == true ? 1 : 0;
                return _autologin == 1;
            }
            set
            {
                // Skips the call when the server already holds the requested value. After writing,
                // it reads the value back to confirm; a mismatch is raised as an exception, then
                // caught here and shown to the user.
                try
                {
                    if (ServerItem == null) return;
                    if (ServerItem.AutoLogin == value) return;
                    ServerItem.AutoLogin = value;
                    if (ServerItem.AutoLogin == value)
                    {
                        Messages.showMessage(value ? "Автологин включен" : "Автологин отключен");
                    }
                    else
                        throw new Exception(value ? "Не удалось включить автологин" : "Не удалось отключить автологин");
                }
                catch (Exception ex)
                {
                    showException(ex);
                }
                // The cache takes the requested value even when the server did not accept it or
                // ServerItem is null.
                _autologin = value == true ? 1 : 0;
            }
        }
        Object _user;
        public Object UserObject
        {
            get
            {
                if (_user == null)
                {
                    // The user is resolved from ServerItem.OwnerObject through
                    // ItemFactory.ForceItem and stays null if that result is not a
                    // qualenix.Object.
                    if (ServerItem != null)
                        _user = ItemFactory.ForceItem(this, ServerItem.OwnerObject) as qualenix.Object;
                }

                return _user;
            }
        }

        #region Login/Logout
        public bool Login(string[] args = null)
        {
            // Acts only when RemoteItem is null, so a second call while connected returns true
            // without logging in again. args go straight to the talriZa constructor.
            if (RemoteItem == null)
            {
                RemoteItem = new talriZa.talriZa(args);
                if (ServerItem == null) return false;

                try
                {
                    // A non-empty Token logs in without a form; otherwise the login form is shown,
                    // controlled by _show_login. If login fails or Validate is false, any server
                    // error text is thrown; with no error text the remote item is disposed and
                    // false is returned.
                    if (!(!string.IsNullOrEmpty(Token) ? ServerItem.Login(Token) : ServerItem.ShowLoginForm(_show_login)) || !RemoteItem.Validate)
                    {
                        string err = this.RemoteItem.error;
                        if (!string.IsNullOrEmpty(err)) throw new Exception(err);
                        RemoteItem.Dispose();
                        RemoteItem = null;
                        return false;
                    }
                    // Only after a successful login does it subscribe to server updates and
                    // publish the profile to xmlCommon.ConnectionPtr.
                    RemoteItem.OnUpdate += OnRemoteEvent;
                    xmlCommon.ConnectionPtr = ServerItem.IODAProfile;
                }
                catch (Exception exc)
                {
                    // Also reached by the error thrown above. The remote item is discarded, so the
                    // method returns false after showing any message.
                    RemoteItem.Dispose();
                    RemoteItem = null;
                    if (!string.IsNullOrEmpty(exc.Message)) showException(exc);
                }
            }
            return (RemoteItem != null);
        }
        #endregion

        #region Create source item

        public bool CreateSource(string name, string path)
        {
            if (ServerItem == null) return false;
            return ServerItem.CreateSource(name, path);
        }
        #endregion

        #region Reset
        public override void Reset()
        {
            Reset(ResetDepth.Self, ResetGoal.All);
        }
        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            // The base reset runs first, then this connection's caches are cleared, then the
            // children. Children are the online hosts plus Methods. AllChilds passes the depth
            // down, Childs resets each child only at Self, and Self leaves children alone.
            base.Reset(depth, goal);
            Reset(goal);
            switch (depth)
            {
                case ResetDepth.AllChilds:
                    ItemList childs = new ItemList(AllHosts);
                    childs.AddRange(this.Methods);
                    foreach (qualenix.Item item in childs)
                    {
                        item.Reset(depth, goal);
                    }
                    break;
                case ResetDepth.Childs:
                    ItemList onlySelf = new ItemList(AllHosts);
                    onlySelf.AddRange(this.Methods);
                    foreach (qualenix.Item item in onlySelf)
                    {
                        item.Reset(ResetDepth.Self, goal);
                    }
                    break;

            }
        }
        void Reset(ResetGoal goal)
        {
            _current_host = null; // сбрасываем текущий хост (при обновлении ищем новый)
            // The current host is always re-resolved, but the host list is dropped only for
            // ResetGoal.All.
            if (goal == ResetGoal.All)
            {
                _hosts = null; // сбрасываем список хостов
            }
        }
        public void ResetUser()
        {
            // Resets the user object and its class, then reloads the class from the server. Does
            // nothing when there is no user object.
            if (UserObject != null)
            {
                UserObject.Reset();
                UserObject.Class.Reset();
                UserObject.Class.ReloadClassFromServer();
            }
        }
        #endregion

        #region Methods
        public override ItemList Methods
        {
            get
            {
                // Built on each read. This throws if neither main.Init nor qualenix.MainInit could
                // be created.
                return MainInit.GetMethods(null);
            }
        }
        public override string FullId
        {
            get
            {
                // Fixed id for the root of the item tree.
                return "qualenix:/";
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// сохраним все
        /// </summary>
        /// <returns></returns>
        public override bool Save()
        {
            // Saves every host in Hosts. Each host's Save result is ignored and true is returned
            // unless an exception escapes.
            foreach (Host host in Hosts)
            {
                host.Save();
            }
           
            return true;
        }
        #endregion

        #region Run item and method without source
        /// <summary>
        /// runnable item's path: path?arg1&amp;arg2
        /// </summary>
        /// <param name="path"></param>
        public void Run(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                string args;
                // Text after the first '?' becomes arguments split on '&'; for example "p?a&b"
                // gives path "p" and arguments "a" and "b".
                int index = path.IndexOf('?');
                if (index > -1)
                {
                    args = path.Substring(index + 1);
                    path = path.Substring(0, index);
                }
                else
                    args = string.Empty;

                // FindExtendedItem resolves what to call and FindItem resolves the same path as a
                // source. When both are found and the call is a Method, the method runs on the
                // source; otherwise call.Run() is used. Exceptions are shown, not rethrown.
                Item call = FindExtendedItem(path);
                if (call == null) return;

                Item src = FindItem(path);
                if (src != null && call is qualenix.Method)
                {
                    if (string.IsNullOrEmpty(args))
                        src.Run((qualenix.Method)call);
                    else
                        src.Run((qualenix.Method)call, args.Split('&'));
                }
                else
                    call.Run();
            }
            catch (Exception exc)
            {
                showException(exc);
            }
        }

        public Item GetRunable(string path)
        {
            Item res = null;
            // Each segment is resolved under the previous one: host, then domain, then the
            // domain's class, then a nested class or an object. When a step yields null, the next
            // segment is looked up as a host again, so a leading "/" makes the first segment empty
            // and the second one the host.
            string[] pathes = path.Split('/');
            foreach (string s in pathes)
            {
                Item child = null;
                if (res == null)
                    child = FindHost(s);
                else if (res is qualenix.Host)
                    child = (res as qualenix.Host).Domains[s];
                else if (res is qualenix.Domain)
                    child = (res as qualenix.Domain).Class.Classes[s];
                else if (res is qualenix.Class)
                {
                    qualenix.Class cls = res as qualenix.Class;
                    child = cls.Classes[s] ?? cls.GetObject(s);
                }
                res = child;
            }
            return res;
        }

        /// <summary>
        /// локейшен - H:xxxxxxxxxx
        /// не локейшен - xxxxxxxxxx
        /// локейшен - [/][name/]H:xxxxxxxxxx
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Host FindHost(string path)
        {
            // The host token is "H:" plus the next 15 characters, for example
            // "name/H:123456789012345" gives "H:123456789012345". If fewer characters follow "H:",
            // Substring throws ArgumentOutOfRangeException.
            if (!path.Contains("H:")) return null;

            string name = path.Substring(path.IndexOf("H:"), 17);
            Host host = FindItem(name) as Host;
            if (host == null)
            {
                // If FindItem does not find it, the id without "H:" is looked up as a key in
                // Hosts.
                name = name.Substring(2);
                if (!Hosts.ContainsKey(name)) return host;
                host = Hosts[name] as Host;
            }
            return host;
        }
        #endregion


        #region Change password
        public void ChangePassword(string old_pas, string new_pas)
        {
            if (ServerItem == null) return;
            // A refused change is raised with the server's error text. On success a popup is shown
            // and autologin is switched off through the AutoLogin setter, which may show its own
            // message.
            if (!ServerItem.ChangePassword(old_pas, new_pas))
                throw new Exception(ServerItem.error);

            Messages.showMessage(MessageType.Popup, "Ваш пароль успешно изменен.");
            AutoLogin = false;
        }
        #endregion

        public Item ObjectSearch(string search)
        {
            // Only the support host's WORK part is searched. Nothing is returned when no support
            // host is found.
            if (SupportHost == null) return null;
            Part part = SupportHost.Parts["WORK"] as Part;
            if (part == null) return null;

            ItemList result = new ItemList();
            // Only DomainOrganization domains are searched, and only their direct classes that are
            // not abstract, allow at least read access and have GlobalSearch set.
            foreach (Domain dom in part.AllDomains)
            {
                if (dom is DomainOrganization)
                {
                    foreach (Class cls in dom.Class.Classes)
                    {
                        if (!cls.IsAbstract && cls.AccessLevel >= AccessLevel.R && cls.GlobalSearch)
                        {
                            string[] res = cls.Search(search, "*", true);
                            if (res.Length == 0) continue;
                            // Search returns ids, and ObjectList turns those ids into objects of
                            // that class.
                            ObjectList os = new ObjectList(cls, res);
                            result.AddRange(os.Objects);
                        }
                    }
                }
            }
            // The result depends on the count: null for no matches, the single Item for one match,
            // and the whole ItemList for more.
            if (result.Count == 0) return null;
            if (result.Count == 1) return result[0];
            return result;
        }

        qualenix.core.CoreInit _init;

        #region Exceptions
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            showException(e.Exception);
        }
        #endregion

        #region MethodCount
        internal void IncMethodCount()
        {
            MethodCount++;
        }
        internal void DecMethodCount()
        {
            MethodCount--;
        }
        #endregion

        #region Dispose

        public override void Dispose()
        {
            // Only the host list and the application folder are disposed before the base; the
            // other cached fields are left as they are.
            if (_hosts != null)
                _hosts.Dispose();
            if (_app_dir != null)
                _app_dir.Dispose();
            base.Dispose();
        }
        #endregion

        #region AppDir
        Dir _app_dir;
        public Dir AppDir
        {
            get
            {
                // Created on first read from ServerItem.AppFolder, and stays null until a login
                // has succeeded.
                if (_app_dir == null && ServerItem != null)
                    _app_dir = new Dir(ServerItem.AppFolder, this, null);
                return _app_dir;
            }
        }
        #endregion
    }
}
