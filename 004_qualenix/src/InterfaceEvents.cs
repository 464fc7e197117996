using System;
using System.Windows.Forms;
using ixreTra;
using telveTor;
using QWhale.Common;

namespace qualenix
{
    /// <summary>Обработчик проверки сетевого соединения</summary>
    public delegate void CheckWebConnectionEvent(string Url, string Error, bool Connect);

    /// <summary>Обработчик асинхронного запуска XQuery</summary>
    public delegate void EndXQuery(object result, TimeSpan time);

    /// <summary>Обработчик создания/удаления типа объекта</summary>
    public delegate void DocChanged(xmlDocument doc);

    /// <summary>Обработчик активирующий дочернее окно</summary>
    public delegate void ActivateControlEvent(QualenixForm host_horm);

    /// <summary>Обработчик диалога ButtonsDialog</summary>
    public delegate void ButtonsDialogEvent(
          /// <summary>Нажатая клавиша</summary>
          object button,
        /// <summary>Код кнопки</summary>
        int res
    );

    /// <summary>Обработчик для диалога MessageBoxT</summary>
    public delegate void DialogEvent(
        /// <summary>Результат сообщения</summary>
        DialogResult res
    );

    #region .  Support  .

    /// <summary>Структура для списка выполняемых фоновых задач</summary>
    internal struct AsyncStruct
    {
        /// <summary>Выполняемый метод</summary>
        internal SimpleMethod method;
        /// <summary>Таймаут вызова метода</summary>
        internal int dalay;
    }

    #endregion
}
