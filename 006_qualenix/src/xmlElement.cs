/*
 * Wraps a native node handle from the fastxmlparser library as an XML element, passing the owning
 * document's handle and the node handle to each imported call for attributes and children. Typed
 * getters read text through GetAttribute or the path-walking GetValue and convert it with static
 * Parse helpers that turn missing or unparsable text into a default. The merge and diff operations
 * (UpdateFrom, Join, JoinByName, LoadFrom, RemoveExists) are built from SelectElement,
 * CreateChildElement and the attribute setters. Two lazily built paths, _absolute_path and _path,
 * are cached on first use, and Dispose releases the compiled one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SoftFluent;

namespace qualenix
{
	public sealed class xmlElement : xmlNode
	{
        public volatile bool IsSelected;
        public volatile bool IsFocused;
        
        /// <summary>
        /// Cached compiled query built by AbsolutePath on first read and disposed in Dispose; once
        /// set, it is never rebuilt, so later attribute changes do not affect it.
        /// </summary>
        private XQueryCompiled _absolute_path;

        #region imported functions
        [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true, EntryPoint = "XMLNode_attributes")]
        private static extern IntPtr _Attributes(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "XMLNode_remove_attribute_2")]
        private static extern bool _RemoveAttribute2(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)]string name);
        [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "XMLNode_set_attribute")]
        private static extern bool _SetAttribute(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)]string name, [MarshalAs(UnmanagedType.LPWStr)]string value);
        [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "XMLNode_get_attribute")]
        private static extern IntPtr _GetAttribute(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)]string name);
        [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "XMLNode_first_child")]
        private static extern IntPtr _FirstChild(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "XMLNode_is_has_childs")]
        private static extern bool _isHasChild(IntPtr doc, IntPtr node);
        #endregion

        #region properties

        public override xmlElement FreshNode 
        {
            get 
            {
                // Looks the element up again from the document root through its cached
                // AbsolutePath, so it returns null when the element no longer matches.
                return (IsNull) ? null : OwnerDocument.SelectElement(AbsolutePath);
            }
        }
        
        public XQueryCompiled AbsolutePath 
        {
            get 
            {
                // A cached query is returned unchanged even if id, oid, Name or position has
                // changed since it was built.
                if (_absolute_path != null)
                    return _absolute_path;

                String xpath = Name;

                String element_id = this.GetAttribute("id");
                if(!String.IsNullOrEmpty(element_id))
                    xpath += "[@id='" + element_id + "']";
                
                // Key attributes are tried in order id, oid, Name, and the first non-empty one
                // forms the predicate; GetAttribute returns an empty string, not null, for a
                // missing attribute, so the Length checks are safe.
                if(String.IsNullOrEmpty(element_id)) 
                {
                    element_id = this.GetAttribute("oid");
                    if (element_id.Length > 0)
                        xpath += "[@oid='" + element_id + "']";
                }

                if (String.IsNullOrEmpty(element_id))
                {
                    element_id = this.GetAttribute("Name");
                    if (element_id.Length > 0)
                        xpath += "[@Name='" + element_id + "']";
                }

                // Falls back to a position predicate of Index plus one when none of the three key
                // attributes is set.
                if (String.IsNullOrEmpty(element_id))
                    xpath += "[" + (this.Index + 1) + "]";


                // Prefixes the parent's path recursively, so for a "row" with no key attributes
                // under a "table" whose id is t1, the text becomes table[@id='t1']/row[n].
                if (this.ParentNode is xmlElement && (this.ParentNode as xmlElement).AbsolutePath != null)
                    xpath = (this.ParentNode as xmlElement).AbsolutePath.Text + '/' + xpath;

                _absolute_path = XQueryCompiled.CreateForSelect(xpath);
                return _absolute_path;
            }
        }

        public override string Path
        {
            get
            {
                // Built once and cached in _path; Refresh uses this cached string to find the node
                // again.
                if (_path == null)
                {
                    xmlNode p = this.ParentNode;
                    if (p != null && p != this)
                        _path = p.Path + '/' + Name;
                    else
                        _path = Name;

                    // compute index
                    xmlNode prev = this.PreviousSibling;
                    // Counts earlier siblings with the same name to get a 1-based position, and
                    // adds a predicate only when the position is above 1: the third "item" gets
                    // "item[3]", while the first stays "item".
                    int index = 1;
                    while (prev != null && !prev.IsNull)
                    {
                        if (prev.Name == this.Name)
                            index++;
                        prev = prev.PreviousSibling;
                    }
                    if (index > 1)
                        _path = _path + "[" + index.ToString() + "]";
                }
                return _path;
            }
        }
        
        public xmlElement FirstChild
        {
			get 
			{
				// Returns null instead of calling native code on a null or disposed element.
				if(this.IsNull || this.IsDisposed)
					return default(xmlElement);
				IntPtr ptr = _FirstChild(GetDocumentIntPtr(), _node);
				// A zero pointer from the native call means no child; otherwise the owning
				// document wraps the pointer as an element.
				return  (ptr != IntPtr.Zero) ? OwnerDocument.GetElement(ptr) as xmlElement : null;
			}
        }
    
        public bool HasChildNodes
        {
            get { return (IsNull) ? false : _isHasChild(GetDocumentIntPtr(), _node); }
        }
        
        public xmlNodeList Attributes
		{
			get
			{
                if (IsNull)
                    return xmlNodeList.Empty;
				// A null element yields the shared empty list; otherwise the list is built from
				// the native attribute handle.
				return new xmlNodeList(_Attributes(GetDocumentIntPtr(), _node), OwnerDocument);
			}
		}

        #endregion

        #region constructors & Destructor
		public xmlElement(IntPtr node, xmlDocument document) : base(node , document)
		{
		}

        public xmlElement(xmlElement toCopy) : base(toCopy) 
        { 
        }

        ~xmlElement()
        {
            // The finalizer path also clears the cached compiled path before the base class cleans
            // up.
            Dispose(false);
        }
        #endregion

        #region methods
        protected override void Dispose(bool is_disposing)
        {
            // Releases the cached compiled path first, so a later read of AbsolutePath would build
            // a new one.
            if (_absolute_path != null)
            {
                _absolute_path.Dispose();
                _absolute_path = null;
            }

            base.Dispose(is_disposing);
        }

        public String SetID()
        {
            String id = this.GetAttribute("id");
            // Generates and stores a new id only when none is set; an existing id is returned
            // unchanged.
            if (String.IsNullOrEmpty(id))
            {
                id = Utils.GenerateOID();
                this.SetAttribute("id", id);
            }
            return id;
        }

        public void markRemove()
        {
            if (IsNull)
                return;
            // Goes through the object overload of SetAttribute, so the boolean is turned into text
            // by Utils.ObjectToString.
            SetAttribute("mark-to-remove", true);
        }

        public override String ToString()
        {
            try
            {              
                String name = string.Empty;

                // Name source order: the attribute named by Key, else the XNameCompaler query,
                // then the first of the listed naming attributes or any attribute; any exception
                // falls through to the base ToString.
                if (!String.IsNullOrEmpty(Key))
                    name = this.GetAttribute(Key);
                else if (XNameCompaler != null)
                    name = XQuery(XNameCompaler);
                if (String.IsNullOrEmpty(name)) // last try
                    name = this.XQuery("string(qualenix:first((@name, @Имя, @oid, @*)))");
                
                if (!String.IsNullOrEmpty(name))
                    return name;
            }
            catch { }
            return base.ToString();
        }

        public xmlElement ForceNamedElement(String path)
        {
            var node = this;
            // Each '/' step is selected first and created only if missing, so repeated calls reuse
            // existing elements.
            foreach (string name in path.Split('/'))
            {
                var el = node.SelectElement(name);
                if(el == null)
                {
                    // A step such as item[@id='5'] creates "item" and then parses the predicate;
                    // this assumes the form [@attr='value'] with '@' right after '['.
                    int p = name.IndexOf('[');
                    if (p >= 0)
                    {
                        string nm = name.Substring(0, p);
                        el = node.CreateChildElement(nm);
                        if (el == null)
                            continue;
                        nm = name.Substring(p);
                        int v = nm.IndexOf('=');
                        // Trace for "[@id='5']": '=' is at index 4, so the name is the substring
                        // from 2 of length 2, "id"; the value starts at index 6 and is cut at
                        // "']", giving "5".
                        string a = nm.Substring(nm.IndexOf('@') + 1, v - 2).Trim();
                        string val = nm.Substring(v + 2);
                        val = val.Substring(0, val.IndexOf("']"));
                        el.SetAttribute(a, val);
                    }
                    else el = node.CreateChildElement(name);
                }
                node = el;
            }
            return node;
        }

        public xmlElement ForceNamedElement(String path, String name)
        {
            // Looks for an existing element reached by path whose Name attribute equals name,
            // using the qualenix:select extension function.
            var expr = "qualenix:select(" + path + ", 'Name' , '" + name + "', '')";
            var node = this.SelectSingleNode(expr) as xmlElement;
            var el = this;
            if(node == null)
            {
                var pos = path.IndexOf('/');
                // Forces every segment before the last '/' into existence; the last segment is
                // created fresh and given the Name attribute.
                while(pos >= 0 && el != null)
                {
                    el = el.ForceElement(path.Substring(0, pos));
                    path = path.Substring(pos + 1);
                    pos = path.IndexOf('/');
                }

                if (el == null)
                    return null;

                node = el.CreateChildElement(path);
                if (node != null)
                    node.SetAttribute("Name", name);
            }
            return node;
        }

        public void UnLink(String attr_name)
        {
            if (String.IsNullOrEmpty(attr_name))
                return;
            try
            {
                // Removes child nodes matching attr_name, then clears the attribute; the null
                // literal binds to the private string overload, not the object overload; any
                // exception is swallowed.
                this.RemoveNodes(attr_name);
                this.SetAttribute(attr_name, null);
            }
            catch { }
        }

        public void RemoveAttribute(String name)
        {
            if(this.IsDisposed || String.IsNullOrEmpty(name))
                return; 
            // A failed native removal throws only when the element reports a non-empty Error
            // message; otherwise the failure is silent.
            if(!_RemoveAttribute2(GetDocumentIntPtr(), _node, name))
            {
                String msg = this.Error;
                if(!String.IsNullOrEmpty(msg))
                    throw new Exception(msg);
            }
        }

		/// <summary>
		/// Private string overload reached from the public object overload after conversion; it
		/// skips disposed elements and empty names.
		/// </summary>
		private void SetAttribute(String name, String value)
		{
			if(this.IsDisposed || String.IsNullOrEmpty(name))
				return;

            if(!_SetAttribute(GetDocumentIntPtr(), _node, name, value))
			{
				String msg = this.Error;
				if(!String.IsNullOrEmpty(msg))
					throw new Exception(msg);
			}
		}

        public void SetAttribute(String name, Object value)
        {
            // A null value removes the attribute instead of storing an empty one.
            if(value == null) 
            {
                RemoveAttribute(name);
                return;
            }
            String strVal = Utils.ObjectToString(value);
            SetAttribute(name, strVal);
        }
		
		public String GetAttribute(String name)
		{
            // Returns an empty string for a null element, an empty name or a missing attribute, so
            // callers cannot tell an absent attribute from an empty one.
            if (this.IsNull || String.IsNullOrEmpty(name))
                return String.Empty;
			IntPtr ptr = _GetAttribute(GetDocumentIntPtr(),_node, name);
			return (ptr == IntPtr.Zero) ? String.Empty : System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
		}

        public String GetAttributeNull(String name)
        {
            if (this.IsNull || String.IsNullOrEmpty(name))
                return String.Empty;
            IntPtr ptr = _GetAttribute(GetDocumentIntPtr(), _node, name);
            // Unlike GetAttribute, a missing attribute gives null, but a null element or empty
            // name still gives an empty string.
            return (ptr == IntPtr.Zero) ? null : System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
        }
        
        public String GetAttribute(String[] names) 
        {
            // Returns the first non-empty value in the order the names are given, or an empty
            // string if none are set.
            foreach(String key in names) 
            {
                String val = GetAttribute(key);
                if (!String.IsNullOrEmpty(val)) 
                    return val;
            }
            return String.Empty;
        }

        public String GetAttribute(String name, String def)
        {
            String val = GetAttribute(name);
            return String.IsNullOrEmpty(val)? def : val;
        }

        public String GetValue(String xpath)
        {
            if(String.IsNullOrEmpty(xpath))
                return String.Empty;
            xmlElement node = this;
            // Walks plain element steps and ".." until it reaches an '@' step, then returns that
            // attribute: for "a/b/@c" it selects a, then b, and returns b's c.
            foreach (String step in xpath.Split('/'))
            {
                String name = step.Trim();
                if (name.Length == 0 || node == null)
                    break;
                if (name.StartsWith("@", StringComparison.Ordinal))
                    return node.GetAttribute(name.Substring(1));
                if (name == "..")
                    node = node.ParentNode as xmlElement;
                else
                    node = node.SelectElement(name);
            }
            // Reached when no '@' step was hit: a single step without '/' is read as an attribute
            // name, so "title" returns @title, and other paths go to XQuery as string(path[1]).
            if (xpath.StartsWith("@", StringComparison.Ordinal))
                return GetAttribute(xpath.Substring(1));
            if (xpath.IndexOf('/') < 0)
                return GetAttribute(xpath);
            return XQuery("string(" + xpath + "[1])");
        }

        public string Get(string attr_name) 
        {
            return GetAttribute(attr_name);
        }

        public String[] GetValues(String xpath)
        {
            // Joins every matched value with newlines and splits again, so values that contain
            // newlines come back as several entries, and an empty result gives one empty string.
            String select = "string-join((" + xpath + "), '\n')";
            return XQuery(select).Split('\n');
        }

        public int GetEnum(String attr_name, Type type)
        {
            return GetEnum(attr_name, type, 0);
        }

        public int GetEnum(String attr_name, Type type, int def)
        {
            return Utils.GetEnumValue(Get(attr_name), type, def);
        }

        static private bool ParseBool(String strVal)
        {
            // Empty text or text that Boolean.TryParse rejects gives false.
            if(String.IsNullOrEmpty(strVal))
                return false;
            bool val;
            Boolean.TryParse(strVal, out val);
            return val;
        }

        static private decimal ParseNum(String strVal)
        {
            if (String.IsNullOrEmpty(strVal))
                return decimal.Zero;
            decimal val;
            // Commas are turned into dots and parsed with the invariant culture, so "1,5" gives
            // 1.5, but "1,234.5" becomes "1.234.5" and gives zero.
            if (!Decimal.TryParse(strVal.Replace(',', '.'),
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                return decimal.Zero;
            return val;
        }

        static private Int64 ParseNum64(String strVal)
        {
            if (String.IsNullOrEmpty(strVal))
                return 0;
            Int64 val;
            // Integer parse after the same comma swap; "12,5" becomes "12.5", which has a non-zero
            // fraction, so the result is 0.
            if (!Int64.TryParse(strVal.Replace(',', '.'),
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo, out val))
                return 0;
            return val;
        }

        static private DateTime ParseDateTime(String strVal)
        {
            if(String.IsNullOrEmpty(strVal))
                return DateTime.MinValue;
            DateTime val;
            // Uses the current culture; empty or unparsable text gives DateTime.MinValue.
            if(!DateTime.TryParse(strVal, out val))
                return DateTime.MinValue;
            return val;
        }

        static private TimeSpan ParseTimeSpan(String strVal)
        {
            if(String.IsNullOrEmpty(strVal))
                return TimeSpan.Zero;
            TimeSpan val;
            // A failed parse leaves the out value at TimeSpan.Zero, which is what is returned.
            TimeSpan.TryParse(strVal, out val);
            return val;
        }

        public Boolean GetBool(String attr_name)
        {
            return ParseBool(GetAttribute(attr_name));
        }

        public Boolean GetBoolValue(String xpath)
        {
            return ParseBool(GetValue(xpath));
        }

        public Int32 GetInt(String attr_name)
        {
            // The decimal is converted to int, so "7,9" gives 7.9 and then 7; a value beyond the
            // Int32 range throws OverflowException.
            return (int)GetNum(attr_name);
        }

        public Int32 GetIntValue(String xpath)
        {
            return (int)GetNumValue(xpath);
        }

        public decimal GetNum(String attr_name)
        {
            return ParseNum(GetAttribute(attr_name));
        }

        public decimal GetNumValue(String xpath)
        {
            return ParseNum(GetValue(xpath));
        }

        public Int64 GetInt64(String attr_name)
        {
            return GetNum64(attr_name);
        }

        public Int64 GetIntValue64(String xpath)
        {
            return GetNumValue64(xpath);
        }

        public Int64 GetNum64(String attr_name)
        {
            return ParseNum64(GetAttribute(attr_name));
        }

        public Int64 GetNumValue64(String xpath)
        {
            return ParseNum64(GetValue(xpath));
        }

        public DateTime GetDateTime(String attr_name)
        {
            return ParseDateTime(GetAttribute(attr_name));
        }

        public DateTime GetDateTimeValue(String xpath)
        {
            return ParseDateTime(GetValue(xpath));
        }

        public TimeSpan GetTimeSpan(String attr_name)
        {
            return ParseTimeSpan(GetAttribute(attr_name));
        }

        public TimeSpan GetTimeSpanValue(String xpath)
        {
            return ParseTimeSpan(GetValue(xpath));
        }

        public void SetValue(String xpath, Object value)
        {
            if(String.IsNullOrEmpty(xpath))
                return;
            // A path without '@' gets one prepended, so "title" is treated as the attribute
            // @title.
            if(xpath.IndexOf('@') < 0)
                xpath = '@' + xpath;
            using(xmlNodeList dest = this.SelectNodes(xpath))
            {
                // When the path already matches nodes, every matching attribute is updated and
                // nothing is created.
                if (dest.Count > 0)
                {
                    foreach(xmlNode n in dest)
                    {
                        xmlAttribute a = n as xmlAttribute;
                        if (a != null)
                            a.SetValue(value);
                    }
                    return;
                }
                xmlElement node = this;
                // Otherwise the steps are walked, creating plain elements that are missing; a
                // missing step with a predicate leaves node null, and the method returns without
                // writing.
                foreach (String step in xpath.Split('/'))
                {
                    if (node == null)
                        return;
                    if (step.StartsWith("@", StringComparison.Ordinal))
                        node.SetAttribute(step.Substring(1), value);
                    else
                    {
                        xmlElement n = node.SelectElement(step);
                        if (n == null && step.IndexOf('[') < 0 && step.IndexOf(']') < 0)
                            n = node.ForceElement(step);
                        node = n;
                    }
                }
            }
        }

        public void UpdateFrom(xmlElement new_el, bool recurse)
        {
			if (new_el == null)
				return;
            // Only attributes that are missing or empty here are filled from new_el; existing
            // values win.
            foreach (xmlAttribute attr in new_el.Attributes)
            {
                String name = attr.Name;
                if (String.IsNullOrEmpty(GetAttribute(name)))
                    SetAttribute(name, attr.Value);
            }
            if (!recurse)
                return;
            // When recursing, the whole inner content is replaced by new_el's InnerXml rather than
            // merged.
            InnerXml = new_el.InnerXml;
        }

        public void UpdateFrom(String xml, bool recursive)
        {
            if (this.IsNull)
                return;
            // The text is parsed into a temporary document that is disposed after its root has
            // been copied; text that fails to load changes nothing.
            using (var doc = new xmlDocument())
            {
                if (!doc.LoadXML(xml))
                    return;
                UpdateFrom(doc.Root, recursive);
            }
        }

        public void Join(xmlElement src, bool replace_attrs)
        {
			if (this.IsNull)
				return;
			// Attributes in this list are left as they are; all others are concatenated, so an
			// attribute "ab" joined with "cd" becomes "abcd".
			var excludes = new List<string>{"oid", "cid", "bid", "cnm", "update", "Owner", "Author", "user", "version", "size", "date"};
            foreach (xmlAttribute attr in src.Attributes)
            {
                String attr_name = attr.Name;
                if(excludes.Contains(attr_name))
                    continue;
                String prev = GetAttribute(attr_name);
                SetAttribute(attr_name, prev + attr.Value);
            }
            // Source child elements are then appended through AppendList.
            this.AppendList(src.ChildElements);
        }
        
        public void JoinByName(xmlElement src)
        {
            if (this.IsNull)
                return;
            // Fills only attributes that are empty here, then recurses into children matched by
            // the same rules.
            foreach (xmlAttribute attr in src.Attributes)
            {
                if (GetAttribute(attr.Name).Length > 0)
                    continue;
                SetAttribute(attr.Name, attr.Value);
            }
            // Named children are matched on element name plus Name attribute; a missing match is
            // created, and the source child is merged into it recursively.
            foreach (xmlElement child in src.SelectNodes("*[@Name and @Name != '']"))
            {
                String name = child.GetAttribute("Name");
                var el = SelectSingleNode("qualenix:select(" + child.Name + ", 'Name', '" + name + "', '')") as xmlElement;
                if (el == null)
                {
                    el = this.CreateChildElement(child.Name);
                    if (el == null)
                        continue;
                }
                el.JoinByName(child);
            }
            // Unnamed children are matched on element name alone through SelectElement; a missing
            // match is created.
            foreach (xmlElement child in src.SelectNodes("*[not(@Name) or @Name = '']"))
            {
                xmlElement element = SelectElement(child.Name);
                if (element == null)
                {
                    element = CreateChildElement(child.Name);
                    if (element == null)
                        continue;
                }
                element.JoinByName(child);
            }
        }

		public Object GetObject(String attr_name, Type type)
		{
			String strVal = GetAttribute(attr_name);
			// Unlike the Parse helpers, these branches use the current culture and no comma swap;
			// a failed parse gives the type's default, and types not listed get the raw string.
			if (type != typeof(String))
			{
				if (type.IsEnum)
					return Utils.GetEnumValue(strVal, type);
				if (type == typeof(DateTime))
				{
                    DateTime date;
                    DateTime.TryParse(strVal, out date);
					return date;
				}
				if(type == typeof(Boolean))
				{
                    Boolean bval;
                    Boolean.TryParse(strVal, out bval);
					return bval;
				}
				if (type == typeof(float))
                {
                    float flt;
                    float.TryParse(strVal, out flt);
					return flt;                    
				}
                if (type == typeof(decimal))
                {
                    decimal dec;
                    Decimal.TryParse(strVal, out dec);
                    return dec;
                }
				if (type == typeof(int))
                {
                    int val;
                    int.TryParse(strVal, out val);
                    return val;	
				}    	
			}
			return strVal;
		}

        /// <summary>
        /// Padded with spaces so the lowercased name, wrapped in spaces, matches whole words only:
        /// "Name" becomes " name " and is found, while "nam" is not.
        /// </summary>
        private static readonly String LOCKED_NAMES = " name oid cid classid pack ontimer public start byuser date update ";

        internal void RemoveExists(xmlElement root)
        {
            if (IsNull || root == null || root.IsNull)
                return;

            // Own children are grouped by Hash128 so any child whose hash also appears under root
            // is removed along with its duplicates.
            Dictionary<Int128, List<xmlElement>> remove = new Dictionary<Int128, List<xmlElement>>();

            foreach (xmlElement node in this.ChildElements)
            {
                if (node == null)
                    continue;
                if (!remove.ContainsKey(node.Hash128))
                    remove.Add(node.Hash128, new List<xmlElement>());
                remove[node.Hash128].Add(node);
            }

            foreach (xmlElement child in root.ChildElements)
            {
                if (child == null || !remove.ContainsKey(child.Hash128))
                    continue;
                foreach (xmlElement el in remove[child.Hash128])
                    el.Remove();
                // The key is dropped after removal so a second root child with the same hash finds
                // nothing more to remove.
                remove.Remove(child.Hash128);
            }

            foreach (xmlElement child in this.ChildElements)
            {
                String name = child.Name;
                String key = child.GetAttribute("Name");
                // Children with a Name attribute are compared recursively to root's child of the
                // same element name and Name.
                if (key.Length > 0)
                {
                    xmlElement el = root.SelectElement(name + "[@Name='" + key + "']");
                    child.RemoveExists(el);
                    continue;
                }
                foreach (xmlElement my_node in this.SelectNodes(name))
                {
                    if (my_node == null)
                        continue;
                    foreach (xmlElement ex_node in root.SelectNodes(name))
                    {
                        if (ex_node == null)
                            continue;
                        // Unnamed children are paired with root children of the same element name
                        // whose attribute of that same name holds the same value, and each pair
                        // recurses.
                        if (my_node.GetAttribute(name) != ex_node.GetAttribute(name))
                            continue;
                        my_node.RemoveExists(ex_node);
                    }
                }
            }

            var attrs = new Dictionary<String, xmlAttribute>();
            foreach (xmlAttribute attr in this.Attributes)
            {
                String name = attr.Name;
                // Skips locked names, duplicates and any attribute that shares its name with a
                // child element; the rest can be removed when root holds the same value.
                if (attrs.ContainsKey(name) || LOCKED_NAMES.Contains(" " + name.ToLower() + " ") || this.SelectNodes(name).Count > 0)
                    continue;
                attrs.Add(name, attr);
            }

            foreach (xmlAttribute attr in root.Attributes)
            {
                String name = attr.Name;
                if (!attrs.ContainsKey(name) || attrs[name].Value != attr.Value)
                    continue;
                attrs[name].Remove();
                attrs.Remove(name);
            }

            // An element that still has children is kept; otherwise it is removed when no
            // attributes are left.
            if (this.ChildElements.Count > 0)
                return;

            if (Attributes.Count == 0) 
            { 
                Remove(); 
                return; 
            }

            if (Attributes.Count == 1)
            {
                // With one attribute left, the loop ends with that attribute's name, and the
                // element is removed when root holds the same value for it.
                String attr_name = "Name";
                foreach (xmlNode node in Attributes)
                    if ((node as xmlAttribute).Name != attr_name)
                        attr_name = (node as xmlAttribute).Name;
                if (attr_name.Length > 0 && root.GetAttribute(attr_name) == GetAttribute(attr_name))
                    Remove();
            }

        }

        internal void Refresh()
        {
            try
            {
                if (this.IsNull || String.IsNullOrEmpty(this.Path))
                    return;

                IntPtr doc = GetDocumentIntPtr();
                // Selects the node again from the document through the cached Path; on success the
                // old native handle is released and replaced.
                IntPtr node = _SelectElement(doc, doc, this.Path);

                if (node != IntPtr.Zero)
                {
                    try
                    {
                        if (_node != IntPtr.Zero)
                            _Release(doc, _node);
                    }
                    catch { }
                    // If the node can no longer be found, the element disposes itself; all
                    // exceptions in this method are swallowed.
                    _node = node;
                }
                else Dispose(true);

            }
            catch { }
        }

        public void LoadFrom(xmlElement src)
        {
            if (src == null)
                return;

            // The scope object is disposed when the block ends, whether or not an exception is
            // thrown.
            using (new qualenix.UpdateObject(this.OwnerDocument))
            {
                // Attributes are replaced entirely by the source's attributes, not merged.
                this.Attributes.RemoveAll();
                foreach (xmlNode attr in src.Attributes)
                    this.SetAttribute(attr.Name, attr.Value);

                // Source children are queued per element name in document order so existing
                // children of that name can be paired with them by position.
                var new_child = new Dictionary<string, Queue<xmlElement>>();
                foreach (xmlElement src_child in src.ChildElements)
                {
                    string name = src_child.Name;
                    if (!new_child.ContainsKey(name))
                        new_child.Add(name, new Queue<xmlElement>());
                    new_child[name].Enqueue(src_child);
                }

                // Each existing child takes the attributes of the next queued source child with
                // the same name; its own children are left unchanged, and children with no
                // counterpart are kept.
                foreach (xmlElement child in this.ChildElements)
                {
                    var name = child.Name;
                    if (!new_child.ContainsKey(name) || new_child[name].Count == 0)
	                    continue;
                    
                    var src_child = new_child[name].Dequeue();
                    
                    child.Attributes.RemoveAll();
                    foreach (xmlNode attr in src_child.Attributes)
                        child.SetAttribute(attr.Name, attr.Value);
                }

                // Source children left unpaired are appended: if this has two "item" children and
                // src has three, the first two are updated and the third is appended.
                foreach (var names in new_child.Values)
                    foreach (var node in names)
                        this.AppendChild(node);

            }
        }

        internal string getFullID()
        {
            var id = string.Empty;
            // Walks up through the element ancestors, prepending each one: an element c under b
            // under a gives "/a:/b:/c:".
            for (xmlElement el = this; el != null; el = el.ParentNode as xmlElement)
                id = '/' + el.Name + ':' + id;
            return id;
        }

        /// <summary>
        /// Picks the first attribute present among _id, id, cid, link and _link, compiled once and
        /// shared by all instances.
        /// </summary>
        static XQueryCompiled ex_id = XQueryCompiled.CreateForSelect("string((@_id, @id, @cid, @link, @_link)[1])");

        public string extractId()
        {
            var id = XQuery(ex_id);
            // Keeps at most the last 15 characters, so a 20-character id loses its first 5.
            return (id.Length < 15) ? id : id.Substring(id.Length - 15);
        }

        static Dictionary<string, XQueryCompiled> sys_map = new Dictionary<string, XQueryCompiled>();

        public string getSystemAttribute(string p)
        {
			XQueryCompiled xp; 
			// Compiled queries are cached per distinct argument in a static map shared by all
			// elements.
			if (!sys_map.TryGetValue(p, out xp))
			{
				var str = new StringBuilder("string(");
				// "_Owner" becomes string(@_owner); "Owner" becomes string((@_owner,@Owner)[1]),
				// which prefers the underscore form when it is present.
				if(p.StartsWith("_", StringComparison.Ordinal))
				{
					str.Append('@');
					str.Append(p.ToLower());
				}
				else
				{
					str.Append("(@_");
					str.Append(p.ToLower());
					str.Append(",@");
					str.Append(p);
					str.Append(")[1]");
				}
				str.Append(')');
				xp = XQueryCompiled.CreateForSelect(str.ToString());
				sys_map.Add(p, xp);
			}
			return XQuery(xp);
        }
        #endregion
    }
}
