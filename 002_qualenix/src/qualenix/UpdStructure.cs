namespace qualenix
{
    /// <summary>
    /// Структура с данными полей регистрации документа в базе
    /// </summary>
    public struct UpdStructure
    {
        /// <summary>
        /// Дата создания документа в базе
        /// </summary>
        public string cre { get; internal set; }

        /// <summary>
        /// Дата изменения документа в базе
        /// </summary>
        public string upd { get; internal set; }

        /// <summary>
        /// Дата удаления документа из базы
        /// </summary>
        public string del { get; internal set; }
    }
}
