namespace ixreTra.Exceptions
{
    /// <summary>
    /// Запись в журнал ошибок содержит Собственно ошибку и Тип ошибки и Элемент  об котором идёт речь
    /// </summary>
    public class ThrowableLogRecord
    {
        /// <summary>
        /// Type and exception are fixed at construction.
        /// </summary>
        private readonly ThrowableLogType type;
        private readonly qualenix.QualenixException exception;

        /// <summary>
        /// Конструктор записи журнала
        /// </summary>
        /// <param name="type">Тилп записи журнала</param>
        /// <param name="exception">Исключение помешаемое в эту запись журнала</param>
        public ThrowableLogRecord(ThrowableLogType type, qualenix.QualenixException exception)
        {
            this.type = type;
            this.exception = exception;
        }

        /// <summary>
        /// Возвращает объект вызвавший эту ошибку
        /// </summary>
        /// <returns>Объект вызвавший эту ошибку</returns>
        public qualenix.Item getItem()
        {
            // This dereferences the exception, so a record built with a null exception throws here
            // and in getMessage.
            return exception.Item;
        }

        /// <summary>
        /// Возвращает тип сообщения
        /// </summary>
        /// <returns>Тип ошибки</returns>
        public ThrowableLogType getType()
        {
            return type;
        }
        /// <summary>
        /// Возвращает сообщения с которым стзлись исключение
        /// </summary>
        /// <returns>Сообщение из ошибки</returns>
        public string getMessage()
        {
            return exception.Message;
        }
    }
}
