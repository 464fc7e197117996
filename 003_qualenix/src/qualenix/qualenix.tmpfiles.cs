/*
 * Hands out unique file paths under a "qualenix" folder inside the system temp directory and
 * empties that folder on request. TempPath creates the folder on first use and caches it.
 * GetTempFileName builds names from a fresh GUID. Clear deletes the folder's contents and drops
 * the cache.
 */
using System;
using System.IO;

namespace qualenix
{
    public static class TempFiles
    {
        private static DirectoryInfo tmpDirInfo;

        public static string TempPath
        {
            get
            {
                if (tmpDirInfo == null)
                {
                    tmpDirInfo = new DirectoryInfo(Path.Combine(Path.GetTempPath(), @"qualenix\"));
                    tmpDirInfo.Refresh();
                    if (!tmpDirInfo.Exists)
                        tmpDirInfo.Create();
                }
                return tmpDirInfo.FullName;
            }
        }

        public static string GetTempFileName()
        {
            return GetTempFileName("tmp");
        }

        public static string GetTempFileName(string ext)
        {
            // A null or empty extension yields an empty string rather than a path.
            if (string.IsNullOrEmpty(ext))
                return string.Empty;
            string guid = Guid.NewGuid().ToString();
            string tmp = TempPath;
            string fn;
            // "log" gives "<guid>.log" and ".log" gives the same. "data.xml" is kept as the file
            // name inside a new GUID subfolder, so the name stays unique.
            if (ext.IndexOf('.') < 0)
                fn = guid + "." + ext;
            else if (!ext.StartsWith(".", StringComparison.Ordinal))
            {
                fn = ext;
                tmp = Path.Combine(tmp, guid);
                Directory.CreateDirectory(tmp);
            }
            else
                fn = guid + ext;
            return Path.Combine(tmp, fn);
        }

        public static void Clear()
        {
            ClearDirectory(new DirectoryInfo(TempPath));
            // Resetting the cache makes the next TempPath access check for and recreate the
            // folder.
            tmpDirInfo = null;
        }

        private static void ClearDirectory(DirectoryInfo dirInfo)
        {
            foreach (FileInfo fi in dirInfo.GetFiles())
            {
                // Read-only files are skipped and delete failures are ignored, so locked files
                // simply remain.
                if (!fi.IsReadOnly)
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch
                    {
                    }
                }
            }
            foreach (DirectoryInfo di in dirInfo.GetDirectories())
            {
                // Subfolders are emptied first because the non-recursive Delete fails on a
                // non-empty directory.
                ClearDirectory(di);
                try
                {
                    di.Delete();
                }
                catch
                {
                }
            }
        }
    }
}
