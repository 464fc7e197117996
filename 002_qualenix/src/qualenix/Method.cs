/*
 * Wraps one public method of a CoreInit object, called Init, and exposes its metadata to the UI.
 * Most properties read the first custom attribute of the reflected method and fall back to a fixed
 * default. Label, Active and Icon are read from and written to the owning class's XML under
 * METHODS/METHOD[@Name=...]. Init, MethodInfo, the state handler and the drop handler are resolved
 * lazily and cached; a reflection failure disposes the method and shows the exception. Run goes
 * through Class.Run when Init has no Context and calls directly otherwise. InvokeState and
 * InvokeDrop set Init.Context before calling the optional handlers, and each handler is skipped
 * for good after it throws once.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using qualenix.core;
using qualenix.Attributes;


namespace qualenix
{
    public sealed class Method : ClassItem
    {
        private CoreInit _init;
        private MethodInfo _state_method = null;
        private MethodInfo _drop_method = null;
        #region Свойства
        /// <summary>
        /// The first SortIndexAttribute found, inherited ones included, gives the index. With none,
        /// no MethodInfo, or after an exception that disposes the method, the result is -80.
        /// </summary>
        [Browsable(false)]
        public override int SortIndex
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(SortIndexAttribute), true);
                        foreach (var val in arr)
                            return ((SortIndexAttribute)val).SortIndex;
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);
                    }
                }
                return -80;
            }
        }

        public override Color ForeColor
        {
            get 
            {
                // Depends on Active, which is recomputed from XML and attributes on every read.
                if (!Active)
                    return Color.Silver;
                return Color.Brown;
            }
        }

        internal int ShortVersion
        {
            get
            {
                if (Source == null)
                    return 0;
                return Source.ShortVersion;
            }
        }
        public string Version
        {
            get 
            {
                if (Source == null)
                    return String.Empty;
                return Source.Version; 
            }
        }
        public override ItemType ItemType
        {
            get { return qualenix.ItemType.Method; }
        }
        [Browsable(false)]
        public string ModuleName
        {
            get 
            {
                if (MethodInfo != null)
                {
                    return MethodInfo.Module.ToString();
                }
                return String.Empty;
            }
        }
        protected override string SectName
        {
            get { return "METHODS"; }
        }
        public override xmlElement Root
        {
            get 
            {
                if (Class == null)
                    return null;
                if (_root == null)
                {
                    xmlElement rootClass = Class.Root.ForceElement(SectName);
                    if (rootClass == null)
                        return null;
                    _root = rootClass.ForceNamedElement(RootName + "[@Name='" + Name + "']");
                    if (Source != null && _root != null)
                        _root.SetAttribute("cid", Source.Id);
                }
                return _root;
            }
        }
        protected override string RootName
        {
            get { return "METHOD"; }
        }
        internal MethodInfo StateMethod
        {
            // check_StateMethod is set before the lookup, so a method without a state handler is
            // searched for only once, and a lookup that throws also disposes the method.
            get 
            {
                if (_state_method == null && !check_StateMethod && !this.IsDisposed)
                {
                    check_StateMethod = true;
                    try
                    {
                        _state_method = Init.GetStateMethod(Name);
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);
                    }
                }
                return _state_method;
            }
        }
        internal MethodInfo DropMethod
        {
            get 
            {
                // Same one-time lookup as StateMethod, guarded by check_DropMethod.
                if (_drop_method == null && !check_DropMethod && !this.IsDisposed)
                {
                    check_DropMethod = true;
                    try
                    {
                        _drop_method = Init.GetDropMethod(Name);
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);
                    }
                }
                return _drop_method;
            }
        }

        [DisplayName("Источник")]
        [ReadOnly(true)]
        [Browsable(true)]
        public Class Source { get; set; }

        [Browsable(false)]
        public MethodInfo MethodInfo
        {
            get
            {
                // Returns null once disposed, because Dispose clears _method_info; otherwise the
                // method is found by its stored name on Init's runtime type.
                if (IsDisposed)
                    return null;
                if (_method_info == null)
                    if (Init != null && _name != null)
                        _method_info = Init.GetType().GetMethod(_name);
                return _method_info;
            }
            set
            {
                _method_info = value;
            }
        }

        [Browsable(false)]
        public CoreInit Init
        {
            get 
            {
                // The getter reads the _method_info field rather than the MethodInfo property,
                // since the property itself calls Init and would recurse. A failure disposes the
                // method and leaves Init null.
                if (_init == null && !IsDisposed)
                {
                    try
                    {
                        // Order matters. If a MethodInfo is already known, its own assembly
                        // supplies a fresh "qualenix.Init" instance. Otherwise the source class's
                        // instance is used. Connection.MainInit is the last fallback for both
                        // paths.
                        if (_method_info != null)
                            _init = _method_info.Module.Assembly.CreateInstance("qualenix.Init") as CoreInit;
                        else if (Source != null)
                            _init = Source.ClassInstance;
                        if (_init == null)
                            _init = Connection.MainInit;
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);
                    }
                }
                return _init;
            }
        }

        [Browsable(false)]
        public string FileInfo
        {
            get
            {
                if (MethodInfo != null)
                    return MethodInfo.Module.Assembly.FullName;
                return String.Empty;
            }
        }

        [Browsable(false)]
        public override int ImageIndex
        {
            get 
            {
                // A value of -1 means not yet computed. The order is the method's own icon, then
                // the source class's icon, then the generic Method icon. The result is cached
                // afterwards.
                if (_image_index == -1)
                    if (MethodInfo != null)
                    {
                        _image_index = Images.GetMethodIconIndex(MethodInfo);
                        if (_image_index < 0)
                            _image_index = Source != null ? Source.ImageIndex : Images.GetImageIndex(Icons.Method);
                    }
                    else
                        _image_index = Source != null ? Source.ImageIndex : Images.GetImageIndex(Icons.Method);
                return _image_index;
            }
        }

        public override string Label
        {
            get
            {
                return DisplayName;
            }
            set
            {
                // An empty value clears the cached display name, so the next read rebuilds it, and
                // the value is also persisted as the XML "Label" attribute.
                this.DisplayName = value;
                SetAttrValue("Label", value);
            }
        }

        [Browsable(false)]
        public override string Id
        {
            // A method is identified only by its name, so two methods of one class with the same
            // name share the same Id and XML node.
            get { return Name; }
        }

        public override string Hint
        {
            get
            {
                return Description;
            }
            // Hint always mirrors Description, so assignments are ignored.
            set { }
        }

        public override string FullName
        {
            get
            {
                // Example: source id "Docs" and Name "PrintDoc" give "Docs/PrintDoc". Without a
                // source the result is empty.
                if (Source != null)
                    return Source.Id + "/" + Name;
                return String.Empty;
            }
        }

        [Browsable(false)]
        public bool CheckState
        {
            // Reading this triggers the one-time StateMethod lookup; callers test it before
            // InvokeState, which calls StateMethod without a null check.
            get { return StateMethod != null; }
        }

        [Browsable(false)]
        public bool CheckDrop { get { return DropMethod != null; } }

        #endregion

        /// <summary>
        /// Признак автозапуска
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public bool IsSystemAutoStart
        {
            get
            {
                // Unlike the other attribute readers, this one does not search inherited
                // attributes and has no exception handler, so a reflection error propagates to the
                // caller.
                if (MethodInfo != null)
                {
                    var attr = MethodInfo.GetCustomAttributes(typeof(SystemStartAttribute), false);
                    var attribute = attr.Length > 0 ? attr[0] as SystemStartAttribute : null;
                    if (attribute != null)
                        return attribute.SystemStart;
                }
                return false;
            }
        }

        [DisplayName("Тип")]
        [Category("Main")]
        [Browsable(false)]
        [ReadOnly(true)]
        public MethodType MethodType
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(MethodTypeAttribute), true);
                        foreach (var val in arr)
                            return ((MethodTypeAttribute)val).MethodType;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                return MethodType.Unknown;
            }
        }
        [DisplayName("Имя")]
        [Category("Main")]
        [ReadOnly(true)]
        [Browsable(true)]
        public override string Name 
        {
            get 
            {
                // Taken from MethodInfo once and cached. The setter is ignored, so the name is
                // fixed by the reflected method or by the _name already stored.
                if (_name == null && MethodInfo != null)
                    _name = MethodInfo.Name;
                return _name;
            }
            set { }
        }

        [Browsable(false)]
        public override Class Class
        {
            // Null when the owner is an item of another kind; Root, Run and Invoke then take their
            // no-class paths.
            get { return Owner as Class; }
        }
        [Browsable(false)]
        public string DisplayName
        {
            get
            {
                // Cached after the first read. The XML "Label" attribute wins; otherwise the loop
                // keeps the last DisplayNameAttribute, and the method's own name is used when that
                // is empty. Without MethodInfo, Name is used.
                if (_display_name == null)
                {
                    _display_name = GetAttrValue("Label");
                    if (String.IsNullOrEmpty(_display_name))
                    {
                        MethodInfo mi = MethodInfo;
                        if (mi != null)
                        {
                            try
                            {
                                foreach (var a in mi.GetCustomAttributes(typeof(DisplayNameAttribute), true))
                                {
                                    _display_name = ((DisplayNameAttribute)a).DisplayName;
                                }
                                if (String.IsNullOrEmpty(_display_name))
                                {
                                    _display_name = mi.Name;
                                }
                            }
                            catch(Exception ex)
                            {
                                showException(ex);
                                Dispose();
                            }
                        }
                        else
                            _display_name = Name;
                    }
                }
                return _display_name;
            }
            private set
            {
                // Empty strings are stored as null so that the next read recomputes the name
                // instead of caching an empty label.
                _display_name = String.IsNullOrEmpty(value) ? null : value;
            }
        }

        [Category("Вид")]
        [DisplayName("Описание")]
        [Browsable(false)]
        public override string Description
        {
            get
            {
                // The loop keeps the last DescriptionAttribute. Without MethodInfo, ToString is
                // used. A null result becomes an empty string, so the value is computed only once.
                if (_description == null)
                {
                    if (MethodInfo != null)
                    {
                        try
                        {
                            foreach (var a in MethodInfo.GetCustomAttributes(typeof(DescriptionAttribute), true))
                            {
                                _description = ((DescriptionAttribute)a).Description;
                            }
                        }
                        catch (Exception ex)
                        {
                            showException(ex);
                            Dispose();
                        }
                    }
                    else
                        _description = ToString();
                    if (_description == null)
                        _description = string.Empty;
                }

                return _description;
            }
        }

        [Category("Main")]
        [DisplayName("Права")]
        [Browsable(false)]
        [ReadOnly(true)]
        public override AccessLevel AccessLevel
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(AccessLevelAttribute), true);
                        foreach (var val in arr)
                            return ((AccessLevelAttribute)val).AccessLevel;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // Without the attribute the method reports AccessLevel.None.
                return AccessLevel.None;
            }
        }

        [ReadOnly(true)]
        [Browsable(false)]
        public bool UseList
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(UseListAttribute), true);
                        foreach (var val in arr)
                            return ((UseListAttribute)val).UseList;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // UseList is false unless an attribute sets it.
                return false;
            }
        }

        [Category("Main")]
        [DisplayName("Контекст исполнения")]
        [Description("Типы элементов, от которых доступен запуск метода")]
        [Editor("qualenix.AttributeEditors.FlagsEditor, qualenixLib", typeof(UITypeEditor))]
        [DefaultValue(ItemType.None)]
        [Browsable(false)]
        public ItemType RunContext
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(RunContextAttribute), true);
                        foreach (var val in arr)
                            return ((RunContextAttribute)val).ContextType;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // A missing RunContextAttribute gives ItemType.All, which CheckRunableItem
                // combines with ExcludeRunContext.
                return ItemType.All;
            }
        }

        [Category("Main")]
        [DisplayName("Контекст видимости")]
        [Editor("qualenix.AttributeEditors.FlagsEditor, qualenixLib", typeof(UITypeEditor))]
        [DefaultValue(ItemType.None)]
        [Browsable(false)]
        public ItemType ViewContext
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(ViewContextAttribute), true);
                        foreach (var val in arr)
                            return ((ViewContextAttribute)val).ContextType;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // Without its own attribute, visibility follows the run context, so a method is
                // shown where it can run.
                return RunContext;
            }
        }

        [Category("Main")]
        [DisplayName("Исключенный контекст видимости")]
        [Editor("qualenix.AttributeEditors.FlagsEditor, qualenixLib", typeof(UITypeEditor))]
        [DefaultValue(ItemType.None)]
        [Browsable(false)]
        public ItemType ExcludeViewContext
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(ExcludeViewContextAttribute), true);
                        foreach (var val in arr)
                            return ((ExcludeViewContextAttribute)val).ContextType;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // None means nothing is excluded.
                return ItemType.None;
            }
        }

        [Category("Main")]
        [DisplayName("Исключенный контекст исполнения")]
        [Editor("qualenix.AttributeEditors.FlagsEditor, qualenixLib", typeof(UITypeEditor))]
        [DefaultValue(ItemType.None)]
        [Browsable(false)]
        public ItemType ExcludeRunContext
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(ExcludeRunContextAttribute), true);
                        foreach (var val in arr)
                            return ((ExcludeRunContextAttribute)val).ContextType;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // None means nothing is excluded from running.
                return ItemType.None;
            }
        }

        [DefaultValue(ItemType.None)]
        private ItemType UseInPart
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(UseInPartAttribute), true);
                        foreach (var val in arr)
                            return ((UseInPartAttribute)val).UseInPart;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // All is treated by allowPartType as no restriction at all.
                return ItemType.All;
            }
        }

        [Category("Main")]
        [DisplayName("Доступность")]
        [ReadOnly(true)]
        [Description("public: для всей системы \nprivate: только для данного класса \ninternal: для данного и дочерних классов")]
        public MethodArea Modifier
        {
            get
            {
                // When MethodInfo exists but has no ModifieresAttribute, the result is Protected.
                // None is returned only without MethodInfo or after an exception.
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(ModifieresAttribute), true);
                        foreach (var val in arr)
                            return ((ModifieresAttribute)val).Modifieres;
                        return MethodArea.Protected;
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);
                    }
                }
                return MethodArea.None;
            }
        }

        internal string Icon
        {
            get
            {
                var icon = GetAttrValue("Icon", "");
                // The value "db:" means the icon is stored in the source class's settings folder.
                // This branch dereferences Source, so it expects a source class.
                if (icon == "db:")
                {
                    var folder = Source.Dir.OpenOrCreateFolder(@"settings\methodimg");
                    if (folder == null)
                        return string.Empty;
                    // The file is looked up by the lowercased method name; if it is missing, the
                    // result is empty.
                    var file = folder.Files[Name.ToLower()] as File;
                    if (file == null)
                        return String.Empty;
                    icon = "file:" + file.Load();
                }
                return icon;
            }
        }
        
        [Browsable(false)]
        public Icons[] _Icons { get; set; }

        [Category("Вид")]
        [DisplayName("Краткое имя")]
        [Browsable(false)]
        public string ShortName
        {
            get 
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(ShortNameAttribute), true);
                        foreach (var val in arr)
                            return ((ShortNameAttribute)val).ShortName;
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);                        
                    }
                }
                // Without a ShortNameAttribute, the display name is passed through Utils.TextCut
                // with a limit of 9.
                return Utils.TextCut(DisplayName, 9);
            }
        }

        [Browsable(true)]
        public override string Category
        {
            get 
            {
                // Cached after the first read. It starts from the source id, or "SYSTEM" without a
                // source, and only the first CategoryAttribute is appended, e.g. "Docs" and
                // "Print" give "Docs/Print". Without MethodInfo it stays empty, and the setter is
                // ignored.
                if (_category == null)
                {
                    _category = string.Empty;
                    MethodInfo mi = MethodInfo;
                    if (mi != null)
                    {
                        try
                        {
                            _category = Source == null ? "SYSTEM" : Source.Id;
                            var arr = mi.GetCustomAttributes(typeof(CategoryAttribute), true);
                            foreach (var val in arr)
                            {
                                _category += "/" + ((CategoryAttribute)val).Category;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            showException(ex);
                            Dispose();
                        }
                    }
                }
                return _category; 
            }
            set { }
        }
       
        [Category("Вид")]
        [DisplayName("Клавиши")]
        [Browsable(true)]
        public Keys ShortCut
        {
            get 
            {
                var methodInfo = MethodInfo;
                if (methodInfo != null)
                {
                    try
                    {
                        var arr = methodInfo.GetCustomAttributes(typeof(ShortCutAttribute), true);
                        foreach (var val in arr)
                            return ((ShortCutAttribute)val).ShortCut;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // Keys.None means no shortcut is assigned.
                return Keys.None;
            }
        }

        [DefaultValue(true)]
        [Browsable(false)]
        public bool Browsable
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(BrowsableAttribute), true);
                        foreach (var val in arr)
                            return ((BrowsableAttribute)val).Browsable;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // Without a BrowsableAttribute the method is reported as not browsable, so it must
                // be marked explicitly to count as browsable.
                return false;
            }
        }

        [DisplayName("Использовать")]
        [Category("Main")]
        [DefaultValue(false)]
        public bool Active
        {
            get
            {
                string res;
                // Order matters: ViewControl methods are always active, then a non-empty XML
                // "Active" value wins, compared with "true" ignoring case, then the first
                // ActiveAttribute. Otherwise the result is false, and an exception disposes the
                // method.
                if (MethodInfo != null)
                {
                    try
                    {
                        if (this.MethodType == MethodType.ViewControl)
                            return true;
                        res = GetAttrValue("Active", string.Empty);
                        if (!String.IsNullOrEmpty(res))
                            return string.Equals(res, "true", StringComparison.OrdinalIgnoreCase);
                        var methodInfo = MethodInfo;
                        if (methodInfo == null)
                            throw new Exception("methodInfo == null");
                        var mas = methodInfo.GetCustomAttributes(typeof(ActiveAttribute), true);
                        foreach (var val in mas)
                            return ((ActiveAttribute)val).Active;
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);
                    }
                }
                return false;
            }
            set
            {
                // Written to XML, so from then on it overrides the ActiveAttribute on the method.
                SetAttrValue("Active", value);
            }
        }

        /// <summary>
        /// These flags record that a lookup was already attempted, so a missing handler is not
        /// searched for again.
        /// </summary>
        private bool check_StateMethod = false;
        private bool check_DropMethod = false;

        [Browsable(false)]
        public ViewModes ViewMode
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(ViewModeAttribute), true);
                        foreach (var val in arr)
                            return ((ViewModeAttribute)val).ViewMode;
                    }
                    catch (Exception ex)
                    {
                        Dispose();
                        showException(ex);
                    }
                }
                return ViewModes.None;
            }
        }

        public override ItemList Methods
        {
            get
            {
                // A method has no child methods, so the shared empty list is returned.
                return ItemList.Empty;
            }
        }

        [Category("Вид")]
        [DisplayName("Абстрактный")]
        [Description("Абстрактные методы можно применять только к абстрактным классам")]
        [Browsable(false)]
        public bool IgnoreAbstract
        {
            get
            {
                if (MethodInfo != null)
                {
                    try
                    {
                        var arr = MethodInfo.GetCustomAttributes(typeof(IgnoreAbstractAttribute), true);
                        foreach (var val in arr)
                            return ((IgnoreAbstractAttribute)val).IgnoreAbstract;
                    }
                    catch (Exception ex)
                    {
                        showException(ex);
                        Dispose();
                    }
                }
                // Defaults to true when no IgnoreAbstractAttribute is present.
                return true;
            }
        }

        const string _icon = "";
        
        string _display_name = null;
        string _description = null;
        /// <summary>
        /// This backs MethodInfo. It is cleared by Dispose and can be reset through the setter or
        /// by Invoke.
        /// </summary>
        MethodInfo _method_info = null;

        #region методы

        public Method(MethodInfo mi, Item item, Class methodSource)
        {
            // Uses the property setter so that a null MethodInfo leaves name-based resolution to
            // later reads. Each instance is counted in Connection, and Dispose balances that
            // count.
            MethodInfo = mi;            
            _owner = item;
            this.Source = methodSource;
            Connection.IncMethodCount();
        }

        public override void Dispose()
        {
            // The guard keeps Connection's method count from being decremented twice for the same
            // instance.
            if (IsDisposed)
                return;
            // Clearing these makes the lazy getters return null or skip re-resolution once
            // IsDisposed is set.
            _init = null;
            _state_method = null;
            _drop_method = null;
            _method_info = null;
            Connection.DecMethodCount();
            base.Dispose();
        }

        /// <summary>
        /// получить артибут владельца
        /// </summary>
        protected internal override string GetAttrValue(string key, string def)
        {
            // Settings live in the owning class's XML: the owner itself when it is a Class,
            // otherwise the owner's Class. Example: key "Active" and Name "PrintDoc" give
            // string(METHODS/METHOD[@Name='PrintDoc']/@Active). The default is returned only when
            // there is no owner, class or root; otherwise the query result is returned as is.
            if (Owner == null)
                return def;
            Class root = Owner as Class ?? Owner.Class;
            if (root == null || root.Root == null)
                return def;
            string q = "string(METHODS/METHOD[@Name='" + Name + "']/@" + key + ")";
            return root.Root.XQuery(q);
        }

        public Method Clone(Item item)
        {
            // Without MethodInfo the same instance is returned instead of a copy. A real clone
            // shares MethodInfo and Source but is owned by the new item and counted separately in
            // Connection.
            if (MethodInfo == null)
                return this;
            return new Method(MethodInfo, item, Source);
        }

        public override object Run()
        {
            // When Init has no Context and the method has a class, the call is handed to Class.Run
            // with an empty argument array; otherwise Init is invoked directly.
            if (Init == null ||  IsDisposed)
                return null;
            if (Init.Context == null && Class != null)
                return Class.Run(this, new object[0]);
            return Invoke(null);
        }

        public object Run(object[] param)
        {
            if (Init == null || IsDisposed)
                return null;
            // Same routing as Run(), with the caller's arguments passed on.
            if (Init.Context == null && Class != null)
                return Class.Run(this, param);
            return Invoke(param);
        }

        internal object Invoke(object[] param)
        {
            try
            {
                // After Dispose or a reset of MethodInfo, the method is found again by name on
                // Init's type. Any exception is shown and turned into null, so null means either
                // no result or a failure.
                if (MethodInfo == null)
                    MethodInfo = Init.GetType().GetMethod(Name);
                if (MethodInfo == null)
                    return null;
                return MethodInfo.Invoke(Init, param);
            }
            catch (Exception e)
            {
                showException(e);
                return null;
            }
        }

        /// <summary>
        /// Once a handler has thrown, it is skipped for the rest of this object's life, so the same
        /// error is not shown over and over.
        /// </summary>
        private bool ignore_state = false;
        private bool ignore_drop = false;

        internal object InvokeState(Context cnt, object[] param)
        {
            if (ignore_state)
                return null;
            // The context must be set on Init before the call, because the handler reads its state
            // from there. Callers check CheckState first so that StateMethod is not null. Init is
            // shared, so a command still running (waiting on a dialog) gets its context back.
            Context running = Init.Context;
            Init.Context = cnt;
            try
            {
                return StateMethod.Invoke(Init, param);
            }
            catch (Exception e)
            {
                Messages.ShowException(e, StateMethod.ToString(), this);
                // Disables the handler after its first failure, and the finally block still
                // restores the previous context.
                ignore_state = true;
                return null;
            }
            finally
            {
                Init.Context = running;
            }
        }

        internal object InvokeDrop(Context cnt, object[] param)
        {
            if (ignore_drop)
                return null;
            // Callers check CheckDrop first, because DropMethod is called without a null test.
            // Unlike InvokeState, the context set here stays on Init after the call.
            Init.Context = cnt;
            try
            {
                return DropMethod.Invoke(Init, param);
            }
            catch (Exception e)
            {
                Messages.ShowException(e, DropMethod.ToString(), this);
                ignore_drop = true;
                return null;
            }
        }

        public bool CheckRunableItem(Item item)
        {
            // The item's type must be in RunContext and not in ExcludeRunContext. With no
            // attributes these are All and None.
            if (RunContext == ItemType.None || item == null)
                return false;
            return ((RunContext & item.ItemType) != 0 && (ExcludeRunContext & item.ItemType) == 0);
        }

        public bool CheckViewItem(Item item)
        {
            // Same rule as CheckRunableItem, but using the view contexts; ViewContext falls back
            // to RunContext.
            if (ViewContext == ItemType.None || item == null)
                return false;
            return ((ViewContext & item.ItemType) != 0 && (ExcludeViewContext & item.ItemType) == 0);
        }

        public bool allowPartType(StructureItem item)
        {
            // No item, no part, or an unrestricted UseInPart lets the method through; otherwise
            // the part's type must share a flag with UseInPart.
            if (item == null || item.Part == null || UseInPart == ItemType.All)
                return true;
            return (item.Part.ItemType & UseInPart) != 0;
        }


        /// <summary>
        /// Сбрасывает состояние объекта
        /// </summary>
        public override void Reset()
        {
            // Every overload ends in the private Reset, which only drops the cached XML node.
            // Depth and goal are ignored, and the display name, description and category caches
            // are kept.
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            Reset(goal);
        }
        private void Reset(ResetGoal goal)
        {
            _root = null;
        }

        /// <summary>
        /// Возвращает полтную инфу по методу 
        /// </summary>
        public override string ToString()
        {
            // Example: Label "Print" and Name "PrintDoc" give "Print [PrintDoc]". Methods without
            // a source class get the "qualenix:" prefix.
            return ((Source == null ? "qualenix:" : string.Empty) + Label +
                (Name != Label ? " [" + Name + "]" : string.Empty));
        }

        #endregion
    }
}
