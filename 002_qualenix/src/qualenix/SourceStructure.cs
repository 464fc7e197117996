namespace qualenix
{
    /// <summary>
    /// Описание источника данных фейс-комментария
    /// </summary>
    public struct SourceStructure
    {
        /// <summary>
        /// Содержит наименование класса или xquery выражение.
        /// </summary>
        public string p { get; internal set; }

        /// <summary>
        /// Наименование источника данных
        /// </summary>
        public string n { get; internal set; }

        /// <summary>
        /// Id класса или xquery выражение для вычисления Id класса.
        /// </summary>
        public string cid { get; internal set; }

        /// <summary>
        /// Id компонента или Xquery выражение для вычисления Id компонента.
        /// </summary>
        public string bid { get; internal set; }
    }
}
