using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using Wintellect.PowerCollections;
using System.Collections.Generic;

namespace qualenix {

  /// <summary>
  /// Источник данных для таблиц QUALENIX.
  /// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class TableDataSet : BindingList<xmlElement>, ITypedList, IDisposable {

		#region Constants

		/// <summary>
		/// The query joins distinct attribute names from the first 10 child elements with '|'.
		/// Attributes that appear only in later rows do not become columns.
		/// </summary>
		private const string XQ_GET_ATTRS_NAME = "string-join(for $a in distinct-values(subsequence(*,1,10)/@*/name()) return $a,'|')";
		private const string XPATH_SELECT_ALL = "*";
		private const string XPATH_SELECT_ALL_CHILDS = "/*/*";
		private const string ELEM_DATA_NAME = "DATA";
		private const string ELEM_DATASET_NAME = "DATASET";
		private const string ELEM_METADATA_NAME = "METADATA";
		private const string EMPTY_DOCUMENT_XML = "<X/>";
		private const string ATTR_OID_NAME = "oid";
		private const string ATTR_ID_NAME = "id";
		private const string ATTR_PARENT_NAME = "parent";

		#endregion

    #region Fields

    Timer timerReload;
		Timer timerUpdate;
		PropertyDescriptorCollection fieldList;
		Dictionary<string, TableDataSet> detailsDataSetsDict = new Dictionary<string, TableDataSet>();
		Set<ulong> xmlElIdSet = new Set<ulong>();
		Domain _domain;
		Class _class;

		ItemList fields;
		ItemList detailsFields;

		TableDataSet staticDataSet;
		TableDataSet detailsDataSet;

		private readonly TableDataSet ownerDataSet;
		private readonly int slaveIndex = -1;

		private readonly XQueryCompiled rootPathXQ;
		private readonly XQueryCompiled dataRootPathXQ;

		private xmlElement xmlRootElem;
		private xmlElement dataRootElem;

		private string dataSetName;

		private string filter = string.Empty;

		private bool treeMode;

		public bool IsDisposed;

		Item usedContext;
		#endregion

    #region Events
		
		public event SimpleEvent AfterUpdate;
		public event SimpleEvent BeforeUpdate;
		public event NodeEvent OnAddNew;

    #endregion

    #region Public properties

		/// <summary>
		/// Контекст заполнения.
		/// </summary>
		/// <remarks>
		/// Контекст заполнения определяет набор данных, используемый для заполнения набора данных.
		/// </remarks>
		public Item ViewContext { get; set; }

		/// <summary>
		/// Контекст источника данных.
		/// </summary>
		/// <remarks>
		/// Контекст источника данных определяет набор данных, используемый как корень для корневого узла <see cref="Root"/>.
		/// </remarks>
		public Item RunContext {
			get; set;
		}

    public Class PackContext { get; set; }

		#region -- Контексты --

    /// <summary>
    /// Набор данных, для управления таблицы статических данных.
    /// </summary>
    public TableDataSet STATIC {
			get {
				// The static set is created only when the class has both a static object and at
				// least one static field. Otherwise this returns null.
				if ( staticDataSet == null && Class != null && Class.StaticObject != null && Class.StaticFields.Count > 0 ) {
					staticDataSet = new TableDataSet( Class.StaticObject );
				}
				return staticDataSet;
			}
		}

		/// <summary>
		/// Набор данных, для управления таблицы дополнительных данных.
		/// </summary>
		public TableDataSet DETAILS {
			get {
				if ( detailsDataSet == null && Class != null && Class.DetailsObject != null ) {
					detailsDataSet = new TableDataSet( Class.DetailsObject );
					// Unlike STATIC, the details set is loaded immediately on creation.
					detailsDataSet.DataReload();
				}
				return detailsDataSet;
			}
		}

		#endregion
		#endregion

		#region Public

		#region Public xml-properties

    /// <summary>
    /// XML-документ моделирующий набор данных.
    /// </summary>
    public xmlElement Root {
			get {
        if ( xmlRootElem != null ) {
          return xmlRootElem;
        }
        if ( rootPathXQ != null ) {
          // This value is replaced by every branch below, so with rootPathXQ set the result is
          // still RunContext.Root. If RunContext is an Index and dataRootPathXQ is set, the result
          // is null.
          xmlRootElem = RunContext.Root.OwnerDocument.SelectElement( rootPathXQ );
        }
        // For an Index with a data path, no root element is used. XmlDoc then falls back to the
        // index's own document.
        if ( RunContext is Index && dataRootPathXQ != null ) {
          xmlRootElem = null;
        }
        else if ( RunContext != null ) {
          xmlRootElem = RunContext.Root;
        }
        else {
          // With no context, the root is an empty placeholder element, so Root is non-null and
          // lookups return nothing.
          xmlRootElem = ConvertStringToXmlElement( EMPTY_DOCUMENT_XML );
        }
        return xmlRootElem;
      }

			set {
				if ( xmlRootElem == value ) {
					return;
				}
				xmlRootElem = value;
			}
		}

		/// <summary>
		/// Внутренний элемент для отображения данных.
		/// </summary>
		public xmlElement DataRoot {
			get {
				if ( dataRootElem == null ) {
					// A Class context is swapped for its grid index on first access. From then on
					// RunContext is an Index.
					if ( RunContext != null && RunContext is Class ) {
						RunContext = (RunContext as Class).GetIndex( XQMode.Grid );
					}
					if ( RunContext != null ) {
						if ( RunContext is Index ) {
							Index indexContext = RunContext as Index;
							if ( dataRootPathXQ != null ) {
								dataRootElem = GetIndexDataRoot( indexContext, dataRootPathXQ );
							}
							else if ( !String.IsNullOrEmpty( Filter ) ) {
								dataRootElem = GetIndexDataRoot( indexContext, Filter );
							}
							else {
								dataRootElem = indexContext.Root;
							}
						}
            else if ( RunContext is ObjectList ) {
              dataRootElem = GetObjectListDataRoot( RunContext as ObjectList );
            }
            else {
							dataRootElem = RunContext.Root;
						}
					}
					else if ( Root != null ) {
						dataRootElem = GetDataRootFromRoot( Root, dataRootPathXQ );
					}
				}
				if ( dataRootElem != null ) {
					// FreshNode is applied on every read, including cached ones.
					dataRootElem = dataRootElem.FreshNode;
				}
				return dataRootElem;
			}
			set {
				// Null or disposed elements are ignored, and the current data root is kept.
				if ( value == null || value.IsDisposed ) {
					return;
				}
				dataRootElem = value;
				DataReload();
			}
		}

		#endregion

		/// <summary>
		/// Название набора данных.
		/// </summary>
		public string Name {
			get {
				if ( String.IsNullOrEmpty( dataSetName ) ) {
					if ( RunContext != null && RunContext is Field ) {
						// Nested sets are named by path from the owner, e.g. owner "DATASET" and
						// field "Items" give "DATASET/Items".
						dataSetName = ownerDataSet != null
              ? ownerDataSet.Name + "/" + RunContext.Name
              : RunContext.Name;
					}
					if ( String.IsNullOrEmpty( dataSetName ) ) {
						dataSetName = ELEM_DATASET_NAME;
					}
				}
				return dataSetName;
			}
			set {
				dataSetName = value;
			}
		}

		/// <summary>
		/// Список свойств.
		/// </summary>
		public PropertyDescriptorCollection FieldList {
			get {
				return fieldList;
			}
			set {
				fieldList = value;
			}
		}

		/// <summary>
		/// Список полей.
		/// </summary>
		public ItemList Fields {
			get {
				if ( fields == null ) {
					if ( RunContext is DataField ) {
						DataField field = (DataField)RunContext;
						fields = field.Fields;
						// A table field with no sub-fields shows itself as its only column.
						if ( fields.Count == 0 && field.Table ) {
							fields.Add( field );
						}
					}
					else if ( RunContext is Field ) {
						fields = ( RunContext as Field ).Fields;
					}
					else if ( RunContext is Object ) {
						fields = ( RunContext as Object ).DataFields;
					}
					else if ( Class != null ) {
						fields = Class.Fields;
					}
					else if ( DataRoot != null ) {
						if ( TabDataField != null ) {
							fields = new ItemList();
							fields.Add( TabDataField );
						}
						else {
							xmlElement root = Root;
							// A DATASET element with both DATA and METADATA children takes its
							// columns from METADATA. Otherwise, column names come from attributes.
							if ( root != null && IsDataSetElement( root ) ) {
								fields = GetFieldsFromMetaData( root );
							}
							else {
								fields = GetFieldsFromAttributes( DataRoot );
							}
						}
					}
				}
				return fields;
			}
			set {
				fields = value;
			}
		}

		/// <summary>
		/// Фильтр набора.
		/// </summary>
		public string Filter {
			get {
				return filter;
			}
			set {
				if ( filter == value ) {
					return;
				}
				filter = value;
				DataReload();
			}
		}

    /// <summary>
    /// Домен набора данных.
    /// </summary>
    public Domain Domain {
      get {
				Domain result = _domain;
				if ( result == null ) {
					if ( RunContext == null ) {
						return null;
					}
					result = RunContext.Domain;
				}
				return result;
			}
		  set {
				_domain = value;
			}
		}

		/// <summary>
		/// Класс объектов набора.
		/// </summary>
		public Class Class {
			get {
				if ( _class == null && RunContext != null ) {
					_class = RunContext as Class ?? RunContext.Class;
				}
				return _class;
			}
			set {
				_class = value;
			}
		}

		/// <summary>
		/// Документ набора данных.
		/// </summary>
		public xmlDocument XmlDoc {
			get {
				if ( Root != null ) {
					return Root.OwnerDocument;
				}
				Index indexContext = RunContext as Index;
				return indexContext == null ? null : indexContext.XmlDoc;
			}
		}

		/// <summary>
		/// Временная отмена обновления.
		/// </summary>
		public bool Lock {
			get; set;
		}

		/// <summary>
		/// Отображение дерева.
		/// </summary>
		public bool TreeMode {
			get {
				if ( treeMode ) {
					return true;
				}
				Index field = RunContext as Index;
				return field != null && field.Name == "Tree";
			}
			set {
				treeMode = value;
			}
		}

		/// <summary>
		/// Количество детальных объектов.
		/// </summary>
		public int RelationCount {
			get {
				if ( !AllowMasterDetail ) {
					return 0;
				}
				return Details.Count;
			}
		}

		#endregion

		#region Public ctors

		public TableDataSet() {
		}

		public TableDataSet( Item item ) {
			RunContext = item;
			// The use count taken here is released in Dispose.
			item.AddUse();
			usedContext = item;
			ResetXMLListeners();
		}
		
		public TableDataSet( xmlElement root ) {
			Root = root;
			ResetXMLListeners();
		}

		public TableDataSet( DataField df, xmlElement root ) {
			RunContext = df;
			// Setting DataRoot triggers DataReload at once, while RunContext is already set.
			DataRoot = root;
		}

		public TableDataSet( Item item, ItemList fields, string xq ) : this( item ) {
			// Предустановленный список полей
			if ( !string.IsNullOrEmpty( xq ) ) {
				dataRootPathXQ = XQueryCompiled.CreateForSelect( xq );
			}

			if ( fields != null ) {
				Fields = new ItemList( fields );
			}
		}

		public TableDataSet( xmlElement root, ItemList fields, string xq ) : this( root ) {			
			// Предустановленный список полей
			if ( !string.IsNullOrEmpty( xq ) ) {
				dataRootPathXQ = XQueryCompiled.CreateForSelect( xq );
			}
			
			if ( fields != null ) {
				Fields = new ItemList( fields );
			}
		}
		
		/// <summary>
		/// Конструктор для внутренних набором данных.
		/// </summary>
		/// <param name="ds_owner">Родительский набор данных.</param>
		/// <param name="idx">Позиция объекта текущего уровня.</param>
		/// <param name="field_owner">Объект владелец текущего уровня.</param>
		public TableDataSet( TableDataSet ds_owner, int idx, Item field_owner ) {
			ownerDataSet = ds_owner;
			slaveIndex = idx;
			// The detail set points at one master row. Its root path is captured so the row can be
			// located again, and its elements are the children named after field_owner.
			xmlElement xmlElem = ds_owner[idx];
			dataRootElem = xmlElem;
			rootPathXQ = xmlElem.AbsolutePath;
			Root = xmlElem;
			RunContext = field_owner;
		}

		#endregion

		#region Destructors

 		~TableDataSet() {
			Dispose( false );
		}

		public void Dispose() {
			// The compiled data-root query is released only on explicit Dispose and not from the
			// finalizer.
			if ( dataRootPathXQ != null ) {
				dataRootPathXQ.Dispose();
			}
			Dispose( true );
		}

		public void Dispose( bool is_disposing ) {
			// Dispose is idempotent. Later calls, and DataReload or AddList after it, do nothing.
			if ( IsDisposed ) {
				return;
			}
			IsDisposed = true;

			if ( is_disposing ) {
				xmlDocument doc = XmlDoc;
				if ( doc != null ) {
					UnSubscribeFromDocumentEvents( doc );
				}
				if ( timerReload != null ) {
					timerReload.Dispose();
					timerReload = null;
				}
				if ( timerUpdate != null ) {
					timerUpdate.Dispose();
					timerUpdate = null;
				}
				foreach ( TableDataSet ds in detailsDataSetsDict.Values ) {
					ds.Dispose();
				}
				detailsDataSetsDict.Clear();
			}

			if ( detailsFields != null ) {
				detailsFields.Dispose();
				detailsFields = null;
			}
			if ( staticDataSet != null ) {
				staticDataSet.Dispose();
				staticDataSet = null;
			}
			if ( detailsDataSet != null ) {
				detailsDataSet.Dispose();
				detailsDataSet = null;
			}

			// The context counted in the constructor is released here, and disposed when it is an Index.
			if ( usedContext != null ) {
				usedContext.RemoveUse();
				if ( usedContext is Index ) {
					usedContext.Dispose();
				}
				usedContext = null;
			}
			if ( RunContext != null ) {
				RunContext = null;
			}

			ClearElements();

			if ( FieldList != null ) {
				FieldList.Clear();
			}

			if ( is_disposing ) {
				GC.SuppressFinalize( this );
			}
		}

		#endregion

		#region Public CTX methods

		/// <summary>
		/// Обновление таблицы с паузой.
		/// </summary>
		/// <remarks>
		/// Данный метод нужно использовать при перезагрузке таблицы вызванной из событий.
		/// Он предотвращает ненужные обновления таблицы пока событие не будет обработано полностью.
		/// </remarks>
		public void Reload() {
			try {
				if ( timerReload == null ) {
					timerReload = new Timer {
						Interval = 100
					};
					timerReload.Tick += OnTimerReloadTick;
				}
				timerReload.Stop();
				timerReload.Start();
			}
			catch {
			}
		}
		
		/// <summary>
		/// Перезагрузка данных.
		/// </summary>
		public void DataReload() {
			if ( IsDisposed ) {
				return;
			}

			try {
				Lock = true;
				BeginUpdate();
				ClearElements();
				foreach ( xmlElement el in Elements ) {
					AddElement( el, true );
				}
			}
			finally {
				Lock = false;
				EndUpdate( true );
			}
		}
		
		/// <summary>
		/// Добавление списка элементов.
		/// </summary>
		/// <param name="list">Список добавляемых элементов.</param>
		public void AddList( xmlNodeList list ) {
			if ( IsDisposed ) {
				return;
			}

			try {
				BeginUpdate();
				foreach ( xmlElement el in list ) {
					AddElement( el, true );
				}
			}
			finally {
				EndUpdate( true );
			}
		}
		
		#region Helpers

		void BeginUpdate() {
			UpdateTimer.Stop();
			Lock = true;
			SimpleEvent handler = BeforeUpdate;
			if ( handler != null ) {
				handler();
			}
			// Document events are detached for the whole rebuild, so node inserts made during the
			// update do not add rows twice. EndUpdate re-attaches them through ResetXMLListeners.
			if ( XmlDoc != null ) {
				UnSubscribeFromDocumentEvents( XmlDoc );
			}
		}

		void EndUpdate( bool reset ) {
			ResetXMLListeners();

			if ( reset ) {
				// ResetBindings runs under the same lock as UpdateDataSet and OnDocumentChanged,
				// so a grid refresh does not interleave with a diff of the list.
				lock ( this ) {
					ResetBindings();
				}
			}

			SimpleEvent handler = AfterUpdate;
			if ( handler != null ) {
				handler();
				// DoEvents lets the UI process pending messages after AfterUpdate handlers run.
				// Those messages can re-enter this object while Lock is still true.
				System.Windows.Forms.Application.DoEvents();
			}

			Lock = false;
		}

		void ResetXMLListeners() {
			xmlDocument doc = XmlDoc;
			if ( doc != null ) {
				// Unsubscribing before subscribing keeps exactly one handler per event, even when
				// this runs repeatedly on the same document.
				UnSubscribeFromDocumentEvents( doc );
				SubscribeToDocumentEvents( doc );
			}
		}

		void SubscribeToDocumentEvents( xmlDocument document ) {
			document.OnNodeChanged += document_OnNodeChanged;
			document.OnXMLChanged += OnDocumentXMLChanged;
			document.OnDocumentChanged += OnDocumentChanged;
		}
		
		void UnSubscribeFromDocumentEvents( xmlDocument document ) {
			document.OnNodeChanged -= document_OnNodeChanged;
			document.OnXMLChanged -= OnDocumentXMLChanged;
			document.OnDocumentChanged -= OnDocumentChanged;
		}

    /// <summary>
    /// Внутренний элемент для отображения данных объекта index.
    /// </summary>
    static xmlElement GetIndexDataRoot( Index index, string filter ) {
      using ( xmlDocument tempDoc = new xmlDocument() ) {
        string filterXQ;
        // Filter dispatch works as follows. Text already starting with qualenix:select is run as
        // XQuery. Text containing '@' selects all second-level elements. Multi-line text becomes a
        // qualenix:select over oid, with single quotes doubled for the string literal. Anything
        // else goes to Index.Search.
        if ( filter.StartsWith( "qualenix:select" ) ) {
          filterXQ = filter;
        }
        else if ( filter.IndexOf( '@' ) > -1 ) {
          filterXQ = XPATH_SELECT_ALL_CHILDS;
        }
        else if ( filter.Contains( Environment.NewLine ) || filter.IndexOf( '\n' ) >= 0 ) {
          //@example: qualenix:select(/*/*,'oid','102java','\r\n')
          filterXQ = "qualenix:select(/*/*, 'oid', '" + filter.Replace( "'", "''" ) + "','\n')";
        }
        else {
          filterXQ = null;
        }

        string resultStr = filterXQ != null ? index.XQuery( filterXQ ) : index.Search( filter );
        // Search and XQuery results may be a sequence of several elements, so they are wrapped in
        // one <x> element to form a loadable document.
        resultStr = "<x>" + resultStr + "</x>";
        tempDoc.LoadXML( resultStr );
        return GetRootFromDoc( tempDoc );
      }
    }

    /// <summary>
    /// Внутренний элемент для отображения данных объекта index.
    /// </summary>
    static xmlElement GetIndexDataRoot( Index index, XQueryCompiled xqСompiled ) {
      using ( xmlDocument tempDoc = new xmlDocument() ) {
        string resultStr = index.XQuery( xqСompiled.Text );
        tempDoc.LoadXML( resultStr );
        return GetRootFromDoc( tempDoc );
      }
    }

    /// <summary>
    /// Внутренний элемент для отображения данных с сервера.
    /// </summary>
    static xmlElement GetObjectListDataRoot( ObjectList objectList ) {
      using ( xmlDocument tempDoc = new xmlDocument() ) {
        string resultStr = objectList.Class.LoadObjectsXml( objectList );
        tempDoc.LoadXML( resultStr );
        return GetRootFromDoc( tempDoc );
      }
    }

    static xmlElement GetRootFromDoc( xmlDocument doc ) {
			if ( doc.Root == null ) {
				return null;
			}
			// The root is cloned because the temporary document is disposed when the using block
			// ends.
			return (xmlElement)doc.Root.CloneNode();
		}

		/// <summary>
		/// Получение узла данных корневого элемента.
		/// </summary>
		/// <param name="root">Корневой элемент.</param>
		/// <param name="xqCompiled">XQuery-выражение для выбора элемента.</param>
		/// <returns>Узел данных корневого элемента.</returns>
		static xmlElement GetDataRootFromRoot( xmlElement root, XQueryCompiled xqCompiled ) {
			return xqCompiled != null
        ? root.SelectSingleNode( xqCompiled ) as xmlElement
        : IsDataSetElement( root )
          ? root.SelectSingleNode( ELEM_DATA_NAME ) as xmlElement
          : root;
		}

		/// <summary>
		/// Получение xml узла по строке.
		/// </summary>
		/// <param name="xml">Строка xml.</param>
		/// <returns>Xml узел.</returns>
		static xmlElement ConvertStringToXmlElement( string xml ) {
			xmlElement result;
			using ( xmlDocument tempDoc = new xmlDocument() ) {
				tempDoc.LoadXML( xml );
				result = GetRootFromDoc( tempDoc );
			}
			return result;
		}

		/// <summary>
		/// Получение имен полей из атрибутов.
		/// </summary>
		/// <param name="root">Корневой элемент набора.</param>
		/// <returns>Список полей.</returns>
		static ItemList GetFieldsFromAttributes( xmlElement root ) {
			ItemList result = new ItemList();
			string[] itemsNames = root.XQuery( XQ_GET_ATTRS_NAME ).Split( new[] { '|' } );
			foreach ( string itemName in itemsNames ) {
				// Empty entries are skipped, which covers an empty result producing one empty
				// string after Split.
				if ( String.IsNullOrEmpty( itemName ) ) {
					continue;
				}
				VirtualField field = new VirtualField( itemName );
				result.Add( field );
			}
			return result;
		}

		/// <summary>
		/// Получение имен полей из метаданных.
		/// </summary>
		/// <param name="root">Корневой элемент набора.</param>
		/// <returns>Список полей.</returns>
		static ItemList GetFieldsFromMetaData( xmlElement root ) {
			ItemList result = new ItemList();
			// В качестве источника данных используем список полей определенных в метаданных.
			xmlElement metadata = root.SelectElement( ELEM_METADATA_NAME );
			if ( metadata != null ) {
				foreach ( xmlNode node in metadata.ChildElements ) {
					VirtualField virtualField = new VirtualField( (xmlElement)node );
					result.Add( virtualField );
				}
			}
			return result;
		}

		/// <summary>
		/// Добавление элемента в список.
		/// </summary>
		/// <param name="el">Добавляемый элемент.</param>
		/// <param name="new_item">Флаг добавления нового элемента в список.</param>
		/// <returns>Результат выполнения операции.</returns>
		bool AddElement( xmlElement el, bool new_item ) {
			if ( el == null ) {
				return false;
			}
			ulong elId = el.ID;
			// With new_item false, elements already present by ID are skipped. With true, the
			// element is always appended and its ID is recorded.
			if ( !new_item && xmlElIdSet.Contains( elId ) ) {
				return false;
			}
			xmlElIdSet.Add( elId );
			base.Add( el );
			return true;
		}

		/// <summary>
		/// Удаление элемента из списка.
		/// </summary>
		/// <param name="el">Удаляемый элемент.</param>
		void RemoveElement( xmlElement el ) {
			if ( el == null ) {
				return;
			}
			// The list entry and its ID in xmlElIdSet are removed.
			xmlElIdSet.Remove( el.ID );
			base.Remove( el );
		}

		/// <summary>
		/// Очистка списка элементов.
		/// </summary>
		void ClearElements() {
			try {
				// The ID set is cleared together with the items so later AddElement(…, false)
				// calls do not treat removed rows as present.
				xmlElIdSet.Clear();
				ClearItems();
				Clear();
			}
			catch {
			}
		}

		#endregion

		#region Updating

		public void UpdateDataSet() {
			UpdateTimer.Stop();
			lock ( this ) {
				xmlElement xmlElem = null;
				int addToListCount = 0;
				NodeEvent nEvent = OnAddNew;
				try {
					Lock = true;
					BeginUpdate();

          // New rows are added before stale ones are removed. AddElement with new_item false skips
          // IDs already in xmlElIdSet, so rows that are already shown keep their position and only
          // missing ones are appended.
          using ( xmlNodeList newElements = Elements ) {
            // If the source now returns nothing, the list is cleared and the method returns early.
            // The finally block still runs EndUpdate, so listeners and bindings are restored.
            if ( newElements.Count == 0 ) {
              ClearElements();
              return;
            }

            Set<ulong> newElIdSet = new Set<ulong>();
            foreach ( xmlElement xmlEl in newElements ) {
              // A row counts as newly added only when someone listens to OnAddNew and the class
              // allows more than view access. The event fires after EndUpdate, and only when
              // exactly one row was added.
              if ( AddElement( xmlEl, false ) && nEvent != null && Class != null &&
                  Class.AccessLevel > AccessLevel.R ) {
                addToListCount++;
                xmlElem = xmlEl;
              }

              ulong elId = xmlEl.ID;
              newElIdSet.Add( elId );
            }

             // Список для удаления
            List<xmlElement> oldElements = new List<xmlElement>();
            foreach ( xmlElement existsEl in this ) {
              ulong existsElId = existsEl.ID;
              // Rows whose ID is 0 are never removed by this diff.
              if ( existsElId != 0 && !newElIdSet.Contains( existsElId ) ) {
                oldElements.Add( existsEl );
              }
            }

            using ( Progress progress = new Progress( oldElements.Count, "Очистка удаленных" ) ) {
              foreach ( xmlElement el in oldElements ) {
                progress.Step();
                RemoveElement( el );
              }
            }

            oldElements.Clear();
            newElIdSet.Clear();
          }
				}
				catch ( Exception e ) {
					Messages.showException( e, "При обновлении данных" );
				}
				finally {
					Lock = false;
					EndUpdate( true );
					if ( nEvent != null && xmlElem != null && addToListCount == 1 ) {
						nEvent( (xmlNode)xmlElem );
					}
				}
			}
		}

		#endregion

		#region Interface ITypedList

		/// <summary>
		/// Получение коллекции дескрипторов свойств объектов.
		/// </summary>
		/// <param name="listAccessors">Дескрипторы для поиска.</param>
		/// <returns>Коллекция дескрипторов.</returns>
		/// <remarks>
		/// Вызов метода необходимо один раз для подготовки коллекции дескрипторов свойств объектов.
		/// </remarks>
		public PropertyDescriptorCollection GetItemProperties( PropertyDescriptor[] listAccessors ) {
			// Descriptors are built once and cached. Changing Fields later does not change columns
			// until FieldList is reset.
			if ( FieldList != null ) {
				return FieldList;
			}
			FieldList = new PropertyDescriptorCollection( listAccessors );
			if ( Fields != null ) {
				foreach ( Field field in Fields ) {
					PropertyDescriptor desc = GetPropertyDescriptor( field );
					if ( desc != null ) {
						FieldList.Add( desc );
					}
				}
				// Index rows get a class column unless one named cid or cls already exists.
				if ( RunContext != null && RunContext is Index && Class != null &&
				     ( FieldList.Find( "cid", true ) == null && FieldList.Find( "cls", true ) == null ) ) {
					FieldList.Add( new ClassFieldDescriptor( Class ) );
				}
				if ( TreeMode ) {
					PropertyDescriptor propertyDescriptor;
					if ( TabDataField == null ) {
						// In tree mode, oid and p are swapped for key and parent descriptors.
						// Table fields use id and parent instead.
						propertyDescriptor = FieldList.Find( ATTR_OID_NAME, true );
						ReplacePropertyDescriptor( propertyDescriptor, new TreeKeyDescriptor() );

						propertyDescriptor = FieldList.Find( "p", true );
						ReplacePropertyDescriptor( propertyDescriptor, new TreeParentDescriptor() );
					}
					else {
						propertyDescriptor = FieldList.Find( ATTR_ID_NAME, true );
						ReplacePropertyDescriptor( propertyDescriptor, new StringFieldDescriptor( ATTR_ID_NAME ) );

						propertyDescriptor = FieldList.Find( ATTR_PARENT_NAME, true );
						ReplacePropertyDescriptor( propertyDescriptor, new TreeParentDescriptor( ATTR_PARENT_NAME ) );
					}
				}
			}
			// Columns are prepared before data, and the load is scheduled through the reload
			// debounce.
			Reload();
			return FieldList;
		}
		
		/// <summary>
		/// Определение дескриптора свойства для данных.
		/// </summary>
		/// <param name="field">Исходное поле данных.</param>
		/// <returns>Дескриптор свойства данных.</returns>
		PropertyDescriptor GetPropertyDescriptor( Field field ) {
			if ( field == null ) {
				return null;
			}
			PropertyDescriptor result = null;
			if ( TabDataField == field ) {
				result = field.FieldDescriptor;
			}
			else {
				result = GetPropertyDescriptorForTableField( field );
				if ( result == null && Class != null ) {
					if ( field.HideOnGrid ) {
						return null;
					}
					// A table field with an empty XValue under a class is shown as a number.
					if ( field.Table && field.XValue.Length == 0 ) {
						result = new NumericFieldDescriptor( field );
					}
				}
			}
			if ( result == null ) {
				result = GetPropertyDescriptorByFieldName( field );
			}
			return result;
		}

		/// <summary>
		/// Определение дескриптора свойства для полей таблицы.
		/// </summary>
		/// <param name="field">Исходное поле данных.</param>
		/// <returns>Дескриптор свойства данных.</returns>
		PropertyDescriptor GetPropertyDescriptorForTableField( Field field ) {
			if ( field.Table ) {
				if ( field.Fields.Count == 0 ) {
					if ( field.TypeClass != null ) {
						return field.FieldDescriptor;
					}
				}
				else if ( AllowMasterDetail ) {
					return new TableDataSetFieldDescriptor( this, field );
				}
			}
			return null;
		}
		
		/// <summary>
		/// Определение дескриптора свойства для конкретных полей.
		/// </summary>
		/// <param name="field">Исходное поле данных.</param>
		/// <returns>Дескриптор свойства данных.</returns>
		PropertyDescriptor GetPropertyDescriptorByFieldName( Field field ) {
			// Здесь возвращаются только стандартные дескрипторы для стандартного поведения набора данных
			PropertyDescriptor result = field.TypeClass != null ? field.FieldDescriptor : null;
			if ( result != null ) {
				return result;
			}
			switch ( field.Name.ToLower() ) {
				case "cid":
				case "cls":
					ClassFieldDescriptor classFieldDescriptor = new ClassFieldDescriptor( Class );
					if ( field.Class == null ) {
						classFieldDescriptor.Item = Class;
					}
					result = classFieldDescriptor;
					break;
				case "owner":
				case "user":
				case "u":
				case "author":
					result = new UserFieldDescriptor( field );;
					break;
				default:
					result = field.FieldDescriptor;
					break;
			}
			return result;
		}

		void ReplacePropertyDescriptor( PropertyDescriptor oldPropDesc, PropertyDescriptor newPropDesc ) {
			FieldList.Remove( oldPropDesc );
			FieldList.Add( newPropDesc );
		}
		
		/// <summary>
		/// Получение имени связанных данных.
		/// </summary>
		/// <param name="listAccessors">Ссылки на связанные данные.</param>
		/// <returns>Имя связанных данных.</returns>
		public string GetListName( PropertyDescriptor[] listAccessors ) {
			return "DataSet";
		}

		/// <summary>
		/// Получение связанных данных.
		/// </summary>
		/// <param name="index">Индекс основной записи.</param>
		/// <param name="relationIndex">Индекс требуемой связи.</param>
		/// <returns>Связанный список данных выровненный по заданному объекту.</returns>
		public IList GetDetailList( int index, int relationIndex ) {
			if ( Details.Count == 0 ) {
				return null;
			}
			// Detail sets are cached per master row and relation, e.g. key "3:0". Each one is
			// reloaded on every request.
			string key = index + ":" + relationIndex;
			TableDataSet detailsDs;
			if ( !detailsDataSetsDict.TryGetValue( key, out detailsDs ) ) {
				Field field = (Field)Details[relationIndex];
				detailsDs = new TableDataSet( this, index, field );
				detailsDataSetsDict.Add( key, detailsDs );
			}
			detailsDs.DataReload();
			return detailsDs;
		}
		
		/// <summary>
		/// Наименование рапзыванаемых данных.
		/// </summary>
		/// <param name="index">Индекс основной записи.</param>
		/// <param name="relationIndex">Индекс требуемой связи.</param>
		/// <returns>Наименование связанных данных.</returns>
		public string GetRelationName( int index, int relationIndex ) {
			return Details[relationIndex].Label;
		}

		/// <summary>
		/// Получение редактора элемента.
		/// </summary>
		/// <param name="fieldName">Название столбца.</param>
		/// <returns>Объект средство управления для Grid.</returns>
		public object GetTypeEditor( string fieldName ) {
			if ( string.IsNullOrEmpty( fieldName ) || Fields == null || Fields.Count == 0 ) {					
				return null;
			}
 			Field field = Fields[fieldName] as Field;
 			return field == null ? null : field.Run( "GetColumnControl" );
		}
		
		/// <summary>
		/// Определение пустоты описателя связи.
		/// </summary>
		/// <param name="index">Номер основной строки.</param>
		/// <param name="relationIndex">Номер детального объекта.</param>
		/// <returns>Результат высчитывания.</returns>
		public bool IsMasterRowEmpty( int index, int relationIndex ) {
			// В данный момент корректно вычисляется пустоту только деталей
			if ( RelationCount == 0 || Count <= index || Details.Count <= relationIndex ) {
				return true;
			}
			xmlElement master = this[index];
			if ( master == null ) {
				return true;
			}
			Item desc = Details[relationIndex];
			// A master row counts as empty when it has no child element named after the detail
			// field.
			return desc == null || master.SelectElement( desc.Name ) == null;
		}
		
		#endregion

		#region Method Predicates

		/// <summary>
		/// Определение что элемент является описателем набора данных.
		/// </summary>
		/// <param name="xmlElement">Проверяемый элемент.</param>
		/// <returns>Признак набора данных.</returns>
		static bool IsDataSetElement( xmlElement xmlElement ) {
			// All three conditions must hold. A DATASET element lacking DATA or METADATA is
			// treated as plain data.
			return xmlElement.Name == ELEM_DATASET_NAME && xmlElement.SelectElement( ELEM_DATA_NAME ) != null &&
			       xmlElement.SelectElement( ELEM_METADATA_NAME ) != null;
		}

		#endregion

		#region Event handlers

		void OnTimerReloadTick( object sender, EventArgs e ) {
			// The timer is stopped before reloading so the reload is one-shot until Reload is
			// called again.
			timerReload.Stop();
			if ( IsDisposed ) {
				return;
			}
			DataReload();
		}

		void OnTimerUpdateTick( object sender, EventArgs e ) {
			UpdateDataSet();
		}

		protected override void OnListChanged( ListChangedEventArgs e ) {
			if ( IsDisposed ) {
				return;
			}
			try {
				base.OnListChanged( e );
			}
			catch {
			}
		}
		
		void OnDocumentXMLChanged( xmlDocument doc ) {
			UpdateTimer.Stop();
			UpdateTimer.Start();
		}
		
		void OnDocumentChanged( xmlDocument.DocumentEventType type, xmlDocument doc ) {
			UpdateTimer.Stop();
			lock ( this ) {
				if ( type == xmlDocument.DocumentEventType.APPEND ) {
					// A SubtreeInsert appends only the last top-level child's elements. Any other
					// change type runs the full diff in UpdateDataSet.
					AddList( doc.ChildElements[doc.ChildElements.Count - 1].ChildElements );
				}
				else {
					UpdateDataSet();
				}
			}
		}

		Timer UpdateTimer {
			get {
				if ( timerUpdate == null ) {
					// A 20 ms debounce for UpdateDataSet. Every document event and BeginUpdate
					// stops it first.
					timerUpdate = new Timer {Interval = 20};
					timerUpdate.Tick += OnTimerUpdateTick;
				}
				return timerUpdate;
			}
		}
		
		void document_OnNodeChanged( xmlNode.NodeEventType type, xmlDocument doc, xmlNode node ) {
			// While an update is in progress, per-node events are ignored, because the rebuild
			// reads the document itself.
			if ( Lock ) {
				return;
			}
			switch ( type ) {
				case xmlNode.NodeEventType.CREATE:
					// new_item true means an already known ID is added again, so repeated inserts
					// of the same node can duplicate a row.
					AddElement( node as xmlElement, true );
					break;
				case xmlNode.NodeEventType.DELETE:
					RemoveElement( node as xmlElement );
					break;
			}
		}
		
		#endregion

		#endregion

		#region TableDataSet Private properties

		/// <summary>
		/// Возможность использовать мастер-детэйл отображения.
		/// </summary>
		public bool AllowMasterDetail {
			get {
				// Master-detail is allowed only for table fields, objects and object lists.
				return TabDataField != null ||
				       ( RunContext != null && ( RunContext is Object || RunContext is ObjectList ) );
			}
		}
		
		/// <summary>
		/// Поле табличного набора данных.
		/// </summary>
		Field TabDataField {
			get {
				return RunContext as Field;
			}
		}
		
		/// <summary>
		/// Список полей детальных объектов.
		/// </summary>
		public ItemList Details {
			get {
				if ( detailsFields == null ) {
					detailsFields = new ItemList();
					if ( AllowMasterDetail && Fields != null ) {
						foreach ( Field field in Fields ) {
							if ( field.Table ) {
								detailsFields.Add( field );
							}
						}
					}
				}
				return detailsFields;
			}
		}

		/// <summary>
		/// Список расчетных элементов данных.
		/// </summary>
		xmlNodeList Elements {
			get {
				// Выбор всех элементов относящихся к первому уровню основанных на тестовом XQuery выражении
				xmlNodeList xmlNodes;
				// In tree mode, table rows are taken from all descendant levels rather than direct
				// children only.
				string treeSelect = TreeMode ? "descendant::" : string.Empty;

        Index indexContext = RunContext as Index;
        if ( indexContext != null ) {
          // получить результаты поиска
          if ( !String.IsNullOrEmpty( Filter ) ) {
            xmlNodes = GetIndexDataRoot( indexContext, Filter ).ChildElements;
          }
          // список объектов по умолчанию
          else {
            xmlNodes = indexContext.XmlDoc.SelectNodes( "*/*" );
          }
        }
        else if ( ownerDataSet != null && slaveIndex > -1 && ownerDataSet.Count > slaveIndex ) {
          xmlNodes = ownerDataSet[slaveIndex].SelectNodes( RunContext.Name ); 
        }
        else if ( DataRoot != null && !DataRoot.IsDisposed ) {
          // объекты
          if ( RunContext is Object ) {
							// For an Object context, rows are the top-level elements of the whole
							// owner document.
							xmlNodes = DataRoot.OwnerDocument.SelectNodes( XPATH_SELECT_ALL );
          }
          else if ( TabDataField == null ) {
							xmlNodes = DataRoot.ChildElements;
          }
          // поле таблица
          else {
            xmlNodes = DataRoot.SelectNodes( treeSelect + TabDataField.Name );
          }
        }
        else {
					xmlNodes = xmlNodeList.Empty;
        }
        return xmlNodes;
      }
		}

		#endregion

	}

}
