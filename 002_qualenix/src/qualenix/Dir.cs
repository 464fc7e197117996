/*
 * Represents one folder of a remote file store as an Item tree node, loading its children lazily
 * from the folder's XML listing and mirroring uploads, downloads, copies and deletions to the
 * remote side. The remote folder handle is found on first use by walking up the owner chain to a
 * parent Dir or Class, and the listing is cached in _files until a Reset with ResetGoal.All drops
 * it. Most mutating methods follow the same order: get RemoteFolder, give up with null, false or
 * empty when it is missing, call the remote operation, then Reset so the next access to Files
 * reloads the listing. Remote transfers run asynchronously behind a Progress window, while a host
 * that is local (or missing) takes the direct synchronous call. A folder's name can also bind it
 * to a storage domain, class, user or object, which sets its icon and display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using talriZa;

namespace qualenix
{
    public sealed class Dir: File
    {
        /// <summary>
        /// Wildcard mask passed to the remote folder to list or delete every file and subfolder at
        /// once.
        /// </summary>
        private const string ALL_FILES_FOLDERS = "*";
        /// <summary>
        /// Element name that marks a subfolder in the folder's XML listing; any other child element
        /// becomes a plain File.
        /// </summary>
        private const string INXML_FOLDER_NAME = "DIR";
        /// <summary>
        /// Lazily loaded child list, shared by Files, Dirs, Size and the indexers; null means not
        /// loaded yet.
        /// </summary>
        private ItemList _files;
        /// <summary>
        /// Cached result of Path, built once from the owner chain.
        /// </summary>
        private string _path;
        /// <summary>
        /// Fixed sort key for folders, taken as the folder value when items are ordered by
        /// SortIndex.
        /// </summary>
        [Browsable(false)]
        public override int SortIndex
        {
            get
            {
                return -6;
            }
        }

        /// <summary>
        /// Holds the lazily resolved DirItem and a flag saying whether the lookup has already run,
        /// so it runs at most once between resets.
        /// </summary>
        private ItemCashe _dir_item_cashe;

        /// <summary>
        /// Positional access into the child list; reading it loads Files if it is not loaded yet.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return Files[index];
            }
        }

        /// <summary>
        /// Access to a child by key in the name-keyed child list; this also triggers the lazy load.
        /// </summary>
        public object this[string index]
        {
            get
            {
                return Files[index];
            }
        }

        public override ItemType ItemType
        {
            get
            {
                return ItemType.Dir;
            }
        }

        /// <summary>
        /// Resolves the remote handle once and caches it in RemoteItem: under a Dir it asks that
        /// parent's RemoteFolder for a subfolder named Name, under a Class it asks the class's
        /// RemoteClass. Any other owner, or a parent without its own handle, leaves the result
        /// null, which callers treat as "nothing to do".
        /// </summary>
        public QUALENIXFolder RemoteFolder
        {
            get
            {
                if (RemoteItem == null)
                {
                    if (Owner is Dir)
                    {
                        var dir = (Owner as Dir).RemoteFolder;
                        if (dir != null)
                        {
                            RemoteItem = dir.GetFolder(Name);
                        }
                    }
                    else if (Owner is Class)
                    {
                        var cls = (Owner as Class).RemoteClass;
                        if (cls != null)
                        {
                            RemoteItem = cls.GetFolder(Name);
                        }
                    }
                }
                return RemoteItem as QUALENIXFolder;
            }
        }

        /// <summary>
        /// Builds the relative path by prepending each ancestor Dir name, stopping at the first
        /// ancestor with an empty name or a non-Dir owner. Example: folder "b" in "a" in a root
        /// with an empty name gives Combine("a", "b") = "a\b" on Windows.
        /// </summary>
        public override string Path
        {
            get
            {
                if (_path == null)
                {
                    _path = Name;
                    var dir = Owner as Dir;
                    // An empty-named ancestor is treated as the root, so its name never appears in
                    // the path.
                    while (dir != null && dir.Name.Length > 0)
                    {
                        _path = System.IO.Path.Combine(dir.Name, _path);
                        dir = dir.Owner as Dir;
                    }
                }

                return _path;
            }
        }

        /// <summary>
        /// The read-only attribute only affects the property grid; code can still assign Name
        /// through the setter below.
        /// </summary>
        [Description("Имя папки")]
        [Category("Main")]
        [ReadOnly(true)]
        public override string Name
        {
            get
            {
                // When no name was given at construction, it is read from the remote folder and
                // kept.
                if (_name == null)
                {
                    var folder = RemoteFolder;
                    if (folder != null)
                    {
                        _name = folder.Name;
                    }
                }

                return _name;
            }

            set
            {
                // Renaming goes through the RemoteFolder of the inherited Dir property, passing
                // the current and the new name; a missing folder or a false result throws, and the
                // cached name only changes after the remote rename reports success.
                var folder = Dir.RemoteFolder;
                if (folder == null)
                {
                    throw new Exception("Dir.RemoteFolder == null");
                }

                if (!folder.Rename(Name, value))
                {
                    throw new Exception(folder.error);
                }

                _name = value;
            }
        }

        /// <summary>
        /// Recomputed on every read as the sum of the children's sizes; subfolders add their own
        /// Size, so the total covers the whole subtree and loads every listing in it.
        /// </summary>
        public override long Size
        {
            get
            {
                _size = 0;
                foreach (File file in Files)
                {
                    _size += file.Size;
                }

                return _size;
            }
        }

        /// <summary>
        /// Builds a new list on each call holding only the Dir children, so adding to it does not
        /// change this folder.
        /// </summary>
        [Browsable(false)]
        public ItemList Dirs
        {
            get
            {
                var res = new ItemList();

                if (Files != null)
                {
                    foreach (File file in Files)
                    {
                        if (file is Dir)
                        {
                            res.Add(file as Dir);
                        }
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Hidden from the property grid; the value is the one inherited from File.
        /// </summary>
        [Browsable(false)]
        public override DateTime DateUpdate
        {
            get
            {
                return base.DateUpdate;
            }
        }

        /// <summary>
        /// Counts files and subfolders together, and reading it loads the listing.
        /// </summary>
        [DisplayName("Количество файлов")]
        public int FileCount
        {
            get
            {
                return Files.Count;
            }
        }

        /// <summary>
        /// On first read, asks the remote folder for the "*" listing and turns each child element
        /// into a Dir or a File owned by this folder. With no remote folder the empty list is
        /// cached and returned, so later reads stay empty until a full Reset clears _files.
        /// </summary>
        [Browsable(false)]
        public ItemList Files
        {
            get
            {
                if (_files == null)
                {
                    _files = new ItemList(UniqueType.Name);
                    var folder = RemoteFolder;
                    if (folder == null)
                    {
                        return _files;
                    }

                    // The XML document is disposed at the end of this block, so each child element
                    // is cloned first and the new items keep the copy.
                    using (var xml = new xmlDocument(folder.Info(Dir.ALL_FILES_FOLDERS)))
                    {
                        if (xml.Root != null)
                        {
                            foreach (xmlElement el in xml.Root.ChildElements)
                            {
                                var element = el.CloneNode() as xmlElement;
                                if (element == null)
                                {
                                    continue;
                                }

                                Item item;
                                if (el.Name == Dir.INXML_FOLDER_NAME)
                                {
                                    item = new Dir(element, this);
                                }
                                else
                                {
                                    item = new File(element, this);
                                }

                                _files.Add(item);
                            }
                        }
                    }
                }

                return _files;
            }
        }

        /// <summary>
        /// Folders have no version, so the grid hides this and it always reads as empty.
        /// </summary>
        [Browsable(false)]
        public override string Version
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the fixed label "[FILES]" when the folder has no name (the root) and the name
        /// otherwise; the result is cached and assignments are ignored.
        /// </summary>
        public override string Label
        {
            get
            {
                if (_label == null)
                {
                    _label = string.IsNullOrEmpty(Name) ? "[FILES]" : Name;
                }

                return _label;
            }
            set
            {
            }
        }

        /// <summary>
        /// Shows the icon of the item the folder name resolves to through DirItem, falling back to
        /// the generic folder icon.
        /// </summary>
        [Browsable(false)]
        public override int ImageIndex
        {
            get
            {
                if (DirItem == null)
                {
                    return Images.GetImageIndex(Icons.Folder);
                }

                return DirItem.ImageIndex;
            }
        }

        /// <summary>
        /// A folder has no host of its own; it uses its owner's, and without an owner it has none.
        /// </summary>
        public override Host Host
        {
            get
            {
                if (Owner == null)
                {
                    return null;
                }

                return Owner.Host;
            }
        }

        /// <summary>
        /// A missing host is treated like a local one, so such folders take the direct synchronous
        /// paths instead of the async ones.
        /// </summary>
        private bool IsLocal
        {
            get
            {
                return Host == null || Host.IsLocal;
            }
        }

        /// <summary>
        /// Unless the owner is a File, the id is the owner's id plus "/F:" and the name, cached in
        /// _id; for example owner id "X" and name "docs" give "X/F:docs".
        /// </summary>
        public override string FullId
        {
            get
            {
                if (_id == null && !(Owner is File))
                {
                    return _id = Owner.FullId + "/F:" + Name;
                }

                return base.FullId;
            }
        }

        public override string WebId
        {
            get
            {
                if (Host == null)
                {
                    return string.Empty;
                }

                var path = FullId.Replace("qualenix://", string.Empty);
                return Host.HTML + ":" + Host.WebPort + "/api/" + path + "/~/views/explorer.html?method=view&ssid=" + Host.SSID;
            }
        }

        /// <summary>
        /// Wraps an existing remote folder handle with an explicitly given name; used when opening
        /// or creating subfolders by path.
        /// </summary>
        public Dir(QUALENIXFolder folder, Item own, string name): base(folder, own)
        {
            _name = name;
        }

        /// <summary>
        /// Builds a child from a listing element; only the Name attribute is read here, and the
        /// remote handle is resolved later through RemoteFolder.
        /// </summary>
        internal Dir(xmlElement el, Item own)
        {
            _root = el;
            _name = el.GetAttribute("Name");
            _owner = own;
        }

        public override void Reset()
        {
            Reset(ResetDepth.Self, ResetGoal.All);
        }

        /// <summary>
        /// The base reset runs first, then this folder's own cache is cleared; with ResetGoal.All
        /// the child list is dropped before the switch, so the children reset below come from a
        /// freshly loaded listing, not the old objects.
        /// </summary>
        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            base.Reset(depth, goal);
            Reset(goal);

            switch (depth)
            {
                // Childs resets only each direct child's own state, while AllChilds passes the
                // same depth down so the whole subtree is reset.
                case ResetDepth.Childs: {
                        // Dirs returns children that are already in Files, so subfolders are in
                        // this list twice and get the reset call twice.
                        ItemList list = new ItemList(Files);
                        list.AddRange(Dirs);
                        foreach (Item item in list)
                        {
                            item.Reset(ResetDepth.Self, goal);
                        }

                        break;
                    }
                case ResetDepth.AllChilds: {
                        ItemList list = new ItemList(Files);
                        list.AddRange(Dirs);
                        foreach (Item item in list)
                        {
                            item.Reset(depth, goal);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Always forces DirItem to be looked up again; only ResetGoal.All also drops the child
        /// listing.
        /// </summary>
        private void Reset(ResetGoal goal)
        {
            _dir_item_cashe.IsChecked = false;
            if (goal == ResetGoal.All)
            {
                _files = null;
            }
        }

        /// <summary>
        /// Creates a direct subfolder named path through the remote folder, then resets this folder
        /// so the next Files read includes it. An empty name or a missing remote folder yields
        /// null.
        /// </summary>
        public Dir AddNewFolder(string path)
        {
            if (path.Length == 0)
            {
                return null;
            }

            var folder = RemoteFolder;
            if (folder == null)
            {
                return null;
            }

            var res = new Dir(folder.GetFolder(path), this, path);
            Reset();
            return res;
        }

        /// <summary>
        /// Walks a backslash-separated path one segment at a time, opening or creating each
        /// subfolder under the previous one; empty segments are skipped. Example: "a\b" returns a
        /// Dir for b owned by a Dir for a, "\a\" returns just a, and an empty path returns this
        /// folder.
        /// </summary>
        public Dir OpenOrCreateFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return this;
            }

            Dir res = this;
            var split = path.Split('\\');
            foreach (var name in split)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    var folder = res.RemoteFolder;
                    // If any level has no remote handle, the whole walk fails with null instead of
                    // returning a partial path.
                    if (folder == null)
                    {
                        return null;
                    }

                    res = new Dir(folder.GetFolder(name), res, name);
                }
            }

            return res;
        }

        public bool FolderToServer(DirectoryInfo dirInfo)
        {
            return FolderToServer(dirInfo, false);
        }

        /// <summary>
        /// Uploads a local directory tree into this folder: the files of each level go through
        /// Class.SaveFile under this folder's Path, and subdirectories recurse into existing child
        /// Dirs of the same name or newly created ones. Returns false only when the local directory
        /// is missing or this folder has no remote handle.
        /// </summary>
        public bool FolderToServer(DirectoryInfo dirInfo, bool replace)
        {
            if (dirInfo == null || !dirInfo.Exists)
            {
                return false;
            }

            var folder = RemoteFolder;
            if (folder == null)
            {
                return false;
            }

            foreach (FileInfo file in dirInfo.GetFiles())
            {
                var path = System.IO.Path.Combine(Path, file.Name);
                Class.SaveFile(file.FullName, path);
            }

            foreach (DirectoryInfo directory in dirInfo.GetDirectories())
            {
                var d = Dirs[directory.Name] as Dir;
                if (d == null)
                {
                    d = new Dir(folder.GetFolder(directory.Name), this, directory.Name);
                }

                d.FolderToServer(directory, replace);
            }

            // The listing is reloaded before pruning so the removal pass compares against what the
            // server now holds.
            Reset();
            // Remote entries with no local counterpart are removed when the class's host is not
            // local or when replace is set; a local host without replace keeps the extra entries.
            if (!Class.Host.IsLocal | replace)
            {
                deleteOldFiles(this, dirInfo);
            }

            return true;
        }

        /// <summary>
        /// Deletes remote entries that no longer exist locally: a null dirInfo means the local
        /// directory is gone, so the whole remote folder is removed. Otherwise each remote
        /// subfolder is matched with a local directory of the same name and recursed into (null
        /// when there is none), and remote files with no same-named local file are deleted.
        /// </summary>
        internal void deleteOldFiles(Dir dir, DirectoryInfo dirInfo)
        {
            if (dirInfo == null)
            {
                dir.Remove();
                Reset();
                return;
            }

            // Iterates over a copy because RemoveFile resets the folder and so changes its listing
            // during the loop.
            foreach (File file in new ItemList(dir.Files))
            {
                var fileDir = file as Dir;
                if (fileDir != null)
                {
                    var i = dirInfo.GetDirectories(file.Name);
                    var di = i.Length > 0 ? i[0] : null;
                    deleteOldFiles(fileDir, di);
                }
                else
                {
                    if (dirInfo.GetFiles(file.Name).Length == 0)
                    {
                        dir.RemoveFile(file);
                    }
                }
            }

            Reset();
        }

        /// <summary>
        /// The listing is dropped before deleting so the next read reflects the change; the name is
        /// passed to the remote folder's delete call the same way Clear passes the "*" mask.
        /// </summary>
        public bool DeleteFile(string file_name)
        {
            Reset();
            var folder = RemoteFolder;
            if (folder == null)
            {
                return false;
            }

            return folder.DeleteFiles(file_name);
        }

        public void AddFiles(string[] files)
        {
            foreach (var f in files)
            {
                AddFile(f);
            }
        }

        /// <summary>
        /// Uploads a local file under its bare file name unless an entry keyed by newName as given
        /// already exists, in which case that existing entry is returned and nothing is sent. The
        /// upload runs async while a progress window is pumped with DoEvents; closing the window
        /// stops the wait.
        /// </summary>
        public File AddFile(string newName)
        {
            var folder = RemoteFolder;
            if (folder == null)
            {
                return null;
            }

            var info = new FileInfo(newName);
            var f = Files[newName] as File;
            if (f == null)
            {
                var async = folder.AsyncSaveFile(info.FullName, info.Name);

                if (async == null)
                {
                    return null;
                }
                async.Start();
                Application.DoEvents();

                var label = "Сохранение '" + info.Name + "'";
                using (var progress = new Progress(100, label))
                {
                    while (!progress.IsDisposed && !async.IsCompleted)
                    {
                        progress.Value = async.Progress;
                        Application.DoEvents();
                    }
                }

                // An empty result is a failure: the server's error text is thrown when it has one,
                // otherwise a generic message. A File object is created only for a non-empty
                // result.
                if (async.Result.Length == 0 && async.error.Length != 0)
                {
                    throw new QualenixException(async.error);
                }

                if (async.Result.Length == 0 && async.error.Length == 0)
                {
                    throw new QualenixException("Не удалось сохранить изменения");
                }

                if (async.Result.Length > 0)
                {
                    f = new File(info.Name, this);
                }
            }

            Reset();
            return f;
        }

        /// <summary>
        /// Does nothing when the listing is already empty; otherwise deletes all files and then all
        /// subfolders with the "*" mask and reloads.
        /// </summary>
        public void Clear()
        {
            if (Files == null || Files.Count == 0)
            {
                return;
            }

            var folder = RemoteFolder;
            if (folder == null)
            {
                return;
            }

            folder.DeleteFiles(Dir.ALL_FILES_FOLDERS);
            folder.DeleteFolders(Dir.ALL_FILES_FOLDERS);
            Reset();
        }

        /// <summary>
        /// Deletes one child by its name; a null file, a missing remote folder or a failed delete
        /// returns false, and exceptions are shown to the user and also give false.
        /// </summary>
        public bool RemoveFile(File file)
        {
            try
            {
                if (file == null)
                {
                    return false;
                }

                var folder = RemoteFolder;
                if (folder == null || !folder.DeleteFiles(file.Name))
                {
                    return false;
                }

                Reset();
                return true;
            }
            catch (Exception ex)
            {
                showException(ex);
            }

            return false;
        }

        /// <summary>
        /// Asks the remote folder to load the whole folder and wraps the returned local path; an
        /// empty path or an exception gives null, exceptions being shown first.
        /// </summary>
        public DirectoryInfo ServerToFolder()
        {
            var folder = RemoteFolder;
            if (folder == null)
            {
                return null;
            }

            try
            {
                var s = folder.LoadFolder();
                if (s.Length == 0)
                {
                    return null;
                }

                var it = new DirectoryInfo(s);
                Reset();
                return it;
            }
            catch (Exception ex)
            {
                showException(ex);
                return null;
            }
        }

        /// <summary>
        /// Disposes every loaded child before the list itself, then the base; a listing that was
        /// never loaded is not fetched just to be disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            if (_files != null)
            {
                foreach (Item file in _files)
                {
                    if (file != null)
                    {
                        file.Dispose();
                    }
                }

                _files.Clear();
                _files.Dispose();
                _files = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Needs an enclosing folder through the inherited Dir property. Deletes the remote folder
        /// when there is one, disposes this object, resets the owner so its listing drops this
        /// entry, and raises change notifications on both.
        /// </summary>
        public override bool Remove()
        {
            if (Dir == null)
            {
                return false;
            }

            var folder = RemoteFolder;
            if (folder != null)
            {
                folder.Remove();
            }

            Dispose();
            (Owner as Dir).Reset();
            FireOnChange();
            Owner.FireOnChange();
            return true;
        }

        /// <summary>
        /// Inherited folders (InheritLevel above zero) are not copied. Otherwise a same-named
        /// subfolder is opened or created in the target and every child is copied into it.
        /// </summary>
        public override void CopyTo(Dir dir, bool force)
        {
            if (dir == null || InheritLevel > 0)
            {
                return;
            }

            CopyIn(dir.GetDir(Name), force);
            dir.FireOnChange();
        }

        public void CopyFileTo(string file_name, Dir remote_dir)
        {
            CopyFileTo(file_name, remote_dir, null);
        }

        /// <summary>
        /// Copies one child to dest_dir and appends a tab-separated line (path, size, time) to log
        /// when one is given; exceptions are written to the log as an error line and dropped when
        /// there is no log. A folder child is copied by creating a folder of the same name in the
        /// destination and copying each of its entries in turn.
        /// </summary>
        public void CopyFileTo(string file_name, Dir dest_dir, List<string> log)
        {
            try
            {
                File f = Files.getFile(file_name);
                if (f == null)
                {
                    return;
                }

                Dir dir = f as Dir;
                if (dir != null)
                {
                    Dir destDir = dest_dir.AddNewFolder(file_name);
                    if (destDir != null)
                    {
                        foreach (File e in dir.Files)
                        {
                            dir.CopyFileTo(e.Name, destDir, log);
                        }
                    }

                    return;
                }

                // A "~"-prefixed sibling holds a newer copy of the same file; it is the one taken
                // when its DateUpdate is later.
                File nf = Files["~" + file_name] as File;
                if (nf != null && f.DateUpdate < nf.DateUpdate)
                {
                    f = nf;
                }

                // A file missing in the destination is saved there under its plain name.
                if (!dest_dir.Files.ContainsKey(file_name))
                {
                    var temp = new FileInfo(f.Load());
                    if (!temp.Exists)
                    {
                        return;
                    }

                    dest_dir.SaveFile(temp.FullName, file_name);
                }
                else
                {
                    var srcDate = f.DateUpdate;
                    var destDate = (dest_dir.Files[file_name] as File).DateUpdate;

                    // Timestamps are compared at whole-second precision via the sortable "s"
                    // format, so a destination that is newer or equal to the second is left alone.
                    if (destDate > srcDate || destDate.ToString("s") == srcDate.ToString("s"))
                    {
                        return;
                    }

                    var temp = new FileInfo(f.Load());
                    if (!temp.Exists)
                    {
                        return;
                    }

                    // When the destination already has the plain name, the newer copy is saved as
                    // "~" plus the name instead of overwriting it, and that step is skipped too if
                    // an existing "~" copy is not older. A name already starting with "~" is
                    // overwritten directly.
                    if (!file_name.StartsWith("~", StringComparison.Ordinal))
                    {
                        if (dest_dir.Files.ContainsKey("~" + file_name))
                        {
                            srcDate = f.DateUpdate;
                            destDate = (dest_dir.Files["~" + file_name] as File).DateUpdate;
                            if (destDate > srcDate || destDate.ToString("s") == srcDate.ToString("s"))
                            {
                                return;
                            }
                        }

                        dest_dir.SaveFile(temp.FullName, "~" + file_name);
                    }
                    else
                    {
                        dest_dir.SaveFile(temp.FullName, file_name);
                    }
                }

                if (log == null)
                {
                    return;
                }

                var path = f.Path.Length > 0 ? f.Path : f.Name;
                var res = path + " \t " + Utils.FileSizeToString(f.Size) + " \t " + f.DateUpdate.ToLongTimeString();
                log.Add(res);
            }
            catch (Exception err)
            {
                if (log == null)
                {
                    return;
                }
                var txt = "\t ОШИБКА: " + file_name + " \t " + err.Message;
                log.Add(txt);
            }
        }

        /// <summary>
        /// Works like the Files loader but with a caller-given mask and without caching; each call
        /// asks the server again and returns a new list owned by this folder, empty when there is
        /// no remote handle.
        /// </summary>
        public ItemList FindFilesByMask(string mask)
        {
            var res = new ItemList();

            var folder = RemoteFolder;
            if (folder == null)
            {
                return res;
            }

            using (var xml = new xmlDocument())
            {
                xml.LoadXML(folder.Info(mask));
                if (xml.Root != null)
                {
                    // ChildNodes can include non-element nodes, which are skipped.
                    foreach (object child in xml.Root.ChildNodes)
                    {
                        var node = child as xmlElement;
                        if (node == null)
                        {
                            continue;
                        }

                        var element = node.CloneNode() as xmlElement;
                        if (element == null)
                        {
                            continue;
                        }

                        Item item = node.Name == Dir.INXML_FOLDER_NAME ? new Dir(element, this) : new File(element, this);
                        res.Add(item);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Maps the folder name to a related item once per reset, and only when the folder belongs
        /// to a class. The search scope is the parent folder's resolved item taken as a
        /// StorageDomain, or Base when the parent has no resolved item. "d." names search bases
        /// with "D:", "c." names search classes, "u." names look up the user with the prefix
        /// removed, and an OID name is tried as a class, then a user, then an object of the class.
        /// </summary>
        internal Item DirItem
        {
            get
            {
                if (!_dir_item_cashe.IsChecked && this.Class != null)
                {
                    // The flag is set before searching, so a failed lookup is remembered as null
                    // and not retried until Reset clears it.
                    _dir_item_cashe.IsChecked = true;

                    StorageDomain sd = this.Dir != null && this.Dir.DirItem != null ? this.Dir.DirItem as StorageDomain : this.Base;

                    if (Name.StartsWith("d."))
                    {
                        _dir_item_cashe.Item = sd.FindBase(Name.Replace("d.", "D:"));
                    }
                    else if (Name.StartsWith("c."))
                    {
                        // The "c." prefix is rewritten to "C:", the class id prefix.
                        _dir_item_cashe.Item = ((Item)sd).FindClass(Name.Replace("c.", "C:"));
                    }
                    else if (Name.StartsWith("u."))
                    {
                        _dir_item_cashe.Item = sd.GetUser(Name.Replace("u.", ""));
                    }
                    else if (Utils.IsOID(Name))
                    {
                        // For an OID such as "abc", the lookups go in order: class "C:abc", then
                        // user "abc", then object "abc" of this folder's class, stopping at the
                        // first hit.
                        _dir_item_cashe.Item = sd.FindClass("C:" + Name, true);
                        if (_dir_item_cashe.Item == null)
                        {
                            _dir_item_cashe.Item = sd.GetUser(Name);
                        }
                        if (_dir_item_cashe.Item == null)
                        {
                            _dir_item_cashe.Item = Class.GetObject(Name);
                        }
                    }
                }

                return _dir_item_cashe.Item;
            }
        }

        /// <summary>
        /// Shows the resolved item's label when the name maps to one, so such folders display as
        /// that item instead of their raw name.
        /// </summary>
        public override string ToString()
        {
            if (DirItem == null)
            {
                return Label;
            }

            return DirItem.Label;
        }

        /// <summary>
        /// Runs the class method "Open" with no arguments, passing this folder as the target.
        /// </summary>
        public override object Run(Control ctrl)
        {
            return Class.RunMethod(ctrl, this, "Open", new object[] { });
        }

        /// <summary>
        /// Opens or creates, never just looks up: a missing folder on the path is created.
        /// </summary>
        public Dir GetDir(string path)
        {
            return OpenOrCreateFolder(path);
        }

        /// <summary>
        /// Deletes by name without needing the File object; the name goes to the same remote delete
        /// call as DeleteFile, and exceptions are shown and give false.
        /// </summary>
        public bool RemoveFile(string settingsFileName)
        {
            var folder = RemoteFolder;
            if (folder == null)
            {
                return false;
            }

            try
            {
                if (!folder.DeleteFiles(settingsFileName))
                {
                    return false;
                }

                Reset();
                return true;
            }
            catch (Exception err)
            {
                showException(err);
                return false;
            }
        }

        public bool SaveFile(string fileName)
        {
            return SaveFile(fileName, false);
        }

        /// <summary>
        /// The target name defaults to the source's own file name; an empty path gives false before
        /// anything is touched.
        /// </summary>
        public bool SaveFile(string fileName, bool force)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            return SaveFile(fileName, new FileInfo(fileName).Name, force);
        }

        public bool SaveFile(string fromFileName, string toFileName)
        {
            return SaveFile(fromFileName, toFileName, false);
        }

        /// <summary>
        /// Sends a local file to this folder under toFileName, overwriting as force allows. A path
        /// that is not a file but an existing directory is uploaded as a subfolder named
        /// toFileName. Local hosts save synchronously; remote hosts save async behind a progress
        /// window. Any exception, including the ones thrown inside the try, is shown and turns into
        /// false.
        /// </summary>
        public bool SaveFile(string fromFileName, string toFileName, bool force)
        {
            var folder = RemoteFolder;
            if (folder == null)
            {
                return false;
            }

            var res = true;
            try
            {
                if (fromFileName == null || fromFileName.Trim().Length == 0)
                {
                    return false;
                }

                // A path with no file-name part, such as one ending in a separator, is rejected
                // with a message.
                if (string.IsNullOrEmpty(System.IO.Path.GetFileName(fromFileName)))
                {
                    Messages.showException(new Exception("Отсутствует имя файла в атрибуте toFileName, ixreTra/Files, class: Dir, method: SaveFile"));
                    return false;
                }

                var fileInfo = new FileInfo(fromFileName);
                fileInfo.Refresh();
                if (!fileInfo.Exists)
                {
                    var dirInfo = new DirectoryInfo(fromFileName);
                    dirInfo.Refresh();

                    return dirInfo.Exists && SaveFolder(dirInfo, toFileName);
                }

                if (IsLocal)
                {
                    folder.SaveFile(fromFileName, toFileName, force);
                }
                else
                {
                    using (var async = folder.AsyncSaveFile(fromFileName, toFileName, force))
                    {
                        if (async == null)
                        {
                            return false;
                        }

                        var label = "save: " + fileInfo.Name + " " + Utils.ByteSizeToString(fileInfo.Length);
                        using (var progress = new Progress(100, label, Icons.SaveBlue))
                        {
                            // A failed start is thrown, then caught below and shown.
                            if (!async.Start())
                            {
                                throw new QualenixException(async.error, this);
                            }

                            while (!progress.IsDisposed && !async.IsCompleted)
                            {
                                progress.Value = async.Progress;

                                Application.DoEvents();
                            }
                        }

                        // Closing the progress window ends the wait early; an unfinished transfer
                        // then gives false without an error.
                        if (!async.IsCompleted)
                        {
                            return false;
                        }

                        if (async.Result.Length == 0)
                        {
                            throw new QualenixException(async.error, this);
                        }
                    }
                }

                // Both this folder and its owner are reset, since the new entry changes this
                // listing and the size and contents seen from the parent.
                Reset();
                Owner.Reset();
            }
            catch (Exception ex)
            {
                showException(ex);
                return false;
            }

            return res;
        }

        /// <summary>
        /// Uploads a local directory by opening or creating the target subfolder and saving each
        /// file under its own name, then recursing into subdirectories by their names; false only
        /// when the target cannot be opened.
        /// </summary>
        private bool SaveFolder(DirectoryInfo dir_info, string to_folder)
        {
            var folder = GetDir(to_folder);
            if (folder == null)
            {
                return false;
            }

            foreach (FileInfo file_info in dir_info.GetFiles())
            {
                folder.SaveFile(file_info.FullName);
            }

            foreach (DirectoryInfo dirInfo in dir_info.GetDirectories())
            {
                folder.SaveFolder(dirInfo, dirInfo.Name);
            }

            return true;
        }

        public void SaveTo(Class cls)
        {
            SaveTo(cls, false, null);
        }

        /// <summary>
        /// Mirrors this folder into the same relative Path under the given class's root folder.
        /// With replace, files in the target that have no same-named source file are removed first.
        /// Plain files are uploaded only when the target has no such file or its copy is older;
        /// subfolders recurse with the same progress as parent, and cancelling a step stops the
        /// copy.
        /// </summary>
        public void SaveTo(Class cls, bool replace, Progress par_progress)
        {
            Dir folder = cls.Dir.GetDir(Path);

            if (replace && folder != null)
            {
                foreach (File file in folder.Files)
                {
                    if (!Files.ContainsKey(file.Name))
                    {
                        file.Remove();
                    }
                }
            }

            using (var progress = new Progress(Files.Count, Path, par_progress, Icons.SaveBlue))
            {
                foreach (File file in Files)
                {
                    if (!progress.Step(file.Name))
                    {
                        return;
                    }

                    Dir dir = file as Dir;
                    if (dir != null)
                    {
                        dir.SaveTo(cls, replace, progress);
                    }
                    else if (folder == null || !folder.Files.ContainsKey(file.Name) || (folder.Files[file.Name] as File).DateUpdate < file.DateUpdate)
                    {
                        // The file is loaded to a local file first and then saved into the class
                        // root under Path plus its name, which places it in the mirrored
                        // subfolder.
                        cls.Dir.SaveFile(file.Load(), System.IO.Path.Combine(Path, file.Name));
                    }
                }
            }
        }

        public void CopyIn(Dir dir)
        {
            CopyIn(dir, false);
        }

        /// <summary>
        /// Copies every child into the given folder through each child's own CopyTo, so subfolders
        /// recurse through Dir.CopyTo; cancelling the progress stops after the current item.
        /// </summary>
        public void CopyIn(Dir dir, bool force)
        {
            if (dir == null)
            {
                return;
            }

            using (var progress = new Progress(Files.Count, "в " + dir.Name))
            {
                foreach (File file in Files)
                {
                    if (!progress.Step(file))
                    {
                        return;
                    }

                    file.CopyTo(dir, force);
                }
            }
        }

        /// <summary>
        /// Resolves a relative path with either slash style by splitting at the first separator,
        /// opening or creating the first segment and recursing on the rest. Example: "a/b/c.txt"
        /// becomes GetDir("a").GetFile("b\c.txt"), then GetDir("b").GetFile("c.txt"), then a name
        /// lookup in b's listing.
        /// </summary>
        public File GetFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            path = path.Replace('/', '\\');
            var index = path.IndexOf('\\');

            if (index >= 0)
            {
                Dir dir = GetDir(path.Substring(0, index));
                if (dir == null)
                {
                    return null;
                }

                return dir.GetFile(path.Substring(index + 1));
            }

            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            File res = Files[path] as File;
            // When the single name matches a subfolder, the search goes on inside it for an entry
            // of that same name.
            if (res != null && res is Dir)
            {
                return (res as Dir).GetFile(path);
            }

            return res;
        }

        /// <summary>
        /// Returns the string from the folder's load call, or empty on a blank name, a missing
        /// folder, a cancelled or failed transfer, or an exception (which is shown first). Local
        /// hosts load synchronously; remote loads poll the async operation every 16 ms.
        /// </summary>
        public string LoadFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            var folder = RemoteFolder;
            if (folder == null)
            {
                return string.Empty;
            }

            string res = string.Empty;
            try
            {
                if (IsLocal)
                {
                    return folder.LoadFile(fileName);
                }

                using (var async = folder.AsyncLoadFile(fileName))
                {
                    if (async == null)
                    {
                        return string.Empty;
                    }

                    // Names containing "Editor.xml" are loaded without a progress window and wait
                    // until the transfer ends, with no way to cancel.
                    if (fileName.Contains("Editor.xml"))
                    {
                        if (!async.Start())
                        {
                            return string.Empty;
                        }

                        while (!async.IsCompleted)
                        {
                            Thread.Sleep(16);
                        }
                    }
                    else
                    {
                        using (Progress progress = new Progress(100, "load: " + fileName, Icons.Open))
                        {
                            if (!async.Start())
                            {
                                return string.Empty;
                            }

                            // For other files, closing the progress window ends the wait; the
                            // completion check below then gives an empty result.
                            while (!progress.IsDisposed && !async.IsCompleted)
                            {
                                Thread.Sleep(16);
                                progress.Value = async.Progress;
                            }
                        }
                    }

                    if (!async.IsCompleted)
                    {
                        return string.Empty;
                    }

                    res = async.Result;
                    if (string.IsNullOrEmpty(res))
                    {
                        // An empty result with error text is thrown and shown by the catch below;
                        // without error text it simply gives empty.
                        if (!string.IsNullOrEmpty(async.error))
                        {
                            throw new QualenixException(async.error, this);
                        }

                        return string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                showException(ex);
            }

            return res;
        }

        /// <summary>
        /// Local hosts always report true; remote ones ask the folder.
        /// </summary>
        public bool IsCachedFile(string fileName)
        {
            if (IsLocal)
            {
                return IsLocal;
            }

            var folder = RemoteFolder;
            if (folder == null)
            {
                return false;
            }

            return folder.IsCachedFile(fileName);
        }

        /// <summary>
        /// Passes a name or mask to the remote folder; false without a remote handle.
        /// </summary>
        public bool FileExists(string fileMask)
        {
            var folder = RemoteFolder;
            if (folder == null)
            {
                return false;
            }

            return folder.FileExists(fileMask);
        }

        /// <summary>
        /// Returns the folder's preview string for an image at the requested size; blank names and
        /// sizes below 16 give empty. The remote path polls every 100 ms without a progress window
        /// or cancel, and exceptions are shown and leave the result empty.
        /// </summary>
        public string LoadPreviewImage(string fileName, int size)
        {
            if (string.IsNullOrWhiteSpace(fileName) || size < 16)
            {
                return string.Empty;
            }

            var folder = RemoteFolder;
            if (folder == null)
            {
                return string.Empty;
            }

            string res = string.Empty;
            try
            {
                if (IsLocal)
                {
                    res = folder.LoadImagePreview(fileName, size);
                }
                else
                {
                    using (var async = folder.AsyncLoadImagePreview(fileName, size))
                    {
                        if (async == null || !async.Start())
                        {
                            return string.Empty;
                        }

                        while (!async.IsCompleted)
                        {
                            Thread.Sleep(100);
                        }

                        res = async.Result;
                        if (string.IsNullOrEmpty(res))
                        {
                            return string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                showException(ex);
            }

            return res;
        }

        /// <summary>
        /// Deletes subfolders matching the mask, as Clear does with "*"; false without a remote
        /// handle.
        /// </summary>
        public bool RemoveFolder(string folderMask)
        {
            var folder = RemoteFolder;
            if (folder == null)
            {
                return false;
            }

            return folder.DeleteFolders(folderMask);
        }
    }
}
