/*
 * Base for settings stored as one XML element under a context item's root. Root finds the element
 * by ElementName and Name and caches it. ForceRoot creates the element on the first write, so
 * reads on a missing element return empty defaults. Class is the context item itself if it is a
 * Class, otherwise that item's class.
 */
using System;
using System.ComponentModel;

using qualenix;
using telveTor;


namespace qualenix
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class PropertyItem: IDisposable
	{
		public Item ContextItem;
		protected xmlElement _root;
		#region Property and Methods
		[Browsable(false)]
		public string Name
		{
			get
			{
				if(_root != null)
					return GetAttrValue("Name");
				else return string.Empty;
			}
			set
			{
				SetAttrValue("Name", value);
			}
		}
		[Browsable(false)]
		public Class Class
		{
			get
			{
				if(ContextItem == null) return null;
				Class cls = ContextItem as Class;
				return cls != null ? cls : ContextItem.Class;
			}
		}
		protected virtual string ElementName
		{
			get
			{
				// Defaults to the full type name; Pack overrides it.
				return GetType().ToString();
			}
		}
		/// <summary>
		/// True when the element exists and at least one of its attributes is non-empty.
		/// </summary>
		internal bool Using
		{
			get
			{
				if(Root != null)
					foreach(xmlAttribute attr in Root.Attributes)
						if(!string.IsNullOrEmpty(attr.Value))
							return true;
				return false;
			}
		}

		public PropertyItem()
		{
		}
		public PropertyItem(Item item): this()
		{
			ContextItem = item;
		}
		public void Dispose()
		{
		}

		#endregion

		#region Overriden
		public override string ToString()
		{
			return Name;
		}
		#endregion
		/// <summary>
		/// Возвращает корневой элемент свойства. Если корневой элемент ещё не создан, то он создаётся.
		/// </summary>
		[Browsable(false)]
		public virtual xmlElement Root
		{
			get
			{
				// Looked up once and cached in _root. It stays null with no context item or no
				// context root. While _root is null, Name reads as empty, so the path becomes
				// ElementName + "[@Name='']".
				if(ContextItem != null && _root == null && ContextItem.Root != null)
				{
					string path = (Name == null) ?
						ElementName :
						(ElementName + "[@Name='" + Name + "']");
					_root = (xmlElement)ContextItem.Root.SelectElement(path);
				}
				return _root;
			}
			set
			{
				_root = value;
			}
		}
		protected virtual xmlElement ForceRoot
		{
			get
			{
				// Creates the element only when lookup finds none and the context has a root, then
				// sets its Name and an id. ContextItem must be non-null whenever Root is null.
				if (this.Root == null && ContextItem.Root != null)
				{
					_root = (xmlElement)ContextItem.Root.CreateChildElement(this.ElementName);
					if (_root != null)
					{
						_root.SetAttribute("Name", this.Name);
						_root.SetID();
					}
				}
				return _root;
			}
		}
		protected bool GetBoolAttrValue(string p)
		{
			return Root != null && Root.GetBool(p);
		}
		protected virtual void SetAttrValue(string p, object value)
		{
			// Every write goes through ForceRoot, which creates the element if needed.
			ForceRoot.SetAttribute(p, value);
		}
		
		protected string GetAttrValue(string p)
		{
			if (Root != null)
				return Root.GetAttribute(p);
			else return string.Empty;
		}
		protected decimal GetNumAttrValue(string p)
		{
			if(Root != null)
				return Root.GetNum(p);
			return 0;
		}
		protected object GetEnumAttrValue(string p, Type type)
		{
			// Without an element the result is a boxed int 0, which callers cast to their enum.
			return Root != null ? Root.GetEnum(p, type) : 0;
		}
		public virtual bool Remove()
		{
			// Returns false when no element is cached or removal fails. Otherwise it clears the
			// cache, resets the class, lets UpdateClass rebuild class data, and disposes.
			if(_root == null || !Root.Remove())
				return false;
			_root = null;
			Class cls = this.Class;
			if (cls != null) cls.Reset();
			UpdateClass();
			Dispose();
			return true;
		}
		internal virtual void UpdateClass()
		{
		}
	}

}
