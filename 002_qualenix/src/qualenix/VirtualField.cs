/*
 * Defines a field that is not read from a class's field list. It is built from a name, label, type
 * and format, or from a definition element, and it keeps its own class, owner, format and image
 * index.
 */
using System;
using System.Windows.Forms;

namespace qualenix
{
	public sealed class VirtualField : Field
	{
		#region Свойства
		public override Domain Domain
		{
			get
			{
				// Without a class the base domain is used; otherwise the class's domain wins.
				if (Class == null)
					return base.Domain;
				else
					return Class.Domain;
			}
		}
		protected internal override bool IsVirtual
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// The root is only what the element constructor stored; no lookup is made.
		/// </summary>
		public override xmlElement Root
		{
			get { return _root; }
		}

		string format;
		public override string Format {
			get{
				// A format set on this field overrides the inherited one; a null format falls back
				// to the inherited format.
				if (format != null)
					return format;
				return base.Format;
			}
			set {
				format = value;
			}
		}
		#endregion
		
		#region Конструкторы
		/// <summary>
		/// Name, label, type and format are read from the element's attributes, and the element is
		/// then kept as the root before the value list is loaded.
		/// </summary>
		public VirtualField(xmlElement field_element) : 
			this(field_element.GetAttribute("Name"), field_element.GetAttribute("Label"), field_element.GetAttribute("Type"), field_element.GetAttribute("Format"))
		{
			_root = field_element;
			GetValueList();
		}
		
		public VirtualField(xmlElement field_element, Class context) : this(field_element)
		{
			_class = context;
		}

        public VirtualField(string name) {
            _name = name;
        }

		public VirtualField(string name, Class context) : this(name)
		{
			_class = context;
			if (_class != null)
			{
				// The label is copied from the class's field of the same name, or from the name
				// itself when none is found or its label is empty.
				var fld = _class.Fields[name];
				if (fld != null)
					_label = fld.Label;
				if (string.IsNullOrEmpty(_label))
					_label = name;
			}
		}
		
		public VirtualField(string name, string label) : this(name)
		{
			_label = label;
			// An empty label falls back to the name, so a caption is never blank.
			if (string.IsNullOrEmpty(_label))
				_label = name;
		}
		
		public VirtualField(string name, string label, string type) : this(name, label)
		{
			_type = type;
		}
		
		public VirtualField(string name, string label, string type, string format) : this(name, label, type)
		{
			Format = format;
		}
		#endregion
		
		
		public void SetClass(Class cls)
		{
			_class =  cls;
		}
		
		public void SetOwner(Item item)
		{
			_owner = item;
		}
		
		public void setImageIndex(int p)
		{
			_image_index = p;
		}
	}
}
