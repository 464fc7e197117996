/*
 * DataField wraps a source Field and binds it to an owning item, which is either an Object or
 * another DataField. Name, Label, ValueList, ReadOnly and UpgradeField pass straight through to
 * the source field, while Type, Table, TypeClass and LinkClass can be set locally. Child fields
 * are built lazily as DataFields that wrap either the source's children or the overridden type
 * class's fields, with this instance as their owner. The result is a tree whose Object is found by
 * walking Owner upward. Methods that take an xmlElement data root read and write this field's
 * attribute or child element, and load, save or remove attached files through that Object.
 * typeSync guards the type state, fieldsSync guards the child cache, and Reset drops that cache so
 * the next access rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace qualenix
{
	public sealed class DataField:Field
	{
		public override string Type
		{
			get
			{
                lock (typeSync)
                {
                    // A null local type falls back to the source field's type, so setting null
                    // restores the inherited value.
                    return _type == null ? _source_field.Type : _type;
                }
			}
			set
			{
                lock (typeSync)
                {
                    _type = value;
                }
			}
		}

		public override ItemList Methods
		{
			get
			{
                return SourceField == null ? null : SourceField.Methods;
			}
		}

		public override bool Table
		{
			get
			{
				// Table has three states: None has never been set and defers to the source field
				// (false when there is none). The setter always pins True or False, so once a
				// value is set it is no longer inherited.
				if (_tab == StateBool.None)
				{
					return _source_field== null? false: _source_field.Table;
				}
				return _tab == StateBool.True;
			}
			set
			{
				_tab = value ? StateBool.True : StateBool.False;
			}
		}

        public DataField DataOwner;

		public Class LinkClass
		{
			get
			{
				// With no explicit link class, the linked class is the resolved TypeClass.
				return _link_class == null ? TypeClass : _link_class;
			}
			set
			{
				_link_class = value;
			}
		}

		public override string ValueList
		{
			get
			{
				return _source_field.ValueList;
			}
			set
			{
				_source_field.ValueList = value;
			}
		}

		protected internal override bool IsVirtual
		{
			get
			{
				return true;
			}
		}

		public Field SourceField
		{
			get
			{
				return _source_field;
			}
		}

        public Object Object
        {
            get
            {
                // Walks up the owners: an Object owner is returned directly, a DataField owner is
                // asked recursively, and any other owner ends the walk with null.
                var i = Owner as Object;
                if (i != null) return i;

                var d = Owner as DataField;
                return d == null ? null : d.Object;
            }
        }

        private Class _link_class;
		private Field _source_field;

        public bool Custom;
        private bool custom_type_class;

        public override string ReadOnly
        {
            get { return _source_field.ReadOnly; }
            set { _source_field.ReadOnly = value; }
        }

        public override Class TypeClass
        {
            get
            {
                lock (typeSync)
                {
                    // Resolution runs once per cache, and the checked flag stops repeated lookups
                    // even when the result stays null. When this field's Class is the owning
                    // Object's class, the source field's type class is reused; otherwise the Type
                    // name is resolved through the Object's class.
                    if (_type_class == null && !_type_class_is_checked)
                    {
                        _type_class_is_checked = true;

                        if (Class == Object.Class)
                            _type_class = _source_field.TypeClass;
                        else if (Type.IsNotEmpty())
                        {
                            _type_class = Object.Class.GetClass(Type, true);
                        }
                    }
                    return _type_class;
                }
            }
            set
            {
                lock (typeSync)
                {
                    // Marking the type class as custom switches Fields to build children from this
                    // class and drops the child cache. A null value leaves the checked flag false,
                    // so the getter tries resolution again.
                    custom_type_class = true;
                    _fields = null;
                    _type_class = value;
                    _type_class_is_checked = _type_class != null;
                }
            }
        }

		public override ItemList Fields
		{
			get
			{
				lock(fieldsSync)
				{
					// An empty list is treated like a missing one and rebuilt, so a field with no
					// children rebuilds on every access.
					if (_fields == null || _fields.Count == 0)
					{
						if (_fields == null) _fields = new ItemList(UniqueType.Name);
						_fields.Clear();

						// With a custom type class, children come only from an abstract type
						// class, and a concrete one leaves the list empty. Otherwise each source
						// child is wrapped once and names already present are skipped.
						if (custom_type_class)
						{
							if (TypeClass != null && TypeClass.IsAbstract)
							{
								foreach (Field f in TypeClass.Fields) _fields.Add(new DataField(f, this));
							}
						}
						else
						{
							if (_source_field != null)
							{
								foreach (Field f in _source_field.Fields) if (!_fields.ContainsKey(f.Name)) _fields.Add(new DataField(f, this));
							}
							else
							{
								// With no source field, only a message is logged and the list
								// stays empty.
								Messages.OutingMessage("DataField.Fields", "_source_field != null");
							}
						}
					}
				}
				return _fields; 
			}
		}

		public override Field UpgradeField
		{
			get
			{
				return _source_field.UpgradeField;
			}
		}

        [Obsolete("Not use")]
        public xmlElement TabRoot
        {
            get { return null; }
            set { }
        }

		public override string Name
		{
			get
			{
				if(_source_field != null) 
					return _source_field.Name;
				return string.Empty;
			}
			set
			{
				_source_field.Name = value;
			}
		}

		public override string Label
		{
			get
			{
                return _source_field == null ? string.Empty : _source_field.Label;
			}
			set
			{
				_source_field.Label = value;
			}
		}

		public DataField(Field fld) : base(fld)
		{
			_source_field = fld;
		}

		public DataField(Field fld, Item owner):this(fld)
		{
			_owner = owner;

			// Subscribes only when a before-save script exists; Dispose or the finalizer unsubscribes.
			if (UpgradeField.BeforeObjectSave.Length > 0) Object.BeforeSave += Object_BeforeSave;

			// Only table fields go on. Every element at this field's path (with '@' removed) that
			// lacks an id gets one, all inside a single UpdateObject scope.
			if (!Table) return;

			var nodes = Object.XmlDoc.SelectNodes(Path.Replace("@", string.Empty) + "[not(@id)]");

			if (nodes.Count > 0)
			{
				using (new UpdateObject(Object.XmlDoc))
				{
				    foreach (var n in nodes)
				    {
				        ((xmlElement) n).SetID();
				    }
				}
			}
		}

		~DataField()
		{
			// Detaches the same handler that Dispose detaches, for instances that are never
			// disposed.
			if (Object != null) Object.BeforeSave -= Object_BeforeSave;
		}
		
        public override void Dispose()
		{
            // Repeated Dispose calls return at this guard; the handler is detached before the
            // source link is cleared.
            if (IsDisposed) return;

            if (Object != null) Object.BeforeSave -= Object_BeforeSave;
            _link_class = null;
            _source_field = null;
            base.Dispose();
		}

		public override DataSet GetDataSet()
		{
			return new DataSet(this);
		}

        protected internal override string GetAttrValue(string key, string def)
        {
            // An empty key yields an empty string rather than def. A disposed field, a missing
            // Root or an empty attribute value all yield def.
            if (key.IsEmpty()) return string.Empty;
            if (IsDisposed || Root == null) return def;

            var result = Root.GetAttribute(key);
            if (result.IsNotEmpty()) return result;

            return def;
        }

		/// <summary>
		/// Searches dir recursively and returns the Load result of the first file whose name
		/// contains file_name or is contained in it. The path is split on backslashes, and the
		/// segment at index level picks the subfolder to enter: for "a\b", level 0 enters "a", then
		/// level 1 enters "b". An empty path gives an empty segment. Entries are checked in listing
		/// order, and the loop stops once a subfolder search returns something non-empty.
		/// </summary>
		private static string FindFile(Dir dir, string path, string file_name, int level)
		{
		    if (dir == null || dir.Files.Count == 0)
				return string.Empty;

			string f = string.Empty;
			string d = string.Empty;
			if (path.Length > 0)
			{
				string[] fas = path.Split('\\');
				if (fas.Length > level)
					d = fas[level];
			}
		    foreach (File file in dir.Files)
			{
				if (file is qualenix.Dir)
				{
					if (file.Name == d)
					{
						f = FindFile(file as Dir, path, file_name, level + 1);
					}
				}
				else if (file_name.Length > 0)
				{
				    if (file.Name.Contains(file_name) || file_name.Contains(file.Name))
				        return file.Load();
				}
				if (f.Length > 0) break;
			}
			return f;
		}

		public string LoadPreviewImage(xmlElement data_root, int size)
		{
			if(Object == null || data_root == null)
				return string.Empty;
			string fileName = GetFileName(data_root, Name);
			// The leading "~/" of a stored link is removed before the Object is asked for the
			// preview.
			fileName = fileName.Replace("~/", string.Empty);
			
            fileName = Object.LoadPreviewImage(fileName, size);
			return fileName;
		}

	    private static string GetFileName(xmlElement root, string fieldName)
	    {
            string result = null;

	        // Tries the link, file and sys:link attributes of the child element named after the
	        // field, in that order, and takes the first non-empty value; if all are empty, the
	        // last query's result is returned.
	        foreach (var i in new[] {"link", "file", "sys:link"})
	        {
	            result = root.XQuery("string(" + fieldName + "/@" + i + ")");

	            if (!string.IsNullOrEmpty(result)) break;
	        }

	        return result;
	    }

		/// <summary>
		/// Tries, in order: a stored link or file name; then the field attribute loaded directly;
		/// then a name search through the Object's directory; then table- and path-based fallbacks.
		/// </summary>
		public string loadFile(xmlElement data_root)
		{
			if(Object == null || data_root == null)
				return string.Empty;
			
			string result = GetFileName(data_root, Name);

			if(result.IsNotEmpty())
			{
				result = result.Replace("~/", string.Empty);
				var fullLink = result.Split('/');
				// A link such as "a/b/f.png" walks items from the Object via FindItem for "a",
				// then "b". It then loads "f.png" from the last item if that item is an Object, or
				// else loads the whole link from this field's Object.
				if (fullLink.Length > 1)
				{
					Item o = Object;

					for (int i = 0; i < fullLink.Length; i++)
					{
						var j = fullLink[i];

						if (i == fullLink.Length - 1)
						{
							var dI = o as Object;
							result = dI != null? dI.LoadFile(j) : Object.LoadFile(result);
						}
						else
						{
							o = o.FindItem(j);
						}
					}
				}
				else
				{
					result = Object.LoadFile(result);
				}
			}

			if(string.IsNullOrEmpty(result))
			{
				result = data_root.GetAttribute(Name);

				var localResult = Object.LoadFile(result);
				if(!string.IsNullOrEmpty(localResult))
					return localResult;

				// An empty attribute value skips the name search.
				if(result.Length > 0)
                    localResult = FindFile(Object.Dir, string.Empty, result, 0);

				if(string.IsNullOrEmpty(localResult))
				{
					// Table fields load from a folder named after the field; for example, field
					// Photo with attribute x.png gives "Photo\x.png".
					if(Table)
						return Object.LoadFile(string.Concat(Name, "\\", data_root.GetAttribute(Name)));
					// last try
                    var path = FullPath.Replace('/', '\\').Replace("@", string.Empty).Replace("STATIC", string.Empty);
					// Inside a table, the name is prefixed with the value SetID returns for the
					// row plus an underscore, e.g. "5_x.png".
					if(InTable)
						result = string.Concat(data_root.SetID(), "_", result);
                    localResult = FindFile(Object.Dir, path, result, 0);
					if(string.IsNullOrEmpty(localResult))
					{
						// The final attempt retries the search with the unprefixed attribute
						// value.
						string res = getValue(data_root);
						if(!string.IsNullOrEmpty(res))
                            localResult = FindFile(Object.Dir, path, res, 0);
					}
				}
				result = localResult;
			}
			return result;
		}

		public bool removeFile(xmlElement data_root)
		{
			if(data_root == null)
				return false;
			// The file name must be read before the child element is removed. The data loses its
			// reference even when there is no name or the removal fails.
			string fileName = GetFileName(data_root, Name);
			data_root.SetAttribute(Name, null);
			data_root.RemoveNodes(Name);
			if(string.IsNullOrEmpty(fileName))
				return false;
			return Object.RemoveFile(fileName);
		}

		public bool saveFile(xmlElement data_root, string file_name)
		{
			try
			{
				if(data_root == null || string.IsNullOrEmpty(file_name))
					return false;
				// Any failure, including a missing source file, is shown through showException and
				// returns false.
				var f = new FileInfo(file_name);
				if(!f.Exists)
					throw new Exception("Загружаемый файл не найден!");

                using (new UpdateObject(Object))
                {
                    // An existing attribute value is kept; the file's own name is written only
                    // when the attribute is empty.
                    if (string.IsNullOrEmpty(data_root.GetAttribute(Name)))
                        data_root.SetAttribute(Name, f.Name);
                    var link = data_root.ForceElement(Name);
                    if (link == null)
                        return false;

                    string fileName = link.GetAttribute("file");
                    // A stored name is reused on later saves. A new name is a generated id plus
                    // the original extension, recorded as both file and "~/"-prefixed link.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = Utils.GenerateOID() + f.Extension;
                        link.SetAttribute("file", fileName);
                        link.SetAttribute("link", "~/" + fileName);
                    }

                    if (!Object.SaveFile(f.FullName, fileName))
                        throw new Exception("Не удалось сохранить файл\n" + f.FullName);
                    return true;
                }
			}
			catch(Exception ex)
			{
				showException(ex);
				return false;
			}
		}

        public void DeleteFile()
        {
            // The same '@'-free path serves as both the file name and the folder name to remove.
            var path = FullPath.Replace("@", string.Empty);
            Object.RemoveFile(path);
            Object.Dir.RemoveFolder(path);
        }

	    public string[] getValueList(xmlElement data_root)
		{
			try
			{
				// A ValueList shorter than two characters counts as none and defers to the source
				// field. Otherwise its query results are split on newlines, blanks and duplicates
				// are dropped, and the rest are sorted. A null data root or any exception yields
				// an empty array.
				if(ValueList.Length < 2)
					return _source_field.GetValueList();

				if(ValueList == FullPath)
					return GetValues(); // AS FIELD VALUES = FullPath
                      
				if(data_root != null)
				{
					var avalues = new List<string>();
					string[] values = data_root.XQuery(ValueListXQ).Split('\n');
					foreach(string value in values)
					{
						if(!string.IsNullOrWhiteSpace(value) && !avalues.Contains(value))
							avalues.Add(value);
					}
					avalues.Sort();
					return avalues.ToArray();
				}
			}
			catch{}
			return new string[0];
		}

		public bool SetFieldValue()
		{
			bool result = false;
			// The SetFieldValue script runs only when both Class and TypeClass exist. With no type
			// class or an abstract one, children are visited too, and their results are OR-ed in.
			if(Class != null && TypeClass != null)
			{
			    Run("SetFieldValue");
				result = true;
			}	

			if(TypeClass == null || TypeClass.IsAbstract)
            { 
                foreach (DataField f in Fields)
                {
                    if (f == this) break;// break if recursively

                    result |= f.SetFieldValue();
                }
            }
			return result; 		
		}

        /// <summary>
        /// Resets the base, then this field alone with goal All, which drops the child cache.
        /// </summary>
        public override void Reset() { base.Reset(); Reset(ResetDepth.Self, ResetGoal.All); }

        public override void Reset(ResetDepth depth, ResetGoal goal)
        {
            base.Reset(depth, goal);
            Reset(goal);

            if (depth == ResetDepth.Childs)
            {
                // Fields and Methods are copied into one list so both reset in one pass. Childs
                // resets each of them alone, while AllChilds passes the depth down through the
                // whole subtree.
                var fs = new ItemList(Fields);
                fs.AddRange(Methods);

                foreach (var field in fs)
                    field.Reset(ResetDepth.Self, goal);
            }
            else if (depth == ResetDepth.AllChilds)
            {
                var fs = new ItemList(Fields);
                fs.AddRange(Methods);

                foreach (var field in fs)
                    field.Reset(depth, goal);
            }
        }

        private void Reset(ResetGoal goal)
        {
            // Keeps the source link; with goal All the child list is dropped so Fields rebuilds it.
            if (goal == ResetGoal.All) _fields = null;
        }

		public void setLink(xmlElement data_root, Item item)
		{
			if(data_root != null)
				setLink(data_root, item, Name);
		}

		public void removeLink(xmlElement data_root)
		{
			if(data_root != null)
				removeLink(data_root, Name);
		}

	    public Class getLinkedClass(xmlElement data_root)
	    {
	        if (data_root == null) return null;

	        // The link is read from the child element named after this field.
	        return FindLinkedItem(data_root.SelectElement(Name), ItemType.Class, true) as Class;
	    }

	    public Object getLinkedObject(xmlElement data_root)
		{
		    if (data_root == null) return null;
            xmlElement el = data_root.SelectElement(Name);
            // Without that element, the object is looked up by field name from the data root;
            // otherwise the element's link is resolved as an Object.
            return el == null ? TypeClass.FindObject(data_root, Name) : TypeClass.FindLinkedItem(el, ItemType.Object, true) as Object;
		}

		public string getValue(xmlElement data_root)
		{
            if (data_root == null) return string.Empty;

            return data_root.GetAttribute(Name);
        }

		public void setValue(xmlElement data_root, object value)
		{
			if(data_root == null)
				return;
			data_root.SetAttribute(Name, value);
		}

		
		/// <summary>
		/// An empty expression or a literal "true" or "false" (any case) answers without a query.
		/// Otherwise the class's XQuery declarations are prepended, and the lowercased result must
		/// equal "true". An empty result with a root error is raised, shown through showException
		/// and returned as false.
		/// </summary>
		private bool GetBoolXPathResult(xmlElement root, string xpath, string xqDeclare)
		{
			try
			{	
				if(string.IsNullOrEmpty(xpath) || xpath.Equals("false", StringComparison.OrdinalIgnoreCase))
					return false;
				
				if(xpath.Equals("true", StringComparison.OrdinalIgnoreCase))
					return true;
				
                if (xqDeclare.IsNotEmpty())
					xpath = string.Concat(xqDeclare, "\n\n", xpath);
				

				if(root == null)
					return false;
				string result = root.XQuery(xpath).ToLower();
				if(result.Length == 0)
				{
					result = root.Error;
					if(result.Length > 0)
						throw new Exception(string.Concat(result, "\n", xpath));
				}
				return result == "true";
			}
			catch(Exception ex)
			{
				showException(ex);
				return false;
			}
		}

		public bool GetReadOnly(xmlElement root)
		{
            // The field is read-only unless root and Class exist and the class is abstract or
            // access is at least RW; in that case the ReadOnly expression decides.
            return root == null 
                || Class == null 
                || (!Class.IsAbstract && AccessLevel < AccessLevel.RW) 
                ? true : GetBoolXPathResult(root, ReadOnly, Class.XQDeclare);
		}

		public bool GetHideOnEdit(xmlElement root)
		{
			// Without Class the result is false. A null root also gives false unless the
			// expression is a literal "true".
			return Class != null && GetBoolXPathResult(root, HideOnEdit, Class.XQDeclare);
		}

		public bool GetNecessary(xmlElement root)
		{
            return (root == null || Class == null) ? false : GetBoolXPathResult(root, Necessary, Class.XQDeclare);
		}

        [Obsolete("setLink(xmlElement data_root, Item item)")]
		public void Link(Item item)
		{
			Run("Link", item);
		}

        [Obsolete("Not use")]
        public override string[] GetValues()
        {
            return Class.GetValues(FullPath);
        }

        /// <summary>
        /// Runs the upgrade field's before-save script each time the owning Object raises
        /// BeforeSave.
        /// </summary>
        void Object_BeforeSave(qualenix.Object sender)
        {
            Run(UpgradeField.BeforeObjectSave);
        }
    }
}
