using System.IO;

namespace qualenix
{
    /// <summary>
    /// Opens a server folder: it is copied to the local disk and the copy is opened in the
    /// system's file browser.
    /// </summary>
    public static class FolderShow
    {
        public static void show(Dir dir)
        {
            if (dir == null) return;
            DirectoryInfo local = dir.ServerToFolder();
            if (local != null) Common.RunApp(local.FullName);
        }
    }
}
