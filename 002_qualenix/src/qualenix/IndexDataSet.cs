/*
 * Keeps a bindable list of XML elements in step with an index's XML document and describes its
 * columns to data-bound controls through ITypedList. Rows come from Elements, which holds the
 * children of the document root or, when Filter is set, the result of a search or XQuery.
 * DataReload clears and refills the list, while UpdateDataSet merges: it adds ids it has not seen
 * and drops ids that no longer match. Document events drive refreshes: node create and delete edit
 * the list directly, other changes restart a 20 ms timer that merges, and Reload waits 100 ms
 * before a full reload. BeginUpdate and EndUpdate bracket each batch, setting Lock and detaching
 * document handlers so the batch is not re-entered, and xmlElIdSet mirrors the ids in the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Wintellect.PowerCollections;

namespace qualenix
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class IndexDataSet :  BindingList<xmlElement>, ITypedList, IDisposable
	{
		#region Константы
		
		private const string XQ_GET_ATTRS_NAME = "string-join(for $a in distinct-values(subsequence(*,1,10)/@*/name()) return $a,'|')";
		private const string XPATH_SELECT_ALL = "*";
		private const string XPATH_SELECT_ALL_CHILDS = "/*/*";
		private const string EMPTY_DOCUMENT_XML  = "<X/>";
		private const string ATTR_OID_NAME = "oid";
		
		#endregion

		#region Переменные		
		
		/// <summary>
		/// Ids of the elements now in the list; it lets UpdateDataSet skip elements it already
		/// holds, and the add, remove and clear helpers change it together with the list.
		/// </summary>
		readonly Set<ulong> xmlElIdSet = new Set<ulong>();
		
		Timer timerReload;
		Timer timerUpdate;
        private string filter = string.Empty;
		private PropertyDescriptorCollection fieldList;
		private Index Index;
		private ItemList fields;
		private bool treeMode;
		public bool IsDisposed;
		
		#endregion

		#region Events

		public event SimpleEvent AfterUpdate;

		public event SimpleEvent BeforeUpdate;

		public event NodeEvent OnAddNew;

		#endregion
		
		#region	Свойства
		
		public Class PackContext { get; set; }
		
		public DataSet STATIC
		{
			get { return Index.Class.StaticObject.DataSet; }
		}
		
		public DataSet DETAILS
		{
			get { return Index.Base.DetailsObject.DataSet; }
		}
		
		public PropertyDescriptorCollection FieldList
		{
			get { return fieldList; }
			set { fieldList = value; }
		}

		public ItemList Fields
		{
			get
			{
				// Resolved once from the index class and cached; while Index.Class is null it
				// returns null and tries again on the next read.
				if (fields == null && Index.Class != null) { fields = Index.Class.Fields; }
				return fields;
			}
			set { fields = value; }
		}

		public string Filter
		{
			get { return filter; }
			set
			{
				// An equal value does nothing, and any change reloads the whole list at once
				// rather than through the timer.
				if (filter == value) { return; }
				filter = value;
				DataReload();
			}
		}

		public xmlDocument XmlDoc
		{
			get { return Index.XmlDoc; }
		}

		xmlNodeList Elements
		{
			get
			{
                // With a filter the rows are children of a detached copy built from the query
                // output; without one they are the children of the document's root element.
                xmlNodeList result;
                if (!string.IsNullOrEmpty(Filter))
                {
                    result = GetIndexDataRoot(Index, Filter).ChildElements;
                }
                else
                {
                    result = XmlDoc.SelectNodes("*/*");
                }
                return result;
			}
		}		

		Timer UpdateTimer
		{
			get
			{
				if (timerUpdate == null)
				{
					// The short interval lets a burst of document change events collapse into one
					// UpdateDataSet call.
					timerUpdate = new Timer { Interval = 20 };
					timerUpdate.Tick += OnTimerUpdateTick;
				}
				return timerUpdate;
			}
		}
		
		public bool Lock { get; set; }

	    public bool TreeMode
	    {
            // Tree mode is on when set explicitly or whenever the index is named "Tree".
            get { return treeMode || Index.Name == "Tree"; }
	        set { treeMode = value; }
	    }

	    #endregion
		
		#region Методы
		
		public IndexDataSet()
		{
		}
		
		/// <summary>
		/// Registers a use on the index and attaches document handlers; Dispose undoes both with
		/// RemoveUse and unsubscribing.
		/// </summary>
		public IndexDataSet(Index index)
		{
			Index = index;
			Index.AddUse();
			ResetXMLListeners();
		}

		~IndexDataSet()
		{
			Dispose(false);
		}
		
		public void Dispose()
		{
			Dispose(true);
		}		
		
		public void Dispose(bool is_disposing)
		{
			// A second Dispose, or the finalizer after an explicit Dispose, returns here and does
			// nothing.
			if (IsDisposed) { return; }
			IsDisposed = true;
			if (timerUpdate != null) { timerUpdate.Stop(); }
			if (Index != null)
			{
				// Handlers are detached before the index is released so the document stops calling
				// into this list.
				if (XmlDoc != null) { UnSubscribeFromDocumentEvents(XmlDoc); }
				Index.RemoveUse();
				Index.Dispose();
				Index = null;
			}
			ClearElements();
			if (FieldList != null) { FieldList.Clear(); }
			if (is_disposing) { GC.SuppressFinalize(this); }
		}
		
		public void Reload()
		{
			try
			{
				// Each call restarts the 100 ms timer, so several Reload calls within that time
				// lead to a single DataReload; exceptions are ignored.
				if (timerReload == null)
				{
					timerReload = new Timer { Interval = 100 };
					timerReload.Tick += OnTimerReloadTick;
				}
				timerReload.Stop();
				timerReload.Start();
			}
			catch { }
		}

		public void DataReload()
		{
			if (IsDisposed) { return; }
			try
			{
				// Lock makes document node events ignored during the refill, and new_item true
				// adds every element without the id check.
				Lock = true;
				BeginUpdate();
				ClearElements();
				foreach (xmlElement node in Elements) { AddElement(node, true); }
			}
			finally
			{
				Lock = false;
				EndUpdate(true);
			}
		}
		
		public void AddList(xmlNodeList list)
		{
			if (IsDisposed)	{ return; }
			try
			{
				BeginUpdate();
				// Appends to the current rows without clearing them and without checking for ids
				// already present.
				foreach (xmlElement node in list) { AddElement(node, true); }
			}
			finally
			{
				EndUpdate(true);
			}
		}        
		
		void BeginUpdate()
		{
			// Stops any pending merge first so the timer cannot fire in the middle of this batch.
			UpdateTimer.Stop();
			Lock = true;
			if (BeforeUpdate != null) { BeforeUpdate(); }
			// Detaching the handlers keeps document events raised during the batch from
			// re-entering the list.
			if (XmlDoc != null) { UnSubscribeFromDocumentEvents(XmlDoc); }
		}
		
		void EndUpdate(bool reset)
		{
			// Handlers come back before ResetBindings, which raises a Reset list change so bound
			// controls redraw; Lock is cleared last.
			ResetXMLListeners();
			if (reset) { lock (this) { ResetBindings(); } }
			if (AfterUpdate != null)
			{
				AfterUpdate();
				// Pumps the message queue so controls repaint after AfterUpdate handlers run.
				Application.DoEvents();
			}
			Lock = false;
		}
		
		void ResetXMLListeners()
		{
			if (XmlDoc != null)
			{
				// Unsubscribing first keeps each handler attached at most once, because removing a
				// delegate that was never added has no effect.
				UnSubscribeFromDocumentEvents(XmlDoc);
				SubscribeToDocumentEvents(XmlDoc);
			}
		}
		
		void SubscribeToDocumentEvents(xmlDocument document)
		{
			document.OnNodeChanged += document_OnNodeChanged;
			document.OnXMLChanged += OnDocumentXMLChanged;
			document.OnDocumentChanged += OnDocumentChanged;
		}
		
		void UnSubscribeFromDocumentEvents(xmlDocument document)
		{
			document.OnNodeChanged -= document_OnNodeChanged;
			document.OnXMLChanged -= OnDocumentXMLChanged;
			document.OnDocumentChanged -= OnDocumentChanged;
		}

		static xmlElement GetRootFromDoc(xmlDocument doc)
		{
			// Returns a clone so the element outlives the temporary document that the callers
			// dispose.
			return (doc.Root != null) ? (xmlElement)doc.Root.CloneNode() : null;
		}

        private static xmlElement GetIndexDataRoot(Index index, string filter)
		{
			using (var doc = new xmlDocument())
            {
                string xq;
                // A filter starting with "qualenix:select" is sent to XQuery as it stands.
                if (filter.StartsWith("qualenix:select"))
                {
                    xq = filter;
                }
                else if (filter.IndexOf('@') > -1)
                {
                    // An attribute reference makes the filter a condition on the children.
                    xq = XPATH_SELECT_ALL_CHILDS + "[" + filter + "]";
				}
				else if (filter.Contains(Environment.NewLine) || filter.IndexOf('\n') >= 0)
				{
                    // Lines are passed as one string literal with each single quote doubled, so
                    // the filter a'b on two lines becomes 'a''b' followed by the second line
                    // inside the call.
                    xq = "qualenix:select(/*/*, 'oid', '" + filter.Replace("'", "''") + "','\n')";
				}
				else
				{
					xq = null;
				}

                // A filter with no prefix, no @ and no line break falls back to the index's plain
                // text search.
                string xml = xq != null ? index.XQuery(xq) : index.Search(filter);

				// Wrapping in <x> lets output with several top-level elements, or none, still
				// parse as one document.
				doc.LoadXML("<x>" + xml + "</x>");
				return GetRootFromDoc(doc);
			}
		}

		private static xmlElement GetIndexDataRoot(Index index, XQueryCompiled xqСompiled)
		{
			using (var doc = new xmlDocument())
			{
				string xml = index.XQuery(xqСompiled.Text);
				doc.LoadXML(xml);
				return GetRootFromDoc(doc);
			}
		}

		static xmlElement GetObjectListDataRoot(ObjectList objectList) 
		{
			using (var doc = new xmlDocument())
			{
				string xml = objectList.Class.LoadObjectsXml(objectList);
				doc.LoadXML(xml);
				return GetRootFromDoc(doc);
			}
		}

		static xmlElement ConvertStringToXmlElement(string xml)
		{
			using (var doc = new xmlDocument())
			{
				doc.LoadXML(xml);
				return GetRootFromDoc(doc);
			}
		}

        private static ItemList GetFieldsFromAttributes(xmlElement root)
		{
			var fields = new ItemList();
            const char separator = '|';
            // The XQuery joins the distinct attribute names of the first ten children with '|', so
            // "id|name" yields two fields and an empty result yields none.
            foreach (var fieldName in root.XQuery(XQ_GET_ATTRS_NAME).Split(separator))
            {
                if (string.IsNullOrEmpty(fieldName)) { continue; }
				VirtualField field = new VirtualField(fieldName);
				fields.Add(field);
			}
			return fields;
		}

		private static ItemList GetFieldsFromMetaData(xmlElement root)
		{
			var fields = new ItemList();
			// Each child of METADATA becomes one field; without METADATA the list is empty.
			xmlElement meta = root.SelectElement("METADATA");
			if (meta != null)
            {
				foreach (xmlNode fldElement in meta.ChildElements)
                {
					var field = new VirtualField((xmlElement)fldElement);
					fields.Add(field);
				}
			}
			return fields;
		}
		
		bool AddElement(xmlElement el, bool new_item)
		{
			if (el == null) { return false; }
	        ulong id = el.ID;
			// With new_item false an id already in the set is skipped and false returned; true
			// means the element was added.
			if (!new_item && xmlElIdSet.Contains(id)) { return false; }
			xmlElIdSet.Add(id);
			Add(el);
			return true;
		}

		void RemoveElement(xmlElement el)
		{
			if (el == null) { return; }
            ulong id = el.ID;
			xmlElIdSet.Remove(id);
			Remove(el);
		}
		
		void ClearElements()
		{
			try
			{
				xmlElIdSet.Clear();
				// Both clear calls run, and any exception from clearing is ignored.
				ClearItems();
				Clear();
			}
			catch { }
		}
		
		public void UpdateDataSet()
		{
			UpdateTimer.Stop();
			lock (this)
			{
                xmlElement editor = null;
                int editorCount = 0;
                    
                // The handler is read once so the check before adding and the call at the end use
                // the same delegate.
                NodeEvent onAddNew = OnAddNew;
				
				try
				{
					Lock = true;
					BeginUpdate();
					// получим id элементов из базы и поместим их в список
					// в процессе формирования списка построим датасет из новых элементов
					using (xmlNodeList elements = Elements)
					{
						// An empty result empties the list rather than removing elements one by
						// one.
						if (elements.Count == 0) { ClearElements(); }
						else
						{
							var fieldIDList = new Set<ulong>();
							foreach (xmlElement xmlElement in elements)
							{
								// An element counts as new only if AddElement accepted it, the
								// OnAddNew handler exists and the class allows more than read
								// access.
								if (AddElement(xmlElement, false) && onAddNew != null && Index.Class.AccessLevel > AccessLevel.R)
                                {
                                    editorCount++;
                                    editor = xmlElement;
                                }
								var id = xmlElement.ID;
								fieldIDList.Add(id);
							}
							// теперь удалим объекты, которые больше не удовлетворяют условию
							var removeList = new List<xmlElement>();
							foreach (xmlElement el in this)
							{
								var id = el.ID;
								// Elements with id 0 are never removed by this pass.
								if (id != 0 && !fieldIDList.Contains(id)) { removeList.Add(el); }
							}
							using (var progress = new Progress(removeList.Count, "Очистка удаленных"))
							{
								foreach (xmlElement xmlElement in removeList)
								{
									progress.Step();
									RemoveElement(xmlElement);
								}
							}
							removeList.Clear();
							fieldIDList.Clear();
						}
					}
				}
				catch (Exception x) { Messages.showException(x, "При обновлении данных"); }
				finally
				{
					Lock = false;
					EndUpdate(true);
					// OnAddNew fires only when exactly one element was added, so one new row is
					// reported but three new rows report nothing; it runs after EndUpdate, when
					// bindings are already reset.
					if (editor != null && editorCount == 1 && onAddNew != null) { onAddNew(editor); }
				}
			}
		}
		
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// The descriptor collection is built once; later calls return the cached one even if
			// Fields changes.
			if (FieldList != null) { return FieldList; }
			                                           
			FieldList = new PropertyDescriptorCollection(listAccessors);
			if (Fields != null)
			{
                foreach (Field field in Fields)
				{
					PropertyDescriptor descriptor = GetPropertyDescriptor(field);
					if (descriptor != null) { FieldList.Add(descriptor); }
				}
				// A class column is added only when neither cid nor cls came from the fields.
				if (FieldList.Find("cid", true) == null && FieldList.Find("cls", true) == null)
				{
					FieldList.Add(new ClassFieldDescriptor(Index.Class));
				}
				if (TreeMode)
				{
					PropertyDescriptor idDescriptor = FieldList.Find("id", true);
					// In tree mode the id and parent columns are replaced by string and
					// tree-parent descriptors.
					ReplacePropertyDescriptor(idDescriptor, new StringFieldDescriptor("id"));
					idDescriptor = FieldList.Find("parent", true);
					ReplacePropertyDescriptor(idDescriptor, new TreeParentDescriptor("parent"));						
				}
			}
			// Schedules a delayed data load, so rows arrive after the columns have been described.
			Reload();
			return FieldList;
		}		

		private PropertyDescriptor GetPropertyDescriptor(Field field)
		{
			return GetPropertyDescriptorByFieldName(field);
		}

		private void ReplacePropertyDescriptor(PropertyDescriptor oldPropDesc, PropertyDescriptor newPropDesc)
		{
			FieldList.Remove(oldPropDesc);
			FieldList.Add(newPropDesc);
		}
		
		PropertyDescriptor GetPropertyDescriptorByFieldName(Field field)
		{
			PropertyDescriptor descriptor = null;
			// A field with a type class uses its own descriptor first, before any of the names
			// below are checked.
			if (field.TypeClass != null) { descriptor = field.FieldDescriptor; }
			if (descriptor != null) { return descriptor; }
			// Names are compared in lower case, so "CID" and "Owner" hit these cases.
			switch (field.Name.ToLower())
            {
				case "cid":
				case "cls":
					descriptor = new ClassFieldDescriptor(Index.Class);
					// The descriptor is pinned to the index class only when the field has no class
					// of its own.
					if (field.Class == null) { ((ClassFieldDescriptor) descriptor).Item = Index.Class; }
					break;
				case "owner":
				case "user":
				case "u":
				case "author":
					descriptor = new UserFieldDescriptor(field);
					break;
				default:
					descriptor = field.FieldDescriptor;
					break;
			}
			return descriptor;
		}
		
		public string GetListName(PropertyDescriptor[] listAccessors) { return "DataSet"; }

		static bool IsDataSetElement(xmlElement xmlElement)
		{
			// True only for a DATASET element that has both DATA and METADATA children.
			return xmlElement.Name.Equals("DATASET") &&
			       xmlElement.SelectElement("DATA") != null &&
			       xmlElement.SelectElement("METADATA") != null;
		}
		
		void OnTimerReloadTick(object sender, EventArgs e) 
		{
			// Stopping here makes the reload timer fire once per Reload call.
			timerReload.Stop();
			if (IsDisposed) { return; }
			DataReload();
		}
		
		void OnTimerUpdateTick(object sender, EventArgs e)
		{
			UpdateDataSet();
		}
		
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			// After disposal, list change notifications are dropped, and exceptions thrown by
			// bound listeners are ignored.
			if (IsDisposed) { return; }
			try { base.OnListChanged(e); }
			catch { }
		}
		
		/// <summary>
		/// Each change restarts the 20 ms timer, so the merge runs once changes pause.
		/// </summary>
		void OnDocumentXMLChanged(xmlDocument doc) { UpdateTimer.Stop(); UpdateTimer.Start(); }
		
		void OnDocumentChanged(xmlDocument.DocumentEventType type, xmlDocument doc)
		{
			UpdateTimer.Stop();
			lock (this)
			{
				switch (type)
				{
					case xmlDocument.DocumentEventType.APPEND:
						// An append adds the children of the document's last top-level element
						// directly, without running a query; any other change type triggers a full
						// merge.
						AddList(doc.ChildElements[doc.ChildElements.Count - 1].ChildElements);
						return;
					default:
						UpdateDataSet();
						return;
				}
			}
		}
		
		void document_OnNodeChanged(xmlNode.NodeEventType type, xmlDocument doc, xmlNode node)
		{
			// While a batch holds Lock, node events are skipped because the batch itself will
			// reflect the document's state.
			if (Lock) { return; }
			switch (type)
			{
				case xmlNode.NodeEventType.CREATE:
					AddElement(node as xmlElement, true);
					break;
				case xmlNode.NodeEventType.DELETE:
					RemoveElement(node as xmlElement);
					break;
			}
		}
		
		#endregion
	}
}
