namespace qualenix
{
    /// <summary>
    /// Короткие проверки и преобразования строк, вызываемые как методы строки.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNotEmpty(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        public static string ClearLabel(this string label)
        {
            return Utils.ClearLabel(label);
        }
    }
}
