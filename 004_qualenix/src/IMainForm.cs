using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;

namespace qualenix
{
    /// <summary>
    /// Интерфейс для главной формы приложения.
    /// </summary>
    public interface IMainForm
    {
        /// <summary>
        /// Возвращает ссылку на контроллер панелей кнопок.
        /// </summary>
        BarAndDockingController getBarAndDockingController();
        /// <summary>
        /// Добавляет панель управления объектом.
        /// </summary>
        /// <param name="cls">Класс объекта.</param>
        /// <param name="panel">Панель управления объектом.</param>
        /// <param name="ctrl">Компонент отображения объекта.</param>
        void AddControlPanel(Class cls, Control panel, Control ctrl);
        /// <summary>
        /// Добаляет кнопку в панелт управления функциями и событиями объектов.
        /// </summary>
        /// <param name="item">Функция/событие.</param>
        /// <param name="func">Метод для вызова.</param>
        /// <param name="buttonPlace">Место для добавления кнопки.</param>
        object AddRibbonButton(Item item, SimpleEvent func, ButtonPlace buttonPlace);
        /// <summary>
        /// Добавлет компонент в область информации о выделенном объекте.
        /// </summary>
        /// <param name="cls">Класс объекта.</param>
        /// <param name="ctrl">Компонент.</param>
        void AddInfoControl(Class cls, Control ctrl);
        /// <summary>
        /// Открывает интерфейс для создания нового локального источника данных на базе XML файла.
        /// </summary>
        /// <param name="fileName">Путь к файлу с QUALENIX схемой.</param>
        /// <param name="label">Имя для именованного соединения.</param>
        /// <returns>Была ли создана ссылка на локальный источник данных?</returns>
        bool CreateLocalHost(string fileName, string label);
        /// <summary>
        /// Задает активную форму QUALENIX.
        /// Если форма не была добавлена в приложение через AddAppForm, то она добавляется.
        /// ПРИМЕЧАНИЕ: форм может быть ВСЕГО ОДНО!
        /// </summary>
        /// <param name="qualenixForm">QUALENIX Форма.</param>
        /// <returns>Была ли форма добавлена в приложение?</returns>
        bool setActiveQualenixForm(Form qualenixForm);
        /// <summary>
        /// Возвращает активную форму QUALENIX.
        /// </summary>
        /// <returns>Активная форма.</returns>
        Form getActiveQualenixForm();
        /// <summary>
        /// Формирует систему баров, кнопок.
        /// </summary>
        void SetControls();
        /// <summary>
        /// Возвращает ссылку на форму отображающую иконки.
        /// </summary>
        /// <returns>Форма иконок.</returns>
        Form getIconForm();
        /// <summary>
        /// Создает кнопки для всех классов.
        /// </summary>
        /// <param name="item">Класс.</param>
        void CreateIcon(Item item);
        /// <summary>
        /// Возвращает имя текущей "темы оформления".
        /// </summary>
        /// <returns>Имя темы.</returns>
        string getSkinName();
        /// <summary>
        /// Вывод текста в статусную строку.
        /// </summary>
        /// <param name="p">Текст,</param>
        void SetStatusText(string p);

    }
}
