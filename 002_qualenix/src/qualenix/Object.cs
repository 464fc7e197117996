using System;
using System.ComponentModel;
using SoftFluent;
using talriZa;

namespace qualenix
{
    /// <summary>
    /// Объект (запись) класса: XML-документ с корнем OBJECT (STATIC или DETAILS для данных
    /// самого класса), его поля данных (DataField) и папка с файлами. Документ читается с
    /// сервера при первом обращении и пишется обратно через QUALENIXObject.
    /// </summary>
    public class Object : QualenixItem
    {
        /// <summary>
        /// False for an object created but not yet saved.
        /// </summary>
        internal bool _in_base = true;

        /// <summary>
        /// Hash of the root after the last recalculation; Class.RecalcObject skips an object whose
        /// XML has not changed since.
        /// </summary>
        public Int128 recalc_hash;

        private ItemList _data_fields;

        private readonly object fieldsSync = new object();

        private Dir _dir;

        public event ObjectEvent BeforeSave;

        public event ObjectEvent OnDelete;

        public Object()
        {
        }

        public Object(QUALENIXObject obj, Class cls) : base(obj, cls)
        {
            _class = cls;
            if (obj != null) _in_base = obj.InBase;
            if (cls != null) cls.RegisterItem(this);
        }

        /// <summary>
        /// An object from a list of objects (a copy of the element becomes its document; its name is the class's
        /// name constructor, XName, over it).
        /// </summary>
        public Object(xmlElement el, Class cls) : base(null, cls)
        {
            _class = cls;
            if (el != null)
            {
                var doc = new xmlDocument();
                if (doc.LoadXML(el.XML))
                {
                    XmlDoc = doc;
                    _name = cls.xNameParse(doc.Root);
                }
            }
        }

        #region properties

        [Browsable(false)]
        public QUALENIXObject RemoteObject
        {
            get { return RemoteItem as QUALENIXObject; }
        }

        public override ItemType ItemType
        {
            get { return ItemType.Object; }
        }

        public override int ImageIndex
        {
            get { return Class != null ? Class.ImageIndex : Images.GetImageIndex(Icons.Object); }
        }

        [DisplayName("OID"), ReadOnly(true)]
        public string oid
        {
            get
            {
                string s = Root != null ? Root.GetAttribute("oid") : string.Empty;
                if (string.IsNullOrEmpty(s) && RemoteItem != null) s = RemoteItem.Id;
                return s ?? string.Empty;
            }
        }

        [Browsable(false)]
        public override string Id
        {
            get { return oid; }
        }

        /// <summary>
        /// An ordinary object (root OBJECT), not the static data of the class.
        /// </summary>
        [Browsable(false)]
        public bool IsObject
        {
            get { return Root != null && Root.Name == "OBJECT"; }
        }

        [Browsable(false)]
        public bool IsStatic
        {
            get { return Root != null && (Root.Name == "STATIC" || Root.Name == "DETAILS"); }
        }

        /// <summary>
        /// The pack the object was taken from in a list of objects.
        /// </summary>
        [Browsable(false)]
        public string Pack { get; set; }

        /// <summary>
        /// The object's state for its editor's status line: the necessary fields left empty, or an
        /// empty string when there are none.
        /// </summary>
        public string CheckState()
        {
            System.Collections.Generic.List<string> empty = new System.Collections.Generic.List<string>();
            foreach (DataField fld in DataFields)
                if (fld.GetNecessary(Root) && string.IsNullOrEmpty(fld.getValue(Root))) empty.Add(fld.Label);
            return empty.Count == 0 ? string.Empty : "Не заполнены обязательные поля: " + string.Join(", ", empty.ToArray());
        }

        [Browsable(false)]
        public bool InBase
        {
            get { return _in_base; }
        }

        [Browsable(false)]
        public bool ReadOnly
        {
            get { return RemoteObject != null && RemoteObject.ReadOnly; }
        }

        /// <summary>
        /// Time of the last change saved on the server (attribute update).
        /// </summary>
        [DisplayName("Изменен"), ReadOnly(true)]
        public DateTime Update
        {
            get { return Root != null ? Root.GetDateTime("update") : DateTime.MinValue; }
        }

        /// <summary>
        /// The parent object in a tree of objects of the class (its oid in attribute p).
        /// </summary>
        [Browsable(false)]
        public Object TreeParent
        {
            get
            {
                string p = Root != null ? Root.GetAttribute("p") : string.Empty;
                if (string.IsNullOrEmpty(p) || p == oid || Class == null) return null;
                return Class.GetObject(p);
            }
        }

        public override xmlDocument XmlDoc
        {
            get
            {
                if (IsDisposed) return null;
                lock (lockXmlDoc)
                {
                    if (_xml_doc == null)
                    {
                        _xml_doc = new xmlDocument();
                        _xml_doc.XQueryContextItem = FullId;
                        if (RemoteObject != null)
                            _xml_doc.LoadXML(RemoteObject.xml);
                    }
                    return _xml_doc;
                }
            }
            set
            {
                lock (lockXmlDoc)
                {
                    _xml_doc = value;
                    _root = null;
                }
                ResetFields();
            }
        }

        public override xmlElement Root
        {
            get
            {
                if (IsDisposed) return null;
                if (_root == null || _root.IsNull)
                {
                    xmlDocument doc = XmlDoc;
                    _root = doc != null ? doc.Root : null;
                    _read_hash = _root != null ? _root.Hash128 : Int128.Zero;
                }
                return _root;
            }
            set { _root = value; }
        }

        /// <summary>
        /// Hash of the root as read (from the server or a list) or last saved; IsChanged compares against it.
        /// </summary>
        private Int128 _read_hash;

        [Browsable(false)]
        public override bool IsChanged => !IsDisposed && (Root == null || Root.Hash128 != _read_hash);

        /// <summary>
        /// The data fields of the object: the class fields, or its static fields for the static
        /// data.
        /// </summary>
        [Browsable(false)]
        public ItemList DataFields
        {
            get
            {
                lock (fieldsSync)
                {
                    if (_data_fields == null)
                    {
                        _data_fields = new ItemList(UniqueType.Name);
                        if (Class != null)
                            foreach (Field f in IsStatic ? Class.StaticFields : Class.Fields)
                                if (!_data_fields.ContainsKey(f.Name))
                                    _data_fields.Add(new DataField(f, this));
                    }
                    return _data_fields;
                }
            }
        }

        public override Dir Dir
        {
            get
            {
                if (_dir == null && RemoteObject != null)
                {
                    QUALENIXFolder folder = RemoteObject.RootFolder;
                    if (folder != null) _dir = new Dir(folder, this, string.Empty);
                }
                return _dir;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// A data field by name; "a//b" is the field b of the table field a.
        /// </summary>
        public DataField GetDataField(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            ItemList fields = DataFields;
            DataField fld = null;
            foreach (string name in path.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries))
            {
                fld = fields == null ? null : fields[name] as DataField;
                if (fld == null) return null;
                fields = fld.Fields;
            }
            return fld;
        }

        /// <summary>
        /// The value of a field of the object (the attribute of that name).
        /// </summary>
        public string GetValue(string name)
        {
            return Root != null ? Root.GetAttribute(name) : string.Empty;
        }

        /// <summary>
        /// True when every necessary field has a value; otherwise the user is told which are empty.
        /// </summary>
        public bool CheckNecessary()
        {
            string state = CheckState();
            if (state.Length == 0) return true;
            Messages.showMessage(MessageType.Warning, state);
            return false;
        }

        public void setParent(Object parent)
        {
            if (Root == null) return;
            Root.SetAttribute("p", parent != null ? parent.oid : null);
        }

        public void SetDefaultValues()
        {
            if (Class != null && XmlDoc != null) Class.SetObjectDefaults(XmlDoc);
        }

        public void Recalc()
        {
            if (Class != null) Class.RecalcObject(this);
        }

        /// <summary>
        /// Builds the data fields anew from the document, recalculating it first when asked.
        /// </summary>
        public void Restore()
        {
            Restore(false);
        }

        public void Restore(bool recalc)
        {
            if (recalc) Recalc();
            ResetFields();
            FireOnChange();
        }

        /// <summary>
        /// Drops unsaved changes: the document is read again from the server (a new object keeps
        /// its document).
        /// </summary>
        public void RollBack()
        {
            if (_in_base) ReloadFromServer();
        }

        public void ReloadFromServer()
        {
            if (IsDisposed || RemoteObject == null) return;
            lock (lockXmlDoc)
            {
                if (_xml_doc == null)
                    _xml_doc = new xmlDocument { XQueryContextItem = FullId };
                _xml_doc.LoadXML(RemoteObject.xml);
                _root = null;
            }
            ResetFields();
            FireOnChange();
        }

        public override Boolean Save()
        {
            return Root != null && Save(Root.XML);
        }

        /// <summary>
        /// Saves the current document, with or without a version kept on the server.
        /// </summary>
        public bool Save(bool isVersionControl)
        {
            return Root != null && Save(Root.XML, isVersionControl);
        }

        public bool Save(string xml)
        {
            return Save(xml, null);
        }

        /// <summary>
        /// Saves the object XML on the server (a new object is created there first); BeforeSave
        /// runs before.
        /// </summary>
        private bool Save(string xml, bool? isVersionControl)
        {
            try
            {
                ObjectEvent e = BeforeSave;
                if (e != null) e(this);
                if (string.IsNullOrEmpty(xml)) return false;
                if (RemoteObject == null && Class != null && Class.RemoteClass != null)
                {
                    RemoteItem = Class.RemoteClass.FindItem("O:" + oid) as QUALENIXObject
                        ?? Class.RemoteClass.CreateObjectByXML(xml);
                    if (RemoteObject != null) Class.RegisterItem(this);
                }
                if (RemoteObject == null)
                    throw new QualenixException("Объект не связан с сервером", this);
                if (!(isVersionControl.HasValue ? RemoteObject.Save(xml, isVersionControl.Value) : RemoteObject.Save(xml)))
                    throw new QualenixException(RemoteObject.error, "Сохранение объекта", this);
                _in_base = true;
                if (Root == null || Root.XML != xml)
                {
                    lock (lockXmlDoc)
                    {
                        if (_xml_doc == null) _xml_doc = new xmlDocument { XQueryContextItem = FullId };
                        _xml_doc.LoadXML(xml);
                        _root = null;
                    }
                    ResetFields();
                }
                _read_hash = Root != null ? Root.Hash128 : Int128.Zero;
                FireOnChange();
                return true;
            }
            catch (Exception ex)
            {
                Messages.showException(ex, "Сохранение объекта", this);
                return false;
            }
        }

        public override Boolean Remove()
        {
            if (IsDisposed) return false;
            bool removed = Class != null ? Class.DeleteObject(oid, false) : RemoteObject != null && RemoteObject.Remove();
            if (!removed) return false;
            ObjectEvent e = OnDelete;
            if (e != null) e(this);
            return true;
        }

        public string LoadFile(string file_name)
        {
            return Dir != null ? Dir.LoadFile(file_name) : string.Empty;
        }

        public string LoadPreviewImage(string file_name, int size)
        {
            return Dir != null ? Dir.LoadPreviewImage(file_name, size) : string.Empty;
        }

        public bool SaveFile(string from_file, string to_file)
        {
            return Dir != null && Dir.SaveFile(from_file, to_file);
        }

        public bool RemoveFile(string file_name)
        {
            return Dir != null && Dir.RemoveFile(file_name);
        }

        private void ResetFields()
        {
            lock (fieldsSync)
            {
                if (_data_fields != null)
                {
                    _data_fields.Dispose();
                    _data_fields = null;
                }
            }
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            ResetFields();
            if (Class != null) Class.UnregisterItem(this);
            base.Dispose();
        }

        #endregion
    }
}
