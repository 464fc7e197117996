using System;
using System.IO;

namespace qualenix
{
    /// <summary>
    /// Extra keys kept as attributes of the root element of an XML file, e.g. a saved layout.
    /// An absent or empty file starts as an empty SETTINGS element. The file is written on
    /// Dispose when a key was set.
    /// </summary>
    public class XmlSettings : IDisposable
    {
        private readonly string _fileName;
        private xmlDocument _doc;
        private bool _changed;

        public XmlSettings(string file_name)
        {
            _fileName = file_name;
            _doc = new xmlDocument();
            FileInfo fi = new FileInfo(file_name);
            if (!fi.Exists || fi.Length == 0 || !_doc.Load(file_name) || _doc.Root == null)
                _doc.LoadXML("<SETTINGS/>");
        }

        public xmlElement Root
        {
            get { return _doc.Root; }
        }

        public string Get(string key)
        {
            return Root.GetAttribute(key);
        }

        public string Get(string key, string def)
        {
            return Root.GetAttribute(key, def);
        }

        public int GetInt(string key, int def)
        {
            int res;
            return int.TryParse(Get(key), out res) ? res : def;
        }

        public int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public bool GetBool(string key, bool def)
        {
            return Utils.StringToBool(Get(key), def);
        }

        /// <summary>
        /// Stores the value as text; a null value removes the key.
        /// </summary>
        public void Set(string key, object value)
        {
            Root.SetAttribute(key, value);
            _changed = true;
        }

        public void Dispose()
        {
            if (_doc == null) return;
            if (_changed) _doc.Save(_fileName);
            _doc.Dispose();
            _doc = null;
        }
    }
}
