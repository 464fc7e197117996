namespace qualenix
{
    /// <summary>
    /// Приведение как метод объекта: ((Control)sender).Tag.As&lt;NavBarGroup&gt;(), cls.Run("Stop").As&lt;bool&gt;();
    /// значение другого типа (или null) даёт значение по умолчанию.
    /// </summary>
    public static class ObjectExtensions
    {
        public static T As<T>(this object obj)
        {
            return obj is T ? (T)obj : default(T);
        }
    }
}
