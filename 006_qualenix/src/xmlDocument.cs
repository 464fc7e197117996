/*
 * Wraps a native XML document handle from fastxmlparser.dll and turns change notifications raised
 * by the native side into .NET events. The constructor creates the native document, registers
 * three callback delegates with it and attaches the shared connection profile. Load, append, join
 * and save calls forward to the native library and report success as a bool. Each native callback
 * first updates the cached root, then is dropped while the update counter is above zero; otherwise
 * it is posted to a shared Windows Forms synchronization context, so subscribers run on that
 * context's thread and not on the caller's. Dispose unregisters the callbacks natively before
 * releasing the managed delegates.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace qualenix
{
	/// <summary>
	/// XML-документ
	/// </summary>
	public sealed class xmlDocument : xmlNode, IUpdatable
	{
		#region types
		/// <summary>
		/// Типы аллокаторов памяти
		/// BOOST_POOL_ALLOCATOR - boost::pool_allocator
		/// MALOC_ALLOCATOR - стандартный аллокатор
		/// </summary>
		public enum AllocatorType { BOOST_POOL_ALLOCATOR = 0, MALOC_ALLOCATOR = 1, DEFAULT_ALLOCATOR = 1, qualenixAlloc = 2 }
		/// <summary>
		/// Событие модификации атрибута
		/// </summary>
		public delegate void AttributeChanged(xmlNode.NodeEventType type, xmlDocument doc, xmlAttribute attr);

		/// <summary>
		/// Событие модификации узла
		/// </summary>
		public delegate void NodeChanged(xmlNode.NodeEventType type, xmlDocument doc, xmlNode node);

		/// <summary>
		/// Событие модификации документа
		/// </summary>
		public delegate void DocumentChanged(DocumentEventType type, xmlDocument doc);

		/// <summary>
		/// Событие изменения документа
		/// </summary>
		public delegate void XMLChanged(xmlDocument doc);

		/// <summary>
		/// типы событий модификации документа
		/// </summary>
		public enum DocumentEventType
		{
			/// <summary>
			/// Values are numbered from 0 in this order, and _OnDocumentChanged casts the native
			/// int straight to this enum, so inserting or reordering members changes which event a
			/// given number means.
			/// </summary>
			LOAD = 0,
			ERROR_LOAD,
			LOADXML,
			ERROR_LOADXML,
			APPEND,
			ERROR_APPEND,
			APPENDXML,
			ERROR_APPENDXML,
			JOIN,
			ERROR_JOIN,
			JOINXML,
			ERROR_JOINXML,
			XQUERY_UPDATE,
			DISPOSE,
		}

		#endregion

		#region events

		/// <summary>
		/// Cобытие модификации аттрибута
		/// </summary>
		public event AttributeChanged OnAttributeChanged;

		/// <summary>
		/// Событие модификации узла
		/// </summary>
		public event NodeChanged OnNodeChanged;

		/// <summary>
		/// Событие модификации документа
		/// </summary>
		public event DocumentChanged OnDocumentChanged;

		/// <summary>
		/// Событие изменения XML
		/// </summary>
		public event XMLChanged OnXMLChanged;

		#endregion

		#region constructor and destructor
		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="xml"></param>

		public xmlDocument(string xml) : this() { this.LoadXML(xml); }

		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="allocator_type"> </param>

		public xmlDocument(AllocatorType allocator_type) : base(IntPtr.Zero, null)
		{
			// On failure _node stays zero, IsNull becomes true, and the rest of setup is skipped,
			// leaving a document whose public methods return false or null.
			this._node = _Create((int)allocator_type);
			if (!this.IsNull)
			{
				GC.AddMemoryPressure(MEMORY_PRESSURE);

				// The delegates are kept in fields so they stay reachable for as long as native
				// code holds pointers to them; Dispose clears the native registrations before
				// dropping these fields.
				this._OnAttributeChanged_CALLBACK += new OnAttributeChanged_CALLBACK(_OnAttributeChanged);
				this._OnNodeChanged_CALLBACK += new OnNodeChanged_CALLBACK(_OnNodeChanged);
				this._OnDocumentChanged_CALLBACK += new OnDocumentChanged_CALLBACK(_OnDocumentChanged);

				_SetOnAttributeChanged(this._node, _OnAttributeChanged_CALLBACK);
				_SetOnNodeChanged(this._node, _OnNodeChanged_CALLBACK);
				_SetOnDocumentChanged(this._node, _OnDocumentChanged_CALLBACK);
				// Attaches the shared connection profile; SetConnection does nothing and returns
				// false if that pointer is zero.
				this.SetConnection(xmlCommon.ConnectionPtr);
			}
		}

		/// <summary>
		/// конструктор
		/// </summary>

		public xmlDocument() : this(AllocatorType.MALOC_ALLOCATOR)
		{
		}

		/// <summary>
		/// конструктор копирования
		/// </summary>
		/// <param name="toCopy"> </param>

		public xmlDocument(xmlDocument toCopy) : base(toCopy)
		{
			// This copy's handlers are combined into the source's callback fields, and the
			// source's OnXMLChanged is forwarded through OwnerDocumentOnXMLChanged; _source is
			// kept so Dispose can detach all four again.
			toCopy._OnAttributeChanged_CALLBACK += new OnAttributeChanged_CALLBACK(_OnAttributeChanged);
			toCopy._OnNodeChanged_CALLBACK += new OnNodeChanged_CALLBACK(_OnNodeChanged);
			toCopy._OnDocumentChanged_CALLBACK += new OnDocumentChanged_CALLBACK(_OnDocumentChanged);
			toCopy.OnXMLChanged += new XMLChanged(OwnerDocumentOnXMLChanged);
			this._source = toCopy;
		}

		/// <summary>
		/// Re-raises the source document's XML change as this copy's own OnXMLChanged, posted again
		/// through the UI context.
		/// </summary>
		private void OwnerDocumentOnXMLChanged(xmlDocument doc)
		{
			this.fireOnXMLChanged();
		}


		~xmlDocument()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// деструктор
		/// </summary>

		protected override void Dispose(bool is_disposing)
		{
			// The source is detached before the IsNull check, so a copy is unsubscribed even when
			// it has no native node of its own.
			if (this._source != null)
			{
				this._source._OnAttributeChanged_CALLBACK -= new OnAttributeChanged_CALLBACK(_OnAttributeChanged);
				this._source._OnNodeChanged_CALLBACK -= new OnNodeChanged_CALLBACK(_OnNodeChanged);
				this._source._OnDocumentChanged_CALLBACK -= new OnDocumentChanged_CALLBACK(_OnDocumentChanged);
				this._source.OnXMLChanged -= new XMLChanged(OwnerDocumentOnXMLChanged);
				this._source = null;
			}

			if (this.IsNull)
				return;

			// Subscribers are cleared first, so callbacks already posted to the UI context find
			// null events and do nothing when they run.
			this.OnAttributeChanged = null;
			this.OnNodeChanged = null;
			this.OnDocumentChanged = null;
			this.OnXMLChanged = null;

			// Native callbacks are unregistered before the managed delegates are released below,
			// so the native side no longer holds pointers to delegates that could be collected.
			_SetOnAttributeChanged(this._node, null);
			_SetOnNodeChanged(this._node, null);
			_SetOnDocumentChanged(this._node, null);

			// Detaches the connection profile from the native document before the base class
			// releases the node.
			_SetProfile(this._node, IntPtr.Zero);

			if (this._OnAttributeChanged_CALLBACK != null)
			{
				this._OnAttributeChanged_CALLBACK -= new OnAttributeChanged_CALLBACK(_OnAttributeChanged);
				this._OnAttributeChanged_CALLBACK = null;
			}
			if (this._OnNodeChanged_CALLBACK != null)
			{
				this._OnNodeChanged_CALLBACK -= new OnNodeChanged_CALLBACK(_OnNodeChanged);
				this._OnNodeChanged_CALLBACK = null;
			}
			if (this._OnDocumentChanged_CALLBACK != null)
			{
				this._OnDocumentChanged_CALLBACK -= new OnDocumentChanged_CALLBACK(_OnDocumentChanged);
				this._OnDocumentChanged_CALLBACK = null;
			}
			base.Dispose(is_disposing);
		}

		#endregion

		#region public

		/// <summary>
		/// удаляет узлы, помеченные признаком "mark-to-remove"
		/// </summary>

		public void applyRemove()
		{
			// A zero handle or a document without a root element is a silent no-op.
			if (this.IsNull || this.Root == null) return;
			
			// The XPath starts with // and so matches elements at any depth that carry a
			// mark-to-remove attribute, whatever its value.
			this.Root.SelectNodes("//*[@mark-to-remove]").RemoveAll();
		}

		/// <summary>
		/// A document is its own native document handle, so the base class receives _node
		/// unchanged.
		/// </summary>
		protected override IntPtr GetDocumentIntPtr() { return _node; }

		/// <summary>
		/// увеличивает счетчик обновлений на 1
		/// </summary>

		[Obsolete("Используйте using (UpdateObject)", true)]
		public void BeginUpdate() { System.Threading.Interlocked.Increment(ref upd_level); }

		/// <summary>
		/// уменьшает счетчик обновлений на 1
		/// </summary>

		[Obsolete("Используйте using (UpdateObject)", true)]
		public void EndUpdate()
		{
			// With error-level Obsolete these methods cannot be called from compiled code, but
			// they show the protocol: only the decrement that brings the counter back to zero runs
			// RunEvent, which raises one OnXMLChanged for the whole batch.
			System.Threading.Interlocked.Decrement(ref upd_level);
			if (this.Counter > 0) return;
			this.RunEvent();
		}

		[Obsolete("Используйте using (UpdateObject)", true)]
		public void EndUpdate(bool fire_event)
		{
			// fire_event is ignored; this behaves exactly like EndUpdate().
			this.EndUpdate();
		}

		/// <summary>
		/// Производит загрузку из файла
		/// </summary>
		/// <param name="file">имя файла</param>

		public bool Load(string file)
		{
			// Returns false for a document whose native creation failed; otherwise the native
			// library decides success.
			if (this.IsNull) { return false; }
			return _Load(this._node, file);
		}

		/// <summary>
		/// Производит загрузку из строки, содержащей XML
		/// </summary>
		/// <param name="xml">XML</param>

		public bool LoadXML(string xml)
		{
			// A null or empty string returns false without touching the native document.
			if (string.IsNullOrEmpty(xml)) { return false; }
			return _LoadXML(this._node, xml);
		}

		/// <summary>
		/// Добавляет информацию из файла
		/// </summary>
		/// <param name="file">имя XML-файла</param>

		public bool Append(string file)
		{
			if (this.IsNull) { return false; }
			return _Append(this._node, file);
		}

		/// <summary>
		/// Добавляет информацию из строки, содержащей XML
		/// </summary>
		/// <param name="xml">XML</param>

		public bool AppendXML(string xml)
		{
			if (this.IsNull) { return false; }
			return _AppendXML(this._node, xml);
		}

		/// <summary>
		/// Присоединяет информацию из файла
		/// </summary>
		/// <param name="file">имя XML-файла</param>

		public bool Join(string file)
		{
			if (this.IsNull) { return false; }
			return _Join(this._node, file);
		}

		/// <summary>
		/// Присоединяет информацию из строки, содержащей XML
		/// </summary>
		/// <param name="xml">XML</param>

		public bool JoinXML(string xml)
		{
			if (this.IsNull) { return false; }
			return _JoinXML(this._node, xml);
		}

		/// <summary>
		/// Сохраняет документ в файл
		/// </summary>
		/// <param name="file">имя файла</param>

		public bool Save(string file)
		{
			// Any exception from the native save, such as a marshaling failure, is reported as
			// false.
			try
			{
				if (this.IsNull) { return false; }
				return _Save(this._node, file);
			}
			catch { return false; }
		}

		/// <summary>
		/// Сохраняет документ в бинарный файл
		/// </summary>
		/// <param name="file">имя файла</param>

		public bool SaveBinary(string file)
		{
			try
			{
				if (this.IsNull) { return false; }
				return _SaveBinary(this._node, file);
			}
			catch { return false; }
		}

		/// <summary>
		/// Сохраняет документ в поток
		/// </summary>
		/// <param name="stream">поток, в котором необходимо сохранить документ</param>

		public bool Save(Stream stream)
		{
			// The whole document is first serialized into one string, then written in one call;
			// this method always returns true, and exceptions from the stream are not caught.
			string XML = this.XML;
			// The document is written as UTF-8 without a byte order mark.
			System.Text.Encoding utf8 = new UTF8Encoding(false);
			byte[] bytes = utf8.GetBytes(XML);
			stream.Write(bytes, 0, bytes.Length);

			return true;
		}

		public override xmlNode ReplaceChild(xmlNode new_node, xmlNode old_node)
		{
			// The base result is returned only when it is an xmlElement; any other node type gives
			// null.
			return base.ReplaceChild(new_node, old_node) as xmlElement;
		}
		/// <summary>
		/// устанавливает профиль соединения, используемый для запросов
		/// </summary>
		/// <param name="connection_profile"> профиль соединения</param>

		public bool SetConnection(IntPtr connection_profile)
		{
			if (this.IsNull) { return false; }
			// A zero profile is rejected, so the current native profile is never replaced with
			// zero here; only Dispose clears it.
			if (connection_profile == IntPtr.Zero) { return false; }
			_SetProfile(this._node, connection_profile);
			return true;
		}

		/// <summary>
		/// Raises OnXMLChanged only when no update is open and someone is subscribed; the handler
		/// itself runs later, on the UI context.
		/// </summary>
		public void RunEvent()
		{
			if (this.Counter > 0) return;
			if (this.OnXMLChanged != null)
				fireOnXMLChanged();

		}

		#endregion

		#region public properties
		/// <summary>
		/// For a document, the inner XML is the full serialized XML.
		/// </summary>
		public override string InnerXml { get { return XML; } }

		public override bool IsNull { get { return _node == IntPtr.Zero; } }

		public override xmlDocument OwnerDocument { get { return this; } }

		/// <summary>
		/// Update nesting depth; the native callback handlers drop notifications while it is above
		/// zero.
		/// </summary>
		public int Counter { get { return upd_level; } }

		public bool UseValidate { get { return _use_validate; } set { _use_validate = value; } }

		/// <summary>
		/// Write-only alias for DocContext that turns null into an empty string.
		/// </summary>
		public string XQueryContextItem { set { this.DocContext = value ?? string.Empty; } }

		public bool IsLockEvents { get { return upd_level != 0; } }

		/// <summary>
		/// Caches the root wrapper through a weak reference: if the cached wrapper has been
		/// collected, for example, the native root is read again and a new wrapper is cached
		/// together with its ID.
		/// </summary>
		public xmlElement Root
		{
			get
			{
				if (this.IsNull)
					return null;

				xmlElement root = null;
				if (_root.IsAlive)
					root = _root.Target;

				if (root == null)
				{
					// Clearing first resets the stored ID, so a collected wrapper cannot leave a
					// stale ID for _OnNodeChanged to match.
					_root.Clear();

					IntPtr root_ptr = _Root(_node);
					// A document with no root element gives null, and nothing is cached.
					if (root_ptr == IntPtr.Zero)
						return null;

					root = GetElement(root_ptr) as xmlElement;
					if (root != null)
						_root.Target = root;
				}

				return root;
			}
		}

		public xmlElement DocumentElement { get { return Root; } }

		public string DocContext
		{
			get
			{
				if (IsNull) return string.Empty;

				// A zero pointer from native code means no context and maps to an empty string;
				// otherwise the memory is read as a null-terminated UTF-16 string.
				IntPtr ptr = _GetDocContext(_node);

				if (ptr == IntPtr.Zero)
					return string.Empty;

				return Marshal.PtrToStringUni(ptr);
			}
			set
			{
				_SetDocContext(_node, value);
			}
		}

		public string StructXML
		{
			get
			{
				if (IsNull)
					return string.Empty;

				return PtrToString(_GetStructXML(_node));
			}
		}

		#endregion

		#region private fields
		/// <summary>
		/// Shared by all documents and created when the type is first initialized; every posted
		/// event is queued to this context, so handlers run asynchronously on its thread in posting
		/// order.
		/// </summary>
		private static System.Windows.Forms.WindowsFormsSynchronizationContext uiContext = new System.Windows.Forms.WindowsFormsSynchronizationContext();
		/// <summary>
		/// These structs bundle the arguments of one event into the single state object that
		/// SynchronizationContext.Post accepts.
		/// </summary>
		private struct OnAttributeChangedInfo
		{
			public xmlNode.NodeEventType type;
			public xmlAttribute attr;
			public xmlDocument doc;
		}

		private struct OnNodeChangedInfo
		{
			public xmlNode.NodeEventType type;
			public xmlNode node;
			public xmlDocument doc;
		}

		private struct OnDocumentChangedInfo
		{
			public DocumentEventType type;
			public xmlDocument doc;
		}

		private delegate void OnAttributeChanged_CALLBACK(int event_type, IntPtr attr, IntPtr node);

		private delegate void OnNodeChanged_CALLBACK(int event_type, IntPtr node);

		private delegate void OnDocumentChanged_CALLBACK(int event_type);

		private OnAttributeChanged_CALLBACK _OnAttributeChanged_CALLBACK;
		private OnNodeChanged_CALLBACK _OnNodeChanged_CALLBACK;
		private OnDocumentChanged_CALLBACK _OnDocumentChanged_CALLBACK;

		/// <summary>
		/// volatile because native callbacks may read it from another thread while BeginUpdate and
		/// EndUpdate change it through Interlocked.
		/// </summary>
		private volatile int upd_level = 0;
		private bool _use_validate = false;

		private RootStorage _root = new RootStorage();

		private xmlDocument _source;

		#endregion

		#region internal

		/// <summary>
		/// Holds the root wrapper weakly together with its ID; the ID remains after the wrapper is
		/// collected, so a native delete of that node can still be matched and the cache cleared.
		/// </summary>
		private class RootStorage
		{
			private WeakReference _root;
			private ulong _root_id;

			public bool IsAlive
			{
				get
				{
					if (_root == null)
						return false;

					return _root.IsAlive;
				}
			}
			public xmlElement Target
			{
				get
				{
					if (_root == null)
						return null;
					return _root.Target as xmlElement;
				}
				set
				{
					// Assigning null or a wrapper with a zero handle clears the cache instead of
					// storing it.
					if (value != null && !value.IsNull)
					{
						_root = new WeakReference(value);
						_root_id = value.ID;
					}
					else Clear();
				}
			}

			public void Clear()
			{
				_root = null;
				_root_id = 0;
			}

			public ulong ID { get { return _root_id; } }
		}

		/// <summary>
		/// Unlike the other two factories, this one does not check for a zero node pointer; Root
		/// checks for zero before calling it.
		/// </summary>
		internal xmlNode GetElement(IntPtr node)
		{
			if (this.IsNull) { return null; }
			return new xmlElement(node, this);
		}

		internal xmlNode GetAttribute(IntPtr node)
		{
			if (this.IsNull || node == IntPtr.Zero) { return null; }
			return new xmlAttribute(node, this);
		}

		internal xmlNode GetNode(IntPtr node)
		{
			if (this.IsNull || node == IntPtr.Zero) { return null; }
			return new xmlNode(node, this);
		}

		private void fireOnXMLChanged()
		{
			// The document is passed as state, and subscribers are checked when the posted
			// delegate runs, so handlers removed after posting are not called.
			uiContext.Post(state =>
			{
				if (this.OnXMLChanged != null) OnXMLChanged((xmlDocument)state);
			}, this);
		}

		private void fireOnAttributeChanged(NodeEventType type, xmlAttribute attr)
		{
			OnAttributeChangedInfo info;
			info.type = type;
			info.attr = attr;
			info.doc = this;
			uiContext.Post(param =>
			{
				OnAttributeChangedInfo v = (OnAttributeChangedInfo)param;
				if (this.OnAttributeChanged != null) OnAttributeChanged(v.type, v.doc, v.attr);
			}, info);
		}

		private void fireOnNodeChanged(NodeEventType type, xmlNode node)
		{
			OnNodeChangedInfo info;
			info.type = type;
			info.node = node;
			info.doc = this;
			uiContext.Post(param =>
			{
				OnNodeChangedInfo v = (OnNodeChangedInfo)param;
				if (this.OnNodeChanged != null) OnNodeChanged(v.type, v.doc, v.node);
			}, info);
		}

		private void fireOnDocumentChanged(DocumentEventType type)
		{
			OnDocumentChangedInfo info;
			info.type = type;
			info.doc = this;
			uiContext.Post(param =>
			{
				OnDocumentChangedInfo v = (OnDocumentChangedInfo)param;
				if (this.OnDocumentChanged != null) OnDocumentChanged(v.type, v.doc);
			}, info);
		}

		/// <summary>
		/// Native callback: attribute changes are ignored while an update is open; a managed
		/// attribute wrapper is built only when someone listens to OnAttributeChanged.
		/// </summary>
		private void _OnAttributeChanged(int event_type, IntPtr internal_attr, IntPtr internal_node)
		{
			if (this.Counter > 0) return;

			// 	NodeEventType type, xmlDocument doc, xmlAttribute attr
			if (this.OnAttributeChanged != null)
			{
				// The native pair is turned into a new native attribute handle; if that handle is
				// zero, GetAttribute gives null and subscribers receive a null attribute.
				IntPtr n = _CreateAttribute(internal_attr, internal_node);
				xmlAttribute attr = (xmlAttribute)this.GetAttribute(n);

				fireOnAttributeChanged((NodeEventType)event_type, attr);

			}
			// 	XMLChanged(xmlDocument doc);
			if (this.OnXMLChanged != null)
			{
				fireOnXMLChanged();
			}
		}


		private void _OnNodeChanged(int event_type, IntPtr internal_node)
		{
			// Runs before the counter check, so the root cache stays correct during updates too.
			// Example: if the cached root has ID X and a DELETE arrives for node X, the cache is
			// cleared and the next Root read asks the native side again.
			if (event_type == (int)xmlNode.NodeEventType.DELETE
				&& (long)internal_node == (long)_root.ID)
				_root.Clear();

			if (this.Counter > 0) return;

			// 	NodeChanged(NodeEventType type, xmlDocument doc, xmlNode node);
			if (this.OnNodeChanged != null)
			{
				IntPtr n = _CreateNode(internal_node);
				// Wraps the new native handle through the base class's CastNode before posting it.
				xmlNode node = CastNode(n);

				fireOnNodeChanged((NodeEventType)event_type, node);
			}
			// 	XMLChanged(xmlDocument doc);
			if (this.OnXMLChanged != null)
			{
				fireOnXMLChanged();
			}
		}

		private void _OnDocumentChanged(int event_type)
		{
			// Any document-level event, load, append, join or dispose alike, may replace the root,
			// so the cache is always cleared before the counter check.
			_root.Clear();

			if (this.Counter > 0) return;

			// 	XMLChanged(xmlDocument doc);
			if (this.OnXMLChanged != null)
			{
				// OnXMLChanged is posted before OnDocumentChanged, so subscribers to both receive
				// them in that order.
				fireOnXMLChanged();
			}

			// 	DocumentChanged(DocumentEventType type, xmlDocument doc);
			if (this.OnDocumentChanged != null)
			{
				fireOnDocumentChanged((DocumentEventType)event_type);
			}
		}
		#endregion

		#region dll imports

		/// <summary>
		/// All imports use cdecl and take the native document handle first; strings are passed as
		/// UTF-16 pointers.
		/// </summary>
		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_create", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Create();

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_create_2", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Create(int allocator_type);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_root", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _Root(IntPtr doc);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_load", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _Load(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string File);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_loadXML", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _LoadXML(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string XML);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_append", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _Append(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string File);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_appendXML", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _AppendXML(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string XML);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_join", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _Join(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string File);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_joinXML", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _JoinXML(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string XML);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_save", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _Save(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string File);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_save_binary", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _SaveBinary(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string File);

		/// <summary>
		/// Each call returns a new native handle for the given node or attribute, which the
		/// callback handlers wrap in managed objects.
		/// </summary>
		[DllImport("fastxmlparser.dll", EntryPoint = "XMLNode_create", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _CreateNode(IntPtr node);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLAttribute_create", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _CreateAttribute(IntPtr attr, IntPtr node);

		/// <summary>
		/// The native side keeps the delegate's function pointer; passing null unregisters it,
		/// which Dispose does.
		/// </summary>
		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_setOnAttributeChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _SetOnAttributeChanged(IntPtr doc, OnAttributeChanged_CALLBACK func);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_setOnNodeChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _SetOnNodeChanged(IntPtr doc, OnNodeChanged_CALLBACK func);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_setOnDocumentChanged", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _SetOnDocumentChanged(IntPtr doc, OnDocumentChanged_CALLBACK func);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_set_profile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool _SetProfile(IntPtr doc, IntPtr profile);

		/// <summary>
		/// Returns a pointer to UTF-16 text or zero; DocContext reads it with
		/// Marshal.PtrToStringUni.
		/// </summary>
		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_get_doc_context", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetDocContext(IntPtr doc);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_set_doc_context", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern void _SetDocContext(IntPtr doc, [MarshalAs(UnmanagedType.LPWStr)] string context);

		[DllImport("fastxmlparser.dll", EntryPoint = "XMLDocument_get_struct_xml", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr _GetStructXML(IntPtr doc);

		#endregion
	}
}
