using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ixreTra.Exceptions
{
    /// <summary>
    /// Буфер ошибок c разбором по типу ThrowableLogType
    /// </summary>
    public class ThrowableLog
    {
        /// <summary>
        /// Records are kept in append order, and every query and report walks them in that order.
        /// </summary>
        private readonly List<ThrowableLogRecord> records;
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ThrowableLog()
        {
            records = new List<ThrowableLogRecord>();
        }
        /// <summary>
        /// Запись ошибки в хранилище
        /// </summary>
        /// <param name="record">Запись ошибки</param>
        internal void append(ThrowableLogRecord record)
        {
            records.Add(record);
        }
        /// <summary>
        /// Добавление нового элемента в буфер
        /// </summary>
        /// <param name="type">Тип этого сообщения.</param>
        /// <param name="exception">Исключение Содержащее сообщение и ссылку на некий объект его вызвавший.</param>
        public void append(ThrowableLogType type, qualenix.QualenixException exception)
        {
            append(new ThrowableLogRecord(type, exception));
        }
        /// <summary>
        /// Сливание двух логов с сохранением порядка хранения.
        /// </summary>
        /// <param name="throwable">Буфер которы добавляется ниже этого.</param>
        public void append(ThrowableLog throwable)
        {
            // Merging a log into itself is skipped, because AddRange of its own list would double
            // every record; records of the other log follow this one's in their order.
            if(this==throwable) return;
            records.AddRange(throwable.records);
        }
        /// <summary>
        /// Вычисление количества элементов в буфере
        /// </summary>
        /// <returns>Количество записей в буфере</returns>
        public int getCount()
        {
            return records.Count;
        }
        /// <summary>
        /// Получение записи по заданному индексу или пустого значения если такого индекса нет.
        /// </summary>
        /// <param name="index">Индекс записи в буфере.</param>
        /// <returns>Запись ожидаемая по данному индексу.</returns>
        public ThrowableLogRecord getRecordAt(int index)
        {
            // An index out of range gives null instead of throwing, so callers must check the
            // result.
            return index< 0 || records.Count <= index ? null : records[index];
        }
        /// <summary>
        /// Возвращает записи полученные по заданному типу ошибки.
        /// </summary>
        /// <param name="type">Тип ошибки по каторому нужно произвести поиск.</param>
        /// <returns>Записи полученные по заданному типу ошибки</returns>
        public List<ThrowableLogRecord> getRecordsBy(ThrowableLogType type)
        {
            var result = new List<ThrowableLogRecord>();
            foreach (var record in records)
                if (record.getType() == type)
                    result.Add(record);
            return result;
        }
        /// <summary>
        /// Вычисляет можно ли операцию считать выполненной при данной ошибке.
        /// </summary>
        /// <param name="type">Тип записи в журнале</param>
        /// <returns>Можно считать что это тип записи позволяет выполнить цениочку операций не смотря на то что она опровергнута.</returns>
        private static bool canOk(ThrowableLogType type)
        {
            // Only Warning counts as tolerable; every other type, including any added later, makes
            // isOk return false.
            return type == ThrowableLogType.Warning;
        }
        /// <summary>
        /// Проверяет можно ли выполнение это набора операций считать успешным.
        /// </summary>
        /// <returns><c>true</c> если выполнению операции можно доверять не смотря на записи в журнале.</returns>
        public bool isOk()
        {
            // An empty log is OK; one record of a non-warning type is enough to fail.
            foreach (var record in records)
                if (!canOk(record.getType()))
                    return false;
            return true;
        }
        /// <summary>
        /// Метод генерирует сообщение по записям журнала.
        /// </summary>
        /// <param name="all">Если <c>true</c> то возвращает все записи, если <c>false</c> то только те записи которые не допускают считать операцию удачной.</param>
        /// <returns>Сообщение сгенерированные по записям журнала.</returns>
        public string getMessage(bool all)
        {
            // With all false only failures are listed, so a log of warnings alone gives an empty
            // string.
            var result = new StringBuilder();
            foreach (var record in records)
                if (all || !canOk(record.getType()))
                {
                    var item = record.getItem();
                    // Records without an item get just the message line, with no "type: name [id]
                    // host -" prefix.
                    if (item != null)
                        result
                            .Append(item.ItemType).Append(": ")
                            .Append(item.Name).Append(" [").Append(item.Id).Append("] ")
                            .Append(item.Host).Append(" - ");
                    result.Append(record.getMessage()).Append('\n');
                }
            return result.ToString();
        }
    }
}
