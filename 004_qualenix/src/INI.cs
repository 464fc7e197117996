using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Settings file per name: UserSettingsPath\INI\&lt;name&gt;.xml, a root INI element with
    /// SECTION[@name] children that hold VAL[@name] entries; the value is in the "value"
    /// attribute. An array value keeps its elements joined by '|', so entry n is the n-th part.
    /// The file is read at the first access and written at every change.
    /// </summary>
    public class INI : IDisposable
    {
        /// <summary>
        /// Section used by the calls that name no section.
        /// </summary>
        public const string DEFAULT_SECTION = "DEFAULT";
        private const char ARRAY_SEPARATOR = '|';
        private const int RECENT_COUNT = 20;

        private readonly string _fileName;
        private xmlDocument _doc;

        /// <summary>
        /// Per-user settings folder, with a trailing separator.
        /// </summary>
        public static string UserSettingsPath
        {
            get { return SettingsPath(Environment.SpecialFolder.ApplicationData); }
        }

        /// <summary>
        /// Settings folder shared by all users of the computer, with a trailing separator.
        /// </summary>
        public static string AllSettingsPath
        {
            get { return SettingsPath(Environment.SpecialFolder.CommonApplicationData); }
        }

        private static string SettingsPath(Environment.SpecialFolder folder)
        {
            string path = Path.Combine(Environment.GetFolderPath(folder), "qualenix") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A path inside the user settings folder, e.g. "settings\org\cls" gives
        /// UserSettingsPath\settings\org\cls.
        /// </summary>
        public static string getUserSettingsPath(string relative_path)
        {
            return Path.Combine(UserSettingsPath, relative_path);
        }

        /// <summary>
        /// Settings file INI\&lt;name&gt;.xml; a name may hold a folder, e.g. "form\Main".
        /// </summary>
        public INI(string name)
        {
            _fileName = Path.Combine(UserSettingsPath, "INI", name + ".xml");
        }

        /// <summary>
        /// Settings file INI\&lt;folder&gt;\&lt;name&gt;.xml.
        /// </summary>
        public INI(string folder, string name) : this(Path.Combine(folder, name ?? string.Empty))
        {
        }

        /// <summary>
        /// Settings file of a kind of control: INI\controls\&lt;type name&gt;.xml.
        /// </summary>
        public INI(Control control) : this("controls", control.GetType().Name)
        {
        }

        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// Root element of the file, created on first access when the file is absent or unreadable.
        /// </summary>
        public xmlElement Root
        {
            get
            {
                if (_doc == null)
                {
                    _doc = new xmlDocument();
                    if (!System.IO.File.Exists(_fileName) || !_doc.Load(_fileName) || _doc.Root == null)
                        _doc.LoadXML("<INI/>");
                }
                return _doc.Root;
            }
        }

        private xmlElement GetSection(string section, bool force)
        {
            if (string.IsNullOrEmpty(section)) section = DEFAULT_SECTION;
            foreach (xmlElement el in Root.SelectNodes("SECTION"))
                if (el.GetAttribute("name") == section) return el;
            if (!force) return null;
            xmlElement res = Root.CreateChildElement("SECTION");
            res.SetAttribute("name", section);
            return res;
        }

        private xmlElement GetValue(string section, object key, bool force)
        {
            string name = key == null ? string.Empty : key.ToString();
            xmlElement sec = GetSection(section, force);
            if (sec == null) return null;
            foreach (xmlElement el in sec.SelectNodes("VAL"))
                if (el.GetAttribute("name") == name) return el;
            if (!force) return null;
            xmlElement res = sec.CreateChildElement("VAL");
            res.SetAttribute("name", name);
            return res;
        }

        /// <summary>
        /// Writes the file now; every change already does it.
        /// </summary>
        public void Save()
        {
            if (_doc == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            _doc.Save(_fileName);
        }

        #region Read
        public string ReadString(string section, object key, string def)
        {
            xmlElement val = GetValue(section, key, false);
            return val == null ? def : val.GetAttribute("value");
        }

        /// <summary>
        /// Two call forms: (section, key) when the file has that section, giving an empty string
        /// for a missing key; otherwise (key, default) in the default section.
        /// </summary>
        public string ReadString(string section_or_key, string key_or_default)
        {
            if (GetSection(section_or_key, false) != null)
                return ReadString(section_or_key, key_or_default, string.Empty);
            return ReadString(null, section_or_key, key_or_default);
        }

        public bool ReadBool(string section, object key, bool def)
        {
            return Utils.StringToBool(ReadString(section, key, null), def);
        }

        public bool ReadBool(string section, object key)
        {
            return ReadBool(section, key, false);
        }

        public int ReadInt(string section, object key, int def)
        {
            int res;
            return int.TryParse(ReadString(section, key, null), out res) ? res : def;
        }

        public int ReadInt(string section, object key)
        {
            return ReadInt(section, key, 0);
        }

        /// <summary>
        /// The parts of an array value, or def when the key is absent.
        /// </summary>
        public string[] ReadArray(string section, object key, string[] def)
        {
            xmlElement val = GetValue(section, key, false);
            return val == null ? def : val.GetAttribute("value").Split(ARRAY_SEPARATOR);
        }

        /// <summary>
        /// Part index of an array value; empty when the key or the part is absent.
        /// </summary>
        public string ReadArrayValue(string section, object key, int index)
        {
            string[] arr = ReadArray(section, key, null);
            return arr != null && index >= 0 && index < arr.Length ? arr[index] : string.Empty;
        }

        /// <summary>
        /// Key names of a section, in file order.
        /// </summary>
        public string[] ReadSection(string section)
        {
            List<string> res = new List<string>();
            xmlElement sec = GetSection(section, false);
            if (sec != null)
                foreach (xmlElement el in sec.SelectNodes("VAL"))
                    res.Add(el.GetAttribute("name"));
            return res.ToArray();
        }
        #endregion

        #region Write
        /// <summary>
        /// A null value writes the key with an empty value.
        /// </summary>
        public void Write(string section, object key, object value)
        {
            object[] arr = value as object[];
            GetValue(section, key, true).SetAttribute("value", arr != null ? JoinArray(section, key, arr) : Utils.ObjectToString(value));
            Save();
        }

        /// <summary>
        /// Sets part index of an array value and keeps its other parts.
        /// </summary>
        public void Write(string section, object key, object value, int index)
        {
            List<string> parts = new List<string>(ReadArray(section, key, new string[0]));
            while (parts.Count <= index) parts.Add(string.Empty);
            parts[index] = Utils.ObjectToString(value);
            GetValue(section, key, true).SetAttribute("value", string.Join(ARRAY_SEPARATOR.ToString(), parts.ToArray()));
            Save();
        }

        /// <summary>
        /// Writes an array; the parts after the last one given keep their stored values.
        /// </summary>
        private string JoinArray(string section, object key, object[] values)
        {
            List<string> parts = new List<string>(ReadArray(section, key, new string[0]));
            for (int i = 0; i < values.Length; i++)
            {
                if (i < parts.Count) parts[i] = Utils.ObjectToString(values[i]);
                else parts.Add(Utils.ObjectToString(values[i]));
            }
            return string.Join(ARRAY_SEPARATOR.ToString(), parts.ToArray());
        }

        /// <summary>
        /// Writes into the default section.
        /// </summary>
        public void Set(object key, object value)
        {
            Write(null, key, value);
        }

        public void RemoveValue(string section, object key)
        {
            xmlElement val = GetValue(section, key, false);
            if (val == null) return;
            val.Remove();
            Save();
        }

        public void RemoveValue(object key)
        {
            RemoveValue(null, key);
        }

        public void Remove(string section, object key)
        {
            RemoveValue(section, key);
        }

        public void ClearSection(string section)
        {
            xmlElement sec = GetSection(section, false);
            if (sec == null) return;
            sec.Remove();
            Save();
        }
        #endregion

        #region Recent
        /// <summary>
        /// Puts the text first in the section's recent list; the list keeps at most 20 entries,
        /// without repeats.
        /// </summary>
        public void AddRecent(string section, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            List<string> list = new List<string>(GetRecent(section));
            list.Remove(text);
            list.Insert(0, text);
            if (list.Count > RECENT_COUNT) list.RemoveRange(RECENT_COUNT, list.Count - RECENT_COUNT);
            xmlElement sec = GetSection(section, false);
            if (sec != null) sec.Remove();
            for (int i = 0; i < list.Count; i++)
                GetValue(section, i, true).SetAttribute("value", list[i]);
            Save();
        }

        /// <summary>
        /// The recent list, newest first.
        /// </summary>
        public string[] GetRecent(string section)
        {
            List<string> res = new List<string>();
            foreach (string key in ReadSection(section))
                res.Add(ReadString(section, key, string.Empty));
            return res.ToArray();
        }
        #endregion

        #region Class settings files
        /// <summary>
        /// The organisation domain the class belongs to, or null.
        /// </summary>
        public static Domain GetClassOrganisation(Class cls)
        {
            Domain d = cls == null ? null : cls.Domain;
            while (d != null && !(d is DomainOrganization))
                d = d.Domain == d ? null : d.Domain;
            return d;
        }

        /// <summary>
        /// Local settings file of a class: UserSettingsPath\settings\&lt;organisation or domain
        /// id&gt;\&lt;class id&gt;\&lt;name&gt;.
        /// </summary>
        private static string LocalSettingsFile(Class cls, string name)
        {
            Domain org = GetClassOrganisation(cls) ?? cls.Domain;
            return getUserSettingsPath(Path.Combine(Path.Combine("settings", org == null ? string.Empty : org.Id, cls.Id), name));
        }

        private static bool IsLocal(SettingsPlace place)
        {
            return place == SettingsPlace.Local || place == SettingsPlace.User;
        }

        /// <summary>
        /// The settings file of the class, or else of its nearest parent class that has one; null
        /// when none has. Remote files are those in the class folder on the server.
        /// </summary>
        public static FileInfo loadSettings(Class cls, string name, SettingsPlace place)
        {
            place = IsLocal(place) ? SettingsPlace.Local : SettingsPlace.Remote;
            for (Class c = cls; c != null; c = c.Class == c ? null : c.Class)
            {
                if (place == SettingsPlace.Local)
                {
                    FileInfo fi = new FileInfo(LocalSettingsFile(c, name));
                    if (fi.Exists) return fi;
                }
                else if (c.Dir != null && c.Dir.FileExists(name))
                {
                    string path = c.Dir.LoadFile(name);
                    if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path)) return new FileInfo(path);
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the file file_name as the class's settings file name.
        /// </summary>
        public static void saveSettings(Class cls, string file_name, string name, SettingsPlace place)
        {
            if (IsLocal(place))
            {
                FileInfo fi = new FileInfo(LocalSettingsFile(cls, name));
                fi.Directory.Create();
                System.IO.File.Copy(file_name, fi.FullName, true);
            }
            else if (cls.Dir != null)
                cls.Dir.SaveFile(file_name, name);
        }

        /// <summary>
        /// Removes the class's own settings file name, local and remote, so the class inherits its
        /// parent's.
        /// </summary>
        public static void removeSettings(Class cls, string name)
        {
            FileInfo fi = new FileInfo(LocalSettingsFile(cls, name));
            if (fi.Exists) fi.Delete();
            if (cls.Dir != null && cls.Dir.FileExists(name))
                cls.Dir.RemoveFile(name);
        }
        #endregion

        public void Dispose()
        {
            if (_doc == null) return;
            _doc.Dispose();
            _doc = null;
        }
    }
}
