/*
 * Joins a base path with any number of parts by repeated Path.Combine, treating a null base or
 * part as empty; with no parts it returns the base.
 */
using System.IO;

namespace qualenix
{
    /// <summary>
    /// Склейка путей как метод строки: Utils.AppPath.PathCombine("bin").
    /// </summary>
    public static class PathExtension
    {
        public static string PathCombine(this string path, params string[] paths)
        {
            string res = path ?? string.Empty;
            foreach (string p in paths)
                res = Path.Combine(res, p ?? string.Empty);
            return res;
        }
    }
}
