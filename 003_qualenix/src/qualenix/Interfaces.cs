namespace qualenix
{
    /// <summary>
    /// Специальный интерфейс, обеспечивающий вункциональность списков
    /// Списки нужны для чувства локтя.
    /// Как только изменяются параметры локтя, он должен менять состояние.
    /// Если это происходит в серии (не все разные атрибуты), 
    /// не стоит вызывать обработку каждый раз,
    /// а лучше дождаться пока установятся все аттрибуты, выполнить разовый обсчёт
    /// , и только затем оповестить наблюдающихю.
    /// Для этого используется спец семафор:
    /// int counter - она должна равняться 0.
    /// 
    /// Использование: спросить у клиента метод, который выполняет работу с локтём.
    /// Перед работой вызывается BeginUpdate, таким образом:
    ///    elbow.BeginUpdate();
    ///    elbow.Attribute1 = 5;
    ///    elbow.Attribute2 = 7;
    ///    elbow.EndUpdate(true)
    /// После работы вызывается EndUpdate(true), если изменения выполнены,
    /// или EndUpdate(false), если изменений не было но нужно выполнить освободить семафор.
    /// </summary>
    public interface IUpdatable
    {
        /// <summary>
        /// Семафор
        /// </summary>
        int Counter { get; }

        /// <summary>
        /// Установить семафор 
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Если recalc == true выполняет расчёт, если нет - освобождает счётчик
        /// </summary>
        /// <param name="recalc"></param>
        void EndUpdate(bool recalc);
    }

    /// <summary>
    /// Item that exposes a string key to identify it.
    /// </summary>
    public interface IItem
    {
        string ItemKey { get; }
    }

}
