/*
 * Defines a table field type: a field whose value is a set of rows, with its own settings stored
 * as attributes of its definition element. Each setting is read and written through GetAttrValue
 * and SetAttrValue using the attribute names held in constants. Editor attributes name editor
 * types by assembly-qualified string. Some inherited behaviour is pinned for tables: UseBase and
 * EditInGroup always read false, and the field is hidden in grids once it has subfields.
 */
using System.ComponentModel;
using System.Drawing.Design;
using qualenix.Attributes;

namespace qualenix
{
	public class TableField : Field
	{
		/// <summary>
		/// These constants are the XML attribute names under which each setting is stored, so
		/// renaming one would cut the link to settings already saved.
		/// </summary>
		const string ATTR_NAME_MARK_ON_DEL = "MarkOnDel";
		const string ATTR_NAME_LOCK_DELETE = "LockDeleteRows";
		const string ATTR_NAME_LOCK_DELETE_BRANCH = "LockDeleteBranches";
		const string ATTR_NAME_LOCK_ADD = "LockAdd";
		const string ATTR_NAME_LOCK_CLONE = "LockClone";
		const string ATTR_NAME_KEY_FIELD = "KeyField";
		const string ATTR_NAME_SCAN_FIELD = "ScanField";
		const string ATTR_NAME_QTT_FIELD = "QttField";
		const string ATTR_NAME_TAB_CONTROL = "TabControl";
		/// <summary>
		/// The editor is referenced by a type-name string, so that assembly is only resolved when
		/// the property grid opens the editor.
		/// </summary>
		const string EDITOR_TYPE_NAME_SELECT_FIELD = "qualenix.AttributeEditors.SelectField, qualenixLib";
		const string CATEGORY_NAME_SCANER = "Сканер";
		const string CATEGORY_NAME_VIEW = "Вид";
		
		/// <summary>
		/// Tables never use a base value; writes are ignored and the property is hidden from the
		/// grid.
		/// </summary>
		[Browsable(false)]
		public override bool UseBase
		{
			get { return false;  }
			set {  }
		}
		
		public override ItemList Fields
		{
			get
			{
				return base.Fields;
			}
		}
		
		/// <summary>
		/// A table with at least one subfield is always hidden in grids, whatever the stored flag
		/// says; the setter still stores the flag.
		/// </summary>
		public override bool HideOnGrid
		{
			get
			{
				return Fields.Count > 0 || base.HideOnGrid;
			}
			set
			{
				base.HideOnGrid = value;
			}
		}
		
		[Browsable(false)]
		public override bool EditInGroup
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public override int ImageIndex { get { return base.ImageIndex; } }

		/// <summary>
		/// MarkOnDel keeps deleted rows stored with a deletion mark instead of removing them.
		/// </summary>
		[DefaultValue(false)]
		[Description("При удалении записи будут сохраняться с пометкой удаления")]
		[DisplayName("Метить при удалении")]
		public bool MarkOnDel { 
			get { 
				return GetBoolAttrValue(ATTR_NAME_MARK_ON_DEL); 
			}
			set { 
				SetAttrValue(ATTR_NAME_MARK_ON_DEL, value); 
			} 
		}
		
		/// <summary>
		/// Each lock flag defaults to false when its attribute is absent, matching the DefaultValue
		/// attribute.
		/// </summary>
		[Category("Вид")]
		[DefaultValue(false)]
		[DisplayName("Запретить удаление строк")]
		public bool LockDelete { 
			get { 
				return GetBoolAttrValue(ATTR_NAME_LOCK_DELETE); 
			} 
			set { 
				SetAttrValue(ATTR_NAME_LOCK_DELETE, value); 
			} 
		}
		
		[Category("Вид")]
		[DefaultValue(false)]
		[DisplayName("Запретить удаление веток")]
		public bool LockDeleteBranch { 
			get { 
				return GetBoolAttrValue(ATTR_NAME_LOCK_DELETE_BRANCH); 
			} 
			set { 
				SetAttrValue(ATTR_NAME_LOCK_DELETE_BRANCH, value); 
			} 
		}
		
		[Category("Вид")]
		[DefaultValue(false)]
		[DisplayName("Запретить добавление")]
		public bool LockAdd { 
			get { 
				return GetBoolAttrValue(ATTR_NAME_LOCK_ADD); 
			} 
			set { 
				SetAttrValue(ATTR_NAME_LOCK_ADD, value); 
			} 
		}
		
		[Category("Вид")]
		[DefaultValue(false)]
		[DisplayName("Запретить копирование")]
		public bool LockClone { 
			get { 
				return GetBoolAttrValue(ATTR_NAME_LOCK_CLONE); 
			} 
			set { 
				SetAttrValue(ATTR_NAME_LOCK_CLONE, value); 
			} 
		}
		
		/// <summary>
		/// KeyField holds a reference to a field inside the table, chosen with the select-field
		/// editor.
		/// </summary>
		[Category("Поля")]
		[DisplayName("Ключевое поле")]
		[Editor(EDITOR_TYPE_NAME_SELECT_FIELD, typeof(UITypeEditor))]
		public string KeyField { 
			get { 
				return GetAttrValue(ATTR_NAME_KEY_FIELD); 
			}
			set { 
				SetAttrValue(ATTR_NAME_KEY_FIELD, value); 
			} 
		}
		
		/// <summary>
		/// ScanField names a field inside the table; a non-empty value enables scanner input, and
		/// that field's type decides which objects are scanned.
		/// </summary>
		[Category(CATEGORY_NAME_SCANER)]
		[Description("Данное свойство инициирует ввод в таблицу данных через сканер. Значением свойства является указание на поле внутри таблицы, по типу которого будут сканироваться объекты.")]
		[DisplayName("Ссылка на источник")]
		[Editor(EDITOR_TYPE_NAME_SELECT_FIELD, typeof(UITypeEditor))]
		public string ScanField { 
			get { 
				return GetAttrValue(ATTR_NAME_SCAN_FIELD) ; 
			} 
			set { 
				SetAttrValue(ATTR_NAME_SCAN_FIELD, value); 
			} 
		}

		/// <summary>
		/// QttField names the field inside the table that holds the quantity for scanned rows.
		/// </summary>
		[Category(CATEGORY_NAME_SCANER)]
		[Description("Значением свойства является указание на поле внутри таблицы, которое содержит количественный показатель")]
		[DisplayName("Ссылка на количество")]
		[Editor(EDITOR_TYPE_NAME_SELECT_FIELD, typeof(UITypeEditor))]
		public string QttField { 
			get { 
				return GetAttrValue(ATTR_NAME_QTT_FIELD); 
			}
			set { 
				SetAttrValue(ATTR_NAME_QTT_FIELD, value); 
			}
		}
		
		/// <summary>
		/// The default value is hidden from the property grid but still passes through to the base
		/// field.
		/// </summary>
		[Browsable(false)]
		public override string Default
		{
			get { return base.Default; }
			set { base.Default = value; }
		}
		
		/// <summary>
		/// The fallback "GetTableControl" matches the DefaultValue attribute, so an absent
		/// attribute is shown as unchanged.
		/// </summary>
		[DefaultValue("GetTableControl")]
		[DisplayName("Контрол таблицы")]
		[Editor("qualenix.AttributeEditors.MethodListEditor, qualenixLib", typeof(UITypeEditor))]
		[qualenix.Attributes.MethodType(MethodType.TabControl)]
		public string TabControl {
			get { return GetAttrValue(ATTR_NAME_TAB_CONTROL, "GetTableControl"); }
			set { SetAttrValue(ATTR_NAME_TAB_CONTROL, value); }
		}

		public TableField()
		{
		}

		public TableField(Field field) : base(field) { }
		
		public TableField(xmlElement el, Item own) : base(el, own) { }
	}
}
