/*
 * Wraps the native qualenixClient library's application-server client in a managed QUALENIXItem.
 * Its handle _ptr comes from TalriZa_create, which runs after TalriZa_init or TalriZa_init_2.
 * Properties and methods pass _ptr to the matching native export and turn the returned pointers
 * into strings or wrapper objects; most of them return false, null or an empty string when the
 * handle is absent. Server events arrive only after InitMethodsServerEvent registers a callback.
 * Each event is copied to managed strings on the calling thread, posted to the main
 * synchronization context, and there resolved to a method of the addressed item and run. Dispose
 * unregisters the callback, releases the handle and finally shuts the native client down.
 */
namespace talriZa {
   using System;
   using System.Runtime.InteropServices;
   using qualenix;

   /// <summary>
   /// Настроечные параметры сервера приложения (консоли)
   /// </summary>
   public sealed class talriZa : QUALENIXItem {

      /// <summary>
      /// Holds the registered delegate for as long as native code may call it. A delegate passed to
      /// unmanaged code is kept from garbage collection only while something managed references it.
      /// It is non-null only between InitMethodsServerEvent and Dispose.
      /// </summary>
      private OnServerMethodEvent_CALLBACK _OnServerMethodEvent_CALLBACK = null;

      #region DLL Functions

      /// <summary>
      /// Takes no server handle, so the source is created through the native client as a whole; a
      /// nonzero result means success.
      /// </summary>
      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern Int32 TalriZa_create_source([MarshalAs(UnmanagedType.LPWStr)]String name, [MarshalAs(UnmanagedType.LPWStr)]String path);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_app_folder(System.IntPtr server);

      /// <summary>
      /// This export and the others up to TalriZa_destroy take no handle and act on the
      /// process-wide native client state.
      /// </summary>
      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_user_appdir();

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_shared_dir();

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_create();

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern void TalriZa_init();

      /// <summary>
      /// SizeParamIndex = 0 tells the marshaller that the array length is the first argument, so
      /// args goes across as that many UTF-16 string pointers.
      /// </summary>
      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern void TalriZa_init_2(int length, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0)]String[] args);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern void TalriZa_destroy();

      /// <summary>
      /// TalriZa_login and TalriZa_login_2 have identical signatures; the two managed Login
      /// overloads choose between them by their argument count.
      /// </summary>
      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern Int32 TalriZa_login(System.IntPtr server, [MarshalAs(UnmanagedType.LPWStr)]String user, [MarshalAs(UnmanagedType.LPWStr)]String password);

      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern Int32 TalriZa_login_2(System.IntPtr server, [MarshalAs(UnmanagedType.LPWStr)]String user, [MarshalAs(UnmanagedType.LPWStr)]String password);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern Int32 TalriZa_logout(System.IntPtr server);

      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_host(System.IntPtr server, [MarshalAs(UnmanagedType.LPWStr)]String host_id);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_hosts(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_config(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_status(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_traffic(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern int TalriZa_show_login_form(System.IntPtr server, int is_force_dialog_show);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_start_transaction(System.IntPtr server);

      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern void TalriZa_set_current_host(System.IntPtr server, [MarshalAs(UnmanagedType.LPWStr)]String host_id);

      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_current_host(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_system(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_owner_object(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern Int32 TalriZa_get_autologin(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern void TalriZa_set_autologin(System.IntPtr server, Int32 is_autologin);

      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern Int32 TalriZa_change_password(System.IntPtr host, [MarshalAs(UnmanagedType.LPWStr)]String old_password, [MarshalAs(UnmanagedType.LPWStr)]String new_password);

      /// <summary>
      /// Signature the native client calls for a server event: a pointer to the item id and a
      /// pointer to the event name, each read as UTF-16 and treated as empty when zero.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.StdCall)]
      private delegate void OnServerMethodEvent_CALLBACK(System.IntPtr item_id_ptr, System.IntPtr event_name_ptr);

      /// <summary>
      /// Dispose passes null here to unregister the callback before teardown.
      /// </summary>
      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern void TalriZa_set_on_server_event(System.IntPtr item, OnServerMethodEvent_CALLBACK func);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_find_servers(System.IntPtr server);

      /// <summary>
      /// Returns a raw pointer that IODAProfile hands to callers unchanged.
      /// </summary>
      [DllImport("qualenixClient.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_IODAProfile(System.IntPtr server);

      [DllImport("qualenixClient.dll", CallingConvention = CallingConvention.Cdecl)]
      private static extern System.IntPtr TalriZa_get_host_owner_id(System.IntPtr server);

      #endregion DLL Functions

      /// <summary>
      /// Builds a new QUALENIXObject over the native owner object on every read, so two reads give
      /// distinct wrapper instances.
      /// </summary>
      internal QUALENIXObject OwnerObject {
         get {
            if (this.IsNull) {
               return null;
            }
            return new QUALENIXObject(TalriZa_get_owner_object(_ptr));
         }
      }
      /// <summary>
      /// Конфигурация сервера приложения
      /// </summary>
      public String Config {
         // Config, Status and Traffic each fetch a fresh native string on every read, and return
         // an empty string rather than null when there is no handle.
         get {
            if (this.IsNull) {
               return string.Empty;
            }
            return QUALENIXItem.PtrToString(TalriZa_get_config(_ptr));
         }
      }

      /// <summary>
      /// Статус сервера приложения
      /// </summary>
      public String Status {
         get {
            if (this.IsNull) {
               return string.Empty;
            }
            return QUALENIXItem.PtrToString(TalriZa_get_status(_ptr));
         }
      }

      /// <summary>
      /// Трафик сервера приложения
      /// </summary>
      public String Traffic {
         get {
            if (this.IsNull) {
               return string.Empty;
            }
            return QUALENIXItem.PtrToString(TalriZa_get_traffic(_ptr));
         }
      }

      /// <summary>
      /// Список доступных хостов
      /// </summary>
      public QUALENIXItemList Hosts {
         // Builds a new QUALENIXItemList over the native list on each read; null is returned only
         // when there is no handle.
         get {
            if (this.IsNull) {
               return null;
            }
            return new QUALENIXItemList(TalriZa_hosts(_ptr));
         }
      }

      /// <summary>
      /// Without a handle, setting the value is silently ignored and reading it gives an empty
      /// string.
      /// </summary>
      public string CurrentHostId {
         set {
            if (this.IsNull) {
               return;
            }
            TalriZa_set_current_host(_ptr, value);
         }
         get {
            if (this.IsNull) {
               return string.Empty;
            }
            // Read with Marshal.PtrToStringUni directly rather than QUALENIXItem.PtrToString; a
            // zero pointer maps to an empty string, so callers never get null.
            System.IntPtr ptr = TalriZa_get_current_host(_ptr);
            if (ptr == IntPtr.Zero) {
               return string.Empty;
            }
            return Marshal.PtrToStringUni(ptr);
         }
      }

      /// <summary>
      /// Система
      /// </summary>
      public new QUALENIXDomain System {
         // Hides the inherited System member with new. The explicit cast throws
         // InvalidCastException if CreateByType yields a non-null object that is not a
         // QUALENIXDomain.
         get {
            if (this.IsNull) {
               return null;
            }
            return (QUALENIXDomain)CreateByType(TalriZa_get_system(_ptr));
         }
      }

      /// <summary>
      /// UserAppDir and SharedDir query the native client without the handle, so they can be read
      /// whether or not _ptr is set.
      /// </summary>
      public String UserAppDir {
         get {
            return QUALENIXItem.PtrToString(TalriZa_get_user_appdir());
         }
      }

      public String SharedDir {
         get {
            return QUALENIXItem.PtrToString(TalriZa_get_shared_dir());
         }
      }

      /// <summary>
      /// CreateByType turns the native folder pointer into a wrapper, and the cast to
      /// QUALENIXFolder throws InvalidCastException for any other non-null type.
      /// </summary>
      public QUALENIXFolder AppFolder {
         get {
            return (QUALENIXFolder)CreateByType(TalriZa_get_app_folder(_ptr));
         }
      }

      internal Boolean AutoLogin {
         get {
            if (this.IsNull) {
               return false;
            }
            // Any nonzero native value counts as enabled; for example 2 reads as true. Writes
            // always send exactly 1 or 0.
            return TalriZa_get_autologin(_ptr) == 0 ? false : true;
         }
         set {
            if (this.IsNull) {
               return;
            }
            TalriZa_set_autologin(_ptr, value ? 1 : 0);
         }
      }

      /// <summary>
      /// The native pointer is handed out as is, and IntPtr.Zero stands for no handle.
      /// </summary>
      public System.IntPtr IODAProfile {
         get {
            if (this.IsNull) {
               return IntPtr.Zero;
            }
            return TalriZa_get_IODAProfile(_ptr);
         }
      }

      public String HostOwnerId {
         get {
            if (this.IsNull) {
               return string.Empty;
            }
            return QUALENIXItem.PtrToString(TalriZa_get_host_owner_id(_ptr));
         }
      }

      #region Construct and Destruct

      /// <summary>
      /// The native client must be initialised before TalriZa_create. A null args array falls back
      /// to the parameterless initialisation.
      /// </summary>
      public talriZa(String[] args)
         : base(IntPtr.Zero) {
         if (args != null) {
            TalriZa_init_2(args.Length, args);
         }
         else {
            TalriZa_init();
         }
         // The handle is assigned only after native initialisation, and Init runs after that, so
         // Init already sees the live handle.
         _ptr = TalriZa_create();
         this.Init();
      }

      /// <summary>
      /// Конструктор
      /// </summary>
      public talriZa()
         : base(IntPtr.Zero) {
         // Same sequence as the args constructor without command-line arguments: initialise the
         // native client, create the server handle, then run Init with _ptr set.
         TalriZa_init();
         _ptr = TalriZa_create();
         this.Init();
      }

      /// <summary>
      /// Runs on whatever thread the native client calls from, so it does no item work itself. It
      /// copies both strings into managed memory at once and posts them to the main synchronization
      /// context as a two-element array of item id, then event name; ExecuteServerEvent handles
      /// them there later. Post returns without waiting. Any exception is caught and reported here,
      /// because letting it escape would carry it back into native code.
      /// </summary>
      private void _OnServerMethodEvent(System.IntPtr item_id_ptr, System.IntPtr event_name_ptr) {
         try {
            System.Threading.SynchronizationContext oSynchronizationContext = qualenix.Utils.MainSynchronizationContext;
            if (oSynchronizationContext == null) {
               throw new Exception("Получен пустой контекст исполнения");
            }
            String item_id = item_id_ptr != IntPtr.Zero ? Marshal.PtrToStringUni(item_id_ptr) : string.Empty;
            String event_name = event_name_ptr != IntPtr.Zero ? Marshal.PtrToStringUni(event_name_ptr) : string.Empty;

            object[] oParams = new object[] {
               item_id, event_name
            };
            oSynchronizationContext.Post(ExecuteServerEvent, oParams);
         }
         catch (Exception ex) {
            showException(ex, "OnServerMethodEvent", null);
         }
      }

      private static void showException(Exception ex, String text, object sender) {
         qualenix.Messages.showException(ex, text, sender as qualenix.Item);
      }
      private static void showMessage(String text, String category, qualenix.MessageType type) {
         qualenix.Messages.showMessage(type, text, null, category);
      }
      /// <summary>
      /// Shared by all instances and threads and incremented with Interlocked, so each run gets its
      /// own number. The number appears in both the start and finish messages so the two can be
      /// paired in the log. After Int32.MaxValue it wraps to Int32.MinValue.
      /// </summary>
      private static Int32 execute_counts = 0;
      /// <summary>
      /// Resolves the event to a method name and runs that method on the posted item. For a
      /// recognised class event the name comes from the class's ServerClassEvents: event
      /// "OnAfterSave" with OnAfterSave set to "Recalc" runs "Recalc". For any other event name,
      /// the event name itself is taken as the method name. Validation failures throw and are
      /// caught at the end, where they are reported instead of propagating into the synchronization
      /// context.
      /// </summary>
      private void ExecuteServerEvent(object param) {
         String item_id;
         String event_name = String.Empty;
         try {
            // These checks accept only the two-element object array that _OnServerMethodEvent
            // posts.
            if (param == null) {
               throw new Exception("Получен пустой массив параметров");
            }
            if (!(param is object[])) {
               throw new Exception("Параметр не является массивом параметров");
            }
            object[] oParams = param as object[];

            if ((param as object[]).Length < 2) {
               throw new Exception("Ошибочное число элементов в массиве параметров");
            }
            item_id = oParams[0] as String;
            event_name = oParams[1] as String;

            // Both the local host and the item must exist; a missing one is reported as a plain
            // exception under the event name.
            if (qualenix.ItemFactory.Connection.LocalHost == null) {
               throw new Exception("Не найден локальный хост");
            }
            Item oItem = qualenix.ItemFactory.Connection.FindItem(item_id);
            if (oItem == null) {
               throw new Exception("Не найден элемент '" + item_id + "'");
            }
            // DateTime.Now is already local, so ToLocalTime returns the same value. This single
            // timestamp drives the timer check, the start message and the elapsed time.
            DateTime startTime = DateTime.Now.ToLocalTime();
            String method_name = event_name;

            // If the item is itself a Class, its own events are used, otherwise those of its
            // class; an item with no class skips the switch, and the event name is used directly
            // as the method name.
            Class oClass = oItem is Class ? oItem as Class : oItem.Class;
            if (oClass != null) {
               Boolean isEvent = true;
               switch (event_name) {
                  // When an OnTimer method is configured, it runs only if some OnTimerSet entry
                  // matches the current second. With no match the event returns silently, with no
                  // message and no counter change. An empty OnTimer name skips this check and then
                  // fails the isEvent test below.
                  case "OnTimer":
                     method_name = oClass.ServerClassEvents.OnTimer;
                     if (!String.IsNullOrEmpty(method_name)) {
                        Boolean isPeriod = false;
                        foreach (PlanOnTimer pot in oClass.ServerClassEvents.OnTimerSet) {
                           // An entry matches when formatting startTime with its Value as a format
                           // string produces exactly the full timestamp text. For example, a Value
                           // of "yyyy-MM-ddTHH:mm:ss" matches on every tick, while a format that
                           // yields different text does not match.
                           if (startTime.ToString("yyyy-MM-ddTHH:mm:ss") == startTime.ToString(pot.Value)) {
                              isPeriod = true;
                              break;
                           }
                        }
                        if (!isPeriod) {
                           return;
                        }
                     }
                     break;
                  case "OnBeforeCreate":
                     method_name = oClass.ServerClassEvents.OnBeforeCreate;
                     break;
                  case "OnAfterCreate":
                     method_name = oClass.ServerClassEvents.OnAfterCreate;
                     break;
                  case "OnBeforeSave":
                     method_name = oClass.ServerClassEvents.OnBeforeSave;
                     break;
                  case "OnAfterSave":
                     method_name = oClass.ServerClassEvents.OnAfterSave;
                     // Clears the cached XML document before the after-save method runs, so the
                     // method sees saved data. If the item is not a qualenix.Object, the cast
                     // yields null and nothing is cleared.
                     ResetObjectDoc(oItem as qualenix.Object);
                     break;
                  case "OnBeforeDelete":
                     method_name = oClass.ServerClassEvents.OnBeforeDelete;
                     break;
                  case "OnAfterDelete":
                     method_name = oClass.ServerClassEvents.OnAfterDelete;
                     break;
                  case "OnClassInitialize":
                     method_name = oClass.ServerClassEvents.OnClassInitialize;
                     break;
                  default:
                     isEvent = false;
                     break;
               }
               // A recognised event whose class handler is empty is an error, not a fallback to
               // the event name.
               if (isEvent && String.IsNullOrEmpty(method_name)) {
                  throw new QualenixException("Не найден метод для события '" + event_name + "'", "Класс", oClass);
               }
            }
            if (!String.IsNullOrEmpty(method_name)) {
               method_name = qualenix.Utils.DecodeMethodName(method_name);
            }
            // This check also catches an empty event name on an item without a class, where no
            // handler lookup took place.
            if (String.IsNullOrEmpty(method_name)) {
               throw new QualenixException("Не указан метод", event_name, oItem);
            }
            // The method's existence is checked before the counter is incremented, so a missing
            // method is reported but uses up no run number.
            if (oItem.FindMethod(method_name) == null) {
               throw new QualenixException("Не найден метод '" + method_name + "'", "Вызов от элемента", oItem);
            }
            Int32 current_count = global::System.Threading.Interlocked.Increment(ref execute_counts);
            showMessage(String.Format("{0:dd.MM.yyyy HH:mm:ss}({3}) Запуск метода '{1}' от элемента '{2}'",
               startTime, method_name, oItem.DisplayLabel, current_count), event_name, qualenix.MessageType.Outing);
            // Any exception thrown by the method is discarded, so the finish message and elapsed
            // time are still written after the start message.
            try {
               oItem.Run(method_name);
            }
            catch {
            }
            // The duration is finishTime minus startTime; for example, a start at 10:00:00 and a
            // finish at 10:00:03 pass a three-second TimeSpan to TimeSpanToString.
            DateTime finishTime = DateTime.Now.ToLocalTime();
            showMessage(String.Format("{0:dd.MM.yyyy HH:mm:ss}({4}) --- Окончание работы метода '{1}' от элемента '{2}' [{3}]",
               finishTime, method_name, oItem.DisplayLabel, qualenix.Utils.TimeSpanToString(finishTime - startTime), current_count), event_name, qualenix.MessageType.Outing);
         }
         catch (qualenix.QualenixException _oex) {
            // A QualenixException carries its own description and item, so it is reported with
            // them. Other exceptions are reported under the event name, which is empty if the
            // failure came before it was read.
            showException(_oex, _oex.Description, _oex.Item);
         }
         catch (Exception ex) {
            showException(ex, event_name, null);
         }
      }
      private static void ResetObjectDoc(qualenix.Object sourceItem) {
         if (sourceItem != null) {
            sourceItem.XmlDoc = null;
         }
      }

      /// <summary>
      /// Unregister the callback first so no native event arrives into a released delegate during
      /// teardown. Only then release the base handle, and call TalriZa_destroy last, because it
      /// takes no handle and tears down the client started by TalriZa_init. Failures in either
      /// native step are ignored so disposal always completes.
      /// </summary>
      protected override void Dispose(Boolean isDirectCall) {
         if (this.IsNull) {
            return;
         }
         try {
            if (_OnServerMethodEvent_CALLBACK != null) {
               TalriZa_set_on_server_event(_ptr, null);
               _OnServerMethodEvent_CALLBACK = null;
            }
         }
         catch {
         }
         base.Dispose(isDirectCall);
         try {
            TalriZa_destroy();
         }
         catch {
         }
      }

      /// <summary>
      /// Must be called explicitly after construction, since no server events are delivered until
      /// then. The delegate is stored in the field before it is registered, so it stays referenced
      /// for the whole registration. Calling the method again stores and registers a new delegate.
      /// </summary>
      public void InitMethodsServerEvent() {
         if (!this.IsNull) {
            _OnServerMethodEvent_CALLBACK = new OnServerMethodEvent_CALLBACK(_OnServerMethodEvent);
            TalriZa_set_on_server_event(_ptr, _OnServerMethodEvent_CALLBACK);
         }
      }

      #endregion Construct and Destruct

      /// <summary>
      /// Войти в систему
      /// </summary>
      /// <param name="token">Jwt token</param>
      /// <returns>В случае успеха — TRUE, иначе — FALSE</returns>
      public Boolean Login(String token) {
         if (this.IsNull) {
            return false;
         }
         // The token is sent as the user argument of TalriZa_login with a null password; a nonzero
         // result means success.
         return TalriZa_login(_ptr, token, null) == 0 ? false : true;
      }
      /// <summary>
      /// Войти в систему
      /// </summary>
      /// <param name="userId"></param>
      /// <param name="password"></param>
      /// <returns>В случае успеха — TRUE, иначе — FALSE</returns>
      public Boolean Login(String userId, String password) {
         if (this.IsNull) {
            return false;
         }
         // User id and password go to the separate TalriZa_login_2 export; a nonzero result means
         // success.
         return TalriZa_login_2(_ptr, userId, password) == 0 ? false : true;
      }
      /// <summary>
      /// Выйти из системы
      /// </summary>
      /// <returns>В случае успеха — TRUE, иначе — FALSE</returns>
      public Boolean Logout() {
         if (this.IsNull) {
            return false;
         }
         return TalriZa_logout(_ptr) == 0 ? false : true;
      }
      /// <summary>
      /// Получение результата работы диалога входа на сервер
      /// </summary>
      /// <param name="is_force_dialog_show">Признак принудительного открытия диалога изменения пароля</param>
      /// <returns></returns>
      public Boolean ShowLoginForm(Boolean is_force_dialog_show) {
         if (this.IsNull) {
            return false;
         }
         int is_force = is_force_dialog_show ? 1 : 0;
         return (TalriZa_show_login_form(_ptr, is_force) == 0) ? false : true;
      }
      /// <summary>
      /// Получить хост с указанным идентификатором
      /// </summary>
      /// <param name="host_id">Идентификатор хоста</param>
      /// <returns>Успех — Хост с указанным идентификатором</returns>
      public QUALENIXHost GetHost(String host_id) {
         if (this.IsNull) {
            return null;
         }
         // Returns whatever CreateByType builds for the native host pointer, cast to QUALENIXHost;
         // the cast throws InvalidCastException for any other non-null type.
         return (QUALENIXHost)CreateByType(TalriZa_get_host(_ptr, host_id));
      }
      /// <summary>
      /// Создать источник
      /// </summary>
      /// <param name="name">Имя источника</param>
      /// <param name="path">Путь источника</param>
      /// <returns>В случае успеха — TRUE, иначе — FALSE</returns>
      public Boolean CreateSource(String name, String path) {
         if (this.IsNull) {
            return false;
         }
         // The method checks the handle, but the native call receives only the name and path, not
         // _ptr.
         return (TalriZa_create_source(name, path) == 0) ? false : true;
      }

      /// <summary>
      /// Passes _ptr as the host argument of TalriZa_change_password; a nonzero native result means
      /// success.
      /// </summary>
      internal Boolean ChangePassword(String old_password, String new_password) {
         if (this.IsNull) {
            return false;
         }
         return TalriZa_change_password(_ptr, old_password, new_password) == 0 ? false : true;
      }

      /// <summary>
      /// Returns the native result as text, or an empty string when there is no handle.
      /// </summary>
      public String FindServers() {
         if (this.IsNull) {
            return string.Empty;
         }
         return QUALENIXItem.PtrToString(TalriZa_find_servers(_ptr));
      }

   }
}
