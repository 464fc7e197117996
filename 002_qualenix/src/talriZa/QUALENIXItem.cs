/*
 * Wraps a handle to a native item exposed by qualenixClient.dll and reads its id, name, label,
 * type, owner, access and other properties through P/Invoke calls, turning each returned string
 * buffer into a managed string. Construction stores the handle, adds GC memory pressure and
 * registers a managed callback that native code calls on updates. That callback raises OnUpdate
 * with the event type and a Unicode string. Dispose or the finalizer unregisters the callback,
 * releases the handle once and removes the pressure. Related handles returned by native code, such
 * as the owner or a search result, are wrapped by CreateByType in a subclass chosen from the
 * native type code.
 */
using System;
using System.Runtime.InteropServices;

namespace talriZa
{
    /// <summary>
    /// Owns one native item handle in _ptr; as a CriticalFinalizerObject its finalizer is run even
    /// in constrained shutdown paths, so the handle is released whether or not Dispose is called.
    /// </summary>
    public class QUALENIXItem : System.Runtime.ConstrainedExecution.CriticalFinalizerObject, IDisposable
    {
        /// <summary>
        /// Type and CreateByType compare the native type code with these numeric values, which run
        /// 0 to 14 in declaration order, so inserting or reordering a member shifts every mapping.
        /// </summary>
        public enum ItemType
        {
            UNKNOWN_ITEM = 0,
            SERVER_ITEM,
            HOST_ITEM,
            DOMAIN_ITEM,
            CLASS_ITEM,
            FOLDER_ITEM,
            INDEX_ITEM,
            OBJECT_ITEM,
            PACK_ITEM,
            ASYNC_RESULT_ITEM,
            TRANSACTION_ITEM,
            SERVICE_ITEM,
            ROLE_ITEM,
            USER_ITEM,
            SOLUTION_ITEM
        }
        /// <summary>
        /// Signature native code calls back with: an event type and a pointer to a Unicode string
        /// that _OnUpdate copies before raising OnUpdate.
        /// </summary>
        protected delegate void OnUpdate_CALLBACK(int Type, IntPtr Params);

        /// <summary>
        /// Raised from _OnUpdate on the thread the native callback runs on, with the event type and
        /// the copied string.
        /// </summary>
        public event ServerEvent OnUpdate;

        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_roles", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _Roles(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_users", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _Users(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_typed_users", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetTypedUsers(IntPtr item, int type);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_add", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern void _Add(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_release", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern void _Release(IntPtr item);

        /// <summary>
        /// _GetID, _GetFullID, _GetName, _GetLabel and _GetSubType return string buffer handles
        /// that PtrToString reads and frees; _GetError returns a plain string pointer that is read
        /// without any release.
        /// </summary>
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_id", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetID(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_fullid", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetFullID(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_name", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetName(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_label", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetLabel(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_error", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetError(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_validate", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern int _GetValidate(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_type", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern int _GetType(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_owner", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetOwner(IntPtr item);
        /// <summary>
        /// The search path is marshalled as a UTF-16 string for the duration of the call.
        /// </summary>
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_find_item", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern IntPtr _FindItem(IntPtr item, [MarshalAs(UnmanagedType.LPWStr)] string search_path);
        /// <summary>
        /// Passing null as func unregisters the callback, which Dispose does before releasing the
        /// item.
        /// </summary>
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_set_on_update", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        protected static extern void _SetOnUpdate(IntPtr item, OnUpdate_CALLBACK func);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_access", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern int _GetItemAccess(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_command", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern IntPtr _Command(IntPtr item, [MarshalAs(UnmanagedType.LPWStr)] string command);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_command2", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern IntPtr _Command2(IntPtr item, [MarshalAs(UnmanagedType.LPWStr)] string command, [MarshalAs(UnmanagedType.LPWStr)] string param);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_is_has_childs", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern int _IsHasChilds(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_run_server_method", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern int _RunServerMethod(IntPtr item, [MarshalAs(UnmanagedType.LPWStr)] string method);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_get_subtype", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        static extern IntPtr _GetSubType(IntPtr item);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_find_config_items", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern IntPtr _FindConfigItems(IntPtr item, [MarshalAs(UnmanagedType.LPWStr)] string xq);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_add_users", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern int _AddUsers(IntPtr domain, [MarshalAs(UnmanagedType.LPWStr)] string usersId);
        [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXItem_remove_users", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, CharSet = CharSet.Unicode)]
        static extern int _RemoveUsers(IntPtr domain, [MarshalAs(UnmanagedType.LPWStr)] string usersId);

        /// <summary>
        /// Holds the delegate handed to native code; the GC does not track the native copy of a
        /// function pointer, so without this reference the delegate could be collected while native
        /// code can still call it.
        /// </summary>
        protected OnUpdate_CALLBACK _OnUpdate_CALLBACK;
        /// <summary>
        /// Zero means no native item; Dispose resets it to zero so that a second Dispose or the
        /// later finalizer returns early.
        /// </summary>
        protected IntPtr _ptr = IntPtr.Zero;

        /// <summary>
        /// True only for a non-null reference whose handle is non-zero; casting to object makes the
        /// null test a plain reference comparison.
        /// </summary>
        public static implicit operator bool(QUALENIXItem ptr)
        {
            return (object)ptr != null && !ptr.IsNull;
        }
        public bool IsNull { get { return _ptr == IntPtr.Zero; } }

        /// <summary>
        /// Each read builds a new list from a fresh native call rather than caching it.
        /// </summary>
        public QUALENIXItemList Roles { get { return new QUALENIXItemList(_Roles(_ptr)); } }
        public QUALENIXItemList Users { get { return new QUALENIXItemList(_Users(_ptr)); } }

        public string Id
        {
            get
            {
                if (IsNull)
                    return string.Empty;
                return PtrToString(_GetID(_ptr));
            }
        }

        public string FullId
        {
            get
            {
                if (IsNull)
                    return string.Empty;
                return PtrToString(_GetFullID(_ptr));
            }
        }

        public string Name
        {
            get
            {
                if (IsNull)
                    return string.Empty;
                return PtrToString(_GetName(_ptr));
            }
        }

        public string Label
        {
            get
            {
                if (IsNull)
                    return string.Empty;
                // PtrToString gives an empty string both for a zero pointer and for an empty
                // buffer, and either case falls back to Name.
                var s = PtrToString(_GetLabel(_ptr));
                if (string.IsNullOrEmpty(s))
                    return Name;
                return s;
            }
        }

        public string error
        {
            get
            {
                if (IsNull)
                    return string.Empty;
                // Read directly rather than through StringBuffer, so nothing is freed here after
                // the copy.
                IntPtr ptr = _GetError(_ptr);
                if (ptr == IntPtr.Zero)
                    return string.Empty;
                return Marshal.PtrToStringUni(ptr);
            }
        }

        public bool Validate
        {
            get
            {
                if (IsNull)
                    return false;
                return _GetValidate(_ptr) != 0;
            }
        }

        public ItemType Type
        {
            get
            {
                if (IsNull)
                    return ItemType.UNKNOWN_ITEM;
                // A native code outside 0 to 14 yields an enum value with no named member, not
                // UNKNOWN_ITEM.
                return (ItemType)_GetType(_ptr);
            }
        }

        protected internal IntPtr GetInternalPtr() { return _ptr; }

        public QUALENIXItem Owner
        {
            get
            {
                if (IsNull)
                    return null;
                // Null when the owner handle is zero or its type has no wrapper in CreateByType.
                return CreateByType(_GetOwner(_ptr));
            }
        }

        public qualenix.AccessLevel Access
        {
            get
            {
                if (IsNull)
                    return qualenix.AccessLevel.None;
                // The native integer is cast as is, so its values must line up with
                // qualenix.AccessLevel.
                return (qualenix.AccessLevel)_GetItemAccess(_ptr);
            }
        }

        public bool HasChilds
        {
            get
            {
                if (IsNull)
                    return false;

                return _IsHasChilds(_ptr) != 0;
            }
        }

        public string SubType
        {
            get
            {
                if (IsNull)
                    return string.Empty;
                return PtrToString(_GetSubType(_ptr));
            }
        }

        #region Дополнительные функции
        /// <summary>
        /// Owns a native string buffer returned by calls such as get_name; it frees the buffer
        /// through QUALENIXStringBuffer_delete once, on Dispose or finalization.
        /// </summary>
        private sealed class StringBuffer : System.Runtime.ConstrainedExecution.CriticalFinalizerObject, IDisposable
        {
            [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXStringBuffer_delete", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
            static extern void _Release(IntPtr buffer);
            [DllImport("qualenixClient.dll", EntryPoint = "QUALENIXStringBuffer_get_string", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
            static extern IntPtr _String(IntPtr buffer);

            public bool IsNull { get { return _ptr == IntPtr.Zero; } }

            private IntPtr _ptr = IntPtr.Zero;
            public StringBuffer(IntPtr buffer)
            {
                _ptr = buffer;
            }

            ~StringBuffer()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// Both Dispose and the finalizer take this same path; exceptions from the native
            /// release are swallowed, and _ptr is zeroed afterwards so the buffer is never freed
            /// twice.
            /// </summary>
            void Dispose(bool isDirectCall)
            {
                if (IsNull)
                    return;

                try
                {
                    _Release(_ptr);
                }
                catch { }
                _ptr = IntPtr.Zero;
            }
            public string GetString()
            {
                if (IsNull)
                    return string.Empty;
                IntPtr ptr = _String(_ptr);
                if (ptr == IntPtr.Zero)
                    return string.Empty;
                // Reads with the platform default character set, UTF-16 on Windows, before Dispose
                // frees the buffer.
                return Marshal.PtrToStringAuto(ptr);
            }
        }

        /// <summary>
        /// Takes over the handle; Init then adds memory pressure and registers the update callback,
        /// and a zero handle skips both.
        /// </summary>
        public QUALENIXItem(IntPtr ptr)
        {
            _ptr = ptr;
            Init();
        }

        ~QUALENIXItem()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The callback is unregistered before the handle is released so native code cannot call
        /// the delegate after the field is cleared; pressure is removed only for a non-zero handle,
        /// matching Init.
        /// </summary>
        protected virtual void Dispose(bool isDirectCall)
        {
            if (IsNull)
                return;

            try
            {
                if (_OnUpdate_CALLBACK != null)
                {
                    _SetOnUpdate(_ptr, null);
                    _OnUpdate_CALLBACK = null;
                }
                // Errors from unregistering or releasing are swallowed so the finalizer thread is
                // not brought down, and _ptr is still cleared afterwards.
                _Release(_ptr);
            }
            catch { }
            _ptr = IntPtr.Zero;

            GC.RemoveMemoryPressure(1000);
        }

        /// <summary>
        /// Copying the event to a local keeps a concurrent unsubscribe from nulling it between the
        /// check and the call; the string is copied only when there is a handler.
        /// </summary>
        protected void _OnUpdate(int Type, IntPtr Params)
        {
            ServerEvent evt = this.OnUpdate;
            if (evt != null)
            {
                string ptr_str = Marshal.PtrToStringUni(Params);
                // Handler exceptions are caught and dropped so none propagate back into the native
                // caller.
                try
                {
                    evt(Type, ptr_str);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// The using block frees the native buffer right after GetString copies its text, so
        /// callers get a managed string and never see the buffer.
        /// </summary>
        protected static string PtrToString(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return string.Empty;

            using (StringBuffer sb = new StringBuffer(ptr))
                return sb.GetString();
        }

        protected void Init()
        {
            if (IsNull)
                return;
            // The 1000 bytes added here are removed by Dispose, keeping the GC's pressure count
            // balanced per live item.
            GC.AddMemoryPressure(1000);

            _OnUpdate_CALLBACK = new OnUpdate_CALLBACK(_OnUpdate);
            _SetOnUpdate(_ptr, _OnUpdate_CALLBACK);
        }

        #endregion

        #region Методы

        /// <summary>
        /// Passed to native code as 0 for Available and 1 for Assigned.
        /// </summary>
        public enum UsersTypes
        {
            Available = 0,
            Assigned
        }

        public QUALENIXItemList GetUsers(UsersTypes type)
        {
            // A zero handle gives a list built on a zero pointer instead of a native call.
            if (IsNull)
                return new QUALENIXItemList(IntPtr.Zero);
            return new QUALENIXItemList(_GetTypedUsers(_ptr, (int)type));
        }

        /// <summary>
        /// Chooses the wrapper subclass from the native type. DOMAIN and SOLUTION both map to
        /// QUALENIXDomain; SERVER, TRANSACTION, SERVICE and unknown types return null, and then the
        /// pointer is not wrapped or released here.
        /// </summary>
        protected internal static QUALENIXItem CreateByType(IntPtr item_ptr)
        {
            if (item_ptr == IntPtr.Zero)
                return null;
            QUALENIXItem i = null;
            // The type is read from the raw handle before any wrapper exists, so this needs a
            // valid non-zero pointer.
            switch (_GetType(item_ptr))
            {
                case (int)ItemType.HOST_ITEM: i = new QUALENIXHost(item_ptr); break;
                case (int)ItemType.DOMAIN_ITEM:
                case (int)ItemType.SOLUTION_ITEM:
                    i = new QUALENIXDomain(item_ptr); break;
                case (int)ItemType.CLASS_ITEM: i = new QUALENIXClass(item_ptr); break;
                case (int)ItemType.FOLDER_ITEM: i = new QUALENIXFolder(item_ptr); break;
                case (int)ItemType.INDEX_ITEM: i = new QUALENIXIndex(item_ptr); break;
                case (int)ItemType.OBJECT_ITEM: i = new QUALENIXObject(item_ptr); break;
                case (int)ItemType.PACK_ITEM: i = new QUALENIXPack(item_ptr); break;
                case (int)ItemType.ASYNC_RESULT_ITEM: i = new QUALENIXAsyncResult(item_ptr); break;
                case (int)ItemType.ROLE_ITEM: i = new QUALENIXRole(item_ptr); break;
                case (int)ItemType.USER_ITEM: i = new QUALENIXUser(item_ptr); break;
                default: break;
            }
            return i;
        }

        public QUALENIXItem FindItem(string path)
        {
            if (IsNull)
                return null;
            // Null when nothing is found or the found item's type is not mapped by CreateByType.
            return CreateByType(_FindItem(_ptr, path));
        }

        public string Command(string cmd)
        {
            // With no native item a fixed error text is returned instead of calling native code.
            if (IsNull)
                return "Отсутствует контекст запуска";

            return PtrToString(_Command(_ptr, cmd));
        }
        public string Command(string cmd, string param)
        {
            if (IsNull)
                return "Отсутствует контекст запуска";
            // The reply buffer is read and freed by PtrToString; a zero reply becomes an empty
            // string.
            return PtrToString(_Command2(_ptr, cmd, param));
        }
        public bool RunServerMethod(string method_name)
        {
            // Any non-zero native result counts as success.
            return _RunServerMethod(_ptr, method_name) != 0;
        }
        public QUALENIXItemList FindConfigItems(string xq)
        {
            // The query string is passed unchanged as UTF-16.
            return new QUALENIXItemList(_FindConfigItems(_ptr, xq));
        }

        /// <summary>
        /// Joins the Ids of User entries with semicolons, skipping nulls, non-users and empty Ids;
        /// for users with Ids u1 and u2 plus one non-User item, the result is "u1;u2", since the
        /// separator is added only before a second entry.
        /// </summary>
        static string getUsersId(qualenix.ItemList users)
        {
            if (users == null || users.Count == 0)
                return string.Empty;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (qualenix.Item item in users)
            {
                if (item == null)
                    continue;
                qualenix.User user = item as qualenix.User;
                if (user == null)
                    continue;
                string user_id = user.Id;
                if (string.IsNullOrEmpty(user_id))
                    continue;
                if (sb.Length > 0)
                    sb.Append(';');
                sb.Append(user_id);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns false without a native call when the handle is zero or no usable user Id
        /// remains; otherwise any non-zero native result is success.
        /// </summary>
        internal bool AddUsers(qualenix.ItemList users)
        {
            if (IsNull)
                return false;
            string usersId = getUsersId(users);
            if (string.IsNullOrEmpty(usersId))
                return false;
            return _AddUsers(_ptr, usersId) != 0;
        }
        /// <summary>
        /// Follows the same rules as AddUsers, sending the same semicolon-joined Id list to the
        /// native remove call.
        /// </summary>
        internal bool RemoveUsers(qualenix.ItemList users)
        {
            if (IsNull)
                return false;
            string usersId = getUsersId(users);
            if (string.IsNullOrEmpty(usersId))
                return false;
            return _RemoveUsers(_ptr, usersId) != 0;
        }


        #endregion

    }
}
