/*
 * Represents one field of a class's metadata, backed by an XML ATTR element whose attributes the
 * properties read and write. Most derived values are cached in private fields under typeSync,
 * fieldsSync or upgradeFileldSync, and Reset clears them and then resets the owner, so a change
 * makes the owner rebuild its child list too. The field's type is resolved to a Class that
 * supplies nested fields, wrapped as TypeClassField or AbstractClassField, ahead of the field's
 * own ATTR children. Method calls go through Run, which looks in the type class, the system link
 * class, the connection and the owning class in turn, serialized by runSync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace qualenix
{
	/// <summary>
	/// A field can own nested fields (IFieldOwner), so fields form a tree whose paths are built
	/// from the owner chain.
	/// </summary>
	public class Field : ClassItem, IFieldOwner, IEventHandler
	{
		/// <summary>
		/// Parsed font, built on first read and dropped when the Font setter runs or on Dispose.
		/// </summary>
		System.Drawing.Font _font;
		XQueryCompiled _default_xq;
		XQueryCompiled _value_list_XQ;
		/// <summary>
		/// Cached child list built by the Fields getter under fieldsSync; Reset nulls it so the
		/// next read rebuilds it.
		/// </summary>
		internal ItemList _fields;
		ItemList _type_class_list;
		protected Class _type_class;
		Field _upgrade_field;
		PropertyDescriptor _field_descriptor;
		internal string _format;
		protected string _type;
		public bool IsInherited;
		public bool IsStatic;
		/// <summary>
		/// Tri-state cache for Table: None means the List attribute has not been read yet.
		/// </summary>
		protected StateBool _tab;
		/// <summary>
		/// Both indexers go through Fields, so reading one builds the child list if needed.
		/// </summary>
		public object this[int index] { get { return Fields[index]; } }
		public object this[string index] { get { return Fields[index]; } }
		[Category("Main"), Description("Реальное название поля. Используется для вычислений и прочих манипуляций с полем")]
		[DisplayName("Имя"), ReadOnly(true)]
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}
		public virtual System.Drawing.Font Font
		{
			get
			{
				// The setter stores the font as a string and clears the cache, so the next read
				// parses that string again.
				return _font ?? (_font = Utils.StringToFont(GetAttrValue("Font")));
			}
			set
			{
				SetAttrValue("Font", FontConverter.ConvertToString(value));
				_font = null;
			}
		}
		[Browsable(true), DefaultValue(typeof(Color), "Black")]
		[Description("Цвет текста в редакторе поля"), DisplayName("Цвет текста")]
        public override Color ForeColor
		{
            get
            {
                string str;
                // With no root, after disposal or with an empty attribute the base colour is used
                // instead of anything stored.
                if (Root == null || IsDisposed || string.IsNullOrEmpty(str = Root.GetAttribute("ForeColor")))
                return base.ForeColor;
                Color c = Color.FromName(str);
                int argb;
                // A name that is not a known colour is tried as hex ARGB: "FF0000FF" parses to
                // -16776961, which FromArgb turns into opaque blue. The setter writes Color.Name,
                // which is this hex form for unnamed colours, so the round trip holds.
                if (!c.IsKnownColor && int.TryParse(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
                    return Color.FromArgb(argb);
                return c;
            }
            set { if (Root != null && !IsDisposed) Root.SetAttribute("ForeColor", value.Name); }
        }
		public enum SetValMode
		{
			Default = 0,
			FocusLost = 1,
			Timer = 2
		}
		[Browsable(true), DefaultValue(SetValMode.Default), DisplayName("Режим установки значения")]
		public SetValMode SetValueMode { get { return (SetValMode)GetEnumAttrValue("SetValueMode", typeof(SetValMode)); } set { SetAttrValue("SetValueMode", value); } }
		[Browsable(true), DefaultValue(1000), Description("Только для режима установки значения Timer"), DisplayName("Интервал таймера установки значения")]
		public int SetValueTimerInterval { get { return GetIntAttrValue("SetValueTimerInterval", 1000); } set { SetAttrValue("SetValueTimerInterval", value); } }
		[Category("Main"), Description("Текст, отображаемый в пустом поле. Исчезает при редактировании поля")]
		[DisplayName("Подсказка")]
		public string Prompt { get { return GetAttrValue("Prompt"); } set { SetAttrValue("Prompt", value); } }
		[Category("Main"), Description("Название поля, отображаемое на экране")]
		[DisplayName("Подпись")]
		public override string Label { get { return base.Label; } set { base.Label = value; } }
		[Category("Main"), DefaultValue(false), DisplayName("Табличное"), Description("При установленном значении 'true', поле работает как табличная часть")]
		public virtual bool Table
		{ // колонка таблицы
			get
			{
				// The value is read from the List attribute once and kept in _tab until the setter
				// sets it back to None.
				if (_tab == StateBool.None)
					_tab = (GetBoolAttrValue("List") ? StateBool.True : StateBool.False);
				return _tab == StateBool.True;
			}
			set
			{
				// The setter notifies the owner, not the field itself, since the owner's Fields
				// builds a TableField for elements with List set.
				_tab = StateBool.None;
				SetAttrValue("List", value);
				Owner.FireOnChange();
			}
		}
		[Category("Значения"), Description("Выражение XPath для вычисления значения поля.\r\nВычисления производятся либо когда поле пустое, либо если установлен атрибут 'Только чтение'")]
		[DisplayName("Выражение"), Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor)), qualenix.Attributes.ExpressionContext("XSource"), qualenix.Attributes.SourceProperty("Type")]
		public virtual string XValue
		{
			get { return GetAttrValue("XValue").Trim(); }
			set
			{
				// Giving a computed expression to a field that had none makes it read-only, but
				// only when ReadOnly is exactly "False"; this check reads the old XValue, so it
				// must come before the attribute is written.
				if (XValue.Length == 0 && value.Length > 0 && ReadOnly == "False")
					ReadOnly = "True";
				SetAttrValue("XValue", value);
			}
		}
		[Category("Значения"), Description("Выражение XQuery для создания вложенных узлов"), DisplayName("Конструктор для узлов")]
		[Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor)), qualenix.Attributes.ExpressionContext("XSource"), qualenix.Attributes.SourceProperty("Type")]
		public virtual string XNode
		{
			get { return GetAttrValue("XNode"); }
			set { SetAttrValue("XNode", value); }
		}
		[Category("Значения"), Description("Конструктор узлов будет работать при выполнении данного условия"), DisplayName("Условие для конструктора")]
		[Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
		public virtual string XNodeFilter
		{
			get { return GetAttrValue("XNodeFilter"); }
			set { SetAttrValue("XNodeFilter", value); }
		}
		[Category("Значения"), Description("Значение или ссылка на значение, устанавливаемое при создании нового объекта"), DisplayName("По умолчанию")]
		[Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor)), qualenix.Attributes.SourceProperty("Type")]
		public virtual string Default
		{
			get { return GetAttrValue("Default"); }
			set { SetAttrValue("Default", value); }
		}
		string _read_only;
		[Category("Ограничения"), DefaultValue("False"), Description("Запрещает изменения в поле, используется для рассчитываемых значений")]
		[Editor("qualenix.AttributeEditors.TrueFalseEditor, qualenixLib", typeof(UITypeEditor)), DisplayName("Только чтение")]
		public virtual string ReadOnly
		{
			get
			{
				// Cached as a string; the setter updates cache and attribute together and Reset
				// nulls the cache.
				if (_read_only == null)
					_read_only = GetAttrValue("ReadOnly", "False");
					return _read_only;
			}
			set
			{
				_read_only = value;
				SetAttrValue("ReadOnly", value);
			}
		}
		[Category("Ограничения"), DefaultValue("False"), Description("Скрывает поле при редактировании объекта")]
		[Editor("qualenix.AttributeEditors.TrueFalseEditor, qualenixLib", typeof(UITypeEditor)), DisplayName("Скрыть при редактировании")]
		public virtual string HideOnEdit
		{
			get
			{
				// Access level wins over the attribute: if ViewAccess is above AccessLevel the
				// field is hidden whatever HideOnEdit says.
				if (ViewAccess > AccessLevel)
					return "True";
				if (Owner == null)
					return "False";
				string _hide = GetAttrValue("HideOnEdit");
				if (string.IsNullOrEmpty(_hide))
					_hide = "False";
				return _hide;
			}
			set
			{
				SetAttrValue("HideOnEdit", value);
			}
		}
		[Category("Ограничения"), DefaultValue(false), Description("Скрывает поле при отображениии в виде табличной колонки объекта"), DisplayName("Скрыть в таблице")]
		public virtual bool HideOnGrid
		{
			// Same access rule as HideOnEdit, then the stored flag.
			get { return ViewAccess > AccessLevel || GetBoolAttrValue("HideOnGrid"); }
			set { SetAttrValue("HideOnGrid", value); }
		}
		[DisplayName("Клонируемое"), Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
		public string MultiField { get { return GetAttrValue("MultiField"); } set { SetAttrValue("MultiField", value); } }
		[Browsable(false), Category("Main"), Description("Полный путь")]
		public override string FullPath
		{
			get
			{
				// Nested paths drop the "@" from the ancestors and keep it on the last step: field
				// City inside Address gives "Address/@City", and inside a static Address
				// "STATIC/Address/@City".
				var parent = Owner as Field;
				if (parent != null)
					return parent.FullPath.Replace("@", string.Empty) + "/@" + Name;
				string path = (IsStatic ? "STATIC/@" : "@") + Name;
				return path;
			}
		}
		internal XQueryCompiled defaultXQ
		{
			get
			{
				// Compiled once from Default wrapped in string(), so Default "@Date" becomes
				// "string(@Date)"; stays null while Default is empty and is cleared by Reset.
				if (_default_xq == null && !string.IsNullOrEmpty(this.Default))
					_default_xq = XQueryCompiled.CreateForSelect("string(" + this.Default + ")");
				return _default_xq;
			}
		}

        [Category("Main"), Description("Тип данных поля. Любой класс является типом данных.")]
		[DisplayName("Тип"), Editor("qualenix.AttributeEditors.TypeEditor, qualenixLib", typeof(UITypeEditor)), Browsable(true)]
		public virtual string Type
		{
			get
			{
				// The resolved type class's DisplayLabel takes priority over the Type attribute.
				// When both are empty a few names get a fixed type; any other name caches
				// string.Empty, which still counts as computed.
				lock (typeSync)
				{
					if (_type == null)
					{
						if (_type_class != null)
							_type = _type_class.DisplayLabel;
						else
							_type = GetAttrValue("Type");
						if (string.IsNullOrEmpty(_type))
							switch (Name)
							{
								case "Author":
								case "User":
								case "Owner":
									_type = "User"; break;
								case "date":
								case "update":
								case "link_date":
									_type = "DateTime"; break;
								default:
									_type = string.Empty;
									break;
							}
					}
					return _type;
				}
			}
			set
			{
				// Writing the type clears every cache that depends on it, including the upgrade
				// field and icon index, before Reset and the change event run outside the update
				// scope.
				using (new UpdateObject(Class))
				{
					SetAttrValue("Type", value);
					lock (upgradeFileldSync)
						_upgrade_field = null;
					lock (typeSync)
					{
						_type = null;
						_type_class = null;
						_type_class_is_checked = false;
					}
					_image_index = -1;
				}
				Reset();
				FireOnChange();
			}
		}
		[Browsable(true), Category("Main"), Description("Ссылка на класс, являющийся типом поля"), DisplayName("Тип (ссылка)"), ReadOnly(true)]
		public virtual Class TypeClass
		{
			get
			{
				lock (typeSync)
				{
					// Resolution happens once per Reset; _type_class_is_checked stops an
					// unresolvable type from being looked up on every read.
					if (!_type_class_is_checked && _type_class == null && this.Type.Length > 0)
					{
						_type_class_is_checked = true;
						string str = GetAttrValue("Type");
						if (str.Length == 0)
							str = Type;
						// On failure the leading path segment is dropped and the lookup repeats:
						// "A/B/C" is tried as "A/B/C", then "B/C", then "C". A string starting
						// with '/' becomes empty and ends the loop.
						while (_type_class == null && str.Length > 0)
						{
							_type_class = GetClass(str, true);
							if (_type_class == null && str != Type)
								_type_class = GetClass(Type, true);
							if (_type_class == null)
							{
								int i = str.IndexOf('/');
								str = i > 0 ? str.Substring(i + 1) : string.Empty;
							}
						}
                        // Limits self-referencing nesting: if more than two fields up the owner
                        // chain already have this type class, this field is left untyped, which
                        // also leaves its Fields without type-class children.
                        if (_type_class != null && Owner is Field && (Owner as Field).GetRefCount(_type_class) > 2)
                            _type_class = null;
					}
					return _type_class;
				}
			}
			set
			{
				if (TypeClass != value)
				{
					// Setting Type resets the caches, so the chosen class is stored afterwards and
					// marked checked, letting the getter return it without looking it up again.
					this.Type = value != null ? GetRelativeId(value) : string.Empty;
					Reset();
					lock (typeSync)
					{
						_type_class = value;
						_type_class_is_checked = _type_class != null;
					}
				}
			}
		}
        /// <summary>
        /// Counts this field and each ancestor field whose TypeClass is the given class; each level
        /// triggers that field's own type resolution.
        /// </summary>
        int GetRefCount(Class cls)
        {
            int res = (TypeClass == cls ? 1 : 0);
            Field parent = Owner as Field;
            if (parent != null)
                res += parent.GetRefCount(cls);
            return res;
        }
		/// <summary>
		/// Fields builds a LogField for elements with UseBase set, and GetFieldControl picks
		/// GetLogFieldControl for them.
		/// </summary>
		[Category("Main"), DisplayName("Использовать основание"), DefaultValue(false)]
		public virtual bool UseBase
		{
			get { return GetBoolAttrValue("UseBase"); }
			set { SetAttrValue("UseBase", value); }
		}
		[Browsable(false)] public bool HasAbstractChild
		{
			get { return TypeClass != null && TypeClass.IsAbstract && TypeClass.Classes.Count > 0; }
		}
		[Browsable(false)] public bool HasAbstractOwner
		{
			get { return Owner as Field != null && (Owner as Field).TypeClass != null && (Owner as Field).TypeClass.IsAbstract; }
		}
		public override ItemType ItemType
		{
			get { return ItemType.Field; }
		}
		protected virtual bool HideFields { get { return false; } }
		[DisplayName("Групповое редактирование"), DefaultValue(false), Browsable(false), Category("Значения")]
		public virtual bool EditInGroup
		{
			get { return GetBoolAttrValue("EditInGroup"); }
			set { SetAttrValue("EditInGroup", value); }
		}
		/// <summary>
		/// Undefined acts as the not-yet-read marker for the cached access level.
		/// </summary>
		AccessLevel _view_access = AccessLevel.Undefined;
		[DisplayName("Уровень доступа"), Category("Ограничения"), Description("Устанавливается минимальный уровень прав, при которых видно данное поле")]
		[DefaultValue(qualenix.AccessLevel.None)]
		public AccessLevel ViewAccess
		{
			get
			{
				if (_view_access == AccessLevel.Undefined)
					_view_access = (AccessLevel)GetEnumAttrValue("ViewAccess", typeof(AccessLevel));
				return _view_access;
			}
			set
			{
				_view_access = value;
				SetAttrValue("ViewAccess", (int)value);
			}
		}
		[Browsable(false)]
		public object Events { get { return _events ?? (_events = new FieldEvents(this)); } }
		[Browsable(false)]
		public PropertyDescriptor FieldDescriptor
		{
			// Built by running the GetFieldDescriptor method through Run and cached until Reset or
			// Dispose.
			get { return _field_descriptor ?? (_field_descriptor = (PropertyDescriptor)Run("GetFieldDescriptor")); }
		}
		static FontConverter FontConverter = new FontConverter();
		protected object typeSync = new object();
		/// <summary>
		/// Static and instance fields live in different sections of the class XML, chosen by
		/// IsStatic.
		/// </summary>
		protected override string SectName { get { return IsStatic ? "STATIC" : "METADATA"; } }
		protected override string RootName { get { return "ATTR"; } }
		[Browsable(true)]
		public override string Category
		{
			// Without a stored category the part of the label before the first '|' is used: Label
			// "Address|City" gives "Address".
			get
			{
				string _category = base.Category;
				if (string.IsNullOrEmpty(_category))
				{
					int index = Label.IndexOf('|');
					if (index >= 0)
						_category = Label.Substring(0, index);
				}
				return _category;
			}
			set
			{
				base.Category = value;
			}
		}
		Dictionary<string, string> _values_map;
		[Browsable(false)]
		public Dictionary<string, string> ValuesMap
		{
			get
			{
				// Built once from GetValueList; only Dispose clears it. Blank entries are skipped.
				if (_values_map == null)
				{
					_values_map = new Dictionary<string, string>();
					foreach (string val in GetValueList())
						if (val.Trim().Length > 0)
						{
							// An entry "Moscow=MSK" adds the key "Moscow" with the value "MSK";
							// "X" maps to itself and "=MSK" maps "MSK" to "MSK". When two entries
							// share a key the first one stays.
							string key = val, value = val;
							var i = key.IndexOf('=');
							if (i >= 0)
							{
								key = key.Substring(i + 1);
								value = value.Substring(0, i);
							}
							if (value.Length == 0)
								value = key;
							if (!_values_map.ContainsKey(value))
								_values_map.Add(value, key);
						}
				}
				return _values_map;
			}
		}
		protected XQueryCompiled ValueListXQ
		{
			get
			{
				// Recompiled on every read while RecalcValueList is set. A list starting with a
				// quote keeps its written order, otherwise distinct values are sorted; either way
				// they are joined with '\n', which GetValueList splits on.
				if (_value_list_XQ == null || RecalcValueList)
				{
					string prIF = this.ValueList.StartsWith("'", StringComparison.Ordinal) || this.ValueList.StartsWith("\"", StringComparison.Ordinal) ?
						"string-join(for $a in distinct-values((" + this.ValueList + ")) return string($a), '\n')" :
						"string-join(for $a in distinct-values((" + this.ValueList + ")) order by $a return string($a), '\n')";
					_value_list_XQ = XQueryCompiled.CreateForXquery(prIF);
				}
				return _value_list_XQ;
			}
		}
		[Browsable(false)]
		public ItemList AllFields
		{
			get
			{
				// Returns an empty list for fields whose type class has its own fields. Otherwise
				// it returns this field's children and descends into the children that belong to
				// the same class.
				ItemList res = new ItemList();
				if (this.TypeClass == null || this.TypeClass.Fields.Count == 0)
					foreach (Field fld in Fields)
					{
						res.Add(fld);
						if (fld.Class == this.Class)
							res.AddRange(fld.AllFields);
					}
				return res;
			}
		}
		[Browsable(false)]
		public bool InTable
		{
			// True when any ancestor field, not just the direct owner, is a table field.
			get { return Owner as Field != null && ((Owner as Field).Table || (Owner as Field).InTable); }
		}
		[Browsable(false)]
		public IFieldOwner FieldOwner
		{
			get { return Owner as IFieldOwner; }
		}
		[Browsable(false)] public virtual string[] Formats { get { return new string[0]; } }
		[Browsable(false)]
		public virtual Field UpgradeField
		{
			get
			{
				lock (upgradeFileldSync)
				{
					if (_upgrade_field == null)
					{
                        // An override is looked up only for typed fields of the ixreTra assembly,
                        // and not in add-in mode. In every other case the field upgrades to
                        // itself.
                        if (this.TypeClass == null || Connection.CoreMode == CoreMode.AddIn || this.GetType().Assembly.GetName().Name != "ixreTra")
                            _upgrade_field = this;
                        else
						try { _upgrade_field = (Field)this.Run("OverrideField"); }
						catch { }
						// A null result or an exception from OverrideField also leaves the field
						// upgrading to itself; the result stays cached until Type is set.
						if (_upgrade_field == null)
							_upgrade_field = this;
					}
					return _upgrade_field;
				}
			}
		}
		public override Item Owner
		{
			// A field without an explicit owner is owned by the connection, which makes it a
			// top-level field for path building.
			get { return _owner ?? (_owner = this.Connection); }
		}
		[DisplayName("Формат"), Category("Вид"), Editor("qualenix.AttributeEditors.FormatEditor, qualenixLib", typeof(UITypeEditor))]
		public virtual string Format
		{
			get
			{
				// An empty string counts as not cached, so a field with no Format attribute reads
				// the attribute on every access.
				if (string.IsNullOrEmpty(_format))
					_format = GetAttrValue("Format");
				return _format;
			}
			set
			{
				_format = value;
				SetAttrValue("Format", value);
			}
		}
		[DisplayName("Источник значений"), Category("Выпадающий список")]
		[Description("Выражение XQuery для получения списка выпадающих значений. Если указать ссылку на само ЭТО поле, список будет содержать значения этого поля из всех объектов класса")]
		[Editor("qualenix.AttributeEditors.ListSourceEditor, qualenixLib", typeof(UITypeEditor))]
		public virtual string ValueList
		{
			get { return GetAttrValue("ValueList"); }
			set { SetAttrValue("ValueList", value); }
		}
		[Browsable(true), Category("Выпадающий список"), DefaultValue(false), DisplayName("Обновлять список при изменении объекта")]
		public bool RecalcValueList
		{
			get { return GetBoolAttrValue("RecalcValueList"); }
			set { SetAttrValue("RecalcValueList", value); }
		}
		[DisplayName("Редактировать текст"), Category("Выпадающий список"), DefaultValue(false)]
		public virtual bool EditValueList
		{
			get { return GetBoolAttrValue("EditValueList", false); }
			set { SetAttrValue("EditValueList", value); }
		}
		[Browsable(false)]
		public override int ImageIndex
		{
			get
			{
				// -1 marks the icon as not yet computed; the Type setter sets it back to -1.
				if (_image_index < 0)
					_image_index = Images.GetFieldIconIndex(this);
				return _image_index;
			}
		}
		[Browsable(false)]
		public override Item Parent
		{
			get
			{
				// Only inherited fields have a parent, the same-named field in the base
				// definition, and the result is cached in _parent.
				if (!IsInherited)
					return null;
				if (_parent == null && Owner != null)
				{
					if (Owner is Class)
					{
						// For a class-owned field the parent is looked up in the owner's parent
						// class, or its Class, among static or instance fields to match this
						// field.
						Class cls = Owner.Parent as Class ?? Owner.Class;
						if (cls != null)
						{
							ItemList list = IsStatic ? cls.StaticFields : cls.Fields;
							if (list.ContainsKey(Name))
								_parent = list[Name];
						}
					}
					else
					{
						Field ownerField = Owner as Field;
						if (ownerField != null)
						{
							// For a nested field the parent is the same-named child of the owner
							// field's own parent.
							Field parentField = ownerField.Parent as Field;
							if (parentField != null && parentField.Fields.ContainsKey(Name))
								_parent = parentField.Fields[Name];
						}
					}
				}
				return _parent;
			}
		}
		[Browsable(false)]
		public override ItemList Fields
		{
			get
			{
				lock (fieldsSync)
				{
					if (_fields != null)
						return _fields;
					// Children are added in a fixed order and duplicate names are skipped, so
					// earlier entries win: type-class fields hide same-named ATTR children of this
					// field.
					_fields = new ItemList(UniqueType.Name);
					if (HideFields)
						return _fields;
					Field fld = null;
					if (TypeClass != null)
					{
						foreach (Field typeField in TypeClass.Fields)
						{
							fld = new TypeClassField(this, typeField);
							fld.IsStatic = IsStatic;
							_fields.Add(fld);
						}
						// An abstract type class adds one child per subclass that has subclasses
						// or fields, in sorted order.
						if (TypeClass.Abstract)
							foreach (Class cls in TypeClass.Classes.Sorted)
								if (cls.AllClasses.Count != 0 || cls.Fields.Count != 0)
								{
									fld = new AbstractClassField(this, cls);
									fld.IsStatic = IsStatic;
									_fields.Add(fld);
								}
					}
					if (!(this is AbstractClassField))
					{
						// A field without a root first looks for its element under the class root
						// by ItemPath, then under the METADATA of the nearest typed ancestor at
						// the same relative path. Reading Fields can therefore set Root.
						if (Root == null && this.Class != null)
							Root = this.Class.Root.SelectElement(ItemPath);
						if (Root == null && this.Class != null)
							for (Field own = Owner as Field; own != null && Root == null; own = own.Owner as Field)
								if (own.TypeClass != null)
									Root = own.TypeClass.Root.SelectElement("METADATA" + ItemPath.Replace(own.ItemPath, ""));
						if (Root != null)
							foreach (xmlElement el in Root.SelectNodes("(ATTR[@i], ATTR[not(@i)])[string(@Hide) != 'True'][string(@Name) != '']"))
							{
								string name = el.GetAttribute("Name");
								if (name.Length != 0 && !_fields.ContainsKey(name))
								{
									// List makes a TableField and UseBase a LogField; List is
									// checked first when both are set.
									if (el.GetBool("List"))
										fld = new TableField(el, this);
									else if (el.GetBool("UseBase"))
										fld = new LogField(el, this);
									else
										fld = new Field(el, this);
									fld.IsStatic = IsStatic;
									_fields.Add(fld);
								}
							}
					}
					return _fields;
				}
			}
		}
		[Browsable(false)]
		public bool topField
		{
			get
			{
				// A field of its own counts as top when it is first in its owner's list or follows
				// an inherited field; inherited fields always count as top.
				if (Parent == null)
				{
					int index = FieldOwner.Fields.IndexOf(this);
					return index == 0 || index > 0 && FieldOwner.Fields[index - 1].Parent != null;
				}
				return true;
			}
		}
		[Browsable(false)]
		public bool bottomField
		{
			get
			{
				// Bottom when inherited, last in the owner's list, without a root, or when its XML
				// element has no next sibling.
				return Parent != null || FieldOwner.Fields.IndexOf(this) == FieldOwner.Fields.Count - 1 || Root == null || Root.NextSibling == null;
			}
		}
		public ItemList TypeClassList
		{
			get
			{
				lock (typeSync)
				{
					if (_type_class_list == null)
						_type_class_list = (ItemList)Run("GetTypeClassList");
					return _type_class_list;
				}
			}
		}
		[DisplayName("Аудио"), Category("Сервис"), Browsable(false), Editor("qualenix.AttributeEditors.AudioEditor, qualenixLib", typeof(UITypeEditor))]
		public string Audio { get { return GetAttrValue("Audio"); } set { SetAttrValue("Audio", value); } }
		[Browsable(false)]
		public override string Path
		{
			get { return ContextPath + "/@" + Name; }
		}
		[Browsable(false)]
		public virtual string ContextPath
		{
			get
			{
				Field parent = Owner as Field;
				if (parent == null)
					return "*";
				return parent.Path.Replace("@", string.Empty);
			}
		}
		object upgradeFileldSync = new object();
		protected Field() { }
		/// <summary>
		/// Copies identity and type caches from another field; a null source leaves an empty field.
		/// </summary>
		public Field(Field field)
		{
			if (field == null)
				return;
			_name = field.Name;
			_type = field._type;
			_type_class = field._type_class;
            // A class-owned source shares its XML element; a nested source takes the element of
            // the same-named field in its owner's type class, if any, and otherwise no root is
            // set.
            if (field.Owner is Class)
                _root = field._root;
            else if (field.Owner is Field)
            {
                Field parfld = field.Owner as Field;
                if (parfld.TypeClass != null && parfld.TypeClass.Fields.ContainsKey(field.Name))
                    _root = parfld.TypeClass.Fields[field.Name].Root;
            }
			IsInherited = field.IsInherited;
			_parent = field.Parent;
			_owner = field.Owner;
			_format = field.Format;
			IsStatic = field.IsStatic;
		}
		public Field(xmlElement el, Item own)
		{
			// An element counts as inherited if its i flag is set or it has a non-blank inherit
			// attribute.
			IsInherited = el.GetBool("i") || !string.IsNullOrWhiteSpace(el.GetAttribute("inherit"));
			_root = el;
			_name = el.GetAttribute("Name");
			_label = el.GetAttribute("Label");
			_owner = own;
		}
		protected object runSync = new object();
        protected object fieldsSync = new object();
		/// <summary>
		/// Releases the owned child list, compiled queries and font and drops the other caches
		/// before calling the base Dispose; a second call returns at once.
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed)
				return;
			lock (typeSync)
			{
				_type_class = null;
				_type = null;
				if (_type_class_list != null)
				{
					_type_class_list.Clear();
					_type_class_list = null;
				}
			}
			_field_descriptor = null;
			if (_fields != null)
			{
				_fields.Dispose();
				_fields = null;
			}
			if (_default_xq != null)
			{
				_default_xq.Dispose();
				_default_xq = null;
			}
			if (_value_list_XQ != null)
			{
				_value_list_XQ.Dispose();
				_value_list_XQ = null;
			}
			if (_default_xq != null)
			{
				_default_xq.Dispose();
				_default_xq = null;
			}
			if (_font != null)
			{
				_font.Dispose();
				_font = null;
			}
			if (_fields != null)
			{
				_fields.Clear();
				_fields = null;
			}
			if (_values_map != null)
			{
				_values_map.Clear();
				_values_map = null;
			}
			base.Dispose();
		}
		/// <summary>
		/// Targets that cannot own fields are ignored, and drop modes other than Move and Copy do
		/// nothing.
		/// </summary>
		public override void doDrop(Item target, ItemDropMode mode)
		{
			IFieldOwner targetOwner = target as IFieldOwner;
			if (targetOwner == null)
				return;
			switch (mode)
			{
				case ItemDropMode.Move:
					copyTo(targetOwner, true);
					break;
				case ItemDropMode.Copy:
					copyTo(targetOwner, false);
					break;
			}
		}
		public FieldDescription getFieldDescription()
		{
			return new FieldDescription(Name, Label, Type, Table);
		}
        /// <summary>
        /// A field target receives children under its own root, which may be null. A class target
        /// gets a STATIC or METADATA section matching the source field, created if missing.
        /// </summary>
        static xmlElement getRootElement(Field from, IFieldOwner to)
        {
            Field fld = to as Field;
            if (fld != null)
                return fld.Root;
            Class cls = to as Class;
            if (cls != null)
            {
                string nn = from.IsStatic ? "STATIC" : "METADATA";
                return cls.Root.ForceElement(nn);
            }
            return null;
        }
		public void copyTo(IFieldOwner to, bool move)
		{
			// The owner's fields are looked up by name, since Fields skips duplicate names.
			if (to.Fields.ContainsKey(Name))
			{
				Messages.ShowPopupMessage("Поле с таким именем уже есть.");
				return;
			}
            // A new ATTR element is created under the target and filled from this field's element;
            // the target then builds the new field from XML the next time its field list is
            // rebuilt.
            xmlElement _to_root = getRootElement(this, to);
            if (_to_root == null)
            {
                Messages.ShowPopupMessage("Копирование не удалось! _to_root == null!");
                return;
            }
			xmlElement el = _to_root.CreateElement("ATTR");
			if (el == null)
			{
				Messages.ShowPopupMessage("Копирование не удалось! el == null!");
				return;
			}
            el.UpdateFrom(this.Root, true);
			// For a move, the source is removed only after the copy has been created.
			if (move)
				Remove();
			this.FireOnChange();
		}
		public string LoadFile(string file_name)
		{
			string res = string.Empty;
			// Walks up the Class chain until one class returns non-empty content; field Photo and
			// file "a.png" ask each class for "Photo\a.png".
			for (Class cls = this.Class; cls != null && string.IsNullOrEmpty(res); cls = cls.Class)
				res = cls.LoadFile(Name + @"\" + file_name);
			return res;
		}
		public override bool Equals(object obj)
		{
			// Beyond base equality, two fields must have the same runtime type and the same
			// resolved type class.
			return base.Equals(obj) && obj.GetType() == this.GetType() && obj is Field && (obj as Field).TypeClass == this.TypeClass;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		public Field GetField(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			name = name.Replace("@", string.Empty);
			ItemList fields = this.Fields;
			Field res = null;
			string[] aNames = name.Split('/');
			foreach (string aName in aNames)
			{
				if (!fields.ContainsKey(aName))
					return null;
				res = fields[aName] as Field;
				if (res != null)
					fields = res.Fields;
			}
			return res;
		}
        public virtual string[] GetValueList()
        {
            // A list expression shorter than two characters means no drop-down values.
            if (ValueList.Length < 2)
                return new string[0];
            // A ValueList that names this field itself, e.g. "@City" for a top-level City, lists
            // this field's values across all objects of the class.
            if (ValueList == this.FullPath)
                return GetValues();
            var obj = Class != null ? Class.Root : Root;
            // The compiled query runs against the class root when there is a class, else against
            // the field's own element.
            if (obj != null)
                return obj.XQuery(ValueListXQ).Split('\n');
            return new string[0];
        }
        public virtual string FormatValue(object value, string format)
		{
			return Utils.ObjectToString(value);
		}
		/// <summary>
		/// Chooses the control-building method by field kind and runs it through Run; a result that
		/// is not a Control comes back as null.
		/// </summary>
		public virtual Control GetFieldControl()
		{
            string mn;
            if (Table)
                mn = "GetTableControl";
            else if (GetBoolAttrValue("UseBase"))
                mn = "GetLogFieldControl";
			else
                mn = "GetFieldControl";
			return Run(mn) as Control;
		}
		#region Run methods
		public override object Run(Control ctrl, string method_name, params object[] param)
		{
			// Lookup order: the type class first; if the method is missing or has no Source and
			// the type class is not abstract, the system link class; then the connection if still
			// no method with a Source; finally the owning class if nothing was found. The item
			// where the method was found runs it with this field as context.
			lock (runSync)
			{
				Method mt = null;
                Item own = TypeClass;
                if (own != null)
                {
                    mt = TypeClass.FindMethod(method_name);
                    if ((mt == null || mt.Source == null) && !TypeClass.IsAbstract)
                    {
                        mt = ItemFactory.SystemLinkClass.FindMethod(method_name);
                        own = ItemFactory.SystemLinkClass;
                    }
                    else if (mt != null)
                        own = TypeClass;
                }
				if (mt == null || mt.Source == null)
				{
					mt = this.Connection.FindMethod(method_name);
					own = this.Connection;
				}
				if (mt == null && this.Class != null)
				{
					mt = this.Class.FindMethod(method_name);
					own = this.Class;
				}
				return own.RunMethod(ctrl, this, mt, param);
			}
		}
		public override object Run(Control ctrl, Method method, params object[] param)
		{
			if (method == null)
				return null;
			lock (runSync)
			{
				// An untyped field runs the method through its class's Domain.Class; with neither
				// class, or a null method, the result is null.
				Class cls = TypeClass ?? (this.Class != null ? this.Class.Domain.Class : null);
				if (cls != null)
					return cls.RunMethod(ctrl, this, method, param);
			}
			return null;
		}
		public override MethodState State(Method mt)
		{
            if (TypeClass != null)
            {
                // For a typed field, a method without a Source that the system link class defines
                // itself takes its state from the system link class; otherwise the state is
                // computed against the type class.
                if (mt != null && mt.Source == null && ItemFactory.SystemLinkClass != null)
                {
                    mt = ItemFactory.SystemLinkClass.FindMethod(mt.Name);
                    if (mt != null && mt.Source == ItemFactory.SystemLinkClass)
                        return ItemFactory.SystemLinkClass.State(this, mt);
                }
                return State(TypeClass, mt);
            }
			if (this.Class == null)
				return null;
			return State(null, mt);
		}
		#endregion
		public override bool Remove()
		{
			// Without an XML element there is nothing to remove, and false is returned.
			if (Root == null)
				return false;
			using (new UpdateObject(this.Class))
			{
				// A field of its own deletes its element; an inherited field is only marked Hide,
				// since its definition belongs to the base, and the Fields query then leaves it
				// out.
				if (Parent == null)
				{
					if (!Root.Remove())
						return false;
				}
				else
					Root.SetAttribute("Hide", true);
				this.Dispose();
			}
			return true;
		}
		public void MoveField(IFieldOwner fld, Item target, Item oldOwner, bool move)
		{
            // Copies this field's element into the target the same way copyTo does, then resets
            // and notifies before the optional removal.
            xmlElement _to_root = getRootElement(this, fld);
			if (_to_root == null)
				return;
			xmlElement el = _to_root.CreateElement("ATTR");
			if (el == null)
				return;
            el.UpdateFrom(this.Root, true);
			this.Reset();
			this.FireOnChange();
			if (move)
				Remove();
		}
		public void moveDown()
		{
			// Inherited fields and fields without a placed element cannot be reordered; the order
			// comes from the element's position among its siblings.
			if (Parent != null || Root == null || Root.ParentNode == null)
				return;
			try
			{
				// Moves the element after its next sibling; errors are shown to the user, and the
				// owner is notified because its child order changed.
				Root.ParentNode.InsertAfter(Root, Root.NextSibling);
				this.Reset();
				this.Owner.FireOnChange();
			}
			catch (Exception exc) { showException(exc); }
		}
		public void moveUp()
		{
			if (Parent != null || Root == null || Root.ParentNode == null)
				return;
			try
			{
				// Moves the element before its previous sibling, mirroring moveDown.
				Root.ParentNode.InsertBefore(Root, Root.PreviousSibling);
				this.Reset();
				Owner.FireOnChange();
			}
			catch (Exception exc) { showException(exc); }
		}
		public override void Reset()
		{
			Reset(ResetDepth.Self, ResetGoal.All);
		}
		/// <summary>
		/// Own caches are cleared first, so Fields here is rebuilt and the children reset are the
		/// newly built ones; the list is copied before the loop runs.
		/// </summary>
		public override void Reset(ResetDepth depth, ResetGoal goal)
		{
			Reset(goal);
			switch (depth)
			{
				case ResetDepth.AllChilds:
					ItemList items = new ItemList(Fields);
					items.AddRange(Methods);
					foreach (Item item in items)
						item.Reset(depth, goal);
					break;
				case ResetDepth.Childs:
					items = new ItemList(Fields);
					items.AddRange(Methods);
					foreach (Item item in items)
						item.Reset(ResetDepth.Self, goal);
					break;
			}
		}
		/// <summary>
		/// Clears the resolved caches and then resets the owner, so the reset climbs the owner
		/// chain and each owner drops its child list. _values_map, _font, _tab, _view_access and
		/// _upgrade_field are not cleared here.
		/// </summary>
		private void Reset(ResetGoal goal)
		{
			_default_xq = null;
			_format = null;
			lock (typeSync)
			{
				_type_class = null;
				_type_class_is_checked = false;
				_type_class_list = null;
			}
			_value_list_XQ = null;
			_field_descriptor = null;
			_fields = null;
			_read_only = null;
			_type = null;
			Item parent = this.FieldOwner as Item;
			if (parent != null)
				parent.Reset();
		}
		protected bool _type_class_is_checked = false;
		[Description("Содержит список уникальных значений данного поля из всех объектов"), Browsable(false)]
		public virtual string[] GetValues()
		{
			return Class.GetValues(Path);
		}
		public override void Rename(string new_name)
		{
			if (string.IsNullOrEmpty(new_name) || new_name == Name)
				return;
			// The name is corrected before the duplicate check, so the check and the stored name
			// use the same corrected form.
			new_name = Utils.CorrectFieldName(new_name);
			if (Owner.Fields[new_name] != null)
			{
                Messages.ShowDialogMessage("Поле с таким именем уже существует", "Внимание");
				return;
			}
			else
			{
				// Both the XML attribute and the cached _name are updated, then this field and its
				// owner are notified so lists keyed by name get rebuilt.
				SetAttrValue("Name", new_name);
				_name = new_name;
                Reset();
                FireOnChange();
                Owner.FireOnChange();
			}
		}
		public Field GetFieldByPath(string field_path)
		{
			if (string.IsNullOrEmpty(field_path))
				return null;
			// Recursive form of GetField: "Address/@City/@Zip" becomes "Address/City/Zip", Address
			// is found here and "City/Zip" is resolved by Address.
			field_path = field_path.Replace("@", string.Empty);
			string fld_name;
			int i = field_path.IndexOf('/');
			if (i >= 0)
			{
				fld_name = field_path.Substring(0, i);
				field_path = field_path.Remove(0, i + 1);
			}
			else
			{
				fld_name = field_path;
				field_path = string.Empty;
			}
			Field fld = null;
			if (Fields.ContainsKey(fld_name))
				fld = Fields[fld_name] as Field;
			if (field_path.Length > 0 && fld != null)
				return fld.GetFieldByPath(field_path);
			return fld;
		}
        public override string FullName
        {
            // Same scheme as FullPath but built from the owner's FullName rather than the field
            // chain.
            get { return Owner.FullName.Replace("@", "") + "/@" + Name; }
        }
        [Browsable(false)]
        public override string FullLabel
        {
            get { return Owner != null ? Owner.FullLabel + "/" + Label : Label; }
        }
        [Browsable(false)]
		public override string Id
		{
			get { return Name; }
		}
		[Browsable(false)]
		public xmlElement FieldsRoot
		{
			// Finds the same-named ATTR under the owner's fields root, or creates and appends one,
			// so reading this property can add an element to the document.
			get
			{
				if (Root != null)
					return Root;
				if (FieldOwner == null || FieldOwner.FieldsRoot == null)
					return null;
				Root = FieldOwner.FieldsRoot.SelectElement("ATTR[@Name='" + Name + "']");
				if (Root == null)
				{
                    Root = FieldOwner.FieldsRoot.OwnerDocument.CreateElement("ATTR");
					if (Root != null)
					{
						FieldOwner.FieldsRoot.AppendChild(Root);
						Root.SetAttribute("Name", Name);
					}
				}
				return Root;
			}
		}
        public override object Run(Control ctrl)
        {
            // Runs the default method of the type class, or of the owning class for untyped
            // fields.
            Class cls = TypeClass ?? Class;
            lock (runSync)
                return Run(ctrl, cls.DefaultMethodName);
        }
        [DisplayName("Проверка значения"), Category("Ограничения"), Editor("qualenix.AttributeEditors.ExpressionEditor, qualenixLib", typeof(UITypeEditor))]
        public string Validate { get { return GetAttrValue("Validate"); } set { SetAttrValue("Validate", value); } }
        [DisplayName("Обязательное"), Category("Ограничения"), DefaultValue("False"), Editor("qualenix.AttributeEditors.TrueFalseEditor, qualenixLib", typeof(UITypeEditor))]
        public virtual string Necessary
        {
            get
            {
                // Without an owner the field is never required; otherwise the stored value is
                // read, with "Necessory" as a second attribute name, and "False" when both are
                // empty.
                if (Owner == null)
                    return "False";
                string res = GetAttrValue("Necessary");
                if (res.Length == 0)
                {
                    res = GetAttrValue("Necessory");
                    if (res.Length == 0)
                        res = "False";
                }
                return res;
            }
            set { SetAttrValue("Necessary", value); }
        }
        /// <summary>
        /// Event expressions are stored as plain attributes of the field element and hidden from
        /// the property grid.
        /// </summary>
        [Browsable(false)] public string OnLink { get { return GetAttrValue("OnLink"); } set { SetAttrValue("OnLink", value); } }
        [Browsable(false)] public virtual string BeforeChangeValue { get { return GetAttrValue("BeforeChangeValue"); } set { SetAttrValue("BeforeChangeValue", value); } }
        [Browsable(false)] public virtual string AfterChangeValue { get { return GetAttrValue("AfterChangeValue"); } set { SetAttrValue("AfterChangeValue", value); } }
        [Browsable(false)] public virtual string BeforeObjectSave { get { return GetAttrValue("BeforeObjectSave"); } set { SetAttrValue("BeforeObjectSave", value); } }
    }
}
