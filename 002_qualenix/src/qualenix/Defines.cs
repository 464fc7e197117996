using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace qualenix
{
    /// <summary>
    /// Уровни доступа к элементам QUALENIX: 
    /// Undefined [-1] - неопределен; 
    /// None      [0] - нет доступа (Not access);
    /// P         [1] - предварительный просмотр данных (Preview);
    /// R         [2] - чтение объектов и файлов (Read);
    /// RW        [3] - чтение и запись объектов и файлов (Read/Write);
    /// RWC       [4] - чтение, запись и создание объектов и файлов (Read/Write/Create);
    /// RWCD      [5] - чтение, запись, создание и удаление объектов и файлов (Read/Write/Create/Delete);
    /// Admin     [6] - полный	доступ к данным, администрирование класса (Full Access)
	/// </summary>
    [Description("Уровни доступа к элементам QUALENIX: \r\n" +
"Undefined [-1] - неопределен; \r\n" +
"None      [0] - нет доступа (Not access);\r\n" +
"P         [1] - предварительный просмотр данных (Preview);\r\n" +
"R         [2] - чтение объектов и файлов (Read);\r\n" +
"RW        [3] - чтение и запись объектов и файлов (Read/Write);\r\n" +
"RWC       [4] - чтение, запись и создание объектов и файлов (Read/Write/Create);\r\n" +
"RWCD      [5] - чтение, запись, создание и удаление объектов и файлов (Read/Write/Create/Delete);\r\n" +
"Admin     [6] - полный\t доступ к данным, администрирование класса (Full Access)")]
    public enum AccessLevel 
    { 
        /// <summary>
        /// Values rise with rights, so numeric comparisons order the levels; Undefined is below
        /// None.
        /// </summary>
        Undefined = -1, 
        None = 0, 
        P = 1, 
        R = 2, 
        RW = 3, 
        RWC = 4, 
        RWCD = 5, 
        Admin = 6
    }

    public enum AccountType
    {
        Any = 0, Company = 1, People = 2
    }

    public enum AppendMode
    {
        Last, First
    }
    internal struct CalcTimer
    {
        internal string label;
        internal DateTime start;
        internal DateTime end;
    }

    public delegate void CallMethodEvent(Item sender, MethodEventArgs Args);
    public delegate void ClassEvent(Class sender);
    public delegate void ClassPackEvent(string Pack, PackEventEnum PackEvent);

    public enum CoreMode
    {
        Unckown, Work, AddIn, Debug, ServerSide,
        // Client modes named by the main window: messages only logged, and the console.
        Log, СONSOLE,
        Main = Work,
        SERVER = ServerSide
    }

    public enum CountMode
    {
        None = 0,
        Personal = 1,
        All = 2
    }

    public enum DataCopyMode
    {
        Нет,
        Обновить,
        Заменить,
        Добавить
    }

    public enum Deep { Near, All, Far }

    public delegate void Event(object sender, params object[] param);

    public enum ExternalMode
    {
        None,
        Request,
        Free
    }

    public enum HintPosition
    {
        Hide = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
        Left = 4
    }
    
    public delegate void HostEvent(Host sender);

    public enum HostStates
    {
        On,
        Ready,
        Off
    }

    enum HostUpdateType {
        UPDATE_CORE,
        CREATE_DATABASE,
        DELETE_DATABASE
    }

    interface IDataSetSource
    {
        DataSet DataSet { get; }
    }

    /// <summary>
    /// Это отдельный интерфейс для событий. По сути это надо чтобы объект 
    /// мог подключить свои обработчики к событиям объекта одного из этих типов
    /// при этом самому иметь одноименные поля AsEventHandler (geted and setted)
    /// </summary>
    public interface IEventHandler
    {
        object Events { get;  }
    }
    
    public interface IFieldOwner
    {
        ItemList Fields { get; }
        xmlElement FieldsRoot { get; }
    }
    
    public enum Icons
    {
        ///<summary>
        /// Нет иконки
        ///</summary>
        None = -1,
        
        ///<summary>
        /// Приведение к прозначному
        ///</summary>
        filter_Blend = 0,

        ///<summary>
        /// Приведение к светло-серому
        ///</summary>
        filter_Gray = 1,

        ///<summary>
        /// Приведение к инвертированному изображению
        ///</summary>
        filter_Invert = 2,
 

        ///<summary>
        /// Наследование локального сервера
        ///</summary>
        filter_InheritLocal = 3,

        ///<summary>
        /// Наследование на удаленном сервере
        ///</summary>
        filter_InheritRemote = 4,

        ///<summary>
        /// Копии лицензий
        ///</summary>
        filter_Licenze = 5,

        ///<summary>
        /// Красный круг с белым крестом
        ///</summary>
        Error = 6,
        
        ///<summary>
        /// Желтый треугольник с восклицательным знаком
        ///</summary>
        Warning = 7,
        
        ///<summary>
        /// Синий круг с белый восклицательным знаком
        ///</summary>
        Info = 8,
        
        ///<summary>
        /// Синий круг с белым восклицательным знаком
        ///</summary>
        Question = 9,

        ///<summary>
        /// Маленький бакс
        ///</summary>
        SmallBux = 10,

        ///<summary>
        /// Желтый круг с восклиьательным знаком
        ///</summary>
        Attention = 11,

        ///<summary>
        /// Желтые песочные часы
        ///</summary>
        Wait = 12,

        ///<summary>
        /// Красный круг
        ///</summary>
        Stop = 13,

        ///<summary>
        /// Зеленый треугольник
        ///</summary>
        Run = 14,

        ///<summary>
        /// Дискета
        ///</summary>
        Save = 15,

        ///<summary>
        /// Письмо
        ///</summary>
        Message = 16,

        ///<summary>
        /// Маленький красный круг с белым x
        ///</summary>
        SmallError = 17,

        ///<summary>
        /// Дом
        ///</summary>
        Home = 18,

        ///<summary>
        /// Печать
        ///</summary>
        Print = 19,

        Up = 20,
        Down = 21,
        Left = 22,
        Right = 23,
        Check = 24,
        Uncheck = 25,
        GrayCheck = 26,
        Line = 27,

        Event = 28,
        SmallQualenix = 29,
        SmallStop = 30,
        SmallWarning = 31,
        Move = 32,

        Plus = 33,
        Minus = 34,

        TopPlus = 35,
        TopMinus = 36,
        Delete = 37,
        Gear = 38,
        Hand = 39,
        Refresh = 40,
        
        Tree = 41,
        Copy = 42,
        Desk = 43,
        Star = 44,
        SmallGear = 45,
        Key = 46,
        DomainGreen = 47,
        VisualStudio = 48,
        Xml = 49,
        XQuery = 50,
        Html = 51,
        Host = 52,
        Net = 53,

        Open = 54,
        From = 55,
        Tool = 56,
        GreenStar = 57,
        House = 58,
        Role = 59,
        Access = 60,
        User = 61,
        Admin = 62,
        Sound = 63,
        Global = 64,
        BB = 65,
        BG = 66,
        BR = 67,
        BY = 68,
        GG = 69,
        GB = 70,
        GR = 71,
        GY = 72,
        RR = 73,
        RG = 74,
        RB = 75,
        RY = 76,
        YY = 77,
        YR = 78,
        YB = 79,
        YG = 80,
        Sort = 81,
        Docs = 82,
        Help = 83,
        Goverment = 84,
        Business = 85,
        Education = 86,
        Qualenix = 87,
        Search = 88,
        To = 89,
        Close = 90,
        Printer = 91,
        SaveBlue = 92,
        zip = 93,
        Organization = 94,
        Config = 95,
        Domain = 96,
        MyComp = 97,
        NetComp = 98,
        Install = 99,
        Paint = 100,
        Empty = 101,
        System = 102,
        RSS = 103,
        Function = 104,
        Solution = 105,
        SmallHome = 106,
        Class = 107,
        Parent = 108,
        View = 109,
        KnopClose = 110,
        Calendar = 111,
        Red = 112,
        Green = 113,
        Blue = 114,
        Black = 115,
        ResWord = 116,
        Table = 117,
        Period = 118,
        Group = 119,
        Work = 120,
        InRed = 121,
        Object = 122,
        Objects = 123,
        Grid = 124,
        Clock = 125,
        Image = 126,
        InBlue = 127,
        Field = 128,
        Fields = 129,
        SmallTable = 130,
        Filter = 131,
        Output = 132,
        Gray = 133,
        Sertificate = 134,
        SmallSearch = 135,
        Earth = 136,
        SmallUser = 137,
        Guard = 138,
        DomainBlue = 139,
        Developer = 140,
        Index = 141,
        Indexes = 142,
        OrangeStar = 143,
        Custimize = 144,
        File = 145,
        Files = 146,
        Drive = 147,
        Pack = 148,
        Time = 149,
        Users = 150,
        Roles = 151,
        Doc = 152,
        Clon = 153,
        Design = 154,
        SmallClass = 155,
        Link = 156,
        Numeric = 157,
        String = 158,
        Methods = 159,
        Method = 160,
        NameSpace = 161,
        Lock = 162,
        Folder = 163,
        BlueFolder = 164,
        RedFolder = 165,
        GreenFolder = 166,
        MagentaFolder = 167,
        Element = 168,
        Factory = 169,
        Device = 170,
        RedUser = 171,
        MagentaUser = 172,
        BlueUser = 173,
        GreenUser = 174,
        BlueGroup = 175,
        Tools = 176,
        Edit = 177,
        Excel = 178,
        Find = 179,
        SubForm = 180,
        Docx = 181,
        Module = 182,
		Inherit = 183,
	    Apply = 184,
	    /// <summary>
	    /// Takes the next value after Apply, which is 185.
	    /// </summary>
	    DomainRed,
		Letter = 186,
		Component = 187,
		Cube = 188,
		/// <summary>
		/// Takes the next value after Cube, which is 189.
		/// </summary>
		UserRole,
		BBG,
		BYB,
		BGB,

		// Icons named by the controls and commands (qualenixLib, cyroVel); they take the values
		// after BGB and show the picture of the resource of the same name, or a blank one.
		Actions, Add, AddFolder, Arrow, AutoGeneratedReport, Boolean, BrandName, C_ARROW_LEFT,
		C_ARROW_NW, C_DELETE, C_INSPECTORNODE, C_PRINTER, C_REFRESH, C_SAVE, C_SEARCH, C_SHEET_SHOW_ALL_DATA,
		C_TREE, C_TXTBOX_REDUCED, Calendar16, ChangeSuportHost, ClassToDomain, CloneObject, CloseWindow, Connect,
		Contact, Create, DLL, DateTime, DefaultValue, Disconnect, DocumentCopy, DocumentNew,
		EmployeeOptions, Fill, FormAdd, FormAppend, FormConnect, FormDelete, FormDisconnect, FormErrors,
		FormHome, FormInsert, FormMessage, FormPassword, FormPrivate, FormSubmit, FormSync, FormTransfer,
		FormUnlock, FormWindows, Functions, GoBack, History, Id, IdentityObject, Img,
		LOCK, License, Linking, List, ListFields, Log, Memory, Multiple,
		NetworkProtocol, Neutral, NewField, NewFolder, NewObject, Number, OCL, ObjectEditor,
		ObjectSearch, Ok, OpenFolder, OpenFolderClass, OpenItem, OptionsLayout, OrgStaff, People,
		PictureInfo, PrintPreview, Properties, QClass, QIndex, QObject, QualenixMonitor, QuestionMark,
		Remove, RenameFolder, SecurityRights, SelectObject, SettingFolder, SourceLink, ToDocument, TreeDrillDown,
		TreeList, TreeView, Undo, Unknown, Update, User16, UserConfirm, VSMethodDeclarationHS,
		Web, XML, XmlElement, account, agt_hide, application_icon, arhivBig, attribute,
		attribute_not, chart, class_bonus, class_penalty, close, configure_index, edit, empty,
		folder, gear_stop, history, home, iCancel, link, list, markerBig,
		network_internet, network_lan, network_workgroup, state_always_green, unlink, Вопрос, Контрол, Отменить,
		Сохранить, Справка,
    }
    
    public enum InheritMode
    {
        Full = 0,
        Lock = 1,
        None = 2,
    }


    public enum InterbaseDataMode
    {
        Нет = -1,
        Агрегация = 0,
        Наследование = 1,
        Комбинированное = 2
    }

    internal struct ItemCashe
    {
        internal Item Item;
        internal bool IsChecked;
    }


	[Flags()]
    public enum ItemDropMode
    {
        /// <summary>
        /// Values start at 2, so bit 1 is never used by this enum.
        /// </summary>
        None = 0,
        Move = 2,
        Copy = 4,
        Link = 8,
        Inherit = 16,
        Apply = 32,
		CopySelect = 64
    }

    public delegate void ItemEvent(Item sender);

    /// <summary>
    /// Тип текущего объекта
    /// </summary>
    [Flags()]
    public enum ItemType : long
    {
        ///<summary>
        /// Для запроса о подчиненных объетах запрос возвращает объекты всех типов
        ///</summary>
        All = -1,

        ///<summary>
        /// Нет типа, ошибка (неопознаный объект)
        ///</summary>
        None = 0,

        ///<summary>
        /// Подключения к разным базам данных
        ///</summary>
        Connection = 2,

        ///<summary>
        /// Виртуальные узлы - узлы с именами и сервера к которому подключен.
        /// Находятся в корне узла подключения к серверу
        ///</summary>
        Host = 4,

        ///<summary>
        /// Выводимые в Developer объекты - часть классов View - для них можно
	    /// создать объекты в корневом разделе html-документа
        ///</summary>
        OnlyClassView = 8,

        ///<summary>
        /// Представления классов - автоматически выприсываются в Developer
	    /// из в каталог HTML документа и позволяют отображать списки
	    /// объетов класса (виртуальный анализ Html документа)
        ///</summary>
        ClassView = 67108864 + 8,

        ///<summary>
        /// Предположительные представления классов - автоматически выприсываются в Developer
	    /// из в анализ шаблонов на сервере, но их может и не оказаться дома.
	    /// Используется только виртуально.
        ///</summary>
        DomainView = 16,

        ///<summary>
        /// Тестовые виртуальные странцы разработки представлений.
        ///</summary>
        Developer = 32,

        ///<summary>
        /// Индексы в Хранилище
        ///</summary>
        Index = 64,

        ///<summary>
        /// Объекты хранилища
        ///</summary>
        Object = 128,

        ///<summary>
        /// Методы класса
        ///</summary>
        Method = 256,

        ///<summary>
        /// Роль в системе
        ///</summary>
        Role = 512,

        ///<summary>
        /// Файл 
        ///</summary>
        File = 1024,

        ///<summary>
        /// Описание разделов Хранилища
        ///</summary>
        Dir = 2048,

        ///<summary>
        /// Описание полей объекта
        ///</summary>
        Field = 4096,

        ///<summary>
        /// XQuery запросы к хранилищу 
        ///</summary>
        XQuery = 8192,

        ///<summary>
        /// Пользователь системы
        ///</summary>
        User = 16384,

        ///<summary>
        /// DLL - модуль системы
        ///</summary>
        Module = 32768,

        ///<summary>
        /// Решение проектов для ко-ахтивити
        ///</summary>
        Solution = 65536,

        ///<summary>
        /// Конфигурация подключений хранилищ
        ///</summary>
        Config = 131072,

        /// <summary>
        /// Корневой раздел хранилища, корень
        /// </summary>
        RootPart = 262144,

        ///<summary>
        /// Организация  
        ///</summary>
        Organization = 524288,

        ///<summary>
        /// Пользователь домена
        ///</summary>
        DomainUser = 1048576,

        ///<summary>
        /// Пользовательский раздел собственного хранилища
        ///</summary>
        WorkPart = 2097152,

        ///<summary>
        /// Раздел разработчика
        ///</summary>
        DevPart = 4194304,
            
        ///<summary>
        /// Системный раздел
        ///</summary>
        SysPart = 8388608,
            
        ///<summary>
        /// Архивный раздел
        ///</summary>
        ArcPart = 16777216,

        ///<summary>
        /// Раздел классов
        ///</summary>
        Category = 33554432,

        ///<summary>
        /// Класс
        ///</summary>
        Class = 67108864,        

        ///<summary>
        /// Активный компонент (html-файл - виртуально)
        ///</summary>
        Executable = 134217728,

        ObjectList = 268435456,

        // Kinds named by the controls and commands (qualenixLib, cyroVel): those used as flags
        // (run and view contexts) take the free bits, those only compared take distinct values
        // above them; the rest are other names of the kinds above.
        StaticField = 1L << 29,
        WorkPlace = 1L << 30,
        Storage = 1L << 32,
        FileStore = 1L << 33,
        Group = 1L << 34,
        Link = 1L << 35,
        Menu = 1L << 36,
        Files = 1L << 39,
        DataSet = 1L << 40,
        List = 1L << 41,
        ClassList = 1L << 42,
        ItemList = 1L << 43,
        Definition = 1L << 44,
        Tree = 1L << 45,
        HostList = 1L << 46,
        Task = 1L << 47,
        TaskList = 1L << 48,
        DomainList = 1L << 49,
        SYSTEM = 1L << 51,
        Service = 1L << 52,
        Document = (1L << 62) + 1,
        Entity = (1L << 62) + 2,
        Card = (1L << 62) + 3,
        PowerUser = (1L << 62) + 4,
        Property = (1L << 62) + 5,
        Enum = (1L << 62) + 6,
        Form = (1L << 62) + 7,
        Class_Type = (1L << 62) + 8,
        Block = (1L << 62) + 9,
        DomainStruct_constants = (1L << 62) + 10,
        Domain_methods = (1L << 62) + 11,
        Domain_static_methods = (1L << 62) + 12,
        Domain_events = (1L << 62) + 13,
        Domain_settings = (1L << 62) + 14,
        FORM_SIMPLE = (1L << 62) + 15,
        FORM_FILTER = (1L << 62) + 16,
        FORM_PERIOD = (1L << 62) + 17,
        FORM_ACTIONS = (1L << 62) + 18,
        FORM_SELECT = (1L << 62) + 19,
        Tables = (1L << 62) + 20,
        VARIABLE = (1L << 62) + 21,
        LOG = (1L << 62) + 22,
        RootDir_Lib = (1L << 62) + 23,
        _TEMPLATE_RootDir_Lib = (1L << 62) + 24,
        Unknown = (1L << 62) + 25,
        UnknownItem = (1L << 62) + 26,
        DataField = Field,
        FIELD = Field,
        ClassDesigner = ClassView,
        ClassAll = ClassView,
        ItClass = Class,
        BaseClass = Class,
        tgClass = Class,
        ItObject = Object,
        DomView = DomainView,
        DomainOrganization = Organization,
        DomainSolution = Solution,
        // The workbenches and workplaces of the commands (user to workplace, class to
        // organisation): ItemFactory makes ORGANIZATION and BASE domains organisations, SOLUTION
        // and WORKPLACE domains solutions.
        Workbench = Organization,
        Workbench2 = Organization,
        WorkPlace2 = Solution,
        // The owner of a class put straight into an organisation: the organisation's own class.
        OrgManager = Class,
        DomSolution = Solution,
        SOLUTION = Solution,
        CONFIGURATION = Config,
        TItConfiguration = Config,
        DEVELOPER = Developer,
        MODULE = Module,
        Partition = Part,
        PROPERTY = Property,
        FORM = Form,
        TABLE = Tables,

        ///<summary>
        /// Период
        ///</summary>
        Component = Executable + Config + Solution + Module,
        
        /// <summary>
        /// The parts are distinct single bits, so the sum works the same as a bitwise OR.
        /// </summary>
        Base = DomainUser + Organization + Developer,
        Part = ArcPart + SysPart + DevPart + WorkPart + RootPart,
        /// <summary>
        /// Part + 1 sets bit 0, which no single flag uses, so these three values are distinct from
        /// each other but can overlap when tested bitwise.
        /// </summary>
        UsersPart = Part + 1,
        NetPart = Part + 2,
        PublicPart = Part + 3,   
        
        /// <summary>
        /// ClassView already contains both Class and OnlyClassView, so View includes the Class bit.
        /// </summary>
        View = ClassView + DomainView,
        /// <summary>
        /// Component, Part and Base share no bits, so this sum works as a union.
        /// </summary>
        Domain = Component + Part + Base,

        ///<summary>
        /// Зависимые от хоста объекты - конфигурации и роли 
        ///</summary>
        Structure = Domain + View + Host,
        
        ///<summary>
        /// Все существующие типы в этой версии сборки
        ///</summary>
        Item = Structure + Connection,

        ItAllStructure = Structure
    }

    public enum JoinImageMode
    {
        Normal,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Bottom,
        ColorCenter
    }

    public enum JoinMode
    {
        None,
        Any,
        FirstDate,
        LastDate,
        LastUpdate,
        Size
    }

    public delegate void LicenseEvent(Class sender, Host ForHost);

    public delegate void MessageEvent(QualenixMessage msg);

    public enum MessageType
    {
        Error, PopupError, ModalError, Popup, Outing, ReplaceOuting, Warning, Runable, Status, ToolTip, Statistics,

        // The same kinds under the names the message monitor uses.
        ShowInAlerter = PopupError,
        MessageBox = ModalError,
        ToProtocol = Outing,
        ToProtocolClear = ReplaceOuting,
        Msglog = Warning,
        StatusBar = Status,
        Time = Statistics
    }

    /// <summary>
	/// Уровни доступа к методам:
	///	None - нет; Protected - только в  классе и потомках; Private - только в классе
    /// Internal - метод виден в сборке; Public - доступ из любого источника
	/// </summary>
    public enum MethodArea
    {
        None, Protected, Private, Internal, Public,
        // A start method run at launch, and a system method.
        Launch, SystemMethod,
        Protect = Protected
    }

    [Flags()]
    public enum MethodType
    {
        // тип ниразу не определен
        Any = -1,

        // тип не определен еще - запускается как инициализация контекста 
        Unknown = 1,
		
        // элемент управления представления для страницы
        ViewControl = 2,

        // событие класса - выполняется однократно  при старте системы - не активируется в коде - только в конфигураторе классов
        ClassEvent = 4,

        // событие каждого объекта - выполняется при запуске каждого объекта класса - не активируется в коде - только в конфигураторе классов
        ObjectEvent = 8,

        // событие активанции поля объекта
        FieldEvent = 16,

        /// <summary>
        /// Values are single bits, so combined types such as Show are exact unions.
        /// </summary>
        ShowClass = 32,

        ShowObject = 64,

        SelectObject = 128,

        // Описание действия с кнопки отчета
        GetReport = 256,

        // Описание создания нового объекта
        CreateObject = 512,

        // Описание удаления объекта
        DeleteObject = 1024,
		
        // Вкладка контроллер
        TabControl = 2048,

        // ввод и вывод данных, запуск пользователем
        Input = 4096,
        Output = 8192,
        Runable = 16384,
        // элемент управления для поля
        ShowField = 32768,
        View = 65536,
        ViewEvent = 131072,
        // обычный метод, метод чтения и записи данных (не кнопки)
        Method = 262144,
        ReadMethod = 524288,
        WriteMethod = 1048576,
        Open = 2097152,
        DataNormalize = 4194304,

        // показ документа (объекта, класса и так далее)
        Show = ShowObject + ShowClass,

        // The same kinds under the names the controls and commands use: no filter, a command run
        // by the user (a method with no type), a method returning a control, choosing an object.
        Default = Any,
        UserRun = Unknown,
        ShowControl = ViewControl,
        Select = SelectObject,

        /// <summary>
        /// The three event flags are single bits, so any of them matches a masked test against
        /// Event.
        /// </summary>
        Event = ClassEvent + ObjectEvent + FieldEvent
    }

    public delegate void ObjectEvent(Object sender);

    public enum ObjectEvents
    {
        None, ObjectChanged, ObjectDeleted, ObjectCreated, ObjectFileSaved, ObjectFileDeleted,
        PackCreated, PackDeletes, IndexRefresh
    }

    public enum PackEventEnum { Create, Update, Delete }

    public enum PackMode
    {
        NotUse = 0,
        Day = 1, Month = 2, Quart = 3, Year = 4,
        Alpha = 5, Field = 6, Concat = 7,
        SplitBySong = 8, User = 9
    }

    public delegate void ParamMethod(params object[] param);

    public delegate void ProgressEvent(object progress);
    public enum ResetDepth { Self, Childs, AllChilds }

    [Flags()]
    public enum ResetGoal
    {
        Display = 0x1,
        Parent = 0x2,
        Childs = 0x4,
        Access = 0x8,
        FindMap = 0x10,
        /// <summary>
        /// Sets every bit, so any reset goal tests true against All.
        /// </summary>
        All = -1
    }

    public enum RoleType
    {
        Uncknown = 0,
        AllUser = 1,
        DomainUser = 2,
        CustomRoot = 3,
        Custom = 4,
        HostAdmin = 5,
        DomainAdminRoot = 6,
        DomainAdmin = 7,
        BlockedUser = 8,
        All_Peoples = 9,
        All_Commerce = 10,
        All_Education = 11,
        All_Govermant = 12,
        All_Over = 13
    }

    public delegate void ServerMethod(object param);

    public delegate void SimpleEvent();

    public delegate void SimpleMethod();

    public enum StateBool
    {
        None, True, False
    }

    public enum UniqueType
    {
        FullId, Id, Name, Label,
        // Lists keyed by path or unique key; ItemList keys them by FullId.
        Path, PathId, Unique,
        Default = FullId
    }

    public enum UpdateMode
    {
        Default,
        Requery,
        IgnoreUpdates
    }

    /// <summary>
    /// Использование метода
    /// </summary>
    [Flags()]
    public enum UseAs
    {
        /// <summary>
        /// Values start at 2; the bit for 1 is not used.
        /// </summary>
        None = 0,

        /// <summary>
        /// Верификация и инициализация объекта
        /// </summary>
        View = 2,

        /// <summary>
        /// Выплняется при запуске
        /// </summary>
        Event = 4,

        /// <summary>
        /// Помещается в компонент меню
        /// </summary>
        Menu = 8,

        /// <summary>
        /// Помещается в компонент списка кнопок
        /// </summary>
        Button = 16,

        /// <summary>
        /// Предоставляет услугу - помещается только в многоуровневые меню
        /// </summary>
	    Service = 32,

		/// <summary>
		/// Предоложение вместо использования фаблона представления -
		///	Присылает строковый объект с html-кодом вместо стандартного Item
		/// </summary>
		Widjet=64
    }

    public enum UserType
    {
        Uncknown = -1,
        Person = 0,
        Commerce = 1,
        Goverment = 2,
        Education = 3,
        Device = 4
    }

    [Flags()]
    public enum ViewModes
    {
        None = 0,
        ToolButton = 0x2,
        ServiceButton = 0x4,
        Menu = 0x8,
        ServiceMenu = 0x10,
        ActionMenu = 0x20,
        ViewMenu = 0x40,
        MainMenu = 0x80,
		WidgetPanel = 0x100,
        Global = 0x200,
        Window = 0x400,
        Search = 0x800,
        ChildList = 0x1000,
        Tree = 0x2000,
        Grid = 0x4000,
        // No place given (methods without a ViewMode attribute are not filtered by it).
        Unknown = 0x8000,
        // The same place under the name the controls use.
        Button = ToolButton
    }

    public enum XQMode
    {
        None = -1,

		Standart = 0,

		Union = 1,

        Cascade = 2,

        Object = 3,

        Grid = 4,

        Tree = 5,
		
		Pack = 6,

        Links=7,
		Names=8,
		Count=9,
		Static=10,
        // Index names asked for by the controls.
        ByMask = 11,
        IndexObject = 12,
        XMLOBJECTS = 13,
        Default = 14


    }

    public delegate void XQueryEvent(string result, TimeSpan time);


    public enum Месяцы
    {
        Каждый=0,
        Январь = 1,
        Февраль = 2,
        Март = 3,
        Апрель = 4,
        Май = 5,
        Июнь = 6,
        Июль = 7,
        Август=8,
        Сентябрь = 9,
        Октябрь = 10,
        Ноябрь = 11,
        Декабрь = 12
    }
}
