/*
 * Exposes the type class of a field as a read-only view of that field. Name, value, default,
 * label, table flag and read-only setting all come from the wrapped field, and their setters do
 * nothing. The owning class and the XML root are resolved lazily from the parent field or the
 * owner. FullPath is built from the owning field's path.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace qualenix
{
	public sealed class TypeClassField : Field
	{
		internal Field ownField;
		internal TypeClassField(Item own, Field parent)
		{
			_owner = own;
			this.ownField = parent;
			_parent = parent;
		}
		/// <summary>
		/// The class is taken from the parent field first, then from an owning Field, and finally
		/// from the owner itself when the owner is a Class.
		/// </summary>
		public override Class Class 
		{ 
			get {
				if (_parent != null)
					return _parent.Class;
				if (_owner != null && _owner is Field)
					return _owner.Class;
				return _owner as Class; 
			} 
		}
		[Browsable(false)]
		public override xmlElement Root
		{
			// The root is looked up lazily: first by this item's path under the owner's class
			// root, then by the wrapped field's path under this class's root. The result is cached
			// until it becomes null.
			get {
				if (IsDisposed || Class == null || Class.Root == null)
					return _root;
				
				if (_root == null || _root.IsNull) {
					if (ItemPath.Length > 0) {
						_root = Owner.Class.Root.SelectElement(this.ItemPath);
						if (_root == null || _root.IsNull)
							_root = Class.Root.SelectElement(ownField.ItemPath);
					}
				}
				return _root;
			}
		}

		
		[Browsable(false)]
		[Category("Main")]
		[Description("Полный путь")]
		public override string FullPath
		{
			get{
				// Example: an owner path "@a/@b" and Name "c" give "a/b/@c"; "@" markers are
				// removed from the owner part.
				if (Owner is Field) 
					return ((Field)Owner).FullPath.Replace("@", string.Empty) + "/@" + Name;
				return Name;
			}
		}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[ReadOnly(true)]
		public override string Name {get{return ownField.Name;}set{}}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[ReadOnly(true)]
		public override string XValue {get{return ownField.XValue;}set{}}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[ReadOnly(true)]
		public override string Default {get{return ownField.Default;}set{}}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[ReadOnly(true)]
		public override string Label {get { return ownField.Label; }}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[ReadOnly(true)]
		public override string Type 
		{
			get
			{
				// When the field has a type class, its full id is reported instead of the field's
				// own type string.
				if (ownField.TypeClass != null) 
					return ownField.TypeClass.FullId;
				return ownField.Type;
			}
		}
		
		[Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
		[ReadOnly(true)]
		public override bool Table {get{return ownField.Table;}set{}}
		
		[ReadOnly(true)]
		public override string ReadOnly {get{return ownField.ReadOnly;}set{}}
	}
}
