using System;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Режимы отображения
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// Вывод полей на экран.
        /// </summary>
        Default,
        /// <summary>
        /// Выделение одного объекта.
        /// </summary>
        Selection,
        /// <summary>
        /// Выделение нескольких процессов.
        /// </summary>
        MultiSelect,
        /// <summary>Модальное окно.</summary>
        Modal,
        /// <summary>Отдельное окно.</summary>
        Window,
        /// <summary>Просмотр.</summary>
        Browse,
        /// <summary>Список.</summary>
        List,
        /// <summary>Результат.</summary>
        Result,
        /// <summary>Результат по пакетам.</summary>
        ResultPack,
        /// <summary>Расширенный выбор из каталога.</summary>
        CatalogExtended
    }
    /// <summary>
    /// Интерфейс формы - закладки вывода результирующей информации 
    /// </summary>
    public interface IViewForm
    {
        /// <summary>
        /// Событие 'Смена закладки'.
        /// </summary>
        event SimpleEvent OnTabChange;
        /// <summary>
        /// Текущая закладка.
        /// </summary>
        QualenixControl ActiveQualenixControl { get; set; }
        /// <summary>
        /// Доступность панели с кнопками.
        /// </summary>
        bool ShowToolBar { get; set; }
        /// <summary>
        /// Количество закладок.
        /// </summary>
        int PageCount { get; }
        /// <summary>
        /// Режим отображения.
        /// </summary>
        ViewMode ViewMode { get; }
        /// <summary>
        /// Результирующий процесс связанный с формой.
        /// </summary>
        Item ResultItem { get; set; }
        /// <summary>
        /// Процесс инициалирующий вывод информации.
        /// </summary>
        Item StartContext { get; set; }
        /// <summary>
        /// Компонент помещаемый в панель расширения.
        /// </summary>
        Control ExtendedControl { get; set; }
        /// <summary>
        /// Имя закладки (ViewItem), которая отображается по умолчанию.
        /// </summary>
        string DefaultView { get; set; }
        /// <summary>
        /// Имя закладки (ViewItem), которая отображается при первом открытии окна.
        /// </summary>
        string StartView { get; }
        /// <summary>
        /// Проверяет наличие закладки (ViewItem).
        /// </summary>
        /// <param name="p">Имя закладки.</param>
        /// <param name="item">ViewItem.</param>
        /// <returns>Содержится ли закладка?</returns>
        bool containsView(string p, Item item);
        /// <summary>
        /// Добавляет закладку.
        /// </summary>
        /// <param name="item">ViewItem.</param>
        /// <param name="Text">Имя закладки (ViewItem).</param>
        void AddItemView(Item item, string Text);
        /// <summary>
        /// Добавляет закладку.
        /// </summary>
        /// <param name="item">ViewItem.</param>
        void AddItemView(QualenixItem item);
        /// <summary>
        /// Добавляет закладку.
        /// </summary>
        /// <param name="name">Имя закладки (ViewItem).</param>
        /// <param name="qualenixControl">Компонент отображения.</param>
        void AddControl(string name, QualenixControl qualenixControl);
        /// <summary>
        /// Закрывает закладку.
        /// </summary>
        /// <param name="p">Номер закладки.</param>
        void closeView(int p);
        /// <summary>
        /// Очищает панель инструментов.
        /// </summary>
        /// <param name="tool_bar">Панель инструментов.</param>
        void ClearToolBar(System.Windows.Forms.ToolStrip tool_bar);
        /// <summary>
        /// Перезагружяет контент формы.
        /// </summary>
        void Reload();
        /// <summary>
        /// Выводит контент формы согласно установкам.
        /// </summary>
        void loadView();
        /// <summary>
        /// Выводит указанный контент формы.
        /// </summary>
        /// <param name="item">Процесс инициирующий вывод.</param>
        void loadView(Item item);
        /// <summary>
        /// Обновляет панель с кнопками визуализирующая действия (events, functions, etc.) доступные для запуска.
        /// </summary>
        void UpdateToolBar(ToolStrip tool_bar);
        /// <summary>
        /// Возвращает контексный процесс, инициализирующий вывод в данной форме.
        /// </summary>
        /// <returns>Item.</returns>
        Item getRunContext();
        /// <summary>
        /// Добавляет объект в группу выделенных объектов на активной закладке, если она класса QualenixWorkSetView или QualenixSXView.
        /// </summary>
        /// <param name="CurrentObject">Выделенный объект.</param>
        void AddSelection(Object CurrentObject);
        /// <summary>
        /// Обновляет панель навигации.
        /// </summary>
        /// <param name="ctrl">Активный контрол отображения.</param>
        void updateNavigator(Control ctrl);
    }
    /// <summary>
    /// Тип контрола источника данных.
    /// </summary>
    public enum SourceType
    {
        /// <summary>
        /// Нет is pinned to -1 so the next member, Item, takes 0 and the rest follow in order;
        /// inserting a member before Item shifts every later value and breaks any stored or
        /// compared numbers.
        /// </summary>
        Нет = -1,
        Item,
        Файл,
        Url,
        Папка,
        Текст
    }

    #region Delegates
    /// <summary>
    /// Событие для передачи объекта, задается подпрограмма для обработки объекта.
    /// </summary>
    /// <param name="sender">Объект.</param>
    public delegate void SenderOnly(object sender);
    /// <summary>
    /// Carries the sender together with a pack string for the object it concerns.
    /// </summary>
    public delegate void PackEvent(object sender, string pack);
    /// <summary>
    /// Takes a file path and returns whatever the handler produces for that file; null is a
    /// possible result for the caller to handle.
    /// </summary>
    public delegate object RunFileMethod(string file_name);
    /// <summary>
    /// Passes the current query text and whether it is in error, so one handler can both show the
    /// text and flag a failure.
    /// </summary>
    public delegate void XQueryChange(string text, bool error);
    /// <summary>
    /// Passes the whole XQueryDataSource rather than just its text, for handlers that need more
    /// than the query string.
    /// </summary>
    public delegate void XQChange(XQueryDataSource xqds);
    /// <summary>
    /// Обновление объекта.
    /// </summary>
    /// <param name="cls">Класс объекта.</param>
    /// <param name="action">Тип обновления.</param>
    /// <param name="oid">Абсолютный номер объекта.</param>
    /// <param name="pack">Описание объекта в формате &lt;a1&gt;&lt;a2&gt;...&lt;a2&gt; .. &lt;an&gt;\n&lt;a1&gt;&lt;a2&gt;...&lt;a2&gt; .. &lt;an&gt;\n . . . \n&lt;a1&gt;&lt;a2&gt;...&lt;a2&gt; .. &lt;an&gt;</param>
    public delegate void UpdateObjectEvent(Class cls, ObjectEvents action, string oid, string pack);
    /// <summary>
    /// Click handler for service commands; the method details travel in MethodEventArgs.
    /// </summary>
    public delegate void ServiceClickEvent(object sender, MethodEventArgs Args);
    /// <summary>
    /// Обработка события с  аргументом типа string.
    /// </summary>
    /// <param name="s">Аргумент.</param>
    public delegate void StringEvent(string s);
    /// <summary>
    /// Обработка события для текстовых окон.
    /// </summary>
    /// <param name="Text">Текст.</param>
    public delegate void TextEvent(string Text);
    #endregion
    /// <summary>
    /// Members take implicit values from View = 0 through EmptyView = 4, so adding a member
    /// anywhere but the end renumbers those after it.
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// Объект.
        /// </summary>
        View,
        /// <summary>
        /// Результат.
        /// </summary>
        TableView,
        /// <summary>
        /// Класс.
        /// </summary>
        ClassGridView,
        /// <summary>
        /// Поле.
        /// </summary>
        FieldView,
        /// <summary>
        /// Kept last so the values of the other members stay fixed when it is referenced by number.
        /// </summary>
        EmptyView
    }
    /// <summary>
    /// Local is 0 and Remote is 1; a default-initialized field of this type reads as Local. User is
    /// read as Local (the user's own file), Class and Server as Remote (the class folder on the
    /// server).
    /// </summary>
    public enum SettingsPlace
    {
        Local, Remote, User, Class, Server
    }
    /// <summary>
    /// None is -1 so that Normal starts at 0; the type is internal and is not part of the public
    /// contract.
    /// </summary>
    internal enum SizeMode { None = -1, Normal, Fixed, Max };
    /// <summary>
    /// Left is 0, so a default-initialized TextPos places text on the left.
    /// </summary>
    public enum TextPos
    {
        Left,
        Top
    }
}
