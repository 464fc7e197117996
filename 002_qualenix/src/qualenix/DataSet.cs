/*
 * Holds XML elements as rows for grid binding and works out where those rows come from: an index,
 * an object list, a parent row's child elements, or a raw XML root. It also supplies the grid's
 * column descriptors through ITypedList. Full loads (DataReload) and merges (UpdateDataSet) both
 * run between BeginUpdate and EndUpdate. BeginUpdate sets Lock and detaches document events, and
 * EndUpdate reattaches them. WinForms timers collapse bursts of document events into one 20 ms
 * merge or one 100 ms binding reset. Detail rows are served as nested DataSet instances built from
 * a parent row index and a table field, and cached by "row:relation" keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Wintellect.PowerCollections;

namespace qualenix
{
	/// <summary>
	/// Description of DataSet.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DataSet : BindingList<xmlElement>, ITypedList, IDisposable
	{

		#region Constant

		/// <summary>
		/// Returns the distinct attribute names found on the first ten child elements, joined with
		/// '|'. GetFieldsFromAttributes splits on that separator, so guessed columns come from at
		/// most ten sample rows.
		/// </summary>
		private const string XQ_GET_ATTRS_NAME =
			"string-join(for $a in distinct-values(subsequence(*,1,10)/@*/name()) return $a,'|')";
		private const string XPATH_SELECT_ALL = "*";
		private const string XPATH_SELECT_ALL_CHILDS = "/*/*";

		/// <summary>
		/// A DATASET element with both DATA and METADATA children is the self-describing layout
		/// that IsDataSetElement checks for.
		/// </summary>
		private const string ELEM_DATA_NAME = "DATA";
		private const string ELEM_DATASET_NAME = "DATASET";
		private const string ELEM_METADATA_NAME = "METADATA";
		/// <summary>
		/// Placeholder document that gives Root a non-null value when there is no run context.
		/// </summary>
		private const string EMPTY_DOCUMENT_XML = "<X/>";

		/// <summary>
		/// oid, id and parent are the columns that tree mode replaces with key and parent
		/// descriptors in GetItemProperties.
		/// </summary>
		private const string ATTR_OID_NAME = "oid";
		private const string ATTR_ID_NAME = "id";
		private const string ATTR_PARENT_NAME = "parent";

		#endregion

		#region Set field properties

		/// <summary>
		/// The source item. Its runtime type (Index, ObjectList, Class, Field, DataField, Object)
		/// picks the branch taken in DataRoot, Fields and Elements.
		/// </summary>
		public Item ViewContext { get; set; }
		public Item RunContext { get; set; }

		public Class PackContext { get; set; }

		#endregion

		#region Classes with utility methods

		/// <summary>
		/// Created by Reload and restarted on every call, so a burst of Reload calls produces a
		/// single DataReload 100 ms after the last one.
		/// </summary>
		private Timer timerReload;

		/// <summary>
		/// Created on demand with a 20 ms interval. OnDocumentXMLChanged restarts it, so a burst of
		/// XML changes ends in one UpdateDataSet.
		/// </summary>
		private Timer timerUpdate;
		/// <summary>
		/// Delays ResetBindings by 100 ms after EndUpdate(true) or a node UPDATE event.
		/// </summary>
		private Timer _reset_timer;

		/// <summary>
		/// Nested detail sets keyed as "rowIndex:relationIndex", filled by GetDetailList and
		/// disposed together with this set.
		/// </summary>
		internal readonly
		System.Collections.Generic.Dictionary<string, DataSet> detailsDataSetsDict =
			new System.Collections.Generic.Dictionary<string, DataSet>();

		/// <summary>
		/// IDs of the elements currently in the list. AddElement(el, false) checks it to skip rows
		/// already present during a merge.
		/// </summary>
		private readonly Set<ulong> xmlElIdSet = new Set<ulong>();

		/// <summary>
		/// Raised at the end of EndUpdate, after listeners are reattached and Lock is cleared.
		/// </summary>
		public event SimpleEvent AfterUpdate;

		/// <summary>
		/// Raised inside BeginUpdate before document events are detached.
		/// </summary>
		public event SimpleEvent BeforeUpdate;

		/// <summary>
		/// Raised by UpdateDataSet only when exactly one new element was counted in one merge pass.
		/// </summary>
		public event NodeEvent OnAddNew;
		#endregion

		#region PackContends values
		/// <summary>
		/// Built lazily, and only when the class has a static object with at least one static
		/// field. Unlike DETAILS, it is not reloaded here.
		/// </summary>
		public DataSet STATIC
		{
			get
			{
				if (staticDataSet == null && Class != null && Class.StaticObject != null && Class.StaticFields.Count > 0)
				{
					staticDataSet = new DataSet(Class.StaticObject);
				}
				return staticDataSet;
			}
		}

		/// <summary>
		/// Created from Class.DetailsObject and loaded once on first access. Later reads return the
		/// same instance without reloading.
		/// </summary>
		public DataSet DETAILS
		{
			get
			{
				if (detailsDataSet == null && Class != null && Class.DetailsObject != null)
				{
					detailsDataSet = new DataSet(Class.DetailsObject);
					detailsDataSet.DataReload();
				}
				return detailsDataSet;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Cache of descriptors built by GetItemProperties. Changing IgnoreHiddenAttrs clears it.
		/// </summary>
		private PropertyDescriptorCollection fieldList;
		private string filter = string.Empty;

		#endregion

		#region Private fields

		/// <summary>
		/// Parent set for nested detail sets. Together with slaveIndex it selects the parent row
		/// whose children become this set's rows.
		/// </summary>
		private readonly DataSet ownerDataSet;
		protected ItemList fields;
		private Domain _domain;
		private Class _class;
		private ItemList detailsFields;
		private DataSet staticDataSet;
		private DataSet detailsDataSet;
		/// <summary>
		/// -1 marks a set that is not nested. Elements and UpdateDataSet test slaveIndex &gt; -1
		/// before using ownerDataSet.
		/// </summary>
		private readonly int slaveIndex = -1;
		/// <summary>
		/// For nested sets this holds the parent row's absolute path.
		/// </summary>
		private readonly XQueryCompiled rootPathXQ;
		/// <summary>
		/// Optional query passed to the query constructors. It picks the data root, and for an
		/// Index context it makes Root return null.
		/// </summary>
		private readonly XQueryCompiled dataRootPathXQ;
		private xmlElement xmlRootElem;
		private xmlElement dataRootElem;
		private string dataSetName;
		private bool treeMode;
		/// <summary>
		/// True when Fields were built from XML attributes or METADATA. Only those VirtualFields
		/// are disposed by this set; fields obtained from contexts are just dropped.
		/// </summary>
		protected bool useXmlFields;
		private bool _ignoreHiddenAttrs;

		public bool IsDisposed;

		#region Var available from designer

		public xmlElement Root
		{
			// Once a non-null root is resolved it is cached, and only the setter replaces it.
			get
			{
				if (xmlRootElem != null)
				{
					return xmlRootElem;
				}
				if (rootPathXQ != null)
				{
					xmlRootElem = RunContext.Root.OwnerDocument.SelectElement(rootPathXQ);
				}
				// With an Index context and a custom query, Root stays null and is not cached.
				// XmlDoc then falls back to the index's own document.
				if (RunContext is Index && dataRootPathXQ != null)
				{
					// custom select
					xmlRootElem = null;
				}
				else if (RunContext != null)
				{
					xmlRootElem = RunContext.Root;
				}
				else
				{
					xmlRootElem = ConvertStringToXmlElement(EMPTY_DOCUMENT_XML);
				}

				return xmlRootElem;
			}
			set
			{
				if (xmlRootElem == value)
				{
					return;
				}
				xmlRootElem = value;
			}
		}

		public xmlElement DataRoot
		{
			get
			{
				if (dataRootElem == null)
				{
					// A Class context is replaced permanently by its grid index. From then on
					// RunContext is an Index and later reads take the Index branch.
					if (RunContext != null && RunContext is Class)
					{
						RunContext = (RunContext as Class).GetIndex(XQMode.Grid);
					}

					if (RunContext != null)
					{
						if (RunContext is Index)
						{
							if (dataRootPathXQ != null)
							{
								dataRootElem = GetIndexDataRoot(RunContext as Index, dataRootPathXQ);
							}
							else if (!string.IsNullOrEmpty(Filter))
							{
								dataRootElem = GetIndexDataRoot(RunContext as Index, Filter);
							}
							else
							{
								dataRootElem = RunContext.Root;
							}
						}
						else if (RunContext is ObjectList)
						{
							dataRootElem = GetObjectListDataRoot(RunContext as ObjectList);
						}
						else
						{
							dataRootElem = RunContext.Root;
						}
					}
					else if (Root != null)
					{
						dataRootElem = GetDataRootFromRoot(Root, dataRootPathXQ);
					}
				}

				// FreshNode is applied on every read, not only the first, so callers get the
				// refreshed node of the cached element.
				if (dataRootElem != null)
				{
					dataRootElem = dataRootElem.FreshNode;
				}

				return dataRootElem;
			}
			set
			{
				// Null or disposed elements are ignored. Any other value triggers a full
				// DataReload, so assigning DataRoot loads rows at once.
				if (value == null || value.IsDisposed)
				{
					return;
				}
				dataRootElem = value;
				DataReload();
			}
		}

		public string Name
		{
			get
			{
				if (string.IsNullOrEmpty(dataSetName))
				{
					// Field contexts under a nested set get a path name. For example, owner
					// "DATASET" and field "Items" give "DATASET/Items".
					if (RunContext != null && RunContext is Field)
					{
						if (ownerDataSet != null)
						{
							dataSetName = ownerDataSet.Name + "/" + RunContext.Name;
						}
						else
						{
							dataSetName = RunContext.Name;
						}
					}
					if (string.IsNullOrEmpty(dataSetName))
					{
						dataSetName = ELEM_DATASET_NAME;
					}
				}
				return dataSetName;
			}
			set { dataSetName = value; }
		}

        public PropertyDescriptorCollection  FieldList
		{
            get
            {
                return this.fieldList;
            }
            set
            {
                this.fieldList = value;
            }
		}

		public virtual ItemList Fields
		{
			get
			{
				// Resolved once. Context fields are used first, then class fields, and only then
				// columns derived from the XML data.
				if (fields == null)
				{
					if (RunContext is DataField)
					{
						DataField field = (DataField) RunContext;

						fields = field.Fields;
						if (fields.Count == 0 && field.Table)
						{
							// Данное поле таблицы - добавляем его как колонку в DataGrid
							fields.Add(field);
						}
					}
					else if (RunContext is Field)
					{
						fields = (RunContext as Field).Fields;
					}
					else if (RunContext is Object)
					{
						fields = (RunContext as Object).DataFields;
					}
					else if (Class != null)
					{
						fields = Class.Fields;
					}
					else if (DataRoot != null)
					{
						if (TabDataField != null)
						{
							fields = new ItemList();
							fields.Add(TabDataField);
						}
						else
						{
							xmlElement r = Root;
							// A self-describing DATASET root supplies columns from METADATA. Any
							// other root has columns guessed from the attributes of its first ten
							// rows.
							if (r != null && IsDataSetElement(r))
							{
								fields = GetFieldsFromMetaData(r, Class);
							}
							else
							{
								fields = GetFieldsFromAttributes(DataRoot, Class);
							}

							useXmlFields = true;
						}
					}
				}
				return fields;
			}
			set
			{
				fields = value;
			}
		}

		public string Filter
		{
			get { return filter; }
			// Setting the filter does not reload. Elements reads Filter on each access, so the
			// next reload or merge picks it up.
			set
			{
				if (filter == value)
				{
					return;
				}

				filter = value;
			}
		}

		public Domain Domain
		{
			get
			{
				// An explicitly assigned domain wins over the context's domain.
				if (_domain != null)
				{
					return _domain;
				}
				if (RunContext == null)
				{
					return null;
				}
				return RunContext.Domain;
			}
			set { _domain = value; }
		}

		public Class Class
		{
			get
			{
				// Cached after the first non-null result. A Class context is its own class.
				if (_class == null && RunContext != null)
				{
					_class = RunContext as Class ?? RunContext.Class;
				}
				return _class;
			}
			set { _class = value; }
		}

		public xmlDocument XmlDoc
		{
			// This is the document whose events are subscribed and unsubscribed. It is Root's
			// owner when Root exists, otherwise the index document.
			get
			{
				if (Root != null)
				{
					return Root.OwnerDocument;
				}
				Index index = RunContext as Index;
				if (index == null)
				{
					return null;
				}
				return index.XmlDoc;
			}
		}

		/// <summary>
		/// Read only for Object contexts in Elements. A null value falls back to "*".
		/// </summary>
		public string SelectElementsXPath { get; set; }

		private xmlNodeList Elements
		{
			get
			{
				xmlNodeList result;
				// In tree mode field rows are matched at any depth. For example, "Items" becomes
				// "descendant::Items".
				string treePrefix = TreeMode ? "descendant::" : string.Empty;

				Index index = RunContext as Index;
				if (index != null)
				{
					xmlDocument doc = !string.IsNullOrEmpty(Filter)
					                  	? GetIndexDataRoot(index, Filter).OwnerDocument
					                  	: index.XmlDoc;
					result = doc != null ? doc.SelectNodes("*/*") : null;
				}
				else if (ownerDataSet != null && slaveIndex > -1 && ownerDataSet.Count > slaveIndex)
				{
					xmlElement el = ownerDataSet[slaveIndex];
					// The "$" prefix added to virtual detail fields is stripped, so "$Items"
					// selects "Items" children. A parent whose Hash128 is 0 yields an empty list.
					result = el.Hash128 != 0 ? el.SelectNodes(RunContext.Name.Replace("$", String.Empty)) : new xmlNodeList();
				}
				else
				{
					xmlElement dataRoot = DataRoot;
					if (dataRoot != null && !dataRoot.IsDisposed)
					{
						if (RunContext is Object)
						{
							// Object contexts query the whole owning document, not just the data
							// root.
							result = dataRoot.OwnerDocument.SelectNodes(SelectElementsXPath ?? XPATH_SELECT_ALL);
						}
						else if (TabDataField == null)
						{
							result = dataRoot.ChildElements;
						}
						else
						{
							string fieldName = TabDataField is VirtualField && TabDataField.Name.StartsWith("$")
							                   	? TabDataField.Name.Substring(1)
							                   	: TabDataField.Name;
							result = dataRoot.SelectNodes(treePrefix + fieldName);
						}
					}
					else
					{
						result = xmlNodeList.Empty;
					}
				}
				return result;
			}
		}

		#endregion

		#endregion

		#region Methods

		private Timer UpdateTimer
		{
			// Created on first use with a 20 ms interval; Dispose stops and releases it.
			get
			{
				if (timerUpdate == null)
				{
					timerUpdate = new Timer {Interval = 20};
					timerUpdate.Tick += OnTimerUpdateTick;
				}
				return timerUpdate;
			}
		}

		/// <summary>
		/// Есть связанные таблицы
		/// </summary>
		public bool AllowMasterDetail
		{
			// True when rows come from a field, an object or an object list. Only then are detail
			// relations exposed.
			get { return TabDataField != null || RunContext != null && (RunContext is Object || RunContext is ObjectList); }
		}

		/// <summary>
		/// Non-null whenever the context is a Field, including DataField.
		/// </summary>
		protected Field TabDataField
		{
			get { return RunContext as Field; }
		}

		#endregion

        #region Public Properties

        public bool IgnoreHiddenAttrs
        {
            get
            {
                return _ignoreHiddenAttrs;
            }
            // Drops the cached fields and descriptors so the next GetItemProperties rebuilds them.
            // XML-derived fields are disposed first, while context-owned fields are only
            // unreferenced.
            set
            {
                _ignoreHiddenAttrs = value;
                if (fields != null)
                {
                    if (useXmlFields)
                    {
                        foreach (Item item in fields)
                        {
                            if (item != null)
                            {
                                item.Dispose();
                            }
                        }
                        fields.Clear();
                    }
                    fields = null;
                }
                if (fieldList != null)
                {
                    fieldList.Clear();
                    fieldList = null;
                }
            }
        }

		public ItemList Details
		{
			get
			{
				// Built once. Table fields become relations. With IgnoreHiddenAttrs on, non-table
				// fields that have subfields are wrapped as "$"-named virtual list fields, for
				// example "Addr" becomes "$Addr", with the label escaped for the XML attribute.
				if (detailsFields == null)
				{
					detailsFields = new ItemList();
					if (AllowMasterDetail && Fields != null)
					{
						foreach (Field f in Fields)
						{
							if (f.Table)
							{
								detailsFields.Add(f);
							}
							else if (f.Fields.Count > 0 && IgnoreHiddenAttrs)
							{
								var vAttr = new VirtualField(new xmlDocument(
						"<ATTR Name='$" + f.Name + "' Label='$" + System.Security.SecurityElement.Escape(f.Label) + "' List='True' HideOnGrid='True'/>")
						.Root);
								vAttr.Fields.AddRange(f.Fields);
								detailsFields.Add(vAttr);
							}
						}
					}
				}
				return detailsFields;
			}
		}

		/// <summary>
		/// While true, OnListChanged notifications are swallowed, node events are ignored and the
		/// reset timer skips ResetBindings.
		/// </summary>
		public bool Lock { get; set; }

		public bool TreeMode
		{
			// An Index context named "Tree" switches tree mode on regardless of the stored flag.
			get { return treeMode || RunContext is Index && RunContext.Name == "Tree"; }
			set { treeMode = value; }
		}

		public int RelationCount
		{
			// Zero unless master-detail is allowed, otherwise the number of detail relations.
			get { return AllowMasterDetail ? Details.Count : 0; }
		}

        #endregion

		public DataSet()
		{
		}

		public DataSet(Item item)
		{
			// The item is marked as used. Dispose releases that use only when the context is an
			// Index.
			RunContext = item;
			item.AddUse();
			ResetXMLListeners();
		}

		public DataSet(xmlElement root)
		{
			// Listeners attach to Root's document, which is the element passed in here.
			Root = root;
			ResetXMLListeners();
		}

		/// <summary>
		/// Создание таблицы ИД на основании текущего элемента запроса
		/// </summary>
		/// <param name="fld"></param>
		/// <param name="root"></param>
		public DataSet(Field fld, xmlElement root)
		{
			// Assigning DataRoot runs DataReload, and the EndUpdate inside it hooks the document
			// events.
			RunContext = fld;
			DataRoot = root;
		}

		/// <summary>
		/// Создание таблицы ИД на основании текущего элемента запроса
		/// </summary>
		/// <param name="df">Поле данных</param>
		/// <param name="root"></param>
		public DataSet(DataField df, xmlElement root) : this((Field) df, root)
		{
		}

		/// <summary>
		/// Используется в Object.QueryDataSet
		/// </summary>
		/// <param name="item"></param>
		/// <param name="fields"></param>
		/// <param name="xq"></param>
		public DataSet(Item item, ItemList fields, string xq) : this(item)
		{
			// The query is compiled after the base constructor has already subscribed to events.
			// It affects Root and DataRoot only on their next resolution.
			if (!string.IsNullOrEmpty(xq))
			{
				dataRootPathXQ = XQueryCompiled.CreateForSelect(xq);
			}
			if (fields != null)
			{
				// Fields given here bypass lazy resolution. useXmlFields stays false, so this set
				// does not dispose them.
				Fields = new ItemList(fields);
			}
		}

		/// <summary>
		/// Используется в Object.QueryDataSet
		/// </summary>
		/// <param name="root"></param>
		/// <param name="fields"></param>
		/// <param name="xq"></param>
		public DataSet(xmlElement root, ItemList fields, string xq) : this(root)
		{
			if (!string.IsNullOrEmpty(xq))
			{
				dataRootPathXQ = XQueryCompiled.CreateForSelect(xq);
			}
			if (fields != null)
			{
				Fields = new ItemList(fields);
			}
		}

		/// <summary>
		/// Конструктор для вложенных таблиц
		/// </summary>
		public DataSet(DataSet ds_owner, int idx, Item field_owner)
		{
			/* Create recordsets from links */

			slaveIndex = idx;

			// Throws if idx is out of range for the owner. GetDetailList passes the grid's row
			// index.
			xmlElement el = ds_owner[idx];

			// Set through the field rather than the DataRoot setter, so nothing loads here;
			// GetDetailList reloads the set right after construction.
			dataRootElem = el;
			rootPathXQ = el.AbsolutePath;
			Root = el;
			RunContext = field_owner;
			ownerDataSet = ds_owner;
		}

		~DataSet()
		{
			// Runs the same cleanup as Dispose; only SuppressFinalize is skipped.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		public void Dispose(bool is_disposing)
		{
			// IsDisposed makes repeated calls no-ops. It is set first so handlers and timers that
			// check it stop working immediately.
			if (IsDisposed)
			{
				return;
			}
			IsDisposed = true;

			AfterUpdate = null;
			BeforeUpdate = null;
			OnAddNew = null;

			// Unsubscribing happens before RunContext is cleared, because XmlDoc depends on Root
			// and RunContext.
			xmlDocument subscribedDoc = XmlDoc;
			if (subscribedDoc != null)
			{
				UnSubscribeFromDocumentEvents(subscribedDoc);
			}

			if (detailsFields != null)
			{
				detailsFields.Dispose();
				detailsFields = null;
			}

			if (useXmlFields && fields != null)
			{
				foreach (Item item in fields)
				{
					if (item != null)
					{
						item.Dispose();
					}
				}
				fields.Clear();
			}
			fields = null;

			if (RunContext != null)
			{
				// Only Index contexts are released and disposed. Other contexts are just dropped.
				if (RunContext is Index)
				{
					RunContext.RemoveUse();
					RunContext.Dispose();
				}
				
				RunContext = null;
			}

			ClearElements();

			if (FieldList != null)
			{
				FieldList.Clear();
			}

			if (detailsFields != null)
			{
				detailsFields.Clear();
			}

			if (staticDataSet != null)
			{
				staticDataSet.Dispose(true);
			}

			if (detailsDataSet != null)
			{
				detailsDataSet.Dispose(true);
			}

			if (rootPathXQ != null)
			{
				rootPathXQ.Dispose();
			}

			if (dataRootPathXQ != null)
			{
				dataRootPathXQ.Dispose();
			}

			// Cached child sets are disposed here, so detail lists handed to grids must not be
			// used after the parent is disposed.
			if (detailsDataSetsDict != null)
			{
				foreach (var item in detailsDataSetsDict)
				{
					if (item.Value != null)
						item.Value.Dispose(true);
				}
				detailsDataSetsDict.Clear();
			}

			if (timerReload != null)
			{
				timerReload.Stop();
				timerReload.Tick -= OnTimerReloadTick;
				timerReload.Dispose();
				timerReload = null;
			}

			if (timerUpdate != null)
			{
				timerUpdate.Stop();
				timerUpdate.Tick -= OnTimerUpdateTick;
				timerUpdate.Dispose();
				timerUpdate = null;
			}

			// The flag only controls finalizer suppression; the cleanup above runs in both cases.
			if (is_disposing)
			{
				GC.SuppressFinalize(this);
			}
		}

		public void Reload()
		{
			// Restarting the timer debounces calls. Any exception while creating or starting it is
			// swallowed.
			try
			{
				if (timerReload == null)
				{
					timerReload = new Timer { Interval = 100 };
					timerReload.Tick += OnTimerReloadTick;
				}
				timerReload.Stop();
				timerReload.Start();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Rebuilds the list from Elements. lock(this) serializes this with UpdateDataSet, AddList
		/// and the document handlers, and EndUpdate(true) schedules a binding reset.
		/// </summary>
		public void DataReload()
		{
			if (IsDisposed)
			{
				return;
			}

			lock (this)
			{
				try
				{
					BeginUpdate();
					ClearElements();
					xmlNodeList list = Elements;
					if (list != null)
						foreach (xmlElement element in list)
							AddElement(element, true);
				}
				finally
				{
					EndUpdate(true);
				}
			}
		}

		/// <summary>
		/// Точный сброс списка без обновления информации
		/// </summary>
		private Timer ResetTimer
		{
			get
			{
				if (_reset_timer == null)
				{
					_reset_timer = new Timer {Interval = 100};
					_reset_timer.Tick += OnResetTimerTick;
				}
				return _reset_timer;
			}
		}

		/// <summary>
		/// Appends without clearing. AddElement(el, true) adds even an element whose ID is already
		/// listed, and EndUpdate(false) schedules no binding reset.
		/// </summary>
		public void AddList(xmlNodeList list)
		{
			if (IsDisposed)
			{
				return;
			}

			lock (this)
			{
				try
				{
					BeginUpdate();
					foreach (xmlElement element in list)
					{
						AddElement(element, true);
					}
				}
				finally
				{
					EndUpdate(false);
				}
			}
		}

		/// <summary>
		/// Order matters. Pending merges are cancelled, Lock suppresses ListChanged, BeforeUpdate
		/// runs, and then document events are detached so changes made during the update do not
		/// re-enter.
		/// </summary>
		private void BeginUpdate()
		{
			UpdateTimer.Stop();
			Lock = true;
			if (BeforeUpdate != null)
			{
				BeforeUpdate();
			}
			if (XmlDoc != null)
			{
				UnSubscribeFromDocumentEvents(XmlDoc);
			}
		}

		/// <summary>
		/// Listeners are reattached before Lock is cleared, so AfterUpdate handlers already see a
		/// live, unlocked set.
		/// </summary>
		private void EndUpdate(bool reset)
		{
			ResetXMLListeners();
			Lock = false;
			if (reset)
			{
				lock (this)
				{
					ResetTimer.Stop();
					ResetTimer.Start();
				}
			}
			if (AfterUpdate != null)
			{
				AfterUpdate();
			}
		}

		private void ResetXMLListeners()
		{
			{
				// Unsubscribing before subscribing keeps each handler attached once, however many
				// times this runs.
				xmlDocument d = XmlDoc;
				if (d != null)
				{
					UnSubscribeFromDocumentEvents(d);
					SubscribeToDocumentEvents(d);
				}
			}
		}

		private void SubscribeToDocumentEvents(xmlDocument document)
		{
			document.OnNodeChanged += document_OnNodeChanged;
			document.OnXMLChanged += OnDocumentXMLChanged;
			document.OnDocumentChanged += OnDocumentChanged;
		}

		private void UnSubscribeFromDocumentEvents(xmlDocument document)
		{
			document.OnNodeChanged -= document_OnNodeChanged;
			document.OnXMLChanged -= OnDocumentXMLChanged;
			document.OnDocumentChanged -= OnDocumentChanged;
		}

		/// <summary>
		/// Turns a filter into a detached document rooted at an x element. Text starting with
		/// qualenix:select is run as XQuery as is. Multi-line text becomes an oid list for
		/// qualenix:select. Anything else goes to index.Search. An empty result leaves the document
		/// as an empty x element.
		/// </summary>
		private static xmlElement GetIndexDataRoot(Index index, string filter)
		{
			var elemDataSetDoc = new xmlDocument();

			string xq = null;
			string xml = "<x/>";

			if (filter.StartsWith("qualenix:select"))
			{
				xq = filter;
			}
			else if (filter.Contains(Environment.NewLine) || filter.IndexOf('\n') >= 0)
			{
				// Apostrophes are doubled as in XQuery string literals, for example "a'b" becomes
				// 'a''b'. The line-separated text is passed as an oid list.
				xq = "qualenix:select(/*/*, 'oid', '" + filter.Replace("'", "''") + "','\n')";
			}

			if (xq != null)
			{
				string result = index.XQuery(xq);
				if (!string.IsNullOrEmpty(result))
				{
					xml = "<x>" + result + "</x>";
				}
			}
			else
			{
				string result = index.Search(filter);
				if (!string.IsNullOrEmpty(result))
				{
					// A search result already wrapped in an x element with attributes is loaded as
					// is.
					xml = result.StartsWith("<x ") 
						? result 
						: "<x>" + result + "</x>";
				}
			}
			elemDataSetDoc.LoadXML(xml);
			return elemDataSetDoc.Root;
		}

		private static xmlElement GetIndexDataRoot(Index index, XQueryCompiled xqСompiled)
		{
			var elemDataSetDoc = new xmlDocument();
			// The query text is rerun against the index on each call, and its result is loaded
			// without an empty check.
			string xml = index.XQuery(xqСompiled.Text);
			elemDataSetDoc.LoadXML(xml);
			return elemDataSetDoc.Root;
		}

		private static xmlElement GetObjectListDataRoot(ObjectList objectList)
		{
			var elemDataSetDoc = new xmlDocument();
			string xml = objectList.Class.LoadObjectsXml(objectList);
			elemDataSetDoc.LoadXML(xml);
			return elemDataSetDoc.Root;
		}

		private static xmlElement GetDataRootFromRoot(xmlElement root, XQueryCompiled xqCompiled)
		{
			// Returns null when the query or DATA lookup finds no element.
			xmlElement el;
			if (xqCompiled != null)
			{
				el = root.SelectSingleNode(xqCompiled) as xmlElement;
			}
			else if (IsDataSetElement(root))
			{
				el = root.SelectSingleNode(ELEM_DATA_NAME) as xmlElement;
			}
			else
			{
				el = root;
			}
			return el;
		}

		private static xmlElement ConvertStringToXmlElement(string xml)
		{
			var doc = new xmlDocument();
			doc.LoadXML(xml);
			return doc.Root;
		}

		protected static ItemList GetFieldsFromAttributes(xmlElement root, Class context)
		{
			var list = new ItemList();
			// For example "oid|name" yields two VirtualFields. Empty pieces are skipped, so no
			// attributes gives an empty list.
			var fieldNames = root.XQuery(XQ_GET_ATTRS_NAME).Split('|');
			foreach (string fieldName in fieldNames)
			{
				if (!string.IsNullOrEmpty(fieldName))
				{
					var virtualField = new VirtualField(fieldName, context);
					list.Add(virtualField);
				}
			}
			return list;
		}

		protected static ItemList GetFieldsFromMetaData(xmlElement root, Class context)
		{
			var list = new ItemList(UniqueType.Name);
			xmlElement metaDataElement = root.SelectElement(ELEM_METADATA_NAME);
			if (metaDataElement != null)
			{
				// Each METADATA child element becomes one column, in document order.
				foreach (xmlNode child in metaDataElement.ChildElements)
				{
					var vf = new VirtualField((xmlElement) child, context);
					list.Add(vf);
				}
			}
			return list;
		}

		private bool AddElement(xmlElement el, bool new_item)
		{
			if (el == null)
			{
				return false;
			}
			// new_item true skips the duplicate check but still records the ID. The return value
			// tells UpdateDataSet whether a row was actually added.
			ulong id = el.ID;
			if (!new_item && xmlElIdSet.Contains(id))
			{
				return false;
			}
			xmlElIdSet.Add(id);
			Add(el);
			return true;
		}

		private void RemoveElement(xmlElement el)
		{
			if (el == null)
			{
				return;
			}
			// The ID is dropped from the set before the element is removed from the list.
			xmlElIdSet.Remove(el.ID);
			Remove(el);
		}

		private void ClearElements()
		{
			// Exceptions from clearing, including those raised by list-change handlers, are
			// swallowed.
			try
			{
				xmlElIdSet.Clear();
				ClearItems();
				Clear();
            }
			catch
			{
			}
		}

		public void UpdateDataSet()
		{
			UpdateTimer.Stop();
			// A nested set first merges its parent, so the parent row it reads is current.
			if (!(RunContext is Index) && ownerDataSet != null && slaveIndex > -1 && ownerDataSet.Count > slaveIndex)
			{
				ownerDataSet.UpdateDataSet();
			}
			lock (this)
			{
				xmlElement newElement = null;
				int newElementsCount = 0;
				// The handler is captured before the update, so it is raised after EndUpdate even
				// though BeginUpdate does not change it.
				NodeEvent nodeEvent = OnAddNew;
				try
				{
					Lock = true;
					BeginUpdate();

					using (xmlNodeList newList = Elements)
					{
						if (newList == null || newList.Count == 0)
						{
							ClearElements();
						}
						else
						{
							// Collects every ID in the new list. For example, a list A,B,D merged
							// with a source of A,B,C adds C and then removes D.
							var elIdSet = new Set<ulong>();
							foreach (xmlElement el in newList)
							{
								// A new row is counted only when a handler exists, the class is
								// known and its AccessLevel is above 3.
								if (AddElement(el, false) && nodeEvent != null && Class != null && (int) Class.AccessLevel > 3)
								{
									newElementsCount++;
									newElement = el;
								}
								{
									ulong id = el.ID;
									elIdSet.Add(id);
								}
							}

							var toRemove = new List<xmlElement>();
							foreach (xmlElement el in this)
							{
								ulong id = el.ID;
								// Elements with ID 0 are never removed by a merge.
								if (id != 0 && !elIdSet.Contains(id))
								{
									toRemove.Add(el);
								}
							}
							foreach (xmlElement el in toRemove)
							{
								RemoveElement(el);
							}
							toRemove.Clear();
							elIdSet.Clear();
						}
					}
				}
				catch (Exception exception)
				{
					// Errors are reported to the user. The finally block still clears Lock and
					// reattaches listeners.
					Messages.showException(exception, "При обновлении данных");
				}
				finally
				{
					Lock = false;
					EndUpdate(true);
					// OnAddNew fires only for a single new row, so bulk arrivals do not trigger
					// it.
					if (nodeEvent != null && newElement != null && newElementsCount == 1)
					{
						nodeEvent(newElement);
					}
				}
			}
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// Built on the first call and then reused. Only that first build triggers the
			// DataReload at the end.
			if (FieldList != null)
			{
				return FieldList;
			}

			FieldList = new PropertyDescriptorCollection(listAccessors);
			if (Fields != null)
			{
				foreach (Field field in Fields)
				{
					PropertyDescriptor fieldDescriptor = GetPropertyDescriptor(field);
					// Fields with subfields get their virtual "$" list column added just before
					// their own column.
					if (!field.Table && field.Fields.Count > 0 && IgnoreHiddenAttrs)
					{
						var vAttr = new VirtualField(new xmlDocument(
								"<ATTR Name='$" + field.Name + "' Label='$" + System.Security.SecurityElement.Escape(field.Label) + "' List='True' HideOnGrid='True'/>")
								.Root);
						vAttr.Fields.AddRange(field.Fields);
						if (GetPropertyDescriptor(vAttr) is PropertyDescriptor tablePropD)
						{
							FieldList.Add(tablePropD);
						}
					}

					if (fieldDescriptor != null)
					{
						FieldList.Add(fieldDescriptor);
					}
				}

				// Index rows get a class column unless a cid or cls column already exists.
				if (RunContext != null && RunContext is Index && Class != null 
					&& FieldList.Find("cid", true) == null
					&& FieldList.Find("cls", true) == null)
				{
					FieldList.Add(new ClassFieldDescriptor(Class));
				}

				if (TreeMode)
				{
					PropertyDescriptor toReplaceDescriptor;
					// Top-level sets use oid and p as tree key and parent. Field-based sets use id
					// and parent instead.
					if (TabDataField == null)
					{
						toReplaceDescriptor = FieldList.Find(ATTR_OID_NAME, true);
						ReplacePropertyDescriptor(toReplaceDescriptor, new TreeKeyDescriptor());

						toReplaceDescriptor = FieldList.Find("p", true);
						ReplacePropertyDescriptor(toReplaceDescriptor, new TreeParentDescriptor());
					}
					else
					{
						toReplaceDescriptor = FieldList.Find(ATTR_ID_NAME, true);
						ReplacePropertyDescriptor(toReplaceDescriptor, new StringFieldDescriptor(ATTR_ID_NAME));

						toReplaceDescriptor = FieldList.Find(ATTR_PARENT_NAME, true);
						ReplacePropertyDescriptor(toReplaceDescriptor, new TreeParentDescriptor(ATTR_PARENT_NAME));
					}
				}
			}

			DataReload();
			return FieldList;
		}

		
		private PropertyDescriptor GetPropertyDescriptor(Field field)
		{
			if (field == null) return null;
			PropertyDescriptor tableFieldDescriptor;
			// The field that is the set's own context uses its descriptor directly.
			if (TabDataField == field)
			{
				tableFieldDescriptor = field.FieldDescriptor;
			}
			else
			{
				tableFieldDescriptor = GetPropertyDescriptorForTableField(field);

				if (tableFieldDescriptor == null && this.Class != null)
				{
					// With a known class, hidden fields are dropped unless IgnoreHiddenAttrs is
					// on.
					if (field.HideOnGrid && !IgnoreHiddenAttrs)
					{
						return null;
					}

					// A table field with an empty XValue is shown through a numeric descriptor.
					if (field.Table && field.XValue.Length == 0)
					{
						tableFieldDescriptor = new NumericFieldDescriptor(field);
					}
				}
			}

			// patch - for old system... Use Fields names on Grid
			if(tableFieldDescriptor == null)
            {
				tableFieldDescriptor = GetPropertyDescriptorByFieldName(field);
            }

			return tableFieldDescriptor;
		}

		private PropertyDescriptor GetPropertyDescriptorForTableField(Field field)
		{
			// Table fields without subfields use their own descriptor only if they have a type
			// class. Table fields with subfields become nested data-set columns when master-detail
			// is allowed.
			if (field.Table)
			{
				if (field.Fields.Count == 0)
				{
					if (field.TypeClass != null)
					{
						return field.FieldDescriptor;
					}
				}
				else if (AllowMasterDetail)
				{
					return new DataSetFieldDescriptor(this, field);
				}
			}
			return null;
		}

		private void ReplacePropertyDescriptor(PropertyDescriptor oldPropDesc, PropertyDescriptor newPropDesc)
		{
			FieldList.Remove(oldPropDesc);
			FieldList.Add(newPropDesc);
		}

		private PropertyDescriptor GetPropertyDescriptorByFieldName(Field field)
		{
            PropertyDescriptor result = field.TypeClass != null ? field.FieldDescriptor : null;

            if (result != null) 
                return result;


			// Field names are matched case-insensitively. Typed fields have already returned their
			// own descriptor above.
			switch (field.Name.ToLower())
			{
				case "cid":
				case "cls":
					var classDescriptor = new ClassFieldDescriptor(Class);
					if (field.Class == null)
					{
						// A cid or cls field with no class of its own is bound to this set's
						// class.
						classDescriptor.Item = Class;
					}
					result = classDescriptor;
					break;
				case "owner":
				case "user":
				case "u":
				case "author":
					result = new UserFieldDescriptor(field);
					break;
				default:
					result = field.FieldDescriptor;
					break;
			}
			return result;
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return "DataSet";
		}

		public System.Collections.IList GetDetailList(int index, int relationIndex)
		{
			if (Details.Count == 0)
			{
				return null;
			}

			// For example, row 3 with relation 0 gives the key "3:0". The cached set is reloaded
			// on every request, so it reflects the current parent row.
			string indR = index.ToString() + ":" + relationIndex;
            DataSet result;
            if (!detailsDataSetsDict.TryGetValue(indR, out result))
            {
                var field = (Field) Details[relationIndex];
                result = new DataSet(this, index, field);
                detailsDataSetsDict.Add(indR, result);
			}
            result.DataReload();
			return result;
		}

		public string GetRelationName(int index, int relationIndex)
		{
			// Throws if relationIndex is outside Details.
			return Details[relationIndex].Label;
		}

		public object GetTypeEditor(string fieldName)
		{
			if (string.IsNullOrEmpty(fieldName) || Fields == null || Fields.Count == 0)
			{
				return null;
			}

			var f = Fields[fieldName] as Field;
			if (f == null)
			{
				return null;
			}

            // The editor is whatever the field's "GetColumnControl" action returns. Unknown or
            // empty names give null.
            return f.Run("GetColumnControl");
		}

		public bool IsMasterRowEmpty(int index, int relationIndex)
		{
			// Out-of-range indexes count as empty, as does a row with no child named after the
			// relation minus "$".
			if (RelationCount == 0 || Count <= index || Details.Count <= relationIndex)
			{
				return true;
			}
			xmlElement master = this[index];
			if (master == null)
			{
				return true;
			}
			Item detail = Details[relationIndex];
			return detail == null || master.SelectElement(detail.Name.Replace("$", String.Empty)) == null;
		}

		#region EventHanlders

		private void OnResetTimerTick(object sender, EventArgs e)
		{
			// One-shot timer. A tick that lands while Lock is set is dropped, not retried.
			ResetTimer.Stop();
			if (Lock || IsDisposed)
			{
				return;
			}
			ResetBindings();
		}

		private void OnTimerReloadTick(object sender, EventArgs e)
		{
			// One-shot timer; once the set is disposed, the reload is skipped.
			timerReload.Stop();
			if (IsDisposed)
			{
				return;
			}
			DataReload();
		}

		private void OnTimerUpdateTick(object sender, EventArgs e)
		{
			// UpdateDataSet stops this timer itself, so each start causes one merge.
			UpdateDataSet();
		}

		protected override void OnListChanged(ListChangedEventArgs e)
		{
			// Notifications are swallowed while locked or disposed, so bulk updates rely on the
			// later ResetBindings.
			if (IsDisposed || Lock)
			{
				return;
			}

			// Raised synchronously on the main synchronization context, and exceptions from bound
			// handlers are discarded.
			Utils.MainSynchronizationContext.Send(
				lce =>
				{
					try
					{
						base.OnListChanged(lce as ListChangedEventArgs);
					}
					catch
					{
					}
				}, e);
		}

		protected static bool IsDataSetElement(xmlElement xmlElement)
		{
			// All three conditions are needed: the DATASET name plus both DATA and METADATA
			// children.
			return xmlElement.Name == ELEM_DATASET_NAME 
				&& xmlElement.SelectElement(ELEM_DATA_NAME) != null
				&& xmlElement.SelectElement(ELEM_METADATA_NAME) != null;
		}

		#endregion

		#region HandleEvents

		private void OnDocumentXMLChanged(xmlDocument doc)
		{
			// Restarting the timer coalesces bursts of XML changes into one merge 20 ms after the
			// last change.
			UpdateTimer.Stop();
			UpdateTimer.Start();
		}

		private void OnDocumentChanged(xmlDocument.DocumentEventType type, xmlDocument doc)
		{
			UpdateTimer.Stop();
			lock (this)
			{
				// An append adds the children of the document's last top-level element without a
				// duplicate check. Any other change type runs a full merge.
				if (type == xmlDocument.DocumentEventType.APPEND)
				{
					AddList(doc.ChildElements[doc.ChildElements.Count - 1].ChildElements);
				}
				else
				{
					UpdateDataSet();
				}
			}
		}

		private void document_OnNodeChanged(xmlNode.NodeEventType type, xmlDocument doc, xmlNode node)
		{
			// Node events fired during this set's own updates are ignored here.
			if (Lock)
			{
				return;
			}

			lock (this)
			{
				switch (type)
				{
					case xmlNode.NodeEventType.CREATE:
						// Created nodes are added even if their ID is already present.
						AddElement(node as xmlElement, true);
						break;
					case xmlNode.NodeEventType.DELETE:
						RemoveElement(node as xmlElement);
						break;
					case xmlNode.NodeEventType.UPDATE:
						// An attribute or content update only schedules ResetBindings; the row
						// list itself is unchanged.
						ResetTimer.Stop();
						ResetTimer.Start();
						break;
				}
			}
		}

		#endregion
	}
}
