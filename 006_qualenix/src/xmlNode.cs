/*
 * Wraps one node of a native XML parser and exposes navigation, XPath/XQuery selection, editing
 * and serialization on it. Each instance holds a native node pointer and its owning xmlDocument,
 * and every call passes both pointers to an exported native function. Node pointers coming back
 * from the native side go through CastNode, which picks a concrete wrapper by the node type the
 * parser reports. Serialized text arrives as a native buffer that PtrToString reads and releases,
 * while names, values and errors are read straight from character pointers. Dispose gives back the
 * native reference once and detaches the document, after which IsNull is true and the guarded
 * members return empty, zero or null.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;

namespace qualenix
{
	/// <summary>
	/// Класс-обертка для XML.Node
	/// </summary>
	public class xmlNode : CriticalFinalizerObject, IDisposable, IComparable
	{
        #region DLL Wrappers

        // Основные операции с элементом и узлом (часть из них в xmlNode)
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_add", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void _AddRef(IntPtr doc, IntPtr node);
        /// <summary>
        /// Counterpart of XMLNode_add: the copy constructor takes a reference with _AddRef and
        /// Dispose(bool) hands one back here. CastNode also calls it for a selection that returned
        /// the document node itself.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_release", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void _Release(IntPtr doc, IntPtr node);
        /// <summary>
        /// Returns a native buffer handle rather than characters; every caller passes it to
        /// PtrToString, which reads the text through StringBuffer and then releases the buffer.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xml", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _XML(IntPtr doc, IntPtr node);
        /// <summary>
        /// Gives the serialized size without building the text, so XMLSize needs no buffer and no
        /// release.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xml_size", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.Int64 _XML_Size(IntPtr doc, IntPtr node);
        /// <summary>
        /// Same buffer contract as _XML; count is the indent that GetXML passes through unchanged.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xml_indent", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _XML_INDENT(IntPtr doc, IntPtr node, int count);
        /// <summary>
        /// The query text is marshalled as a UTF-16 string, and the result is a buffer handle read
        /// by PtrToString.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xquery", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _XQuery(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string xquery);
        /// <summary>
        /// Takes the native pointer exposed by XQueryCompiled.XQueryPtr instead of query text;
        /// callers keep the compiled object alive until the call returns.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xquery_compiled", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _XQueryCompiled(IntPtr doc, IntPtr node, IntPtr xq_compiled);
        /// <summary>
        /// Overloads the C# name _XQuery with an extra timeout argument, but it binds to a separate
        /// native entry point.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xquery_timeout", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _XQuery(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string xquery, uint timeout);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xquery_compiled_timeout", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _XQueryCompiled(IntPtr doc, IntPtr node, IntPtr xq_compiled, uint timeout);
        /// <summary>
        /// The returned int is cast directly to NodeTypes by Type and CastNode, so its numbers must
        /// match that enum.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_type", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int _Type(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_parent", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _Parent(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_selectSingleNode", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _SelectSingleNode(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string xpath);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_selectSingleNode_compiled", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _SelectSingleNodeCompiled(IntPtr doc, IntPtr node, IntPtr xq_compiled);
        /// <summary>
        /// The returned list handle is wrapped in xmlNodeList together with the owner document.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_selectNodes", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _SelectNodes(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string xpath);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_selectNodes_compiled", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _SelectNodesCompiled(IntPtr doc, IntPtr node, IntPtr xq_compiled);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_childs", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _Childs(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_childs_elements", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _ChildsElements(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_append_child", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _AppendChild(IntPtr doc, IntPtr node, IntPtr child);
        /// <summary>
        /// Expects an array of node pointers ended by IntPtr.Zero; AppendList allocates one extra
        /// slot for that terminator.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_append_list_2", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _AppendList32(IntPtr doc, IntPtr node, IntPtr[] child_list);
        /// <summary>
        /// Same zero-terminated pointer array as _AppendList32; UpdateChildObjects ignores the
        /// returned pointer.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_update_child_objects_2", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _UpdateChildObjects(IntPtr doc, IntPtr node, IntPtr[] child_list);        

        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xml_hash", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern ulong _XML_hash(IntPtr doc, IntPtr node);
        /// <summary>
        /// Writes the two 64-bit halves through raw pointers, so Hash128 passes the addresses of
        /// its Int128 fields inside an unsafe block.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_xml_hash_128", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void _XML_hash_128(IntPtr doc, IntPtr node, ulong* high, ulong* low);

        /// <summary>
        /// type is a NodeTypes value cast to int; CreateChildElement passes null for value.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_create_child", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _CreateChild(IntPtr doc, IntPtr node, int type, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value);
        /// <summary>
        /// Erase disposes the wrapper only when this returns true.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_erase_2", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool _Erase(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_remove_nodes", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool _RemoveNodes(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string xpath);
        /// <summary>
        /// Returns a plain UTF-16 pointer that Error reads with Marshal.PtrToStringUni; it is not
        /// handed to StringBuffer for release.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_error", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _Error(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_name", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _GetName(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_set_name", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool _SetName(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_value", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _GetValue(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_set_value", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool _SetValue(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string value);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_cdata", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _GetCDATA(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_set_cdata", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool _SetCDATA(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string value);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_insert_after", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _InsertAfter(IntPtr doc, IntPtr node, IntPtr new_node, IntPtr ref_node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_insert_before", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _InsertBefore(IntPtr doc, IntPtr node, IntPtr new_node, IntPtr ref_node);
        /// <summary>
        /// Unlike _InsertAfter there is no separate new-node argument: only the calling node and
        /// the reference node are passed.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_insert_after_2", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _InsertAfter2(IntPtr doc, IntPtr node, IntPtr ref_node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_insert_before_2", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _InsertBefore2(IntPtr doc, IntPtr node, IntPtr ref_node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_next_sibling", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _NextSibling(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_previous_sibling", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _PreviousSibling(IntPtr doc, IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_replace_child", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _ReplaceChild(IntPtr doc, IntPtr node, IntPtr new_node, IntPtr old_node);
        /// <summary>
        /// Needs only the node pointer, with no document pointer, unlike every other node call
        /// here.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_getID_2", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.UInt64 _GetID(IntPtr node);
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_clone_node", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _CloneNode(IntPtr doc, IntPtr node);
        /// <summary>
        /// Used by SelectElement(string); the result pointer still goes through CastNode and is
        /// kept only if it is an element.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_select_element", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr _SelectElement(IntPtr doc, IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] string simple_xpath);
        /// <summary>
        /// Index returns -1 for a null wrapper without making this call.
        /// </summary>
        [DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_index", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.Int64 _NodeIndex(IntPtr doc, IntPtr node);

        #endregion

        #region Define

        /// <summary>
        /// Fixed byte count reported to the GC for each wrapper built from a live pointer; added in
        /// the pointer constructor and removed again in Dispose(bool).
        /// </summary>
        protected const Int64 MEMORY_PRESSURE = 1000;

        #endregion // Define

        #region Data Member

        /// <summary>
        /// Cache behind Path; the base getter fills it from Name on first read, and it is protected
        /// so derived types can store a different path.
        /// </summary>
        protected volatile string _path;
        /// <summary>
        /// Null means "inherit": Key then asks the parent node.
        /// </summary>
        private volatile string _key;
        private volatile string _name;
        private volatile string _value;
        private volatile string _cdata;
        /// <summary>
        /// Compiled "string(...)" query built by the XName setter; disposed when XName is set to
        /// null or empty, or in Dispose().
        /// </summary>
        private XQueryCompiled _xname_compaler;
        /// <summary>
        /// Owner document; Dispose(bool) sets it to null, which on its own makes IsNull true.
        /// </summary>
        private volatile xmlDocument _document;

        /// <summary> Указатель XMLNode* на узел в парсере. </summary>
        protected internal volatile IntPtr _node = IntPtr.Zero;
        /// <summary>
        /// The base implementation yields only the node's own name, not a route from the root. The
        /// volatile field is read once into tmp so the null test and the return see the same value.
        /// </summary>
        public virtual string Path
        {
            get
            {
                string tmp = _path;
                return tmp ?? (_path = Name);
            }
        }
        /// <summary>
        /// Looks the element up again from the owner document by Path and returns a new wrapper.
        /// With the base Path this is a lookup by the node's name, starting at the document.
        /// </summary>
        public virtual xmlElement FreshNode
        {
            get 
            {
                if(this.IsNull)
                    return null;

                return OwnerDocument.SelectElement(Path);
            }
        }
        /// <summary>
        /// Walks up through ParentNode until it reaches a node with an explicitly set key, creating
        /// a new parent wrapper at each level. It returns null when no ancestor has a key, and
        /// setting null restores inheritance.
        /// </summary>
        public virtual string Key { 
            get 
            {
                if(_key == null && ParentNode != null)
                    return ParentNode.Key;
				return _key;
			} 
			set { _key = value; } 
		}
		/// <summary>
		/// Inherits the same way as Key: the first compiled XName found on this node or an ancestor
		/// wins.
		/// </summary>
		protected internal XQueryCompiled XNameCompaler
		{
			get
			{
                if (_xname_compaler == null && ParentNode != null)
					return ParentNode.XNameCompaler;
				return _xname_compaler;
			}
		}
		public virtual string XName 
        { 
			set 
            {
                if (string.IsNullOrEmpty(value))
				{
					if (_xname_compaler != null)
						_xname_compaler.Dispose();
					_xname_compaler = null;
					return;
				}
				_xname_compaler = XQueryCompiled.CreateForSelect("string("+value+")");
			} 
		}

        /// <summary> Для данного узла вычисляет его уникальный ID. Уникальность вычисленного ID с ростом размера документа становится относительной. </summary>
        public UInt64 ID 
        {
            // A null wrapper reports ID 0.
            get
            {
                if (IsNull)
                    return 0;
                // Zero also means "not computed yet", so a native ID of zero is requested again on
                // every read.
                if (_id == 0)
                    _id = _GetID(_node);
                return _id;
            }
        }
        private ulong _id ;

        /// <summary>Признак того, что корень документа текущего элемента - объектный документ (OBJECT, STATIC или DETAILS)</summary>
        public bool IsObjectDoc
        {
            // Any exception, including the explicit one thrown for a missing root, is swallowed
            // and gives false. The root tag is compared case-sensitively against the three names.
            get
            {
                try
                {
                    if (this.IsNull)
                        return false;
                    if (this.OwnerDocument.Root == null)
                        throw new Exception("OwnerDocument.Root == null");
                    switch (this.OwnerDocument.Root.Name)
                    {
                        case "OBJECT":
                        case "STATIC":
                        case "DETAILS":
                            return true;
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// True after this wrapper's Dispose (pointer zeroed, document cleared), and also when the
        /// owner document has been disposed even though this wrapper never was.
        /// </summary>
        public virtual bool IsNull
        {
            get 
            {
                return _node == IntPtr.Zero || _document == null || _document.IsDisposed;
            }
        }

        /// <summary>
        /// Makes the same native call as OuterXml; both include the node's own tags.
        /// </summary>
        public string XML
        {
            get 
            {
                if (this.IsNull)
                    return string.Empty;
                return PtrToString(_XML(GetDocumentIntPtr(), _node));
            }
        }
        /// <summary>
        /// Returns the serialized size as reported natively, with 0 for a null wrapper.
        /// </summary>
        public Int64 XMLSize
        {
            get
            {
                if (this.IsNull)
                    return 0;
                return _XML_Size(GetDocumentIntPtr(), _node);
            }
        }
        public string OuterXml
        {
            get
            {
                if (this.IsNull)
                    return string.Empty;
                return PtrToString(_XML(GetDocumentIntPtr(), _node));
            }
        }
		/// <summary>
		/// The getter joins the OuterXml of each child in order. The setter parses new content and
		/// swaps it for the current children.
		/// </summary>
		public virtual string InnerXml
        {
            get 
            {
                if (this.IsNull)
                    return string.Empty;
                StringBuilder xml = new StringBuilder();
                foreach (xmlNode child in ChildNodes)
                {
                    xml.Append(child.OuterXml);
                }
                return xml.ToString();
            }
            set
            {
                // Wraps the fragment in a dummy <X> root so text or several top-level nodes parse
                // as one document; for example "a<b/>" becomes "<X>a<b/></X>".
                StringBuilder body = new StringBuilder("<X>");
                body.Append(value);
                body.Append("</X>");

                using (xmlDocument tmp_doc = new xmlDocument())
                {
                    // If parsing fails or yields no root, the method returns before anything is
                    // removed, so the existing children stay intact.
                    if (!tmp_doc.LoadXML(body.ToString()))
                        return;
                    if (tmp_doc.Root == null)
                        return;
                    // Removes every child node, then appends the parsed children of the temporary
                    // root. This happens inside the using block, while tmp_doc and the native
                    // pointers in its list are still alive.
                    this.RemoveNodes("node()");
                    this.AppendList(tmp_doc.Root.ChildNodes);
                }
            }
        }

        /// <summary>Возвращает тип узла.</summary>
        public xmlNode.NodeTypes Type
        {
            // A null wrapper reports node_unknown instead of calling native code.
            get 
            {
                if (this.IsNull)
                    return xmlNode.NodeTypes.node_unknown;
                else
                    return (xmlNode.NodeTypes)_Type(GetDocumentIntPtr(), _node);
            }
        }

        /// <summary>Возвращает узел - родитель этого или null.</summary>
        public xmlNode ParentNode
        {
            // Any failure in the native call or in CastNode gives null, which is the same result
            // as having no parent.
            get
            {
                try
                {
                    if (this.IsNull)
                        return null;

                    IntPtr doc = GetDocumentIntPtr();
                    IntPtr node = _Parent(doc, _node);
                    return CastNode(node);
                }
                catch
                {
                    return null;
                }
            }
        }
		/// <summary>
		/// Becomes null after Dispose.
		/// </summary>
		public virtual xmlDocument OwnerDocument 
		{ 
			get { return _document; } 
		}

        /// <summary>Возвращает список дочерних узлов этого.</summary>
        public xmlNodeList ChildNodes
        {
            // Returns the shared xmlNodeList.Empty when the wrapper is null, when the native list
            // handle is zero, or when a call throws.
            get
            {
                try
                {
                    if (this.IsNull)
                        return xmlNodeList.Empty;

                    IntPtr node_list = _Childs(GetDocumentIntPtr(), _node);
                    if (node_list == IntPtr.Zero)
                        return xmlNodeList.Empty;
                    return new xmlNodeList(node_list, OwnerDocument);
                }
                catch
                {
                    return xmlNodeList.Empty;
                }
            }
        }

        /// <summary>Возвращает список дочерних элементов - только элементы.</summary>
        public xmlNodeList ChildElements
        {
            // Same as ChildNodes, but the native call returns element children only, so text,
            // CDATA and other node kinds are left out.
            get
            {
                try
                {
                    if (this.IsNull)
                        return xmlNodeList.Empty;

                    IntPtr doc = this.GetDocumentIntPtr();
                    IntPtr node_list = _ChildsElements(doc, _node);
                    if (node_list == IntPtr.Zero)
                        return xmlNodeList.Empty;
                    return new xmlNodeList(node_list, OwnerDocument);
                }
                catch
                {
                    return xmlNodeList.Empty;
                }
            }
        }

        /// <summary>
        /// Возвращает ошибку последней операции с GHAPI документом.
        /// </summary>
        public string Error
        {
            // Returns an empty string for a null wrapper, a zero pointer or any exception, so
            // callers cannot tell "no error" apart from "could not ask".
            get
            {
                try
                {
                    if (this.IsNull)
                        return string.Empty;
                    IntPtr doc = GetDocumentIntPtr();
                    IntPtr ptr = _Error(doc, this._node);
                    if (ptr == IntPtr.Zero)
                        return string.Empty;
                    return Marshal.PtrToStringUni(ptr);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Возвращает тэг узла.
        /// </summary>
        public string Name
        {
            // The first read caches the native name; later reads return the cache. A disposed
            // wrapper caches an empty string for good, and a rename made through another wrapper
            // is not seen by this one.
            get
            {
                if (_name == null)
                {
                    if (this.IsDisposed)
                    {
                        _name = string.Empty;
                    }
                    else
                    {
                        IntPtr doc = GetDocumentIntPtr();
                        IntPtr ptr = _GetName(doc, _node);
                        if (ptr == IntPtr.Zero)
                            _name = string.Empty;
                        else
                            _name = Marshal.PtrToStringUni(ptr);
                    }
                }
                return _name;
            }
            set
            {
                // The getter runs first, so an unread name is fetched before comparing; an
                // unchanged value makes no native call.
                if (this.IsNull || this.Name == value)
                    return;
                IntPtr doc = GetDocumentIntPtr();
                // On native failure the cache is cleared rather than left at the old value, so the
                // next read fetches the name again.
                _name = _SetName(doc, _node, value) ? value : null;
            }
        }

        /// <summary>
        /// Значение - между открывающим и закрывающим тэгом.
        /// </summary>
        public virtual string Value
        {
            // Cached like Name, except that a null wrapper caches an empty string that a later
            // non-null state would not replace.
            get
            {
                if (_value == null)
                {
                    if (this.IsNull)
                    {
                        _value = string.Empty;
                    }
                    else
                    {
                        IntPtr doc = GetDocumentIntPtr();
                        IntPtr ptr = _GetValue(doc, _node);
                        if (ptr == IntPtr.Zero)
                            _value = string.Empty;
                        else
                            _value = Marshal.PtrToStringUni(ptr);
                    }
                }
                return _value;
            }
            set
            {
                if (this.IsNull || this.Value == value)
                    return;
                IntPtr doc = GetDocumentIntPtr();
                // The cache keeps the new value only when the native setter reports success;
                // otherwise it is cleared so the next read asks natively.
                _value = _SetValue(doc, _node,value) ? value : null;
            }
        }

        /// <summary>
        /// Значение содержимого узла
        /// </summary>
        public string CDATA
        {
            // Same lazy cache pattern as Value, backed by the native CDATA getter.
            get
            {
                if (_cdata == null)
                {
                    if (this.IsNull)
                    {
                        _cdata = string.Empty;
                    }
                    else
                    {
                        IntPtr doc = GetDocumentIntPtr();
                        IntPtr ptr = _GetCDATA(doc, _node);
                        if (ptr == IntPtr.Zero)
                            _cdata = string.Empty;
                        else
                            _cdata = Marshal.PtrToStringUni(ptr);
                    }
                }
                return _cdata;
            }
            set
            {
                if (this.IsNull || this.CDATA == value)
                    return;
                IntPtr doc = GetDocumentIntPtr();
                // The cache follows the result of the native setter, as in Value.
                _cdata = _SetCDATA(doc, _node,value) ? value : null;
            }
        }

        /// <summary>
        /// Возвращает следующий одинаковый с данным узел или если его нет - null
        /// </summary>
        public xmlNode NextSibling 
        { 
            // A zero pointer from the native side becomes null in CastNode, which is how the end
            // of the sibling chain is reported.
            get 
            {
                if (this.IsNull)
                    return null;

                IntPtr doc = GetDocumentIntPtr();
                IntPtr node = _NextSibling(doc, _node);
                return CastNode(node);
            } 
        }

        /// <summary>
        /// Возвращает предыдущий одинакавый с данным узел или если его нет - null
        /// </summary>
        public xmlNode PreviousSibling 
        {
            get 
            {
                if (this.IsNull)
                    return null;

                IntPtr doc = GetDocumentIntPtr();
                IntPtr node = _PreviousSibling(doc, _node);
                return CastNode(node);
            } 
        }


        /// <summary>
        /// Возвращает хеш узла (но не потомков)
        /// </summary>
        /// <returns>=0 если хэш не был вычислен</returns>
        public ulong Hash
        {
            // Covers this node only, not its descendants; returns 0 for a null wrapper or any
            // exception.
            get
            {
                try
                {
                    if (IsNull)
                        return 0;
                    return _XML_hash(GetDocumentIntPtr(), _node);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Has the native call write straight into the _hi and _lo fields of a local Int128;
        /// returns Zero for a null wrapper or any exception.
        /// </summary>
        public SoftFluent.Int128 Hash128
        {
            get
            {
                unsafe
                {
                    try
                    {
                        if (this.IsNull)
                            return SoftFluent.Int128.Zero;
                        SoftFluent.Int128 node_hash = SoftFluent.Int128.Zero;
                        _XML_hash_128(this.GetDocumentIntPtr(), this._node, &node_hash._hi, &node_hash._lo);
                        return node_hash;
                    }
                    catch
                    {
                        return SoftFluent.Int128.Zero;
                    }
                }
            }
        }
        /// <summary>
        /// Simply IsNull, so it is also true when only the owner document has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return IsNull; }
        }

        #endregion // Data Member

        #region Constructor

        /// <summary>
        /// Конструктор из ИЗВЕСТНОГО (существующего) узла в парсере.
        /// </summary>
        public xmlNode(IntPtr node, xmlDocument document)
        {
            // The pointer is adopted without _AddRef; Dispose later calls _Release on it.
            _node = node;
            _document = document;
            if (!this.IsNull)
            {
                // Pressure is added only for a live pointer and document, and Dispose(bool)
                // removes the same amount.
                System.GC.AddMemoryPressure(xmlNode.MEMORY_PRESSURE);
            }
        }
        /// <summary>
        /// Конструктор для копий.
        /// </summary>
        public xmlNode(xmlNode toCopy)
        {
            // Takes its own native reference, so the copy and the original can each be disposed on
            // their own; a null source gives an empty wrapper.
            if (!toCopy.IsNull)
            {
                _node = toCopy._node;
                _document = toCopy._document;
                _AddRef(GetDocumentIntPtr(), _node);
            }
        }

        /// <summary>
        /// The finalizer path releases the native node but leaves the compiled XName query alone,
        /// since only the public Dispose() touches it.
        /// </summary>
        ~xmlNode()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Возвращает для данного узла дочерний элемент (только элемент), 
        /// который найден с помощью XPath или null, если такового не существует либо xpath не валиден.
        /// </summary>
        /// <param name="xq">Простой выбор </param>
        public xmlElement SelectElement(XQueryCompiled xq)
        {
            // Delegates to SelectSingleNode and keeps the result only if it is an xmlElement; a
            // null query or any exception gives null.
            try
            {
                if (this.IsDisposed || xq == null)
                    return null;
                return this.SelectSingleNode(xq) as xmlElement;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the native simple-path selector rather than full XPath; results that are not
        /// elements are dropped and null is returned.
        /// </summary>
        public xmlElement SelectElement(string xpath)
        {
            try
            {
                if (this.IsDisposed || string.IsNullOrEmpty(xpath))
                    return null;
                IntPtr doc = GetDocumentIntPtr();
                IntPtr node = _SelectElement(doc, _node, xpath);
                xmlNode result = CastNode(node);
                if (result == null)
                    return null;
                var res = result as xmlElement;
                if (res == null)
                    return null;
                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null wrapper equals only a null object, not another null wrapper. Otherwise equal
        /// pointers match at once; failing that, equal IDs also count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this.IsNull)
                return (obj == null);

            var me = this;
            if (obj == null)
            {
                return false;
            }
            var _obj = obj as xmlNode;
            if (_obj == null || _obj.IsNull)
            {
                return false;
            }
            if (me._node == _obj._node)
                return true;
            if (this.ID == _obj.ID)
                return true;
            return false;
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Virtual hook over Erase, so derived wrappers can add their own removal steps.
        /// </summary>
        public virtual bool Remove()
        {
            return Erase();
        }

        /// <summary>
        /// Takes over the buffer handle: the using block copies the text into a managed string,
        /// then releases the native buffer before returning. A zero handle gives an empty string.
        /// </summary>
        protected static string PtrToString(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return string.Empty;
            using (StringBuffer str_buf = new StringBuffer(ptr))
            {
                return str_buf.String;
            }
        }

        /// <summary>
        /// Same as OuterXml but serialized with the given indent count.
        /// </summary>
        public string GetXML(int indent)
        {
            if(this.IsNull)
                return string.Empty;
            return PtrToString(_XML_INDENT(this.GetDocumentIntPtr(), this._node, indent));
        }

        /// <summary>
        /// Возвращает КОНКРЕТНУЮ реализацию класса-обертки
        /// по указателю на ядерный объект-обертку
        /// </summary>
        internal xmlNode CastNode(IntPtr node)
        {
            // Asks the parser for the node's type and returns a matching wrapper; a zero pointer
            // or any exception gives null.
            try
            {
                if (node == IntPtr.Zero)
                    return null;
                IntPtr doc = GetDocumentIntPtr();           

                NodeTypes type = (NodeTypes)_Type(doc, node);
                switch (type)
                {
                    // When a selection yields the document node, the extra native reference is
                    // released and the existing owner-document wrapper is returned, so no second
                    // document wrapper is created.
                    case NodeTypes.node_document:
                        //Это значит что xpath выбор вернул корень.
                        try
                        {
                            _Release(doc, node);
                        }
                        catch
                        { }
                        return OwnerDocument;
                    case NodeTypes.node_element:
                        // Elements and attributes come from the document's own factory methods,
                        // text and CDATA get new wrappers, and every other type goes through
                        // GetNode.
                        return OwnerDocument.GetElement(node);
                    case NodeTypes.node_data:
                        return new xmlText(node, OwnerDocument);
                    case NodeTypes.node_cdata:
                        return new xmlCDATA(node, OwnerDocument);
                    case NodeTypes.node_attribute:
                        return OwnerDocument.GetAttribute(node);
                    default:
                        return OwnerDocument.GetNode(node);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Evaluated with this node as the context; a null wrapper gives an empty string without
        /// calling native code.
        /// </summary>
        public string XQuery(string xquery)
        {
            if (this.IsNull)
                return string.Empty;
            return PtrToString(_XQuery(this.GetDocumentIntPtr(), this._node, xquery));
        }
        /// <summary>
        /// GC.KeepAlive keeps the compiled query from being finalized while the native call still
        /// uses its pointer.
        /// </summary>
        public string XQuery(XQueryCompiled xq_compiled)
        {
            if (this.IsNull || xq_compiled == null || !xq_compiled.IsValidate())
                return string.Empty;

            IntPtr result = _XQueryCompiled(this.GetDocumentIntPtr(), this._node, xq_compiled.XQueryPtr);
            GC.KeepAlive(xq_compiled);
            return PtrToString(result);
        }
        /// <summary>
        /// Like XQuery(string), with timeout_seconds passed straight to the native call.
        /// </summary>
        public string XQuery(string xquery, uint timeout_seconds)
        {
            if (this.IsNull)
                return string.Empty;
            return PtrToString(_XQuery(this.GetDocumentIntPtr(), this._node, xquery, timeout_seconds));
        }
        /// <summary>
        /// Compiled form with a timeout; it has the same validity check and KeepAlive as the
        /// version without one.
        /// </summary>
        public string XQuery(XQueryCompiled xq_compiled, uint timeout_seconds)
        {
            if (this.IsNull || xq_compiled == null || !xq_compiled.IsValidate())
                return string.Empty;

            IntPtr result = _XQueryCompiled(this.GetDocumentIntPtr(), this._node, xq_compiled.XQueryPtr, timeout_seconds);
            GC.KeepAlive(xq_compiled);
            return PtrToString(result);
        }

        /// <summary>
        /// Finds or creates each step of a slash-separated path, one level per recursive call. For
        /// "a/b", child "a" is selected or created, then ForceElement("b") runs on it. A trailing
        /// slash such as "a/" ends in ForceElement(""), which returns null.
        /// </summary>
        public xmlElement ForceElement(string name)
        {
            if (this.IsNull)
                return null;
            if (string.IsNullOrEmpty(name))
                return null;

            xmlElement test;
            if (name.IndexOf('/') < 0)
            {
                // Without a slash, the whole name is one step: it is selected and created only if
                // missing.
                test = this.SelectElement(name);
                if (test == null)
                {
                    test = this.CreateChildElement(name);
                }
            }
            else
            {
                string child_name = name.Substring(0, name.IndexOf('/'));
                test = this.SelectElement(child_name);
                if (test == null)
                {
                    test = this.CreateChildElement(child_name);
                }
                if (test != null)
                    return test.ForceElement(name.Substring(name.IndexOf('/') + 1));
            }
            return test;
        }

        /// <summary>
        /// Full XPath from this node; the first match is wrapped by CastNode, and an empty path or
        /// any exception gives null.
        /// </summary>
        public xmlNode SelectSingleNode(string xpath)
        {
            try
            {
                if (this.IsNull || string.IsNullOrEmpty(xpath))
                    return null;
                IntPtr doc = GetDocumentIntPtr();
                IntPtr node = _SelectSingleNode(doc, _node, xpath);
                return CastNode(node);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Compiled form; the query object is kept alive across the native call.
        /// </summary>
        public xmlNode SelectSingleNode(XQueryCompiled xq_compiled)
        {
            try
            {
                if (this.IsNull || xq_compiled == null || !xq_compiled.IsValidate())
                    return null;
                IntPtr doc = GetDocumentIntPtr();
                IntPtr node = _SelectSingleNodeCompiled(doc, _node, xq_compiled.XQueryPtr);
                GC.KeepAlive(xq_compiled);
                return CastNode(node);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike ChildNodes, the native handle goes to xmlNodeList without a zero check; only an
        /// exception falls back to Empty.
        /// </summary>
        public xmlNodeList SelectNodes(string xpath)
        {
            try
            {
                if (this.IsNull || string.IsNullOrEmpty(xpath))
                    return xmlNodeList.Empty;
                return new xmlNodeList(_SelectNodes(GetDocumentIntPtr(), _node, xpath), OwnerDocument);
            }
            catch
            {
                return xmlNodeList.Empty;
            }
        }

        /// <summary>
        /// Compiled counterpart of SelectNodes(string), with the same KeepAlive on the query.
        /// </summary>
        public xmlNodeList SelectNodes(XQueryCompiled xq_compiled)
        {
            try
            {
                if (this.IsNull || xq_compiled == null || !xq_compiled.IsValidate())
                    return xmlNodeList.Empty;
                IntPtr handle = _SelectNodesCompiled(this.GetDocumentIntPtr(), this._node, xq_compiled.XQueryPtr);
                GC.KeepAlive(xq_compiled);
                return new xmlNodeList(handle, OwnerDocument);
            }
            catch
            {
                return xmlNodeList.Empty;
            }
        }

        /// <summary>
        /// Returns a wrapper for the pointer the native append gives back. KeepAlive stops child
        /// from being finalized, which would release its node, before the call finishes.
        /// </summary>
        public virtual xmlNode AppendChild(xmlNode child)
        {
            if (this.IsNull || child == null || child.IsNull)
                return null;
            IntPtr doc = GetDocumentIntPtr();
            IntPtr new_child = _AppendChild(doc, this._node, child._node);
            GC.KeepAlive(child);
            return CastNode(new_child);
        }

        /// <summary>
        /// The array has Count + 1 slots so a zero terminator always fits. Null children are
        /// skipped, so with three children where the second is null the array is [p0, p2, 0, 0].
        /// </summary>
        public xmlNodeList AppendList(xmlNodeList child_list)
        {
            if (this.IsNull || child_list == null || child_list.Count == 0)
                return xmlNodeList.Empty;
            IntPtr[] ptr_list = new IntPtr[child_list.Count + 1];
            int counter = 0;
            foreach (xmlNode child in child_list)
            {
                if (!child.IsNull)
                    ptr_list[counter++] = child._node;
            }
            ptr_list[counter] = IntPtr.Zero;
            IntPtr new_list = _AppendList32(this.GetDocumentIntPtr(), this._node, ptr_list);
            GC.KeepAlive(child_list);
            return new xmlNodeList(new_list, OwnerDocument);
        }

        /// <summary>
        /// Builds the same zero-terminated array as AppendList; the native result is discarded.
        /// </summary>
        public virtual void UpdateChildObjects(xmlNodeList child_list)
        {
            if (this.IsNull || child_list == null || child_list.Count == 0)
                return;
            IntPtr[] ptr_list = new IntPtr[child_list.Count + 1];
            int counter = 0;
            foreach (xmlNode child in child_list)
            {
                if (!child.IsNull)
                    ptr_list[counter++] = child._node;
            }
            ptr_list[counter] = IntPtr.Zero;
            _UpdateChildObjects(this.GetDocumentIntPtr(), this._node, ptr_list);
            GC.KeepAlive(child_list);
        }

        /// <summary>
        /// The enum is passed as its int value; the new node's pointer goes through CastNode.
        /// </summary>
        public xmlNode CreateChild(xmlNode.NodeTypes type, string name, string value)
        {
            if (this.IsNull)
                return null;
            IntPtr doc = this.GetDocumentIntPtr();
            IntPtr result = _CreateChild(doc, this._node, (int)type, name, value);
            return CastNode(result);
        }

        /// <summary>
        /// The cast throws if CastNode returns a wrapper that is not an xmlElement; a null result
        /// stays null.
        /// </summary>
        public xmlElement CreateChildElement(string name)
        {
            return (xmlElement)CreateChild(xmlNode.NodeTypes.node_element, name, null);
        }
        public xmlElement CreateElement(string name)
        {
            return CreateChildElement(name);
        }

        /// <summary>
        /// After a successful native erase this wrapper disposes itself and is null from then on;
        /// on failure it stays usable.
        /// </summary>
        public bool Erase()
        {
            if (this.IsNull)
                return false;
            if (!_Erase(this.GetDocumentIntPtr(), this._node))
                return false;
            this.Dispose();
            return true;
        }

        /// <summary>
        /// Removes every node the XPath matches, evaluated from this node; InnerXml uses "node()"
        /// to clear all children.
        /// </summary>
        public bool RemoveNodes(string xpath)
        {
            if (this.IsNull)
                return false;
            return _RemoveNodes(this.GetDocumentIntPtr(), this._node, xpath);
        }

        /// <summary>
        /// All three wrappers must be live; the native result is wrapped by CastNode.
        /// </summary>
        public virtual xmlNode ReplaceChild(xmlNode new_node, xmlNode old_node)
        {
            if (this.IsNull || new_node == null || new_node.IsNull || old_node == null || old_node.IsNull)
                return null;
            IntPtr doc = GetDocumentIntPtr();
            IntPtr ptr_node = _ReplaceChild(doc, this._node, new_node._node, old_node._node);
            GC.KeepAlive(new_node);
            GC.KeepAlive(old_node);
            return CastNode(ptr_node);
        }

        /// <summary>
        /// This node is passed as the parent, with new_node going before ref_node.
        /// </summary>
        public xmlNode InsertBefore(xmlNode new_node, xmlNode ref_node)
        {
            if (this.IsNull || new_node == null || new_node.IsNull || ref_node == null || ref_node.IsNull)
                return null;
            IntPtr doc = this.GetDocumentIntPtr();
            IntPtr result = _InsertBefore(doc, this._node, new_node._node, ref_node._node);
            GC.KeepAlive(new_node);
            GC.KeepAlive(ref_node);
            return CastNode(result);
        }

        public xmlNode InsertAfter(xmlNode new_node, xmlNode ref_node)
        {
            if (this.IsNull || new_node == null || new_node.IsNull || ref_node == null || ref_node.IsNull)
                return null;
            IntPtr doc = this.GetDocumentIntPtr();
            IntPtr result = _InsertAfter(doc, this._node, new_node._node, ref_node._node);
            GC.KeepAlive(new_node);
            GC.KeepAlive(ref_node);
            return CastNode(result);
        }
        /// <summary>
        /// Unlike the three-argument form, only this node and before_this go to the native call,
        /// with no separate parent.
        /// </summary>
        public xmlNode InsertBefore(xmlNode before_this)
        {
            if (this.IsNull || before_this == null || before_this.IsNull)
                return null;
            IntPtr doc = this.GetDocumentIntPtr();
            IntPtr result = _InsertBefore2(doc, this._node, before_this._node);
            GC.KeepAlive(before_this);
            return CastNode(result);
        }
        /// <summary>
        /// Mirror of InsertBefore(xmlNode), using the native insert-after entry point.
        /// </summary>
        public xmlNode InsertAfter(xmlNode after_this)
        {
            if (this.IsNull || after_this == null || after_this.IsNull)
                return null;
            IntPtr doc = this.GetDocumentIntPtr();
            IntPtr result = _InsertAfter2(doc, this._node, after_this._node);
            GC.KeepAlive(after_this);
            return CastNode(result);
        }

        /// <summary>
        /// The copy's pointer is wrapped by CastNode like any other returned node.
        /// </summary>
        public xmlNode CloneNode()
        {
            if (this.IsNull)
                return null;
            IntPtr doc = this.GetDocumentIntPtr();
            IntPtr result = _CloneNode(doc, this._node);
            return CastNode(result);
        }

        #endregion

        /// <summary>
        /// Gives zero once the wrapper is detached; virtual so a derived type can supply the
        /// pointer itself.
        /// </summary>
        protected virtual IntPtr GetDocumentIntPtr()
        {
            if (_document != null)
                return _document.GetDocumentIntPtr();
            else
                return IntPtr.Zero;
        }

        /// <summary>
        /// Returns -1 for a null wrapper, otherwise the native index.
        /// </summary>
        public long Index
        {
            get 
            {
                if (this.IsNull)
                    return -1;
                return _NodeIndex(GetDocumentIntPtr(), _node);
            }
        }        
        /// <summary>
        /// Disposes the compiled XName query first, then the native node reference.
        /// </summary>
        public void Dispose()
        {
            if (_xname_compaler != null)
            {
                _xname_compaler.Dispose();
                _xname_compaler = null;
            }
            Dispose(true);
        }
        /// <summary>
        /// Returns at once if the pointer is already zero, so a second call does nothing. _Release
        /// must run before _document is cleared, because GetDocumentIntPtr reads _document.
        /// </summary>
        protected virtual void Dispose(bool is_disposing)
        {
            if (_node == IntPtr.Zero)
                return;
            try
            {
                _Release(GetDocumentIntPtr(), _node);
            }
            catch
            { }
            _node = IntPtr.Zero;
            System.GC.RemoveMemoryPressure(xmlNode.MEMORY_PRESSURE);
            if (is_disposing)
                GC.SuppressFinalize(this);
            _document = null;
        }

		/// <summary>
		/// Lets callers write if (node): it is true only for a non-null reference whose wrapper is
		/// still live.
		/// </summary>
		public static implicit operator bool(xmlNode node)
        {
            return node != null && !node.IsNull;
        }

        /// <summary>
        /// The casts to object avoid re-entering this operator; two null references are equal, and
        /// everything else goes through Equals.
        /// </summary>
        public static bool operator ==(xmlNode item1, xmlNode item2)
        {
            if((object)item1 == null)
                return (object)item2 == null;
            if((object)item2 == null)
                return (object)item1 == null;
            return item1.Equals(item2);
        }

        /// <summary>
        /// Mirror of ==, negated.
        /// </summary>
        public static bool operator !=(xmlNode item1, xmlNode item2)
        {
            if((object)item1 == null)
                return (object)item2 != null;
            if((object)item2 == null)
                return (object)item1 != null;
            return !item1.Equals(item2);
        }

        /// <summary>
        /// Orders by ToString text; obj must be an xmlNode, or the cast throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.ToString().CompareTo(((xmlNode)obj).ToString());
        }

        /// <summary>
        /// Owns one native string buffer: it reports the buffer's allocated size to the GC while
        /// held and releases it on Dispose or in the finalizer.
        /// </summary>
        private sealed class StringBuffer : CriticalFinalizerObject, IDisposable
        {
            [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern void XMLBuffer_release(IntPtr buffer);
            [DllImport("fastxmlparser.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            private static extern IntPtr XMLBuffer_c_str(IntPtr buffer);
            [DllImport("fastxmlparser.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern int XMLBuffer_get_bytes_allocated(IntPtr buffer);
            public static implicit operator bool(StringBuffer strBuffer)
            {
                return strBuffer != null && !strBuffer.IsNull;
            }
            private volatile IntPtr _buffer;
            /// <summary>
            /// Remembers the size reported to the GC so Dispose can remove the same amount.
            /// </summary>
            private volatile int _bytes_allocated;

            public bool IsNull
            {
                get
                {
                    return _buffer == IntPtr.Zero;
                }
            }

            /// <summary>
            /// Copies the native characters into a managed string; the copy must happen before
            /// Dispose releases the buffer, as PtrToString does inside its using block.
            /// </summary>
            public string String
            {
                get
                {
                    if (this.IsNull)
                        return string.Empty;

                    IntPtr ptr = XMLBuffer_c_str(_buffer);
                    if (ptr == IntPtr.Zero)
                        return string.Empty;
                    return Marshal.PtrToStringUni(ptr);
                }
            }
            /// <summary>
            /// If the size query throws or returns 0, no memory pressure is added and none is
            /// removed later.
            /// </summary>
            public StringBuffer(IntPtr buffer)
            {
                _buffer = buffer;
                if (!this.IsNull)
                {
                    try
                    {
                        _bytes_allocated = XMLBuffer_get_bytes_allocated(buffer);
                    }
                    catch
                    { }
                    if (_bytes_allocated != 0)
                    {
                        GC.AddMemoryPressure(_bytes_allocated);
                    }
                }
            }
            ~StringBuffer()
            {
                this.Dispose(false);
            }
            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Runs once: the zeroed handle makes later calls return early, and the pressure is
            /// removed only if some was added.
            /// </summary>
            private void Dispose(bool is_desposing)
            {
                if (this.IsNull)
                    return;
                try
                {
                    XMLBuffer_release(_buffer);
                }
                catch
                { }
                _buffer = IntPtr.Zero;
                if (_bytes_allocated != 0)
                {
                    GC.RemoveMemoryPressure(_bytes_allocated);
                    _bytes_allocated = 0;
                }
                if (is_desposing)
                    GC.SuppressFinalize(this);
            }
        }

        public enum NodeEventType
        {
            /// <summary> A new node was inserted into this document. </summary>
            CREATE = 0,
            /// <summary> A node is being removed from the document - rollback may do a modification. </summary>
            DELETE = 1,
            /// <summary> A node changed its name. </summary>
            CHANGE_NAME = 2,
            /// <summary> A node changed its value. </summary>
            CHANGE_VALUE = 3,

            UPDATE = 4
        }
        /// <summary>
        /// Type and CastNode cast native ints straight to this enum and CreateChild casts back, so
        /// each number is the code used by the native calls.
        /// </summary>
        public enum NodeTypes
        {
            node_document = 0,
            node_element = 1,
            node_data = 2,
            node_cdata = 3,
            node_comment = 4,
            node_declaration = 5,
            node_doctype = 6,
            node_pi = 7,
            node_attribute = 8,
            node_unknown = 9
        }

	}
}
